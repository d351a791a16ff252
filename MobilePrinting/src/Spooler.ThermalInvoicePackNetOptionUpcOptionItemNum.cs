/*
 * Builds thermal-printer reports by adding rows to PrintReport sections; each section is created
 * from a set of column specs, and each row supplies one cell per column, or an empty array where
 * spacing is wanted. The invoice class prints three things: order-line tables, extended subtotals,
 * and case/keg/misc subtotals. Its footer is built in a fixed order: totals, boxed invoice total,
 * payments and balance due, then optional AR, term-discount, IDOR, discrepancy, barcode and ad
 * blocks. Shared format strings keep the money columns aligned. The return class filters order
 * lines into adjustment and return groups and prints both into one section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using sollevik.PricingLogic;
using MobileDatabase;
using Zebra;
using CommonTypes;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoicePackNetOptionUpcOptionItemNum
        {
            public ThermalInvoicePackNetOptionUpcOptionItemNum()
            {
            }

            /// <summary>
            /// Writes the invoice footer into one three-column section, with captions on the left
            /// and labels and amounts on the right. Later blocks depend on values computed earlier,
            /// namely poaAmount and the payment descriptions, so the order of steps matters.
            /// </summary>
            private void Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {
                // Dollars are hidden only on review invoices, and only when the handheld setting
                // to show them is off.
                bool hideDollars = pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview;

                string signatureCaption = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
                // The hidden-dollars caption overrides the review caption, so a review invoice
                // with dollars hidden reads "THIS IS NOT A FINAL INVOICE".
                if (hideDollars)
                {
                    signatureCaption = "THIS IS NOT A FINAL INVOICE";
                }
                // A review invoice leaves the received-by cell blank; that emptiness later moves
                // the total box up one line.
                string receivedBy = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;

                PrintReport.SectionLines sl = report.AddSection(new string[] { "L1", "R69", "R80" });
                sl.Add(new string[] { EightyProportionalUnders });
                sl.Add(new string[0]);
                sl.Add(new string[] { signatureCaption, "Total sales", string.Format(AmountFormat, o.XSoldTotalDollars) });
                sl.Add(new string[] { receivedBy, "Total credits", string.Format(AmountFormat, o.XReturnedTotalDollars) });
                // Tax rows go between the credits row and the discount row, in the same section
                // and amount format.
                PrintTaxBreakdown(sl, pi, o, AmountFormat);

                // The row prints when either value is nonzero; for example, 5% with a zero amount
                // still prints "5% Customer discount" with 0.00.
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0m)
                {
                    string discountCaption = string.Format("{0}% Customer discount", o.OffInvoiceDiscPct);
                    sl.Add(new string[] { string.Empty, discountCaption, string.Format(AmountFormat, o.DiscountAmt) });
                }

                if (o.TotalAllFreightAndDeliveryCharges != 0m)
                {
                    sl.Add(new string[] { string.Empty, "Delivery charge", string.Format(AmountFormat, o.TotalAllFreightAndDeliveryCharges) });
                }

                // POA is counted only when enabled and the order has a positive charge. A recorded
                // amount of zero falls back to the expected amount, and a null expected amount
                // falls back to 0. For example, POAAmount 0 and POAExpected 12.50 give a 12.50
                // "POA payment" row.
                decimal poaAmount = 0m;
                if (pi.EnablePOA)
                {
                    if (o.TotalChargedOrCredited > 0m)
                    {
                        if (o.POAAmount == 0m)
                        {
                            poaAmount = o.POAExpected ?? 0m;
                        }
                        else
                        {
                            poaAmount = o.POAAmount;
                        }
                    }
                    if (poaAmount > 0m)
                    {
                        sl.Add(new string[] { string.Empty, "POA payment", string.Format(AmountFormat, poaAmount) });
                    }
                }

                // The invoice total includes POA; for example, 100.00 charged plus 12.50 POA gives
                // 112.50.
                decimal invoiceTotal = o.TotalChargedOrCredited + poaAmount;
                string invoiceTotalText = string.Format(AmountFormat, invoiceTotal);
                // The C2 format uses the current culture's currency symbol and grouping; this text
                // appears only inside the box, not in the aligned column.
                string invoiceTotalCurrency = string.Format("{0:C2}", invoiceTotal);
                sl.Add(new string[0]);
                sl.Add(new string[] { string.Empty, "Invoice total", invoiceTotalText });

                // The box's first argument moves from 4 to 5 when a received-by name is present,
                // so the box follows the extra text.
                int boxLine = string.IsNullOrEmpty(receivedBy) ? 4 : 5;
                sl.AddBox(boxLine, 8, 1, 40, hideDollars ? "DO NOT PAY" : invoiceTotalCurrency);

                List<string> paymentBreakdown = new List<string>();
                // A null list and an empty list both count as no payments, so only an EFT order
                // reaches the else branch below.
                bool hasPayments = p != null && p.Count > 0;
                if (hasPayments || o.IsEft)
                {
                    if (hasPayments)
                    {
                        decimal totalPaid = 0m;
                        // Each payment adds to the paid total and to the breakdown list, which is
                        // printed after the box.
                        foreach (MobilePayment payment in p)
                        {
                            totalPaid += payment.PaymentAmount;
                            string description = DescribePayment(payment);
                            if (!string.IsNullOrEmpty(description))
                            {
                                paymentBreakdown.Add(description);
                            }
                        }
                        // Payments and the term discount are shown negated, so they read as
                        // deductions from the invoice total.
                        sl.Add(new string[] { string.Empty, "Payment", string.Format(AmountFormat, -totalPaid) });

                        if (o.EarlyPayDiscountAmt != 0m)
                        {
                            sl.Add(new string[] { string.Empty, "Less term discount", string.Format(AmountFormat, -o.EarlyPayDiscountAmt) });
                        }

                        // The remaining amount is the receivable after the early-pay discount,
                        // plus POA, minus payments. For example, 200 + 0 - 250 = -50, which prints
                        // as "Credit" with -50.00; zero or above prints as "Due".
                        decimal remaining = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount + poaAmount - totalPaid;
                        string remainingCaption = remaining < 0m ? "Credit" : "Due";
                        sl.Add(new string[] { string.Empty, remainingCaption, string.Format(AmountFormat, remaining) });
                    }
                    else
                    {
                        // With no payments recorded on an EFT order, the whole charge is shown as
                        // paid. The caption depends on whether the payment terms process through a
                        // card on file, and the amount due is shown as 0.
                        string paymentCaption = pi.GetPaymentTermsRecord(o.PaymentTermsNid).PaymentProcessing == ePaymentProcessing.CreditCardOnFile
                            ? "CC Payment"
                            : "EFT Payment";
                        sl.Add(new string[] { string.Empty, paymentCaption, string.Format(AmountFormat, -o.TotalChargedOrCredited) });
                        sl.Add(new string[] { string.Empty, "Due", string.Format(AmountFormat, 0m) });
                    }
                }

                // Savings combine the order-level discount with the extended line discounts, and
                // the row appears only when the sum is nonzero.
                decimal totalSavings = o.DiscountAmt + o.XUnitDisc;
                if (totalSavings != 0m)
                {
                    sl.Add(new string[] { string.Empty, "Total discount savings", string.Format(AmountFormat, totalSavings) });
                }

                // Without this call, the breakdown and later text rows could start inside the area
                // of the total box drawn above.
                sl.EnsureNextLineIsBelowLastBox();

                if (paymentBreakdown.Count > 0)
                {
                    sl.Add(new string[0]);
                    sl.Add(new string[] { "Payment breakdown", string.Empty, string.Empty });
                    foreach (string line in paymentBreakdown)
                    {
                        sl.Add(new string[] { "     " + line, string.Empty, string.Empty });
                    }
                }

                // A blank row is added whenever the AR option is on, even if both the balance and
                // the past-due amount turn out to be zero.
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    decimal arBalance = pi.GetARBalance(o.ToCusNid);
                    decimal pastDue = pi.GetPastDueAmount(o.ToCusNid);
                    sl.Add(new string[0]);
                    if (arBalance != 0m)
                    {
                        // The balance is dated by the last full sync, not by the print time.
                        sl.Add(new string[] { string.Format("*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}", arBalance, pi.TimeOfLastFullSync), string.Empty, string.Empty });
                    }
                    if (pastDue > 0m)
                    {
                        sl.Add(new string[] { string.Format("*** Past due: {0:C2}", pastDue), string.Empty, string.Empty });
                    }
                }

                // The example shows what the customer pays if they pay early: 500.00 charged with
                // 10.00 possible discount prints "Pay only $490.00".
                if (o.EarlyPayDiscountAmtPossible > 0m)
                {
                    decimal discountedTotal = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
                    sl.Add(new string[0]);
                    sl.Add(new string[0]);
                    sl.Add(new string[] { "*** TERM DISCOUNT AVAILABLE ***", string.Empty, string.Empty });
                    sl.Add(new string[] { string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", discountedTotal, o.EarlyPayByDate), string.Empty, string.Empty });
                    sl.Add(new string[] { string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), string.Empty, string.Empty });
                }

                if (pi.GetCusIDORFlag(o.ToCusNid))
                {
                    PrintIDOR(pi, o, report);
                }

                // Discrepancies are collected only for the two delivery order types, and are
                // printed only when the setting is on and at least one list is non-empty.
                if (o.OrderType == eOrderType.DeliveryOfDownloadedOrder || o.OrderType == eOrderType.DeliveryCredit)
                {
                    List<Discrepency> deliveryDiscrepencies;
                    List<Discrepency> returnDiscrepencies;
                    CollectDeliveryAndReturnDiscrepencies(o, out deliveryDiscrepencies, out returnDiscrepencies);
                    if ((returnDiscrepencies.Count != 0 || deliveryDiscrepencies.Count != 0) && pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                    {
                        SpoolInvoiceFooterPrintDiscrepencies(pi, report, deliveryDiscrepencies, returnDiscrepencies);
                    }
                }

                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                {
                    SpoolInvoiceFooterUPCCodes(pi, report, o);
                }

                // Ads are always added last, after every optional block.
                SpoolInvoiceFooterAds(pi, report);
            }

            /// <summary>
            /// Right-aligns in 11 characters with two decimals and no thousands separator; for
            /// example, 1234.5 becomes "    1234.50" and -12.5 becomes "     -12.50".
            /// </summary>
            private const string AmountFormat = "{0,11:#####0.00}";

            /// <summary>
            /// Builds a one-line summary: a type label, a number when one is present, two spaces,
            /// then the amount as culture currency. Every branch returns non-empty text, so every
            /// payment gets a breakdown line.
            /// </summary>
            private static string DescribePayment(MobilePayment payment)
            {
                string amount = payment.PaymentAmount.ToString("C");
                switch (payment.PaymentType)
                {
                    case ePaymentType.Check:
                        return (string.IsNullOrEmpty(payment.CheckNumber) ? "Check" : "Check #" + payment.CheckNumber) + "  " + amount;
                    case ePaymentType.Voucher:
                        return (string.IsNullOrEmpty(payment.VoucherNumber) ? "Voucher" : "Voucher #" + payment.VoucherNumber) + "  " + amount;
                    case ePaymentType.Cash:
                        return (string.IsNullOrEmpty(payment.ReceiptNumber) ? "Cash" : "Cash receipt #" + payment.ReceiptNumber) + "  " + amount;
                    case ePaymentType.EFT:
                        return (string.IsNullOrEmpty(payment.ReceiptNumber) ? "EFT" : "EFT receipt #" + payment.ReceiptNumber) + "  " + amount;
                    case ePaymentType.Coupon:
                        return (string.IsNullOrEmpty(payment.CouponNumber) ? "Coupon" : "Coupon #" + payment.CouponNumber) + "  " + amount;
                    case ePaymentType.CreditCard:
                        return "Credit card  " + amount;
                    // Credit invoices take their number from CheckNumber and have no fallback, so
                    // an empty number prints "Credit invoice #" directly before the amount.
                    case ePaymentType.CreditInvoice:
                        return "Credit invoice #" + payment.CheckNumber + "  " + amount;
                    default:
                        return "Unknown payment type  " + amount;
                }
            }

            /// <summary>
            /// Prints one table row per order line, plus extra rows for wrapped name parts, a
            /// deposit and, when the class-level includeUPCItemNum flag is set, UPC and item
            /// number.
            /// </summary>
            private void PrintOrderLinesToReport(IEnumerable<OrderLine> lines, PrintInfo pi, PrintReport report)
            {
                PrintReport.SectionLines sl = report.AddSection(new string[] { "R6", "L8", "L14", "R54", "R62", "R70", "R80" });
                // Marks each adjacent pair of the seven columns, 0-1 through 5-6, so neighbouring
                // cells are kept from colliding.
                for (int column = 0; column < 6; column++)
                {
                    sl.PreventCollisionBetween(column, column + 1);
                }
                sl.Add(new string[] { "QTY", "PACK", "DESCRIPTION", "PRICE", "DISC", "NET", "AMOUNT" });
                sl.Add(new string[0]);

                foreach (OrderLine line in lines)
                {
                    bool hasDeposit = line.UnitDeposit != 0m;
                    string name1 = "";
                    string name2 = "";
                    string name3 = "";
                    // The item name is split using 25 as the limit; a second or third part gets
                    // its own row under DESCRIPTION, with single spaces in the other cells.
                    SplitRecName(line.ItemRecName, 25, out name1, out name2, out name3);

                    // The cells are: quantity shipped, pack, first name part, then unit price,
                    // unit discount, net unit price and extended net, all in the nine-wide price
                    // format.
                    sl.Add(new string[] { line.QtyShipped.ToString(), line.ItemPackName, name1, FormatPrc9(line.UnitPrice), FormatPrc9(line.UnitDisc), FormatPrc9(line.UnitPriceLessDisc), FormatPrc9(line.XUnitPriceLessDisc) });
                    if (name2 != "")
                    {
                        sl.Add(new string[] { " ", " ", name2, " ", " ", " ", " " });
                    }
                    if (name3 != "")
                    {
                        sl.Add(new string[] { " ", " ", name3, " ", " ", " ", " " });
                    }
                    if (hasDeposit)
                    {
                        // The deposit row pairs the unit deposit under PRICE with the extended
                        // deposit under AMOUNT.
                        sl.Add(new string[] { " ", " ", "DEPOSIT", FormatPrc9(line.UnitDeposit), " ", " ", FormatPrc9(line.XUnitDeposit) });
                    }
                    if (includeUPCItemNum)
                    {
                        PrintRetailInformation(sl, line);
                    }
                }
            }

            /// <summary>
            /// Nothing is printed when both the UPC and the item key are empty. Otherwise the UPC
            /// is padded to 18 characters so the "#" and item number line up. For example, UPC
            /// "012345" is followed by 12 spaces, then "#" and the key. A null UPC becomes 18
            /// spaces, and a UPC longer than 18 characters is not cut.
            /// </summary>
            private void PrintRetailInformation(PrintReport.SectionLines sl, OrderLine line)
            {
                if (string.IsNullOrEmpty(line.RetailUPC) && string.IsNullOrEmpty(line.ItemRecKey))
                {
                    return;
                }

                string upc = line.RetailUPC != null ? line.RetailUPC.PadRight(18) : new string(' ', 18);
                string itemNum = line.ItemRecKey ?? "";
                sl.Add(new string[] { " ", " ", upc + "#" + itemNum, " ", " ", " ", " " });
            }

            private string FormatPrc9(decimal val)
            {
                return string.Format(Prc9Format, val);
            }

            /// <summary>
            /// Sums the four money fields over the lines and prints them under an underline. The
            /// price and amount totals include deposits, unlike the per-line price and amount
            /// cells. A subtotal type other than Delivered or Free still gets the underline, but
            /// its totals section gets no row.
            /// </summary>
            private void PrintSubtotalLinesToReport(PrintReport report, IEnumerable<OrderLine> lines, SubtotalsType subtotalsType)
            {
                string price = string.Format(Prc9Format, ReturnTotal(lines, SubtotalsField.Price));
                string discount = string.Format(Prc9Format, ReturnTotal(lines, SubtotalsField.Discount));
                string net = string.Format(Prc9Format, ReturnTotal(lines, SubtotalsField.Net));
                string amount = string.Format(Prc9Format, ReturnTotal(lines, SubtotalsField.Amount));

                PrintReport.SectionLines underline = report.AddSection(new string[] { "R80" });
                underline.Add(new string[] { EightyProportionalUnders });

                PrintReport.SectionLines totals = report.AddSection(new string[] { "R45", "R54", "R62", "R70", "R79" });
                switch (subtotalsType)
                {
                    case SubtotalsType.Delivered:
                        totals.Add(new string[] { "EXTENDED SUB-TOTALS | SOLD", price, discount, net, amount });
                        break;
                    case SubtotalsType.Free:
                        totals.Add(new string[] { "EXTENDED SUB-TOTALS", price, discount, net, amount });
                        break;
                }
            }

            /// <summary>
            /// Chooses sold or returned extended quantities and dollars by subtotal type. Any other
            /// type leaves all six at zero and prints no title, yet the Cases/Kegs/Misc table still
            /// prints with zeros and the given gallons.
            /// </summary>
            private void CaseKegSubtotals(PrintInfo pi, Order o, PrintReport report, decimal gallons, SubtotalsType subtotalType)
            {
                int casesQty = 0;
                decimal casesDollars = 0m;
                int kegsQty = 0;
                decimal kegsDollars = 0m;
                int otherQty = 0;
                decimal otherDollars = 0m;

                if (subtotalType == SubtotalsType.Delivered)
                {
                    casesQty = o.XSoldCasesQty;
                    casesDollars = o.XSoldCasesDollars;
                    kegsQty = o.XSoldKegsQty;
                    kegsDollars = o.XSoldKegsDollars;
                    otherQty = o.XSoldOtherQty;
                    otherDollars = o.XSoldOtherDollars;
                }
                else if (subtotalType == SubtotalsType.Returned)
                {
                    casesQty = o.XReturnedCasesQty;
                    casesDollars = o.XReturnedCasesDollars;
                    kegsQty = o.XReturnedKegsQty;
                    kegsDollars = o.XReturnedKegsDollars;
                    otherQty = o.XReturnedOtherQty;
                    otherDollars = o.XReturnedOtherDollars;
                }

                PrintReport.SectionLines title = report.AddSection(new string[] { "L1" });
                title.Add(new string[0]);
                if (subtotalType == SubtotalsType.Delivered)
                {
                    title.Add(new string[] { "DELIVERED" });
                }
                else if (subtotalType == SubtotalsType.Returned)
                {
                    title.Add(new string[] { "RETURNED" });
                }
                title.Add(new string[0]);

                PrintReport.SectionLines sl = report.AddSection(new string[] { "L1", "R11", "R23", "L24", "R69", "R80" });
                // Only the label/quantity, quantity/dollars and gallons-label/gallons pairs are
                // guarded; column 3 is always empty.
                sl.PreventCollisionBetween(0, 1);
                sl.PreventCollisionBetween(1, 2);
                sl.PreventCollisionBetween(4, 5);

                sl.Add(new string[] { "Cases", casesQty.ToString(), string.Format(AmountFormat, casesDollars), string.Empty, string.Empty, string.Empty });
                sl.Add(new string[] { "Kegs", kegsQty.ToString(), string.Format(AmountFormat, kegsDollars), string.Empty, string.Empty, string.Empty });
                // Gallons are right-aligned in 9 characters with two decimals, for example "
                // 42.50".
                sl.Add(new string[] { "Misc", otherQty.ToString(), string.Format(AmountFormat, otherDollars), string.Empty, "Total gallons", string.Format("{0,9:#0.00}", gallons) });
                sl.Add(new string[0]);
                sl.Add(new string[0]);
                sl.Add(new string[0]);
            }

            /// <summary>
            /// Each call walks all lines again and adds one extended field. Price and Amount
            /// include deposits, while Discount and Net do not. An unlisted field gives 0.
            /// </summary>
            private decimal ReturnTotal(IEnumerable<OrderLine> lines, SubtotalsField field)
            {
                decimal total = 0m;
                foreach (OrderLine line in lines)
                {
                    switch (field)
                    {
                        case SubtotalsField.Price:
                            total += line.XUnitPricePlusDeposit;
                            break;
                        case SubtotalsField.Discount:
                            total += line.XUnitDisc;
                            break;
                        case SubtotalsField.Net:
                            total += line.XUnitPriceLessDisc;
                            break;
                        case SubtotalsField.Amount:
                            total += line.XUnitPriceLessDiscPlusDeposit;
                            break;
                    }
                }
                return total;
            }
        }

        private class ThermalReturnAndAdjustments
        {
            internal ThermalReturnAndAdjustments()
            {
            }

            /// <summary>
            /// Builds a driver report dated at generation time. Adjustments are lines with a
            /// write-off reason and a nonzero driver adjustment, and returns are lines with
            /// negative quantity shipped. A line meeting both tests is printed in both groups. A
            /// group with no lines gets no headers.
            /// </summary>
            public PrintRequest Generate(PrintInfo pi, ICollection<OrderLine> orderLines)
            {
                PrintReport report = new PrintReport(PrintReportType.ReturnAndAdjustments);

                PrintReport.SectionLines header = report.AddSection(new string[] { "L1", "R70" });
                header.Add(new string[0]);
                header.Add(new string[0]);
                header.Add(new string[0]);
                header.Add(new string[] { "Return and delivery adjustment reasons" });
                // The date is in the second, R70 column, on the same row as the driver name.
                header.Add(new string[] { "Driver: " + pi.CurrentEmployeeRecName, DateTime.Now.ToString("MM/dd/yyyy") });

                PrintReport.SectionLines sl = report.AddSection(new string[] { "L1", "L7", "L45", "L55" });
                sl.Add(new string[0]);

                IEnumerable<OrderLine> adjustments = orderLines.Where(x => x.ItemWriteoffNid != 0 && x.QtyDeliveryDriverAdjustment != 0);
                if (adjustments.Any())
                {
                    AddColumnHeaders(sl, "Adjustments");
                    foreach (OrderLine line in adjustments)
                    {
                        // Adjustments print the driver adjustment quantity, while returns below
                        // print the negative shipped quantity; both pass the write-off reason
                        // name.
                        PrintLine(sl, line.QtyDeliveryDriverAdjustment, line.ItemRecName, line.ItemRecKey, line.Parent.ToCusRecName, line.Parent.SlsEmpRecName, line.ItemWriteoffRecName);
                    }
                }

                IEnumerable<OrderLine> returns = orderLines.Where(x => x.QtyShipped < 0);
                if (returns.Any())
                {
                    AddColumnHeaders(sl, "Returns");
                    foreach (OrderLine line in returns)
                    {
                        PrintLine(sl, line.QtyShipped, line.ItemRecName, line.ItemRecKey, line.Parent.ToCusRecName, line.Parent.SlsEmpRecName, line.ItemWriteoffRecName);
                    }
                }

                return new PrintRequest(pi, report);
            }

            /// <summary>
            /// Adds a group title, then two header rows that stack Customer over Salesperson in the
            /// fourth column, then an underline across the full width.
            /// </summary>
            private static void AddColumnHeaders(PrintReport.SectionLines sl, string title)
            {
                sl.Add(new string[] { title });
                sl.Add(new string[0]);
                sl.Add(new string[] { "Qty", "Item", "Item #", "Customer" });
                sl.Add(new string[] { "", "", "", "Salesperson" });
                sl.Add(new string[] { EightyProportionalUnders });
                sl.Add(new string[0]);
            }
        }

        private partial class ThermalPaymentReceipt
        {
            internal ThermalPaymentReceipt()
            {
            }
        }
    }
}
