using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Devices;
using MobilePrinting;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// The print and printer jobs with the printer stand-in (stubs/Devices) on a pty pair, the program's printer
    /// port set to the other end; what the printer received is checked.
    /// </summary>
    [Collection("MoneyX.Decimals")]
    public class PrintingJobTests
    {
        static string DataFolderFor(ePrinterType printerType, string port)
        {
            var dataFolder = Route.NewDataFolder(true);
            File.WriteAllText(Path.Combine(dataFolder, "config.txt"), string.Format("PrinterType\t{0}\nPrinterCommPort\t{1}\nCommPortSpeed\t9600\n", (int)printerType, port));
            return dataFolder;
        }

        static Printer PrinterOn(SerialLine line, int tcpPort = -1)
        {
            var printer = new Printer(line.B, Path.Combine(Path.GetDirectoryName(line.B), "printer.bin"), tcpPort, 1024);
            printer.Start();
            return printer;
        }

        /// <summary>
        /// Corner Market (101) buys 2 Cola and 3 Water; its invoice reaches each back end: ZPL, O'Neil EZ and
        /// Brother on the serial port, CPCL labels through the Zebra library, PrinterCE's drawing (to its file).
        /// </summary>
        [Theory]
        [InlineData(ePrinterType.ZEBRA_IMZ, "^XA")]
        [InlineData(ePrinterType.OHARA_KP610, "\u001BEZ{PRINT")]
        [InlineData(ePrinterType.Brother, "\u001Bia\u0003")]
        [InlineData(ePrinterType.Eddystone_P303, "! 0 200 200 ")]
        [InlineData(ePrinterType.ZEBRA_PRINTERCE, "TEXT ")]
        public void InvoiceReachesThePrinterWithItsCustomerLinesAndTotal(ePrinterType printerType, string language)
        {
            using (var line = new SerialLine())
            using (var printer = PrinterOn(line))
            {
                string printerCE = Path.Combine(Path.GetDirectoryName(line.B), "printerce.txt");
                Environment.SetEnvironmentVariable("PRINTERCE_OUTPUT", printerCE);
                var dataFolder = DataFolderFor(printerType, printerType == ePrinterType.ZEBRA_PRINTERCE ? "COM1" : line.A);
                string ordered = Route.Run(dataFolder, "login 7 1234", "order 101 1001=2 1004=3");
                string orderNumber = Regex.Match(ordered, @"order (\d+) for").Groups[1].Value;
                string total = Regex.Match(ordered, @"total (\d+\.\d\d)").Groups[1].Value;

                string printed = Route.Run(dataFolder, "login 7 1234", "print invoice " + orderNumber);

                Assert.Contains("printed Invoice", printed);
                string received = printerType == ePrinterType.ZEBRA_PRINTERCE ? File.ReadAllText(printerCE) : printer.Received;
                Assert.Contains(language, received);
                Assert.Contains("Corner Market", received);
                Assert.Contains("Cola 12oz can 24pk", received);
                Assert.Contains("Spring Water 16.9oz 24pk", received);
                Assert.Contains(total, received);
            }
        }

        /// <summary>
        /// Corner Market's charge invoice (2 Cola, 57.04 with deposit and tax) shows on the payments recap; an unknown
        /// report lists the names.
        /// </summary>
        [Fact]
        public void ReportIsPrintedByNameAndAnUnknownNameListsTheNames()
        {
            using (var line = new SerialLine())
            using (var printer = PrinterOn(line))
            {
                var dataFolder = DataFolderFor(ePrinterType.ZEBRA_IMZ, line.A);

                string printed = Route.Run(dataFolder, "login 7 1234", "order 101 1001=2 1004=3", "print payments", "print weather");

                Assert.Contains("printed Payments Recap", printed);
                string received = printer.Received;
                Assert.Matches(@"\^FDPayments Recap\^FS", received);
                Assert.Matches(@"\^FD1000\^FS.*\^FD57\.04\^FS.*\^FDCorner Market\^FS", received);
                Assert.Matches(@"\^FD *57\.04\^FS.*\^FDTOTAL CHARGE ORDERS\^FS", received);
                Assert.Contains("error: no report weather; reports: invoice ORDERNO, Non-Service, Orders", printed);
                Assert.Contains("Stop Sequence, Pick List, Pallet Tags", printed);
            }
        }

        /// <summary>
        /// A Zebra printer's CPCL status byte and languages setting on the serial line; an Alvezo printer's status
        /// and battery over Bluetooth, the 32feet stand-in reaching the printer's port from the device address.
        /// </summary>
        [Theory]
        [InlineData(ePrinterType.Eddystone_P303, "ready True, paper True, latch closed True, battery OK True\ndevice.languages line_print\n")]
        [InlineData(ePrinterType.OHARA_KP610, "status Idle, error None\npaper present True, paper jam False, head lever down True\n"
            + "battery AllOK, remaining RAM 1024\npower source BatteryOverDC, charger connected False, battery 8.16 V at 24.5 C\n")]
        public void PrinterJobPrintsThePrintersStatus(ePrinterType printerType, string status)
        {
            using (var line = new SerialLine())
            using (var printer = PrinterOn(line, 0))
            {
                string port = printerType == ePrinterType.OHARA_KP610 ? "00:00:00:00:" + (printer.TcpPort >> 8).ToString("X2") + ":" + (printer.TcpPort & 0xFF).ToString("X2") : line.A;

                string printed = Route.Run(DataFolderFor(printerType, port), "printer").Replace("\r", "");

                Assert.EndsWith(status, printed);
                Assert.Contains(printerType == ePrinterType.OHARA_KP610 ? "\u001B{ST?}\u001B{BT?}" : "\u001Bh! U1 getvar \"device.languages\" ", printer.Received);
            }
        }

        /// <summary>
        /// A printer that has hung: ZebraPrinter's free-memory poll gets no answer and the job ends in the read's
        /// timeout, the cancel-all and ~HM sent.
        /// </summary>
        [Fact]
        public void APrinterThatStopsAnsweringEndsInTheTimeout()
        {
            using (var line = new SerialLine())
            using (var printer = PrinterOn(line))
            {
                printer.Mute = true;
                var dataFolder = DataFolderFor(ePrinterType.ZEBRA_IMZ, line.A);
                var clock = Stopwatch.StartNew();

                string printed = Route.Run(dataFolder, "login 7 1234", "print stop sequence");

                Assert.InRange(clock.Elapsed.TotalSeconds, 0, 30);
                Assert.Contains("error: The operation has timed out", printed);
                Assert.Contains("! U1 do \"formats.cancel_all\" \"\"", printer.Received);
                Assert.EndsWith("~HM", printer.Received);
            }
        }
    }
}
