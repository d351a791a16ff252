/*
 * Sets the price, discount and promo plan amounts on return order lines.
 * MaybeSetPriceAndDiscountForProductReturn is the entry point: it clears the line and tries
 * several sources in turn. These are a discounted sale of the same item in this order, the
 * customer's historical discounted sale of the item, the same for its primary pack scaled by pack
 * conversion, and then the current pricing rules. Historical lookups are cached per item in
 * OrderCalculatorCache.LastSellInsByItem. Each path that prices the line also passes any matching
 * auto-discount lines to Order.AddAutoFreeGoodsLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;

namespace sollevik.PricingLogic
{
    public class ReturnPriceCalculator
    {
        /// <summary>
        /// If the swap and history paths find nothing, current rules run only when forcePrice is
        /// set or history is disallowed. Otherwise the line keeps the zero price and cleared promo
        /// data set below.
        /// </summary>
        internal static void MaybeSetPriceAndDiscountForProductReturn(Order order, OrderLine orderLine, bool forcePrice)
        {
            // need to reset SplitCase, OAS, Deposit
            order.OrderCalculatorCache.ComputeDepositsAndCRV(orderLine);

            // Billing codes skip the reset, swap and history steps entirely and are priced from
            // current rules only.
            if (orderLine.IsBillingCode)
            {
                ComputeFromCurrentRulesForItemNid(order, orderLine);
                return;
            }

            // Historical pricing is off when it is disabled for everyone or when the line's
            // writeoff reason is set to use the delivery-day price.
            bool canDoPriceApply = !(order.DatabaseCache.NeverUseHistoricalPriceForReturns || order.DatabaseCache.ItemWriteoffNidUsesDeliveryDayPriceForReturns(orderLine.ItemWriteoffNid));

            orderLine.SetUnitPrice(0, 0, true, false); // resetting any left over price from different returns.
            // Promo plan and promo data are cleared too, so any path below that finds nothing
            // leaves the line with no discount.
            orderLine.ResetPromoPlanData();
            orderLine.ClearPromoData();

            // Runs even when historical pricing is disallowed. When it succeeds, history and
            // current rules are never consulted.
            if (HandleSwapItems(order, orderLine))
                return;

            // Stays empty (both members null) when history is disallowed; it is not used in that
            // case.
            LastSellIns lastSellIns = new LastSellIns();
            if (canDoPriceApply)
            {
                // The cache is keyed by ItemNid, so several return lines of the same item query
                // history only once per calculator cache.
                if (!order.OrderCalculatorCache.LastSellInsByItem.TryGetValue(orderLine.ItemNid, out lastSellIns))
                {
                    order.OrderCalculatorCache.LastSellInsByItem[orderLine.ItemNid] = lastSellIns = GetLastSellInPriceAndDiscount(order, orderLine.ItemNid);
                }

                if (ComputeFromHistoryOfItemNidSales(order, orderLine, lastSellIns))
                    return;

                // Only tried when the item has a primary pack distinct from itself. A hit here
                // prices the line from that pack's sale.
                if (orderLine.AltPackFamilyNid != orderLine.ItemNid) // PrimaryPack exists for item
                    if (ComputeFromHistoryOfPrimaryPackSales(order, orderLine, lastSellIns))
                        return;
            }

            if (forcePrice || !canDoPriceApply)
                ComputeFromCurrentRulesForItemNid(order, orderLine);

            // Final check: did we get a zero priced RethLine? Use primary pack pricing, if possible
            if (forcePrice && orderLine.UnitPrice == 0 && orderLine.AltPackFamilyNid != orderLine.ItemNid)
            {
                // This fallback prices at SalesHistoryDate rather than at the ship date used by
                // ComputeFromCurrentRulesForItemNid.
                ComputeFromCurrentRulesForPrimaryPack(order, orderLine);
            }
        }

        // We need to account for the situation where item is sold multiple times 2 ways in an order; full case and split, where on the split
        // there is a discount of some sort. When that item is returned as all splits, we need to 'swap' the discount for the non discounted full case.
        // The existing return should have the discount for full case in it anyway.
        private static bool HandleSwapItems(Order Order, OrderLine OrderLine)
        {
            // A candidate is a shipped line of the same item that either has only part of its
            // quantity discounted or has a net price different from its unit price.
            OrderLine[] needsFix = Order.OrderLines
                .Where(x => x.ItemNid == OrderLine.ItemNid && x.QtyShipped > 0 &&
                    (x.QtyDiscounted != x.QtyShipped || x.UnitPrice != x.UnitDiscPlusCokeOnInvoiceDiscounts))
                .ToArray();

            if (!needsFix.Any())
                return false;

            // Picks the line with the largest per-unit discount, ties going to the lowest
            // LineItemNid. A line at 1.00 with net 0.20 beats one at 1.00 with net 0.90.
            OrderLine swapOutLine = needsFix
                .OrderByDescending(x => x.UnitPrice - x.UnitDiscPlusCokeOnInvoiceDiscounts) // original discounted item is the full priced non discount item
                .ThenBy(x => x.LineItemNid) // by marker order
                .First();

            int qtyLeftInLine = OrderLine.QtyShipped;
            int qtyToFix = OrderLine.QtyShipped;
            // When the sale was only partly discounted, the fixed quantity is capped at the
            // discounted quantity. For a return of -6 against 4 discounted, Max(-4, -6) gives -4
            // to fix and -2 left. When the sale was fully discounted, both values stay at the full
            // returned quantity.
            if (swapOutLine.QtyDiscounted != swapOutLine.QtyShipped)
            {
                qtyToFix = Math.Max(-swapOutLine.QtyDiscounted, OrderLine.QtyShipped); // get the smallest number from swapOutDisc and QtyShipped )
                qtyLeftInLine = OrderLine.QtyShipped - qtyToFix;
            }

            // Unlike the history paths, this copies the split-case charge and the promo plan Nids
            // from the sale line, not just the amounts.
            OrderLine.SetUnitPrice(swapOutLine.UnitPrice, swapOutLine.UnitSplitCaseCharge, false, false);
            OrderLine.SetPromoData(swapOutLine.Promo1Nid, qtyToFix, swapOutLine.UnitDisc, swapOutLine.RebateAmount, false);

            OrderLine.SetPromoPlanData(ePromoPlan.CMAOnInvoice, swapOutLine.CMAOnAmt ?? 0, swapOutLine.CMAOnNid ?? 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CTMOnInvoice, swapOutLine.CTMOnAmt ?? 0, swapOutLine.CTMOnNid ?? 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CCFOnInvoice, swapOutLine.CCFOnAmt ?? 0, swapOutLine.CCFOnNid ?? 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CMAOffInvoice, swapOutLine.CMAOffAmt ?? 0, swapOutLine.CMAOffNid ?? 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CTMOffInvoice, swapOutLine.CTMOffAmt ?? 0, swapOutLine.CTMOffNid ?? 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CCFOffInvoice, swapOutLine.CCFOffAmt ?? 0, swapOutLine.CCFOffNid ?? 0);


            // Only a partial discount that covers the whole return ends here. Any other case goes
            // on to copy auto-discount lines for the remaining quantity.
            if (qtyLeftInLine == 0)
            {
                return true;
            }

            List<FreebieNeedingNewOrderLine> autoDiscsForSplitLine = new List<FreebieNeedingNewOrderLine>();

            // no change in promoplans, as this is order.
            var originalOrderLineIndex = Order.OrderLines.IndexOf(swapOutLine);
            for (int i = originalOrderLineIndex + 1; i < Order.OrderLines.Count; i++)
            {
                OrderLine ln = Order.OrderLines[i];
                if (ln.ItemNid != OrderLine.ItemNid || !ln.IsDiscountOnlyLine)
                    break;

                autoDiscsForSplitLine.Add(new FreebieNeedingNewOrderLine()
                {
                    OrderLine = OrderLine,
                    PromoSectionNid = ln.Promo1Nid,
                    QtyDiscounted = qtyLeftInLine,
                    RebateAmount = ln.RebateAmount,
                    UnitDisc = ln.UnitDisc
                });
            }

            // Reversed before adding, in the same way GetAutoDiscLinesFromHistory reverses its
            // list.
            autoDiscsForSplitLine.Reverse();
            Order.AddAutoFreeGoodsLines(autoDiscsForSplitLine);

            return true;
        }

        /// <summary>
        /// Prices the line from the cached historical sale of the same item, copying its price,
        /// promo and promo plan amounts unscaled. Plan Nids are set to 0.
        /// </summary>
        static bool ComputeFromHistoryOfItemNidSales(Order Order, OrderLine OrderLine, LastSellIns SellIns)
        {
            if (SellIns.lastItemNidSellIn == null)
                return false;

            CusItemHistoryLine ciLine = SellIns.lastItemNidSellIn;

            decimal price = ciLine.UnitPrice;

            // restate the master order line.
            StateRecord stateRecord = Order.DatabaseCache.GetStateRecord(Order.ShipState);
            // The subtracted charge is computed from today's wholesaler price, not from history.
            // For example, 10.00 less a 0.50 charge gives 9.50, while a 0.30 price is left
            // unchanged because it is below the charge.
            if (stateRecord != null && stateRecord.DoesNotCreditBackSplitCaseCharges)
            {
                // don't keep the split case charge in the unit price
                decimal oasCharge = GetSplitCaseCharge(Order, OrderLine.ItemNid);
                if (price >= oasCharge)
                    price -= oasCharge;
            }

            OrderLine.SetUnitPrice(price, 0, false, false);
            OrderLine.SetPromoData(ciLine.Promo1Nid ?? 0, OrderLine.QtyShipped, ciLine.UnitDisc, ciLine.RebateAmount ?? 0, false);
            OrderLine.SetPromoPlanData(ePromoPlan.CMAOnInvoice, ciLine.CMAOnAmt ?? 0, 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CTMOnInvoice, ciLine.CTMOnAmt ?? 0, 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CCFOnInvoice, ciLine.CCFOnAmt ?? 0, 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CMAOffInvoice, ciLine.CMAOffAmt ?? 0, 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CTMOffInvoice, ciLine.CTMOffAmt ?? 0, 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CCFOffInvoice, ciLine.CCFOffAmt ?? 0, 0);

            // if we have autodisc info for rethline, we need to make a change, we do it here, AddAutoFreeGoodsLines will call computediscounts

            AddAutoDiscLinesFromHistory(Order, OrderLine, ciLine);

            return true;
        }

        /// <summary>
        /// Uses the primary pack's historical sale, converting every amount to this line's pack
        /// through SetProratedAmounts.
        /// </summary>
        static bool ComputeFromHistoryOfPrimaryPackSales(Order Order, OrderLine OrderLine, LastSellIns SellIns)
        {
            if (SellIns.lastPrimaryPackSellIn == null)
                return false;

            CusItemHistoryLine ciLine = SellIns.lastPrimaryPackSellIn;

            SetProratedAmounts(OrderLine,
                ciLine.ItemNid,
                ciLine.Promo1Nid ?? 0,
                ciLine.UnitPrice,
                ciLine.UnitDisc,
                ciLine.RebateAmount ?? 0,
                ciLine.CMAOnAmt ?? 0,
                ciLine.CTMOnAmt ?? 0,
                ciLine.CCFOnAmt ?? 0,
                ciLine.CMAOffAmt ?? 0,
                ciLine.CTMOffAmt ?? 0,
                ciLine.CCFOffAmt ?? 0);

            AddAutoDiscLinesFromHistory(Order, OrderLine, ciLine);

            return true;
        }

        static void AddAutoDiscLinesFromHistory(Order Order, OrderLine OrderLine, CusItemHistoryLine HistoryLine)
        {
            var autoDiscs = GetAutoDiscLinesFromHistory(Order.DatabaseCache.GetItemInfo(OrderLine.ItemNid), Order.DatabaseCache.GetItemInfo(HistoryLine.ItemNid), OrderLine, HistoryLine);
            Order.AddAutoFreeGoodsLines(autoDiscs);
        }

        /// <summary>
        /// Builds one record per historical auto-discount line, each covering the whole returned
        /// quantity, with amounts converted between the two packs. A null AutoDiscLines gives an
        /// empty list.
        /// </summary>
        public static List<FreebieNeedingNewOrderLine> GetAutoDiscLinesFromHistory(CachedItem item, CachedItem historyItem, OrderLine orderLine, CusItemHistoryLine HistoryLine)
        {
            decimal conversion = GetAltPackToAltPackConversion(item, historyItem);

            List<FreebieNeedingNewOrderLine> ret = new List<FreebieNeedingNewOrderLine>();

            foreach (CusItemHistoryLine history in HistoryLine.AutoDiscLines ?? Enumerable.Empty<CusItemHistoryLine>())
            {
                // roundup needed to avoid going below the order amount.
                ret.Add(new FreebieNeedingNewOrderLine
                {
                    OrderLine = orderLine,
                    PromoSectionNid = history.Promo1Nid ?? 0,
                    QtyDiscounted = orderLine.QtyShipped,
                    RebateAmount = (decimal)MoneyX.ForceRoundUp((history.RebateAmount ?? 0) / conversion),
                    UnitDisc = (decimal)MoneyX.ForceRoundDown(history.UnitDisc / conversion)
                });
            }
            ret.Reverse(); // very important; otherwise the 'after' discountlines will get interspersed wrongly.

            return ret;
        }

        /// <summary>
        /// Gives each item a factor: its AltPackCasecount if its pack is a fraction of the primary
        /// pack, otherwise 1/AltPackCasecount. The result is the target factor divided by the
        /// source factor, and callers divide amounts by it. A fraction pack with casecount 4
        /// against a non-fraction source with casecount 1 gives 4, so 12.00 becomes 3.00. The same
        /// ItemNid gives 1. A zero casecount leads to a DivideByZeroException.
        /// </summary>
        static decimal GetAltPackToAltPackConversion(CachedItem itemToConvertTo, CachedItem itemToConvertFrom)
        {
            decimal ret = 1;
            if (itemToConvertTo.ItemNid != itemToConvertFrom.ItemNid)
            {
                if (itemToConvertTo.AltPackIsFractionOfPrimaryPack) ret = (decimal)itemToConvertTo.AltPackCasecount;
                else ret = 1 / (decimal)itemToConvertTo.AltPackCasecount;

                // how does the order line compare to the hist line
                decimal fromConv = 1;
                if (itemToConvertFrom.AltPackIsFractionOfPrimaryPack) fromConv = (decimal)itemToConvertFrom.AltPackCasecount;
                else fromConv = 1 / (decimal)itemToConvertFrom.AltPackCasecount;

                // cost, cost/(1 / casecountAB ) = cost/ (1/casecountCD)
                ret = ret / fromConv;
            }

            return ret;
        }

        /// <summary>
        /// Prices a throwaway line of the same item at the ship date and computes its discounts for
        /// a single unit. It then copies the results to the real line and points the produced auto
        /// discounts at it with the real quantity.
        /// </summary>
        static void ComputeFromCurrentRulesForItemNid(Order Order, OrderLine OrderLine)
        {
            OrderLine dummyOrderLine = new OrderLine(Order.DatabaseCache);
            dummyOrderLine.ItemNid = OrderLine.ItemNid;
            dummyOrderLine.Parent = Order;
            Order.OrderCalculatorCache.ComputeFrontlinePrices(Order.HostWhseNid, Order.OrderCalculatorCache.ShipDate, new[] { dummyOrderLine });
            // The dummy is at 0 while TriggerQtys is built from the order's lines plus itself, and
            // at 1 for ComputeDiscounts.
            dummyOrderLine.QtyShipped = 0;
            StateRecord stateRecord = Order.DatabaseCache.GetStateRecord(Order.ShipState);
            if (stateRecord != null && stateRecord.DoesNotCreditBackSplitCaseCharges)
            {
                decimal splitCase = dummyOrderLine.UnitSplitCaseCharge;
                dummyOrderLine.UnitSplitCaseCharge = 0;
                dummyOrderLine.UnitPrice -= splitCase;
            }
            // The finally block clears the temporary trigger quantities even if discount
            // computation throws, so they never leak into later calculations.
            try
            {
                Order.OrderCalculatorCache.SetTempTriggerQtys(new TriggerQtys(Order.DatabaseCache, Order.OrderLines.ConcatSingle(dummyOrderLine)));
                dummyOrderLine.QtyShipped = 1;
                List<FreebieNeedingNewOrderLine> autoDiscs = new List<FreebieNeedingNewOrderLine>();
                Order.OrderCalculatorCache.ComputeDiscounts(new[] { dummyOrderLine }, autoDiscs);

                foreach (var autoDisc in autoDiscs)
                {
                    autoDisc.OrderLine = OrderLine;
                    autoDisc.QtyDiscounted = OrderLine.QtyShipped;
                }

                OrderLine.SetUnitPrice(dummyOrderLine.UnitPrice, 0, false, false);
                OrderLine.SetPromoData(dummyOrderLine.Promo1Nid, OrderLine.QtyShipped, dummyOrderLine.UnitDisc, dummyOrderLine.RebateAmount, false);
                OrderLine.SetPromoPlanData(ePromoPlan.CMAOnInvoice, dummyOrderLine.CMAOnAmt ?? 0, 0);
                OrderLine.SetPromoPlanData(ePromoPlan.CTMOnInvoice, dummyOrderLine.CTMOnAmt ?? 0, 0);
                OrderLine.SetPromoPlanData(ePromoPlan.CCFOnInvoice, dummyOrderLine.CCFOnAmt ?? 0, 0);
                OrderLine.SetPromoPlanData(ePromoPlan.CMAOffInvoice, dummyOrderLine.CMAOffAmt ?? 0, 0);
                OrderLine.SetPromoPlanData(ePromoPlan.CTMOffInvoice, dummyOrderLine.CTMOffAmt ?? 0, 0);
                OrderLine.SetPromoPlanData(ePromoPlan.CCFOffInvoice, dummyOrderLine.CCFOffAmt ?? 0, 0);
                Order.AddAutoFreeGoodsLines(autoDiscs);
            }
            finally
            {
                Order.OrderCalculatorCache.ClearTempTriggerQtys();
            }
        }

        /// <summary>
        /// Returns 0 when no split-case charge applies. The charge is based on the current
        /// wholesaler price at the ship date and on whether the sale is in-state.
        /// </summary>
        static decimal GetSplitCaseCharge(Order order, int itemNid)
        {
            bool isInStateSale = order.DatabaseCache.IsInStateSale(order.HostWhseNid, order.OrderCalculatorCache.CusNid);
            decimal unitPrice = order.OrderCalculatorCache.GetWholesalerPrice(order.HostWhseNid, (DateTime)order.OrderCalculatorCache.ShipDate, itemNid, isInStateSale);
            return order.OrderCalculatorCache.GetUnitSplitCaseCharge(itemNid, unitPrice, order.SalesHistoryDate) ?? 0;
        }


        /// <summary>
        /// Like the ItemNid version but for the primary pack, priced at SalesHistoryDate. Its
        /// trigger quantities come from the dummy line alone, not the order's lines. Unit price and
        /// discounts are then scaled down to this line's pack.
        /// </summary>
        static void ComputeFromCurrentRulesForPrimaryPack(Order Order, OrderLine OrderLine)
        {
            OrderLine dummyOrderLine = new OrderLine(Order.DatabaseCache);
            dummyOrderLine.ItemNid = OrderLine.AltPackFamilyNid;
            dummyOrderLine.Parent = Order;
            Order.OrderCalculatorCache.ComputeFrontlinePrices(Order.HostWhseNid, (ShortDate)Order.SalesHistoryDate, new[] { dummyOrderLine });
            dummyOrderLine.QtyShipped = 1;
            try
            {
                Order.OrderCalculatorCache.SetTempTriggerQtys(new TriggerQtys(Order.DatabaseCache, new[] { dummyOrderLine }));
                List<FreebieNeedingNewOrderLine> autoDiscs = new List<FreebieNeedingNewOrderLine>();
                Order.OrderCalculatorCache.ComputeDiscounts(new[] { dummyOrderLine }, autoDiscs);

                decimal sourceUnitPrice = dummyOrderLine.UnitPrice;
                decimal sourceUnitDiscount = dummyOrderLine.UnitDisc;
                decimal sourceRebate = dummyOrderLine.RebateAmount;
                decimal sourceCMAOn = dummyOrderLine.CMAOnAmt ?? 0, sourceCTMOn = dummyOrderLine.CTMOnAmt ?? 0, sourceCCFOn = dummyOrderLine.CCFOnAmt ?? 0;
                decimal sourceCMAOff = dummyOrderLine.CMAOffAmt ?? 0, sourceCTMOff = dummyOrderLine.CTMOffAmt ?? 0, sourceCCFOff = dummyOrderLine.CCFOffAmt ?? 0;

                decimal conversion = GetAltPackToAltPackConversion(Order.DatabaseCache.GetItemInfo(OrderLine.ItemNid), Order.DatabaseCache.GetItemInfo(OrderLine.AltPackFamilyNid));

                foreach (var autoDisc in autoDiscs)
                {
                    autoDisc.OrderLine = OrderLine;
                    autoDisc.QtyDiscounted = OrderLine.QtyShipped;
                    // Only the unit discount of each auto-discount is scaled, rounded down, before
                    // the records are retargeted to the real line.
                    autoDisc.UnitDisc = (decimal)MoneyX.ForceRoundDown(autoDisc.UnitDisc / conversion);
                }

                SetProratedAmounts(OrderLine,
                    dummyOrderLine.ItemNid,
                    dummyOrderLine.Promo1Nid,
                    sourceUnitPrice,
                    sourceUnitDiscount,
                    sourceRebate,
                    sourceCMAOn,
                    sourceCTMOn,
                    sourceCCFOn,
                    sourceCMAOff,
                    sourceCTMOff,
                    sourceCCFOff);

                Order.AddAutoFreeGoodsLines(autoDiscs);
            }
            finally
            {
                Order.OrderCalculatorCache.ClearTempTriggerQtys();
            }
        }

        /// <summary>
        /// Converts source-pack amounts to this line's pack by dividing by the conversion. Price
        /// and rebate are rounded up, while the discount and all promo plan amounts are rounded
        /// down. With a conversion of 4, 12.00 becomes 3.00 and a 1.00 discount becomes 0.25. The
        /// split-case charge and plan Nids are set to 0.
        /// </summary>
        static void SetProratedAmounts(OrderLine OrderLine, int sourceItemNid, int promoNid, decimal sourceUnitPrice, decimal sourceUnitDiscount, decimal sourceRebate,
            decimal sourceCMAOn, decimal sourceCTMOn, decimal sourceCCFOn,
            decimal sourceCMAOff, decimal sourceCTMOff, decimal sourceCCFOff)
        {
            decimal conversion = GetAltPackToAltPackConversion(OrderLine.DatabaseCache.GetItemInfo(OrderLine.ItemNid), OrderLine.DatabaseCache.GetItemInfo(sourceItemNid));

            MoneyX unitPrice = MoneyX.ForceRoundUp(sourceUnitPrice / conversion);
            MoneyX unitDiscount = MoneyX.ForceRoundDown(sourceUnitDiscount / conversion);
            MoneyX rebate = MoneyX.ForceRoundUp(sourceRebate / conversion);
            MoneyX cmaOn = MoneyX.ForceRoundDown(sourceCMAOn / conversion), ctmOn = MoneyX.ForceRoundDown(sourceCTMOn / conversion), ccfOn = MoneyX.ForceRoundDown(sourceCCFOn / conversion);
            MoneyX cmaOff = MoneyX.ForceRoundDown(sourceCMAOff / conversion), ctmOff = MoneyX.ForceRoundDown(sourceCTMOff / conversion), ccfOff = MoneyX.ForceRoundDown(sourceCCFOff / conversion);

            OrderLine.SetUnitPrice((decimal)unitPrice, 0, false, false);
            OrderLine.SetPromoData(promoNid, OrderLine.QtyShipped, (decimal)unitDiscount, (decimal)rebate, false);
            OrderLine.SetPromoPlanData(ePromoPlan.CMAOnInvoice, (decimal)cmaOn, 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CTMOnInvoice, (decimal)ctmOn, 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CCFOnInvoice, (decimal)ccfOn, 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CMAOffInvoice, (decimal)cmaOff, 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CTMOffInvoice, (decimal)ctmOff, 0);
            OrderLine.SetPromoPlanData(ePromoPlan.CCFOffInvoice, (decimal)ccfOff, 0);
        }

        /// <summary>
        /// Scans the customer's history in the order GetCustomerItemHistoryForReturns returns it.
        /// It keeps the first qualifying line of the item and the first of its primary pack, and
        /// stops once both are found. Unknown items return both members null.
        /// </summary>
        static LastSellIns GetLastSellInPriceAndDiscount(Order Order, int itemNid)
        {
            LastSellIns ret = new LastSellIns();

            bool foundPrimPackSale = false, foundeLine1Sale = false;

            // queue up the histories today we return aggregated results based on stored proc 'spCObtainCustItemHistory_for_NetSuite'

            // get rethline data
            CachedItem itemInfo = Order.DatabaseCache.GetItemInfo(itemNid);
            int primPack = itemInfo.AltPackFamilyNid;
            if (itemInfo.IsEmpty) return ret;

            CusItemHistoryLine[] histLines = Order.DatabaseCache.GetCustomerItemHistoryForReturns(Order, itemNid);

            // get last sell in of line1 and primarypack
            foreach (CusItemHistoryLine hLine in histLines)
            {
                // first check we can use this line
                if (hLine.QtyShipped <= 0) continue;
                if (hLine.OrderedDate >= DateTime.Today) continue; // no other order should count but this orders deliveryday

                // ignore if its not sameitem or the primarypack line
                if (hLine.ItemNid != itemNid && hLine.ItemNid != primPack) continue;

                // Check if the line was on sale
                decimal discs = hLine.UnitDisc + (hLine.AutoDiscLines == null ? 0 : hLine.AutoDiscLines.Sum(x => x.UnitDisc));
                discs += hLine.CTMOnAmt ?? 0;
                discs += hLine.CMAOnAmt ?? 0;
                discs += hLine.CCFOnAmt ?? 0;

                // A line with no discounts is skipped as not on sale, and one whose discounts
                // equal its full price is skipped as entirely free.
                decimal checkPrice = discs;

                if (discs == 0 || checkPrice == hLine.UnitPrice)
                    continue;

                // When the item is its own primary pack, one history line fills both members.
                if (hLine.ItemNid == itemNid && !foundeLine1Sale)
                {
                    ret.lastItemNidSellIn = hLine;
                    foundeLine1Sale = true;
                }

                if (hLine.ItemNid == primPack && !foundPrimPackSale)
                {
                    ret.lastPrimaryPackSellIn = hLine;
                    foundPrimPackSale = true;
                }

                // short circuit; leave if Order is done
                if (foundeLine1Sale && foundPrimPackSale)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Holds the chosen history lines, with null meaning no qualifying sale. One instance per
        /// item is kept in LastSellInsByItem.
        /// </summary>
        public class LastSellIns
        {
            public CusItemHistoryLine lastPrimaryPackSellIn { get; set; }

            public CusItemHistoryLine lastItemNidSellIn { get; set; }
        }
    }
}
