/*
 * Lays out a thermal-printer invoice by writing rows into a PrintReport: a header of account and
 * delivery fields, item sections with per-set subtotals, and a footer of totals, payments and
 * optional notices. Header reads customer and order data and, in Virginia formatting with a
 * Virginia invoice number on file, sets IsVirginaWineCiderInvoice. The item-section methods read
 * that flag to choose liters over gallons, so Header has to run before them. Body splits the
 * order's line indexes into delivered, free and returned sets and wraps each in a Subtotals that
 * sums its lines once, in its constructor. Each non-empty set prints column headings, rows per
 * line from LineWriter and an extended subtotal row, followed by case, keg and misc totals. Footer
 * prints totals, a boxed amount and payments, then appends account, term-discount, discrepancy,
 * barcode and ad blocks.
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
        partial class ThermalInvoiceTwoLineUPC
        {
            /// <summary>
            /// Writes the header as four-column rows: the first column holds account, customer
            /// name, address and phone, and the other three hold a label, a colon and a value.
            /// </summary>
            void Header(PrintInfo pi, Order o, PrintReport report)
            {
                // DateTime.MinValue means no delivery date is set, so the current time is printed
                // in its place.
                var df = o.DeliveredDate == DateTime.MinValue ? DateTime.Now : o.DeliveredDate;
                var cusPhoneNumber = pi.GetCusPhoneNumber(o.ToCusNid);
                var delivered = string.Format("{0:MM/dd/yy hh:mmtt}", df);
                var cityStateZip = string.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
                var strLiquorLicense = pi.GetCusLiquorLicenseNumber(o.ToCusNid);
                // An empty license number prints "Not on file" in place of the number.
                string strLiquorLicenseDisplay =  strLiquorLicense.Length > 0 ? strLiquorLicense : "Not on file";
                
                string liquorLicenseExperationDate = string.Empty;
                
                if (strLiquorLicense.Length > 0)
                {
                    var dt = pi.GetCusLiquorLicenseExpirationDate(o.ToCusNid);
                    liquorLicenseExperationDate = string.Format("{0:MM/dd/yy}", dt);
                }

                var salesman = "";
                var terms = "";

                if (o.SlsEmpNid != 0)
                    salesman = o.SlsEmpRecName;
                if (o.PaymentTermsNid != 0)
                    terms = o.PaymentTermsRecName;


                // The store number is looked up twice, once for the test and once for the value;
                // null or empty prints "Not on file".
                var store = string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)) ? "Not on file" : pi.GetCusStoreNum(o.ToCusNid);

                var poNumber = "";
                var invoiceLabel = "Invoice";
                // With a Virginia invoice number on file, that number goes into the left column of
                // the order-type row as "Invoice #: …", and the order number is relabelled
                // "Internal #". The wine/cider flag comes from the number's prefix: "TE123" sets
                // it true and "B55" sets it false. When no number is found, the flag keeps
                // whatever value it already had.
                if (this.VirginaFormatting)
                {
                    var invoiceNumber = pi.GetVAInvoiceInfo(o.OrderNumber, o.ToCusNid);
                    if (!string.IsNullOrEmpty(invoiceNumber))
                    {
                        this.IsVirginaWineCiderInvoice = invoiceNumber.StartsWith("W") || invoiceNumber.StartsWith("TE");
                        poNumber = "Invoice #: " + invoiceNumber;
                        invoiceLabel = "Internal #";
                    }

                    // This check sits inside the Virginia branch, so the "ABRA " prefix appears
                    // only when both formatting flags are on.
                    if (DCFormatting)
                    {
                        strLiquorLicenseDisplay = "ABRA " + strLiquorLicenseDisplay;
                    }
                }

                var section = report.AddSection(new[] { "L1", "L42", "L53", "L55" });
                section.Add();
                section.Add(new[] { "Account: " + o.ToCusRecKey, "Delivered", ":", delivered });
                section.Add(new[] { string.Empty, invoiceLabel, ":", o.OrderNumber.ToString() });
                // When the first ship-to address line differs from the customer name, the name
                // gets its own row above the address. Otherwise the name cell is left blank so the
                // same text is not printed twice, and the label reads "PO number".
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    section.Add(new[] { o.ToCusRecName, "License", ":", strLiquorLicenseDisplay });
                    section.Add(new[] { o.ShipAdr1, "PO", ":", o.PoNumber });
                }
                else
                {
                    section.Add(new[] { string.Empty, "License", ":", strLiquorLicenseDisplay });
                    section.Add(new[] { o.ShipAdr1, "PO number", ":", o.PoNumber });
                }

                section.Add(new[] { o.ShipAdr2, "Truck", ":", o.TrkRecName });
                section.Add(new[] { cityStateZip, "Store", ":", store });
                section.Add(new[] { string.Empty, "Terms", ":", o.PaymentTermsRecName });
                section.Add(new[] { string.Empty, "Driver", ":", o.DrvEmpRecName });
                section.Add(new[] { "Ph: " + cusPhoneNumber, "Sold by", ":", o.SlsEmpRecName });
                section.Add(new[] { poNumber, "Order type", ":", o.OrderTypeRecName });

                // "Close to code" prints only when an in-market order type is configured, this
                // order has that type, and at least one line is flagged close-dated. A null
                // InMarketOrderTypeNid skips the row.
                if (pi.InMarketOrderTypeNid.HasValue
                && o.OrderTypeNid == pi.InMarketOrderTypeNid.GetValueOrDefault()
                && o.OrderLines.Any(x => x.IsCloseDatedInMarket))
                {
                    section.Add(new[] { "", "Close to code" });
                }

                // Permit rows are appended to this same header section, not to a new one.
                Spooler.PrintPermitsOnFile(pi, o.ToCusNid, report, section);
            }
            /// <summary>
            /// Splits the line indexes into delivered, free and returned lists, then passes all
            /// three on to be printed.
            /// </summary>
            void Body(PrintInfo pi, Order o, PrintReport report)
            {
                List<int> dindexes;
                List<int> findexes;
                List<int> rindexes;
                Spooler.SplitDelFreeReturns(pi, o, out dindexes, out findexes, out rindexes);

                PrintBodySections(pi, o, report, dindexes, findexes, rindexes);
            }

            /// <summary>
            /// Prints one item set with eight columns, blocking overlap between each adjacent pair
            /// of columns from 0 to 7. The title takes the place of the description heading, so the
            /// set's name appears in the heading row.
            /// </summary>
            private void PrintSectionWithSubtotal(PrintInfo pi, PrintReport report, Subtotals delivered, SubtotalsType subtotalsType, string title)
            {
                var section = report.AddSection(this.defaultColumns);
                section.PreventCollisionBetween(0, 1);
                section.PreventCollisionBetween(1, 2);
                section.PreventCollisionBetween(2, 3);
                section.PreventCollisionBetween(3, 4);
                section.PreventCollisionBetween(4, 5);
                section.PreventCollisionBetween(5, 6);
                section.PreventCollisionBetween(6, 7);

                var qty = "QTY";

                var description = title;
                section.Add();
                section.Add();
                // The DC layout drops the DEL CHG column and puts a volume column right after the
                // description. The volume heading reads LIT on Virginia wine/cider invoices and
                // GAL otherwise. Each "\n" splits a heading over several printed lines.
                if (DCFormatting)
                {
                    var lv = this.IsVirginaWineCiderInvoice == true ? "LIT" : "GAL";
                    section.AddMultiLine("ITEM", qty, description, lv + "\nVOL", "FRONT\nLINE\nPRICE", "DISC", "NET\nUNIT", "TOTAL\nAMOUNT\nCOST");
                }
                else
                {
                    section.AddMultiLine("ITEM", qty, description, "FRONT\nLINE\nPRICE", "DISC", "DEL\nCHG", "NET\nUNIT", "TOTAL\nAMOUNT\nCOST");
                }

                section.Add();


                // Each line's rows come from LineWriter, and the set's extended subtotal row
                // follows its last line.
                foreach (var orderLine in delivered.OrderLines)
                {
                    LineWriter(pi, section, orderLine);
                }

                Subtotal(report, delivered, subtotalsType);
            }
            /// <summary>
            /// Delivered and free lines are summed as-is. Returned lines are summed with negate
            /// set, so their totals print with the sign flipped. The combined deliveredAndFree
            /// totals feed only the shared case/keg summary.
            /// </summary>
            private void PrintBodySections(PrintInfo pi, Order o, PrintReport report, List<int> deliveredIndexes, List<int> freeIndexes, List<int> returnedIndexes)
            {
                var delivered = new Subtotals(pi, o, deliveredIndexes, false);
               
                var free = new Subtotals(pi, o, freeIndexes, false); //has special section header, but summarized with delivered.
                var deliveredAndFree = new Subtotals(delivered, free);
                var tot = new Subtotals(pi, o, returnedIndexes, true);

                // Deposits are checked across all three sets, so the delivered and returned
                // summaries show or hide the deposit line together. If only a returned keg carries
                // a deposit, the delivered summary still shows "Total deposit", with its own sum.
                bool hasDeposits = delivered.HasDeposits() || free.HasDeposits() || tot.HasDeposits();

                // Delivered and free lines print as separate item sections but share one summary.
                // With 0 delivered and 2 free lines, only FREE PRODUCT prints, followed by the
                // DELIVERED summary.
                if (delivered.Count > 0 || free.Count > 0) // these are treated as one section.
                {
                    if (delivered.Count > 0)
                    {
                        PrintSectionWithSubtotal(pi, report, delivered, SubtotalsType.Delivered, "DELIVERED PRODUCT");
                    }
                    if (free.Count > 0)
                    {
                        PrintSectionWithSubtotal(pi, report, free, SubtotalsType.Free, "FREE PRODUCT");
                    }

                    CaseKegSubtotals(report, deliveredAndFree, "DELIVERED", hasDeposits);
                }

                if (tot.Count > 0)
                {
                    PrintSectionWithSubtotal(pi, report, tot, SubtotalsType.Returned, "RETURNED PRODUCT");
                    CaseKegSubtotals(report, tot, "RETURNED", hasDeposits);
                }
            }

            /// <summary>
            /// Prints an underline, then one extended subtotal row. In that row the DEL column adds
            /// delivery charge and freight together.
            /// </summary>
            private void Subtotal(PrintReport report, Subtotals subtotals, SubtotalsType subTotalsType)
            {
                string XUnitPrice;
                string XUnitDisc;
                string XDel;
                string XNetUnit;
                string XUnitTot;

                XUnitPrice = string.Format(Prc9Format, subtotals.XUnitPrice);
                XUnitDisc = string.Format(Prc9Format, subtotals.XUnitDisc);
                XDel = string.Format(Prc9Format, subtotals.XUnitDeliveryCharge + subtotals.XUnitFreight);
                XNetUnit = string.Format(Prc9Format, subtotals.XNetUnit);
                XUnitTot = string.Format(Prc9Format, subtotals.XUnitPriceLessDiscPlusDeposit);

                var section = report.AddSection("R80");
                section.Add(FortyFiveProportionalUnders);

                var section2 = report.AddSection("R39", "R49", "R56", "R63", "R71", "R80");
                section2.PreventCollisionBetween(0, 1);
                section2.PreventCollisionBetween(1, 2);
                section2.PreventCollisionBetween(2, 3);
                section2.PreventCollisionBetween(3, 4);
                section2.PreventCollisionBetween(4, 5);

                // The type word is appended to the fixed text, so returns print "EXTENDED
                // SUB-TOTALS | RETURNS". Any other type leaves the text ending in "| ".
                var titleSuffix = "EXTENDED SUB-TOTALS | ";
                if (subTotalsType == SubtotalsType.Delivered)
                {
                    titleSuffix += "SOLD";
                }
                else if (subTotalsType == SubtotalsType.Free)
                {
                    titleSuffix += "FREE";
                }
                else if (subTotalsType == SubtotalsType.Returned)
                {
                    titleSuffix += "RETURNS";
                }

                // The DC layout has no delivery column, so the second cell is left blank and the
                // price values move one position to the right.
                if (DCFormatting)
                {
                    section2.Add(titleSuffix, "", XUnitPrice, XUnitDisc, XNetUnit, XUnitTot);
                    return;
                }

                section2.Add(titleSuffix, XUnitPrice, XUnitDisc, XDel, XNetUnit, XUnitTot);
            }
            /// <summary>
            /// Prints the title, then Cases, Kegs and Misc rows, each with its shipped quantity and
            /// extended amount. The "{0,11:#####0.00}" format pads to 11 characters, so 1234.5
            /// prints as "    1234.50". The deposit total appears only on the Kegs row, and only
            /// when showDeposits is true.
            /// </summary>
            private void CaseKegSubtotals(PrintReport report, Subtotals subtotal, string title, bool showDeposits)
            {
                var depositString = showDeposits ? "Total deposit" : string.Empty;
                var depositValueString = showDeposits ? string.Format(Prc9Format, subtotal.XUnitDeposit) : string.Empty;
                var gallons = string.Format("{0,9:#0.00}", subtotal.gallons);
                var liters = string.Format("{0,9:#0.000}", subtotal.liters);
                var CaseXUnitPriceString = string.Format("{0,11:#####0.00}", subtotal.CaseXUnitPriceLessDiscPlusDeposit);
                var KegXUnitPriceString = string.Format("{0,11:#####0.00}", subtotal.KegXUnitPriceLessDiscPlusDeposit);
                var MiscXUnitPriceString = string.Format("{0,11:#####0.00}", subtotal.MiscXUnitPriceLessDiscPlusDeposit);

                var section = report.AddSection("L1");
                section.Add();
                section.Add(title);
                section.Add();

                // Column 3 is always empty, so collisions are blocked only between the pairs of
                // columns that hold text.
                var section2 = report.AddSection("L1", "R11", "R23", "L24", "R69", "R80");
                section2.PreventCollisionBetween(0, 1);
                section2.PreventCollisionBetween(1, 2);
                section2.PreventCollisionBetween(4, 5);
                section2.Add("Cases", subtotal.CaseQtyShipped.ToString(), CaseXUnitPriceString, string.Empty, string.Empty, string.Empty);
                section2.Add("Kegs", subtotal.KegQtyShipped.ToString(), KegXUnitPriceString, string.Empty, depositString, depositValueString);
                // On Virginia wine/cider invoices the Misc row shows total liters to three
                // decimals; otherwise it shows gallons to two.
                if (this.IsVirginaWineCiderInvoice == true)
                {
                    section2.Add("Misc", subtotal.MiscQtyShipped.ToString(), MiscXUnitPriceString, string.Empty, "Total liters", liters);
                }
                else
                {
                    section2.Add("Misc", subtotal.MiscQtyShipped.ToString(), MiscXUnitPriceString, string.Empty, "Total gallons", gallons);
                }
                section2.Add();
                section2.Add();
                section2.Add();
            }


            /// <summary>
            /// Writes the rows for one order line into an eight-column section.
            /// </summary>
            private void LineWriter(PrintInfo pi, PrintReport.SectionLines w, OrderLine line)
            {
                // A line with ItemNid 0 has no item, so only its name is printed, in the first
                // column, and nothing else is written for it.
                if (line.ItemNid == 0)
                {
                    w.Add(line.ItemRecName, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    return;
                }

                string itm;
                string itm2;
                string itm3;

                // The DEL CHG column shows delivery charge and freight added together per unit.
                var unitFreight = line.UnitDeliveryCharge + line.UnitFreight;
                // Volume is the per-case figure times the shipped quantity: 2.5 gallons per case
                // times 4 cases prints 10.00.
                var litersString = string.Format("{0,9:#####0.000}", pi.GetLitersPerCase(line.ItemNid) * line.QtyShipped);
                var gallonsString = string.Format(Prc9Format, pi.GetGallonsPerCase(line.ItemNid) * line.QtyShipped);
                var unitPrice = string.Format(Prc9Format, line.UnitPrice);
                var unitDisc = string.Format(Prc9Format, line.UnitDisc);
                var unitFrt = string.Format(Prc9Format, unitFreight);

                // NET UNIT subtracts UnitDeposit from the combined per-unit figure. If that figure
                // is 19.50 and the deposit is 1.00, NET UNIT prints 18.50.
                var netUnitString = string.Format(Prc9Format, line.UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge - line.UnitDeposit);
                var unitTotal = string.Format(Prc9Format, line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                var embeddedUPC = pi.GetItemRetailUpc(line.ItemNid);
                var perUnitDeposit = line.UnitDeposit == 0 ? string.Empty : string.Format(Prc9Format, line.UnitDeposit);
                var perUnitDepositLabel = line.UnitDeposit == 0 ? string.Empty : "Dpst";
                // A date code prints only when the line has one and is also flagged close-dated in
                // market.
                var dateCode = line.DateCode.HasValue && line.IsCloseDatedInMarket ?
                                        string.Format("{0:MM/dd/yy}", line.DateCode) : string.Empty;

                // The description wraps at 30 characters minus the width of the column that
                // follows it: the price normally, or the volume string in the DC layout. A
                // 9-character price leaves 21 characters, and the name splits into up to three
                // pieces.
                var wrapWidth = 30 - unitPrice.Length;
                if (DCFormatting)
                {
                    wrapWidth = 30 - litersString.Length;
                }
                SplitRecName(line.ItemRecName, wrapWidth, out itm, out itm2, out itm3);

                var discountOnlyString = GetDiscountOnlyString(line);

                // A discount-only line prints just its discount text and the total. For a negative
                // quantity, the total's sign is flipped.
                if (!string.IsNullOrEmpty(discountOnlyString))
                {
                    var unitTotalX = line.QtyShipped < 0 ?
                                                   string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge) : unitTotal;
                    w.Add(string.Empty, string.Empty, discountOnlyString, string.Empty, string.Empty, string.Empty, string.Empty, unitTotalX);
                }
                else
                {
                    var qtyS = line.QtyShipped;
                    var unitTotalS = unitTotal;
                    var negativeQty = qtyS < 0;
                    // A return line (negative quantity) prints a positive quantity and total: a
                    // quantity of -3 with an extended amount of -45.00 prints 3 and 45.00.
                    if (negativeQty)
                    {
                        unitTotalS = string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                        qtyS = -line.QtyShipped;
                    }

                    if (DCFormatting == true)
                    {
                        var u = this.IsVirginaWineCiderInvoice == true ? litersString : gallonsString;
                        w.Add(line.ItemRecKey, qtyS.ToString(), itm, u, unitPrice, unitDisc, netUnitString, unitTotalS);
                    }
                    else
                    {
                        w.Add(line.ItemRecKey, qtyS.ToString(), itm, unitPrice, unitDisc, unitFrt, netUnitString, unitTotalS);
                    }

                    // Wrapped pieces of the name go on extra rows under the description column,
                    // only when they are not empty.
                    if (itm2 != "")
                    {
                        w.Add(string.Empty, string.Empty, itm2, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    }
                    if (itm3 != "")
                    {
                        w.Add(string.Empty, string.Empty, itm3, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    }

                    var hasUpc = !string.IsNullOrEmpty(embeddedUPC);
                    var hasDeposit = !string.IsNullOrEmpty(perUnitDeposit);
                    var hasDateCode = !string.IsNullOrEmpty(dateCode);
                    // The extra row puts the UPC in the description column and falls back to the
                    // date code when there is no UPC. When both exist, the date code gets its own
                    // row below. The deposit label and amount fill columns 5 and 6, so a line with
                    // only a deposit gets a row with an empty description.
                    if (hasUpc || hasDeposit || hasDateCode)
                    {
                        var upcOrDateCode = hasUpc ? embeddedUPC : dateCode;
                        var extraDateCode = hasUpc && hasDateCode ? dateCode : string.Empty;
                        w.Add(string.Empty, string.Empty, upcOrDateCode, string.Empty, string.Empty, perUnitDepositLabel, perUnitDeposit);
                        if (!string.IsNullOrEmpty(extraDateCode))
                        {
                            w.Add(string.Empty, string.Empty, extraDateCode);
                        }
                    }

                }

                // This check sits outside the if/else, so every negative-quantity line gets a
                // reason row, discount-only lines included.
                if (line.QtyShipped < 0)
                {
                    w.Add("Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid));
                }
            }

            /// <summary>
            /// Prints the footer as three-column rows: a left text column, a label and an
            /// 11-character amount.
            /// </summary>
            private void Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {

                // Review invoices show "REVIEW INVOICE", or "THIS IS NOT A FINAL INVOICE" when
                // dollars are hidden, and they leave the received-by name blank.
                var signatureCaption = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    signatureCaption = "THIS IS NOT A FINAL INVOICE";
                }

                var receivedBy = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;
                var totalSales = string.Format("{0,11:#####0.00}", o.XSoldTotalDollars);
                var totalReturns = string.Format("{0,11:#####0.00}", o.XReturnedTotalDollars);

                var section = report.AddSection(new[] { "L1", "R69", "R80" });
                section.Add(EightyProportionalUnders);

                section.Add();
                section.Add(signatureCaption, "Total sales", totalSales);
                section.Add(receivedBy, "Total credits", totalReturns);
                // Tax rows use the same 11-character amount format, so they line up with the
                // totals above.
                Spooler.PrintTaxBreakdown(section, pi, o, "{0,11:#####0.00}");

                // The customer discount row prints when either the percentage or the amount is not
                // zero.
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                {
                    var offInvoiceDiscPctString = string.Format("{0}% Customer discount", o.OffInvoiceDiscPct);
                    section.Add(string.Empty, offInvoiceDiscPctString, string.Format("{0,11:#####0.00}", o.DiscountAmt));
                }
                if (o.TotalAllFreightAndDeliveryCharges != 0)
                {
                    section.Add(string.Empty, "Delivery charge", string.Format("{0,11:#####0.00}", o.TotalAllFreightAndDeliveryCharges));
                }

                var totalChargedOrCreditedString = string.Format("{0,11:#####0.00}", o.TotalChargedOrCredited);
                // The currency-formatted copy of the total is printed inside the box; the padded
                // copy is printed in the amount column.
                var totalChargedOrCreditedString2 = string.Format("{0:C2}", o.TotalChargedOrCredited);

                section.Add();
                section.Add(string.Empty, "Invoice total", totalChargedOrCreditedString);


                // The box starts on row 4 when the received-by name is empty and on row 5
                // otherwise. Review invoices with dollars hidden show "DO NOT PAY" in the box in
                // place of the amount.
                var boxRow = string.IsNullOrEmpty(receivedBy) ? 4 : 5;
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    section.AddBox(boxRow, 8, 1, 40, "DO NOT PAY");
                }
                else
                {
                    section.AddBox(boxRow, 8, 1, 40, totalChargedOrCreditedString2);
                }

                var termsList = new List<string>();
                // The payment rows print when there are recorded payments or the order is EFT.
                // Recorded payments take precedence, so an EFT order that has payments goes
                // through the first branch.
                if (p != null && p.Count > 0 || o.IsEft)
                {
                    if (p != null && p.Count > 0)
                    {
                        decimal paymentsTotalAmt = 0;
                        // Each payment adds to the total and becomes a breakdown line, with its
                        // number appended when present: a check numbered 1042 for 50 prints "Check
                        // #1042  $50.00". Credit-invoice payments read their number from
                        // CheckNumber.
                        foreach (var mp in p)
                        {
                            paymentsTotalAmt += mp.PaymentAmount;
                            var paymentLine = "";
                            switch (mp.PaymentType)
                            {
                                case ePaymentType.Check:
                                    var checkLabel = string.IsNullOrEmpty(mp.CheckNumber) ? "Check" : ("Check #" + mp.CheckNumber);
                                    paymentLine = checkLabel + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Voucher:
                                    var voucherLabel = string.IsNullOrEmpty(mp.VoucherNumber) ? "Voucher" : ("Voucher #" + mp.VoucherNumber);
                                    paymentLine = voucherLabel + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Cash:
                                    var cashLabel = string.IsNullOrEmpty(mp.ReceiptNumber) ? "Cash" : ("Cash receipt #" + mp.ReceiptNumber);
                                    paymentLine = cashLabel + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.EFT:
                                    var eftLabel = string.IsNullOrEmpty(mp.ReceiptNumber) ? "EFT" : ("EFT receipt #" + mp.ReceiptNumber);
                                    paymentLine = eftLabel + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Coupon:
                                    var couponLabel = string.IsNullOrEmpty(mp.CouponNumber) ? "Coupon" : ("Coupon #" + mp.CouponNumber);
                                    paymentLine = couponLabel + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditCard:
                                    {
                                        paymentLine = "Credit card  " + mp.PaymentAmount.ToString("C");
                                        break;
                                    }
                                case ePaymentType.CreditInvoice:
                                    {
                                        paymentLine = "Credit invoice #" + mp.CheckNumber + "  " + mp.PaymentAmount.ToString("C");
                                        break;
                                    }
                                default:
                                    {
                                        paymentLine = "Unknown payment type  " + mp.PaymentAmount.ToString("C");
                                        break;
                                    }
                            }
                            if (!string.IsNullOrEmpty(paymentLine))
                            {
                                termsList.Add(paymentLine);
                            }
                        }
                        // Payments print negated so they read as deductions from the total.
                        var paymentAmountString = string.Format("{0,11:#####0.00}", -paymentsTotalAmt);
                        section.Add(string.Empty, "Payment", paymentAmountString);
                        if (o.EarlyPayDiscountAmt != 0)
                        {
                            var earlyPayDiscountAmtString = string.Format("{0,11:#####0.00}", -o.EarlyPayDiscountAmt);
                            section.Add(string.Empty, "Less term discount", earlyPayDiscountAmtString);
                        }

                        // The balance is the receivable left after the early-pay discount, minus
                        // payments. With 100 remaining and 120 paid, it prints -20.00 under the
                        // label "Credit".
                        var balance = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - paymentsTotalAmt;
                        var overpaid = balance < 0;
                        var due = overpaid ? "Credit" : "Due";
                        var balanceString = string.Format("{0,11:#####0.00}", balance);
                        section.Add(string.Empty, due, balanceString);
                    }
                    else if (o.IsEft)
                    {
                        // An EFT order with no recorded payments shows the whole invoice total as
                        // paid and a due amount of 0.00. The label reads "CC Payment" when the
                        // payment terms process a card on file, and "EFT Payment" otherwise.
                        var rec = pi.GetPaymentTermsRecord(o.PaymentTermsNid);
                        if (rec.PaymentProcessing == ePaymentProcessing.CreditCardOnFile)
                        {
                            var paymentAmountString = string.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited);
                            section.Add(string.Empty, "CC Payment", paymentAmountString);
                        }
                        else
                        {
                            var paymentAmountString = string.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited);
                            section.Add(string.Empty, "EFT Payment", paymentAmountString);
                        }
                        var balance = 0M;
                        var balanceString = string.Format("{0,11:#####0.00}", balance);
                        section.Add(string.Empty, "Due", balanceString);
                    }
                }

                // Total savings add the order-level discount amount to the summed line discounts.
                var totalDiscount = o.DiscountAmt + o.XUnitDisc;
                if (totalDiscount != 0)
                {
                    section.Add(string.Empty, "Total discount savings", string.Format("{0,11:#####0.00}", totalDiscount));
                }

                // Rows after this point are placed below the box, so the box does not overlap
                // later text.
                section.EnsureNextLineIsBelowLastBox();

                // Payment breakdown lines gathered in the payment loop are printed indented by
                // five spaces.
                if (termsList.Count > 0)
                {
                    section.Add();
                    section.Add("Payment breakdown", string.Empty, string.Empty);
                    foreach (var s in termsList)
                    {
                        section.Add("     " + s, string.Empty, string.Empty);
                    }
                }

                // The prior balance prints with the date of the last full sync when it is not
                // zero; the past-due row prints only for a positive amount.
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    var arBalance = pi.GetARBalance(o.ToCusNid);
                    var pastDueAmount = pi.GetPastDueAmount(o.ToCusNid);
                    section.Add();
                    if (arBalance != 0)
                    {
                        section.Add("*** Prior account balance: " + string.Format("{0:C2}", arBalance) + " as of " + string.Format("{0:MM/dd/yyyy}", pi.TimeOfLastFullSync), string.Empty, string.Empty);
                    }
                    if (pastDueAmount > 0)
                    {
                        section.Add("*** Past due: " + string.Format("{0:C2}", pastDueAmount), string.Empty, string.Empty);
                    }
                }

                // The early-pay amount is the invoice total minus the possible discount: a total
                // of 500 with a possible discount of 10 prints "Pay only $490.00".
                if (o.EarlyPayDiscountAmtPossible > 0)
                {
                    var ifPaidByThisDate = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
                    section.Add();
                    section.Add();
                    section.Add("*** TERM DISCOUNT AVAILABLE ***", string.Empty, string.Empty);
                    section.Add("Pay only " + string.Format("{0:C2}", ifPaidByThisDate) + " on or before " + string.Format("{0:MM/dd/yy}", o.EarlyPayByDate), string.Empty, string.Empty);
                    section.Add("For additional savings of " + string.Format("{0:C2}", o.EarlyPayDiscountAmtPossible), string.Empty, string.Empty);
                }

                if (pi.GetCusIDORFlag(o.ToCusNid) == true)
                {
                    PrintIDOR(pi,o, report);
                }

                // Discrepancies print only for these two order types, only when at least one
                // exists, and only when the setting allows it.
                if (o.OrderType == eOrderType.ApToDeliver || o.OrderType == eOrderType.ToDeliverAndDeduct)
                {
                    List<Discrepency> deliveryDisc, returnDisc;
                    Spooler.CollectDeliveryAndReturnDiscrepencies(o, out deliveryDisc, out returnDisc);
                    if (returnDisc.Count != 0 || deliveryDisc.Count != 0)
                    {
                        if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                        {
                            Spooler.SpoolInvoiceFooterPrintDiscrepencies(pi, report, deliveryDisc, returnDisc);
                        }
                    }
                }

                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                {
                    Spooler.SpoolInvoiceFooterUPCCodes(pi, report, o);
                }

                Spooler.SpoolInvoiceFooterAds(pi, report);
            }

            partial class Subtotals
            {
                /// <summary>
                /// The lines picked by index, kept in index order. Count includes lines with
                /// ItemNid 0, which are printed but skipped in the sums.
                /// </summary>
                public readonly OrderLine[] OrderLines;

                public int Count => OrderLines.Length;
                public bool HasDeposits()
                {
                    return OrderLines.Any(x => x.XUnitDeposit != 0);
                }

                /// <summary>
                /// Gallons and liters leave out discount-only and service-ticket lines; every other
                /// sum includes them.
                /// </summary>
                public readonly decimal gallons;
                public readonly decimal liters;
                public readonly decimal XUnitPrice;
                public readonly decimal XUnitDisc;
                public readonly decimal XUnitDeposit;
                public readonly decimal XUnitPriceLessDiscPlusDeposit;
                public readonly decimal XUnitDeliveryCharge;
                public readonly decimal XUnitFreight;
                public readonly decimal XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge;
                public readonly decimal XNetUnit;

                public readonly decimal KegQtyShipped;
                public readonly decimal KegXUnitPriceLessDiscPlusDeposit;

                public readonly decimal CaseQtyShipped;
                public readonly decimal CaseXUnitPriceLessDiscPlusDeposit;

                public readonly decimal MiscQtyShipped;
                public readonly decimal MiscXUnitPriceLessDiscPlusDeposit;

                /// <summary>
                /// Lines with ItemNid 0 are kept in OrderLines but skipped in the sums. Each summed
                /// line lands in exactly one bucket, checked in the order keg, then case, then
                /// misc.
                /// </summary>
                public Subtotals(PrintInfo pi, Order o, IEnumerable<int> indexes, bool negate)
                {
                    this.OrderLines = indexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]).ToArray();

                    foreach (var line in this.OrderLines.Where(y => y.ItemNid != 0))
                    {
                        if (!line.IsDiscountOnlyLine && !line.IsUsedOnServiceTicket)
                        {
                            gallons += line.QtyShipped * pi.GetGallonsPerCase(line.ItemNid);
                            liters += line.QtyShipped * pi.GetLitersPerCase(line.ItemNid);
                        }
                        this.XUnitPrice += line.XUnitPrice;
                        this.XUnitDisc += line.XUnitDisc;
                        this.XUnitDeposit += line.XUnitDeposit;
                        this.XUnitPriceLessDiscPlusDeposit += line.XUnitPriceLessDiscPlusDeposit;
                        this.XUnitDeliveryCharge += line.XUnitDeliveryCharge;
                        this.XUnitFreight += line.XUnitFreight;
                        this.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge += line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge;

                        if (line.IsKegItemForInvoices)
                        {
                            this.KegQtyShipped += line.QtyShipped;
                            this.KegXUnitPriceLessDiscPlusDeposit += line.XUnitPriceLessDiscPlusDeposit;
                        }
                        else if (line.IsCaseItemForInvoices)
                        {
                            this.CaseQtyShipped += line.QtyShipped;
                            this.CaseXUnitPriceLessDiscPlusDeposit += line.XUnitPriceLessDiscPlusDeposit;
                        }
                        else
                        {
                            this.MiscQtyShipped += line.QtyShipped;
                            this.MiscXUnitPriceLessDiscPlusDeposit += line.XUnitPriceLessDiscPlusDeposit;
                        }
                    }

                    // XNetUnit is worked out before the negation and then negated along with the
                    // other sums: a combined total of 120 with deposits of 12 gives 108.
                    XNetUnit = XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge - XUnitDeposit;

                    // Negation flips every sum, so a returned set whose quantities total -6
                    // reports 6.
                    if (negate)
                    {
                        this.gallons = -this.gallons;
                        this.liters = -this.liters;
                        this.XUnitPrice = -this.XUnitPrice;
                        this.XUnitDisc = -this.XUnitDisc;
                        this.XUnitDeposit = -this.XUnitDeposit;
                        this.XUnitPriceLessDiscPlusDeposit = -this.XUnitPriceLessDiscPlusDeposit;
                        this.XUnitDeliveryCharge = -this.XUnitDeliveryCharge;
                        this.XUnitFreight = -this.XUnitFreight;
                        this.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge = -this.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge;
                        this.XNetUnit = -XNetUnit;

                        this.KegQtyShipped = -this.KegQtyShipped;
                        this.KegXUnitPriceLessDiscPlusDeposit = -this.KegXUnitPriceLessDiscPlusDeposit;

                        this.CaseQtyShipped = -this.CaseQtyShipped;
                        this.CaseXUnitPriceLessDiscPlusDeposit = -this.CaseXUnitPriceLessDiscPlusDeposit;

                        this.MiscQtyShipped = -this.MiscQtyShipped;
                        this.MiscXUnitPriceLessDiscPlusDeposit = -this.MiscXUnitPriceLessDiscPlusDeposit;
                    }
                }
            }
        }
    }
}
