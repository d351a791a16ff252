
/*
 * Holds one auto-bump rule as read-only values: a promo code and section nid, two item nids, two
 * quantities and an optional start and end date. The constructor fixes every value, and the
 * getters expose them. Nothing here checks, compares or applies the rule.
 */
namespace sollevik.PricingLogic {
    public class AutoBumpRule {
        private int promoCodeNid, promoSectionNid, bumpItemNid1, bumpItemNid2, bumpAtQty, bumpToQty;
        /// <summary>
        /// Null is stored as given; this class gives a missing date no meaning of its own.
        /// </summary>
        private ShortDate? startDate, endDate;

        public int PromoCodeNid {
            get { return promoCodeNid; }
        }

        public int PromoSectionNid {
            get { return promoSectionNid; }
        }

        public int BumpItemNid1 {
            get { return bumpItemNid1; }
        }

        public int BumpItemNid2 {
            get { return bumpItemNid2; }
        }

        public int BumpAtQty {
            get { return bumpAtQty; }
        }

        public int BumpToQty {
            get { return bumpToQty; }
        }

        public ShortDate? StartDate {
            get { return startDate; }
        }

        public ShortDate? EndDate {
            get { return endDate; }
        }

        /// <summary>
        /// Copies each argument unchanged; no range or ordering checks are made, so a start date
        /// after the end date is accepted.
        /// </summary>
        public AutoBumpRule(int promoCodeNid, int promoSectionNid, int bumpItemNid1, int bumpItemNid2, int bumpAtQty, int bumpToQty, ShortDate? startDate, ShortDate? endDate) {
            this.promoCodeNid = promoCodeNid;
            this.promoSectionNid = promoSectionNid;
            this.bumpItemNid1 = bumpItemNid1;
            this.bumpItemNid2 = bumpItemNid2;
            this.bumpAtQty = bumpAtQty;
            this.bumpToQty = bumpToQty;
            this.startDate = startDate;
            this.endDate = endDate;
        }

    }
}
