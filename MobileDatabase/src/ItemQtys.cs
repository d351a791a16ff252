/*
 * Totals quantities per alt-pack family nid as CaseQty values, converting each item with the
 * cache's alt-pack conversion. Constructors take the cache directly or from an order or item
 * transfer, then pass qualifying lines through Add, and voided documents add nothing.
 * GetQtyForAltPackFamilyNid reads a total back, giving CaseQty.Zero for a family never added.
 */
using System.Collections.Generic;
using sollevik;
using sollevik.PricingLogic;
using System.Linq;

namespace MobileDatabase
{
	public class ItemQtys
	{
		private OrderCalculatorCache orderCalculatorCache;
		private Dictionary<int, CaseQty> qtys = new Dictionary<int, CaseQty>();

		public ItemQtys(OrderCalculatorCache orderCalculatorCache)
		{
			this.orderCalculatorCache = orderCalculatorCache;
		}
		public ItemQtys(Order order, bool deliveriesOnly)
		{
			orderCalculatorCache = order.OrderCalculatorCache;
			// Only lines with inventory impact count; with deliveriesOnly set, lines with a
			// negative QtyShipped are skipped too.
			if (!order.IsVoided)
				foreach (var line in order.OrderLines.Where(line => line.HasInventoryImpact))
					if (!deliveriesOnly || line.QtyShipped >= 0)
						Add(line.ItemNid, line.AltPackFamilyNid, line.QtyShipped);
		}

		public ItemQtys(ItemTransfer itemTransfer)
		{
			orderCalculatorCache = itemTransfer.OrderCalculatorCache;
			if (!itemTransfer.IsVoided)
				foreach (var line in itemTransfer.Lines)
					if (line.QtyShipped != 0)
						Add(line.ItemNid, line.AltPackFamilyNid, line.QtyShipped);
					else if (line.QtyWriteoff != 0)
						Add(line.ItemNid, line.AltPackFamilyNid, line.QtyWriteoff);
		}

		public void Add(int ItemNid, int AltPackFamilyNid, int Qty)
		{
			// An item nid of 0 is ignored.
			if (ItemNid == 0)
				return;

			CaseQty cq = new CaseQty(Qty, orderCalculatorCache.GetAltPackConversion(ItemNid));

			CaseQty exists;
			// Different items in one family sum into a single entry through CaseQty addition.
			if (qtys.TryGetValue(AltPackFamilyNid, out exists) == false)
				qtys[AltPackFamilyNid] = cq;
			else
				qtys[AltPackFamilyNid] = exists + cq;
		}

		public CaseQty GetQtyForAltPackFamilyNid(int AltPackFamilyNid)
		{
			CaseQty retVal;
			if (qtys.TryGetValue(AltPackFamilyNid, out retVal) == false)
				return CaseQty.Zero;

			return retVal;
		}
	}
}
