/*
 * Builds the printable layouts for vending work: a per-customer service recap grouped by machine,
 * a single vend invoice, a collections recap grouped by money bag, and a truck inventory
 * over/short report grouped by item category. Each Generate method creates a PrintReport of a
 * fixed PrintReportType and appends sections, each declared with its own column-spec strings. Each
 * method then fills rows with cache or PrintInfo lookups and wraps the report and PrintInfo in a
 * PrintRequest. Sections are appended in the order the calls run, so reordering AddSection calls
 * or the invoice's Add* calls changes the layout.
 */
using sollevik;
using sollevik.VendLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalVendServiceRecap
        {
            /// <summary>
            /// Builds one recap for a batch of vend tickets. The heading names only the customer of
            /// tickets[0], while every ticket feeds the per-machine blocks below it. A combined
            /// totals block is added only when the batch covers more than one machine.
            /// </summary>
            public PrintRequest Generate(
                MobileDatabase.MobileCache mobileCache,
                PrintInfo pi,
                VendTicket[] tickets)
            {
                PrintReport report = new PrintReport(PrintReportType.VendServiceRecap);

                // An empty batch returns a report with no sections. This early return also keeps
                // the tickets[0] lookups below from running on an empty array.
                if (tickets.Any() == false)
                {
                    return new PrintRequest(pi, report);
                }

                PrintReport.SectionLines section = report.AddSection("L1");
                section.Add(string.Format("Vending service recap for {0} ({1})",
                    mobileCache.GetCusRecName(tickets[0].CusNid),
                    mobileCache.GetCusRecKey(tickets[0].CusNid)));
                section.Add();
                section.Add("");

                // One group per machine. The array is materialized so the same groups drive the
                // loop and the machine count checked later. Example: tickets for machines 7, 7 and
                // 9 give two groups, which turns on the totals block.
                var ticketGroups = tickets.GroupBy(x => x.EquipNid).ToArray();

                foreach (var ticketGroup in ticketGroups)
                {
                    var eqSection = report.AddSection("L1");

                    // The machine record is fetched by the group key, and its model name comes
                    // from a second lookup through EquipModelNid.
                    var equipmentRecord = mobileCache.MobileDownload.EquipmentRecord(ticketGroup.Key);

                    eqSection.Add(string.Format("Recap for {0} [{1}]",
                        equipmentRecord.RecName,
                        mobileCache.MobileDownload.EquipmentModel(equipmentRecord.EquipModelNid).RecName));

                    // Bag numbers are de-duplicated in first-seen order. Example: tickets with
                    // bags A, A and B print "A, B".
                    var bagNumbers = string.Join(
                        ", ",
                        ticketGroup.Select(x => x.BagNumber).Distinct().ToArray());

                    eqSection.Add(string.Format("Placement:     {0}", equipmentRecord.Placement));
                    eqSection.Add(string.Format("Machine #:     {0}", equipmentRecord.RecKey));
                    eqSection.Add(string.Format("Bag #:         {0}", bagNumbers));
                    // Each ticket's Refunds is cast to decimal before summing, so the C2 format
                    // applies currency formatting for the current culture.
                    eqSection.Add(string.Format("Total refunds: {0:C2}", ticketGroup.Sum(x => (decimal)x.Refunds)));
                    // The driver shown is the driver of the first ticket in this machine's group,
                    // even if later tickets name another driver.
                    eqSection.Add(string.Format("Driver:        {0}", mobileCache.GetEmpRecName(
                            ticketGroup.First().DriverNid)));
                    // The route line always shows the handheld's own employee, not a ticket value,
                    // so it is the same for every machine in the recap.
                    eqSection.Add(string.Format("Route:         {0}", mobileCache.GetEmpRecName(
                            mobileCache.MobileDownload.HandheldRecord.HandheldEmpNid)));

                    // Fill lines from every ticket of this machine are flattened and cast to
                    // VendFill. They are then grouped by the item and write-off pair. Example:
                    // item 12 filled 5 with no write-off and 2 with a write-off reason gives two
                    // separate rows.
                    var vendFillGroups = ticketGroup.SelectMany(x => x.Lines)
                        .Where(x => x.LineType == eVendTicketLineType.Fill)
                        .Cast<VendFill>()
                        .GroupBy(x => new { x.ItemNid, x.ItemWriteoffNid })
                        .ToArray();

                    // A three-column block for quantity, item key and description. It is created
                    // even when there are no fills, so the fallback message lands in it.
                    PrintReport.SectionLines invoicesSection = report.AddSection("R9", "L11", "L25");
                    invoicesSection.Add();

                    if (vendFillGroups.Any())
                    {
                        invoicesSection.Add("Qty", "Item #", "Description");
                        invoicesSection.Add(EightyProportionalDashes);

                        foreach (var vendFillGroup in vendFillGroups)
                        {
                            // The quantity shown is the sum of QtyFilled across all fills in the
                            // group.
                            invoicesSection.Add(vendFillGroup.Sum(x => x.QtyFilled).ToString(),
                                mobileCache.GetItemRecKey(vendFillGroup.Key.ItemNid),
                                mobileCache.GetItemRecName(vendFillGroup.Key.ItemNid));

                            // The pattern is true only when the nullable write-off id has a value.
                            // The reason then prints on its own row, in the description column.
                            if (vendFillGroup.Key.ItemWriteoffNid is int)
                            {
                                invoicesSection.Add("", "", mobileCache.GetItemWriteoffRecName(
                                    (int)vendFillGroup.Key.ItemWriteoffNid));
                            }
                        }
                    }
                    else
                    {
                        invoicesSection.Add("No item information available for this machine");
                    }

                    // Meters come only from the ticket with the highest TicketNumber in the group,
                    // so the readings printed are the latest service's. First is always safe
                    // because a group is never empty.
                    List<VendTicketMeter> meterList = ticketGroup
                        .OrderByDescending(x => x.TicketNumber)
                        .First()
                        .Meters;

                    // A separate three-column block for meter name, reading and test vends.
                    PrintReport.SectionLines meterSections = report.AddSection("L4", "R40", "R79");
                    meterSections.Add();

                    if (meterList.Any())
                    {
                        meterSections.Add("Meter", "Reading", "Test vends");
                        meterSections.Add(EightyProportionalDashes);

                        foreach (var meter in meterList)
                        {
                            // The new reading is preferred, then the old one, then 0. Example:
                            // NewReading null and OldReading 1520 prints "1520".
                            string reading =
                                (meter.NewReading ?? meter.OldReading ?? 0).ToString();
                            // Test vends print blank rather than 0 when unrecorded, so "none
                            // recorded" stays distinct from zero.
                            string testVends =
                                (meter.TestVends == null ? string.Empty : meter.TestVends.Value.ToString());

                            meterSections.Add(
                                meter.MeterName,
                                reading,
                                testVends);
                        }
                    }
                    else
                    {
                        meterSections.Add("No meter information available for this machine");
                    }

                    // The trailing empty row separates this machine's block from the next one.
                    meterSections.Add(string.Empty);
                }

                // With a single machine the totals would repeat its block, so they are printed
                // only for two or more groups.
                if (ticketGroups.Count() > 1)
                {
                    // Provide a recap section for all machines too

                    PrintReport.SectionLines totalsLabelSection = report.AddSection("L1");
                    totalsLabelSection.Add();
                    totalsLabelSection.Add("Recap totals");

                    PrintReport.SectionLines totalsSection = report.AddSection(
                            "R9", "L11", "L25");
                    totalsSection.Add("Qty", "Item #", "Description");
                    totalsSection.Add(EightyProportionalUnders);

                    // Unlike the per-machine rows, these totals span every ticket and group by
                    // ItemNid alone, so write-off splits merge. Example: item 12 filled 5 on one
                    // machine and 3 on another prints a single row with 8.
                    var itemGroups = tickets
                        .SelectMany(x => x.Lines)
                        .Where(x => x.LineType == eVendTicketLineType.Fill)
                        .Cast<VendFill>()
                        .GroupBy(x => x.ItemNid)
                        .ToArray();

                    foreach (var vendFillGroup in itemGroups)
                    {
                        totalsSection.Add(
                            vendFillGroup.Sum(x => x.QtyFilled).ToString(),
                            mobileCache.GetItemRecKey(vendFillGroup.Key),
                            mobileCache.GetItemRecName(vendFillGroup.Key));
                    }
                }

                return new PrintRequest(pi, report);
            }
        }

        /// <summary>
        /// Lays out an invoice for one vend ticket. The sections appear in order: company header,
        /// customer and service block, fill lines, per-item case totals, then machine, money and
        /// meter details.
        /// </summary>
        private class ThermalVendInvoice
        {
            /// <summary>
            /// The passed PrintInfo is changed: CompanyNid is overwritten with the ticket's company
            /// before any section is built, and the caller keeps that value afterward.
            /// </summary>
            public PrintRequest Generate(PrintInfo pi, VendTicket Ticket)
            {
                pi.CompanyNid = Ticket.CompanyNid;

                PrintReport report = new PrintReport(PrintReportType.VendInvoice);

                AddCompanyHeader(pi, report, Ticket);
                AddCustomerHeader(pi, report, Ticket);
                AddDetailLines(pi, report, Ticket);
                AddTotals(pi, report, Ticket);
                AddVendMachineDetails(pi, report, Ticket);

                return new PrintRequest(pi, report);
            }

            internal void AddCompanyHeader(PrintInfo pi, PrintReport report, VendTicket Ticket)
            {
                // Company header lines come from the shared Spooler routine, keyed by the ticket's
                // company.
                Spooler.SpoolInvoiceHeaderLines(pi, report, Ticket.CompanyNid);
            }

            internal void AddCustomerHeader(PrintInfo pi, PrintReport report, VendTicket Ticket)
            {
                // Left-column customer details are paired row by row with right-column service
                // details.
                PrintReport.SectionLines headerSection = report.AddSection("L1", "R80");
                headerSection.Add();
                headerSection.Add("Service information");
                headerSection.Add("Cust: " + pi.GetCusRecKey(Ticket.CusNid));

                // DateTime.MinValue is treated as "no service time recorded", and the print time
                // is used instead. The format gives a two-digit year and a 12-hour clock with an
                // AM/PM designator.
                DateTime serviceTime = (Ticket.TimeOfService == DateTime.MinValue) ? DateTime.Now : Ticket.TimeOfService;
                string serviceTimeString = string.Format("{0:MM/dd/yy hh:mmtt}", serviceTime);

                headerSection.Add(pi.GetCusRecName(Ticket.CusNid),
                    "Delivery: " + serviceTimeString);

                // The second ship-address line shares its row with the name of the ticket's
                // driver.
                headerSection.Add(pi.GetCusShipAdr2(Ticket.CusNid),
                    "Serviced by: " + pi.GetEmpRecName(Ticket.DriverNid));

                // Printed as "City, State Zip" from three separate ship-address lookups.
                string cityStateZip = string.Format("{0}, {1} {2}",
                    pi.GetCusShipCity(Ticket.CusNid),
                    pi.GetCusShipState(Ticket.CusNid),
                    pi.GetCusShipZip(Ticket.CusNid));

                headerSection.Add(cityStateZip, "Route: " + pi.GetTruckRecName(Ticket.TrkNid));
            }

            internal void AddDetailLines(PrintInfo pi, PrintReport report, VendTicket Ticket)
            {
                // Seven columns: item, description, UPC, quantity filled, pack, column and vend
                // price.
                PrintReport.SectionLines detailSection =
                    report.AddSection("L1", "L10", "L30", "R55", "L57", "L64", "R80");

                // Applied to the item/description and description/UPC column pairs, the two pairs
                // that carry free-length text.
                detailSection.PreventCollisionBetween(0, 1);
                detailSection.PreventCollisionBetween(1, 2);

                detailSection.Add();
                detailSection.Add();
                // The two header rows stack labels, so "Qty" sits over "Filled" and "Vend" sits
                // over "Price".
                detailSection.Add(string.Empty, string.Empty, string.Empty, "Qty", string.Empty, string.Empty, "Vend");
                detailSection.Add("Item", "Description", "UPC", "Filled", "Pack", "Column", "Price");
                detailSection.Add(EightyProportionalUnders);
                detailSection.Add();

                // Each fill prints one main row. That row may be followed by description
                // continuation rows and then a write-off row.
                foreach (VendFill vendFill in Ticket.GetVendFills())
                {
                    string itemKey = pi.GetItemRecKey(vendFill.ItemNid);
                    string upc = pi.GetItemRetailUpc(vendFill.ItemNid);
                    string qty = vendFill.QtyFilled.ToString();
                    string pack = pi.GetItemPackName(vendFill.ItemNid);
                    string column = vendFill.ColumnID;
                    // The price printed is the fill's OldVendPrice.
                    string vendPrice = vendFill.OldVendPrice.ToString();
                    string itemDesc = pi.GetItemRecName(vendFill.ItemNid);

                    // Make a check for an empty or missing UPC.
                    if (string.IsNullOrEmpty(upc))
                    {
                        // A visible placeholder replaces a missing UPC so the column is never
                        // blank for an item.
                        upc = "*No UPC*";
                    }

                    // Descriptions longer than 15 characters go through GetSplitLines with 16. The
                    // first piece shares the main row, and each further piece gets a row with only
                    // the description column filled. FirstOrDefault prints null if the split
                    // returns no pieces.
                    if (itemDesc.Length > 15)
                    {
                        List<string> stringList = Spooler.GetSplitLines(16, itemDesc);
                        detailSection.Add(
                            itemKey,
                            stringList.FirstOrDefault(),
                            upc,
                            qty,
                            pack,
                            column,
                            vendPrice);
                        foreach (string itemDescSecondLine in stringList.Skip(1))
                        {
                            detailSection.Add(string.Empty, itemDescSecondLine, string.Empty,
                                string.Empty, string.Empty, string.Empty, string.Empty);
                        }
                    }
                    else
                    {
                        detailSection.Add(
                            itemKey,
                            itemDesc,
                            upc,
                            qty,
                            pack,
                            column,
                            vendPrice);
                    }

                    // The write-off row is added after any description continuation rows, so it
                    // always ends the item's block.
                    if (vendFill.ItemWriteoffNid is int)
                    {
                        // Add the items writeoff reason on the line after the item with the reason starting
                        // in the description column.
                        detailSection.Add(string.Empty, pi.GetItemWriteoffRecName(vendFill.ItemWriteoffNid.Value),
                                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    }
                }
            }

            /// <summary>
            /// Fills are grouped by item. Each group's summed quantity is turned into a CaseQty by
            /// PrintInfo, and these are added into a running grand total. Example: an item with
            /// fills of 4 and 2 calls GetCaseQty(item, 6).
            /// </summary>
            internal void AddTotals(PrintInfo pi, PrintReport report, VendTicket Ticket)
            {
                // A six-column layout, separate from the detail section, so the item name lands
                // under the quantity heading position and the case quantity at the right edge.
                PrintReport.SectionLines detailSection = report.AddSection(
                    "L1", "L10", "L30", "R55", "L57", "R80");
                detailSection.Add(EightyProportionalUnders);

                detailSection.Add(string.Empty, string.Empty, string.Empty, "Totals");

                CaseQty totalCaseQty = new CaseQty();

                foreach (IGrouping<int, VendFill> itemGroup in Ticket.GetVendFills().GroupBy(x => x.ItemNid))
                {
                    int itemNid = itemGroup.Key;
                    int groupQty = itemGroup.Sum(x => x.QtyFilled);

                    CaseQty caseQty = pi.GetCaseQty(itemNid, groupQty);

                    // The grand total accumulates CaseQty values through its + operator rather
                    // than raw unit counts.
                    totalCaseQty += caseQty;

                    detailSection.Add(
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        pi.GetItemRecName(itemNid),
                        "Total",
                        caseQty.ToString());
                }

                detailSection.Add();

                // The grand total row sits below a spacer row after the per-item rows.
                detailSection.Add(string.Empty, string.Empty, string.Empty, string.Empty, "Grand Total", totalCaseQty.ToString());
            }

            /// <summary>
            /// Adds the machine identity block, then a second block of money, bag, count time and
            /// meter values for this ticket alone.
            /// </summary>
            internal void AddVendMachineDetails(PrintInfo pi, PrintReport report, VendTicket Ticket)
            {
                PrintReport.SectionLines machineSection = report.AddSection("L1", "L15");
                machineSection.Add(EightyProportionalUnders);
                machineSection.Add("Machine #", pi.GetEquipmentRecKey(Ticket.EquipNid));
                machineSection.Add("Machine ID", pi.GetEquipmentRecName(Ticket.EquipNid));
                machineSection.Add("Placement", pi.GetEquipmentPlacement(Ticket.EquipNid));

                PrintReport.SectionLines refundSection = report.AddSection("L1", "R30");
                refundSection.Add(EightyProportionalUnders);
                // Refunds and CardTotal print as stored. The nullable Currency, Coin and
                // change-fund amounts fall back to Money2.Zero so they always print a value.
                refundSection.Add("Refunds", Ticket.Refunds.ToString());
                refundSection.Add("Currency", (Ticket.Currency ?? Money2.Zero).ToString());
                refundSection.Add("Coin", (Ticket.Coin ?? Money2.Zero).ToString());
                refundSection.Add("Card", Ticket.CardTotal.ToString());

                // The bag row is omitted when the ticket has no bag number.
                if (!string.IsNullOrEmpty(Ticket.BagNumber))
                {
                    refundSection.Add("Bag", Ticket.BagNumber);
                }

                refundSection.Add("Change fund", (Ticket.ChangeFundAmount ?? Money2.Zero).ToString());

                if (Ticket.CashCountedTime != null)
                {
                    refundSection.Add("Cash counted @ " + Ticket.CashCountedTime.Value.ToString("MM/dd/yy hh:mm:ttt"));
                }

                // Unlike the service recap, readings come from this ticket. Test vends, when
                // recorded, get their own row under each meter.
                if (Ticket.Meters.Count() == 0)
                {
                    refundSection.Add("No meter information available for this machine");
                }
                else
                {
                    foreach (VendTicketMeter meter in Ticket.Meters)
                    {
                        // Same fallback as the recap: new reading, then old reading, then 0.
                        refundSection.Add(
                            meter.MeterName,
                            (meter.NewReading ?? meter.OldReading ?? 0).ToString());

                        if (meter.TestVends.HasValue)
                        {
                            refundSection.Add("Test vends", meter.TestVends.Value.ToString());
                        }
                    }
                }

                refundSection.Add(EightyProportionalUnders);
            }
        }

        /// <summary>
        /// Summarizes cash collections for a truck, listing each money bag with its coin and
        /// currency total. It ends with check, cash and other totals that the caller supplies.
        /// </summary>
        private class ThermalVendCollectionRecap
        {
            private const string ReportName = "Vending collections recap";

            /// <summary>
            /// totalCash, totalChecks, totalOther and orderCount are printed as given and are not
            /// derived from the tickets. orderCount appears as the invoice count.
            /// </summary>
            public PrintRequest Generate(
                int trkNid,
                PrintInfo pi,
                VendTicket[] tickets,
                int orderCount,
                decimal totalCash,
                decimal totalChecks,
                decimal totalOther)
            {
                PrintReport report = new PrintReport(PrintReportType.VendServiceRecap);

                // An empty batch returns a report with no sections, still carrying the report
                // name.
                if (tickets.Any() == false)
                {
                    return new PrintRequest(pi, report, ReportName);
                }

                PrintReport.SectionLines section = report.AddSection("L1");

                // The heading combines the truck name, the current employee and the print date.
                section.Add(string.Format("Vending collections recap for {0} {1} {2}",
                    pi.GetTruckRecName(trkNid),
                    pi.CurrentEmployeeRecName,
                    DateTime.Now.ToString("MM/dd/yyy")));

                section.Add(EightyProportionalUnders);

                PrintReport.SectionLines bagSection = report.AddSection("L1");
                bagSection.Add();

                // Tickets without a bag number are left out. The grouping is a deferred query, so
                // it is evaluated again when the bag count is printed at the end.
                IEnumerable<IGrouping<string, VendTicket>> bags = tickets
                    .Where(y => !string.IsNullOrEmpty(y.BagNumber))
                    .GroupBy(x => x.BagNumber);

                foreach (IGrouping<string, VendTicket> bag in bags)
                {
                    // A bag's total is coin plus currency across its tickets, with a missing
                    // amount counted as zero. Refunds and card totals are not included. Example:
                    // coin 12.50 with currency 40, plus currency 20 with no coin, gives 72.50.
                    decimal total = new decimal(0);

                    foreach (VendTicket ticket in bag)
                    {
                        total += ticket.Coin.HasValue ? (decimal)ticket.Coin.Value : new decimal(0);
                        total += ticket.Currency.HasValue ? (decimal)ticket.Currency.Value : new decimal(0);
                    }

                    bagSection.Add("Bag: " + bag.Key + " " + total.ToString("C2"));
                    bagSection.Add();
                }

                bagSection.Add(EightyProportionalUnders);
                bagSection.Add();
                bagSection.Add("Total checks: " + totalChecks.ToString("C2"));
                bagSection.Add();
                bagSection.Add("Total cash: " + totalCash.ToString("C2"));
                bagSection.Add();
                bagSection.Add("Total other: " + totalOther.ToString("C2"));
                bagSection.Add();

                PrintReport.SectionLines totalSection = report.AddSection("R80");
                totalSection.Add(EightyProportionalUnders);
                // Counts distinct non-empty bag numbers, which matches the number of bag rows
                // printed above.
                totalSection.Add("Total bags: " + bags.Count());
                totalSection.Add("Total invoices: " + orderCount.ToString());

                return new PrintRequest(pi, report, ReportName);
            }
        }

        private partial class ThermalTruckOS
        {
            /// <summary>
            /// Prints expected, actual and over/short quantities per item, grouped under category
            /// headings. Each category gets subtotals, and a grand total follows all categories.
            /// The InventoryAccumulator builds the per-category item lists and the totals from the
            /// levels chosen by the current filter and sort.
            /// </summary>
            public PrintRequest GenerateByCategory(int trkNid, PrintInfo pi,
                MobileDatabase.TruckLevels truckLevels, MobileDatabase.TruckLevels.eFilter currentFilter,
                MobileDatabase.TruckLevels.eSort currentSort, bool useSingleLineFormat)
            {
                PrintReport report = new PrintReport(PrintReportType.TruckOS);

                InventoryAccumulator acc = new InventoryAccumulator(truckLevels.GetLevels(currentFilter, currentSort));

                PrintReport.SectionLines topOfPageSection = report.AddSection("L1", "R80");
                topOfPageSection.Add();
                topOfPageSection.Add();
                topOfPageSection.Add();
                // The title row comes from GetReportName, while the PrintRequest at the end is
                // named by a separate routine.
                topOfPageSection.Add(GetReportName(trkNid, pi), string.Empty);
                topOfPageSection.Add(string.Format("DRIVER: {0}", pi.CurrentEmployeeRecName),
                    string.Format("{0:MM/dd/yy hh:mmt}", DateTime.Now));
                topOfPageSection.Add();
                topOfPageSection.Add();

                // Categories print in the order the accumulator's levelsByItemCategory yields
                // them, and each category's items in the order of its list.
                foreach (var kvp in acc.levelsByItemCategory)
                {
                    string itemCategory = kvp.Key;

                    // Make the category break header
                    PrintReport.SectionLines catBreakSection = report.AddSection("C40");
                    catBreakSection.Add(EightyProportionalUnders);
                    catBreakSection.Add(itemCategory);
                    catBreakSection.Add();

                    // Make a section for the item detail lines
                    PrintReport.SectionLines itemsSection = report.AddSection("R7", "L10", "R24", "R32", "R40", "L41");
                    itemsSection.Add();
                    itemsSection.Add("Item", "Pack", "Exp", "Act", "+/-", "Description");
                    itemsSection.Add();

                    foreach (MobileDatabase.TruckLevels.Level level in kvp.Value)
                    {
                        // Zero quantities print as "." so nonzero values stand out in the columns.
                        string expQtyString = level.Exp == 0 ? "." : level.Exp.ToString();
                        string actQtyString = level.Actual == 0 ? "." : level.Actual.ToString();
                        string osQtyString = level.OS == 0 ? "." : level.OS.ToString();

                        // Names over 24 characters wrap into pieces of up to 20 characters, at
                        // most three lines, and anything past 60 is cut and marked with "...".
                        // Example: a 50-character name prints 0–19, 20–39 and 40–49. Names of 21
                        // to 24 characters stay on one line.
                        if (level.ItemRecName.Length > 24)
                        {
                            // Split the long string into three parts
                            string descPart1 = level.ItemRecName.Substring(0, 20);
                            string descPart2 = level.ItemRecName.Substring(20);
                            string descPart3 = "";

                            if (descPart2.Length > 20)
                            {
                                descPart2 = level.ItemRecName.Substring(20, 20);
                                descPart3 = level.ItemRecName.Substring(40);

                                if (descPart3.Length > 20)
                                {
                                    descPart3 = level.ItemRecName.Substring(40, 20) + "...";
                                }
                            }

                            if (descPart1 != "")
                            {
                                // Add the first line
                                itemsSection.Add(level.ItemRecKey, level.ItemPackName,
                                    expQtyString, actQtyString, osQtyString, descPart1);
                            }

                            if (descPart2 != "")
                            {
                                // Add the second line
                                itemsSection.Add(string.Empty, string.Empty,
                                    string.Empty, string.Empty, string.Empty, descPart2);
                            }

                            if (descPart3 != "")
                            {
                                // Add the third line
                                itemsSection.Add(string.Empty, string.Empty,
                                    string.Empty, string.Empty, string.Empty, descPart3);
                            }

                            // Unless single-line format is requested, an empty row follows each
                            // item for spacing.
                            if (useSingleLineFormat == false)
                            {
                                itemsSection.Add(string.Empty, string.Empty,
                                    string.Empty, string.Empty, string.Empty, string.Empty);
                            }
                        }
                        else
                        {
                            itemsSection.Add(level.ItemRecKey, level.ItemPackName,
                                expQtyString, actQtyString, osQtyString, level.ItemRecName);

                            if (useSingleLineFormat == false)
                            {
                                itemsSection.Add(string.Empty, string.Empty,
                                    string.Empty, string.Empty, string.Empty, string.Empty);
                            }
                        }
                    }

                    itemsSection.Add();

                    // Print the category totals
                    CaseQty catExp = acc.ExpByCategory[itemCategory];
                    CaseQty catAct = acc.ActByCategory[itemCategory];
                    CaseQty catOS = acc.OSByCategory[itemCategory];

                    string catExpString = catExp == 0 ? "." : catExp.ToString();
                    string catActString = catAct == 0 ? "." : catAct.ToString();
                    string catOSString = catOS == 0 ? "." : catOS.ToString();

                    // Seven dashes rule off the three quantity columns above the category
                    // subtotals.
                    string underlines = "-------";

                    itemsSection.Add(string.Empty, string.Empty, underlines, underlines, underlines, string.Empty);
                    itemsSection.Add(string.Empty, string.Empty, catExpString, catActString, catOSString, itemCategory);
                    itemsSection.Add();
                }

                // Grand totals use the same "." convention for zero as the item and category rows.
                string grandExpString = acc.TotalExp == 0 ? "." : acc.TotalExp.ToString();
                string grandActString = acc.TotalAct == 0 ? "." : acc.TotalAct.ToString();
                string grandOSString = acc.TotalOS == 0 ? "." : acc.TotalOS.ToString();

                PrintReport.SectionLines grandTotalSection = report.AddSection("R7", "L10", "R24", "R32", "R40", "L41");
                grandTotalSection.Add();
                grandTotalSection.Add(string.Empty, string.Empty, grandExpString, grandActString, grandOSString, "TOTAL");

                // A centered rule marks the end of the report.
                PrintReport.SectionLines eofSection = report.AddSection("C40");
                eofSection.Add();
                eofSection.Add(EightyUnders);
                eofSection.Add();

                return new PrintRequest(pi, report, GetReportNameForByCategory(trkNid, pi));
            }

            /// <summary>
            /// Builds the title from the truck's key and its name, with the name in parentheses.
            /// </summary>
            private static string GetReportName(int trkNid, PrintInfo pi)
            {
                return string.Format("INVENTORY OVER/SHORT FOR TRUCK {0} ({1})", 
                    pi.GetTruckRecKey(trkNid), pi.GetTruckRecName(trkNid));
            }
        }
    }
}
