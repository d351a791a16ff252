/*
 * Builds thermal-printer reports for a payment receipt, a pallet breakdown, a test printout and a
 * known shortage report, plus the entry point of a two-line UPC invoice. Each generator creates a
 * PrintReport, or fills one it is handed, and adds sections one after another. Each section is
 * declared by column specs and then filled row by row, and the finished report is usually wrapped
 * in a PrintRequest. PrintInfo is the shared source for every lookup (customers, employees, items,
 * orders, settings). Some generators also write pi.CompanyNid, so that change stays on the
 * PrintInfo after the report is built. Headers and footers come from Spooler helpers shared with
 * other reports.
 */
using sollevik;
using sollevik.PricingLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase;
using MobileDatabase.Download;

namespace MobilePrinting
{
    /// <summary>
    /// all spooling methods for thermal print requests.
    /// </summary>
    public static partial class Spooler
    {
        private partial class ThermalPaymentReceipt
        {
            public PrintRequest Generate(PrintInfo pi, params MobilePayment[] payments)
            {
                // Rejects a missing or empty payment array and a null first payment with
                // ArgumentException.
                if (payments == null || !payments.Any() || payments[0] == null)
                {
                    throw new ArgumentException("This method was invalidly reached. Must have one or more non-null MobilePayments.");
                }

                var report = new PrintReport(PrintReportType.PaymentReceipt);
                // Only the first payment's company drives the shared invoice header, so every
                // payment in one call prints under that company's header.
                var companyId = payments.First().CompanyNid;
                Spooler.SpoolInvoiceHeaderLines(pi, report, companyId);

                // Column specs pair a letter with a number; the test printout places its "Test
                // Left", "Center" and "Right" labels under "L1", "C40" and "R80".
                var receiptHeader = report.AddSection("C40");
                receiptHeader.Add(EightyProportionalUnders);
                receiptHeader.Add("Payment Receipt");
                receiptHeader.Add(EightyProportionalUnders);

                // Each payment adds its own customer block, applications table and payment details
                // block, so several payments print one after another on a single receipt.
                foreach (var p in payments)
                {
                    var cusDetails = report.AddSection("R20", "L21");
                    cusDetails.Add();
                    cusDetails.Add("Customer Number:", pi.GetCusRecKey(p.CusNid));
                    cusDetails.Add("Customer Name:", pi.GetCusRecName(p.CusNid));
                    cusDetails.Add();
                    var store = pi.GetCusStoreNum(p.CusNid);
                    // The store row is left out entirely when the store number is null or empty.
                    if (false == string.IsNullOrEmpty(store))
                    {
                        cusDetails.Add("Store Number:", store);
                    }

                    var paymentApplications = report.AddSection("C20", "C40", "C60");
                    // Applications are grouped by target order number, with each group holding
                    // only the applied amounts; a null key groups applications that have no order.
                    // The groups are materialized so the dictionary pass and the printing loop
                    // both read the same set.
                    var applyGroups = pi.GetPaymentApplies(p.PaymentNumber).GroupBy(x => x.ToOrderTicketNumber, x => x.Amount).ToArray();
                    // Build dictionary
                    var amountDue = applyGroups.Where(x => x.Key.HasValue).Select(
                        x =>
                        {
                            // Only groups with an order number reach here; the total owed comes
                            // from the loaded order's InvoiceTotal, or else from an AR record
                            // marked as an order with the same number.
                            var orderNumber = x.Key.Value;
                            var order = pi.GetOrder(orderNumber);
                            if (order == null)
                            {
                                var info =
                                    pi.GetCustomerArInfoRecords(p.CusNid).FirstOrDefault(
                                        y => y.IsOrder && y.OrderNumber.HasValue && y.OrderNumber.Value == orderNumber);

                                if (info == null)
                                {
                                    // Orders found in neither place are dropped by the following
                                    // Where, so their rows later print without a balance.
                                    return null;
                                }
                                else
                                {
                                    return new { OrderNumber = orderNumber, TotalOwed = info.TotalOwed };
                                }
                            }
                            else
                            {
                                return new { OrderNumber = order.OrderNumber, TotalOwed = order.InvoiceTotal };
                            }
                        }).Where(x => x != null).ToDictionary(x => x.OrderNumber, x => x.TotalOwed);
                    // The blank spacer row is added even when the payment has no applications, but
                    // the column headings are added only when there is at least one group.
                    paymentApplications.Add();
                    if (applyGroups.Any())
                    {
                        paymentApplications.Add("Invoice #", "Amount", "Balance Due");
                        foreach (var g in applyGroups)
                        {
                            // The running balance starts at the order's total owed, or stays null
                            // when the order number is null or was not resolved.
                            var applied = g.Key.HasValue && amountDue.ContainsKey(g.Key.Value) ? (decimal?)amountDue[g.Key.Value] : null;
                            foreach (var a in g)
                            {
                                // Each amount in the group is subtracted in turn, so the balance
                                // column shows what remains after each application. For example, a
                                // 100.00 total with applications of 30.00 and 20.00 prints rows
                                // showing 70.00 and then 50.00. Subtracting from null gives null,
                                // and formatting null prints an empty balance.
                                applied -= a;
                                // For the null-key group, g.Key.ToString() gives an empty string,
                                // so the invoice column is blank.
                                paymentApplications.Add(g.Key.ToString(), string.Format("{0:C2}", a), string.Format("{0:C2}", applied));
                            }
                        }
                    }

                    var paymentDetails = report.AddSection("R20", "L21");
                    paymentDetails.Add();
                    paymentDetails.Add("Amount Received:", string.Format("{0:C2}", p.PaymentAmount));
                    // Cash, EFT and Coupon fall back to a generic label when their reference
                    // number is empty. Check and Voucher always print their number row, and
                    // CreditCard prints only a label. Any other payment type adds no row here.
                    switch (p.PaymentType)
                    {
                        case ePaymentType.Cash:
                            if (string.IsNullOrEmpty(p.ReceiptNumber))
                            {
                                paymentDetails.Add("Cash Payment", string.Empty);
                            }
                            else
                            {
                                paymentDetails.Add("Cash Receipt #  :", p.ReceiptNumber);
                            }
                            break;
                        case ePaymentType.EFT:
                            if (string.IsNullOrEmpty(p.ReceiptNumber))
                            {
                                paymentDetails.Add("EFT Payment", string.Empty);
                            }
                            else
                            {
                                paymentDetails.Add("EFT Receipt #  :", p.ReceiptNumber);
                            }
                            break;
                        case ePaymentType.Check:
                            paymentDetails.Add("Check Number:", p.CheckNumber);
                            break;
                        case ePaymentType.Coupon:
                            if (string.IsNullOrEmpty(p.CouponNumber))
                            {
                                paymentDetails.Add("Coupon Payment", string.Empty);
                            }
                            else
                            {
                                paymentDetails.Add("Coupon Number:", p.CouponNumber);
                            }
                            break;
                        case ePaymentType.CreditCard:
                            paymentDetails.Add("Credit Payment", string.Empty);
                            break;
                        case ePaymentType.Voucher:
                            paymentDetails.Add("Voucher Number:", p.VoucherNumber);
                            break;
                    }

                    paymentDetails.Add("Received By:", pi.GetEmpRecName(p.SlsEmpNid));
                    // The entry time goes in the value column with an empty label, in 12-hour form
                    // with AM/PM.
                    paymentDetails.Add(string.Empty, string.Format("{0:MM/dd/yyyy hh:mmtt}", p.EntryTime));
                    paymentDetails.Add();
                }

                // The closing rule is added once, after all payments.
                var endOfReceipt = report.AddSection("C40");
                endOfReceipt.Add();
                endOfReceipt.Add(EightyProportionalUnders);
                endOfReceipt.Add();

                return new PrintRequest(pi, report);
            }
        }
        /// <summary>
        /// Builds the pallet breakdown from one order: handheld header, order info, pallet info,
        /// returns, then the totals footer, added in that sequence.
        /// </summary>
        private class ThermalPalletBreakdown
        {
            private const string ReportName = "Pallet Breakdown";
            public PrintRequest Generate(PrintInfo pi, Order o)
            {

                var report = new PrintReport(PrintReportType.PalletBreakdown);
                SpoolHandheldHeaderLines(pi, report, o);
                this.SpoolOrderInfoHeaderLines(pi, o, report);
                Spooler.PrintPalletInfo(pi, o, report);
                this.SpoolReturnReasons(pi, o, report);
                this.Footer(pi, o, report);

                // Unlike the other generators here, this one passes a report name to the
                // PrintRequest.
                return new PrintRequest(pi, report, ThermalPalletBreakdown.ReportName);
            }

