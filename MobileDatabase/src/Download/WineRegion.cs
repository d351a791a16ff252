/*
 * A download record carrying only what the PlusOptionRecord base reads.
 */
namespace MobileDatabase.Download
{
	public class WineRegion : PlusOptionRecord
	{
		public WineRegion() { }
		internal WineRegion(FieldScanner rr) : base(rr) { }
	}
}
