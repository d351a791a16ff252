/*
 * Builds a picklist print request for one order: it gathers pick data, writes a header with the
 * order number, driver, customer and the current time, and then writes either an empty-order
 * notice or delivery and pickup bodies, each followed by quantity totals and then a footer. Both
 * bodies come from SpoolThermalPicklistContent, which picks one of three layouts: items grouped by
 * package with a quantity total per package, a flat list in sort order, or groups under the sorted
 * dictionary keys. The request is returned with the order attached and signature printing turned
 * off.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobilePrinting
{
    public class ThermalPickList
    {
        public static PrintRequest Generate(PrintInfo pi, sollevik.PricingLogic.Order o, string driverRecName)
		{
            var report = new PrintReport(PrintReportType.PickList);
            
			// CollectPickData must run before HasPickups, HasDeliveries, ToBeDelivered or
			// ToBePickedUp are read below.
			var pickDataCollector = new Spooler.PickDataCollector();
			pickDataCollector.CollectPickData(pi, o);

			var cusName = pi.GetCusRecName(o.ToCusNid);
			var cusKey = pi.GetCusRecKey(o.ToCusNid);
            // Read once and passed to both body calls; it matters only when package grouping is
            // off, because that branch is tested first.
            bool hasDeliverySequences = pi.HasItemDeliverySequences;

            PrintReport.SectionLines section;

            // Print out the order header section
            section = report.AddSection("L1");
            section.Add();
            section.Add();
            section.Add(string.Format("PICKLIST FOR ORDER {0} DRIVER:{1}", o.OrderNumber, driverRecName));
			section.Add();

            // "hh:mmt" gives a 12-hour time with a one-letter AM/PM designator, so 3:07 PM on 5
            // March 2024 prints as "03/05/24 03:07P".
            section.Add(string.Format("{0} - @ {1:MM/dd/yy hh:mmt}", cusName + "[" + cusKey + "]", DateTime.Now));
            section.Add();

            // With neither pickups nor deliveries, this notice replaces the bodies, and the footer
            // is not written either.
            if (!pickDataCollector.HasPickups && !pickDataCollector.HasDeliveries)
            {
                section = report.AddSection("C40");
                section.Add();
                section.Add("__________________________________________________________________");
                section.Add("There are no items on the invoice");
                section.Add("to be delivered or to be picked up!");
                section.Add("__________________________________________________________________");
            }
            else // not an empty order
            {
                // Print out the body of the deliveries
                if (pickDataCollector.HasDeliveries)
                {
                    section = report.AddSection("C40");
                    section.Add();
                    section.Add("__________________________________________________________________");
                    section.Add("Items to be delivered");

                    SpoolThermalPicklistContent(report, pickDataCollector.ToBeDelivered, hasDeliverySequences, pi.HHPicklistsGroupByPackage);

                    // The totals go in their own two-column section, and each line is added only
                    // when its quantity is above zero; for example 4 cases, 0 kegs and 1 other
                    // print only "Cases: 4" and "Other: 1".
                    section = report.AddSection("R10", "L12");
                    section.Add();
                    section.Add("------------");

                    if (o.XSoldCasesQty > 0)
                        section.Add("Cases:", o.XSoldCasesQty.ToString());
                    if (o.XSoldKegsQty > 0)
                        section.Add("Kegs:", o.XSoldKegsQty.ToString());
                    if (o.XSoldOtherQty > 0)
                        section.Add("Other:", o.XSoldOtherQty.ToString());
                }

                // Print out the body of the pickups
                if (pickDataCollector.HasPickups)
                {
                    section = report.AddSection("C40");
                    section.Add();
                    section.Add("__________________________________________________________________");
                    section.Add("Items to be picked up");

                    SpoolThermalPicklistContent(report, pickDataCollector.ToBePickedUp, hasDeliverySequences, pi.HHPicklistsGroupByPackage);

                    // Unlike the delivery totals, no blank line or dashed rule comes before these
                    // returned quantities.
                    section = report.AddSection("R10", "L12");
                    if (o.XReturnedCasesQty > 0)
                        section.Add("Cases:", o.XReturnedCasesQty.ToString());
                    if (o.XReturnedKegsQty > 0)
                        section.Add("Kegs:", o.XReturnedKegsQty.ToString());
                    if (o.XReturnedOtherQty > 0)
                        section.Add("Other:", o.XReturnedOtherQty.ToString());
                }

                // Print out the order footer section
                section = report.AddSection("C40");
                // The footer rules are written only for non-empty orders.
                section.Add("__________________________________________________________________");
                section.Add("__________________________________________________________________");
            }

            // The order goes along with the request, and signature printing is switched off
            // explicitly for picklists.
            var req = new PrintRequest(pi,report);
            req.Order = o;
            req.PrintSignatureOnOrder = false;
            return req;
        }

        /// <summary>
        /// Adds a report section to the report with columns
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        private static PrintReport.SectionLines AddReportSection(PrintReport report)
        {
            // Item rows fill five of these six columns, with the first left empty for category
            // titles; only the dashed rule under each package group reaches the sixth column.
            return report.AddSection("L1", "R13", "L16", "L23", "L38", "R65");
        }

        private static void SpoolThermalPicklistContent(PrintReport report, Dictionary<string, List<Spooler.PickData>> content, bool useSeqOverride, bool groupByPackage)
        {
            // This section holds the column headings; every group or item below starts a fresh
            // section by calling AddReportSection again.
            PrintReport.SectionLines section = AddReportSection(report);


            // The keys are sorted ascending, but only the category branch uses them.
            var titles = new List<string>(content.Keys);
            titles.Sort();

            section.Add();
            section.Add(string.Empty, "Qty", "Pack", "Item number", "Item description");
            section.Add(string.Empty, "-------", "-------", "-----------------", "------------------------");

            // group by package
            if (groupByPackage)
            {
                // All lists are flattened whatever their key, ordered by SortOrder, and grouped by
                // PackageName. GroupBy keeps the order in which each package first appears, and
                // items inside a group keep the sorted order.
                var packageGroups = content.SelectMany(x => x.Value)
                                .OrderBy(x => x.SortOrder)
                                .GroupBy(x => x.PackageName);

                foreach (var packageGroup in packageGroups)
                {
                    section = AddReportSection(report);

                    int quantity = 0;
                    // Counts down so that a blank line separates items but none follows the last;
                    // with 3 items, blanks come after the first and second only.
                    int groupItemsLeft = packageGroup.Count();
                    foreach (var pickInfo in packageGroup)
                    {
                        groupItemsLeft -= 1;

                        string name1;
                        string name2;
                        string name3;
                        // The record name is split into three pieces at width 32. The first always
                        // goes on the item row; the second and third become continuation rows only
                        // when they are not blank after trimming.
                        Spooler.SplitRecName(pickInfo.RecName, 32, out name1, out name2, out name3);

                        section.Add(string.Empty, pickInfo.Qty.ToString(), pickInfo.PackName, pickInfo.RecKey, name1);
                        if (!string.IsNullOrEmpty(name2.Trim()))
                        {
                            section.Add(string.Empty, string.Empty, string.Empty, string.Empty, name2);
                        }

                        if (!string.IsNullOrEmpty(name3.Trim()))
                        {
                            section.Add(string.Empty, string.Empty, string.Empty, string.Empty, name3);
                        }

                        // Quantities add up per package, so items of 2 and 5 of package "case"
                        // print a total row of "7 CASE" under the rule.
                        quantity += pickInfo.Qty;

                        if (groupItemsLeft != 0)
                            section.Add();
                    }

                    // print the line
                    section.Add(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, "----------------------------------------------");
                    // print the quantity
                    section.Add(string.Empty, quantity.ToString(), packageGroup.Key.ToUpper());
                    section.Add();
                }
            }
            // use delivery sequences value in Msg table
            else  if (useSeqOverride)
            {    
                // Dictionary keys are ignored; every item is ordered by SortOrder, gets its own
                // section and is followed by an empty line.
                var items = content.SelectMany(x => x.Value)
                                .OrderBy(x => x.SortOrder);

                // build the pickSection
                foreach (Spooler.PickData pickInfo in items)
                {
                    section = AddReportSection(report);

                    string name1;
                    string name2;
                    string name3;
                    Spooler.SplitRecName(pickInfo.RecName, 32, out name1, out name2, out name3);

                    section.Add(string.Empty, pickInfo.Qty.ToString(), pickInfo.PackName, pickInfo.RecKey, name1);
                    if (!string.IsNullOrEmpty(name2.Trim()))
                    {
                        section.Add(string.Empty, string.Empty, string.Empty, string.Empty, name2);
                    }

                    if (!string.IsNullOrEmpty(name3.Trim()))
                    {
                        section.Add(string.Empty, string.Empty, string.Empty, string.Empty, name3);
                    }

                    section.Add(string.Empty);
                }
            }
            else // group by category name
            {
                // build the pickSection
                foreach (string title in titles)
                {
                    section = AddReportSection(report);

                    List<Spooler.PickData> pickDatas;
                    // Every title came from content.Keys and content is not changed here, so this
                    // lookup finds each one.
                    if (content.TryGetValue(title, out pickDatas))
                    {
                        // The key is printed as a title row in the first column, and its items
                        // follow in list order without being sorted again.
                        section.Add(title, string.Empty, string.Empty, string.Empty, string.Empty);
                        foreach (var pickInfo in pickDatas)
                        {
                            string name1;
                            string name2;
                            string name3;
                            Spooler.SplitRecName(pickInfo.RecName, 32, out name1, out name2, out name3);

                            section.Add(string.Empty, pickInfo.Qty.ToString(), pickInfo.PackName, pickInfo.RecKey, name1);
                            if (!string.IsNullOrEmpty(name2.Trim()))
                            {
                                section.Add(string.Empty, string.Empty, string.Empty, string.Empty, name2);
                            }

                            if (!string.IsNullOrEmpty(name3.Trim()))
                            {
                                section.Add(string.Empty, string.Empty, string.Empty, string.Empty, name3);
                            }

                            section.Add();
                        }
                        // A second blank line closes each category, after the blank that follows
                        // its last item.
                        section.Add();
                    }
                }
            }
        }
    }
}
