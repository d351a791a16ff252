/*
 * Provides the pieces of a thermal invoice that write into a PrintReport. One method builds a
 * delivered or returned subtotal block of cases, kegs and misc with total gallons. Another writes
 * each order line as up to three rows plus a return reason. A third builds the footer: totals,
 * tax, discounts, a boxed total, payments and balance, account balance, a term-discount offer, and
 * optional blocks handed to other Spooler helpers. Each method receives the print info, order and
 * report as arguments rather than reading shared fields.
 */
using System;
using System.Collections.Generic;
using sollevik.PricingLogic;
using MobileDatabase;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoiceSingleLineNoUpcRetailPrice
        {
            /// <summary>
            /// Copies the order's precomputed sold or returned quantities and dollars into local
            /// variables; gallons is passed in and printed unchanged. For the Delivered or Free
            /// enum values neither switch has a case, so every figure stays 0 and no title line is
            /// printed.
            /// </summary>
            private void CaseKegSubtotals (PrintInfo pi, Order o, PrintReport report, decimal gallons, SubtotalsType subtotalType)
            {
                int casesQty = 0; decimal casesAmt = 0;
                int kegsQty = 0;  decimal kegsAmt = 0;
                int otherQty = 0; decimal otherAmt = 0;

                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        casesQty = o.XSoldCasesQty;
                        casesAmt = o.XSoldCasesDollars;
                        kegsQty = o.XSoldKegsQty;
                        kegsAmt = o.XSoldKegsDollars;
                        otherQty = o.XSoldOtherQty;
                        otherAmt = o.XSoldOtherDollars;
                        break;
                    case SubtotalsType.Returned:
                        casesQty = o.XReturnedCasesQty;
                        casesAmt = o.XReturnedCasesDollars;
                        kegsQty = o.XReturnedKegsQty;
                        kegsAmt = o.XReturnedKegsDollars;
                        otherQty = o.XReturnedOtherQty;
                        otherAmt = o.XReturnedOtherDollars;
                        break;
                }

                // Amounts are right-aligned in 11 characters with two decimals, so 1234.5 becomes
                // four spaces then "1234.50". Gallons use 9 characters, so 3.456 prints as "3.46"
                // padded on the left.
                string casesAmtStr = string.Format("{0,11:#####0.00}", casesAmt);
                string kegsAmtStr = string.Format("{0,11:#####0.00}", kegsAmt);
                string otherAmtStr = string.Format("{0,11:#####0.00}", otherAmt);
                string totalGalStr = String.Format("{0,9:#0.00}", gallons);

                var header = report.AddSection("L1");

                header.Add();

                switch(subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        header.Add("DELIVERED");
                        break;
                    case SubtotalsType.Returned:
                        header.Add("RETURNED");
                        break;
                }                

                header.Add();

                // Builds a six-column section. Collision prevention is requested for column pairs
                // 0–1, 1–2 and 4–5: label and quantity, quantity and amount, and the gallons label
                // and value.
                var section = report.AddSection("L1", "R11", "R23", "L24", "R69", "R80");

                section.PreventCollisionBetween(0, 1);
                section.PreventCollisionBetween(1, 2);
                section.PreventCollisionBetween(4, 5);

                section.Add("Cases", casesQty.ToString(), casesAmtStr, "", "", "");
                section.Add("Kegs", kegsQty.ToString(), kegsAmtStr, "", "", "");
                section.Add("Misc", otherQty.ToString(), otherAmtStr, "", "Total gallons", totalGalStr);
                // Three blank rows end the block.
                section.Add(); section.Add(); section.Add();
            }
            /// <summary>
            /// Writes one order line into an eight-column section: key, quantity, name, unit price,
            /// discount, deposit, retail price and total. A line with ItemNid 0 prints only its
            /// record name, in a single column.
            /// </summary>
            void LineWriter (PrintInfo pi, PrintReport.SectionLines w, OrderLine line)
            {
                if (line.ItemNid==0)
                {
                    w.Add(line.ItemRecName);
                    return;
                }

                // All money columns share Prc9Format, so their widths match from row to row.
                string unitPrice = string.Format(Prc9Format, line.UnitPrice);
                string lineTotal = string.Format(Prc9Format, line.XUnitPriceLessDiscPlusDeposit);
                string deppUnit = string.Format(Prc9Format, line.UnitDeposit);
                string disc = string.Format(Prc9Format, line.UnitDisc);
                string retailPrice = "";

                string itemName1, itemName2, itemName3;
                string discountOnlyString = GetDiscountOnlyString(line);
                // When QtyShipped is negative, the line total is negated before formatting. This
                // value is used only by the discount-only row.
                string lineTotalAdjustedForReturn = (line.QtyShipped < 0 ? string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit) : lineTotal);
                // The name width is 33 minus the length of the formatted unit price, so a
                // 9-character price leaves 24 characters for each of up to three name pieces.
                SplitRecName(line.ItemRecName, 33 - unitPrice.Length, out itemName1, out itemName2, out itemName3);

                string itemUpc1, itemUpc2, itemUpc3;
                // The key width is 10 minus the length of the signed quantity. A quantity of 12 or
                // -5 leaves 8 characters, even though a return later prints 5 without its sign.
                SplitRecName(line.ItemRecKey, 10 - line.QtyShipped.ToString().Length, out itemUpc1, out itemUpc2, out itemUpc3);

                // With the Ohio tax plugin, the retail price is (UnitPrice − UnitDisc) ÷ packs per
                // case × 1.25. For example, (30.00 − 2.00) ÷ 24 × 1.25 ≈ 1.4583. Zero packs per
                // case gives 0 instead of dividing by zero.
                if (pi.IsOhioTaxPluginInstalled)
                {
                    decimal packsPerCase = (decimal)pi.GetItemPacksPerCase(line.ItemNid);
                    decimal retailPriceNumber = new decimal(0);

                    if (packsPerCase == new decimal(0))
                    {
                        retailPriceNumber = new decimal(0);
                    }
                    else
                    {
                        retailPriceNumber = ((line.UnitPrice - line.UnitDisc) / packsPerCase * 1.25m);
                    }
                    // A retail value of zero or less leaves the retail column as an empty string.
                    if (retailPriceNumber > new decimal(0))
                    {
                        retailPrice = string.Format(Prc9Format, retailPriceNumber);
                    }
                }
                else
                {
                    // Otherwise, the retail price is looked up by the order's customer and the
                    // item. A null result is turned into −1 so that, like zero, it leaves the
                    // column blank.
                    var tmp = pi.GetProperRetailPrice(line.Parent.ToCusNid, line.ItemNid);
                    decimal retailPriceNumber = tmp == null ? (decimal)-1 : (decimal)tmp;
                    if (retailPriceNumber > 0)
                    {
                        retailPrice = string.Format(Prc9Format, retailPriceNumber);
                    }
                }

                // A line with discount-only text prints as one row: the text sits in the name
                // column and the adjusted total in the last column, with no key, quantity or price
                // columns.
                if (!String.IsNullOrEmpty(discountOnlyString))
                {
                    w.Add(String.Empty, string.Empty, discountOnlyString, string.Empty, string.Empty, string.Empty, string.Empty, lineTotalAdjustedForReturn);
                }
                else
                {
                    // For returns, only the quantity and the total are negated. Unit price,
                    // discount, deposit and retail print as stored.
                    if (line.QtyShipped < 0)
                    {
                        string deppUnitNegative = string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit);
                        int qtyShippedNegative = -line.QtyShipped;

                        w.Add(itemUpc1, qtyShippedNegative.ToString(), itemName1, unitPrice, disc, deppUnit, retailPrice, deppUnitNegative);
                        // Continuation rows are added only when the name piece or the key piece
                        // for that row has text, so short names take a single row.
                        if (itemName2 != "" || itemUpc2 != "")
                        {
                            w.Add(itemUpc2, string.Empty, itemName2, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                        }
                        if (itemName3 != "" || itemUpc3 != "")
                        {
                            w.Add(itemUpc3, string.Empty, itemName3, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                        }
                    }
                    else
                    {
                        w.Add(itemUpc1, line.QtyShipped.ToString(), itemName1, unitPrice, disc, deppUnit, retailPrice, lineTotal);
                        if (itemName2 != "" || itemUpc2 != "")
                        {
                            w.Add(itemUpc2, string.Empty, itemName2, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                        }
                        if (itemName3 != "" || itemUpc3 != "")
                        {
                            w.Add(itemUpc3, string.Empty, itemName3, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                        }
                    }
                }

                // Every negative-quantity line, discount-only rows included, gets a return reason
                // row after its other rows.
                if (line.QtyShipped < 0)
                {
                    w.Add("Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid));
                }
            }

            /// <summary>
            /// Writes the invoice footer into one three-column section. The steps run in order:
            /// totals, tax, discount and delivery rows, the invoice total, a boxed amount,
            /// payments, balance and savings. Text blocks placed below the box follow, and helper
            /// blocks for the tax department, discrepancies, barcodes and ads come last.
            /// </summary>
            void Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {
                // Review invoices replace the "Received by:" label. Without dollars shown, the
                // label reads "THIS IS NOT A FINAL INVOICE". The receiver's name prints only on
                // non-review invoices.
                string leftFootHeader1 = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";

                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    leftFootHeader1 = "THIS IS NOT A FINAL INVOICE";
                }

                string leftFootHeader2 = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;
                var topright = report.AddSection("L1", "R69", "R80");

                topright.Add(EightyProportionalUnders);
                topright.Add();
                topright.Add(leftFootHeader1, "Total sales",    string.Format("{0,11:#####0.00}", o.XSoldTotalDollars));
                topright.Add(leftFootHeader2, "Total credits",  string.Format("{0,11:#####0.00}", o.XReturnedTotalDollars));

                // Tax rows are added by the shared helper into the same section, using the same
                // 11-wide number format.
                Spooler.PrintTaxBreakdown(topright, pi, o, "{0,11:#####0.00}");

                // The customer discount row prints when either the percentage or the amount is
                // nonzero. The percentage is inserted with default formatting.
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                {
                    string discountLabel = string.Format("{0}% Customer discount", o.OffInvoiceDiscPct);
                    topright.Add("", discountLabel, string.Format("{0,11:#####0.00}", o.DiscountAmt));
                }
                if (o.TotalAllFreightAndDeliveryCharges != 0)
                {
                    topright.Add("", "Delivery charge", string.Format("{0,11:#####0.00}", o.TotalAllFreightAndDeliveryCharges));
                }
                string revAmtStr = string.Format("{0,11:#####0.00}", o.TotalChargedOrCredited);
                // This currency-formatted copy of the total, with its symbol and culture set by
                // the current culture, is used only in the box text.
                string revAmtStrWithDollarSymbol = string.Format("{0:C2}", o.TotalChargedOrCredited);
                
                topright.Add();
                topright.Add("", "Invoice total", revAmtStr);

                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    // The box row is 4 when there is no receiver name and 5 otherwise. Both
                    // branches place the box the same way and differ only in text: "DO NOT PAY" or
                    // the currency total.
                    int boxRow = string.IsNullOrEmpty(leftFootHeader2) ? 4 : 5;
                    topright.AddBox(boxRow, 8, 1, 40, "DO NOT PAY");
                }
                else
                {
                    int boxRow = string.IsNullOrEmpty(leftFootHeader2) ? 4 : 5;
                    topright.AddBox(boxRow, 8, 1, 40, revAmtStrWithDollarSymbol);
                }

                List<string> paymentBreakdown = new List<string>();

                // Payment rows appear only when payment records exist or the order is marked EFT.
                if ((p != null && p.Count > 0) || o.IsEft)
                {
                    if (p != null && p.Count > 0)
                    {
                        decimal paymentTotal = 0;

                        foreach (MobilePayment payment in p)
                        {
                            // Every payment is added to the total, including ones of an unknown
                            // type.
                            paymentTotal += (decimal)payment.PaymentAmount;
                            {
                                var result = "";
                                switch (payment.PaymentType)
                                {
                                    case ePaymentType.Check:
                                        // Each breakdown entry is the type label, plus the number
                                        // when there is one, then two spaces and the currency
                                        // amount. A check numbered 1042 for 50 prints as "Check
                                        // #1042  $50.00" in a US culture.
                                        result = (String.IsNullOrEmpty(payment.CheckNumber) ? "Check" : "Check #" + payment.CheckNumber) + "  " + ((decimal)payment.PaymentAmount).ToString("C");
                                        break;
                                    case ePaymentType.Voucher:
                                        result = (String.IsNullOrEmpty(payment.VoucherNumber) ? "Voucher" : "Voucher #" + payment.VoucherNumber) + "  " + ((decimal)payment.PaymentAmount).ToString("C");
                                        break;
                                    case ePaymentType.Cash:
                                        result = (String.IsNullOrEmpty(payment.ReceiptNumber) ? "Cash" : "Cash receipt #" + payment.ReceiptNumber) + "  " + ((decimal)payment.PaymentAmount).ToString("C");
                                        break;
                                    case ePaymentType.EFT:
                                        result = (String.IsNullOrEmpty(payment.ReceiptNumber) ? "EFT" : "EFT receipt #" + payment.ReceiptNumber) + "  " + ((decimal)payment.PaymentAmount).ToString("C");
                                        break;
                                    case ePaymentType.Coupon:
                                        result = (String.IsNullOrEmpty(payment.CouponNumber) ? "Coupon" : "Coupon #" + payment.CouponNumber) + "  " + ((decimal)payment.PaymentAmount).ToString("C");
                                        break;
                                    case ePaymentType.CreditCard:
                                        result = "Credit card" + "  " + ((decimal)payment.PaymentAmount).ToString("C");
                                        break;
                                    case ePaymentType.CreditInvoice:
                                        // A credit-invoice entry takes its number from CheckNumber
                                        // and always shows "#", even when that number is empty.
                                        result = "Credit invoice #" + payment.CheckNumber + "  " + ((decimal)payment.PaymentAmount).ToString("C");
                                        break;
                                    default:
                                        result = "Unknown payment type" + "  " + ((decimal)payment.PaymentAmount).ToString("C");
                                        break;
                                }
                                // Every case sets a non-empty string, so each payment gets a
                                // breakdown entry.
                                if (!String.IsNullOrEmpty(result))
                                {
                                    paymentBreakdown.Add(result);
                                }
                            }
                        }
                        
                        // The payment total prints negated, so it reads as a deduction under the
                        // invoice total.
                        topright.Add("", "Payment", string.Format("{0,11:#####0.00}", -paymentTotal));
                        
                        if (o.EarlyPayDiscountAmt != 0)
                        {
                            topright.Add("", "Less term discount", string.Format("{0,11:#####0.00}", -o.EarlyPayDiscountAmt));
                        }

                        // Balance is the receivable left after the early-pay discount, minus
                        // payments. For example, 100 receivable with 120 paid gives −20, labelled
                        // "Credit".
                        decimal balance = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - paymentTotal;
                        string creditOrDue = balance < 0 ? "Credit" : "Due";
                        topright.Add("", creditOrDue, string.Format("{0,11:#####0.00}", balance));

                    }
                    else
                    {
                        // Credit card or EFT
                        if (pi.GetPaymentTermsRecord(o.PaymentTermsNid).PaymentProcessing == ePaymentProcessing.CreditCardOnFile)
                        {
                            // With no payment records on an EFT order, the payment-terms record
                            // picks between the "CC Payment" and "EFT Payment" labels. Either way
                            // the negated invoice total is shown and "Due" is always 0.
                            topright.Add("", "CC Payment", string.Format("{0,11:#####0.00}",-o.TotalChargedOrCredited));
                        }
                        else
                        {
                            topright.Add("", "EFT Payment", string.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited));
                        }

                        decimal terms = 0;
                        topright.Add("", "Due", string.Format("{0,11:#####0.00}", terms));
                    }
                }

                // Total savings adds the order-level discount amount to the order's line-level
                // unit discount total.
                decimal totalDiscount = o.DiscountAmt + o.XUnitDisc;
                if (totalDiscount != 0)
                {
                    topright.Add("", "Total discount savings", string.Format("{0,11:#####0.00}", totalDiscount));
                }

                // This is called before the breakdown and later text so those rows start below the
                // drawn box rather than beside it.
                topright.EnsureNextLineIsBelowLastBox();

                if (paymentBreakdown.Count > 0)
                {
                    topright.Add();
                    topright.Add("Payment breakdown", String.Empty, String.Empty);
                    foreach (var pb in paymentBreakdown)
                    {
                        topright.Add("     " + pb, String.Empty, String.Empty);
                    }
                }

                // When enabled, the prior balance prints when nonzero, dated by the last full
                // sync. Past due prints only when it is positive.
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    decimal priorAccountBalance = pi.GetARBalance(o.ToCusNid);
                    decimal priorAmountPastDue = pi.GetPastDueAmount(o.ToCusNid);
                    topright.Add();
                    if (priorAccountBalance != 0)
                    {
                        topright.Add(string.Format("*** Prior account balance {0:C2} as of {1:MM/dd/yyyy}", priorAccountBalance, pi.TimeOfLastFullSync), String.Empty, String.Empty);
                    }
                    if (priorAmountPastDue > 0)
                    {
                        topright.Add(string.Format("*** Past due {0:C2}", priorAmountPastDue), String.Empty, String.Empty);
                    }
                }
                if (o.EarlyPayDiscountAmtPossible > 0)
                {
                    // The offer shows the total minus the possible discount. For example, a 200.00
                    // total with a 4.00 discount reads "Pay only $196.00".
                    decimal newBalance = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;

                    topright.Add();
                    topright.Add();
                    topright.Add("*** TERM DISCOUNT AVAILABLE ***", String.Empty, String.Empty);
                    topright.Add(string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", newBalance, o.EarlyPayByDate), String.Empty, String.Empty);
                    topright.Add(string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), String.Empty, String.Empty);
                }

                if (pi.GetCusIDORFlag(o.ToCusNid))
                {
                    Spooler.PrintIDOR(pi, o, report);
                }

                // Discrepancies are collected only for the two order-return types. They print only
                // when the print flag is on and at least one delivery or return discrepancy
                // exists.
                if (o.OrderType == eOrderType.OrderReturn
                 || o.OrderType == eOrderType.StampedOrderReturn)
                {
                    List<Discrepency> deliveryLines;
                    List<Discrepency> returnLines;
                    Spooler.CollectDeliveryAndReturnDiscrepencies(o, out deliveryLines, out returnLines);
                    if (returnLines.Count != 0 || deliveryLines.Count != 0)
                    {
                        if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                            Spooler.SpoolInvoiceFooterPrintDiscrepencies(pi, report, deliveryLines, returnLines);
                    }
                }

                // Barcodes depend on a per-customer flag, while the ads block is always spooled
                // last.
                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                {
                    Spooler.SpoolInvoiceFooterUPCCodes(pi, report, o);
                }

                Spooler.SpoolInvoiceFooterAds(pi, report);
            }

            /// <summary>
            /// Only DeliveredAndFree and Returned are handled by CaseKegSubtotals. The other two
            /// values fall through both of its switches.
            /// </summary>
            private enum SubtotalsType
            {
                DeliveredAndFree = 0,
                Returned = 1,
                Delivered = 2,
                Free = 3,
            }
        }
    }
}
