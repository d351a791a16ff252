/*
 * Lays out thermal invoice print reports in two formats, and every step appends sections to one
 * shared PrintReport, so call order is print order. In the two-line UPC by pack format,
 * PrintBodySections turns index lists into delivered, free and returned sections. Each section is
 * printed by WritePackageGroups, which groups lines by pack and hands each line to LineWriter, and
 * CaseSubtotals adds count and gallon blocks. Footer then adds signature, discrepancy, barcode and
 * ad sections. In the Stone format, Generate computes totals up front, then prints header lines,
 * Header, Body, Totals and Footer in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using sollevik.PricingLogic;
using MobileDatabase;

namespace MobilePrinting
{
	public static partial class Spooler
	{
		#region Thermal Invoice Two Line UPC By Pack No Price
		private partial class ThermalInvoiceTwoLineUPCByPackNoPrice
		{
			/// <summary>
			/// CaseSubtotals branches only on DeliveredAndFree and Returned; any other value leaves
			/// both counts at zero and prints no heading.
			/// </summary>
			private enum SubtotalsType
			{
				DeliveredAndFree,
				Returned,
				Delivered,
				Free
			}

			/// <summary>
			/// The three lists hold positions into o.OrderLines. All gallon sums are taken before
			/// any section is printed, and the output order is delivered, free, one combined
			/// subtotal, then returned with its own subtotal.
			/// </summary>
			private void PrintBodySections(PrintInfo pi, Order o, PrintReport report,
				List<int> deliveredIndexes, List<int> freeIndexes, List<int> returnedIndexes)
			{
				//establish subtotals for each section
				IEnumerable<OrderLine> deliveredOrders =
				deliveredIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
				// Text-only lines (ItemNid 0), discount-only lines and lines used on a service
				// ticket add no gallons; every other line adds QtyShipped times gallons per case,
				// e.g. 3 cases at 5.16 gives 15.48.
				var deliveredGallons = deliveredOrders.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket)
					.Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));

				IEnumerable<OrderLine> freeOrders =
				freeIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
				var freeGallons = freeOrders.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket)
					.Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));

				IEnumerable<OrderLine> returnedOrders =
				returnedIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
				// If returned lines carry negative quantities, this sum is negative; the Returned
				// subtotal call negates it, so -2 cases at 5.16 (-10.32) prints as 10.32.
				var returnedGallons = returnedOrders.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket)
					.Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));


				#region Delivered Products
				// The delivered section is added even when there are no delivered lines, in which
				// case it stays empty. Column pairs 0-1 and 1-2 (item key, quantity, description)
				// are kept from overlapping.
				PrintReport.SectionLines sectDelivered = report.AddSection("L1", "R12", "L14", "R80");
				sectDelivered.PreventCollisionBetween(0, 1);
				sectDelivered.PreventCollisionBetween(1, 2);
				if (deliveredIndexes.Count > 0)
				{
					// The heading style depends on whether other sections follow: with free or
					// returned lines, a full-width rule sits above a plain title; alone, the title
					// carries its own trailing underline.
					if (returnedIndexes.Count > 0 || freeIndexes.Count > 0)
					{
						sectDelivered.Add();
						sectDelivered.Add(EightyProportionalUnders);
						sectDelivered.Add("DELIVERED PRODUCTS");
						sectDelivered.Add();
					}
					else
					{
						sectDelivered.Add();
						sectDelivered.Add();
						sectDelivered.Add("DELIVERED PRODUCTS  ______________________________");
						sectDelivered.Add();
					}
					sectDelivered.Add("ITEM", "QTY", "DESCRIPTION");
					sectDelivered.Add();
					WritePackageGroups(deliveredIndexes, o, sectDelivered, pi);
				}
				#endregion Delivered Products

				#region Free Products
				if (freeIndexes.Count > 0)
				{
					PrintReport.SectionLines sectFree = report.AddSection("L1", "R12", "L14", "R80");
					sectFree.PreventCollisionBetween(0, 1);
					sectFree.PreventCollisionBetween(1, 2);
					// With no delivered lines, the free section takes the full delivered-style
					// heading, marked [FREE], plus column headers. Otherwise it is only a banner
					// under the delivered section's existing columns.
					if (deliveredIndexes.Count == 0)
					{
						if (returnedIndexes.Count > 0)
						{
							sectFree.Add();
							sectFree.Add(EightyProportionalUnders);
							sectFree.Add("DELIVERED PRODUCTS [FREE]");
							sectFree.Add();
						}
						else
						{
							sectFree.Add();
							sectFree.Add();
							sectFree.Add("DELIVERED PRODUCTS [FREE]  ______________________________");
							sectFree.Add();
						}
						sectFree.Add("ITEM", "QTY", "DESCRIPTION");
						sectFree.Add();
					}
					else
					{
						sectFree.Add();
						sectFree.Add(string.Empty, string.Empty, "*** FREE PRODUCTS ***");
						sectFree.Add();
					}

					WritePackageGroups(freeIndexes, o, sectFree, pi);
				}
				#endregion Free Products

				// One subtotal covers delivered and free together, so it is printed only after
				// both sections and uses their summed gallons.
				if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
					CaseSubtotals(pi, o, report, deliveredGallons + freeGallons, SubtotalsType.DeliveredAndFree);

				#region Returned Products
				if (returnedIndexes.Count > 0)
				{
					PrintReport.SectionLines sectReturns = report.AddSection("L1", "R12", "L14", "R80");
					sectReturns.PreventCollisionBetween(0, 1);
					sectReturns.PreventCollisionBetween(1, 2);
					if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
					{
						sectReturns.Add();
						sectReturns.Add(EightyProportionalUnders);
						sectReturns.Add("RETURNED PRODUCTS");
						sectReturns.Add();
					}
					else
					{
						sectReturns.Add();
						sectReturns.Add();
						sectReturns.Add("RETURNED PRODUCTS  ______________________________");
						sectReturns.Add();
					}
					sectReturns.Add("ITEM", "QTY", "DESCRIPTION");
					sectReturns.Add();

					WritePackageGroups(returnedIndexes, o, sectReturns, pi);
					// The returned subtotal follows the returned lines directly and receives the
					// negated returned gallons.
					CaseSubtotals(pi, o, report, -returnedGallons, SubtotalsType.Returned);
				}
				#endregion
			}

			/// <summary>
			/// GetPackGroupings maps a pack name to its line indexes. Each group gets a blank line,
			/// its lines, a rule, and a total row with the summed quantity and the uppercased pack
			/// name; lines of 4 and -2 in pack "12oz cans" give "6" and "12OZ CANS".
			/// </summary>
			private void WritePackageGroups(List<int> indexes, Order o, PrintReport.SectionLines w, PrintInfo pi)
			{
				Dictionary<string, List<int>> packGroupings = Spooler.GetPackGroupings(pi, indexes, o);
				foreach (string packGroup in packGroupings.Keys)
				{
					int curQty = 0;
					decimal curNet = 0;
					w.Add();
					foreach (int lineIndex in packGroupings[packGroup])
					{
						OrderLine orderLine = o.OrderLines[lineIndex];
						// Discount-only lines print nothing and add nothing to the group quantity.
						if (!orderLine.IsDiscountOnlyLine)
						{
							LineWriter(pi, w, orderLine);
							// Math.Abs makes returned quantities raise the group count instead of
							// lowering it.
							curQty += Math.Abs(orderLine.QtyShipped);
						}
						curNet += (orderLine.QtyShipped < 0 ? -1 : 1) * o.OrderLines[lineIndex].XUnitPriceLessDiscPlusDeposit;
					}
					w.Add(string.Empty, string.Empty, string.Empty, "------------------------------------------------------------");
					w.Add(string.Empty, curQty.ToString(), packGroup.ToUpper());
				}
			}

			/// <summary>
			/// Counts come from the order's precomputed sold or returned totals. A one-column
			/// heading section comes first, then a six-column section with a Cases row and a Misc
			/// row that also carries total gallons, followed by three blank spacing lines.
			/// </summary>
			private void CaseSubtotals(PrintInfo pi, Order o, PrintReport report, decimal gallons, SubtotalsType subtotalType)
			{
				int cs = 0;
				int ms = 0;
				switch (subtotalType)
				{
					case SubtotalsType.DeliveredAndFree:
						cs = o.XSoldCasesQty;
						ms = o.XSoldOtherQty;
						break;
					case SubtotalsType.Returned:
						cs = o.XReturnedCasesQty;
						ms = o.XReturnedOtherQty;
						break;
				}
				// Right-aligned in nine characters with two decimals, so 15.48 becomes "    15.48"
				// and -3.5 becomes "    -3.50".
				string stSubGallons = String.Format("{0,9:#0.00}", gallons);

				PrintReport.SectionLines w = report.AddSection("L1");
				w.Add();
				switch (subtotalType)
				{
					case SubtotalsType.DeliveredAndFree:
						w.Add("DELIVERED");
						break;
					case SubtotalsType.Returned:
						w.Add("RETURNED");
						break;
				}
				w.Add();

				PrintReport.SectionLines f = report.AddSection("L1", "R11", "R23", "L24", "R69", "R80");

				f.PreventCollisionBetween(0, 1);
				f.PreventCollisionBetween(1, 2);
				f.PreventCollisionBetween(4, 5);

				f.Add("Cases", cs.ToString(), string.Empty, string.Empty, string.Empty, string.Empty);
				f.Add("Misc", ms.ToString(), string.Empty, string.Empty, "Total gallons", stSubGallons);

				f.Add();
				f.Add();
				f.Add();
			}

			private void LineWriter(PrintInfo pi, PrintReport.SectionLines w, OrderLine line)
			{
				// Text-only lines print just their name in the first column and skip UPC and
				// reason lines.
				if (line.ItemNid == 0)
				{
					w.Add(line.ItemRecName);
					return;
				}

				string itemRetailUPC = pi.GetItemRetailUpc(line.ItemNid);
				string term1;
				string term2;
				string term3;
				// The name is split into up to three pieces of width 30; the first shares the row
				// with key and quantity, and each non-empty remaining piece gets its own row under
				// the description.
				Spooler.SplitRecName(line.ItemRecName, 30, out term1, out term2, out term3);
				if (line.QtyShipped < 0)
				{
					// Returns are printed with a positive quantity; the return is marked by the
					// reason line written last.
					int returnQty = -line.QtyShipped;
					w.Add(line.ItemRecKey, returnQty.ToString(), term1);
					if (term2 != "")
						w.Add(string.Empty, string.Empty, term2);
					if (term3 != "")
						w.Add(string.Empty, string.Empty, term3);
				}
				else
				{
					w.Add(line.ItemRecKey, line.QtyShipped.ToString(), term1);
					if (term2 != "")
						w.Add(string.Empty, string.Empty, term2);
					if (term3 != "")
						w.Add(string.Empty, string.Empty, term3);
				}
				// The UPC row follows the name rows and precedes any reason row, and is skipped
				// when the item has no retail UPC.
				if (!string.IsNullOrEmpty(itemRetailUPC))
					w.Add(string.Empty, string.Empty, itemRetailUPC);
				if (line.QtyShipped < 0)
					w.Add("Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid));
			}

			private void Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
			{
				// Review invoices replace the caption, and hide the received-by name; when dollars
				// are hidden on review, the caption instead warns that the invoice is not final.
				string SIGNATURE = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
				if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
					SIGNATURE = "THIS IS NOT A FINAL INVOICE";

				string driver = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;

				PrintReport.SectionLines w = report.AddSection("L1", "R69", "R80");
				w.Add(EightyProportionalUnders);
				w.Add();
				w.Add(SIGNATURE);
				w.Add(driver);
				w.Add();

				if (pi.GetCusIDORFlag(o.ToCusNid))
				{
					PrintIDOR(pi, o, report);
				}

				// Discrepancies are collected only for Invoice and QRO orders, and printed only
				// when at least one exists and the print setting is on.
				if (o.OrderType == eOrderType.Invoice || o.OrderType == eOrderType.QRO)
				{
					List<Discrepency> deliveryD, pickupD;
					CollectDeliveryAndReturnDiscrepencies(o, out deliveryD, out pickupD);
					if (pickupD.Count > 0 || deliveryD.Count > 0)
					{
						if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
							SpoolInvoiceFooterPrintDiscrepencies(pi, report, deliveryD, pickupD);
					}
				}

				if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
					Spooler.SpoolInvoiceFooterUPCCodes(pi, report, o);

				//print promoads and barcode...
				Spooler.SpoolInvoiceFooterAds(pi, report);
			}


		}
		#endregion Thermal Invoice Two Line UPC By Pack No Price

		#region Thermal Invoice Stone
		private partial class ThermalInvoiceStone
		{
			internal ThermalInvoiceStone() { }

			//Report Entry Point
			public void Generate(PrintReport report, PrintInfo pi, Order o, List<MobilePayment> p)
			{
				// Totals are computed before any printing and passed straight to Totals.
				InvoiceSpoolerStoneFormat.StoneTotals st = InvoiceSpoolerStoneFormat.GetStoneTotals(pi, o);

				Spooler.SpoolCenteredInvoiceHeaderLines(pi, report, o.CompanyNid);
				Header(pi, o, report);
				Body(pi, o, report);
				Totals(pi, report, o, p, st);
				Footer(pi, o, p, report);
			}

			private void Header(PrintInfo pi, Order o, PrintReport report)
			{
				string customerPhONE = pi.GetCusPhoneNumber(o.ToCusNid);
				string cityStateZip = string.Format("{0} {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
				// Delivered orders show their delivery time; undelivered ones show the time of
				// printing.
				DateTime printDate = o.DeliveredStatus ? o.DeliveredDate : DateTime.Now;

				// The first PO character is uppercased and the rest kept as is: "abc123" prints
				// "Abc123", a one-character PO is uppercased, and null or empty prints empty.
				string po = null;
				if (string.IsNullOrEmpty(o.PoNumber))
					po = string.Empty;
				else if (o.PoNumber.Length == 1)
					po = o.PoNumber.ToUpper();
				else
					po = o.PoNumber[0].ToString().ToUpper() + o.PoNumber.Substring(1);

				// Left column holds the customer block, the middle column the labels, the right
				// column their values.
				PrintReport.SectionLines w = report.AddSection("L1", "L42", "R80");
				w.Add();
				w.Add(string.Format("Account: {0}", o.ToCusRecKey), "Delivered", printDate.ToString("M/d/yyyy @ hh:mm tt"));
				w.Add(string.Empty, "Invoice#", o.OrderNumber.ToString());
				string csz = string.Format("{0} {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
				// When the customer name equals the first address line, that line is not printed a
				// second time.
				if (o.ToCusRecName.Equals(o.ShipAdr1))
				{
					w.Add(o.ToCusRecName, "PO#", po);
					w.Add(o.ShipAdr2, "Driver", o.DrvEmpRecName);
					w.Add(csz, "Sold By", o.SlsEmpRecName);
					w.Add(string.Format("Ph: {0}", customerPhONE), string.Empty, string.Empty);
				}
				else
				{
					w.Add(o.ToCusRecName, "PO#", po);
					w.Add(o.ShipAdr1, string.Empty, string.Empty);
					w.Add(o.ShipAdr2, "Driver", o.DrvEmpRecName);
					w.Add(csz, "Sold By", o.SlsEmpRecName);
					if (cityStateZip.Trim() != csz.Trim())
						w.Add(cityStateZip, string.Empty, string.Empty);
					w.Add(string.Format("Ph: {0}", customerPhONE), string.Empty, string.Empty);
				}
				// Permit details are written into this same header section before its closing
				// blank line.
				PrintPermitInfo(pi, o.ToCusNid, w);
				w.Add();
			}

			private void Body(PrintInfo pi, Order o, PrintReport report)
			{
				// StoneSortedLineIndex fills three index arrays. Each loop also checks
				// GetStoneSectionFlag (0, 1, 2), so a line prints only in the section matching its
				// flag.
				int[] nonPackOrderLines;
				int[] posOrderLines;
				int[] misc1OrderLines;
				InvoiceSpoolerStoneFormat.StoneSortedLineIndex(pi, o, out nonPackOrderLines, out posOrderLines, out misc1OrderLines);

				// The seven columns here are repeated by Totals so totals line up under Price,
				// Deposit and Amount.
				PrintReport.SectionLines bod = report.AddSection("L1", "R14", "L16", "R53", "R62", "R71", "R80");

				bod.PreventCollisionBetween(2, 3);
				bod.Add();
				bod.Add("Item#", "Qty", "Description", "Pack", "Price", "Deposit", "Amount");
				bod.Add("--------", "-----", "----------------------------------", "------", "-------", "---------", "---------");

				foreach (int lineIndex in nonPackOrderLines)
				{
					OrderLine orderLine = o.OrderLines[lineIndex];
					if (InvoiceSpoolerStoneFormat.GetStoneSectionFlag(pi, orderLine) == 0)
						LineWriter(pi, bod, orderLine);
				}

				// firstTime turns true once a section's banner is written, so the banner appears
				// once and only if some line matches; it is reset before the misc loop.
				bool firstTime = false;

				foreach (int lineIndex in posOrderLines)
				{
					OrderLine orderLine = o.OrderLines[lineIndex];
					if (InvoiceSpoolerStoneFormat.GetStoneSectionFlag(pi, orderLine) == 1)
					{
						if (!firstTime)
						{
							bod.Add();
							bod.Add("POS/Draft Equipment - Property of Northwind Ales - Charge for Non-Return");
							bod.Add();
							firstTime = true;
						}
						LineWriter(pi, bod, orderLine);
					}
				}

				//misc1...

				firstTime = false;

				foreach (int lineIndex in misc1OrderLines)
				{
					OrderLine orderLine = o.OrderLines[lineIndex];
					if (InvoiceSpoolerStoneFormat.GetStoneSectionFlag(pi, orderLine) == 2)
					{
						if (!firstTime)
						{
							bod.Add();
							bod.Add("Other Invoice Charges/(Credits)");
							bod.Add();
							firstTime = true;
						}
						LineWriter(pi, bod, orderLine);
					}
				}
			}

			/// <summary>
			/// Text-only lines show their name in the description column only.
			/// </summary>
			private void LineWriter(PrintInfo pi, PrintReport.SectionLines bod, OrderLine line)
			{
				if (line.ItemNid == 0)
				{
					bod.Add(string.Empty, string.Empty, line.ItemRecName);
					return;
				}

				string name1, name2, name3;
				// The description width shrinks by the pack name length so name and pack share the
				// row: a 7-character pack leaves 21 characters. Keys wrap at 8.
				Spooler.SplitRecName(line.ItemRecName, 28 - line.ItemPackName.Length, out name1, out name2, out name3);
				string key1, key2, key3;
				Spooler.SplitRecName(line.ItemRecKey, 8, out key1, out key2, out key3);
				string uPrice = string.Format("{0:0.00}", line.UnitPriceLessDisc);
				string uDeposit = string.Format("{0:0.00}", line.UnitDeposit);
				string exten = string.Format("{0:0.00}", line.XUnitPriceLessDiscPlusDeposit);
				string oSTRING = Spooler.GetDiscountOnlyString(line);
				// For negative quantities the amount is negated, so an extension of -12.50 on a
				// return prints 12.50; this amount is used only for discount-only rows.
				string amount = line.QtyShipped < 0 ? string.Format("{0:0.00}", -line.XUnitPriceLessDiscPlusDeposit) : exten;
				// Discount-only lines print just their discount text and amount, with no key,
				// quantity, price or deposit.
				if (!string.IsNullOrEmpty(oSTRING))
				{
					bod.Add(string.Empty, string.Empty, oSTRING, string.Empty, string.Empty, string.Empty, amount);
					return;
				}
				bod.Add(key1, line.QtyShipped.ToString(), name1, line.ItemPackName, uPrice, uDeposit, exten);
				// A continuation row is added whenever either the key or the name overflows.
				if (name2 != "" || key2 != "")
					bod.Add(key2, string.Empty, name2, string.Empty, string.Empty, string.Empty, string.Empty);
				if (name3 != "" || key3 != "")
					bod.Add(key3, string.Empty, name3, string.Empty, string.Empty, string.Empty, string.Empty);
			}

			/// <summary>
			/// With both counts non-zero the quantity reads "sold/returned", e.g. "10/2"; otherwise
			/// it shows whichever is non-zero, or 0 if both are.
			/// </summary>
			private static void TotalsLineWriter(PrintReport.SectionLines bod, int tSold, int tReturned, string p,
									 decimal tPrice, decimal tDeposit, decimal tAmount)
			{
				string qty;
				if (tSold != 0 && tReturned != 0)
					qty = string.Format("{0}/{1}", tSold, tReturned);
				else if (tSold != 0)
					qty = string.Format("{0}", tSold);
				else
					qty = string.Format("{0}", tReturned);
				string uPrice = string.Format("{0:0.00}", tPrice);
				string uDeposit = string.Format("{0:0.00}", tDeposit);
				string amount = string.Format("{0:0.00}", tAmount);
				bod.Add(p, qty, string.Empty, string.Empty, uPrice, uDeposit, amount);
			}

			/// <summary>
			/// A "Totals" rule heads the block, then a row appears for each category with sold or
			/// returned quantity, in the order Kegs, Cases, Merch, Other.
			/// </summary>
			private void Totals(PrintInfo pi, PrintReport report, Order o, List<MobilePayment> p, InvoiceSpoolerStoneFormat.StoneTotals st)
			{
				PrintReport.SectionLines overline = report.AddSection("L1", "C40");
				overline.Add();
				overline.Add("Totals", EightyProportionalUnders);

				PrintReport.SectionLines v = report.AddSection("L1", "R14", "L16", "R53", "R62", "R71", "R80");
				v.Add();

				if (st.TotalKegsSold != 0 || st.TotalKegsReturned != 0)
				{
					TotalsLineWriter(v, st.TotalKegsSold, st.TotalKegsReturned, "Kegs",
						st.TotalKegPrice, st.TotalKegDeposit, st.TotalKegAmount);
				}
				if (st.TotalCasesSold != 0 || st.TotalCasesReturned != 0)
				{
					TotalsLineWriter(v, st.TotalCasesSold, st.TotalCasesReturned, "Cases",
						st.TotalCasePrice, st.TotalCaseDeposit, st.TotalCaseAmount);
				}
				if (st.TotalMerchSold != 0 || st.TotalMerchReturned != 0)
				{
					TotalsLineWriter(v, st.TotalMerchSold, st.TotalMerchReturned, "Merch",
						st.TotalMerchPrice, st.TotalMerchDeposit, st.TotalMerchAmount);
				}
				if (st.TotalMiscSold != 0 || st.TotalMiscReturned != 0)
				{
					TotalsLineWriter(v, st.TotalMiscSold, st.TotalMiscReturned, "Other",
						st.TotalMiscPrice, st.TotalMiscDeposit, st.TotalMiscAmount);
				}
			}

		}
		#endregion Thermal Invoice Stone
	}
}
