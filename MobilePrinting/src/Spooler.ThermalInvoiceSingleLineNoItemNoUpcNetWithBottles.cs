/*
 * Builds the header and body sections of a thermal invoice on a PrintReport. Header looks up
 * customer phone, store, license and expiry through PrintInfo by the order's customer NID, with
 * fallback text for missing values. It then adds rows of address, account and delivery details to
 * one four-column section, and ends with the customer's permits. Body splits the order's items
 * into three lists and passes them to the shared section printer.
 */
using System;
using System.Collections.Generic;
using sollevik.PricingLogic;

namespace MobilePrinting
{
    /// <summary>
    /// logic for formatting order invoice differently
    /// it composes the invoice layout which we send
    /// to the printer for the hardcopy output
    /// </summary>
    public static partial class Spooler
    {
        private partial class ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles
        {
            #region Report sections
            /// <summary>
            /// Preset the invoice header elements
            /// </summary>
            private void Header(PrintInfo pi, Order o, PrintReport report)
            {
                // An unset delivered date (DateTime.MinValue) prints as the current time.
                DateTime deliveredDate = o.DeliveredDate == DateTime.MinValue ? DateTime.Now : o.DeliveredDate;
                string cusPhoneNumber = pi.GetCusPhoneNumber(o.ToCusNid);
                string deliveredDateTime = String.Format("{0:MM/dd/yy hh:mmtt}", deliveredDate);
                string shipCityState = String.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
                string cusLicenseNumber = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? pi.GetCusLiquorLicenseNumber(o.ToCusNid) : "Not on file";
                // The expiry date is shown only when a license number exists, so a customer with
                // no number prints "N/A" whatever date is stored.
                string cusLicenseExpiresDate = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? String.Format("{0:MM/dd/yy}", pi.GetCusLiquorLicenseExpirationDate(o.ToCusNid)) : "N/A";
                string repName = o.SlsEmpNid == 0 ? "Not on file" : o.SlsEmpRecName;
                string terms = o.PaymentTermsNid == 0 ? "Not on file" : o.PaymentTermsRecName;
                string cusCentralNumber = string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)) ?
                                            "Not on file" : pi.GetCusStoreNum(o.ToCusNid);
                // Each s.Add below fills these four column specs in order: left label or value,
                // then right label and value.
                PrintReport.SectionLines s = report.AddSection(
                    "L1", "L12", "R57", "L58"
                );

                s.Add();
                // When the first ship line differs from the customer name, the name gets its own
                // row and the phone shifts down a line; otherwise the name isn't printed twice.
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    s.Add(o.ToCusRecName, String.Empty, String.Empty);
                    s.Add(o.ShipAdr1, String.Empty, "Phone", cusPhoneNumber);
                }
                else
                {
                    s.Add(o.ShipAdr1, String.Empty, "Phone", cusPhoneNumber);
                }
                s.Add(o.ShipAdr2, String.Empty, "Account", o.ToCusRecKey);
                s.Add(shipCityState, String.Empty, "Store", cusCentralNumber);
                s.Add(String.Empty, String.Empty, "Terms", terms);
                
                s.Add();
                s.Add("Sold by", repName, "Invoice", o.OrderNumber.ToString());
                s.Add("Driver", o.DrvEmpRecName, "PO", o.PoNumber);
                s.Add("Truck", o.TrkRecName, "License", cusLicenseNumber);
                s.Add("Delivered", deliveredDateTime, "Expires", cusLicenseExpiresDate);
                // Permits are added to the same section, after the license rows.
                PrintPermitsOnFile(pi, o.ToCusNid, report, s);
            }
            /// <summary>
            /// Preset the invoice body elements
            /// </summary>
            private void Body(PrintInfo pi, Order o, PrintReport report)
            {
                List<int> freeItemNIDs;
                List<int> itemNIDs;
                List<int> returnItemNIDs;
                // The three lists are filled here and used only by the next call.
                SplitDelFreeReturns(pi, o, out freeItemNIDs, out itemNIDs, out returnItemNIDs);
                PrintBodySections(pi, o, report, freeItemNIDs, itemNIDs, returnItemNIDs);
            }
            #endregion
        }
    }
}
