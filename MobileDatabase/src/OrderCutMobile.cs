using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase
{
	/// <summary>
	/// Handheld version of the order cut. The base class drives the cutting and calls back here to
	/// decide which lines are over-committed and by how much.
	/// </summary>
	public class OrderCutMobile : OrderCut
	{
		private MobileCache _mobileCache;
		private readonly AvailableInventory _availableInventory;
		private readonly int _customerNid;

		public OrderCutMobile(MobileCache mobileCache, Order orderToCut, CutMode cutMode, bool onlyCutNewLines, AvailableInventory availableInventory, int customerNid)
		{
			_availableInventory = availableInventory;
			_mobileCache = mobileCache;
			_customerNid = customerNid;
			// The auto-cut exclusion product set comes from the handheld record, so every cut made
			// on this device uses the same exclusions.
			Init(mobileCache, orderToCut, cutMode, onlyCutNewLines, mobileCache.MobileDownload.HandheldRecord.AutoCutExclusionProductSetNid);
		}

		protected override bool IsLineOverCommitted(OrderLine originalLine)
		{
			//If there is no ship qty then just ignore this line, because we're going to remove it.
			if (originalLine.QtyShipped <= 0)
				return false;

			//Also, if it's a line without an item, ignore it.
			if (originalLine.ItemNid == 0)
				return false;

			Download.ItemRecord originalItem = _mobileCache.MobileDownload.ItemRecord(originalLine.ItemNid);

			if (originalItem.IsBillingCode || originalItem.IsEmpty)
				return false;

			// Backorder status is read from the alt-pack family item, so every pack in a family is
			// treated as backordered when the family is.
			Download.ItemRecord groupingItem = (originalItem.AltPackFamilyNid == originalLine.ItemNid)
				? originalItem
				: _mobileCache.MobileDownload.ItemRecord(originalItem.AltPackFamilyNid);


			//If grouping item has an out of stock date after today (which really means it's in backorder) then it's over committed.
			if (groupingItem.OutOfStockDate.HasValue && groupingItem.OutOfStockDate > System.DateTime.Today)
				return true;

			// Stock is checked in the warehouse of the order's ship-to customer, not a fixed
			// warehouse.
			int whseNid = _mobileCache.GetCustomerInfo(_originalOrder.ToCusNid).WhseNid;

			return _availableInventory.IsOverCommitted(whseNid, originalLine.ItemNid, _originalOrder.IsPresell, _customerNid);
		}

		protected override CaseQty GetExcessQty(Order orderToCut, OrderLine originalLine)
		{
			int whseNid = _mobileCache.GetCustomerInfo(orderToCut.ToCusNid).WhseNid;

			// When no over-committed quantity is returned, the excess is zero, so nothing is cut
			// from the line.
			return _availableInventory.OverCommittedQty(whseNid, originalLine.ItemNid, orderToCut.IsPresell, orderToCut.ToCusNid) ?? CaseQty.Zero;
		}

		/// <summary>
		/// Left empty on purpose: the handheld needs no extra step after an over-commit cut.
		/// </summary>
		protected override void ExtraOverCommitLogic(OrderCut.OrderLineWithCuts cutLine)
		{
		}
	}
}
