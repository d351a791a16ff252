/*
 * Lays out thermal printer reports: the body and footer of the default format 2 invoice, a recap
 * of non-service visits, and the header and body of a two-line UPC invoice. The invoice body
 * splits the order's lines into delivered, free and picked-up index lists and prints a section for
 * each non-empty list. Each line goes through one line writer that can restate quantities and unit
 * prices in eaches. The footer then adds totals, the tax breakdown, payments, balances and
 * trailing sections. All output is added to PrintReport sections, built from column specs, in the
 * order the rows should appear.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using MobileDatabase;
using sollevik;
using sollevik.PricingLogic;

namespace MobilePrinting
{
    public static partial class Spooler
    {

        private partial class ThermalInvoiceDefaultFormat2
        {
            #region body


            /// <summary>
            /// Prints up to three groups in a fixed order: delivered, free, then picked up, each
            /// with its own subtotal. All three groups share one section, so they share one column
            /// layout and one choice of UPC, four-decimal and eaches settings.
            /// </summary>
            private void SpoolDefault2Body(PrintInfo pi, Order o, PrintReport report)
            {

                decimal qty;
                List<int> dels, frees, picks;
                // The three lists hold indexes into o.OrderLines, not the lines themselves.
                Spooler.SplitDelFreeReturns(pi, o, out dels, out frees, out picks, out qty);

                bool printUPCInsteadOfRecKeyOnHHFlag = pi.PrintUpcInsteadOfRecKeyOnHHFlag(o.ToCusNid);

                // Four-decimal pricing needs both the setting and at least one line whose price,
                // discount or deposit is changed by Round2. If every value already equals its
                // Round2 result, the invoice keeps the two-decimal layout even when four decimals
                // are configured.
                bool anyNonRoundedPrices = o.OrderLines.Any(x => x.UnitPrice != sollevik.Numbers.Round2(x.UnitPrice) || x.UnitDisc != sollevik.Numbers.Round2(x.UnitDisc) || x.UnitDeposit != sollevik.Numbers.Round2(x.UnitDeposit));
                bool printFourDecimalPricingOnHHFlag = pi.NumberOfDecimalsInLineItemPrices == 4 && anyNonRoundedPrices;
                // Eaches mode is chosen per customer and company by the handheld invoice format,
                // and it drives every quantity and unit price conversion below.
                bool eachesInsteadOfSaleUnitOnHandheld = pi.GetHandheldInvoiceFormat(o.ToCusNid, o.CompanyNid) == eHandheldInvoiceFormat.DefaultLandscapeWithEaches;

                PrintReport.SectionLines w = null;

                // The four-decimal layout moves the item and pack columns two positions left
                // (37/40 instead of 39/42). The line writer matches this by giving the name two
                // fewer characters (29 instead of 31).
                if (printFourDecimalPricingOnHHFlag)
                {
                    w = report.AddSection(
                   new string[]
                     {
                         "L1",        "R37",       "L40",    "R56",      "R65",    "R71",    "R80"
                     }
                );
                }
                else
                {
                    w = report.AddSection(
                    new string[]
                  {
                      "L1",        "R39",           "L42",    "R56",      "R65",    "R71",    "R80"
                  }
                 );
                }

                // Only the name, item, pack and price columns are guarded against collisions; the
                // discount, quantity and amount columns are not.
                w.PreventCollisionBetween(0, 1);
                w.PreventCollisionBetween(1, 2);
                w.PreventCollisionBetween(2, 3);

                // The first non-empty group prints the full column headings. Later groups print
                // their label with a rule in place of the headings, because the headings already
                // appear above.
                if (dels.Count > 0)
                {
                    if (printUPCInsteadOfRecKeyOnHHFlag)
                    {
                        w.Add("Delivered Goods", "UPC", "Pack", "Price", "Disc", "Qty", "Amount");
                    }
                    else
                    {
                        w.Add("Delivered Goods", "Item", "Pack", "Price", "Disc", "Qty", "Amount");
                    }
                    w.Add();
                    decimal totalQty = 0, totalAmount = 0;
                    foreach (int i in dels)
                    {
                        sollevik.PricingLogic.OrderLine s = o.OrderLines[i];
                        DefaultInvoice2LineWriter(pi, w, s, printUPCInsteadOfRecKeyOnHHFlag, printFourDecimalPricingOnHHFlag, eachesInsteadOfSaleUnitOnHandheld);
                        // Discount-only lines add nothing to the quantity total but still add to
                        // the amount total. The amount total includes deposits, while each row's
                        // Amount column shows XUnitPriceLessDisc without the deposit.
                        totalQty += s.IsDiscountOnlyLine ? 0 : ConvertToEaches(pi, s.ItemNid, eachesInsteadOfSaleUnitOnHandheld, s.QtyShipped);
                        totalAmount += s.XUnitPriceLessDiscPlusDeposit;
                    }
                    w.Add();
                    // Right-aligned in 10 characters with two decimals, so 1234.5 prints as "
                    // 1234.50".
                    string totalAmtString = string.Format("{0,10:#####0.00}", totalAmount);
                    // The quantity prints with up to two decimals and no trailing zeros: 12 prints
                    // as "12" and 7.5 as "7.5".
                    w.Add("", "", "", "Total Delivered", "", totalQty.ToString("0.##"), totalAmtString);
                    w.Add();
                }
                if (frees.Count > 0)
                {
                    // This branch depends on whether a delivered section was already printed
                    // above.
                    if (dels.Count > 0)
                    {
                        w.Add("Free Goods", "", "", "", "", "", "_____________________________________________________________________");
                    }
                    else if (printUPCInsteadOfRecKeyOnHHFlag)
                    {
                        w.Add("Free Goods", "UPC", "Pack", "Price", "Disc", "Qty", "Amount");
                    }
                    else
                    {
                        w.Add("Free Goods", "Item", "Pack", "Price", "Disc", "Qty", "Amount");
                    }
                    w.Add();
                    decimal totalQty = 0, totalAmount = 0;
                    foreach (int i in frees)
                    {
                        sollevik.PricingLogic.OrderLine s = o.OrderLines[i];
                        DefaultInvoice2LineWriter(pi, w, s, printUPCInsteadOfRecKeyOnHHFlag, printFourDecimalPricingOnHHFlag, eachesInsteadOfSaleUnitOnHandheld);
                        totalQty += s.IsDiscountOnlyLine ? 0 : ConvertToEaches(pi, s.ItemNid, eachesInsteadOfSaleUnitOnHandheld, s.QtyShipped);
                        totalAmount += s.XUnitPriceLessDiscPlusDeposit;
                    }
                    w.Add();
                    string totalAmtString = string.Format("{0,10:#####0.00}", totalAmount);
                    w.Add("", "", "", "Total Free Goods", "", totalQty.ToString("0.##"), totalAmtString);
                    w.Add();
                }
                if (picks.Count > 0)
                {
                    // Picked-up goods print the full headings only when neither of the two groups
                    // before them printed anything.
                    if (dels.Count > 0 || frees.Count > 0)
                    {
                        w.Add("Picked Up", "", "", "", "", "", "_____________________________________________________________________");
                    }
                    else if (printUPCInsteadOfRecKeyOnHHFlag)
                    {
                        w.Add("Picked Up", "UPC", "Pack", "Price", "Disc", "Qty", "Amount");
                    }
                    else
                    {
                        w.Add("Picked Up", "Item", "Pack", "Price", "Disc", "Qty", "Amount");
                    }
                    w.Add();
                    decimal totalQty = 0, totalAmount = 0;
                    foreach (int i in picks)
                    {
                        sollevik.PricingLogic.OrderLine s = o.OrderLines[i];
                        DefaultInvoice2LineWriter(pi, w, s, printUPCInsteadOfRecKeyOnHHFlag, printFourDecimalPricingOnHHFlag, eachesInsteadOfSaleUnitOnHandheld);
                        totalQty += s.IsDiscountOnlyLine ? 0 : ConvertToEaches(pi, s.ItemNid, eachesInsteadOfSaleUnitOnHandheld, s.QtyShipped);
                        totalAmount += s.XUnitPriceLessDiscPlusDeposit;
                    }
                    w.Add();
                    string totalAmtString = string.Format("{0,10:#####0.00}", totalAmount);
                    w.Add("", "", "", "Total Picked Up", "", totalQty.ToString("0.##"), totalAmtString);
                    w.Add();
                }
            }
            
            /// <summary>
            /// Multiplies a shipped quantity by the eaches factor and rounds with Round2. Example:
            /// 3 units with a factor of 24 gives 72. With eaches off the factor is 1, so the
            /// quantity passes through unchanged.
            /// </summary>
            private decimal ConvertToEaches(PrintInfo pi, int itemNid, bool eachesInsteadOfSaleUnit, int qtyToConvert)
            {
                decimal conversion = GetEachesConversion(pi, itemNid, eachesInsteadOfSaleUnit);
                return Numbers.Round2(qtyToConvert * conversion);
            }

            /// <summary>
            /// Divides a per-unit price, discount or deposit by the same factor that
            /// ConvertToEaches multiplies by, so price times quantity keeps the same value.
            /// Example: 36.00 per unit with a factor of 24 gives 1.50, or 1.5000 with four-decimal
            /// pricing.
            /// </summary>
            private decimal ConvertToPerEach(PrintInfo pi, int itemNid, bool eachesInsteadOfSaleUnit, bool fourDecimalPricing, decimal qtyToConvert)
            {
                decimal conversion = GetEachesConversion(pi, itemNid, eachesInsteadOfSaleUnit);
                return Numbers.Round(qtyToConvert / conversion, fourDecimalPricing ? 4 : 2);
            }

            /// <summary>
            /// Returns the number of eaches in one sale unit, or 1 whenever eaches mode is off or a
            /// pack count needed for the calculation is zero. The zero checks come before the
            /// division, so neither the division here nor the one in ConvertToPerEach gets a zero
            /// divisor from these counts.
            /// </summary>
            private decimal GetEachesConversion(PrintInfo pi, int itemNid, bool eachesInsteadOfSaleUnit)
            {
                if (eachesInsteadOfSaleUnit == false)
                {
                    return 1;
                }

                int packsPerUnit = pi.GetItemPacksPerCase(itemNid);

                if (packsPerUnit == 0)
                {
                    return 1;
                }

                bool altPackIsFractionOfPrimaryPack = pi.GetAltPackIsFractionOfPrimaryPack(itemNid);
                decimal altPackCaseCount = pi.GetAltPackCaseCount(itemNid);

                if (altPackCaseCount == 0)
                {
                    return 1;
                }

                decimal eachesPerUnit;
                if (altPackIsFractionOfPrimaryPack)
                {
                    // Eaches per sale unit. When the alternate pack is a fraction of the primary
                    // pack, divide; otherwise multiply. Example: 24 packs per unit with an
                    // alternate case count of 2 gives 12 as a fraction, or 48 as a multiple. A
                    // zero alternate case count returns 1 above, as with zero packs per unit.
                    eachesPerUnit = packsPerUnit / altPackCaseCount;
                }
                else
                {
                    eachesPerUnit = (packsPerUnit * altPackCaseCount);
                }

                return eachesPerUnit;
            }
            
            /// <summary>
            /// Writes one order line as one or more rows: the main row, up to two name continuation
            /// rows, an optional deposit row and, for negative quantities, a reason row.
            /// </summary>
            private void DefaultInvoice2LineWriter(PrintInfo pi, PrintReport.SectionLines w, sollevik.PricingLogic.OrderLine line,
                bool printUPCInsteadOfRecKey, bool fourDecimalPricing, bool eachesInsteadOfSaleUnit)
            {
                string name, namePart2, namePart3;

                string itemIdToPrint = "";
                // With UPC printing on, a missing or empty UPC prints as "-". With it off, the
                // placeholder is ignored and the item's rec key is printed instead.
                if (printUPCInsteadOfRecKey)
                {
                    itemIdToPrint = pi.GetItemRetailUpc(line.ItemNid);
                }
                if (string.IsNullOrEmpty(itemIdToPrint))
                {
                    itemIdToPrint = "-";
                }

                string trueItemIdToPrint = printUPCInsteadOfRecKey ? itemIdToPrint : line.ItemRecKey;

                // A line with no item prints only its name and returns early, so it gets no reason
                // row even when its quantity is negative.
                if (line.ItemNid == 0)
                {
                    w.Add(line.ItemRecName, "", "", "", "", "", "");
                    return;
                }

                if (fourDecimalPricing)
                {
                    // The name width shrinks by the length of the printed item id. Example: a
                    // five-character UPC leaves 31 - 5 = 26 characters for the first name part in
                    // the two-decimal layout. Whatever does not fit goes into namePart2 and
                    // namePart3.
                    SplitRecName(line.ItemRecName, 29 - trueItemIdToPrint.Length, out name, out namePart2, out namePart3);
                }
                else
                {
                    SplitRecName(line.ItemRecName, 31 - trueItemIdToPrint.Length, out name, out namePart2, out namePart3);
                }

                // Price, discount and deposit are each divided by the eaches factor separately, so
                // each can round on its own at two or four decimals.
                decimal convertedUnitPrice = ConvertToPerEach(pi, line.ItemNid, eachesInsteadOfSaleUnit, fourDecimalPricing, line.UnitPrice);
                decimal convertedUnitDisc = ConvertToPerEach(pi, line.ItemNid, eachesInsteadOfSaleUnit, fourDecimalPricing, line.UnitDisc);
                decimal convertedUnitDeposit = ConvertToPerEach(pi, line.ItemNid, eachesInsteadOfSaleUnit, fourDecimalPricing, line.UnitDeposit);

                string unitPriceString = fourDecimalPricing ? string.Format("{0,11:###0.0000}", convertedUnitPrice) : string.Format(Prc9Format, convertedUnitPrice);
                string amtString = string.Format("{0,10:###0.00}", line.XUnitPriceLessDisc);
                string unitDiscString = fourDecimalPricing ? string.Format("{0,9:##0.0000}", convertedUnitDisc
                    ) : string.Format(Prc9Format, convertedUnitDisc
                    );
                string unitDepositString = fourDecimalPricing ? string.Format("{0,9:###0.0000}", convertedUnitDeposit) : string.Format(Prc9Format, convertedUnitDeposit);
                // The extended deposit keeps four decimals only in the four-decimal layout.
                // Otherwise it uses the same 10-wide, two-decimal format as the totals.
                string depostAmtString = fourDecimalPricing ? string.Format("{0,10:###0.0000}", line.XUnitDeposit) : string.Format("{0,10:#####0.00}", line.XUnitDeposit);
                string discountOnlyString = GetDiscountOnlyString(line);
                // On returns, the amount comes from the negated price-less-discount-plus-deposit
                // value in the price format. Otherwise it is the same amount string the main row
                // uses.
                string discountOnlyAmtString = line.QtyShipped < 0 ? string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit) : amtString;

                decimal qty = ConvertToEaches(pi, line.ItemNid, eachesInsteadOfSaleUnit, line.QtyShipped);

                // When the line has a discount-only label, only that label and its amount print,
                // replacing the item, pack, price, name continuation and deposit rows.
                if (!string.IsNullOrEmpty(discountOnlyString))
                {
                    w.Add(discountOnlyString, "", "", "", "", "", discountOnlyAmtString);
                }
                else
                {
                    w.Add(name, trueItemIdToPrint, line.ItemPackName, unitPriceString, unitDiscString, qty.ToString("0.##"), amtString);

                    // Continuation rows print only for name parts that SplitRecName filled in.
                    if (namePart2 != "")
                    {
                        w.Add(namePart2, "", "", "", "", "", "");
                    }
                    if (namePart3 != "")
                    {
                        w.Add(namePart3, "", "", "", "", "", "");
                    }
                    // The deposit row appears only when the per-unit deposit is non-zero, with
                    // DPST in the quantity column.
                    if (line.UnitDeposit != 0)
                    {
                        w.Add("", "", "", unitDepositString, "", "DPST", depostAmtString);
                    }
                }

                // Any negative shipped quantity adds a reason row from the line's write-off id,
                // whether or not the line is discount-only.
                if (line.QtyShipped < 0)
                {
                    w.Add("Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid));
                }
            }

            #endregion body

            #region footer

            /// <summary>
            /// Prints the totals block, places a box holding either the invoice total or a DO NOT
            /// PAY warning, then prints payments, the discount savings, the payment breakdown,
            /// balances, the term discount offer, and the IDOR, discrepancy, barcode and ad
            /// sections, in that order.
            /// </summary>
            private void SpoolDefault2Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {
                // There are three cases. A final invoice shows "Received by:" with the receiver's
                // name under it. A review invoice shows "REVIEW INVOICE" with no name. A review
                // invoice with dollars hidden shows the not-final warning instead.
                string leftSideLine = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
                if (pi.IsReviewInvoice && pi.HandheldShowDollarsForInvoiceReview == false)
                {
                    leftSideLine = "THIS IS NOT A FINAL INVOICE";
                }
                string leftSideName = pi.IsReviewInvoice ? "" : o.ReceivedBy;

                
                PrintReport.SectionLines w = report.AddSection("L1", "R69", "R80");
                w.Add();
                w.Add("", "", "_____________________________________________________________________");
                w.Add(leftSideLine, "Total Less Deposits", string.Format("{0,10:#####0.00}", o.XUnitPriceLessDisc));
                w.Add(leftSideName, "Total Deposits Collected", string.Format("{0,10:#####0.00}", o.XUnitDepositCharged));
                // The credited deposit amount is negated, so redeemed deposits print as a
                // deduction.
                w.Add("", "Total Deposits Redeemed", string.Format("{0,10:#####0.00}", -o.XUnitDepositCredited));
                Spooler.PrintTaxBreakdown(w, pi, o, "{0,10:#####0.00}");
                
                // The discount row prints when either the percentage or the amount is non-zero, so
                // a 0% label can appear next to a non-zero amount.
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                {
                    string temp = string.Format("{0}% Customer Discount", o.OffInvoiceDiscPct);
                    w.Add("", temp, string.Format("{0,10:#####0.00}", o.DiscountAmt));
                }
                if (o.TotalAllFreightAndDeliveryCharges != 0)
                {
                    w.Add("", "Delivery Charge", string.Format("{0,10:#####0.00}", o.TotalAllFreightAndDeliveryCharges));
                }
                string totalString = string.Format("{0,10:#####0.00}", o.TotalChargedOrCredited);
                // Uses the current culture's currency format with two decimals. This string fills
                // the box, while totalString fills the column.
                string totalDecimal = string.Format("{0:C2}", o.TotalChargedOrCredited);

                w.Add();
                w.Add("", "Invoice Total", totalString);
                if (pi.IsReviewInvoice && pi.HandheldShowDollarsForInvoiceReview == false)
                {
                    // The box row depends on whether the received-by name is empty. The box holds
                    // either the warning or the currency total.
                    int whichRow = string.IsNullOrEmpty(leftSideName) ? 4 : 5;
                    w.AddBox(whichRow, 8, 1, 40, "DO NOT PAY");
                }
                else
                {
                    int whichRow = string.IsNullOrEmpty(leftSideName) ? 4 : 5;
                    w.AddBox(whichRow, 8, 1, 40, totalDecimal);
                }

                List<string> payments = new List<string>();
                // There are two paths. Recorded payments are itemized and the remainder is
                // computed. An EFT order with no recorded payments is shown as fully paid by EFT
                // or by a credit card on file.
                if ((p != null && p.Count > 0) || o.IsEft)
                {
                    if (p != null && p.Count > 0)
                    {
                        decimal amtPaid = 0;
                        foreach (MobilePayment payment in p)
                        {
                            amtPaid += payment.PaymentAmount;
                            string temp = "";
                            // Each payment type builds its own label, and most add the check,
                            // voucher, receipt or coupon number when one is present. An
                            // unrecognized type still prints with its amount instead of being
                            // skipped.
                            switch (payment.PaymentType)
                            {
                                case ePaymentType.Check:
                                    temp = (string.IsNullOrEmpty(payment.CheckNumber) ? "Check" : "Check #" + payment.CheckNumber) + "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Voucher:
                                    temp = (string.IsNullOrEmpty(payment.VoucherNumber) ? "Voucher" : "Voucher #" + payment.VoucherNumber) + "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Cash:
                                    temp = (string.IsNullOrEmpty(payment.ReceiptNumber) ? "Cash" : "Cash receipt #" + payment.ReceiptNumber) + "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.EFT:
                                    temp = (string.IsNullOrEmpty(payment.ReceiptNumber) ? "EFT" : "EFT receipt #" + payment.ReceiptNumber) + "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Coupon:
                                    temp = (string.IsNullOrEmpty(payment.CouponNumber) ? "Coupon" : "Coupon #" + payment.CouponNumber) + "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditCard:
                                    temp = "Credit card  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditInvoice:
                                    temp = "Credit invoice #" + payment.CheckNumber + "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                default:
                                    temp = "Unknown payment type  " + payment.PaymentAmount.ToString("C");
                                    break;
                            }
                            if (!string.IsNullOrEmpty(temp))
                            {
                                payments.Add(temp);
                            }
                        }
                        w.Add("", "Payment", string.Format("{0,10:#####0.00}", -amtPaid));

                        if (o.EarlyPayDiscountAmt != 0)
                        {
                            w.Add("", "Less Term Discount", string.Format("{0,10:#####0.00}", -o.EarlyPayDiscountAmt));
                        }

                        // The remaining balance is the receivable after the early-pay discount,
                        // minus everything paid. Example: 100.00 remaining with 120.00 paid gives
                        // -20.00, labelled Credit. A result of exactly zero is labelled Due.
                        decimal amtLeft = o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - amtPaid;
                        string dueOrCredit = amtLeft < 0 ? "Credit" : "Due";

                        w.Add("", dueOrCredit, string.Format("{0,10:#####0.00}", amtLeft));
                    }
                    else
                    {
                        // The payment terms decide the label: credit card on file prints "CC
                        // Payment", and any other processing prints "EFT Payment". Either way the
                        // whole order total is shown as paid and the amount due as 0.00.
                        MobileDatabase.Download.PaymentTerms termsRecord = pi.GetPaymentTermsRecord(o.PaymentTermsNid);

                        if (termsRecord.PaymentProcessing == ePaymentProcessing.CreditCardOnFile)
                        {
                            w.Add("", "CC Payment", string.Format("{0,10:#####0.00}", -(o.TotalChargedOrCredited)));
                        }
                        else
                        {
                            w.Add("", "EFT Payment", string.Format("{0,10:#####0.00}", -(o.TotalChargedOrCredited)));
                        }
                        decimal amtLeft = 0;
                        w.Add("", "Due", string.Format("{0,10:#####0.00}", amtLeft));
                    }
                }
                
                // Savings combine the order-level discount amount with the summed line discounts.
                // The row prints only when that sum is non-zero.
                decimal totalDiscount = o.DiscountAmt + o.XUnitDisc;
                if (totalDiscount != 0)
                {
                    w.Add("", "Your Total Line-Item Discount Savings", string.Format("{0,10:#####0.00}", totalDiscount));
                }

                // Comes after the totals and before the free-text rows, so the payment breakdown
                // starts below the total box placed earlier.
                w.EnsureNextLineIsBelowLastBox();

                if (payments.Count > 0)
                {
                    w.Add();
                    w.Add("Payment breakdown", "", "");
                    foreach (string s in payments)
                    {
                        w.Add("     " + s, "", "");
                    }
                }

                // The account balance prints only when non-zero, dated by the last full sync. Past
                // due prints only when positive, so a negative past-due value is not shown.
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    decimal balance = pi.GetARBalance(o.ToCusNid);
                    decimal pastDue = pi.GetPastDueAmount(o.ToCusNid);
                    w.Add();
                    if (balance != 0)
                    {
                        w.Add(string.Format("*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}", balance, pi.TimeOfLastFullSync), "", "");
                    }
                    if (pastDue > 0)
                    {
                        w.Add(string.Format("*** Past Due: {0:C2}", pastDue), "", "");
                    }
                }
                if (o.EarlyPayDiscountAmtPossible > 0)
                {
                    // The term discount offer subtracts the possible discount from the order
                    // total. Example: 200.00 with 4.00 possible prints "Pay only $196.00", using
                    // the current culture's currency format.
                    decimal fincalc = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
                    w.Add();
                    w.Add("*** Term Discount Available ***", "", "");
                    w.Add(string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", fincalc, o.EarlyPayByDate), "", "");
                    w.Add(string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), "", "");
                }

                if (pi.GetCusIDORFlag(o.ToCusNid))
                {
                    Spooler.PrintIDOR(pi, o, report);
                }

                // Discrepancies are collected only for deliveries of downloaded orders and
                // handheld reviews. They print only when at least one list is non-empty and the
                // discrepancy setting is on.
                if (o.OrderType == sollevik.PricingLogic.eOrderType.DeliveryOfDownloadedOrder || o.OrderType == sollevik.PricingLogic.eOrderType.HandheldReview)
                {
                    List<Discrepency> deliveryDiscrep;
                    List<Discrepency> returnDiscrep;

                    CollectDeliveryAndReturnDiscrepencies(o, out deliveryDiscrep, out returnDiscrep);

                    //Print discrepancies for this order.
                    if (returnDiscrep.Count != 0 || deliveryDiscrep.Count != 0)
                    {
                        if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                        {
                            Spooler.SpoolInvoiceFooterPrintDiscrepencies(pi, report, deliveryDiscrep, returnDiscrep);
                        }
                    }
                }

                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                {
                    Spooler.SpoolInvoiceFooterUPCCodes(pi, report, o);
                }

                Spooler.SpoolInvoiceFooterAds(pi, report);
            }

            #endregion footer
        }

        #region NonServiceVisit

        /// <summary>
        /// Lists every non-service visit from every cached upload, grouped by upload in cache
        /// order. Each visit is printed as a block of five rows under one heading.
        /// </summary>
        private class ThermalNonServiceVisit
        {
            private const string ReportName = "Non-Service Visits Recap";

            internal ThermalNonServiceVisit() { }

            public PrintRequest Generate(MobileCache mobileCache, PrintInfo pi)
            {
                PrintReport report = new PrintReport(PrintReportType.NonServiceVisit);

                // One timestamp taken at the start is printed in the report header. Visits show
                // their own entry times.
                DateTime now = DateTime.Now;

                PrintReport.SectionLines sec1 = report.AddSection(
                    new string[] {
                         "L1",       "R38",       "L39",   "R80"
                     }
                    );


                // The "t" format prints only the first character of the AM/PM designator, while
                // the invoice header's "tt" prints all of it.
                sec1.Add(ReportName, "Handheld:", mobileCache.MobileDownload.HandheldRecord.RecKey, string.Format("{0:MM/dd/yy hh:mmt}", now));
                sec1.Add("", "Driver:", pi.CurrentEmployeeRecName, "");
                sec1.Add();

                PrintReport.SectionLines sec2 = report.AddSection(
                    new string[] {
                        "L1",       "L40",          "L66"
                     }
                    );


                sec2.Add();
                sec2.Add();

                sec2.Add("Customer", "Reason / Time / Description");
                sec2.Add(Spooler.EightyProportionalUnders);

                foreach (MobileUpload upload in mobileCache.AllMobileUploads)
                {
                    string uploadInfo = "";
                    // Finalized uploads are tagged "(uploaded)" and closed ones "(upload
                    // pending)". Uploads in any other status get an empty tag.
                    if (upload.UploadStatus == eMobileUploadStatus.Finalized)
                    {
                        uploadInfo = "(uploaded)";
                    }
                    else if (upload.UploadStatus == eMobileUploadStatus.Closed)
                    {
                        uploadInfo = "(upload pending)";
                    }
                    // Each visit prints the customer name with the reason, then the customer
                    // number, entry time and upload tag, then the second ship address line, then
                    // the description, then a blank separator row.
                    foreach (MobileVisit visit in upload.NonServiceVisits)
                    {
                        sec2.Add(mobileCache.GetCusRecName(visit.CusNid), mobileCache.GetNonServiceReasonRecName(visit.NonServiceReasonNid));
                        sec2.Add("Customer #" + mobileCache.GetCusRecKey(visit.CusNid), string.Format("{0:MM/dd/yy hh:mmt}", visit.EntryTime), uploadInfo);
                        sec2.Add(mobileCache.GetCusShipAdr2(visit.CusNid));
                        sec2.Add(visit.VisitDescription);
                        sec2.Add();
                    }
                }
                 

                return new PrintRequest(pi, report, ReportName);
            }
        }


        private partial class ThermalInvoiceTwoLineUPCByPackNoPrice
        {
            internal ThermalInvoiceTwoLineUPCByPackNoPrice() { }

            /// <summary>
            /// Prints the company header lines, then this invoice's header, body and footer, in
            /// that order, into one report.
            /// </summary>
            public void Generate(PrintReport report, PrintInfo pi, Order o, List<MobilePayment> p)
            {
                Spooler.SpoolInvoiceHeaderLines(pi, report, o.CompanyNid);
                this.Header(pi, o, report);
                this.Body(pi, o, report);
                this.Footer(pi, o, p, report);
            }

            #region header

            private void Header(PrintInfo pi, Order o, PrintReport report)
            {
                // An undelivered order, marked by DeliveredDate equal to DateTime.MinValue, prints
                // the current time instead.
                DateTime delTime = o.DeliveredDate == DateTime.MinValue ? DateTime.Now : o.DeliveredDate;
                string phoneNumber = pi.GetCusPhoneNumber(o.ToCusNid);
                string deliveredTimeString = string.Format("{0:MM/dd/yy hh:mmtt}", delTime);
                string custShipInfo = string.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
                // An empty license number or store number prints "Not on file". The license lookup
                // is called twice, once for the length check and once for the value.
                string licenseNum = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? pi.GetCusLiquorLicenseNumber(o.ToCusNid) : "Not on file";
                string storeNumber = string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)) ? "Not on file" : pi.GetCusStoreNum(o.ToCusNid);

                PrintReport.SectionLines rptLinesShippingName = report.AddSection(
                    new string[] {
                         "L1",       "L42",          "L53",         "L55"
                     }
                    );

                rptLinesShippingName.Add();

                rptLinesShippingName.Add("Account: " + o.ToCusRecKey, "Delivered", ":", deliveredTimeString);
                rptLinesShippingName.Add("", "Invoice", ":", o.OrderNumber.ToString());
                // When the first ship address line differs from the customer name, the name fills
                // the left column beside License. When they match, that cell is left blank so the
                // name is not printed twice, and the PO label becomes "PO number".
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    rptLinesShippingName.Add(o.ToCusRecName, "License", ":", licenseNum);
                    rptLinesShippingName.Add(o.ShipAdr1, "PO", ":", o.PoNumber);
                }
                else
                {
                    rptLinesShippingName.Add("", "License", ":", licenseNum);
                    rptLinesShippingName.Add(o.ShipAdr1, "PO number", ":", o.PoNumber);
                }
                rptLinesShippingName.Add(o.ShipAdr2, "Truck", ":", o.TrkRecName);
                rptLinesShippingName.Add(custShipInfo, "Store", ":", storeNumber);

                rptLinesShippingName.Add("", "Terms", ":", o.PaymentTermsRecName);
                rptLinesShippingName.Add("", "Driver", ":", o.DrvEmpRecName);
                rptLinesShippingName.Add("Ph: " + phoneNumber, "Sold by", ":", o.SlsEmpRecName);

                // Permits are added after the fixed header rows and are passed the same section,
                // so they can follow those rows.
                Spooler.PrintPermitsOnFile(pi, o.ToCusNid, report, rptLinesShippingName);
            }

            #endregion

            #region body

            /// <summary>
            /// This overload of SplitDelFreeReturns returns no quantity. The three index lists are
            /// passed to PrintBodySections as they are.
            /// </summary>
            private void Body(PrintInfo pi, Order o, PrintReport report)
            {
                List<int> dels, frees, picks;
                Spooler.SplitDelFreeReturns(pi, o, out dels, out frees, out picks);
                PrintBodySections(pi, o, report, dels, frees, picks);
            }

            #endregion
        }

        #endregion NonServiceVisit
    }

}
