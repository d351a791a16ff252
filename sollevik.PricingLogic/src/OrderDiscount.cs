using System;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// Represents a single line's material promo discount on an order. 
    /// </summary>
    public class OrderDiscount
    {
        private decimal unitDisc;
        public decimal UnitDisc
        {
            get { return this.unitDisc; }
            private set { this.unitDisc = value; }
        }

        private decimal unitRebate;
        public decimal UnitRebate
        {
            get { return this.unitRebate; }
            private set { this.unitRebate = value; }
        }

        public int PromoSectionNid { get; set; }
        public int ItemNid { get; private set; }

        /// <summary>
        /// Only the unit discount can change after construction; the unit rebate and item stay as
        /// given.
        /// </summary>
        public void SetUnitDisc( decimal disc )
        {
            this.UnitDisc = disc;
        }

        public OrderDiscount( int itemNid, int promoSectionNid, decimal unitDisc, decimal unitRebate )
        {
            this.ItemNid = itemNid;
            this.PromoSectionNid = promoSectionNid;
            this.UnitDisc = unitDisc;
            this.UnitRebate = unitRebate;
        }

        /// <summary>
        /// Currency format with four decimal places, so per-unit fractions of a cent still show.
        /// </summary>
        public override string ToString()
        {
            return String.Format( "{0:c4}", this.UnitDisc );
        }
    }

    /// <summary>
    /// Represents a single line's "Buy X Get Y" discount on an order. 
    /// </summary>
    public class OrderBuyXGetYDiscount : OrderDiscount
    {
        /// <summary>Number of items that should get the Buy X Get Y discount.</summary>
        public int QtyDiscounted { get; set; }

        /// <summary>
        /// The qtyPromoted argument becomes QtyDiscounted; unit values apply only to that many
        /// units.
        /// </summary>
        public OrderBuyXGetYDiscount( int itemNid, int promoSectionNid, decimal unitDisc, decimal unitRebate, int qtyPromoted )
            : base( itemNid, promoSectionNid, unitDisc, unitRebate )
        {
            this.QtyDiscounted = qtyPromoted;
        }

        public override string ToString()
        {
            return String.Format( "{0} @ {1:c4}", this.QtyDiscounted, this.UnitDisc );
        }
    }
}
