using System.Data.SqlClient;

namespace MobileDatabase.Download
{
    /// <summary>
    ///		PurchaseCategory option fields.
    /// </summary>
    public class PurchaseCategory : PlusOptionRecord
    {
        public PurchaseCategory()
        {
        }


        /// <summary>
        /// Construct from a file at the read position.
        /// </summary>
        internal PurchaseCategory(FieldScanner rr)
            : base(rr)
        {
        }

    }
}
