/*
 * Writes the printed body of a thermal invoice (item rows, extended subtotals, a case, keg and
 * misc summary, and the totals footer) into a PrintReport. Each method calls report.AddSection
 * with a list of column specs and then adds rows as string arrays, placing entries in column
 * order. LineWriter is the exception: it writes into a SectionLines that its caller supplies.
 * Subtotal and both CaseKegSubtotals overloads take their figures from their arguments or from the
 * Order's precomputed X* totals. Footer reads Order, payments and PrintInfo settings, then hands
 * off to other Spooler helpers for taxes, IDOR, discrepancies, UPC codes and ads.
 */
using sollevik.PricingLogic;
using MobileDatabase;
using System.Collections.Generic;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoiceSingleLineNoItemNoUpcNet
        {
            /// <summary>
            /// Subtotal prints a totals row only for Delivered, Free and Returned. CaseKegSubtotals
            /// fills in figures and a heading only for DeliveredAndFree and Returned; for the other
            /// values it prints zero quantities and amounts with no heading.
            /// </summary>
            private enum SubtotalsType { DeliveredAndFree, Returned, Delivered, Free };

            /// <summary>
            /// Formats the extended figures with Prc9Format and writes an underline section
            /// followed by one six-column totals row. The columns run label, price, discount, net,
            /// deposit, then price less discount plus deposit. A DeliveredAndFree value still gets
            /// the underline but no totals row, because the switch has no case for it.
            /// </summary>
            private void Subtotal(PrintInfo pi, Order o, PrintReport report, decimal XUnitPrice, decimal XUnitDisc, decimal XUnitDeposit, decimal XUnitPriceLessDiscPlusDeposit, decimal XCRV, decimal XUnitNet, SubtotalsType subTotalsType)
            {
                var XUnitPriceFormatted = string.Format(Prc9Format, XUnitPrice);
                var XUnitDiscFormatted = string.Format(Prc9Format, XUnitDisc);
                // Deposit and CRV print together in one column. For example, a deposit of 1.20
                // plus CRV of 0.05 is formatted as 1.25.
                var XUnitDepositFormatted = string.Format(Prc9Format, XUnitDeposit + XCRV);
                var XUnitPriceLessDiscPlusDepositFormatted = string.Format(Prc9Format, XUnitPriceLessDiscPlusDeposit);
                var XUnitNetFormatted = string.Format(Prc9Format, XUnitNet);

                var hr41Prop = report.AddSection(new[] { "R80" });
                hr41Prop.Add(new[] { FortyProportionalUnders });

                // Collisions are guarded between each neighbouring pair of the first five columns.
                // The last two columns have no guard.
                var sw = report.AddSection(new[] { "R37", "R48", "R55", "R63", "R70", "R80" }); // extended subtotals
                sw.PreventCollisionBetween(0, 1);
                sw.PreventCollisionBetween(1, 2);
                sw.PreventCollisionBetween(2, 3);
                sw.PreventCollisionBetween(3, 4);

                // With the Illinois plugin the FREE label becomes four spaces, so the label keeps
                // its width but shows no word.
                var freeSubtotalText = pi.IsIllinoisTaxPluginInstalled ? "    " : "FREE";
                
                switch (subTotalsType)
                {
                    case SubtotalsType.Delivered:
                        sw.Add(new[] { @"EXTENDED SUB-TOTALS | SOLD", XUnitPriceFormatted, XUnitDiscFormatted, XUnitNetFormatted, XUnitDepositFormatted, XUnitPriceLessDiscPlusDepositFormatted });
                        break;
                    case SubtotalsType.Free:
                        sw.Add(new[] { string.Format(@"EXTENDED SUB-TOTALS | {0}", freeSubtotalText), XUnitPriceFormatted, XUnitDiscFormatted, XUnitNetFormatted, XUnitDepositFormatted, XUnitPriceLessDiscPlusDepositFormatted });
                        break;
                    case SubtotalsType.Returned:
                        sw.Add(new[] { @"EXTENDED SUB-TOTALS | RETURNS", XUnitPriceFormatted, XUnitDiscFormatted, XUnitNetFormatted, XUnitDepositFormatted, XUnitPriceLessDiscPlusDepositFormatted });
                        break;
                }
            }

            /// <summary>
            /// Same as the shorter overload, plus a CRV container summary when the California
            /// plugin is installed. XCRV and CRVUnits are keyed by container type id. Every key in
            /// XCRV must also be present in CRVUnits, or the indexer lookup below throws
            /// KeyNotFoundException.
            /// </summary>
            private void CaseKegSubtotals(PrintInfo pi, Order o, PrintReport report, decimal gallons, Dictionary<int, decimal> XCRV, Dictionary<int, int> CRVUnits, SubtotalsType subtotalType)
            {
                // These zero defaults stay in place for Delivered and Free, since the switch only
                // fills values for DeliveredAndFree and Returned.
                var caseQty = 0;
                var caseDollars = 0m;
                var kegQty = 0;
                var kegDollars = 0m;
                var miscQty = 0;
                var miscDollars = 0m;

                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        caseQty = o.XSoldCasesQty;
                        caseDollars = o.XSoldCasesDollars;
                        kegQty = o.XSoldKegsQty;
                        kegDollars = o.XSoldKegsDollars;
                        miscQty = o.XSoldOtherQty;
                        miscDollars = o.XSoldOtherDollars;
                        break;
                    case SubtotalsType.Returned:
                        caseQty = o.XReturnedCasesQty;
                        caseDollars = o.XReturnedCasesDollars;
                        kegQty = o.XReturnedKegsQty;
                        kegDollars = o.XReturnedKegsDollars;
                        miscQty = o.XReturnedOtherQty;
                        miscDollars = o.XReturnedOtherDollars;
                        break;
                }

                // Right-aligned in 11 characters, with at least one integer digit and two
                // decimals. For example, 1234.5 becomes "    1234.50".
                var caseDollarsFormatted = string.Format("{0,11:#####0.00}", caseDollars);
                var kegDollarsFormatted = string.Format("{0,11:#####0.00}", kegDollars);
                var miscDollarsFormatted = string.Format("{0,11:#####0.00}", miscDollars);
                // Nine characters wide, so 7.5 becomes "     7.50".
                var gallonsFormatted = string.Format("{0,9:#0.00}", gallons);

                // A one-column heading block with a blank row above and below. For Delivered or
                // Free only the two blank rows are printed.
                var sWc = report.AddSection(new[] { "L1" });
                sWc.Add(new string[] { });
                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        sWc.Add(new[] { "DELIVERED" });
                        break;
                    case SubtotalsType.Returned:
                        sWc.Add(new[] { "RETURNED" });
                        break;
                }
                sWc.Add(new string[] { });

                // The six-column table guards collisions between label and quantity, between
                // quantity and dollars, and between "Total gallons" and its value.
                var sW = report.AddSection(new[] { "L1", "R11", "R23", "L24", "R69", "R80" });
                sW.PreventCollisionBetween(0, 1);
                sW.PreventCollisionBetween(1, 2);
                sW.PreventCollisionBetween(4, 5);
                sW.Add(new[] { "Cases", caseQty.ToString(), caseDollarsFormatted, string.Empty, string.Empty, string.Empty });
                sW.Add(new[] { "Kegs", kegQty.ToString(), kegDollarsFormatted, string.Empty, string.Empty, string.Empty });
                // Gallons appear only on the Misc row, in the two rightmost columns.
                sW.Add(new[] { "Misc", miscQty.ToString(), miscDollarsFormatted, string.Empty, "Total gallons", gallonsFormatted });

                sW.Add(new string[] { });
                sW.Add(new string[] { });
                sW.Add(new string[] { });

                if (pi.IsCaliforniaTaxPluginInstalled)
                {
                    sW.Add(new[] { "*** CRV CONTAINER SUMMARY ***", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty });
                    // Container rows are printed in the dictionary's enumeration order. Each
                    // container type gets a name row and then a row with units, rate and CRV
                    // amount.
                    foreach (var kvp in XCRV)
                    {
                        var typeRecord = pi.GetCrvContainerTypeRecord(kvp.Key);
                        var recName = typeRecord.RecName;
                        var units = CRVUnits[kvp.Key];
                        var rate = typeRecord.TaxRate;
                        var crv = kvp.Value;
                        // The rate uses "0.##" with a minimum width of 3. A rate of 0.05 prints "
                        // @ 0.05" (wider than 3, but not cut), and 0.1 prints " @ 0.1".
                        var sFormattedUnits = string.Format(" @ {0,3:0.##}", rate);
                        // The CRV amount is right-aligned in 9 characters, so 1.2 prints " =
                        // 1.20".
                        var sFormattedCrvs = string.Format(" = {0,9:###0.00}", crv);
                        sW.Add(new[] { recName, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty });
                        sW.Add(new[] { string.Empty, units.ToString(), sFormattedUnits, sFormattedCrvs, string.Empty, string.Empty });
                    }

                    sW.Add(new string[] { });
                    sW.Add(new string[] { });
                    sW.Add(new string[] { });
                }
            }

            /// <summary>
            /// Same table as the CRV overload, but it never prints a CRV summary, whichever tax
            /// plugin is installed.
            /// </summary>
            private void CaseKegSubtotals(PrintInfo pi, Order o, PrintReport report, decimal gallons, SubtotalsType subtotalType)
            {
                var caseQty = 0;
                var caseDollars = 0m;
                var kegQty = 0;
                var kegDollars = 0m;
                var miscQty = 0;
                var miscDollars = 0m;

                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        caseQty = o.XSoldCasesQty;
                        caseDollars = o.XSoldCasesDollars;
                        kegQty = o.XSoldKegsQty;
                        kegDollars = o.XSoldKegsDollars;
                        miscQty = o.XSoldOtherQty;
                        miscDollars = o.XSoldOtherDollars;
                        break;
                    case SubtotalsType.Returned:
                        caseQty = o.XReturnedCasesQty;
                        caseDollars = o.XReturnedCasesDollars;
                        kegQty = o.XReturnedKegsQty;
                        kegDollars = o.XReturnedKegsDollars;
                        miscQty = o.XReturnedOtherQty;
                        miscDollars = o.XReturnedOtherDollars;
                        break;
                }

                var caseDollarsFormatted = string.Format("{0,11:#####0.00}", caseDollars);
                var kegDollarsFormatted = string.Format("{0,11:#####0.00}", kegDollars);
                var miscDollarsFormatted = string.Format("{0,11:#####0.00}", miscDollars);
                var gallonsFormatted = string.Format("{0,9:#0.00}", gallons);

                var sWc = report.AddSection(new[] { "L1" });
                sWc.Add(new string[] { });
                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        sWc.Add(new[] { "DELIVERED" });
                        break;
                    case SubtotalsType.Returned:
                        sWc.Add(new[] { "RETURNED" });
                        break;
                }
                sWc.Add(new string[] { });

                var sW = report.AddSection(new[] { "L1", "R11", "R23", "L24", "R69", "R80" });
                sW.PreventCollisionBetween(0, 1);
                sW.PreventCollisionBetween(1, 2);
                sW.PreventCollisionBetween(4, 5);
                sW.Add(new[] { "Cases", caseQty.ToString(), caseDollarsFormatted, string.Empty, string.Empty, string.Empty });
                sW.Add(new[] { "Kegs", kegQty.ToString(), kegDollarsFormatted, string.Empty, string.Empty, string.Empty });
                sW.Add(new[] { "Misc", miscQty.ToString(), miscDollarsFormatted, string.Empty, "Total gallons", gallonsFormatted });

                sW.Add(new string[] { });
                sW.Add(new string[] { });
                sW.Add(new string[] { });
            }

            /// <summary>
            /// Writes one order line as one or more rows in w. Full rows have seven cells:
            /// quantity, name, unit price, discount, price less discount, deposit plus CRV, and
            /// extended amount. A line whose ItemNid is 0 prints only its ItemRecName in a single
            /// cell and returns before any other output, including the return reason.
            /// </summary>
            private void LineWriter(PrintInfo pi, PrintReport.SectionLines w, OrderLine line)
            {
                if (line.ItemNid == 0)
                {
                    w.Add(new[] { line.ItemRecName });
                    return;
                }

                var UnitPriceFormatted = string.Format(Prc9Format, line.UnitPrice);
                var XUnitPriceLessDiscPlusDepositFormatted = string.Format(Prc9Format, line.XUnitPriceLessDiscPlusDeposit);
                var XUnitPriceDepositFormatted = string.Format(Prc9Format, line.UnitDeposit + line.UnitCRV);
                var UnitDiscFormatted = string.Format(Prc9Format, line.UnitDisc);
                var UnitPriceLessDiscFormatted = string.Format(Prc9Format, line.UnitPriceLessDisc);
                
                string l1rn;
                string l1op;
                string l1np;

                // The name is split using 26 as the limit. l1rn goes on the main row, and l1op and
                // l1np are each printed on a row of their own only when they are not empty.
                SplitRecName(line.ItemRecName, 26, out l1rn, out l1op, out l1np);

                // When GetDiscountOnlyString returns text, the line prints as one discount row
                // holding only that text and the extended amount. Quantity, unit prices and name
                // continuation rows are left out.
                var discountOnlyText = GetDiscountOnlyString(line);
                
                // For returns the extended amount is negated, which matches the return branch
                // below. This keeps discount-only returns in the same sign convention as ordinary
                // return rows.
                var discountOnlyTotalDeltaFormatted = (line.QtyShipped < 0) ? string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit) : XUnitPriceLessDiscPlusDepositFormatted;
                

                if (!string.IsNullOrEmpty(discountOnlyText))
                {
                    w.Add(new[] { " ", discountOnlyText, " ", " ", " ", " ", discountOnlyTotalDeltaFormatted });
                }
                else if (line.QtyShipped < 0)    // It's a RETURN
                {
                    var ExtOrXUnitPriceLessDiscPlusDeposit = string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit);
                    // The quantity is flipped so the row shows a count: a QtyShipped of -3 prints
                    // as 3.
                    var returnQtyStr = -line.QtyShipped;   // returns negative, make positive
                    w.Add(new[] { returnQtyStr.ToString(), l1rn, UnitPriceFormatted, UnitDiscFormatted, UnitPriceLessDiscFormatted, XUnitPriceDepositFormatted, ExtOrXUnitPriceLessDiscPlusDeposit });
                    if (l1op != "")
                    {
                        w.Add(new[] { " ", l1op, " ", " ", " ", " ", " " });
                    }
                    if (l1np != "")
                    {
                        w.Add(new[] { " ", l1np, " ", " ", " ", " ", " " });
                    }
                }
                else  // It's a SALE
                {
                    w.Add(new[] { line.QtyShipped.ToString(), l1rn, UnitPriceFormatted, UnitDiscFormatted, UnitPriceLessDiscFormatted, XUnitPriceDepositFormatted, XUnitPriceLessDiscPlusDepositFormatted });
                    if (l1op != "")
                    {
                        w.Add(new[] { " ", l1op, " ", " ", " ", " ", " " });
                    }
                    if (l1np != "")
                    {
                        w.Add(new[] { " ", l1np, " ", " ", " ", " ", " " });
                    }
                }

                // This check sits outside the if/else chain above. Because of that, every row with
                // a negative quantity gets a reason row, including discount-only returns.
                if (line.QtyShipped < 0)
                {
                    w.Add(new[] { " ", "Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid) });
                }
            }

            /// <summary>
            /// Builds the three-column footer: sales and credit totals, taxes, discounts, delivery,
            /// POA, the invoice total with its box, payments and the amount due, savings, a payment
            /// breakdown, AR balance, term discount notice, and then the IDOR, discrepancy, UPC and
            /// ad output. The order matters: the box is placed after the invoice total, and
            /// EnsureNextLineIsBelowLastBox runs before the rows that must not overlap it.
            /// </summary>
            private void Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {
                var sReceivedBy = pi.IsReviewInvoice ? @"REVIEW INVOICE" : @"Received by:";
                // A review invoice that hides dollars overrides the REVIEW INVOICE label with a
                // warning that it is not final.
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    sReceivedBy = @"THIS IS NOT A FINAL INVOICE";
                }

                // Review invoices leave the name row empty. That empty value also changes the box
                // argument further down.
                var sInvoiceTo = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;

                var FtrSection = report.AddSection(new[] { "L1", "R69", "R80" });
                FtrSection.Add(new[] { EightyProportionalUnders });
                FtrSection.Add(new string[] { });   // only 80 spaces available

                FtrSection.Add(new[] { sReceivedBy, @"Total sales", string.Format("{0,11:#####0.00}", o.XSoldTotalDollars) });
                FtrSection.Add(new[] { sInvoiceTo, @"Total credits", string.Format("{0,11:#####0.00}", o.XReturnedTotalDollars) });

                // Tax rows use the same 11-character amount format, so they line up with the other
                // totals.
                PrintTaxBreakdown(FtrSection, pi, o, "{0,11:#####0.00}");

                // The row appears when either the percentage or the amount is nonzero. For
                // example, a 2 percent discount with an amount of 0 prints "2% Customer discount"
                // with 0.00.
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                {
                    var str = string.Format("{0}% Customer discount", o.OffInvoiceDiscPct);
                    FtrSection.Add(new[] { string.Empty, str, string.Format("{0,11:#####0.00}", o.DiscountAmt) });
                }

                if (o.TotalAllFreightAndDeliveryCharges != 0)
                {
                    FtrSection.Add(new[] { string.Empty, @"Delivery charge", string.Format("{0,11:#####0.00}", o.TotalAllFreightAndDeliveryCharges) });
                }

                // POA only counts when the feature is enabled and the order total is positive.
                // POAAmount is used unless it is 0, in which case POAExpected is used, with null
                // treated as 0. For example, a total of 100 with POAAmount 0 and POAExpected 25
                // gives a POA of 25 and an invoice total of 125.00.
                decimal POAToUse = 0;
                if (pi.EnablePOA)
                {
                    if (o.TotalChargedOrCredited > 0)
                    {
                        if (o.POAAmount == 0)
                        {
                            POAToUse = o.POAExpected ?? 0;
                        }
                        else
                        {
                            POAToUse = o.POAAmount;
                        }
                    }

                    if (POAToUse > 0)
                    {
                        FtrSection.Add(new[] { string.Empty, @"POA payment", string.Format("{0,11:#####0.00}", POAToUse) });
                    }
                }
                
                var invoiceTotal = string.Format("{0,11:#####0.00}", o.TotalChargedOrCredited + POAToUse);
                // The same total is formatted twice: fixed width for the column, and as
                // culture-dependent currency for the box text.
                var invoiceTotalForIDORCheck = string.Format("{0:C2}", o.TotalChargedOrCredited + POAToUse);
                FtrSection.Add(new string[] { });
                FtrSection.Add(new[] { string.Empty, @"Invoice total", invoiceTotal });
                // When dollars are hidden the box shows DO NOT PAY instead of the amount. In both
                // cases the first AddBox argument is 5 rather than 4 when the name row has text.
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    var boxL = string.IsNullOrEmpty(sInvoiceTo) ? 4 : 5;
                    FtrSection.AddBox(boxL, 8, 1, 40, @"DO NOT PAY");
                }
                else
                {
                    var boxL = string.IsNullOrEmpty(sInvoiceTo) ? 4 : 5;
                    FtrSection.AddBox(boxL, 8, 1, 40, invoiceTotalForIDORCheck);
                }

                // PAYMENTS:
                var payments = new List<string>();
                // Payment records take precedence. The EFT branch runs only for EFT orders that
                // have no payment records.
                if ((p != null && p.Count > 0) || o.IsEft)
                {
                    if (p != null && p.Count > 0)
                    {
                        var sumPayments = 0m;
                        // Sums the amounts and builds one description per payment. The payment's
                        // number is included when one is present, and the amount is always in
                        // currency format.
                        foreach (MobilePayment mp in p)
                        {
                            sumPayments += mp.PaymentAmount;
                            var pmts = "";
                            switch (mp.PaymentType)
                            {
                                case ePaymentType.Check:
                                    pmts = (string.IsNullOrEmpty(mp.CheckNumber) ? "Check" : "Check #" + mp.CheckNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Voucher:
                                    pmts = (string.IsNullOrEmpty(mp.VoucherNumber) ? "Voucher" : "Voucher #" + mp.VoucherNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Cash:
                                    pmts = (string.IsNullOrEmpty(mp.ReceiptNumber) ? "Cash" : "Cash receipt #" + mp.ReceiptNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.EFT:
                                    pmts = (string.IsNullOrEmpty(mp.ReceiptNumber) ? "EFT" : "EFT receipt #" + mp.ReceiptNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Coupon:
                                    pmts = (string.IsNullOrEmpty(mp.CouponNumber) ? "Coupon" : "Coupon #" + mp.CouponNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditCard:
                                    pmts = "Credit card  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditInvoice:
                                    // Credit invoice payments take their number from CheckNumber.
                                    pmts = "Credit invoice #" + mp.CheckNumber + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                default:
                                    pmts = "Unknown payment type  " + mp.PaymentAmount.ToString("C");
                                    break;
                            }
                            
                            if (!string.IsNullOrEmpty(pmts))
                            {
                                payments.Add(pmts);
                            }
                        }

                        // Payments print as negative amounts, so a payment of 40 shows as -40.00.
                        FtrSection.Add(new[] { string.Empty, @"Payment", string.Format("{0,11:#####0.00}", -sumPayments) });
                        if (o.EarlyPayDiscountAmt != 0)
                        {
                            FtrSection.Add(new[] { string.Empty, @"Less term discount", string.Format("{0,11:#####0.00}", -o.EarlyPayDiscountAmt) });
                        }

                        var receivableInfo = o.GetReceivableInfo();

                        // The balance is the receivable remaining after the early-pay discount,
                        // plus POA, minus payments. For example, 100 + 25 - 40 gives 85.00
                        // labelled Due, while payments of 130 give -5.00 labelled Credit.
                        var earlyPayAmount = (decimal)receivableInfo.TotalReceivableRemainingAfterEarlyPayDiscount + POAToUse - sumPayments;
                        var dueOrCredit = earlyPayAmount < 0 ? "Credit" : "Due";
                        FtrSection.Add(new[] { string.Empty, dueOrCredit, string.Format("{0,11:#####0.00}", earlyPayAmount) });
                    }
                    else   // IsEft and no payments **OR** paid credit card on account
                    {
                        // With no payment records, the charge is shown as paid in full: CC Payment
                        // for credit card processing terms, otherwise EFT Payment. The amount is
                        // the negated TotalChargedOrCredited without POA, and Due is fixed at
                        // 0.00.
                        var pmtTerms = pi.GetPaymentTermsRecord(o.PaymentTermsNid);
                        if (pmtTerms.PaymentProcessing == ePaymentProcessing.ConvergeCreditCard)
                        {                            
                            FtrSection.Add(new[] { string.Empty, @"CC Payment", string.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited) });
                        }
                        else
                        {
                            FtrSection.Add(new[] { string.Empty, @"EFT Payment", string.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited) });
                        }
                        var balance = 0m;
                        FtrSection.Add(new[] { string.Empty, @"Due", string.Format("{0,11:#####0.00}", balance) });
                    }
                }

                // Savings combine the order-level discount amount with the order's extended line
                // discounts.
                var DiscountSavings = o.DiscountAmt + o.XUnitDisc;

                if (DiscountSavings != 0)
                {
                    FtrSection.Add(new[] { string.Empty, @"Total discount savings", string.Format("{0,11:#####0.00}", DiscountSavings) });
                }
                
                // Moves past the invoice total box so the following rows do not print over it.
                FtrSection.EnsureNextLineIsBelowLastBox();

                // Lists each payment description indented by five spaces in the first column.
                if (payments.Count > 0)
                {
                    FtrSection.Add(new string[] { });
                    FtrSection.Add(new[] { "Payment breakdown", string.Empty, string.Empty });
                    foreach (var p_ in payments)
                    {
                        FtrSection.Add(new[] { "     " + p_, string.Empty, string.Empty });
                    }
                }

                // AR BALANCE
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    // Both values are looked up per customer. A prior balance prints whenever it
                    // is nonzero, negative balances included, dated by the last full sync. Past
                    // due prints only when it is positive.
                    var arBalance = pi.GetARBalance(o.ToCusNid);
                    var pastDue = pi.GetPastDueAmount(o.ToCusNid);

                    FtrSection.Add(new string[] { });  // have space to separate
                    FtrSection.Add(new string[] { });  // have space to separate

                    if (arBalance != 0)
                    {
                        FtrSection.Add(new[] { string.Format("*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}", arBalance, pi.TimeOfLastFullSync), string.Empty, string.Empty });
                    }

                    if (pastDue > 0)
                    {
                        FtrSection.Add(new[] { string.Format("*** Past due: {0:C2}", pastDue), string.Empty, string.Empty });
                    }
                }

                // TERM DISCOUNT
                if (o.EarlyPayDiscountAmtPossible > 0)
                {
                    // For example, a total of 200 with 4 possible discount prints "Pay only
                    // $196.00" by the early-pay date in MM/dd/yy form; the currency symbol depends
                    // on the culture.
                    var discountedTotalChargesAmt = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;

                    FtrSection.Add(new string[] { });  // have space to separate
                    FtrSection.Add(new string[] { });  // have space to separate

                    FtrSection.Add(new[] { "*** TERM DISCOUNT AVAILABLE ***", string.Empty, string.Empty });
                    FtrSection.Add(new[] { string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", discountedTotalChargesAmt, o.EarlyPayByDate), string.Empty, string.Empty });
                    FtrSection.Add(new[] { string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), string.Empty, string.Empty });
                }

                if (pi.GetCusIDORFlag(o.ToCusNid))
                {
                    // The IDOR output goes into the report itself rather than into FtrSection.
                    PrintIDOR(pi, o, report);
                }

                // FOOTER MESSAGE - SHOW ONLY ON PRE-DELIVERY INVOICES
                if (o.OrderType == eOrderType.Holding || o.OrderType == eOrderType.CashVan)
                {
                    // Discrepancies are printed only for Holding and CashVan orders that have at
                    // least one, and only when the print setting is on.
                    List<Discrepency> deliveryDiscrepencies;
                    List<Discrepency> returnDiscrepencies;
                    CollectDeliveryAndReturnDiscrepencies(o, out deliveryDiscrepencies, out returnDiscrepencies);
                    if (returnDiscrepencies.Count != 0 || deliveryDiscrepencies.Count != 0)
                    {
                        if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                        {
                            SpoolInvoiceFooterPrintDiscrepencies(pi, report, deliveryDiscrepencies, returnDiscrepencies);
                        }
                    }
                }
                
                // Ads print in both branches. UPC codes come before them only when barcodes are
                // enabled for this customer.
                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                {
                    SpoolInvoiceFooterUPCCodes(pi, report, o);
                    SpoolInvoiceFooterAds(pi, report);
                }
                else
                {
                    SpoolInvoiceFooterAds(pi, report);
                }
            }
        }
    }
}
