/*
 * Prints the body of a thermal invoice: the order lines split into delivered, free and returned
 * groups, each group followed by its money subtotals. The caller passes three lists of indexes
 * into o.OrderLines. From these the method first works out all per-group totals and per-container
 * CRV figures, then builds one eight-column report section per group, writes the lines through
 * LineWriter, and passes the totals to Subtotal and CaseKegSubtotals. Delivered and free share one
 * combined case/keg subtotal. The returned group gets its own, with its figures sign-flipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MobileDatabase;
using System.Security.Cryptography;
using sollevik.PricingLogic;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoiceZalriroFormat
        {
            /// <summary>
            /// Each index list selects lines from o.OrderLines, and any list may be empty, which
            /// skips that group's section. Work happens in two phases: all totals are computed up
            /// front, then sections and subtotals are emitted in the order delivered, free,
            /// combined case/keg, returned.
            /// </summary>
            private void PrintBodySections(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report,
                    List<int> deliveredIndexes, List<int> freeIndexes, List<int> returnedIndexes)
            {
                // Materializes the delivered lines once so the five sums below can walk them
                // without repeating the index lookups.
                var orderlinesDelivered = deliveredIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]).ToArray();
                // Volume total: QtyShipped times pi.GetGallonsPerCase for each real item. Lines
                // with ItemNid 0, discount-only lines and lines used on a service ticket are
                // excluded. For example, 3 shipped at 15.5 per case adds 46.5.
                var deliveredCasesAndKegsTotal = orderlinesDelivered.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                // The money sums skip only ItemNid 0 lines, so discount-only and service-ticket
                // lines still count here even though they were left out of the volume total above.
                var deliveredExtendedTax = orderlinesDelivered.Where(x => x.ItemNid != 0).Sum(y => RollUpExtendedTax(y, y.XUnitPrice));
                var deliveredDiscountTotal = orderlinesDelivered.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                var deliveredDepositTotal = orderlinesDelivered.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                // The amount is rolled up the same way as the tax, but from the price net of
                // discount and including deposit, rather than from the plain unit price.
                var deliveredAmountTotal = orderlinesDelivered.Where(x => x.ItemNid != 0).Sum(y => RollUpExtendedTax(y, y.XUnitPriceLessDiscPlusDeposit));

                // The free group repeats exactly the same five calculations over its own lines.
                var orderlinesFree = freeIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]).ToArray();
                var freeCasesAndKegsTotal = orderlinesFree.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                var freeExtendedTax = orderlinesFree.Where(x => x.ItemNid != 0).Sum(y => RollUpExtendedTax(y, y.XUnitPrice));
                var freeDiscountTotal = orderlinesFree.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                var freeDepositTotal = orderlinesFree.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                var freeAmountTotal = orderlinesFree.Where(x => x.ItemNid != 0).Sum(y => RollUpExtendedTax(y, y.XUnitPriceLessDiscPlusDeposit));

                // The returned group computes its sums with their stored sign; the negation
                // happens where they are passed to Subtotal and CaseKegSubtotals.
                var orderlinesReturned = returnedIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]).ToArray();
                var returnedCasesAndKegsTotal = orderlinesReturned.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                var returnedExtendedTax = orderlinesReturned.Where(x => x.ItemNid != 0).Sum(y => RollUpExtendedTax(y, y.XUnitPrice));
                var returnedDiscountTotal = orderlinesReturned.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc);
                var returnedDepositTotal = orderlinesReturned.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                var returnedAmountTotal = orderlinesReturned.Where(x => x.ItemNid != 0).Sum(y => RollUpExtendedTax(y, y.XUnitPriceLessDiscPlusDeposit));

                // Returned lines are not part of this figure; they get their own case/keg subtotal
                // at the end.
                var casesAndKegsCombinedTotal = deliveredCasesAndKegsTotal + freeCasesAndKegsTotal;

                // These start empty, so without the California plugin the CRV sums passed on below
                // are 0 and CaseKegSubtotals receives empty maps.
                Dictionary<int, decimal> deliveredContainerTotalCrv = new Dictionary<int, decimal>();
                Dictionary<int, decimal> freeContainerTotalCrv = new Dictionary<int, decimal>();
                Dictionary<int, decimal> returnedContainerTotalCrv = new Dictionary<int, decimal>();

                Dictionary<int, int> deliveredContainerTotalUnits = new Dictionary<int, int>();
                Dictionary<int, int> freeContainerTotalUnits = new Dictionary<int, int>();
                Dictionary<int, int> returnedContainerTotalUnits = new Dictionary<int, int>();

                // CRV figures are built only when the California tax plugin is present.
                if (pi.IsCaliforniaTaxPluginInstalled)
                {
                    // Groups lines with a nonzero CrvContainerTypeNid by container type and sums
                    // XUnitCRV per type. Going through ToLookup guarantees each key appears once,
                    // so ToDictionary cannot throw on duplicate keys.
                    deliveredContainerTotalCrv = orderlinesDelivered.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => y.XUnitCRV));
                    freeContainerTotalCrv = orderlinesFree.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => y.XUnitCRV));
                    // Returned CRV is negated per line here, unlike the money totals, so these
                    // values are passed on unchanged later.
                    returnedContainerTotalCrv = orderlinesReturned.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => -y.XUnitCRV));

                    // Unit count per container type is QtyShipped times units per case. For
                    // example, 2 cases of 24 gives 48 under that type.
                    deliveredContainerTotalUnits = orderlinesDelivered.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid)));
                    freeContainerTotalUnits = orderlinesFree.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid)));
                    // Returned units are negated here for the same reason as the returned CRV.
                    returnedContainerTotalUnits = orderlinesReturned.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0).ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => -y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid)));
                }

                // Eight columns, each given by its alignment letter and position. This section is
                // added before the count check, and lines are written into it only when there are
                // delivered indexes.
                PrintReport.SectionLines deliveredSectionLines = report.AddSection("L1", "R11", "L12", "L35", "R57", "R64", "R71", "R80");
                // Each adjacent pair of the eight columns, from 0–1 through 6–7, is guarded
                // against overlap.
                deliveredSectionLines.PreventCollisionBetween(0, 1);
                deliveredSectionLines.PreventCollisionBetween(1, 2);
                deliveredSectionLines.PreventCollisionBetween(2, 3);
                deliveredSectionLines.PreventCollisionBetween(3, 4);
                deliveredSectionLines.PreventCollisionBetween(4, 5);
                deliveredSectionLines.PreventCollisionBetween(5, 6);
                deliveredSectionLines.PreventCollisionBetween(6, 7);
                // The header style depends on the other groups. When free or returned lines also
                // exist, a separator and a plain title are used; when delivered is the only group,
                // two blank lines and an underlined title are used instead.
                if (deliveredIndexes.Count > 0)
                {
                    if (returnedIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        deliveredSectionLines.Add();
                        deliveredSectionLines.Add(EightyProportionalUnders);
                        deliveredSectionLines.Add("DELIVERED PRODUCTS");
                        deliveredSectionLines.Add();
                    }
                    else
                    {
                        deliveredSectionLines.Add();
                        deliveredSectionLines.Add();
                        deliveredSectionLines.Add("DELIVERED PRODUCTS  ______________________________");
                        deliveredSectionLines.Add();
                    }

                    // The column captions are in the same order as the section's eight column
                    // definitions.
                    deliveredSectionLines.Add("ITEM ", "QTY", "DESCRIPTION", "RETAIL UPC", "PRICE", "DISC", "DPST", "AMOUNT");
                    // A second caption row puts CRV under the DPST column only when CRV is being
                    // computed.
                    if (pi.IsCaliforniaTaxPluginInstalled)
                    {
                        deliveredSectionLines.Add("", "", "", "", "", "", "CRV", "");
                    }
                    deliveredSectionLines.Add();
                    foreach (var orderlineIndex in deliveredIndexes)
                    {
                        LineWriter(pi, deliveredSectionLines, o.OrderLines[orderlineIndex]);
                    }

                    // Per-container CRV is collapsed to one sum for the money subtotal; the
                    // per-type breakdown goes only to CaseKegSubtotals.
                    Subtotal(pi, o, report, deliveredExtendedTax, deliveredDiscountTotal, deliveredDepositTotal, deliveredAmountTotal, deliveredContainerTotalCrv.Sum(x => x.Value), SubtotalsType.Delivered);
                }

                if (freeIndexes.Count > 0)
                {
                    PrintReport.SectionLines freeSectionLines = report.AddSection("L1", "R11", "L12", "L35", "R57", "R64", "R71", "R80");
                    freeSectionLines.PreventCollisionBetween(0, 1);
                    freeSectionLines.PreventCollisionBetween(1, 2);
                    freeSectionLines.PreventCollisionBetween(2, 3);
                    freeSectionLines.PreventCollisionBetween(3, 4);
                    freeSectionLines.PreventCollisionBetween(4, 5);
                    freeSectionLines.PreventCollisionBetween(5, 6);
                    freeSectionLines.PreventCollisionBetween(6, 7);

                    // With no delivered lines, the free group stands in as the delivered section
                    // and gets full headings, tagged with the indicator in brackets.
                    if (deliveredIndexes.Count == 0)
                    {
                        // Under the Illinois plugin, free goods are labelled as given in lieu of
                        // discount.
                        string freeIndicator = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : "FREE";
                        if (returnedIndexes.Count > 0)
                        {
                            freeSectionLines.Add();
                            freeSectionLines.Add(EightyProportionalUnders);
                            freeSectionLines.Add(String.Format("DELIVERED PRODUCTS [{0}]", freeIndicator));
                            freeSectionLines.Add();
                        }
                        else
                        {
                            freeSectionLines.Add();
                            freeSectionLines.Add();
                            // The longer Illinois label gets extra underscores appended to the
                            // underline.
                            freeSectionLines.Add(String.Format("DELIVERED PRODUCTS [{0}]  _______________{1}", freeIndicator, pi.IsIllinoisTaxPluginInstalled ? "_______________" : ""));
                            freeSectionLines.Add();
                        }

                        freeSectionLines.Add("ITEM ", "QTY", "DESCRIPTION", "RETAIL UPC", "PRICE", "DISC", "DPST", "AMOUNT");
                        if (pi.IsCaliforniaTaxPluginInstalled)
                        {
                            freeSectionLines.Add("", "", "", "", "", "", "CRV", "");
                        }
                        freeSectionLines.Add();
                    }
                    else
                    {
                        // When delivered lines exist, the free lines follow under a starred marker
                        // in the description column, and no column captions are repeated.
                        string freeIndicator = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : "FREE PRODUCTS";
                        freeSectionLines.Add();
                        freeSectionLines.Add(string.Empty, string.Empty, String.Format("*** {0} ***", freeIndicator));
                        freeSectionLines.Add();
                    }

                    foreach (var orderlineIndex in freeIndexes)
                    {
                        LineWriter(pi, freeSectionLines, o.OrderLines[orderlineIndex]);
                    }

                    // Free lines get their own money subtotal before the combined case/keg
                    // subtotal.
                    Subtotal(pi, o, report, freeExtendedTax, freeDiscountTotal, freeDepositTotal, freeAmountTotal, freeContainerTotalCrv.Sum(x => x.Value), SubtotalsType.Free);
                }

                // Runs when at least one of delivered or free has lines, so a returns-only invoice
                // prints no combined case/keg block.
                if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                {
                    // Merges CRV per container type across delivered and free. For example,
                    // delivered {5: 1.20, 7: 0.60} plus free {5: 0.30} gives {5: 1.50, 7: 0.60}.
                    var combinedContainerTotalCrv = new Dictionary<int, decimal>();
                    foreach (var deliveredSet in deliveredContainerTotalCrv)
                    {
                        if (combinedContainerTotalCrv.ContainsKey(deliveredSet.Key))
                            combinedContainerTotalCrv[deliveredSet.Key] += deliveredSet.Value;
                        else
                            combinedContainerTotalCrv[deliveredSet.Key] = deliveredSet.Value;
                    }
                    foreach (var freeSet in freeContainerTotalCrv)
                    {
                        if (combinedContainerTotalCrv.ContainsKey(freeSet.Key))
                            combinedContainerTotalCrv[freeSet.Key] += freeSet.Value;
                        else
                            combinedContainerTotalCrv[freeSet.Key] = freeSet.Value;
                    }

                    // Merges unit counts per container type across delivered and free in the same
                    // way.
                    var deliveredAndFreeContainerTotalUnits = new Dictionary<int, int>();
                    foreach (var deliveredSet in deliveredContainerTotalUnits)
                    {
                        if (deliveredAndFreeContainerTotalUnits.ContainsKey(deliveredSet.Key))
                            deliveredAndFreeContainerTotalUnits[deliveredSet.Key] += deliveredSet.Value;
                        else
                            deliveredAndFreeContainerTotalUnits[deliveredSet.Key] = deliveredSet.Value;
                    }
                    foreach (var freeSet in freeContainerTotalUnits)
                    {
                        if (deliveredAndFreeContainerTotalUnits.ContainsKey(freeSet.Key))
                            deliveredAndFreeContainerTotalUnits[freeSet.Key] += freeSet.Value;
                        else
                            deliveredAndFreeContainerTotalUnits[freeSet.Key] = freeSet.Value;
                    }
                    // Delivered and free share one case/keg subtotal built from the merged maps
                    // and the combined volume.
                    CaseKegSubtotals(pi, o, report, casesAndKegsCombinedTotal, combinedContainerTotalCrv, deliveredAndFreeContainerTotalUnits, SubtotalsType.DeliveredAndFree);
                }

                if (returnedIndexes.Count > 0)
                {
                    PrintReport.SectionLines returnedSectionLines = report.AddSection("L1", "R11", "L12", "L35", "R57", "R64", "R71", "R80");
                    returnedSectionLines.PreventCollisionBetween(0, 1);
                    returnedSectionLines.PreventCollisionBetween(1, 2);
                    returnedSectionLines.PreventCollisionBetween(2, 3);
                    returnedSectionLines.PreventCollisionBetween(3, 4);
                    returnedSectionLines.PreventCollisionBetween(4, 5);
                    returnedSectionLines.PreventCollisionBetween(5, 6);
                    returnedSectionLines.PreventCollisionBetween(6, 7);
                    // Uses the separator header when an earlier group exists, and the underlined
                    // title when returns are alone.
                    if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        returnedSectionLines.Add();
                        returnedSectionLines.Add(EightyProportionalUnders);
                        returnedSectionLines.Add("RETURNED PRODUCTS");
                        returnedSectionLines.Add();
                    }
                    else
                    {
                        returnedSectionLines.Add();
                        returnedSectionLines.Add();
                        returnedSectionLines.Add("RETURNED PRODUCTS  ______________________________");
                        returnedSectionLines.Add();
                    }

                    returnedSectionLines.Add();
                    returnedSectionLines.Add("ITEM ", "QTY", "DESCRIPTION", "RETAIL UPC", "PRICE", "DISC", "DPST", "AMOUNT");
                    if (pi.IsCaliforniaTaxPluginInstalled)
                    {
                        returnedSectionLines.Add("", "", "", "", "", "", "CRV", "");
                    }
                    returnedSectionLines.Add();
                    foreach (var orderlineIndex in returnedIndexes)
                    {
                        LineWriter(pi, returnedSectionLines, o.OrderLines[orderlineIndex]);
                    }

                    // Money totals are negated here so the return subtotal shows the reverse sign.
                    // The CRV sum is passed as is because it was already negated when built.
                    Subtotal(pi, o, report, -returnedExtendedTax, -returnedDiscountTotal, -returnedDepositTotal, -returnedAmountTotal, returnedContainerTotalCrv.Sum(x => x.Value), SubtotalsType.Returned);
                    // The volume is negated here, while the CRV and unit maps were already negated
                    // when they were built.
                    CaseKegSubtotals(pi, o, report, -returnedCasesAndKegsTotal, returnedContainerTotalCrv, returnedContainerTotalUnits, SubtotalsType.Returned);
                }
            }
        }

    }
}
