/*
 * Display location type record that reads only the base fields and exposes its RecNid as
 * DisplayLocationTypeNid.
 */
using sollevik;
using MobileDatabase;

namespace MobileDatabase.Download
{
	public class DisplayLocationType : PlusOptionRecord
	{
        public int DisplayLocationTypeNid { get
        {
            return RecNid;
        }
        }

        public DisplayLocationType()
            : base()
        { }

        internal DisplayLocationType(FieldScanner rr)
            : base(rr)
        {
        }
    }
}
