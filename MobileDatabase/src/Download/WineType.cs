/*
 * A wine type option with nothing of its own beyond PlusOptionRecord.
 */
namespace MobileDatabase.Download
{
	public class WineType : PlusOptionRecord
	{
		public WineType() { }
		internal WineType(FieldScanner rr) : base(rr) { }
	}
}
