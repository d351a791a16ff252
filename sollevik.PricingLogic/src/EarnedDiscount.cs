
/*
 * Pairs an item number with a SimplePromoRate and exposes that rate's unit discount and unit
 * rebate. GetUnitDisc passes every argument straight through, so the discount is exactly what the
 * rate computes for those inputs.
 */
namespace sollevik.PricingLogic {

    public class EarnedDiscount {
        int _ItemNid;
        SimplePromoRate _SimplePromoRate;

        internal EarnedDiscount ( int ItemNid, SimplePromoRate SimplePromoRate ) {
            _ItemNid = ItemNid;
            _SimplePromoRate = SimplePromoRate;
        }

        public decimal GetUnitDisc( decimal unitPrice, int qtyOnOrderInTotal, int nbrPriceDecimals,
            bool isPercentOff, bool isActualPrice, decimal unitSplitCaseCharge ) {
            return _SimplePromoRate.GetUnitDisc( unitPrice, qtyOnOrderInTotal, nbrPriceDecimals, isPercentOff, isActualPrice, unitSplitCaseCharge );
        }

        public decimal UnitRebate { get { return _SimplePromoRate.UnitRebate; } }

        public int ItemNid { get { return _ItemNid; } }

    } //end class

}
