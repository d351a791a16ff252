using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// This class represents the parts of a delivery rule that need to be examined during calculation and apply rule cases
    /// to data.  The main UI represents a different class that contains the full structure of information needed to maintain
    /// delivery rules in the database.
    /// </summary>
    public class DeliveryChargeRule
    {
        public DeliveryChargeRule()
        {
            // Defaults describe a flat dollar-based charge of zero that also counts free goods;
            // callers override what they need.
            DeliveryChargeNid = 0;
            RecName = null;
            ChargeAmount = 0;
            Threshold = 0;
            ChargeIsBasedOnQty = false;
            ApplyChargeToFreeGoods = true;
            IsFlatCharge = true;
        }

        public int DeliveryChargeNid { get; set; }
        public string RecName { get; set; }
        public decimal ChargeAmount { get; set; }
        public decimal Threshold { get; set; }
        public bool ChargeIsBasedOnQty { get; set; }
        public bool ApplyChargeToFreeGoods { get; set; }
        public bool IsFlatCharge { get; set; }
        /// <summary>
        /// There is no third kind: every rule is either flat or graduated, so this is always the
        /// negation of IsFlatCharge.
        /// </summary>
        public bool IsGraduatedCharge { get { return IsFlatCharge == false; } }

        /// <summary>Returns the qty shipped of a single order line to use in the delivery charge threshold test.
        /// When the rule does not apply to free goods, the discounted qty of a line whose discount equals its price
        /// (free goods) is left out.</summary>
        public int GetQtyToUse(int qtyShipped, int qtyDiscounted, decimal unitPrice, decimal unitDisc)
        {
            var used = qtyShipped;

            // Only whole-free lines lose their discounted qty; a partial discount (price 10, disc
            // 4) leaves the full shipped qty counted.
            if ((ApplyChargeToFreeGoods == false) && qtyDiscounted > 0 && unitPrice == unitDisc)
            {
                used -= qtyDiscounted;
            }

            return used;
        }

        /// <summary>
        /// This method is the central starting point for figuring out the dollar amount of the delivery charge if one is triggered
        /// and one is to be generated for the order.  We only calculate one actual delivery charge at a time on this object ... the
        /// wrapper needs to treat multiple delivery charges as a list of these rule objects that it calls to get multiple lines for
        /// invoice.
        /// </summary>
        public decimal GetDeliveryChargeAmount(decimal invoicedDollars, CaseQty qtyInPrimaryPacks)
        {
            // Rounds to cents only after the raw charge is worked out, so a graduated rate of 0.08
            // per case on 12.5 cases gives 1.00 rather than summing rounded parts.
            return Math.Round(GetDeliveryChargeAmountCore(invoicedDollars, qtyInPrimaryPacks), 2);
        }

        private decimal GetDeliveryChargeAmountCore(decimal invoicedDollars, CaseQty qtyInPrimaryPacks)
        {
            if (IsFlatCharge)
            {
                /*
                 * Flat dollar charge that is either 100% on or 100% off depending on the threshold:
                 * 
                 * Threshold: 58, Charge: $4
                 *
                 * With threshold based on total dollars:
                 * Case 1: Total $25.  Under $58, so the delivery charge of $4 is billed.
                 * Case 2: Total $37.  Still under $58, so this invoice also gets the $4 delivery charge.
                 * Case 3: Total $88.  Over $58, so this invoice will not get a delivery charge.
                 *
                 * With threshold based on total CASES (NOT BOXES, BUT CASES):
                 * Case 1: Total 10 cases.  Under the threshold, so the delivery charge of $4 is billed.
                 * Case 2: Total 16 cases.  Still under the threshold of 58, so this invoice also gets the $4 charge.
                 * Case 3: Total 61 cases.  Over the threshold ... so no delivery charge.
                 */

                if (ChargeIsBasedOnQty)
                {
                    // The comparison is strict, so a total exactly at the threshold escapes the
                    // charge: 58 cases against a threshold of 58 bills nothing.
                    return qtyInPrimaryPacks.Decimal < Threshold ? ChargeAmount : 0;
                }

                return invoicedDollars < Threshold ? ChargeAmount : 0;
            }
            else
            {
                /*
                 * Graduated charge where the charge amount is a rate per case or per dollar:
                 *
                 * Graduation = 8 cents/case.
                 *
                 * Case 1: Total 10 cases.  The charge is (10 * $0.08) = $0.80.
                 * Case 2: Total 16 cases.  The charge is (16 * $0.08) = $1.28.
                 * Case 3: Total 44 cases.  The charge is (44 * $0.08) = $3.52.
                 */

                if (ChargeIsBasedOnQty)
                {
                    // Graduated charges have no threshold; Threshold is ignored and the charge
                    // scales from zero with the quantity.
                    return ChargeAmount * qtyInPrimaryPacks.Decimal;
                }

                // Here ChargeAmount acts as a fraction of dollars, e.g. 0.02 on $150 gives $3.00.
                return ChargeAmount * invoicedDollars;
            }
        }

        /// <summary>
        /// Decides which order should carry the single flat delivery charge when the customer doesn't want multiple flat
        /// delivery charges.  Graduated charges are not handled here and return false with only this order's lines.
        /// If another order on the stop is already delivered, that order owns the charge.  Otherwise the lines are ranked
        /// by matching the preferred payment terms, then by a positive order total, then by the earliest order number,
        /// and the first one owns the charge.
        /// </summary>
        public bool UseOnlyOneDeliveryCharge(out int chargeOwnerOrderNumber, out IEnumerable<TinyOrderLineWithPricingInfo> singleStopTinyLines, Func<IEnumerable<TinyOrderLineWithPricingInfo>> getAllSingleStopTinyLines, Func<IEnumerable<TinyOrderLineWithPricingInfo>> getOnlyMySingleStopTinyLines, int preferredPaymentTermsNid)
        {
            if (IsFlatCharge == false)
            {
                // What we are being asked to do is a waste of time if this rule is a graduated charge scheme -- they should handle
                // their own decisions.

                chargeOwnerOrderNumber = 0;
                singleStopTinyLines = getOnlyMySingleStopTinyLines();
                return false;
            }

            // Flat rules look at every line on the stop so the choice of owner is the same
            // whichever order asks.
            singleStopTinyLines = getAllSingleStopTinyLines();
            if (singleStopTinyLines.Any() == false)
            {
                chargeOwnerOrderNumber = 0;
                return false;
            }

            // When this order has no lines, the delivered-order check is skipped and the ranking
            // below still chooses an owner.
            var myFirstLine = getOnlyMySingleStopTinyLines().FirstOrDefault();

            if (myFirstLine != null)
            {
                // A delivered order other than this one already carries the charge, so it stays
                // the owner and undelivered orders do not bill again.
                if (singleStopTinyLines.Any(x => x.IsDelivered && (myFirstLine.OrderNumber != x.OrderNumber)))
                {
                    chargeOwnerOrderNumber = singleStopTinyLines.First(x => x.IsDelivered && (myFirstLine.OrderNumber != x.OrderNumber)).OrderNumber;
                    return true;
                }
            }

            // No other delivered order owns the charge, so pick the best candidate: orders with the preferred payment terms
            // first, then orders with a positive total ahead of $0 orders, then the earliest order number.
            var best = singleStopTinyLines
                .OrderBy(line => line.OrderPaymentTermsNid == preferredPaymentTermsNid ? 0 : 1)
                .ThenBy(line => line.OrderTotalChargedOrCredited > 0 ? 0 : 1)                                               // Penalize $0 orders
                .ThenBy(line => line.OrderNumber == 0 ? int.MaxValue : line.OrderNumber).First();                           // Select earliest order, order number 0 last
            // Ranking is per line, but every line carries its order's number, terms and total, so
            // the winner names an order.
            chargeOwnerOrderNumber = best.OrderNumber;
            return true;
        }
    }
}
