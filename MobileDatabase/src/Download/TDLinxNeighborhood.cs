/*
 * Adds nothing to PlusOptionRecord; the base reads each row from the scanner.
 */
namespace MobileDatabase.Download
{
    public class TDLinxNeighborhood : PlusOptionRecord
    {
        public TDLinxNeighborhood()
        {
        }
        internal TDLinxNeighborhood(FieldScanner rr)
            : base(rr)
        {
        }
    }
}
