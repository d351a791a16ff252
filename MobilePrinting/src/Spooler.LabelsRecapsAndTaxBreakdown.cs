/*
 * Builds and spools store printouts: shelf labels, count tags, truck inspection and checkout
 * reports, known-shortage reports, one-stop recaps with their invoices, and the tax lines used on
 * invoices. Most methods fill a PrintReport with sections and wrap it in a PrintRequest with the
 * PrintInfo. Others hand off to Thermal report classes or to other Spooler methods. The recap path
 * first yields the recap, then one invoice per order in delivered-date order, each followed by a
 * known-shortage report when the customer's family major account requires one. Invoice payments
 * come from GetFakePaymentsForOrder, fed with payment-apply records read from the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase;
using MobileDatabase.Download;
using MobileDatabase.Upload;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        public static string TooltipForIncludePalletInfoFlag = "Normally printed if the customer is flagged (MustPrintPalletInfoOnInvoice), and if this is a non-off-truck bulk-order";

        /// <summary>
        /// All labels go into one TestPrintout report sent as a single print request. Each label
        /// section holds the brand name, the retail price at triple size, an optional Code128
        /// barcode and a pack description.
        /// </summary>
        public static PrintResult PrintShelfLabels(MobileCache mobileCache, PrintInfo pi, List<ShelfLabelItemAndPrice> labelsToPrint)
        {
            var report = new PrintReport(PrintReportType.TestPrintout);
            foreach (var shelfLabelItemAndPrice in labelsToPrint) // one section per label
            {
                int chosenItemNid = shelfLabelItemAndPrice.ItemNid;
                var brandName = pi.GetItemBrandName(chosenItemNid);
                // A label whose item has no brand name adds no section at all, so the printout can
                // hold fewer sections than labelsToPrint has entries.
                if (brandName != null)
                {
                    // The brand name is split into upper-case words with empty entries dropped;
                    // the word count picks the layout below.
                    var lines =
                        brandName
                            .ToUpper()
                            .Split(' ')
                            .Select(x => x.Trim())
                            .Where(x => x.Length > 0)
                            .ToArray();
                    var section = report.AddSection("C40", "C20");
                    // One word prints at triple size, two words at double size on separate lines,
                    // and three or more are word-wrapped to 20 characters at normal size.
                    if (lines.Length == 1)
                        section.AddBigText(3, null, lines[0]);
                    else if (lines.Length == 2)
                    {
                        section.AddBigText(2, null, lines[0]);
                        section.AddBigText(2, null, lines[1]);
                    }
                    else
                    {
                        foreach (var lineGroup in lines.WordWrap(20))
                            section.Add(null, string.Join(" ", lineGroup));
                    }
                    // The "c2" format prints the price as currency with two decimals in the
                    // current culture.
                    section.AddBigText(3, null, shelfLabelItemAndPrice.RetailPrice.ToString("c2"));
                    // An empty string from GetBarcode means the item has no barcode, and the
                    // barcode step is skipped.
                    var chosenPackBarcode = pi.GetBarcode(chosenItemNid, "");
                    if (chosenPackBarcode != "")
                        section.AddBarcode(0,
                            section.TotalNumberOfRowsInSection,
                            40,
                            60,
                            PrintReport.PrintBarcode.CodeType.Code128,
                            chosenPackBarcode,
                            null,
                            PrintReport.PrintBarcode.PhatTextSide.RightOfBarcode);
                    // The pack label falls back in three steps: the trimmed full description, then
                    // the package's trimmed name when the item has a nonzero PackageNid, then the
                    // item's own name (untrimmed).
                    var packLabel = mobileCache.MobileDownload.ItemRecord(chosenItemNid).FullDescription.Trim();
                    if (String.IsNullOrEmpty(packLabel))
                    {
                        int namesFromPackageOfItemNid = mobileCache.MobileDownload.ItemRecord(chosenItemNid).PackageNid;
                        if(namesFromPackageOfItemNid != 0)
                            packLabel = mobileCache.MobileDownload.Package(namesFromPackageOfItemNid).RecName.Trim();
                    }
                    if (String.IsNullOrEmpty(packLabel))
                        packLabel = mobileCache.MobileDownload.ItemRecord(chosenItemNid).RecName;
                    section.Add(packLabel, null);
                }
            }
            var pr = new PrintRequest(pi, report, null);
            return pr.Print();
        }


        /// <summary>
        /// Resolves the item key, name and pack names for the tag's primary item. Pack names are
        /// also resolved for its optional large and small items, and a missing large or small item
        /// gives an empty pack name. The work is then passed to the full overload.
        /// </summary>
        public static PrintResult PrintCountTag( PrintInfo pi,
            CountTag t, 
            string stockLocation)
        {
            string itemRecKey = pi.GetItemRecKey(t.AltPackItemNid);
            string itemRecName = pi.GetItemRecName(t.AltPackItemNid);
            string primaryPackName = pi.GetItemPackName(t.AltPackItemNid);
            string largePackName = t.LargeItemNid == null ? string.Empty : pi.GetItemPackName((int)t.LargeItemNid);
            string smallPackName = t.SmallItemNid == null ? string.Empty : pi.GetItemPackName((int)t.SmallItemNid);
            return PrintCountTag(pi, t, itemRecKey, itemRecName, stockLocation, primaryPackName, largePackName, smallPackName);
        }

        /// <summary>
        /// Lays out one left-aligned section. It holds the product, item, stock location, an
        /// optional date code, a tab-separated count table, and who printed it and when. It ends
        /// with the tag ID as a barcode and as text.
        /// </summary>
        public static PrintResult PrintCountTag(PrintInfo pi, CountTag tag, string itemRecKey, string itemRecName, string stockLocation, string primaryPackName, string largePackName, string smallPackName) 
        {
            string productLine = String.Format("Product: {0}", itemRecKey);
            string itemLine = String.Format("{0}", itemRecName);
            string stockLocationLine = String.Format("Stock Location: {0}", stockLocation);
            string countLine = "Count\t\tPack";
            string primaryCountLine = String.Format("{0}\t\t{1}", tag.AltPackItemNidCount, primaryPackName);
            // A null line means the row is left out. The large and small rows need both the item
            // nid and its count to be present.
            string largeCountLine = tag.LargeItemNid != null && tag.LargeItemNidCount != null ? String.Format("{0}\t\t{1}", tag.LargeItemNidCount, largePackName) : null;
            string smallCountLine = (tag.SmallItemNid != null && tag.SmallItemNidCount != null) ? String.Format("{0}\t\t{1}", tag.SmallItemNidCount, smallPackName) : null;
            // The timestamp is the time of printing, taken from the device clock in 12-hour form.
            string countedLine = String.Format("Printed: {0}", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss ttt"));
            string byLine = String.Format("By {0}", pi.CurrentEmployeeRecName);
            string barcodeNumber = tag.TagID;
            string barcodeNumberLine = barcodeNumber;
            var report = new PrintReport(PrintReportType.TestPrintout);
            int? chosenItemNid = tag.AltPackItemNid;
            int? countedChosenItem = tag.AltPackItemNidCount;
            DateTime? countTagItemDateCode = tag.DateCode;


            var section = report.AddSection("L80");
            section.Add(productLine);
            section.Add(itemLine);
            section.Add(stockLocationLine);
            if (countTagItemDateCode != null)
                section.Add("Datecode: " + countTagItemDateCode.Value.ToString("MM/dd/yyyy"));
            section.Add(countLine);
            // The primary count row prints only when both the alternate pack item and its count
            // are set. The "Count / Pack" header prints either way.
            if (chosenItemNid != null && countedChosenItem != null)
                section.Add(primaryCountLine);
            if (tag.LargeItemNid != null && largeCountLine != null)
                section.Add(largeCountLine);
            if (tag.SmallItemNid != null && smallCountLine != null)
                section.Add(smallCountLine);
            section.Add(countedLine);
            section.Add(byLine);

            // The barcode is placed at a fixed row 3, column 0, with its text to the left. The
            // TagID is then added again as a plain text line.
            section.AddBarcode(0, 3, 20, 60, PrintReport.PrintBarcode.CodeType.Code128, barcodeNumber, null, PrintReport.PrintBarcode.PhatTextSide.LeftOfBarcode);
            section.Add(barcodeNumberLine);
            var pr = new PrintRequest(pi, report, null);
            return pr.Print();
        }

        public static PrintRequest SpoolTruckInspection(MobileCache mobileCache, PrintInfo pi, TruckInspection ti)
        {
            var report = new ThermalTruckInspection();
            return report.Generate(mobileCache, pi, ti);
        }

        /// <summary>
        /// Each order's known-shortage request is produced lazily by the Select. PrintRequest.Merge
        /// combines them into one request that uses the same PrintInfo.
        /// </summary>
        public static PrintRequest SpoolKnownShortageReports(PrintInfo pi, IEnumerable<Order> orders)
        {
            return PrintRequest.Merge(
                orders.Select(
                    order => Spooler.SpoolKnownShortageReport(order, pi)), pi);
        }

        /// <summary>
        /// Both discrepancy lists are collected, but only the delivery list reaches the report.
        /// Return discrepancies are dropped here.
        /// </summary>
        public static PrintRequest SpoolKnownShortageReport(Order order, PrintInfo printInfo)
        {
            List<Discrepency> deliveryDiscrepencies;
            List<Discrepency> returnDiscrepencies;
            Spooler.CollectDeliveryAndReturnDiscrepencies(order,
                                                          out deliveryDiscrepencies,
                                                          out returnDiscrepencies);
            return SpoolKnownShortageReport(printInfo, order, deliveryDiscrepencies);
        }

        public static PrintRequest SpoolKnownShortageReport(PrintInfo pi, Order o, List<Discrepency> realDeliveryDescrepencies)
        {
            var report = new ThermalKnownShortageReport();
            return report.Generate(pi, o, realDeliveryDescrepencies);
        }
        
        /// <summary>
        /// Only AR records that still owe money and carry an order number add to the order numbers
        /// used to fetch payment applies. The unfiltered AR record collection still goes to the
        /// recap itself. allStandardFormats becomes false as soon as any stop order's invoice
        /// format is OneLine_Net_ByProductClass or FlattenedByDay. It is true when there are no
        /// orders.
        /// </summary>
        public static PrintReport SpoolOneStopRecap(MobileCache mobileCache, PrintInfo pi, Customer currentCustomer, ICollection<Order> stopOrdersToPrint, ICollection<ArInfoRecord> existingArInfoRecords, ICollection<MobilePayment> recordedPayments, bool isReview)
        {
            var existingArInfoRecordsToPrint = existingArInfoRecords.Where(arInfoRecord => arInfoRecord.TotalOwed > 0 && arInfoRecord.OrderNumber != null).ToArray();
            int[] arOrderNumbers = existingArInfoRecordsToPrint.Select(arInfoRecord => (int)arInfoRecord.OrderNumber).ToArray();

            var existingOrderNumbers = stopOrdersToPrint.Select(x => x.OrderNumber).Concat(arOrderNumbers).ToArray();

            var allApplies = mobileCache.GetPaymentApplies(currentCustomer.RecNid, existingOrderNumbers).ToArray();

            bool allStandardFormats = stopOrdersToPrint
                .Select(order => pi.GetHandheldInvoiceFormat(currentCustomer.RecNid, order.CompanyNid))
                .All(format => format != eHandheldInvoiceFormat.OneLine_Net_ByProductClass && format != eHandheldInvoiceFormat.FlattenedByDay);
            var printElement = ThermalOneStopRecap.Generate(mobileCache, currentCustomer, stopOrdersToPrint, existingArInfoRecords, recordedPayments, allStandardFormats, allApplies, isReview);
            return printElement;
        }

        /// <summary>
        /// A balance of exactly zero selects the plain existing AR records. Any other balance,
        /// negative included, selects the records with applies. Every sequence is copied to an
        /// array before it is passed on.
        /// </summary>
        public static IEnumerable<PrintRequest> SpoolOneStopRecapAndInvoices(MobileCache mobileCache, StopARInfo arInfo, MobileAR mobileAR, Customer currentCustomer, PrintInfo printInfo, decimal balance, IEnumerable<Order> unvoidedUnheldCurrentStopOrders, bool isReview)
        {
            return SpoolOneStopRecapAndInvoices(mobileCache, arInfo, currentCustomer, printInfo,
                mobileAR.AllOneStopPayments.ToArray(),
                (balance == 0 ? mobileAR.ExistingArInfoRecords : mobileAR.ExistingArInfoRecordsWithApplies).ToArray(),
                unvoidedUnheldCurrentStopOrders.ToArray(), isReview);
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the result is enumerated. Cache reads, report
        /// building and the DateTime.Now in the recap name all happen then, and again on each new
        /// enumeration. Orders are printed oldest delivered date first, the recap before any
        /// invoice.
        /// </summary>
        public static IEnumerable<PrintRequest> SpoolOneStopRecapAndInvoices(MobileCache mobileCache, StopARInfo arInfo, Customer currentCustomer, PrintInfo printInfo, ICollection<MobilePayment> oneStopPayments, ICollection<ArInfoRecord> existingArInfoRecords, ICollection<Order> currentStopOrdersToPrint, bool isReview)
        {
            var orders = currentStopOrdersToPrint.OrderBy(x => x.DeliveredDate).ToList();
            int[] orderNumbers = orders.Select(x => x.OrderNumber).ToArray();
            var allApplies = mobileCache.GetPaymentApplies(currentCustomer.RecNid, orderNumbers).ToArray();
            // Applies with no target order number are dropped. The rest are grouped by the order
            // they point to, so each invoice sees only its own applies.
            var orderNumberToApplies = allApplies.Where(paymentApply => paymentApply.ToOrderTicketNumber != null).ToLookup(paymentApply => paymentApply.ToOrderTicketNumber.Value);
            var paymentArInfoRecords = existingArInfoRecords.Where(arInfoRecord => arInfoRecord.Balance < 0).ToArray();
            // AR records with a negative balance are treated as earlier payments and turned into
            // MobilePayment objects. Conversions that return null are skipped. These are combined
            // with the one-stop payments for every invoice below.
            var oldOneStopPayments = paymentArInfoRecords.Select(paymentArInfoRecord => ArInfoConverter.ToMobilePayment(paymentArInfoRecord)).Where(payment => payment != null).ToArray();
            /*
             * we used payments before we had apply-records, but this prevents us from knowing 
             * what order(s), if any, the payment goes with. I'd prefer to have apply-records suply this to us.
             * But we have for-one-stop payments that are not yet assigned to orders (and we want the actual payments to 
             * print on the one-stop, not just a payment-balance/total): so we create a "false" application for each
             * order we print (note: we assume that all payments in a one-store recap are intended for all orders on said
             * one-stop recap (because if it wan't we'd need a way to record having created the payment from an invoice; at 
             * the time of printing, we do NOT know which order(s), if any, the payment-records is intended for)).  
             * 
             */

            string recapPrefix = eoLocale.GetText("One Stop Recap for");
            // Slashes in the short date are replaced with dashes, so the document name holds no
            // '/' characters.
            string documentName = String.Format("{0} {1} - {2}", recapPrefix, currentCustomer.RecName, DateTime.Now.ToShortDateString().Replace("/", "-"));
            
            var report = Spooler.SpoolOneStopRecap(mobileCache, printInfo, currentCustomer, orders, existingArInfoRecords, oneStopPayments, isReview);
            yield return new PrintRequest(printInfo, report, documentName);

            // Looked up once per customer, so either every order on the stop gets a shortage
            // report or none does.
            bool requiresKnownShortageReport = mobileCache.MobileDownload.FamilyMajorAccount(currentCustomer.FamilyMajorAccountNid).RequiresKnownShortageReport;

            foreach (var order in orders)
            {
                // An order with no apply records gets an empty sequence rather than a lookup miss.
                var appliesForOrder = orderNumberToApplies.Contains(order.OrderNumber) ? orderNumberToApplies[order.OrderNumber] : Enumerable.Empty<CusPaymentApply>();
                // The same combined payment list is rebuilt for each order. The order's own
                // applies decide what GetFakePaymentsForOrder returns for it.
                var fakedPayments = GetFakePaymentsForOrder(oneStopPayments.Concat(oldOneStopPayments).ToArray(), appliesForOrder.ToArray()).ToList();
                string invoicePrefix = eoLocale.GetText("Invoice");
                string invoiceDocumentName = String.Format("{0} #{1} - {2} - {3}", invoicePrefix, order.OrderNumber, currentCustomer.RecName, order.DeliveredDate.ToShortDateString().Replace("/", "-"));
                var invoiceRequest = Spooler.SpoolInvoice(printInfo, order, fakedPayments, isReview);
                // The name is set after SpoolInvoice returns, replacing whatever name that request
                // carried.
                invoiceRequest.ReportName = invoiceDocumentName;
                yield return invoiceRequest;

                if (requiresKnownShortageReport)
                {
                    string shortagePrefix = eoLocale.GetText("Known Shortage");
                    string shortageDocumentName = String.Format("{0} #{1} - {2} - {3}", shortagePrefix, order.OrderNumber, currentCustomer.RecName, order.DeliveredDate.ToShortDateString().Replace("/", "-"));
                    // This recomputes the order's discrepancies through the order-based overload,
                    // then names the request in the same pattern as the invoice.
                    var shortageRequest = Spooler.SpoolKnownShortageReport(order, printInfo);
                    shortageRequest.ReportName = shortageDocumentName;
                    yield return shortageRequest;
                }
            }
        }

        /// <summary>
        /// Applies are fetched by order number alone and joined with the given one-stop payments.
        /// The invoice is always spooled with the review flag off.
        /// </summary>
        public static PrintRequest SpoolFinalizedInvoice(MobileCache mobileCache, PrintInfo printInfo, Order order, MobilePayment[] oneStopPayments)
        {
            var appliesForOrder = mobileCache.GetPaymentApplies(new[] { order.OrderNumber }).ToArray();
            var fakedPayments = GetFakePaymentsForOrder(oneStopPayments, appliesForOrder).ToList();
            return Spooler.SpoolInvoice(printInfo, order, fakedPayments, false);
        }

        /// <summary>
        /// Reuses the current-counts printout, passing true and the optional supervisor. The
        /// checker and driver signatures are attached to the returned request before it is handed
        /// back.
        /// </summary>
        public static PrintRequest SpoolTruckCheckoutReport(PrintInfo pi, TruckCount currentTruckCount, int? supervisorEmpNid, SignatureVector[] checkerSignature, SignatureVector[] driverSignature)
        {
            var pr = Spooler.SpoolCurrentCounts(pi, currentTruckCount, true, supervisorEmpNid);
            pr.TruckInventoryCheckerSignature = checkerSignature;
            pr.TruckInventoryDriverSignature = driverSignature;
            return pr;
        }

        /// <summary>
        /// Each tax row has three columns: an empty first cell, the description prefixed with "*",
        /// and the amount. amountFormat is a composite format string, so it must contain a {0}
        /// placeholder for the amount.
        /// </summary>
        static void PrintTaxBreakdownWithStar(PrintReport.SectionLines lines, PrintInfo printInfo, Order order, string amountFormat)
        {
            Action<string, decimal> writeLine = (description, amount) => lines.Add(new[] { string.Empty, "*" + description, string.Format(amountFormat, amount) });
            PrintTaxBreakdownCore(printInfo, order, writeLine);
        }

        /// <summary>
        /// Same three-column rows as the starred variant, but the description is printed without a
        /// prefix.
        /// </summary>
        static void PrintTaxBreakdown(PrintReport.SectionLines lines, PrintInfo printInfo, Order order, string amountFormat)
        {
            Action<string, decimal> writeLine = (description, amount) => lines.Add(new[] { string.Empty, description, string.Format(amountFormat, amount) });
            PrintTaxBreakdownCore(printInfo, order, writeLine);
        }

        /// <summary>
        /// With the breakdown flag on, one row is written per nonzero tax component in a fixed
        /// order: state B, state C, state, county, city, local, wholesale. Components equal to zero
        /// are skipped, so an untaxed order writes nothing. With the flag off, a single "Total tax"
        /// row is always written, even at zero.
        /// </summary>
        static void PrintTaxBreakdownCore(PrintInfo printInfo, Order order, Action<string, decimal> writeLine)
        {
            if (printInfo.PrintTaxBreakdownOnHandheldInvoices)
            {
                if (order.SalesTaxStateB != 0)
                    writeLine(order.SalesTaxStateBDescription, order.SalesTaxStateB);
                if (order.SalesTaxStateC != 0)
                    writeLine(order.SalesTaxStateCDescription, order.SalesTaxStateC);
                if (order.SalesTaxState != 0)
                    writeLine("State tax", order.SalesTaxState);
                if (order.SalesTaxCounty != 0)
                {
                    // County tax is labelled "Sin tax" when the customer's invoice format for this
                    // company is SinTaxCounty, and "County tax" otherwise.
                    if (printInfo.GetHandheldInvoiceFormat(order.ToCusNid, order.CompanyNid) == eHandheldInvoiceFormat.SinTaxCounty)
                        writeLine("Sin tax", order.SalesTaxCounty);
                    else
                        writeLine("County tax", order.SalesTaxCounty);
                }
                if (order.SalesTaxCity != 0)
                    writeLine("City tax", order.SalesTaxCity);
                if (order.SalesTaxLocal != 0)
                    writeLine("Local tax", order.SalesTaxLocal);
                if (order.SalesTaxWholesale != 0)
                    writeLine("Wholesale tax", order.SalesTaxWholesale);
            }
            else
            {
                // Total tax is the difference of the two extended totals. For example, 107.50 with
                // tax minus 100.00 without gives 7.50.
                decimal totalTax = order.XUnitPriceLessDiscPlusDepositPlusSalesTax - order.XUnitPriceLessDiscPlusDeposit;
                writeLine("Total tax", totalTax);
            }
        }

        /// <summary>
        /// Seed value for a running total, always zero.
        /// </summary>
        static decimal StartingRunningTotal()
        {
            return 0;
        }

        static DateTime? GetBlobDeliveredDate(OrderBlob o)
        {
            return o.DeliveredDate;
        }

        static int GetBlobToCusNid(OrderBlob x)
        {
            return x.ToCusNid;
        }

        /// <summary>
        /// Hands back the grouping itself as its sequence of blobs, without copying.
        /// </summary>
        static IEnumerable<OrderBlob> BlobsInGrouping(IGrouping<int, OrderBlob> grouping)
        {
            return grouping;
        }

        #region INVOICE_HEAD

        #region INVOICE_HEAD_DEFAULT
        private partial class ThermalInvoiceNetByClass
        {
            internal ThermalInvoiceNetByClass()
            {
            }

            /// <summary>
            /// Writes the company header lines first, then the order header, body and footer. Each
            /// step appends sections to the report, so this call order is the print order. Only the
            /// footer receives the payments.
            /// </summary>
            public void Generate(PrintReport report, PrintInfo pi, Order o, List<MobilePayment> p){
                SpoolInvoiceHeaderLines(pi, report, o.CompanyNid, null);
                SpoolDefault2Header(pi, o, report);
                SpoolDefault2Body(pi, o, report);
                SpoolDefault2Footer(pi, o, p, report);
            }


            /// <summary>
            /// Uses three columns (L1, L20, R80) with horizontal rules above and below. Store, PO,
            /// license and payment-terms labels become empty strings when their source value is
            /// missing, so their rows keep their place with a blank cell.
            /// </summary>
            private void SpoolDefault2Header(PrintInfo pi,
                Order o,
                PrintReport report)
            {

                string storeLabel = string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid))
                    ? string.Empty
                    : string.Format("Store {0}", pi.GetCusStoreNum(o.ToCusNid));
                string poLabel = String.IsNullOrEmpty(o.PoNumber) ? string.Empty : string.Format("PO {0}", o.PoNumber);
                string shipCityStateZip = String.Format("{0}, {1}, {2}", o.ShipCity, o.ShipState, o.ShipZip);
                String licenseLabel = string.IsNullOrEmpty(pi.GetCusLiquorLicenseNumber(o.ToCusNid))
                    ? string.Empty
                    : string.Format("License {0}", pi.GetCusLiquorLicenseNumber(o.ToCusNid));
                string invoiceOrderNumberLabel = String.Format("INVOICE {0}", o.OrderNumber);
                string customerLabel = String.Format("CUSTOMER {0}", o.ToCusRecKey);
                string printedLabel = String.Format("{0:MM/dd/yy hh:mmtt}", DateTime.Now);
                string soldByLabel = String.Format("Sold By {0}", o.SlsEmpRecName);
                string deliveredByLabel = String.Format("Delivered By {0}", o.DrvEmpRecName);
                // A PaymentTermsNid of zero means no terms, and the terms row prints blank.
                string paymentTermsLabel = o.PaymentTermsNid != 0 ? string.Format("PAYMENT TERMS: {0}", o.PaymentTermsRecName) : string.Empty;

                string[] sectionColumnDefinitions = new[] { "L1", "L20", "R80" };
                var section = report.AddSection(sectionColumnDefinitions);
                // An empty row adds a blank line before the top rule.
                section.Add(new string[0]);
                section.Add(new[] { string.Empty, string.Empty, "_____________________________________________________________________" });

                section.Add(new[] { invoiceOrderNumberLabel, customerLabel, printedLabel });
                section.Add(new[] { string.Empty, paymentTermsLabel, string.Empty });
                section.Add(new[] { string.Empty, string.Empty, soldByLabel });
                section.Add(new[] { "Deliver To", string.Empty, deliveredByLabel });

                // The customer name gets its own row only when it differs from the first
                // ship-address line. This avoids printing the same text twice.
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    section.Add(new[] { o.ToCusRecName, string.Empty, string.Empty });
                    section.Add(new[] { o.ShipAdr1, string.Empty, poLabel });
                }
                else
                    section.Add(new[] { o.ShipAdr1, string.Empty, poLabel });

                section.Add(new[] { o.ShipAdr2, string.Empty, storeLabel });
                section.Add(new[] { shipCityStateZip, string.Empty, licenseLabel });

                // Permits on file are added to the same header section before a new section is
                // opened for the closing rule.
                PrintPermitsOnFile(pi, o.ToCusNid, report, section);

                section = report.AddSection(sectionColumnDefinitions);
                section.Add(new[] { string.Empty, string.Empty, "____________________________________________________________________" });
            }
        }
        #endregion
        #endregion
    }
}
