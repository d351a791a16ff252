/*
 * Prints the truck's pallets grouped by trailer bay. Generate indexes every downloaded and
 * uploaded order by order number, loads all pallet lines, and prints the handheld header and a
 * count of distinct pallets. It then groups lines by bay, sorts the bays with PalletBayInfo, and
 * groups each bay's lines by pallet id. Each pallet gets its id and order numbers, a ship-to line
 * when all its orders go to one customer, and case, keg and misc quantity totals.
 */
using System;
using System.Drawing.Printing;
using System.Linq;

using sollevik;

using MobileDatabase;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        class ThermalPalletsByBay
        {
            public PrintRequest Generate(
                MobileDatabase.MobileCache mobileCache, PrintInfo pi)
            {
                ///////////////
                // setup report

                var handheldTruckNid = mobileCache.MobileDownload.HandheldRecord.TrkNid;

                var report = new PrintReport(PrintReportType.PalletsByBay);
                // header
                var orders = mobileCache.GetAllDownloadedAndUploadedOrders()
                    .ToDictionary(x => x.OrderNumber);

                var pallets = MobileDatabase.PalletLineInfo.GetPalletLineInfo(mobileCache).ToArray();
                    
                Spooler.SpoolHandheldHeaderLines(pi, report);

                // total pallets
                var top = report.AddSection(
                    new[] { "L4", "L11", "L32", "L35" }); // Widths

                top.Add();
                top.Add("Truck: ",
                    pi.GetTruckRecName(handheldTruckNid),
                    pallets.Select(x => x.PalletID).Distinct().Count() + " total pallets");
                top.Add();

                // Bays are ordered by SortPalletBayInfos rather than in the order GroupBy first
                // meets them.
                var pallets_by_bay = pallets.GroupBy(x => x.TrailerLocation)
                    .Select(x => new PalletBayInfo { BayName = x.Key, PalletLinesInThisBay = x.ToList() });
                var sorted_pallets_by_bay = PalletBayInfo.SortPalletBayInfos(pallets_by_bay);

                var section = report.AddSection(
                    new[] { "L4", "L11", "L15", "L21", "L24", "L30" }); // Widths

                section.Add();

                foreach (var pallets_by_pallet in sorted_pallets_by_bay)
                {
                    // pallets by bay
                    var pallets_this_bay = pallets_by_pallet.PalletLinesInThisBay.GroupBy(x => x.PalletID);
                    var pallet_count_this_bay = pallets_this_bay.Count();

                    section.Add("");
                    // A bay named exactly "Unknown bay" prints as is and others get a "Bay "
                    // prefix; the pallet count shows only for two or more pallets.
                    section.Add(
                        pallets_by_pallet.BayName == "Unknown bay" ? pallets_by_pallet.BayName.ToString() : "Bay " + pallets_by_pallet.BayName,
                        string.Empty,
                        string.Empty,
                        pallet_count_this_bay > 1 ? pallet_count_this_bay + " pallets" : string.Empty);

                    foreach (var pallets_this_bay_by_pallet in pallets_this_bay)
                    {
                        section.Add(pallets_this_bay_by_pallet.Key);

                        int casesOnPallet = 0, kegsOnPallet = 0, miscOnPallet = 0;

                        // Handle ShipTo name, if we can
                        string storeName = String.Empty;
                        int? shipTo = null;

                        // Every line's order number must be in the orders lookup, or the indexer
                        // throws. Lines from orders 101 and 102 that both ship to customer 5 give
                        // one distinct customer, so shipTo is 5; if they went to different
                        // customers, shipTo stays null and no store name is printed.
                        var distinctOrders = pallets_this_bay_by_pallet.Select(x => orders[x.OrderNumber].ToCusNid).Distinct();
                        if (1 == distinctOrders.Count())
                        {
                            shipTo = orders[pallets_this_bay_by_pallet.First().OrderNumber].ToCusNid;
                    
                            // name, city & state
                            storeName = shipTo.HasValue ? String.Format("{0} (#{1})",
                                pi.GetCusRecName(shipTo.Value), pi.GetCusRecKey(shipTo.Value)) : "";
                        }
                        
                        var shipStore = shipTo.HasValue ? pi.GetCusShipCity(shipTo.Value) : "";
                        var shipState = shipTo.HasValue ? pi.GetCusShipState(shipTo.Value) : "";

                        var cityState = shipTo.HasValue ? storeName + ", " + shipStore + ", " + shipState : storeName;
                        var orderNumbers = pallets_this_bay_by_pallet.Select(x => x.OrderNumber.ToString()).Distinct().ToArray();
                        
                        var orderNumber1 = "";
                        var orderNumber2 = "";
                        var orderNumber3 = "";

                        // The joined list is handed to SplitRecName with 45 to fill up to three
                        // pieces; pallets without a single ship-to print "Order: n/a" instead of
                        // their numbers.
                        if (shipTo.HasValue)
                        {
                            Spooler.SplitRecName("Order: " 
                                + String.Join(", ", orderNumbers), 45,
                                out orderNumber1, out orderNumber2, out orderNumber3);
                        }
                        else 
                        {
                            orderNumber1 = "Order: n/a";
                        }

                        section.Add(orderNumber1);


                        // Continuation pieces print in the second column, and only when they are
                        // not blank.
                        if (!String.IsNullOrEmpty(orderNumber2.Trim()))
                        {
                            section.Add("", orderNumber2);
                        }

                        if (!String.IsNullOrEmpty(orderNumber3.Trim()))
                        {
                            section.Add("", orderNumber3);
                        }

                        if (shipTo.HasValue)
                        {
                            section.Add(cityState);
                        }

                        // Each line counts once: an item that ItemIsCase accepts counts as a case
                        // even if it would also pass ItemIsKeg, and anything neither accepts is
                        // misc.
                        foreach (var palletLineInfo in pallets_this_bay_by_pallet)
                        {
                            if (pi.ItemIsCase(palletLineInfo.ItemNid))
                            {
                                casesOnPallet += palletLineInfo.Qty;
                            }
                            else
                            {
                                if (pi.ItemIsKeg(palletLineInfo.ItemNid))
                                {
                                    kegsOnPallet += palletLineInfo.Qty;
                                }
                                else
                                {
                                    miscOnPallet += palletLineInfo.Qty;
                                }
                            }
                        }

                        section.Add("Cases", casesOnPallet.ToString(), "Kegs ", kegsOnPallet.ToString(), "Misc ", miscOnPallet.ToString());
                    }
                }

                return new PrintRequest(pi, report);
            }
        }
    }
}
