/*
 * Thin wrapper over an AllocationsCalculator bound to one customer, with the given order number
 * set as the calculator's current order. Every query passes straight through to the calculator.
 */
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
    internal class CustomerAllocations
    {
		private AllocationsCalculator AllocationsCalculator;

		public CustomerAllocations(IDatabaseCache databaseCache, int cusNid, int orderNumberToIgnore)
		{
			AllocationsCalculator = new AllocationsCalculator(databaseCache);
			AllocationsCalculator.CusNid = cusNid;
			AllocationsCalculator.CurrentOrderNumber = orderNumberToIgnore;
		}

		public int GetRemainingAllocation(ShortDate shipDate, int itemNid)
		{
			// A null remaining allocation becomes int.MaxValue, so callers can compare quantities
			// against it without a null check and treat it as unlimited.
			return AllocationsCalculator.GetRemainingAllocation(shipDate, itemNid) ?? int.MaxValue;
		}

		public ItemAllocation GetItemAllocation(ShortDate shipDate, int itemNid)
		{
			return AllocationsCalculator.GetCustomerItemAllocation(itemNid, shipDate);
		}

		public IEnumerable<ItemAllocation> GetAllocations(ShortDate shipDate)
		{
			return AllocationsCalculator.GetAllocations(shipDate);
		}

		public IEnumerable<ItemAllocation> GetAllocations()
		{
			return AllocationsCalculator.GetAllocations();
		}

		public bool HasAllocation(ShortDate shipDate, int itemNid)
		{
			return AllocationsCalculator.HasAllocation(shipDate, itemNid);
		}
	}
}
