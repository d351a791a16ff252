/*
 * A download record with no fields beyond PlusOptionRecord; both constructors only defer to the
 * base.
 */
using sollevik;

namespace MobileDatabase.Download
{
    public class WineAppellation : PlusOptionRecord
    {
        public WineAppellation()
        {

        }

        internal WineAppellation(FieldScanner rr)
            : base(rr)
        {

        }

    }
}
