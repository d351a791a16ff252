using System;
using System.Collections.Generic;
using System.Linq;

using sollevik;

using MobileDatabase.Download;

using sollevik.PricingLogic;

namespace MobileDatabase
{
	public class InMarketInventory
	{
		private readonly MobileCache _cache;
		private readonly Dictionary<int, int> _downloadedQtyByItemNid;

		public InMarketInventory(MobileCache cache, Employee employee)
		{
			if (cache == null)
			{
				throw new ArgumentNullException("cache");
			}
			if (employee == null)
			{
				throw new ArgumentNullException("employee");
			}

			_cache = cache;

			_downloadedQtyByItemNid = employee.InMarketInventory
				.GroupBy(pair => pair.ItemNid)
				.ToDictionary
				(
					g => g.Key,	// ItemNid
					g => g.Sum(x => x.Quantity)		// total qty
				);
		}

		public IEnumerable<int> GetItemNidsWithInventory(OrderBlob currentOrder)
		{
			IEnumerable<int> itemNids = 
				from l in currentOrder.Lines
				select l.ItemNid into i
				where i != 0
				select i;
			return GetItemNidsWithInventoryCore(itemNids, itemNid => GetQtyForItem(itemNid, currentOrder));
		}

		public IEnumerable<int> GetItemNidsWithInventory(Order currentOrder)
		{
			IEnumerable<int> itemNids =
				from l in currentOrder.OrderLines
				select l.ItemNid into i
				where i != 0
				select i;
			return GetItemNidsWithInventoryCore(itemNids, itemNid => GetQtyForItem(itemNid, currentOrder));
		}

		private IEnumerable<int> GetItemNidsWithInventoryCore(IEnumerable<int> itemNids, Func<int, int> getQtyForItem)
		{
			var handheldRecord = _cache.MobileDownload.HandheldRecord;
			// Order lines from in-market orders count only when the handheld has an in-market
			// order type set.
			if (handheldRecord.InMarketOrderTypeNid != null)
			{
				// get a list of all uploaded and downloaded orders
				var allOrders = _cache.GetAllDownloadedAndUploadedOrders();

				var inMarketOrders = allOrders
					.Where(o => o.IsDelivered && handheldRecord.IsInMarketOrderType(o.OrderTypeNid));

				IEnumerable<int> itemNidsOfOrdersInMarket =
					from o in inMarketOrders
					from l in o.Lines
					select l.ItemNid;

				// add the item nids of in-market orders to the list of item nids
				itemNids = itemNids.Concat(itemNidsOfOrdersInMarket);
			}
			
			// also add the contents of in-market inventory
			itemNids = itemNids.Concat(_downloadedQtyByItemNid.Keys).Distinct();

			// filter by those that have inventory remaining
			itemNids = itemNids.Where(itemNid =>
									  {
										  var availableQty = getQtyForItem(itemNid);
										  return 0 < availableQty;
									  });
			return itemNids;
		}

		public int GetQtyForItem(int itemNid, OrderBlob currentOrder)
		{
			// Item still exists on the current blob being edited. Since it might have changed qty or something, 
			// we will need to find that item so we add its qty to the available count. Note qty will also be negative
			// if it's a return item. Since the available count also uses negative, they will cancel each other out.
			// It's how a return item stays available to add qty to.
			int tempAvailable = GetQtyFromUploadedOrder(currentOrder, itemNid);
			return GetQtyForItem(itemNid, currentOrder.OrderNumber, tempAvailable);
		}

		public int GetQtyForItem(int itemNid, Order currentOrder)
		{
			// Item still exists on the current blob being edited. Since it might have changed qty or something, 
			// we will need to find that item so we add its qty to the available count. Note qty will also be negative
			// if it's a return item. Since the available count also uses negative, they will cancel each other out.
			// It's how a return item stays available to add qty to.
			int tempAvailable = GetQtyFromUploadedOrder(currentOrder, itemNid);
			return GetQtyForItem(itemNid, currentOrder.OrderNumber, tempAvailable);
		}

		public int GetQtyForItem(int itemNid, int? orderNumberToExclude, int additionalQty)
		{
			// get the qty we had available when we downloaded
			int qtyFromDownload = GetQtyFromDownload(itemNid);

			// subtract the qty sold against this stock on uploaded orders (or add if they were a return)
			int qtyFromSales = GetQtyFromUpload(itemNid, orderNumberToExclude);

			// temp may use negative
			int available = qtyFromDownload + qtyFromSales + additionalQty;

			return available;
		}

		private int GetQtyFromDownload(int itemNid)
		{
			// Items never downloaded count as zero, so their availability comes only from order
			// quantities.
			return _downloadedQtyByItemNid.GetOrDefault(itemNid);
		}

		private int GetQtyFromUpload(int itemNid, int? orderNumberToExclude)
		{
			var handheldRecord = _cache.MobileDownload.HandheldRecord;

			if (handheldRecord.InMarketOrderTypeNid == null) return 0;	// no in-market orders, therefore no qty sold by these orders

			IEnumerable<OrderBlob> ordersFromUpload = _cache.GetAllUploadedOrders(0)
				.Where(o => !o.IsVoided && handheldRecord.IsInMarketOrderType(o.OrderTypeNid));

			if (orderNumberToExclude != null)
			{
				ordersFromUpload = ordersFromUpload.Where(o => o.OrderNumber != orderNumberToExclude.Value);
			}

			// the qty sold on uploaded orders except for the current order being edited
			var qtyFromUploadedOrders = ordersFromUpload.Sum(o => GetQtyFromUploadedOrder(o, itemNid));

			return qtyFromUploadedOrders;
		}

