/*
 * Download record that adds no fields of its own; reading is left to the base record.
 */
namespace MobileDatabase.Download
{
    public class Manufacturer : PlusOptionRecord
    {
        public Manufacturer()
        {

        }

        internal Manufacturer(FieldScanner rr) : base(rr)
        {
        }
    }
}
