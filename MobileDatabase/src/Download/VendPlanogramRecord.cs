/*
 * A vending planogram download record holding optional from/thru dates and a raw inventory blob,
 * with RecNid exposed as the planogram nid.
 */
using System;



using MobileDatabase.Upload;

using sollevik.VendLib;



namespace MobileDatabase.Download
{
	public class VendPlanogramRecord : PlusOptionRecord
	{
		public VendPlanogramRecord() { }

		public DateTime? PlanogramFromDate { get; private set; }
		public DateTime? PlanogramThruDate { get; private set; }
        public string VendInventoryBlob { get; private set; }

        /// <summary>
        /// Parses the blob again on every access, and returns null when the blob is null or empty.
        /// </summary>
        public VendInventory VendInventory
        {
            get
            {
                if (string.IsNullOrEmpty(VendInventoryBlob))
                    return null;
                else
                {
                    return MobileVendInventoryParser.FromBlob(VendInventoryBlob);
                }
            }
        }

		public int VendPlanogramNid { get { return RecNid; } }

		internal VendPlanogramRecord(FieldScanner rr) : base(rr)
		{

			DateTime fromDate = rr.FetchDateTime();
			DateTime thruDate = rr.FetchDateTime();
			VendInventoryBlob = rr.FetchNullableString();

			// A DateTime.MinValue from the scanner marks an absent date and becomes null.
			PlanogramFromDate = fromDate == DateTime.MinValue ? null : (DateTime?)fromDate;
			PlanogramThruDate = thruDate == DateTime.MinValue ? null : (DateTime?)thruDate;
			
		}
	}
}
