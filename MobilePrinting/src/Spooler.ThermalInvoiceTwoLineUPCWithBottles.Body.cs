using System;
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;
using System.Drawing.Imaging;
#if SQLITE
using BOOL = System.Int32;
#endif

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoiceTwoLineUPCWithBottles
        {
            private void PrintBodySections(PrintInfo pi, Order o, PrintReport report, List<int> deliveredIndexes, List<int> freeIndexes, List<int> returnedIndexes)
            {
                var deliveredOrderlines = deliveredIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                var deliveredGallons = deliveredOrderlines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                var deliveredNetUnitPrice = deliveredOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                var deliveredNetDisc = deliveredOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                var deliveredNetDepositAmount = deliveredOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                var deliveredNetUnitPriceLessDiscPlusDeposit = deliveredOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);
                var deliveredNetUnitDeliveryCharge = deliveredOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeliveryCharge);
                var deliveredNetUnitFreight = deliveredOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitFreight);
                var deliveredNetUnitExt = deliveredOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                var deliveredSubTotal = deliveredNetUnitExt - deliveredNetDepositAmount;

                var freeOrderlines = freeIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                var freeFoodLiquorGallons = freeOrderlines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                var freeNetUnitPrice = freeOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                var freeNetDisc = freeOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                var freeNetDepositAmount = freeOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                var freeNetUnitPriceLessDiscPlusDeposit = freeOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);
                var freeNetUnitDeliveryCharge = freeOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeliveryCharge);
                var freeNetUnitFreight = freeOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitFreight);
                var freeNetUnitExt = freeOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                var freeSubTotal = freeNetUnitExt - freeNetDepositAmount;

                var returnedOrderlines = returnedIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                var returnedFoodLiquorGallons = returnedOrderlines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                var returnedNetUnitPrice = returnedOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                var returnedNetDisc = returnedOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                var returnedNetDepositAmount = returnedOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                var retunedNetUnitPriceLessDiscPlusDeposit = returnedOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);
                var returnedNetUnitDeliveryCharge = returnedOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeliveryCharge);
                var returnedNetUnitFreight = returnedOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitFreight);
                var returnedNetUnitExt = returnedOrderlines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                var returnedSubTotal = returnedNetUnitExt - returnedNetDepositAmount;

                // Used later for the summary at the end
                var caseGallons = deliveredGallons + freeFoodLiquorGallons;

                {
                    PrintReport.SectionLines report_lines_delivered = report.AddSection("L1", "R12", "L14", "L23", "R56", "R63", "R71", "R80");
                    report_lines_delivered.PreventCollisionBetween(0, 1);
                    report_lines_delivered.PreventCollisionBetween(1, 2);
                    report_lines_delivered.PreventCollisionBetween(2, 3);
                    report_lines_delivered.PreventCollisionBetween(3, 4);
                    report_lines_delivered.PreventCollisionBetween(4, 5);
                    report_lines_delivered.PreventCollisionBetween(5, 6);
                    report_lines_delivered.PreventCollisionBetween(6, 7);

                    if (deliveredIndexes.Count > 0)
                    {
                        if (returnedIndexes.Count > 0 || freeIndexes.Count > 0)
                        {
                            report_lines_delivered.Add();
                            report_lines_delivered.Add(EightyProportionalUnders);
                            report_lines_delivered.Add("DELIVERED PRODUCTS");
                            report_lines_delivered.Add();
                        }
                        else
                        {
                            report_lines_delivered.Add();
                            report_lines_delivered.Add();
                            report_lines_delivered.Add("DELIVERED PRODUCTS  ______________________________");
                            report_lines_delivered.Add();
                        }

                        report_lines_delivered.Add("ITEM", "QTY", "PACK", "DESCRIPTION", "FRONT", "DISC", "NET", "TOTAL");
                        report_lines_delivered.Add("", "", "", "", "LINE", "", "UNIT", "AMOUNT");
                        report_lines_delivered.Add("", "", "", "", "PRICE", "", "", "COST");
                        report_lines_delivered.Add();

                        // print the delivered lines
                        foreach (var index in deliveredIndexes)
                        {
                            LineWriter(pi, report_lines_delivered, o.OrderLines[index]);
                        }
                        Subtotal(pi, o, report, deliveredNetUnitPrice, deliveredNetDisc, deliveredNetDepositAmount, deliveredNetUnitDeliveryCharge, deliveredNetUnitFreight, deliveredSubTotal, deliveredNetUnitPriceLessDiscPlusDeposit, SubtotalsType.Delivered);
                    }

                    if (freeIndexes.Count > 0)
                    {
                        PrintReport.SectionLines report_lines_free = report.AddSection("L1", "R12", "L14", "L23", "R56", "R63", "R71", "R80");
                        report_lines_free.PreventCollisionBetween(0, 1);
                        report_lines_free.PreventCollisionBetween(1, 2);
                        report_lines_free.PreventCollisionBetween(2, 3);
                        report_lines_free.PreventCollisionBetween(3, 4);
                        report_lines_free.PreventCollisionBetween(4, 5);
                        report_lines_free.PreventCollisionBetween(5, 6);
                        report_lines_free.PreventCollisionBetween(6, 7);

                        if (deliveredIndexes.Count == 0)
                        {
                            if (returnedIndexes.Count > 0)
                            {
                                report_lines_free.Add();
                                report_lines_free.Add(EightyProportionalUnders);
                                report_lines_free.Add("DELIVERED PRODUCTS [FREE]");
                                report_lines_free.Add();
                            }
                            else
                            {
                                report_lines_free.Add();
                                report_lines_free.Add();
                                report_lines_free.Add("DELIVERED PRODUCTS [FREE]  ______________________________");
                                report_lines_free.Add();
                            }

                            report_lines_free.Add("ITEM", "QTY", "PACK", "DESCRIPTION", "FRONT", "DISC", "NET", "TOTAL");
                            report_lines_free.Add("", "", "", "", "LINE", "", "UNIT", "AMOUNT");
                            report_lines_free.Add("", "", "", "", "PRICE", "", "", "COST");
                            report_lines_free.Add();
                        }
                        else
                        {
                            report_lines_free.Add();
                            report_lines_free.Add("", "", "*** FREE PRODUCTS ***");
                            report_lines_free.Add();
                        }

                        // print the free lines
                        foreach (var index in freeIndexes)
                        {
                            LineWriter(pi, report_lines_free, o.OrderLines[index]);
                        }
                        Subtotal(pi, o, report, freeNetUnitPrice, freeNetDisc, freeNetDepositAmount, freeNetUnitDeliveryCharge, freeNetUnitFreight, freeSubTotal, freeNetUnitPriceLessDiscPlusDeposit, SubtotalsType.Free);
                    }

                    if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        CaseKegSubtotals(pi, o, report, caseGallons, deliveredNetDepositAmount + freeNetDepositAmount, SubtotalsType.DeliveredAndFree);
                    }

                    if (returnedIndexes.Count > 0)
                    {
                        PrintReport.SectionLines report_lines_returned = report.AddSection("L1", "R12", "L14", "L23", "R56", "R63", "R71", "R80");
                        report_lines_returned.PreventCollisionBetween(0, 1);
                        report_lines_returned.PreventCollisionBetween(1, 2);
                        report_lines_returned.PreventCollisionBetween(2, 3);
                        report_lines_returned.PreventCollisionBetween(3, 4);
                        report_lines_returned.PreventCollisionBetween(4, 5);
                        report_lines_returned.PreventCollisionBetween(5, 6);
                        report_lines_returned.PreventCollisionBetween(6, 7);

                        if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                        {
                            report_lines_returned.Add();
                            report_lines_returned.Add(EightyProportionalUnders);
                            report_lines_returned.Add("RETURNED PRODUCTS");
                            report_lines_returned.Add();
                        }
                        else
                        {
                            report_lines_returned.Add();
                            report_lines_returned.Add();
                            report_lines_returned.Add("RETURNED PRODUCTS  ______________________________");
                            report_lines_returned.Add();
                        }

                        report_lines_returned.Add("ITEM", "QTY", "PACK", "DESCRIPTION", "FRONT", "DISC", "NET", "TOTAL");
                        report_lines_returned.Add("", "", "", "", "LINE", "", "UNIT", "AMOUNT");
                        report_lines_returned.Add("", "", "", "", "PRICE", "", "", "CREDIT");
                        report_lines_returned.Add();

                        // print the returned lines
                        foreach (var index in returnedIndexes)
                        {
                            LineWriter(pi, report_lines_returned, o.OrderLines[index]);
                        }
                        Subtotal(pi, o, report, -returnedNetUnitPrice, -returnedNetDisc, -returnedNetDepositAmount, -returnedNetUnitDeliveryCharge, -returnedNetUnitFreight, -returnedSubTotal, -retunedNetUnitPriceLessDiscPlusDeposit, SubtotalsType.Returned);
                        CaseKegSubtotals(pi, o, report, -returnedFoodLiquorGallons, -returnedNetDepositAmount, SubtotalsType.Returned);
                    }
                }
            }

            /// <summary>
            /// Print subtotal section for given subtotals type
            /// </summary>
            /// <param name="report">The report to print to</param>
            /// <param name="XNetUnit">XNetUnit, which is "Extended" (ex: total = QtyShipped * XNetUnit)</param>
            /// <param name="subTotalsType">The subtotals type to print (delivered, returned, or free)</param>
            private void Subtotal(PrintInfo pi, Order o, PrintReport report, decimal XUnitPrice, decimal XUnitDisc, decimal XUnitDeposit, decimal XUnitDeliveryCharge, decimal XUnitFreight, decimal XNetUnit, decimal XUnitPriceLessDiscPlusDeposit, SubtotalsType subTotalsType)
            {
                var x1string = string.Format(Prc9Format, XUnitPrice);
                var x3string = string.Format(Prc9Format, XUnitDisc);
                var x4string = string.Format(Prc9Format, XNetUnit);
                var x5string = string.Format(Prc9Format, XUnitPriceLessDiscPlusDeposit + XUnitFreight + XUnitDeliveryCharge);

                {
                    PrintReport.SectionLines report_lines = report.AddSection("R80");
                    report_lines.Add(FortyFiveProportionalUnders);
                }

                {
                    PrintReport.SectionLines report_lines = report.AddSection(
                        "R39",
                        "R49",
                        "R56", // prc
                        "R63", // disc
                        "R71", // net
                        "R80" // total
                    );
                    report_lines.PreventCollisionBetween(0, 1);
                    report_lines.PreventCollisionBetween(1, 2);
                    report_lines.PreventCollisionBetween(2, 3);
                    report_lines.PreventCollisionBetween(3, 4);
                    report_lines.PreventCollisionBetween(4, 5);

                    switch (subTotalsType)
                    {
                        case SubtotalsType.Delivered:
                            report_lines.Add("EXTENDED SUB-TOTALS | SOLD", "", x1string, x3string, x4string, x5string);
                            break;
                        case SubtotalsType.Free:
                            report_lines.Add("EXTENDED SUB-TOTALS | FREE", "", x1string, x3string, x4string, x5string);
                            break;
                        case SubtotalsType.Returned:
                            report_lines.Add("EXTENDED SUB-TOTALS | RETURNS", "", x1string, x3string, x4string, x5string);
                            break;
                    }
                }
            }

            /// <summary>
            /// Print case gallons and bottle subtotal summary section
            /// </summary>
            /// <param name="report">The report to write to</param>
            /// <param name="gallons">The computed total case gallons</param>
            /// <param name="xDeposits">The total sum of all item deposit amounts</param>
            /// <param name="subtotalType">Printing as delivered, returned or free?</param>
            private void CaseKegSubtotals(PrintInfo pi, Order o, PrintReport report, decimal gallons, decimal xDeposits, SubtotalsType subtotalType)
            {
                var bottlesQty = 0;
                var caseQty = new decimal(0);
                var xCasesNetUnitPrice = new decimal(0);
                var xBottlesNetUnitPrice = new decimal(0);

                foreach (var line in o.OrderLines)
                {
                    if (line.ItemNid != 0 && line.QtyShipped != 0 &&
                        ((subtotalType == SubtotalsType.DeliveredAndFree) ? line.QtyShipped >= 0 :
                        (line.HasInventoryImpact && line.QtyShipped <= 0)))
                    {
                        if (pi.IsWineOrLiquorBottle(line.ItemNid))
                        {
                            // Count and sum wine and liquor bottles orderlines as BOTTLES
                            if (line.HasInventoryImpact)
                            {
                                bottlesQty += line.QtyShipped;
                            }
                            xBottlesNetUnitPrice += line.QtyShipped * line.UnitPriceLessDiscPlusDeposit;
                        }
                        else
                        {
                            // Sum all other product lines as CASES
                            if (line.HasInventoryImpact)
                            {
                                caseQty += (decimal)pi.GetCaseQty(line.ItemNid, line.QtyShipped);
                            }
                            xCasesNetUnitPrice += line.QtyShipped * line.UnitPriceLessDiscPlusDeposit;
                        }
                    }
                }

                {
                    int caseQtyInt = (int)caseQty;

                    var xDepositsString = xDeposits != 0 ? "Total deposit" : "";
                    var xDepositsStringValue = xDeposits != 0 ? string.Format(Prc9Format, xDeposits) : "";

                    var x2string = string.Format("{0,11:#####0.00}", xCasesNetUnitPrice);
                    var x2string2 = string.Format("{0,11:#####0.00}", xBottlesNetUnitPrice);
                    var x3string3 = string.Format("{0,9:#0.00}", gallons);
                    var x4string4 = string.Format("{0,11:#####0.00}", xCasesNetUnitPrice + xBottlesNetUnitPrice);

                    {
                        PrintReport.SectionLines report_lines = report.AddSection("L1");
                        report_lines.Add();

                        switch (subtotalType)
                        {
                            case SubtotalsType.DeliveredAndFree:
                                report_lines.Add("DELIVERED");
                                break;
                            case SubtotalsType.Returned:
                                report_lines.Add("RETURNED");
                                break;
                        }

                        report_lines.Add();
                    }

                    {
                        PrintReport.SectionLines report_lines = report.AddSection("L1", "R11", "R23", "L24", "R69", "R80");
                        report_lines.PreventCollisionBetween(0, 1);
                        report_lines.PreventCollisionBetween(1, 2);
                        report_lines.PreventCollisionBetween(4, 5);

                        report_lines.Add("Cases", caseQtyInt.ToString(), x2string, "", "", "");
                        report_lines.Add("Btls", bottlesQty.ToString(), x2string2, "", xDepositsString, xDepositsStringValue);
                        report_lines.Add("Total", (caseQtyInt + bottlesQty).ToString(), x4string4, "", "Total gallons", x3string3);
                        report_lines.Add();
                        report_lines.Add();
                        report_lines.Add();
                    }
                }
            }

            /// <summary>
            /// Prints and appends a normal delivered line[, free line, or returned line] to the invoice
            /// </summary>
            /// <param name="w">Current position in the flow report</param>
            /// <param name="line">The orderline to print</param>
            private void LineWriter(PrintInfo pi, PrintReport.SectionLines w, OrderLine line)
            {
                if (line.ItemNid == 0)
                {
                    // Display an inventory miss line
                    w.Add(line.ItemRecName, "", "", "", "", "", "", "");
                    return;
                }
                var x1s = string.Format(Prc9Format, line.UnitPrice);
                var x3s = string.Format(Prc9Format, line.UnitDisc);
                var x4s = string.Format(Prc9Format, line.UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge - line.UnitDeposit);
                var x5s = string.Format(Prc9Format, line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                var upc = pi.GetItemRetailUpc(line.ItemNid);
                var depStr = line.UnitDeposit == 0 ? "" : string.Format(Prc9Format, line.UnitDeposit);
                var depFlagStr = line.UnitDeposit == 0 ? "" : "Dpst";

                var qt = Math.Abs(line.QtyShipped);
                string n1, n2, n3;
                SplitRecName(line.ItemRecName, 30 - x1s.Length, out n1, out n2, out n3);

                var desc = GetDiscountOnlyString(line);
                String totalString = line.QtyShipped < 0 ? String.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge) : x5s;
                if (!String.IsNullOrEmpty(desc))
                {
                    w.Add("", "", "", desc, "", "", "", totalString);
                }
                else
                {
                    w.Add(line.ItemRecKey.ToString(), qt.ToString(), line.ItemPackName, n1, x1s, x3s, x4s, totalString);
                    if (n2 != "")
                    {
                        w.Add("", "", "", n2, "", "", "", "");
                    }

                    if (n3 != "")
                    {
                        w.Add("", "", "", n3, "", "", "", "");
                    }
                    if (!string.IsNullOrEmpty(upc) || !string.IsNullOrEmpty(depStr))
                    {
                        w.Add("", "", upc, "", "", depFlagStr, depStr, "");
                    }
                }

                if (line.QtyShipped < 0)
                {
                    w.Add("Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid));
                }
            }
        }
    }
}
