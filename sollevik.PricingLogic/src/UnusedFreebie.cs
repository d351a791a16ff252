using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Schema;
using System.Globalization;
using CommonTypes;

namespace sollevik.PricingLogic
{
    public class UnusedFreebie
    {
        /// <summary>
        /// Promo Section that created this unused freebie
        /// </summary>
        public int PromoSectionNid { get; private set; }
        /// <summary>
        /// Number of free items available
        /// </summary>
        public int QtyFree { get; private set; }
        /// <summary>
        /// Items that can be free
        /// </summary>
        public int[] ItemNids { get; private set; }
        /// <summary>
        /// Where did it come from?
        /// </summary>
        public string PromoDescription { get; private set; }
        /// <summary>
        /// If there's a date on the promosections, it would be here
        /// </summary>
        private ShortDate? EndDate = null;
        /// <summary>
        /// ONLY SET IF INFO FOR ONLY ONE ITEM IS AVAILABLE
        /// </summary>
        public int PrimaryItemNid { get; private set; }

        /// <summary>
        /// With a specific item, only that item is listed and PrimaryItemNid is set. Otherwise
        /// PrimaryItemNid stays 0.
        /// </summary>
        internal UnusedFreebie(PromoSection v, int TotalUnusedFreeQty, int? SpecificItemNid)
        {
            PromoSectionNid = v.PromoSectionNid;
            QtyFree = TotalUnusedFreeQty;

            if (!SpecificItemNid.HasValue)
            {
                if (v.PrimaryPromoItemNid == 0)
                {
                    ItemNids = v.TargetItemNids.ToArray<int>();
                }
                else
                {
                    // Puts the primary item first, then the other targets without repeating it.
                    // For example, primary 7 with targets 3, 7, 9 gives 7, 3, 9.
                    ItemNids = new[] { v.PrimaryPromoItemNid }.Concat(v.TargetItemNids.Where(x => x != v.PrimaryPromoItemNid)).ToArray<int>();
                }
            }
            else
            {
                ItemNids = new[] { SpecificItemNid.Value };
                PrimaryItemNid = SpecificItemNid.Value;
            }
            

            PromoDescription = v.PromoDescription;
            EndDate = v.EndDate;
            BasicDetails = String.Format("Buy {0} get {1}", v.QtyX, v.QtyY);
        }

        public string BasicDetails { get; private set; }

        public string Details
        {
            get
            {
                // Appends the end date as a short month and day, e.g. "Buy 2 get 1  ...  Thru Mar
                // 5". The month name follows the current culture.
                return EndDate.HasValue ? String.Format("{0}  ...  Thru {1:MMM d}", BasicDetails, (DateTime)EndDate.Value) : BasicDetails;
            }
        }

        public override string ToString()
        {
            // For example, "3 of (7,3,9)".
            return String.Format("{0} of ({1})", QtyFree.ToString(CultureInfo.InvariantCulture), String.Join(",", ItemNids.Select(n => n.ToString()).ToArray()));
        }
    }
}
