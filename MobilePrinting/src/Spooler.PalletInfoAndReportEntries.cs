/*
 * Builds the printable sections behind the handheld delivery and recap printouts. The pallet
 * breakdown takes an order's shippable lines, pools them per item, and prints each scanned pallet
 * with its loaded quantities. Each loaded quantity is deducted from the item's pool, so whatever
 * stays positive is printed under an unknown pallet. Other helpers add a disclaimer, permit lists
 * and a loading-report header, or collect payment totals and orders for recaps. TruckLevelFitter
 * fits inventory columns into a fixed-width line, and the Spool methods hand work to the Thermal
 * generators and return their PrintRequest.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using MobileDatabase;
using sollevik;
using sollevik.PricingLogic;
using CommonTypes;

namespace MobilePrinting
{
	public static partial class Spooler
	{
		public static void PrintPalletInfo(PrintInfo pi, Order o, PrintReport report)
		{
			// Looking up a pallet with no handheld adjustments yields an empty sequence, not an
			// exception, so every pallet can be indexed safely below.
			var handheldAdjs = o.HandheldDeliveryAdjustments.ToLookup(x => x.PalletID);
			// Only non-negative shipped lines that are neither discount-only nor on a service
			// ticket take part, grouped by item so one item can span several order lines.
			var sourceLines = o.OrderLines.Where(y => y.QtyShipped >= 0 && !y.IsDiscountOnlyLine && !y.IsUsedOnServiceTicket).ToLookup(x => x.ItemNid);
			var itemNidToPrintSequence = GetItemNidToPrintSequence(pi, o);
			// this section if the order has multiple/discounted lines for the same itemnid
			int[] multipriceditems = sourceLines.Where(x => x.GroupBy(y => new { price = y.UnitPrice, disc = y.UnitDisc }).Count() > 1 || x.Any(y => y.QtyDiscounted != 0 && y.QtyDiscounted != y.QtyShipped || y.IsDiscountOnlyLine)).Select(x => x.Key).ToArray();
			
			// Price and discount come from the item's first line only, deposit folds in CRV, and
			// QtyShipped is the total over all the item's lines; this entry is the pool that
			// pallet quantities are taken from.
			var items_remaining = sourceLines.ToDictionary(
				x => x.Key,
				x =>
				{
					var selected = x.First();
					return new MyOrderPriceAndQty { UnitPrice = selected.UnitPrice, UnitDisc = selected.UnitDisc, 
						UnitDeposit = selected.UnitDeposit + selected.UnitCRV,
						QtyShipped = x.Sum(y => y.QtyShipped) };
				});

			var pallets = pi.GetPalletLineInfos(o.OrderNumber);
			var section_palletheader = report.AddSection("L1");
			section_palletheader.Add(EightyProportionalDashes);
			section_palletheader.Add("************PALLET BREAKDOWN - THIS IS NOT AN INVOICE************");
			section_palletheader.Add(EightyProportionalDashes);
			// for each pallet
			foreach (var grp in pallets.GroupBy(x => x.PalletID))
			{
				// Seven column specs, matching the seven values passed to each Add of an item row.
				var section_pallet = report.AddSection("L1", "L10", "R41", "R50", "R59", "R67", "R79");
				int pallet_num_of_cases = 0;
				int pallet_num_of_kegs = 0;
				int pallet_num_of_misc = 0;

				// Requires at most one adjustment per item on a pallet, since ToDictionary throws
				// on a repeated ItemNid.
				var adjByItemNid = handheldAdjs[grp.Key].ToDictionary(x => x.ItemNid, x => x.QtyAdjusted);
				// The bay comes from the pallet's first line only.
				var pallet_bay = (string.IsNullOrEmpty(grp.First().TrailerLocation)) ? "Unknown bay" : grp.First().TrailerLocation;
				section_pallet.Add("-------", "Pallet " + grp.Key + " @ Bay " +  pallet_bay   + " -------", string.Empty);
				section_pallet.Add(new[] { "Item #", "Item", "Qty", "Price", "Disc", "Dpst", "Total" });
				section_pallet.Add("-------", "--------------------", "-------", "------", "------", "------", "------");
				// for each item in the current pallet
				foreach (var line in grp.OrderByDescending(x => x.CompletionSeq))
				{
					// Pallet lines for items outside the filtered order lines are skipped and
					// counted nowhere.
					if (items_remaining.ContainsKey(line.ItemNid))
					{
						int adjQty = 0;
						var selected = items_remaining[line.ItemNid];
						if (!adjByItemNid.TryGetValue(line.ItemNid, out adjQty)) { adjQty = 0; }
						// Example: pallet Qty 6 with an adjustment of -1 gives loadedQty 5. At
						// price 20.00, deposit 1.20 and discount 2.00, lineAmt is 19.20 * 5 =
						// 96.00. If 10 were shipped, 5 stay in the pool for later pallets or the
						// unknown pallet.
						int loadedQty = line.Qty + adjQty;
						// selected is the entry fetched from items_remaining. Entries whose
						// QtyShipped is still above zero after all pallets are what the
						// unknown-pallet section prints.
						selected.QtyShipped -= loadedQty;
						decimal lineAmt = (selected.UnitPrice + selected.UnitDeposit - selected.UnitDisc) * loadedQty;
						var upc = pi.GetItemRetailUpc(line.ItemNid);
						var upcstr = string.IsNullOrEmpty(upc) ? "NO UPC" : "UPC " + upc;
						string desc1, desc2, desc3;
						desc1 = ""; desc2 = ""; desc3 = "";
						// The name is split at width 20 into up to three lines; the second printed
						// row always appears because it carries the UPC in the Total column.
						SplitRecName(pi.GetItemRecName(line.ItemNid), 20, out desc1, out desc2, out desc3);
						if (!multipriceditems.Contains(line.ItemNid))
						{
							section_pallet.Add(pi.GetItemRecKey(line.ItemNid), desc1, loadedQty.ToString(), selected.UnitPrice.ToString("n2"), selected.UnitDisc.ToString("n2"), selected.UnitDeposit.ToString("n2"), lineAmt.ToString("n2"));
						}
						else
						{// this item has multiple lines in this order, so prices on pallet won't match invoice
							section_pallet.Add(pi.GetItemRecKey(line.ItemNid), desc1, loadedQty.ToString(),  "-----",  "",  "SEE INVOICE" , "-----" );
						}
						if (!string.IsNullOrEmpty(desc2.Trim()))
						{
							section_pallet.Add("", desc2, string.Empty, string.Empty, string.Empty, string.Empty, upcstr);
						}
						else
						{
							section_pallet.Add(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, upcstr);
						}
						if (!string.IsNullOrEmpty(desc3.Trim()))
						{
							section_pallet.Add("", desc3);
						}
						// Case is tested before keg, and anything that is neither counts as misc.
						if (pi.ItemIsCase(line.ItemNid))
						{ pallet_num_of_cases += loadedQty; }
						else if (pi.ItemIsKeg(line.ItemNid))
						{ pallet_num_of_kegs += loadedQty; }
						else { pallet_num_of_misc += loadedQty; }
					}
				}
				// Six specs pair label/value columns for the cases, kegs and misc totals.
				var section_pall_summ = report.AddSection("L1", "R11", "L13", "R23", "L25", "R35");
				section_pall_summ.Add(EightyProportionalDashes);
				section_pall_summ.Add("Cases", pallet_num_of_cases.ToString() , "Kegs", pallet_num_of_kegs.ToString(), "Misc", pallet_num_of_misc.ToString());
				section_pall_summ.Add(EightyProportionalDashes);
			}
			// Misc line items #2, as in there was something in the order which wasn't scanned on a pallet
			if (items_remaining.Any(x => x.Value.QtyShipped > 0))
			{
				var section_pallet = report.AddSection("L1", "L10", "R41", "R50", "R59", "R67", "R79");
				int pallet_num_of_cases = 0;
				int pallet_num_of_kegs = 0;
				int pallet_num_of_misc = 0;

				section_pallet.Add("-------", "UNKNOWN PALLET--------", string.Empty);
				section_pallet.Add(new[] { "Item #", "Item", "Qty", "Price", "Disc", "Dpst", "Total" });
				section_pallet.Add("-------", "--------------------", "-------", "------", "------", "------", "------");

				// Leftover items print in the order's print sequence rather than by pallet
				// completion.
				foreach (var x in items_remaining.Where(x => x.Value.QtyShipped > 0).OrderBy(x => itemNidToPrintSequence[x.Key]))
				{
					// Uses the unplaced remainder, not the full shipped quantity; e.g. 10 shipped
					// and 5 loaded prints 5 here.
					decimal lineAmt = (x.Value.UnitPrice + x.Value.UnitDeposit - x.Value.UnitDisc) * x.Value.QtyShipped;
					var upc = pi.GetItemRetailUpc(x.Key);
					var upcstr = string.IsNullOrEmpty(upc) ? "NO UPC" : "UPC " + upc;
					string desc1, desc2, desc3;
					desc1 = ""; desc2 = ""; desc3 = "";
					SplitRecName(pi.GetItemRecName(x.Key), 20, out desc1, out desc2, out desc3);
					if (!multipriceditems.Contains(x.Key))
					{
						section_pallet.Add(pi.GetItemRecKey(x.Key), desc1, x.Value.QtyShipped.ToString(), x.Value.UnitPrice.ToString("n2"), x.Value.UnitDisc.ToString("n2"), x.Value.UnitDeposit.ToString("n2"), lineAmt.ToString("n2"));
					}
					else
					{// this item has multiple lines in this order, so prices on pallet won't match invoice
						section_pallet.Add(pi.GetItemRecKey(x.Key), desc1, x.Value.QtyShipped.ToString(), "-----", "", "SEE INVOICE", "-----");
					}
					if (!string.IsNullOrEmpty(desc2.Trim()))
					{
						section_pallet.Add("", desc2, string.Empty, string.Empty, string.Empty, string.Empty, upcstr);
					}
					else
					{
						section_pallet.Add(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, upcstr);
					}
					if (!string.IsNullOrEmpty(desc3.Trim()))
					{
						section_pallet.Add("", desc3);
					}
					if (pi.ItemIsCase(x.Key))
					{ pallet_num_of_cases += x.Value.QtyShipped; }
					else if (pi.ItemIsKeg(x.Key))
					{ pallet_num_of_kegs += x.Value.QtyShipped; }
					else { pallet_num_of_misc += x.Value.QtyShipped; }
				}
				var section_pall_summ = report.AddSection("L1", "R11", "L13", "R23", "L25", "R35");
				section_pall_summ.Add(EightyProportionalDashes);
				section_pall_summ.Add("Cases", pallet_num_of_cases.ToString(), "Kegs", pallet_num_of_kegs.ToString(), "Misc", pallet_num_of_misc.ToString());
			}
		}

		internal static void PrependPreDeliveryDisclaimer(PrintReport report, Order order)
		{
			// Prepending places the disclaimer ahead of any sections already in the report.
			PrintReport.SectionLines section_disclaimer = report.PrependSection("C38");

			section_disclaimer.Add();
			section_disclaimer.AddBigText(1, "*** INVOICE PREVIEW ONLY ***");
			section_disclaimer.Add();
			// {0:d} is the short date pattern of the current culture.
			section_disclaimer.Add(string.Format("Scheduled Delivery Date: {0:d}", order.ShippedDate));
			section_disclaimer.Add();
		}

		public static void PrintPermitInfo(PrintInfo pi, int cusNid, PrintReport.SectionLines lines)
		{
			// The label goes only on the first permit row, which is preceded by a blank line;
			// later rows leave that column empty. No permits adds nothing.
			string prefix = "Permit Info:";
			foreach (ICusPermit permit in pi.GetCusPermits(cusNid))
			{
				if (prefix != "")
				{
					lines.Add();
				}
				lines.Add(prefix, "", pi.GetCusPermitDescription(permit));
				prefix = "";
			}
		}

		public static void PrintPermitsOnFile(PrintInfo pi, int cusNid, PrintReport report, PrintReport.SectionLines lines)
		{
			// With permits, a new section gets the label on its first row and a trailing blank
			// line; without them a single blank line goes into the caller's lines so spacing stays
			// similar.
			ICusPermit[] permits = pi.GetCusPermits(cusNid);
			if (permits.Any())
			{
				var section = report.AddSection("L1", "L20", "R80");

				string prefix = "Permits on file";
				foreach (ICusPermit permit in permits)
				{
					if (prefix != "")
					{
						section.Add();
					}
					section.Add(prefix, "", pi.GetCusPermitDescription(permit));
					prefix = "";
				}
				section.Add();
			}
			else
			{
				lines.Add();
			}
		}

		public static void SpoolHandheldHeaderLines(PrintInfo pi, PrintReport report)
		{
			var section_meta = report.AddSection("L18", "L20");
			section_meta.Add(string.Format("Pallet Loading Report"));
			// The timestamp sits in the second column, below the title, on a 12-hour clock with
			// AM/PM.
			section_meta.Add("", string.Format("{0:MM/dd/yy hh:mmtt}", DateTime.Now));
		}

		/// <summary>
		/// Fills two outputs: payment totals keyed by order number, and downloaded or uploaded
		/// orders grouped first by where the order blob was found and then by order type.
		/// </summary>
		private static void CollectOrdersRecapInfo(MobileCache mobileCache, out Dictionary<int,decimal> PaymentsByOrderNumber, out Dictionary<eOrderLocation, Dictionary<eOrderType, List<OrderBlob>>> OrganizedOrders)
		{
			PaymentsByOrderNumber = new Dictionary<int, decimal>();
			OrganizedOrders = new Dictionary<eOrderLocation, Dictionary<eOrderType, List<OrderBlob>>>();

			foreach (MobileUpload u in mobileCache.AllMobileUploads)
			{
				foreach (MobilePayment pmt in u.RecordedPayments)
				{
					// Zero amounts, CreditInvoice payments and payments with no order number (0)
					// are left out of the totals.
					if (pmt.PaymentAmount != 0 && pmt.PaymentType != ePaymentType.CreditInvoice && pmt.PaymentOrderNumber != 0)
					{
						if (!PaymentsByOrderNumber.ContainsKey(pmt.PaymentOrderNumber)) { PaymentsByOrderNumber.Add(pmt.PaymentOrderNumber, new decimal(0)); }
						PaymentsByOrderNumber[pmt.PaymentOrderNumber] = PaymentsByOrderNumber[pmt.PaymentOrderNumber] + pmt.PaymentAmount;
					}
				}
			}

			foreach (CusPaymentApply pmtapply in mobileCache.GetPaymentApplies())
			{
				if (pmtapply.ToOrderTicketNumber != null)
				{
					// Payment applies aimed at an order ticket add to that order's total, with 0
					// supplied as the starting value for an order number not yet seen.
					PaymentsByOrderNumber[pmtapply.ToOrderTicketNumber.Value] = PaymentsByOrderNumber.GetOrInitialize(pmtapply.ToOrderTicketNumber.Value, () => 0) + pmtapply.Amount;
				}
			}

			var allorders = mobileCache.GetAllDownloadedAndUploadedOrders();

			// Sorting by SalesHistoryDate before grouping keeps entries with the same order number
			// together, groups ordered by their earliest date. Flattening then walks every entry,
			// so each one fetches and adds a blob.
			foreach (var order in allorders.OrderBy(o => o.SalesHistoryDate).GroupBy(o => o.OrderNumber).SelectMany(o=>o) )
			{
				eOrderLocation location;
				OrderBlob order_blob = mobileCache.GetMobileOrderBlob(order.OrderNumber, out location);
				// Orders whose blob lookup reports NoOrder are left out of the grouping.
				if (location != eOrderLocation.NoOrder)
				{
					Dictionary<eOrderType, List<OrderBlob>> ordersByLocation;
					// Inner dictionaries and lists are created on first use, so only locations and
					// types that actually occur get keys.
					if (!OrganizedOrders.TryGetValue(location, out ordersByLocation))
					{
						ordersByLocation = new Dictionary<eOrderType, List<OrderBlob>>();
						OrganizedOrders[location] = ordersByLocation;
					}
					List<OrderBlob> ordersByType;
					if (!ordersByLocation.TryGetValue(order_blob.OrderType, out ordersByType))
					{
						ordersByType = new List<OrderBlob>();
						ordersByLocation[order_blob.OrderType] = ordersByType;
					}
					ordersByType.Add(order_blob);
				}
			}
		}

		private static string InvPrint(CaseQty q)
		{
			// Zero prints as "." so empty inventory cells stay visible in the column.
			if (q != (CaseQty)0)
			{
				return q.ToString();
			}
			else
			{
				return ".";
			}
		}

		/// <summary>
		/// Each of the seven quantities gets a 4-character column after a 5-wide pack column and
		/// two spaces, followed by "[reckey] recname". The columns end at characters 11, 16, 21,
		/// 26, 31, 36 and 41.
		/// </summary>
		private static string[] TruckLevelFitter(string pack, string pBeg, string pAdd, string pCut, string pOff, string pUse, string pRet, string pExp, string reckey, string recname)
		{
			const int width = 4;
			// When every value fits, one line is returned.
			if (pBeg.Length <= width && pAdd.Length <= width && pCut.Length <= width && pOff.Length <= width && pUse.Length <= width && pRet.Length <= width && pExp.Length <= width)
			{
				return new string[] { "" + String.Format("{0,5}", pack) + "  " + String.Format("{0,4}", pBeg) + " " + String.Format("{0,4}", pAdd) + " " + String.Format("{0,4}", pCut) + " " + String.Format("{0,4}", pOff) + " " + String.Format("{0,4}", pUse) + " " + String.Format("{0,4}", pRet) + " " + String.Format("{0,4}", pExp) + " [" + reckey + "] " + recname };
			}
			else
			{
				// start off assuming all the included columns will fit, once someone doesn't fit push it out into the overflow column and note that in the boolean
				bool pfitterAdd = true;
				bool pfitterBeg = true;
				bool pfitterCut = true;
				bool pfitterOff = true;
				bool pfitterUse = true;
				bool pfitterRet = true;
				bool pfitterExp = true;

				Stack<string> everything = new Stack<string>();

				// A value longer than 4 is blanked in the main line and gets its own labelled
				// line, right-aligned to the end of its column. Example: pBeg "12345" becomes "BEG
				// 12345" padded to 11, ending under the BEG column.
				if (pExp.Length > width)
				{
					everything.Push(String.Format("{0,41}", "EXP " + pExp));
					pfitterExp = false;
				}
				if (pRet.Length > width)
				{
					everything.Push(String.Format("{0,36}", "RET " + pRet));
					pfitterRet = false;
				}
				if (pUse.Length > width)
				{
					everything.Push(String.Format("{0,31}", "USE " + pUse));
					pfitterUse = false;
				}
				if (pOff.Length > width)
				{
					everything.Push(String.Format("{0,26}", "OFF " + pOff));
					pfitterOff = false;
				}
				if (pCut.Length > width)
				{
					everything.Push(String.Format("{0,21}", "CUT " + pCut));
					pfitterCut = false;
				}
				if (pAdd.Length > width)
				{
					everything.Push(String.Format("{0,16}", "ADD " + pAdd));
					pfitterAdd = false;
				}
				if (pBeg.Length > width)
				{
					everything.Push(String.Format("{0,11}", "BEG " + pBeg));
					pfitterBeg = false;
				}

				string beg = pfitterBeg ? pBeg : string.Empty;
				string add = pfitterAdd ? pAdd : string.Empty;
				string cut = pfitterCut ? pCut : string.Empty;
				string off = pfitterOff ? pOff : string.Empty;
				string use = pfitterUse ? pUse : string.Empty;
				string ret = pfitterRet ? pRet : string.Empty;
				string exp = pfitterExp ? pExp : string.Empty;

				// The main line is pushed last so it comes out first; because the stack is LIFO,
				// the overflow lines follow in BEG, ADD, CUT, OFF, USE, RET, EXP order.
				everything.Push(String.Format("{0,5}", pack) + "  " + String.Format("{0,4}", beg) + " " + String.Format("{0,4}", add) + " " + String.Format("{0,4}", cut) + " " + String.Format("{0,4}", off) + " " + String.Format("{0,4}", use) + " " + String.Format("{0,4}", ret) + " " + String.Format("{0,4}", exp) + " [" + reckey + "] " + recname);

				return everything.ToArray();
			}
		}

		public static PrintRequest SpoolNonServiceVisitReport(MobileCache mobileCache, PrintInfo pi)
		{
			return new ThermalNonServiceVisit().Generate(mobileCache, pi);
		}

		public static PrintRequest SpoolSurveysReport(MobileCache mobileCache, PrintInfo pi)
		{
			return new ThermalSurveyRecap().Generate(mobileCache, pi);
		}

		public static PrintRequest SpoolOrdersRecapReport(MobileCache mobileCache, PrintInfo pi)
		{
			return ThermalOrdersRecap.Generate(mobileCache, pi);
		}

		public static PrintRequest SpoolUndeliveredOrdersReport(MobileCache mobileCache, PrintInfo pi)
		{
			return new ThermalUndelivered().Generate(mobileCache, pi);
		}

		public static PrintRequest SpoolStopSequenceReport(MobileCache mobileCache, PrintInfo pi)
		{
			return new ThermalStopSequence().Generate(mobileCache, pi);
		}

		public static PrintRequest SpoolPaymentsRecap(MobileCache mobileCache, PrintInfo pi)
		{
			return ThermalPaymentsRecap.Generate(mobileCache, pi);
		}

		public static PrintRequest SpoolScansheets(PrintInfo pi, IEnumerable<Order> orders)
		{
			// Each order becomes its own request, and Merge combines them into one print job.
			return PrintRequest.Merge(orders.Select(o => SpoolScansheet(pi, o)), pi);
		}

		public static PrintRequest SpoolScansheet(PrintInfo pi, Order o)
		{
			// OrderLinePrintSequence is set on the shared PrintInfo before generating; the
			// scansheet is produced right after it.
			pi.OrderLinePrintSequence = GetSortedPrintSequenceInfo(pi, o);
			return ThermalScansheet.Generate(pi, o);
		}

		public static PrintRequest SpoolReplenishmentOrder(IDatabaseCache databaseCache, PrintInfo pi, ReplenishmentOrder o)
		{
			return ThermalReplenishmentOrderRecap.Generate(databaseCache, pi, o);
		}

		public static PrintRequest SpoolPalletBreakdownReports(PrintInfo pi, IEnumerable<Order> orders)
		{
			// A fresh generator is created for each order.
			return PrintRequest.Merge(orders.Select(o => new ThermalPalletBreakdown().Generate(pi, o)), pi);
		}

		public static PrintRequest SpoolPalletBreakdown(PrintInfo pi, Order o)
		{
			return new ThermalPalletBreakdown().Generate(pi, o);
		}

		public static PrintRequest SpoolRouteCard(MobileCache mobileCache, PrintInfo pi, Order o)
		{
			// Route card output is returned as generated, with no merging.
			PrintRequest r = new ThermalRouteCard().Generate(mobileCache, pi, o);
			return r;
		}

		public static PrintRequest SpoolPalletByBay(MobileCache mobileCache, PrintInfo pi)
		{
			// Covers the whole cache, not a single order.
			PrintRequest r = new ThermalPalletsByBay().Generate(mobileCache, pi);
			return r;
		}

		public static PrintRequest SpoolTestPrintout(PrintInfo pi)
		{
			// Needs only the PrintInfo, with no order or cache data.
			return new ThermalTestPrint().Generate(pi);
		}
	}
}
