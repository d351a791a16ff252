/*
 * Turns mobile-cache and order data into print sections. An end-of-day over/short request maps a
 * report entry's numeric filter and sort codes onto TruckLevels enums and passes a TruckLevels
 * built from the shared MobileCache to one of two spooling routines. A worksheet collection groups
 * truck levels, fetched with the Overage filter, by item category and sums their Exp values. The
 * thermal invoice generator appends sections to one PrintReport in a fixed order. Its body groups
 * order lines into delivered, free and picked-up blocks, and LineWriter lays out each row
 * according to the customer's invoice format and the number of decimals in line item prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase;
using static MobileDatabase.Config;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        public static partial class EndOfDayReports
        {
            /// <summary>
            /// Unknown sort codes go to the by-category report, which ignores the mapped filter and
            /// always uses Returned with Category sort. For example, Filter 2 with Sort 7 prints
            /// returned items by category, not overage. Every other sort goes to the as-displayed
            /// report with both mapped values.
            /// </summary>
            private static PrintRequest PrintOverShortReport(PrintInfo pi, ReportEntry re, bool useSingleLineFormat, MobileCache mobileCache)
            {
                TruckLevels.eFilter filter;

                // Codes 0 to 2 pick a filter; any other value, negatives included, falls through
                // to NotReturned.
                switch (re.Filter)
                {
                    case 0:
                        filter = TruckLevels.eFilter.Transferred;
                        break;
                    case 1:
                        filter = TruckLevels.eFilter.Returned;
                        break;
                    case 2:
                        filter = TruckLevels.eFilter.Overage;
                        break;
                    default:
                        filter = TruckLevels.eFilter.NotReturned;
                        break;
                }

                TruckLevels.eSort sort;

                // Codes 0 to 3 pick a sort; any other value becomes None, which changes which
                // report is printed below.
                switch (re.Sort)
                {
                    case 0:
                        sort = TruckLevels.eSort.Status;
                        break;
                    case 1:
                        sort = TruckLevels.eSort.Category;
                        break;
                    case 2:
                        sort = TruckLevels.eSort.ItemCode;
                        break;
                    case 3:
                        sort = TruckLevels.eSort.ItemRecName;
                        break;
                    default:
                        sort = TruckLevels.eSort.None;
                        break;
                }

                int trkNid = mobileCache.MobileDownload.HandheldRecord.TrkNid;
                // A new TruckLevels is built on each call from the cache and its order calculator
                // cache, so no level data is kept between reports.
                TruckLevels truckLevels = new TruckLevels(
                    mobileCache, mobileCache.OrderCalculatorCache);
                if (sort == TruckLevels.eSort.None) // we would use standard, but that is not supported
                    return SpoolInventoryOverShortByCategory(trkNid, pi, truckLevels, TruckLevels.eFilter.Returned,
                                                  TruckLevels.eSort.Category, useSingleLineFormat);
                else
                    return SpoolInventoryOverShortAsDisplayed(trkNid, pi, truckLevels, filter, sort, useSingleLineFormat);
            }
        }

        /// <summary>
        /// Levels maps each CategoryNid to its truck levels, in the order GetLevels returned them
        /// (sorted by category). CategoryNids is a snapshot of those keys, and TotalTotal is the
        /// sum of Exp over every grouped level.
        /// </summary>
        private class InvWorksheetCollection
        {
            /// <summary>
            /// Starts at the default CaseQty value and grows through CaseQty's + operator, once per
            /// level with a non-zero ItemNid.
            /// </summary>
            public CaseQty TotalTotal { get; set; }
            public int[] CategoryNids { get; set; }
            public Dictionary<int, List<TruckLevels.Level>> Levels { get; set; }

            /// <summary>
            /// Each non-zero ItemNid is looked up with ItemRecord, and the record's CategoryNid is
            /// read, so the lookup must yield a record for every such level.
            /// </summary>
            internal InvWorksheetCollection(MobileCache mobileCache, PrintInfo pi, TruckCount count)
            {
                Levels = new Dictionary<int, List<TruckLevels.Level>>();

                var categoryPresence = new Dictionary<int, bool>();

                var tl = new TruckLevels(mobileCache, mobileCache.OrderCalculatorCache);
                TruckLevels.Level[] levels = tl.GetLevels(TruckLevels.eFilter.Overage, TruckLevels.eSort.Category);

                foreach (TruckLevels.Level l in levels)
                { 
                    // A level with ItemNid 0 has no item to categorize and is skipped, so it adds
                    // nothing to TotalTotal.
                    if (l.ItemNid == 0) continue;

                    MobileDatabase.Download.ItemRecord item = mobileCache.MobileDownload.ItemRecord(l.ItemNid);

                    // The first level seen for a category creates its list, and later ones append.
                    // For example, levels whose items fall in categories 5, 5 and 9 give Levels
                    // {5: two entries, 9: one entry} and CategoryNids holding 5 and 9.
                    if (!categoryPresence.ContainsKey(item.CategoryNid))
                    {
                        categoryPresence[item.CategoryNid] = true;
                        Levels[item.CategoryNid] = new List<TruckLevels.Level>();
                        Levels[item.CategoryNid].Add(l);
                        TotalTotal += l.Exp;
                    }
                    else
                    {
                        List<TruckLevels.Level> ll;
                        // TryGetValue finds the list here because categoryPresence and Levels gain
                        // a category key in the same branch.
                        Levels.TryGetValue(item.CategoryNid, out ll);
                        TotalTotal += l.Exp;
                        ll.Add(l);
                    }
                }

                // Copied once grouping is done, so the array follows the dictionary's key
                // enumeration order and does not track later changes to Levels.
                CategoryNids = new List<int>(Levels.Keys).ToArray();
            }
        }

        private partial class ThermalInvoiceTwoLineDiscountUPC
        {
            internal ThermalInvoiceTwoLineDiscountUPC()
            {
            }
            /// <summary>
            /// Each call appends to the same report, so this call order is the print order: header
            /// lines, then header, body and footer. The payment list is passed only to the footer.
            /// </summary>
            public void Generate(PrintReport report, PrintInfo pi, Order o, List<MobilePayment> p)
            {
                SpoolInvoiceHeaderLines(pi, report, o.CompanyNid, null);
                SpoolHeader(pi, o, report);
                SpoolBody(pi, o, report);
                SpoolFooter(pi, o, p, report);
            }

            private void SpoolHeader(PrintInfo pi, Order o, PrintReport report)
            {
                // A null or empty store number leaves the cell blank; otherwise it reads like
                // "Store 12". The lookup runs once for the test and again for the text.
                string storeNo = String.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid))
                                     ? String.Empty
                                     : String.Format("Store {0}", pi.GetCusStoreNum(o.ToCusNid));
                string poNo = String.IsNullOrEmpty(o.PoNumber) ? String.Empty : String.Format("PO {0}", o.PoNumber);
                // The three parts are always joined with commas, even when empty. City "Ames",
                // state "IA" and zip "50010" give "Ames, IA, 50010", while three empty parts give
                // ", , ".
                string cityStateZip = String.Format("{0}, {1}, {2}", o.ShipCity, o.ShipState, o.ShipZip);
                // A license cell appears only for customers flagged as buying alcohol.
                string liquorLicenseNumber = pi.GetCusBuysAlcohol(o.ToCusNid)
                                                 ? String.Format("License {0}", pi.GetCusLiquorLicenseNumber(o.ToCusNid))
                                                 : String.Empty;

                string invoice = String.Format("INVOICE {0}", o.OrderNumber);
                string customer = String.Format("CUSTOMER {0}", o.ToCusRecKey);
                // The timestamp is the time of printing from DateTime.Now, on a 12-hour clock with
                // the culture's AM/PM designator, not a date taken from the order.
                string date = String.Format("{0:MM/dd/yy hh:mmtt}", DateTime.Now);
                string soldBy = String.Format("Sold By {0}", o.SlsEmpRecName);
                string deliveredBy = String.Format("Delivered By {0}", o.DrvEmpRecName);
                // A zero PaymentTermsNid blanks the terms text, but the row below is still added
                // with an empty middle cell.
                string paymentTerms = o.PaymentTermsNid != 0
                                          ? String.Format("PAYMENT TERMS: {0}", o.PaymentTermsRecName)
                                          : String.Empty;

                PrintReport.SectionLines section = report.AddSection("L1", "L20", "R80");
                section.Add();
                section.Add(String.Empty,
                            String.Empty,
                            "_____________________________________________________________________");
                section.Add(invoice, customer, date);
                section.Add(String.Empty, paymentTerms, String.Empty);
                section.Add(String.Empty, String.Empty, soldBy);
                section.Add("Deliver To", String.Empty, deliveredBy);
                // The customer name gets its own row only when it differs from the first ship
                // address line, using exact, case-sensitive comparison. Either way, the PO number
                // sits beside ShipAdr1.
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    section.Add(o.ToCusRecName, String.Empty, String.Empty);
                    section.Add(o.ShipAdr1, String.Empty, poNo);
                }
                else
                {
                    section.Add(o.ShipAdr1, String.Empty, poNo);
                }
                section.Add(o.ShipAdr2, String.Empty, storeNo);
                section.Add(cityStateZip, String.Empty, liquorLicenseNumber);

                // Receives the header section itself, so anything it adds lands between the
                // address rows and the vendor ID rows.
                PrintPermitInfo(pi, o.ToCusNid, section);

                // One right-column row per trading partner category, for example "Beer vendor ID:
                // 123".
                TradingPartnerCategoryInfo[] tpInfo = pi.GetTradingPartnerVendorCategoryInfos(o).ToArray();
                foreach (TradingPartnerCategoryInfo t in tpInfo)
                {
                    section.Add(String.Empty, String.Empty, String.Format("{0} vendor ID: {1}",
                                                                    t.CategoryName,
                                                                    t.VendorId));
                }
                section.Add(String.Empty,
                            String.Empty,
                            "____________________________________________________________________");
            }

            /// <summary>
            /// SplitDelFreeReturns splits the order line indices into delivered, free-goods and
            /// pickup lists. Each non-empty list prints a titled block of LineWriter rows followed
            /// by a totals row. Column headers print once, above the first block that appears;
            /// later blocks get a rule line instead.
            /// </summary>
            private void SpoolBody(PrintInfo pi, Order o, PrintReport report)
            {
                decimal invoiceTotal;
                List<int> deliveriesIndices;
                List<int> freeGoodsIndices;
                List<int> pickupIndices;

                eHandheldInvoiceFormat fmt = pi.GetHandheldInvoiceFormat(o.ToCusNid, o.CompanyNid);

                SplitDelFreeReturns(pi, o, out deliveriesIndices, out freeGoodsIndices, out pickupIndices, out invoiceTotal);

                // This flag drives both the column positions here and the price formats in
                // LineWriter, so both must see the same value.
                bool fourDecimalPricing = (pi.NumberOfDecimalsInLineItemPrices == 4);

                PrintReport.SectionLines section = null;

                // The three formats listed share one set of positions. Every other format uses an
                // "L" fourth column, which LineWriter fills with ItemPackName text. The
                // four-decimal variants move the boundaries of columns 2 to 5 left (for example,
                // 42 to 38 and 51 to 46) to give the wider prices room.
                if ((fmt == eHandheldInvoiceFormat.Standard4Point0Columns) ||
                    (fmt == eHandheldInvoiceFormat.Std4UPCPack) ||
                    (fmt == eHandheldInvoiceFormat.SxyFourColumnsNoPrice))
                {
                    if (fourDecimalPricing)
                    {
                        section = report.AddSection("L1", "L9", "R38", "R46", "R55", "R64", "R80");
                    }
                    else
                    {
                        section = report.AddSection("L1", "L9", "R42", "R51", "R60", "R69", "R80");
                    }
                }
                else
                {
                    if (fourDecimalPricing)
                    {
                        section = report.AddSection("L1", "L9", "R40", "L41", "R55", "R64", "R80");
                    }
                    else
                    {
                        section = report.AddSection("L1", "L9", "R45", "L46", "R60", "R69", "R80");
                    }
                }
                // Every adjacent pair among the seven columns is registered, from 0-1 through 5-6.
                section.PreventCollisionBetween(0, 1);
                section.PreventCollisionBetween(1, 2);
                section.PreventCollisionBetween(2, 3);
                section.PreventCollisionBetween(3, 4);
                section.PreventCollisionBetween(4, 5);
                section.PreventCollisionBetween(5, 6);

                if (deliveriesIndices.Count > 0) //if we have any deliveries
                {
                    section.Add("Delivered Goods");
                    // Header labels must match where LineWriter puts values. SxyFourColumnsNoPrice
                    // leaves the price columns unlabeled and names the last two Qty and Packs.
                    if (fmt == eHandheldInvoiceFormat.Standard4Point0Columns)
                    {
                        section.Add("Item", "Description", "Qty", "Retail", "FLP", "Net", "Total");
                    }
                    else if (fmt == eHandheldInvoiceFormat.Std4UPCPack)
                    {
                        section.Add("Item", "Description", "Qty", "Packs", "FLP", "Net", "Total");
                    }
                    else if (fmt == eHandheldInvoiceFormat.SxyFourColumnsNoPrice)
                    {
                        section.Add("Item", "Description", "", "", "", "Qty", "Packs");
                    }
                    else
                    {
                        section.Add("Item", "Description", "Qty", "Pack", "FLP", "Net", "Total");
                    }
                    section.Add();

                    int totalQtyDelivered = 0;
                    decimal totalListDelivered = 0;
                    int totalPacksdelivered = 0;

                    foreach (int lineIndex in deliveriesIndices)
                    {
                        OrderLine l = o.OrderLines[lineIndex];
                        LineWriter(pi, section, l, fourDecimalPricing, o.ToCusNid, o.CompanyNid);
                        // The quantity and pack totals skip discount-only and service-ticket
                        // lines. The amount still adds every line's XUnitPriceLessDiscPlusDeposit,
                        // so discounts and deposits reach it. Packs are packs per case times
                        // QtyShipped: 3 cases of a 24-pack item add 72.
                        if (!l.IsDiscountOnlyLine && !l.IsUsedOnServiceTicket)
                        {
                            totalQtyDelivered += l.QtyShipped;
                            totalPacksdelivered += pi.GetItemPacksPerCase(l.ItemNid) * l.QtyShipped;
                        }
                        totalListDelivered += l.XUnitPriceLessDiscPlusDeposit;
                    }

                    section.Add();
                    // Right-aligned in 10 characters with two decimals, so 1234.5 becomes "
                    // 1234.50".
                    string ttlDeliveredAmount = String.Format(@"{0,10:#####0.00}", totalListDelivered);
                    // Std4UPCPack splits the pack count across two cells, as "(72" and "packs)".
                    // SxyFourColumnsNoPrice shows the same but blanks the amount. Other formats
                    // put the label in column 3 and the quantity in column 5.
                    if (fmt == eHandheldInvoiceFormat.Std4UPCPack)
                    {
                        section.Add(string.Empty, string.Empty, "Total Delivered",
                            totalQtyDelivered.ToString(), "(" + totalPacksdelivered.ToString(),
                            "packs)", ttlDeliveredAmount);
                    }
                    else if (fmt == eHandheldInvoiceFormat.SxyFourColumnsNoPrice)
                    {
                        section.Add(string.Empty, string.Empty, "Total Delivered",
                            totalQtyDelivered.ToString(), "(" + totalPacksdelivered.ToString(),
                            "packs)", string.Empty);
                    }
                    else
                    {
                        section.Add(String.Empty, String.Empty, String.Empty, "Total Delivered",
                            String.Empty, totalQtyDelivered.ToString(), ttlDeliveredAmount);
                    }
                    section.Add();
                }

                if (freeGoodsIndices.Count > 0)
                {
                    section.Add("Free Goods");
                    // Column headers print here only when no delivered block came first; otherwise
                    // a rule in the last column separates the blocks.
                    if (deliveriesIndices.Count > 0)
                    {
                        //cut it off from the deliveries
                        section.Add(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty,
                                    "_____________________________________________________________________");
                    }
                    else
                    {
                        if (fmt == eHandheldInvoiceFormat.Standard4Point0Columns)
                        {
                            section.Add("Item", "Description", "Qty", "Retail", "FLP", "Net", "Total");
                        }
                        else if (fmt == eHandheldInvoiceFormat.Std4UPCPack)
                        {
                            section.Add("Item", "Description", "Qty", "Packs", "FLP", "Net", "Total");
                        }
                        else if (fmt == eHandheldInvoiceFormat.SxyFourColumnsNoPrice)
                        {
                            section.Add("Item", "Description", "", "", "", "Qty", "Packs");
                        }
                        else
                        {
                            section.Add("Item", "Description", "Qty", "Pack", "FLP", "Net", "Total");
                        }
                    }
                    section.Add();

                    // The same exclusions apply as for deliveries. The totals row shows quantity
                    // and amount in the same cells for every format, except that
                    // SxyFourColumnsNoPrice blanks the amount.
                    int totalQtyDelivered = 0;
                    decimal totalListDelivered = 0;
                    int totalPacksdelivered = 0;

                    foreach (int lineIndex in freeGoodsIndices)
                    {
                        OrderLine l = o.OrderLines[lineIndex];
                        LineWriter(pi, section, l, fourDecimalPricing, o.ToCusNid, o.CompanyNid);
                        if (!l.IsDiscountOnlyLine && !l.IsUsedOnServiceTicket)
                        {
                            totalQtyDelivered += l.QtyShipped;
                            totalPacksdelivered += pi.GetItemPacksPerCase(l.ItemNid) * l.QtyShipped;
                        }
                        totalListDelivered += l.XUnitPriceLessDiscPlusDeposit;
                    }

                    section.Add();
                    string ttlDeliveredAmount = String.Format(@"{0,10:#####0.00}", totalListDelivered);
                    if (fmt == eHandheldInvoiceFormat.SxyFourColumnsNoPrice)
                    {
                        section.Add(string.Empty, string.Empty, string.Empty, "Total Free Goods",
                            String.Empty, totalQtyDelivered.ToString(), String.Empty);
                    }
                    else
                    {
                        section.Add(String.Empty, String.Empty, String.Empty, "Total Free Goods",
                            String.Empty, totalQtyDelivered.ToString(), ttlDeliveredAmount);
                    }
                    section.Add();
                }

                if (pickupIndices.Count > 0)
                {
                    section.Add("Picked Up");
                    // A rule follows when either earlier block printed; headers appear only when
                    // pickups are the sole block.
                    if (deliveriesIndices.Count > 0 || freeGoodsIndices.Count > 0)
                    {
                        //cut it off from the deliveries
                        section.Add(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty,
                                    "_____________________________________________________________________");
                    }
                    else
                    {
                        if (fmt == eHandheldInvoiceFormat.Standard4Point0Columns)
                        {
                            section.Add("Item", "Description", "Qty", "Retail", "FLP", "Net", "Total");
                        }
                        else if (fmt == eHandheldInvoiceFormat.Std4UPCPack)
                        {
                            section.Add("Item", "Description", "Qty", "Packs", "FLP", "Net", "Total");
                        }
                        else if (fmt == eHandheldInvoiceFormat.SxyFourColumnsNoPrice)
                        {
                            section.Add("Item", "Description", "", "", "", "Qty", "Packs");
                        }
                        else
                        {
                            section.Add("Item", "Description", "Qty", "Pack", "FLP", "Net", "Total");
                        }
                    }
                    section.Add();

                    // Pickup totals track quantity and amount only, with the same exclusions for
                    // discount-only and service-ticket lines.
                    int totalQtyDelivered = 0;
                    decimal totalListDelivered = 0;

                    foreach (int lineIndex in pickupIndices)
                    {
                        OrderLine l = o.OrderLines[lineIndex];
                        LineWriter(pi, section, l, fourDecimalPricing, o.ToCusNid, o.CompanyNid);
                        if (!l.IsDiscountOnlyLine && !l.IsUsedOnServiceTicket)
                        {
                            totalQtyDelivered += l.QtyShipped;
                        }
                        totalListDelivered += l.XUnitPriceLessDiscPlusDeposit;
                    }

                    section.Add();
                    string ttlDeliveredAmount = String.Format(@"{0,10:#####0.00}", totalListDelivered);
                    if (fmt == eHandheldInvoiceFormat.SxyFourColumnsNoPrice)
                    {
                        section.Add(String.Empty, String.Empty, String.Empty, "Total Picked Up", 
                            String.Empty, totalQtyDelivered.ToString(), String.Empty);
                    }
                    else
                    {
                        section.Add(String.Empty, String.Empty, String.Empty, "Total Picked Up",
                            String.Empty, totalQtyDelivered.ToString(), ttlDeliveredAmount);
                    }
                    section.Add();
                }
            }

            /// <summary>
            /// Writes one order line as one or more seven-cell rows. It looks up the format again
            /// from the same customer and company as SpoolBody, so its cell placement fits the
            /// layout SpoolBody chose whenever that lookup returns the same value.
            /// </summary>
            private void LineWriter(PrintInfo pi, PrintReport.SectionLines w, OrderLine line, bool fourDecimalPricing, int cusNid, int companyNid)
            {
                eHandheldInvoiceFormat fmt = pi.GetHandheldInvoiceFormat(cusNid, companyNid);

                // A line with no item becomes a single text row with its name in the first column.
                // The early return also skips the UPC row and the return-reason row, even for a
                // negative quantity.
                if (line.ItemNid == 0)
                {
                    w.Add(line.ItemRecName, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    return;
                }

                // In the no-price format, discount-only lines print nothing at all, reason row
                // included.
                if (line.IsDiscountOnlyLine && fmt == eHandheldInvoiceFormat.SxyFourColumnsNoPrice)
                    return;

                String upc = "";
                {
                    // A missing UPC is replaced by a placeholder, so the UPC row always has text.
                    upc = pi.GetItemRetailUpc(line.ItemNid);

                    if (String.IsNullOrEmpty(upc))
                        upc = "* No UPC *";
                }

                string itemCode = line.ItemRecKey;
                // Four-decimal prices use 11 characters, so 1.2345 becomes "     1.2345";
                // otherwise Config's Prc9Format applies. The extended net price below always has
                // two decimals.
                string unitListPrice = fourDecimalPricing
                                           ? String.Format(@"{0,11:###0.0000}", line.UnitPrice)
                                           : String.Format(Prc9Format, line.UnitPrice);
                string unitNetPrice = fourDecimalPricing
                                          ? String.Format(@"{0,11:###0.0000}", line.UnitPriceLessDisc)
                                          : String.Format(Prc9Format, line.UnitPriceLessDisc);
                string xUnitNetPrice = String.Format(@"{0,10:###0.00}", line.XUnitPriceLessDisc);

                string xUnitDeposit = fourDecimalPricing
                                          ? String.Format(@"{0,10:###0.0000}", line.XUnitDeposit)
                                          : String.Format("{0,10:#####0.00}", line.XUnitDeposit);

                // figure out how many spaces we need for packs and name

                string line1, line2, line3;
                // The wrap width is a per-format budget minus the character count of QtyShipped,
                // sign included. In Standard format with four decimals, quantity 120 leaves 19
                // characters and quantity -5 leaves 20. SplitRecName returns up to three pieces.
                if (fmt == eHandheldInvoiceFormat.Standard4Point0Columns)
                {
                    if (fourDecimalPricing)
                        Spooler.SplitRecName(line.ItemRecName, (22 - line.QtyShipped.ToString().Length), out line1, out line2, out line3);
                    else
                        Spooler.SplitRecName(line.ItemRecName, (26 - line.QtyShipped.ToString().Length), out line1, out line2, out line3);
                }
                else if (fmt == eHandheldInvoiceFormat.SxyFourColumnsNoPrice)
                {
                    Spooler.SplitRecName(line.ItemRecName, (46 - line.QtyShipped.ToString().Length), out line1, out line2, out line3);
                }
                else
                {
                    if (fourDecimalPricing)
                        Spooler.SplitRecName(line.ItemRecName, (23 - line.QtyShipped.ToString().Length), out line1, out line2, out line3);
                    else
                        Spooler.SplitRecName(line.ItemRecName, (26 - line.QtyShipped.ToString().Length), out line1, out line2, out line3);
                }

                // A missing retail price becomes -1, so missing, zero and negative prices all
                // leave the cell blank; only the Standard format prints this cell. A price of 3.5
                // prints as "    3.50".
                Money2? itemListPrice = pi.GetProperRetailPrice(line.Parent.ToCusNid, line.ItemNid);
                decimal itemRegListPrice = itemListPrice != null ? itemListPrice.GetValueOrDefault() : -1;

                int ppc = pi.GetItemPacksPerCase(line.ItemNid);

                string ppkOrXPackPrice = "";
                {
                    if (itemRegListPrice <= 0.0M)
                    {
                        ppkOrXPackPrice = "";
                    }
                    else
                    {
                        ppkOrXPackPrice = String.Format(@"{0,8:###0.00}", itemRegListPrice);
                    }
                }

                string discOnlyString;
                discOnlyString = Spooler.GetDiscountOnlyString(line);

                // Used only on the discount-only row. With a negative quantity,
                // XUnitPriceLessDiscPlusDeposit is negated, so -4.20 is formatted as 4.20.
                // Otherwise the extended net price without deposit is shown.
                string outputPrice = (line.QtyShipped < 0)
                                    ? string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit)
                                    : xUnitNetPrice;

                // A non-empty discount-only string replaces the whole item layout with one row:
                // text in the description column and the price in the last column.
                if (!string.IsNullOrEmpty(discOnlyString))
                {
                    w.Add(string.Empty, discOnlyString, string.Empty, string.Empty, string.Empty, string.Empty, outputPrice);
                }
                else
                {
                    // Description line1 always goes in column 1. Column 2 holds the quantity
                    // except in the no-price format, which moves quantity and packs (quantity
                    // times packs per case) to the last two columns.
                    if (fmt == eHandheldInvoiceFormat.Standard4Point0Columns)
                    {
                        w.Add(itemCode, line1, line.QtyShipped.ToString(), ppkOrXPackPrice, unitListPrice, unitNetPrice, xUnitNetPrice);
                    }
                    else if (fmt == eHandheldInvoiceFormat.Std4UPCPack)
                    {
                        w.Add(itemCode, line1, line.QtyShipped.ToString(), (line.QtyShipped * ppc).ToString(), unitListPrice, unitNetPrice, xUnitNetPrice);
                    }
                    else if (fmt == eHandheldInvoiceFormat.SxyFourColumnsNoPrice)
                    {
                        w.Add(itemCode, line1, string.Empty, string.Empty, string.Empty, line.QtyShipped.ToString(), (line.QtyShipped * ppc).ToString());
                    }
                    else
                    {
                        w.Add(itemCode, line1, line.QtyShipped.ToString(), line.ItemPackName, unitListPrice, unitNetPrice, xUnitNetPrice);
                    }
                    if (line2 != "")
                        w.Add(string.Empty, line2, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    if (line3 != "")
                        w.Add(string.Empty, line3, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    // The UPC row always follows the description rows. When UnitDeposit is
                    // non-zero, it also carries "Deposit" and the extended deposit, except in the
                    // no-price format, which never shows deposits.
                    if ((line.UnitDeposit != 0.0m) && (fmt != eHandheldInvoiceFormat.SxyFourColumnsNoPrice))
                    {
                        w.Add(string.Empty, upc, string.Empty, string.Empty, string.Empty, "Deposit", xUnitDeposit);
                    }
                    else
                    {
                        w.Add(string.Empty, upc, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    }
                }

                // Every line with a negative quantity that reaches here, discount-only lines
                // included, gets a reason row named from its ItemWriteoffNid.
                if (line.QtyShipped < 0)
                {
                    w.Add("Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid));
                }
            }
        }

    }
}
