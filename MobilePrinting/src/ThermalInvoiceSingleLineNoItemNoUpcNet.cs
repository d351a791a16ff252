/*
 * Prints the body of a thermal invoice for one order, splitting its lines into delivered, free and
 * returned sections that share one seven-column layout. PrintBodySections first totals price,
 * discount, deposit, net and gallon figures for each group. When the California tax plugin is on,
 * it also totals CRV amounts and unit counts per container type. It then writes a heading and the
 * lines of each non-empty group through LineWriter and passes that group's sums to Subtotal.
 * Delivered and free CRV and unit counts are merged per container for CaseKegSubtotals before the
 * returned section, whose amounts are passed on with their sign flipped.
 */
using System.Collections.Generic;
using System.Linq;

using sollevik.PricingLogic;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoiceSingleLineNoItemNoUpcNet
        {
            /// <summary>
            /// The three lists hold indexes into o.OrderLines, and each index is looked up
            /// directly, so every one must be valid. Each section's heading style depends on which
            /// of the other groups are non-empty, so the three lists are read together. When all
            /// three are empty, only the first, empty section is added and nothing else is printed.
            /// </summary>
            private void PrintBodySections(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report, List<int> deliveredIndexes, List<int> freeIndexes, List<int> returnedIndexes)
            {
                // This is a deferred query, run again by every Sum and ToLookup below, so the
                // index list must not change during this method. Lines with ItemNid 0 are still
                // printed by LineWriter later but are left out of every total.
                var deliveredLines = deliveredIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                // Gallons count only item lines that are neither discount-only nor used on a
                // service ticket: QtyShipped times the item's gallons per case, so 4 cases at 5.16
                // gallons each add 20.64.
                var deliveredGallons = deliveredLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && x.IsUsedOnServiceTicket == false).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                // The money sums need only a nonzero ItemNid, so unlike gallons they include
                // discount-only and service-ticket lines; an empty group sums to zero.
                var deliveredUnitPrice = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice * 1);
                var deliveredUnitDisc = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc * 1);
                var deliveredUnitDeposit = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit * 1);
                var deliveredUnitLessDisc = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDisc * 1);
                var deliveredUnitLessDiscPlusDeposit = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit * 1);
                
                // Free lines are totalled by the same rules as delivered lines.
                var freeLines = freeIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                var freeGallons = freeLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && x.IsUsedOnServiceTicket == false).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                var freeUnitPrice = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice * 1);
                var freeUnitDisc = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc * 1);
                var freeUnitDeposit = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit * 1);
                var freeUnitLessDisc = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDisc * 1);
                var freeUnitLessDiscPlusDeposit = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit * 1);

                // Returned sums are kept with their stored sign here and flipped only where they
                // are passed on below.
                var returnedLines = returnedIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                var returnedGallons = returnedLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && x.IsUsedOnServiceTicket == false).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                var returnedUnitPrice = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice * 1);
                var returnedUnitDisc = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc * 1);
                var returnedUnitDeposit = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit * 1);
                var returnedUnitLessDisc = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDisc * 1);
                var returnedUnitLessDiscPlusDeposit = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit * 1);

                // Returned gallons stay out of this total and are reported with the returned
                // section instead; for example, 25 delivered and 5 free gallons give 30.
                var TotalGallons = deliveredGallons + freeGallons;

                // These maps start empty so that, without the California plugin, every CRV sum
                // given to Subtotal is zero and the merged maps given to CaseKegSubtotals are
                // empty.
                var crvReceivableByContainerNid = new Dictionary<int, decimal>();
                var crvPaidByContainerNid = new Dictionary<int, decimal>();
                var crvReturnedByContainerNid = new Dictionary<int, decimal>();
                var cartonsByContainerNid = new Dictionary<int, int>();
                var casesByContainerNid = new Dictionary<int, int>();
                var tagsByContainerNid = new Dictionary<int, int>();

                if (pi.IsCaliforniaTaxPluginInstalled)
                {
                    // Grouping by CrvContainerTypeNid before ToDictionary gives one key per
                    // container type, so repeated types add up instead of colliding; lines with
                    // container type 0 are skipped.
                    crvReceivableByContainerNid =
                        deliveredLines.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0)
                            .ToLookup(x => x.CrvContainerTypeNid)
                            .ToDictionary(g => g.Key, g => g.Sum(y => y.XUnitCRV));

                    crvPaidByContainerNid =
                        freeLines.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0)
                            .ToLookup(x => x.CrvContainerTypeNid)
                            .ToDictionary(g => g.Key, g => g.Sum(y => y.XUnitCRV));

                    // Returned CRV is summed negated, so two returned lines with XUnitCRV 0.60 and
                    // 0.30 give -0.90 for their container type.
                    crvReturnedByContainerNid =
                        returnedLines.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0)
                            .ToLookup(x => x.CrvContainerTypeNid)
                            .ToDictionary(g => g.Key, g => g.Sum(y => -y.XUnitCRV));

                    // Unit counts per container type are QtyShipped times the item's units per
                    // case, so 3 cases of 24 give 72. The maps that follow repeat this for free
                    // lines and for returned lines, and the returned map is negated like its CRV.
                    cartonsByContainerNid =
                        deliveredLines.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0)
                            .ToLookup(x => x.CrvContainerTypeNid)
                            .ToDictionary(g => g.Key, g => g.Sum(y => y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid)));

                    casesByContainerNid =
                        freeLines.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0)
                            .ToLookup(x => x.CrvContainerTypeNid)
                            .ToDictionary(g => g.Key, g => g.Sum(y => y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid)));

                    tagsByContainerNid =
                        returnedLines.Where(x => x.ItemNid != 0 && x.CrvContainerTypeNid != 0)
                            .ToLookup(x => x.CrvContainerTypeNid)
                            .ToDictionary(g => g.Key, g => g.Sum(y => -y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid)));
                }

                // The seven column specifications line up with the seven header fields, QTY
                // through AMOUNT. This section is added even when there are no delivered lines,
                // and in that case it stays empty.
                PrintReport.SectionLines sl = report.AddSection("R5", "L7", "R48", "R55", "R63", "R70", "R80");
                // Each adjacent column pair, 0-1 through 5-6, is marked to prevent collisions; the
                // same six calls are repeated for every later section.
                sl.PreventCollisionBetween(0, 1);
                sl.PreventCollisionBetween(1, 2);
                sl.PreventCollisionBetween(2, 3);
                sl.PreventCollisionBetween(3, 4);
                sl.PreventCollisionBetween(4, 5);
                sl.PreventCollisionBetween(5, 6);

                if (deliveredIndexes.Count > 0)
                {
                    // When another group is also printed, a separator row and a plain heading
                    // divide the groups; a delivered-only body gets two blank rows and an
                    // underlined heading instead.
                    if (returnedIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        sl.Add();
                        sl.Add(EightyProportionalUnders);
                        sl.Add("DELIVERED PRODUCTS");
                        sl.Add();
                    }
                    else
                    {
                        sl.Add();
                        sl.Add();
                        sl.Add("DELIVERED PRODUCTS  ______________________________");
                        sl.Add();
                    }

                    sl.Add("QTY", "DESCRIPTION", "PRICE", "DISC", "NET", "DPST", "AMOUNT");
                    // The extra header row puts CRV in the sixth column, under DPST, only when the
                    // California plugin is on.
                    if (pi.IsCaliforniaTaxPluginInstalled)
                    {
                        sl.Add("", "", "", "", "", "CRV", "");
                    }
                    sl.Add();
                    // Lines print in the order of the index list, including ItemNid 0 lines that
                    // the totals skip.
                    foreach (int orderlineIndex in deliveredIndexes)
                    {
                        LineWriter(pi, sl, o.OrderLines[orderlineIndex]);
                    }
                    // Subtotal gets the delivered sums and the CRV summed over all container
                    // types; the per-container detail is kept for CaseKegSubtotals further down.
                    Subtotal(pi, o, report, deliveredUnitPrice, deliveredUnitDisc, deliveredUnitDeposit,
                        deliveredUnitLessDiscPlusDeposit, crvReceivableByContainerNid.Sum(x => x.Value),
                        deliveredUnitLessDisc, SubtotalsType.Delivered);
                }
                if (freeIndexes.Count > 0)
                {
                    PrintReport.SectionLines nextSl = report.AddSection("R5", "L7", "R48", "R55", "R63", "R70", "R80");
                    nextSl.PreventCollisionBetween(0, 1);
                    nextSl.PreventCollisionBetween(1, 2);
                    nextSl.PreventCollisionBetween(2, 3);
                    nextSl.PreventCollisionBetween(3, 4);
                    nextSl.PreventCollisionBetween(4, 5);
                    nextSl.PreventCollisionBetween(5, 6);
                    // With no delivered section above, the free section needs its own heading and
                    // column headers; otherwise it relies on the delivered headers and gets only a
                    // marker row.
                    if (deliveredIndexes.Count == 0)
                    {
                        // With the Illinois plugin, free goods are labelled "IN LIEU OF DISCOUNT"
                        // rather than "FREE".
                        string type = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : "FREE";
                        if (returnedIndexes.Count > 0)
                        {
                            nextSl.Add();
                            nextSl.Add(EightyProportionalUnders);
                            nextSl.Add(string.Format("DELIVERED PRODUCTS [{0}]", type));
                            nextSl.Add();
                        }
                        else
                        {
                            nextSl.Add();
                            nextSl.Add();
                            // The underscore trail is 15 characters longer when the longer
                            // Illinois label is used.
                            nextSl.Add(string.Format("DELIVERED PRODUCTS [{0}]  _______________{1}", type, pi.IsIllinoisTaxPluginInstalled ? "_______________" : ""));
                            nextSl.Add();
                        }

                        nextSl.Add("QTY", "DESCRIPTION", "PRICE", "DISC", "NET", "DPST", "AMOUNT");
                        if (pi.IsCaliforniaTaxPluginInstalled)
                        {
                            nextSl.Add("", "", "", "", "", "CRV", "");
                        }
                        nextSl.Add();
                    }
                    else
                    {
                        string type = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : "FREE PRODUCTS";
                        nextSl.Add();
                        // The marker is placed in the third column, PRICE, with the first two
                        // columns left blank.
                        nextSl.Add(string.Empty, string.Empty, string.Format("*** {0} ***", type));
                        nextSl.Add();
                    }

                    foreach (int orderlineIndex in freeIndexes)
                    {
                        LineWriter(pi, nextSl, o.OrderLines[orderlineIndex]);
                    }
                    Subtotal(pi, o, report, freeUnitPrice, freeUnitDisc, freeUnitDeposit,
                        freeUnitLessDiscPlusDeposit, crvPaidByContainerNid.Sum(x => x.Value),
                        freeUnitLessDisc, SubtotalsType.Free);
                }
                // Case and keg subtotals for delivered and free lines print once, combined, before
                // any returned section.
                if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                {
                    // Receivable and paid CRV are merged per container type by adding the values
                    // of shared keys: receivable {3: 1.20} and paid {3: 0.30, 5: 0.10} give {3:
                    // 1.50, 5: 0.10}.
                    var cr = new Dictionary<int, decimal>();
                    foreach (var item in crvReceivableByContainerNid)
                    {
                        if (cr.ContainsKey(item.Key))
                        {
                            cr[item.Key] += item.Value;
                        }
                        else
                        {
                            cr[item.Key] = item.Value;
                        }
                    }
                    foreach (var item in crvPaidByContainerNid)
                    {
                        if (cr.ContainsKey(item.Key))
                        {
                            cr[item.Key] += item.Value;
                        }
                        else
                        {
                            cr[item.Key] = item.Value;
                        }
                    }
                    // Delivered and free unit counts are merged the same way, so 72 and 24 for
                    // container 3 give 96.
                    var cs = new Dictionary<int, int>();
                    foreach (var item in cartonsByContainerNid)
                    {
                        if (cs.ContainsKey(item.Key))
                        {
                            cs[item.Key] += item.Value;
                        }
                        else
                        {
                            cs[item.Key] = item.Value;
                        }
                    }
                    foreach (var item in casesByContainerNid)
                    {
                        if (cs.ContainsKey(item.Key))
                        {
                            cs[item.Key] += item.Value;
                        }
                        else
                        {
                            cs[item.Key] = item.Value;
                        }
                    }
                    // Like the two merged maps, TotalGallons leaves out returned lines.
                    CaseKegSubtotals(pi, o, report, TotalGallons, cr, cs, SubtotalsType.DeliveredAndFree);
                }
                // Returned lines are always printed in a section of their own with full column
                // headers.
                if (returnedIndexes.Count > 0)
                {
                    PrintReport.SectionLines nextSl = report.AddSection("R5", "L7", "R48", "R55", "R63", "R70", "R80");
                    nextSl.PreventCollisionBetween(0, 1);
                    nextSl.PreventCollisionBetween(1, 2);
                    nextSl.PreventCollisionBetween(2, 3);
                    nextSl.PreventCollisionBetween(3, 4);
                    nextSl.PreventCollisionBetween(4, 5);
                    nextSl.PreventCollisionBetween(5, 6);
                    // The heading follows the same rule as the delivered one: a separator when
                    // another group was printed, an underlined heading when returns are the only
                    // group.
                    if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        nextSl.Add();
                        nextSl.Add(EightyProportionalUnders);
                        nextSl.Add("RETURNED PRODUCTS");
                        nextSl.Add();
                    }
                    else
                    {
                        nextSl.Add();
                        nextSl.Add();
                        nextSl.Add("RETURNED PRODUCTS  ______________________________");
                        nextSl.Add();
                    }
                    nextSl.Add("QTY", "DESCRIPTION", "PRICE", "DISC", "NET", "DPST", "AMOUNT");
                    if (pi.IsCaliforniaTaxPluginInstalled)
                    {
                        nextSl.Add("", "", "", "", "", "CRV", "");
                    }
                    nextSl.Add();
                    foreach (int orderlineIndex in returnedIndexes)
                    {
                        LineWriter(pi, nextSl, o.OrderLines[orderlineIndex]);
                    }
                    // The price, discount, deposit and net-plus-deposit sums are negated here.
                    // returnedUnitLessDisc is negated too, and the CRV sum comes already
                    // negated from its map.
                    Subtotal(pi, o, report, -returnedUnitPrice, -returnedUnitDisc, -returnedUnitDeposit,
                        -returnedUnitLessDiscPlusDeposit, crvReturnedByContainerNid.Sum(x => x.Value),
                        -returnedUnitLessDisc, SubtotalsType.Returned);
                    // Only the gallons are negated at this call. The CRV and unit-count maps were
                    // negated when they were built, so all three reach CaseKegSubtotals with the
                    // same sign flip.
                    CaseKegSubtotals(pi, o, report, -returnedGallons, crvReturnedByContainerNid, tagsByContainerNid, SubtotalsType.Returned);
                }
            }
        }
    }
}
