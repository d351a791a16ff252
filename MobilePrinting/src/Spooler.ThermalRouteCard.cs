/*
 * Builds two thermal printer layouts as PrintReport sections: a route card for refilling one piece
 * of vending equipment, and the header and body of an invoice. The route card reads the customer,
 * the equipment and its model, the order's predicted vend info, and a vend inventory parsed from
 * the equipment's blob. From these it adds a label/value header, a row of three boxes, one item
 * row per alt-pack family with totals, and boxed areas for meter readings and comments, then
 * returns the report wrapped in a PrintRequest. The invoice class writes into a report the caller
 * supplies, in a fixed order: shared invoice header lines, the customer and order header,
 * delivered, free and returned product groups, then a footer that also receives the payments. Box
 * row numbers in each section line up with the rows added before them, so adding or removing a row
 * moves text out of its box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase;
using MobileDatabase.Download;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        #region ThermalRouteCard Class
        private partial class ThermalRouteCard
        {
            /// <summary>
            /// Each call builds a new RouteCard report. The order's customer, equipment and order
            /// number key every lookup below, and the PrintInfo is only passed through to the
            /// returned request.
            /// </summary>
            public PrintRequest Generate(MobileCache mobileCache, PrintInfo pi, sollevik.PricingLogic.Order order)
            {
                // Get route card data.
                Customer cus = mobileCache.MobileDownload.Customer(order.ToCusNid);
                Equipment eqp = mobileCache.MobileDownload.EquipmentRecord(order.ToEquipNid);
                // The model is reached through the equipment record, so it depends on the lookup
                // just above.
                EquipmentModel eqpModel = mobileCache.MobileDownload.EquipmentModel(eqp.EquipModelNid);
                // Predicted vend records are per item. They are matched to alt-pack families
                // further down, not to individual items.
                PredictedVendInfoRecord[] predictedVendInfos = mobileCache.GetPredictedVendInfo(order.OrderNumber);
                // The parsed inventory supplies the levels (item per column) and the columns (par
                // per column) that drive the item list.
                sollevik.VendLib.VendInventory vendInv = MobileDatabase.Upload.MobileVendInventoryParser.FromBlob(eqp.VendInventoryBlob);

                //Build Header lines
                PrintReport routeCard = new PrintReport(PrintReportType.RouteCard);

                // Every row here has two entries, a label and a value. The first empty row prints
                // as a blank line at the top.
                PrintReport.SectionLines headerSection = routeCard.AddSection(new string[] { "L2", "R78" });
                headerSection.Add(new string[] { });
                headerSection.Add(new string[] { "Truck:", order.TrkRecName });
                // Driver comes from the handheld's route employee, while the Route row below
                // prints the order's driver employee name, so the two can differ.
                headerSection.Add(new string[] { "Driver:", mobileCache.MobileDownload.Employee(mobileCache.MobileDownload.HandheldRecord.RouteEmpNid).RecName });
                headerSection.Add(new string[] { "Route:", order.DrvEmpRecName });
                headerSection.Add(new string[] { "Date:", order.SalesHistoryDate.ToShortDateString() });
                headerSection.Add(new string[] { "Customer #", order.ToCusRecKey });
                headerSection.Add(new string[] { "Customer:", order.ToCusRecName });
                headerSection.Add(new string[] { "Address:", cus.ShipAdr1 });
                headerSection.Add(new string[] { "", cus.ShipAdr2 });
                headerSection.Add(new string[] { "", cus.ShipAdr3 });
                // Only the first contact is used. When there are no contacts, or the first has an
                // empty name, N/A is printed.
                headerSection.Add(new string[] { "Contact:", cus.Contacts.Any() && !string.IsNullOrEmpty(cus.Contacts.First().ContactName) ? cus.Contacts.First().ContactName : "N/A" });
                headerSection.Add(new string[] { "Model #", eqpModel.RecName });
                headerSection.Add(new string[] { "Serial #:", eqp.RecName });
                headerSection.Add(new string[] { "Number:", eqp.RecKey });
                headerSection.Add(new string[] { "Location:", eqp.Placement });
                // A last fill date on or before 1900-01-01 counts as never set and prints as
                // UNKNOWN.
                headerSection.Add(new string[] { "Last fill:", (DateTime)eqp.LastFillDate > new DateTime(1900, 1, 1) ? eqp.LastFillDate.ToString() : "UNKNOWN" });
                headerSection.Add(new string[] { "Fill frequency:", eqp.FillFrequency.ToString() });

                // These three values are the right edges of the three labels in the next section,
                // and each one also fixes where its box starts.
                const int under53Width = 13;
                const int outOfStocksWidth = 38;
                const int stsDoneWidth = 58;

                PrintReport.SectionLines secondLineSection = routeCard.AddSection(new string[] { "L1", "R" + under53Width, "R" + outOfStocksWidth, "R" + stsDoneWidth });

                int columnHeightPos = 1;
                // Row 0 is blank and row 1 holds the labels, so each box spans rows 1 to 3. Each
                // box begins two positions past its label's edge: 15 to 20, 40 to 45 and 60 to 65.
                secondLineSection.AddBox(columnHeightPos, columnHeightPos + 2, (under53Width + 2), 20, "");
                secondLineSection.AddBox(columnHeightPos, columnHeightPos + 2, (outOfStocksWidth + 2), 45, "");
                secondLineSection.AddBox(columnHeightPos, columnHeightPos + 2, (stsDoneWidth + 2), 65, "");
                secondLineSection.Add(new string[] { });
                secondLineSection.Add(new string[] { "", "Under 53%", "Out of Stocks", "STS Done" });
                secondLineSection.Add(new string[] { });
                secondLineSection.Add(new string[] { EightyProportionalUnders });

                //Build item list.
                PrintReport.SectionLines itemList = routeCard.AddSection(new string[] { "L2", "L12", "L43", "R57", "R65", "R72", "R78" });

                // The seven headings match the seven column positions of this section, so any new
                // field must be added to both.
                itemList.Add(new string[] { });
                itemList.Add(new string[] { "ITEM#", "ITEM", "COLS", "CAP", "SPD", "FR", "PRE" });
                itemList.Add(new string[] { EightyProportionalUnders });


                PredictedVendInfoRecord predictedVendInfo;
                IEnumerable<sollevik.VendLib.VendLevel> levels;

                int qtyInCases = 0;
                int qtyPar = 0;
                int qtyInUnits = 0;

                // Each group holds the vend levels whose items share an alt-pack family, keyed by
                // the family nid. Alternate packs of one product therefore print as a single row.
                var altPacks = from x in vendInv.VendLevels
                               group x by mobileCache.MobileDownload.ItemRecord(x.ItemNid).AltPackFamilyNid;

                foreach (var altPackGroup in altPacks)
                {
                    // The family nid is looked up as an item record, and its key and name are
                    // printed for the whole family.
                    ItemRecord itemRecord = mobileCache.MobileDownload.ItemRecord(altPackGroup.Key);
                    // Only the first predicted record in the family is used. When none matches,
                    // the row prints N/A and adds nothing to the cases or units totals.
                    predictedVendInfo = predictedVendInfos.FirstOrDefault(x => mobileCache.MobileDownload.ItemRecord(x.ItemNid).AltPackFamilyNid == altPackGroup.Key);

                    // This selects the same levels as the group. It is kept so that the unit total
                    // below can read the first level's item.
                    levels = vendInv.VendLevels.Where(x => mobileCache.MobileDownload.ItemRecord(x.ItemNid).AltPackFamilyNid == altPackGroup.Key);
                    List<string> columns = (from x in levels select x.ColumnID).ToList();

                    // CAP is the sum of Par over every vend column whose ID belongs to the family.
                    // Example: columns with par 10 and 12 give 22.
                    var par = vendInv.VendColumns.Where(x => columns.Contains(x.ColumnID)).Sum(y => y.Par);

                    string[] itemNameArray = new string[3];
                    // The name is split into up to three pieces for the 23-wide ITEM column. The
                    // second and third pieces go on continuation rows.
                    SplitRecName(itemRecord.RecName, 23, out itemNameArray[0], out itemNameArray[1], out itemNameArray[2]);

                    string[] columnsArray = new string[2];
                    // Only three column IDs fit on the main row, and the rest go on the
                    // continuation row. Example: A1 to A5 prints A1,A2,A3 and then A4,A5.
                    if (columns.Count > 3)
                    {
                        columnsArray[0] = string.Join(",", columns.Take(3).ToArray());
                        columnsArray[1] = string.Join(",", columns.Skip(3).Take(columns.Count - 3).ToArray());
                    }
                    else
                    {
                        columnsArray[0] = string.Join(",", columns.ToArray());
                    }

                    // SPD is average unit sales per day, FR is the fill rate rounded to a whole
                    // percent, and PRE is the quantity to fill.
                    if (predictedVendInfo != null)
                    {
                        itemList.Add(new string[]
                        {
                           itemRecord.RecKey, itemNameArray[0], columnsArray[0], par.ToString(),
                           predictedVendInfo.AverageUnitSalesPerDay.ToString(), sollevik.Numbers.Round(predictedVendInfo.FillRatePercent, 0).ToString() + "%",  
                           predictedVendInfo.QtyToFill.ToString()
                        });
                    }
                    else
                    {
                        // Par is still printed and still counted in the CAP total when no
                        // prediction exists.
                        itemList.Add(new string[]
                        {
                           itemRecord.RecKey, itemNameArray[0], columnsArray[0], par.ToString(), 
                           "N/A", "N/A", "N/A"
                        });

                    }

                    // A continuation row is added only when there is a second name piece or
                    // leftover columns, and it fills just the ITEM and COLS positions.
                    if (!string.IsNullOrEmpty(itemNameArray[1]) || !string.IsNullOrEmpty(columnsArray[1]))
                        itemList.Add(new string[] { "", itemNameArray[1], columnsArray[1] });

                    if (!string.IsNullOrEmpty(itemNameArray[2]))
                        itemList.Add(new string[] { "", itemNameArray[2] });

                    // Cases to fill and par are summed across all families for the TOTAL row.
                    qtyInCases += predictedVendInfo != null ? predictedVendInfo.QtyToFill : 0;
                    qtyPar += par;

                    // Accumulated on every pass, so each family's cases to fill use that family's
                    // own case count. Example: 4 cases to fill for a family of 24 per case adds
                    // 96 units.
                    qtyInUnits += levels.Any() && predictedVendInfo != null ? predictedVendInfo.QtyToFill * mobileCache.MobileDownload.ItemRecord(levels.First().ItemNid).AltPackCasecount : 0;
                }

                itemList.Add(new string[] { EightyProportionalUnders });

                // The total fill rate is units to fill over total par. Example: 96 units against a
                // par of 240 gives 40%. With zero par it prints 0% and the division is not
                // attempted. The CAP and SPD positions hold TOTAL and blank.
                itemList.Add(new string[] { "", "", "", "TOTAL",
                    "", (qtyPar != 0 ? sollevik.Numbers.Round(((decimal)qtyInUnits / (decimal)qtyPar) * 100, 0) : 0).ToString() + "%", qtyInCases.ToString() });

                itemList.Add(new string[] { EightyProportionalUnders });


                // Build send back lines.
                PrintReport.SectionLines sendbackLines = routeCard.AddSection(new string[] { "L5", "L15" });

                // Delivery instructions and the invoice note are trimmed and split into lines of
                // at most 50. A null value becomes an empty string before splitting.
                List<string> customerLines = GetSplitLines(50, cus.CusDeliveryInstruction != null ? cus.CusDeliveryInstruction.Trim() : "");
                List<string> dispatchLines = GetSplitLines(50, order.InvoiceNote != null ? order.InvoiceNote.Trim() : "");


                // Rows 0 and 1 are blank and the label is on row 2, which is why the cash box
                // covers rows 2 to 4.
                sendbackLines.AddBlankLines(2);
                sendbackLines.Add(new string[] { "", "CASH METER READING:" });
                sendbackLines.AddBox(2, 4, 40, 78, "");
                sendbackLines.AddBlankLines(2);

                sendbackLines.Add(new string[] { "", "UNIT METER READING:" });
                // The unit label falls on row 5 after two blank rows, matching the box from 5 to
                // 7.
                sendbackLines.AddBox(5, 7, 40, 78, "");
                sendbackLines.AddBlankLines(3);

                sendbackLines.Add(new string[] { "OUTLET COMMENTS:" });
                // The box spans rows 9 to 24: the heading on row 9, a blank row 10, then room for
                // 14 text rows, 11 through 24.
                sendbackLines.AddBox(9, 24, 2, 78, "");
                sendbackLines.Add(new string[] { });
                foreach (string line in customerLines)
                    sendbackLines.Add(new string[] { "  " + line });

                // The padding keeps the next heading on row 25. Example: 3 instruction lines add
                // 11 blank rows. With more than 14 lines no padding is added, and the next heading
                // moves down.
                int remainingSpace = (14 - customerLines.Count);
                if (remainingSpace > 0)
                    sendbackLines.AddBlankLines(remainingSpace);

                sendbackLines.Add(new string[] { "DISPATCHER COMMENTS:" });
                // The dispatcher box uses the same layout as the outlet box: heading on row 25, a
                // blank row, then 14 text rows ending at row 40.
                sendbackLines.AddBox(25, 40, 2, 78, "");
                sendbackLines.Add(new string[] { });
                foreach (string line in dispatchLines)
                    sendbackLines.Add(new string[] { "  " + line });

                remainingSpace = (14 - dispatchLines.Count);
                if (remainingSpace > 0)
                    sendbackLines.AddBlankLines(remainingSpace);

                // Only the heading row is added for driver comments, so the box from 41 to 56 is
                // left empty for handwriting.
                sendbackLines.Add(new string[] { "DRIVER COMMENTS: (For additional room, use back of report)" });
                sendbackLines.AddBox(41, 56, 2, 78, "");

                // The route card report is paired with the caller's PrintInfo to form the request.
                return new PrintRequest(pi, routeCard);
            }
        }
        #endregion ThermalRouteCard Class

        #region ThermalInvoicePackNetOptionUpcOptionItemNum
        private partial class ThermalInvoicePackNetOptionUpcOptionItemNum
        {
            /// <summary>
            /// Generate overwrites this value on every call, before any invoice lines are written.
            /// </summary>
            private bool includeUPCItemNum = false;

            /// <summary>
            /// The report is owned by the caller. The shared invoice header, Header, Body and
            /// Footer each append sections to it, in that order.
            /// </summary>
            public void Generate(PrintReport report, PrintInfo pi, sollevik.PricingLogic.Order o, List<MobileDatabase.MobilePayment> p, bool includeUPCItemNum)
            {
                this.includeUPCItemNum = includeUPCItemNum;

                SpoolInvoiceHeaderLines(pi, report, o.CompanyNid, null);
                Header(pi, o, report);
                Body(pi, o, report);
                Footer(pi, o, p, report);
            }

            /// <summary>
            /// Header gives placeholder text to every value that may be unset, so no header row is
            /// left blank in the value position.
            /// </summary>
            private void Header(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report)
            {
                // An order not yet delivered (MinValue date) shows the current time instead.
                DateTime deliveredDateTime = (o.DeliveredDate == DateTime.MinValue) ? DateTime.Now : o.DeliveredDate;
                string cusPhoneNumber = pi.GetCusPhoneNumber(o.ToCusNid);
                string deliveredDateTimeFormatted = String.Format("{0:MM/dd/yy hh:mmtt}", deliveredDateTime);
                string shipCityStateZip = String.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
                // An empty license number prints Not on file, and the expiration line below then
                // prints N/A instead of a date.
                string userFacingLicenseNo = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? pi.GetCusLiquorLicenseNumber(o.ToCusNid) : "Not on file";
                string liqLicenseExpDateFormatted = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? String.Format("{0:MM/dd/yy}", pi.GetCusLiquorLicenseExpirationDate(o.ToCusNid)) : "N/A";
                // A zero employee or terms nid means none is assigned, so Not on file is printed
                // instead of the name.
                string soldBy = o.SlsEmpNid == 0 ? "Not on file" : o.SlsEmpRecName;
                string terms = o.PaymentTermsNid == 0 ? "Not on file" : o.PaymentTermsRecName;
                string cusStoreNum = String.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)) ? "Not on file" : pi.GetCusStoreNum(o.ToCusNid);

                // The four columns form two label/value pairs. The address sits on the left, and
                // labels such as Phone, Account and Store sit on the right.
                PrintReport.SectionLines headerSection = report.AddSection(new string[] { "L1", "L12", "R57", "L58" });
                headerSection.Add(new string[] { });

                // The customer name gets its own row only when it differs from the first ship
                // address line, so the same text is never printed twice.
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    headerSection.Add(new string[] { o.ToCusRecName, string.Empty, string.Empty });
                    headerSection.Add(new string[] { o.ShipAdr1, string.Empty, "Phone", cusPhoneNumber });
                }
                else
                {
                    headerSection.Add(new string[] { o.ShipAdr1, string.Empty, "Phone", cusPhoneNumber });
                }

                headerSection.Add(new string[] { o.ShipAdr2, string.Empty, "Account", o.ToCusRecKey });
                headerSection.Add(new string[] { shipCityStateZip, string.Empty, "Store", cusStoreNum });
                headerSection.Add(new string[] { string.Empty, string.Empty, "Terms", terms });

                headerSection.Add(new string[] { });
                headerSection.Add(new string[] { "Sold by", soldBy, "Invoice", o.OrderNumber.ToString() });
                headerSection.Add(new string[] { "Driver", o.DrvEmpRecName, "PO", o.PoNumber });
                headerSection.Add(new string[] { "Truck", o.TrkRecName, "License", userFacingLicenseNo });
                headerSection.Add(new string[] { "Delivered", deliveredDateTimeFormatted, "Expires", liqLicenseExpDateFormatted });

                // Permits are written after the header rows, using the same header section.
                PrintPermitsOnFile(pi, o.ToCusNid, report, headerSection);
            }

            /// <summary>
            /// Order lines are printed in three groups, delivered, free and returned, and each
            /// group gets a title only when it has lines. The title style depends on which other
            /// groups are present.
            /// </summary>
            private void Body(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report)
            {
                List<int> deliveredIndices, freeIndices, returnedIndices;
                // The three lists hold indexes into o.OrderLines, not copies of the lines.
                SplitDelFreeReturns(pi, o, out deliveredIndices, out freeIndices, out returnedIndices);

                PrintReport.SectionLines orderTitleSection = report.AddSection(new string[] { "L1" });

                if (deliveredIndices.Count > 0)
                {
                    // When other groups follow, the title is set off by a rule line. When
                    // delivered is the only group, it gets two blank rows and a trailing underline
                    // instead.
                    if (freeIndices.Count > 0 || returnedIndices.Count > 0)
                    {
                        orderTitleSection.Add(new string[] { });
                        orderTitleSection.Add(new string[] { EightyProportionalUnders });
                        orderTitleSection.Add(new string[] { "DELIVERED PRODUCTS" });
                        orderTitleSection.Add(new string[] { });
                    }
                    else
                    {
                        orderTitleSection.Add(new string[] { });
                        orderTitleSection.Add(new string[] { });
                        orderTitleSection.Add(new string[] { "DELIVERED PRODUCTS  ______________________________" });
                        orderTitleSection.Add(new string[] { });
                    }

                    // Indexes are turned back into order lines for printing and for the delivered
                    // subtotal.
                    sollevik.PricingLogic.OrderLine[] deliveredOrderLines = deliveredIndices.Select(index => o.OrderLines[index]).ToArray();
                    PrintOrderLinesToReport(deliveredOrderLines, pi, report);
                    PrintSubtotalLinesToReport(report, deliveredOrderLines, SubtotalsType.Delivered);
                }

                if (freeIndices.Count > 0)
                {
                    PrintReport.SectionLines orderTitle2Section = report.AddSection(new string[] { "L1" });

                    if (deliveredIndices.Count == 0)
                    {
                        // When nothing was delivered, free lines are titled as delivered products.
                        // With the Illinois tax plugin installed, the tag reads IN LIEU OF
                        // DISCOUNT instead of FREE.
                        string freeText = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : "FREE";
                        if (returnedIndices.Count > 0)
                        {
                            orderTitle2Section.Add(new string[] { });
                            orderTitle2Section.Add(new string[] { EightyProportionalUnders });
                            orderTitle2Section.Add(new string[] { string.Format("DELIVERED PRODUCTS [{0}]", freeText) });
                            orderTitle2Section.Add(new string[] { });
                        }
                        else
                        {
                            orderTitle2Section.Add(new string[] { });
                            orderTitle2Section.Add(new string[] { });
                            // With the plugin, 15 extra underscores follow the tag's 15
                            // underscores.
                            orderTitle2Section.Add(new string[] { string.Format("DELIVERED PRODUCTS [{0}]  _______________{1}", freeText, (pi.IsIllinoisTaxPluginInstalled ? "_______________" : "")) });
                            orderTitle2Section.Add(new string[] { });
                        }
                    }
                    else
                    {
                        // When free lines follow delivered lines, they get a plain heading and no
                        // rule line.
                        string freeText = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : "FREE PRODUCTS";
                        orderTitle2Section.Add(new string[] { });
                        orderTitle2Section.Add(new string[] { String.Format("{0}", freeText) });
                        orderTitle2Section.Add(new string[] { });
                    }

                    sollevik.PricingLogic.OrderLine[] freeOrderLines = freeIndices.Select(index => o.OrderLines[index]).ToArray();
                    PrintOrderLinesToReport(freeOrderLines, pi, report);
                    PrintSubtotalLinesToReport(report, freeOrderLines, SubtotalsType.Free);
                }

                // Delivered and free gallons are combined into one case and keg subtotal. Returns
                // are handled on their own below.
                if (deliveredIndices.Count > 0 || freeIndices.Count > 0)
                {
                    // Lines with no item, discount-only lines and lines used on a service ticket
                    // carry no gallons. Every other line contributes shipped cases times gallons
                    // per case.
                    decimal deliveredGallons = deliveredIndices.Select(orderLineIndex => o.OrderLines[orderLineIndex])
                                                           .Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket)
                                                           .Sum(y => (decimal)y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));

                    decimal freeGallons = freeIndices.Select(orderLineIndex => o.OrderLines[orderLineIndex])
                                                           .Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket)
                                                           .Sum(y => (decimal)y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));

                    // Example: 10 delivered cases at 5 gallons plus 2 free cases at 5 gallons give
                    // 60.
                    decimal totalGallons = deliveredGallons + freeGallons;

                    CaseKegSubtotals(pi, o, report, totalGallons, SubtotalsType.DeliveredAndFree);
                }

                // The returned title has a rule line when other groups were printed above it, and
                // an underline style when returns are the only group.
                if (returnedIndices.Count > 0)
                {
                    PrintReport.SectionLines orderTitleSection2 = report.AddSection(new string[] { "L1" });

                    if (deliveredIndices.Count > 0 || freeIndices.Count > 0)
                    {
                        orderTitleSection2.Add(new string[] { });
                        orderTitleSection2.Add(new string[] { EightyProportionalUnders });
                        orderTitleSection2.Add(new string[] { "RETURNED PRODUCTS" });
                        orderTitleSection2.Add(new string[] { });
                    }
                    else
                    {
                        orderTitleSection2.Add(new string[] { });
                        orderTitleSection2.Add(new string[] { });
                        orderTitleSection2.Add(new string[] { "RETURNED PRODUCTS  ______________________________" });
                        orderTitleSection2.Add(new string[] { });
                    }


                    sollevik.PricingLogic.OrderLine[] returnedOrderLines = returnedIndices.Select(index => o.OrderLines[index]).ToArray();
                    PrintOrderLinesToReport(returnedOrderLines, pi, report);
                    PrintSubtotalLinesToReport(report, returnedOrderLines, SubtotalsType.Returned);

                    decimal returnedGallons = returnedIndices.Select(orderLineIndex => o.OrderLines[orderLineIndex])
                                                           .Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket)
                                                           .Sum(y => (decimal)y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));

                    // Returned gallons are passed as a negative value. Example: 2 cases at 15.5
                    // gallons give -31.
                    CaseKegSubtotals(pi, o, report, -returnedGallons, SubtotalsType.Returned);
                }
            }

        }
        #endregion ThermalInvoicePackNetOptionUpcOptionItemNum

    }
}
