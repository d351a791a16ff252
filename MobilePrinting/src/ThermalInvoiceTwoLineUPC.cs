/*
 * Builds the text of a thermal-printer invoice for one order by adding sections to a PrintReport.
 * Generate writes the shared invoice header lines, then the customer and staff header, then the
 * body, then the footer; each step appends to the same report, so the call order is the print
 * order. The body splits the order lines into delivered, free and returned index lists. It sums
 * each group's extended amounts and writes each group with LineWriter, followed by a subtotal row,
 * and also writes case and keg subtotals for delivered plus free and for returns. A merging
 * constructor for Subtotals, the enum that picks subtotal labels, and a small quantity and price
 * holder are declared alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase;
using CommonTypes;
using System.Windows.Forms;
using sollevik.PricingLogic;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoiceTwoLineUPC
        {
            private partial class Subtotals
            {
                /// <summary>
                /// Combines two Subtotals into a new one. The order lines are x's lines followed by
                /// y's in a new array, and every numeric field is the plain sum of the two inputs;
                /// for example, gallons of 10 and 4 give 14. Neither input is assigned to, and a
                /// null x or y, or a null OrderLines array, makes this throw.
                /// </summary>
                public Subtotals(Subtotals x, Subtotals y)
                {
                    OrderLines = x.OrderLines.Concat(y.OrderLines).ToArray();

                    // Volume totals are summed separately in each unit and are not converted into
                    // each other here.
                    gallons = x.gallons + y.gallons;
                    liters = x.liters + y.liters;

                    XUnitPrice = x.XUnitPrice + y.XUnitPrice;
                    XUnitDisc = x.XUnitDisc + y.XUnitDisc;
                    XUnitDeposit = x.XUnitDeposit + y.XUnitDeposit;
                    XUnitPriceLessDiscPlusDeposit = x.XUnitPriceLessDiscPlusDeposit + y.XUnitPriceLessDiscPlusDeposit;
                    XUnitDeliveryCharge = x.XUnitDeliveryCharge + y.XUnitDeliveryCharge;
                    XUnitFreight = x.XUnitFreight + y.XUnitFreight;
                    XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge = x.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge + y.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge;
                    XNetUnit = x.XNetUnit + y.XNetUnit;

                    // The keg, case and misc totals each pair a shipped quantity with its extended
                    // amount, and both halves of each pair are summed the same way.
                    KegQtyShipped = x.KegQtyShipped + y.KegQtyShipped;
                    KegXUnitPriceLessDiscPlusDeposit = x.KegXUnitPriceLessDiscPlusDeposit + y.KegXUnitPriceLessDiscPlusDeposit;

                    CaseQtyShipped = x.CaseQtyShipped + y.CaseQtyShipped;
                    CaseXUnitPriceLessDiscPlusDeposit = x.CaseXUnitPriceLessDiscPlusDeposit + y.CaseXUnitPriceLessDiscPlusDeposit;

                    MiscQtyShipped = x.MiscQtyShipped + y.MiscQtyShipped;
                    MiscXUnitPriceLessDiscPlusDeposit = x.MiscXUnitPriceLessDiscPlusDeposit + y.MiscXUnitPriceLessDiscPlusDeposit;
                }
            }

            /// <summary>
            /// Selects the label Subtotal prints. Subtotal's switch matches only Delivered, Free
            /// and Returned, so DeliveredAndFree writes only the underline there; in this file it
            /// is passed only to CaseKegSubtotals.
            /// </summary>
            private enum SubtotalsType
            {
                DeliveredAndFree,
                Returned,
                Delivered,
                Free
            }
        }

        /// <summary>
        /// Holds one shipped quantity with its per-unit price, deposit and discount.
        /// </summary>
        private class MyOrderPriceAndQty
        {
            public int QtyShipped { get; set; }
            public decimal UnitPrice { get; set; }
            public decimal UnitDeposit { get; set; }
            public decimal UnitDisc { get; set; }
        }

        #region Single Line with No Upc and Normal Retail Price
        private partial class ThermalInvoiceSingleLineNoUpcRetailPrice
        {
            internal ThermalInvoiceSingleLineNoUpcRetailPrice()
            {
            }

            /// <summary>
            /// Each call appends to report, so swapping these calls would reorder the printed
            /// invoice.
            /// </summary>
            public void Generate(PrintReport report, PrintInfo pi, Order o, List<MobilePayment> p)
            {
                SpoolInvoiceHeaderLines(pi, report, o.CompanyNid);

                Header(pi, o, report);
                Body(pi, o, report);
                Footer(pi, o, p, report);
            }

            private void Header(PrintInfo pi, Order o, PrintReport report)
            {
                // A DeliveredDate equal to DateTime.MinValue is treated as not yet set, and the
                // current time is printed instead. The format gives a two-digit month, day and
                // year, then 12-hour time with the AM/PM marker right after the minutes.
                var dd = o.DeliveredDate == DateTime.MinValue ? DateTime.Now : o.DeliveredDate;
                var phone = pi.GetCusPhoneNumber(o.ToCusNid);
                var formattedDate = string.Format("{0:MM/dd/yy hh:mmtt}", dd);
                var cSZ = string.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
                // An empty license number prints "Not on file", and the expiration date then shows
                // "N/A" without being looked up. The license number is fetched again for each test
                // and use.
                var licenseNo = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? pi.GetCusLiquorLicenseNumber(o.ToCusNid) : "Not on file";
                var licenseExpDate = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? string.Format("{0:MM/dd/yy}", pi.GetCusLiquorLicenseExpirationDate(o.ToCusNid)) : "N/A";
                var slsName = o.SlsEmpNid == 0 ? "Not on file" : o.SlsEmpRecName;
                var termsName = o.PaymentTermsNid == 0 ? "Not on file" : o.PaymentTermsRecName;
                // A null or empty store number prints "Not on file".
                var storeNum = string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)) ? "Not on file" : pi.GetCusStoreNum(o.ToCusNid);

                // Four column positions, so each row below passes up to four values: two on the
                // left for address or staff data and a label/value pair on the right.
                var section = report.AddSection("L1", "L12", "R57", "L58");

                section.Add();
                // The customer name gets its own row only when it differs from the first ship
                // address line, so the name is not printed twice. In both branches the phone sits
                // on the first address row.
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    section.Add(o.ToCusRecName, string.Empty, string.Empty);
                    section.Add(o.ShipAdr1, string.Empty, "Phone", phone);
                }
                else
                    section.Add(o.ShipAdr1, string.Empty, "Phone", phone);
                section.Add(o.ShipAdr2, string.Empty, "Account", o.ToCusRecKey);
                section.Add(cSZ, string.Empty, "Store", storeNum);
                section.Add(string.Empty, string.Empty, "Terms", termsName);
                section.Add();
                section.Add("Sold by", slsName, "Invoice", o.OrderNumber.ToString());
                section.Add("Driver", o.DrvEmpRecName, "PO", o.PoNumber);
                section.Add("Truck", o.TrkRecName, "License", licenseNo);
                section.Add("Delivered", formattedDate, "Expires", licenseExpDate);

                // Permits are written into this same section, below the license rows.
                PrintPermitsOnFile(pi, o.ToCusNid, report, section);
            }  

            private void Body(PrintInfo pi, Order o, PrintReport report)
            {
                List<int> deliveredIndexes, freeIndexes, returnedIndexes;
                // The three lists hold indexes into o.OrderLines, not copies of the lines, and
                // each is read again when the sections are printed.
                SplitDelFreeReturns(pi, o, out deliveredIndexes, out freeIndexes, out returnedIndexes);
                PrintBodySections(pi, o, report, deliveredIndexes, freeIndexes, returnedIndexes);
            }

            private void PrintBodySections(PrintInfo pi, Order o, PrintReport report, List<int> deliveredIndexes, List<int> freeIndexes, List<int> returnedIndexes)
            {
                // Select is lazy, so each Sum below walks the indexes again. Lines with ItemNid 0
                // are left out of every money sum. Gallons also skip discount-only and
                // service-ticket lines, and are QtyShipped times the item's gallons per case; for
                // example, 5 cases at 2.5 gallons add 12.5.
                var orderLines = deliveredIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                var tmpg = orderLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                var tmpXUnitPrice = orderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                var tmpXUnitDisc = orderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                var tmpXUnitDeposit = orderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                var tmpXUnitPriceLessDiscPlusDeposit = orderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);

                var orderLinesFree = freeIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                var tmpgFree = orderLinesFree.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                var tmpXUnitPriceFree = orderLinesFree.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                var tmpXUnitDiscFree = orderLinesFree.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                var tmpXUnitDepositFree = orderLinesFree.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                var tmpXUnitPriceLessDiscPlusDepositFree = orderLinesFree.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);

                var orderLinesReturned = returnedIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                var tmpgRet = orderLinesReturned.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                var tmpXUnitPriceRet = orderLinesReturned.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                var tmpXUnitDiscRet = orderLinesReturned.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                var tmpXUnitDepositRet = orderLinesReturned.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                var tmpXUnitPriceLessDiscPlusDepositRet = orderLinesReturned.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);

                // Free gallons count with delivered gallons for the combined case and keg
                // subtotal. Returned gallons stay apart and are printed on their own, negated.
                var tmpGTgal = tmpg + tmpgFree;

                //Delivered Products Section
                var section = report.AddSection("L1", "R12", "L14", "R49", "R56", "R63", "R71", "R80");
                // Every adjacent pair of the eight columns, 0-1 through 6-7, is guarded. The same
                // setup is repeated for the free and returned sections.
                section.PreventCollisionBetween(0, 1);
                section.PreventCollisionBetween(1, 2);
                section.PreventCollisionBetween(2, 3);
                section.PreventCollisionBetween(3, 4);
                section.PreventCollisionBetween(4, 5);
                section.PreventCollisionBetween(5, 6);
                section.PreventCollisionBetween(6, 7);
                if (deliveredIndexes.Count > 0)
                {
                    // When another group will follow or precede this one, the heading gets a full
                    // rule line above a plain title. When only delivered lines exist, the title
                    // carries trailing underscores instead.
                    if (returnedIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        section.Add();
                        section.Add(EightyProportionalUnders);
                        section.Add("DELIVERED PRODUCTS");
                        section.Add();
                    }
                    else
                    {
                        section.Add();
                        section.Add();
                        section.Add("DELIVERED PRODUCTS  ______________________________");
                        section.Add();
                    }
                    // With the Ohio plugin, the seventh column is headed MRP instead of RETAIL.
                    // The column order is unchanged.
                    if (pi.IsOhioTaxPluginInstalled)
                        section.Add("ITEM ", "QTY", "DESCRIPTION", "PRICE", "DISC", "DPST", "MRP", "AMOUNT");
                    else
                        section.Add("ITEM ", "QTY", "DESCRIPTION", "PRICE", "DISC", "DPST", "RETAIL", "AMOUNT");
                    section.Add();
                    foreach (var orderlineIndex in deliveredIndexes)
                        LineWriter(pi, section, o.OrderLines[orderlineIndex]);

                    // The delivered subtotal comes right after the delivered lines, before any
                    // free section begins.
                    Subtotal(pi, o, report, tmpXUnitPrice, tmpXUnitDisc, tmpXUnitDeposit, tmpXUnitPriceLessDiscPlusDeposit, SubtotalsType.Delivered);
                }
                //Free Products Section
                if (freeIndexes.Count > 0)
                {
                    section = report.AddSection("L1", "R12", "L14", "R49", "R56", "R63", "R71", "R80");
                    section.PreventCollisionBetween(0, 1);
                    section.PreventCollisionBetween(1, 2);
                    section.PreventCollisionBetween(2, 3);
                    section.PreventCollisionBetween(3, 4);
                    section.PreventCollisionBetween(4, 5);
                    section.PreventCollisionBetween(5, 6);
                    section.PreventCollisionBetween(6, 7);
                    // With no delivered lines, the free group takes the main DELIVERED PRODUCTS
                    // heading, tagged FREE or, with the Illinois plugin, IN LIEU OF DISCOUNT, plus
                    // its own column header. Otherwise only a marker row is written in the
                    // description column, and the delivered column header above is reused.
                    if (deliveredIndexes.Count == 0)
                    {
                        var tmp = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : "FREE";
                        if (returnedIndexes.Count > 0)
                        {
                            section.Add();
                            section.Add(EightyProportionalUnders);
                            section.Add(string.Format("DELIVERED PRODUCTS [{0}]", tmp));
                            section.Add();
                        }
                        else
                        {
                            section.Add();
                            section.Add();
                            // The Illinois label is longer, so 15 more underscores are appended to
                            // the rule.
                            section.Add(string.Format("DELIVERED PRODUCTS [{0}]  _______________{1}", tmp, pi.IsIllinoisTaxPluginInstalled ? "_______________" : ""));
                            section.Add();
                        }
                        if (pi.IsOhioTaxPluginInstalled)
                            section.Add("ITEM ", "QTY", "DESCRIPTION", "PRICE", "DISC", "DPST", "MRP", "AMOUNT");
                        else
                            section.Add("ITEM ", "QTY", "DESCRIPTION", "PRICE", "DISC", "DPST", "RETAIL", "AMOUNT");
                        section.Add();
                    }
                    else
                    {
                        var tmp = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : "FREE PRODUCTS";
                        section.Add();
                        section.Add(string.Empty, string.Empty, string.Format("*** {0} ***", tmp));
                        section.Add();
                    }
                    foreach (var orderlineIndex in freeIndexes)
                        LineWriter(pi, section, o.OrderLines[orderlineIndex]);

                    // The free subtotal is printed with positive sums.
                    Subtotal(pi, o, report, tmpXUnitPriceFree, tmpXUnitDiscFree, tmpXUnitDepositFree, tmpXUnitPriceLessDiscPlusDepositFree, SubtotalsType.Free);
                }
                // One case and keg subtotal covers delivered and free lines together. It follows
                // both group subtotals and is skipped when both groups are empty.
                if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                    CaseKegSubtotals(pi, o, report, tmpGTgal, SubtotalsType.DeliveredAndFree);

                //Returned Products Section
                if (returnedIndexes.Count > 0)
                {
                    section = report.AddSection("L1", "R12", "L14", "R49", "R56", "R63", "R71", "R80");
                    section.PreventCollisionBetween(0, 1);
                    section.PreventCollisionBetween(1, 2);
                    section.PreventCollisionBetween(2, 3);
                    section.PreventCollisionBetween(3, 4);
                    section.PreventCollisionBetween(4, 5);
                    section.PreventCollisionBetween(5, 6);
                    section.PreventCollisionBetween(6, 7);
                    // The rule-line heading is used when a delivered or free group was printed
                    // above; a returns-only invoice gets the underscored title instead.
                    if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        section.Add();
                        section.Add(EightyProportionalUnders);
                        section.Add("RETURNED PRODUCTS");
                        section.Add();
                    }
                    else
                    {
                        section.Add();
                        section.Add();
                        section.Add("RETURNED PRODUCTS  ______________________________");
                        section.Add();
                    }
                    if (pi.IsOhioTaxPluginInstalled)
                        section.Add("ITEM ", "QTY", "DESCRIPTION", "PRICE", "DISC", "DPST", "MRP", "AMOUNT");
                    else
                        section.Add("ITEM ", "QTY", "DESCRIPTION", "PRICE", "DISC", "DPST", "RETAIL", "AMOUNT");
                    section.Add();
                    foreach (var orderlineIndex in returnedIndexes)
                    {
                        LineWriter(pi, section, o.OrderLines[orderlineIndex]);
                    }
                    // Returned sums are negated before printing. For example, a returned extended
                    // price of 24.00 is passed as -24.00, and the returned gallons are negated the
                    // same way for the case and keg subtotal.
                    Subtotal(pi, o, report, (-tmpXUnitPriceRet), (-tmpXUnitDiscRet), (-tmpXUnitDepositRet), (-tmpXUnitPriceLessDiscPlusDepositRet), SubtotalsType.Returned);
                    CaseKegSubtotals(pi, o, report, -tmpgRet, SubtotalsType.Returned);
                }
            }

            /// <summary>
            /// Formats the four totals with Prc9Format. It then writes a one-column underline
            /// section and a six-column row: label, price, discount, deposit, an empty retail
            /// column and amount. The right edges 49, 56, 63, 71 and 80 match the body's price
            /// through amount columns, so the totals sit under them.
            /// </summary>
            private void Subtotal(PrintInfo pi, Order o, PrintReport report, decimal XUnitPrice, decimal XUnitDisc, decimal XUnitDeposit, decimal XUnitPriceLessDiscPlusDeposit, SubtotalsType subTotalsType)
            {
                var XUnitPriceFmt = string.Format(Prc9Format, XUnitPrice);
                var XUnitDiscFmt = string.Format(Prc9Format, XUnitDisc);
                var XUnitDepositFmt = string.Format(Prc9Format, XUnitDeposit);
                var XUnitPriceLessDiscPlusDepositFmt = string.Format(Prc9Format, XUnitPriceLessDiscPlusDeposit);

                var section = report.AddSection("R80");
                section.Add(FortyFiveProportionalUnders);

                var section2 = report.AddSection("R39", "R49", "R56", "R63", "R71", "R80");
                section2.PreventCollisionBetween(0, 1);
                section2.PreventCollisionBetween(1, 2);
                section2.PreventCollisionBetween(2, 3);
                section2.PreventCollisionBetween(3, 4);
                section2.PreventCollisionBetween(4, 5);
                // With the Illinois plugin, the free subtotal label shows four blanks instead of
                // FREE, which keeps the label the same width.
                var tmp = pi.IsIllinoisTaxPluginInstalled ? "    " : "FREE";
                switch (subTotalsType)
                {
                    case SubtotalsType.Delivered:
                        section2.Add("EXTENDED SUB-TOTALS | SOLD", XUnitPriceFmt, XUnitDiscFmt, XUnitDepositFmt, string.Empty, XUnitPriceLessDiscPlusDepositFmt);
                        break;
                    case SubtotalsType.Free:
                        section2.Add(string.Format("EXTENDED SUB-TOTALS | {0}", tmp), XUnitPriceFmt, XUnitDiscFmt, XUnitDepositFmt, string.Empty, XUnitPriceLessDiscPlusDepositFmt);
                        break;
                    case SubtotalsType.Returned:
                        section2.Add("EXTENDED SUB-TOTALS | RETURNS", XUnitPriceFmt, XUnitDiscFmt, XUnitDepositFmt, string.Empty, XUnitPriceLessDiscPlusDepositFmt);
                        break;
                }
            }
        }
        #endregion
    }
}
