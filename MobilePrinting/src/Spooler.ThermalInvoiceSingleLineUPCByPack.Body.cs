/*
 * Builds the body of a thermal invoice from an order whose lines have been split into delivered,
 * free and returned index lists. For each group it totals price, discount, deposit, net amount and
 * gallons. When the California tax plugin is installed, it also totals CRV money and unit counts
 * per container type. It then adds report sections in a fixed order: delivered, free, a combined
 * delivered-and-free case subtotal, and returned. Each section lists its lines through
 * WritePackageGroups and closes with Subtotal, and returned figures are passed to the subtotal
 * helpers as negative values.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;


namespace MobilePrinting
{
	public static partial class Spooler
    {
        #region ThermalInvoiceSingleLineUPCByPack

        private partial class ThermalInvoiceSingleLineUPCByPack : ThermalInvoice
        {
            #region PrintBodySections

            /// <summary>
            /// Each index list holds positions in o.OrderLines, so an index outside that array
            /// throws, and an index listed twice counts its line twice in every total. Empty lists
            /// are allowed: that group's totals are zero and its section is skipped.
            /// </summary>
            private void PrintBodySections(PrintInfo pi, Order o, PrintReport report, List<int> deliveredIndexes, List<int> freeIndexes, List<int> returnedIndexes)
            {
                // The selected lines are copied into an array once, so the several totals below
                // enumerate them without repeating the index lookup.
                OrderLine[] DeliveredProductOrderLines = deliveredIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]).ToArray();

                // Gallons are cases shipped times the item's gallons per case, e.g. 3 cases at 2.5
                // gallons per case give 7.5. The CRV credit/debit item, discount-only lines and
                // lines used on a service ticket add no volume.
                decimal DeliveredTotalGallons =
                    DeliveredProductOrderLines
                    .Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit && x.IsDiscountOnlyLine == false && x.IsUsedOnServiceTicket == false)
                    .Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));

                // Money totals leave out only the CRV credit/debit item, so discount-only and
                // service-ticket lines still count here, unlike in the gallon total above.
                decimal DeliveredTotalPriceAmount = DeliveredProductOrderLines.Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit).Sum(y => y.XUnitPrice);
                decimal DeliveredTotalDiscountAmount = DeliveredProductOrderLines.Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit).Sum(y => y.XUnitDisc);
                decimal DeliveredTotalDepositAmount = DeliveredProductOrderLines.Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit).Sum(y => y.XUnitDeposit);
                decimal DeliveredTotalAmount = DeliveredProductOrderLines.Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit).Sum(y => y.XUnitPriceLessDiscPlusDeposit);


                // Free lines go through the same totals as delivered ones; they print in their own
                // section, but their gallons and CRV figures are later merged with the delivered
                // ones.
                OrderLine[] FreeProductOrderLines = freeIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]).ToArray();

                decimal FreeTotalGallons =
                    FreeProductOrderLines
                    .Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit && x.IsDiscountOnlyLine == false && x.IsUsedOnServiceTicket == false)
                    .Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));

                decimal FreeTotalPriceAmount = FreeProductOrderLines.Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit).Sum(y => y.XUnitPrice); ;
                decimal FreeTotalDiscountAmount = FreeProductOrderLines.Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit).Sum(y => y.XUnitDisc); ;
                decimal FreeTotalDepositAmount = FreeProductOrderLines.Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit).Sum(y => y.XUnitDeposit); ;
                decimal FreeTotalAmount = FreeProductOrderLines.Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit).Sum(y => y.XUnitPriceLessDiscPlusDeposit); ;


                // Returned totals are kept positive here and negated only at the Subtotal and
                // CaseSubtotals calls near the end.
                OrderLine[] ReturnedProductOrderLines = returnedIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]).ToArray();

                decimal ReturnedTotalGallons =
                    ReturnedProductOrderLines
                    .Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit && x.IsDiscountOnlyLine == false && x.IsUsedOnServiceTicket == false)
                    .Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));

                decimal ReturnedTotalPriceAmount = ReturnedProductOrderLines.Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit).Sum(y => y.XUnitPrice);
                decimal ReturnedTotalDiscountAmount = ReturnedProductOrderLines.Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit).Sum(y => y.XUnitDisc);
                decimal ReturnedTotalDepositAmount = ReturnedProductOrderLines.Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit).Sum(y => y.XUnitDeposit);
                decimal ReturnedTotalAmount = ReturnedProductOrderLines.Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit).Sum(y => y.XUnitPriceLessDiscPlusDeposit);


                // Gallon quantity for the combined delivered-and-free case subtotal; returned
                // gallons are not part of it.
                decimal DeliveredQty = DeliveredTotalGallons + FreeTotalGallons;

                #region California Tax Support
                // NEEDED DATA STRUCTURES: 
                // - The CRV total for each CRV container type (can be negative for Deliver/Pickup): Dictionary<int,decimal> crvContainerTypeCrvTotals;
                // - The unit total for each CRV container type (can be negative for Deliver/Pickup): Dictionary<int,int> crvContainerTypeQtyTotals;

                Dictionary<int, decimal> deliveredCrvContainerTypeCrvTotals = new Dictionary<int, decimal>();
                Dictionary<int, decimal> freeCrvContainerTypeCrvTotals = new Dictionary<int, decimal>();
                Dictionary<int, decimal> returnedCrvContainerTypeCrvTotals = new Dictionary<int, decimal>();

                Dictionary<int, int> deliveredcrvContainerTypeQtyTotals = new Dictionary<int, int>();
                Dictionary<int, int> freecrvContainerTypeQtyTotals = new Dictionary<int, int>();
                Dictionary<int, int> returnedcrvContainerTypeQtyTotals = new Dictionary<int, int>();
                // Without the plugin the six dictionaries above stay empty, so every CRV sum
                // passed to Subtotal is zero and CaseSubtotals receives empty per-container maps.
                if (pi.IsCaliforniaTaxPluginInstalled)
                {
                    // Lines are grouped by CRV container type, skipping the CRV credit/debit item
                    // and lines whose type is NoCrv, and each group's XUnitCRV values are summed,
                    // giving one entry per container type present.
                    deliveredCrvContainerTypeCrvTotals = DeliveredProductOrderLines
                            .Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit && x.CrvContainerTypeNid != (int)CrvContainerType.NoCrv)
                            .ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => y.XUnitCRV));
                    freeCrvContainerTypeCrvTotals = FreeProductOrderLines
                            .Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit && x.CrvContainerTypeNid != (int)CrvContainerType.NoCrv)
                            .ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => y.XUnitCRV));
                    // Unlike delivered and free, returned CRV is negated per line here, so this
                    // dictionary already holds negative amounts and is passed on without a further
                    // sign change.
                    returnedCrvContainerTypeCrvTotals = ReturnedProductOrderLines
                            .Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit && x.CrvContainerTypeNid != (int)CrvContainerType.NoCrv)
                            .ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => -y.XUnitCRV));

                    // Unit counts are cases times the item's units per case, e.g. 2 cases of 24
                    // units give 48 for that container type.
                    deliveredcrvContainerTypeQtyTotals = DeliveredProductOrderLines
                        .Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit && x.CrvContainerTypeNid != (int)CrvContainerType.NoCrv)
                        .ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid)));
                    freecrvContainerTypeQtyTotals = FreeProductOrderLines
                        .Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit && x.CrvContainerTypeNid != (int)CrvContainerType.NoCrv)
                        .ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid)));
                    // Returned units are negated the same way, so 2 returned cases of 24 units are
                    // stored as -48.
                    returnedcrvContainerTypeQtyTotals = ReturnedProductOrderLines
                        .Where(x => x.ItemNid != (int)ItemNid.CrvCreditDebit && x.CrvContainerTypeNid != (int)CrvContainerType.NoCrv)
                        .ToLookup(x => x.CrvContainerTypeNid).ToDictionary(x => x.Key, x => x.Sum(y => -y.QtyShipped * pi.GetItemUnitsPerCase(y.ItemNid)));
                } 
                #endregion

                PrintReport.SectionLines sl;
                #region Delivery Items

                // Every section in this method uses these same nine column specifications, so the
                // delivered, free and returned tables line up with one another.
                sl = report.AddSection("L1", "R12", "L13", "L35", "R57", "R64", "R71", "R80", "R80");
                // Collision prevention is set for each neighbouring pair of columns, from 0 and 1
                // through 6 and 7.
                sl.PreventCollisionBetween(0, 1);
                sl.PreventCollisionBetween(1, 2);
                sl.PreventCollisionBetween(2, 3);
                sl.PreventCollisionBetween(3, 4);
                sl.PreventCollisionBetween(4, 5);
                sl.PreventCollisionBetween(5, 6);
                sl.PreventCollisionBetween(6, 7);

                if (deliveredIndexes.Count > 0)
                {
                    // When another group will also print, the delivered title sits under a
                    // separator line; when delivered is the only group, it gets two blank lines
                    // and an underlined title instead.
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
                    // The header row has eight entries for the nine columns; the optional CRV row
                    // puts its label in the seventh column, under DPST.
                    sl.Add("ITEM ", "QTY", "DESCRIPTION", "RETAIL UPC", "PRICE", "DISC", "DPST", "AMOUNT");
                    if (pi.IsCaliforniaTaxPluginInstalled)
                    {
                        sl.Add("", "", "", "", "", "", "CRV", "");
                    }
                    sl.Add();

                    // WritePackageGroups writes the delivered line rows into sl, after the header
                    // rows added above.
                    WritePackageGroups(deliveredIndexes, o, sl, pi);

                    // The CRV argument is the sum over all container types, which is zero when the
                    // California plugin is off.
                    Subtotal(pi, o, report, DeliveredTotalPriceAmount, DeliveredTotalDiscountAmount, DeliveredTotalDepositAmount, DeliveredTotalAmount, deliveredCrvContainerTypeCrvTotals.Sum(x => x.Value), SubtotalsType.Delivered);
                }


                if (freeIndexes.Count > 0)
                {
                    // Free lines get a new section rather than continuing sl, with the same column
                    // layout and collision pairs.
                    PrintReport.SectionLines sl2 = report.AddSection("L1", "R12", "L13", "L35", "R57", "R64", "R71", "R80", "R80");
                    sl2.PreventCollisionBetween(0, 1);
                    sl2.PreventCollisionBetween(1, 2);
                    sl2.PreventCollisionBetween(2, 3);
                    sl2.PreventCollisionBetween(3, 4);
                    sl2.PreventCollisionBetween(4, 5);
                    sl2.PreventCollisionBetween(5, 6);
                    sl2.PreventCollisionBetween(6, 7);

                    // With no delivered lines the free section needs its own title and column
                    // header; otherwise it only adds a starred label and sits under the header
                    // printed in the delivered section.
                    if (deliveredIndexes.Count == 0)
                    {
                        // With the Illinois plugin installed, free lines are labelled "IN LIEU OF
                        // DISCOUNT" instead of "FREE".
                        string FreeProductLabel = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : "FREE";
                        if (returnedIndexes.Count > 0)
                        {
                            sl2.Add();
                            sl2.Add(EightyProportionalUnders);
                            sl2.Add(string.Format("DELIVERED PRODUCTS [{0}]", FreeProductLabel));
                            sl2.Add();
                        }
                        else
                        {
                            sl2.Add();
                            sl2.Add();
                            // The underline after the title gets 15 more underscores when the
                            // longer Illinois label is used.
                            sl2.Add(string.Format("DELIVERED PRODUCTS [{0}]  _______________{1}", FreeProductLabel, 
                                pi.IsIllinoisTaxPluginInstalled ? "_______________" : ""));
                            sl2.Add();
                        }
                        sl2.Add("ITEM ", "QTY", "DESCRIPTION", "RETAIL UPC", "PRICE", "DISC", "DPST", "AMOUNT");
                        if (pi.IsCaliforniaTaxPluginInstalled)
                        {
                            sl2.Add("", "", "", "", "", "", "CRV", "");
                        }
                        sl2.Add();
                    }
                    else
                    {
                        // In this branch the non-Illinois label is "FREE PRODUCTS" rather than the
                        // "FREE" used when free lines print alone.
                        string FreeProductLabel = pi.IsIllinoisTaxPluginInstalled ? "IN LIEU OF DISCOUNT" : "FREE PRODUCTS";
                        sl2.Add();
                        sl2.Add(string.Empty, string.Empty, string.Format("*** {0} ***", FreeProductLabel));
                        sl2.Add();
                    }

                    WritePackageGroups(freeIndexes, o, sl2, pi);

                    // Free lines get their own subtotal, using their own price, discount, deposit,
                    // amount and CRV sums.
                    Subtotal(pi, o, report, FreeTotalPriceAmount, FreeTotalDiscountAmount, FreeTotalDepositAmount, FreeTotalAmount, freeCrvContainerTypeCrvTotals.Sum(x => x.Value), SubtotalsType.Free);
                }
                #endregion

                #region Delivery & Free Items
                // Runs when delivered or free lines exist, and merges their per-container CRV
                // amounts and unit counts into one pair of maps for a single case subtotal.
                if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                {
                    Dictionary<int, decimal> CombinedCrvContainerTypeCrvTotals = new Dictionary<int, decimal>();
                    // The combined map starts empty and delivered keys are distinct, so this loop
                    // only inserts; the ContainsKey branch matters in the free loop, where shared
                    // keys add up. Example: delivered {5: 1.20} and free {5: 0.30, 7: 0.10} give
                    // {5: 1.50, 7: 0.10}.
                    foreach (KeyValuePair<int, decimal> x in deliveredCrvContainerTypeCrvTotals)
                    {
                        if (CombinedCrvContainerTypeCrvTotals.ContainsKey(x.Key))
                        {
                            CombinedCrvContainerTypeCrvTotals[x.Key] += x.Value;
                        }
                        else
                        {
                            CombinedCrvContainerTypeCrvTotals[x.Key] = x.Value;
                        }
                    }
                    foreach (KeyValuePair<int, decimal> x in freeCrvContainerTypeCrvTotals)
                    {
                        if (CombinedCrvContainerTypeCrvTotals.ContainsKey(x.Key))
                        {
                            CombinedCrvContainerTypeCrvTotals[x.Key] += x.Value;
                        }
                        else
                        {
                            CombinedCrvContainerTypeCrvTotals[x.Key] = x.Value;
                        }
                    }

                    // Unit counts merge the same way, e.g. delivered 48 and free 12 for one
                    // container type give 60.
                    Dictionary<int, int> CombinedcrvContainerTypeQtyTotals = new Dictionary<int, int>();
                    foreach (KeyValuePair<int, int> x in deliveredcrvContainerTypeQtyTotals)
                    {
                        if (CombinedcrvContainerTypeQtyTotals.ContainsKey(x.Key))
                        {
                            CombinedcrvContainerTypeQtyTotals[x.Key] += x.Value;
                        }
                        else
                        {
                            CombinedcrvContainerTypeQtyTotals[x.Key] = x.Value;
                        }
                    }
                    foreach (KeyValuePair<int, int> x in freecrvContainerTypeQtyTotals)
                    {
                        if (CombinedcrvContainerTypeQtyTotals.ContainsKey(x.Key))
                        {
                            CombinedcrvContainerTypeQtyTotals[x.Key] += x.Value;
                        }
                        else
                        {
                            CombinedcrvContainerTypeQtyTotals[x.Key] = x.Value;
                        }
                    }

                    // Packs are counted from both the delivered and the free indexes, matching the
                    // variable name and the subtotal type.
                    int DeliveredAndFreePacks = GetPacks(pi, o, deliveredIndexes.Concat(freeIndexes).ToList());

                    // DeliveredQty already holds delivered plus free gallons, so the volume, CRV
                    // maps and pack count all cover the same two groups.
                    CaseSubtotals(pi, o, report, DeliveredQty, CombinedCrvContainerTypeCrvTotals, CombinedcrvContainerTypeQtyTotals, DeliveredAndFreePacks, SubtotalsType.DeliveredAndFree);
                }
                #endregion

                #region Returned Items
                if (returnedIndexes.Count > 0)
                {
                    // Returned lines get their own section with the same column layout, printed
                    // after the combined subtotal.
                    PrintReport.SectionLines sl2 = report.AddSection("L1", "R12", "L13", "L35", "R57", "R64", "R71", "R80", "R80");
                    sl2.PreventCollisionBetween(0, 1);
                    sl2.PreventCollisionBetween(1, 2);
                    sl2.PreventCollisionBetween(2, 3);
                    sl2.PreventCollisionBetween(3, 4);
                    sl2.PreventCollisionBetween(4, 5);
                    sl2.PreventCollisionBetween(5, 6);
                    sl2.PreventCollisionBetween(6, 7);

                    // The header follows the same choice as for delivered: a separator and plain
                    // title when other groups printed above, otherwise two blank lines and an
                    // underlined title.
                    if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        sl2.Add();
                        sl2.Add(EightyProportionalUnders);
                        sl2.Add("RETURNED PRODUCTS");
                        sl2.Add();
                    }
                    else
                    {
                        sl2.Add();
                        sl2.Add();
                        sl2.Add("RETURNED PRODUCTS  ______________________________");
                        sl2.Add();
                    }
                    sl2.Add();
                    sl2.Add("ITEM ", "QTY", "DESCRIPTION", "RETAIL UPC", "PRICE", "DISC", "DPST", "AMOUNT");
                    if (pi.IsCaliforniaTaxPluginInstalled)
                    {
                        sl2.Add("", "", "", "", "", "", "CRV", "");
                    }
                    sl2.Add();

                    WritePackageGroups(returnedIndexes, o, sl2, pi);

                    // The pack count is taken from the returned indexes only, so it is separate
                    // from the delivered-and-free count.
                    int ReturnedPacks = GetPacks(pi, o, returnedIndexes);

                    // Price, discount, deposit and amount are negated here, e.g. a returned total
                    // of 12.00 is passed as -12.00. The CRV sum is already negative from the
                    // dictionary built above.
                    Subtotal(pi, o, report, -ReturnedTotalPriceAmount, -ReturnedTotalDiscountAmount, -ReturnedTotalDepositAmount, -ReturnedTotalAmount, returnedCrvContainerTypeCrvTotals.Sum(x => x.Value), SubtotalsType.Returned);

                    // Gallons and packs are negated at this call, while the CRV maps passed are
                    // the ones already negated per line, so every returned figure reaches
                    // CaseSubtotals as a negative value.
                    CaseSubtotals(pi, o, report, -ReturnedTotalGallons, returnedCrvContainerTypeCrvTotals, returnedcrvContainerTypeQtyTotals, -ReturnedPacks, SubtotalsType.Returned);
                }
                #endregion


            }

            #endregion
        }

        #endregion
    }
}
