/*
 * Same shape as PlusOptionRecord; the base constructor reads each row from the scanner.
 */
namespace MobileDatabase.Download
{
    public class WineClassification : PlusOptionRecord
    {
        public WineClassification()
        {
        }

        internal WineClassification(FieldScanner rr)
            : base(rr)
        {
        }
    }
}
