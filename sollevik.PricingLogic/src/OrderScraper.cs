/*
 * Compares two snapshots of the same order and turns the differences into readable change records
 * and per-item price-change summaries. Each Order is copied into a ScrapeableOrder, and its lines
 * are reduced to one ScrapeableItem per ItemNid: discount-only lines are first rolled into the
 * line before them, then lines are grouped by item. An instance holds an old and a new snapshot,
 * so ScrapeOldOrder and ScrapeNewOrder must both run before GetScrapedChanges, GetPriceChanges,
 * OldOrderNumber or RenumberNewOrder are used; the static ScrapeForChanges and GetPriceChanges do
 * this in that order. Change records can be packed into a '~'-delimited text blob and parsed back
 * into records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace sollevik.PricingLogic
{
	/// <summary>
	/// Holds one old and one new snapshot at a time; calling a Scrape method again replaces that
	/// snapshot, and the change methods compare whatever pair is currently held.
	/// </summary>
	public class OrderScraper
	{
		/// <summary>
		/// Set only by ScrapeOldOrder; until then it is null, and OldOrderNumber, GetScrapedChanges
		/// and GetPriceChanges throw when they read it.
		/// </summary>
		private ScrapeableOrder OldOrder;
		/// <summary>
		/// Set only by ScrapeNewOrder and changed afterwards only by RenumberNewOrder.
		/// </summary>
		private ScrapeableOrder NewOrder;

		/// <summary>
		/// Copies the header values and collapsed items out of an Order, so later changes to that
		/// Order object do not change the snapshot.
		/// </summary>
		private class ScrapeableOrder
		{
			public decimal TotalFreight { get; set; }
			public int DrvEmpNid { get; set; }
			public int PaymentTermsNid { get; set; }
			public int DeliveryChargeNid { get; set; }
			public int OrderNumber { get; set; }
			public bool IsCharge { get; set; }
			public int ToCusNid { get; set; }
			public int SlsEmpNid { get; set; }
			public int WhseNid { get; set; }
			public DateTime ShippedDate { get; set; }
			public ScrapeableItem[] Items { get; set; }

			public ScrapeableOrder(Order order)
			{
				TotalFreight = order.TotalFreight;
				DrvEmpNid = order.DrvEmpNid;
				PaymentTermsNid = order.PaymentTermsNid;
				DeliveryChargeNid = order.DeliveryChargeNid;
				OrderNumber = order.OrderNumber;
				IsCharge = order.IsCharge;
				ToCusNid = order.ToCusNid;
				SlsEmpNid = order.SlsEmpNid;
				// The snapshot's WhseNid comes from the order's HostWhseNid.
				WhseNid = order.HostWhseNid;
				ShippedDate = order.ShippedDate;
				// CollapseLines groups lines by ItemNid, so each ItemNid appears at most once
				// here; the ToDictionary calls later rely on this and would throw on a repeated
				// key.
				Items = CollapseLines(order.OrderLines).ToArray();
			}
		}

		/// <summary>
		/// One collapsed item line. An ItemNid of 0 is treated as an order note, not a product
		/// line.
		/// </summary>
		private class ScrapeableItem
		{
			public int ItemNid { get; set; }
			public int QtyOrdered { get; set; }
			public int QtyShipped { get; set; }
			public int QtyCloseDateRequested { get; set; }
			public int QtyCloseDateShipped { get; set; }
			public int QtyFree { get; set; }
			/// <summary>
			/// Null only when none of the collapsed source lines had an original shipped quantity.
			/// </summary>
			public int? OriginalQtyShipped { get; set; }
			public decimal UnitPrice { get; set; }
			public bool IsManualPrice { get; set; }
			/// <summary>
			/// Discount for units that are not fully free; fully free lines report zero here and
			/// show up in QtyFree instead.
			/// </summary>
			public decimal NonFreeUnitDisc { get; set; }
			public bool IsManualDiscount { get; set; }
			public decimal UnitDeposit { get; set; }
			public bool IsManualDeposit { get; set; }
			public decimal UnitCRV { get; set; }
			public decimal UnitFreight { get; set; }
			public decimal UnitDeliveryCharge { get; set; }
			public decimal UnitCMA { get; set; }
			public decimal UnitCTM { get; set; }
			public decimal UnitCCF { get; set; }
		}

		/// <summary>
		/// One change record. ItemNid is null for order-level changes. ChangedByEmpNid, ChangedDate
		/// and IsWebServiceAutoChange are not set by this class, and the blob format does not carry
		/// them.
		/// </summary>
		public class OrderScraperResultLine
		{
			public int CusNid { get; set; }
			public int SessionNid { get; set; }
			public int PresellerEmpNid { get; set; }
			public int ChangedByEmpNid { get; set; }
			public int OrderNumber { get; set; }
			public int? ItemNid { get; set; }
			public DateTime ChangedDate { get; set; }
			public bool IsWebServiceAutoChange { get; set; }
			public string ChangeDescription { get; set; }
		}

		/// <summary>
		/// Joins the tokens with '~'. For example, two records for customer 7, order 100, session 3
		/// and preseller 2, with ItemNid 5 and then null, produce
		/// "CusNid=7~ItemNid=5~OrderNumber=100~SessionNid=3~PresellerEmpNid=2~ChangeDescription=A~ItemNid=0~ChangeDescription=B".
		/// </summary>
		public static string GetScraperBlob(IEnumerable<OrderScraperResultLine> lns)
		{
			return String.Join("~", GetScraperBlobLines(lns).ToArray());
		}

		/// <summary>
		/// Emits a key token only when its value differs from the value last written, so shared
		/// context is written once and carried forward. Because every running value starts at 0, a
		/// field that is 0 on the first record is never written, which GetScraperResultLines reads
		/// back as 0 anyway.
		/// </summary>
		private static IEnumerable<String> GetScraperBlobLines(IEnumerable<OrderScraperResultLine> lns)
		{
			int CusNid = 0;
			int ItemNid = 0;
			int OrderNumber = 0;
			int SessionNid = 0;
			int PresellerEmpNid = 0;

			foreach (OrderScraperResultLine ln in lns)
			{
				if (CusNid != ln.CusNid)
				{
					CusNid = ln.CusNid;
					yield return @"CusNid=" + CusNid;
				}

				// A null ItemNid is written as 0, and the parser turns 0 back into null.
				if (ItemNid != (ln.ItemNid ?? 0))
				{
					ItemNid = (ln.ItemNid ?? 0);
					yield return @"ItemNid=" + ItemNid;
				}

				if (OrderNumber != ln.OrderNumber)
				{
					OrderNumber = ln.OrderNumber;
					yield return @"OrderNumber=" + OrderNumber;
				}

				if (SessionNid != ln.SessionNid)
				{
					SessionNid = ln.SessionNid;
					yield return @"SessionNid=" + SessionNid;
				}

				if (PresellerEmpNid != ln.PresellerEmpNid)
				{
					PresellerEmpNid = ln.PresellerEmpNid;
					yield return @"PresellerEmpNid=" + PresellerEmpNid;
				}

				// A description with several lines becomes several ChangeDescription tokens, and
				// each one is parsed back as its own record. Runs of '~' or whitespace become one
				// space so a description cannot split the blob, then the text is trimmed. A null
				// ChangeDescription throws here.
				string[] lines = ln.ChangeDescription.Split('\n');
				foreach (var x in lines.Select(x => Regex.Replace(x, @"[~\s]+", @" ").Trim()))
				{
					yield return @"ChangeDescription=" + x;
				}
			}
		}

		/// <summary>
		/// Reverses GetScraperBlobLines by keeping the last value seen for each key and emitting a
		/// record with those values at every ChangeDescription token. Tokens without '=' and
		/// unknown keys are skipped, and a key value that is not an integer makes Int32.Parse
		/// throw. The method is an iterator, so parsing happens, and fails, only while the result
		/// is enumerated.
		/// </summary>
		public static IEnumerable<OrderScraperResultLine> GetScraperResultLines(string blob)
		{
			int CusNid = 0;
			int ItemNid = 0;
			int OrderNumber = 0;
			int SessionNid = 0;
			int PresellerEmpNid = 0;

			foreach (string token in blob.Split('~'))
			{
				// Only the first '=' separates key from value, so a description that contains '='
				// keeps its full text.
				int equalsIndex = token.IndexOf('=');
				if (equalsIndex < 0) continue;

				string left = token.Substring(0, equalsIndex);
				string right = token.Substring(equalsIndex + 1);
				switch (left)
				{
					case @"CusNid":
						CusNid = Int32.Parse(right);
						break;

					case @"ItemNid":
						ItemNid = Int32.Parse(right);
						break;

					case @"OrderNumber":
						OrderNumber = Int32.Parse(right);
						break;

					case @"SessionNid":
						SessionNid = Int32.Parse(right);
						break;

					case @"PresellerEmpNid":
						PresellerEmpNid = Int32.Parse(right);
						break;

					case @"ChangeDescription":
						// A running ItemNid of 0 comes back as null, matching the null-to-0
						// mapping used when the blob is written.
						yield return new OrderScraperResultLine
						{
							CusNid = CusNid,
							ItemNid = ItemNid == 0 ? (int?)null : ItemNid,
							OrderNumber = OrderNumber,
							SessionNid = SessionNid,
							PresellerEmpNid = PresellerEmpNid,
							ChangeDescription = right
						};
						break;
				}
			}
		}

		/// <summary>
		/// Requires ScrapeOldOrder to have been called.
		/// </summary>
		public int OldOrderNumber
		{
			get
			{
				return OldOrder.OrderNumber;
			}
		}

		/// <summary>
		/// Changes only the new snapshot. This affects the OrderNumber on every record from
		/// GetScrapedChanges and whether an "order number" change is reported. GetPriceChanges
		/// reads the old snapshot's number and is not affected.
		/// </summary>
		public void RenumberNewOrder(int newOrderNumber)
		{
			NewOrder.OrderNumber = newOrderNumber;
		}

		public void ScrapeOldOrder(Order oldOrder)
		{
			OldOrder = new ScrapeableOrder(oldOrder);
		}

		public void ScrapeNewOrder(Order newOrder)
		{
			NewOrder = new ScrapeableOrder(newOrder);
		}

		/// <summary>
		/// Builds a scraper for the two orders and returns the lazy change sequence. The orders are
		/// copied before this returns, so later edits to them are not seen.
		/// </summary>
		public static IEnumerable<OrderScraperResultLine> ScrapeForChanges(IDatabaseCache databaseCache, Order OldOrder, Order NewOrder, int SessionNid)
		{
			var scraper = new OrderScraper();
			scraper.ScrapeOldOrder(OldOrder);
			scraper.ScrapeNewOrder(NewOrder);
			return scraper.GetScrapedChanges(databaseCache, SessionNid);
		}

		/// <summary>
		/// Reports header changes first, then added items and removed items, then field changes for
		/// items present in both snapshots. Every record uses the new customer, the old salesperson
		/// as preseller and the new order number. The body runs only during enumeration, so
		/// RenumberNewOrder called before enumerating still changes the OrderNumber written here.
		/// </summary>
		public IEnumerable<OrderScraperResultLine> GetScrapedChanges(IDatabaseCache databaseCache, int SessionNid)
		{
			var CusNid = NewOrder.ToCusNid;
			var PresellerNid = OldOrder.SlsEmpNid;
			var OrderNumber = NewOrder.OrderNumber;

			// Customer values are shown as "name (#key)" through GetNidChangeString.
			if (OldOrder.ToCusNid != NewOrder.ToCusNid) yield return new OrderScraperResultLine
			{
				CusNid = CusNid,
				SessionNid = SessionNid,
				OrderNumber = OrderNumber,
				PresellerEmpNid = PresellerNid,
				ChangeDescription = GetNidChangeString(databaseCache, @"customer", @"Customers", OldOrder.ToCusNid, NewOrder.ToCusNid)
			};

			if (OldOrder.OrderNumber != NewOrder.OrderNumber) yield return new OrderScraperResultLine
			{
				CusNid = CusNid,
				SessionNid = SessionNid,
				OrderNumber = OrderNumber,
				PresellerEmpNid = PresellerNid,
				ChangeDescription = GetChangeString(@"order number", OldOrder.OrderNumber, NewOrder.OrderNumber)
			};

			// Decimal and int comparisons treat 0 as no value, so a freight change from 0 to 15
			// reads "Added order freight charge of 15", and a change from 15 to 0 reads "Removed
			// order freight charge of 15".
			if (OldOrder.TotalFreight != NewOrder.TotalFreight) yield return new OrderScraperResultLine
			{
				CusNid = CusNid,
				SessionNid = SessionNid,
				OrderNumber = OrderNumber,
				PresellerEmpNid = PresellerNid,
				ChangeDescription = GetChangeString(@"order freight charge", OldOrder.TotalFreight, NewOrder.TotalFreight)
			};

			if (OldOrder.DrvEmpNid != NewOrder.DrvEmpNid) yield return new OrderScraperResultLine
			{
				CusNid = CusNid,
				SessionNid = SessionNid,
				OrderNumber = OrderNumber,
				PresellerEmpNid = PresellerNid,
				ChangeDescription = GetNidChangeString(databaseCache, @"delivery driver", @"Employees", OldOrder.DrvEmpNid, NewOrder.DrvEmpNid)
			};

			if (OldOrder.PaymentTermsNid != NewOrder.PaymentTermsNid) yield return new OrderScraperResultLine
			{
				CusNid = CusNid,
				SessionNid = SessionNid,
				OrderNumber = OrderNumber,
				PresellerEmpNid = PresellerNid,
				ChangeDescription = GetNidChangeString(databaseCache, @"payment terms", @"PaymentTerms", OldOrder.PaymentTermsNid, NewOrder.PaymentTermsNid)
			};

			if (OldOrder.DeliveryChargeNid != NewOrder.DeliveryChargeNid) yield return new OrderScraperResultLine
			{
				CusNid = CusNid,
				SessionNid = SessionNid,
				OrderNumber = OrderNumber,
				PresellerEmpNid = PresellerNid,
				ChangeDescription = GetNidChangeString(databaseCache, @"delivery charge record", @"DeliveryCharges", OldOrder.DeliveryChargeNid, NewOrder.DeliveryChargeNid)
			};

			// Booleans are never treated as absent, so this always reads "Changed is charge order
			// from False to True" or the reverse.
			if (OldOrder.IsCharge != NewOrder.IsCharge) yield return new OrderScraperResultLine
			{
				CusNid = CusNid,
				SessionNid = SessionNid,
				OrderNumber = OrderNumber,
				PresellerEmpNid = PresellerNid,
				ChangeDescription = GetChangeString(@"is charge order", OldOrder.IsCharge, NewOrder.IsCharge)
			};

			if (OldOrder.ShippedDate != NewOrder.ShippedDate) yield return new OrderScraperResultLine
			{
				CusNid = CusNid,
				SessionNid = SessionNid,
				OrderNumber = OrderNumber,
				PresellerEmpNid = PresellerNid,
				ChangeDescription = GetChangeString(@"shipped date", OldOrder.ShippedDate, NewOrder.ShippedDate)
			};

			// Both maps are keyed by ItemNid. All notes share the single collapsed ItemNid 0
			// entry, so adding a note when the order already has one is not reported.
			Dictionary<int, ScrapeableItem> oldByItemNid = OldOrder.Items.ToDictionary(x => x.ItemNid);
			Dictionary<int, ScrapeableItem> newByItemNid = NewOrder.Items.ToDictionary(x => x.ItemNid);
			foreach (OrderScraperResultLine resultLine in GetAddedOrRemovedItemsResultLines(databaseCache, SessionNid, oldByItemNid, CusNid, OrderNumber, PresellerNid, newByItemNid))
					yield return resultLine;

			// Only items in both snapshots, in the old order's sequence; additions and removals
			// were reported just above.
			foreach (ScrapeableItem oldItem in OldOrder.Items.Where(x => newByItemNid.ContainsKey(x.ItemNid)))
			{
				ScrapeableItem newItem = newByItemNid[oldItem.ItemNid];

				// Each item field produces its own record. For example, QtyOrdered 0 to 4 reads
				// "Added quantity ordered of 4", and 4 to 6 reads "Changed quantity ordered from 4
				// to 6".
				if (oldItem.QtyOrdered != newItem.QtyOrdered) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"quantity ordered", oldItem.QtyOrdered, newItem.QtyOrdered)
				};

				if (oldItem.QtyShipped != newItem.QtyShipped) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"quantity shipped", oldItem.QtyShipped, newItem.QtyShipped)
				};

				if (oldItem.QtyCloseDateRequested != newItem.QtyCloseDateRequested) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"quantity close date requested", oldItem.QtyCloseDateRequested, newItem.QtyCloseDateRequested)
				};

				if (oldItem.QtyCloseDateShipped != newItem.QtyCloseDateShipped) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"quantity close date shipped", oldItem.QtyCloseDateShipped, newItem.QtyCloseDateShipped)
				};

				if (oldItem.QtyFree != newItem.QtyFree) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"quantity free", oldItem.QtyFree, newItem.QtyFree)
				};

				if (oldItem.UnitPrice != newItem.UnitPrice) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"unit price", oldItem.UnitPrice, newItem.UnitPrice)
				};

				if (oldItem.NonFreeUnitDisc != newItem.NonFreeUnitDisc) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"unit discount", oldItem.NonFreeUnitDisc, newItem.NonFreeUnitDisc)
				};

				if (oldItem.UnitDeposit != newItem.UnitDeposit) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"unit deposit", oldItem.UnitDeposit, newItem.UnitDeposit)
				};

				if (oldItem.UnitCRV != newItem.UnitCRV) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"unit CRV", oldItem.UnitCRV, newItem.UnitCRV)
				};

				if (oldItem.UnitDeliveryCharge != newItem.UnitDeliveryCharge) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"unit delivery charge", oldItem.UnitDeliveryCharge, newItem.UnitDeliveryCharge)
				};

				if (oldItem.UnitFreight != newItem.UnitFreight) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"unit freight", oldItem.UnitFreight, newItem.UnitFreight)
				};

				if (oldItem.UnitCMA != newItem.UnitCMA) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"unit CMA On", oldItem.UnitCMA, newItem.UnitCMA)
				};

				if (oldItem.UnitCCF != newItem.UnitCCF) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"unit CCF On", oldItem.UnitCCF, newItem.UnitCCF)
				};

				if (oldItem.UnitCTM != newItem.UnitCTM) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"unit CTM On", oldItem.UnitCTM, newItem.UnitCTM)
				};

				if (oldItem.IsManualDeposit != newItem.IsManualDeposit) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"is manual deposit", oldItem.IsManualDeposit, newItem.IsManualDeposit)
				};

				if (oldItem.IsManualDiscount != newItem.IsManualDiscount) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"is manual discount", oldItem.IsManualDiscount, newItem.IsManualDiscount)
				};

				if (oldItem.IsManualPrice != newItem.IsManualPrice) yield return new OrderScraperResultLine
				{
					CusNid = CusNid,
					SessionNid = SessionNid,
					OrderNumber = OrderNumber,
					PresellerEmpNid = PresellerNid,
					ItemNid = newItem.ItemNid,
					ChangeDescription = GetChangeString(@"is manual price", oldItem.IsManualPrice, newItem.IsManualPrice)
				};
			}
		}

		/// <summary>
		/// Yields all additions before all removals. Lines that fail IsValidOrderItem are skipped
		/// on both sides.
		/// </summary>
		private IEnumerable<OrderScraperResultLine> GetAddedOrRemovedItemsResultLines(IDatabaseCache databaseCache, int SessionNid, Dictionary<int, ScrapeableItem> oldByItemNid, int CusNid, int OrderNumber, int PresellerNid, Dictionary<int, ScrapeableItem> newByItemNid)
		{
			foreach (ScrapeableItem addition in NewOrder.Items.Where(x => !oldByItemNid.ContainsKey(x.ItemNid)).Where(IsValidOrderItem))
			{
				yield return ItemAdditionResultLine(databaseCache, SessionNid, CusNid, OrderNumber, PresellerNid, addition);
			}

			foreach (ScrapeableItem removal in OldOrder.Items.Where(x => !newByItemNid.ContainsKey(x.ItemNid)).Where(IsValidOrderItem))
			{
				yield return ItemRemovalResultLine(databaseCache, SessionNid, CusNid, OrderNumber, PresellerNid, removal);
			}
		}

		/// <summary>
		/// Notes (ItemNid 0) always count. A product line counts only if its shipped quantity or
		/// its original shipped quantity is non-zero, so a line added with QtyShipped 0 and no
		/// original shipped quantity is not reported.
		/// </summary>
		private bool IsValidOrderItem(ScrapeableItem item)
		{
			return item.ItemNid == 0 || item.QtyShipped != 0 || (item.OriginalQtyShipped != null && item.OriginalQtyShipped.Value != 0);
		}

		/// <summary>
		/// Removed notes get a fixed message, and removed products get a message naming the item.
		/// </summary>
		private static OrderScraperResultLine ItemRemovalResultLine(IDatabaseCache databaseCache, int SessionNid, int CusNid, int OrderNumber, int PresellerNid, ScrapeableItem removal)
		{
			return new OrderScraperResultLine
			{
				CusNid = CusNid,
				SessionNid = SessionNid,
				OrderNumber = OrderNumber,
				PresellerEmpNid = PresellerNid,
				ItemNid = removal.ItemNid,
				ChangeDescription = CheckIfItemOrNote(removal) ? ItemRemovalChangeDescription(databaseCache, removal) : NoteRemovedChangeDescription()
			};
		}

		private static OrderScraperResultLine ItemAdditionResultLine(IDatabaseCache databaseCache, int SessionNid, int CusNid, int OrderNumber, int PresellerNid, ScrapeableItem addition)
		{
			return new OrderScraperResultLine
			{
				CusNid = CusNid,
				SessionNid = SessionNid,
				OrderNumber = OrderNumber,
				PresellerEmpNid = PresellerNid,
				ItemNid = addition.ItemNid,
				ChangeDescription = CheckIfItemOrNote(addition) ? ItemAdditionChangeDescription(databaseCache, addition) : NoteAddedChangeDescription()
			};
		}

		/// <summary>
		/// True for a product line and false for a note, which is the ItemNid 0 line.
		/// </summary>
		private static bool CheckIfItemOrNote(ScrapeableItem orderLineItem)
		{
			return orderLineItem.ItemNid != 0;
		}

		private static string ItemRemovalChangeDescription(IDatabaseCache databaseCache, ScrapeableItem deletion)
		{
			// The quantity shown prefers OriginalQtyShipped. For example, original 12 and shipped
			// 10 gives "Removed order line for 12 of <item name>".
			return String.Format("Removed order line for {0} of {1}", deletion.OriginalQtyShipped ?? deletion.QtyShipped, databaseCache.GetItemRecName(deletion.ItemNid));
		}

		private static string ItemAdditionChangeDescription(IDatabaseCache databaseCache, ScrapeableItem addition)
		{
			// Uses the same quantity rule as the removal message.
			return String.Format("Added new order line for {0} of {1}", addition.OriginalQtyShipped ?? addition.QtyShipped, databaseCache.GetItemRecName(addition.ItemNid));
		}

		private static string NoteAddedChangeDescription()
		{
			return "Added a new order note.";
		}

		private static string NoteRemovedChangeDescription()
		{
			return "Removed an order note.";
		}

		/// <summary>
		/// Numbers the per-unit amounts in the order GetPriceChanges compares them.
		/// </summary>
		public enum ePriceChangeType
		{
			UnitPrice = 0,
			UnitDisc = 1,
			UnitDeposit = 2,
			UnitCRV = 3,
			UnitDeliveryCharge = 4,
			UnitFreight = 5,
			UnitCMA = 6,
			UnitCCF = 7,
			UnitCTM = 8
		}

		/// <summary>
		/// Price differences for one item present in both orders. Every Old value is copied from
		/// the old line, but a New value is set only when that amount changed, so a non-null New
		/// value marks a change.
		/// </summary>
		public class PriceChange
		{
			public int WhseNid { get; set; }
			public int OrderNumber { get; set; }
			public int SlsEmpNid { get; set; }
			public int CusNid { get; set; }
			public int ItemNid { get; set; }
			public int QtyOrdered { get; set; }
			public int QtyShipped { get; set; }
			public int QtyFree { get; set; }
			public DateTime ShippedDate { get; set; }
			public bool IsManualPrice { get; set; }
			public bool IsManualDiscount { get; set; }
			public bool IsManualDeposit { get; set; }
			/// <summary>
			/// True when either the price or the discount was entered by hand on the old line.
			/// </summary>
			public bool IsManualPriceOrDiscount
			{
				get
				{
					return IsManualPrice || IsManualDiscount;
				}
			}

			public decimal? OldUnitPrice { get; set; }
			public decimal? OldUnitDisc { get; set; }
			public decimal? OldUnitDeposit { get; set; }
			public decimal? OldUnitCRV { get; set; }
			public decimal? OldUnitDeliveryCharge { get; set; }
			public decimal? OldUnitFreight { get; set; }
			public decimal? OldUnitCMA { get; set; }
			public decimal? OldUnitCCF { get; set; }
			public decimal? OldUnitCTM { get; set; }

			public decimal? NewUnitPrice { get; set; }
			public decimal? NewUnitDisc { get; set; }
			public decimal? NewUnitDeposit { get; set; }
			public decimal? NewUnitCRV { get; set; }
			public decimal? NewUnitDeliveryCharge { get; set; }
			public decimal? NewUnitFreight { get; set; }
			public decimal? NewUnitCMA { get; set; }
			public decimal? NewUnitCCF { get; set; }
			public decimal? NewUnitCTM { get; set; }

			public int? OldQtyFree { get; set; }
			public int? NewQtyFree { get; set; }

			public string Changes { get; set; }

			/// <summary>
			/// Lists the manual flags in a fixed order. For example, price and deposit both manual
			/// gives "Price, Deposit"; with no manual flags it returns null, not an empty string.
			/// </summary>
			public string ManualEntries
			{
				get
				{
					var ret = new List<string>();
					if (IsManualPrice) ret.Add("Price");
					if (IsManualDiscount) ret.Add("Discount");
					if (IsManualDeposit) ret.Add("Deposit");
					return ret.Any() ? String.Join(", ", ret.ToArray()) : null;
				}
			}

			/// <summary>
			/// Checks only the New values, because the Old values are always filled in and cannot
			/// mark a change.
			/// </summary>
			public bool HasChanges
			{
				get
				{
					return NewUnitPrice != null || NewUnitDisc != null || NewUnitDeposit != null || NewUnitCRV != null || NewUnitDeliveryCharge != null || NewUnitFreight != null || NewUnitCMA != null || NewUnitCCF != null || NewUnitCTM != null || NewQtyFree != null;
				}
			}
		}

		/// <summary>
		/// Builds a scraper for the two orders and returns the per-item price changes.
		/// </summary>
		public static IEnumerable<PriceChange> GetPriceChanges(IDatabaseCache databaseCache, Order OldOrder, Order NewOrder, int SessionNid)
		{
			var scraper = new OrderScraper();
			scraper.ScrapeOldOrder(OldOrder);
			scraper.ScrapeNewOrder(NewOrder);
			return scraper.GetPriceChanges();
		}

		/// <summary>
		/// Compares only the per-unit amounts and the free quantity of items present in both
		/// snapshots. Changes to ordered or shipped quantity alone produce no PriceChange.
		/// Warehouse, order number, salesperson, customer and ship date all come from the old
		/// snapshot.
		/// </summary>
		public IEnumerable<PriceChange> GetPriceChanges()
		{
			var old = OldOrder.Items.ToDictionary(x => x.ItemNid);
			var newBy = NewOrder.Items.ToDictionary(x => x.ItemNid);

			foreach (ScrapeableItem item in OldOrder.Items.Where(x => newBy.ContainsKey(x.ItemNid)))
			{
				ScrapeableItem newItem = newBy[item.ItemNid];

				// Quantities and manual flags describe the old line, not the new one.
				var change = new PriceChange()
				{
					WhseNid = OldOrder.WhseNid,
					OrderNumber = OldOrder.OrderNumber,
					SlsEmpNid = OldOrder.SlsEmpNid,
					CusNid = OldOrder.ToCusNid,
					ItemNid = item.ItemNid,
					QtyOrdered = item.QtyOrdered,
					QtyShipped = item.QtyShipped,
					ShippedDate = OldOrder.ShippedDate,
					IsManualPrice = item.IsManualPrice,
					IsManualDiscount = item.IsManualDiscount,
					IsManualDeposit = item.IsManualDeposit,
					OldUnitPrice = item.UnitPrice,
					OldUnitCCF = item.UnitCCF,
					OldUnitCMA = item.UnitCMA,
					OldUnitCRV = item.UnitCRV,
					OldUnitCTM = item.UnitCTM,
					OldUnitDeliveryCharge = item.UnitDeliveryCharge,
					OldUnitDeposit = item.UnitDeposit,
					OldUnitDisc = item.NonFreeUnitDisc,
					OldUnitFreight = item.UnitFreight,
					QtyFree = item.QtyFree
				};

				var changes = new List<string>();

				if (item.UnitPrice != newItem.UnitPrice)
				{
					change.OldUnitPrice = item.UnitPrice;
					change.NewUnitPrice = newItem.UnitPrice;
					changes.Add(GetChangeString(@"unit price", item.UnitPrice, newItem.UnitPrice));
				}

				if (item.NonFreeUnitDisc != newItem.NonFreeUnitDisc)
				{
					change.OldUnitDisc = item.NonFreeUnitDisc;
					change.NewUnitDisc = newItem.NonFreeUnitDisc;
					changes.Add(GetChangeString(@"unit disc", item.NonFreeUnitDisc, newItem.NonFreeUnitDisc));
				}

				if (item.UnitDeposit != newItem.UnitDeposit)
				{
					change.OldUnitDeposit = item.UnitDeposit;
					change.NewUnitDeposit = newItem.UnitDeposit;
					changes.Add(GetChangeString(@"unit deposit", item.UnitDeposit, newItem.UnitDeposit));
				}

				if (item.UnitCRV != newItem.UnitCRV)
				{
					change.OldUnitCRV = item.UnitCRV;
					change.NewUnitCRV = newItem.UnitCRV;
					changes.Add(GetChangeString(@"unit CRV", item.UnitCRV, newItem.UnitCRV));
				}

				if (item.UnitDeliveryCharge != newItem.UnitDeliveryCharge)
				{
					change.OldUnitDeliveryCharge = item.UnitDeliveryCharge;
					change.NewUnitDeliveryCharge = newItem.UnitDeliveryCharge;
					changes.Add(GetChangeString(@"unit delivery charge", item.UnitDeliveryCharge, newItem.UnitDeliveryCharge));
				}

				if (item.UnitFreight != newItem.UnitFreight)
				{
					change.OldUnitFreight = item.UnitFreight;
					change.NewUnitFreight = newItem.UnitFreight;
					changes.Add(GetChangeString(@"unit freight", item.UnitFreight, newItem.UnitFreight));
				}

				if (item.UnitCMA != newItem.UnitCMA)
				{
					change.OldUnitCMA = item.UnitCMA;
					change.NewUnitCMA = newItem.UnitCMA;
					changes.Add(GetChangeString(@"unit CMA", item.UnitCMA, newItem.UnitCMA));
				}

				if (item.UnitCCF != newItem.UnitCCF)
				{
					change.OldUnitCCF = item.UnitCCF;
					change.NewUnitCCF = newItem.UnitCCF;
					changes.Add(GetChangeString(@"unit CCF", item.UnitCCF, newItem.UnitCCF));
				}

				if (item.UnitCTM != newItem.UnitCTM)
				{
					change.OldUnitCTM = item.UnitCTM;
					change.NewUnitCTM = newItem.UnitCTM;
					changes.Add(GetChangeString(@"unit CTM", item.UnitCTM, newItem.UnitCTM));
				}

				if (item.QtyFree != newItem.QtyFree)
				{
					change.OldQtyFree = item.QtyFree;
					change.NewQtyFree = newItem.QtyFree;
					changes.Add(GetChangeString(@"quantity free", item.QtyFree, newItem.QtyFree));
				}

				// Joins the descriptions in comparison order. For example, a free quantity change
				// from 0 to 3 alone gives "Added quantity free of 3".
				change.Changes = String.Join(@", ", changes.ToArray());

				// Items with no compared difference are skipped, so the sequence holds only real
				// changes.
				if (change.HasChanges) yield return change;
			}
		}

		/// <summary>
		/// Merges the rolled-up lines so each ItemNid yields one item. CRV, freight, delivery
		/// charge, CMA, CCF and CTM come from the group's first line. Price, discount and deposit
		/// come from the first line where that amount is non-zero, or 0 if there is none. Manual
		/// flags are true if any line has them, and quantities are summed. For example, two lines
		/// of one item priced 0 and 3 with 2 and 4 shipped give UnitPrice 3 and QtyShipped 6.
		/// </summary>
		private static IEnumerable<ScrapeableItem> CollapseLines(IEnumerable<OrderLine> lines)
		{
			foreach (var group in RollUpDiscountOnlyLines(lines).GroupBy(x => x.ItemNid))
			{
				int itemNid = group.First().ItemNid;
				var line = group.FirstOrDefault(x => x.UnitPrice != 0);
				var disc = group.FirstOrDefault(x => x.NonFreeUnitDisc != 0);
				var dep = group.FirstOrDefault(x => x.UnitDeposit != 0);
				// Null only when every line lacks an original shipped quantity; otherwise Sum
				// skips the nulls, so [null, 4] gives 4.
				int? origQtyShipped = group.All(x => x.OriginalQtyShipped == null) ? (int?)null : group.Sum(x => x.OriginalQtyShipped);

				yield return new ScrapeableItem
				{
					ItemNid = group.First().ItemNid,
					UnitCRV = group.First().UnitCRV,
					UnitFreight = group.First().UnitFreight,
					UnitDeliveryCharge = group.First().UnitDeliveryCharge,
					UnitPrice = line == null ? 0 : line.UnitPrice,
					NonFreeUnitDisc = disc == null ? 0 : disc.NonFreeUnitDisc,
					UnitDeposit = dep == null ? 0 : dep.UnitDeposit,
					IsManualDeposit = group.Any(x => x.IsManualDeposit),
					IsManualDiscount = group.Any(x => x.IsManualDiscount),
					IsManualPrice = group.Any(x => x.IsManualPrice),
					UnitCMA = group.First().UnitCMA,
					UnitCCF = group.First().UnitCCF,
					UnitCTM = group.First().UnitCTM,
					QtyOrdered = group.Sum(x => x.QtyOrdered),
					QtyShipped = group.Sum(x => x.QtyShipped),
					QtyFree = group.Sum(x => x.QtyFree),
					QtyCloseDateRequested = group.Sum(x => x.QtyCloseDateRequested),
					QtyCloseDateShipped = group.Sum(x => x.QtyCloseDateShipped),
					OriginalQtyShipped = origQtyShipped
				};
			}
		}

		/// <summary>
		/// Walks lines in Seq order. Each line that is not discount-only starts a pending item, and
		/// the discount-only lines right after it, for the same ItemNid, add their UnitDisc to its
		/// discount. A discount-only line with no pending item, or with a different ItemNid, is
		/// dropped.
		/// </summary>
		private static IEnumerable<ScrapeableItem> RollUpDiscountOnlyLines(IEnumerable<OrderLine> lines)
		{
			ScrapeableItem prevLine = null;

			foreach (OrderLine line in lines.OrderBy(x => x.Seq))
			{
				if (!line.IsDiscountOnlyLine)
				{
					if (prevLine != null)
					{
						// Decides whether the pending item is fully free only after all its
						// discount-only lines are added. For example, price 2 with discounts 1.5
						// and 0.5 and no CMA, CCF or CTM gives 2 == 2, so the discount becomes 0
						// and QtyFree becomes QtyShipped. A line with price 0 and all other
						// amounts 0 also matches, so its QtyFree also becomes its QtyShipped.
						if (prevLine.UnitPrice == prevLine.NonFreeUnitDisc + prevLine.UnitCMA + prevLine.UnitCCF + prevLine.UnitCTM)
						{
							prevLine.NonFreeUnitDisc = 0;
							prevLine.QtyFree= prevLine.QtyShipped;
						}

						yield return prevLine;
					}

					// A line whose own discount equals its non-zero price counts as free at once.
					// For example, price 3, discount 3 and 2 units discounted gives
					// NonFreeUnitDisc 0 and QtyFree 2.
					prevLine = new ScrapeableItem
					{
						ItemNid = line.ItemNid,
						UnitCRV = line.UnitCRV,
						UnitFreight = line.UnitFreight,
						UnitDeliveryCharge = line.UnitDeliveryCharge,
						QtyShipped = line.QtyShipped,
						QtyOrdered = line.QtyOrdered,
						OriginalQtyShipped = line.OriginalQtyShipped,
						QtyCloseDateRequested = line.QtyCloseDateRequested ?? 0,
						QtyCloseDateShipped = line.QtyCloseDateShipped ?? 0,
						UnitPrice = line.UnitPrice,
						UnitDeposit = line.UnitDeposit,
						IsManualPrice = line.IsManualPrice,
						IsManualDiscount = line.IsManualDiscount,
						IsManualDeposit = line.IsManualDeposit,
						UnitCMA = line.CMAOnAmt ?? 0,
						UnitCCF = line.CCFOnAmt ?? 0,
						UnitCTM = line.CTMOnAmt ?? 0,
						NonFreeUnitDisc = ((line.UnitPrice == line.UnitDisc) && line.UnitPrice != 0) ? 0 : line.UnitDisc,
						QtyFree = ((line.UnitPrice == line.UnitDisc) && line.UnitPrice != 0) ? line.QtyDiscounted : 0
					};
				}
				else if (line.IsDiscountOnlyLine && prevLine != null && line.ItemNid == prevLine.ItemNid)
				{
					// Discount-only lines add to the discount, never to the price or quantities.
					prevLine.NonFreeUnitDisc += line.UnitDisc;
				}
			}

			// Flushes the last pending item with the same fully-free check, because the loop
			// yields an item only when the next regular line begins.
			if (prevLine != null)
			{
				if (prevLine.UnitPrice == prevLine.NonFreeUnitDisc + prevLine.UnitCMA + prevLine.UnitCCF + prevLine.UnitCTM)
				{
					prevLine.NonFreeUnitDisc = 0;
					prevLine.QtyFree = prevLine.QtyShipped;
				}

				yield return prevLine;
			}
		}

		/// <summary>
		/// Turns two record ids into display names using the cache lookup for the given table. An
		/// unknown table name falls back to "&lt;table&gt; nid &lt;id&gt;". An id of 0 or null
		/// counts as absent, so driver 0 to 17 reads "Added delivery driver of &lt;name&gt;".
		/// </summary>
		private static string GetNidChangeString(IDatabaseCache databaseCache, string field, string table, int? fromNid, int? toNid)
		{
			string fromValue = @"";
			string toValue = @"";

			switch (table)
			{
				case @"Employees":
					// The lookup still runs for an id of 0, but that result is replaced by null
					// below.
					fromValue = databaseCache.GetEmpRecName(fromNid ?? 0);
					toValue = databaseCache.GetEmpRecName(toNid ?? 0);
					break;

				case @"PaymentTerms":
					fromValue = databaseCache.GetPaymentTermsRecName(fromNid ?? 0);
					toValue = databaseCache.GetPaymentTermsRecName(toNid ?? 0);
					break;

				case @"DeliveryCharges":
					fromValue = databaseCache.GetDeliveryChargeRecName(fromNid ?? 0);
					toValue = databaseCache.GetDeliveryChargeRecName(toNid ?? 0);
					break;

				case @"Customers":
					// Customers are shown as name plus record key, for example "<name> (#<key>)".
					fromValue = String.Format("{0} (#{1})", databaseCache.GetCusRecName(fromNid ?? 0), databaseCache.GetCusRecKey(fromNid ?? 0));
					toValue = String.Format("{0} (#{1})", databaseCache.GetCusRecName(toNid ?? 0), databaseCache.GetCusRecKey(toNid ?? 0));
					break;

				default:
					fromValue = String.Format("{0} nid {1}", table, fromNid);
					toValue = String.Format("{0} nid {1}", table, toNid);
					break;
			}

			return GetChangeStringCore(field, (fromNid ?? 0) == 0 ? null : fromValue, (toNid ?? 0) == 0 ? null : toValue);
		}

		/// <summary>
		/// DateTime.MinValue counts as no date, so setting a first ship date reads as "Added
		/// shipped date of ...".
		/// </summary>
		private static string GetChangeString(string field, DateTime? from, DateTime? to)
		{
			return GetChangeStringCore(field, from == DateTime.MinValue ? null : from, to == DateTime.MinValue ? null : to);
		}

		/// <summary>
		/// Booleans pass through unchanged, so false is shown as "False" and not treated as absent.
		/// </summary>
		private static string GetChangeString(string field, bool? from, bool? to)
		{
			return GetChangeStringCore(field, from, to);
		}

		/// <summary>
		/// Zero counts as absent, which turns a 0 to 5 change into "Added ... of 5" and a 5 to 0
		/// change into "Removed ... of 5".
		/// </summary>
		private static string GetChangeString(string field, int? from, int? to)
		{
			return GetChangeStringCore(field, from == 0 ? null : from, to == 0 ? null : to);
		}

		/// <summary>
		/// Uses the same zero-as-absent rule as the int overload.
		/// </summary>
		private static string GetChangeString(string field, decimal? from, decimal? to)
		{
			return GetChangeStringCore(field, from == 0 ? null : from, to == 0 ? null : to);
		}

		/// <summary>
		/// Chooses among the three message forms. A null old value gives the added form, a null new
		/// value gives the removed form, and otherwise it gives the changed form. Values are
		/// formatted with String.Format under the current culture, so dates and decimals follow
		/// that culture.
		/// </summary>
		private static string GetChangeStringCore(string field, object from, object to)
		{
			string changedFormat = "Changed {0} from {1} to {2}";
			string addedFormat = "Added {0} of {1}";
			string removedFormat = "Removed {0} of {1}";

			if (from == null) return String.Format(addedFormat, field, to);
			if (to == null) return String.Format(removedFormat, field, from);

			return String.Format(changedFormat, field, from, to);
		}
	}
}
