/*
 * Renders the body of a thermal invoice into a PrintReport. PrintBodySections first totals the
 * order lines picked by three index lists (delivered, free, returned), including per-container CRV
 * money and unit maps when the California tax plugin is installed. It then appends a headed
 * section of item rows for each non-empty list, with rows written by LineWriter. Each section is
 * followed by money subtotals from Subtotal, and a case, keg and gallon summary from
 * CaseKegSubtotals. Delivered and free share one summary block, while returns get their own with
 * their sums negated. Sections print in the order AddSection is called, so the order of calls
 * fixes the printed layout.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

using MobileDatabase;
using sollevik.PricingLogic;

namespace MobilePrinting
{
	public static partial class Spooler
	{
		// peerless thermal invoice format
		private partial class ThermalInvoicePeerlessFormat
		{
			/// <summary>
			/// Prints the main body of the invoice.
			/// </summary>
			private void PrintBodySections (PrintInfo pi, Order o, PrintReport report, List <int> deliveredIndexes, List <int> freeIndexes, List <int> returnedIndexes)
			{
				// Every total is computed first; then the delivered, free, combined and returned
				// blocks are appended in that order. Each block is skipped when its list is empty,
				// so an order with no lines adds only the empty delivered heading section. Every
				// index must be a valid position in o.OrderLines or the lookup throws.
				int index;

				// Select is lazy, so each Sum below walks the index list again and reads the order
				// lines as they are when that sum runs.
				var deliveredOrderLines = deliveredIndexes.Select (orderlineIndex => o.OrderLines [orderlineIndex]);

				// Gallons skip text lines (ItemNid 0), discount-only lines and lines used on a
				// service ticket; for example, 4 cases at 2.5 gallons per case add 10.00.
				var deliveredGallons = deliveredOrderLines.Where (x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket)
					.Sum (y => y.QtyShipped * pi.GetGallonsPerCase (y.ItemNid));

				// The money sums drop only text lines, so discount-only lines count toward price,
				// discount, deposit and net even though they are left out of gallons.
				var deliveredXUnitPrice = deliveredOrderLines.Where (x => x.ItemNid != 0).Sum (y => y.XUnitPrice);

				var deliveredXUnitDisc = deliveredOrderLines.Where (x => x.ItemNid != 0).Sum (y => y.XUnitDisc);

				var deliveredXUnitDeposit = deliveredOrderLines.Where (x => x.ItemNid != 0).Sum (y => y.XUnitDeposit);

				var deliveredXUnitPriceLessDiscPlusDeposit = deliveredOrderLines.Where (x => x.ItemNid != 0).Sum (y => y.XUnitPriceLessDiscPlusDeposit);

				// Free and returned lines are totalled exactly like delivered lines, each from its
				// own index list.
				var freeOrderLines = freeIndexes.Select (orderlineIndex => o.OrderLines [orderlineIndex]);

				var freeGallons = freeOrderLines.Where (x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket)
					.Sum (y => y.QtyShipped * pi.GetGallonsPerCase (y.ItemNid));

				var freeXUnitPrice = freeOrderLines.Where (x => x.ItemNid != 0).Sum (y => y.XUnitPrice);

				var freeXUnitDisc = freeOrderLines.Where (x => x.ItemNid != 0).Sum (y => y.XUnitDisc);

				var freeXUnitDeposit = freeOrderLines.Where (x => x.ItemNid != 0).Sum (y => y.XUnitDeposit);

				var freeXUnitPriceLessDiscPlusDeposit = freeOrderLines.Where (x => x.ItemNid != 0).Sum (y => y.XUnitPriceLessDiscPlusDeposit);

				var returnedOrderLines = returnedIndexes.Select (orderlineIndex => o.OrderLines [orderlineIndex]);

				var returnedGallons = returnedOrderLines.Where (x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket)
					.Sum (y => y.QtyShipped * pi.GetGallonsPerCase (y.ItemNid));

				// Returned sums keep their stored sign here; they are negated only when handed to
				// Subtotal and CaseKegSubtotals.
				var returnedXUnitPrice = returnedOrderLines.Where (x => x.ItemNid != 0).Sum (y => y.XUnitPrice);

				var returnedXUnitDisc = returnedOrderLines.Where (x => x.ItemNid != 0).Sum (y => y.XUnitDisc);

				var returnedXUnitDeposit = returnedOrderLines.Where (x => x.ItemNid != 0).Sum (y => y.XUnitDeposit);

				var returnedXUnitPriceLessDiscPlusDeposit = returnedOrderLines.Where (x => x.ItemNid != 0).Sum (y => y.XUnitPriceLessDiscPlusDeposit);

				// Returned gallons are not included because returns get their own summary block.
				var totalGallons = deliveredGallons + freeGallons;

				// The CRV maps start empty, so without the California plugin every CRV sum below
				// is zero and the CRV summary loop has nothing to print.
				var CRVTotals = new Dictionary <int, decimal> ();
				var CRVTotalsFree = new Dictionary <int, decimal> ();
				var CRVTotalsReturned = new Dictionary <int, decimal> ();

				var CRVUnitsTotals = new Dictionary <int, int> ();
				var CRVUnitsTotalsFree = new Dictionary <int, int> ();
				var CRVUnitsTotalsReturned = new Dictionary <int, int> ();

				// California CRV, by container type; returned CRV and units are negated here, so the
				// returned subtotal takes their sum as it is.
				if (pi.IsCaliforniaTaxPluginInstalled) {
					// ToLookup groups the lines by container type and ToDictionary sums each
					// group, giving one entry per container type; lines with container type 0 are
					// left out.
					CRVTotals = deliveredOrderLines.Where (x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup (x => x.CrvContainerTypeNid).ToDictionary (x => x.Key, x => x.Sum (y => y.XUnitCRV));
					CRVTotalsFree = freeOrderLines.Where (x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup (x => x.CrvContainerTypeNid).ToDictionary (x => x.Key, x => x.Sum (y => y.XUnitCRV));
					CRVTotalsReturned = returnedOrderLines.Where (x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup (x => x.CrvContainerTypeNid).ToDictionary (x => x.Key, x => x.Sum (y => -y.XUnitCRV));

					// Units count containers, not cases: 3 cases of 24 units add 72 to that
					// container type's entry. The unit maps use the same filter as the money maps,
					// so both have the same keys, which CaseKegSubtotals needs when it indexes
					// units by each money key.
					CRVUnitsTotals = deliveredOrderLines.Where (x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup (x => x.CrvContainerTypeNid).ToDictionary (x => x.Key, x => x.Sum (y => y.QtyShipped * pi.GetItemUnitsPerCase (y.ItemNid)));
					CRVUnitsTotalsFree = freeOrderLines.Where (x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup (x => x.CrvContainerTypeNid).ToDictionary (x => x.Key, x => x.Sum (y => y.QtyShipped * pi.GetItemUnitsPerCase (y.ItemNid)));
					CRVUnitsTotalsReturned = returnedOrderLines.Where (x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup (x => x.CrvContainerTypeNid).ToDictionary (x => x.Key, x => x.Sum (y => -y.QtyShipped * pi.GetItemUnitsPerCase (y.ItemNid)));
				}

				// INVOICE BODY

				var delheading = report.AddSection ("L1", "R12", "L14", "R45", "R52", "R60", "R69", "R80");

				// Collision prevention is registered for each adjacent pair of columns from 0
				// through 6.
				delheading.PreventCollisionBetween (0, 1);

				delheading.PreventCollisionBetween (1, 2);

				delheading.PreventCollisionBetween (2, 3);

				delheading.PreventCollisionBetween (3, 4);

				delheading.PreventCollisionBetween (4, 5);

				delheading.PreventCollisionBetween (5, 6);

				// DELIVERED
				if (deliveredIndexes.Count > 0) {
					delheading.Add ();

					delheading.Add (EightyProportionalUnders);
                    delheading.Add("DELIVERED PRODUCTS");
					delheading.Add ();

					delheading.Add ("ITEM ", "QTY", "DESCRIPTION", "PRICE", "DISC", "DPST", "NET", "TOTAL");
					// The CRV row has six cells, which puts CRV under the DPST heading, because
					// each line's deposit cell also includes its CRV.
					if (pi.IsCaliforniaTaxPluginInstalled)
						delheading.Add ("", "", "", "", "", "CRV", "");
					delheading.Add ();

					// invoice lines
					foreach (var orderlineIndex in deliveredIndexes) {
						index = orderlineIndex;
						// A line with a long name can add up to three rows here. The subtotal that
						// follows receives the CRV of all container types summed into one amount,
						// which Subtotal adds to its deposit column.
						LineWriter (pi, delheading, o.OrderLines [index]);
					}

					// subtotals
					Subtotal (pi, o, report, deliveredXUnitPrice, deliveredXUnitDisc, deliveredXUnitDeposit, deliveredXUnitPriceLessDiscPlusDeposit, CRVTotals.Sum (x => x.Value), SubtotalsType.Delivered);
				}

                PrintReport.SectionLines freeheading;

				// FREE
				if (freeIndexes.Count > 0) {
					// Free lines get a section of their own that uses the same column layout as
					// the delivered section.
					freeheading = report.AddSection ("L1", "R12", "L14", "R45", "R52", "R60", "R69", "R80");

					freeheading.PreventCollisionBetween (0, 1);

					freeheading.PreventCollisionBetween (1, 2);

					freeheading.PreventCollisionBetween (2, 3);

					freeheading.PreventCollisionBetween (3, 4);

					freeheading.PreventCollisionBetween (4, 5);

					freeheading.PreventCollisionBetween (5, 6);

					// With no delivered lines, the free section carries the full heading itself,
					// titled as free deliveries. Otherwise only a banner separates the free rows
					// from the delivered headings and rows above them.
					if (deliveredIndexes.Count == 0) {
						freeheading.Add ();
						freeheading.Add (EightyProportionalUnders);
						freeheading.Add ("DELIVERED PRODUCTS [FREE]");
						freeheading.Add ();

						freeheading.Add ("ITEM ", "QTY", "DESCRIPTION", "PRICE", "DISC", "DPST", "NET", "TOTAL");
						if (pi.IsCaliforniaTaxPluginInstalled)
							freeheading.Add ("", "", "", "", "", "CRV", "");
						freeheading.Add ();
					} else {
						freeheading.Add ();
						freeheading.Add (string.Empty, string.Empty, "*** FREE PRODUCTS ***");
						freeheading.Add ();
					}

					// invoice lines
					foreach (var orderlineIndex in freeIndexes) {
						index = orderlineIndex;

						LineWriter (pi, freeheading, o.OrderLines [index]);
					}

					// subtotals
					Subtotal (pi, o, report, freeXUnitPrice, freeXUnitDisc, freeXUnitDeposit, freeXUnitPriceLessDiscPlusDeposit, CRVTotalsFree.Sum (x => x.Value), SubtotalsType.Free);
				}

				// Sub totals for delivered and free
				if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0) {
					// Delivered and free are summarised together, a container type in both maps
					// taking the sum of the two.
					CaseKegSubtotals (pi,
						o,
						report,
						totalGallons,
						new Dictionary <int, decimal> (CRVTotals.Concat (CRVTotalsFree).GroupBy (x => x.Key).ToDictionary (x => x.Key, x => x.Sum (y => y.Value))),
						new Dictionary <int, int> (CRVUnitsTotals.Concat (CRVUnitsTotalsFree).GroupBy (x => x.Key).ToDictionary (x => x.Key, x => x.Sum (y => y.Value))), 
						SubtotalsType.DeliveredAndFree);
				}

                PrintReport.SectionLines retheading;
				//RETURNS
				if (returnedIndexes.Count > 0) {
					// Returns always print their full heading, whether or not delivered or free
					// sections came before them.
					retheading = report.AddSection ("L1", "R12", "L14", "R45", "R52", "R60", "R69", "R80");

					retheading.PreventCollisionBetween (0, 1);

					retheading.PreventCollisionBetween (1, 2);

					retheading.PreventCollisionBetween (2, 3);

					retheading.PreventCollisionBetween (3, 4);

					retheading.PreventCollisionBetween (4, 5);

					retheading.PreventCollisionBetween (5, 6);

					retheading.Add ();
					retheading.Add (EightyProportionalUnders);
					retheading.Add ("RETURNED PRODUCTS");
					retheading.Add ();
					retheading.Add ("ITEM ", "QTY", "DESCRIPTION", "PRICE", "DISC", "DPST", "NET", "TOTAL");
					if (pi.IsCaliforniaTaxPluginInstalled)
						retheading.Add ("", "", "", "", "", "CRV", "");

					retheading.Add ();

					foreach (var orderlineIndex in returnedIndexes) {
						index = orderlineIndex;
						LineWriter (pi, retheading, o.OrderLines [index]);
					}

					// Returned money sums are negated before printing, so a returned price sum of
					// -12.50 prints as 12.50. CRV is passed as it is because its map was already
					// negated when it was built.
					Subtotal (pi, o, report, -returnedXUnitPrice, -returnedXUnitDisc, -returnedXUnitDeposit, -returnedXUnitPriceLessDiscPlusDeposit, CRVTotalsReturned.Sum (x => x.Value), SubtotalsType.Returned);

					// Returns are summarised on their own, with gallons negated like the money
					// sums and with the already negated CRV maps.
					CaseKegSubtotals (pi,
						o,
						report,
						-returnedGallons,
						CRVTotalsReturned,
						CRVUnitsTotalsReturned,
						SubtotalsType.Returned);
				}
			}


			/// <summary>
			/// Prints the extended subtotals.
			/// </summary>
			private void Subtotal (PrintInfo pi, Order o, PrintReport report, decimal XUnitPrice, decimal XUnitDisc, decimal XUnitDeposit, decimal XUnitPriceLessDiscPlusDeposit, decimal XCRV, SubtotalsType subTotalsType)
			{
				// The amounts are formatted once with Prc9Format and then placed in whichever
				// labelled row the subtotal type selects.
				string XUnitPriceString = string.Format (Prc9Format, XUnitPrice);

				string XUnitDiscString = string.Format (Prc9Format, XUnitDisc);

				// The DPST subtotal combines deposit and CRV, so 4.00 of deposit plus 1.20 of CRV
				// prints 5.20; this matches how LineWriter builds each line's deposit cell.
				string XUnitDepositString = string.Format (Prc9Format, XUnitDeposit + XCRV);

				string XUnitPriceLessDiscPlusDepositString = string.Format (Prc9Format, XUnitPriceLessDiscPlusDeposit);

				// A single right-aligned rule line separates the item rows from the subtotal
				// block.
				var line = report.AddSection ("R80");

				line.Add (FortyProportionalUnders);

				// Five columns: a label, then the price, discount, deposit and total amounts.
				var subtotals = report.AddSection ("L7", "R50", "R61", "R69", "R80");

				subtotals.PreventCollisionBetween (0, 1);

				subtotals.PreventCollisionBetween (1, 2);

				subtotals.PreventCollisionBetween (2, 3);

				subtotals.PreventCollisionBetween (3, 4);

				subtotals.Add (string.Empty, "PRICE", "DISC", "DPST", "TOTAL");

				// Only Delivered, Free and Returned add a values row; any other type leaves only
				// the PRICE/DISC/DPST/TOTAL header row.
				switch (subTotalsType) {
				case SubtotalsType.Delivered:
					subtotals.Add ("EXTENDED SUB-TOTALS | SOLD", XUnitPriceString, XUnitDiscString, XUnitDepositString, XUnitPriceLessDiscPlusDepositString);
					break;
				case SubtotalsType.Free:
					subtotals.Add ("EXTENDED SUB-TOTALS | FREE", XUnitPriceString, XUnitDiscString, XUnitDepositString, XUnitPriceLessDiscPlusDepositString);
					break;
				case SubtotalsType.Returned:
					subtotals.Add ("EXTENDED SUB-TOTALS | RETURNS", XUnitPriceString, XUnitDiscString, XUnitDepositString, XUnitPriceLessDiscPlusDepositString);
					break;
				}
			}

			/// <summary>
			/// Print case keg subtotals.
			/// </summary>
			private void CaseKegSubtotals (PrintInfo pi, Order o, PrintReport report, decimal gallons, Dictionary <int, decimal> XCRV, Dictionary <int, int> CRVUnits, SubtotalsType subtotalType)
			{
				// Case, keg and misc counts and dollars come from the order's own sold or returned
				// totals, not from the lines; any type other than DeliveredAndFree or Returned
				// prints zeros. For the combined block the caller merges the delivered and free
				// maps, so {3: 1.20} and {3: 0.60, 5: 0.10} become {3: 1.80, 5: 0.10}.
				int XXCasesQty = 0;
				decimal XXCasesDollars = 0;
				int XXKegsQty = 0;
				decimal XXKegsDollars = 0;
				int XXOtherQty = 0;
				decimal XXOtherDollars = 0;

				switch (subtotalType) {
				case SubtotalsType.DeliveredAndFree:
					XXCasesQty = o.XSoldCasesQty;
					XXCasesDollars = o.XSoldCasesDollars;
					XXKegsQty = o.XSoldKegsQty;
					XXKegsDollars = o.XSoldKegsDollars;
					XXOtherQty = o.XSoldOtherQty;
					XXOtherDollars = o.XSoldOtherDollars;
					break;
				case SubtotalsType.Returned:
					XXCasesQty = o.XReturnedCasesQty;
					XXCasesDollars = o.XReturnedCasesDollars;
					XXKegsQty = o.XReturnedKegsQty;
					XXKegsDollars = o.XReturnedKegsDollars;
					XXOtherQty = o.XReturnedOtherQty;
					XXOtherDollars = o.XReturnedOtherDollars;
					break;
				}

				// Dollars are padded to width 11 with at least one integer digit and two decimals;
				// gallons use width 9.
				string XXCasesDollarsS = string.Format (@"{0,11:#####0.00}", XXCasesDollars);

				string XXKegsDollarsS = string.Format (@"{0,11:#####0.00}", XXKegsDollars);

				string XXOtherDollarsS = string.Format (@"{0,11:#####0.00}", XXOtherDollars);

				string xXgallonsSold = string.Format (@"{0,9:#0.00}", gallons);

				var extsubtot = report.AddSection ("L1");

				extsubtot.Add ();

				switch (subtotalType) {
				case SubtotalsType.DeliveredAndFree:
					extsubtot.Add ("DELIVERED");
                    break;
				case SubtotalsType.Returned:
					extsubtot.Add ("RETURNED");
					break;
				}

				extsubtot.Add ();

				// Six columns: label, count, dollars, an empty column, and then the gallon label
				// and value, which only the Misc row fills.
				var subtotvols = report.AddSection ("L1", "R11", "R23", "L24", "R69", "R80");

				subtotvols.PreventCollisionBetween (0, 1);

				subtotvols.PreventCollisionBetween (1, 2);

				subtotvols.PreventCollisionBetween (4, 5);

				subtotvols.Add ("Cases", XXCasesQty.ToString (), XXCasesDollarsS, string.Empty, string.Empty, string.Empty);

				subtotvols.Add ("Kegs", XXKegsQty.ToString (), XXKegsDollarsS, string.Empty, string.Empty, string.Empty);

				subtotvols.Add ("Misc", XXOtherQty.ToString (), XXOtherDollarsS, string.Empty, "Total gallons", xXgallonsSold);

				subtotvols.Add ();

				subtotvols.Add ();

				subtotvols.Add ();

				if (pi.IsCaliforniaTaxPluginInstalled) {
					// The summary lists one entry per key in XCRV, in the dictionary's enumeration
					// order.
					subtotvols.Add ("*** CRV CONTAINER SUMMARY ***", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

					// Each container type prints a name row and then a row of units, rate and
					// cost. CRVUnits must hold every key of XCRV or its indexer throws
					// KeyNotFoundException.
					foreach (var crv in XCRV) {
						var crvCont = pi.GetCrvContainerTypeRecord (crv.Key);

						string name = crvCont.RecName;

						int units = CRVUnits [crv.Key];

						decimal rate = crvCont.TaxRate;

						decimal cost = crv.Value;

						// The rate shows at most two decimals with trailing zeros dropped, so 0.10
						// prints as " @ 0.1"; the cost always shows two decimals after " = ".
						string s_rate = string.Format (" @ {0,3:0.##}", rate);

						string s_cost = string.Format (" = {0,9:###0.00}", cost);

						subtotvols.Add (name, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

						subtotvols.Add (string.Empty, units.ToString (), s_rate, s_cost, string.Empty, string.Empty);
					}

					subtotvols.Add ();

					subtotvols.Add ();

					subtotvols.Add ();
				}
			}

			/// <summary>
			/// Print case keg subtotals.
			/// </summary>
			private void CaseKegSubtotals (PrintInfo pi, Order o, PrintReport report, decimal gallons, SubtotalsType subtotalType)
			{
				// Uses the same layout as the overload that takes CRV maps but has no CRV
				// container summary, so it prints the same rows whatever the plugin setting.
				int XXCasesQty = 0;
				decimal XXCasesDollars = 0;
				int XXKegsQty = 0;
				decimal XXKegsDollars = 0;
				int XXOtherQty = 0;
				decimal XXOtherDollars = 0;

				switch (subtotalType) {
				case SubtotalsType.DeliveredAndFree:
					XXCasesQty = o.XSoldCasesQty;
					XXCasesDollars = o.XSoldCasesDollars;
					XXKegsQty = o.XSoldKegsQty;
					XXKegsDollars = o.XSoldKegsDollars;
					XXOtherQty = o.XSoldOtherQty;
					XXOtherDollars = o.XSoldOtherDollars;
					break;
				case SubtotalsType.Returned:
					XXCasesQty = o.XReturnedCasesQty;
					XXCasesDollars = o.XReturnedCasesDollars;
					XXKegsQty = o.XReturnedKegsQty;
					XXKegsDollars = o.XReturnedKegsDollars;
					XXOtherQty = o.XReturnedOtherQty;
					XXOtherDollars = o.XReturnedOtherDollars;
					break;
				}

				string XXCasesDollarsS = string.Format (@"{0,11:#####0.00}", XXCasesDollars);

				string XXKegsDollarsS = string.Format (@"{0,11:#####0.00}", XXKegsDollars);

				string XXOtherDollarsS = string.Format (@"{0,11:#####0.00}", XXOtherDollars);

				string xXgallonsSold = string.Format (@"{0,9:#0.00}", gallons);

				var extsubtot = report.AddSection ("L1");

				extsubtot.Add ();

				switch (subtotalType) {
				case SubtotalsType.DeliveredAndFree:
					extsubtot.Add ("DELIVERED");
					break;
				case SubtotalsType.Returned:
					extsubtot.Add ("RETURNED");
					break;
				}

				extsubtot.Add ();

				var subtotvols = report.AddSection ("L1", "R11", "R23", "L24", "R69", "R80");

				subtotvols.PreventCollisionBetween (0, 1);

				subtotvols.PreventCollisionBetween (1, 2);

				subtotvols.PreventCollisionBetween (4, 5);

				subtotvols.Add ("Cases", XXCasesQty.ToString (), XXCasesDollarsS, string.Empty, string.Empty, string.Empty);

				subtotvols.Add ("Kegs", XXKegsQty.ToString (), XXKegsDollarsS, string.Empty, string.Empty, string.Empty);

				subtotvols.Add ("Misc", XXOtherQty.ToString (), XXOtherDollarsS, string.Empty, "Total gallons", xXgallonsSold);

				subtotvols.Add ();

				subtotvols.Add ();

				subtotvols.Add ();
			}

			/// <summary>
			/// Invoice line writer for spooling
			/// </summary>
			private void LineWriter (PrintInfo pi, PrintReport.SectionLines w, OrderLine line)
			{
				// Text lines (ItemNid 0) print only their name as a single cell and skip all
				// pricing.
				if (line.ItemNid == 0) {
					w.Add (line.ItemRecName);
					return;
				}

				string priceString = string.Format (Prc9Format, line.UnitPrice);

				string priceLessDiscPlusDepositString = string.Format (Prc9Format, line.XUnitPriceLessDiscPlusDeposit);

				// The deposit cell includes CRV per unit, so a 1.20 deposit plus 0.30 of CRV
				// prints 1.50.
				string unitDepositString = string.Format (Prc9Format, line.UnitDeposit + line.UnitCRV);

				string unitDiscString = string.Format (Prc9Format, line.UnitDisc);

				// The NET cell is the unit price after discount with freight and delivery charge,
				// less the deposit; for example, 20.00 less 1.50 prints 18.50.
				string UnitPriceLessDiscPlusDepositFreightAndDeliveryChargeStringWithoutLineDeposit = string.Format (Prc9Format, line.UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge - line.UnitDeposit);

				string recname = "";
				string recname2 = "";
				string recname3 = "";

				// The name is split at a width of 20 into up to three parts; the second and third
				// parts get rows of their own only when they are non-empty.
				Spooler.SplitRecName (line.ItemRecName, 20, out recname, out recname2, out recname3);

				// A non-empty discount-only string replaces the normal item row with a single row
				// that has the text under DESCRIPTION and the extension under TOTAL.
				string discountOnlyString = GetDiscountOnlyString (line);


				// For a negative quantity the extension is negated, so a line with QtyShipped -3
				// and an extension of -45.00 shows 45.00.
				string extString = line.QtyShipped < 0 ? string.Format (Prc9Format, -line.XUnitPriceLessDiscPlusDeposit) : priceLessDiscPlusDepositString;
				if (!string.IsNullOrEmpty (discountOnlyString))
					w.Add (" ", " ", discountOnlyString, " ", " ", " ", " ", extString);
				else {
					if (line.QtyShipped < 0) {

						string extString2 = string.Format (Prc9Format, -line.XUnitPriceLessDiscPlusDeposit);

						// The quantity is shown without its sign, while the per-unit price,
						// discount, deposit and net cells keep their stored signs.
						int qty = -line.QtyShipped;

						w.Add (line.ItemRecKey, qty.ToString (), recname, priceString, unitDiscString, unitDepositString, UnitPriceLessDiscPlusDepositFreightAndDeliveryChargeStringWithoutLineDeposit, extString2);

						if (recname2 != "")
							w.Add (" ", " ", recname2, " ", " ", " ", " ", " ");

						if (recname3 != "")
							w.Add (" ", " ", recname3, " ", " ", " ", " ", " ");

					} else {
						// Zero and positive quantities print as stored, with the line's own
						// extension in the TOTAL column.
						w.Add (line.ItemRecKey, line.QtyShipped.ToString (), recname, priceString, unitDiscString, unitDepositString, UnitPriceLessDiscPlusDepositFreightAndDeliveryChargeStringWithoutLineDeposit, priceLessDiscPlusDepositString);

						if (recname2 != "")
							w.Add (" ", " ", recname2, " ", " ", " ", " ", " ");

						if (recname3 != "")
							w.Add (" ", " ", recname3, " ", " ", " ", " ", " ");
					}
				}
			}
		}
	}
}
