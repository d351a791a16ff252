using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase;

namespace MobilePrinting
{
    /// <summary>
    /// A laid out report on its way to the printer, with what the printers add to it: the order and the truck
    /// paperwork whose signatures and disclaimers print after the report.
    /// </summary>
    public class PrintRequest
    {
        /// <summary>
        /// The requests a merged request prints, in order; null for a plain request.
        /// </summary>
        private readonly List<PrintRequest> _mergedRequests;
        private List<PrintReport.Section> _automaticSections = new List<PrintReport.Section>();

        public PrintRequest(PrintInfo pi, PrintReport report, string reportName = null)
        {
            PrintInfo = pi;
            Report = report;
            ReportName = reportName;
        }

        public PrintInfo PrintInfo { get; private set; }
        public PrintReport Report { get; private set; }
        public string ReportName { get; set; }

        public Order Order { get; set; }
        public bool PrintSignatureOnOrder { get; set; }
        public SignatureVector[] TruckInventoryCheckerSignature { get; set; }
        public SignatureVector[] TruckInventoryDriverSignature { get; set; }
        public MobileDatabase.Upload.TruckInspection TruckInspection { get; set; }
        public bool PrintTruckInspectionSignature { get; set; }
        public PrintConfigCF.Orientation Rotation { get; set; }

        /// <summary>
        /// The report's sections followed by those MakeAutomaticSections made; a merged request gives those of each
        /// request it holds, in turn.
        /// </summary>
        public IEnumerable<PrintReport.Section> AllSections
        {
            get
            {
                if (_mergedRequests != null)
                    return _mergedRequests.SelectMany(x => x.AllSections);
                return Report.MySections.Concat(_automaticSections);
            }
        }

        /// <summary>
        /// One request printing the given ones one after the other; each keeps its own order, signatures and
        /// disclaimers. The name is the first request's.
        /// </summary>
        public static PrintRequest Merge(IEnumerable<PrintRequest> requests, PrintInfo pi)
        {
            List<PrintRequest> list = requests.ToList();
            PrintReport report = new PrintReport(PrintReportType.MergedPrintReports);
            foreach (PrintRequest request in list)
                report.MySections.AddRange(request.Report.MySections);
            return new PrintRequest(pi, report, list.Select(x => x.ReportName).FirstOrDefault(), list);
        }

        private PrintRequest(PrintInfo pi, PrintReport report, string reportName, List<PrintRequest> mergedRequests)
            : this(pi, report, reportName)
        {
            _mergedRequests = mergedRequests;
        }

        /// <summary>
        /// Makes the sections printed after the report by the printers that don't draw them themselves (all but
        /// PrinterCE): the customer's signature, the driver's or truck inspection signature, each an "AUTOGRAF" image
        /// as many rows high as its dots take at this line height, and the Peerless disclaimer. Calling it again
        /// makes them anew.
        /// </summary>
        public void MakeAutomaticSections(int lineHeight)
        {
            if (_mergedRequests != null)
            {
                foreach (PrintRequest request in _mergedRequests)
                    request.MakeAutomaticSections(lineHeight);
                return;
            }

            _automaticSections = new List<PrintReport.Section>();
            AddSignatureSection(PrCEPrinter.GetCustomerSignature(this), lineHeight);
            AddSignatureSection(PrCEPrinter.GetDriverOrTruckInspectionSignature(this), lineHeight);

            string[] disclaimer = PrCEPrinter.GetPeerlessDisclaimer(PrintInfo, this);
            if (disclaimer.Length > 0)
            {
                PrintReport.Section section = Report.CreateSectionButDontAddIt("L1");
                section.Lines.Add();
                foreach (string line in disclaimer)
                    section.Lines.Add(line);
                _automaticSections.Add(section);
            }
        }

        private void AddSignatureSection(SignatureVector[] signature, int lineHeight)
        {
            if (signature == null || signature.Length == 0)
                return;

            SignatureVector.RasterizedSignature image = SignatureVector.GetSignatureBytes(signature);
            byte[] dots = image.GetRows().SelectMany(x => x).ToArray();
            PrintReport.Section section = Report.CreateSectionButDontAddIt("L1");
            section.Lines.AddIcon(0, (image.Height + lineHeight - 1) / lineHeight, 1, 80, dots, null, "AUTOGRAF", image.Stride, image.Height);
            _automaticSections.Add(section);
        }

        /// <summary>
        /// The ZPL command builder, or the Brother or O'Neil (Alvezo) one when that is the configured printer.
        /// </summary>
        public CommandBuilderBase GetCommandBuilder()
        {
            if (PrintInfo.PrinterIsAlvezoPrinter)
                return new CommandBuilderForAlvezo(this);
            if (PrintInfo.PrinterType == ePrinterType.Brother)
                return new CommandBuilderForBrother(this);
            return new CommandBuilderForZebra(this);
        }

        /// <summary>
        /// Prints on the configured printer: PrinterCE's printers through PrinterCE, the ZPL, Brother and O'Neil
        /// printers on the serial port, any other through the Zebra CPCL library.
        /// </summary>
        public PrintResult Print()
        {
            Config config = PrintInfo.Config;
            if (config.PrinterUsesPrinterCE)
                return PrCEPrinter.Print(this);
            if (config.PrinterIsZebraPrinter || config.PrinterIsAlvezoPrinter || config.PrinterType == ePrinterType.Brother)
                return ZebraPrinter.Print(this, () => { });
            return ZebraLibPrinter.Print(PrintInfo, this, () => { });
        }
    }
}
