/*
 * Lays out the lower part of a thermal invoice for one order: item rows, subtotal blocks for
 * cases, kegs, bottles and miscellaneous goods, and a footer with totals, payments, balances,
 * fixed terms text and optional extra sections. LineWriter turns one order line into one to three
 * rows of an eight-column section and flips signs for returned lines. CaseKegSubtotals reads
 * totals the order already holds, but it counts bottles itself through CountBtls. Footer adds
 * several sections one after another to the same PrintReport. Its payment box is placed with a
 * line reference, so the lines before the box must be added in the order shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoiceZalriroALTALIX
        {
            /// <summary>
            /// Picks which set of order totals CaseKegSubtotals reads; only DeliveredAndFree and
            /// Returned have a branch there that fills in figures.
            /// </summary>
            enum SubtotalsType
            {
                DeliveredAndFree,
                Returned,
                Delivered,
                Free
            }

            /// <summary>
            /// Prints a headed block of quantity and dollar columns for cases, kegs, bottles and
            /// misc, with a deposit total and gallons on the right. The caller supplies the deposit
            /// and gallons figures, while the case, keg and misc figures come from the order's sold
            /// or returned totals.
            /// </summary>
            void CaseKegSubtotals(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report, decimal gallons,
                decimal xDeposits, SubtotalsType subtotalType)
            {
                int cases = 0;
                decimal dolCases = 0;
                int kegs = 0;
                decimal dolKegs = 0;
                int misc = 0;
                decimal dolMisc = 0;
                int btls = 0;
                decimal dolBtls = 0;

                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        cases = o.XSoldCasesQty;
                        dolCases = o.XSoldCasesDollars;
                        kegs = o.XSoldKegsQty;
                        dolKegs = o.XSoldKegsDollars;
                        misc = o.XSoldOtherQty;
                        dolMisc = o.XSoldOtherDollars;

                        // Passing false counts only shipped lines (QtyShipped of zero or more)
                        // toward the delivered block, while the Returned branch below passes true
                        // for negative lines.
                        CountBtls(pi, o, false, out btls, out dolBtls);
                        break;

                    case SubtotalsType.Returned:
                        cases = o.XReturnedCasesQty;
                        dolCases = o.XReturnedCasesDollars;
                        kegs = o.XReturnedKegsQty;
                        dolKegs = o.XReturnedKegsDollars;
                        misc = o.XReturnedOtherQty;
                        dolMisc = o.XReturnedOtherDollars;

                        CountBtls(pi, o, true, out btls, out dolBtls);
                        break;

                    default:
                        Debug.Assert(false);
                        break;
                }

                // With no deposits, both the label and the amount stay blank, so the Kegs row has
                // no right-hand figure.
                string depTitle = xDeposits != 0 ? "Total deposit" : string.Empty;
                string depDol = xDeposits != 0 ? string.Format(Prc9Format, xDeposits).ToString() : string.Empty;
                // Right-aligned in 11 characters with two decimals; 1234.5 becomes "    1234.50",
                // and 0 becomes "       0.00" because the last integer digit is always printed.
                string caseDol = string.Format("{0,11:#####0.00}", dolCases);
                string kegDol = string.Format("{0,11:#####0.00}", dolKegs);
                string miscDol = string.Format("{0,11:#####0.00}", dolMisc);
                string btlDol = string.Format("{0,11:#####0.00}", dolBtls);
                string gallondol = string.Format("{0,9:#0.00}", gallons);

                // A one-column section for the block heading, kept apart from the six-column
                // figures section.
                PrintReport.SectionLines w = report.AddSection(new string[] { "L1" }); // line up 
                w.Add();

                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree: w.Add("DELIVERED"); break;
                    case SubtotalsType.Returned: w.Add("RETURNED"); break;
                }
                w.Add();
                // Six columns hold the label, quantity, dollars, an empty spacer, and a right-side
                // title and figure; the three calls below ask the section to keep these
                // neighbouring column pairs from overlapping.
                w = report.AddSection(new string[] { "L1", "R11", "R23", "L24", "R69", "R80" });
                w.PreventCollisionBetween(0, 1);
                w.PreventCollisionBetween(1, 2);
                w.PreventCollisionBetween(4, 5);
                w.Add("Cases", cases.ToString(), caseDol, string.Empty, string.Empty, string.Empty);
                w.Add("Kegs", kegs.ToString(), kegDol, string.Empty, depTitle, depDol);
                w.Add("Btls", btls.ToString(), btlDol, string.Empty, string.Empty, string.Empty);
                w.Add("Misc", misc.ToString(), miscDol, string.Empty, "Total gallons", gallondol);
                w.Add();
                w.Add();
                w.Add();
            }

            /// <summary>
            /// Sums wine lines of at most one unit per case as bottles. On the shipped side only
            /// lines with non-negative QtyShipped count; on the returned side only lines with
            /// negative QtyShipped count, with signs flipped, so a return line of -3 adds 3 bottles.
            /// </summary>
            void CountBtls(PrintInfo pi, sollevik.PricingLogic.Order o, bool returned, out int btls, out decimal dolBtls)
            {
                int fbtls = 0;
                decimal fdolBtls = 0;

                foreach (sollevik.PricingLogic.OrderLine line in o.OrderLines)
                {
                    int altPackFamilyNid = line.AltPackFamilyNid;
                    bool isWine = pi.IsWine(line.ItemNid);

                    if (isWine && (returned ? line.QtyShipped < 0 : line.QtyShipped >= 0)
                        && pi.GetItemUnitsPerCase(line.ItemNid) <= 1)
                    {
                        if (returned)
                        {
                            fbtls -= line.QtyShipped;
                            fdolBtls -= line.XUnitPriceLessDiscPlusDeposit;
                        }
                        else
                        {
                            fbtls += line.QtyShipped;
                            fdolBtls += line.XUnitPriceLessDiscPlusDeposit;
                        }
                    }
                }

                btls = fbtls;
                dolBtls = fdolBtls;
            }

            /// <summary>
            /// Writes one order line into an eight-column section: item key, quantity, description,
            /// pack, unit price, discount, net unit price and extended amount. Extra rows below
            /// carry the rest of the description, the deposit and the UPC.
            /// </summary>
            void LineWriter(PrintInfo pi, PrintReport.SectionLines w, sollevik.PricingLogic.OrderLine line)
            {
                // Lines with no item id print only their name in the first column, with every
                // other column blank.
                if (line.ItemNid == 0)
                {
                    // deadwood like CBD
                    w.Add(line.ItemRecName, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                }
                else
                {
                    decimal delCharges = line.UnitDeliveryCharge + line.UnitFreight; // not currently used

                    string price = string.Format(Prc9Format, line.UnitPrice);
                    string disc = string.Format(Prc9Format, line.UnitDisc);
                    // Net unit price including freight and delivery charges but without the
                    // deposit; for example, 12.50 with a 0.30 deposit prints 12.20, and the
                    // deposit appears on a later row.
                    string netPriceT = string.Format(Prc9Format, line.UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge - line.UnitDeposit);
                    string netPriceI = string.Format(Prc9Format, line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                    string upca = pi.GetItemRetailUpc(line.ItemNid);
                    string deposit = 0 != line.UnitDeposit ? string.Format(Prc9Format, line.UnitDeposit) : string.Empty;
                    string depst = 0 != line.UnitDeposit ? "Dpst" : string.Empty;

                    string pack = line.ItemPackName;
                    string linkT;
                    string linkI;
                    string discOnly;
                    // The description gets 25 characters minus the pack name's length, so a
                    // 6-character pack leaves 19. SplitRecName returns the first-row text, a
                    // continuation and a discount-only part.
                    SplitRecName(line.ItemRecName, 25 - pack.Length, out linkT, out linkI, out discOnly);

                    // For a return, the amount column shows the extended price without freight and
                    // delivery, negated to match the quantity, which is also printed with its sign
                    // flipped.
                    string moneyI = line.QtyShipped < 0 ? string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit) : netPriceI;
                    string discUnit = GetDiscountOnlyString(line);

                    // A discount-only entry prints just its text and amount; the quantity, price
                    // and deposit rows are skipped.
                    if (!string.IsNullOrEmpty(discUnit))
                    {
                        w.Add(string.Empty, string.Empty, discUnit, string.Empty, string.Empty, 
                            string.Empty, string.Empty, moneyI);
                    }
                    else
                    {
                        // Returned lines print the quantity as a positive number and negate the
                        // extended amount; otherwise the rows match the shipped branch below.
                        if (line.QtyShipped < 0)
                        {
                            string netPrice = string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                            int qtyShipped = -line.QtyShipped;

                            w.Add(line.ItemRecKey, qtyShipped.ToString(), linkT, pack, price, disc, netPriceT, netPrice);

                            // When both a continuation and a discount-only part exist, the
                            // continuation row stays bare and the deposit moves to the
                            // discount-only row; with only a continuation, that row carries the
                            // deposit.
                            if (linkI.Trim() != "" && discOnly.Trim() != "")
                            {
                                w.Add(string.Empty, string.Empty, linkI, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                            }
                            else if (linkI.Trim() != "")
                            {
                                w.Add(string.Empty, string.Empty, linkI, string.Empty, string.Empty, depst, deposit, string.Empty);
                            }

                            if (discOnly.Trim() != "")
                            {
                                w.Add(string.Empty, string.Empty, discOnly, string.Empty, string.Empty, depst, deposit, string.Empty);
                            }
                        }
                        else
                        {
                            w.Add(line.ItemRecKey, line.QtyShipped.ToString(), linkT, pack, price, disc, netPriceT, netPriceI);
                            if (linkI.Trim() != "" && discOnly.Trim() != "")
                            {
                                w.Add(string.Empty, string.Empty, linkI, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                            }
                            else if (linkI.Trim() != "")
                            {
                                w.Add(string.Empty, string.Empty, linkI, string.Empty, string.Empty, depst, deposit, string.Empty);
                            }
                            if (discOnly.Trim() != "")
                            {
                                w.Add(string.Empty, string.Empty, discOnly, string.Empty, string.Empty, depst, deposit, string.Empty);
                            }
                        }
                        // The UPC row, which also carries any deposit, is added only when the
                        // description needed no continuation row.
                        if (!string.IsNullOrEmpty(upca) || !string.IsNullOrEmpty(deposit))
                        {
                            if (linkI.Trim() == "")
                            {
                                w.Add(string.Empty, string.Empty, upca, string.Empty, string.Empty, depst, deposit, string.Empty);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Writes the totals block with a boxed amount, the payment lines and the balance, then
            /// the remittance lines, balance notices, term-discount offer, two fixed terms texts
            /// and optional IDOR, discrepancy, barcode and ad sections, in that order.
            /// </summary>
            void Footer(PrintInfo pi, sollevik.PricingLogic.Order o, List<MobileDatabase.MobilePayment> p, PrintReport report)
            {
                decimal salesTax = o.XUnitPriceLessDiscPlusDepositPlusSalesTax - o.XUnitPriceLessDiscPlusDeposit;

                // Review invoices show a review title and no receiver name; when dollars are
                // hidden on review, the title warns that the invoice is not final and the box
                // below says DO NOT PAY in place of the amount.
                string customerTitle = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    customerTitle = "THIS IS NOT A FINAL INVOICE";
                }
                string customerName = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;
                PrintReport.SectionLines w = report.AddSection(new string[] { "L1", "R69", "R80" });
                // A full-width underline separates the item lines from the totals.
                w.Add(EightyProportionalUnders);
                string dollarAmtFormat = "{0,11:#####0.00}";
                w.Add();
                w.Add(customerTitle, "Total sales", string.Format(dollarAmtFormat, o.XSoldTotalDollars));
                w.Add(customerName, "Total credits", string.Format(dollarAmtFormat, o.XReturnedTotalDollars));
                if (o.TotalAllFreightAndDeliveryCharges != 0)
                {
                    w.Add(string.Empty, "Delivery charge", string.Format(dollarAmtFormat, o.TotalAllFreightAndDeliveryCharges));
                }

                string invoiceTotal = string.Format(dollarAmtFormat, o.TotalChargedOrCredited);
                // C2 gives a currency string with two decimals for the box, unlike the fixed-width
                // column figures.
                string moneyString = o.TotalChargedOrCredited.ToString("C2");
                w.Add();
                w.Add(string.Empty, "Invoice total", invoiceTotal);

                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    // The box's line reference is 4 when no receiver name is present and 5
                    // otherwise.
                    int lineRef = string.IsNullOrEmpty(customerName) ? 4 : 5;
                    w.AddBox(lineRef, 8, 1, 40, "DO NOT PAY");
                }
                else
                {
                    int lineRef = string.IsNullOrEmpty(customerName) ? 4 : 5;
                    w.AddBox(lineRef, 8, 1, 40, moneyString);
                }
                List<string> paymentsListed = new List<string>();
                // The payment and balance lines appear only when payments were taken or the order
                // is EFT; otherwise the totals end at the invoice total.
                if ((p != null && p.Count > 0) || o.IsEft)
                {
                    if (p != null && p.Count > 0)
                    {
                        decimal paymentTotal = 0;

                        foreach (MobileDatabase.MobilePayment pymt in p)
                        {
                            paymentTotal += pymt.PaymentAmount;

                            string payment = "";
                            switch (pymt.PaymentType)
                            {
                                case MobileDatabase.ePaymentType.Check: payment = (string.IsNullOrEmpty(pymt.CheckNumber) ? "Check" : "Check #" + pymt.CheckNumber) + "  " + pymt.PaymentAmount.ToString("C"); break;
                                case MobileDatabase.ePaymentType.Voucher: payment = (string.IsNullOrEmpty(pymt.VoucherNumber) ? "Voucher" : "Voucher #" + pymt.VoucherNumber) + "  " + pymt.PaymentAmount.ToString("C"); break;
                                case MobileDatabase.ePaymentType.Cash: payment = (string.IsNullOrEmpty(pymt.ReceiptNumber) ? "Cash" : "Cash receipt #" + pymt.ReceiptNumber) + "  " + pymt.PaymentAmount.ToString("C"); break;
                                case MobileDatabase.ePaymentType.EFT: payment = (string.IsNullOrEmpty(pymt.ReceiptNumber) ? "EFT" : "EFT receipt #" + pymt.ReceiptNumber) + "  " + pymt.PaymentAmount.ToString("C"); break;
                                case MobileDatabase.ePaymentType.Coupon: payment = (string.IsNullOrEmpty(pymt.CouponNumber) ? "Coupon" : "Coupon #" + pymt.CouponNumber) + "  " + pymt.PaymentAmount.ToString("C"); break;
                                case MobileDatabase.ePaymentType.CreditCard: payment = "Credit card  " + pymt.PaymentAmount.ToString("C"); break;
                                case MobileDatabase.ePaymentType.CreditInvoice: payment = "Credit invoice #" + pymt.CheckNumber + "  " + pymt.PaymentAmount.ToString("C"); break;
                                default: payment = "Unknown payment type  " + pymt.PaymentAmount.ToString("C"); break;
                            }

                            if (!string.IsNullOrEmpty(payment))
                                paymentsListed.Add(payment);
                        }

                        // Payments show as a negative figure so they read as deductions from the
                        // invoice total.
                        w.Add(string.Empty, "Payment", string.Format(dollarAmtFormat, -paymentTotal));
                        if (o.EarlyPayDiscountAmt != 0)
                        {
                            w.Add(string.Empty, "Less term discount", string.Format(dollarAmtFormat, -o.EarlyPayDiscountAmt));
                        }

                        // Balance is the receivable after any early-pay discount minus the
                        // payments taken; a 100.00 receivable with 120.00 paid gives -20.00, which
                        // is labelled Credit.
                        decimal remainingBalance = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - paymentTotal;
                        string remainingType = remainingBalance < 0 ? "Credit" : "Due";
                        w.Add(string.Empty, remainingType, string.Format(dollarAmtFormat, remainingBalance));
                    }
                    else
                    {
                        // EFT orders with no payment records show the whole invoice total as paid,
                        // labelled CC or EFT according to the customer's payment terms, and always
                        // show zero due.
                        if (pi.GetPaymentTermsRecord(o.PaymentTermsNid).PaymentProcessing == sollevik.PricingLogic.ePaymentProcessing.CreditCardOnFile)
                        {
                            w.Add(string.Empty, "CC Payment", string.Format(dollarAmtFormat, -o.TotalChargedOrCredited));
                        }
                        else
                        {
                            w.Add(string.Empty, "EFT Payment", string.Format(dollarAmtFormat, -o.TotalChargedOrCredited));
                        }
                        
                        decimal remainingBalance = 0;
                        w.Add(string.Empty, "Due", string.Format(dollarAmtFormat, remainingBalance));
                    }
                }

                // Savings add the order-level discount to the extended line discounts, and the
                // line is printed only when that sum is not zero.
                decimal totalDiscount = o.DiscountAmt + o.XUnitDisc;
                if (totalDiscount != 0)
                {
                    w.Add(string.Empty, "Total discount savings", string.Format(dollarAmtFormat, totalDiscount));
                }

                // Keeps the payable-to lines from being printed over the amount box drawn above.
                w.EnsureNextLineIsBelowLastBox();
                w.Add();
                w.Add("MAKE CHECK PAYABLE TO:", string.Empty, string.Empty);
                w.Add("NORTHWIND BEVERAGE", string.Empty, string.Empty);
                w.Add("DISTRIBUTORS, INC.", string.Empty, string.Empty);

                // The breakdown lists each payment in the order given, indented under its own
                // heading.
                if (paymentsListed.Count > 0)
                {
                    w.Add();
                    w.Add("Payment breakdown", string.Empty, string.Empty);
                    foreach (string payment in paymentsListed)
                    {
                        w.Add("     " + payment, string.Empty, string.Empty);
                    }
                }

                // Prior balance prints only when it is not zero, dated by the last full sync; past
                // due prints only when it is positive.
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    decimal arBalance = pi.GetARBalance(o.ToCusNid);
                    decimal pastDue = pi.GetPastDueAmount(o.ToCusNid);
                    w.Add();
                    if (arBalance != 0)
                    {
                        w.Add(string.Format("*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}", arBalance, pi.TimeOfLastFullSync), string.Empty, string.Empty);
                    }
                    if (pastDue > 0)
                    {
                        w.Add(string.Format("*** Past due: {0:C2}", pastDue), string.Empty, string.Empty);
                    }
                }

                // The offer shows the invoice total minus the possible discount; for a 500.00
                // total and a 10.00 discount, it reads "Pay only $490.00".
                if (o.EarlyPayDiscountAmtPossible > 0)
                {
                    decimal discountedTotal = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
                    w.Add();
                    w.Add();
                    w.Add("*** TERM DISCOUNT AVAILABLE ***", string.Empty, string.Empty);
                    w.Add(string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", discountedTotal, o.EarlyPayByDate), string.Empty, string.Empty);
                    w.Add(string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), string.Empty, string.Empty);
                }

                w = report.AddSection(new string[] { "L1" });
                const string terms = @"
This invoice is payable within thirty (30) days of the date of 
invoice.  The 30 day period commences the day immediately 
following the date of the invoice and shall include all successive 
days, including Sundays and holidays, to and including the 30th 
successive day.  If the thirty (30) day period passes without 
payment in full, customer will be reported as delinquent to the 
Minnesota Alcohol and Gambling Enforcement Division and be placed
on C.O.D. status.  Reasonable costs and attorneys' fees will be 
added.  Our responsibility for safe delivery of goods ceases when 
goods are in Buyer's Possession or Buyer's Agent signs delivery 
receipt.  Such acceptance of goods confirms agreement that this 
and all prior invoices are payable at the address above.  No 
claims for shortage or breakage will be considered unless reported 
at the time of delivery.  
";
                // The text opens with a line break, so the first split element is empty and the
                // block starts with a blank line.
                string[] termLines = terms.Split('\n');
                foreach (string line in termLines)
                {
                    w.Add(line);
                }
                string terms2 = @"
TERMS AND CONDITIONS:  This sale shall be made in accordance with 
all applicable laws and regulations.  Customer shall be 
responsible for all sales tax due on sales of goods.  In the event 
of action to collect indebtedness created by the sale of goods, 
Northwind Beverage Distributors, Inc. shall be entitled to 
recover from the customer herein the principal amount of the 
indebtedness, all accrued and accruing service charges as of the 
date of the sale of these goods, all accrued and accruing court
costs and reasonable attorneys' fees.  Customer further agrees and 
that any lawsuit involving any dispute between the company and the
licensee may be filed in Hennepin County at Northwind 
Beverage's option.";

                string[] terms2Lines = terms2.Split('\n');
                w = report.AddSection(new string[] { "L1" });
                foreach (string line in terms2Lines)
                {
                    w.Add(line);
                }

                // The IDOR section prints only for customers whose IDOR flag is set.
                if (pi.GetCusIDORFlag(o.ToCusNid))
                {
                    PrintIDOR(pi, o, report);
                }

                // Discrepancies are collected only for deliveries of downloaded orders and
                // make-short deliveries, and they print only when some exist and the setting
                // allows it.
                if (o.OrderType == sollevik.PricingLogic.eOrderType.DeliveryOfDownloadedOrder ||
                    o.OrderType == sollevik.PricingLogic.eOrderType.DeliveryMakeShort)
                {
                    List<Discrepency> missed, changed;

                    CollectDeliveryAndReturnDiscrepencies(o, out missed, out changed);
                    if (changed.Count > 0 || missed.Count > 0)
                    {
                        if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                        {
                            SpoolInvoiceFooterPrintDiscrepencies(pi, report, missed, changed);
                        }
                    }
                }
                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                {
                    SpoolInvoiceFooterUPCCodes(pi, report, o);
                }

                // Ads are always added last, whatever optional sections came before.
                SpoolInvoiceFooterAds(pi, report);
            }
        }
    }
}
