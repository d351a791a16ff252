/*
 * Retailer list type with a display sequence and a category. IsList, IsLocation and IsBackstock
 * each pass the category to RetailerInfo every time they are read.
 */
using sollevik;
using MobileDatabase;

namespace MobileDatabase.Download
{
	public class RetailerListType : PlusOptionRecord
	{
        public int DisplaySequence { get; private set; }
        public eRetailerListCategory RetailerListCategory { get; private set; }
        public bool IsList { get { return RetailerInfo.IsList(RetailerListCategory); } }
        public bool IsLocation { get { return RetailerInfo.IsLocation(RetailerListCategory); } }
        public bool IsBackstock { get { return RetailerInfo.IsBackstock(RetailerListCategory); } }

        public RetailerListType()
            : base()
        {
        }

        internal RetailerListType(FieldScanner rr)
            : base(rr)
        {
            DisplaySequence = rr.FetchInt();
            // The stored int is cast to the enum without a range check, so an unknown value is
            // kept as it is.
            RetailerListCategory = (eRetailerListCategory)rr.FetchInt();
        }
	}
}
