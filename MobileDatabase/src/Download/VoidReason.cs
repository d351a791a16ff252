/*
 * Download record that adds no fields of its own; reading is left to the base record.
 */
namespace MobileDatabase.Download
{
    public class VoidReason : PlusOptionRecord
    {
        public VoidReason()
        {

        }

        internal VoidReason(FieldScanner rr) : base(rr)
        {
        }
    }
}
