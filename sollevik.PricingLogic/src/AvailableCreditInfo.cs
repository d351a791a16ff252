/*
 * Holds customer credit figures and derives the new balance and amount over the limit.
 */
namespace sollevik.PricingLogic
{
    public class AvailableCreditInfo
    {
        public int CusNid { get; set; }
        public int OrderNumberToIgnore { get; set; }
        public decimal CreditLimit { get; set; }
        public decimal PriorBalance { get; set; }
        public decimal NewCharges { get; set; }
        public decimal NewPaymentsOrCredits { get; set; }

        public decimal NewBalance { get { return PriorBalance + NewCharges - NewPaymentsOrCredits; } }
        /// <summary>
        /// Zero unless over the limit; limit 500 and balance 650 give 150.
        /// </summary>
        public decimal AmountOverTheCreditLimit { get { if (IsOverTheCreditLimit) { return NewBalance - CreditLimit; } return 0; } }
        /// <summary>
        /// A limit of zero or less is never exceeded.
        /// </summary>
        public bool IsOverTheCreditLimit { get { return CreditLimit > 0 && NewBalance > CreditLimit; } }
    }
}