            #region Spool Methods

            /// <summary>
            /// Spool the 8 header lines: logo, vendor name, vendor contact, and customer name.
            /// </summary>
            /// <param name="report"></param>
            /// <param name="pi"></param>
            /// <param name="o"></param>
            public static void SpoolHandheldHeaderLines(PrintInfo pi, PrintReport report, Order o)
            {
                // The logo is spooled before the text header lines. pi.CompanyNid is then
                // overwritten with the order's company, and that change remains on the PrintInfo
                // after this report.
                Spooler.SpoolThermalInvoiceLogo(pi, report, o.CompanyNid);
                pi.CompanyNid = o.CompanyNid;

                //we need to get the nids for 6 header lines
                var customFields = Spooler.GetRawInvoiceHeaderLinesToSpool(pi, report, o.CompanyNid, o.ToCusNid);
                // A single justification is worked out from the custom lines and applied to the
                // whole header section.
                var justification = Spooler.DetermineSectionJustification(customFields);

                var headerLines = report.AddSection(justification);
                // Three blank rows come before the custom lines and two after. When the custom
                // list is null, only those five blank rows are added.
                headerLines.Add();
                headerLines.Add();
                headerLines.Add();
                if (customFields != null)
                {
                    foreach (var nid in customFields)
                    {
                        // Each custom line is trimmed before it is added.
                        headerLines.Add(nid.Trim());
                    }
                }
                headerLines.Add();
                headerLines.Add();
            }

