/*
 * Renders the footer, the customer header block and the product body sections of a thermal invoice
 * into a PrintReport. PrintFooter reads the enclosing class's _printInfo, _order and
 * _mobilePayments and writes totals, tax, payments, a boxed grand total and trailing notices. It
 * then hands off to Spooler helpers for IDOR, discrepancy, UPC and ad blocks.
 * FormattedHeaderContent writes address and order facts as label/value pairs. InvoiceBodySection
 * gathers the order lines of one affinity through Add, keeping running extended totals; Print
 * turns them into InvoiceLineItem rows, sizes the columns with BestFit and then word-wraps the
 * descriptions.
 */
namespace MobilePrinting {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MobileDatabase;
    using sollevik;
    using sollevik.PricingLogic;

    public static partial class Spooler {

        private partial class ThermalInvoiceOhioFormat {

            /// <summary>
            /// Rows go into one section in a fixed order, because the total box placed further down
            /// is positioned by row index counted from the start of this section.
            /// </summary>
            private void PrintFooter(PrintReport report) {
                // A review invoice replaces the signature label, and when dollars are hidden from
                // the review it gets a stronger warning instead.
                string receivedBy = _printInfo.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
                if(_printInfo.IsReviewInvoice && !_printInfo.HandheldShowDollarsForInvoiceReview) {
                    receivedBy = "THIS IS NOT A FINAL INVOICE";
                }
                // The receiver name is blanked on review invoices; whether this is empty also
                // decides which row the total box lands on.
                string receiverLine = _printInfo.IsReviewInvoice ? "" : _order.ReceivedBy;

                // Three columns: free text at the left, then a label right-aligned at 69 and an
                // amount right-aligned at 80. The spec strings use the same letter-plus-position
                // form that BestFit builds.
                PrintReport.SectionLines s = report.AddSection("L1", "R69", "R80");

                s.Add(EightyProportionalUnders);
                s.Add();

                // Stays 0 when there are no mobile payments; otherwise it is the sum of every
                // payment, used for the Payment row and the Due/Credit arithmetic.
                var paymentAmount = 0.0m;
                if(_mobilePayments != null && (_mobilePayments.Any())) {
                    paymentAmount = paymentAmount + _mobilePayments.Sum(payment => payment.PaymentAmount);
                }

                // The first two totals rows carry the signature label and receiver name in the
                // left column. "{0,11:#####0.00}" right-aligns in 11 characters with two decimals,
                // so 5 prints as "       5.00".
                s.Add(receivedBy, "Total sales", String.Format("{0,11:#####0.00}", _order.XSoldTotalDollars));
                s.Add(receiverLine, "Total credits", String.Format("{0,11:#####0.00}", _order.XReturnedTotalDollars));
                // The deposit row combines XUnitDeposit and XUnitCRV into one figure.
                s.Add("", "Total deposit", String.Format("{0,11:#####0.00}", _order.XUnitDeposit + _order.XUnitCRV));

                // Receives the same section and amount format so the tax rows line up under the
                // totals.
                PrintTaxBreakdown(s, _printInfo, _order, "{0,11:#####0.00}");

                // Shown when either the percent or the amount is nonzero. The percent is printed
                // raw, so 2.5 gives "2.5% Customer discount".
                if(_order.OffInvoiceDiscPct != 0 || _order.DiscountAmt != 0) {
                    // ReSharper disable once UseStringInterpolation
                    string customerDiscountLine = string.Format("{0}% Customer discount", _order.OffInvoiceDiscPct);
                    s.Add("", customerDiscountLine, String.Format("{0,11:#####0.00}", _order.DiscountAmt));
                }

                if(_order.TotalAllFreightAndDeliveryCharges != 0) {
                    s.Add("", "Delivery charge", String.Format("{0,11:#####0.00}", _order.TotalAllFreightAndDeliveryCharges));
                }

                // The total is formatted twice: padded for the column, and as culture currency
                // text for the box.
                var invoiceTotalAmount = String.Format("{0,11:#####0.00}", _order.TotalChargedOrCredited);
                string invoiceTotalCurrency = String.Format("{0:C2}", _order.TotalChargedOrCredited);

                s.Add();
                s.Add("", "Invoice total", invoiceTotalAmount);

                // Both branches place the box on row 4 when there is no receiver line and row 5
                // otherwise, with the same size arguments; only the text differs.
                if(_printInfo.IsReviewInvoice && !_printInfo.HandheldShowDollarsForInvoiceReview) {
                    var lineToPlaceTotalAmountBox = string.IsNullOrEmpty(receiverLine) ? 4 : 5;
                    s.AddBox(lineToPlaceTotalAmountBox, 8, 1, 40, "DO NOT PAY");
                } else {
                    var lineToPlaceTotalAmountBox = string.IsNullOrEmpty(receiverLine) ? 4 : 5;
                    s.AddBox(lineToPlaceTotalAmountBox, 8, 1, 40, invoiceTotalCurrency);
                }

                // Payment descriptions are collected here but printed only after the box has been
                // cleared further down.
                var paymentLines = new List<string>();

                // && binds tighter than ||, so this block runs when there are mobile payments or
                // when the order is EFT, even with no payments.
                if(_mobilePayments != null && (_mobilePayments.Any()) || _order.IsEft) {

                    if(_mobilePayments != null && _mobilePayments.Any()) {
                        foreach(var p in _mobilePayments) {
                            string paymentLine;
                            // Each case builds "label [#number]  amount" with culture currency. A
                            // check numbered 1042 for 25 gives "Check #1042  $25.00" under a US
                            // culture.
                            switch(p.PaymentType) {
                                case ePaymentType.Check:
                                    paymentLine = (string.IsNullOrEmpty(p.CheckNumber) ? "Check" : "Check #" + p.CheckNumber) + "  " + p.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Voucher:
                                    paymentLine = (string.IsNullOrEmpty(p.VoucherNumber) ? "Voucher" : "Voucher #" + p.VoucherNumber) + "  " + p.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Cash:
                                    paymentLine = (string.IsNullOrEmpty(p.ReceiptNumber) ? "Cash" : "Cash receipt #" + p.ReceiptNumber) + "  " + p.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.EFT:
                                    paymentLine = (string.IsNullOrEmpty(p.ReceiptNumber) ? "EFT" : "EFT receipt #" + p.ReceiptNumber) + "  " + p.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Coupon:
                                    paymentLine = (string.IsNullOrEmpty(p.CouponNumber) ? "Coupon" : "Coupon #" + p.CouponNumber) + "  " + p.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditCard:
                                    // Credit card lines never carry a reference number.
                                    paymentLine = "Credit card  " + p.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditInvoice:
                                    // The credit invoice number is taken from CheckNumber.
                                    paymentLine = "Credit invoice #" + p.CheckNumber + "  " + p.PaymentAmount.ToString("C");
                                    break;
                                default:
                                    paymentLine = "Unknown payment type  " + p.PaymentAmount.ToString("C");
                                    break;
                            }
                            if(!string.IsNullOrEmpty(paymentLine))
                                paymentLines.Add(paymentLine);
                        }

                        // Payments print as a negative, so payments of 30 and 20 show -50.00.
                        s.Add("", "Payment", String.Format("{0,11:#####0.00}", paymentAmount * (-1)));

                        if(_order.EarlyPayDiscountAmt != 0) {
                            s.Add("", "Less term discount", String.Format("{0,11:#####0.00}", _order.EarlyPayDiscountAmt * (-1)));
                        }

                        // Remaining balance is the receivable after the early-pay discount, cast
                        // to decimal, minus all payments. For example, 120 - 150 = -30, which is
                        // labelled "Credit".
                        var amount = (decimal)_order.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - paymentAmount;
                        var dueText = amount < 0 ? "Credit" : "Due";
                        s.Add("", dueText, String.Format("{0,11:#####0.00}", amount));
                    } else {
                        // With no recorded payments on an EFT order, the whole charged total is
                        // shown as paid, labelled by the payment terms' processing type, and Due
                        // is forced to 0.
                        if(_printInfo.GetPaymentTermsRecord(_order.PaymentTermsNid).PaymentProcessing == ePaymentProcessing.Mc2Credit) {
                            s.Add("", "CC payment", String.Format("{0,11:#####0.00}", _order.TotalChargedOrCredited * (-1)));
                        } else {
                            s.Add("", "EFT payment", String.Format("{0,11:#####0.00}", _order.TotalChargedOrCredited * (-1)));
                        }

                        s.Add("", "Due", String.Format("{0,11:#####0.00}", 0));
                    }

                    // The payee lines print only when the customer/company invoice format is
                    // ThermalOhio, after two blank rows.
                    if(_printInfo.GetHandheldInvoiceFormat(_order.ToCusNid, _order.CompanyNid) == eHandheldInvoiceFormat.ThermalOhio) {
                        s.Add();
                        s.Add();
                        s.Add("MAKE CHECK PAYABLE TO:", "", "");
                        s.Add("BLUEFIELD BEVERAGE DISTRIBUTORS INC", "", "");
                    }
                }

                {
                    // Savings combine the order-level discount with the extended unit discounts.
                    var totalSavings = _order.DiscountAmt + _order.XUnitDisc;
                    // Each extra is the sum over lines of the per-unit amount times shipped
                    // quantity, with null treated as 0; for example, CMAOnAmt 0.50 × 4 shipped
                    // adds 2.00.
                    var extraCma = _order.OrderLines.Sum(x => (x.CMAOnAmt ?? 0m) * x.QtyShipped);
                    var extraCtm = _order.OrderLines.Sum(x => (x.CTMOnAmt ?? 0m) * x.QtyShipped);
                    var extraCcf = _order.OrderLines.Sum(x => (x.CCFOnAmt ?? 0m) * x.QtyShipped);

                    // Each savings row appears only when its figure is nonzero.
                    if(totalSavings != 0) {
                        s.Add("", "Total discount savings", String.Format("{0,11:#####0.00}", totalSavings));
                    }
                    if(extraCma != 0) {
                        s.Add("", "Including CMA discount", String.Format("{0,11:#####0.00}", extraCma));
                    }
                    if(extraCtm != 0) {
                        s.Add("", "Including CTM discount", String.Format("{0,11:#####0.00}", extraCtm));
                    }
                    if(extraCcf != 0) {
                        s.Add("", "Including CCF discount", String.Format("{0,11:#####0.00}", extraCcf));
                    }
                }

                // Needed before free-form text so the following rows do not print over the total
                // box.
                s.EnsureNextLineIsBelowLastBox();

                // Each breakdown entry goes in the left column, indented five spaces.
                if(paymentLines.Any()) {
                    s.Add();
                    s.Add("Payment breakdown", "", "");
                    foreach(var paymentLine in paymentLines) {
                        s.Add("     " + paymentLine, "", "");
                    }
                }

                {
                    // The balance line prints for any nonzero balance, credits included, and is
                    // dated by the last full sync. The past-due line prints only for a positive
                    // amount.
                    if(_printInfo.PrintARBalanceOnHandheldInvoices) {
                        var arBalance = _printInfo.GetARBalance(_order.ToCusNid);
                        var pastDue = _printInfo.GetPastDueAmount(_order.ToCusNid);
                        s.Add();

                        if(arBalance != 0) {
                            s.Add(string.Format("*** Prior account balance {0:C2} as of {1:MM/dd/yyyy}", arBalance, _printInfo.TimeOfLastFullSync), "", "");
                        }

                        if(pastDue > 0) {
                            s.Add(string.Format("*** Past due {0:C2}", pastDue), "", "");
                        }
                    }

                    // Display early pay discount if any exists
                    if(_order.EarlyPayDiscountAmtPossible > 0) {
                        // The reduced amount is the total minus the possible discount; for
                        // example, 200 - 4 prints "Pay only $196.00".
                        var onlyPayThisAmount = _order.TotalChargedOrCredited - _order.EarlyPayDiscountAmtPossible;

                        s.Add();
                        s.Add();
                        s.Add("*** TERM DISCOUNT AVAILABLE ***", "", "");
                        s.Add(string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", onlyPayThisAmount, _order.EarlyPayByDate), "", "");
                        s.Add(string.Format("For additional savings of {0:C2}", _order.EarlyPayDiscountAmtPossible), "", "");
                    }

                    if(_printInfo.GetCusIDORFlag(_order.ToCusNid)) {
                        Spooler.PrintIDOR(_printInfo, _order, report);
                    }

                    // Discrepancies are looked at only for the two out-of-stock order types. They
                    // are collected through out lists and printed only when at least one exists
                    // and the print flag is set.
                    if(_order.OrderType == eOrderType.OutOfStock_OrderShorted || _order.OrderType == eOrderType.OutOfStock_OrderVoided) {
                        List<Discrepency> Delivery_DiscrepenciesBasedOnQuantity;
                        List<Discrepency> Delivery_DiscrepenciesBasedOnWeight;

                        Spooler.CollectDeliveryAndReturnDiscrepencies(_order, out Delivery_DiscrepenciesBasedOnQuantity, out Delivery_DiscrepenciesBasedOnWeight);

                        if((Delivery_DiscrepenciesBasedOnWeight.Count > 0) || (Delivery_DiscrepenciesBasedOnQuantity.Count > 0)) {
                            if(_printInfo.PrintDeliveryDiscrepanciesOnHandheldInvoices) {
                                Spooler.SpoolInvoiceFooterPrintDiscrepencies(_printInfo, report, Delivery_DiscrepenciesBasedOnQuantity, Delivery_DiscrepenciesBasedOnWeight);
                            }
                        }
                    }

                    // The UPC footer block depends on the customer's barcode flag. Ads are then
                    // appended to the report unconditionally.
                    if(_printInfo.PrintBarcodesOnHHInvoicesFlag(_order.ToCusNid)) {
                        Spooler.SpoolInvoiceFooterUPCCodes(_printInfo, report, _order);
                    }

                    Spooler.SpoolInvoiceFooterAds(_printInfo, report);
                }
            }

            /// <summary>
            /// Wraps one printInfo/order pair; its properties turn lookups into display text,
            /// falling back to "Not on file" or "N/A" when data is missing.
            /// </summary>
            private class FormattedHeaderContent {
                private readonly PrintInfo _printInfo;
                private readonly Order _order;

                private string DeliveryTime {
                    get {
                        // An unset DeliveredDate (DateTime.MinValue) falls back to the current
                        // time, in a 12-hour clock format with AM/PM.
                        return String.Format("{0:MM/dd/yy hh:mmtt}", _order.DeliveredDate == DateTime.MinValue ? DateTime.Now : _order.DeliveredDate);
                    }
                }

                private string CustomerPhoneNumber {
                    get {
                        return _printInfo.GetCusPhoneNumber(_order.ToCusNid);
                    }
                }

                private string CustomerLiquorLicenseNumber {
                    get {
                        // The license is looked up twice: once to test for emptiness and once to
                        // return it.
                        return _printInfo.GetCusLiquorLicenseNumber(_order.ToCusNid).Length <= 0 ? "Not on file" : _printInfo.GetCusLiquorLicenseNumber(_order.ToCusNid);
                    }
                }

                private string CustomerLiquorLicenseExpirationDate {
                    get {
                        // Whenever the license number is empty, this shows "N/A" without reading
                        // the expiration date.
                        return _printInfo.GetCusLiquorLicenseNumber(_order.ToCusNid).Length <= 0 ? "N/A" : String.Format("{0:MM/dd/yy}", _printInfo.GetCusLiquorLicenseExpirationDate(_order.ToCusNid));
                    }
                }

                private string SoldByEmployeeName {
                    get {
                        // A zero SlsEmpNid means no salesperson, so the stored name is not used.
                        return _order.SlsEmpNid == 0 ? "Not on file" : _order.SlsEmpRecName;
                    }
                }

                private string PaymentTerms {
                    get {
                        // A zero PaymentTermsNid means no terms, so the stored name is not used.
                        return _order.PaymentTermsNid == 0 ? "Not on file" : _order.PaymentTermsRecName;
                    }
                }

                private string StoreNumber {
                    get {
                        // A null or empty store number shows as "Not on file".
                        return string.IsNullOrEmpty(_printInfo.GetCusStoreNum(_order.ToCusNid)) ? "Not on file" : _printInfo.GetCusStoreNum(_order.ToCusNid);
                    }
                }

                private string CityStateZip {
                    get {
                        return String.Format("{0}, {1} {2}", _order.ShipCity, _order.ShipState, _order.ShipZip);
                    }
                }

                internal FormattedHeaderContent(PrintInfo printInfo, Order order) {
                    _printInfo = printInfo;
                    _order = order;
                }

                public void Print(PrintReport report) {

                    // Four columns: a left label and value at 1 and 12, a right label
                    // right-aligned at 57 and its value left-aligned at 58.
                    var x = report.AddSection("L1", "L12", "R57", "L58");
                    x.Add();

                    // The customer name is skipped when it equals the first ship address line, so
                    // it never prints twice.
                    if(_order.ShipAdr1 != _order.ToCusRecName) {
                        x.Add(_order.ToCusRecName, "", "");
                    }

                    x.Add(_order.ShipAdr1, "", "Phone", CustomerPhoneNumber);
                    x.Add(_order.ShipAdr2, "", "Account", _order.ToCusRecKey);
                    x.Add(CityStateZip, "", "Store", StoreNumber);
                    x.Add("", "", "Terms", PaymentTerms);
                    x.Add();

                    // Concatenating with "" turns the order number into text.
                    x.Add("Sold by", SoldByEmployeeName, "Invoice", "" + _order.OrderNumber);
                    x.Add("Driver", _order.DrvEmpRecName, "PO", _order.PoNumber);
                    x.Add("Truck", _order.TrkRecName, "License", CustomerLiquorLicenseNumber);
                    x.Add("Delivered", DeliveryTime, "Expires", CustomerLiquorLicenseExpirationDate);

                    // Permit rows are appended to this same section after the license rows.
                    PrintPermitsOnFile(_printInfo, _order.ToCusNid, report, x);

                    // A fresh section with one blank row separates the header from the body
                    // sections that follow.
                    x = report.AddSection("L1", "L12", "R57", "L58");
                    x.Add();
                }
            }

            private partial class InvoiceBodySection : IInvoiceSection {
                private readonly OrderLinePrintInfo.Affinity _sectionAffinity;
                private readonly PrintInfo _printInfo;
                private readonly List<OrderLine> _orderLines = new List<OrderLine>();
                private readonly string _sectionTitle;
                private readonly string _subTotalHeading;

                /// <summary>
                /// Running extended sums built up in Add and used only by the sub-total row.
                /// </summary>
                private decimal _xUnitPrice;
                private decimal _xUnitDisc;
                private decimal _xUnitDeposit;
                private decimal _xUnitPriceLessDiscPlusDeposit;

                internal InvoiceBodySection(PrintInfo printInfo, OrderLinePrintInfo.Affinity subTotalsType) {
                    _sectionAffinity = subTotalsType;
                    _printInfo = printInfo;
                    // Delivery, Pickup and FreeGood get titles; any other affinity gets null.
                    _sectionTitle = subTotalsType == OrderLinePrintInfo.Affinity.Delivery ? "DELIVERED PRODUCTS" : subTotalsType == OrderLinePrintInfo.Affinity.Pickup ? "RETURNED PRODUCTS" : subTotalsType == OrderLinePrintInfo.Affinity.FreeGood ? "*** FREE *** DELIVERED PRODUCTS" : null;
                    // The Pickup heading is empty, but the sub-total row replaces it with its own
                    // fixed label.
                    _subTotalHeading = subTotalsType == OrderLinePrintInfo.Affinity.Delivery ? "EXTENDED SUB-TOTALS | SOLD ITEMS" : subTotalsType == OrderLinePrintInfo.Affinity.Pickup ? "" : subTotalsType == OrderLinePrintInfo.Affinity.FreeGood ? "EXTENDED SUB-TOTALS | FREE" : null;
                }

				/// <summary>
				/// Every line must be added before Print; each call adds the line's extended values
				/// to the running sums.
				/// </summary>
				public void Add(OrderLine orderLine) {
                    _orderLines.Add(orderLine);
                    _xUnitPrice += orderLine.XUnitPrice;
                    _xUnitDisc += orderLine.XUnitDisc;
                    _xUnitDeposit += orderLine.XUnitDeposit;
                    _xUnitPriceLessDiscPlusDeposit += orderLine.XUnitPriceLessDiscPlusDeposit;
                }

                /// <summary>
                /// An empty section prints nothing.
                /// </summary>
                public void Print(PrintReport report) {

                    if(!_orderLines.Any())
                        return;

                    // The rows are turned into an array because BestFit and WordWrap both walk
                    // them, and MakeInvoiceLines is lazy and would otherwise rebuild rows and
                    // repeat lookups.
                    InvoiceLineItem[] invoiceLines = MakeInvoiceLines().ToArray();

                    int descriptionSize;
                    // BestFit measures the unwrapped rows, returns the column specs and reports
                    // the description width that the wrapping then uses.
                    PrintReport.SectionLines s = report.AddSection(InvoiceLineItem.BestFit(invoiceLines, out descriptionSize));
                    InvoiceLineItem.PreventCollisions(s);

                    foreach(InvoiceLineItem invoiceLine in WordWrap(invoiceLines, descriptionSize)) {
                        s.Add(invoiceLine);
                    }
                }

                /// <summary>
                /// Rows without a description pass through unchanged. Others are split into up to
                /// three pieces: the first replaces the row's own description in place, and the
                /// rest become description-only continuation rows right after it.
                /// </summary>
                private IEnumerable<InvoiceLineItem> WordWrap(IEnumerable<InvoiceLineItem> unwrapepd, int descriptionSize) {
                    foreach(var line in unwrapepd) {
                        if(!line.HasDescription) {
                            yield return line;
                            continue;
                        }

                        string descriptionLine1, descriptionLine2, descriptionLine3;
                        SplitRecName(line.Description, descriptionSize, out descriptionLine1, out descriptionLine2, out descriptionLine3);

                        yield return line.ReplaceDescription(descriptionLine1);
                        if(!string.IsNullOrEmpty(descriptionLine2)) {
                            yield return InvoiceLineItem.ContinueDescription(descriptionLine2);
                        }
                        if(!string.IsNullOrEmpty(descriptionLine3)) {
                            yield return InvoiceLineItem.ContinueDescription(descriptionLine3);
                        }
                    }
                }

                /// <summary>
                /// The text of the note lines (lines with no item) that follow this line in its order.
                /// </summary>
                private static string GetNotes(OrderLine orderLine) {
                    // Scans forward from the line while ItemNid is 0, so the notes stop at the
                    // next real item. If the line is absent from its parent, IndexOf returns -1
                    // and the scan starts at the first line.
                    var lines = orderLine.Parent.OrderLines;
                    var notes = new List<string>();
                    for(int i = lines.IndexOf(orderLine) + 1; i < lines.Count && lines[i].ItemNid == 0; i++)
                        notes.Add(lines[i].ItemRecName);
                    return string.Join(" ", notes.ToArray());
                }

                /// <summary>
                /// Row order is blank, title, labels, then for each line its detail, notes,
                /// UPC/deposit row and discount row, then a blank and the sub-total row.
                /// </summary>
                private IEnumerable<InvoiceLineItem> MakeInvoiceLines() {

                    if(!_orderLines.Any())
                        yield break;

                    yield return InvoiceLineItem.Blank;

                    yield return InvoiceLineItem.MakeHeading(_sectionTitle);
                    yield return InvoiceLineItem.Labels;

                    foreach(var orderLine in _orderLines) {
                        yield return InvoiceLineItem.MakeDetailLine(orderLine, _printInfo);
                        // GetNotes runs twice per line, once to test and once to emit.
                        if(!string.IsNullOrEmpty(GetNotes(orderLine))) {
                            yield return InvoiceLineItem.MakeNoteLine(GetNotes(orderLine));
                        }

                        // The barcode flag is checked per line, using the customer of that line's
                        // parent order.
                        if(_printInfo.PrintBarcodesOnHHInvoicesFlag(orderLine.Parent.ToCusNid)) {
                            yield return InvoiceLineItem.MakeUpcAndDepositLine(orderLine, _printInfo);
                        }

                        // For review invoices from handheld - do not itemize discounts on line items
                        if(_printInfo.ItemizeDiscountsFlag && !_printInfo.IsReviewInvoice) {
                            if(orderLine.XUnitDisc != 0) {
                                yield return InvoiceLineItem.MakeDiscountOnlyLine(orderLine);
                            }
                        }
                    }

                    yield return InvoiceLineItem.Blank;

                    {
                        // The sub-total discount is the summed unit discounts plus the CMA/CTM/CCF
                        // extras, except on Pickup. For example, XUnitDisc 3.00 plus extras 2.00
                        // prints 5.00.
                        var discountType = GetAffinityDiscountType();
                        var discount = _xUnitDisc;

                        if(discountType != null) {
                            discount += _orderLines.Sum(discountType.Invoke);
                        }
                        {
                            // Free goods add no deposit; other sections add the accumulated
                            // deposit to the price-less-discount-plus-deposit sum for the amount
                            // column.
                            var deposit = _sectionAffinity == OrderLinePrintInfo.Affinity.FreeGood ? 0 : _xUnitDeposit;

                            // Free and Returned use fixed labels; Delivery uses its heading text.
                            var labelToUse =
                                _sectionAffinity == OrderLinePrintInfo.Affinity.FreeGood ? "Sub-total | Free" :
                                _sectionAffinity == OrderLinePrintInfo.Affinity.Pickup ? "Sub-total | Returned" :
                                _subTotalHeading;

                            // MakeSectionTotalsLine takes absolute values, so returns show
                            // positive sub-totals.
                            yield return InvoiceLineItem.MakeSectionTotalsLine(labelToUse,
                                _xUnitPrice,
                                discount,
                                _xUnitPriceLessDiscPlusDeposit + deposit);
                        }
                    }
                }

                /// <summary>
                /// Returns the per-line CMA+CTM+CCF extra-discount function, or null for Pickup so
                /// returned products add none.
                /// </summary>
                private Func<OrderLine, decimal> GetAffinityDiscountType() {
					switch(_sectionAffinity) {
						case OrderLinePrintInfo.Affinity.Delivery:
							return (x => ((x.CMAOnAmt ?? 0m) * x.QtyShipped) + ((x.CTMOnAmt ?? 0m) * x.QtyShipped) + ((x.CCFOnAmt ?? 0m) * x.QtyShipped));
						case OrderLinePrintInfo.Affinity.Pickup:
							return null;
						default:
							return (x => ((x.CMAOnAmt ?? 0m) * x.QtyShipped) + ((x.CTMOnAmt ?? 0m) * x.QtyShipped) + ((x.CCFOnAmt ?? 0m) * x.QtyShipped));
					}
                }

                /// <summary>
                /// One invoice row of eight text columns. The order in GetColumns matches
                /// Justifications: item and description left-aligned, and the six money/quantity
                /// columns right-aligned.
                /// </summary>
                private class InvoiceLineItem {
                    private const string Justifications = "LLRRRRRR";
                    private const int DescriptionPosition = 1;

                    /// <summary>
                    /// Rows with this set false (blanks, headings, notes, totals, UPC rows) are
                    /// skipped when measuring widths, so they may be wider than their column.
                    /// </summary>
                    private bool _useForBestFit = true;
                    internal string ItemNumber, Description, Qty, RetailPrice, UnitPrice, Discount, NetPrice, Amount;
                    private bool _isBlank;

                    /// <summary>
                    /// False for blank rows, so WordWrap passes them through.
                    /// </summary>
                    internal bool HasDescription {
                        get {
                            return !_isBlank && !string.IsNullOrEmpty(Description);
                        }
                    }

                    /// <summary>
                    /// The label row is measured like a detail row, so each column is at least as
                    /// wide as its label plus 3.
                    /// </summary>
                    internal static readonly InvoiceLineItem Labels = new InvoiceLineItem {
                        ItemNumber = "ITEM #",
                        Description = "DESCRIPTION",
                        Qty = "QTY",
                        RetailPrice = "SSP",
                        UnitPrice = "PRICE",
                        Discount = "DISC",
                        NetPrice = "NET",
                        Amount = "AMNT"
                    };

                    /// <summary>
                    /// Null columns become empty strings, and every column is trimmed; the index
                    /// positions are what BestFit and PreventCollisions rely on.
                    /// </summary>
                    private IEnumerable<string> GetColumns() {
                        yield return (ItemNumber ?? "").Trim();
                        yield return (Description ?? "").Trim();
                        yield return (Qty ?? "").Trim();
                        yield return (RetailPrice ?? "").Trim();
                        yield return (UnitPrice ?? "").Trim();
                        yield return (Discount ?? "").Trim();
                        yield return (NetPrice ?? "").Trim();
                        yield return (Amount ?? "").Trim();
                    }

                    public override string ToString() {
                        return string.Join("", GetColumns().ToArray());
                    }

                    /// <summary>
                    /// Each non-description column gets the widest measured text plus 3. The
                    /// description width is what remains of TotalNumberOfColumns after the other
                    /// widths and one more column.
                    /// </summary>
                    internal static string[] BestFit(IEnumerable<InvoiceLineItem> lines, out int descriptionSize) {
                        var columnPlottings = new int[Justifications.Length];

                        foreach(InvoiceLineItem line in lines) {
                            if(!line._useForBestFit)
                                continue;

                            // gonna add 3 spaces between columns no matter what, and test if that fits, worry about how to shrink description later.

                            string[] strings = line.GetColumns().ToArray();
                            for(int i = 0; i < Justifications.Length; i++) {
                                if(i == DescriptionPosition)
                                    continue;

                                // For example, "ITEM #" (6) gives a width of 9 unless a longer
                                // item number is measured.
                                columnPlottings[i] = Math.Max(columnPlottings[i], strings[i].Trim().Length + 3);
                            }
                        }
                        columnPlottings[0]--; // gonna offset item# by 1, dunno why, but lines up in example picture I have.
                        // columnPlottings[1] is still 0 here, so the sum covers only the other
                        // seven widths.
                        descriptionSize = columnPlottings[DescriptionPosition] = TotalNumberOfColumns - columnPlottings.Sum() - 1; // sets the description free to take up remaining space, but still aligns with right since it's at the end

                        {
                            var alignments = new string[Justifications.Length];
                            int col = 1;
                            // A left column gets its start position; a right column gets its last
                            // position. With widths 8 and D, item is "L1" and description "L9",
                            // and a qty width of 6 gives "R{8+D+6}".
                            for(int i = 0; i < Justifications.Length; i++) {
                                if(Justifications[i] == 'L') {
                                    alignments[i] = string.Format("{0}{1}", Justifications[i], col);
                                    col += columnPlottings[i];
                                    continue;
                                }

                                col += columnPlottings[i];
                                alignments[i] = string.Format("{0}{1}", Justifications[i], col - 1);
                            }
                            return alignments;
                        }
                    }

                    /// <summary>
                    /// Registers each adjacent column pair except qty (2) and SSP (3).
                    /// </summary>
                    internal static void PreventCollisions(PrintReport.SectionLines w) {
                        w.PreventCollisionBetween(0, 1);
                        w.PreventCollisionBetween(1, 2);
                        w.PreventCollisionBetween(3, 4);
                        w.PreventCollisionBetween(4, 5);
                        w.PreventCollisionBetween(5, 6);
                        w.PreventCollisionBetween(6, 7);
                    }

                    /// <summary>
                    /// Changes this same instance and returns it, rather than making a copy.
                    /// </summary>
                    internal InvoiceLineItem ReplaceDescription(string replacement) {
                        Description = replacement;
                        return this;
                    }

                    /// <summary>
                    /// Each access builds a new instance, so blanks are never shared.
                    /// </summary>
                    internal static InvoiceLineItem Blank {
                        get {
                            return new InvoiceLineItem {
                                _useForBestFit = false,
                                _isBlank = true
                            };
                        }
                    }

                    internal static InvoiceLineItem MakeDetailLine(OrderLine line, PrintInfo printInfo) {

						// The item record is fetched for the SSP calculation.
						var item = line.DatabaseCache.GetItemInfo(line.ItemNid);

                        // When the helper returns null, SSP becomes 0, which FormatMoney prints as
                        // blank.
                        var ssp = RetailPriceHelper.GetOhioMinimumRetailPrice(
                            printInfo.IsOhioTaxPluginInstalled, printInfo.CuyahogaSpecialHandling,
                            item, printInfo.GetSinTaxSpecialHandheld(line.Parent.ToCusNid),
                            printInfo.GetItemBrandBeverageType(item.ItemNid),
                            line.UnitPriceLessDisc, line.UnitSplitCaseCharge) ?? 0;

                        // Quantity and amount use absolute values, so returned lines print
                        // positive. Price, discount and net keep their sign.
                        return new InvoiceLineItem {
                            ItemNumber = line.ItemRecKey,
                            Qty = Math.Abs(line.QtyShipped).ToString(),
                            Description = line.ItemRecName,
                            RetailPrice = FormatMoney(ssp),
                            UnitPrice = FormatMoney(line.UnitPrice),
                            Discount = FormatMoney(line.UnitDisc),
                            NetPrice = FormatMoney(line.UnitPriceLessDisc),
                            Amount = FormatMoney(Math.Abs(line.XUnitPriceLessDisc))
                        };
                    }

                    /// <summary>
                    /// Continuation rows are created after BestFit has run, so they never affect
                    /// column widths.
                    /// </summary>
                    internal static InvoiceLineItem ContinueDescription(string continuedDescription) {
                        return new InvoiceLineItem {
                            Description = continuedDescription,
                        };
                    }

                    /// <summary>
                    /// The heading goes in the rightmost, right-aligned Amount column and is not
                    /// measured.
                    /// </summary>
                    internal static InvoiceLineItem MakeHeading(string heading) {
                        return new InvoiceLineItem {
                            Amount = heading,
                            _useForBestFit = false
                        };
                    }

                    /// <summary>
                    /// The note sits in the item column, unmeasured, so long notes can extend past
                    /// it.
                    /// </summary>
                    internal static InvoiceLineItem MakeNoteLine(string note) {
                        return new InvoiceLineItem {
                            ItemNumber = note,
                            _useForBestFit = false
                        };
                    }

                    /// <summary>
                    /// Totals are printed as absolute values, with the label in the item column.
                    /// </summary>
                    internal static InvoiceLineItem MakeSectionTotalsLine(string totalsHeading, decimal unitPrice, decimal discount, decimal amount) {
                        return new InvoiceLineItem {
                            ItemNumber = totalsHeading,
                            UnitPrice = FormatMoney(Math.Abs(unitPrice)),
                            Discount = FormatMoney(Math.Abs(discount)),
                            Amount = FormatMoney(Math.Abs(amount)),
                            _useForBestFit = false
                        };
                    }

                    /// <summary>
                    /// This row is measured for widths. Its amount skips FormatMoney, so a zero
                    /// still prints.
                    /// </summary>
                    internal static InvoiceLineItem MakeDiscountOnlyLine(OrderLine line) {
                        return new InvoiceLineItem {
                            Description = GetDiscountOnlyString(line),
                            Amount = string.Format(Prc9Format, Math.Abs(line.XUnitPriceLessDisc))
                        };
                    }

                    /// <summary>
                    /// Without a deposit only the UPC is shown. Otherwise a "deposit:" label goes
                    /// in the SSP column, the unit deposit under PRICE and the extended deposit
                    /// under AMNT.
                    /// </summary>
                    internal static InvoiceLineItem MakeUpcAndDepositLine(OrderLine orderLine, PrintInfo printInfo) {
                        // Add a manual deposit line if deposit costs are not on a separate line (pull lists)
                        const string labelUPC = "upc:    ";
                        string paddedUpc = labelUPC + printInfo.GetItemRetailUpc(orderLine.ItemNid);

                        return orderLine.UnitDeposit == 0 ? new InvoiceLineItem {
                            Description = paddedUpc, _useForBestFit = false
                        } : new InvoiceLineItem {
                            // show upc, and deposit on own line, called depositInfo since there's no room for another label called "deposit"
                            Description = paddedUpc, RetailPrice = "deposit:", UnitPrice = FormatMoney(orderLine.UnitDeposit), Amount = FormatMoney(orderLine.XUnitDeposit), _useForBestFit = false
                        };
                    }

                    /// <summary>
                    /// Zero becomes an empty column, so zero-valued prices and discounts print
                    /// blank.
                    /// </summary>
                    internal static string FormatMoney(decimal value) {
                        return value == 0 ? "" : string.Format(Prc9Format, value);
                    }

                    /// <summary>
                    /// Lets section.Add accept an InvoiceLineItem directly as its column array.
                    /// </summary>
                    public static implicit operator string[](InvoiceLineItem invoiceLineItem) {
                        return invoiceLineItem.GetColumns().ToArray();
                    }
                }
            }
        }
    }
}
