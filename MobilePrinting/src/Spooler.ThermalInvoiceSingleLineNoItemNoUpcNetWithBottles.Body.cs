/*
 * Prints the body of a thermal invoice by splitting an order's lines into delivered, free and
 * returned groups, using index lists into o.OrderLines that the caller supplies. All group totals
 * are computed up front, and then up to three report sections are emitted. Each section has a
 * header, column titles, one row per line through LineWriter, and a Subtotal call. Delivered and
 * free lines share one CaseKegSubtotals summary printed before the returned section, which gets
 * its own negated summary. Per-container CRV amounts and unit quantities are filled only when the
 * California tax plugin flag is set; otherwise those dictionaries stay empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;
using System.Diagnostics.Contracts;
using System.Windows.Forms;

namespace MobilePrinting
{
	public static partial class Spooler
	{
		partial class ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles
		{
			/// <summary>
			/// Each index in the three lists must be valid for o.OrderLines, or the first Sum that
			/// enumerates the group throws. An index listed twice is both totalled and printed
			/// twice.
			/// </summary>
			private void PrintBodySections(PrintInfo pi, Order o, PrintReport report, List<Int32> deliveredIndexes, List<Int32> freeIndexes, List<Int32> returnedIndexes)
			{
				#region Calculated Totals

				// The Select is lazy, so each Sum below walks the index list again. Lines with
				// ItemNid 0 are left out of every total but are still printed by LineWriter in the
				// loops further down.
				var deliveredLines = deliveredIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
				// Cases are measured in gallons as QtyShipped times gallons per case, so 3 shipped
				// at 15.5 gallons per case contributes 46.5. Unlike the money sums, this excludes
				// discount-only and service-ticket lines.
				var deliveredCases = deliveredLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
				// Despite its name, this sums XUnitPrice. The returned group's money sums stay
				// positive here and are negated only at the returned Subtotal call.
				var deliveredKegs = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
				var deliveredDiscounts = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
				var deliveredDeposits = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
				var deliveredNetAmount = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDisc);
				var deliveredAmount = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);
				var freeLines = freeIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
				var freeCases = freeLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
				var freeKegs = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
				var freeDiscounts = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
				var freeDeposits = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
				var freeNetAmount = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDisc);
				var freeAmount = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);
				var returnedLines = returnedIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
				var returnedCases = returnedLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
				var returnedKegs = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
				var returnedDiscounts = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
				var returnedDeposits = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
				var returnedNetAmount = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDisc);
				var returnedAmount = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);
				// Only the delivered-plus-free case total is passed on, to the combined
				// CaseKegSubtotals call below.
				var deliveredPlusFreeCases = deliveredCases + freeCases;
				var deliveredPlusFreeKegs = deliveredKegs + freeKegs;
				var deliveredPlusFreeDiscounts = deliveredDiscounts + freeDiscounts;
				var deliveredPlusFreeDeposits = deliveredDeposits + freeDeposits;
				var deliveredPlusFreeNetAmount = deliveredNetAmount + freeNetAmount;
				var deliveredPlusFreeAmount = deliveredAmount + freeAmount;
				// These start empty so that, without the California plugin, the CRV sums are zero
				// and the merges below produce empty dictionaries.
				Dictionary<Int32, Decimal> deliveredCaseKegCrvTaxAmounts = new Dictionary<Int32, Decimal>();
				Dictionary<Int32, Decimal> freeCaseKegCrvTaxAmounts = new Dictionary<Int32, Decimal>();
				Dictionary<Int32, Decimal> returnedCaseKegCrvTaxAmounts = new Dictionary<Int32, Decimal>();
				Dictionary<Int32, Int32> deliveredCaseKegCrvTaxQuantities = new Dictionary<Int32, Int32>();
				Dictionary<Int32, Int32> freeCaseKegCrvTaxQuantities = new Dictionary<Int32, Int32>();
				Dictionary<Int32, Int32> returnedCaseKegCrvTaxQuantities = new Dictionary<Int32, Int32>();
				if (pi.IsCaliforniaTaxPluginInstalled == true)
				{
					// Lines are grouped by CrvContainerTypeNid, skipping container 0, and XUnitCRV
					// is summed per group. Two delivered lines of container type 4 with CRV 1.20
					// and 0.60 give {4: 1.80}.
					deliveredCaseKegCrvTaxAmounts = deliveredLines.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => y.XUnitCRV));
					freeCaseKegCrvTaxAmounts = freeLines.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => y.XUnitCRV));
					// Returned CRV is negated here, so the returned Subtotal and CaseKegSubtotals
					// receive it without a further sign change.
					returnedCaseKegCrvTaxAmounts = returnedLines.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => (-y.XUnitCRV)));
					var deliveredCaseKegCrvTaxCasesSold = deliveredLines.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup(x => x.CrvContainerTypeNid);
					// Quantities are counted in units, as QtyShipped times units per case, so 2
					// cases of 24 give 48.
					deliveredCaseKegCrvTaxQuantities = deliveredCaseKegCrvTaxCasesSold.ToDictionary(x => x.Key, x => x.Sum(y => y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid)));
					var freeCaseKegCrvTaxCasesSold = freeLines.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup(x => x.CrvContainerTypeNid);
					freeCaseKegCrvTaxQuantities = freeCaseKegCrvTaxCasesSold.ToDictionary(x => x.Key, x => x.Sum(y => y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid)));
					var returnedCaseKegCrvTaxCasesSold = returnedLines.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup(x => x.CrvContainerTypeNid);
					// Returned unit quantities are negated, matching the returned CRV amounts.
					returnedCaseKegCrvTaxQuantities = returnedCaseKegCrvTaxCasesSold.ToDictionary(x => x.Key, x => x.Sum(y => -y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid)));
				}

				#endregion

				// This section is created even when there are no delivered lines, but rows are
				// added to it only inside the check below. Collision prevention is set between
				// each adjacent pair of the seven columns.
				var deliveredColoumns = report.AddSection("R5", "L7", "L16", "R54", "R62", "R70", "R80");
				deliveredColoumns.PreventCollisionBetween(0, 1);
				deliveredColoumns.PreventCollisionBetween(1, 2);
				deliveredColoumns.PreventCollisionBetween(2, 3);
				deliveredColoumns.PreventCollisionBetween(3, 4);
				deliveredColoumns.PreventCollisionBetween(4, 5);
				deliveredColoumns.PreventCollisionBetween(5, 6);

				if (deliveredIndexes.Count > 0)
				{
					// When another group will follow, the title gets a full separator line above
					// it. When delivered is the only group, the underline runs after the title
					// instead.
					if (returnedIndexes.Count > 0 || freeIndexes.Count > 0)
					{
						deliveredColoumns.Add();
						deliveredColoumns.Add(EightyProportionalUnders);
						deliveredColoumns.Add("DELIVERED PRODUCTS");
						deliveredColoumns.Add();
					}
					else
					{
						deliveredColoumns.Add();
						deliveredColoumns.Add();
						deliveredColoumns.Add("DELIVERED PRODUCTS  ______________________________");
						deliveredColoumns.Add();
					}

					// Unlike the free-only and returned headers, no CRV title row is added under
					// these column titles.
					deliveredColoumns.Add("QTY", "PACK", "DESCRIPTION", "PRICE", "DISC", "NET", "AMOUNT");
					deliveredColoumns.Add();

					foreach (var orderlineIndex in deliveredIndexes)
					{
						LineWriter(pi, deliveredColoumns, o.OrderLines[orderlineIndex]);
					}

					// Subtotal receives the CRV total summed across all container types, not the
					// per-container breakdown.
					Subtotal(pi, o, report,
							  deliveredKegs,
					 		  deliveredDiscounts,
							  deliveredDeposits,
							  deliveredAmount,
							  deliveredCaseKegCrvTaxAmounts.Sum(x => x.Value),
							  deliveredNetAmount,
							  SubtotalsType.Delivered);
				}

				if (freeIndexes.Count > 0)
				{
					var freeColoumns = report.AddSection("R5", "L7", "L16", "R54", "R62", "R70", "R80");
					freeColoumns.PreventCollisionBetween(0, 1);
					freeColoumns.PreventCollisionBetween(1, 2);
					freeColoumns.PreventCollisionBetween(2, 3);
					freeColoumns.PreventCollisionBetween(3, 4);
					freeColoumns.PreventCollisionBetween(4, 5);
					freeColoumns.PreventCollisionBetween(5, 6);

					// With no delivered lines, the free lines are presented as the delivered
					// section, with the reason in brackets and their own column titles. Otherwise
					// they get a starred subheading and no repeated column titles.
					if (deliveredIndexes.Count == 0)
					{
						// The Illinois plugin changes the wording from FREE to IN LIEU OF
						// DISCOUNT.
						var reason = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : "FREE";

						if (returnedIndexes.Count > 0)
						{
							freeColoumns.Add();
							freeColoumns.Add(EightyProportionalUnders);
							freeColoumns.Add(string.Format("DELIVERED PRODUCTS [{0}]", reason));
							freeColoumns.Add();
						}
						else
						{
							freeColoumns.Add();
							freeColoumns.Add();
							// Extra underscores are appended only for the Illinois wording, which
							// pads the longer title's underline.
							freeColoumns.Add(string.Format("DELIVERED PRODUCTS [{0}]  _______________{1}", reason, pi.IsIllinoisTaxPluginInstalled ? "_______________" : ""));
							freeColoumns.Add();
						}
						
						freeColoumns.Add("QTY", "PACK", "DESCRIPTION", "PRICE", "DISC", "NET", "AMOUNT");
						if (pi.IsCaliforniaTaxPluginInstalled == true)
						{
							freeColoumns.Add("", "", "", "", "", "CRV", "");
						}
						freeColoumns.Add();
					}
					else
					{
						var reason = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : "FREE PRODUCTS";
						freeColoumns.Add();
						freeColoumns.Add(String.Empty, String.Empty, String.Format("*** {0} ***", reason));
						freeColoumns.Add();
					}

					foreach (var orderlineIndex in freeIndexes)
					{
						LineWriter(pi, freeColoumns, o.OrderLines[orderlineIndex]);
					}

					Subtotal(pi, o, report,
							  freeKegs,
					 		  freeDiscounts,
							  freeDeposits,
							  freeAmount,
							  freeCaseKegCrvTaxAmounts.Sum(x => x.Value),
							  freeNetAmount,
							  SubtotalsType.Free);
				}

				// The combined case/keg summary is printed once for delivered and free together,
				// and only if at least one of those groups has lines.
				if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
				{
					Dictionary<Int32, Decimal> totalCaseKegCrvTaxAmounts = new Dictionary<Int32, Decimal>();
					if (pi.IsCaliforniaTaxPluginInstalled == true)
					{
						// Amounts are merged by container type, delivered first and then free,
						// with shared keys summed. Delivered {4: 1.80} merged with free {4: 0.60,
						// 7: 0.10} gives {4: 2.40, 7: 0.10}.
						foreach (var deliveredCaseKegCrvTaxAmount in deliveredCaseKegCrvTaxAmounts)
						{
							if (totalCaseKegCrvTaxAmounts.ContainsKey(deliveredCaseKegCrvTaxAmount.Key) == true)
							{
								totalCaseKegCrvTaxAmounts[deliveredCaseKegCrvTaxAmount.Key] = totalCaseKegCrvTaxAmounts[deliveredCaseKegCrvTaxAmount.Key] + deliveredCaseKegCrvTaxAmount.Value;
							}
							else
							{
								totalCaseKegCrvTaxAmounts[deliveredCaseKegCrvTaxAmount.Key] = deliveredCaseKegCrvTaxAmount.Value;
							}
						}
						foreach (var freeCaseKegCrvTaxAmount in freeCaseKegCrvTaxAmounts)
						{
							if (totalCaseKegCrvTaxAmounts.ContainsKey(freeCaseKegCrvTaxAmount.Key) == true)
							{
								totalCaseKegCrvTaxAmounts[freeCaseKegCrvTaxAmount.Key] = totalCaseKegCrvTaxAmounts[freeCaseKegCrvTaxAmount.Key] + freeCaseKegCrvTaxAmount.Value;
							}
							else
							{
								totalCaseKegCrvTaxAmounts[freeCaseKegCrvTaxAmount.Key] = freeCaseKegCrvTaxAmount.Value;
							}
						}
					}
					// This merge runs without the plugin check, but the source dictionaries are
					// empty when the plugin is absent, so the result is empty too.
					Dictionary<Int32, Int32> totalCaseKegCrvTaxQuantities = new Dictionary<Int32, Int32>();
					foreach (var deliveredCaseKegCrvTaxQuantity in deliveredCaseKegCrvTaxQuantities)
					{
						if (totalCaseKegCrvTaxQuantities.ContainsKey(deliveredCaseKegCrvTaxQuantity.Key) == true)
						{
							totalCaseKegCrvTaxQuantities[deliveredCaseKegCrvTaxQuantity.Key] = totalCaseKegCrvTaxQuantities[deliveredCaseKegCrvTaxQuantity.Key] + deliveredCaseKegCrvTaxQuantity.Value;
						}
						else
						{
							totalCaseKegCrvTaxQuantities[deliveredCaseKegCrvTaxQuantity.Key] = deliveredCaseKegCrvTaxQuantity.Value;
						}
					}
					foreach (var freeCaseKegCrvTaxQuantity in freeCaseKegCrvTaxQuantities)
					{
						if (totalCaseKegCrvTaxQuantities.ContainsKey(freeCaseKegCrvTaxQuantity.Key) == true)
						{
							totalCaseKegCrvTaxQuantities[freeCaseKegCrvTaxQuantity.Key] = totalCaseKegCrvTaxQuantities[freeCaseKegCrvTaxQuantity.Key] + freeCaseKegCrvTaxQuantity.Value;
						}
						else
						{
							totalCaseKegCrvTaxQuantities[freeCaseKegCrvTaxQuantity.Key] = freeCaseKegCrvTaxQuantity.Value;
						}
					}
					CaseKegSubtotals(pi, o, report, deliveredPlusFreeCases, totalCaseKegCrvTaxAmounts, totalCaseKegCrvTaxQuantities, SubtotalsType.DeliveredAndFree);
				}

				// The returned section comes after the delivered/free summary and gets its own
				// separate summary.
				if (returnedIndexes.Count > 0)
				{
					var returnedColoumns = report.AddSection("R5", "L7", "L16", "R54", "R62", "R70", "R80");
					returnedColoumns.PreventCollisionBetween(0, 1);
					returnedColoumns.PreventCollisionBetween(1, 2);
					returnedColoumns.PreventCollisionBetween(2, 3);
					returnedColoumns.PreventCollisionBetween(3, 4);
					returnedColoumns.PreventCollisionBetween(4, 5);
					returnedColoumns.PreventCollisionBetween(5, 6);

					// The separator-style header is used only when a delivered or free section has
					// already been printed above.
					if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
					{
						returnedColoumns.Add();
						returnedColoumns.Add(EightyProportionalUnders);
						returnedColoumns.Add("RETURNED PRODUCTS");
						returnedColoumns.Add();
					}
					else
					{
						returnedColoumns.Add();
						returnedColoumns.Add();
						returnedColoumns.Add("RETURNED PRODUCTS  ______________________________");
						returnedColoumns.Add();
					}

					returnedColoumns.Add("QTY", "PACK", "DESCRIPTION", "PRICE", "DISC", "NET", "AMOUNT");
					if (pi.IsCaliforniaTaxPluginInstalled == true)
					{
						returnedColoumns.Add("", "", "", "", "", "CRV", "");
					}
					returnedColoumns.Add();

					foreach (var orderlineIndex in returnedIndexes)
					{
						LineWriter(pi, returnedColoumns, o.OrderLines[orderlineIndex]);
					}

					// Returned price, discount, deposit, amount and net amount are negated here.
					// The CRV sum arrives already negated.
					Subtotal(pi, o, report,
							  -returnedKegs,
					 		  -returnedDiscounts,
							  -returnedDeposits,
							  -returnedAmount,
							  returnedCaseKegCrvTaxAmounts.Sum(x => x.Value),
							  -returnedNetAmount,
							  SubtotalsType.Returned);
					// Returned cases are negated here, while the CRV amount and quantity
					// dictionaries passed alongside are already negative from their construction.
					CaseKegSubtotals(pi, o, report, -returnedCases, returnedCaseKegCrvTaxAmounts, returnedCaseKegCrvTaxQuantities, SubtotalsType.Returned);
				}
			}
		}
	}
}
