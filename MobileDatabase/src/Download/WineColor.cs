/*
 * Download record that reads no fields beyond its base record.
 */
using sollevik;

namespace MobileDatabase.Download
{
    public class WineColor : PlusOptionRecord
    {
		public WineColor() { }

        internal WineColor(FieldScanner rr) : base (rr)
		{}
	}
}
