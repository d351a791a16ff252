using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase
{
	public class CustomerItemHistory
	{
		/// <summary>
		/// With includePrimaryPack every alt pack nid of the item is searched; otherwise item nid 0
		/// gives an empty array, which means the whole history.
		/// </summary>
		internal CustomerItemHistory(MobileCache mobileCache, int cusNid, int itemNid, int activeOrderToIgnore, ShortDate earliestDate, bool includePrimaryPack)
			: this(mobileCache, cusNid, includePrimaryPack ? mobileCache.GetAltPackNids(itemNid).ToArray(): itemNid == 0 ? new int[] { } : new int[] { itemNid }, activeOrderToIgnore, earliestDate)
		{
		}

		internal CustomerItemHistory(MobileCache mobileCache, int cusNid, int[] itemNids, int activeOrderToIgnore, ShortDate? earliestOrderedDate)
		{
			IEnumerable<Download.CusItemSale> sales = GetCusItemSales(mobileCache, cusNid, itemNids, activeOrderToIgnore);
			if (earliestOrderedDate != null)
				sales = sales.Where(x => x.OrderedDate >= earliestOrderedDate.Value);
			// Newest delivery first; the date filter runs before sorting.
			Lines = sales.OrderByDescending(sale => sale.DeliveryDate).ToArray();
		}

		public Download.CusItemSale[] Lines { get; private set; }

		public static IEnumerable<Download.CusItemSale> GetAllCusItemSales(MobileCache mobileCache, int cusNid, int activeOrderToIgnore)
		{
			return GetCusItemSales(mobileCache, cusNid, new int[0], activeOrderToIgnore);
		}

		/// <summary>
		/// Lazily yields on-device and uploaded orders first, then downloaded history, skipping any
		/// order number already seen so an order appears once. Enumerating twice repeats the whole
		/// lookup.
		/// </summary>
		public static IEnumerable<Download.CusItemSale> GetCusItemSales(MobileCache mobileCache, int cusNid, ICollection<int> allItemNids, int activeOrderToIgnore)
		{
			//Includes both all orders downloaded from the server and all processed orders on the handheld
			System.Collections.Generic.HashSet<int> processedOrderNumbers = new System.Collections.Generic.HashSet<int>();
			// Marking the active order as processed up front keeps it out of both sources.
			if (activeOrderToIgnore > 0)
				processedOrderNumbers.Add(activeOrderToIgnore);

			//Generate a hash of the item nids we are interested in, if the array came in
			//with any items. otherwise we report on the entire history
			RecNidSet itemNids;
			// Null or empty item list means no item filter.
			if (allItemNids == null || allItemNids.Any() == false)
				itemNids = null;
			else
				itemNids = new RecNidSet(allItemNids);

			var promoMap = new Dictionary<int, bool>();

			//iterate all historical sales
			var orders = (cusNid == 0) ? mobileCache.GetAllDownloadedAndUploadedOrders() : mobileCache.GetAllDownloadedAndUploadedOrders(cusNid);
			foreach (OrderBlob order in orders)
			{
				//Only look at this order if we haven 't' processed it yet.
				if (!processedOrderNumbers.Add(order.OrderNumber))
					continue;

				foreach (var line in order.Lines)
				{
					//Only report history if this line is the one we are interested in
					if (itemNids != null && itemNids.Contains(line.ItemNid) == false)
						continue;

					bool isPromoAdchgIgnoredOnReturns = false;
					// Promo lookups are cached per promo nid; lines with no promo keep false.
					if (line.Promo1Nid > 0 && promoMap.TryGetValue(line.Promo1Nid, out isPromoAdchgIgnoredOnReturns) == false)
						promoMap[line.Promo1Nid] = isPromoAdchgIgnoredOnReturns = mobileCache.PromoIsAdditionFeeIgnoresHistoryForReturns(line.Promo1Nid);

					var sale = new Download.CusItemSale(
						 line.ItemNid
						,order.ShippedDate
						,order.IsDelivered
						,line.QtyShipped
						,line.QtyOrdered
						,(Money4Long)line.UnitPrice
						,line.UnitDisc
						,line.UnitDeposit
						,order.OrderNumber
						,order.OrderedDate
						,line.CMAOnAmt
						,line.CTMOnAmt
						,line.CCFOnAmt
						,line.Seq
						,line.AutoFreeGoodsLine
						,line.CMAOffAmt
						,line.CTMOffAmt
						,line.CCFOffAmt
						,isPromoAdchgIgnoredOnReturns);

					yield return sale;
				}
			}

			//Iterate through _all_ historical sales in the mobile database
			IEnumerable<Download.CusItemSale> salesToProcess;
			// Customer nid 0 means every customer. This runs only after the first loop, so
			// processedOrderNumbers is complete when the downloaded sales are filtered.
			if (cusNid == 0)
				salesToProcess = mobileCache.MobileDownload.AllCustomers.SelectMany(customer => GetItemSalesForCustomer(mobileCache, customer, allItemNids, processedOrderNumbers));
			else
				salesToProcess = GetItemSalesForCustomer(mobileCache, mobileCache.MobileDownload.Customer(cusNid), allItemNids, processedOrderNumbers);

			foreach (Download.CusItemSale sale in salesToProcess)
				yield return sale;
		}

		private static IEnumerable<Download.CusItemSale> GetItemSalesForCustomer(MobileCache mobileCache, Download.Customer customer, ICollection<int> allItemNids, System.Collections.Generic.HashSet<int> processedOrderNumbers)
		{
			IEnumerable<Download.CusItemSale> itemSalesForCustomer;
			if (allItemNids != null && allItemNids.Any())
			{
				// fetching all item sales for cus, then item, may be more efficient than fetching skipping orders for item
				itemSalesForCustomer = customer.GetCusItemSales(allItemNids);
			}
			else
			{
				itemSalesForCustomer = customer.GetCusItemSalesSortedByOrderedDate();
			}

			// The filter reads the shared set lazily, so it must be enumerated after the order
			// loop above.
			var salesToProcess = itemSalesForCustomer.Where(line => !processedOrderNumbers.Contains(line.OrderNumber));
			return salesToProcess;
		}
	}
}
