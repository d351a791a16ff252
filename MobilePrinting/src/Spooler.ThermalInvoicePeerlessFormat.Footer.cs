/*
 * Prints the footer of the thermal peerless invoice. It adds the totals, taxes, discounts,
 * delivery, POA and a boxed invoice total, then payments and balance due, a payment breakdown, AR
 * balance and term-discount notes, IDOR, discrepancy, barcode and ad sections, and finally a
 * licensee acknowledgment. SuperHeader builds a header followed by a cut-here remittance stub.
 * ArInfoConverter builds a MobilePayment from an AR info record: the first word of its description
 * picks the payment type, and a regex for that type takes the rest of the text as the note or
 * reference number.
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
        private partial class ThermalInvoicePeerlessFormat
        {
            private void Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {
                // A review invoice that hides dollars gets "THIS IS NOT A FINAL INVOICE". Any
                // other review invoice gets "REVIEW INVOICE", and a normal invoice gets "Received
                // by:".
                var receivedByOrInvoice = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    receivedByOrInvoice = "THIS IS NOT A FINAL INVOICE";
                }
                // The receiver's name is blanked on review invoices. Whether this name is empty
                // later picks the row of the total box.
                var receivedByName = pi.IsReviewInvoice ? String.Empty : o.ReceivedBy;
                // Every Add in this section takes three values, one for each of the three column
                // specs. The amount format right-aligns in 11 characters with two decimals, so 5
                // prints as "       5.00" and 0.5 as "       0.50".
                var s = report
                    .AddSection("L1", "R69", "R80")
                    .Add(EightyProportionalUnders)
                    .Blank()
                    .Add(receivedByOrInvoice, "Total sales", String.Format("{0,11:#####0.00}", o.XSoldTotalDollars))
                    .Add(receivedByName, "Total credits", String.Format("{0,11:#####0.00}", o.XReturnedTotalDollars));
                Spooler.PrintTaxBreakdown(s, pi, o, "{0,11:#####0.00}");

                // The line appears if either the percent or the amount is non-zero. A percent of 5
                // gives the label "5% Customer discount".
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                {
                    var offInvoiceDiscountLabel = String.Format("{0}% Customer discount", o.OffInvoiceDiscPct);
                    s.Add(String.Empty, offInvoiceDiscountLabel, String.Format("{0,11:#####0.00}", o.DiscountAmt));
                }

                if (o.TotalAllFreightAndDeliveryCharges != 0)
                {
                    s.Add(String.Empty, "Delivery charge", String.Format("{0,11:#####0.00}", o.TotalAllFreightAndDeliveryCharges));
                }

                // POA counts only when POA is enabled and the order total is positive. POAAmount
                // is used, and when it is zero POAExpected takes its place, with 0 if that is
                // null. For example, a total of 100 with POAAmount 0 and POAExpected 25 gives POA
                // 25 and an invoice total of 125.
                decimal customerPoa = 0;
                if (pi.EnablePOA)
                {
                    if (o.TotalChargedOrCredited > 0)
                    {
                        customerPoa = o.POAAmount == 0 ? (o.POAExpected ?? 0) : o.POAAmount;
                    }

                    if (customerPoa > 0)
                    {
                        s.Add(String.Empty, "POA payment", String.Format("{0,11:#####0.00}", customerPoa));
                    }
                }

                var totalAfterPoa = String.Format("{0,11:#####0.00}", (o.TotalChargedOrCredited + customerPoa));
                // This is the same sum in currency format. It is what appears inside the box when
                // the invoice is not a hidden-dollar review.
                var post = String.Format("{0:C2}", o.TotalChargedOrCredited + customerPoa);

                s.Blank();
                s.Add(String.Empty, "Invoice total", totalAfterPoa);

                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    // The box starts one row lower when a receiver name is printed. A review
                    // invoice that hides dollars shows "DO NOT PAY" in place of the amount.
                    int boxLine = (String.IsNullOrEmpty(receivedByName)) ? 4 : 5;
                    s.AddBox(boxLine, 8, 1, 40, "DO NOT PAY");
                }
                else
                {
                    int boxLine = (String.IsNullOrEmpty(receivedByName)) ? 4 : 5;
                    s.AddBox(boxLine, 8, 1, 40, post);
                }
                var summaryPayments = new List<String>();

                // Runs when there are payment records or the order is EFT. An EFT order with no
                // records gets the branch further down.
                if ((p != null && p.Count > 0) || o.IsEft)
                {
                    // Unlike the large print peerless invoice, combine all check and other
                    // payment amounts into a single amount.
                    if (p != null && p.Count > 0)
                    {
                        // Every payment, whatever its type, is added into one sum printed as a
                        // single negative "Payment" line. Each payment also gets a text entry for
                        // the breakdown printed below the box.
                        var allPaymentsInOrder = 0m;

                        foreach (var pay in p)
                        {
                            allPaymentsInOrder += pay.PaymentAmount;
                            var pt = String.Empty;
                            switch (pay.PaymentType)
                            {
                                case MobileDatabase.ePaymentType.Check:
                                    pt = (String.IsNullOrEmpty(pay.CheckNumber) ? "Check" : "Check #" + pay.CheckNumber) + "  " + pay.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.Voucher:
                                    pt = (String.IsNullOrEmpty(pay.VoucherNumber) ? "Voucher" : "Voucher #" + pay.VoucherNumber) + "  " + pay.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.Cash:
                                    pt = (String.IsNullOrEmpty(pay.ReceiptNumber) ? "Cash" : "Cash receipt #" + pay.ReceiptNumber) + "  " + pay.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.EFT:
                                    pt = (String.IsNullOrEmpty(pay.ReceiptNumber) ? "EFT" : "EFT receipt #" + pay.ReceiptNumber) + "  " + pay.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.Coupon:
                                    pt = (String.IsNullOrEmpty(pay.CouponNumber) ? "Coupon" : "Coupon #" + pay.CouponNumber) + "  " + pay.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.CreditCard:
                                    pt = "Credit card  " + pay.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.CreditInvoice:
                                    // Credit invoices show CheckNumber as their reference.
                                    pt = "Credit invoice #" + pay.CheckNumber + "  " + pay.PaymentAmount.ToString("C");
                                    break;
                                default:
                                    pt = "Unknown payment type  " + pay.PaymentAmount.ToString("C");
                                    break;
                            }
                            if (!String.IsNullOrEmpty(pt))
                            {
                                summaryPayments.Add(pt);
                            }
                        }
                        s.Add(String.Empty, "Payment", String.Format("{0,11:#####0.00}", -allPaymentsInOrder));

                        if (o.EarlyPayDiscountAmt != 0)
                        {
                            s.Add(String.Empty, "Less term discount", String.Format("{0,11:#####0.00}", -o.EarlyPayDiscountAmt));
                        }

                        // The balance is the receivable left after the early-pay discount, plus
                        // POA, minus payments. For example, 120 + 0 − 150 = −30, which prints as
                        // "Credit". Zero or more prints as "Due".
                        var balance = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount
                                      + customerPoa - allPaymentsInOrder;

                        var label = balance < 0 ? "Credit" : "Due";

                        s.Add(String.Empty, label, String.Format("{0,11:#####0.00}", balance));
                    }
                    else
                    {
                        // An EFT order with no payment records shows the whole order total as
                        // paid. Payment terms with PaymentProcessing label it "CC Payment", any
                        // other terms "EFT Payment", and the amount due is always 0.
                        if (pi.GetPaymentTermsRecord(o.PaymentTermsNid).PaymentProcessing
                            == ePaymentProcessing.PaymentProcessing) 
                        {
                            s.Add(String.Empty, "CC Payment", String.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited));
                        }
                        else
                        {
                            s.Add(String.Empty, "EFT Payment", String.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited));
                        }
                        var balance = 0m;
                        s.Add(String.Empty, "Due", String.Format("{0,11:#####0.00}", balance));
                    }
                }
                // The savings line adds the order discount to the unit discounts and is skipped
                // when the sum is zero.
                var totcts = o.DiscountAmt + o.XUnitDisc;
                if (totcts != 0)
                {
                    s.Add(String.Empty, "Total discount savings", String.Format("{0,11:#####0.00}", totcts));
                }

                // This comes before the breakdown and notes so that they do not print over the
                // total box.
                s.EnsureNextLineIsBelowLastBox();

                if (summaryPayments.Count > 0)
                {
                    s.Blank();
                    s.Add("Payment breakdown", String.Empty, String.Empty);
                    foreach (var sp in summaryPayments)
                    {
                        s.Add("     " + sp, String.Empty, String.Empty);
                    }
                }

                // The prior balance prints only when non-zero, with the date of the last full
                // sync. The past-due amount prints only when positive.
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    decimal priorAccountBalance = pi.GetARBalance(o.ToCusNid);
                    decimal pastDueAmount = pi.GetPastDueAmount(o.ToCusNid);

                    s.Blank();
                    if (priorAccountBalance != 0)
                    {
                        s.Add(String.Format("*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}", priorAccountBalance, pi.TimeOfLastFullSync), string.Empty, string.Empty);
                    }
                    if (pastDueAmount > 0)
                    {
                        s.Add(String.Format("*** Past due: {0:C2}", pastDueAmount), string.Empty, string.Empty);
                    }
                }

                // print due date warning whether order is full payment or terms order
                if (o.EarlyPayDiscountAmtPossible > 0)
                {
                    // Shows the order total less the possible discount. For example, 200 − 4 = 196
                    // must be paid by EarlyPayByDate.
                    decimal postEarlyPayBalance = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
                    s.Blank();
                    s.Blank();
                    s.Add("*** TERM DISCOUNT AVAILABLE ***", String.Empty, String.Empty);
                    s.Add(String.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", postEarlyPayBalance, o.EarlyPayByDate), String.Empty, String.Empty);
                    s.Add(String.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), String.Empty, String.Empty);
                }

                if (pi.GetCusIDORFlag(o.ToCusNid))
                {
                    Spooler.PrintIDOR(pi, o, report);
                }
                // Discrepancies print only for return and adjustment orders, only when at least
                // one list has entries, and only when the handheld setting enables them.
                if (o.OrderType == eOrderType.Return || o.OrderType == eOrderType.Adjustment)
                {
                    List<Discrepency> returnDiscrepancies;
                    List<Discrepency> otherDiscrepancies;
                    Spooler.CollectDeliveryAndReturnDiscrepencies(o, out returnDiscrepancies, out otherDiscrepancies);
                    if (otherDiscrepancies.Count != 0 || returnDiscrepancies.Count != 0)
                    {
                        if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                        {
                            Spooler.SpoolInvoiceFooterPrintDiscrepencies(pi, report, returnDiscrepancies, otherDiscrepancies);
                        }
                    }
                }
                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                {
                    Spooler.SpoolInvoiceFooterUPCCodes(pi, report, o);
                }
                //always print ads
                Spooler.SpoolInvoiceFooterAds(pi, report);

                // A separate single-column section, so the acknowledgment text spans the full
                // width after the ads.
                report.AddSection("L1")
                    .Blank()
                    .Blank()
                    .Add("The undersigned licensee hereby acknowledges that all the")
                    .Add("alcoholic beverages itemized above have been ordered and were")
                    .Add("received on above date.");
            }

            /// <summary>
            /// Prints the company header lines and the invoice header, passing true to Header.
            /// After them comes a two-column invoice total, with collisions between columns 0 and 1
            /// prevented, and then a centered cut-here notice that separates the part returned with
            /// payment from the part the customer keeps.
            /// </summary>
            public void SuperHeader(
                PrintInfo pi,
                Order o,
                PrintReport report)
            {
                Spooler.SpoolInvoiceHeaderLines(pi, report, o.CompanyNid);
                Header(pi, o, report, true);
                var footer = report.AddSection("L1", "L17");
                footer.PreventCollisionBetween(0, 1);
                footer.Blank();
                footer.Add("Invoice total", String.Format("{0:C2}", o.InvoiceTotal));
                footer.Blank();

                var f = report.AddSection("C40");
                f.Blank();
                f.Add("Cut here - Please return this portion with your payment");
                f.Add(EightyProportionalDashes);
                f.Add("Keep bottom portion for your records");
                f.Blank();
                f.Blank();
            }

            // ReSharper disable InconsistentNaming
            private enum SubtotalsType
            // ReSharper restore InconsistentNaming
            {
                /// <summary>
                /// Values run 0 to 3 in the order they are declared.
                /// </summary>
                DeliveredAndFree = 0,
                Returned,
                Delivered,
                Free
            }
        }

        /// <summary>
        /// Turns downloaded AR info records into MobilePayment objects for invoice printing.
        /// </summary>
        public static class ArInfoConverter
        {
            /// <summary>
            /// Records with no CusPaymentNid give null. The amount is the negated balance, so a
            /// balance of −50 becomes a payment of 50.
            /// </summary>
            public static MobilePayment ToMobilePayment(MobileDatabase.Download.ArInfoRecord arInfoRecord)
            {
                if (!arInfoRecord.CusPaymentNid.HasValue)
                {
                    return null;
                }

                var payment = new MobilePayment
                {
                    PaymentAmount = -arInfoRecord.Balance,
                    PaymentNumber = arInfoRecord.CusPaymentNid.Value
                };


                var paymentType = GetPaymentType(arInfoRecord.FullDescription);

                var noteOrReferenceNumberRegex = GetNoteOrReferenceNumberRegex(paymentType);

                var noteOrReferenceNumber = GetNoteOrReferenceNumber(noteOrReferenceNumberRegex, arInfoRecord.FullDescription);

                payment.PaymentType = paymentType;
                payment.SetNoteOrReferenceNumber(noteOrReferenceNumber);

                return payment;
            }

            private static MobileDatabase.ePaymentType GetPaymentType(string fullDescription)
            {
                // Only the first space-separated word is checked, ignoring case. "Check #1234"
                // gives Check. Unknown words give CreditInvoice, and so does a leading space,
                // which makes the first word empty.
                var firstWord = fullDescription.Split(' ').FirstOrDefault();
                if (firstWord == null)
                {
                    return MobileDatabase.ePaymentType.CreditInvoice;
                }

                var paymentType = firstWord.ToLower();
                switch (paymentType)
                {
                    case "cash":
                        return MobileDatabase.ePaymentType.Cash;

                    case "check":
                        return MobileDatabase.ePaymentType.Check;

                    case "coupon":
                        return MobileDatabase.ePaymentType.Coupon;

                    case "voucher":
                        return MobileDatabase.ePaymentType.Voucher;
                }

                return MobileDatabase.ePaymentType.CreditInvoice;
            }

            /// <summary>
            /// These patterns ignore case and are not anchored, so each one matches its keyword
            /// anywhere in the text. Group 1 takes everything after it, and the check pattern also
            /// skips an optional '#'. For example, "Check #1234" captures "1234".
            /// </summary>
            private static readonly System.Text.RegularExpressions.Regex ReceiptNumberRegex = new System.Text.RegularExpressions.Regex(@"cash (.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            private static readonly System.Text.RegularExpressions.Regex CheckNumberRegex = new System.Text.RegularExpressions.Regex(@"check #?(.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            private static readonly System.Text.RegularExpressions.Regex CouponNumberRegex = new System.Text.RegularExpressions.Regex(@"coupon (.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            private static readonly System.Text.RegularExpressions.Regex VoucherNumberRegex = new System.Text.RegularExpressions.Regex(@"voucher (.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            private static readonly System.Text.RegularExpressions.Regex PaymentNoteRegex = new System.Text.RegularExpressions.Regex(@"payment (.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            /// <summary>
            /// Cash, check, coupon and voucher each have their own pattern. Every other type,
            /// including CreditInvoice, uses the "payment" pattern, so "Payment on account"
            /// captures "on account".
            /// </summary>
            private static System.Text.RegularExpressions.Regex GetNoteOrReferenceNumberRegex(MobileDatabase.ePaymentType paymentType)
            {
                switch (paymentType)
                {
                    case MobileDatabase.ePaymentType.Cash:
                        return ReceiptNumberRegex;

                    case MobileDatabase.ePaymentType.Check:
                        return CheckNumberRegex;

                    case MobileDatabase.ePaymentType.Coupon:
                        return CouponNumberRegex;

                    case MobileDatabase.ePaymentType.Voucher:
                        return VoucherNumberRegex;

                    default:
                        return PaymentNoteRegex;
                }
            }

            /// <summary>
            /// Gives null when the keyword and its following space are absent, so "Cash" alone
            /// gives null. Otherwise it gives the captured text, which may be empty, as "cash "
            /// gives "".
            /// </summary>
            private static string GetNoteOrReferenceNumber(System.Text.RegularExpressions.Regex regex, string fullDescription)
            {
                var match = regex.Match(fullDescription);
                if (!match.Success || match.Groups.Count < 2)
                {
                    return null;
                }

                var group = match.Groups[1];
                if (!group.Success)
                {
                    return null;
                }

                var value = group.Value;
                return value;
            }
        }
    }
}