		private int GetQtyFromUploadedOrder(OrderBlob orderFromUpload, int itemNid)
		{
			if (orderFromUpload == null) return 0;
			// Lines for the same item are summed, so an order that has both a delivery and a
			// return of one item nets them, e.g. +5 and -2 give 3.
			int qtySoldOnUploadOrder = orderFromUpload.Lines.Where(l => l.ItemNid == itemNid).Sum(x => x.QtyOrdered);
			return GetQtyFromUploadedOrderCore(itemNid, qtySoldOnUploadOrder, orderFromUpload.OrderNumber);
		}

		private int GetQtyFromUploadedOrder(Order orderFromUpload, int itemNid)
		{
			if (orderFromUpload == null) return 0;
			int qtySoldOnUploadOrder = orderFromUpload.OrderLines.Where(l => l.ItemNid == itemNid).Sum(x => x.QtyOrdered);
			return GetQtyFromUploadedOrderCore(itemNid, qtySoldOnUploadOrder, orderFromUpload.OrderNumber);
		}

		private int GetQtyFromUploadedOrderCore(int itemNid, int qtySoldOnUploadOrder, int orderNumber)
		{
			// any sales that we will add back just to be put back
			// onto the current order we're editing because we might have saved
			// the order once and just want it to have the same qty (e.g. not effect
			// the max qty available). invert the quantity we subtracted above for
			// the uploaded version, not to be confused w/the "added" qty from the edited order
			int additionalQty = -qtySoldOnUploadOrder;

			// subtract any sales we might have already made on
			// the downloaded version of this order
			var downloadedVersionOfOrder = _cache.GetDownloadedVersionOfOrder(orderNumber);
			var qtySoldAlready = (downloadedVersionOfOrder != null)
				? downloadedVersionOfOrder.Lines.Where(l => l.ItemNid == itemNid).Sum(x => x.QtyOrdered)
				: 0;

			// this is the logic that removes returns from the order upon delivery we're currently editing
			int additionalTemp = additionalQty - qtySoldAlready;
			return additionalTemp;
		}

		#region Filtering items

		/// <summary>
		/// Returns an IEnumerable that will filter out items when enumerating and checking against deliverability criteria, including
		/// opposite-sign qty.
		/// </summary>
		public IEnumerable<ItemRecord> FilterItemsForCounterpartEnforcement(ItemRecord[] items, Order order, bool isEnteringPickupOrCredit)
		{
			foreach(var item in items)
			{
				var isSingle = CanAddItemToOrderWithCounterpartEnforcement(item, order, isEnteringPickupOrCredit);
				if (isSingle)
				{
					yield return item;
				}
			}
		}

		public bool CanAddItemToOrderWithCounterpartEnforcement(ItemRecord item, Order order, bool isEnteringPickupOrCredit)
		{
			int itemNid = item.ItemNid;
			var existingLines = order.OrderLines.Where(x => x.ItemNid == itemNid).ToArray();
			// An item not already on the order is never offered under counterpart enforcement.
			if (!existingLines.Any()) return false;
			bool hasMixedPosNegLines = existingLines.Any(x => x.QtyShipped < 0) && existingLines.Any(x => 0 < x.QtyShipped);
			if (existingLines.Length > 1)
			{
				// just because this item is a delivery/pickup opposite of the incoming item, doesn't mean we
				// have to add the incoming item -- we could just edit the qty of one of the existing lines;
				// no reason to steer them in the wrong direction (create another line and clutter the order)
				if (hasMixedPosNegLines)
				{
					return true;
				}
			}

			// Net shipped qty decides the direction: a pickup is allowed against a net delivery,
			// and a delivery against a net pickup.
			int existingQty = existingLines.Sum(x => x.QtyShipped);
			if(isEnteringPickupOrCredit && 0 < existingQty)
			{
				return true;
			}
			if (!isEnteringPickupOrCredit && existingQty < 0)
			{
				return true;
			}
			return false;
		}

		public bool OrderNeedsCounterpartEnforcement(Order order, bool isEnteringPickupOrCredit)
		{
			int whseNid = order.WhseNid;
			// A zero warehouse falls back to the salesperson's home warehouse.
			if (whseNid == 0)
			{
				// mixed orders won't have a wh nid, so use the slsman's as defined as home wh
				var employee = _cache.MobileDownload.Employee(order.SlsEmpNid);
				whseNid = employee.WhseNid;
			}
			var warehouse = _cache.MobileDownload.Warehouse(whseNid);
			var sameItemOnlyForInMarket = warehouse.InMarketSameProduct;
			if (!sameItemOnlyForInMarket) return false;

			// if they are not already delivering/pickup on this order, then they would never
			// yet have any pos/neg lines for the same item; no additional priming work is required
			var first = order.OrderLines.FirstOrDefault();
			if (first == null)
			{
				// An empty order never needs enforcement, whichever direction is being entered.
				if (isEnteringPickupOrCredit) return false;
				return false;
			}
			// Enforcement is needed only when the first line's direction is the opposite of what
			// is being entered.
			if (first.IsReturnLine == isEnteringPickupOrCredit) return false;
			return true;
		}
		#endregion Filtering items
	}
}
