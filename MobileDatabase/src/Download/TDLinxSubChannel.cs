/*
 * Record type that adds nothing to PlusOptionRecord and reads only the base fields.
 */
using sollevik;
using MobileDatabase;

namespace MobileDatabase.Download
{
	public class TDLinxSubChannel : PlusOptionRecord
	{
        public TDLinxSubChannel()
            : base()
        { }

        internal TDLinxSubChannel(FieldScanner rr)
            : base(rr)
        {
        }
	}
}