            /// <summary>
            /// Spool the order info, lines 9-19
            /// </summary>
            /// <param name="report"></param>
            /// <param name="pi"></param>
            /// <param name="o"></param>
            private void SpoolOrderInfoHeaderLines(PrintInfo pi, Order o, PrintReport report)
            {
                // A DeliveredDate of DateTime.MinValue is treated as not yet delivered, so the
                // current time is printed instead.
                var deliveredDate = (DateTime.MinValue == o.DeliveredDate) ? DateTime.Now : o.DeliveredDate;
                var customerPhone = pi.GetCusPhoneNumber(o.ToCusNid);
                var deliveredDateString = string.Format("{0:MM/dd/yy hh:mmtt}", deliveredDate);
                var customerCityStateZip = string.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
                // An empty license, a zero salesperson or terms id, and an empty or null store
                // number all print "Not on file".
                var customerLiquorLicense = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? pi.GetCusLiquorLicenseNumber(o.ToCusNid) : "Not on file";
                var sellingRouteSalesperson = o.SlsEmpNid == 0 ? "Not on file" : o.SlsEmpRecName;
                var paymentTerms = o.PaymentTermsNid == 0 ? "Not on file" : o.PaymentTermsRecName;
                var storeNumber = String.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)) ? "Not on file" : pi.GetCusStoreNum(o.ToCusNid);

                // Four columns: customer details on the left, then a label, a colon and a value
                // further right.
                var lines = report.AddSection("L1", "L42", "L53", "L55");
                lines.Add();
                lines.Add("Vendor ID:", pi.GetCusVendorID(o.ToCusNid));
                lines.Add("Account: " + o.ToCusRecKey, "Delivered", ":", deliveredDateString);
                lines.Add(string.Empty, "Invoice", ":", o.OrderNumber.ToString());
                // When the first ship address line differs from the customer name, the name gets
                // its own row beside "License". Otherwise that cell is blank so the same text does
                // not print twice, and the PO label widens to "PO number".
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    lines.Add(o.ToCusRecName, "License", ":", customerLiquorLicense);
                    lines.Add(o.ShipAdr1, "PO", ":", o.PoNumber);
                }
                else
                {
                    lines.Add(string.Empty, "License", ":", customerLiquorLicense);
                    lines.Add(o.ShipAdr1, "PO number", ":", o.PoNumber);
                }

