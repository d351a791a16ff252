using System;
using System.Linq;




namespace MobileDatabase.Download
{
    /// <summary>
    /// Download record for 325 (SPLIT_CASE_CHARGE) tag.  One per charge per customer per product.
    /// Which product and customer must be determined from the context.
    /// </summary>
    public class SplitCaseCharge : PlusOptionRecord
    {
        /// <summary>
        /// The alternative packs charged for if the alt flag is true
        /// </summary>
        public decimal Amount { get; private set; }

        /// <summary>
        /// The per customer per charge per product id if this is per customer
        /// </summary>
        public int? ProductSetNid { get; private set; }

        /// <summary>
        /// true: Amount is per alt pack charge
        /// false: Amount is a flat charge regardless of the number of altpacks
        /// </summary>
        public bool IsPerAltPackCharge { get; private set; }

        /// <summary>
        /// If this value is not null, then all cases above this number are exempt from the charge
        /// </summary>
        public decimal? CutoffPrice { get; private set; }

        public DateTime EffectiveDate { get; private set; }

        public SplitCaseCharge() { }


		internal SplitCaseCharge(FieldScanner rr) : base(rr)
		{
			// Amounts arrive as whole cents, so 1250 becomes 12.50.
			Amount = (decimal)rr.FetchInt() / 100;
			ProductSetNid = rr.FetchInt();
			IsPerAltPackCharge = rr.FetchBool();
			// A cutoff of zero or less leaves CutoffPrice null, meaning no cutoff; 4999 becomes
			// 49.99.
			int? cutoff = rr.FetchInt();
			if ((cutoff != null) && (cutoff > 0))
				CutoffPrice = (decimal?)((decimal)cutoff / 100);
			
			// Read last, after the cutoff, to match the field order of the record.
			EffectiveDate = rr.FetchDate();
		}
	}
}
