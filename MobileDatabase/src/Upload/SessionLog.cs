/*
 * Records what happens during a session as log entries for upload. SessionLogEntry turns its
 * fields into a tab-separated TokenBlob string and rebuilds itself from one. The static SessionLog
 * helpers pass entries to the cache's MobileUpload and pick fixed messages for hold and void
 * changes. For quantity, price, deposit and discount changes they compare the order against the
 * downloaded delivery with the same order number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase.Upload
{
	public class SessionLogEntry
	{
		public DateTime TimeStamp { get; set; }
		public string LogRecKey { get; set; }
		public string TicketNumber { get; set; }
		public string Description { get; set; }
		public string StatusIndicator { get; set; }
		public string Issued { get; set; }
		public string Due { get; set; }

		public SessionLogEntry()
		{
		}

		/// <summary>
		/// Every field is written in the same order each time. Null strings go out as empty values,
		/// and a TimeStamp of DateTime.MinValue is written as an empty value.
		/// </summary>
		public string ToBlob()
		{
			TokenBlob blob = new TokenBlob();
			blob.AddDateTime((char)eToken.TimeStamp, TimeStamp);
			blob.AddString((char)eToken.LogRecKey, LogRecKey);
			blob.AddString((char)eToken.TicketNumber, TicketNumber);
			blob.AddString((char)eToken.Description, Description);
			blob.AddString((char)eToken.StatusIndicator, StatusIndicator);
			blob.AddString((char)eToken.Issued, Issued);
			blob.AddString((char)eToken.Due, Due);
			return blob.ToString();
		}

		/// <summary>
		/// Fields may arrive in any order. Tokens not in eToken are skipped by the switch, and
		/// absent tokens leave the property at its default, so an empty TimeStamp comes back as
		/// DateTime.MinValue.
		/// </summary>
		public SessionLogEntry(string blob)
			: this()
		{
			foreach (TokenBlob.Field f in TokenBlob.Tokens(blob))
			{
				eToken token = (eToken)f.Token;
				switch (token)
				{
					case eToken.TimeStamp:
						TimeStamp = f.DateTimeValue;
						break;
					case eToken.LogRecKey:
						LogRecKey = f.StringValue;
						break;
					case eToken.TicketNumber:
						TicketNumber = f.StringValue;
						break;
					case eToken.Description:
						Description = f.StringValue;
						break;
					case eToken.StatusIndicator:
						StatusIndicator = f.StringValue;
						break;
					case eToken.Issued:
						Issued = f.StringValue;
						break;
					case eToken.Due:
						Due = f.StringValue;
						break;

				}
			}
		}

		/// <summary>
		/// Each value is the single character written before a field in the blob, so changing one
		/// makes earlier blobs unreadable for that field.
		/// </summary>
		private enum eToken
		{
			TimeStamp = 'l',
			LogRecKey = 'k',
			TicketNumber = 't',
			Description = 'd',
			StatusIndicator = 's',
			Issued = 'i',
			Due = 'u',
		}
	}
}

namespace MobileDatabase
{
	public static class SessionLog
	{
		public static void AddSessionLogEntry(MobileCache mobileCache, 
			int? cusNid, int? ticketNumber, string description, string statusIndicator, int? issued, decimal? due)
		{
			AddSessionLogEntry(mobileCache, cusNid, ticketNumber, description, statusIndicator, issued, due, null);
		}

		public static void AddSessionLogEntry(MobileCache mobileCache,
			int? cusNid, int? ticketNumber, string description, string statusIndicator, 
			int? issued, decimal? due, int? empNid)
		{
			// Does nothing when there is no cache or no upload object; the order logging below
			// calls MobileUpload without this check.
			if (mobileCache != null && mobileCache.MobileUpload != null)
				mobileCache.MobileUpload.AddSessionLogEntry(cusNid, ticketNumber, description, statusIndicator, issued, due, empNid);
		}

		public enum eSessionLoggingType
		{
			QtyPriceDepositDiscount = 0,
			HoldOrder = 1,
			VoidOrder = 2,
		}

		public static void AddSessionLoggingForOrder(MobileCache mobileCache, eSessionLoggingType loggingType, Order order, int currentCustomerRecNid)
		{
			switch (loggingType)
			{
				case eSessionLoggingType.QtyPriceDepositDiscount:
					DownloadedDeliveryChanges.AddSessionLoggingForChangesFromDownloadedDelivery(mobileCache, order);
					break;
				case eSessionLoggingType.HoldOrder:
					// Both hold branches add an end event after their entry; the void branch below
					// adds only the entry.
					if (order.HeldStatus)
					{
						mobileCache.MobileUpload.AddSessionLogEntry(currentCustomerRecNid, order.OrderNumber, "Placed order on hold", null, null, null);
						mobileCache.MobileUpload.AddSessionLogEndEvent();
					}
					else
					{
						// removed hold
						mobileCache.MobileUpload.AddSessionLogEntry(currentCustomerRecNid, order.OrderNumber, "Removed hold on order", null, null, null);
						mobileCache.MobileUpload.AddSessionLogEndEvent();
					}
					break;
				case eSessionLoggingType.VoidOrder:
					if (order.IsVoided)
						mobileCache.MobileUpload.AddSessionLogEntry(currentCustomerRecNid, order.OrderNumber, "Voided delivery", null, null, null);
					else
						mobileCache.MobileUpload.AddSessionLogEntry(currentCustomerRecNid, order.OrderNumber, "Un-voided delivery", null, null, null);
					break;
			}
		}

		static class DownloadedDeliveryChanges
		{
			public static void AddSessionLoggingForChangesFromDownloadedDelivery(MobileCache mobileCache, Order order)
			{
				List<string> lines = new List<string>();
				// Only the first downloaded delivery with the same order number is compared.
				// Without one, quantity changes are not reported, but manual edits still are.
				OrderBlob downloadedDelivery = mobileCache.DownloadedDeliveries.FirstOrDefault(x => x.OrderNumber == order.OrderNumber);
				if (downloadedDelivery != null)
				{
					var downloadedQtys = downloadedDelivery.Lines.Where(x => !x.IsDiscountOnlyLine && x.QtyShipped > 0).ToLookup(x => x.ItemNid);
					int[] downloadedQtyItemNids = downloadedQtys.Select(x => x.Key).ToArray();
					// Delivered lines are limited to items that were in the download, so items
					// added during delivery never produce a quantity line.
					var deliveredQtys = order.OrderLines.Where(
						x => !x.IsDiscountOnlyLine && x.QtyShipped > 0 && downloadedQtys.Contains(x.ItemNid)).ToLookup(x => x.ItemNid);
					foreach (int itemNid in downloadedQtyItemNids)
					{
						// Quantities are summed per item across lines, and an item missing from
						// the delivered lookup sums to 0. Example: downloaded lines of 3 and 2
						// against one delivered line of 4 give "Qty chg -> name: 5 to 4".
						int downloadedQty = downloadedQtys[itemNid].Sum(x => x.QtyShipped);
						int deliveredQty = deliveredQtys[itemNid].Sum(x => x.QtyShipped);
						if (downloadedQty != deliveredQty)
							lines.Add("Qty chg -> " + mobileCache.GetItemRecName(itemNid) + ": " + downloadedQty.ToString() + " to " + deliveredQty.ToString());
					}
				}

				// One order line can add up to three entries, each showing its new unit value with
				// two decimals.
				foreach (OrderLine orderLine in order.OrderLines)
				{
					if (orderLine.IsManualDiscount)
						lines.Add("Disc chg -> " + orderLine.ItemRecName + ": " + orderLine.UnitDisc.ToString("0.00"));
					if (orderLine.IsManualPrice)
						lines.Add("Price chg -> " + orderLine.ItemRecName + ": " + orderLine.UnitPrice.ToString("0.00"));
					if (orderLine.IsManualDeposit)
						lines.Add("Dpst chg -> " + orderLine.ItemRecName + ": " + orderLine.UnitDeposit.ToString("0.00"));
				}

				if (lines.Any())
				{
					// A header entry goes first, then one entry per change. All of them are logged
					// under the order's ToCusNid rather than the current customer passed to
					// AddSessionLoggingForOrder.
					mobileCache.MobileUpload.AddSessionLogEntry(order.ToCusNid, order.OrderNumber,
						"Changes were recorded as delivery was being made", null, null, null);
					foreach (string line in lines)
						mobileCache.MobileUpload.AddSessionLogEntry(order.ToCusNid, order.OrderNumber, line, null, null, null);
				}
			}
		}
	}
}
