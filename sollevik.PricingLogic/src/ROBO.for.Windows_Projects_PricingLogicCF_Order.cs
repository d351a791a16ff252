using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.ComponentModel;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// This class represents an order in SolleVik. An order consists of an array of OrderLines.
    /// </summary>
    public partial class Order : INotifyPropertyChanged, IDrCrOrder
    {
        #region Auto Free Goods methods (mainly used for Frontline Order Windows)

        /// <summary>
        /// Each freebie becomes a discount-only line for the freebie's item, tied to the original
        /// line's grouping tag. The line is inserted relative to that original line. The previous
        /// ManipulatingLinesForAutoFreeGoods value is restored afterwards, but not if an add
        /// throws.
        /// </summary>
        internal void AddAutoFreeGoodsLines(ICollection<FreebieNeedingNewOrderLine> autoFreeGoodsLines)
        {
            bool saveManipulatingLinesForAutoFreeGoods = ManipulatingLinesForAutoFreeGoods;
            ManipulatingLinesForAutoFreeGoods = true;

            foreach (FreebieNeedingNewOrderLine freebie in autoFreeGoodsLines)
            {
                int freebieQtyNeededToPassOut = freebie.QtyDiscounted;
                OrderLine orderLine = freebie.OrderLine;

                // The grouping tag must exist on the parent before the new line copies it.
                // Otherwise the adjacency check cannot pair the new line with its parent.
                StampGroupTagOnLineIfNeeded(orderLine);
                OrderLine newOrderLine = OrderLine.GetDiscountOnlyOrderLine(_databaseCache, orderLine.ItemNid, freebieQtyNeededToPassOut, freebie.PromoSectionNid, freebie.UnitDisc, freebie.RebateAmount, false, (short)orderLine.ChildLineGroupingTag); 

                newOrderLine.AutoFreeGoodsLine = true;
                AddOrderLine(newOrderLine, orderLine);
            }

            ManipulatingLinesForAutoFreeGoods = saveManipulatingLinesForAutoFreeGoods;
        }

        /// <summary>
        /// Deposits and CRV need Parent set first, so the line reaches the order's calculator cache
        /// state before it is added.
        /// </summary>
        internal void AddAutoEmptiesAndDunnageLines(ICollection<DunnageKegOrEmptyNeedingNewOrderLine> autoEmptyLines)
        {
            bool saveManipulatingLinesForAutoFreeGoods = ManipulatingLinesForAutoFreeGoods;
            ManipulatingLinesForAutoFreeGoods = true;

            foreach (DunnageKegOrEmptyNeedingNewOrderLine autoEmptyLine in autoEmptyLines)
            {
                OrderLine newOrderLine = OrderLine.GetAutoDepositItemOrderLine(_databaseCache, autoEmptyLine.ItemNid, autoEmptyLine.QtyNeeded);
                newOrderLine.Parent = this;
                orderCalculatorCache.ComputeDepositsAndCRV(newOrderLine);

                AddOrderLine(newOrderLine);
            }

            ManipulatingLinesForAutoFreeGoods = saveManipulatingLinesForAutoFreeGoods;
        }
        #endregion

        public bool HasAutoFreeGoodsLinesThatMayBeRemoved()
        {
            return orderLines.Any(x => x.AutoFreeGoodsLine);
        }

        public void RemoveAutoFreeGoodsLines()
        {
            for (int i = orderLines.Count - 1; i >= 0; --i)
            {
                var line = orderLines[i];

                if (!line.AutoFreeGoodsLine)
                {
                    continue;
                }

                if (line.PreservePricing)
                {
                    continue;
                }

                if (line.IsDiscountOnlyLine)
                {
                    // Discount-Only Lines are *always* auto-generated lines. Get rid of 'em.
                    orderLines.RemoveAt(i);
                    continue;
                }

                if (!SuppressLookupPrices)
                {
                    if (line.IsEmpty || line.IsDunnage)
                    {
                        // Empties and Dunnage are *always* auto-generated lines. Get rid of 'em.
                        orderLines.RemoveAt(i);
                        continue;
                    }
                }

                if (line.QtyShipped == 0)
                {
                    // Any other zero-qty line is an auto-generated line. Get rid of 'em.
                    orderLines.RemoveAt(i);
                    continue;
                }

                // Anything remaining is an auto-generated non-zero-qty freebie line.
                // These are tougher to remove because the user may have created one, removed its matching fav'd line,
                // then re-added its matching fav'd line. In that case, we house the qty reduction on that new line, where appropriate.

                OrderLine autoNonZeroQtyFreebieLine = null;

                // Only lines after i are searched. The first later line with the same item absorbs
                // the freebie quantity, even if that line is itself an auto line.
                for (int j = i + 1; j < orderLines.Count; ++j)
                {
                    if (orderLines[j].ItemNid != line.ItemNid)
                    {
                        continue;
                    }

                    autoNonZeroQtyFreebieLine = orderLines[j];
                    break;
                }

                if (autoNonZeroQtyFreebieLine != null)
                {
                    // Found another lone line of matching item (that is not currently auto-free-goods):
                    // Merge freebie qtys into new line...

                    autoNonZeroQtyFreebieLine.QtyOrdered += line.QtyShipped;
                    autoNonZeroQtyFreebieLine.QtyShipped += line.QtyShipped;
                    orderLines.RemoveAt(i);
                }
                else
                {
                    // No matching item found, simply unflag the line as an auto freebie.
                    line.AutoFreeGoodsLine = false;
                }
            }
        }

        /// <summary>
        /// The lines are priced against trigger quantities that count both the existing order and
        /// the new lines. The lines are never added to the order. The temporary triggers are always
        /// cleared, even if discounting throws.
        /// </summary>
        public IEnumerable<FreebieNeedingNewOrderLine> PriceLinesWithoutAddingToOrder(OrderLine[] lines)
        {
            OrderCalculatorCache.ComputeFrontlinePrices(this.HostWhseNid, this.OrderCalculatorCache.ShipDate, lines);
            try
            {
                OrderCalculatorCache.SetTempTriggerQtys(new TriggerQtys(this.DatabaseCache, this.OrderLines.Concat(lines)));

                var unusedFreebies = new List<FreebieNeedingNewOrderLine>();
                OrderCalculatorCache.ComputeDiscounts(lines, unusedFreebies);
                return unusedFreebies;
            }
            finally
            {
                OrderCalculatorCache.ClearTempTriggerQtys();
            }
        }

        public void RecomputeUsingExistingOrderLinePrices()
        {
            Recompute(false);
        }

        public void Recompute()
        {
            Recompute(true);
        }

        private void Recompute(bool lookupPrices)
        {
            // Each early return below leaves the order's totals untouched. Bill-only orders that
            // are not new, and orders with a ToEquipNid, keep their stored prices and only
            // re-accumulate the computed fields.
            if (this.isFromBlobbing)
            {
                // Recompute will be called by the caller of BlobToOrder() after that method returns.
                return;
            }

            if (stateOfConstruction == eStateOfConstruction.Constructing)
            {
                return;
            }

            if (this.insideRecomputeNow)
            {
                return;
            }

            // During BeginLoad the recompute is deferred and the flag makes EndLoad run it. This
            // also keeps the BeginLoad/EndLoad pair inside this method from recursing.
            if (this.IsInsideBeginLoad)
            {
                this.DoRecomputeAtEndLoad = true;
                return;
            }

            if (!this.IsNewOrder && this.BillAndHoldTransactionType == eBillAndHoldTransactionType.BillOnly)
            {
                this.AccumulateComputedFields();
                return;
            }

            if (this.ToEquipNid != 0)
            {
                this.AccumulateComputedFields();
                return;
            }
            
            // List-changed events stay off while lines are added, removed and reordered. They are
            // turned back on and bindings reset only at the end, so bound views refresh once. An
            // exception in the pricing block skips that re-enable.
            OrderLines.RaiseListChangedEvents = false;

            // Quantities may have changed since the last pass. Clearing the cached TriggerQtys
            // here makes the discount calculation below rebuild them from the current lines.
            InvalidateTriggerQtys();

            if (!IsHotShot)     // A hot shot order has already been Recomputed after its bundle line marker was removed
            {
                ShippedDate = GetEarliestShipDate(this);
            }

            orderCalculatorCache.ShipFromWhseNid = ShipFromWhseNidForFrontlinePrices;
            orderCalculatorCache.CusNid = f.ToCusNid;
            orderCalculatorCache.SlsEmpNid = f.SlsEmpNid;
            orderCalculatorCache.ShipDate = (ShortDate)ShippedDate;
            // PromoDate falls back to the ship date, so this must run after ShipDate has been set
            // above for both to refer to the same delivery day.
            orderCalculatorCache.PromoDate = PromoDate ?? (ShortDate)ShippedDate;     // <-- Note: you have to set this.*AFTER* assigning orderCalculatorCache.ShipDate (above)
            orderCalculatorCache.OrderNumberForAllocationsCalculator = this.OrderNumber;
            orderCalculatorCache.TriggerQtys = TriggerQtys;
            
            // Lookup Frontline Prices if...
            if (lookupPrices &&
                this.ToCusNid != 0 &&                   // Lookup Frontline Prices only if a customer is known and...
                this.orderLines.Any())                  // there's at least one line capable of having prices assigned.
            {
                // BeginLoad and EndLoad are paired only when the order is fully constructed. The
                // finally block checks the same captured flag, so a state change mid-run cannot
                // unbalance them.
                bool isConstructed = stateOfConstruction == Order.eStateOfConstruction.Constructed;

                try
                {
                    // Both flags are forced to false in finally rather than restored. A Recompute
                    // nested in a caller that had set ManipulatingLinesForAutoFreeGoods leaves it
                    // cleared.
                    ManipulatingLinesForAutoFreeGoods = true;
                    insideRecomputeNow = true;

                    if (isConstructed)
                    {
                        // Defer recalcs...
                        this.BeginLoad();
                    }

                    // Auto free-goods lines are removed before discounts are recomputed and
                    // re-added afterwards. When discount lookup is suppressed, existing auto lines
                    // are left as they are.
                    if (!SuppressLookupDiscounts)
                    {
                        RemoveAutoFreeGoodsLines();
                    }

                    // Candidate lines are computed after RemoveAutoFreeGoodsLines so that auto
                    // lines about to be regenerated are never priced. Lines whose shipped plus
                    // voided quantity is negative are skipped for price and discount lookups.
                    var candidateLinesForAutoPrice = (from x in this.orderLines
                                                   where x.ItemNid != 0                         // Filter out zero-item Comment Lines
                                                      && !x.IsDiscountOnlyLine
                                                      && x.QtyShipped + x.QtyShippedWhenVoided >= 0   // Ignore negative total qtys for lookups
                                                   select x).ToArray();

                    // Cause CRV, and Frontline Prices to be assigned

                    if (!SuppressLookupPrices && candidateLinesForAutoPrice.Length > 0)
                    {
                        // assign CRV to the order lines
                        orderCalculatorCache.ComputeDepositsAndCRV(candidateLinesForAutoPrice);

                        // Assign Prices (Note on last clause of LINQ stmt below: Only attempt to recalculate the price of 'normal' non-manual-price,
                        // non-price-locked lines. Nothing else will pass this predicate: returns, comments, bundle stuff, etc.)

                        orderCalculatorCache.ComputeFrontlinePrices(HostWhseNid,
                                                       (ShortDate)SalesHistoryDate,
                                                       (from x in candidateLinesForAutoPrice
                                                        where !x.IsManualPrice && !x.PreservePricing
                                                        select x).ToArray());
                    }

                    if (!SuppressLookupDiscounts)
                    {
                        var unusedFreebies = new List<FreebieNeedingNewOrderLine>();
                        // Billing-code lines and price-preserved lines get no discount lookup.
                        // Freebies that could not be applied to an existing line come back in
                        // unusedFreebies and become new discount-only lines.
                        orderCalculatorCache.ComputeDiscounts((from x in candidateLinesForAutoPrice
                                                               where !x.IsBillingCode && !x.PreservePricing
                                                               select x).ToArray(), unusedFreebies);
                        AddAutoFreeGoodsLines(unusedFreebies);
                        UnusedFreebies = orderCalculatorCache.UnusedFreebies.ToArray();
                    }

                    // Empties and dunnage are regenerated only when price lookup runs. This
                    // matches RemoveAutoFreeGoodsLines, which deletes them only when
                    // SuppressLookupPrices is false.
                    if (!SuppressLookupPrices)
                    {
                        var returnLines = (from x in orderLines
                                           where x.IsReturnLine
                                              && !x.IsManualPrice
                                              && !x.IsManualDiscount
                                              && !x.PreservePricing
                                           select x).ToArray();

                        foreach (var returnLine in returnLines)
                        {
                            ReturnPriceCalculator.MaybeSetPriceAndDiscountForProductReturn(this, returnLine, forcePrice: true);
                        }

                        // Adjust empties and dunnage
                        var autoEmptyLines = orderCalculatorCache.GetAutoEmptiesAndDunnage(orderLines).ToArray();
                        AddAutoEmptiesAndDunnageLines(autoEmptyLines);
                    }

                    // Newly added discount-only lines are appended after their parent by
                    // AddOrderLine. This pass re-groups any that ended up elsewhere.
                    EnsureDiscountOnlyLinesAreAdjacentToParentLines();
                }
                finally
                {
                    if (isConstructed)
                    {
                        this.EndLoad();
                    }

                    insideRecomputeNow = false;
                    ManipulatingLinesForAutoFreeGoods = false;
                }
            }

            // With several partitions, tax and off-invoice discount are computed per partition and
            // summed. The off-invoice percentage is applied to each partition's subtotal, not to
            // the order total.
            if (Partitions.Count > 1)
            {
                decimal sumStateTax = 0,
                        sumStateTaxB = 0,
                        sumStateTaxC = 0,
                        sumCountyTax = 0,
                        sumCityTax = 0,
                        sumLocalTax = 0,
                        sumWholesaleTax = 0,
                        sumDiscountAmt = 0;

                for (int i = 0; i < Partitions.Count; ++i)
                {
                    var partition = Partitions[i];
                    var partitionTaxDue = GetTaxDue(partition);

                    sumStateTax += partitionTaxDue.StateTax;
                    sumStateTaxB += partitionTaxDue.StateTaxB;
                    sumStateTaxC += partitionTaxDue.StateTaxC;
                    sumCountyTax += partitionTaxDue.CountyTax;
                    sumCityTax += partitionTaxDue.CityTax;
                    sumLocalTax += partitionTaxDue.LocalTax;
                    sumWholesaleTax += partitionTaxDue.WholesaleTax;
                    sumDiscountAmt += CalculateDiscountAmt(partition);
                }

                var salesTax = sumCityTax + sumCountyTax + sumLocalTax + sumStateTax + sumStateTaxB + sumStateTaxC + sumWholesaleTax;

                // A non-taxable order still computes partition taxes, but stores zero for every
                // component.
                if (this.IsTaxable)
                {
                    SetSalesTax(salesTax, sumStateTax, sumStateTaxB, sumStateTaxC, sumCountyTax, sumCityTax, sumLocalTax, sumWholesaleTax);
                }
                else
                {
                    SetSalesTax(0, 0, 0, 0, 0, 0, 0, 0);
                }

                this.DiscountAmt = sumDiscountAmt;
            }
            else
            {
                ComputeSalesTax();
                DiscountAmt = CalculateDiscountAmt(partition: null);
            }

            // This runs after discount lookup, so any line whose discounted quantity exceeds its
            // shipped quantity in magnitude is clamped. For example, 5 discounted on 3 shipped
            // becomes 3.
            EnsureQtyDiscountedIsNotGreaterThanQtyShipped();

            CalculateAndSetTotalFreight();

            AccumulateComputedFields();

            OrderLines.RaiseListChangedEvents = true;

            OrderLines.ResetBindings();
        }

        private void EnsureQtyDiscountedIsNotGreaterThanQtyShipped()
        {
            foreach (var line in orderLines)
            {
                if (Math.Abs(line.QtyDiscounted) <= Math.Abs(line.QtyShipped))
                {
                    continue;
                }

                line.f.QtyDiscounted = line.QtyShipped;
            }
        }

        /// <summary>
        /// A single partition with a delivery date uses that date directly. Otherwise the earliest
        /// delivery date among the partitions is used. If no partition has one, the current
        /// ShippedDate is kept.
        /// </summary>
        private static DateTime GetEarliestShipDate(Order order)
        {
            var resultShipDate = order.ShippedDate;

            // If order is single-partition order, just get the delivery date directly off the partition...
            if (order.Partitions.Count == 1)
            {
                if (order.Partitions[0].DeliveryDate.HasValue)
                {
                    resultShipDate = order.Partitions[0].DeliveryDate.Value;
                    return resultShipDate;
                }
            }

            // if we get here, order was either partitioned OR single-partition order w/ no deliv dates.
            // scan all partitions, choosing the earliest non-null deliv date available.

            var earliestDelivDate = DateTime.MaxValue;

            foreach (var orderPartition in order.Partitions)
            {
                if (orderPartition.DeliveryDate.HasValue)
                {
                    if (orderPartition.DeliveryDate.Value < earliestDelivDate)
                    {
                        earliestDelivDate = orderPartition.DeliveryDate.Value;
                    }
                }
            }

            if (earliestDelivDate != DateTime.MaxValue)
            {
                resultShipDate = earliestDelivDate;
            }

            return resultShipDate;
        }

        /// <summary>
        /// One-stop triggers are set across all orders before any order recomputes, so each order's
        /// discounts can see the combined set. An empty array returns early, because orders[0]
        /// would throw.
        /// </summary>
        public static void ComputeFrontlinePricesAndDiscounts(Order[] orders)
        {
            if (!orders.Any())
            {
                return;
            }

            var databaseCache = orders[0].DatabaseCache;

            sollevik.PricingLogic.TriggerQtys.OneStopTriggers.SetOneStopOrders(databaseCache, orders);

            foreach (var order in orders)
            {
                order.Recompute();
            }
        }

        /// <summary>
        /// The cache is reused only while SalesHistoryDate is unchanged. InvalidateTriggerQtys also
        /// clears it, so quantity edits force a rebuild.
        /// </summary>
        public AutoBumpQty[] GetAutoBumpQtys()
        {
            if (cachedAutoBumpQtys != null && cachedAutoBumpsDate == SalesHistoryDate)
            {
                return cachedAutoBumpQtys;
            }

            orderCalculatorCache.ShipDate = (ShortDate)f.ShippedDate;
            orderCalculatorCache.TriggerQtys = TriggerQtys;

            cachedAutoBumpQtys = AutoBumpCalculator.GetAutoBumpQtys(this.orderCalculatorCache, this.SalesHistoryDate);
            cachedAutoBumpsDate = this.SalesHistoryDate;

            return cachedAutoBumpQtys;
        }

        /// <summary>
        /// The TriggerQtys property getter is lazy in that it doesn't construct the TriggerQtys object until it's
        /// actually needed. However, it does cache the TriggerQtys object for use by subsequent code.
        /// Therefore, after you change applicable OrderLine#Qty*Ordered properties, you MUST call InvalidateTriggerQtys()
        /// or else the cached TriggerQtys object will remain in effect. This means that another property or method which uses
        /// this cached TriggerQtys object will be using the wrong object.
        /// </summary>
        private void InvalidateTriggerQtys()
        {
            _triggerQtys = null;
            cachedAutoBumpQtys = null;
        }

        /// <summary>
        /// The cached object excludes one-stop discounting by order type. A change of OrderTypeNid
        /// needs InvalidateTriggerQtys to take effect.
        /// </summary>
        private TriggerQtys TriggerQtys
        {
            get
            {
                if (_triggerQtys == null)
                {
                    _triggerQtys = new TriggerQtys(this.orderCalculatorCache.DatabaseCache, orderLines);
                    _triggerQtys.ExcludeFromOneStopDiscounting = orderCalculatorCache.DatabaseCache.OrderTypeIsExcludedFromOneStopDiscounting(this.OrderTypeNid);
                }

                return _triggerQtys;
            }
        }

        /// <summary>
        /// A discount-only bundle line passes only when the line just before it is a non-discount
        /// bundle line with the same tag. A second discount-only line in a row is compared against
        /// the parent, because prevLine is not advanced past type-2 lines. A discount-only line
        /// placed first fails.
        /// </summary>
        private bool AllDiscountOnlyLinesAreAdjacentToParentLines()
        {
            if (OrderLines.Count <= 1)
            {
                return true;
            }

            OrderLine prevLine = null;
            int prevLineType = -1;      // 0 = not a bundle line, 1 = parent bundle line, 2 = discount only bundle line


            foreach (var line in OrderLines)
            {
                int currLineType = !line.ChildLineGroupingTag.HasValue ?
                                    0 :
                                    line.IsDiscountOnlyLine ?
                                    2 :
                                    1;

                if (currLineType == 2)
                {
                    if (prevLineType == 1)
                    {
                        // if currLine is DOB, prevLine is not, must be same group tag
                        if (prevLine.ChildLineGroupingTag == line.ChildLineGroupingTag)
                        {
                            continue;
                        }
                    }

                    // otherwise, we've found a DOB for which the prev line isn't a regular bundle,
                    // so this order's dob lines are not all adjacent to their parents
                    return false;
                }

                prevLine = line;
                prevLineType = currLineType;
            }

            return true;
        }

        /// <summary>
        /// For each bundle parent, its discount-only lines are removed and reinserted right after
        /// it, keeping their relative order. The index is looked up after removal, because removal
        /// can shift the parent. Sequences are renumbered only when something moved.
        /// </summary>
        private void EnsureDiscountOnlyLinesAreAdjacentToParentLines()
        {
            if (AllDiscountOnlyLinesAreAdjacentToParentLines())
            {
                return;
            }

            foreach (var line in OrderLines.Where(x => x.ChildLineGroupingTag.HasValue &&
                                                      !x.IsDiscountOnlyLine).ToArray())
            {
                var dobs = OrderLines.Where(x => x.ChildLineGroupingTag == line.ChildLineGroupingTag && x.IsDiscountOnlyLine).ToArray();

                foreach (var dob in dobs)
                {
                    OrderLines.Remove(dob);
                }

                int indexPlusOne = OrderLines.IndexOf(line) + 1;

                foreach (var dob in dobs)
                {
                    OrderLines.Insert(indexPlusOne++, dob);
                }
            }

            ResetSequences();
        }

        public void RecomputeFrontlinePrices()
        {
            // First, assign the shipping warehouse so the cache will be in sync with the order object.
            // Second, we don't want to assign the shipping warehouse on the cache until here, because
            // we're reusing the OrderCalculatorCache for calculating other things, most notably V69 data
            // for historical prices.

            orderCalculatorCache.ShipFromWhseNid = this.ShipFromWhseNidForFrontlinePrices;
            orderCalculatorCache.ShipDate = (ShortDate)f.ShippedDate;
            orderCalculatorCache.CusNid = f.ToCusNid;

            // Return Order Lines do not get frontline price assigned to them. However, regular order lines in a Return Authorization do,
            // In the case of a Return Authorization, the lines get moved into actual return lines, and their price gets zeroed out
            // in that process. The sole reason they are regular lines to begin with is to allow the user to "optimize pricing by item" however
            // they see fit. This works because the user may want multiple lines of same item with different prices...

            orderCalculatorCache.ComputeFrontlinePrices(orderCalculatorCache.ShipFromWhseNid, orderCalculatorCache.ShipDate, orderLines.ToArray());
        }

        /// <summary>Computes the deposits and CRV.</summary>
        public void ComputeDepositsAndCRV(OrderLine orderLine)
        {
            orderCalculatorCache.ComputeDepositsAndCRV(orderLine);
        }

        #region Computed Fields

        public bool ManipulatingLinesForAutoFreeGoods { get; private set; }

        /// <summary>
        /// A null partition sums every order line, and a non-null partition sums only that
        /// partition's lines. The sum uses price less discount plus deposit, so the off-invoice
        /// discount applies to deposits as well.
        /// </summary>
        private decimal CalculateDiscountAmt(OrderPartition partition)
        {
            var subtotal = decimal.Zero;

            // Caller wants order-level calculations...
            if (partition == null)
            {
                subtotal = (from l in OrderLines
                            select l.XUnitPriceLessDiscPlusDeposit).Sum();
            }
            else
            {
                subtotal = (from l in partition.Lines
                            select l.OrderLine.XUnitPriceLessDiscPlusDeposit).Sum();
            }

            return orderCalculatorCache.GetOffInvoiceDiscountAmount(subtotal, f.OffInvoiceDiscPct);
        }

        #endregion

        /// <summary>
        /// Any status not listed, including none, is described as delivered. WaitingForVerification
        /// reads as a web order.
        /// </summary>
        public static string DescribeStatus(WaitingForWhat Status)
        {
            switch (Status)
            {
                case WaitingForWhat.WaitingForAuthentication:
                    return "Waiting for authentication";

                case WaitingForWhat.WaitingForDeliveryDocument:
                    return "Waiting for delivery document";

                case WaitingForWhat.WaitingForDeliveryConfirmation:
                    return "Waiting for delivery confirmation";

                case WaitingForWhat.WaitingToBeLoaded:
                    return "Waiting to be loaded";

                case WaitingForWhat.WaitingForFollowupInvoice:
                    return "Waiting for follow-up invoice";

                case WaitingForWhat.WaitingForVerification:
                    return "Web order";

                case WaitingForWhat.WaitingForPickList:
                    return "Waiting for picklist";

                case WaitingForWhat.WaitingToBeStaged:
                    return "Waiting to be staged";

                case WaitingForWhat.WaitingForFurtherProcessing:
                    return "Waiting for further processing";
            }

            return "Delivered";
        }

        /// <summary>
        /// When the feature is off or the customer is ineligible, prior terms are restored only if
        /// the order was switched before. Otherwise the order is switched to COD terms, or kept on
        /// its terms, depending on whether the customer meets the requirements.
        /// </summary>
        private void RecomputeAutoCODPaymentTerms()
        {
            if (AllowAutoCODTermsSwitch)
            {
                if (_databaseCache.AutoCODPaymentTermsEnabled == false ||
                    _databaseCache.GetCustomerInfo(this.ToCusNid).EligibleForAutoCOD == false)
                {
                    if (this.AutoCODPriorPaymentTermsNid != null)
                    {
                        UpdateOrderForAutoCODTerms(0, false);
                        return;
                    }
                }

                if (_databaseCache.AutoCODPaymentTermsEnabled && _databaseCache.GetCustomerInfo(this.ToCusNid).EligibleForAutoCOD)
                {
                    var meetsRequirements = _databaseCache.CusNidMeetsAutoCODRequirements(this.ToCusNid);
                    UpdateOrderForAutoCODTerms(_databaseCache.AutoCODPaymentTermsNid, meetsRequirements);
                }
            }
        }

        /// <summary>
        /// Uses the sales history date instead of the shipped date. Explanation for why:
        /// An order is piggybacked to another order for the central warehouse to get credit. The central warehouse fills it, deducts it, and delivers it.
        /// Then the customer returns the product. But the return order gets entered at the customer's curr whse before the delivery occurs. Result: the
        /// original order doesn't actually get credit. However, by entering the return order even one second after the original order was delivered,
        /// you get credit for the original order to be included in G3 or G6 reports, etc.
        /// </summary>
        public DateTime SalesHistoryDate { get { return f.DeliveredDate == DateTime.MinValue ? f.ShippedDate : f.DeliveredDate; } }

        #region Computed Fields accessors

        public bool HasAlcoholProduct { get { return c.HasAlcoholProduct; } }

        public bool HasNonAlcoholProduct { get { return c.HasNonAlcoholProduct; } }

        public decimal EarlyPayDiscountAmtPossible { get { return c.EarlyPayDiscountAmtPossible; } }

        public DateTime EarlyPayByDate { get { return c.EarlyPayByDate; } }

        public string FullDescription { get { return c.FullDescription; } }

        public decimal InvoiceTotal { get { return c.InvoiceTotal; } }

        public bool IsAlreadyPicked { get { return c.IsAlreadyPicked; } }


        public bool IsFromDistributor { get { return c.IsFromDistributor; } }

        public bool IsNotPicked { get { return c.IsNotPicked; } }

        public bool IsToDistributor { get { return c.IsToDistributor; } }

        public string OrderDescription { get { return c.OrderDescription; } }

        public bool ReceivableIsAdjusted { get { return c.ReceivableIsAdjusted; } }

        public string StatusMessage { get { return c.StatusMessage; } }

        public decimal TotalCharged { get { return c.TotalCharged; } }

        public decimal TotalChargedOrCredited { get { return c.TotalChargedOrCredited; } }

        public decimal TotalCreditRemaining { get { return c.TotalCreditRemaining; } }

        public decimal TotalCredited { get { return c.TotalCredited; } }

        public decimal TotalReceivableRemaining { get { return c.TotalReceivableRemaining; } }

        public decimal XUnitPrice { get { return c.XUnitPrice; } }

        public decimal XUnitPriceLessDisc { get { return c.XUnitPriceLessDisc; } }

        public decimal XUnitDisc { get { return c.XUnitDisc; } }

        public decimal XUnitCost { get { return c.XUnitCost; } }

        public decimal XUnitDeposit { get { return c.XUnitDeposit; } }

        public decimal XUnitCRV { get { return c.XUnitCRV; } }

        public decimal XUnitFreight { get { return c.XUnitFreight; } }

        public decimal XUnitDeliveryCharge { get { return c.XUnitDeliveryCharge; } }

        public decimal XUnitPricePlusDeposit { get { return c.XUnitPricePlusDeposit; } }

        public decimal XUnitPriceLessDiscPlusDeposit { get { return c.XUnitPriceLessDiscPlusDeposit; } }

        public decimal XUnitPriceLessDiscPlusDepositPlusSalesTax { get { return c.XUnitPriceLessDiscPlusDepositPlusSalesTax; } }

        public decimal XSoldItemWeight { get { return c.XSoldItemWeight; } }

        public decimal XUnitPriceCharged { get { return c.XUnitPriceCharged; } }

        public decimal XUnitPriceLessDiscCharged { get { return c.XUnitPriceLessDiscCharged; } }

        public decimal XUnitDiscCharged { get { return c.XUnitDiscCharged; } }

        public decimal XUnitCostCharged { get { return c.XUnitCostCharged; } }

        public decimal XUnitDepositCharged { get { return c.XUnitDepositCharged; } }

        public decimal XUnitCRVCharged { get { return c.XUnitCRVCharged; } }

        public decimal XUnitPricePlusDepositCharged { get { return c.XUnitPricePlusDepositCharged; } }

        public decimal XUnitPriceLessDiscPlusDepositCharged { get { return c.XUnitPriceLessDiscPlusDepositCharged; } }

        public decimal XUnitPriceCredited { get { return c.XUnitPriceCredited; } }

        public decimal XUnitPriceLessDiscCredited { get { return c.XUnitPriceLessDiscCredited; } }

        public decimal XUnitDiscCredited { get { return c.XUnitDiscCredited; } }

        public decimal XUnitCostCredited { get { return c.XUnitCostCredited; } }

        public decimal XUnitDepositCredited { get { return c.XUnitDepositCredited; } }

        public decimal XUnitCRVCredited { get { return c.XUnitCRVCredited; } }

        public decimal XUnitPricePlusDepositCredited { get { return c.XUnitPricePlusDepositCredited; } }

        public decimal XUnitPriceLessDiscPlusDepositCredited { get { return c.XUnitPriceLessDiscPlusDepositCredited; } }

        public int XSoldCasesQty { get { return c.XSoldCasesQty; } }

        public int XSoldKegsQty { get { return c.XSoldKegsQty; } }

        public int XSoldOtherQty { get { return c.XSoldOtherQty; } }

        public int XSoldTotalQty { get { return c.XSoldTotalQty; } }

        public decimal XSoldCasesDollars { get { return c.XSoldCasesDollars; } }

        public decimal XSoldKegsDollars { get { return c.XSoldKegsDollars; } }

        public decimal XSoldOtherDollars { get { return c.XSoldOtherDollars; } }

        public decimal XSoldTotalDollars { get { return c.XSoldTotalDollars; } }

        public decimal XSoldCasesDeposit { get { return c.XSoldCasesDeposit; } }

        public decimal XSoldKegsDeposit { get { return c.XSoldKegsDeposit; } }

        public decimal XSoldOtherDeposit { get { return c.XSoldOtherDeposit; } }

        public int XReturnedCasesQty { get { return c.XReturnedCasesQty; } }

        public int XReturnedKegsQty { get { return c.XReturnedKegsQty; } }

        public int XReturnedOtherQty { get { return c.XReturnedOtherQty; } }

        public int XReturnedTotalQty { get { return c.XReturnedTotalQty; } }

        public decimal XReturnedCasesDollars { get { return c.XReturnedCasesDollars; } }

        public decimal XReturnedKegsDollars { get { return c.XReturnedKegsDollars; } }

        public decimal XReturnedOtherDollars { get { return c.XReturnedOtherDollars; } }

        public decimal XReturnedTotalDollars { get { return c.XReturnedTotalDollars; } }

        public decimal XReturnedCasesDeposit { get { return c.XReturnedCasesDeposit; } }

        public decimal XReturnedKegsDeposit { get { return c.XReturnedKegsDeposit; } }

        public decimal XReturnedOtherDeposit { get { return c.XReturnedOtherDeposit; } }

        #endregion

        /// <summary>
        /// This is skipped during construction and during Recompute, which calls it once at the
        /// end. The running flag blocks re-entry from change notifications raised while
        /// accumulating.
        /// </summary>
        internal void AccumulateComputedFields()
        {
            if (stateOfConstruction == eStateOfConstruction.Constructing)
            {
                return;
            }

            if (this.insideRecomputeNow)
            {
                return;
            }

            if (isAccumulateComputedFieldsRunning)
            {
                return;
            }

            try
            {
                isAccumulateComputedFieldsRunning = true;
                AccumulateComputedFieldsCore();
            }
            finally
            {
                isAccumulateComputedFieldsRunning = false;
            }
        }
    }
}
