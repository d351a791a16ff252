/*
 * Builds a thermal invoice on a print report, and declares the section kinds of the payments
 * recap. Generate first picks the price format, then spools the shared invoice header lines, then
 * calls Header, Body and Footer in that order. Header fills one four-column section with account,
 * delivery, address and customer details. Body splits the order's item ids into three lists and
 * passes them on to PrintBodySections. Footer also gets the payment list.
 */
namespace MobilePrinting
{
    using MobileDatabase;

    public static partial class Spooler
    {
        private static partial class ThermalPaymentsRecap
        {
            private partial class PaymentOrDelivery
            {
                public enum eReportSection
                {
                    /// <summary>
                    /// None is the first member, so it is the default value of an unset
                    /// eReportSection.
                    /// </summary>
                    None,
                    MissingOverShort,
                    EFTPayment,
                    CashPayment,
                    CheckPayment,
                    CreditCardPayment,
                    OtherPayment,
                    Charge                    
                }
            }
        }
        
        private partial class ThermalInvoiceTwoLineUPCByPack
        {
            /// <summary>
            /// Price format picked by each Generate call before Header, Body and Footer run.
            /// </summary>
            private string formatString;

            internal ThermalInvoiceTwoLineUPCByPack()
            {
            }

            public void Generate(PrintReport report, PrintInfo pi, sollevik.PricingLogic.Order o, System.Collections.Generic.List<MobilePayment> p)
            {
                // Only exactly 2 decimals picks Prc9Format; any other count, such as 0 or 3, picks
                // Prc11Format.
                this.formatString = (pi.NumberOfDecimalsInLineItemPrices == 2) ? Prc9Format : Prc11Format;
                Spooler.SpoolInvoiceHeaderLines(pi, report, o.CompanyNid, null);
                this.Header(pi, o, report);
                this.Body(pi, o, report);
                this.Footer(pi, o, p, report);
            }
            
            private void Header(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report)
            {
                // An unset delivered date (MinValue) falls back to the current time, so the header
                // still shows a delivery time.
                var deliveredDate = (o.DeliveredDate == System.DateTime.MinValue) ? System.DateTime.Now : o.DeliveredDate;
                var customerPhoneNumber = pi.GetCusPhoneNumber(o.ToCusNid);

                // Two-digit month, day and year, then 12-hour time with the AM/PM marker and no
                // space before it.
                var deliveryTime = string.Format("{0:MM/dd/yy hh:mmtt}", deliveredDate);

                var city = string.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);

                // An empty license number prints as "Not on file".
                var licenseNum = (pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0) ? pi.GetCusLiquorLicenseNumber(o.ToCusNid) : "Not on file";
                var syrupID = pi.GetCusSyrupTaxID(o.ToCusNid);
                var storeNum = string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)) ? "Not on file" : pi.GetCusStoreNum(o.ToCusNid);                

                // Each row below fills the four columns in order: left text, label, colon, value.
                var section = report.AddSection("L1", "L42", "L53", "L55");

                section.Add();

                section.Add("Account: " + o.ToCusRecKey, "Delivered", ":", deliveryTime);
                section.Add(string.Empty, "Invoice", ":", o.OrderNumber.ToString());
                
                if (pi.GetCusBuysAlcohol(o.ToCusNid))
                {
                    if (o.ShipAdr1 != o.ToCusRecName)
                    {
                        section.Add(o.ToCusRecName, "License", ":", licenseNum);
                        section.Add(o.ShipAdr1, "PO", ":", o.PoNumber); 
                    }
                    else
                    {
                        section.Add(string.Empty, "License", ":", licenseNum);
                        section.Add(o.ShipAdr1, "PO number", ":", o.PoNumber); 
                    }
                }
                else
                {
                    if (o.ShipAdr1 != o.ToCusRecName)
                    {
                        section.Add(o.ToCusRecName, "", "", "");
                        section.Add(o.ShipAdr1, "PO", ":", o.PoNumber); 
                    }
                    else
                    {
                        section.Add(string.Empty, "", "", "");
                        section.Add(o.ShipAdr1, "PO number", ":", o.PoNumber); 
                    }
                }

                section.Add(o.ShipAdr2, "Truck", ":", o.TrkRecName); 
                section.Add(city, "Store", ":", storeNum);
                section.Add(string.Empty, "Terms", ":", o.PaymentTermsRecName); 
                
                section.Add(string.Empty, "Driver", ":", o.DrvEmpRecName);
                section.Add("Ph: " + customerPhoneNumber, "Sold by", ":", o.SlsEmpRecName);
                
                // The Syrup ID row appears only with the plugin installed, and an empty ID prints
                // "Not on file".
                if (pi.IsSyrupTaxPluginInstalled)
                {                    
                    section.Add(string.Empty, "Syrup ID", ":", string.IsNullOrEmpty(syrupID) ? "Not on file" : syrupID);
                }

                // Permits are added into the same section, after all the detail rows.
                Spooler.PrintPermitsOnFile(pi, o.ToCusNid, report, section);                                
            }

            private void Body(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report)
            {
                System.Collections.Generic.List<int> compAndStdNotReturnedNids;
                System.Collections.Generic.List<int> noChargeNotReturnedNids;
                System.Collections.Generic.List<int> returnedNids;
                // The three lists are filled here and passed unchanged to PrintBodySections.
                Spooler.SplitDelFreeReturns(pi, o, out compAndStdNotReturnedNids, out noChargeNotReturnedNids, out returnedNids);
                this.PrintBodySections(pi, o, report, compAndStdNotReturnedNids, noChargeNotReturnedNids, returnedNids);
            }
        }
    }
}
