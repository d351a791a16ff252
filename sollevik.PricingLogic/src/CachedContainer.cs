/*
 * Immutable record of one container's deposit and credit amounts, identified by RecNid through
 * IRecNid; the full constructor sets every value once and the private setters keep them from
 * changing afterwards.
 */
namespace sollevik.PricingLogic
{
    public class CachedContainer : IRecNid
    {
        public int RecNid { get; private set; }
        public decimal CarrierDeposit { get; private set; }
        public decimal BagCredit { get; private set; }
        public decimal StatePickupCredit { get; private set; }
        public decimal CarrierDeposit2 { get; private set; }
        public decimal BagCredit2 { get; private set; }
        public decimal StatePickupCredit2 { get; private set; }
		public int ContainerItemNid { get; private set; }

        public CachedContainer(int RecNid, decimal CarrierDeposit, decimal BagCredit, decimal StatePickupCredit, decimal CarrierDeposit2, decimal BagCredit2, decimal StatePickupCredit2, int ContainerItemNid)
        {
            this.RecNid = RecNid;
            this.CarrierDeposit = CarrierDeposit;
            this.BagCredit = BagCredit;
            this.StatePickupCredit = StatePickupCredit;
            this.CarrierDeposit2 = CarrierDeposit2;
            this.BagCredit2 = BagCredit2;
            this.StatePickupCredit2 = StatePickupCredit2;
			this.ContainerItemNid = ContainerItemNid;
        }

		/// <summary>
		/// The parameterless constructor leaves every amount at zero and both ids at 0.
		/// </summary>
		public CachedContainer()
		{
		}
    }
}
