/*
 * Builds a thermal-printer invoice for one order. It prints shared invoice header lines, then a
 * header section with ship-to, account, license and delivery details. Next comes a body of order
 * lines split into delivered, free and returned groups, and last a footer that also receives the
 * payments. Generate sets the wineItemPrices field, and its HasPrices flag decides whether the
 * body is printed with an extra BTL column. Header reads customer details through PrintInfo
 * lookups keyed by the order's ToCusNid.
 */
namespace MobilePrinting
{
    using System;
    using System.Collections.Generic;
    using sollevik.PricingLogic;
    using MobileDatabase;

    public static partial class Spooler
    {
        private partial class ThermalInvoiceSingleLineNoItemNoUpcNet
        {
            //---------------------------------------------------------------------------
            #region Private members
            WineItemPrices wineItemPrices;
            #endregion

            //---------------------------------------------------------------------------
            #region Public methods
            public void Generate(PrintReport report, PrintInfo pi, Order o, List<MobilePayment> p)
            {
                // Kept in a field rather than passed along, so it must be set here before Body
                // runs.
                this.wineItemPrices = pi.GetWineItemPricesForBTLColumn(o);
                bool bShowBTLcolumn = this.wineItemPrices.HasPrices;

                // Sections are appended to the report in printed order, so this call sequence is
                // the top-to-bottom layout of the invoice.
                SpoolInvoiceHeaderLines(pi, report, o.CompanyNid);
                this.Header(pi, o, report);
                this.Body(pi, o, report, bShowBTLcolumn);
                this.Footer(pi, o, p, report);
            }
            #endregion

            //---------------------------------------------------------------------------
            #region Private methods
            private void Header(PrintInfo pi, Order o, PrintReport report)
            {
                // An order with no delivery date yet (DateTime.MinValue) is stamped with the
                // current time at printing.
                DateTime delDate = (o.DeliveredDate == DateTime.MinValue) ? DateTime.Now : o.DeliveredDate;
                string phone = pi.GetCusPhoneNumber(o.ToCusNid);
                string sDelDate = string.Format("{0:MM/dd/yy hh:mmtt}", delDate);
                string ShipToAreaCode = string.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
                // An empty license number prints "Not on file", and the next line then shows "N/A"
                // instead of looking up an expiration date.
                string licenseNum = (pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0) ? pi.GetCusLiquorLicenseNumber(o.ToCusNid) : "Not on file";
                string licenseExpDate = (pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0) ? string.Format("{0:MM/dd/yy}", pi.GetCusLiquorLicenseExpirationDate(o.ToCusNid)) : "N/A";
                // A zero id means no linked record, so the stored name is not used.
                string slsEmpRecName = (o.SlsEmpNid == 0) ? "Not on file" : o.SlsEmpRecName;
                string paymentTermsRecName = (o.PaymentTermsNid == 0) ? "Not on file" : o.PaymentTermsRecName;
                string storeNum = (string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid))) ? "Not on file" : pi.GetCusStoreNum(o.ToCusNid);


                // Four columns per row; rows built with Add fill them left to right.
                var section = report.AddSection("L1", "L12", "R57", "L58");
                section.Add();
                // The customer name gets its own row only when it differs from the first ship
                // address line, so the same text is never printed twice.
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    section.Add(o.ToCusRecName, string.Empty, string.Empty);
                    section.Add(o.ShipAdr1, string.Empty, "Phone", phone);
                }
                else
                {
                    section.Add(o.ShipAdr1, string.Empty, "Phone", phone);
                }
                section.Add(o.ShipAdr2, string.Empty, "Account", o.ToCusRecKey);
                section.Add(ShipToAreaCode, string.Empty, "Store", storeNum);
                section.Add(string.Empty, string.Empty, "Terms", paymentTermsRecName);
                section.Add();
                section.Add("Sold by", slsEmpRecName, "Invoice", o.OrderNumber.ToString());
                section.Add("Driver", o.DrvEmpRecName, "PO", o.PoNumber);
                section.Add("Truck", o.TrkRecName, "License", licenseNum);
                section.Add("Delivered", sDelDate, "Expires", licenseExpDate);
                // Permit rows are appended to this same section, directly below the license and
                // delivery rows.
                PrintPermitsOnFile(pi, o.ToCusNid, report, section);
            }

            private void Body(PrintInfo pi, Order o, PrintReport report, bool bShowBTLcolumn)
            {
                List<int> delItems, freeItems, returnItems;
                // The three lists are filled by the call and handed unchanged to either body
                // layout.
                SplitDelFreeReturns(pi, o, out delItems, out freeItems, out returnItems);

                if (bShowBTLcolumn == true)
                    this.PrintBodySectionsWithBTL(pi, o, report, delItems, freeItems, returnItems);
                else
                    this.PrintBodySections(pi, o, report, delItems, freeItems, returnItems);
            }
            #endregion
        }
    }
}
