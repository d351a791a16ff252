using System.CodeDom;
using sollevik.PricingLogic;
using sollevik;

namespace MobileDatabase.Download
{
    /// <remarks>
    /// Note: it's impossible to know when this table has changed without looking at the actual objects themselves
    /// since IsActive, and HasStrictSalesEnforcement aren't updated
    /// </remarks>
    public class ProductClass : PlusOptionRecord
    {
        public ProductClass()
        {
        }

        public bool IsActive
        {
            get { return isActive; }
        }

        public bool HasStrictSalesEnforcement { get; set; }

        /// <summary>
        /// Field order must match the download record exactly: the base fields first, then one bool
        /// that is skipped, then the active flag, then strict enforcement. Reordering these reads
        /// shifts every later value.
        /// </summary>
        internal ProductClass(FieldScanner rr)
            : base(rr)
        {
            rr.FetchBool(); // throw away unused field
            isActive = rr.FetchBool();
            HasStrictSalesEnforcement = rr.FetchBool();
        }

        /// <summary>
        /// Only the scanning constructor sets this; a ProductClass made with the empty constructor
        /// is always inactive.
        /// </summary>
        private bool isActive = false;
    }
}
