/*
 * Immutable record of one split-case charge for a product set, holding its amount, an optional
 * cutoff price and the date it takes effect; only the constructor sets these values.
 */
using System;

namespace sollevik.PricingLogic
{
    public class CachedSplitCaseCharge
    {
        public int RecNid { get; private set; }
        public int ProductSetNid { get; private set; }
        public decimal Amount { get; private set; }
        public bool IsPerAltPackCharge { get; private set; }
        /// <summary>
        /// Null means no cutoff price was given.
        /// </summary>
        public decimal? CutoffPrice { get; private set; }
        public DateTime EffectiveDate { get; private set; }

        public CachedSplitCaseCharge(int RecNid, int ProductSetNid, decimal Amount, bool IsPerAltPackCharge, decimal? CutoffPrice, DateTime EffectiveDate)
        {
            this.RecNid = RecNid;
            this.ProductSetNid = ProductSetNid;
            this.Amount = Amount;
            this.IsPerAltPackCharge = IsPerAltPackCharge;
            this.CutoffPrice = CutoffPrice;
            this.EffectiveDate = EffectiveDate;
        }
    }
}
