/*
 * Holds order-level logic: it looks up rebates, moves an order back through its work queue, finds
 * discount-only child lines, checks minimum order quantities, pads quantities to full pallet
 * layers, and packs standing PO numbers into a text blob. Rebate lookups write the customer and
 * promo date into the shared orderCalculatorCache before asking it for a value. Minimum checks
 * merge this order's lines with related lines fetched from the database cache, per driver and
 * delivery date. Layer rounding wraps all of its quantity changes between BeginLoad and EndLoad
 * and reports whether anything changed.
 */
namespace sollevik.PricingLogic
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Contains all the information necessary to describe a single order, but stored in a compact format, without caching any lookup values. 
    /// </summary>
    public partial class Order : INotifyPropertyChanged, IDrCrOrder
    {
        /// <summary>
        /// Returns zero when the item, promo section, customer or shipped date is missing.
        /// Otherwise it points the shared calculator cache at this customer and promo date and lets
        /// the cache compute the rebate.
        /// </summary>
        public decimal GetUnitRebate(int ItemNid, int PromoSectionNid)
        {
            // The guard returns before the cache is touched, so a missing key leaves the cache's
            // previous customer and date in place.
            if (ItemNid == 0 || PromoSectionNid == 0 || f.ToCusNid == 0 || f.ShippedDate == DateTime.MinValue)
                return 0;

            this.orderCalculatorCache.CusNid = f.ToCusNid;
            // An explicit PromoDate takes priority; the shipped date, converted to ShortDate, is
            // used only when PromoDate is null.
            this.orderCalculatorCache.PromoDate = PromoDate ?? (ShortDate)f.ShippedDate;
            return orderCalculatorCache.GetUnitRebate(ItemNid, PromoSectionNid);
        }

        /// <summary>
        /// <para>Move the order back in its queue. Clears any data that applies to queues that are stepped back over.</para>
        /// </summary>
        /// <remarks>A handful of rules are internally checked:
        ///     <list type="bullet">
        ///         <item>Move back only</item>
        ///         <item>Cannot move a delivered order back into the pending state</item>
        ///     </list>
        /// </remarks>
        public void RepositionInQueue(WaitingForWhat newQueue)
        {
            // The array order is the queue progression, and every comparison below relies on it.
            // An order waiting in a queue has finished all the steps before that queue.
            var workSteps = new[] {
                WaitingForWhat.WaitingForAuthentication,
                WaitingForWhat.WaitingForVerification,
                WaitingForWhat.WaitingForPickList,
                WaitingForWhat.WaitingToBeStaged,
                WaitingForWhat.WaitingForDeliveryDocument,
                WaitingForWhat.WaitingToBeLoaded,
                WaitingForWhat.WaitingForDeliveryConfirmation,
                WaitingForWhat.WaitingForFollowupInvoice,
                WaitingForWhat.WaitingForFurtherProcessing,
                WaitingForWhat.Finished
            };

            var newQueueIndex = Array.IndexOf(workSteps, newQueue);
            var oldQueueIndex = Array.IndexOf(workSteps, WaitingForWhat);

            // Moving to the same queue passes this check; the loop then runs zero times and only
            // the assignment happens.
            if (newQueueIndex > oldQueueIndex)
                throw new ApplicationException("Cannot move order forward in queue automatically.");

            var deliveredIndex = Array.IndexOf(workSteps, WaitingForWhat.WaitingForDeliveryConfirmation);

            // Example: an order in WaitingForFollowupInvoice (index 7) cannot go back to
            // WaitingForDeliveryConfirmation (index 6), because 6 <= 6. Moving from Finished to
            // WaitingToBeLoaded is rejected the same way.
            if (newQueueIndex <= deliveredIndex && oldQueueIndex > deliveredIndex)
                throw new ApplicationException("Cannot move delivered order back to pending status.");

            // Each action clears the by-employee and date stamps for its step and raises that
            // step's Needs flag again. Finished needs no entry, because the loop starts one index
            // below the old queue.
            var stepBackActions = new Dictionary<WaitingForWhat, System.Action<int, DateTime>> {
                [WaitingForWhat.WaitingForAuthentication] = (n, d) => { AuthenticatedByNid = n; AuthenticatedDate = d; NeedsAuthentication = true; },
                [WaitingForWhat.WaitingForVerification] = (n, d) => { VerifiedByNid = n; VerifiedDate = d; NeedsVerification = true; },
                [WaitingForWhat.WaitingForPickList] = (n, d) => { PickListByNid = n; PickListDate = d; NeedsPickList = true; },
                [WaitingForWhat.WaitingToBeStaged] = (n, d) => { StagedByNid = n; StagedDate = d; NeedsToBeStaged = true; },
                [WaitingForWhat.WaitingForDeliveryDocument] = (n, d) => { DeliveryDocumentByNid = n; DeliveryDocumentDate = d; NeedsDeliveryDocument = true; },
                [WaitingForWhat.WaitingToBeLoaded] = (n, d) => { LoadedByNid = n; LoadedDate = d; NeedsToBeLoaded = true; },
                [WaitingForWhat.WaitingForDeliveryConfirmation] = (n, d) => { DeliveredByNid = n; DeliveredDate = d; NeedsDeliveryConfirmation = true; },
                [WaitingForWhat.WaitingForFollowupInvoice] = (n, d) => { FollowupInvoiceByNid = n; FollowupInvoiceDate = d; NeedsFollowupInvoice = true; },
                [WaitingForWhat.WaitingForFurtherProcessing] = (n, d) => { }
            };

            // Undoes each step from the one just before the old queue down to the new queue,
            // inclusive. Example: old WaitingToBeLoaded (5) and new WaitingForPickList (2) clear
            // DeliveryDocument, Staged and PickList, in that order. The Loaded stamps stay
            // untouched.
            for (int i = oldQueueIndex - 1; i >= newQueueIndex; --i)
                stepBackActions[workSteps[i]](0, DateTime.MinValue);

            this.WaitingForWhat = newQueue;
        }

        /// <summary>
        /// <para>Get the manual discount-only OrderLines attached to order line.</para>
        /// </summary>
        /// <returns>A OrderLine[]. If none found, it returns an array of length 0.</returns>
        public OrderLine[] GetAssociatedManualDiscountOnlyLines(OrderLine currentLine)
        {
            // A line with no grouping tag has no children, so zeroOrderLineArray is returned
            // without scanning OrderLines.
            if (currentLine.ChildLineGroupingTag == null)
                return zeroOrderLineArray;

            // Matches every discount-only line with the same tag that is manual or has pricing
            // preserved. If currentLine is itself such a line, it appears in the result.
            return (from x in OrderLines
                    where x.ChildLineGroupingTag == currentLine.ChildLineGroupingTag
                          &&
                          x.IsDiscountOnlyLine
                          && (x.IsManualDiscount || x.PreservePricing)
                    select x).ToArray();
        }

        /// <summary>
        /// <para>Get the discount-only OrderLines attached to order line.</para>
        /// </summary>
        /// <returns>A OrderLine[]. If none found, it returns an array of length 0.</returns>
        public OrderLine[] GetAssociatedDiscountOnlyLines(OrderLine currentLine)
        {
            if (currentLine.ChildLineGroupingTag == null)
                return zeroOrderLineArray;

            // Same matching as the manual variant without the manual/PreservePricing filter, so
            // its result always includes that method's lines.
            return (from x in OrderLines
                    where x.ChildLineGroupingTag == currentLine.ChildLineGroupingTag
                          &&
                          x.IsDiscountOnlyLine
                    select x).ToArray();
        }

        /// <summary>
        /// A minimum's own Note wins when present. Otherwise the message gives MinQty followed by
        /// each product's key and name, one per CRLF-separated line.
        /// </summary>
        private string GetMinimumNotMetMessage(IDatabaseCache databaseCache, OrderMinimum Min, IEnumerable<int> ProductsInvolved)
        {
            return string.IsNullOrEmpty(Min.Note)
                ? eoLocale.Format("Qty {0} of these items:\r\n{1}\r\n", Min.MinQty, string.Join("\r\n", (from x in ProductsInvolved select eoLocale.Format("Item {0}: {1}", (object)databaseCache.GetItemRecKey(x), (object)databaseCache.GetItemRecName(x))).ToArray()))
                : Min.Note;
        }

        /// <summary>
        /// Only presell or telsell orders get minimums. Voided, legacy, hot-shot and order-request
        /// orders get none, as do orders with no line that ships a positive quantity of a real,
        /// non-discount item. Otherwise all minimums configured for ToCusNid are returned.
        /// </summary>
        public IEnumerable<OrderMinimum> GetOrderMinimums(IDatabaseCache databaseCache)
        {
            if (!IsPresell && !IsTelsell)
                return Enumerable.Empty<OrderMinimum>();

            if (IsVoided || IsLegacyTicket || OrderLines.Count == 0 || IsHotShot || OrderType == eOrderType.OrderRequest)
                return Enumerable.Empty<OrderMinimum>();

            if (!OrderLines.Any(x => x.ItemNid > 0 && x.QtyShipped > 0 && !x.IsDiscountOnlyLine))
                return Enumerable.Empty<OrderMinimum>();

            return databaseCache.GetMinimumOrderQuantities(ToCusNid);
        }

        /// <summary>
        /// Returns one entry per unmet minimum, grouped by driver and delivery date; an empty
        /// result means no group is reported short. A group is reported only when none of its
        /// applicable minimums is met and every relevant item falls under at least one checked
        /// minimum.
        /// </summary>
        public IEnumerable<MinimumOrderQtyNotMetInfo> MeetsMinimumOrderQtyRequirements(IDatabaseCache databaseCache, OrderMinimum[] orderMinimums)
        {
            if (!orderMinimums.Any())
                return new MinimumOrderQtyNotMetInfo[0];

            var result = new List<MinimumOrderQtyNotMetInfo>();

            // If there are no partitioned orders, this order is checked alone.
            var ordersToCheck = GetPartitionedOrders();

            if (ordersToCheck.Count() == 0)
                ordersToCheck = new[] { this };

            // Each driver/date group is judged on its own. groupResultStart marks where this
            // group's failures begin, so they can be rolled back without touching earlier groups.
            foreach (var partitionGroup in ordersToCheck.GroupBy(x => new { DriverNid = x.DrvEmpNid, DeliveryDate = x.ShippedDate }))
            {
                var groupResultStart = result.Count;
                // Lines from other orders for this customer, driver and date count toward the same
                // minimums as the group's own lines.
                var relatedOrderLines = databaseCache.GetRelatedOrderLinesForMinimumOrderQuantities(OrderNumber, ToCusNid, partitionGroup.Key.DriverNid, partitionGroup.Key.DeliveryDate);

                // ToList fixes the group's own non-discount lines before the related lines are
                // appended.
                var itemsInvolvedInCurrentOrder =
                    (from order in partitionGroup
                     from line in order.OrderLines
                     where !line.IsDiscountOnlyLine
                     select new TinyOrderLineInfo(line)).ToList().Concat(relatedOrderLines);

                // Only positive shipped quantities of merchandise items count. Billing codes,
                // dunnage, gas and the other excluded categories are dropped before any minimum is
                // checked.
                var itemsInvolvedInCurrentOrderWithPositiveQtyShpd = (from x in itemsInvolvedInCurrentOrder where x.ItemNid > 0 && x.QtyShipped > 0 select x).Where(x => ItemIsRelevantToOrderMinimums(databaseCache, x.ItemNid)).ToArray();

                // Starts as every counted item; each one is removed once some checked minimum
                // covers it, and the post-loop check relies on what remains.
                var orderItems = itemsInvolvedInCurrentOrderWithPositiveQtyShpd.Select(x => x.ItemNid).ToHashSet();

                // Minimums whose effective date falls after the group's delivery date are ignored
                // for that group.
                foreach (var min in orderMinimums.Where(x => (DateTime)x.EffectiveDate <= partitionGroup.Key.DeliveryDate))
                {
                    var productsInPreviousAndCurrentOrder = new List<int>();
                    var amountFromQualifyingItemsInPreviousAndCurrentOrder = 0;

                    foreach (var item in itemsInvolvedInCurrentOrderWithPositiveQtyShpd)
                    {
                        var info = databaseCache.GetItemInfo(item.ItemNid);

                        var altPackFamilyNid = databaseCache.GetAltPackFamilyNid(item.ItemNid);

                        // Minimums list alt-pack family ids, so each item is matched through its
                        // family. Every matching line adds its shipped quantity, and a family can
                        // be added more than once.
                        if (min.Products.Contains(altPackFamilyNid))
                        {
                            orderItems.Remove(item.ItemNid);
                            productsInPreviousAndCurrentOrder.Add(altPackFamilyNid);
                            amountFromQualifyingItemsInPreviousAndCurrentOrder += item.QtyShipped;
                        }
                    }

                    // A minimum that covers none of the group's items neither fails nor passes;
                    // the next minimum is tried.
                    if (productsInPreviousAndCurrentOrder.Count == 0)
                        continue;

                    if (amountFromQualifyingItemsInPreviousAndCurrentOrder >= min.MinQty)
                    {
                        // One satisfied minimum clears every failure collected so far for this
                        // group and stops checking this group, so meeting any single applicable
                        // minimum is enough for the whole group.
                        result.RemoveRange(groupResultStart, result.Count - groupResultStart);
                        break;
                    }

                    // Example: a minimum of 10 over families A and B, with lines A 4 and B 3,
                    // totals 7. The report then lists families A and B once each, in ascending
                    // order.
                    var altPackFamilyNidsInvolved = productsInPreviousAndCurrentOrder.Distinct().OrderBy(x => x).ToList();

                    result.Add(new MinimumOrderQtyNotMetInfo
                    {
                        OrderMinimum = min,
                        AltPackFamilyNidsInvolved = altPackFamilyNidsInvolved,
                        MessageWhenMinimumNotMet = GetMinimumNotMetMessage(databaseCache, min, altPackFamilyNidsInvolved)
                    });
                }

                // If any positive-quantity item in the group belongs to no applicable minimum, the
                // group's failures are discarded, so such a group is never reported as short.
                if (orderItems.Count > 0)
                    result.RemoveRange(groupResultStart, result.Count - groupResultStart);
            }

            // Groups that met a minimum or had an uncovered item have already had their entries
            // removed.
            return result;
        }

        /// <summary>
        /// An item counts toward minimums only when none of the eight category flags is set.
        /// </summary>
        private static bool ItemIsRelevantToOrderMinimums(IDatabaseCache databaseCache, int itemNid)
        {
            var itemInfo = databaseCache.GetItemInfo(itemNid);

            return !itemInfo.IsBillingCode
                   && !itemInfo.IsDunnage
                   && !itemInfo.IsGas
                   && !itemInfo.IsEmpty
                   && !itemInfo.IsTapHandle
                   && !itemInfo.IsPart
                   && !itemInfo.IsPOS
                   && !itemInfo.IsRawGoods;
        }

        /// <summary>
        /// Sums only case lines that affect inventory. Each line's quantity is converted to cases
        /// using the item's alt-pack case count and its fraction-of-primary-pack flag, and the
        /// results are added together.
        /// </summary>
        public CaseQty GetTotalCaseQty()
        {
            var result = new CaseQty();

            foreach (var line in this.OrderLines)
            {
                if (!line.IsCase || !line.HasInventoryImpact)
                    continue;

                var itemInfo = _databaseCache.GetItemInfo(line.ItemNid);
                var itemCaseConversion = new AltPackConversion(itemInfo.AltPackCasecount, itemInfo.AltPackIsFractionOfPrimaryPack);
                var qty = new CaseQty(line.QtyOrderedAndShipped, itemCaseConversion);
                result += qty;
            }

            return result;
        }

        /// <summary>
        /// Clears the delivery charge, freight and early-pay discount together, so no early-pay
        /// flag is left without its amount.
        /// </summary>
        public void ClearInvoiceLevelTotals()
        {
            DeliveryChargeNid = 0;
            TotalFreight = 0;
            EarlyPayDiscountAmt = 0;
            IsEarlyPay = false;
        }
        
        /// <summary>
        /// Checks customer settings and certain warehouse settings to determine if and how to add extra qty to order lines to optimize the load.
        /// For new orders, the previous layer rounding adjustments are removed first.
        /// </summary>
        /// <returns>True if order changed due to layer rounding.</returns>
        public bool ExecuteLayerRoundingAndBumpQuantitiesIfNeeded()
        {
            // Becomes true as soon as any of the three rounding methods applies an adjustment.
            var result = false;

            // Both opt-outs return before BeginLoad, so no EndLoad is needed on these paths.
            if (DoNotOptimizePalletsWithLayerRounding)
                return false;

            if (!_databaseCache.CustomerAllowsLayerRounding(ToCusNid))
                return false;

            // Eligible lines have a non-negative shipped quantity, a real item, and are not
            // discount-only, empty or dunnage lines.
            var orderLines = OrderLines.Where(x => x.QtyShipped >= 0 && !x.IsDiscountOnlyLine && !x.IsEmpty && !x.IsDunnage && x.ItemNid != 0).ToArray();

            // Grouping by item makes every rounding decision use the item's total across all its
            // lines.
            var orderLinesByItem = orderLines.ToLookup(x => x.ItemNid);

            // Cases per layer is looked up once per item for this customer's pallet and reused by
            // the first two methods.
            var casesPerLayerByItem = orderLinesByItem.ToDictionary(x => x.Key, x => _databaseCache.GetCasesPerLayerForCustomerPallet(ToCusNid, x.Key));

            // Every change below happens between BeginLoad and EndLoad; both early returns occur
            // before this point.
            BeginLoad();

            // Layer-pick and percent-complete rounding run only for new orders. Package fill runs
            // for every order that reaches this point.
            if (IsNewOrder)
            {
                // The previous rounding adjustment is taken off every line, not only eligible
                // ones, so rounding restarts from the base quantity.
                foreach (var line in OrderLines)
                    line.QtyOrderedAndShipped -= line.QtyLayerRoundingAdjustment;

                // Layer Pick Layer Rounding:
                if (_databaseCache.WarehouseUsesLayerPickLayerRounding(this.HostWhseNid))
                {
                    var layerPickItems = _databaseCache.GetLayerRoundingPickItemsForWarehouse(this.HostWhseNid);
                    // ToDictionary throws if the warehouse list holds the same ItemNid twice.
                    var layerPickItemsByItemNid = layerPickItems.ToDictionary(x => x.ItemNid);

                    foreach (var group in orderLinesByItem)
                    {
                        PalletOptimizationLayerPickItem minimumValues = null;

                        if (layerPickItemsByItemNid.TryGetValue(group.Key, out minimumValues))
                        {
                            var itemTotal = group.Sum(x => x.QtyShipped);
                            var casesPerLayer = casesPerLayerByItem[group.Key];

                            // A zero cases-per-layer value skips the item and avoids a modulo by
                            // zero. Example: 12 cases per layer, total 30, MinQty 25 gives
                            // remainder 6, so 6 cases are added to reach 36.
                            if (casesPerLayer != 0 && itemTotal % casesPerLayer != 0 && itemTotal >= minimumValues.MinQty)
                            {
                                int qtyToAdd = casesPerLayer - (itemTotal % casesPerLayer);

                                // The whole adjustment goes on the item's first line, even when
                                // the item spans several lines.
                                group.First().SetLayerRoundingAdjustment(qtyToAdd);

                                result = true;
                            }
                        }
                    }
                }  // END - Layer Pick Layer Rounding
                

                // Best Guess Layer Rounding: 
                if (_databaseCache.WarehouseUsesPercentCompleteLayerRounding(this.HostWhseNid))
                {
                    var percentRoundingItems = _databaseCache.GetLayerRoundingPercentCompleteItems(this.HostWhseNid);
                    var percentMin = _databaseCache.GetLayerRoundingPercentCompleteMinimum(this.HostWhseNid);

                    foreach (var group in orderLinesByItem.Where(x => percentRoundingItems.Contains(x.Key)))
                    {
                        var itemTotal = group.Sum(x => x.QtyShipped);
                        var casesPerLayer = casesPerLayerByItem[group.Key];

                        if (casesPerLayer != 0)
                        {
                            int itemTotalMod = itemTotal % casesPerLayer;

                            // percentMin is a fraction of a layer. Example: 10 cases per layer
                            // with percentMin 0.7: a total of 27 leaves 7, which is at least 7, so
                            // 3 are added. A total of 25 leaves 5, and nothing is added.
                            if (itemTotalMod != 0 && (decimal)itemTotalMod >= (decimal)casesPerLayer * percentMin)
                            {
                                int qtyToAdd = casesPerLayer - itemTotalMod;

                                group.First().SetLayerRoundingAdjustment(qtyToAdd);

                                result = true;
                            }
                        }
                    }
                } // END - Best Guess Layer Rounding
            }

            // Package Fill Layer Rounding
            if (_databaseCache.WarehouseUsesPackageFillLayerRounding(this.HostWhseNid))
            {
                // Only fill items whose sell status for this order is OK can receive extra cases.
                var packageFillItems = _databaseCache.GetLayerRoundingPackageFillItemsForWarehouse(this.HostWhseNid).Where(x => GetSellStatus(x.AltPackFamilyNid) == AuthorizedItemStatus.OK);
                var packageFillPercentMin = _databaseCache.GetLayerRoundingPackageFillPercentMinimum(this.HostWhseNid);

                // Fill items are keyed by package and cases per layer, so different items that
                // share a package and layer size can fill one layer together.
                var packageFillItemsByPackageNidAndCasesPerLayer = packageFillItems.ToLookup(x =>
                {
                    var itemInfo = _databaseCache.GetItemInfo(x.AltPackFamilyNid);
                    return new { PackageNid = itemInfo.PackageNid, CasesPerLayer = _databaseCache.GetCasesPerLayerForCustomerPallet(ToCusNid, x.AltPackFamilyNid) };
                });

                // Order lines are grouped with the same anonymous-type key. Anonymous types
                // compare by value, so Contains finds matching fill-item groups.
                var orderLinesLayerPackageGroups = orderLines.GroupBy(x =>
                {
                    var itemInfo = _databaseCache.GetItemInfo(x.ItemNid);
                    return new { PackageNid = itemInfo.PackageNid, CasesPerLayer = _databaseCache.GetCasesPerLayerForCustomerPallet(ToCusNid, x.ItemNid) };
                }).Where(x => packageFillItemsByPackageNidAndCasesPerLayer.Contains(x.Key));

                foreach (var currentLayerPackageGroup in orderLinesLayerPackageGroups)
                {
                    var sumOfOrderedLines = currentLayerPackageGroup.Sum(x => x.QtyShipped);
                    var casesPerLayer = currentLayerPackageGroup.Key.CasesPerLayer;
                    if (casesPerLayer == 0)
                        continue;

                    // Example: 20 cases per layer, two lines of 8 and 9 in the same package total
                    // 17. With packageFillPercentMin 0.8 the threshold is 16, so 3 cases are
                    // added.
                    var mod = sumOfOrderedLines % casesPerLayer;
                    if (mod != 0 && (decimal)mod >= (decimal)casesPerLayer * packageFillPercentMin)
                    {
                        var casesToAdd = casesPerLayer - mod;
                        var packageFillItemsForOrder = packageFillItemsByPackageNidAndCasesPerLayer[currentLayerPackageGroup.Key].ToArray();

                        var itemNidsInPackageGroup = currentLayerPackageGroup.Select(x => x.ItemNid).ToHashSet();
                        // Narrows the fill candidates to items already present in this package
                        // group.
                        var comparePackageFillItemsForOrder = packageFillItemsForOrder.Where(x => itemNidsInPackageGroup.Contains(x.AltPackFamilyNid)).ToArray();

                        // An item counts as cut when any of its lines ships less than was ordered;
                        // cut items never receive fill cases.
                        var packageFillItemsCut = comparePackageFillItemsForOrder.Where(x => orderLinesByItem[x.AltPackFamilyNid].Any(y => y.QtyShipped < y.QtyOrdered));

                        var packageFillItemsWithCuts = new HashSet<int>(packageFillItemsCut.Select(x => x.AltPackFamilyNid));

                        // Among uncut items on the order, the one with the largest shipped total
                        // is preferred, and Sequence breaks ties.
                        var packageFillItemsNotCutSorted = comparePackageFillItemsForOrder.Where(x => !packageFillItemsWithCuts.Contains(x.AltPackFamilyNid))
                                                                                      .OrderByDescending(x => orderLinesByItem[x.AltPackFamilyNid].Sum(y => y.QtyShipped));

                        var packageFillItemToAddTo = packageFillItemsNotCutSorted.ThenBy(x => x.Sequence).FirstOrDefault();

                        OrderLine packageOrderLineToAddTo;
                        if (packageFillItemToAddTo == null)
                        {
                            // When no uncut fill item is on the order yet, a new line is added for
                            // the first uncut fill item by Sequence. Nothing is added if every fill
                            // item for the group is cut.
                            packageFillItemToAddTo = packageFillItemsForOrder.OrderBy(x => x.Sequence).FirstOrDefault(x => !packageFillItemsWithCuts.Contains(x.AltPackFamilyNid));
                            if (packageFillItemToAddTo == null)
                                continue;

                            // The new line starts at zero, so its whole quantity comes from the
                            // rounding adjustment.
                            packageOrderLineToAddTo = AddOrderLine(packageFillItemToAddTo.AltPackFamilyNid, 0, 0);
                        }
                        else
                        {
                            // The extra cases go on the first line of the chosen item within this
                            // package group.
                            packageOrderLineToAddTo = currentLayerPackageGroup.First(x => x.ItemNid == packageFillItemToAddTo.AltPackFamilyNid);
                        }


                        // Adds to any adjustment already on the line, so package fill stacks on
                        // earlier rounding rather than replacing it.
                        packageOrderLineToAddTo.SetLayerRoundingAdjustment(packageOrderLineToAddTo.QtyLayerRoundingAdjustment + casesToAdd);

                        result = true;
                    }
                }
            } // END - Package Fill Layer Rounding

            // Closes the load started by BeginLoad after all three methods have run.
            EndLoad();
            

            return result;
        }

        /// <summary>
        /// Takes a string of CmpyNid and StandingPONum pairs (pairs separated by \r, values within a pair separated by \t) and converts it to a dictionary
        /// </summary>
        public static Dictionary<int, string> ParseStandingPONumBlob(string blob)
        {
            // A null or empty blob gives an empty dictionary.
            var result = new Dictionary<int, string>();
            if (string.IsNullOrEmpty(blob))
                return result;

            // Example: "1\tA\r2\tB" becomes {1: "A", 2: "B"}. A pair without a tab maps to an
            // empty string. Int32.Parse throws on a non-numeric id, and Add throws on a repeated
            // id.
            var lines = blob.Split(new []{'\r'});
            foreach (var splits in lines.Select(splits => splits.Split('\t')))
            {
                result.Add(Int32.Parse(splits[0]), splits.Length > 1 ? splits[1] : "");
            }

            return result;
        }

        /// <summary>
        /// Takes a dictionary with the key being the CmpyNid and a value being the StandingPONum and converts it to pairs separated by \r, values within a pair separated by \t
        /// </summary>
        public static string BuildStandingPONumBlob(Dictionary<int, string> CompanyToStandingPONum)
        {
            // Format:
            // 1 'tab' SOMESTANDINGPONUM 'return' 2 'tab' SOMEOTHERSTANDINGPONUM
            return String.Join("\r", CompanyToStandingPONum.Select((x) => String.Format("{0}\t{1}", x.Key, x.Value)).ToArray());
        }

        /// <summary>
        /// Parses the whole blob and returns an empty string when the company has no entry.
        /// </summary>
        public static string GetStandingPONumFromBlob(string StandingPONumBlob, int companyNid)
        {
            var dictionary = ParseStandingPONumBlob(StandingPONumBlob);
            string number;
            dictionary.TryGetValue(companyNid, out number);
            return number ?? "";
        }
    }
}
