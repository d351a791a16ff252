/*
 * Builds the printed invoice for one order by adding sections to a PrintReport in a fixed order:
 * an optional top header, the shared invoice header lines, the customer and delivery block, the
 * item body, then the footer. Header fetches customer details through PrintInfo lookups keyed by
 * the order's customer and fills any gaps with placeholder text. Body only splits the order's
 * lines into groups and passes them to a shared section printer.
 */
using System;
using System.Collections.Generic;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoicePeerlessFormat
        {
            internal ThermalInvoicePeerlessFormat()
            {
            }

            public void Generate(PrintReport report, PrintInfo pi, sollevik.PricingLogic.Order o, 
                List<MobileDatabase.MobilePayment> p)
            {
                // Review invoices leave out the top header, and every later step runs in both
                // cases; the order of these calls is the order in which the sections appear on
                // paper.
                if (!pi.IsReviewInvoice)
                {
                    SuperHeader(pi, o, report);
                }
                SpoolInvoiceHeaderLines(pi, report, o.CompanyNid);
                Header(pi, o, report, false);
                Body(pi, o, report);
                Footer(pi, o, p, report);
            }

            private void Header(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report, bool superHeader)
            {
                // An order that was never marked delivered carries DateTime.MinValue, so the print
                // time is used instead; the format below prints it with a 12-hour clock and an
                // AM/PM suffix.
                DateTime who = o.DeliveredDate == DateTime.MinValue ? DateTime.Now : o.DeliveredDate;
                int nid = pi.GetCustomerSlsEmpNid(o.ToCusNid);
                string phone = pi.GetCusPhoneNumber(o.ToCusNid);
                string when = string.Format("{0:MM/dd/yy hh:mmtt}", who);
                string city = string.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
                // The expiration date is printed only when a license number exists, and shows N/A
                // otherwise, so a date never sits beside "Not on file".
                string licNo = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? pi.GetCusLiquorLicenseNumber(o.ToCusNid) : "Not on file";
                string expDt = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? string.Format("{0:MM/dd/yy}", pi.GetCusLiquorLicenseExpirationDate(o.ToCusNid)) : "N/A";
                string sls = nid == 0 ? "Not on file" : pi.GetEmpRecName(nid);
                string terms = o.PaymentTermsNid == 0 ? "Not on file" : o.PaymentTermsRecName;
                string stNm = string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)) ? "Not on file" : pi.GetCusStoreNum(o.ToCusNid);

                PrintReport.SectionLines w = report.AddSection(new string[] { "L1", "L12", "R57", "L58" });
                w.Add();
                // When the first ship address line already equals the customer name, the name is
                // printed once rather than twice; either way the phone number shares the first
                // address line.
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    w.Add(o.ToCusRecName, string.Empty, string.Empty);
                    w.Add(o.ShipAdr1, string.Empty, "Phone", phone);
                }
                else
                {
                    w.Add(o.ShipAdr1, string.Empty, "Phone", phone);
                }
                w.Add(o.ShipAdr2, string.Empty, "Account", o.ToCusRecKey);
                w.Add(city, string.Empty, "Store", stNm);
                w.Add(string.Empty, string.Empty, "Terms", terms);
                w.Add();

                w.Add("Salesman", sls, "Invoice", o.OrderNumber.ToString());
                w.Add("Driver", o.DrvEmpRecName, "PO", o.PoNumber);
                w.Add("Truck", o.TrkRecName, "License", licNo);
                w.Add("Delivered", when, "Expires", expDt);

                // Permits are added to the same four-column section, so they line up under the
                // license rows.
                PrintPermitsOnFile(pi, o.ToCusNid, report, w);
            }

            private void Body(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report)
            {
                List<int> nids, freeNids, returnNids;
                // Sorts the order's lines into delivered, free and returned id lists, which
                // PrintBodySections prints as separate groups.
                SplitDelFreeReturns(pi, o, out nids, out freeNids, out returnNids);

                PrintBodySections(pi, o, report, nids, freeNids, returnNids);
            }
        }
    }
}
