/*
 * A download record carrying only what the PlusOptionRecord base reads.
 */
namespace MobileDatabase.Download
{
	public class WineCharacter : PlusOptionRecord
	{
		public WineCharacter() { }
		internal WineCharacter(FieldScanner rr) : base(rr) { }
	}
}
