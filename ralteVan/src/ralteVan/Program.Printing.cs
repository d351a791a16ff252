using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using AlveZo.Connection;
using AlveZo.Printer.Configuration;
using MobileDatabase;
using MobilePrinting;
using Zebra.Communication;
using Zebra.Configuration;

namespace ralteVan
{
    public static partial class Program
    {
        static partial void AddPrintingCommands(Dictionary<string, Action<Session, List<string>>> commands)
        {
            commands["print"] = Print;
            commands["printer"] = PrinterStatus;
        }

        /// <summary>
        /// The reports printed by name besides the end-of-day reports the settings list.
        /// </summary>
        const string PickList = "Pick List", PalletTags = "Pallet Tags";

        /// <summary>
        /// print invoice ORDERNO: the invoice of an order in the open upload, in the layout the download sets for
        /// the customer, with the stop's payments applied to it. print REPORT: an end-of-day report the settings
        /// list (Payments, Orders, Truck Counts, Truck Levels, Returns and Adjustments, Stop Sequence ...), the
        /// pick list of the open upload's orders, or "pallet tags ITEMNID QTY yyyyMMdd [COPIES]"; an unknown name
        /// lists the names. Each goes to the printer PrinterType names, on PrinterCommPort.
        /// </summary>
        static void Print(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            if (args.Count == 0)
                throw new ArgumentException("usage: print invoice ORDERNO | print REPORT");
            var pi = new PrintInfoForMobile(cache, session.Config, cache.MobileDownload.Employee(cache.LoggedInEmpNid), new PlatformData());
            // Joining with single spaces lets a multi-word report name such as Truck Counts be
            // typed as separate words.
            string name = string.Join(" ", args);

            // "invoice" is matched case-sensitively and only with exactly one more argument. Any
            // other form falls through to the report lookup, which lists the names.
            if (args[0] == "invoice" && args.Count == 2)
            {
                var order = OrderHelper.GetOrderFromOrderNumber(cache, int.Parse(args[1], CultureInfo.InvariantCulture));
                if (order == null)
                    throw new ArgumentException("no order " + args[1] + " in the open upload");
                session.Out.WriteLine("invoice {0} for {1} {2}, layout {3}, total {4:0.00}", order.OrderNumber, order.ToCusNid,
                    cache.MobileDownload.Customer(order.ToCusNid).RecName, pi.GetHandheldInvoiceFormat(order.ToCusNid, order.CompanyNid), order.InvoiceTotal);
                PrintOn(session, Spooler.SpoolFinalizedInvoice(cache, pi, order, cache.GetMobilePayments(order.ToCusNid).ToArray()), "Invoice");
                return;
            }

            // For "pallet tags ITEMNID QTY yyyyMMdd [COPIES]", the words "pallet" and "tags" take
            // args 0 and 1, so the item is args[2], the quantity args[3], the date args[4] and the
            // copies args[5]. With fewer than five words, the input falls through to the report
            // lookup.
            if (name.StartsWith(PalletTags, StringComparison.OrdinalIgnoreCase) && args.Count >= 5)
            {
                var tag = new PalletTag(cache, int.Parse(args[2], CultureInfo.InvariantCulture), DateTime.ParseExact(args[4], "yyyyMMdd", CultureInfo.InvariantCulture),
                    int.Parse(args[3], CultureInfo.InvariantCulture), null);
                // An ItemNid of 0 after construction is treated as an unknown item.
                if (tag.ItemNid == 0)
                    throw new ArgumentException("no item " + args[2]);
                // Copies default to 1. Each request is printed in turn, and a failed one throws,
                // so the later ones are not printed.
                foreach (var request in Spooler.SpoolPalletTags(pi, tag, args.Count > 5 ? int.Parse(args[5], CultureInfo.InvariantCulture) : 1))
                    PrintOn(session, request, PalletTags);
                return;
            }

            if (string.Equals(name, PickList, StringComparison.OrdinalIgnoreCase))
            {
                // Voided orders are left out, and each remaining order is loaded afresh by its
                // number.
                var orders = cache.MobileUpload.Orders.Where(x => !x.IsVoided).Select(x => cache.GetMobileOrder(x.OrderNumber)).ToList();
                if (orders.Count == 0)
                    throw new InvalidOperationException("no orders in the open upload");
                PrintOn(session, Spooler.SpoolThermalPicklists(pi, orders), PickList);
                return;
            }

            // Report names match regardless of case.
            var entry = session.Config.ReportEntries.FirstOrDefault(x => string.Equals(x.ReportName, name, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
                throw new ArgumentException("no report " + name + "; reports: invoice ORDERNO, " + string.Join(", ", session.Config.ReportEntries.Select(x => x.ReportName))
                    + ", " + PickList + ", " + PalletTags + " ITEMNID QTY yyyyMMdd [COPIES]");
            var generator = Spooler.EndOfDayReports.GetPrintRequestGenerator(entry, cache, cache.LoggedInEmpNid);
            if (generator == null)
                throw new InvalidOperationException("nothing to print for " + entry.ReportName);
            var spool = generator.GetGenerator(cache);
            if (spool == null)
                throw new InvalidOperationException(EmployeePasswordManager.GetPasswordPromptCaption(generator.PasswordTypeThatNeedsAuthenticationBeforePrinting.Value));
            PrintOn(session, spool(pi), entry.ReportName);
        }

        /// <summary>
        /// Prints the request on the configured printer; a failed print throws its message. The name is printed
        /// where the request has none.
        /// </summary>
        static void PrintOn(Session session, PrintRequest request, string name)
        {
            // ThrowIfPrintingFailed runs first, so the "printed" line appears only after a
            // successful print.
            var result = request.Print().ThrowIfPrintingFailed();
            session.Out.WriteLine("printed {0} ({1} sections) on printer {2} ({3}) at {4}", result.Filename ?? name,
                request.AllSections.Count(), (int)session.Config.PrinterType, session.Config.PrinterType, session.Config.PrinterCommPort);
        }

        /// <summary>
        /// printer: the configured printer's status. An Alvezo (O'Neil) printer is asked its general status and
        /// battery condition, on PrinterCommPort or, where that names a Bluetooth device (AA:BB:CC:DD:EE:FF), over
        /// Bluetooth; a Zebra printer its CPCL status byte and its languages setting.
        /// </summary>
        static void PrinterStatus(Session session, List<string> args)
        {
            var config = session.Config;
            session.Out.WriteLine("printer {0} ({1}) at {2}", (int)config.PrinterType, config.PrinterType, config.PrinterCommPort);
            // An empty port is refused before any connection is attempted.
            if (string.IsNullOrEmpty(config.PrinterCommPort))
                throw new InvalidOperationException("no PrinterCommPort set");
            // The Alvezo check comes first. PrinterCE and Brother types are refused, and every
            // other type is queried as a Zebra.
            if (config.PrinterIsAlvezoPrinter)
                AlvezoStatus(session, config);
            else if (config.PrinterUsesPrinterCE || config.PrinterType == ePrinterType.Brother)
                throw new InvalidOperationException("no status query for printer type " + config.PrinterType);
            else
                ZebraStatus(session, config);
        }

        static void AlvezoStatus(Session session, Config config)
        {
            string port = config.PrinterCommPort;
            // Exactly six colon-separated parts, as in AA:BB:CC:DD:EE:FF, mean a Bluetooth
            // address. Anything else opens serially at 8 data bits, no parity, one stop bit and no
            // handshake, with colons removed, so "COM1:" becomes "COM1".
            ConnectionBase connection = port.Split(':').Length == 6
                ? (ConnectionBase)Connection_Bluetooth32Feet.CreateClient(port)
                : Connection_Serial.CreateClient(port.Replace(":", ""), config.CommPortSpeed, Parity.None, 8, StopBits.One, Handshake.None);
            // The finally block closes the connection even when Open failed or a query threw.
            try
            {
                if (!connection.Open())
                    throw new IOException("cannot open " + port);
                var status = new GeneralStatus();
                status.Update(connection, 3000);
                if (!status.Valid)
                    throw new IOException("no answer to " + status.QueryDescription);
                // The battery is queried before the status lines are written, but its validity is
                // checked only after them, so the status lines still print when the battery query
                // gets no answer.
                var battery = new BatteryCondition();
                battery.Update(connection, 3000);
                var outp = session.Out;
                outp.WriteLine("status {0}, error {1}", status.PrinterStatus, status.ErrorStatus);
                outp.WriteLine("paper present {0}, paper jam {1}, head lever down {2}", status.PaperPresent, status.PaperJam, status.HeadLeverDown);
                outp.WriteLine("battery {0}, remaining RAM {1}", status.BatteryTempandVoltageStatus, status.RemainingRAM);
                if (!battery.Valid)
                    throw new IOException("no answer to " + battery.QueryDescription);
                // The invariant culture keeps a decimal point in the voltage and temperature on
                // any locale.
                outp.WriteLine("power source {0}, charger connected {1}, battery {2} V at {3} C", battery.PowerSource, battery.ChargerConnected,
                    battery.VoltageBatterySingle.ToString(CultureInfo.InvariantCulture), battery.BatteryTemperature.ToString(CultureInfo.InvariantCulture));
            }
            finally
            {
                connection.Close();
            }
        }

        static void ZebraStatus(Session session, Config config)
        {
            // The Zebra path always connects in Bluetooth mode and passes PrinterCommPort as the
            // Bluetooth port.
            var comm = new Comm(new CommConfig { CommunicationMode = (int)CommConfig.ConnectionMode.Bluetooth, BtPort = config.PrinterCommPort });
            // Connect runs before the try, so a failed connect throws without reaching comm.Close.
            if (!comm.Connect())
                throw new IOException("cannot open " + config.PrinterCommPort);
            try
            {
                var printer = new CpclPrinterStatusAndConfiguration(comm);
                if (!printer.UpdateStatus())
                    throw new IOException("no status byte from the printer");
                var status = printer.Status;
                session.Out.WriteLine("ready {0}, paper {1}, latch closed {2}, battery OK {3}", status.IsReady, status.HasPaper, status.LatchClosed, status.BatteryOK);
                string languages = null;
                if (!printer.Get("device.languages", ref languages))
                    throw new IOException("no answer to getvar device.languages");
                session.Out.WriteLine("device.languages {0}", languages);
            }
            finally
            {
                comm.Close();
            }
        }
    }
}
