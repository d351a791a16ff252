/*
 * Builds the text of a thermal-printer invoice as column-aligned sections of a PrintReport. In
 * ThermalInvoiceEvvofenFormat, Generate stores the chosen layout (Evvofen, sugar tax or spirit
 * tax) and the per-line spirit tax details in fields, then writes the company header lines, the
 * customer header, the body and the footer in that order. The body splits order lines into
 * delivered, free and returned groups and prints each package group with a subtotal. LineWriter
 * and WritePackageGroups read the fields Generate sets, so Generate must run first. The
 * ThermalInvoiceStone Footer writes the totals, payments, balances, term-discount offer, credit
 * notice and optional extra sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Drawing.Text;
using System.Windows.Forms;

using MobileDatabase;
using sollevik.PricingLogic;
using CommonTypes;


namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoiceStone
        {
            /// <summary>
            /// Writes the closing section of the invoice: money totals, the total box, payments or
            /// EFT, savings, a payment breakdown, account balances, the term-discount offer and the
            /// credit-law notice. After that it adds any IDOR, discrepancy, barcode and
            /// advertisement output, in that order.
            /// </summary>
            private void Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {
                var soldCasesQty = o.XSoldCasesQty;
                var returnedCasesQty = o.XReturnedCasesQty;
                var totalCases = o.XSoldCasesDollars - o.XReturnedCasesDollars;
                var soldKegsQty = o.XSoldKegsQty;
                var returnedKegsQty = o.XReturnedKegsQty;
                var totalKegs = o.XSoldKegsDollars - o.XReturnedKegsDollars;
                var soldOtherQty = o.XSoldOtherQty;
                var returnedOtherQty = o.XReturnedOtherQty;
                var totalOther = o.XSoldOtherDollars - o.XReturnedOtherDollars;
                var totalTax = o.XUnitPriceLessDiscPlusDepositPlusSalesTax - o.XUnitPriceLessDiscPlusDeposit;

                // Three outcomes: a final invoice gets "Received by:"; a review invoice that shows
                // dollars gets "REVIEW INVOICE"; a review invoice that hides dollars gets "THIS IS
                // NOT A FINAL INVOICE".
                string totalLabel = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    totalLabel = "THIS IS NOT A FINAL INVOICE";
                }

                // A review copy has not been signed for, so the receiver's name is left blank.
                // This blank also moves the total box a row, as shown further down.
                var receivedByString = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;

                // Three columns: one left-aligned from position 1 and two right-aligned at 69 and
                // 80. Each three-argument Add below fills them in that order.
                PrintReport.SectionLines footerLines = report.AddSection("L1", "R69", "R80");

                footerLines.Add();
                // The long underline goes only in the rightmost column, so it rules off the
                // amounts and not the labels.
                footerLines.Add(string.Empty, string.Empty, "_____________________________________________________________________");


                // The format right-aligns the amount in 10 characters with two decimals. For
                // example, 12.5 prints as five spaces followed by "12.50".
                footerLines.Add(totalLabel, "Total Less Deposits", string.Format("{0,10:#####0.00}", o.XUnitPriceLessDisc));
                footerLines.Add(receivedByString, "Total Deposits Collected", string.Format("{0,10:#####0.00}", o.XUnitDepositCharged));
                // Redeemed deposits are negated so they print as a reduction beside the collected
                // deposits.
                footerLines.Add(string.Empty, "Total Deposits Redeemed", string.Format("{0,10:#####0.00}", -o.XUnitDepositCredited));


                // The shared tax breakdown adds its rows to this same section with the same
                // fixed-width number format, so its amounts line up with the rows above.
                Spooler.PrintTaxBreakdown(footerLines, pi, o, "{0,10:#####0.00}");


                string percentDiscString;
                // The row appears if either the percent or the amount is nonzero. With only a
                // dollar discount set, the label still reads "0% Customer Discount".
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                {
                    percentDiscString = string.Format("{0}% Customer Discount", o.OffInvoiceDiscPct);
                    footerLines.Add(string.Empty, percentDiscString, string.Format("{0,10:#####0.00}", o.DiscountAmt));
                }

                if (o.TotalAllFreightAndDeliveryCharges != 0)
                {
                    footerLines.Add(string.Empty, "Delivery Charge", string.Format("{0,10:#####0.00}", o.TotalAllFreightAndDeliveryCharges));
                }

                // The same total is formatted twice: fixed width for the right-hand column, and
                // culture currency (for example "$1,234.50") for the text inside the box.
                var invTotal = string.Format("{0,10:#####0.00}", o.TotalChargedOrCredited);
                var leftInvTotal = string.Format("{0:C2}", o.TotalChargedOrCredited);

                footerLines.Add();
                footerLines.Add(string.Empty, "Invoice Total", invTotal);

                int totalLineNumber;
                // A review invoice that hides dollars puts "DO NOT PAY" in the box instead of the
                // amount, so the copy cannot be read as a bill.
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    // The box row is 4 when there is no receiver name and 5 when there is one.
                    totalLineNumber = (string.IsNullOrEmpty(receivedByString)) ? 4 : 5;
                    footerLines.AddBox(totalLineNumber, 8, 1, 40, "DO NOT PAY");
                }
                else
                {
                    totalLineNumber = (string.IsNullOrEmpty(receivedByString)) ? 4 : 5;
                    footerLines.AddBox(totalLineNumber, 8, 1, 40, leftInvTotal);
                }

                var paymentStrings = new List<string>(); //actualy that's a detailed payment breakdown
                // The payment block appears when payments are recorded or when the order is EFT.
                // If both apply, the recorded payments take precedence.
                if ((p != null && p.Count > 0) || o.IsEft)
                {
                    decimal paidSoFar;

                    if ((p != null) && (p.Count > 0))
                    {
                        paidSoFar = 0;
                        // A single pass both sums the amounts paid and builds one breakdown text
                        // per payment for printing later.
                        foreach (var payment in p)
                        {
                            paidSoFar += payment.PaymentAmount;
                            var paymentString = "";

                            // Each label carries its reference number when one is present. For
                            // example, a check numbered 1042 for 50 prints as "Check #1042
                            // $50.00" under a US culture. Credit invoices take their reference
                            // from CheckNumber.
                            switch (payment.PaymentType)
                            {
                                case ePaymentType.Check:
                                    paymentString = (string.IsNullOrEmpty(payment.CheckNumber) ? "Check" : "Check #" + payment.CheckNumber) +
                                                     "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Voucher:
                                    paymentString = (string.IsNullOrEmpty(payment.VoucherNumber) ? "Voucher" : "Voucher #" + payment.VoucherNumber) +
                                                     "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Cash:
                                    paymentString = (string.IsNullOrEmpty(payment.ReceiptNumber) ? "Cash" : "Cash receipt #" + payment.ReceiptNumber) +
                                                     "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.EFT:
                                    paymentString = (string.IsNullOrEmpty(payment.ReceiptNumber) ? "EFT" : "EFT receipt #" + payment.ReceiptNumber) +
                                                     "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Coupon:
                                    paymentString = (string.IsNullOrEmpty(payment.CouponNumber) ? "Coupon" : "Coupon #" + payment.CouponNumber) +
                                                     "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditCard:
                                    paymentString = "Credit card  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditInvoice:
                                    paymentString = "Credit invoice #" + payment.CheckNumber + "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                default:
                                    paymentString = "Unknown payment type  " + payment.PaymentAmount.ToString("C");
                                    break;
                            }
                            if (!string.IsNullOrEmpty(paymentString)) paymentStrings.Add(paymentString);
                        }
                        // The summed payments print as one negative row. The individual payments
                        // appear later in the breakdown.
                        footerLines.Add(string.Empty, "Payment", string.Format("{0,10:#####0.00}", -paidSoFar));

                        if (o.EarlyPayDiscountAmt != 0)
                        {
                            footerLines.Add(string.Empty, "Less Term Discount", string.Format("{0,10:#####0.00}", -o.EarlyPayDiscountAmt));
                        }

                        // The balance is measured from the receivable remaining after any
                        // early-pay discount. For example, 100.00 remaining with payments of 30.00
                        // and 80.00 gives -10.00, which prints as "Credit".
                        var unpaidBalance = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - paidSoFar;

                        var dueOrCreditStr = unpaidBalance < 0 ? "Credit" : "Due";
                        footerLines.Add(string.Empty, dueOrCreditStr, string.Format("{0,10:#####0.00}", unpaidBalance));
                    }
                    else
                    {
                        // There are no recorded payments, but the order is EFT. The whole total is
                        // shown as settled, labelled "CC Payment" when the terms process a card on
                        // file and "EFT Payment" otherwise. The balance due is then always zero.
                        if (pi.GetPaymentTermsRecord(o.PaymentTermsNid).PaymentProcessing == ePaymentProcessing.CreditCardOnFile)
                        {
                            footerLines.Add(string.Empty, "CC Payment", string.Format("{0,10:#####0.00}", -o.TotalChargedOrCredited));
                        }
                        else
                        {
                            footerLines.Add(string.Empty, "EFT Payment", string.Format("{0,10:#####0.00}", -o.TotalChargedOrCredited));
                        }
                        
                        var unpaidBalance = 0.0m;
                        footerLines.Add(string.Empty, "Due", string.Format("{0,10:#####0.00}", unpaidBalance));
                    }
                }

                // Savings combine the order-level discount with the extended line-item discounts
                // and print with the sign they carry.
                var yourTotalSavings = o.DiscountAmt + o.XUnitDisc;

                if (yourTotalSavings != 0)
                {
                    footerLines.Add(string.Empty, "Your Total Line-Item Discount Savings", string.Format("{0,10:#####0.00}", yourTotalSavings));
                }


                // The per-payment texts gathered above are printed here, after the totals, each
                // indented by five spaces under one heading.
                if (paymentStrings.Count > 0)
                {
                    footerLines.Add();
                    footerLines.Add("Payment breakdown", string.Empty, string.Empty);
                    foreach (var s in paymentStrings)
                    {
                        footerLines.Add("     " + s, string.Empty, string.Empty);
                    }
                }

                // The balance rows depend on a setting and are looked up by the ship-to customer.
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    var priorBalance = pi.GetARBalance(o.ToCusNid);
                    var pastDue = pi.GetPastDueAmount(o.ToCusNid);

                    footerLines.Add();

                    if (priorBalance != 0)
                    {
                        // The prior balance is labelled with the date of the last full sync,
                        // because that is when the balance figure was taken.
                        var priorBalanceString = string.Format("*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}", priorBalance, pi.TimeOfLastFullSync);
                        footerLines.Add(priorBalanceString, string.Empty, string.Empty);
                    }

                    // Only a positive past-due amount is printed. A zero or negative amount prints
                    // nothing.
                    if (pastDue > 0)
                    {
                        var pastDueBalanceString = string.Format("*** Past Due: {0:C2}", pastDue);
                        footerLines.Add(pastDueBalanceString, string.Empty, string.Empty);

                    }
                }





                // The offer shows what the customer would pay by the discount date. For example, a
                // total of 250.00 with a 5.00 possible discount prints "Pay only $245.00" and
                // "additional savings of $5.00".
                if (o.EarlyPayDiscountAmtPossible > 0)
                {
                    var totalIfPaidOnDiscountDate = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
                    footerLines.Add();
                    footerLines.Add("*** Term Discount Available ***", string.Empty, string.Empty);
                    footerLines.Add(string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", totalIfPaidOnDiscountDate, o.EarlyPayByDate), string.Empty, string.Empty);
                    footerLines.Add(string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), string.Empty, string.Empty);
                }


                footerLines.Add();
                // The credit-terms notice is fixed text split over four lines to fit the paper
                // width, and it prints on every invoice this footer writes.
                footerLines.Add("California ABC Credit Law #25509 states that all invoices are due ");
                footerLines.Add("and payable 30 days from date of delivery. COD only for deliveries ");
                footerLines.Add("made after the 30th day, 1% interest charged at 42 days and every");
                footerLines.Add("30 days afterward.");

                footerLines.Add();


                // The IDOR flag is a per-customer setting. When it is set, PrintIDOR adds its own
                // content to the report after the notice.
                bool anyIdor = pi.GetCusIDORFlag(o.ToCusNid);

                if (anyIdor)
                {
                    Spooler.PrintIDOR(pi, o, report);
                }





                // Discrepancies are gathered only for invoices and credit memos. They print only
                // if at least one list is nonempty and the setting allows it.
                if (o.OrderType == eOrderType.Invoice || o.OrderType == eOrderType.CreditMemo)
                {
                    List<Spooler.Discrepency> delDiscrepency;
                    List<Spooler.Discrepency> retDiscrepency;
                    CollectDeliveryAndReturnDiscrepencies(o, out delDiscrepency, out retDiscrepency);

                    if (retDiscrepency.Count != 0 || delDiscrepency.Count != 0)
                    {
                        if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                        {
                            SpoolInvoiceFooterPrintDiscrepencies(pi, report, delDiscrepency, retDiscrepency);
                        }
                    }
                }

                // Barcodes depend on a per-customer setting. Advertisements are always written
                // last.
                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                {
                    SpoolInvoiceFooterUPCCodes(pi, report, o);
                }

                SpoolInvoiceFooterAds(pi, report);
            }
        }

        private partial class ThermalInvoiceEvvofenFormat
        {
            /// <summary>
            /// Holds the numeric format for price and fee columns. Generate sets it from the
            /// configured number of decimals, and LineWriter and the subtotals depend on it.
            /// </summary>
            private string _formatString;

            private bool _isSugarTaxFormat;
            private bool _isSpiritTaxFormat;
            /// <summary>
            /// Filled only for the spirit-tax layout and keyed by order line. It is read only
            /// inside spirit-tax branches, where every printed line is expected to have an entry.
            /// </summary>
            private Dictionary<OrderLine, DetailedUnitSalesTaxes> _detailedLineSalesTaxes;

            private bool IsEvvofenFormat
            {
                // The Evvofen layout is the default, used whenever neither the sugar-tax nor the
                // spirit-tax variant is selected.
                get { return !_isSugarTaxFormat && !_isSpiritTaxFormat; }
            }
            /// <summary>
            /// Entry point for one invoice. The layout flags and tax details must be stored before
            /// Header, Body and Footer run, because those methods branch on them. The sugar-tax
            /// flag only changes column placement; it has no data of its own.
            /// </summary>
            public void Generate(PrintReport report, PrintInfo pi, Order o, List<MobilePayment> p, bool isSugarTaxFormat, bool isSpiritTaxFormat)
            {
                _isSugarTaxFormat = isSugarTaxFormat;
                _isSpiritTaxFormat = isSpiritTaxFormat;

                if (isSpiritTaxFormat)
                {
                    // The detailed taxes are computed once for the whole order and reused for each
                    // line and subtotal.
                    _detailedLineSalesTaxes = GetDetailedTaxInformation(o);
                }


                // Prices with exactly two decimals use Prc9Format. Any other setting uses
                // Prc11Format.
                _formatString = pi.NumberOfDecimalsInLineItemPrices == 2 ? Prc9Format : Prc11Format;



                SpoolInvoiceHeaderLines(pi, report, o.CompanyNid);

                Header(pi, o, report);
                Body(pi, o, report);
                Footer(pi, o, p, report);
            }

            /// <summary>
            /// Writes the customer, delivery and invoice identification block in four columns: left
            /// labels, a spacer, right labels and their values.
            /// </summary>
            private void Header(PrintInfo pi, Order o, PrintReport report)
            {
                // A DeliveredDate of MinValue means no delivery time was recorded, so the print
                // time is used instead.
                var deliveredDate = o.DeliveredDate == DateTime.MinValue ? DateTime.Now : o.DeliveredDate;

                var cusPhone = pi.GetCusPhoneNumber(o.ToCusNid);
                // The date prints with a two-digit year, then 12-hour time with the AM/PM marker
                // attached.
                var delDate = string.Format("{0:MM/dd/yy hh:mmtt}", deliveredDate);
                var cityStateZip = string.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
                // A payment-terms id of 0 means the order has no terms, which prints as "Not on
                // file".
                var terms = o.PaymentTermsNid == 0 ? "Not on file" : o.PaymentTermsRecName;
                var syrupTaxId = pi.GetCusSyrupTaxID(o.ToCusNid);


                // Four columns. Ship-from goes in the fourth so that it lines up with the values
                // column below.
                var lines = report.AddSection("L1", "R42", "R53", "L55");

                lines.Add("", "", "", "Ship from: " + o.WhseRecName);

                lines.Add("");

                lines.Add("Ship To:", "", "Delivered:", delDate);


                lines.Add("Account: " + o.ToCusRecKey, "", "Invoice:", o.OrderNumber.ToString());

                // The first address line is left out when it equals the customer name, so the name
                // is not printed twice in a row.
                var shipAddress1 = o.ShipAdr1 != o.ToCusRecName ? o.ShipAdr1 : "";
                lines.Add(o.ToCusRecName, "", "PO:", o.PoNumber);
                lines.Add(shipAddress1, "", "Terms:", terms);
                // The Evvofen layout shows the route number, while the tax layouts show the truck
                // and driver beside the address.
                if (IsEvvofenFormat)
                {
                    lines.Add(o.ShipAdr2);
                    lines.Add(cityStateZip);
                    lines.Add("", "", "Route Number:", o.DrvEmpRecKey);
                }
                else
                {
                    lines.Add(o.ShipAdr2, "", "Truck:", o.TrkRecName);
                    lines.Add(cityStateZip, "", "Driver:", o.DrvEmpRecName);
                }

                lines.Add("Ph: " + cusPhone, "", "Sold by:", o.SlsEmpRecName);

                // The syrup tax ID row is added only when that plugin is installed, with "Not on
                // file" if the customer has none.
                if (pi.IsSyrupTaxPluginInstalled)
                {
                    lines.Add("", "", "Syrup ID:", string.IsNullOrEmpty(syrupTaxId) ? "Not on file" : syrupTaxId);
                }
                HeaderLiqourLicense(pi, o, report, lines);
            }

            /// <summary>
            /// Adds a license row for customers flagged as buying alcohol, showing "Not on file"
            /// when the number is empty. It then always hands the same section to the shared
            /// permits printer.
            /// </summary>
            private static void HeaderLiqourLicense(PrintInfo pi, Order o, PrintReport report, PrintReport.SectionLines lines)
            {
                string liqLicString = "";
                string liqLicStringEnd = "";
                string liqLicStringNum = "";

                bool thisCusIsLiquorCus = pi.GetCusBuysAlcohol(o.ToCusNid);

                if (thisCusIsLiquorCus)
                {
                    liqLicString = "License";
                    liqLicStringEnd = " :";
                    liqLicStringNum =
                        pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0
                        ? pi.GetCusLiquorLicenseNumber(o.ToCusNid)
                        : "Not on file";
                }

                if (thisCusIsLiquorCus)
                {
                    lines.Add("", "", liqLicString + liqLicStringEnd, liqLicStringNum);
                }

                Spooler.PrintPermitsOnFile(pi, o.ToCusNid, report, lines);
            }

            /// <summary>
            /// Sorts the order line indexes into delivered, free and returned lists, then prints a
            /// section for each nonempty list, followed by the totals.
            /// </summary>
            private void Body(PrintInfo pi, Order o, PrintReport report)
            {
                List<int> deliveredIndexes;
                List<int> freeIndexes;
                List<int> returnedIndexes;

                SplitDelFreeReturns(pi, o, out deliveredIndexes, out freeIndexes, out returnedIndexes);

                PrintBodySections(pi, o, report, deliveredIndexes, freeIndexes, returnedIndexes);
            }

            private void PrintBodySections(PrintInfo pi, Order o, PrintReport report, List<int> deliveredIndexes, List<int> freeIndexes, List<int> returnedIndexes)
            {
                // Each nonempty group gets its own body section, so the column layout and
                // collision rules apply within the group.
                if (deliveredIndexes.Any())
                {
                    var lines = GetBodyReportSection(report);
                    const string header = "Delivered goods";
                    PrintBodyCore(lines, header);
                    lines.Add();

                    WritePackageGroups(deliveredIndexes, o, lines, pi);


                }


                if (freeIndexes.Any())
                {
                    var lines = GetBodyReportSection(report);
                    const string header = "Delivered goods[free]";
                    // Free goods get the full heading only when there are no delivered goods.
                    // Otherwise a short marker separates them from the delivered goods section
                    // already printed.
                    if (!deliveredIndexes.Any())
                    {
                        PrintBodyCore(lines, header);
                    }
                    else
                    {
                        lines.Add("", "", "*** Free goods ***");
                    }
                    lines.Add();

                    WritePackageGroups(freeIndexes, o, lines, pi);
                }

                if (returnedIndexes.Any())
                {
                    var lines = GetBodyReportSection(report);
                    const string header = "Returned goods";
                    PrintBodyCore(lines, header);
                    lines.Add();

                    WritePackageGroups(returnedIndexes, o, lines, pi);
                }

                // The totals are printed even when all three lists are empty.
                Totals(pi, o, report);

            }

            /// <summary>
            /// Writes a divider, the group title, a blank line and the column headings. Headings
            /// differ by layout: the spirit-tax layout moves Total to the last column, where
            /// LineWriter and the subtotal put the extended price for that layout.
            /// </summary>
            private void PrintBodyCore(PrintReport.SectionLines sections, string header)
            {
                sections.Add(EightyProportionalUnders);
                sections.Add(header);
                sections.Add();
                if (IsEvvofenFormat)
                {
                    // Evvofen combines CRV and deposit in one column, which is why its heading
                    // takes two rows.
                    sections.Add("Item", "Description", "QTY", "Price", "Disc", "Total", "CRV/", "BevTax");
                    sections.Add("", "", "", "", "", "", "Dep ");
                }
                else if (_isSpiritTaxFormat)
                {
                    sections.Add("Item", "Description", "QTY", "Price", "Disc", "BevTax", "Dep", "Total");
                }
                else
                {
                    sections.Add("Item", "Description", "QTY", "Price", "Disc", "Total", "Dep", "BevTax");
                }
            }

            /// <summary>
            /// Eight columns: item, description, quantity, price, discount, and three amount
            /// columns. Collision prevention is set for each neighbouring pair from columns 0 and 1
            /// up to 5 and 6; columns 6 and 7 have no such call.
            /// </summary>
            private static PrintReport.SectionLines GetBodyReportSection(PrintReport report)
            {
                var bodyLines = report.AddSection("L1", "L12", "R44", "R52", "R59", "R66", "R72", "R80");

                bodyLines.PreventCollisionBetween(0, 1);
                bodyLines.PreventCollisionBetween(1, 2);
                bodyLines.PreventCollisionBetween(2, 3);
                bodyLines.PreventCollisionBetween(3, 4);
                bodyLines.PreventCollisionBetween(4, 5);
                bodyLines.PreventCollisionBetween(5, 6);
                bodyLines.Add();

                return bodyLines;
            }




            private void WritePackageGroups(IEnumerable<int> indexes, Order o, PrintReport.SectionLines w, PrintInfo pi)
            {
                // The groupings map a package heading to the order line indexes under it. Each
                // heading gets its lines and then a subtotal row.
                var packageGroups = GetPackGroupings(pi, indexes, o);

                foreach (var key in packageGroups.Keys)
                {
                    int subTotalQty = 0;
                    decimal subTotalPrice = 0;

                    w.Add(key);
                    foreach (var index in packageGroups[key])
                    {
                        OrderLine line = o.OrderLines[index];

                        // Discount-only lines with a negative unit discount are skipped here, so
                        // they add nothing to the printed rows or the subtotals.
                        if (line.IsDiscountOnlyLine && line.UnitDisc < 0) continue;
                        if (line.UnitDisc < 0 && line.IsDiscountOnlyLine && line.QtyShipped < 0) continue;
                        LineWriter(pi, w, o, line);
                        // The subtotal starts from the extended price after discount. For spirit
                        // tax it also takes the line taxes without the additional fees, plus the
                        // deposit times the quantity shipped.
                        subTotalPrice += line.XUnitPriceLessDisc;

                        if (_isSpiritTaxFormat)
                        {
                            subTotalPrice += _detailedLineSalesTaxes[line].Total - line.AdditionalFees;
                            subTotalPrice += line.UnitDeposit * line.QtyShipped;
                        }

                        // Quantities are counted as absolute values, so returned lines add
                        // positively. Discount-only lines and lines used on service tickets add
                        // nothing.
                        subTotalQty += o.OrderLines[index].IsDiscountOnlyLine || o.OrderLines[index].IsUsedOnServiceTicket ? 0 : Math.Abs(line.QtyShipped);
                    }
                    w.Add(EightyProportionalUnders);
                    var subTotalPriceString = string.Format(_formatString, subTotalPrice);

                    // The subtotal amount goes in the same column as the line totals: column 5
                    // normally, column 7 for spirit tax.
                    w.Add("Subtotal", "", subTotalQty.ToString(), "", "", _isSpiritTaxFormat ? "" : subTotalPriceString, "", _isSpiritTaxFormat ? subTotalPriceString : "");
                }
            }


            /// <summary>
            /// Sums the fees of every line that is not discount-only. CalculateFees also returns
            /// the CRV, which this total ignores.
            /// </summary>
            private static decimal CalculateTotalFees(Order o, IEnumerable<OrderLine> orderLines)
            {
                decimal total = 0;
                foreach (OrderLine line in orderLines.Where(x => x.IsDiscountOnlyLine == false))
                {
                    decimal lineFee;
                    decimal lineCrv;
                    CalculateFees(o, line, out lineCrv, out lineFee);
                    total += lineFee;
                }
                return total;
            }


            /// <summary>
            /// Prints one order line as one to three rows, plus a reason row for returns. Lines
            /// without an item print only their name, and discount-only lines print a single
            /// summary row.
            /// </summary>
            private void LineWriter(PrintInfo pi, PrintReport.SectionLines w, Order o, OrderLine line)
            {
                if (line.ItemNid == 0)
                {
                    w.Add(line.ItemRecName, "", "", "", "", "", "", "");
                    return;
                }

                bool isDisc = line.IsDiscountOnlyLine;
                // A unit discount here means a discount-only line with a negative UnitDisc. It is
                // printed under its promo name with the amount in column 6 instead of the item
                // columns.
                bool isUnitDisc = isDisc && line.UnitDisc < 0;

                // Rolling fees into the price is a per-customer setting. It changes the shown unit
                // price and the extended price below.
                bool rollUp = pi.RollAdditionalFeesIntoPrice(line.Parent.ToCusNid);
                // An item counts as taxable when its cached tax rate is nonzero. The star is added
                // only if the order itself is also taxable.
                bool taxable = o.OrderCalculatorCache.GetTaxRate(line.ItemNid) != 0;



                decimal totalFees;
                decimal totalCrv;
                CalculateFees(o, line, out totalCrv, out totalFees);

                var netPriceLessDisc = line.XUnitPriceLessDisc;
                decimal totalTaxes = 0;
                // For spirit tax, the shown tax is the detailed line tax plus fees, and both the
                // deposit and these taxes are added into the net extended price.
                if (_isSpiritTaxFormat)
                {
                    totalTaxes = _detailedLineSalesTaxes[line].Total + totalFees;
                    netPriceLessDisc += line.XUnitDeposit;
                }

                netPriceLessDisc += totalTaxes;

                var feesString = string.Format(_formatString, _isSpiritTaxFormat ? totalTaxes : totalFees);
                var crvAmount = line.UnitDeposit;
                // The Evvofen layout combines deposit and CRV in one "CRV/Dep" column. For
                // example, a 0.05 deposit plus a 0.10 CRV prints 0.15. A zero total leaves the
                // cell blank.
                if (IsEvvofenFormat)
                {
                    crvAmount += line.UnitCRV;
                }
                var crvString = crvAmount == 0 ? "" : string.Format(_formatString, crvAmount);
                var extPriceN = string.Format(Prc9Format, netPriceLessDisc);
                var recName = isUnitDisc
                                  ? pi.GetPromoCodeNameFromPromoSectionNid(line.Promo1Nid)
                                  : line.ItemRecName;
                var recPrice = string.Format(_formatString, line.UnitPrice);
                var unitDisc = string.Format(_formatString, line.UnitDiscPlusCokeOnInvoiceDiscounts);

                if (taxable && o.IsTaxable)
                {
                    recName = "*" + recName;
                }

                string name1;
                string name2;
                string name3;
                // The description wraps into up to three parts. The width shrinks as the price
                // text grows, so for a 9-character price the wrap width is 23.
                SplitRecName(recName, 32 - recPrice.Length, out name1, out name2, out name3);

                var discOnlyString = GetDiscountOnlyString(line);
                // Used only for discount-only rows. A negative quantity has its amount negated so
                // that it prints as positive.
                var followingString = line.QtyShipped < 0 ? string.Format(Prc9Format, -netPriceLessDisc) : extPriceN;

                if (string.IsNullOrEmpty(discOnlyString))
                {
                    if (line.QtyShipped >= 0)
                    { //normal delivery line
                        if (rollUp)
                        {
                            // With fees rolled in, the shown price drops by the CRV, and the
                            // extended price adds the fees. For example, UnitPrice 10.00 with CRV
                            // 0.60 shows 9.40.
                            recPrice = string.Format(_formatString, line.UnitPrice - totalCrv);
                            extPriceN = string.Format(Prc9Format, netPriceLessDisc + totalFees);
                        }
                        if (isUnitDisc)
                        {
                            w.Add("", name1, "", "", "", "", extPriceN, "");
                        }
                        else
                        {
                            w.Add(line.ItemRecKey, name1, line.QtyShipped.ToString(), recPrice, unitDisc, _isSpiritTaxFormat ? feesString : extPriceN, crvString, _isSpiritTaxFormat ? extPriceN : feesString);
                        }

                        if (name2 != "")
                        {
                            w.Add("", name2, "", "", "", "", "", "");
                        }

                        if (name3 != "")
                        {
                            w.Add("", name3, "", "", "", "", "", "");
                        }


                    }
                    else
                    {
                        //line that is a return
                        var extPriceAsPositive = string.Format(_formatString, -(netPriceLessDisc + totalFees));
                        // Returns print a positive quantity; the section heading already marks
                        // them as returned.
                        var qtyShipped = -line.QtyShipped;
                        if (rollUp)
                        {
                            recPrice = string.Format(_formatString, line.UnitPrice - totalCrv);
                        }
                        else
                        {
                            // Without roll-up, the return's CRV is taken off the discount column
                            // rather than the price.
                            unitDisc = string.Format(_formatString, line.UnitDiscPlusCokeOnInvoiceDiscounts - totalCrv);
                        }
                        // This amount with fees included is used only on the unit-discount row of
                        // a return.
                        extPriceN = string.Format(Prc9Format, (netPriceLessDisc + totalFees));

                        if (isUnitDisc)
                        {
                            w.Add("", name1, "", "", "", "", extPriceN, "");
                        }
                        else
                        {
                            // The positive extended price goes in the Total column, which is
                            // column 5 normally and column 7 for spirit tax, with the tax or fee
                            // amount in the other column.
                            w.Add(line.ItemRecKey, name1, qtyShipped.ToString(), recPrice, unitDisc, _isSpiritTaxFormat ? feesString : extPriceAsPositive, crvString, _isSpiritTaxFormat ? extPriceAsPositive : feesString);
                        }

                        if (name2 != "")
                        {
                            w.Add("", name2, "", "", "", "", "", "");
                        }

                        if (name3 != "")
                        {
                            w.Add("", name3, "", "", "", "", "", "");
                        }
                    }

                    // Every return line gets a row naming its write-off reason.
                    if (line.QtyShipped < 0)
                    {
                        w.Add("Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid));
                    }
                }
                else
                {
                    // Discount-only lines print only their discount text and amount, in the
                    // description and Total columns.
                    w.Add("", discOnlyString, "", "", "", followingString, "", "");
                }
            }
        }
    }
}
