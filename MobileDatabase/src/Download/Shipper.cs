/*
 * Adds nothing to PlusOptionRecord; the base constructor reads each shipper row from the
 * FieldScanner.
 */
using System.Linq;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase.Download
{
    //A Row from the remotetables_shipper_table.
    public class Shipper : PlusOptionRecord
    {
        public Shipper()
        {
        }
        internal Shipper(FieldScanner rr)
            : base(rr)
        {
        }
    }
}
