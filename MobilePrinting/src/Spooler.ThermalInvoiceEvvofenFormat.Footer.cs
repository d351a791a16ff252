/*
 * Builds the "Totals" block and the closing footer of a thermal invoice, and holds helpers for the
 * Stone layout. Totals and Footer each add their own section to the report. Both pick their
 * amounts and labels from the same format flags and fields: IsEvvofenFormat, _isSugarTaxFormat,
 * _isSpiritTaxFormat, _formatString and _detailedLineSalesTaxes. Footer goes on to add payments,
 * balances, term-discount notes and optional IDOR, discrepancy, barcode and ad trailers. The Stone
 * helpers add up order lines into per-product-class totals, classify single lines, and build index
 * orders for printing lines grouped and sorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MobileDatabase;
using sollevik.PricingLogic;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        partial class ThermalInvoiceEvvofenFormat
        {
            /// <summary>
            /// Prints units delivered and returned, each with a dollar figure. dGrossSales and
            /// dTotalReturns start from order totals and are then adjusted by at most one format
            /// branch.
            /// </summary>
            void Totals(PrintInfo pi, Order o, PrintReport report)
            {
                // Quantities are printed with plain ToString, not through _formatString.
                var sTotalDel = o.XSoldTotalQty.ToString();
                var sTotalRet = o.XReturnedTotalQty.ToString();

                // some of these are actually not 'dollars' and shouldn't be formatted as such
                var dGrossSales = o.XUnitPriceLessDiscPlusDepositCharged;
                var dTotalReturns = o.XReturnedTotalDollars;

                // Because this is an else-if chain, the Evvofen flag wins over the sugar and
                // spirit flags if more than one is set.
                if (IsEvvofenFormat)
                {
                    // Fees are split by the sign of QtyShipped. Lines with zero quantity fall on
                    // the charged side.
                    var evvofenTaxesCharged = CalculateTotalFees(o, o.OrderLines.Where(x => x.QtyShipped >= 0));
                    var evvofenTaxesCredited = CalculateTotalFees(o, o.OrderLines.Where(x => x.QtyShipped < 0));

                    // CRV and fees are taken out of gross sales. For example, 100 charged less 5
                    // CRV and 3 fees prints 92. Footer's Evvofen branch repeats this arithmetic,
                    // so both must change together or the two blocks will disagree.
                    dGrossSales -= o.XUnitCRVCharged + evvofenTaxesCharged;
                    // Math.Abs makes the credited fees reduce returns by their magnitude, whatever
                    // sign CalculateTotalFees gives for negative lines.
                    dTotalReturns -= o.XUnitCRVCredited + Math.Abs(evvofenTaxesCredited);
                }
                else if (_isSugarTaxFormat)
                {
                    dGrossSales += o.SalesTax;   //for LA sugar tax in CA, we need to combine sales and sales tax in the taxes section
                }
                else if (_isSpiritTaxFormat)
                {
                    // Spirit format folds the charged deposit and the per-line detailed taxes into
                    // gross sales. Each order line is looked up in _detailedLineSalesTaxes by the
                    // line itself.
                    dGrossSales += o.XUnitDepositCharged;
                    var taxesCharged = o.OrderLines.Where(x => x.QtyShipped >= 0).Select(x => _detailedLineSalesTaxes[x]).Sum(x => x.Total);
                    var taxesCredited = o.OrderLines.Where(x => x.QtyShipped < 0).Select(x => _detailedLineSalesTaxes[x]).Sum(x => x.Total);

                    dGrossSales += taxesCharged;
                    // Credited taxes are taken off returns by magnitude, in the same way as the
                    // Evvofen branch.
                    dTotalReturns -= Math.Abs(taxesCredited);
                }

                // Both amounts go through the shared _formatString. Delivered and returned
                // quantities do not.
                var totalSales = string.Format(_formatString, dGrossSales);
                var totalCredits = string.Format(_formatString, dTotalReturns);

                // Eight columns: two left-anchored and six right-anchored at the given positions.
                // Amounts go in index 5 (R66) normally and in index 7 (R80) for spirit format.
                var section = report.AddSection("L1", "L10", "R44", "R52", "R59", "R66", "R72", "R80");
                // Stops the label column from overlapping its neighbours, and column 4 from
                // overlapping the amount in column 5.
                section.PreventCollisionBetween(0, 1);
                section.PreventCollisionBetween(1, 2);
                section.PreventCollisionBetween(4, 5);

                section.Add(); // blank line so scans don't merge the bounding box lines with the text on the line above
                // A rule line and a heading open the block. Two blank lines at the end space it
                // from the next section.
                section.Add(EightyProportionalUnders);
                section.Add("Totals");
                section.Add();

                // Exactly one of the two amount slots gets the formatted total; the other gets an
                // empty string.
                section.Add("", "Units delivered", sTotalDel, "", "", !_isSpiritTaxFormat ? totalSales : "", "", _isSpiritTaxFormat ? totalSales : "");
                section.Add("", "Units returned", sTotalRet, "", "", !_isSpiritTaxFormat ? totalCredits : "", "", _isSpiritTaxFormat ? totalCredits : "");
                section.Add();
                section.Add();
            }

            /// <summary>
            /// Prints the footer totals, the boxed amount, payment and due lines, then optional
            /// trailers. Everything before EnsureNextLineIsBelowLastBox goes into the three-column
            /// section. Later text lines are placed below the box.
            /// </summary>
            void Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {
                // The left column carries this message beside "Total sales". The received-by name
                // goes beside "Total credits" on the next row.
                var cLeftMessage = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";

                // A review invoice without dollars gets a stronger warning instead of "REVIEW
                // INVOICE".
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    cLeftMessage = "THIS IS NOT A FINAL INVOICE";
                }

                // Review invoices never print a received-by name. This also decides the box
                // position further down.
                var cReceivedBy = pi.IsReviewInvoice ? "" : o.ReceivedBy;

                // Columns: the left message, a label right-aligned at 69, and an amount
                // right-aligned at 80.
                var section = report.AddSection("L1", "R69", "R80");

                section.Add(EightyProportionalUnders);

                // Sugar-tax format counts the deposit alone; other formats add CRV to the deposit,
                // even where the label later says "Total deposit".
                var totalDepositOrCRV = _isSugarTaxFormat ? o.XUnitDeposit : o.XUnitCRV + o.XUnitDeposit;
                // Fees are summed over all lines, so credits net against charges. The Evvofen
                // branch instead splits charged and credited fees by sign.
                var totalFees = CalculateTotalFees(o, o.OrderLines);

                section.Add();

                if (IsEvvofenFormat)
                {
                    var evvofenTaxesCharged = CalculateTotalFees(o, o.OrderLines.Where(x => x.QtyShipped >= 0));
                    var evvofenTaxesCredited = CalculateTotalFees(o, o.OrderLines.Where(x => x.QtyShipped < 0));

                    // Same gross-sales and returns arithmetic as the Evvofen branch of Totals.
                    var evvofenGrossSales = o.XUnitPriceLessDiscPlusDepositCharged;
                    var evvofenTotalReturns = o.XReturnedTotalDollars;

                    evvofenGrossSales -= o.XUnitCRVCharged + evvofenTaxesCharged;
                    evvofenTotalReturns -= o.XUnitCRVCredited + Math.Abs(evvofenTaxesCredited);

                    var totalSales = string.Format(_formatString, evvofenGrossSales);
                    var totalCredits = string.Format(_formatString, evvofenTotalReturns);

                    // "{0,11:#####0.00}" right-aligns in 11 characters with two decimals, so 5.5
                    // prints as "       5.50".
                    section.Add(cLeftMessage, "Total sales", string.Format("{0,11:#####0.00}", evvofenGrossSales));
                    section.Add(cReceivedBy, "Total credits", string.Format("{0,11:#####0.00}", totalCredits));

                    var totalDepositOrCrvLabel = "Total CRV/deposit";
                    section.Add("", totalDepositOrCrvLabel, string.Format("{0,11:#####0.00}", totalDepositOrCRV));
                    // Unlike the sales and credit lines above, this figure is totalFees over all
                    // lines, so credited fees net against charged ones.
                    section.Add("", "Total bev tax surcharge", string.Format("{0,11:#####0.00}", totalFees));

                    // The Evvofen layout prints sales and credits before the deposit and tax
                    // lines. The other layout prints them after the tax breakdown.
                    PrintTaxBreakdownWithStar(section, pi, o, "{0,11:#####0.00}");
                }
                else
                {
                    // Non-Evvofen layout: deposit and fees first, then the tax breakdown, then
                    // sales and credits with the left message beside them.
                    var totalDepositOrCrvLabel = "Total deposit";
                    section.Add("", totalDepositOrCrvLabel, string.Format("{0,11:#####0.00}", totalDepositOrCRV));

                    // Spirit format labels the fee total as additional tax.
                    var totalFeesLabel = _isSpiritTaxFormat ? "Total additional tax" : "Total bev tax surcharge";
                    section.Add("", totalFeesLabel, string.Format("{0,11:#####0.00}", totalFees));

                    PrintTaxBreakdown(section, pi, o, "{0,11:#####0.00}");

                    // Sales here are the summed XUnitPriceLessDisc of all lines minus totalFees.
                    // For example, 250 summed with 10 in fees prints 240.
                    section.Add(cLeftMessage, "Total sales", string.Format("{0,11:#####0.00}", (o.OrderLines.Sum(x => x.XUnitPriceLessDisc) - totalFees)));
                    // Credits are printed straight from XReturnedTotalDollars, with no fee or CRV
                    // adjustment.
                    section.Add(cReceivedBy, "Total credits", string.Format("{0,11:#####0.00}", o.XReturnedTotalDollars));
                }

                // The discount line prints if either field is nonzero. A 0 percent with an amount
                // of 5 prints "0% Customer discount" and 5.00.
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                {
                    var cDisc = string.Format("{0}% Customer discount", o.OffInvoiceDiscPct);
                    section.Add("", cDisc, string.Format("{0,11:#####0.00}", o.DiscountAmt));
                }

                if (o.TotalAllFreightAndDeliveryCharges != 0)
                {
                    // Printed only when freight and delivery charges are nonzero.
                    section.Add("", "Delivery charge", string.Format("{0,11:#####0.00}", o.TotalAllFreightAndDeliveryCharges));
                }

                // The invoice total and the boxed amount both come from TotalChargedOrCredited.
                var AcceptedAmount = string.Format("{0,11:#####0.00}", o.TotalChargedOrCredited);

                section.Add();
                section.Add("", "Invoice total", AcceptedAmount);

                // C2 uses the current culture's currency format, unlike the fixed-width amount
                // lines.
                var boxAmount = string.Format("{0:C2}", o.TotalChargedOrCredited);

                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    // The box's first argument is 7 when there is no received-by text, which is
                    // always the case on review invoices, and 8 otherwise.
                    var lineNum = string.IsNullOrEmpty(cReceivedBy) ? 7 : 8;
                    // On review invoices without dollars, the box shows a warning instead of the
                    // amount.
                    section.AddBox(lineNum, 11, 1, 40, "DO NOT PAY");
                }
                else
                {
                    var lineNum = string.IsNullOrEmpty(cReceivedBy) ? 7 : 8;
                    section.AddBox(lineNum, 11, 1, 40, boxAmount);
                }

                // Payment descriptions are collected here and printed after the box, under
                // "Payment breakdown".
                var paymentDescriptions = new List<string>();

                // && binds tighter than ||, so this is entered when there are any payments or when
                // the order is EFT.
                if (p != null && p.Any() || o.IsEft)
                {
                    if (p != null && p.Any())
                    {
                        // The running sum of payment amounts drives both the "Payment" line and
                        // the remaining amount.
                        var paymentAmountSum = 0.00M;

                        foreach (var mobilePayment in p)
                        {
                            paymentAmountSum += mobilePayment.PaymentAmount;

                            string cPayment;

                            // Each type shows its reference number when one is set and a bare type
                            // name when not. The amount follows after two spaces.
                            switch (mobilePayment.PaymentType)
                            {
                                case ePaymentType.Check:
                                    cPayment = (string.IsNullOrEmpty(mobilePayment.CheckNumber) ? "Check" : "Check #" + mobilePayment.CheckNumber) + "  " + mobilePayment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Voucher:
                                    cPayment = (string.IsNullOrEmpty(mobilePayment.VoucherNumber) ? "Voucher" : "Voucher #" + mobilePayment.VoucherNumber) + "  " + mobilePayment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Cash:
                                    cPayment = (string.IsNullOrEmpty(mobilePayment.ReceiptNumber) ? "Cash" : "Cash receipt #" + mobilePayment.ReceiptNumber) + "  " + mobilePayment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.EFT:
                                    cPayment = (string.IsNullOrEmpty(mobilePayment.ReceiptNumber) ? "EFT" : "EFT receipt #" + mobilePayment.ReceiptNumber) + "  " + mobilePayment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Coupon:
                                    cPayment = (string.IsNullOrEmpty(mobilePayment.CouponNumber) ? "Coupon" : "Coupon #" + mobilePayment.CouponNumber) + "  " + mobilePayment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditCard:
                                    cPayment = "Credit card  " + mobilePayment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditInvoice:
                                    // The credit invoice number comes from the CheckNumber field
                                    // and is appended even when empty.
                                    cPayment = "Credit invoice #" + mobilePayment.CheckNumber + "  " + mobilePayment.PaymentAmount.ToString("C");
                                    break;
                                default:
                                    // Payments of an unlisted type still appear, with their
                                    // amount.
                                    cPayment = "Unknown payment type  " + mobilePayment.PaymentAmount.ToString("C");
                                    break;
                            }

                            if (!string.IsNullOrEmpty(cPayment))
                            {
                                paymentDescriptions.Add(cPayment);
                            }
                        }

                        // The payment total is negated so it reads as a deduction from the invoice
                        // total.
                        section.Add("", "Payment", string.Format("{0,11:#####0.00}", -paymentAmountSum));

                        // The term discount line appears only when an early-pay discount was
                        // actually taken.
                        if (o.EarlyPayDiscountAmt != 0)
                        {
                            section.Add("", "Less term discount", string.Format("{0,11:#####0.00}", -o.EarlyPayDiscountAmt));
                        }

                        // Remaining equals the receivable left after the early-pay discount minus
                        // payments. For example, 120 remaining and 150 paid gives -30.
                        var remainingAmt = o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - paymentAmountSum;

                        // A negative remainder is labelled "Credit". Zero or more is labelled
                        // "Due".
                        var dueOrCredit = remainingAmt < 0 ? "Credit" : "Due";

                        section.Add("", dueOrCredit, string.Format("{0,11:#####0.00}", remainingAmt));
                    }
                    else if (!pi.IsCokePluginInstalled)
                    {
                        // The order's payment terms record decides whether the automatic payment
                        // is labelled as card or EFT.
                        var paymentTerms = pi.GetPaymentTermsRecord(o.PaymentTermsNid);

                        if (paymentTerms.PaymentProcessing == ePaymentProcessing.CreditCardOnFile)
                        {
                            // The whole invoice total is shown as paid, and Due is printed as
                            // zero.
                            section.Add("", "CC Payment", string.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited));
                        }
                        else
                        {
                            section.Add("", "EFT Payment", string.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited));
                        }

                        section.Add("", "Due", string.Format("{0,11:#####0.00}", 0.00M));
                    }
                    else
                    {
                        // With the plugin installed, the full total is shown as due.
                        section.Add("", "Due", string.Format("{0,11:#####0.00}", o.TotalChargedOrCredited));
                    }
                }

                // Each line's per-unit amount times QtyShipped, so returned lines reduce the sum.
                // For example, 0.25 times 10 plus 0.25 times -2 gives 2.00.
                var totalDiscount = o.OrderLines.Sum(x => x.CMAOnAmt * x.QtyShipped);

                // The CMA, CTM and CCF lines are each printed only when their sum is nonzero.
                if (totalDiscount != 0)
                {
                    section.Add("", "Including CMA discount", string.Format("{0,11:#####0.00}", totalDiscount));
                }

                var totalPromoDiscountCtm = o.OrderLines.Sum(x => x.CTMOnAmt * x.QtyShipped);

                if (totalPromoDiscountCtm != 0)
                {
                    section.Add("", "Including CTM discount", string.Format("{0,11:#####0.00}", totalPromoDiscountCtm));
                }

                var totalPromoDiscountCcf = o.OrderLines.Sum(x => x.CCFOnAmt * x.QtyShipped);

                if (totalPromoDiscountCcf != 0)
                {
                    section.Add("", "Including CCF discount", string.Format("{0,11:#####0.00}", totalPromoDiscountCcf));
                }

                // Lines after this point start below the drawn box so they do not print over it.
                section.EnsureNextLineIsBelowLastBox();

                // List out payment types
                if (paymentDescriptions.Any())
                {
                    // One line per collected description, each indented five spaces.
                    section.Add();
                    section.Add("Payment breakdown");
                    foreach (var cPayment in paymentDescriptions)
                    {
                        section.Add("     " + cPayment);
                    }
                }

                // The account balance and past-due lines are added only when pi asks for them, and
                // are looked up by the ship-to customer.
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    var arBalance = pi.GetARBalance(o.ToCusNid);
                    var pastDue = pi.GetPastDueAmount(o.ToCusNid);

                    section.Add();

                    // A zero balance is skipped. The "as of" date is the last full sync time.
                    if (arBalance != 0)
                    {
                        section.Add(string.Format("*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}", arBalance, pi.TimeOfLastFullSync));
                    }

                    // Past due prints only when it is positive.
                    if (pastDue > 0)
                    {
                        section.Add(string.Format("*** Past due: {0:C2}", pastDue));
                    }
                }

                // A discounted total of 200 minus a possible 4 reads "Pay only 196.00" with the
                // pay-by date and the 4.00 saving.
                if (o.EarlyPayDiscountAmtPossible > 0)
                {
                    var dDiscountedTotal = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;

                    section.Add();
                    section.Add();
                    section.Add("*** TERM DISCOUNT AVAILABLE ***");
                    section.Add(string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", dDiscountedTotal, o.EarlyPayByDate));
                    section.Add(string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible));
                }

                // The IDOR block is added to the report, not to this section.
                if (pi.GetCusIDORFlag(o.ToCusNid))
                    PrintIDOR(pi, o, report);

                // Discrepancies are considered only for customer and vendor credit orders, and
                // printed only if the print flag is set.
                if (o.OrderType == eOrderType.CustomerCredit || o.OrderType == eOrderType.VendorCredit)
                {
                    List<Discrepency> discrepenciesQty, discrepenciesPost;
                    CollectDeliveryAndReturnDiscrepencies(o, out discrepenciesQty, out discrepenciesPost);

                    if (discrepenciesPost.Count != 0 || discrepenciesQty.Count != 0)
                    {
                        if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                        {
                            SpoolInvoiceFooterPrintDiscrepencies(pi, report, discrepenciesQty, discrepenciesPost);
                        }
                    }
                }
                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                {
                    SpoolInvoiceFooterUPCCodes(pi, report, o);
                }

                // Ads are added last on every footer.
                SpoolInvoiceFooterAds(pi, report);
            }
        }

        partial class InvoiceSpoolerStoneFormat
        {
            /// <summary>
            /// Adds up sold and returned quantities and amounts per product class in one pass over
            /// the order lines, and returns them in a StoneTotals.
            /// </summary>
            internal static StoneTotals GetStoneTotals(PrintInfo pi, Order o)
            {
                var kegsSold = 0;
                var caseSold = 0;
                var merchandiseSold = 0;
                var miscSold = 0;

                var kegsReturned = 0;
                var caseReturned = 0;
                var merchandiseReturned = 0;
                var miscReturned = 0;

                var kegPrice = 0M;
                var casePrice = 0M;
                var merchandisePrice = 0M;
                var miscPrice = 0M;

                var kegDeposit = 0M;
                var caseDeposit = 0M;
                var merchandiseDeposit = 0M;
                var miscDeposit = 0M;

                var kegAmount = 0M;
                var caseAmount = 0M;
                var merchandiseAmount = 0M;
                var miscAmount = 0M;

                var totSales = 0M;
                var totCredits = 0M;

                foreach (var l in o.OrderLines)
                {
                    // Lines with no item and lines with zero quantity add nothing.
                    if (l.ItemNid == 0) continue;
                    var qty = l.QtyShipped;
                    if (qty == 0) continue;
                    // Discount-only lines get quantity 0. They reach the returns branch but add
                    // zero to every total.
                    qty = l.IsDiscountOnlyLine ? 0 : qty;

                    // Class 0 is skipped, classes 1, 2 and 3 go to keg, case and merchandise, and
                    // anything else goes to misc.
                    var pcn = pi.GetProductClassNid(l.ItemNid);

                    var p = l.UnitPrice;
                    var d = l.UnitDeposit;
                    var s = l.UnitDisc;

                    switch (pcn)
                    {
                        case 0:
                            break;
                        case 1:
                            // For example, qty 3 at price 10, deposit 1.5 and discount 2 adds 28.5
                            // to sales. Price gets 24, deposit gets 4.5 and amount gets 28.5.
                            if (qty > 0)
                            {
                                kegsSold += qty;
                                totSales += qty * (p + d - s);
                            }
                            else
                            {
                                // Returned counts and credits build up as negative numbers,
                                // because qty is negative here.
                                kegsReturned += qty;
                                totCredits += qty * (p + d - s);
                            }

                            // Price, deposit and amount take both sold and returned lines, so they
                            // are net figures. Amount always equals price plus deposit.
                            kegPrice += qty * (p - s);
                            kegDeposit += qty * d;
                            kegAmount += qty * (p + d - s);

                            break;
                        case 2:
                            if (qty > 0)
                            {
                                caseSold += qty;
                                totSales += qty * (p + d - s);
                            }
                            else
                            {
                                caseReturned += qty;
                                totCredits += qty * (p + d - s);
                            }

                            casePrice += qty * (p - s);
                            caseDeposit += qty * d;
                            caseAmount += qty * (p + d - s);

                            break;
                        case 3:
                            if (qty > 0)
                            {
                                merchandiseSold += qty;
                                totSales += qty * (p + d - s);
                            }
                            else
                            {
                                merchandiseReturned += qty;
                                totCredits += qty * (p + d - s);
                            }

                            merchandisePrice += qty * (p - s);
                            merchandiseDeposit += qty * d;
                            merchandiseAmount += qty * (p + d - s);

                            break;
                        default:
                            if (qty > 0)
                            {
                                miscSold += qty;
                                totSales += qty * (p + d - s);
                            }
                            else
                            {
                                miscReturned += qty;
                                totCredits += qty * (p + d - s);
                            }

                            miscPrice += qty * (p - s);
                            miscDeposit += qty * d;
                            miscAmount += qty * (p + d - s);

                            break;
                    }
                }

                var stoneTotals = new StoneTotals
                {
                    TotalCaseAmount = caseAmount,
                    TotalCaseDeposit = caseDeposit,
                    TotalCasePrice = casePrice,
                    TotalCasesReturned = caseReturned,
                    TotalCasesSold = caseSold,
                    TotalCredits = totCredits,
                    TotalKegAmount = kegAmount,
                    TotalKegDeposit = kegDeposit,
                    TotalKegPrice = kegPrice,
                    TotalKegsReturned = kegsReturned,
                    TotalKegsSold = kegsSold,
                    TotalMerchAmount = merchandiseAmount,
                    TotalMerchDeposit = merchandiseDeposit,
                    TotalMerchPrice = merchandisePrice,
                    TotalMerchReturned = merchandiseReturned,
                    TotalMerchSold = merchandiseSold,
                    TotalMiscAmount = miscAmount,
                    TotalMiscDeposit = miscDeposit,
                    TotalMiscPrice = miscPrice,
                    TotalMiscReturned = miscReturned,
                    TotalMiscSold = miscSold,
                    TotalSales = totSales
                };

                return stoneTotals;
            }

            /// <summary>
            /// Returns 0 for lines with no item, 2 for billing codes or negative quantities, 1 for
            /// key "4" with a non-negative quantity, and 0 for everything else.
            /// </summary>
            internal static int GetStoneSectionFlag(PrintInfo pi, OrderLine line)
            {
                var lineTotQty = line.QtyShipped;
                if (line.ItemNid == 0)
                    return 0;

                // This is tested before the key, so a returned line with key "4" gets 2.
                if (line.IsBillingCode || lineTotQty < 0)
                    return 2;

                if (line.ItemRecKey.Equals("4") && lineTotQty >= 0)
                    return 1;

                return 0;
            }

            /// <summary>
            /// Fills three arrays of indexes into o.OrderLines, each starting at 0..n-1, and
            /// reorders them with repeated bubble passes. An empty order gives empty arrays.
            /// </summary>
            internal static void StoneSortedLineIndex(PrintInfo pi, Order o, out int[] salesSection, out int[] posSection, out int[] billCodes)
            {
                var lineCount = o.OrderLines.Count;
                salesSection = new int[lineCount];
                posSection = new int[lineCount];
                billCodes = new int[lineCount];
                int i;

                for (i = 0; i < lineCount; i++)
                {
                    salesSection[i] = i;
                    posSection[i] = i;
                    billCodes[i] = i;
                }

                var isSorted = false;

                int j, m, n, nTmp;
                // Puts salesSection in ascending product-class order, swapping neighbours until a
                // full pass makes no swap.
                do
                {
                    isSorted = true;
                    for (j = 0; j < lineCount - 1; j++)
                    {
                        m = o.OrderLines[salesSection[j]].ItemNid;
                        n = o.OrderLines[salesSection[j + 1]].ItemNid;
                        if (pi.GetProductClassNid(m) > pi.GetProductClassNid(n))
                        {
                            nTmp = salesSection[j]; salesSection[j] = salesSection[j + 1]; salesSection[j + 1] = nTmp;
                            isSorted = false;
                        }
                    }
                }
                while (!isSorted);

                int k, l;
                String thisName, nextName;
                int tmpIdx;
                // Sorts by upper-cased name, swapping only neighbours of the same class, so the
                // class grouping from the previous pass is kept.
                do
                {
                    isSorted = true;
                    for (k = 0; k < lineCount - 1; k++)
                    {
                        m = o.OrderLines[salesSection[k]].ItemNid;
                        n = o.OrderLines[salesSection[k + 1]].ItemNid;
                        if (pi.GetProductClassNid(m) == pi.GetProductClassNid(n))
                        {
                            thisName = o.OrderLines[salesSection[k]].ItemRecName.ToUpper();
                            nextName = o.OrderLines[salesSection[k + 1]].ItemRecName.ToUpper();
                            if (thisName.CompareTo(nextName) > 0)
                            {
                                tmpIdx = salesSection[k]; salesSection[k] = salesSection[k + 1]; salesSection[k + 1] = tmpIdx; isSorted = false;
                            }
                        }
                    }
                }
                while (!isSorted);

                int p, q;
                int tmp;
                // posSection is ordered by class only. Bubble sort does not swap equal neighbours,
                // so lines of one class keep their order within the order.
                do
                {
                    isSorted = true;
                    for (p = 0; p < lineCount - 1; p++)
                    {
                        m = o.OrderLines[posSection[p]].ItemNid;
                        n = o.OrderLines[posSection[p + 1]].ItemNid;
                        if (pi.GetProductClassNid(m) > pi.GetProductClassNid(n))
                        {
                            tmp = posSection[p]; posSection[p] = posSection[p + 1]; posSection[p + 1] = tmp;
                            isSorted = false;
                        }
                    }
                }
                while (!isSorted);

                int bcTest1 = 0;
                int bcTest2 = 0;
                // Moves billing-code lines ahead of all others by swapping whenever a non-billing
                // line comes before a billing one.
                do
                {
                    isSorted = true;
                    for (int rr = 0; rr < lineCount - 1; rr++)
                    {
                        OrderLine bcLine1, bcLine2;
                        bcLine1 = o.OrderLines[billCodes[rr]];
                        bcLine2 = o.OrderLines[billCodes[rr + 1]];
                        // Lines with no item always count as non-billing, whatever their billing
                        // flag.
                        bcTest1 = bcLine1.ItemNid == 0 ? 0 : bcLine1.IsBillingCode ? 1 : 0;
                        bcTest2 = bcLine2.ItemNid == 0 ? 0 : bcLine2.IsBillingCode ? 1 : 0;
                        if (bcTest1 < bcTest2)
                        {
                            isSorted = false;
                            var tmpLC = billCodes[rr];
                            billCodes[rr] = billCodes[rr + 1];
                            billCodes[rr + 1] = tmpLC;
                        }
                    }
                } while (!isSorted);
                // Within the billing group and within the rest, lines are then sorted by
                // upper-cased name, using the same neighbour-only swap rule.
                do
                {
                    isSorted = true;
                    for (int rr = 0; rr < lineCount - 1; rr++)
                    {
                        OrderLine bcLine1, bcLine2;
                        bcLine1 = o.OrderLines[billCodes[rr]];
                        bcLine2 = o.OrderLines[billCodes[rr + 1]];
                        bcTest1 = bcLine1.ItemNid == 0 ? 0 : bcLine1.IsBillingCode ? 1 : 0;
                        bcTest2 = bcLine2.ItemNid == 0 ? 0 : bcLine2.IsBillingCode ? 1 : 0;
                        if (bcTest1 == bcTest2)
                        {
                            string tmp1b, tmp2b;
                            tmp1b = o.OrderLines[billCodes[rr]].ItemRecName.ToUpper();
                            tmp2b = o.OrderLines[billCodes[rr + 1]].ItemRecName.ToUpper();
                            if (tmp1b.CompareTo(tmp2b) > 0)
                            {
                                var tmpLC = billCodes[rr];
                                billCodes[rr] = billCodes[rr + 1];
                                billCodes[rr + 1] = tmpLC;
                                isSorted = false;
                            }
                        }
                    }
                } while (!isSorted);
            }
        }
    }
}
