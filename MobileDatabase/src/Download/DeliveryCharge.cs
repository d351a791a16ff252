/*
 * Holds a downloaded delivery charge setting and converts it into the pricing library's
 * DeliveryChargeRule. The record's nid and name are copied along with the charge settings.
 */
using sollevik.PricingLogic;

namespace MobileDatabase.Download
{
    public class DeliveryCharge : PlusOptionRecord
    {
        private bool chargeIsBasedOnQty;
        private bool isFlatCharge;
        private decimal chargeAmount;
        private decimal threshold;
        private bool applyChargeToFreeGoods;

        /// <summary>
        /// Without a download, the default is a flat charge of zero with no threshold, applied to
        /// free goods too.
        /// </summary>
        public DeliveryCharge()
        {
            this.chargeAmount = 0.0M;
            this.threshold = 0.0M;
            this.chargeIsBasedOnQty = false;
            this.applyChargeToFreeGoods = true;
            this.isFlatCharge = true;
        }

        internal DeliveryCharge(FieldScanner rr)
            : base(rr)
        {
            this.chargeIsBasedOnQty = rr.FetchInt() != 0;
            this.isFlatCharge = rr.FetchInt() != 0;
            // The charge amount is scaled by 1000, so 1250 means 1.25; the threshold below is
            // scaled by 100, so 1250 there means 12.50.
            this.chargeAmount = ((decimal)rr.FetchInt()) / 1000M;
            this.threshold = ((decimal)rr.FetchInt()) / 100.0M;
            // This value is read only to advance the scanner, so the next value lands in
            // applyChargeToFreeGoods.
            var unUsed = rr.FetchInt();
            this.applyChargeToFreeGoods = rr.FetchInt() != 0;
        }

        public DeliveryChargeRule ToDeliveryChargeRule()
        {
            DeliveryChargeRule deliveryChargeRule = new DeliveryChargeRule
                                                        {
                                                            DeliveryChargeNid = RecNid,
                                                            RecName = RecName,
                                                            ChargeAmount = chargeAmount,
                                                            Threshold = threshold,
                                                            ChargeIsBasedOnQty = chargeIsBasedOnQty,
                                                            IsFlatCharge = isFlatCharge,
                                                            ApplyChargeToFreeGoods = applyChargeToFreeGoods
                                                        };
            return deliveryChargeRule;
        }
    }
}
