/*
 * Mutable per-item deposit figures; UnitDeposit adds up the bottle or can deposit, carrier
 * deposit, bag credit and state pickup credit, and leaves UnitCRV out.
 */
namespace sollevik.PricingLogic
{
	public class ItemDeposits
	{
		public int ItemNid { get; set; }
		public decimal UnitDeposit
		{
			get { return BottleOrCanDeposit + CarrierDeposit + BagCredit + StatePickupCredit; }
		}

		public decimal BottleOrCanDeposit { get; set; }
		public decimal CarrierDeposit { get; set; }
		public decimal BagCredit { get; set; }
		public decimal StatePickupCredit { get; set; }
		public decimal UnitCRV { get; set; }
		public int CrvContainerTypeNid { get; set; }
	}
}
