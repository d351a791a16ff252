/*
 * Builds the closing parts of printed reports by appending sections of aligned columns to a
 * PrintReport, drawing on order, payment, inspection and transfer data. The invoice helpers write
 * one row set per order line, case/keg/misc subtotal blocks with an optional CRV container
 * summary, and a footer with sales, credits, taxes, discounts, a boxed total, payments with a due
 * or credit balance, then optional AR balance, term discount, discrepancy, UPC and ad blocks.
 * Every helper appends to the report passed in, so the order in which callers invoke them is the
 * order printed. A truck inspection becomes its own report with a category-grouped defect
 * checklist and word-wrapped comments. A categorizer groups transfer lines by item category and
 * keeps a sorted category list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;
using MobileDatabase;
using CommonTypes;
using Diag = System.Diagnostics.Debug;
using SystemDrawing = System.Drawing;
using MobileDatabase.Download;
using System.Windows.Forms;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        #region Invoice


        /// <summary>
        /// Simple container for convenience.
        /// </summary>
        private partial class ThermalInvoiceSingleLineNoUpc
        {
            /// <summary>
            /// Picks which totals and heading the subtotal helpers print. Subtotal handles
            /// Delivered, Free and Returned, and CaseKegSubtotals handles DeliveredAndFree and
            /// Returned; any other value matches no case in their switches.
            /// </summary>
            private enum SubtotalsType
            {
                DeliveredAndFree,
                Returned,
                Delivered,
                Free
            };

            /// <summary>
            /// Writes an underline row and then one extended subtotal row whose label depends on
            /// subTotalsType; the caller supplies all amounts already summed. For DeliveredAndFree
            /// no switch case matches, so only the underline is printed.
            /// </summary>
            private void Subtotal(PrintInfo pi, Order o, PrintReport report, decimal XUnitPrice, decimal XUnitDisc, decimal XUnitDeposit, decimal XUnitPriceLessDiscPlusDeposit, decimal XCRV, SubtotalsType subTotalsType)
            {
                string unitPrice = string.Format(Prc9Format, XUnitPrice);
                string unitDisc = string.Format(Prc9Format, XUnitDisc);
                // The deposit column combines unit deposit and CRV into one figure, matching the
                // per-line deposit column that LineWriter builds from UnitDeposit + UnitCRV.
                string unitDeposit = string.Format(Prc9Format, XUnitDeposit + XCRV);
                string xunitpricelessdiscplusdeposit = string.Format(Prc9Format, XUnitPriceLessDiscPlusDeposit);
                // A one-column section holding only the underline that separates the order lines
                // above from the subtotal row.
                PrintReport.SectionLines OIEbottom = report.AddSection("R80");
                OIEbottom.Add(FortyProportionalUnders);

                // Five column specs, so every Add on this section must pass exactly five values:
                // the label and then price, discount, deposit and net amounts.
                PrintReport.SectionLines subtotalSection = report.AddSection("R45", "R56", "R63", "R71", "R80");
                // Collision prevention is set for each adjacent column pair, so wide amounts in
                // one column do not run into the next.
                subtotalSection.PreventCollisionBetween(0, 1);
                subtotalSection.PreventCollisionBetween(1, 2);
                subtotalSection.PreventCollisionBetween(2, 3);
                subtotalSection.PreventCollisionBetween(3, 4);

                // The Free label is blanked to four spaces when the Illinois tax plugin is
                // installed or the database number equals this one value; the spaces keep the
                // label width.
                string labelTextFreeOrSold = (pi.IsIllinoisTaxPluginInstalled || pi.MiretoDatabaseNumber == "NH-1581-3041") ? "    " : "FREE";

                // Delivered, Free and Returned differ only in the label text; all three print the
                // same four formatted amounts.
                switch (subTotalsType)
                {
                    case SubtotalsType.Delivered:
                        subtotalSection.Add("EXTENDED SUB-TOTALS | SOLD", unitPrice, unitDisc, unitDeposit, (xunitpricelessdiscplusdeposit));
                        break;
                    case SubtotalsType.Free:
                        subtotalSection.Add(string.Format("EXTENDED SUB-TOTALS | {0}", labelTextFreeOrSold), unitPrice, unitDisc, unitDeposit, (xunitpricelessdiscplusdeposit));
                        break;
                    case SubtotalsType.Returned:
                        subtotalSection.Add("EXTENDED SUB-TOTALS | RETURNS", unitPrice, unitDisc, unitDeposit, (xunitpricelessdiscplusdeposit));
                        break;
                }
            }

            /// <summary>
            /// Spools totals for sold\returned cases\kegs, followed by a CRV container summary.
            /// </summary>
            private void CaseKegSubtotals(PrintInfo pi, Order o, PrintReport report,
                decimal gallons, Dictionary<int, decimal> XCRV, Dictionary<int, int> CRVUnits, SubtotalsType subtotalType)
            {
                // All six totals start at zero, so a subtotal type other than DeliveredAndFree or
                // Returned prints the Cases, Kegs and Misc rows with zero values and no heading.
                int casesQty = 0;
                decimal casesDollars = 0m;
                int kegsQty = 0;
                decimal kegsDollars = 0m;
                int otherQty = 0;
                decimal otherDollars = 0m;

                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        casesQty = o.XSoldCasesQty;
                        casesDollars = o.XSoldCasesDollars;
                        kegsQty = o.XSoldKegsQty;
                        kegsDollars = o.XSoldKegsDollars;
                        otherQty = o.XSoldOtherQty;
                        otherDollars = o.XSoldOtherDollars;
                        break;
                    case SubtotalsType.Returned:
                        casesQty = o.XReturnedCasesQty;
                        casesDollars = o.XReturnedCasesDollars;
                        kegsQty = o.XReturnedKegsQty;
                        kegsDollars = o.XReturnedKegsDollars;
                        otherQty = o.XReturnedOtherQty;
                        otherDollars = o.XReturnedOtherDollars;
                        break;
                }

                // Dollar amounts are right-aligned in 11 characters with two decimals, so 1234.5
                // becomes "    1234.50" and 0 becomes "       0.00".
                string xcases = string.Format("{0,11:#####0.00}", casesDollars);
                string xkegs = string.Format("{0,11:#####0.00}", kegsDollars);
                string xother = string.Format("{0,11:#####0.00}", otherDollars);
                // Gallons use a 9-character field, so 12.345 becomes "    12.35" after rounding to
                // two decimals.
                string gallonsstr = string.Format("{0,9:#0.00}", gallons);

                // A one-column section carries the DELIVERED or RETURNED heading between two blank
                // rows; for other types only the two blank rows appear.
                PrintReport.SectionLines contentReport = report.AddSection("L1");
                contentReport.Add();

                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        contentReport.Add("DELIVERED");
                        break;
                    case SubtotalsType.Returned:
                        contentReport.Add("RETURNED");
                        break;
                }

                contentReport.Add();

                // Six columns: label, quantity, dollars, an unused column and a label/value pair
                // used only on the Misc row for total gallons.
                PrintReport.SectionLines caseKegSection = report.AddSection("L1", "R11", "R23", "L24", "R69", "R80");
                caseKegSection.PreventCollisionBetween(0, 1);
                caseKegSection.PreventCollisionBetween(1, 2);
                // Collision checks cover only the columns that hold text (label/qty, qty/dollars
                // and gallons label/value); columns 2 to 4 are empty on most rows.
                caseKegSection.PreventCollisionBetween(4, 5);

                caseKegSection.Add("Cases", casesQty.ToString(), xcases, "", "", "");
                caseKegSection.Add("Kegs", kegsQty.ToString(), xkegs, "", "", "");
                caseKegSection.Add("Misc", otherQty.ToString(), xother, "", "Total gallons", gallonsstr);

                // Three blank rows separate the subtotal block from what follows, whether that is
                // the CRV summary or the next section.
                caseKegSection.Add();
                caseKegSection.Add();
                caseKegSection.Add();

                // The CRV summary is printed only when the California tax plugin is installed;
                // otherwise XCRV and CRVUnits are not read at all.
                if (pi.IsCaliforniaTaxPluginInstalled)
                {
                    caseKegSection.Add("*** CRV CONTAINER SUMMARY ***", "", "", "", "", "");

                    foreach (KeyValuePair<int, decimal> kvp in XCRV)
                    {
                        // Each XCRV entry maps a container type key to its CRV dollar amount; the
                        // container record supplies the printed name and the per-unit rate.
                        CrvContainerInfo info = pi.GetCrvContainerTypeRecord(kvp.Key);		//kvp.Key = CRVContainerTypeNid
                        string containerName = info.RecName;
                        // CRVUnits must contain every key present in XCRV, because the indexer
                        // throws KeyNotFoundException for a missing key.
                        int units = CRVUnits[kvp.Key];
                        decimal rate = info.TaxRate;
                        decimal dec = kvp.Value;
                        // The rate keeps at most two decimals, trimmed of trailing zeros: 0.05
                        // prints " @ 0.05" and 0.10 prints " @ 0.1".
                        string rateStr = string.Format(" @ {0,3:0.##}", rate);
                        // The amount is padded to 9 characters with two decimals, so 1.2 prints "
                        // =      1.20".
                        string decStr = string.Format(" = {0,9:###0.00}", dec);
                        // Each container produces two rows: its name on the first, then units,
                        // rate and amount in columns 1 to 3 on the second.
                        caseKegSection.Add(containerName, "", "", "", "", "");
                        caseKegSection.Add("", units.ToString(), rateStr, decStr, "", "");
                    }

                    caseKegSection.Add();
                    caseKegSection.Add();
                    caseKegSection.Add();
                }
            }

            /// <summary>
            /// Spools totals for sold\returned cases\kegs.
            /// </summary>
            private void CaseKegSubtotals(PrintInfo pi, Order o, PrintReport report, decimal gallons, SubtotalsType subtotalType)
            {
                // Same layout as the overload above but without the CRV container summary; both
                // bodies are duplicated, so a layout change in one must be made in the other.
                int casesQty = 0;
                decimal casesDollars = 0m;
                int kegsQty = 0;
                decimal kegsDollars = 0m;
                int otherQty = 0;
                decimal otherDollars = 0m;

                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        casesQty = o.XSoldCasesQty;
                        casesDollars = o.XSoldCasesDollars;
                        kegsQty = o.XSoldKegsQty;
                        kegsDollars = o.XSoldKegsDollars;
                        otherQty = o.XSoldOtherQty;
                        otherDollars = o.XSoldOtherDollars;
                        break;
                    case SubtotalsType.Returned:
                        casesQty = o.XReturnedCasesQty;
                        casesDollars = o.XReturnedCasesDollars;
                        kegsQty = o.XReturnedKegsQty;
                        kegsDollars = o.XReturnedKegsDollars;
                        otherQty = o.XReturnedOtherQty;
                        otherDollars = o.XReturnedOtherDollars;
                        break;
                }

                string xcases = string.Format("{0,11:#####0.00}", casesDollars);
                string xkegs = string.Format("{0,11:#####0.00}", kegsDollars);
                string xother = string.Format("{0,11:#####0.00}", otherDollars);
                string gallonsstr = string.Format("{0,9:#0.00}", gallons);

                PrintReport.SectionLines contentReport = report.AddSection("L1");
                contentReport.Add();

                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        contentReport.Add("DELIVERED");
                        break;
                    case SubtotalsType.Returned:
                        contentReport.Add("RETURNED");
                        break;
                }

                contentReport.Add();
                PrintReport.SectionLines caseKegSection = report.AddSection("L1", "R11", "R23", "L24", "R69", "R80");
                caseKegSection.PreventCollisionBetween(0, 1);
                caseKegSection.PreventCollisionBetween(1, 2);
                caseKegSection.PreventCollisionBetween(4, 5);

                caseKegSection.Add("Cases", casesQty.ToString(), xcases, "", "", "");
                caseKegSection.Add("Kegs", kegsQty.ToString(), xkegs, "", "", "");
                caseKegSection.Add("Misc", otherQty.ToString(), xother, "", "Total gallons", gallonsstr);

                caseKegSection.Add();
                caseKegSection.Add();
                caseKegSection.Add();
            }

            /// <summary>
            /// Writes the rows for one order line into a seven-column section: item key, quantity,
            /// name, unit price, discount, deposit with CRV, and extended amount. Text-only lines,
            /// discounted lines, returns and ordinary sales each take a different path.
            /// </summary>
            private void LineWriter(PrintInfo pi, PrintReport.SectionLines w, OrderLine line)
            {
                // A line with item key zero holds only text, so it is written as a single value
                // and none of the price columns are formatted.
                if (line.ItemNid == 0)
                {
                    w.Add(new[] { line.ItemRecName });
                    return;
                }

                string unitPrice = string.Format(Prc9Format, line.UnitPrice);
                string xunitPriceDisc = string.Format(Prc9Format, line.XUnitPriceLessDiscPlusDeposit);
                // The deposit column adds UnitCRV to UnitDeposit, so a 0.10 deposit and 0.05 CRV
                // print as one 0.15 figure.
                string unitDepWithCrv = string.Format(Prc9Format, line.UnitDeposit + line.UnitCRV);
                string unitDisc = string.Format(Prc9Format, line.UnitDisc);

                string recName;
                string lineComment;
                string lotNumberComment;
                // The record name is split with width 26 into the name for the row plus an
                // optional comment and an optional lot-number text, and each of these prints on
                // its own row when not empty.
                Spooler.SplitRecName(line.ItemRecName, 26, out recName, out lineComment, out lotNumberComment);

                // When this string is not empty the line is written as a discount row instead of
                // an item row.
                string discountInfo = GetDiscountOnlyString(line);

                // For returns the extended amount is negated, so a value of -12.00 prints as
                // 12.00; sales use the amount unchanged.
                string extPrice = (line.QtyShipped < 0) ? string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit) : xunitPriceDisc;

                // A discount row fills only the name and amount columns; it does not print the
                // item key, quantity, unit prices or the split comment and lot rows.
                if (!String.IsNullOrEmpty(discountInfo))
                {
                    w.Add(" ", " ", discountInfo, " ", " ", " ", extPrice);
                }
                else if (line.QtyShipped < 0)
                {
                    // A return prints positive figures: a QtyShipped of -3 prints as 3, and an
                    // extended amount of -12.00 as 12.00.
                    string itemPrice = string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit);
                    int qtyShipped = -line.QtyShipped;
                    w.Add(line.ItemRecKey, qtyShipped.ToString(), recName, unitPrice, unitDisc, unitDepWithCrv, itemPrice);

                    if (lineComment != "")
                    {
                        w.Add(" ", " ", lineComment, " ", " ", " ", " ");
                    }

                    if (lotNumberComment != "")
                    {
                        w.Add(" ", " ", lotNumberComment, " ", " ", " ", " ");
                    }
                }
                else
                {
                    // An ordinary sale prints quantity and extended amount as stored, followed by
                    // any comment and lot-number rows.
                    w.Add(line.ItemRecKey, line.QtyShipped.ToString(), recName, unitPrice, unitDisc, unitDepWithCrv, xunitPriceDisc);

                    if (lineComment != "")
                    {
                        w.Add(" ", " ", lineComment, " ", " ", " ", " ");
                    }

                    if (lotNumberComment != "")
                    {
                        w.Add(" ", " ", lotNumberComment, " ", " ", " ", " ");
                    }
                }

                // Every line with negative QtyShipped gets a return reason row, including discount
                // rows, looked up from the line's writeoff key.
                if (line.QtyShipped < 0)
                    w.Add("Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid));
            }

            /// <summary>
            /// Writes the invoice footer in a fixed order: totals with taxes and discounts, the
            /// boxed total, payments with the remaining due, discount savings, the payment
            /// breakdown, then optional AR, term discount, IDOR, AR summary, discrepancy and UPC
            /// blocks, with ads always last.
            /// </summary>
            private void Footer(PrintInfo pi, Order o, List<MobileDatabase.MobilePayment> p, PrintReport report)
            {
                string receivedBy;
                string receivedByName;
                // A review invoice replaces the signature label with a review marker and leaves
                // the signer's name blank.
                if (pi.IsReviewInvoice)
                {
                    receivedBy = "REVIEW INVOICE";
                    receivedByName = string.Empty;
                }
                else
                {
                    receivedBy = "Received by:";
                    receivedByName = o.ReceivedBy;
                }

                // For the review invoice, if dollars aren't to be displayed, overwrite "REVIEW INVOICE" with "THIS IS NOT A FINAL INVOICE".
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    receivedBy = "THIS IS NOT A FINAL INVOICE";
                }

                // Three columns: free text on the left, a label, and an amount ending at the right
                // edge.
                PrintReport.SectionLines bottom = report.AddSection("L1", "R69", "R80");
                bottom.Add(EightyProportionalUnders);

                bottom.Add();
                // The received-by label and name share rows with the sales and credit totals, so
                // the signature text sits beside the first figures.
                bottom.Add(receivedBy, "Total sales", String.Format("{0,11:#####0.00}", o.XSoldTotalDollars));
                bottom.Add(receivedByName, "Total credits", String.Format("{0,11:#####0.00}", o.XReturnedTotalDollars));

                // Tax rows go into the same section and use the same 11-character amount format so
                // they line up with the totals.
                PrintTaxBreakdown(bottom, pi, o, "{0,11:#####0.00}");

                string discountLabel;

                // The discount row appears when either the percent or the amount is nonzero; a 5
                // percent discount labels as "5% Customer discount", and a flat amount with zero
                // percent reads "0% Customer discount".
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                {
                    discountLabel = string.Format("{0}% Customer discount", o.OffInvoiceDiscPct);
                    bottom.Add("", discountLabel, string.Format("{0,11:#####0.00}", o.DiscountAmt));
                }
                if (o.TotalAllFreightAndDeliveryCharges != 0)
                {
                    bottom.Add("", "Delivery charge", string.Format("{0,11:#####0.00}", o.TotalAllFreightAndDeliveryCharges));
                }

                // The aligned column form right-pads to 11 characters, so 1500.5 becomes "
                // 1500.50".
                string orderTotalString = string.Format("{0,11:#####0.00}", o.TotalChargedOrCredited);
                // Currency formatting of the total is used only as the boxed figure. The aligned
                // column uses orderTotalString.
                string orderTotalDollarString = string.Format("{0:C2}", o.TotalChargedOrCredited);

                bottom.Add();
                bottom.Add("", "Invoice total", orderTotalString);

                int boxy1;
                int boxy2;

                // In review mode without dollars the box shows DO NOT PAY instead of the total.
                // The first box argument is 4 when there is no received-by name and 5 otherwise.
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    boxy1 = string.IsNullOrEmpty(receivedByName) ? 4 : 5;
                    bottom.AddBox(boxy1, 8, 1, 40, "DO NOT PAY");
                }
                else
                {
                    boxy2 = string.IsNullOrEmpty(receivedByName) ? 4 : 5;
                    bottom.AddBox(boxy2, 8, 1, 40, orderTotalDollarString);
                }

                #region Payment specifics

                // Payment descriptions are collected here but printed later, after the section has
                // moved below the box.
                List<string> lines = new List<string>();
                // The payment block runs when payments exist or the order is EFT; when payments
                // exist they are used even if the order is also EFT.
                if ((p != null && p.Count > 0) || o.IsEft)
                {
                    #region Payment
                    if (p != null && p.Count > 0)
                    {
                        decimal totalPayment = 0m;
                        // Payments are summed while each one is turned into a text line; the
                        // number shown depends on the type, and amounts use the current culture's
                        // currency format.
                        foreach (MobileDatabase.MobilePayment mp in p)
                        {
                            totalPayment += mp.PaymentAmount;
                            string payment = "";
                            switch (mp.PaymentType)
                            {
                                case ePaymentType.Check:
                                    payment = String.Concat(String.IsNullOrEmpty(mp.CheckNumber) ? "Check" : "Check #" + mp.CheckNumber, "  ", mp.PaymentAmount.ToString("C"));
                                    break;
                                case ePaymentType.Voucher:
                                    payment = String.Concat(String.IsNullOrEmpty(mp.VoucherNumber) ? "Voucher" : "Voucher #" + mp.VoucherNumber, "  ", mp.PaymentAmount.ToString("C"));
                                    break;
                                case ePaymentType.Cash:
                                    payment = String.Concat(String.IsNullOrEmpty(mp.ReceiptNumber) ? "Cash" : "Cash receipt #" + mp.ReceiptNumber, "  ", mp.PaymentAmount.ToString("C"));
                                    break;
                                case ePaymentType.EFT:
                                    payment = String.Concat(String.IsNullOrEmpty(mp.ReceiptNumber) ? "EFT" : "EFT receipt #" + mp.ReceiptNumber, "  ", mp.PaymentAmount.ToString("C"));
                                    break;
                                case ePaymentType.Coupon:
                                    payment = String.Concat(String.IsNullOrEmpty(mp.CouponNumber) ? "Coupon" : "Coupon #" + mp.CouponNumber, "  ", mp.PaymentAmount.ToString("C"));
                                    break;
                                case ePaymentType.CreditCard:
                                    payment = String.Concat("Credit card  ", mp.PaymentAmount.ToString("C"));
                                    break;
                                case ePaymentType.CreditInvoice:
                                    // Credit invoice payments print the CheckNumber field as the
                                    // invoice number.
                                    payment = String.Concat("Credit invoice #", mp.CheckNumber, "  ", mp.PaymentAmount.ToString("C"));
                                    break;
                                default:
                                    payment = String.Concat("Unknown payment type  ", mp.PaymentAmount.ToString("C"));
                                    break;
                            }
                            if (!String.IsNullOrEmpty(payment))
                            {
                                lines.Add(payment);
                            }
                        }
                        // The total payment prints negated, so payments of 60.00 show as -60.00
                        // under the invoice total.
                        bottom.Add("", "Payment", String.Format("{0,11:#####0.00}", -totalPayment));
                        if (o.EarlyPayDiscountAmt != 0)
                        {
                            bottom.Add("", "Less term discount", String.Format("{0,11:#####0.00}", -o.EarlyPayDiscountAmt));
                        }
                        // The remaining amount is the receivable after early-pay discount less
                        // payments: 100.00 remaining with 60.00 paid gives 40.00 Due, and with
                        // 120.00 paid gives -20.00 labelled Credit.
                        decimal due = o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - totalPayment;
                        string dueCreditStr = due < 0 ? "Credit" : "Due";
                        // Charge terms with a positive balance and a due date print the date in
                        // the label instead of Due.
                        if (pi.GetPaymentTermsRecord(o.PaymentTermsNid).IsCharge && due > 0 && o.DueDate.HasValue)
                            bottom.Add("", String.Format("Due by {0:d}: ", o.DueDate), String.Format("{0,11:#####0.00}", due));
                        else
                            bottom.Add("", dueCreditStr, String.Format("{0,11:#####0.00}", due));
                    }
                    else
                    {
                        // EFT without recorded payments treats the whole total as paid, labelled
                        // CC for VisaAmex processing and EFT otherwise, and prints zero due.
                        if (pi.GetPaymentTermsRecord(o.PaymentTermsNid).PaymentProcessing == sollevik.PricingLogic.ePaymentProcessing.VisaAmex)
                            bottom.Add("", "CC Payment", String.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited));
                        else
                            bottom.Add("", "EFT Payment", String.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited));

                        decimal due = 0m;
                        bottom.Add("", "Due", String.Format("{0,11:#####0.00}", due));
                    }

                    #endregion
                }

                // Savings combine the order-level discount amount and the sum of unit discounts;
                // the row is skipped when they add up to zero.
                decimal totalUnitDisc = o.DiscountAmt + o.XUnitDisc;
                if (totalUnitDisc != 0)
                    bottom.Add("", "Total discount savings", string.Format("{0,11:#####0.00}", totalUnitDisc));

                // Moves the output below the boxed total so the breakdown and later rows start
                // under it.
                bottom.EnsureNextLineIsBelowLastBox();

                // The breakdown lists each payment line indented by five spaces beneath a heading,
                // only when at least one payment was described.
                if (lines.Count > 0)
                {
                    bottom.Add();

                    bottom.Add("Payment breakdown", "", "");
                    foreach (string s in lines)
                    {
                        bottom.Add("     " + s, "", "");
                    }
                }

                #endregion

                #region AR balance, prompt pay, IDOR, AR summary
                {
                    // When enabled, the prior balance prints only when nonzero, dated by the last
                    // full sync, and the past-due line only when positive.
                    if (pi.PrintARBalanceOnHandheldInvoices)
                    {
                        decimal arBalance = pi.GetARBalance(o.ToCusNid);
                        decimal pastDue = pi.GetPastDueAmount(o.ToCusNid);

                        bottom.Add();
                        if (arBalance != 0)
                        {
                            bottom.Add(string.Format("*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}", arBalance, pi.TimeOfLastFullSync), "", "");
                        }
                        if (pastDue > 0)
                        {
                            bottom.Add(string.Format("*** Past due: {0:C2}", pastDue), "", "");
                        }
                    }

                    // Term discount text shows the total less the possible discount: a 500.00
                    // total with 10.00 possible prints "Pay only $490.00", in the culture's
                    // currency format.
                    if (o.EarlyPayDiscountAmtPossible > 0)
                    {
                        decimal discountedTotal = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
                        bottom.Add();
                        bottom.Add();
                        bottom.Add("*** TERM DISCOUNT AVAILABLE ***", "", "");
                        bottom.Add(string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", discountedTotal, o.EarlyPayByDate), "", "");
                        bottom.Add(string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), "", "");
                    }

                    // IDOR and AR summary receive the whole report rather than this section, so
                    // they add their own sections after it.
                    if (pi.GetCusIDORFlag(o.ToCusNid))
                        Spooler.PrintIDOR(pi, o, report);

                    if (pi.IsAllied)
                        Spooler.PrintARSummary(pi, o, report);
                }

                #endregion

                #region Delivery and Return Discrepencies
                {
                    // Discrepancies apply only to deliveries of downloaded orders and to returns;
                    // both lists are collected before the print flag is checked, and printing
                    // needs the flag set and at least one nonempty list.
                    if (o.OrderType == eOrderType.DeliveryOfDownloadedOrder || o.OrderType == eOrderType.Return)
                    {
                        List<Discrepency> deliveryDiscrepancyLines, returnDiscrepancyLines;
                        CollectDeliveryAndReturnDiscrepencies(o, out deliveryDiscrepancyLines, out returnDiscrepancyLines);

                        if (returnDiscrepancyLines.Count != 0 || deliveryDiscrepancyLines.Count != 0)
                        {
                            if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                                Spooler.SpoolInvoiceFooterPrintDiscrepencies(pi, report, deliveryDiscrepancyLines, returnDiscrepancyLines);
                        }
                    }
                }
                #endregion

                #region UPC codes
                {
                    // The barcode setting is looked up per customer, so the UPC block depends on
                    // the order's ship-to customer.
                    if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                        Spooler.SpoolInvoiceFooterUPCCodes(pi, report, o);
                }
                #endregion

                Spooler.SpoolInvoiceFooterAds(pi, report);
            }
        }

        #endregion

        #region Thermal truck inspection

        /// <summary>
        /// Simple container for convenience.
        /// </summary>
        private class ThermalTruckInspection
        {
            /// <summary>
            /// Builds a complete truck inspection report: company header, inspection details, a
            /// defect checklist grouped by category, wrapped comments and a signature label. It
            /// returns a request flagged to print the signature.
            /// </summary>
            public PrintRequest Generate(MobileCache mobileCache, PrintInfo pi, MobileDatabase.Upload.TruckInspection ti)
            {
                PrintReport report = new PrintReport(PrintReportType.TruckInspection);
                Spooler.SpoolInvoiceHeaderLines(pi, report, pi.CompanyNid);

                PrintReport.SectionLines header = report.AddSection("C40");

                header.Add(EightyProportionalUnders);
                header.Add(string.Format("Truck Inspection {0}", ti.TIInspectionNid));
                header.Add(EightyProportionalDashes);

                PrintReport.SectionLines ticonfigReportbottom = report.AddSection("R35", "L36");
                // A time of exactly midnight is treated as date only and prints month/day/year;
                // any other time adds hours, minutes and the AM/PM marker.
                ticonfigReportbottom.Add("Inspection Date:", string.Format(ti.InspectionTime.TimeOfDay.TotalMilliseconds == 0 ? "{0:MM/dd/yyyy}" : "{0:MM/dd/yyyy hh:mmtt}", ti.InspectionTime));
                ticonfigReportbottom.Add("Printed Date:", System.DateTime.Now.ToString("MM/dd/yyyy hh:mmtt"));

                string truckRecName = pi.GetTruckRecName(ti.TruckNid);
                ticonfigReportbottom.Add("Truck:", truckRecName);

                ticonfigReportbottom.Add("Truck #:", ti.TruckNumber);
                ticonfigReportbottom.Add("Trailer #:", ti.TrailerNumber);
                ticonfigReportbottom.Add("Odometer Reading:", ti.OdometerReading.ToString());
                ticonfigReportbottom.Add("Temperature Reading:", ti.TemperatureReading.ToString());

                string inspectorEmpRecName;
                // Inspector key zero prints a placeholder name instead of looking up an employee.
                if (ti.InspectorEmpNid == 0)
                    inspectorEmpRecName = "[Inactive employee]";
                else
                    inspectorEmpRecName = pi.GetEmpRecName(ti.InspectorEmpNid);

                string driverOrMechanic;
                if (ti.IsDriverInsp)
                    driverOrMechanic = inspectorEmpRecName + "  (Driver)";
                else
                    driverOrMechanic = inspectorEmpRecName + "  (Mechanic)";

                ticonfigReportbottom.Add("Completed By:", driverOrMechanic);
                ticonfigReportbottom.Add("Condition:", ti.TruckCondition);

                PrintReport.SectionLines ticonfigReport = report.AddSection("C40");
                ticonfigReport.Add(EightyProportionalDashes);
                ticonfigReport.Add("Defect Checklist:");
                ticonfigReport.Add(EightyProportionalDashes);

                PrintReport.SectionLines tichecklistReport = report.AddSection("R50", "L51");

                // For each category, all items are scanned and those whose category key matches
                // are printed, so category order and item order follow the downloaded lists.
                foreach (MobileDatabase.Download.TICategory category in mobileCache.MobileDownload.AllTICategorys)
                {
                    tichecklistReport.Add();
                    tichecklistReport.Add(category.RecName.ToUpper());
                    foreach (TIItem item in mobileCache.MobileDownload.AllTIItems)
                    {
                        if (item.TICategoryNid == category.RecNid)
                        {
                            string itemRecName = item.RecName.ToString();
                            // An inspection marked as having no defects prints OK for every item
                            // without checking individual defects.
                            if (ti.HasNoDefects)
                                tichecklistReport.Add(itemRecName, "OK");
                            else
                                if (ti.HasDefect(item.RecNid))
                                tichecklistReport.Add(itemRecName, "Defect");
                            else
                                tichecklistReport.Add(itemRecName, "OK");
                        }
                    }
                }

                PrintReport.SectionLines commentHeader = report.AddSection("C40");
                commentHeader.Add();
                commentHeader.Add(EightyProportionalDashes);
                commentHeader.Add();

                PrintReport.SectionLines commentSection = report.AddSection("R20", "L21");
                // Comments are wrapped at 45 characters; only the first wrapped line gets the
                // Comments label.
                List<string> commentLines = SplitComment(ti.Comment, 45);
                int lineNum = 0;
                foreach (string s in commentLines)
                {
                    if (lineNum == 0)
                        commentSection.Add("Comments:", s);
                    else
                        commentSection.Add("", s);
                    lineNum++; // we don't want to reset line number
                }

                PrintReport.SectionLines footer = report.AddSection("C40");
                footer.Add();
                footer.Add(EightyProportionalDashes);
                footer.Add();

                PrintReport.SectionLines signitureBlock = report.AddSection("R20", "L21");
                signitureBlock.Add("Driver signature:");

                // The request carries the inspection and asks for the signature, which the report
                // itself only labels.
                return new PrintRequest(pi, report) { PrintTruckInspectionSignature = true, TruckInspection = ti };
            }

            /// <summary>
            /// Wraps text into lines of at most lineLength characters at spaces, splitting words
            /// that are longer than a line. Comment must not be null, since its Length is read
            /// first.
            /// </summary>
            public static List<string> SplitComment(string comment, int lineLength)
            {
                List<string> lines = new List<string>();
                string currentString = "";
                // Text no longer than lineLength, including an empty string, is returned as one
                // line unchanged, with its spaces kept.
                if (comment.Length > lineLength)
                {
                    // Empty entries from repeated spaces are dropped, so runs of spaces collapse
                    // to one in the wrapped output.
                    string[] words = comment.Split(' ');

                    List<string> wordsList = new List<string>();
                    foreach (string word in words)
                    {
                        if (!string.IsNullOrEmpty(word))
                            wordsList.Add(word);
                    }

                    for (int i = 0; i < wordsList.Count; i++)
                    {
                        // An oversized word is replaced by a part that fills the current line and
                        // the rest, which is handled on the next pass: with lineLength 10 and an
                        // empty line, "abcdefghijklmno" becomes "abcdefghij" then "klmno".
                        if (wordsList[i].Length > lineLength)
                        {
                            string longWord = wordsList[i];
                            string firstPart = longWord.Substring(0, lineLength - currentString.Length);
                            string secondPart = longWord.Substring(lineLength - currentString.Length);

                            wordsList.Insert(i + 1, firstPart);
                            wordsList.Insert(i + 2, secondPart);
                            wordsList.RemoveAt(i);
                        }
                        // With lineLength 10, "alpha" gives "alpha ", then "beta" makes exactly 10
                        // characters, so "alpha beta" is emitted without a trailing space and the
                        // line restarts empty.
                        if ((currentString + wordsList[i]).Length < lineLength)
                        {
                            currentString = currentString + wordsList[i] + " ";

                        }
                        else if ((currentString + wordsList[i]).Length == lineLength)
                        {
                            currentString += wordsList[i];
                            lines.Add(currentString);
                            currentString = "";
                        }
                        else
                        {
                            // A word that would overflow closes the current line, keeping its
                            // trailing space, and starts the next line.
                            lines.Add(currentString);
                            currentString = wordsList[i] + " ";
                        }

                        // The last word flushes any pending text, so "alpha beta gamma" at width
                        // 10 yields "alpha beta" and "gamma ".
                        if (i == wordsList.Count - 1 && !string.IsNullOrEmpty(currentString))
                        {
                            lines.Add(currentString);
                            currentString = "";
                        }
                    }
                }
                else
                {
                    lines.Add(comment);
                }
                return lines;
            }
        }

        /// <summary>
        /// Groups the lines of one item transfer by item category for printing, keeping a sorted
        /// list of the categories that occur.
        /// </summary>
        internal class ItemCategorizer
        {
            public List<string> Categories { get; set; }
            public Dictionary<string, List<PickData>> ItemsByCategory { get; set; }

            internal void AccumulateCategories(PrintInfo pi, sollevik.PricingLogic.ItemTransfer t)
            {
                // Both collections are replaced on every call, so results from an earlier transfer
                // are discarded.
                Categories = new List<string>();
                ItemsByCategory = new Dictionary<string, List<PickData>>();
                foreach (sollevik.PricingLogic.ItemTransferLine l in t.Lines)
                {
                    ItemPrintInfo iinfo = pi.GetItemPrintInfo(l.ItemNid);
                    List<PickData> temp;
                    // Gets or creates the list for this category; lines keep their transfer order
                    // within each category, and a null category would make the dictionary throw.
                    if (!ItemsByCategory.TryGetValue(iinfo.ItemCategory, out temp))
                    {
                        temp = new List<PickData>();
                        ItemsByCategory[iinfo.ItemCategory] = temp;
                    }

                    int qty = 0;

                    // The printed quantity depends on the ticket type: writeoff and repack
                    // quantities for those tickets, shipped quantity for all others.
                    switch (t.TransferTicketType)
                    {
                        case ItemTransfer.eTransferTicketType.Writeoffs:
                            qty = l.QtyWriteoff;
                            break;
                        case ItemTransfer.eTransferTicketType.Repacks:
                            qty = l.QtyRepacked;
                            break;
                        default:
                            qty = l.QtyShipped;
                            break;
                    }

                    PickData item = new PickData(pi)
                    {
                        Qty = qty,
                        ItemCategory = iinfo.ItemCategory,
                        ItemNid = iinfo.ItemNid,
                        RecKey = iinfo.RecKey,
                        RecName = iinfo.RecName,
                        PackName = iinfo.PackName,
                        AutoPutaway = l.AutoPutaway
                    };

                    temp.Add(item);
                }

                // Categories are the distinct keys sorted with the default string comparer, so the
                // print order does not depend on the order of the transfer lines.
                Categories.AddRange(ItemsByCategory.Keys);
                Categories.Sort();
            }
        }

        #endregion
    }
}
