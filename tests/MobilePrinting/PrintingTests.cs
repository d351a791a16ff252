using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using MobileDatabase;
using MobilePrinting;
using sollevik;
using sollevik.PricingLogic;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// The printing jobs on the sample route: an invoice spooled and rendered as ZPL, merged requests with the
    /// signatures printed after each report, and the choice of printer back end by the configured printer type.
    /// </summary>
    [Collection("MoneyX.Decimals")] // loading the route sets MoneyX.Decimals
    public class PrintingTests : IDisposable
    {
        readonly string _folder = Route.NewDataFolder(true);
        readonly MobileCache _cache;

        public PrintingTests()
        {
            _cache = MobileCache.LoadFromDisk(new MobileFolders(_folder));
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Print information for driver John Smith (7), with a printer port that does not exist.
        /// </summary>
        PrintInfo MakePrintInfo(ePrinterType printerType)
        {
            Config config = Config.LoadBlankConfig();
            config.PrinterType = printerType;
            config.PrinterCommPort = Path.Combine(_folder, "ttyNone");
            config.CommPortSpeed = 9600;
            return new PrintInfoForMobile(_cache, config, _cache.MobileDownload.Employee(7), new PlatformData());
        }

        /// <summary>
        /// An off-truck order for Corner Market (101) of the given item and quantity pairs, priced from the route.
        /// </summary>
        Order MakeOrder(params int[] itemsAndQtys)
        {
            Order order = OrderCreator.PrepareNewOrder(_cache, _cache.MobileDownload.Customer(101), 0, 7, false, true, true);
            for (int i = 0; i < itemsAndQtys.Length; i += 2)
                order.AddOrderLine(itemsAndQtys[i], itemsAndQtys[i + 1], itemsAndQtys[i + 1]);
            return order;
        }

        [Fact]
        public void InvoiceIsRenderedAsZplWithItsLinesAndTotal()
        {
            Order order = MakeOrder(1001, 2, 1004, 3);
            PrintRequest request = Spooler.SpoolInvoice(MakePrintInfo(ePrinterType.ZEBRA_IMZ), order, new List<MobilePayment>(), false);

            string zpl = string.Concat(new CommandBuilderForZebra(request).Render());

            Assert.Same(order, request.Order);
            Assert.Equal(Regex.Matches(zpl, @"\^XA").Count, Regex.Matches(zpl, @"\^XZ").Count);
            Assert.Contains("^FDCola 12oz can 24pk^FS", zpl);
            Assert.Contains("^FDCOLA24^FS", zpl);
            Assert.Contains("^FDSpring Water 16.9oz 24pk^FS", zpl);
            Assert.Contains("^FDWATER24^FS", zpl);
            Assert.NotEqual(0m, order.InvoiceTotal);
            Assert.Matches(@"\^FDInvoice Total\^FS\^ADN,18,10\^FO\d+,\d+\^FD *" + Regex.Escape(order.InvoiceTotal.ToString("0.00")) + @"\^FS", zpl);
        }

        [Fact]
        public void MergedRequestPrintsEachReportWithItsOwnSignatureAndNoneOnReviewInvoices()
        {
            PrintInfo pi = MakePrintInfo(ePrinterType.ZEBRA_IMZ);
            var signature = new[] { new SignatureVector(10, 10, 200, 60), new SignatureVector(200, 60, 300, 20) };
            Order signed = MakeOrder(1001, 1);
            signed.SignatureVectors = signature;
            PrintRequest final = Spooler.SpoolInvoice(pi, signed, new List<MobilePayment>(), false);
            Order reviewed = MakeOrder(1004, 2);
            reviewed.SignatureVectors = signature;
            PrintRequest review = Spooler.SpoolInvoice(pi, reviewed, new List<MobilePayment>(), true);

            PrintRequest merged = PrintRequest.Merge(new[] { final, review }, pi);
            merged.MakeAutomaticSections(24);
            List<PrintReport.Section> sections = merged.AllSections.ToList();

            Assert.Equal(PrintReportType.MergedPrintReports, merged.Report.PrintReportType);
            int finalCount = final.Report.MySections.Count;
            Assert.Equal(final.Report.MySections, sections.Take(finalCount));
            Assert.Equal(review.Report.MySections, sections.Skip(finalCount + 1));
            PrintReport.PrintIcon image = sections[finalCount].Lines.Icons.Single();
            Assert.Equal("AUTOGRAF", image.Filename);
            Assert.Equal(ZebraRW420.LabelWidth / 8, image.Stride);
            Assert.Equal(image.Stride * image.Height, image.RawBytesToPrint.Length);
            Assert.Equal((image.Height + 23) / 24, image.EndRow);
            Assert.Contains(image.RawBytesToPrint, b => b != 0);
            Assert.Contains(image.RawBytesToPrint, b => b == 0);
        }

        [Fact]
        public void LargeTextPushesACollisionCheckedColumnStartingWithinItsDrawnWidthToTheNextRow()
        {
            var report = new PrintReport(PrintReportType.Invoice);
            PrintReport.SectionLines section = report.AddSection("L1", "L10");
            section.PreventCollisionBetween(0, 1);
            section.AddBigText(2, "TOTAL", "DUE");

            string zpl = string.Concat(new CommandBuilderForZebra(new PrintRequest(MakePrintInfo(ePrinterType.ZEBRA_IMZ), report)).Render());

            int totalY = int.Parse(Regex.Match(zpl, @"\^FO0,(\d+)\^FDTOTAL\^FS").Groups[1].Value);
            int dueY = int.Parse(Regex.Match(zpl, @"\^FO90,(\d+)\^FDDUE\^FS").Groups[1].Value);
            Assert.Equal(totalY + 24, dueY);
        }

        /// <summary>
        /// Each row of the request's sections, its columns' trimmed texts joined by "|".
        /// </summary>
        static List<string> Rows(PrintRequest request)
        {
            return request.AllSections.SelectMany(x => x.Lines.Lines.GroupBy(y => y.Row)
                .Select(y => string.Join("|", y.OrderBy(z => z.Column).Select(z => (z.Text ?? "").Trim())).TrimEnd('|'))).ToList();
        }

        [Fact]
        public void PaymentsRecapListsACashPaymentWithNothingAppliedToItOnceInTheNonEftTotal()
        {
            var customer = _cache.MobileDownload.Customer(101);
            var ar = new MobileAR(_cache, customer, true);
            var payment = new MobilePayment(customer.RecNid, _cache.GetWarehouseCompanyNid(_cache.MobileDownload.HandheldRecord.RouteWhseNid), 7, 7, DateTime.Now)
            {
                PaymentNumber = ar.GetNextPaymentNumber(_cache.MobileUpload),
                PaymentType = ePaymentType.Cash,
                PaymentAmount = 200m,
            };
            ar.AddOrModifyPayment(payment, false);
            _cache.RecordOffInvoicePayment(customer.RecNid, payment);
            ar.PostChangesToUpload(_cache.MobileUpload);

            List<string> rows = Rows(Spooler.SpoolPaymentsRecap(_cache, MakePrintInfo(ePrinterType.ZEBRA_IMZ)));

            Assert.Single(rows, "N/A|200.00|CORNER");
            Assert.Contains("|200.00|TOTAL CASH PAYMENTS", rows);
            Assert.Contains(">>>>> TOTAL FOR ALL NON-EFT PAYMENT TYPES|200.00", rows);
        }

        [Fact]
        public void TransferTicketOntoTheTruckFromNoSourcePrintsItsHeading()
        {
            var transfer = new ItemTransfer(_cache.OrderCalculatorCache, _cache.GetNextAvailableTransferNumber(), true);
            transfer.ToTrkNid = _cache.MobileDownload.HandheldRecord.TrkNid;
            string truck = _cache.MobileDownload.Truck(transfer.ToTrkNid).RecKey;

            PrintRequest request = Spooler.SpoolReceipt(_cache, MakePrintInfo(ePrinterType.ZEBRA_IMZ), transfer, eMobileInventoryOperation.Reload, false);

            Assert.Contains(Rows(request), x => x.StartsWith("Add To Truck " + truck + " ("));
        }

        /// <summary>
        /// Corner Market was sold a Cola (1001) three months ago; with the route's items made IDOR taxable, that
        /// order is not part of this month's taxable sales.
        /// </summary>
        [Fact]
        public void IdorThisMonthLeavesOutAnOrderDeliveredMonthsAgo()
        {
            Order old = MakeOrder(1001, 5);
            old.ShippedDate = old.DeliveredDate = DateTime.Today.AddMonths(-3);
            _cache.SaveOrderAndUpdateRetailPrices(old, false);
            string download = Path.Combine(_folder, "download.dat");
            File.WriteAllText(download, File.ReadAllText(download).Replace("\t111000000001\t", "\t11100000000101\t"));
            var cache = MobileCache.LoadFromDisk(new MobileFolders(_folder));
            var pi = new PrintInfoForMobile(cache, Config.LoadBlankConfig(), cache.MobileDownload.Employee(7), new PlatformData());

            IDORTaxableSales sales = pi.GetIDORTaxableSales(MakeOrder(1001, 1));

            Assert.NotEqual(0m, sales.ThisOrder);
            Assert.Equal(cache.MobileDownload.Customer(101).IDORtaxableSales / 100m, sales.ThisMonth);
        }

        /// <summary>
        /// A CPCL printer on a serial line (played here on the line's other end) that answers its status request with
        /// the paper-out bit: the print fails with that, and the handheld's end of the line is left closed.
        /// </summary>
        [Fact]
        public void ACpclPrinterOutOfPaperFailsAndLeavesItsPortClosed()
        {
            using (var line = new SerialLine())
            using (var printerEnd = new FileStream(line.B, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
            {
                new Thread(() =>
                {
                    try
                    {
                        for (int b; (b = printerEnd.ReadByte()) >= 0; )
                            if (b == 'h')
                                printerEnd.Write(new byte[] { 0x02 }, 0, 1);
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
                PrintInfo pi = MakePrintInfo(ePrinterType.Eddystone_P303);
                pi.Config.PrinterCommPort = line.A;

                PrintResult result = Spooler.SpoolInvoice(pi, MakeOrder(1001, 1), new List<MobilePayment>(), false).Print();

                Assert.Equal("Printer is out of paper", result.Message);
                string handheldEnd = Process.Start(new ProcessStartInfo("readlink", "-f " + line.A) { UseShellExecute = false, RedirectStandardOutput = true }).StandardOutput.ReadToEnd().Trim();
                string openFiles = Process.Start(new ProcessStartInfo("sh", "-c 'readlink /proc/" + Process.GetCurrentProcess().Id + "/fd/*'") { UseShellExecute = false, RedirectStandardOutput = true }).StandardOutput.ReadToEnd();
                Assert.DoesNotContain(handheldEnd + "\n", openFiles);
            }
        }

        /// <summary>
        /// Corner Market buys 2 Cola (2 x 14.99) and returns a Water (6.99) on an invoice that lists each line's tax:
        /// at 7.25% the sale line's tax is 2.17 and the return line's -0.51, which net to the invoice's 1.67.
        /// </summary>
        [Fact]
        public void LineTaxesOfAnInvoiceWithAReturnKeepTheReturnsTaxNegative()
        {
            Order order = MakeOrder(1001, 2, 1004, -1);

            List<string> rows = Rows(Spooler.SpoolInvoice(MakePrintInfo(ePrinterType.ZEBRA_IMZ), order, new List<MobilePayment>(), false, eHandheldInvoiceFormat.EvvofenFormatUsat, false));

            Assert.Equal(1.67m, order.SalesTax);
            Assert.Contains(rows, x => x.StartsWith("COLA24|*Cola 12oz can 24pk|2|15.99|1.00|2.17|"));
            Assert.Contains(rows, x => x.StartsWith("WATER24|*Spring Water 16.9oz|1|6.99|0.00|-0.51|"));
        }

        /// <summary>
        /// Print information for the route with the California tax add-on, each container type named CANS at 0.05.
        /// </summary>
        class CaliforniaPrintInfo : PrintInfoForMobile
        {
            public CaliforniaPrintInfo(MobileCache cache) : base(cache, Config.LoadBlankConfig(), cache.MobileDownload.Employee(7), new PlatformData()) { }
            public override bool IsCaliforniaTaxPluginInstalled { get { return true; } }
            public override CrvContainerInfo GetCrvContainerTypeRecord(int crvTypeNid) { return new CrvContainerInfo("CANS", 0.05m); }
        }

        /// <summary>
        /// Corner Market gets 2 Cola sold and 1 free, each case carrying 1.20 CRV (24 cans at 0.05), set on the lines as
        /// the add-on would (the route has no container types): the sold subtotal's deposit column takes the sold CRV
        /// and the container summary lists the 72 cans of both.
        /// </summary>
        [Fact]
        public void PeerlessInvoiceCountsTheCrvOfSoldAndFreeLinesByContainerType()
        {
            Order order = MakeOrder(1001, 2, 1001, 1);
            foreach (OrderLine line in order.OrderLines)
            {
                line.IsManualDeposit = true;
                line.CrvContainerTypeNid = 1;
                line.UnitCRV = 1.20m;
            }
            order.OrderLines[1].UnitDisc = order.OrderLines[1].UnitPrice;

            List<string> rows = Rows(Spooler.SpoolInvoice(new CaliforniaPrintInfo(_cache), order, new List<MobilePayment>(), false, eHandheldInvoiceFormat.Peerless, false));

            Assert.Contains("EXTENDED SUB-TOTALS | SOLD|31.98|2.00|4.80|34.78", rows);
            Assert.Equal(new[] { "CANS", "|72|@ 0.05|=      3.60" }, rows.SkipWhile(x => x != "*** CRV CONTAINER SUMMARY ***").Skip(1).Take(2));
        }

        /// <summary>
        /// Each printer type reaches its back end, seen by where printing to a missing port fails: the serial
        /// port ZebraPrinter opens for ZPL, Brother and O'Neil printers, the status query of the Zebra CPCL library,
        /// or the port name PrCEPrinter hands to PrinterCE, which takes only COM1 to COM9.
        /// </summary>
        [Theory]
        [InlineData(ePrinterType.ZEBRA_IMZ, "serial port")]
        [InlineData(ePrinterType.OHARA_KP610, "serial port")]
        [InlineData(ePrinterType.Brother, "serial port")]
        [InlineData(ePrinterType.Eddystone_P303, "Could not communicate to the printer for its status")]
        [InlineData(ePrinterType.ZEBRA_PRINTERCE, "PrinterCE port")]
        public void PrintGoesToTheBackEndOfThePrinterType(ePrinterType printerType, string failure)
        {
            PrintRequest request = Spooler.SpoolInvoice(MakePrintInfo(printerType), MakeOrder(1001, 1), new List<MobilePayment>(), false);

            string message;
            try
            {
                PrintResult result = request.Print();
                Assert.False(result.Result);
                var e = Assert.Throws<MessageException>(() => result.ThrowIfPrintingFailed());
                message = e.InnerException is IOException ? "serial port" : e.Message;
            }
            catch (Exception e) when (!(e is Xunit.Sdk.XunitException))
            {
                message = e is ArgumentException ? "PrinterCE port" : e.Message;
            }
            Assert.Equal(failure, message);
        }
    }
}
