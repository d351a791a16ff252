/*
 * Prints the lower parts of thermal invoices: extended subtotal rows, delivered and returned case
 * subtotals, one item line at a time, and the footer with totals, payments, balance, savings and
 * notices, plus the header of a second default layout. Each method opens sections on a PrintReport
 * by listing column specs, then adds rows of cells to the returned SectionLines. Amounts come from
 * the Order, its OrderLines and PrintInfo lookups, and are formatted with the shared formatString
 * and Prc9Format patterns. ThermalInvoiceDefaultFormat2.Generate runs the company header lines,
 * its own header, body and footer in that order.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

using Zebra;

using sollevik.PricingLogic;
using MobileDatabase;
#endregion

namespace MobilePrinting
{
    /// <summary>
    /// Summary description for Spooler.
    /// </summary>
    public static partial class Spooler
    {
        #region Invoice Formats

        private partial class ThermalInvoiceTwoLineUPCByPack
        {
            /// <summary>
            /// Writes one labelled row of extended totals under an underline. Only Delivered, Free
            /// and Returned add that row; a DeliveredAndFree call leaves just the underline and an
            /// empty five-column section.
            /// </summary>
            private void Subtotal(PrintInfo pi, Order o, PrintReport report,
                decimal XUnitPrice, decimal XUnitDisc,
                decimal XUnitDeposit, decimal XUnitDeliveryCharge, decimal XUnitFreight,
                decimal XNetUnit,
                decimal XUnitPriceLessDiscPlusDeposit,
                SubtotalsType subTotalsType)
            {

                string lXUnitPrice = String.Format(formatString, XUnitPrice);
                string lXUnitDisc = String.Format(formatString, XUnitDisc);
                string lXNetUnit = String.Format(formatString, XNetUnit);
                // The last column adds delivery charge and freight to the
                // price-less-discount-plus-deposit total. For example, 10.00 + 0.50 + 0.25 prints
                // 10.75.
                string lXUnitPriceLessDiscPlusDepositAdjustedForDeliveryCharge = String.Format(formatString, XUnitPriceLessDiscPlusDeposit + XUnitDeliveryCharge + XUnitFreight);

                PrintReport.SectionLines w;

                w = report.AddSection("R80");
                w.Add(FortyFiveProportionalUnders);

                // Five columns, with PreventCollisionBetween applied to each adjacent pair, 0-1
                // through 3-4.
                w = report.AddSection("R39", "R50", "R59", "R70", "R80");
                w.PreventCollisionBetween(0, 1);
                w.PreventCollisionBetween(1, 2);
                w.PreventCollisionBetween(2, 3);
                w.PreventCollisionBetween(3, 4);

                switch (subTotalsType)
                {
                    case SubtotalsType.Delivered:
                        w.Add("EXTENDED SUB-TOTALS | SOLD", lXUnitPrice, lXUnitDisc, lXNetUnit, lXUnitPriceLessDiscPlusDepositAdjustedForDeliveryCharge);
                        break;
                    case SubtotalsType.Free:
                        w.Add("EXTENDED SUB-TOTALS | FREE", lXUnitPrice, lXUnitDisc, lXNetUnit, lXUnitPriceLessDiscPlusDepositAdjustedForDeliveryCharge);
                        break;
                    case SubtotalsType.Returned:
                        w.Add("EXTENDED SUB-TOTALS | RETURNS", lXUnitPrice, lXUnitDisc, lXNetUnit, lXUnitPriceLessDiscPlusDepositAdjustedForDeliveryCharge);
                        break;
                }
            }

            /// <summary>
            /// CaseSubtotals handles DeliveredAndFree and Returned, while Subtotal handles
            /// Delivered, Free and Returned.
            /// </summary>
            private enum SubtotalsType { DeliveredAndFree, Returned, Delivered, Free };

            /// <summary>
            /// Prints a small table of case and misc quantities, dollars and deposits for either
            /// sold or returned goods, with total gallons beside the misc row.
            /// </summary>
            private void CaseSubtotals(PrintInfo pi, Order o, PrintReport report, decimal gallons, decimal xDeposits, SubtotalsType subtotalType)
            {
                int xCaseQty = 0;
                decimal xCaseDollars = 0;
                decimal xCaseDeposit = 0;
                int xOtherQty = 0;
                decimal xOtherDollars = 0;
                decimal xOtherDeposit = 0;

                pi.RollAdditionalFeesIntoPrice(o.ToCusNid);

                // Dollars are taken net of deposit so the Price and Deposit columns don't count
                // deposit twice. For example, sold case dollars of 120.00 with 6.00 deposit print
                // 114.00 and 6.00. Any other subtotalType leaves every figure at zero.
                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        xCaseQty = o.XSoldCasesQty;
                        xCaseDollars = o.XSoldCasesDollars - o.XSoldCasesDeposit;
                        xCaseDeposit = o.XSoldCasesDeposit;
                        xOtherQty = o.XSoldOtherQty;
                        xOtherDollars = o.XSoldOtherDollars - o.XSoldOtherDeposit;
                        xOtherDeposit = o.XSoldOtherDeposit;
                        break;
                    case SubtotalsType.Returned:
                        xCaseQty = o.XReturnedCasesQty;
                        xCaseDollars = o.XReturnedCasesDollars - o.XReturnedCasesDeposit;
                        xCaseDeposit = o.XReturnedCasesDeposit;
                        xOtherQty = o.XReturnedOtherQty;
                        xOtherDollars = o.XReturnedOtherDollars - o.XReturnedOtherDeposit;
                        xOtherDeposit = o.XReturnedOtherDeposit;
                        break;
                }

                string xCaseDollarsString = string.Format(formatString, xCaseDollars);

                string xOtherDollarsString = string.Format(formatString, xOtherDollars);

                string xCaseDepositString = string.Format(formatString, xCaseDeposit);

                string xOtherDepositString = string.Format(formatString, xOtherDeposit);

                // Gallons are right-aligned nine wide with two decimals, so 12.5 prints as "
                // 12.50".
                string xGallonsString = string.Format("{0,9:#0.00}", gallons);

                PrintReport.SectionLines w = report.AddSection("L1", "R23", "L24");
                w.Add();

                // The heading row is written only for the two handled types; other types get just
                // the blank rows.
                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        w.Add("DELIVERED", "PRICE", "DEPOSIT");
                        break;
                    case SubtotalsType.Returned:
                        w.Add("RETURNED", "PRICE", "DEPOSIT");
                        break;
                }

                w.Add();

                // Six columns. Collisions are guarded between the first three columns and between
                // the gallons label and its value.
                w = report.AddSection("L1", "R11", "R23", "L24", "R69", "R80");
                w.PreventCollisionBetween(0, 1);
                w.PreventCollisionBetween(1, 2);
                w.PreventCollisionBetween(4, 5);

                w.Add("Cases", xCaseQty.ToString(), xCaseDollarsString, xCaseDepositString, string.Empty, string.Empty);

                // The BreakAway_Beer format blanks both the gallons label and value; every other
                // format prints them.
                if (pi.GetHandheldInvoiceFormat(o.ToCusNid, o.CompanyNid) != sollevik.eHandheldInvoiceFormat.BreakAway_Beer)
                {
                    w.Add("Misc", xOtherQty.ToString(), xOtherDollarsString, xOtherDepositString, "Total gallons", xGallonsString);

                }
                else
                {
                    w.Add("Misc", xOtherQty.ToString(), xOtherDollarsString, xOtherDepositString, string.Empty, string.Empty);
                }

                w.Add();
                w.Add();
                w.Add();
            }

            /// <summary>
            /// Writes one order line as a seven-cell row (key, qty, description, price, discount,
            /// net unit, extended). It may add wrapped-name rows, a barcode or deposit row, and a
            /// return reason row.
            /// </summary>
            private void LineWriter(PrintInfo pi, PrintReport.SectionLines w, sollevik.PricingLogic.Order o, OrderLine line)
            {
                // A line with no item is treated as text only and prints just its name.
                if (line.ItemNid == 0)
                {
                    w.Add(line.ItemRecName, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    return;
                }

                bool isDiscountLine = line.IsDiscountOnlyLine;
                // A discount-only line carrying a negative unit discount is printed under its
                // promo code name, not the item name.
                bool isBadPromoDiscountLine = isDiscountLine && line.UnitDisc < 0;
                bool rollFeesIntoPrice = pi.RollAdditionalFeesIntoPrice(line.Parent.ToCusNid);

                string XUnitPriceString = String.Format(formatString, line.UnitPrice);
                string XUnitDiscString = String.Format(formatString, line.UnitDiscPlusCokeOnInvoiceDiscounts);
                // The net unit column leaves out deposit, because deposit is printed on its own
                // row further down.
                string XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge = String.Format(formatString, line.UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge - line.UnitDeposit);
                string XNetUnitString = String.Format(Prc9Format, line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                string barcode = pi.GetItemRetailUpc(line.ItemNid);
                string unitDepositString = line.UnitDeposit == 0 ? string.Empty : String.Format(formatString, line.UnitDeposit);
                string unitDepositLabel = line.UnitDeposit == 0 ? string.Empty : "Dpst";

                string line1, line2, line3;

                string itemRecName = isBadPromoDiscountLine ? pi.GetPromoCodeNameFromPromoSectionNid(line.Promo1Nid) : line.ItemRecName;
                // The name is split into up to three pieces whose width shrinks as the price
                // string grows. For example, a 9-character price string leaves 23 characters for
                // the first piece.
                SplitRecName(itemRecName, 32 - XUnitPriceString.Length, out line1, out line2, out line3);
                string discountOnlyString = GetDiscountOnlyString(line);
                // Returns have negative quantities, so the extended total is negated to print as a
                // positive figure.
                string lineTotalString = line.QtyShipped < 0 ? String.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge) : XNetUnitString;
                decimal fees = 0;
                decimal feesLessDisc = 0;
                // fees and feesLessDisc from CalculateFees drive the price, discount and total
                // adjustments below.
                CalculateFees(o, line, out feesLessDisc, out fees);

                // write line to invoice
                if (!string.IsNullOrEmpty(discountOnlyString))
                {
                    // When a discount-only text exists, the row shows only that text and the line
                    // total, with no key, qty, unit columns or wrapped name rows.
                    w.Add(string.Empty, string.Empty, discountOnlyString, string.Empty, string.Empty, string.Empty, lineTotalString);
                }
                else
                {
                    // Returns print a positive quantity and an extended total that includes fees.
                    // The fee amount less discount is taken either out of the unit price (when
                    // fees roll into price) or out of the discount column.
                    if (line.QtyShipped < 0)
                    {
                        string lTemp = String.Format(formatString, -(line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge + fees));
                        int qtyShipped = -line.QtyShipped;

                        if (rollFeesIntoPrice)
                        {
                            XUnitPriceString = String.Format(formatString, line.UnitPrice - feesLessDisc);
                        }
                        else
                        {
                            XUnitDiscString = String.Format(formatString, line.UnitDiscPlusCokeOnInvoiceDiscounts - feesLessDisc);
                        }

                        // Net unit and line totals are rebuilt so that deposit and feesLessDisc
                        // are excluded from the unit figure and fees are added back to the line
                        // figure.
                        XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge = String.Format(formatString, line.UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge - line.UnitDeposit - feesLessDisc);
                        XNetUnitString = String.Format(Prc9Format, line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge + fees);

                        // A bad-promo line shows only its promo name and the net amount.
                        if (isBadPromoDiscountLine)
                            w.Add(string.Empty, string.Empty, line1, string.Empty, string.Empty, string.Empty, XNetUnitString);
                        else
                            w.Add(line.ItemRecKey, qtyShipped.ToString(), line1, XUnitPriceString, XUnitDiscString, XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge, lTemp);

                        // The continuation pieces go in the description column only.
                        if (line2 != "")
                            w.Add(string.Empty, string.Empty, line2, string.Empty, string.Empty, string.Empty, string.Empty);
                        if (line3 != "")
                            w.Add(string.Empty, string.Empty, line3, string.Empty, string.Empty, string.Empty, string.Empty);
                    }
                    else
                    {
                        // For sold lines, the strings are recalculated only when fees roll into
                        // price; otherwise the values formatted at the top stand, and the discount
                        // column is not adjusted.
                        if (rollFeesIntoPrice)
                        {
                            XUnitPriceString = String.Format(formatString, line.UnitPrice - feesLessDisc);
                            XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge = String.Format(formatString, line.UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge - line.UnitDeposit - feesLessDisc);
                            XNetUnitString = String.Format(Prc9Format, line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge + fees);
                        }

                        if (isBadPromoDiscountLine)
                            w.Add(string.Empty, string.Empty, line1, string.Empty, string.Empty, string.Empty, XNetUnitString);
                        else
                            w.Add(line.ItemRecKey, line.QtyShipped.ToString(), line1, XUnitPriceString, XUnitDiscString, XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge, XNetUnitString);

                        if (line2 != "")
                            w.Add(string.Empty, string.Empty, line2, string.Empty, string.Empty, string.Empty, string.Empty);
                        if (line3 != "")
                            w.Add(string.Empty, string.Empty, line3, string.Empty, string.Empty, string.Empty, string.Empty);
                    }
                }

                // Discount-only lines never get the barcode and deposit row. Other lines get it
                // only when a UPC or a nonzero deposit exists.
                if (!isDiscountLine)
                    if (!string.IsNullOrEmpty(barcode) || !string.IsNullOrEmpty(unitDepositString))
                        w.Add(string.Empty, string.Empty, barcode, string.Empty, unitDepositLabel, unitDepositString, string.Empty);

                // Every returned line is followed by its write-off reason.
                if (line.QtyShipped < 0)
                    w.Add("Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid));
            }

            /// <summary>
            /// Builds the footer. It writes the totals beside a boxed invoice amount, then any
            /// payments and the balance, savings, AR and term-discount notices, and finally the
            /// optional IDOR, discrepancy and UPC sections, with ads always last.
            /// </summary>
            private void Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {
                pi.RollAdditionalFeesIntoPrice(o.ToCusNid);

                // A review invoice shows "REVIEW INVOICE", or "THIS IS NOT A FINAL INVOICE" when
                // dollars are hidden for review. The receiver's name is blank on any review.
                string receivedBy = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                    receivedBy = "THIS IS NOT A FINAL INVOICE";
                string receivedByName = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;
                PrintReport.SectionLines w = report.AddSection("L1", "R69", "R80");

                w.Add(EightyProportionalUnders);
                w.Add();
                // "{0,11:#####0.00}" right-aligns eleven wide with two decimals, so 1234.5 prints
                // as "    1234.50".
                w.Add(receivedBy, "Total sales", string.Format("{0,11:#####0.00}", o.XSoldTotalDollars));
                w.Add(receivedByName, "Total credits", string.Format("{0,11:#####0.00}", o.XReturnedTotalDollars));
                // The deposit total includes CRV.
                w.Add(string.Empty, "Total deposit", string.Format("{0,11:#####0.00}", o.XUnitDeposit + o.XUnitCRV));

                PrintTaxBreakdown(w, pi, o, "{0,11:#####0.00}");

                // The discount row appears when either the percentage or the amount is nonzero.
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0.0M)
                {
                    string discountLabel = string.Format("{0}% Customer discount", o.OffInvoiceDiscPct);
                    w.Add(string.Empty, discountLabel, string.Format("{0,11:#####0.00}", o.DiscountAmt));
                }
                if (o.TotalAllFreightAndDeliveryCharges != 0)
                    w.Add(string.Empty, "Delivery charge", string.Format("{0,11:#####0.00}", o.TotalAllFreightAndDeliveryCharges));

                // The column string is used in the totals list, while the currency-formatted copy
                // goes in the box.
                string orderTotalString = string.Format("{0,11:#####0.00}", o.TotalChargedOrCredited);
                string orderTotalDollarString = string.Format("{0:C2}", o.TotalChargedOrCredited);

                w.Add();
                w.Add(string.Empty, "Invoice total", orderTotalString);
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    // The box row moves down by one when a receiver name line is printed. Review
                    // invoices with hidden dollars box "DO NOT PAY" in place of the total.
                    int boxRow = string.IsNullOrEmpty(receivedByName) ? 4 : 5;
                    w.AddBox(boxRow, 8, 1, 40, "DO NOT PAY");
                }
                else
                {
                    int boxRow = string.IsNullOrEmpty(receivedByName) ? 4 : 5;
                    w.AddBox(boxRow, 8, 1, 40, orderTotalDollarString);
                }

                // Print payment breakdown
                List<string> receivedPaymentTypes = new List<string>();
                // The payment block runs when payments exist or the order is EFT. Recorded
                // payments take precedence over the EFT case.
                if ((p != null && p.Count > 0) || o.IsEft)
                {
                    if (p != null && p.Count > 0)
                    {
                        System.Decimal totalPaid = 0;

                        foreach (MobilePayment item in p)
                        {
                            totalPaid += item.PaymentAmount;

                            string receipt = string.Empty;

                            // Each payment type gets a label with its number when one is present,
                            // followed by its currency amount. Credit invoices take their number
                            // from CheckNumber.
                            switch (item.PaymentType)
                            {
                                case ePaymentType.Check:
                                    receipt = (string.IsNullOrEmpty(item.CheckNumber) ? "Check" : "Check #" + item.CheckNumber) + "  " + item.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Voucher:
                                    receipt = (string.IsNullOrEmpty(item.VoucherNumber) ? "Voucher" : "Voucher #" + item.VoucherNumber) + "  " + item.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Cash:
                                    receipt = (string.IsNullOrEmpty(item.ReceiptNumber) ? "Cash" : "Cash receipt #" + item.ReceiptNumber) + "  " + item.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.EFT:
                                    receipt = (string.IsNullOrEmpty(item.ReceiptNumber) ? "EFT" : "EFT receipt #" + item.ReceiptNumber) + "  " + item.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Coupon:
                                    receipt = (string.IsNullOrEmpty(item.CouponNumber) ? "Coupon" : "Coupon #" + item.CouponNumber) + "  " + item.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditCard:
                                    receipt = "Credit card  " + item.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditInvoice:
                                    receipt = "Credit invoice #" + item.CheckNumber + "  " + item.PaymentAmount.ToString("C");
                                    break;
                                default:
                                    receipt = "Unknown payment type  " + item.PaymentAmount.ToString("C");
                                    break;
                            }

                            // Every branch above sets a non-empty text, so each payment gets one
                            // breakdown entry.
                            if (!string.IsNullOrEmpty(receipt))
                                receivedPaymentTypes.Add(receipt);
                        }

                        // Payments print as a negative amount against the invoice total.
                        w.Add(string.Empty, "Payment", string.Format("{0,11:#####0.00}", -totalPaid));
                        // Only the next row depends on the term discount being nonzero; the
                        // balance block after it always runs.
                        if (o.EarlyPayDiscountAmt != 0)
                            w.Add(string.Empty, "Less term discount", string.Format("{0,11:#####0.00}", -o.EarlyPayDiscountAmt));
                        {
                            // The balance is the receivable remaining after the early-pay
                            // discount, less the amount paid. For example, 100.00 remaining and
                            // 120.00 paid gives -20.00, labelled "Credit".
                            decimal balance = (decimal) o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - totalPaid;
                            string balanceLabel = balance < 0 ? "Credit" : "Due";
                            w.Add(string.Empty, balanceLabel, string.Format("{0,11:#####0.00}", balance));
                        }
                    }
                    else if (pi.IsCokePluginInstalled == false)
                    {
                        // With no recorded payments on an EFT order, and without the Coke plugin,
                        // the whole charge is shown as paid, labelled CC or EFT by the terms'
                        // processing. Due is then zero; with the plugin, the full total is shown
                        // as due.
                        if (pi.GetPaymentTermsRecord(o.PaymentTermsNid).PaymentProcessing == ePaymentProcessing.CreditCardOnFile)
                            w.Add(string.Empty, "CC Payment", string.Format("{0,11:#####0.00}", (-o.TotalChargedOrCredited)));   
                        else
                            w.Add(string.Empty, "EFT Payment", string.Format("{0,11:#####0.00}", (-o.TotalChargedOrCredited)));
                           
                        w.Add(string.Empty, "Due", string.Format("{0,11:#####0.00}", 0));
                    }
                    else
                        w.Add(string.Empty, "Due", string.Format("{0,11:#####0.00}", (o.TotalChargedOrCredited)));
                }

                {
                    // Savings are the order and line discounts less additional fees times
                    // quantity. The CMA, CTM and CCF parts count a missing amount as zero and are
                    // each printed only when nonzero.
                    decimal discount = o.DiscountAmt + o.XUnitDisc - o.OrderLines.Sum(x => x.AdditionalFees * x.QtyShipped);
                    decimal discountCma = o.OrderLines.Sum(x => (x.CMAOnAmt ?? 0) * x.QtyShipped);
                    decimal discountCtm = o.OrderLines.Sum(x => (x.CTMOnAmt ?? 0) * x.QtyShipped);
                    decimal discountCcf = o.OrderLines.Sum(x => (x.CCFOnAmt ?? 0) * x.QtyShipped);

                    // BreakAway_Beer suppresses the total savings row but still prints the CMA,
                    // CTM and CCF rows.
                    if (discount != 0 && pi.GetHandheldInvoiceFormat(o.ToCusNid, o.CompanyNid) != sollevik.eHandheldInvoiceFormat.BreakAway_Beer)
                        w.Add(string.Empty, "Total discount savings", string.Format("{0,11:#####0.00}", discount));

                    if (discountCma != 0)
                        w.Add(string.Empty, "Including CMA discount", string.Format("{0,11:#####0.00}", discountCma));

                    if (discountCtm != 0)
                        w.Add(string.Empty, "Including CTM discount", string.Format("{0,11:#####0.00}", discountCtm));

                    if (discountCcf != 0)
                        w.Add(string.Empty, "Including CCF discount", string.Format("{0,11:#####0.00}", discountCcf));
                }
                // Called after the rows that sit beside the total box, so the following lines
                // start below it.
                w.EnsureNextLineIsBelowLastBox();

                if (receivedPaymentTypes.Count > 0)
                {
                    w.Add();
                    w.Add("Payment breakdown", string.Empty, string.Empty);
                    foreach (string item in receivedPaymentTypes)
                        w.Add("     " + item, string.Empty, string.Empty);
                }

                {
                    // The prior balance is dated by the last full sync, and the past-due amount is
                    // shown only when positive.
                    if (pi.PrintARBalanceOnHandheldInvoices)
                    {
                        decimal ARBalance = pi.GetARBalance(o.ToCusNid);
                        decimal pastDueAmount = pi.GetPastDueAmount(o.ToCusNid);

                        w.Add();
                        if (ARBalance != 0.0M)
                            w.Add(string.Format("*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}", ARBalance, pi.TimeOfLastFullSync), string.Empty, string.Empty);
                        if (pastDueAmount > 0)
                        {
                            w.Add(string.Format("*** Past due: {0:C2}", pastDueAmount), string.Empty, string.Empty);
                        }
                    }
                }

                // Term discount
                if (o.EarlyPayDiscountAmtPossible > 0)
                {
                    // The discounted amount is the total minus the possible early-pay discount.
                    // For example, 500.00 with 10.00 possible prints "Pay only $490.00".
                    decimal discountedAmt = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;

                    w.Add();
                    w.Add();

                    w.Add("*** TERM DISCOUNT AVAILABLE ***", string.Empty, string.Empty);
                    w.Add(string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", discountedAmt, o.EarlyPayByDate), string.Empty, string.Empty);
                    w.Add(string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), string.Empty, string.Empty);
                }

                if (pi.GetCusIDORFlag(o.ToCusNid))
                {
                    PrintIDOR(pi, o, report);
                }

                // Discrepancies are gathered only for fresh presell and credit orders, and are
                // printed only when any exist and the setting allows it.
                if (o.OrderType == eOrderType.FreshPresellOrder || o.OrderType == eOrderType.Credit)
                {
                    List<Discrepency> deliveryDiscrepencies;
                    List<Discrepency> returnDiscrepencies;
                    Spooler.CollectDeliveryAndReturnDiscrepencies(o, out deliveryDiscrepencies, out returnDiscrepencies);
                    if (returnDiscrepencies.Count != 0 || deliveryDiscrepencies.Count != 0)
                    {
                        if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                        {
                            SpoolInvoiceFooterPrintDiscrepencies(pi, report, deliveryDiscrepencies, returnDiscrepencies);
                        }
                    }
                }

                // The UPC code section depends on a per-customer flag, while ads are always
                // appended.
                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                {
                    SpoolInvoiceFooterUPCCodes(pi, report, o);
                }

                SpoolInvoiceFooterAds(pi, report);
            }
        }

        private partial class ThermalInvoiceDefaultFormat2
        {
            /// <summary>
            /// Empty internal constructor.
            /// </summary>
            internal ThermalInvoiceDefaultFormat2()
            {
            }

            /// <summary>
            /// Order matters: company header lines first, then the customer header, the body and
            /// the footer, all appended to the same report.
            /// </summary>
            public void Generate(PrintReport report, PrintInfo pi, Order o, List<MobilePayment> p)
            {
                Spooler.SpoolInvoiceHeaderLines(pi, report, o.CompanyNid, default(int?));

                SpoolDefault2Header(pi, o, report);
                SpoolDefault2Body(pi, o, report);
                SpoolDefault2Footer(pi, o, p, report);
            }

            /// <summary>
            /// Prints the invoice, customer, time, terms, salesperson and driver lines, then the
            /// ship-to block. Store, PO, license and terms text appear only when their values are
            /// present.
            /// </summary>
            private void SpoolDefault2Header(PrintInfo pi, Order o, PrintReport report)
            {
                string lStoreNum = string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)) ? string.Empty : String.Format("Store {0}", pi.GetCusStoreNum(o.ToCusNid));
                string lponum = string.IsNullOrEmpty(o.PoNumber) ? string.Empty : String.Format("PO {0}", o.PoNumber);
                string lCityStateZip = String.Format("{0}, {1}, {2}", o.ShipCity, o.ShipState, o.ShipZip);
                string llicenseNum = string.IsNullOrEmpty(pi.GetCusLiquorLicenseNumber(o.ToCusNid)) ? string.Empty : String.Format("License {0}", pi.GetCusLiquorLicenseNumber(o.ToCusNid));
                string lInvoiceNum = String.Format("INVOICE {0}", o.OrderNumber);
                string lCusRecKey = String.Format("CUSTOMER {0}", o.ToCusRecKey);
                // The print time is the device clock at the moment of spooling, not an order date.
                string lPrintDate = String.Format("{0:MM/dd/yy hh:mmtt}", DateTime.Now);
                string leslsman = String.Format("Sold By {0}", o.SlsEmpRecName);
                string ldelvBy = String.Format("Delivered By {0}", o.DrvEmpRecName);
                string payTerms = o.PaymentTermsNid == 0 ? string.Empty : String.Format("PAYMENT TERMS: {0}", o.PaymentTermsRecName);
                string[] columns = new string[] { "L1", "L20", "R80" };

                PrintReport.SectionLines w = report.AddSection(columns);
                w.Add();
                w.Add(string.Empty, string.Empty, "_____________________________________________________________________");
                w.Add(lInvoiceNum, lCusRecKey, lPrintDate);
                w.Add(string.Empty, payTerms, string.Empty);
                w.Add(string.Empty, string.Empty, leslsman);
                w.Add("Deliver To", string.Empty, ldelvBy);
                // The customer name gets its own line only when it differs from the first address
                // line, which avoids printing the same text twice.
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    w.Add(o.ToCusRecName, string.Empty, string.Empty);
                    w.Add(o.ShipAdr1, string.Empty, lponum);
                }
                else
                {
                    w.Add(o.ShipAdr1, string.Empty, lponum);
                }

                w.Add(o.ShipAdr2, string.Empty, lStoreNum);
                w.Add(lCityStateZip, string.Empty, llicenseNum);

                // Permits are written into the same section, between the address and the closing
                // rule.
                Spooler.PrintPermitsOnFile(pi, o.ToCusNid, report, w);

                // A new section with the same columns closes the header with a rule after the
                // permits.
                w = report.AddSection(columns);
                w.Add(string.Empty, string.Empty, "____________________________________________________________________");
            }
        }
        #endregion
    }
}
