namespace sollevik.PricingLogic
{
    /// <summary>
    /// Works out one delivery charge from the lines fed to it: the invoiced dollars of every line
    /// and the product cases (in primary packs) go to the DeliveryChargeRule of the given nid,
    /// which decides the amount. Without a rule (nid 0 or not active) the charge is 0.
    /// </summary>
    public class DeliveryChargeCalculator
    {
        private readonly IDatabaseCache _databaseCache;
        private readonly DeliveryChargeRule deliveryChargeRule;

        private decimal invoicedDollars;
        private CaseQty qtyInPrimaryPacks = CaseQty.Zero;

        public DeliveryChargeCalculator(OrderCalculatorCache orderCalculatorCache, int deliveryChargeNid)
        {
            this._databaseCache = orderCalculatorCache.DatabaseCache;
            this.deliveryChargeRule = orderCalculatorCache.GetDeliveryChargeRule(deliveryChargeNid);
        }

        /// <summary>
        /// Dollars are price plus deposit on the shipped quantity, less the discount on the
        /// discounted quantity, as on the invoice. Only product items (not empties) count toward
        /// the case quantity, and free goods only when the rule applies the charge to them.
        /// Example: 10 shipped at 20.00 with 2 discounted by 5.00 add 190.00.
        /// </summary>
        public void Add(int itemNid, int qtyShipped, int qtyDiscounted, decimal unitPrice, decimal unitDisc, decimal unitDeposit)
        {
            if (deliveryChargeRule == null)
                return;

            invoicedDollars += qtyShipped * (unitPrice + unitDeposit) - qtyDiscounted * unitDisc;

            if (itemNid == 0)
                return;
            var item = _databaseCache.GetItemInfo(itemNid);
            if (!item.IsProduct() || item.IsEmpty)
                return;
            qtyInPrimaryPacks += item.GetCaseQty(deliveryChargeRule.GetQtyToUse(qtyShipped, qtyDiscounted, unitPrice, unitDisc));
        }

        public decimal GetDeliveryChargeAmount()
        {
            if (deliveryChargeRule == null)
                return 0;
            return deliveryChargeRule.GetDeliveryChargeAmount(invoicedDollars, qtyInPrimaryPacks);
        }
    }
}
