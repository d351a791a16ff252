/*
 * Immutable pair of a category name and a vendor id, both set once by the constructor and never
 * changed afterwards.
 */
namespace MobilePrinting
{
    public class TradingPartnerCategoryInfo
    {
        public readonly string CategoryName;
        public readonly string VendorId;

        public TradingPartnerCategoryInfo(string categoryName, string vendorId)
        {
            CategoryName = categoryName;
            VendorId = vendorId;
        }
    }
}
