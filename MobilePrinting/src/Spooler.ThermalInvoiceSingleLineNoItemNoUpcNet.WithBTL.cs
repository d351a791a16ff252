/*
 * Prints the body of a thermal invoice as up to three tables (delivered, free and returned order
 * lines), each with eight columns including a BTL column and followed by a subtotal row.
 * PrintBodySectionsWithBTL first sums each group's extended amounts and gallons from the index
 * lists. It then, for each non-empty group in a fixed order, adds a report section and writes a
 * header whose style depends on which other groups are present. Each line goes through
 * LineWriterWithBTL and the group's sums go to SubtotalWithBTL. Case and keg totals for delivered
 * plus free print once between the free and returned tables, and returned sums are negated before
 * printing.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;
using MobileDatabase;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        #region WithBTL

        private partial class ThermalInvoiceSingleLineNoItemNoUpcNet 
        {
            /// <summary>
            /// Every value in the three index lists is a position in o.OrderLines, so an
            /// out-of-range index throws once a sum or loop reaches it. Sections are appended to
            /// report in this order: delivered, free, case and keg totals, then returned, each
            /// group only when its list is non-empty.
            /// </summary>
            private void PrintBodySectionsWithBTL(PrintInfo pi, Order o, PrintReport report, List<int> deliveredIndexes, List<int> freeIndexes, List<int> returnedIndexes)
            {
                #region Build Subtotals

                // The Select is lazy and is re-run by each Sum below. Lines with ItemNid 0 are
                // left out of every sum, and the gallons sum also leaves out discount-only and
                // service-ticket lines.
                IEnumerable<OrderLine> deliveredLines = deliveredIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                // Gallons are quantity times gallons per case, so 3 cases at 2.5 gallons per case
                // add 7.5.
                decimal SOLD_GallonsCase = deliveredLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                decimal SOLD_XUnitPrice = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                decimal SOLD_XUnitDisc = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                decimal SOLD_XUnitDeposit = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                decimal SOLD_XUnitNet = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDisc);
                decimal SOLD_XUnitPriceLessDiscPlusDeposit = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);

                // Free lines are summed with the same filters as delivered lines.
                IEnumerable<OrderLine> freeLines = freeIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                decimal FREE_GallonsCase = freeLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                decimal FREE_XUnitPrice = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                decimal FREE_XUnitDisc = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                decimal FREE_XUnitDeposit = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                decimal FREE_XUnitNet = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDisc);
                decimal FREE_XUnitPriceLessDiscPlusDeposit = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);

                // Returned sums are kept apart from the totals below and are negated only when
                // printed.
                IEnumerable<OrderLine> returnedLines = returnedIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                decimal RETURNED_GallonsCase = returnedLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                decimal RETURNED_XUnitPrice = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                decimal RETURNED_XUnitDisc = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                decimal RETURNED_XUnitDeposit = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                decimal RETURNED_XUnitNet = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDisc);
                decimal RETURNED_XUnitPriceLessDiscPlusDeposit = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);

                // Combined totals cover sold plus free lines only, so returns never reduce them.
                decimal TOTAL_GallonsCase = SOLD_GallonsCase + FREE_GallonsCase;
                decimal TOTAL_XUnitPrice = SOLD_XUnitPrice + FREE_XUnitPrice;
                decimal TOTAL_XUnitDisc = SOLD_XUnitDisc + FREE_XUnitDisc;
                decimal TOTAL_XUnitDeposit = SOLD_XUnitDeposit + FREE_XUnitDeposit;
                decimal TOTAL_XUnitNet = SOLD_XUnitNet + FREE_XUnitNet;
                decimal TOTAL_XUnitPriceLessDiscPlusDeposit = SOLD_XUnitPriceLessDiscPlusDeposit + FREE_XUnitPriceLessDiscPlusDeposit;

                #endregion

                #region Print Delivered Line Items

                // Every table in this method uses the same eight column specs, so headers, item
                // rows and continuation rows line up. Collision prevention is set on each adjacent
                // pair of columns.
                PrintReport.SectionLines sl = report.AddSection("R7", "L9", "R42", "R49", "R55", "R63", "R71", "R80");
                sl.PreventCollisionBetween(0, 1);
                sl.PreventCollisionBetween(1, 2);
                sl.PreventCollisionBetween(2, 3);
                sl.PreventCollisionBetween(3, 4);
                sl.PreventCollisionBetween(4, 5);
                sl.PreventCollisionBetween(5, 6);
                sl.PreventCollisionBetween(6, 7);

                if(deliveredIndexes.Count > 0)
                {
                    // When another group will also print, the title is set off by a rule line.
                    // When delivered is the only table, the title carries trailing underscores
                    // instead.
                    if(returnedIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        sl.Add();
                        sl.Add(EightyProportionalUnders);
                        sl.Add("DELIVERED PRODUCTS");
                        sl.Add();
                    }
                    else
                    {
                        sl.Add();
                        sl.Add();
                        sl.Add("DELIVERED PRODUCTS  ______________________________");
                        sl.Add();
                    }
                    sl.Add("QTY", "DESCRIPTION", "PRICE", "DISC", "NET", "DPST", "BTL", "AMOUNT");
                    sl.Add();

                    foreach(int deliveredIndex in deliveredIndexes)
                    {
                        OrderLine line = o.OrderLines[deliveredIndex];
                        LineWriterWithBTL(pi, sl, line);
                    }

                    // SubtotalWithBTL takes its amounts in the order price, discount, deposit,
                    // price-less-discount-plus-deposit, net, which differs from the order of the
                    // sums above.
                    SubtotalWithBTL(pi, o, report, SOLD_XUnitPrice, SOLD_XUnitDisc, SOLD_XUnitDeposit, SOLD_XUnitPriceLessDiscPlusDeposit, SOLD_XUnitNet, SubtotalsType.Delivered);
                }

                #endregion

                #region Print Free Line Items

                if(freeIndexes.Count > 0)
                {
                    // Free lines get a fresh section, so their rows are laid out apart from the
                    // delivered table.
                    sl = report.AddSection("R7", "L9", "R42", "R49", "R55", "R63", "R71", "R80");
                    sl.PreventCollisionBetween(0, 1);
                    sl.PreventCollisionBetween(1, 2);
                    sl.PreventCollisionBetween(2, 3);
                    sl.PreventCollisionBetween(3, 4);
                    sl.PreventCollisionBetween(4, 5);
                    sl.PreventCollisionBetween(5, 6);
                    sl.PreventCollisionBetween(6, 7);

                    // Without delivered lines, the free table needs its own full title and column
                    // header. The label depends on whether the Illinois tax plugin is installed.
                    if(deliveredIndexes.Count == 0)
                    {
                        string FREE = (pi.IsIllinoisTaxPluginInstalled) ? "IN LIEU OF DISCOUNT" : "FREE";

                        if(returnedIndexes.Count > 0)
                        {
                            sl.Add();
                            sl.Add(EightyProportionalUnders);
                            sl.Add(string.Format("DELIVERED PRODUCTS [{0}]", FREE));
                            sl.Add();
                        }
                        else
                        {
                            sl.Add();
                            sl.Add();
                            // The extra 15 underscores match the 15 characters by which "IN LIEU
                            // OF DISCOUNT" is longer than "FREE", so the title line has the same
                            // length either way.
                            sl.Add(string.Format("DELIVERED PRODUCTS [{0}]  _______________{1}", FREE, (pi.IsIllinoisTaxPluginInstalled) ? "_______________" : ""));
                            sl.Add();
                        }

                        sl.Add("QTY", "DESCRIPTION", "PRICE", "DISC", "NET", "DPST", "BTL", "AMOUNT");
                        sl.Add();
                    }
                    else
                    {
                        // When delivered lines exist, the free rows reuse the delivered column
                        // header above them and get only a marker row placed in the third column.
                        string FREE = (pi.IsIllinoisTaxPluginInstalled) ? "IN LIEU OF DISCOUNT" : "FREE PRODUCTS";

                        sl.Add();
                        sl.Add(string.Empty, string.Empty, string.Format("*** {0} ***", FREE));
                        sl.Add();
                    }

                    foreach(int freeIndex in freeIndexes)
                    {
                        OrderLine line = o.OrderLines[freeIndex];
                        LineWriterWithBTL(pi, sl, line);
                    }

                    SubtotalWithBTL(pi, o, report, FREE_XUnitPrice, FREE_XUnitDisc, FREE_XUnitDeposit, FREE_XUnitPriceLessDiscPlusDeposit, FREE_XUnitNet, SubtotalsType.Free);
                }

                #endregion

                #region Print Case and Keg Subtotals

                // Case and keg totals print once for delivered and free together, and are skipped
                // when both groups are empty.
                if(deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                {
                    CaseKegSubtotals(pi, o, report, TOTAL_GallonsCase, SubtotalsType.DeliveredAndFree);
                }

                #endregion

                #region Print Returned Line Items and Subtotals

                if(returnedIndexes.Count > 0)
                {
                    // Returned lines get their own section and always a full column header.
                    sl = report.AddSection("R7", "L9", "R42", "R49", "R55", "R63", "R71", "R80");
                    sl.PreventCollisionBetween(0, 1);
                    sl.PreventCollisionBetween(1, 2);
                    sl.PreventCollisionBetween(2, 3);
                    sl.PreventCollisionBetween(3, 4);
                    sl.PreventCollisionBetween(4, 5);
                    sl.PreventCollisionBetween(5, 6);
                    sl.PreventCollisionBetween(6, 7);

                    // The rule line is used only when a delivered or free table precedes this one.
                    // Otherwise the title carries trailing underscores.
                    if(deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        sl.Add();
                        sl.Add(EightyProportionalUnders);
                        sl.Add("RETURNED PRODUCTS");
                        sl.Add();
                    }
                    else
                    {
                        sl.Add();
                        sl.Add();
                        sl.Add("RETURNED PRODUCTS  ______________________________");
                        sl.Add();
                    }
                    sl.Add("QTY", "DESCRIPTION", "PRICE", "DISC", "NET", "DPST", "BTL", "AMOUNT");
                    sl.Add();

                    foreach(int retIndex in returnedIndexes)
                    {
                        OrderLine line = o.OrderLines[retIndex];
                        LineWriterWithBTL(pi, sl, line);
                    }

                    // The returned sums are negated before printing. If returned lines carry
                    // negative amounts, a sum of -12.00 is printed as 12.00.
                    SubtotalWithBTL(pi, o, report, -RETURNED_XUnitPrice, -RETURNED_XUnitDisc, -RETURNED_XUnitDeposit, -RETURNED_XUnitPriceLessDiscPlusDeposit, -RETURNED_XUnitNet, SubtotalsType.Returned);
                    // Returned gallons get their own case and keg totals, negated the same way as
                    // the amounts.
                    CaseKegSubtotals(pi, o, report, -RETURNED_GallonsCase, SubtotalsType.Returned);
                }

                #endregion

            }

            /// <summary>
            /// Writes a one-column underline section, then a six-column row holding a label and
            /// five amounts, each formatted with Prc9Format. The row puts deposit before net, so
            /// callers must pass the amounts in the parameter order, not the printed order.
            /// </summary>
            private void SubtotalWithBTL(PrintInfo pi, Order o, PrintReport report, decimal XUnitPrice, decimal XUnitDisc, decimal XUnitDeposit, decimal XUnitPriceLessDiscPlusDeposit, decimal XUnitNet, SubtotalsType subTotalsType)
            {
                string XUnitPriceString = string.Format(Prc9Format, XUnitPrice);
                string XUnitDiscString = string.Format(Prc9Format, XUnitDisc);
                string XUnitDepositString = string.Format(Prc9Format, XUnitDeposit);
                string XUnitPriceLessDiscPlusDepositString = string.Format(Prc9Format, XUnitPriceLessDiscPlusDeposit);
                string XUnitNetString = string.Format(Prc9Format, XUnitNet);

                // The underline is added before the switch, so it still prints when the type
                // matches no case and no row follows.
                PrintReport.SectionLines sl = report.AddSection("R80");
                sl.Add(FortyFiveProportionalUnders);

                sl = report.AddSection("R27", "R42", "R49", "R63", "R71", "R80");
                sl.PreventCollisionBetween(0, 1);
                sl.PreventCollisionBetween(1, 2);
                sl.PreventCollisionBetween(2, 3);
                sl.PreventCollisionBetween(3, 4);
                sl.PreventCollisionBetween(4, 5);

                switch(subTotalsType)
                {
                    case SubtotalsType.Delivered:
                        sl.Add("EXTENDED SUB-TOTALS | SOLD", XUnitPriceString, XUnitDiscString, XUnitDepositString, XUnitNetString, XUnitPriceLessDiscPlusDepositString);
                        break;
                    case SubtotalsType.Free:
                        sl.Add("EXTENDED SUB-TOTALS | FREE", XUnitPriceString, XUnitDiscString, XUnitDepositString, XUnitNetString, XUnitPriceLessDiscPlusDepositString);
                        break;
                    case SubtotalsType.Returned:
                        sl.Add("EXTENDED SUB-TOTALS | RETURNS", XUnitPriceString, XUnitDiscString, XUnitDepositString, XUnitNetString, XUnitPriceLessDiscPlusDepositString);
                        break;
                    default:
                        // Any other type, such as DeliveredAndFree, adds no subtotal row.
                        return;
                }
            }

            /// <summary>
            /// Writes one order line into the caller's section as one row plus up to two
            /// description continuation rows. Discount-only lines print a single row with only
            /// their label and amount.
            /// </summary>
            private void LineWriterWithBTL(PrintInfo pi, PrintReport.SectionLines w, OrderLine line)
            {
                // Lines without an item number print only their name and skip all price columns.
                if (line.ItemNid == 0)
                {
                    w.Add(line.ItemRecName);
                    return;
                }


                string UnitPriceString = string.Format(Prc9Format, line.UnitPrice);
                string XUnitPriceLessDiscPlusDepositString = string.Format(Prc9Format, line.XUnitPriceLessDiscPlusDeposit);
                // The deposit column shows unit deposit plus unit CRV per unit, not an extended
                // value.
                string XUnitDepositString = string.Format(Prc9Format, line.UnitDeposit+line.UnitCRV);
                string UnitDiscString = string.Format(Prc9Format, line.UnitDisc);

                string btlString = "";
                // The BTL column stays blank unless wineItemPrices holds a price for this item.
                if (wineItemPrices.ContainsKey(line.ItemNid))
                {
                    btlString = string.Format(Prc9Format, wineItemPrices[line.ItemNid]);
                }


                string ItemRecName1;
                string ItemRecName2;
                string ItemRecName3;
                // The name is split into up to three parts of width 20. The second and third parts
                // print on extra rows only when they are non-empty.
                SplitRecName(line.ItemRecName, 20, out ItemRecName1, out ItemRecName2, out ItemRecName3);

                string discOnlyString = GetDiscountOnlyString(line);

                // For a negative quantity the amount is negated. A return of -2 with an extended
                // amount of -9.00 prints 9.00.
                string itemAmountString =
                    line.QtyShipped < 0 ?
                    string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit) :
                    XUnitPriceLessDiscPlusDepositString;

                // A discount-only line prints just its label in the third column and the amount in
                // the last, then stops. Its name is not printed.
                if (!string.IsNullOrEmpty(discOnlyString))
                {
                    w.Add(" ", " ", discOnlyString, " ", " ", " ", " ", itemAmountString);
                    return;
                }

                // Returned lines print their quantity with the sign flipped, so -3 shows as 3,
                // matching the positive amount.
                if (line.QtyShipped < 0)
                {
                    string ReturnXUnitPriceString = string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit);
                    int QtyShipped = -line.QtyShipped;
                    w.Add(line.ItemRecKey, QtyShipped.ToString(), ItemRecName1, UnitPriceString, UnitDiscString, XUnitDepositString, btlString, ReturnXUnitPriceString);

                    if (ItemRecName2 != "")
                    {
                        w.Add(" ", " ", ItemRecName2, " ", " ", " ", " ", " ");
                    }

                    if (ItemRecName3 != "")
                    {
                        w.Add(" ", " ", ItemRecName3, " ", " ", " ", " ", " ");
                    }
                }
                else
                {
                    // A non-negative quantity prints as-is with the unmodified extended amount.
                    w.Add(line.ItemRecKey, line.QtyShipped.ToString(), ItemRecName1, UnitPriceString, UnitDiscString, XUnitDepositString, btlString, XUnitPriceLessDiscPlusDepositString);

                    if (ItemRecName2 != "")
                    {
                        w.Add(" ", " ", ItemRecName2, " ", " ", " ", " ", " ");
                    }

                    if (ItemRecName3 != "")
                    {
                        w.Add(" ", " ", ItemRecName3, " ", " ", " ", " ", " ");
                    }
                }
            }
        }

        #endregion


    }
}
