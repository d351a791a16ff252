/*
 * Prints the closing block of a thermal invoice into a three-column section. A received-by or
 * review label sits beside the sales, credits, tax, discount, delivery and invoice totals, and the
 * invoice total or a do-not-pay notice is drawn in a box. Recorded payments, or an EFT order
 * without them, add payment and balance lines; each payment's description is collected for a
 * breakdown printed below the box. Optional blocks follow, each gated by a setting or order field:
 * prior and past-due balances, a term-discount offer, IDOR, delivery discrepancies and barcodes.
 * Ads are always spooled last.
 */
namespace MobilePrinting
{
    using sollevik.PricingLogic;
    using MobileDatabase;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public static partial class Spooler
    {
        private partial class ThermalInvoiceTwoLineUPCWithBottles
        {
            private enum SubtotalsType
            {
                DeliveredAndFree,
                Returned,
                Delivered,
                Free
            }
            
            /// <summary>
            /// p may be null or empty; both are treated as having no recorded payments.
            /// </summary>
            private void Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {
                // A final invoice prints "Received by:" with o.ReceivedBy on the next row. A
                // review invoice leaves the name blank and prints REVIEW INVOICE, or THIS IS NOT A
                // FINAL INVOICE when review dollars are hidden.
                string receivedLabel = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    receivedLabel = "THIS IS NOT A FINAL INVOICE";
                }
                string receivedName = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;

                var detailsSection = report.AddSection("L1", "R69", "R80");
                detailsSection.Add(Spooler.EightyProportionalUnders);
                detailsSection.Add();
                // Amounts use {0,11:#####0.00}: right-aligned in 11 characters with two decimals
                // and no currency sign. For example, 1234.5 becomes "    1234.50".
                detailsSection.Add(receivedLabel, "Total sales", string.Format("{0,11:#####0.00}", o.XSoldTotalDollars));
                detailsSection.Add(receivedName, "Total credits", string.Format("{0,11:#####0.00}", o.XReturnedTotalDollars));
                PrintTaxBreakdown(detailsSection, pi, o, "{0,11:#####0.00}");

                // The discount line prints when either the percent or the amount is non-zero, so a
                // "0% Customer discount" label can appear beside a flat amount.
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                {
                    var discountLabel = string.Format("{0}% Customer discount", o.OffInvoiceDiscPct);
                    detailsSection.Add(string.Empty, discountLabel, string.Format("{0,11:#####0.00}", o.DiscountAmt));
                }

                if (o.TotalAllFreightAndDeliveryCharges != 0)
                {
                    detailsSection.Add(string.Empty, "Delivery charge", string.Format("{0,11:#####0.00}", o.TotalAllFreightAndDeliveryCharges));
                }

                string invoiceTotal = string.Format("{0,11:#####0.00}", o.TotalChargedOrCredited);
                string invoiceTotalFormatted = string.Format("{0:C2}", o.TotalChargedOrCredited);
                detailsSection.Add();
                detailsSection.Add(string.Empty, "Invoice total", invoiceTotal);
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    // The box row depends only on whether a received name exists, so review
                    // invoices always use the empty-name row. With review dollars hidden, the box
                    // holds DO NOT PAY instead of the currency-formatted total.
                    int row = string.IsNullOrEmpty(receivedName) ? 4 : 5;

                    detailsSection.AddBox(row, 8, 1, 40, "DO NOT PAY");
                }
                else
                {
                    int row = string.IsNullOrEmpty(receivedName) ? 4 : 5;

                    detailsSection.AddBox(row, 8, 1, 40, invoiceTotalFormatted);
                }

                // this will be used to prevent the AR/discount stuff from breaking out of the box above.
                var paymentListDetails = new List<string>();
                
                // The payment block prints when payments exist or the order is EFT. Recorded
                // payments take precedence over the EFT branch.
                if ((p != null && p.Count > 0) || o.IsEft)
                {
                    if (p != null && p.Count > 0)
                    {
                        var paymentTotal = 0M;
                        foreach (var mp in p)
                        {
                            paymentTotal += mp.PaymentAmount;
                            string temp = "";
                            // Each payment becomes one breakdown line. For example, a check
                            // numbered 1001 for 50 gives "Check #1001  " followed by 50 in
                            // currency format; a missing number drops the "#" part. Credit
                            // invoices take their number from CheckNumber, and unrecognised types
                            // still list their amount.
                            switch ((int)mp.PaymentType)
                            {
                                case (int)ePaymentType.Check:
                                    temp = (string.IsNullOrEmpty(mp.CheckNumber) ? "Check" : "Check #" + mp.CheckNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;

                                case (int)ePaymentType.Voucher:
                                    temp = (string.IsNullOrEmpty(mp.VoucherNumber) ? "Voucher" : "Voucher #" + mp.VoucherNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;

                                case (int)ePaymentType.Cash:
                                    temp = (string.IsNullOrEmpty(mp.ReceiptNumber) ? "Cash" : "Cash receipt #" + mp.ReceiptNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;

                                case (int)ePaymentType.EFT:
                                    temp = (string.IsNullOrEmpty(mp.ReceiptNumber) ? "EFT" : "EFT receipt #" + mp.ReceiptNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                    
                                case (int)ePaymentType.Coupon:
                                    temp = (string.IsNullOrEmpty(mp.CouponNumber) ? "Coupon" : "Coupon #" + mp.CouponNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                    
                                case (int)ePaymentType.CreditCard:
                                    temp = "Credit card  " + mp.PaymentAmount.ToString("C");
                                    break;
                                                                        
                                case (int)ePaymentType.CreditInvoice:
                                    temp = "Credit invoice #" + mp.CheckNumber + "  " + mp.PaymentAmount.ToString("C");
                                    break;

                                default:
                                    temp = "Unknown payment type  " + mp.PaymentAmount.ToString("C");
                                    break;
                            }
                            if (!string.IsNullOrEmpty(temp))
                            {
                                paymentListDetails.Add(temp);
                            }
                        }
                        // The payment total is printed negated so it reads as a deduction from the
                        // invoice total.
                        detailsSection.Add(string.Empty, "Payment", string.Format("{0,11:#####0.00}", -paymentTotal));

                        if (o.EarlyPayDiscountAmt != 0)
                        {
                            detailsSection.Add(string.Empty, "Less term discount", string.Format("{0,11:#####0.00}", -o.EarlyPayDiscountAmt));
                        }

                        // The balance is the receivable remaining after any early-pay discount,
                        // minus payments. For example, 120 remaining and 150 paid give -30,
                        // labelled Credit; zero or more is labelled Due.
                        var balanceDueLine = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - paymentTotal;
                        var label = balanceDueLine < 0 ? "Credit" : "Due";
                        detailsSection.Add(string.Empty, label, string.Format("{0,11:#####0.00}", balanceDueLine));
                    }
                    else 
                    {
                        // EFT order with no recorded payments: the whole invoice total shows as
                        // paid, by card on file or by EFT according to the payment terms, and Due
                        // is always 0.
                        var pt = pi.GetPaymentTermsRecord(o.PaymentTermsNid);
                        if (pt.PaymentProcessing == ePaymentProcessing.CreditCardOnFile)
                        {
                          detailsSection.Add(string.Empty, "CC Payment", string.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited));
                        }
                        else
                        {
                          detailsSection.Add(string.Empty, "EFT Payment", string.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited));
                        }

                        var balanceDueLine = 0M;
                        detailsSection.Add(string.Empty, "Due", string.Format("{0,11:#####0.00}", balanceDueLine));
                    }
                }
                // Savings combine the order discount with XUnitDisc and print whether or not there
                // are payments.
                var discount = o.DiscountAmt + o.XUnitDisc;
                if (discount != 0)
                {
                    detailsSection.Add(string.Empty, "Total discount savings", string.Format("{0,11:#####0.00}", discount));
                }

                // Moves the next line below the last drawn box, so the breakdown and the AR and
                // discount lines start underneath it.
                detailsSection.EnsureNextLineIsBelowLastBox();
                if (paymentListDetails.Count > 0)
                {
                    detailsSection.Add();
                    detailsSection.Add("Payment breakdown", string.Empty, string.Empty);
                    foreach (var step in paymentListDetails)
                    {
                        detailsSection.Add("     " + step, string.Empty, string.Empty);
                    }
                }

                // AR information
                // Some (decent sized) companies want the prior balance, total due, etc printed on all handheld invoices for driver accountability.
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    // When this setting is on, a blank line is added even if neither balance line
                    // prints. The prior balance prints only when non-zero, including negative
                    // values, and is dated by the last full sync. Past due prints only when
                    // positive.
                    var priorAccountBalance = pi.GetARBalance(o.ToCusNid);

                    decimal customersPastDueAmount = pi.GetPastDueAmount(o.ToCusNid);

                    string firstPastDueLine = string.Empty;
                    if (priorAccountBalance != 0)
                    {
                        firstPastDueLine = string.Format("*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}",
                                                         priorAccountBalance,
                                                         pi.TimeOfLastFullSync);
                    }

                    string secondPastDueLine = string.Empty;
                    if (customersPastDueAmount > 0)
                    {
                        secondPastDueLine = string.Format("*** Past due: {0:C2}",
                                                          customersPastDueAmount);
                    }
                    detailsSection.Add();
                    if (!string.IsNullOrEmpty(firstPastDueLine))
                    {
                        detailsSection.Add(firstPastDueLine, string.Empty, string.Empty);
                    }
                    if (!string.IsNullOrEmpty(secondPastDueLine))
                    {
                        detailsSection.Add(secondPastDueLine, string.Empty, string.Empty);
                    }
                }

                // Discount information
                if (o.EarlyPayDiscountAmtPossible > 0)
                {
                    // The offer pays the total minus the possible discount; for example, 200 with
                    // 4 possible offers 196 by EarlyPayByDate.
                    var eligiblePayoff = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;

                    detailsSection.Add();
                    detailsSection.Add();
                    detailsSection.Add("*** TERM DISCOUNT AVAILABLE ***", string.Empty, string.Empty);
                    detailsSection.Add(string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", eligiblePayoff, o.EarlyPayByDate), string.Empty, string.Empty);
                    detailsSection.Add(string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), string.Empty, string.Empty);
                }

                // Invoice delivery and other footer options
                if (pi.GetCusIDORFlag(o.ToCusNid))
                {
                    PrintIDOR(pi, o, report);
                }

                // Discrepancies are collected only for SWAP or Stop orders, and printed only if
                // any exist and the setting allows it.
                if (o.OrderType == eOrderType.SWAP || o.OrderType == eOrderType.Stop)
                {
                    List<Discrepency> dropDiscrepancies, pickupDiscrepancies;
                    CollectDeliveryAndReturnDiscrepencies(o, out dropDiscrepancies, out pickupDiscrepancies);
                    if (pickupDiscrepancies.Count != 0 || dropDiscrepancies.Count != 0)
                    {
                        if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                        {
                            SpoolInvoiceFooterPrintDiscrepencies(pi, report, dropDiscrepancies, pickupDiscrepancies);
                        }
                    }
                }

                // Barcodes print per customer flag, before the ads that always close the footer.
                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                {
                    SpoolInvoiceFooterUPCCodes(pi, report, o);
                }

                SpoolInvoiceFooterAds(pi, report);
            }
        }
    }
}