                lines.Add(o.ShipAdr2, "Truck", ":", o.TrkRecName);
                lines.Add(customerCityStateZip, "Store", ":", storeNumber);
                lines.Add(string.Empty, "Terms", ":", paymentTerms);
                lines.Add(string.Empty, "Driver", ":", o.DrvEmpRecName);
                lines.Add("Ph: " + customerPhone, "Sold by", ":", sellingRouteSalesperson);
                lines.Add(string.Empty, "Sold by ph", ":", pi.GetEmpWorkPhoneNumber(o.SlsEmpNid));
                // Permit rows are appended to this same section, after the salesperson phone row.
                PrintPermitsOnFile(pi, o.ToCusNid, report, lines);

            }
            /// <summary>
            /// Spool the returns reasons for the returned items
            /// </summary>
            /// <param name="report"></param>
            /// <param name="pi"></param>
            /// <param name="o"></param>
            private void SpoolReturnReasons(PrintInfo pi, Order o, PrintReport report)
            {
                // Lines with negative QtyShipped are listed as returns. Item names and reasons are
                // split into up to three 25-character pieces printed on extra rows.
                var lines = report.AddSection("L1", "L5", "L14", "R80");
                lines.Add(EightyProportionalDashes);
                lines.Add("RETURNS");
                lines.Add(EightyProportionalDashes);
                lines.Add("Qty", "Pack", "Product", "Reason");
                lines.Add("---", "----", "-------", "------");
                foreach (OrderLine l in o.OrderLines.Where(x => x.QtyShipped < 0))
                {
                    string itemLine1 = "";
                    string itemLine2 = "";
                    string itemLine3 = "";
                    Spooler.SplitRecName(pi.GetItemRecName(l.ItemNid), 25, out itemLine1, out itemLine2, out itemLine3);
                    // A line with no writeoff name is shown as "Return for restock".
                    var reason = string.IsNullOrEmpty(l.ItemWriteoffRecName) ? "Return for restock" : l.ItemWriteoffRecName;
                    string reasonLine1 = "";
                    string reasonLine2 = "";
                    string reasonLine3 = "";
                    Spooler.SplitRecName(reason, 25, out reasonLine1, out reasonLine2, out reasonLine3);
                    // The quantity is printed as its absolute value, so a QtyShipped of -3 shows
                    // as 3.
                    lines.Add(Math.Abs(l.QtyShipped).ToString(), l.ItemPackName, itemLine1, reasonLine1);
                    // A second row is printed when either the item name or the reason has a second
                    // piece.
                    if (!string.IsNullOrEmpty(itemLine2.Trim()) || !string.IsNullOrEmpty(reasonLine2))
                        lines.Add("", "", itemLine2, reasonLine2);
                    // The third row is printed only when the item name has a third piece, and it
                    // carries the reason's third piece beside it.
                    if (!string.IsNullOrEmpty(itemLine3.Trim()))
                        lines.Add("", "", itemLine3, reasonLine3);
                }

                lines.Add(EightyProportionalDashes);
            }
            private void Footer(PrintInfo pi, Order o, PrintReport report)
            {
                string reviewInvoice = "REVIEW INVOICE";
                string totalCaseAdjustment = String.Empty;
                // Three columns: left text, right-aligned label ending at 68, and right-aligned
                // value ending at 79.
                var lines = report.AddSection("L1", "R68", "R79");
                lines.Add(EightyProportionalUnders);
                lines.Add();
                // The quantity totals are left unformatted, while dollar rows use an 11-wide field
                // with two decimals and no currency sign. For example, 1234.5 becomes "
                // 1234.50".
                lines.Add(reviewInvoice, "Total cases", o.XSoldCasesQty.ToString());
                lines.Add(totalCaseAdjustment, "Total kegs", o.XSoldKegsQty.ToString());
                lines.Add(string.Empty, "Total other", o.XSoldOtherQty.ToString());
                lines.Add();
                lines.Add(string.Empty, "Total sales", string.Format("{0,11:#####0.00}", o.XSoldTotalDollars));
                lines.Add(string.Empty, "Total credits", string.Format("{0,11:#####0.00}", o.XReturnedTotalDollars));
                // The tax rows are added by a shared helper into this same section, in the same
                // numeric format.
                PrintTaxBreakdown(lines, pi, o, "{0,11:#####0.00}");
                // The discount row appears when either the percentage or the amount is nonzero. A
                // 5 percent discount is labeled "5% Customer discount" and shows DiscountAmt as
                // its value.
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                {
                    String customerDiscount = String.Format("{0}% Customer discount", o.OffInvoiceDiscPct);
                    lines.Add(string.Empty, customerDiscount, string.Format("{0,11:#####0.00}", o.DiscountAmt));
                }



                // The delivery charge row is printed only when the combined freight and delivery
                // charges are nonzero.
                if (o.TotalAllFreightAndDeliveryCharges != 0)
                {
                    lines.Add(string.Empty, "Delivery charge", string.Format("{0,11:#####0.00}", o.TotalAllFreightAndDeliveryCharges));
                }

                // The grand total is formatted twice: fixed-width for the total row, and with a
                // currency sign for the box.
                string invoiceGrandTotalString = string.Format("{0,11:#####0.00}", o.TotalChargedOrCredited);
                string invoiceGrandTotalStringWithCurrency = String.Format("{0:C2}", o.TotalChargedOrCredited);
                lines.Add();
                lines.Add(string.Empty, "Invoice total", invoiceGrandTotalString);

                // When dollars are hidden for invoice review, the box reads "DO NOT PAY";
                // otherwise it shows the currency-formatted grand total. The box's first argument
                // is 4, or 5 when case adjustment text is present.
                if (!pi.HandheldShowDollarsForInvoiceReview)
                {
                    var headerLines = string.IsNullOrEmpty(totalCaseAdjustment) ? 4 : 5;
                    lines.AddBox(headerLines, 8, 1, 40, "DO NOT PAY");
                }
                else
                {
                    var headerLines = string.IsNullOrEmpty(totalCaseAdjustment) ? 4 : 5;
                    lines.AddBox(headerLines, 8, 1, 40, invoiceGrandTotalStringWithCurrency);
                }

                // Savings combine the order-level discount with XUnitDisc, and the row is skipped
                // when the sum is zero.
                decimal totalDiscounts = o.DiscountAmt + o.XUnitDisc;

                if (totalDiscounts != 0)
                {
                    lines.Add(string.Empty, "Total discount savings", string.Format("{0,11:#####0.00}", totalDiscounts));
                }

                #region Total Balance Lines
                // The AR lines need the company-wide setting. A nonzero prior balance is printed,
                // which can be negative, with the last full sync date. A past-due amount is
                // printed only when it is positive.
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    var balance = pi.GetARBalance(o.ToCusNid);
                    var pastDueAmount = pi.GetPastDueAmount(o.ToCusNid);

                    lines.Add();
                    if (balance != 0)
                        lines.Add(string.Format("*** Prior account balance {0:C2} as of {1:MM/dd/yyyy}", balance, pi.TimeOfLastFullSync), string.Empty, string.Empty);

                    if (pastDueAmount > 0)
                        lines.Add(string.Format("*** Past due {0:C2}", pastDueAmount), string.Empty, string.Empty);
                }
                #endregion
                #region Early Pay Discount
                if (o.EarlyPayDiscountAmtPossible > 0m)
                {
                    // This is the amount to pay, not the discount itself. For example, a 500.00
                    // total with a 10.00 early-pay discount prints "Pay only $490.00".
                    decimal discountPossible = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
                    lines.Add();
                    lines.Add();
                    lines.Add("*** TERM DISCOUNT AVAILABLE ***", string.Empty, string.Empty);
                    lines.Add(string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", discountPossible, o.EarlyPayByDate), string.Empty, string.Empty);
                    lines.Add(string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), string.Empty, string.Empty);
                }
                #endregion
                #region IDOR
                if (pi.GetCusIDORFlag(o.ToCusNid))
                { //Checks if the customer NID is an IDOR customer, and if true it will add a block that states the IDOR code needed to place an IDOR order and recieve health care contribution fees.
                    // The IDOR block is added as its own part of the report, not into this footer
                    // section.
                    PrintIDOR(pi, o, report);
                }
                #endregion
                #region check delivery/return discrepencies
                // Discrepancies are gathered only for deliveries of downloaded orders and for
                // returns. They are printed only when at least one list is non-empty and the print
                // setting is on.
                if (o.OrderType == eOrderType.DeliveryOfDownloadedOrder || o.OrderType == eOrderType.Return)
                {
                    List<Spooler.Discrepency> RealDeliveryDiscrepencies;
                    List<Spooler.Discrepency> RealReturnDiscrepancies;
                    Spooler.CollectDeliveryAndReturnDiscrepencies(o, out RealDeliveryDiscrepencies, out RealReturnDiscrepancies);
                    if ((RealReturnDiscrepancies.Count != 0) || (RealDeliveryDiscrepencies.Count != 0)) //if there are any discrepencies, print discrepency report
                    {
                        if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                        {
                            Spooler.SpoolInvoiceFooterPrintDiscrepencies(pi, report, RealDeliveryDiscrepencies, RealReturnDiscrepancies);
                        }
                    }
                }
                #endregion
                #region print barcodes
                // Barcodes depend on a per-customer flag. The ads that follow are added for every
                // pallet breakdown.
                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                {
                    Spooler.SpoolInvoiceFooterUPCCodes(pi, report, o);
                }
                #endregion
                #region advertisements
                Spooler.SpoolInvoiceFooterAds(pi, report);
                #endregion
            }

            #endregion
        }
        /// <summary>
        /// Per-item quantity record for a delivery or return discrepancy; the shortage report reads
        /// ItemNid, QtyOrdered and QtyDelivered.
        /// </summary>
        public class Discrepency
        {
            public int ItemNid { get; set; }
            public int QtyOrdered { get; set; }
            public int QtyDelivered { get; set; }
            public int QtyBackordered { get; set; }
        }
        /// <summary>
        /// Thermoprinter test print
        /// </summary>
        private class ThermalTestPrint
        {
            internal ThermalTestPrint() { }
            /// <summary>
            /// Test print
            /// </summary>
            public PrintRequest Generate(PrintInfo pi)
            {
                // Fixed layout using every main feature once: left, center and right columns,
                // plain rows, a box and a Code128 barcode. Nothing in it depends on order or
                // customer data.
                var report = new PrintReport(PrintReportType.TestPrintout);
                var section = report.AddSection("L1", "C40", "R80");
                section.Add(string.Empty, "Test Printout", string.Empty);
                section.Add("Test Left", "Center", "Right");
                section.Add();
                for (int i = 4; i <= 10; i++)
                {
                    section.Add("", "", "Line " + i);
                }

                // The box's fourth argument is the full column count, rather than the fixed 40
                // used in the pallet footer.
                section.AddBox(4, 6, 1, Spooler.TotalNumberOfColumns, "BOX");
                section.AddBarcode(4, 6, 5, 75, PrintReport.PrintBarcode.CodeType.Code128, "CT79388300001", "", PrintReport.PrintBarcode.PhatTextSide.LeftOfBarcode);
                return new PrintRequest(pi, report);
            }
        }
        private class ThermalKnownShortageReport
        {
            internal ThermalKnownShortageReport() { }
            /// <summary>
            /// Get a report that lists all shorts delivered with the route. Can be fed to a printer or rendered as a PDF.
            /// </summary>
            public PrintRequest Generate(PrintInfo pi, Order o, List<Spooler.Discrepency> RealDeliveryDiscrepencies)
            {
                // This also overwrites the shared pi.CompanyNid with the order's company.
                pi.CompanyNid = o.CompanyNid;
                var report = new PrintReport(PrintReportType.KnownShortageReport);
                var header = report.AddSection("C40");
                header.Add("Known Shortage Report");
                header.Add(EightyProportionalUnders);
                var store = report.AddSection("L1");
                // The first handheld invoice header line is printed as the vendor name.
                var invoiceHeaderLine = pi.GetHandheldInvoiceHeaderLine(1);
                store.Add("Store #:   " + pi.GetCusStoreNum(o.ToCusNid));
                // The delivered date is the current date at print time, not a date taken from the
                // order.
                store.Add("Delivered: " + System.DateTime.Now.ToString("MM/dd/yyyy"));
                store.Add("Route #:   " + o.TrkRecName);
                store.Add("Vendor:    " + invoiceHeaderLine);
                store.Add(EightyProportionalUnders);
                // Seven columns: item, UPC, pack count (LDU), expected quantity, short quantity,
                // net delivered and invoice number. The two heading rows stack so that, for
                // example, "Exp" sits above "Qty".
                var items = report.AddSection("L1", "L30", "R50", "R55", "R62", "R67", "R80");
                items.Add("Item", "UPC", "LDU", "Exp", "Short", "  Net", "Invoice #");
                items.Add(string.Empty, string.Empty, string.Empty, "   Qty", "   Qty", "Del", string.Empty);
                items.Add(EightyProportionalUnders);
                items.Add();

                // Only items delivered short of a positive ordered quantity are listed. For
                // example, 10 ordered and 7 delivered prints an expected 10, a short 3 and a net
                // 7; over-deliveries and zero-quantity orders are skipped.
                foreach (var x in RealDeliveryDiscrepencies.Where(x => x.QtyDelivered < x.QtyOrdered && x.QtyOrdered > 0))
                {
                    string itemLine1;
                    string itemLine2;
                    string itemLine3;
                    Spooler.SplitRecName(pi.GetItemRecName(x.ItemNid), 25, out itemLine1, out itemLine2, out itemLine3);
                    var upc = pi.GetItemRetailUpc(x.ItemNid);
                    var ldu = pi.GetItemPacksPerCase(x.ItemNid);
                    items.Add(itemLine1, upc, ldu.ToString(), x.QtyOrdered.ToString(), (x.QtyOrdered - x.QtyDelivered).ToString(), x.QtyDelivered.ToString(), o.OrderNumber.ToString());
                    // Name continuation rows fill only the first column, and every item ends with
                    // its own rule line.
                    if (false == string.IsNullOrEmpty(itemLine2))
                    {
                        items.Add(itemLine2);
                    }
                    if (false == string.IsNullOrEmpty(itemLine3))
                    {
                        items.Add(itemLine3);
                    }
                    items.Add(EightyProportionalUnders);
                }
                items.Add();
                return new PrintRequest(pi, report);
            }
        }
        /// <summary>
        /// Thermo printer, sections split so they wrap appropriately on 58mm prints.
        /// </summary>
        private partial class ThermalInvoiceTwoLineUPC
        {
            /// <summary>
            /// Invoice layout with an eight-column default set. Two format flags read Format:
            /// VirginaFormatting is true for DC80 or MD58, and DCFormatting only for DC80.
            /// </summary>
            internal ThermalInvoiceTwoLineUPC() { }
            //find out what format this order is in
            private eHandheldInvoiceFormat Format { get; set; }

            /// <summary>
            /// Formatting is for [MD58] 58mm and [DC80] 80mm printing
            /// </summary>
            private string[] defaultColumns = new string[]{
					"L1",
                    "R12",
					"L14",
					"R49",
                    "R56",
                    "R63",
                    "R71",
					"R80"};

            private bool IsVirginaWineCiderInvoice;

            private bool VirginaFormatting
            {
                // Both flags read Format, so they are meaningful only after Generate has stored
                // the format.
                get { return Format == eHandheldInvoiceFormat.DC80 || Format == eHandheldInvoiceFormat.MD58; }
            }

            private bool DCFormatting
            {
                get { return Format == eHandheldInvoiceFormat.DC80; }
            }

            /// <summary>
            /// Fills the report passed in and returns nothing. Format is stored first so the
            /// Header, Body and Footer steps can read the format flags. The steps run as shared
            /// company header, order fields, line items, then the footer with payments.
            /// </summary>
            public void Generate(PrintReport report, PrintInfo pi, Order o, List<MobilePayment> p, eHandheldInvoiceFormat invoiceFormat)
            {
                Format = invoiceFormat;

                //spool the first 8 header lines
                Spooler.SpoolInvoiceHeaderLines(pi, report, o.CompanyNid);

                //spool the next order fields (9-19)
                this.Header(pi, o, report);

                //spool the order line items for QB delivery/return, default delivery
                this.Body(pi, o, report);

                //spool the lines after the order that include amount discounts and footers
                Footer(pi, o, p, report);
            }
        }
    }
}
