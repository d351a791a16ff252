/*
 * Lays out a replenishment order as a report and returns it as a print request without sending it
 * anywhere. The first section is the header: route and print time, driver, warehouse, the PO or
 * ticket number with delivery date, and total cases. The second, four-column section lists the
 * items grouped by brand, each group closing with a total row and a rule line.
 */
using System.Linq;
using MobileDatabase;
using sollevik.PricingLogic;

namespace MobilePrinting
{
    public class ThermalReplenishmentOrderRecap
    {
        public static PrintRequest Generate(IDatabaseCache cache, PrintInfo pi, ReplenishmentOrder o)
        {
            var report = new PrintReport(PrintReportType.PickList);

            var packSection = report.AddSection(new[] { "L1", "R75" });

            // Empty rows put blank lines above the header.
            packSection.Add(new string[] { });
            packSection.Add(new string[] { });
            // Second column is the local time when the report is generated.
            packSection.Add(new[] { "Route: " + pi.GetTruckRecName(o.TrkNid), System.DateTime.Now.ToString("MM/dd/yy hh:mmtt") });

            packSection.Add(new[] { "Driver: " + pi.CurrentEmployeeRecName });
            packSection.Add(new[] { "Warehouse:" + cache.GetWhseRecName(o.WhseNid) });
            packSection.Add(new[] { "__________________________________________________________________" });
            packSection.Add(new string[] { });


            var deliveryDate = "Delivery Date: " + o.DeliveryDate.ToShortDateString();

            // Only a null PONumber falls back to the ticket number, so an empty PO string still
            // prints the PO label.
            if (o.PONumber != null)
            {
                packSection.Add(new string[] { "PO Number: " + o.PONumber, deliveryDate });
            }
            else
            {
                packSection.Add(new string[] { "Ticket Number: " + o.TicketNumber, deliveryDate });
            }

            // Adds up every quantity in the order, so an empty order prints 0.
            packSection.Add(new string[] { "Total Cases Ordered: " + o.OrderQuantities.Sum(x => x.Value) });
            packSection.Add(new[] { "__________________________________________________________________" });

            var infoSection = report.AddSection(new[] { "L1", "L10", "L20", "L30" });
            infoSection.Add(new string[] { });

            // Keys are item nids and values are quantities; names are looked up once here so the
            // sorting and grouping below can reuse them.
            var orders = o.OrderQuantities.Select(x => new { BrandName = pi.GetItemBrandName(x.Key), ItemName = pi.GetItemRecName(x.Key), ItemNid = x.Key, Qty = x.Value }).ToArray();            

            // GroupBy keeps the sorted order, so brands come out alphabetically and items are
            // alphabetical within each brand.
            foreach (var grp in orders.OrderBy(x => x.BrandName).ThenBy(x => x.ItemName).GroupBy(x => x.BrandName))
            {
                var brand = grp.Key;

                infoSection.Add(new[] { brand });
                infoSection.Add(new string[] { });

                foreach (var o2 in grp)
                {
                    // Columns are quantity, pack name, item key and item name.
                    infoSection.Add(new string[] { o2.Qty.ToString(), pi.GetItemPackName(o2.ItemNid), pi.GetItemRecKey(o2.ItemNid), o2.ItemName });
                }

                // Brand footer puts the group sum under quantity and TOTAL under pack name; items
                // of 3 and 5 give 8.
                infoSection.Add(new[] { grp.Sum(x => x.Qty).ToString(), "TOTAL", string.Empty, brand });

                infoSection.Add(new[] { "__________________________________________________________________" });
                infoSection.Add(new string[] { });
            }

            return new PrintRequest(pi, report);
        }
    }
}
