using System;
using sollevik.VendLib;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        /// <summary>
        /// The parts of the customer's copy of a vend ticket (SpoolCustomerVendInvoices), laid out as the vend invoice
        /// (ThermalVendInvoice) lays out the same information.
        /// </summary>
        private static class Common
        {
            internal static string GetFormattedDateTime(DateTime dateTime)
            {
                return string.Format("{0:MM/dd/yy hh:mmtt}", dateTime);
            }

            /// <summary>
            /// The data centred in width characters, the rest filled with dashes: "ABC" in 7 gives "--ABC--".
            /// </summary>
            internal static string GetFormattedWidthDataWithExtender(string data, int width)
            {
                return data.PadLeft(data.Length + Math.Max(0, (width - data.Length) / 2), '-').PadRight(width, '-');
            }

            internal static void AppendVendTicketGeneralInformation(PrintReport report, PrintInfo pi, VendTicket ticket)
            {
                new ThermalVendInvoice().AddCompanyHeader(pi, report, ticket);
            }

            internal static void AppendVendTicketCustomerInformation(PrintReport report, PrintInfo pi, VendTicket ticket)
            {
                new ThermalVendInvoice().AddCustomerHeader(pi, report, ticket);
            }

            internal static void AppendVendTicketEquipmentInformation(PrintReport report, PrintInfo pi, VendTicket ticket)
            {
                new ThermalVendInvoice().AddVendMachineDetails(pi, report, ticket);
            }

            internal static void AppendVendTicketServiceInformation(PrintReport report, TruckMaterials materials, VendTicket ticket)
            {
                var invoice = new ThermalVendInvoice();
                invoice.AddDetailLines(materials.PrintInfo, report, ticket);
                invoice.AddTotals(materials.PrintInfo, report, ticket);
            }

            /// <summary>
            /// A line for the customer to sign the copy on; the ticket holds no signature of its own.
            /// </summary>
            internal static void AppendVendTicketSignatureInformation(PrintReport report, VendTicket ticket)
            {
                PrintReport.SectionLines lines = report.AddSection("L1");
                lines.AddBlankLines(2);
                lines.Add("Received by: ________________________________");
            }

            internal static void AppendVendTicketFooterInformation(PrintReport report, PrintInfo pi, VendTicket ticket)
            {
                SpoolInvoiceFooterAds(pi, report);
            }
        }
    }
}
