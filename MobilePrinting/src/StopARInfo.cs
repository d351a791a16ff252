/*
 * Carries a stop's settable charge and payment totals and derives two balances from them, each
 * clamped at zero.
 */
using System;

namespace MobilePrinting
{
    public class StopARInfo
    {
        public decimal TotalPriorOrdersPaid { get; set; }
        public decimal TotalCharged { get; set; }
        public decimal TotalChargedOrCredited { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal TotalPayments { get; set; }
        public decimal TotalUnappliedCredits { get; set; }
        /// <summary>
        /// Charged minus paid, floored at zero: charged 50 and paid 70 gives 0, not -20.
        /// </summary>
        public decimal Balance { get { return Math.Max(0, (TotalCharged) - TotalPaid); } }
        public decimal BalanceMinusExistingCredits { get { return Math.Max(0, Balance - this.TotalUnappliedCredits); } }

        public decimal DeliveriesTotal { get; set; }
    }
}
