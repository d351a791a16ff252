/*
 * Prints the body of a thermal invoice for one order as up to three tables: delivered, free and
 * returned lines, each group picked by a list of indexes into the order's lines. PrintBodySections
 * first totals each group: gallon amount, gross, discount, deposit and net, plus CRV and unit
 * counts per container type when the California plugin is installed. It then adds report sections
 * in a fixed order: the delivered table and subtotal, the free table and subtotal, one case/keg
 * subtotal for delivered plus free, and the returned table with its subtotal and case/keg
 * subtotal. LineWriter prints the rows, and Subtotal and CaseKegSubtotals receive the precomputed
 * sums, with returned figures passed as negative values.
 */
using System.Linq;
using CommonTypes;
using System.Collections.Generic;
using sollevik.PricingLogic;
using MobileDatabase;

namespace MobilePrinting
{
    public static partial class Spooler
    {

        private partial class ThermalInvoiceSingleLineNoUpc
        {
            /// <summary>
            /// Each index list may be empty, and an empty list skips that group's table and
            /// subtotal. The indexes are used directly against o.OrderLines, so every entry must
            /// point at an existing line.
            /// </summary>
            private void PrintBodySections(PrintInfo pi, Order o, PrintReport report, List<int> deliveredIndexes, List<int> freeIndexes, List<int> returnedIndexes)
            {
                // The query is deferred, so each Where/Sum below walks the index list again and
                // reads o.OrderLines at that moment.
                IEnumerable<OrderLine> deliveredOrderLines = deliveredIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                // Gallon amount is cases shipped times gallons per case, so 10 cases at 5.16
                // gallons per case add 51.6. Discount-only lines and lines used on a service
                // ticket add nothing here.
                decimal deliveredBeverageAmount = deliveredOrderLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => (y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid)));
                // Gross, discount, deposit and net keep discount-only and service-ticket lines.
                // Lines with ItemNid zero are the only ones left out of every total, yet
                // LineWriter still prints them.
                decimal deliveredBeverageGross = deliveredOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                decimal deliveredBeverageTotalDiscount = deliveredOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                decimal deliveredBeverageTotalDeposit = deliveredOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                decimal deliveredBeverageNet = deliveredOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);

