/*
 * Builds thermal-printer invoice layouts by appending sections to a PrintReport, where each
 * section is declared with column specs and then filled with string rows matched to those columns
 * by position. Sections print in the order they are added, so the call order fixes the printed
 * order. ThermalInvoiceDefaultFormat.Generate prints the shared header lines, then an address and
 * salesperson header, then a body that splits order lines into delivered, free-goods and picked-up
 * groups with per-group pack counts and amounts. The ThermalInvoiceSingleLineUPCByPack members
 * print per-pack group totals, extended subtotal rows, case and CRV summaries, and a footer with
 * totals, a payment box, payments, balances and optional blocks. Data comes from the Order,
 * PrintInfo lookups keyed by customer or company, and the payment list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vector = System.Collections.Generic.List<int>;



using sollevik;
using sollevik.PricingLogic;
using MobileDatabase;
using CommonTypes;

namespace MobilePrinting
{
    #region ThermalInvoiceDefaultFormat
    public static partial class Spooler
    {
        private partial class ThermalInvoiceDefaultFormat
        {
            #region Top-Level Generate
            /// <summary>
            /// Report name for this format, kept as a compile-time constant so other code can refer
            /// to it without an instance.
            /// </summary>
            internal const string ReportName = "Invoice";
            internal ThermalInvoiceDefaultFormat() { }

            /// <summary>
            /// Runs the four spooling steps in a fixed order; because every step appends sections
            /// to the same report, reordering these calls reorders the printed invoice.
            /// </summary>
            public void Generate(PrintReport report, PrintInfo pi, Order o, List<MobilePayment> p)
            {
                // The shared header lines come first, before any of this format's own sections.
                Spooler.SpoolInvoiceHeaderLines(pi, report, o.CompanyNid, null);
                SpoolDefaultHeader(pi, o, report);
                SpoolDefaultBody(pi, o, report);
                SpoolDefaultFooter(pi, o, p, report);
            }
            #endregion Top-Level Generate

            #region Default Invoice Format
            /// <summary>
            /// Builds the address block: invoice number, customer key, print time, terms,
            /// salesperson and driver, then the ship-to address with PO, store and license values
            /// in the right-hand column.
            /// </summary>
            private void SpoolDefaultHeader(PrintInfo pi, Order o, PrintReport report)
            {
                // Store, PO and license labels collapse to empty strings when the underlying value
                // is null or empty, so their rows print no stray label.
                String store = string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)) ? string.Empty : string.Format("Store {0}", pi.GetCusStoreNum(o.ToCusNid));
                String po = (String.IsNullOrEmpty(o.PoNumber) ? String.Empty : String.Format("PO {0}", o.PoNumber));
                string stateZip = string.Format("{0}, {1}, {2}", o.ShipCity, o.ShipState, o.ShipZip);
                String license = String.IsNullOrEmpty(pi.GetCusLiquorLicenseNumber(o.ToCusNid)) ? string.Empty : String.Format("License {0}", pi.GetCusLiquorLicenseNumber(o.ToCusNid));
                String invoice = String.Format("INVOICE {0}", o.OrderNumber);
                String customer = String.Format("CUSTOMER {0}", o.ToCusRecKey);
                // Uses the device clock at print time, not an order date, formatted as two-digit
                // month, day and year with a 12-hour time and AM/PM suffix.
                String date = String.Format("{0:MM/dd/yy hh:mmtt}", DateTime.Now);
                String soldBy = string.Format("Sold By {0}", o.SlsEmpRecName);
                String deliveredBy = string.Format("Delivered By {0}", o.DrvEmpRecName);
                // Terms appear only when the order has a nonzero payment terms id; otherwise the
                // row carries an empty middle cell.
                string termsFormatted = o.PaymentTermsNid != 0 ? String.Format("PAYMENT TERMS: {0}", o.PaymentTermsRecName) : string.Empty;

                // Three-column section; every row below supplies up to three cells in the same
                // order as these specs.
                PrintReport.SectionLines s = report.AddSection(new[] { "L1", "L20", "R80" });
                // An empty row, used here and elsewhere as vertical spacing.
                s.Add(new string[0]);
                s.Add(new[] { string.Empty, string.Empty, "_____________________________________________________________________" });
                s.Add(new[] { invoice, customer, date });
                s.Add(new[] { string.Empty, termsFormatted, string.Empty });
                s.Add(new[] { string.Empty, string.Empty, soldBy });
                s.Add(new[] { "Deliver To", string.Empty, deliveredBy });

                // Ship To & How customer resolved
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    // The customer name is printed on its own line only when it differs from the
                    // first ship address line, so a name stored as ShipAdr1 is not printed twice;
                    // the PO stays on the ShipAdr1 row in both branches.
                    s.Add(new[] { o.ToCusRecName, string.Empty, string.Empty });
                    s.Add(new[] { o.ShipAdr1, string.Empty, po });
                }
                else
                {
                    s.Add(new[] { o.ShipAdr1, string.Empty, po });
                }

                // Second address line pairs with the store label, and the city/state/zip line
                // pairs with the license label; e.g. "Springfield, IL, 62701".
                s.Add(new[] { o.ShipAdr2, string.Empty, store });
                s.Add(new[] { stateZip, string.Empty, license });
                // Permit rows are added into this same section, between the address and the
                // closing rule.
                Spooler.PrintPermitInfo(pi, o.ToCusNid, s);
                s.Add(new[] { string.Empty, string.Empty, "____________________________________________________________________" });
            }

            /// <summary>
            /// Prints the line-item body in three optional groups, each using index lists into
            /// o.OrderLines produced by SplitDelFreeReturns; the gallons value it returns is not
            /// used here.
            /// </summary>
            private void SpoolDefaultBody(PrintInfo pi, Order o, PrintReport report)
            {
                // ========================================
                // Spool Delivered, Free Goods & Pickup 
                // ========================================
                bool printUpc = pi.PrintUpcInsteadOfRecKeyOnHHFlag(o.ToCusNid);
                decimal gallons;
                List<int> delivered, freeGoods, pickedUp;
                SplitDelFreeReturns(pi, o, out delivered, out freeGoods, out pickedUp, out gallons);

                // Seven columns for description, item, pack, price, a spacer, quantity and amount;
                // every item and total row supplies seven cells.
                PrintReport.SectionLines s = report.AddSection(new[] { "L1", "R48", "L50", "R63", "L64", "R69", "R80" });
                // Collision prevention is requested only for the pairs of adjacent columns 0-1,
                // 1-2 and 2-3, given by column index.
                s.PreventCollisionBetween(0, 1);
                s.PreventCollisionBetween(1, 2);
                s.PreventCollisionBetween(2, 3);

                #region Delivered
                // ========================================
                // Spool Delivered Items
                // ========================================
                if (delivered.Count > 0)
                {
                    // The column heading row is printed here because the delivered group is always
                    // first when present; later groups print it only when no earlier group has.
                    s.Add(new[] { "Delivered Goods", "Item", "Pack", "Price", string.Empty, "Qty", "Amount" });
                    s.Add(new string[0]);

                    int packs = 0;
                    decimal totalPrice = 0;
                    foreach (int iLine in delivered)
                    {
                        OrderLine li = o.OrderLines[iLine];
                        DefaultInvoiceLineWriter(pi, s, li, printUpc);
                        // Pack counts skip discount-only lines and lines used on a service ticket,
                        // but those lines still add to the amount total on the next line, so a
                        // discount line lowers the total without changing the quantity.
                        if (!li.IsDiscountOnlyLine && !li.IsUsedOnServiceTicket) packs += li.QtyShipped;
                        totalPrice += li.XUnitPriceLessDiscPlusDeposit;
                    }
                    s.Add(new string[0]);
                    // Right-aligns the total in ten characters with two decimals; e.g. 1234.5
                    // becomes "   1234.50" and -12.3 becomes "    -12.30".
                    string totalPriceText = string.Format("{0,10:#####0.00}", totalPrice);
                    s.Add(new[] { string.Empty, string.Empty, string.Empty, "Total Delivered", string.Empty, packs.ToString(), totalPriceText });
                    s.Add(new string[0]);
                }
                #endregion  

                #region Free Goods
                // ========================================
                // Spool Free Goods Items
                // ========================================
                if (freeGoods.Count > 0)
                {
                    // When delivered goods were printed, the free-goods group opens with a rule
                    // instead of repeating the column heading row.
                    if (delivered.Count > 0) s.Add(new[] { "Free Goods", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, "_____________________________________________________________________" });
                    else s.Add(new[] { "Free Goods", "Item", "Pack", "Price", string.Empty, "Qty", "Amount" });
                    s.Add(new string[0]);
                    // Counters are local to each group, so each total row covers only the lines of
                    // its own group.
                    int packs = 0;
                    decimal totalPrice = 0;
                    foreach (int ili in freeGoods)
                    {
                        OrderLine li = o.OrderLines[ili];
                        DefaultInvoiceLineWriter(pi, s, li, printUpc);
                        if (!li.IsDiscountOnlyLine && !li.IsUsedOnServiceTicket) packs += li.QtyShipped;
                        totalPrice += li.XUnitPriceLessDiscPlusDeposit;
                    }
                    s.Add(new string[0]);
                    string totalPriceText = string.Format("{0,10:#####0.00}", totalPrice);
                    s.Add(new[] { string.Empty, string.Empty, string.Empty, "Total Free Goods", string.Empty, packs.ToString(), totalPriceText });
                    s.Add(new string[0]);
                }
                #endregion

                #region Picked Up
                // ========================================
                // Spool Picked Up items
                // ========================================
                if (pickedUp.Count > 0)
                {
                    // The picked-up group repeats the headings only when neither earlier group
                    // printed anything; otherwise it opens with a rule.
                    if (delivered.Count > 0 || freeGoods.Count > 0) s.Add(new[] { "Picked Up", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, "_____________________________________________________________________" });
                    else s.Add(new[] { "Picked Up", "Item", "Pack", "Price", string.Empty, "Qty", "Amount" });
                    s.Add(new string[0]);
                    int packs = 0;
                    decimal totalPrice = 0;
                    foreach (int iLine in pickedUp)
                    {
                        OrderLine li = o.OrderLines[iLine];
                        DefaultInvoiceLineWriter(pi, s, li, printUpc);
                        if (!li.IsDiscountOnlyLine && !li.IsUsedOnServiceTicket) packs += li.QtyShipped;
                        totalPrice += li.XUnitPriceLessDiscPlusDeposit;
                    }
                    s.Add(new string[0]);
                    string totalPriceText = string.Format("{0,10:#####0.00}", totalPrice);
                    s.Add(new[] { string.Empty, string.Empty, string.Empty, "Total Picked Up", string.Empty, packs.ToString(), totalPriceText });
                    s.Add(new string[0]);
                }
                #endregion

            }
            #endregion 
        }
        #endregion ThermalInvoiceDefaultFormat

        #region ThermalInvoiceSingleLineUPCByPack
        private partial class ThermalInvoiceSingleLineUPCByPack
        {
            #region PackageGroups
            /// <summary>
            /// Prints one block per pack name from GetPackGroupings: the lines of that pack, a
            /// rule, then a row with the pack's unit count, upper-cased pack name and amount.
            /// </summary>
            private void WritePackageGroups(Vector indexes, Order o, PrintReport.SectionLines w, PrintInfo pi)
            {
                // group lines by pack names
                var groupings = GetPackGroupings(pi, indexes, o);
                int packUnits;
                decimal packAmount;
                foreach (String key in groupings.Keys) // put the pack name and totals below each grouping
                {
                    // Totals are reset for each group so every pack row shows only its own lines.
                    packUnits = 0; packAmount = 0.0m;
                    w.Add(new string[0]);
                    foreach (int iLine in groupings[key])
                    {
                        LineWriter(pi, w, o.OrderLines[iLine]);
                        // Units are summed as absolute quantities, so returned lines with negative
                        // QtyShipped still add to the count; discount-only and service-ticket
                        // lines add nothing.
                        packUnits += o.OrderLines[iLine].IsDiscountOnlyLine || o.OrderLines[iLine].IsUsedOnServiceTicket ? 0 : Math.Abs(o.OrderLines[iLine].QtyShipped);
                        // The amount takes the sign of the quantity: a line shipping -2 with an
                        // extended amount of 30.00 contributes -30.00, while a line shipping 2
                        // contributes +30.00.
                        packAmount += (o.OrderLines[iLine].QtyShipped < 0 ? -1 : 1) * o.OrderLines[iLine].XUnitPriceLessDiscPlusDeposit;
                    }

                    w.Add(new[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, "------------------------------------------------------------" });
                    // "N2" uses group separators and two decimals, e.g. 1234.5 prints as
                    // "1,234.50" under the current culture.
                    w.Add(new[] { string.Empty, packUnits.ToString(), key.ToUpper(), string.Empty, string.Empty, string.Empty, string.Empty, packAmount.ToString("N2") });
                }
            }
            #endregion

            #region SubTotals (Delivered Mode)
            /// <summary>
            /// Selects which labels and which order figures the subtotal helpers print.
            /// </summary>
            private enum SubtotalsType { DeliveredAndFree, Returned, Delivered, Free }
            /// <summary>
            /// Prints a rule and then one extended subtotal row of price, discount, deposit and net
            /// amounts; for DeliveredAndFree no case matches, so only the rule section is added.
            /// </summary>
            private void Subtotal(PrintInfo pi, Order o, PrintReport report, decimal XUnitPrice, decimal XUnitDisc, decimal XUnitDeposit, decimal XUnitPriceLessDiscPlusDeposit, decimal XCRV, SubtotalsType subTotalsType)
            {
                string st_xextprice = String.Format(Prc9Format, XUnitPrice);
                string st_xextdiscamt = String.Format(Prc9Format, XUnitDisc);
                // CRV is folded into the deposit column and into the net column; e.g. deposit 1.20
                // and CRV 0.35 print as 1.55 in the deposit column.
                string st_xextdepamt = String.Format(Prc9Format, XUnitDeposit + XCRV);
                string st_xextpricenetdiscdep = String.Format(Prc9Format, XUnitPriceLessDiscPlusDeposit + XCRV);

                PrintReport.SectionLines w = report.AddSection(new[] { "R80" });
                w.Add(new[] { FortyProportionalUnders });

                // Five right-aligned columns: the label, then the four amounts formatted above, in
                // the same order.
                PrintReport.SectionLines w1 = report.AddSection(new[] { "R47", "R57", "R64", "R71", "R80" });

                w1.PreventCollisionBetween(0, 1);
                w1.PreventCollisionBetween(1, 2);
                w1.PreventCollisionBetween(2, 3);
                w1.PreventCollisionBetween(3, 4);
                // With the Illinois tax plugin installed the label uses four spaces in place of
                // "FREE", keeping the same width.
                string free = pi.IsIllinoisTaxPluginInstalled ? "    " : "FREE";
                switch (subTotalsType)
                {
                    case SubtotalsType.Delivered:
                        w1.Add(new[] { "EXTENDED SUB-TOTALS | SOLD ITEMS", st_xextprice, st_xextdiscamt, st_xextdepamt, st_xextpricenetdiscdep });
                        break;
                    case SubtotalsType.Free:
                        w1.Add(new[] { string.Format("EXTENDED SUB-TOTALS | {0}", free), st_xextprice, st_xextdiscamt, st_xextdepamt, st_xextpricenetdiscdep });
                        break;
                    case SubtotalsType.Returned:
                        w1.Add(new[] { "EXTENDED SUB-TOTALS | RETURNED ITEMS", st_xextprice, st_xextdiscamt, st_xextdepamt, st_xextpricenetdiscdep });
                        break;
                }
            }
            #endregion

            #region CaseSubtotals (Delivered Mode)
            /// <summary>
            /// Prints the case and misc quantity and amount summary for either sold or returned
            /// goods, then, with the California tax plugin installed, a CRV container summary from
            /// the XCRV and CRVUnits dictionaries.
            /// </summary>
            private void CaseSubtotals(PrintInfo pi, Order o, PrintReport report, decimal gallons, Dictionary<int, decimal> XCRV, Dictionary<int, int> CRVUnits, int packs, SubtotalsType subtotalType)
            {
                // These stay zero for subtotal types other than DeliveredAndFree and Returned,
                // which also print no heading row below.
                int st_xsoldcasesqty = 0;
                decimal st_xextsoldcaseamt = 0;
                decimal st_xextsoldcasedep = 0;
                int st_xsoldmiscqty = 0;
                decimal st_xextsoldmiscamt = 0;
                decimal st_xextsoldmiscdep = 0;

                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        st_xsoldcasesqty = o.XSoldCasesQty;
                        // Price is the dollar total with deposit removed, so price plus deposit
                        // equals the order figure; e.g. 250.00 dollars with 12.00 deposit prints
                        // price 238.00 and deposit 12.00.
                        st_xextsoldcaseamt = o.XSoldCasesDollars - o.XSoldCasesDeposit;
                        st_xextsoldcasedep = o.XSoldCasesDeposit;
                        st_xsoldmiscqty = o.XSoldOtherQty;
                        st_xextsoldmiscamt = o.XSoldOtherDollars - o.XSoldOtherDeposit;
                        st_xextsoldmiscdep = o.XSoldOtherDeposit;
                        break;


                    case SubtotalsType.Returned:
                        st_xsoldcasesqty = o.XReturnedCasesQty;
                        st_xextsoldcaseamt = o.XReturnedCasesDollars - o.XReturnedCasesDeposit;
                        st_xextsoldcasedep = o.XReturnedCasesDeposit;
                        st_xsoldmiscqty = o.XReturnedOtherQty;
                        st_xextsoldmiscamt = o.XReturnedOtherDollars - o.XReturnedOtherDeposit;
                        st_xextsoldmiscdep = o.XReturnedOtherDeposit;
                        break;
                }

                String xextsoldcaseamtStr = string.Format("{0,11:#####0.00}", st_xextsoldcaseamt);
                String xextsoldmiscamtStr = string.Format("{0,11:#####0.00}", st_xextsoldmiscamt);
                String xextsoldcasedepStr = string.Format("{0,11:#####0.00}", st_xextsoldcasedep);
                String xextsoldmiscdepStr = string.Format("{0,11:#####0.00}", st_xextsoldmiscdep);
                // Gallons are right-aligned in nine characters with two decimals, e.g. 42.5
                // becomes "    42.50".
                String xsoldGallons = string.Format("{0,9:#0.00}", gallons);

                PrintReport.SectionLines w1 = report.AddSection(new[] { "L1", "R37", "L38" });
                w1.Add(new string[0]);
                switch (subtotalType)
                {
                    case SubtotalsType.DeliveredAndFree:
                        w1.Add(new[] { "DELIVERED", "PRICE", "DEPOSIT", });
                        break;
                    case SubtotalsType.Returned:
                        w1.Add(new[] { "RETURNED", "PRICE", "DEPOSIT", });
                        break;
                }
                w1.Add(new string[0]);

                PrintReport.SectionLines w2 = report.AddSection(new[] { "L1", "R24", "R37", "L38", "R69", "R80" });
                w2.PreventCollisionBetween(0, 1);
                w2.PreventCollisionBetween(1, 2);
                w2.PreventCollisionBetween(4, 5);
                // Builds the pack count suffix, pluralised only above one: 1 gives " (1 pack)", 3
                // gives " (3 packs)" and 0 gives " (0 pack)".
                string packsSuffix = string.Format(" (" + packs + " pack{0})", packs > 1 ? "s" : "");
                // The int quantity concatenates with the suffix, e.g. 12 and 3 packs print "12 (3
                // packs)".
                w2.Add(new[] { "Cases", st_xsoldcasesqty + packsSuffix, xextsoldcaseamtStr, xextsoldcasedepStr, string.Empty, string.Empty });
                // The misc row, which also carries total gallons, is left out when the customer's
                // invoice format is the California tax plugin format.
                if (pi.GetHandheldInvoiceFormat(o.ToCusNid, o.CompanyNid) != eHandheldInvoiceFormat.CaliforniaTaxPlugin)
                {
                    w2.Add(new[] { "Misc", st_xsoldmiscqty.ToString(), xextsoldmiscamtStr, xextsoldmiscdepStr, "Total gallons", xsoldGallons });
                }
                w2.Add(new string[0]);
                w2.Add(new string[0]);
                w2.Add(new string[0]);
                if (pi.IsCaliforniaTaxPluginInstalled)
                {
                    w2.Add(new[] { "*** CRV CONTAINER SUMMARY ***", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty });
                    // Each XCRV key must also exist in CRVUnits, since the dictionary indexer
                    // throws KeyNotFoundException for a missing key.
                    foreach (var kvp in XCRV)
                    {
                        var ctr = pi.GetCrvContainerTypeRecord(kvp.Key);
                        String name = ctr.RecName;
                        int count = CRVUnits[kvp.Key];
                        decimal rate = ctr.TaxRate;
                        decimal XCRVGD = kvp.Value;
                        // The rate keeps up to two decimals with trailing zeros dropped, e.g. 0.05
                        // prints " @ 0.05" and 0.1 prints " @ 0.1".
                        String rateStr = string.Format(" @ {0,3:0.##}", rate);
                        String XCRVStr = string.Format(" = {0,9:###0.00}", XCRVGD);

                        // Each container type takes two rows: its name, then count, rate and CRV
                        // amount.
                        w2.Add(new[] { name, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty });
                        w2.Add(new[] { string.Empty, count.ToString(), rateStr, XCRVStr, string.Empty, string.Empty });
                    }
                    w2.Add(new string[0]);
                    w2.Add(new string[0]);
                    w2.Add(new string[0]);
                }
            }
            #endregion

            #region Footer
            /// <summary>
            /// Prints the invoice footer: totals, tax, discounts and charges, the invoice total
            /// box, payments or EFT settlement, discount savings, then optional payment breakdown,
            /// AR balance, term discount, IDOR, discrepancy, barcode and ad blocks.
            /// </summary>
            private void Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {
                // Left-column caption: "REVIEW INVOICE" for review invoices, "Received by:"
                // otherwise, replaced below when a review invoice hides dollars.
                string thisIsNotAnInvoiceText = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";

                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    thisIsNotAnInvoiceText = "THIS IS NOT A FINAL INVOICE";
                }
                // Review invoices print no receiver name, which also selects the smaller first box
                // argument below.
                string receivedBy = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;
                var s = report.AddSection(new[] { "L1", "R69", "R80" });
                s.Add(new[] { EightyProportionalUnders });
                s.Add(new string[0]);

                // Sum of all payment amounts, used for the "Payment" row and the remaining
                // balance; stays 0 when p is null or empty.
                decimal total = 0.0m;
                if (p != null && p.Count > 0)
                {
                    foreach (var payment in p)
                    {
                        total += payment.PaymentAmount;
                    }
                }
                s.Add(new[] { thisIsNotAnInvoiceText, "Total sales", string.Format("{0,11:#####0.00}", o.XSoldTotalDollars) });
                s.Add(new[] { receivedBy, "Total credits", string.Format("{0,11:#####0.00}", o.XReturnedTotalDollars) });
                // Deposit total includes CRV, matching the deposit columns of the subtotal rows.
                s.Add(new[] { string.Empty, "Total deposit", string.Format("{0,11:#####0.00}", o.XUnitDeposit + o.XUnitCRV) });
                Spooler.PrintTaxBreakdown(s, pi, o, "{0,11:#####0.00}");

                // The discount row appears when either the percentage or the amount is nonzero,
                // showing the percentage as label text beside the amount.
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                {
                    var t = string.Format("{0}% Customer discount", o.OffInvoiceDiscPct);
                    s.Add(new[] { string.Empty, t, string.Format("{0,11:#####0.00}", o.DiscountAmt) });
                }
                if (o.TotalAllFreightAndDeliveryCharges != 0)
                {
                    s.Add(new[] { string.Empty, "Delivery charge", string.Format("{0,11:#####0.00}", o.TotalAllFreightAndDeliveryCharges) });
                }
                string orderTotalString = string.Format("{0,11:#####0.00}", o.TotalChargedOrCredited);
                // Currency-formatted total for the box, using the current culture's symbol and two
                // decimals.
                string orderTotalDollarString = string.Format("{0:C2}", o.TotalChargedOrCredited);

                s.Add(new string[0]);
                s.Add(new[] { string.Empty, "Invoice total", orderTotalString });

                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    // The first box argument is 4 when receivedBy is empty and 5 otherwise; a
                    // review invoice that hides dollars shows "DO NOT PAY" instead of the amount.
                    s.AddBox(string.IsNullOrEmpty(receivedBy) ? 4 : 5, 8, 1, 40, "DO NOT PAY");
                }
                else
                {
                    s.AddBox(string.IsNullOrEmpty(receivedBy) ? 4 : 5, 8, 1, 40, orderTotalDollarString);
                }

                List<string> paymentLines = new List<string>();

                // Payment rows print when there are payments or the order is EFT; with both, the
                // payment branch wins because it is tested first.
                if (p != null && p.Count > 0 || o.IsEft)
                {
                    if (p != null && p.Count > 0)
                    {
                        foreach (var payment in p)
                        {
                            string paymentText = "";
                            switch (payment.PaymentType)
                            {
                                case MobileDatabase.ePaymentType.Check:
                                    // Each payment text uses its reference number when present,
                                    // else a generic label, followed by the currency amount; e.g.
                                    // check 1042 for 50 prints "Check #1042  $50.00" under a US
                                    // culture.
                                    paymentText = (String.IsNullOrEmpty(payment.CheckNumber) ? "Check" : "Check #" + payment.CheckNumber) + "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.Voucher:

                                    paymentText = (String.IsNullOrEmpty(payment.VoucherNumber) ? "Voucher" : "Voucher #" + payment.VoucherNumber) + "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.Cash:
                                    paymentText = (String.IsNullOrEmpty(payment.ReceiptNumber) ? "Cash" : "Cash receipt #" + payment.ReceiptNumber) + "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.EFT:
                                    paymentText = (String.IsNullOrEmpty(payment.ReceiptNumber) ? "EFT" : "EFT receipt #" + payment.ReceiptNumber) + "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.Coupon:
                                    paymentText = (String.IsNullOrEmpty(payment.CouponNumber) ? "Coupon" : "Coupon #" + payment.CouponNumber) + "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.CreditCard:
                                    paymentText = "Credit card  " + payment.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.CreditInvoice:
                                    // Credit invoice payments take their reference from the
                                    // CheckNumber field.
                                    paymentText = "Credit invoice #" + payment.CheckNumber + "  " + payment.PaymentAmount.ToString("C");
                                    break;
                                default:
                                    paymentText = "Unknown payment type  " + payment.PaymentAmount.ToString("C");
                                    break;
                            }

                            if (!string.IsNullOrEmpty(paymentText))
                            {
                                paymentLines.Add(paymentText);
                            }
                        }

                        // Payments are shown negated so they read as subtractions from the invoice
                        // total.
                        s.Add(new[] { string.Empty, "Payment", string.Format("{0,11:#####0.00}", -total) });
                        // optional early pay discount
                        if (o.EarlyPayDiscountAmt != 0)
                        {
                            s.Add(new[] { string.Empty, "Less term discount", string.Format("{0,11:#####0.00}", -o.EarlyPayDiscountAmt) });
                        }

                        // Remaining is the receivable after early-pay discount minus payments;
                        // e.g. receivable 100.00 and payments 120.00 give -20.00, labelled
                        // "Credit", while 0 or more is labelled "Due".
                        decimal remaining = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - total;
                        string remainingLabel = remaining < 0 ? "Credit" : "Due";
                        s.Add(new[] { string.Empty, remainingLabel, string.Format("{0,11:#####0.00}", remaining) });
                    }
                    else
                    {
                        // EFT
                        sollevik.PricingLogic.ePaymentProcessing paymentProcessing = pi.GetPaymentTermsRecord(o.PaymentTermsNid).PaymentProcessing;
                        // With no payment records on an EFT order, the whole order total is shown
                        // as paid, labelled "CC payment" when the payment terms process by cash
                        // card, and the due amount is fixed at zero.
                        s.Add(new[] { string.Empty, paymentProcessing == sollevik.PricingLogic.ePaymentProcessing.ePayProc_CashCard ? "CC payment" : "EFT payment", string.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited) });
                        decimal remaining = 0.0m;
                        s.Add(new[] { string.Empty, "Due", string.Format("{0,11:#####0.00}", remaining) });
                    }
                    // make check payable block
                    if (pi.GetHandheldInvoiceFormat(o.ToCusNid, o.CompanyNid) == eHandheldInvoiceFormat.CaliforniaTaxPlugin)
                    {
                        s.Add(new string[0]);
                        s.Add(new string[0]);
                        s.Add(new[] { "MAKE CHECK PAYABLE TO:", string.Empty, string.Empty });

                        s.Add(new[] { "EXAMPLE BEVERAGE DISTRIBUTORS INC", string.Empty, string.Empty });
                    }
                }

                // calculate header with breakdown downs for discounts
                decimal XCusItemDisc = o.DiscountAmt + o.XUnitDisc;
                // Per-line promotion amounts are multiplied by quantity with null treated as 0;
                // e.g. 0.50 on 4 units adds 2.00, and a returned line of -2 units subtracts 1.00.
                decimal TotalXCMADiscount = o.OrderLines.Sum(x => (x.CMAOnAmt ?? 0) * x.QtyShipped);
                decimal TotalXCTMDiscount = o.OrderLines.Sum(x => (x.CTMOnAmt ?? 0) * x.QtyShipped);
                decimal TotalXCCFDiscount = o.OrderLines.Sum(x => (x.CCFOnAmt ?? 0) * x.QtyShipped);
   

                if (XCusItemDisc != 0) s.Add(new[] { string.Empty, "Total discount savings", string.Format("{0,11:#####0.00}", XCusItemDisc) });
                if (TotalXCMADiscount != 0) s.Add(new[] { string.Empty, "Including CMA discount", string.Format("{0,11:#####0.00}", TotalXCMADiscount) });
                if (TotalXCTMDiscount != 0) s.Add(new[] { string.Empty, "Including CTM discount", string.Format("{0,11:#####0.00}", TotalXCTMDiscount) });
                if (TotalXCCFDiscount != 0) s.Add(new[] { string.Empty, "Including CCF discount", string.Format("{0,11:#####0.00}", TotalXCCFDiscount) });

                // Stays after the box and all rows beside it, because the remittance and later
                // blocks are appended after this call.
                s.EnsureNextLineIsBelowLastBox();

                // optional remittance for payments
                if (paymentLines.Count > 0)
                {
                    s.Add(new string[0]);
                    s.Add(new[] { "Payment breakdown", string.Empty, string.Empty });
                    foreach (var paymentLine in paymentLines)
                    {
                        s.Add(new[] { "     " + paymentLine, string.Empty, string.Empty });
                    }
                }
                // optional AR balance
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    // Prior balance prints when nonzero with the last full sync date; past due
                    // prints only when positive.
                    decimal arBalance = pi.GetARBalance(o.ToCusNid);
                    decimal pastDueAmount = pi.GetPastDueAmount(o.ToCusNid);
                    s.Add(new string[0]);
                    if (arBalance != 0)
                    {
                        s.Add(new[] { string.Format("*** Prior account balance {0:C2} as of {1:MM/dd/yyyy}", arBalance, pi.TimeOfLastFullSync), string.Empty, string.Empty });
                    }
                    if (pastDueAmount > 0)
                    {
                        s.Add(new[] { string.Format("*** Past due {0:C2}", pastDueAmount), string.Empty, string.Empty });
                    }
                }
                //// optional term discount
                if (o.EarlyPayDiscountAmtPossible > 0)
                {
                    // Shows what to pay with the early-pay discount taken; e.g. total 200.00 and
                    // possible discount 4.00 print "Pay only $196.00".
                    decimal amt = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
                    s.Add(new string[0]);
                    s.Add(new string[0]);
                    s.Add(new[] { "*** TERM DISCOUNT AVAILABLE ***", string.Empty, string.Empty });
                    s.Add(new[] { string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", amt, o.EarlyPayByDate), string.Empty, string.Empty });
                    s.Add(new[] { string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), string.Empty, string.Empty });
                }
                // optional IDOR block
                if (pi.GetCusIDORFlag(o.ToCusNid))
                {
                    PrintIDOR(pi, o, report);
                }

                // optional block for delivery and return discrepancies
                if (o.OrderType == eOrderType.DeliveryOfDownloadedOrder || o.OrderType == eOrderType.Credit)
                {
                    List<Discrepency> delDiscrepencies;
                    List<Discrepency> retDiscrepencies;
                    CollectDeliveryAndReturnDiscrepencies(o, out delDiscrepencies, out retDiscrepencies);
                    if (retDiscrepencies.Count != 0 || delDiscrepencies.Count != 0)
                    {
                        if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                        {
                            SpoolInvoiceFooterPrintDiscrepencies(pi, report, delDiscrepencies, retDiscrepencies);
                        }
                    }
                }

                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                {
                    SpoolInvoiceFooterUPCCodes(pi, report, o);
                }

                // Ads are appended last, after every optional block.
                Spooler.SpoolInvoiceFooterAds(pi, report);
            }
            #endregion
        }
        #endregion ThermalInvoiceSingleLineUPCByPack
    }
}
