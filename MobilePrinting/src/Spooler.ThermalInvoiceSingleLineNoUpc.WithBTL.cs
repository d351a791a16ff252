/*
 * Lays out the body of a single-line thermal invoice that has a bottle-price (BTL) column. Order
 * lines are split into delivered, free and returned groups by caller-supplied index lists into
 * o.OrderLines. PrintBodySectionsWithBTL first totals each group's extended price, discount,
 * deposit, amount and case volume. For each nonempty group it then adds a section with a heading,
 * a column header row and the rows that LineWriterWithBTL writes per line, followed by
 * SubtotalWithBTL. Headings depend on which other groups are present. Delivered and free volumes
 * are combined for one CaseKegSubtotals call, while returned money totals and volume are passed
 * negated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using sollevik.PricingLogic;
using MobileDatabase;
using Zebra;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoiceSingleLineNoUpc
        {
            /// <summary>
            /// Prints the body sections of a ThermalInvoiceSingleLine report with a BTL column.
            /// </summary>
            /// <param name="pi">Print info</param>
            /// <param name="o">Order object</param>
            /// <param name="report">Report object</param>
            /// <param name="deliveredIndexes">List of order index location containing delivered products</param>
            /// <param name="freeIndexes">List of order index location containing free items</param>
            /// <param name="returnedIndexes">List of order index location containing returned products</param>
            private void PrintBodySectionsWithBTL(PrintInfo pi, Order o, PrintReport report, List<int> deliveredIndexes, List<int> freeIndexes, List<int> returnedIndexes)
            {
                // ITEMS BOUGHT
                var deliveredOrderLines = deliveredIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);

                // Case volume counts only real items: lines with ItemNid 0, discount-only lines
                // and lines used on a service ticket are skipped. Each line adds QtyShipped times
                // the per-item factor from GetGallonsPerCase; for example, 4 shipped with a factor
                // of 2.5 adds 10. deliveredOrderLines is a lazy Select, so each Sum below walks
                // the index list and o.OrderLines again.
                var deliveredCasesSubtotal =
                                            deliveredOrderLines.Where(x => x.ItemNid != 0 && x.IsDiscountOnlyLine == false && x.IsUsedOnServiceTicket == false)
                                                .Sum(y => (decimal)y.QtyShipped *
                                                          pi.GetGallonsPerCase(y.ItemNid));

                // Unlike the case volume, the money subtotals filter only on ItemNid, so
                // discount-only and service-ticket lines still count toward price, discount,
                // deposit and amount.
                var deliveredItemPriceSubtotal = deliveredOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);

                var deliveredItemDiscSubtotal = deliveredOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);

                var deliveredDepositSubtotal = deliveredOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);

                var deliveredLoadSumSubtotal = deliveredOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);


                // ITEMS FREE
                var freeOrderLines = freeIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);

                // Same volume rule as the delivered group, applied to the free lines.
                var freeCasesSubtotal =
                                            freeOrderLines.Where(x => x.ItemNid != 0 && x.IsDiscountOnlyLine == false && x.IsUsedOnServiceTicket == false)
                                                .Sum(y => (decimal)y.QtyShipped *
                                                          pi.GetGallonsPerCase(y.ItemNid));

                var freeItemPriceSubtotal = freeOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);

                var freeItemDiscSubtotal = freeOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);

                var freeDepositSubtotal = freeOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);

                var freeLoadSumSubtotal = freeOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);

                // ITEMS RETURNED
                var returnedOrderLines = returnedIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);

                // Returned volume is summed with the sign QtyShipped carries and is negated only
                // when it is passed to CaseKegSubtotals.
                var returnedCasesSubtotal =
                                            returnedOrderLines.Where(x => x.ItemNid != 0 && x.IsDiscountOnlyLine == false && x.IsUsedOnServiceTicket == false)
                                                .Sum(y => (decimal)y.QtyShipped *
                                                          pi.GetGallonsPerCase(y.ItemNid));

                var returnedItemPriceSubtotal = returnedOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);

                var returnedItemDiscSubtotal = returnedOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);

                var returnedDepositSubtotal = returnedOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);

                var returnedLoadSumSubtotal = returnedOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);


                // Returns are deliberately left out here because they get their own case and keg
                // summary after the returned block.
                var allCasesSold = deliveredCasesSubtotal + freeCasesSubtotal;

                // This section is created even when there are no delivered lines, and it stays
                // empty in that case. Its eight column specs line up with the eight header cells
                // ITEM to AMOUNT.
                var sIncr = report.AddSection(new[] { "L1", "R13", "L15", "R48", "R55", "R63", "R71", "R80" });
                // Collision prevention is set for every adjacent column pair 0-1 through 6-7, so
                // long text in one cell does not run into its neighbour.
                sIncr.PreventCollisionBetween(0, 1);
                sIncr.PreventCollisionBetween(1, 2);
                sIncr.PreventCollisionBetween(2, 3);
                sIncr.PreventCollisionBetween(3, 4);
                sIncr.PreventCollisionBetween(4, 5);
                sIncr.PreventCollisionBetween(5, 6);
                sIncr.PreventCollisionBetween(6, 7);

                //Print Delivered Products if there are any
                if (deliveredIndexes.Count > 0)
                {
                    //if the delivered Products portion is not the only portion
                    if (returnedIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        // When other groups follow, the block opens with a blank line, a
                        // full-width underscore rule and a plain heading.
                        sIncr.Add(new string[0]);
                        sIncr.Add(new[] { EightyProportionalUnders });

                        sIncr.Add(new[] { "DELIVERED PRODUCTS" });
                        sIncr.Add(new string[0]);
                    }

                    //if the delivered Products portion is the only portion
                    else
                    {
                        // When this is the only group, the block opens with two blank lines and a
                        // heading that carries its own trailing rule, with no full-width rule
                        // line.
                        sIncr.Add(new string[0]);
                        sIncr.Add(new string[0]);
                        sIncr.Add(new[] { "DELIVERED PRODUCTS  ______________________________" });
                        sIncr.Add(new string[0]);
                    }

                    // Column header row; the BTL column is filled only for items that have a
                    // bottle price.
                    sIncr.Add(new[] { "ITEM ", "QTY", "DESCRIPTION", "PRICE", "DISC", "DPST", "BTL", "AMOUNT" });
                    sIncr.Add(new string[0]);

                    // Row order follows deliveredIndexes, not the order of o.OrderLines.
                    foreach (var orderlineIndex in deliveredIndexes)
                    {
                        // Each order line may add one to three rows to sIncr, depending on how its
                        // name wraps.
                        LineWriterWithBTL(pi, sIncr, o.OrderLines[orderlineIndex]);

                    }

                    //Print Delivered Products subtotals
                    SubtotalWithBTL(pi, o, report, deliveredItemPriceSubtotal, deliveredItemDiscSubtotal, deliveredDepositSubtotal, deliveredLoadSumSubtotal, SubtotalsType.Delivered);
                    
                }

                //Print Free Items if there are any
                if (freeIndexes.Count > 0)
                {
                    // A fresh section is needed because SubtotalWithBTL has added its own sections
                    // to the report after the previous sIncr. The layout and collision rules
                    // repeat those of the delivered section.
                    sIncr = report.AddSection(new[] { "L1", "R13", "L15", "R48", "R55", "R63", "R71", "R80" });
                    sIncr.PreventCollisionBetween(0, 1);
                    sIncr.PreventCollisionBetween(1, 2);
                    sIncr.PreventCollisionBetween(2, 3);
                    sIncr.PreventCollisionBetween(3, 4);
                    sIncr.PreventCollisionBetween(4, 5);
                    sIncr.PreventCollisionBetween(5, 6);
                    sIncr.PreventCollisionBetween(6, 7);
                    // With no delivered lines, the free lines take over the DELIVERED PRODUCTS
                    // heading and a full column header, marked with a tag instead of a separate
                    // banner.
                    if (deliveredIndexes.Count == 0)
                    {
                        // The tag is "[IN LIEU OF DISCOUNT]" when the Illinois tax plugin is
                        // installed. Otherwise it is empty when MiretoDatabaseNumber equals that
                        // one literal, and "[FREE]" in every other case.
                        var secondaryless = pi.IsIllinoisTaxPluginInstalled ? "[IN LIEU OF DISCOUNT]" : (pi.MiretoDatabaseNumber == "NH-1581-3041" ? "" : "[FREE]");

                        //if the Free Items portion is the first portion, followed by returns
                        if (returnedIndexes.Count > 0)
                        {
                            // Free lines come first and returns follow, so the same full-width
                            // rule used by the multi-group delivered heading is printed.
                            sIncr.Add(new string[0]);
                            sIncr.Add(new[] { EightyProportionalUnders });

                            sIncr.Add(new[] { "DELIVERED PRODUCTS " + secondaryless });
                            sIncr.Add(new string[0]);
                        }

                        //if the Free Items portion is the only portion
                        else
                        {
                            // For the Illinois plugin or that database number, the trailing rule
                            // gets a second run of underscores. The rule after the heading then
                            // reads as a double-length underscore run in those two cases and a
                            // single run otherwise.
                            var secondarymore = (pi.IsIllinoisTaxPluginInstalled || pi.MiretoDatabaseNumber == "NH-1581-3041") ? "_______________" : "";

                            sIncr.Add(new string[0]);
                            sIncr.Add(new string[0]);
                            sIncr.Add(new[] { "DELIVERED PRODUCTS " + secondaryless + "  _______________" + secondarymore });
                            sIncr.Add(new string[0]);
                        }

                        sIncr.Add(new[] { "ITEM ", "QTY", "DESCRIPTION", "PRICE", "DISC", "DPST", "BTL", "AMOUNT" });
                        sIncr.Add(new string[0]);
                    }
                    //if the Free Items section follows the Delivered Products section
                    else
                    {
                        // When free lines follow delivered ones, they get an inline banner instead
                        // of a new heading and column header. The banner reads IN LIEU OF DISCOUNT
                        // for the Illinois plugin, PRODUCTS for that database number, and FREE
                        // PRODUCTS otherwise.
                        var secondaryMore = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : (pi.MiretoDatabaseNumber == "NH-1581-3041" ? "PRODUCTS" : "FREE PRODUCTS");

                        sIncr.Add(new string[0]);
                        // The two empty leading cells put the banner in the description column.
                        sIncr.Add(new[] { "", "", "*** " + secondaryMore + " ***" });
                        sIncr.Add(new string[0]);
                    }

                    // Free rows are written with the same row writer as delivered rows, so their
                    // amounts print with their own values.
                    foreach (var orderlineIndex in freeIndexes)
                    {
                        LineWriterWithBTL(pi, sIncr, o.OrderLines[orderlineIndex]);

                    }

                    //Print Free Items subtotals
                    SubtotalWithBTL(pi, o, report, freeItemPriceSubtotal, freeItemDiscSubtotal, freeDepositSubtotal, freeLoadSumSubtotal, SubtotalsType.Free);
                    
                }

                //if there are any Delivered Products or Free Items
                if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                {
                    //Print summary of Delivered and Free Items by Case and Keg
                    CaseKegSubtotals(pi, o, report, allCasesSold, SubtotalsType.DeliveredAndFree);
                }

                //Print Returned Products if there are any
                if (returnedIndexes.Count > 0)
                {                                        
                    // A new section again starts after any subtotal and case/keg sections already
                    // added, with the same eight-column layout.
                    sIncr = report.AddSection(new[] { "L1", "R13", "L15", "R48", "R55", "R63", "R71", "R80" });
                    sIncr.PreventCollisionBetween(0, 1);
                    sIncr.PreventCollisionBetween(1, 2);
                    sIncr.PreventCollisionBetween(2, 3);
                    sIncr.PreventCollisionBetween(3, 4);
                    sIncr.PreventCollisionBetween(4, 5);
                    sIncr.PreventCollisionBetween(5, 6);
                    sIncr.PreventCollisionBetween(6, 7);
                    //if the Returned Products portion is not the only portion
                    if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        // Mirrors the delivered heading rules: a rule plus plain heading when
                        // another group exists, a heading with trailing rule when returns stand
                        // alone.
                        sIncr.Add(new string[0]);
                        sIncr.Add(new[] { EightyProportionalUnders });

                        sIncr.Add(new[] { "RETURNED PRODUCTS" });
                        sIncr.Add(new string[0]);
                    }

                    //if the Returned Products portion is the only portion
                    else
                    {
                        sIncr.Add(new string[0]);
                        sIncr.Add(new string[0]);
                        sIncr.Add(new[] { "RETURNED PRODUCTS  ______________________________" });
                        sIncr.Add(new string[0]);
                    }
                    


                    // Returns always print their own column header, even after other groups.
                    sIncr.Add(new[] { "ITEM ", "QTY", "DESCRIPTION", "PRICE", "DISC", "DPST", "BTL", "AMOUNT" });
                    sIncr.Add(new string[0]);

                    // After this loop, all four returned money subtotals and the returned volume
                    // are negated before printing. Returned lines are expected to carry negative
                    // values, so their totals print as positive figures.
                    foreach (var orderlineIndex in returnedIndexes)
                    {
                        LineWriterWithBTL(pi, sIncr, o.OrderLines[orderlineIndex]);
                    }

                    //Print Returned Products subtotals
                    SubtotalWithBTL(pi, o, report, -returnedItemPriceSubtotal, -returnedItemDiscSubtotal, -returnedDepositSubtotal, -returnedLoadSumSubtotal, SubtotalsType.Returned);
                                       
                    //Print summary of Returned Products by Case and Keg
                    CaseKegSubtotals(pi, o, report, -returnedCasesSubtotal, SubtotalsType.Returned);
                }
            }


            /// <summary>
            /// Prints an individual subtotal ORDER/RETURNED/FREE section for ThermalInvoiceSingleLine with BTL.
            /// </summary>
            /// <param name="pi">  PrintInfo </param>
            /// <param name="o">   Order object </param>
            /// <param name="report">   Report object </param>
            /// <param name="XUnitPrice">   X-unit price </param>
            /// <param name="XUnitDisc">  X-unit discount </param>
            /// <param name="XUnitDeposit">   X-unit deposit </param>
            /// <param name="XUnitPriceLessDiscPlusDeposit">  X-unit Price Load Sum </param>
            /// <param name="subTotalsType">  ORDER, RETURNED, or FREE </param>
            private void SubtotalWithBTL(PrintInfo pi, Order o, PrintReport report, decimal XUnitPrice, decimal XUnitDisc, decimal XUnitDeposit,
                decimal XUnitPriceLessDiscPlusDeposit, SubtotalsType subTotalsType)
            {
                // All four figures use the same Prc9Format width, so they line up under the PRICE,
                // DISC, DPST and AMOUNT columns of the body rows.
                var unitPriceText = string.Format(Prc9Format, XUnitPrice);
                var unitDiscText = string.Format(Prc9Format, XUnitDisc);
                var unitDepositText = string.Format(Prc9Format, XUnitDeposit);
                var priceLessDiscPlusDepositText = string.Format(Prc9Format, XUnitPriceLessDiscPlusDeposit);

                //Subtotals
                var sIncr = report.AddSection(new[] { "R80" });
                // A one-column right-aligned section that carries only the underscore rule drawn
                // above the subtotal figures.
                sIncr.Add(new[] { FortyFiveProportionalUnders });

                // Six columns: the label first, then price, discount, deposit, BTL and amount.
                // Their right edges match the last five body columns.
                var sSubtotal = report.AddSection(new[] { "R37", "R48", "R55", "R63", "R71", "R80" });
                sSubtotal.PreventCollisionBetween(0, 1);
                sSubtotal.PreventCollisionBetween(1, 2);
                sSubtotal.PreventCollisionBetween(2, 3);
                sSubtotal.PreventCollisionBetween(3, 4);
                sSubtotal.PreventCollisionBetween(4, 5);

                // Any SubtotalsType other than these three cases, such as DeliveredAndFree, adds
                // no figures row, although the rule row above has already been added.
                switch (subTotalsType)
                {
                    case SubtotalsType.Delivered:
                        {
                            // The BTL cell is a single space, so bottle prices are never totaled.
                            sSubtotal.Add(new[] { "EXTENDED SUB-TOTALS | SOLD", unitPriceText, unitDiscText, unitDepositText, " ", priceLessDiscPlusDepositText });
                            break;
                        }
                    case SubtotalsType.Free:
                        {
                            sSubtotal.Add(new[] { "EXTENDED SUB-TOTALS | FREE", unitPriceText, unitDiscText, unitDepositText, " ", priceLessDiscPlusDepositText });
                            break;
                        }
                    case SubtotalsType.Returned:
                        {
                            sSubtotal.Add(new[] { "EXTENDED SUB-TOTALS | RETURNS", unitPriceText, unitDiscText, unitDepositText, " ", priceLessDiscPlusDepositText });
                            break;
                        }
                }
            }

	        /// <summary>
	        /// Prints a line item for ThermalInvoiceSingleLine with BTL.
	        /// </summary>
	        /// <param name="pi">Print info</param>
            /// <param name="w">Incoming report object</param>
	        /// <param name="line">Incoming order line</param>
	        private void LineWriterWithBTL(PrintInfo pi, PrintReport.SectionLines w, OrderLine line)
            {

                // Lines without an item are printed as their record name alone in a single cell,
                // with no figures.
                if (line.ItemNid == 0)
                {
                    w.Add(new[] { line.ItemRecName});
                    return;
                }

                // The row shows the unit price, while the amount column uses the extended value.
                var unitPriceText = string.Format(Prc9Format, line.UnitPrice);
                var extendedText = string.Format(Prc9Format, line.XUnitPriceLessDiscPlusDeposit);
                // The DPST column shows deposit and CRV added together per unit.
                var depositAndCrvText = string.Format(Prc9Format, line.UnitDeposit + line.UnitCRV);
                var unitDiscText = string.Format(Prc9Format, line.UnitDisc);
                // BTL stays empty unless wineItemPrices holds a price for this ItemNid.
                var bottlePriceText = ""; 

                if (wineItemPrices.ContainsKey(line.ItemNid)) {
                    bottlePriceText = String.Format(Prc9Format, wineItemPrices[line.ItemNid]);
                }

                
                        
                string name1, name2, name3;
                // The name is split into up to three parts for the 20-wide description column. An
                // empty name2 or name3 means no continuation row is needed.
                SplitRecName(line.ItemRecName, 20, out name1, out name2, out name3);

                // A nonempty discount-only string replaces the whole item row.
                var strDiscountOnlyString = GetDiscountOnlyString(line);
                // For a negative quantity the extended amount is negated; for example, QtyShipped
                // -2 with an extended value of -7.50 prints 7.50.
                var signedExtendedText = line.QtyShipped < 0 ? String.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit) : extendedText;
                

                //No UPC version returns, BTL
                if (!String.IsNullOrEmpty(strDiscountOnlyString))
                {
                    //Dummy line to display the discount only string but maintain name spacing.
                    w.Add(new[] { " ", " ", strDiscountOnlyString, " ", " ", " ", " ", signedExtendedText });
                    // Discount-only lines print just this single row, with no item key, quantity
                    // or name continuation.
                    return;
                }


                // Returned lines print quantity and amount as positive values; for example,
                // QtyShipped -3 prints as 3. Unit price, discount, deposit and bottle price keep
                // their own signs.
                if (line.QtyShipped < 0)
                {
                    var lsvalneg = String.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit);
                    var neg = -line.QtyShipped;

                    w.Add(new[] { line.ItemRecKey, neg.ToString(), name1, unitPriceText, unitDiscText, depositAndCrvText, bottlePriceText, lsvalneg });
                    // Continuation rows put only the next name part in the description column,
                    // with the other seven cells blank.
                    if (name2 != "")
                    {
                        w.Add(new[] { " ", " ", name2, " ", " ", " ", " ", " " });
                    }
                    if (name3 != "")
                    {
                        w.Add(new[] { " ", " ", name3, " ", " ", " ", " ", " " });
                    }

                    return;
                }


                //No UPC version sales, BTL
                w.Add(new[] { line.ItemRecKey, line.QtyShipped.ToString(), name1, unitPriceText, unitDiscText, depositAndCrvText, bottlePriceText, extendedText });
                // Sales lines wrap their names the same way as returned lines.
                if (name2 != "")
                {
                    w.Add(new[] { " ", " ", name2, " ", " ", " ", " ", " " });
                }
                if (name3 != "")
                {
                    w.Add(new[] { " ", " ", name3, " ", " ", " ", " ", " " });
                }
            }
        }
    }

}