                // Free lines use the same formulas as delivered lines, so their totals are
                // computed and passed on separately.
                IEnumerable<OrderLine> freeOrderLines = freeIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                decimal freeBeverageAmount = freeOrderLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => (y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid)));
                decimal freeBeverageGross = freeOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                decimal freeBeverageTotalDiscount = freeOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                decimal freeBeverageTotalDeposit = freeOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                decimal freeBeverageNet = freeOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);

                // Returned sums are built positive here and negated at the Subtotal and
                // CaseKegSubtotals calls, except the CRV and keg dictionaries, which are negated
                // as they are built.
                IEnumerable<OrderLine> returnedOrderLines = returnedIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                decimal returnedBeverageAmount = returnedOrderLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => (y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid)));
                decimal returnedBeverageGross = returnedOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                decimal returnedTotalDiscount = returnedOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                decimal returnedTotalDeposit = returnedOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                decimal returnedBeverageNet = returnedOrderLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);

                // Delivered and free gallons are merged because one case/keg subtotal covers both
                // groups.
                decimal deliveredAndFreeBeverageAmount = deliveredBeverageAmount + freeBeverageAmount;

                // These start empty so that, without the California plugin, the CRV sums passed to
                // Subtotal are zero and the merge loops add nothing.
                Dictionary<int, decimal> deliveredTotalCrvByContainerType = new Dictionary<int, decimal>();
                Dictionary<int, decimal> freeTotalCrvByContainerType = new Dictionary<int, decimal>();
                Dictionary<int, decimal> returnedTotalCrvByContainerType = new Dictionary<int, decimal>();

                Dictionary<int, int> qtyKegsDelivered = new Dictionary<int, int>();
                Dictionary<int, int> qtyKegsFree = new Dictionary<int, int>();
                Dictionary<int, int> qtyKegsReturned = new Dictionary<int, int>();

                //California CRV. Only calculates is a California CRV plugin is installed.
                if (pi.IsCaliforniaTaxPluginInstalled)
                {
                    // Lines are grouped by container type, with type zero skipped, so each key
                    // appears once. For example, two lines of type 7 with CRV 0.60 each become {7:
                    // 1.20}.
                    deliveredTotalCrvByContainerType = deliveredOrderLines
                        .Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0)
                        .ToLookup(x => x.CrvContainerTypeNid)
                        .ToDictionary(
                            x => x.Key
                            , x => x.Sum(y => y.XUnitCRV));

                    freeTotalCrvByContainerType = freeOrderLines
                        .Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0)
                        .ToLookup(x => x.CrvContainerTypeNid)
                        .ToDictionary(
                            x => x.Key
                            , x => x.Sum(y => y.XUnitCRV));

                    // The returned CRV is negated here, so it is passed on unchanged later, unlike
                    // the other returned totals.
                    returnedTotalCrvByContainerType = returnedOrderLines
                        .Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0)
                        .ToLookup(x => x.CrvContainerTypeNid)
                        .ToDictionary(
                            x => x.Key
                            , x => -x.Sum(y => y.XUnitCRV));

                    // Units per container type are cases shipped times units per case, so 3 cases
                    // of 24 units give 72 under that type's key.
                    qtyKegsDelivered = deliveredOrderLines
                        .Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0)
                        .ToLookup(x => x.CrvContainerTypeNid)
                        .ToDictionary(
                            x => x.Key
                            , x => x.Sum(y => (y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid))));

                    qtyKegsFree = freeOrderLines
                        .Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0)
                        .ToLookup(x => x.CrvContainerTypeNid)
                        .ToDictionary(
                            x => x.Key
                            , x => x.Sum(y => (y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid))));

                    // The quantity is negated, so 3 returned cases of 24 units give -72.
                    qtyKegsReturned = returnedOrderLines
                        .Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0)
                        .ToLookup(x => x.CrvContainerTypeNid)
                        .ToDictionary(
                            x => x.Key
                            , x => x.Sum(y => ((-y.QtyShipped) * pi.GetItemUnitsPerCase(y.ItemNid))));
                }

                // The seven column specifications match the seven headings written below, and
                // every table in this method uses the same layout.
                PrintReport.SectionLines section = report.AddSection("L1", "R13", "L15", "R56", "R63", "R71", "R80");
                // Collision prevention is set for each adjacent pair of the seven columns, 0–1
                // through 5–6.
                section.PreventCollisionBetween(0, 1);
                section.PreventCollisionBetween(1, 2);
                section.PreventCollisionBetween(2, 3);
                section.PreventCollisionBetween(3, 4);
                section.PreventCollisionBetween(4, 5);
                section.PreventCollisionBetween(5, 6);

                if (deliveredIndexes.Count > 0)
                {
                    // When another table will also print, the heading is a separator rule plus a
                    // bare title. When delivered is the only table, it gets two blank lines and an
                    // underlined title.
                    if (returnedIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        section.Add();
                        section.Add(EightyProportionalUnders);
                        section.Add("DELIVERED PRODUCTS");
                        section.Add();
                    }
                    else
                    {
                        section.Add();
                        section.Add();
                        section.Add("DELIVERED PRODUCTS  ______________________________");
                        section.Add();
                    }


                    section.Add("ITEM "
                        , "QTY"
                        , "DESCRIPTION"
                        , "PRICE"
                        , "DISC"
                        , "DPST"
                        , "AMOUNT");

                    // The CRV caption sits under the DPST column, on its own row, only when the
                    // California plugin is installed.
                    if (pi.IsCaliforniaTaxPluginInstalled)
                    {
                        section.Add(""
                            , ""
                            , ""
                            , ""
                            , ""
                            , "CRV"
                            , "");
                    }

                    section.Add();

                    // Every delivered index is printed, including lines that the totals above
                    // skip.
                    foreach (int orderlineIndex in deliveredIndexes)
                    {
                        LineWriter(pi, section, o.OrderLines[orderlineIndex]);
                    }

                    // The CRV passed here is the sum over all container types, which is zero
                    // without the plugin.
                    Subtotal(pi, o, report, deliveredBeverageGross, deliveredBeverageTotalDiscount, deliveredBeverageTotalDeposit, deliveredBeverageNet
                        , deliveredTotalCrvByContainerType.Sum(x => x.Value), SubtotalsType.Delivered);
                }

                if (freeIndexes.Count > 0)
                {
                    // Free lines get their own section, although the variable is named
                    // deliveredSection.
                    PrintReport.SectionLines deliveredSection = report.AddSection("L1", "R13", "L15", "R56", "R63", "R71", "R80");
                    deliveredSection.PreventCollisionBetween(0, 1);
                    deliveredSection.PreventCollisionBetween(1, 2);
                    deliveredSection.PreventCollisionBetween(2, 3);
                    deliveredSection.PreventCollisionBetween(3, 4);
                    deliveredSection.PreventCollisionBetween(4, 5);
                    deliveredSection.PreventCollisionBetween(5, 6);
                    // Without a delivered table, the free lines take the full "DELIVERED PRODUCTS"
                    // heading with a tag. Otherwise they get only a banner under the earlier
                    // table.
                    if (deliveredIndexes.Count == 0)
                    {
                        // The Illinois plugin takes precedence. Otherwise one specific database
                        // number gets an empty tag, and every other database gets "[FREE]".
                        string freetext = pi.IsIllinoisTaxPluginInstalled ? "[IN LIEU OF DISCOUNT]" : pi.MiretoDatabaseNumber == "NH-1581-3041" ? "" : "[FREE]";
                        if (returnedIndexes.Count > 0)
                        {
                            deliveredSection.Add();
                            deliveredSection.Add(EightyProportionalUnders);
                            deliveredSection.Add(string.Format("DELIVERED PRODUCTS {0}", freetext));
                            deliveredSection.Add();
                        }
                        else
                        {
                            deliveredSection.Add();
                            deliveredSection.Add();
                            // In the cases where the tag is empty or is the Illinois tag, a second
                            // run of fifteen underscores extends the underline.
                            deliveredSection.Add(string.Format("DELIVERED PRODUCTS {0}  _______________{1}", freetext, pi.IsIllinoisTaxPluginInstalled || pi.MiretoDatabaseNumber == "NH-1581-3041" ? "_______________" : ""));
                            deliveredSection.Add();
                        }
                        deliveredSection.Add("ITEM "
                            , "QTY"
                            , "DESCRIPTION"
                            , "PRICE"
                            , "DISC"
                            , "DPST"
                            , "AMOUNT");

                        if (pi.IsCaliforniaTaxPluginInstalled)
                        {
                            deliveredSection.Add(""
                                , ""
                                , ""
                                , ""
                                , ""
                                , "CRV"
                                , "");
                        }
                        deliveredSection.Add();
                    }
                    else
                    {
                        // The banner goes in the description column, and the column headings are
                        // not repeated because the delivered table already printed them.
                        string bodytext = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : pi.MiretoDatabaseNumber == "NH-1581-3041" ? "PRODUCTS" : "FREE PRODUCTS";
                        deliveredSection.Add();
                        deliveredSection.Add(string.Empty, string.Empty, string.Format("*** {0} ***", bodytext));
                        deliveredSection.Add();
                    }
                    foreach (int orderlineIndex in freeIndexes)
                    {
                        LineWriter(pi, deliveredSection, o.OrderLines[orderlineIndex]);
                    }

                    // The free subtotal is printed right after the free rows, before the combined
                    // case/keg subtotal.
                    Subtotal(pi, o, report, freeBeverageGross, freeBeverageTotalDiscount, freeBeverageTotalDeposit, freeBeverageNet
                        , freeTotalCrvByContainerType.Sum(x => x.Value), SubtotalsType.Free);
                }

                //Case / Keg only subtotals
                if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                {
                    // Delivered entries are copied and free entries are then added per container
                    // type. For example, delivered {7: 1.20} and free {7: 0.30, 9: 0.10} give {7:
                    // 1.50, 9: 0.10}.
                    Dictionary<int, decimal> deliveredAndFreeTotalCrvByContainerType = new Dictionary<int, decimal>();
                    foreach (KeyValuePair<int, decimal> entry in deliveredTotalCrvByContainerType)
                    {
                        if (deliveredAndFreeTotalCrvByContainerType.ContainsKey(entry.Key))
                            deliveredAndFreeTotalCrvByContainerType[entry.Key] += entry.Value;
                        else
                            deliveredAndFreeTotalCrvByContainerType[entry.Key] = entry.Value;
                    }
                    foreach (KeyValuePair<int, decimal> entry in freeTotalCrvByContainerType)
                    {
                        if (deliveredAndFreeTotalCrvByContainerType.ContainsKey(entry.Key))
                            deliveredAndFreeTotalCrvByContainerType[entry.Key] += entry.Value;
                        else
                            deliveredAndFreeTotalCrvByContainerType[entry.Key] = entry.Value;
                    }

                    // Unit counts are merged the same way, so one container type's delivered and
                    // free units end up under a single key.
                    Dictionary<int, int> deliveredAndFreeQtyContainers = new Dictionary<int, int>();
                    foreach (KeyValuePair<int, int> entry in qtyKegsDelivered)
                    {
                        if (deliveredAndFreeQtyContainers.ContainsKey(entry.Key))
                            deliveredAndFreeQtyContainers[entry.Key] += entry.Value;
                        else
                            deliveredAndFreeQtyContainers[entry.Key] = entry.Value;
                    }
                    foreach (KeyValuePair<int, int> entry in qtyKegsFree)
                    {
                        if (deliveredAndFreeQtyContainers.ContainsKey(entry.Key))
                            deliveredAndFreeQtyContainers[entry.Key] += entry.Value;
                        else
                            deliveredAndFreeQtyContainers[entry.Key] = entry.Value;
                    }

                    // This runs once if either delivered or free lines exist, after their
                    // subtotals and before any returned table.
                    CaseKegSubtotals(pi, o, report, deliveredAndFreeBeverageAmount, deliveredAndFreeTotalCrvByContainerType, deliveredAndFreeQtyContainers, SubtotalsType.DeliveredAndFree);
                }

                if (returnedIndexes.Count > 0)
                {
                    PrintReport.SectionLines returnedSection = report.AddSection("L1", "R13", "L15", "R56", "R63", "R71", "R80");
                    returnedSection.PreventCollisionBetween(0, 1);
                    returnedSection.PreventCollisionBetween(1, 2);
                    returnedSection.PreventCollisionBetween(2, 3);
                    returnedSection.PreventCollisionBetween(3, 4);
                    returnedSection.PreventCollisionBetween(4, 5);
                    returnedSection.PreventCollisionBetween(5, 6);
                    // The returned heading follows the same rule as the delivered one: a separator
                    // when an earlier table printed, otherwise an underlined title.
                    if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        returnedSection.Add();
                        returnedSection.Add(EightyProportionalUnders);
                        returnedSection.Add("RETURNED PRODUCTS");
                        returnedSection.Add();
                    }
                    else
                    {
                        returnedSection.Add();
                        returnedSection.Add();
                        returnedSection.Add("RETURNED PRODUCTS  ______________________________");
                        returnedSection.Add();
                    }

                    returnedSection.Add("ITEM "
                        , "QTY"
                        , "DESCRIPTION"
                        , "PRICE"
                        , "DISC"
                        , "DPST"
                        , "AMOUNT");

                    if (pi.IsCaliforniaTaxPluginInstalled)
                    {
                        returnedSection.Add(""
                            , ""
                            , ""
                            , ""
                            , ""
                            , "CRV"
                            , "");
                    }

                    returnedSection.Add();

                    // Each returned line is printed through LineWriter just as delivered lines
                    // are, so any sign handling for the row happens there.
                    foreach (int returnedItemIndex in returnedIndexes)
                    {
                        LineWriter(pi, returnedSection, o.OrderLines[returnedItemIndex]);
                    }

                    // Gross, discount, deposit and net are negated at this point. The CRV sum is
                    // already negative from its construction, so it is not negated again.
                    Subtotal(pi, o, report, -returnedBeverageGross, -returnedTotalDiscount, -returnedTotalDeposit, -returnedBeverageNet
                        , returnedTotalCrvByContainerType.Sum(x => x.Value), SubtotalsType.Returned);
                    // Only the gallon amount needs negating here, because the CRV and unit
                    // dictionaries for returns already hold negative values.
                    CaseKegSubtotals(pi, o, report, -returnedBeverageAmount, returnedTotalCrvByContainerType, qtyKegsReturned, SubtotalsType.Returned);
                }
            }
        }
    }
}
