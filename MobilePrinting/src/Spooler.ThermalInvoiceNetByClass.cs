/*
 * Formats the body and footer of a thermal invoice that prints delivered, free and picked-up order
 * lines in separate blocks grouped by product class, with a totals row after each class and after
 * each block. The body method gets the three index lists from SplitDelFreeReturns, groups each
 * list through OrderAndGroupLines, and passes every line to DefaultInvoice2LineWriter, all writing
 * into one six-column PrintReport section. The footer method adds its own three-column section
 * with order totals, tax, discounts, a boxed final amount, payment or EFT/card settlement rows,
 * and optional balance, term-discount, IDOR, discrepancy, barcode and ad blocks. The two methods
 * share no fields and interact only through the PrintReport passed to each.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Windows.Forms;

using sollevik.VendLib;

using sollevik.PricingLogic;
using MobileDatabase;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoiceNetByClass
        {
            //Default network invoice 2, grouped by product class, with price projection (net by class).
            //This function uses the PrintReport class for text output with alignment and columns/tabs.
            private void SpoolDefault2Body(PrintInfo pi, Order o, PrintReport report)
            {
                //sorting the lines by category and adding additional titles like "Total [CATEGORY]"

                decimal need_to_deliver_percentage;  // not used
                // SplitDelFreeReturns fills three lists of positions in o.OrderLines, one per
                // block below. The order within each list becomes the print order, because
                // OrderAndGroupLines numbers lines by where they sit in the list.
                List<int> deliverLineIndexes, freeLineIndexes, returnLineIndexes;
                Spooler.SplitDelFreeReturns(pi, o, out deliverLineIndexes, out freeLineIndexes, out returnLineIndexes, out need_to_deliver_percentage);

                // This per-customer choice sets both the second header title ("UPC" or "Item") and
                // what DefaultInvoice2LineWriter prints in the second column of every item row.
                bool printUpc = pi.PrintUpcInsteadOfRecKeyOnHHFlag(o.ToCusNid);
                // Only a setting of exactly 4 selects the four-decimal layout. Any other value,
                // such as 2 or 3, uses the two-decimal layout.
                bool fourDecimalPricing = (pi.NumberOfDecimalsInLineItemPrices == 4);

                PrintReport.SectionLines net_by_class_section_lines = null;
                if (fourDecimalPricing)
                {
                    // The two layouts differ only in the second and third specs (R47/L50 here,
                    // R49/L52 below). DefaultInvoice2LineWriter matches this by giving item names
                    // 29 rather than 31 characters minus the key length.
                    net_by_class_section_lines = report.AddSection(new string[] { "L1", "R47", "L50", "R66", "R71", "R80" });
                }
                else
                {
                    net_by_class_section_lines = report.AddSection(new string[] { "L1", "R49", "L52", "R66", "R71", "R80" });
                }

                // Collision prevention is set only for the column pairs 0-1, 1-2 and 2-3. The Qty
                // and Amount columns get no such call.
                net_by_class_section_lines.PreventCollisionBetween(0, 1); //header
                net_by_class_section_lines.PreventCollisionBetween(1, 2); //items
                net_by_class_section_lines.PreventCollisionBetween(2, 3); //totals

                // This flag is shared by all three blocks and turns true at the first class header
                // of the whole body, so only that header carries column titles. Every later
                // header, including one that starts the free or picked-up block, gets a rule in
                // the Amount column instead. With no delivered lines, the first free class header
                // gets the titles.
                bool printedTotalForClass = false;

                // Each block is skipped entirely when its list is empty. An order with no
                // deliveries therefore prints neither delivered class sections nor a "Total
                // Delivered" row.
                if (deliverLineIndexes.Count > 0)
                {
                    //whole order totals
                    int orderTotalDeliver = 0;
                    // These order-wide sums are added from the per-class totals after each class
                    // finishes, not line by line.
                    decimal orderTotalDeliverXUnitPriceLessDiscPlusDeposit = 0M;
                    decimal orderTotalDeliverXUnitPrice = 0M;

                    //totals on each delivered class; one of these totals is displayed after each class as it is reporting the lines of that class
                    IEnumerable<IGrouping<int, ThermalInvoiceNetByClass.IndexedLine>> linesGroupedByClass = OrderAndGroupLines(deliverLineIndexes, o, pi);
                    // GroupBy keeps keys in order of first appearance, so classes print in the
                    // order their first line appears in the list. For example, lines of classes 7,
                    // 3, 7 print class 7 (two lines) and then class 3.
                    foreach (IGrouping<int, ThermalInvoiceNetByClass.IndexedLine> classIndexedLines in linesGroupedByClass)
                    {
                        //get the product class name
                        string recNameOfClass = pi.GetProductClassRecName(classIndexedLines.First().productClassNid);

                        //title of group; separate sections by category * ONE HEADER PER CATEGORY*
                        if (printedTotalForClass)
                        {
                            // A later class header leaves the four middle columns blank and draws
                            // a rule in the last column to separate it from the previous class.
                            net_by_class_section_lines.Add("Delivered Goods [" + recNameOfClass + "]", string.Empty, string.Empty, string.Empty, string.Empty, "_____________________________________________________________________");
                        }
                        else
                        {
                            // The flag is set before the titled header is written, so every
                            // following header in any block uses the rule form.
                            printedTotalForClass = true;
                            if (printUpc)
                            {
                                net_by_class_section_lines.Add("Delivered Goods [" + recNameOfClass + "]", "UPC", "Pack", "UNet", "Qty", "Amount");
                            }
                            else
                            {
                                net_by_class_section_lines.Add("Delivered Goods [" + recNameOfClass + "]", "Item", "Pack", "UNet", "Qty", "Amount");
                            }
                        }

                        //gap
                        net_by_class_section_lines.Add();

                        //section total
                        int sectionTotalDeliver = 0;
                        // These per-class accumulators start at zero for each group and are folded
                        // into the order totals after the group's lines are written.
                        decimal sectionTotalDeliverXUnitPriceLessDiscPlusDeposit = 0M;
                        decimal sectionTotalDeliverXUnitPrice = 0M;

                        // Sorting by printOrder keeps the lines in their split-list order within
                        // the class. GroupBy already keeps that order, so the sort does not change
                        // it.
                        foreach (ThermalInvoiceNetByClass.IndexedLine indexedLine in classIndexedLines.OrderBy(x => x.printOrder))
                        {
                            //there are no "nested" items as this generates its own categorized invoices
                            DefaultInvoice2LineWriter(pi, net_by_class_section_lines, indexedLine.line, printUpc, fourDecimalPricing);

                            //gather totals
                            if (!indexedLine.line.IsDiscountOnlyLine && !indexedLine.line.IsUsedOnServiceTicket)
                            {
                                // The quantity skips discount-only and service-ticket lines, but
                                // the two money sums below include every line. A class with an
                                // item of quantity 5 and a discount-only row therefore shows Qty 5
                                // while its amounts include the discount.
                                sectionTotalDeliver += indexedLine.line.QtyShipped;
                            }
                            // The class Amount total sums XUnitPriceLessDiscPlusDeposit, the
                            // deposit-inclusive figure. Item rows instead print XUnitPriceLessDisc
                            // in Amount and show the deposit on a separate DPST row.
                            sectionTotalDeliverXUnitPriceLessDiscPlusDeposit += indexedLine.line.XUnitPriceLessDiscPlusDeposit;
                            // XUnitPrice sums go into the UNet column of the total rows, where
                            // item rows print the unit price less discount.
                            sectionTotalDeliverXUnitPrice += indexedLine.line.XUnitPrice;
                        }

                        //update order totals
                        orderTotalDeliver += sectionTotalDeliver;
                        // Order totals are only accumulated here and are printed once, after the
                        // last class of the block.
                        orderTotalDeliverXUnitPriceLessDiscPlusDeposit += sectionTotalDeliverXUnitPriceLessDiscPlusDeposit;
                        orderTotalDeliverXUnitPrice += sectionTotalDeliverXUnitPrice;

                        //gap
                        net_by_class_section_lines.Add();

                        //section total
                        string xunitPriceLessDiscPlusDepositTotalClass = string.Format("{0,10:#####0.00}", sectionTotalDeliverXUnitPriceLessDiscPlusDeposit);
                        // Width 10, right-aligned, two decimals: 1234.5 becomes "   1234.50" and
                        // -8 becomes "     -8.00".
                        string xunitPriceTotalClass = string.Format("{0,10:#####0.00}", sectionTotalDeliverXUnitPrice);
                        // The class total row puts its label in the second column, the XUnitPrice
                        // sum in the fourth, the quantity in the fifth and the deposit-inclusive
                        // amount in the sixth, leaving the first and third columns blank.
                        net_by_class_section_lines.Add(string.Empty, "Total [" + recNameOfClass + "]", string.Empty, xunitPriceTotalClass, sectionTotalDeliver.ToString(), xunitPriceLessDiscPlusDepositTotalClass);

                        //gap
                        net_by_class_section_lines.Add();
                    }

                    //total
                    net_by_class_section_lines.Add();
                    // The block total uses the same fixed-width two-decimal format as the class
                    // totals.
                    string xunitPriceLessDiscPlusDepositTotal = string.Format("{0,10:#####0.00}", orderTotalDeliverXUnitPriceLessDiscPlusDeposit);
                    string xunitPriceTotal = string.Format("{0,10:#####0.00}", orderTotalDeliverXUnitPrice);
                    // The block total row uses the same column layout as the class total rows, so
                    // the figures line up under them.
                    net_by_class_section_lines.Add(string.Empty, "Total Delivered", string.Empty, xunitPriceTotal, orderTotalDeliver.ToString(), xunitPriceLessDiscPlusDepositTotal);

                    //gap
                    net_by_class_section_lines.Add();
                }

                // The free block repeats the delivered block's structure with its own
                // accumulators. Only the header and total labels differ.
                if (freeLineIndexes.Count > 0)
                {
                    //totals on each free class
                    IEnumerable<IGrouping<int, ThermalInvoiceNetByClass.IndexedLine>> freeLinesGroupedByClass = OrderAndGroupLines(freeLineIndexes, o, pi);
                    // These sums are separate from the delivered ones, so "Total Free Goods"
                    // covers free lines only.
                    int orderTotalFree = 0;
                    decimal orderTotalFreeXUnitPriceLessDiscPlusDeposit = 0M;
                    decimal orderTotalFreeXUnitPrice = 0M;
                    foreach (IGrouping<int, ThermalInvoiceNetByClass.IndexedLine> classIndexedLines in freeLinesGroupedByClass)
                    {
                        //get the product class name
                        string recNameOfClass = pi.GetProductClassRecName(classIndexedLines.First().productClassNid);

                        //title of group; separate sections by category * ONE HEADER PER CATEGORY*
                        if (printedTotalForClass)
                        {
                            // A rule-form header is used here when the delivered block has already
                            // printed the titled header.
                            net_by_class_section_lines.Add("Free Goods [" + recNameOfClass + "]", string.Empty, string.Empty, string.Empty, string.Empty, "_____________________________________________________________________");
                        }
                        else
                        {
                            // When there were no delivered lines, this free class header is the
                            // first header and takes the column titles.
                            printedTotalForClass = true;
                            if (printUpc)
                            {
                                net_by_class_section_lines.Add("Free Goods [" + recNameOfClass + "]", "UPC", "Pack", "UNet", "Qty", "Amount");
                            }
                            else
                            {
                                net_by_class_section_lines.Add("Free Goods [" + recNameOfClass + "]", "Item", "Pack", "UNet", "Qty", "Amount");
                            }
                        }

                        //gap
                        net_by_class_section_lines.Add();

                        //section total
                        int sectionTotalFree = 0;
                        decimal sectionTotalFreeXUnitPriceLessDiscPlusDeposit = 0M;
                        decimal sectionTotalFreeXUnitPrice = 0M;

                        foreach (ThermalInvoiceNetByClass.IndexedLine indexedLine in classIndexedLines.OrderBy(x => x.printOrder))
                        {
                            //there are no "nested" items as this generates its own categorized invoices
                            DefaultInvoice2LineWriter(pi, net_by_class_section_lines, indexedLine.line, printUpc, fourDecimalPricing);

                            //gather totals
                            if (!indexedLine.line.IsDiscountOnlyLine && !indexedLine.line.IsUsedOnServiceTicket)
                            {
                                // The quantity rule is the same as for delivered lines:
                                // discount-only and service-ticket lines add money but no
                                // quantity.
                                sectionTotalFree += indexedLine.line.QtyShipped;
                            }
                            sectionTotalFreeXUnitPriceLessDiscPlusDeposit += indexedLine.line.XUnitPriceLessDiscPlusDeposit;
                            sectionTotalFreeXUnitPrice += indexedLine.line.XUnitPrice;
                        }

                        //update order totals
                        orderTotalFree += sectionTotalFree;
                        orderTotalFreeXUnitPriceLessDiscPlusDeposit += sectionTotalFreeXUnitPriceLessDiscPlusDeposit;
                        orderTotalFreeXUnitPrice += sectionTotalFreeXUnitPrice;

                        //gap
                        net_by_class_section_lines.Add();

                        //section total
                        string xunitPriceLessDiscPlusDepositTotalClass = string.Format("{0,10:#####0.00}", sectionTotalFreeXUnitPriceLessDiscPlusDeposit);
                        string xunitPriceTotalClass = string.Format("{0,10:#####0.00}", sectionTotalFreeXUnitPrice);
                        // The per-class free total row uses the same column layout as the
                        // delivered class totals.
                        net_by_class_section_lines.Add(string.Empty, "Total Free [" + recNameOfClass + "]", string.Empty, xunitPriceTotalClass, sectionTotalFree.ToString(), xunitPriceLessDiscPlusDepositTotalClass);

                        //gap
                        net_by_class_section_lines.Add();
                    }

                    //total
                    net_by_class_section_lines.Add();
                    string xunitPriceLessDiscPlusDepositTotal = string.Format("{0,10:#####0.00}", orderTotalFreeXUnitPriceLessDiscPlusDeposit);
                    string xunitPriceTotal = string.Format("{0,10:#####0.00}", orderTotalFreeXUnitPrice);
                    // The block total for free goods is printed once, after all free classes.
                    net_by_class_section_lines.Add(string.Empty, "Total Free Goods", string.Empty, xunitPriceTotal, orderTotalFree.ToString(), xunitPriceLessDiscPlusDepositTotal);

                    //gap
                    net_by_class_section_lines.Add();
                }

                // The picked-up block has the same structure. Quantities are summed as stored, so
                // if these lines carry negative QtyShipped, the Qty totals are negative as well.
                if (returnLineIndexes.Count > 0)
                {
                    //totals on each picked up class
                    IEnumerable<IGrouping<int, ThermalInvoiceNetByClass.IndexedLine>> returnLinesGroupedByClass = OrderAndGroupLines(returnLineIndexes, o, pi);
                    int orderTotalReturn = 0;
                    decimal orderTotalReturnXUnitPriceLessDiscPlusDeposit = 0M;
                    decimal orderTotalReturnXUnitPrice = 0M;
                    foreach (IGrouping<int, ThermalInvoiceNetByClass.IndexedLine> classIndexedLines in returnLinesGroupedByClass)
                    {
                        //get the product class name
                        string recNameOfClass = pi.GetProductClassRecName(classIndexedLines.First().productClassNid);

                        //title of group; separate sections by category * ONE HEADER PER CATEGORY*
                        if (printedTotalForClass)
                        {
                            // A rule-form header is used whenever an earlier header in any block
                            // has already printed the column titles.
                            net_by_class_section_lines.Add("Picked Up [" + recNameOfClass + "]", string.Empty, string.Empty, string.Empty, string.Empty, "_____________________________________________________________________");
                        }
                        else
                        {
                            // This header carries the titles only when both the delivered and the
                            // free lists were empty.
                            printedTotalForClass = true;
                            if (printUpc)
                            {
                                net_by_class_section_lines.Add("Picked Up [" + recNameOfClass + "]", "UPC", "Pack", "UNet", "Qty", "Amount");
                            }
                            else
                            {
                                net_by_class_section_lines.Add("Picked Up [" + recNameOfClass + "]", "Item", "Pack", "UNet", "Qty", "Amount");
                            }
                        }

                        //gap
                        net_by_class_section_lines.Add();

                        //section total
                        int sectionTotalReturn = 0;
                        decimal sectionTotalReturnXUnitPriceLessDiscPlusDeposit = 0M;
                        decimal sectionTotalReturnXUnitPrice = 0M;

                        foreach (ThermalInvoiceNetByClass.IndexedLine indexedLine in classIndexedLines.OrderBy(x => x.printOrder))
                        {
                            //there are no "nested" items as this generates its own categorized invoices
                            DefaultInvoice2LineWriter(pi, net_by_class_section_lines, indexedLine.line, printUpc, fourDecimalPricing);

                            //gather totals
                            if (!indexedLine.line.IsDiscountOnlyLine && !indexedLine.line.IsUsedOnServiceTicket)
                            {
                                // Quantity again excludes discount-only and service-ticket lines,
                                // while both money sums below take every line.
                                sectionTotalReturn += indexedLine.line.QtyShipped;
                            }
                            sectionTotalReturnXUnitPriceLessDiscPlusDeposit += indexedLine.line.XUnitPriceLessDiscPlusDeposit;
                            sectionTotalReturnXUnitPrice += indexedLine.line.XUnitPrice;
                        }

                        //update order totals
                        orderTotalReturn += sectionTotalReturn;
                        orderTotalReturnXUnitPriceLessDiscPlusDeposit += sectionTotalReturnXUnitPriceLessDiscPlusDeposit;
                        orderTotalReturnXUnitPrice += sectionTotalReturnXUnitPrice;

                        //gap
                        net_by_class_section_lines.Add();

                        //section total
                        string xunitPriceLessDiscPlusDepositTotalClass = string.Format("{0,10:#####0.00}", sectionTotalReturnXUnitPriceLessDiscPlusDeposit);
                        string xunitPriceTotalClass = string.Format("{0,10:#####0.00}", sectionTotalReturnXUnitPrice);
                        // The per-class picked-up total has the same column layout as the other
                        // class totals.
                        net_by_class_section_lines.Add(string.Empty, "Total Picked Up [" + recNameOfClass + "]", string.Empty, xunitPriceTotalClass, sectionTotalReturn.ToString(), xunitPriceLessDiscPlusDepositTotalClass);

                        //gap
                        net_by_class_section_lines.Add();
                    }

                    //total
                    net_by_class_section_lines.Add();
                    string xunitPriceLessDiscPlusDepositTotal = string.Format("{0,10:#####0.00}", orderTotalReturnXUnitPriceLessDiscPlusDeposit);
                    string xunitPriceTotal = string.Format("{0,10:#####0.00}", orderTotalReturnXUnitPrice);
                    net_by_class_section_lines.Add(string.Empty, "Total Picked Up", string.Empty, xunitPriceTotal, orderTotalReturn.ToString(), xunitPriceLessDiscPlusDepositTotal);
                    // The trailing blank row leaves a gap between the body section and whatever
                    // section is added next.
                    net_by_class_section_lines.Add(); //gapped
                }
            }

            //for ThermalInvoiceNetByClass
            private IEnumerable<IGrouping<int, IndexedLine>> OrderAndGroupLines(List<int> lineIndexes, Order o, PrintInfo pi)
            {
                // Each selected order line is wrapped with its index, its product class id and its
                // position in the list. count numbers the positions 0, 1, 2 in list order,
                // independent of the index values: indexes [4, 1, 9] get printOrder 0, 1, 2.
                List<IndexedLine> indexedLines = new List<IndexedLine>();
                int count = 0;
                foreach (int index in lineIndexes)
                {
                    // Every entry in lineIndexes is used directly as a position in o.OrderLines.
                    OrderLine line = o.OrderLines[index];
                    // The class id comes from PrintInfo for each item, and lines whose items map
                    // to the same id fall into one group.
                    indexedLines.Add(new ThermalInvoiceNetByClass.IndexedLine() { line = line, orderlineIndex = index, productClassNid = pi.GetProductClassNid(line.ItemNid), printOrder = count });
                    count++;
                }
                // GroupBy runs lazily when the caller enumerates the result, but the list is
                // already built here, so each class lookup happens once per line. Groups come out
                // in first-appearance order, with elements in list order.
                return indexedLines.GroupBy(x => x.productClassNid);
            }
            /// <summary>
            /// Writes one order line as report rows. The first row is either a discount row or an
            /// item row; an item row may be followed by up to two name continuation rows and a
            /// deposit row. A reason row follows whenever the quantity is negative. A line with
            /// ItemNid 0 prints only its name.
            /// </summary>
            private void DefaultInvoice2LineWriter(PrintInfo pi, PrintReport.SectionLines w, OrderLine line, bool printUPCInsteadOfRecKey, bool fourDecimalPricing)
            {
                string item, alt1, alt2;
                bool printUPC = printUPCInsteadOfRecKey;
                string our_upc = "";
                // The retail UPC is looked up only when UPC printing is on. A missing or empty UPC
                // prints as "-" so the column is not blank.
                if (printUPC)
                {
                    our_upc = pi.GetItemRetailUpc(line.ItemNid);
                }
                // This also runs when printUPC is false, but printValue then takes ItemRecKey and
                // our_upc is not printed.
                if (string.IsNullOrEmpty(our_upc))
                {
                    our_upc = "-";
                }
                string printValue = printUPC ? our_upc : line.ItemRecKey;

                // A line with ItemNid 0 prints its name alone in the first column and returns
                // early. It gets no prices, no deposit row and no reason row, even with a negative
                // quantity.
                if (line.ItemNid == 0)
                {
                    w.Add(line.ItemRecName);
                    return;
                }
                if (fourDecimalPricing)
                {
                    // The first-row name width shrinks by the length of the printed key. In
                    // two-decimal mode a key "12345" leaves 31 - 5 = 26 characters; in
                    // four-decimal mode it leaves 24. The rest of the name goes into alt1 and
                    // alt2.
                    Spooler.SplitRecName(line.ItemRecName, 29-printValue.Length, out item, out alt1, out alt2);
                }
                else
                {
                    Spooler.SplitRecName(line.ItemRecName, 31-printValue.Length, out item, out alt1, out alt2);
                }

                //UNet is unit price less disc
                //Amount is XUnitPriceLessDisc
                string unitPriceLessDisc = fourDecimalPricing ? string.Format("{0,11:###0.0000}", line.UnitPriceLessDisc) : string.Format(Prc9Format, line.UnitPriceLessDisc);
                // This is the Amount column value for item rows, with two decimals and width 10:
                // 12.5 becomes "     12.50".
                string XUnitPriceLessDisc = string.Format("{0,10:###0.00}", line.XUnitPriceLessDisc);
                
                // Four-decimal mode formats the unit deposit at width 9 and the extended deposit
                // at width 10, both with four places. Two-decimal mode uses Prc9Format for the
                // unit deposit and the fixed two-place format for the extended one.
                string unitDeposit = fourDecimalPricing ? string.Format("{0,9:###0.0000}", line.UnitDeposit) : string.Format(Prc9Format, line.UnitDeposit);
                string XUnitDeposit = fourDecimalPricing ? string.Format("{0,10:###0.0000}", line.XUnitDeposit) : string.Format("{0,10:#####0.00}", line.XUnitDeposit);

                // When GetDiscountOnlyString returns text, that text replaces the whole item row,
                // and no name continuation or deposit row is written.
                string discLine = Spooler.GetDiscountOnlyString(line);
                // With a negative quantity the discount row shows the negated deposit-inclusive
                // total through Prc9Format, so -12.50 prints as 12.50. Otherwise it shows
                // XUnitPriceLessDisc. This value is used only on the discount row.
                string line_total_string = (line.QtyShipped < 0) ? string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit) : XUnitPriceLessDisc;
                if (!string.IsNullOrEmpty(discLine))
                {
                    // The discount text sits in the first column and its amount in the last, with
                    // the four middle columns left blank.
                    w.Add(discLine, string.Empty, string.Empty, string.Empty, string.Empty, line_total_string);
                }
                else
                {
                    //line = header; grab the item name
                    w.Add(item, printValue, line.ItemPackName, unitPriceLessDisc, line.QtyShipped.ToString(), XUnitPriceLessDisc);
                    // Continuation rows are written only when SplitRecName put text beyond the
                    // first row. Each takes the first column alone.
                    if (alt1 != "")
                    {
                        w.Add(alt1);
                    }
                    if (alt2 != "")
                    {
                        w.Add(alt2);
                    }

                    // A deposit row is added only for a nonzero unit deposit. It carries "DPST" in
                    // the Qty column and the extended deposit under Amount.
                    if (line.UnitDeposit != 0)
                    {
                        w.Add(string.Empty, string.Empty, string.Empty, unitDeposit, "DPST", XUnitDeposit);
                    }
                }
                // A negative quantity adds a reason row after either a discount row or an item
                // row. The reason name is looked up by ItemWriteoffNid.
                if (line.QtyShipped < 0)
                {
                    w.Add("Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid));
                }
            }
            /// <summary>
            /// Links an order line to the class id it is grouped by and to its position in its
            /// split list, which the body sorts by within each class.
            /// </summary>
            private class IndexedLine
            {
                public OrderLine line;
                public int orderlineIndex;
                public int productClassNid;
                public int printOrder;
            }

            /// <summary>
            /// Writes the invoice footer into its own section of three columns: free text on the
            /// left, a label, and an amount. Payment lines are gathered here and printed only after
            /// the box.
            /// </summary>
            private void SpoolDefault2Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {
                int soldCasesQty = o.XSoldCasesQty;
                int returnedCasesQty = o.XReturnedCasesQty;
                // Net pre-tax dollars per category are sold minus returned, so 120.00 sold and
                // 20.00 returned give 100.00. Kegs and other goods follow the same rule.
                decimal preTaxCasesTotal = o.XSoldCasesDollars - o.XReturnedCasesDollars;

                int soldKegsQty = o.XSoldKegsQty;
                int returnedKegsQty = o.XReturnedKegsQty;
                decimal preTaxKegsTotal = o.XSoldKegsDollars - o.XReturnedKegsDollars;

                int soldOtherQty = o.XSoldOtherQty;
                int returnedOtherQty = o.XReturnedOtherQty;
                decimal preTaxOtherTotal = o.XSoldOtherDollars - o.XReturnedOtherDollars;

                // A review invoice shows "REVIEW INVOICE", or "THIS IS NOT A FINAL INVOICE" when
                // dollars are hidden for review. Any other invoice shows "Received by:".
                string prompt = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    prompt = "THIS IS NOT A FINAL INVOICE";
                }
                // Review invoices never show the receiver name. The emptiness of recdBy also picks
                // the first AddBox argument below.
                string recdBy = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;

                PrintReport.SectionLines footerSection = report.AddSection(new string[] { "L1", "R69", "R80" });
                footerSection.Add();
                // The rule sits in the amount column, above the totals rows.
                footerSection.Add(string.Empty, string.Empty, "_____________________________________________________________________");

                //review invoice should show the totals
                    footerSection.Add(prompt, "Total Less Deposits", string.Format("{0,10:#####0.00}", o.XUnitPriceLessDisc));
                        // The receiver name goes in the first column of the row after the prompt,
                        // so it prints under "Received by:".
                        footerSection.Add(recdBy, "Total Deposits Collected", string.Format("{0,10:#####0.00}", o.XUnitDepositCharged));
                        // Redeemed deposits are negated so that a credit prints as negative: 6.00
                        // credited prints as -6.00.
                        footerSection.Add(string.Empty, "Total Deposits Redeemed", string.Format("{0,10:#####0.00}", -o.XUnitDepositCredited));
                    
                    // Tax rows are written by PrintTaxBreakdown into this same section, using the
                    // same width-10 two-decimal format.
                    Spooler.PrintTaxBreakdown(footerSection, pi, o, "{0,10:#####0.00}");

                    // This row appears when either the percentage or the amount is nonzero. The
                    // label always shows the percentage, so a flat discount with 0 percent reads
                    // "0% Customer Discount".
                    if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                    {
                        string discountLine = string.Format("{0}% Customer Discount", o.OffInvoiceDiscPct);
                        footerSection.Add(string.Empty, discountLine, string.Format("{0,10:#####0.00}", o.DiscountAmt));
                    }

                    if (o.TotalAllFreightAndDeliveryCharges != 0)
                    {
                        // The delivery charge row is shown only when the combined freight and
                        // delivery charges are nonzero.
                        footerSection.Add(string.Empty, "Delivery Charge", string.Format("{0,10:#####0.00}", o.TotalAllFreightAndDeliveryCharges));
                    }

                    string amountFinal2 = string.Format("{0,10:#####0.00}", o.TotalChargedOrCredited);
                    // The same total is formatted twice: fixed width for the "Invoice Total" row,
                    // and as currency with a culture-dependent symbol ("C2") for the box.
                    string amountFinal4 = string.Format("{0:C2}", o.TotalChargedOrCredited);
                    footerSection.Add();
                    footerSection.Add(string.Empty, "Invoice Total", amountFinal2);

                    // For a review invoice with dollars hidden, the box shows "DO NOT PAY" in
                    // place of the amount.
                    if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                    {
                        // The first AddBox argument is 4 when there is no receiver name and 5 when
                        // there is one. The other arguments are the same in both branches.
                        int xBoxTotal = string.IsNullOrEmpty(recdBy) ? 4 : 5;
                        footerSection.AddBox(xBoxTotal, 8, 1 /*lines*/, 40/*chars*/, "DO NOT PAY");
                    }
                    else
                    {
                        int xBoxTotal = string.IsNullOrEmpty(recdBy) ? 4 : 5;
                        footerSection.AddBox(xBoxTotal, 8, 1 /*lines*/, 40/*chars*/, amountFinal4);
                    }

                    //only print out the tender consideration if there was a payment amount (or if this is EFT, even if the amount is 0)
                    List<string> paymentLines = new List<string>();
                    // && binds tighter than ||, so this block runs when payments exist, or for an
                    // EFT order even with a null or empty payment list.
                    if (p != null && p.Count > 0 || o.IsEft)
                    {
                        if (p != null && p.Count > 0)
                        {

                            // The payment total sums every payment regardless of its type,
                            // including types that fall through to the default label.
                            decimal paymentTotal = 0;
                            foreach (MobilePayment payObj in p)
                            {
                                paymentTotal += payObj.PaymentAmount;
                                string pmtLine = "";
                                switch (payObj.PaymentType)
                                {
                                    case ePaymentType.Check:
                                        // Each label includes its reference number when one is
                                        // present and falls back to the bare type name otherwise.
                                        // Amounts use the "C" currency format.
                                        pmtLine = (string.IsNullOrEmpty(payObj.CheckNumber) ? "Check" : "Check #" + payObj.CheckNumber) + "  " + payObj.PaymentAmount.ToString("C");
                                        break;
                                    case ePaymentType.Voucher:
                                        pmtLine = (string.IsNullOrEmpty(payObj.VoucherNumber) ? "Voucher" : "Voucher #" + payObj.VoucherNumber) + "  " + payObj.PaymentAmount.ToString("C");
                                        break;
                                    case ePaymentType.Cash:
                                        pmtLine = (string.IsNullOrEmpty(payObj.ReceiptNumber) ? "Cash" : "Cash receipt #" + payObj.ReceiptNumber) + "  " + payObj.PaymentAmount.ToString("C");
                                        break;
                                    case ePaymentType.EFT:
                                        pmtLine = (string.IsNullOrEmpty(payObj.ReceiptNumber) ? "EFT" : "EFT receipt #" + payObj.ReceiptNumber) + "  " + payObj.PaymentAmount.ToString("C");
                                        break;
                                    case ePaymentType.Coupon:
                                        pmtLine = (string.IsNullOrEmpty(payObj.CouponNumber) ? "Coupon" : "Coupon #" + payObj.CouponNumber) + "  " + payObj.PaymentAmount.ToString("C");
                                        break;
                                    case ePaymentType.CreditCard:
                                        pmtLine = "Credit card  " + payObj.PaymentAmount.ToString("C");
                                        break;
                                    case ePaymentType.CreditInvoice:
                                        // A credit invoice takes its number from CheckNumber and
                                        // prints the "#" even when that number is empty.
                                        pmtLine = "Credit invoice #" + payObj.CheckNumber + "  " + payObj.PaymentAmount.ToString("C");
                                        break;
                                    default:
                                        // Payments of an unrecognized type are still listed and
                                        // counted in the total.
                                        pmtLine = "Unknown payment type  " + payObj.PaymentAmount.ToString("C");
                                        break;
                                }
                                if (!string.IsNullOrEmpty(pmtLine))
                                {
                                    paymentLines.Add(pmtLine);
                                }
                            }
                            // Payments print as negative amounts, to be read against the invoice
                            // total above.
                            footerSection.Add(string.Empty, "Payment", string.Format("{0,10:#####0.00}", -paymentTotal));
                            if (o.EarlyPayDiscountAmt != 0)
                            {
                                // The term discount row appears only when an early-pay discount
                                // was applied, and it is shown negated.
                                footerSection.Add(string.Empty, "Less Term Discount", string.Format("{0,10:#####0.00}", -o.EarlyPayDiscountAmt));
                            }
                            // The balance is the receivable remaining after the early-pay
                            // discount, minus payments. For example, 150.00 remaining with 200.00
                            // paid gives -50.00, labeled "Credit"; zero or more is labeled "Due".
                            decimal tryingtoget = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - paymentTotal;
                            string amountDue = (tryingtoget < 0) ? "Credit" : "Due";
                            footerSection.Add(string.Empty, amountDue, string.Format("{0,10:#####0.00}", tryingtoget));

                        }
                        else
                        {
                            // With no payment records on an EFT order, the payment terms pick the
                            // label ("CC Payment" or "EFT Payment"). The whole total is shown as
                            // paid, and Due is printed as 0.00.
                            MobileDatabase.Download.PaymentTerms terms = pi.GetPaymentTermsRecord(o.PaymentTermsNid);
                            if (terms.PaymentProcessing == ePaymentProcessing.CreditCardOnFile)
                            {
                                footerSection.Add(string.Empty, "CC Payment", string.Format("{0,10:#####0.00}", -o.TotalChargedOrCredited));
                            }
                            else
                            {
                                footerSection.Add(string.Empty, "EFT Payment", string.Format("{0,10:#####0.00}", -o.TotalChargedOrCredited));
                            }
                            decimal zero = 0M;
                            footerSection.Add(string.Empty, "Due", string.Format("{0,10:#####0.00}", zero));
                        }
                    }

                    // Savings add the order discount to the extended line-item discounts, so 5.00
                    // plus 3.25 prints 8.25. The row appears only for a nonzero sum.
                    decimal savings = o.DiscountAmt + o.XUnitDisc;
                    if (savings != 0)
                    {
                        footerSection.Add(string.Empty, "Your Total Line-Item Discount Savings", string.Format("{0,10:#####0.00}", savings));
                    }

                    // This call follows every row that may sit beside the box and precedes the
                    // free-text rows, so the payment breakdown and everything after it start below
                    // the box.
                    footerSection.EnsureNextLineIsBelowLastBox();

                    if (paymentLines.Count > 0)
                    {
                        footerSection.Add();
                        footerSection.Add(string.Format("Payment breakdown"), string.Empty, string.Empty);
                        foreach (string pmtl in paymentLines)
                        {
                            // Each payment line is indented five spaces in the first column, with
                            // the other two columns left blank.
                            footerSection.Add("     " + pmtl, string.Empty, string.Empty);
                        }
                    }

                    if (pi.PrintARBalanceOnHandheldInvoices)
                    {
                        // The balance and past-due amount are looked up per customer only when the
                        // AR balance flag is set.
                        decimal pa = pi.GetARBalance(o.ToCusNid);
                        decimal pd = pi.GetPastDueAmount(o.ToCusNid);
                        footerSection.Add();
                        if (pa != 0)
                        {
                            // The balance is dated by the last full sync, formatted MM/dd/yyyy. It
                            // prints for any nonzero balance, including a negative one, while the
                            // past-due line prints only when that amount is positive.
                            footerSection.Add(string.Format(@"*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}", pa, pi.TimeOfLastFullSync), string.Empty, string.Empty);
                        }
                        if (pd > 0)
                        {
                            footerSection.Add(string.Format(@"*** Past Due: {0:C2}", pd), string.Empty, string.Empty);
                        }
                    }

                    if (o.EarlyPayDiscountAmtPossible > 0)
                    {
                        // The early-pay amount is the invoice total minus the possible discount:
                        // 500.00 with 10.00 possible reads "Pay only" 490.00 in currency format,
                        // followed by the pay-by date.
                        decimal tryingtoget = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
                        footerSection.Add();
                        footerSection.Add(@"*** Term Discount Available ***", string.Empty, string.Empty);
                        footerSection.Add(string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", tryingtoget, o.EarlyPayByDate), string.Empty, string.Empty);
                        footerSection.Add(string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), string.Empty, string.Empty);
                    }

                    if (pi.GetCusIDORFlag(o.ToCusNid))
                    {
                        // PrintIDOR writes to the report itself, not to footerSection, so its
                        // output follows the footer rows already added.
                        Spooler.PrintIDOR(pi, o, report);
                    }
                    if (o.OrderType == eOrderType.Invoice || o.OrderType == eOrderType.NonSales) // only print for invoices
                    {
                        List<Discrepency> delivery_discrepencies, return_discrepencies;
                        // Discrepancies are collected for Invoice and NonSales orders even when
                        // the print flag is off, but they print only when that flag is set and at
                        // least one list is non-empty.
                        Spooler.CollectDeliveryAndReturnDiscrepencies(o, out delivery_discrepencies, out return_discrepencies);
                        if ((return_discrepencies.Count != 0 || delivery_discrepencies.Count != 0) && pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                        {
                            Spooler.SpoolInvoiceFooterPrintDiscrepencies(pi, report, delivery_discrepencies, return_discrepencies);
                        }
                    }
                    if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                    {
                        // Barcodes are added only when the per-customer barcode flag is set.
                        Spooler.SpoolInvoiceFooterUPCCodes(pi, report, o);
                    }
                    // Ads are appended last, for every order type and regardless of the flags
                    // above.
                    Spooler.SpoolInvoiceFooterAds(pi, report);
            }
        }

        private partial class ThermalRouteCard
        {
        }
    }
}
