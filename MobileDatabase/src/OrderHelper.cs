/*
 * Static helpers for the orders held in a mobile cache's current upload. Order blobs are parsed
 * back into priced orders, and sets of order numbers are picked out by rule checks: ad-alert
 * compliance, missing PO, swaps, unmet minimums, sales balancing and hard credit limit.
 * GetBadOrderNumbers merges those checks into one list. Other helpers build per-item screen text
 * (stock, incoming stock, retail counts, prices and discounts) and read or rewrite an item's sale
 * or credit quantity on an order. They also find or create a vending presell order for a customer
 * and piece of equipment. Most iterators run lazily, so their null checks and parsing happen only
 * when the result is enumerated.
 */
namespace MobileDatabase 
{
    using sollevik.PricingLogic;
    using MobileDatabase.Download;
    using System.Collections.Generic;
    using System.Linq;
    using sollevik;
    using System;
    using MobileDatabase.Upload;

    public static class OrderHelper 
    {
        /// <summary>
        /// Lists uploaded orders flagged as vending replenishment. Each blob is fully parsed to
        /// read the flag, and held orders are not filtered out here, unlike the rule checks below.
        /// </summary>
        public static IEnumerable<int> GetVendReplenishmentOrderNumbers(MobileCache mobileCache) 
        {
            if (mobileCache == null)
            {
                yield break;
            }
            foreach (var order in mobileCache.MobileUpload.Orders) 
            {
                var o = MobileOrderParser.FromBlob(mobileCache, mobileCache.OrderCalculatorCache, order.Blob);
                if (o.IsVendingReplenishment) 
                {
                    yield return order.OrderNumber;
                }
            }
        }

        /// <summary>
        /// Flags non-held orders whose customer still has ad alerts needing compliance. The alerts
        /// are looked up by the order's customer, so every order for that customer is flagged
        /// together.
        /// </summary>
        public static IEnumerable<int> GetBadAdAlertComplianceOrderNumbers(MobileCache mobileCache) 
        {
            if (mobileCache == null)
            {
                yield break;
            }
            foreach (var order in mobileCache.MobileUpload.Orders.Where(x => !x.HeldStatus))
            {
                if (AdAlertsHelper.GetAdAlertsRequiringCompliance(mobileCache, order.ToCusNid).Count() > 0) 
                {
                    yield return order.OrderNumber;
                }
            }
        }

        /// <summary>
        /// Flags non-held orders of a swap order type whose charged-or-credited total is not zero.
        /// For example, a swap with a total of 0 passes, and one with a total of 3.50 is flagged.
        /// </summary>
        public static IEnumerable<int> GetBadSwapOrderNumbers(MobileCache mobileCache) 
        {
            if (mobileCache == null)
            {
                yield break;
            }
            foreach (var order in mobileCache.MobileUpload.Orders.Where(x => !x.HeldStatus 
                    && mobileCache.MobileDownload.OrderType(x.OrderTypeNid).IsSwap 
                    && x.TotalChargedOrCredited != 0)) 
            {
                yield return order.OrderNumber;
            }
        }

        /// <summary>
        /// Starts from the upload's orders lacking a PO number, then keeps the non-held ones. An
        /// order is flagged only when its customer requires a PO and the PO is not recorded by the
        /// driver.
        /// </summary>
        public static IEnumerable<int> GetBadMissingPOOrderNumbers(MobileCache mobileCache) 
        {
            if (mobileCache == null)
            {
                yield break;
            }
            foreach (var order in mobileCache.MobileUpload.GetOrdersMissingPONumber().Where(x => !x.HeldStatus)) 
            {
                if (mobileCache.MobileDownload.Customer(order.ToCusNid).RequiresPONumber && !mobileCache.MobileDownload.Customer(order.ToCusNid).PONumberIsRecordedByDriver) 
                {
                    yield return order.OrderNumber;
                }
            }
        }

        /// <summary>
        /// Flags non-held orders that fail a minimum-quantity rule. Orders with no minimums skip
        /// the blob parse entirely.
        /// </summary>
        public static IEnumerable<int> GetBadUnmetMinimumOrderNumbers(MobileCache mobileCache) 
        {
            if (mobileCache == null)
            {
                yield break;
            }
            foreach (var order in mobileCache.MobileUpload.Orders.Where(x => !x.HeldStatus)) 
            {
                var minimums = order.GetOrderMinimums(mobileCache).ToArray();
                if (minimums.Any()) 
                {
                    var o = MobileOrderParser.FromBlob(mobileCache, mobileCache.OrderCalculatorCache, order.Blob);
                    // The returned collection is treated as the unmet minimums, so any entry flags
                    // the order.
                    var notMet = o.MeetsMinimumOrderQtyRequirements(mobileCache, minimums);
                    if (notMet.Any())
                    {
                        yield return order.OrderNumber;
                    }
                }
            }
        }
        
        /// <summary>
        /// A new sales balancing service is built per order from that order's number, sales history
        /// date, customer and salesperson. Any first rule error flags the order.
        /// </summary>
        public static IEnumerable<int> GetOrderNumbersForOrdersExceedingSalesBalancingRules(MobileCache mobileCache) 
        {
            if (mobileCache == null)
            {
                yield break;
            }
            foreach (var order in mobileCache.MobileUpload.Orders.Where(x => !x.HeldStatus)) 
            {
                var sbrService = new SalesBalancingRulesService(mobileCache, order.OrderNumber, (ShortDate)order.SalesHistoryDate, order.ToCusNid, order.SlsEmpNid);
                var error = sbrService.GetFirstSalesBalancingRuleErrorOrNull(mobileCache, order);
                if (error != null) 
                {
                    yield return order.OrderNumber;
                }
            }
        }

        /// <summary>
        /// Reuses ViolatesHardCreditLimit, whose empty string means the order is within the strict
        /// limit. Any non-empty message flags the order.
        /// </summary>
        public static IEnumerable<int> GetBadExceedsHardCreditLimitOrderNumbers(MobileCache mobileCache) 
        {
            if (mobileCache == null)
            {
                yield break;
            }
            foreach (var order in mobileCache.MobileUpload.Orders.Where(x => !x.HeldStatus)) 
            {
                var error = ViolatesHardCreditLimit(mobileCache, order);
                if (error.Length > 0) 
                {
                    yield return order.OrderNumber;
                }
            }
        }

        /// <summary>
        /// Splits orders into runs of consecutive orders with the same customer, keeping input
        /// order. Orders for one customer that are not adjacent land in separate groups. For
        /// example, customers A, A, B, A give [A, A], [B], [A]. An empty input yields nothing.
        /// </summary>
        public static IEnumerable<Order[]> GetOrdersByStop(IEnumerable<Order> orders)
        {
            var list = new List<Order>();
            foreach (var order in orders)
            {
                if (list.Any() && order.ToCusNid != list.First().ToCusNid)
                {
                    yield return list.ToArray();
                    // A new list is started, not cleared, because the array just yielded was
                    // copied from the old one.
                    list = new List<Order>();
                }
                list.Add(order);
            }
            // Emits the last run, which the loop never yields itself.
            if (list.Any())
            {
                yield return list.ToArray();
            }
        }

        /// <summary>
        /// Reprices orders that share a stop. It relies on GetOrdersByStop, so orders for a stop
        /// must be adjacent in the input.
        /// </summary>
        public static IEnumerable<Order> GetOrdersRepricedForStops(MobileCache mobileCache, IEnumerable<Order> orders)
        {
            foreach (var group in GetOrdersByStop(orders))
            {
                // A lone order at a stop is passed through without recomputing.
                if (group.Length == 1)
                {
                    yield return group.First();
                }
                else
                {
                    // One-stop triggers are set for the whole group before any order in it is
                    // recomputed. Each order is then recomputed just before it is yielded.
                    TriggerQtys.OneStopTriggers.SetOneStopOrders(mobileCache, group);
                    foreach (var x in group)
                    {
                        x.Recompute();
                        yield return x;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the six rule checks eagerly into one list, and each of them skips held orders. An
        /// order failing several rules is yielded once, so the result is the distinct set of
        /// failing order numbers. A null cache yields an empty sequence.
        /// </summary>
        public static IEnumerable<int> GetBadOrderNumbers(MobileCache mobileCache, int LoggedInEmpNid) 
        {
            if (mobileCache != null) 
            {
                var results = new List<int>();
                results.AddRange(GetBadAdAlertComplianceOrderNumbers(mobileCache));
                results.AddRange(GetBadMissingPOOrderNumbers(mobileCache));
                results.AddRange(GetBadSwapOrderNumbers(mobileCache));
                results.AddRange(GetBadUnmetMinimumOrderNumbers(mobileCache));
                results.AddRange(GetOrderNumbersForOrdersExceedingSalesBalancingRules(mobileCache));
                results.AddRange(GetBadExceedsHardCreditLimitOrderNumbers(mobileCache));
                foreach (var orderNumber in results.Distinct()) 
                {
                    yield return orderNumber;
                }
            }
        }

        /// <summary>
        /// Looks only in the cache's current upload.
        /// </summary>
        public static Order GetOrderFromOrderNumber(MobileCache mobileCache, int orderNumber) 
        {
            return GetOrderFromOrderNumber(mobileCache, mobileCache.MobileUpload, orderNumber);
        }

        /// <summary>
        /// Searches the uploads in order and stops at the first one containing the number. Returns
        /// null when none has it.
        /// </summary>
        public static Order GetOrderFromOrderNumberInAnyMobileUpload(MobileCache mobileCache, int orderNumber) 
        {
            return mobileCache.AllMobileUploads.Select(upload => GetOrderFromOrderNumber(mobileCache, upload, orderNumber))
                .FirstOrDefault(order => order != null);
        }

        /// <summary>
        /// Returns null when the upload has no order with this number. If several share the number,
        /// the first is parsed.
        /// </summary>
        public static Order GetOrderFromOrderNumber(MobileCache mobileCache, MobileUpload upload, int orderNumber) 
        {
            if (upload.Orders.All(x => x.OrderNumber != orderNumber)) 
            {
                return null;
            }
            var orderBlob = upload.Orders.First(x => x.OrderNumber == orderNumber);
            var order = MobileOrderParser.FromBlob(mobileCache, mobileCache.OrderCalculatorCache, orderBlob.Blob);
            return order;
        }

        /// <summary>
        /// Snapshot of one item's stock as seen from one order, built by GetAvailableInventoryInfo.
        /// Quantities are CaseQty values, and the on-order fields describe incoming stock.
        /// </summary>
        public struct AvailableInventoryInfo 
        {
            public ItemRecord Item;
            public bool IsOutOfStock;
            public CaseQty QtyAvailableExcludingCurrentOrder;
            public CaseQty QtyOnCurrentOrder;
            public CaseQty QtyAllocated;
            public int QtyOrdered;
            public bool HasOnOrderQty;
            public DateTime OrderExpectedDate;

            /// <summary>
            /// Items sold only via allocations are described by their remaining allocation alone.
            /// Other items use free stock plus allocation minus what this order already takes. For
            /// example, 10 available, 4 allocated and 3 on the order give 11 available with 1
            /// allocated.
            /// </summary>
            public string GetDescription() 
            {
                if (Item.SellOnlyViaAllocations) 
                {
                    // IsOutOfStock was set from allocation minus current-order quantity, so this
                    // matches the remaining allocation being zero or less.
                    if (IsOutOfStock) 
                    {
                        return eoLocale.GetText("All stock allocated");
                    }
                    var availableAllocation = QtyAllocated - QtyOnCurrentOrder;
                    return eoLocale.Format("{0} allocated", FormatCaseQty(availableAllocation));
                }
                var availableQty = QtyAvailableExcludingCurrentOrder + QtyAllocated - QtyOnCurrentOrder;
                if (availableQty.IsZero) 
                {
                    return eoLocale.GetText("out of stock");
                }
                // A negative balance means this order takes more than is free. It is shown as a
                // positive overcommitted amount.
                if (availableQty.IsNegative) 
                {
                    var over = -availableQty;
                    return eoLocale.Format("{0} overcommitted", FormatCaseQty(over));
                }
                var allocated = QtyAllocated - QtyOnCurrentOrder;
                if (allocated.IsPositive) 
                {
                    return eoLocale.Format("{0} available ({1} allocated)", FormatCaseQty(availableQty), FormatCaseQty(allocated));
                }
                return eoLocale.Format("{0} available", FormatCaseQty(availableQty));
            }

            /// <summary>
            /// Returns null when no incoming stock was found, so callers can omit the line.
            /// </summary>
            public string GetOnOrderDescription() 
            {
                if (!HasOnOrderQty) 
                {
                    return null;
                }
                var text = eoLocale.Format("{0:n0} on order {1:d}", QtyOrdered, OrderExpectedDate);
                return text;
            }

            /// <summary>
            /// Case items of 100 or more are shown as a whole number with group separators. Smaller
            /// or non-case quantities use CaseQty's own text.
            /// </summary>
            public string FormatCaseQty(CaseQty qty) 
            {
                if (Item.IsCase && qty >= (CaseQty)100)
                {
                    return qty.Decimal0.ToString("n0");
                }
                return qty.ToString();
            }
        }

        /// <summary>
        /// Returns null for billing codes and for empties that are not dunnage, since they carry no
        /// stock line. Otherwise the struct is filled from available inventory, this order's lines
        /// and incoming stock.
        /// </summary>
        public static AvailableInventoryInfo? GetAvailableInventoryInfo(MobileCache mobileCache, Order order, AvailableInventory availableInventory, ItemRecord item) 
        {
            if (item.IsBillingCode || (item.IsEmpty && !item.IsDunnage)) 
            {
                return null;
            }
            var orderType = mobileCache.GetOrderTypeOnMobileDevice(order);
            // Only the Presale order type on the device counts as a sale when asking for available
            // quantity.
            bool IsSale = (orderType == eOrderTypeOnMobileDevice.Presale);
            int ToCusNid = order.ToCusNid;
            int HostWhseNid = order.HostWhseNid;
            var QtyAvailable = availableInventory.GetQtyAvailableForSaleConsideringAllocations(HostWhseNid, item, IsSale, ToCusNid);
            // Counts every line in the item's alt pack family, so other pack sizes of the same
            // product reduce availability too.
            var QtyOnCurrentOrder = GetCaseQtyOnOrder(order, item.AltPackFamilyNid);
            // Allocation records for this customer are summed for this exact item, then converted
            // into a CaseQty using the item's alt pack settings.
            var allocated = availableInventory.GetCustomerAllocationRecords(order.ToCusNid).Where(ia => ia.ItemNid == item.ItemNid).Sum(ia => ia.QtyAvailable);
            var qtyAllocated = new CaseQty(allocated, item.AltPackIsFractionOfPrimaryPack, item.AltPackCasecount);
            bool isOutOfStock;
            if (item.SellOnlyViaAllocations) 
            {
                var remainingAllocation = qtyAllocated - QtyOnCurrentOrder;
                // Zero remaining counts as out of stock as well as negative.
                isOutOfStock = !remainingAllocation.IsPositive;
            } else 
            {
                var availableRemaining = QtyAvailable + qtyAllocated - QtyOnCurrentOrder;
                isOutOfStock = !availableRemaining.IsPositive;
            }
            var info = GetIncomingInventory(mobileCache, order, item);
            var result = new AvailableInventoryInfo {
                Item = item,
                IsOutOfStock = isOutOfStock,
                QtyAvailableExcludingCurrentOrder = QtyAvailable,
                QtyOnCurrentOrder = QtyOnCurrentOrder,
                QtyAllocated = qtyAllocated,
                HasOnOrderQty = info != null,
                QtyOrdered = info == null ? 0 : info.QtyOrdered,
                OrderExpectedDate = info == null ? DateTime.MinValue : info.ExpectedDate,
            };
            return result;
        }

        /// <summary>
        /// Incoming stock is reported only for presell orders and uses the same item exclusions as
        /// GetAvailableInventoryInfo. It returns null when the warehouse has no on-order record or
        /// the ordered quantity is zero or less.
        /// </summary>
        static Warehouse.OnOrderInfo GetIncomingInventory(MobileCache mobileCache, Order order, ItemRecord item)
        {
            if (!(order.IsPresell))
                return null;
            if (item.IsBillingCode || (item.IsEmpty && !item.IsDunnage)) 
            {
                return null;
            }
            var warehouse = mobileCache.MobileDownload.Warehouse(order.HostWhseNid);
            var info = warehouse.GetOnOrderInventory(item.AltPackFamilyNid);
            if (info == null || info.QtyOrdered <= 0)
            {
                return null;
            }
            return info;
        }

        public class ProductTrendingData
        {
        }

        /// <summary>
        /// Adds up the lines of one alt pack family that affect inventory. Each line is converted
        /// with its own item's alt pack conversion, so mixed pack sizes sum into one CaseQty.
        /// </summary>
        static CaseQty GetCaseQtyOnOrder(Order order, int altPackFamilyNid) 
        {
            var qty = new CaseQty();
            foreach (OrderLine line in order.OrderLines) 
            {
                if ((line.AltPackFamilyNid == altPackFamilyNid) && line.HasInventoryImpact) {
                    var conversion = order.OrderCalculatorCache.GetAltPackConversion(line.ItemNid);
                    var q = new CaseQty(line.QtyOrdered, conversion);
                    qty += q;
                }
            }
            return qty;
        }

        /// <summary>
        /// Returns an empty string when the order is within its strict credit limit. Otherwise
        /// returns a multi-line breakdown of the limit, balances and overage.
        /// </summary>
        public static string ViolatesHardCreditLimit(MobileCache mobileCache, Order order)
        {
            var info = mobileCache.GetAvailableCreditInfoIfOrderExceedsStrictCreditLimit(order, false, 0);
            return ViolatesHardCreditLimitCore(info);
        }

        /// <summary>
        /// Same check as the Order overload, done on an unparsed order blob.
        /// </summary>
        public static string ViolatesHardCreditLimit(MobileCache mobileCache, OrderBlob orderBlob)
        {
            var info = mobileCache.GetAvailableCreditInfoIfOrderExceedsStrictCreditLimit(orderBlob, false, 0);
            return ViolatesHardCreditLimitCore(info);
        }

        /// <summary>
        /// A null credit info means the limit is not exceeded. Amounts are formatted as currency
        /// with the current culture.
        /// </summary>
        static string ViolatesHardCreditLimitCore(AvailableCreditInfo AvailableCreditInfo)
        {
            if (AvailableCreditInfo == null)
            {
                return "";
            }
            return eoLocale.Format("\nCredit limit: {0}\nPrior balance: {1}\nNew charges: {2}\nNew balance: {3}\nOver the limit by {4}\n",
                AvailableCreditInfo.CreditLimit.ToString("C"), AvailableCreditInfo.PriorBalance.ToString("C"),
                AvailableCreditInfo.NewCharges.ToString("C"), AvailableCreditInfo.NewBalance.ToString("C"),
                AvailableCreditInfo.AmountOverTheCreditLimit.ToString("C"));
        }

        /// <summary>
        /// Returns true only when a quantity is given, the item is sold only via allocations, the
        /// customer has allocation records for it, and the quantity is above their summed
        /// availability. For example, allocations of 4 and 2 allow 6, and 7 exceeds them.
        /// </summary>
        public static bool QtyExceedsHardAllocation(MobileCache mobileCache, AvailableInventory AvailableInventory, Order Order, decimal? Qty, int ItemNid)
        {
            if (Qty == null)
            {
                return false;
            }
            var item = mobileCache.MobileDownload.ItemRecord(ItemNid);
            if (!item.SellOnlyViaAllocations)
            {
                return false;
            }
            var customerAllocationRecords = AvailableInventory.GetCustomerAllocationRecords(Order.ToCusNid);
            // With no allocation record for the item the answer is false, not a block.
            if (!customerAllocationRecords.Any(x => x.ItemNid == ItemNid))
            {
                return false;
            }
            var quantityAvailable = customerAllocationRecords.Where(x => x.ItemNid == ItemNid).Sum(x => x.QtyAvailable);
            return Qty > quantityAvailable;
        }

        /// <summary>
        /// Returns null when the customer has no retail prices. An override is used unless it
        /// equals -1, in which case the listed price is used. The result is null when neither is
        /// present.
        /// </summary>
        public static Money2? GetProperRetailPrice(MobileCache mobileCache, int itemNid, int cusNid)
        {
            var retailPrices = new RetailPrices(mobileCache, cusNid);
            if (!retailPrices.HasRetailPrices)
            {
                return null;
            }
            var listedPrice = retailPrices.GetListedPrice(itemNid);
            var retailPrice = retailPrices.GetOverride(itemNid);
            Money2? result = null;
            if (retailPrice != null && (retailPrice.Value != (Money2)(-1m)))
            {
                result = retailPrice.Value;
            }
            else if (listedPrice != null)
            {
                result = listedPrice.Value;
            }
            return result;
        }

        /// <summary>
        /// Sums retail walkaround counts for every item in the same alt pack family as the given
        /// item, converted into primary packs. When a list type to ignore is given, counts of that
        /// type are skipped and the remaining matches are labelled by location. A null walkaround
        /// or a zero total returns an empty string.
        /// </summary>
        public static string GetQtyCounted(MobileCache mobileCache, Order Order, Walkaround Walkaround, int ItemNid, int? IgnoreRetailerListTypeNid)
        {
            if (Walkaround == null)
            {
                return "";
            }
            var item = mobileCache.MobileDownload.ItemRecord(ItemNid);
            var altPackFamilyNid = item.AltPackFamilyNid;
            decimal total = 0;
            var locations = new List<RetailerCount>();
            foreach (var retailerCount in Walkaround.Counts)
            {
                if (retailerCount.QtyCounted != null)
                {
                    var it = mobileCache.MobileDownload.ItemRecord(retailerCount.ItemNid);
                    if (it.AltPackFamilyNid == altPackFamilyNid) 
                    {
                        // Locations are only collected when an ignore type is given, so the
                        // per-location label appears only in that mode.
                        if (IgnoreRetailerListTypeNid != null)
                        {
                            if (retailerCount.RetailerListTypeNid == IgnoreRetailerListTypeNid)
                            {
                                continue;
                            }
                            locations.Add(retailerCount);
                        }
                        decimal q;
                        // Fractional alt packs are divided by the case count and rounded to two
                        // places, for example 12 counted at 24 per case gives 0.5. Other packs are
                        // multiplied, for example 2 counted at 6 gives 12.
                        if (it.AltPackIsFractionOfPrimaryPack)
                        {
                            q = Numbers.Round2((decimal)retailerCount.QtyCounted.Value / it.AltPackCasecount);
                        }
                        else
                        {
                            q = retailerCount.QtyCounted.Value * it.AltPackCasecount;
                        }
                        total += q;
                    }
                }
            }
            if (total == 0)
            {
                return "";
            }
            var qText = Numbers.HalvesAndQuarters.GetFormattedNumber(true, 2, total);
            if (IgnoreRetailerListTypeNid != null)
            {
                // With exactly one matching count, its list type name is shown in lower case.
                // Otherwise the number of matching counts is shown.
                if (locations.Count == 1)
                {
                    return eoLocale.Format("{0} counted ({1})", qText, mobileCache.MobileDownload.RetailerListType(locations[0].RetailerListTypeNid).RecName.ToLower());
                }
                return eoLocale.Format("{0} counted ({1} locations)", qText, locations.Count);
            }
            return eoLocale.Format("{0} counted", qText);
        }

        /// <summary>
        /// Returns null when the item has no front-line price. With no usable discount it returns
        /// just the price. Otherwise it describes the cheapest net-price discount and says how many
        /// others exist.
        /// </summary>
        public static string GetPriceAndDiscountInfo(Order Order, int ItemNid)
        {
            var frontLinePrice = Order.OrderCalculatorCache.GetUnitPrice(ItemNid);
            if (!frontLinePrice.HasValue)
            {
                return null;
            }

            var discounts = Order.OrderCalculatorCache.GetPromoSections()
                .Where(promoSection =>
                {
                    // Discontinued, planogram and display promo sections are never offered as
                    // price discounts here.
                    if (promoSection.PromoPlan == ePromoPlan.Discontinued ||
                        promoSection.PromoPlan == ePromoPlan.Planogram ||
                        promoSection.PromoPlan == ePromoPlan.Display)
                    {
                        return false;
                    }

                    return promoSection.HasDiscount(ItemNid);
                })
                .Select(promoSection => promoSection.GetDiscount(ItemNid, frontLinePrice.Value))
                .Where(discount => discount.IsActuallyDiscounted)
                .OrderBy(discount => discount.NetPrice)
                .ToArray();

            if (!discounts.Any())
            {
                return eoLocale.Format("{0:c2}", frontLinePrice.Value);
            }

            var text = GetDiscountDescription(discounts.First(), frontLinePrice.Value);
            if (discounts.Length > 1)
            {
                text += eoLocale.Format(" (+{0} more)", discounts.Length - 1);
            }
            return text;
        }

        /// <summary>
        /// Buy-X-get-Y promos are described by their quantities. Other discounts show the net price
        /// with the front-line price and discount, and mention the case minimum only when it is
        /// above 1. For example, 10.00 less 1.50 at a minimum of 5 reads as 10.00, or 8.50
        /// (10.00-1.50) at 5, with currency formatting.
        /// </summary>
        static string GetDiscountDescription(PromoSection.Discount discount, decimal frontLinePrice)
        {
            var promoSection = discount.PromoSection;
            if (promoSection.IsBuyXGetY)
            {
                var buyXGetYFormat = eoLocale.GetText("{0:c2} or buy {1:n0} to get {2:n0} free", "frontLinePrice, QtyX, QtyY");
                return eoLocale.Format(buyXGetYFormat, frontLinePrice, promoSection.CaseMinimumOrQtyX, promoSection.QtyY);
            }

            string text;
            if (promoSection.CaseMinimumOrQtyX > 1)
            {
                text = eoLocale.GetText("{0:c2}, or {2:c2} ({0:n2}-{1:n2}) at {3:n0}", "frontLinePrice, actualDiscount, netPrice, caseMinimum");
            }
            else
            {
                text = eoLocale.GetText("{2:c2} ({0:n2}-{1:n2})", "frontLinePrice, actualDiscount, netPrice");
            }

            return eoLocale.Format(text, frontLinePrice, discount.ActualDiscount, discount.NetPrice, promoSection.CaseMinimumOrQtyX);
        }

        /// <summary>
        /// Sums the item's lines on one side only, ignoring discount-only lines. For pickups or
        /// credits it adds the size of negative lines, otherwise positive lines. For example, lines
        /// +5, +2 and -3 give 7 for a sale and 3 for a credit.
        /// </summary>
        public static int GetQtyOrdered(bool IsPickupOrCredit, Order Order, int ItemNid)
        {
            int qty = 0;
            foreach (OrderLine line in Order.OrderLines)
            {
                if (line.ItemNid == ItemNid && !(line.IsDiscountOnlyLine))
                {
                    if (IsPickupOrCredit)
                    {
                        if (line.QtyOrdered < 0)
                        {
                            qty += -(line.QtyOrdered);
                        }
                    }
                    else
                    {
                        if (line.QtyOrdered > 0)
                        {
                            qty += line.QtyOrdered;
                        }
                    }
                }
            }
            return qty;
        }

        /// <summary>
        /// Makes the item's sale or credit quantity equal qty by keeping at most one line on that
        /// side. Credit quantities are stored negative. After the change, prices and discounts from
        /// the item's sale line are copied onto its credit or pickup lines.
        /// </summary>
        public static void SetQtyOrdered(bool IsPickupOrCredit, Order Order, int ItemNid, int qty)
        {
            // Returning early when nothing changes avoids editing lines and recopying prices.
            if (qty == GetQtyOrdered(IsPickupOrCredit, Order, ItemNid))
            {
                return;
            }
            var lines = Order.OrderLines.Where(x => x.ItemNid == ItemNid).ToArray();
            var negativeLines = lines.Where(x => x.QtyOrdered < 0).ToArray();
            // Zero-quantity lines are grouped with sales, so they can be reused as the sale line.
            var positiveLines = lines.Where(x => x.QtyOrdered >= 0).ToArray();
            OrderLine[] targetLines;
            if (IsPickupOrCredit)
            {
                targetLines = negativeLines;
                qty = -qty;
            }
            else
            {
                targetLines = positiveLines;
            } 
            // Line edits are bracketed by BeginLoad and EndLoad on the order.
            Order.BeginLoad();
            // With no line on this side, one is added only for a non-zero quantity, with ordered
            // and shipped both set to it.
            if (targetLines.Length == 0)
            {
                if (qty != 0)
                {
                    Order.AddOrderLine(ItemNid, qty, qty);
                }
            }
            else
            {
                if (qty == 0)
                {
                    Order.RemoveOrderLine(targetLines[0]);
                }
                else
                {
                    targetLines[0].QtyOrderedAndShipped = qty;
                }
                // Any extra lines on this side are removed, so one line holds the whole quantity.
                for (int i = 1; i < targetLines.Length; i++)
                {
                    Order.RemoveOrderLine(targetLines[i]);
                }
            }
            Order.EndLoad();
            if (qty != 0) 
            {
                if (IsPickupOrCredit)
                {
                    // positiveLines was captured before the edit, so this reads the existing sale
                    // line's price and discount for the credits.
                    if (positiveLines.Any())
                    {
                        var product = positiveLines.First();
                        var creditsWithNoPriceOrDiscount = Order.OrderLines.Where(x => x.ItemNid == ItemNid && x.QtyOrdered < 0);
                        foreach (var credit in creditsWithNoPriceOrDiscount)
                        {
                            credit.SetPriceAndDiscountForProductReturn(ePromoPlan.Default, product.UnitPrice, product.UnitDisc, true);
                        }
                    }
                }
                else
                {
                    // The first non-negative line for the item supplies the price and discount
                    // copied onto its negative lines.
                    var credits = Order.OrderLines.Where(x => x.ItemNid == ItemNid && x.QtyOrdered >= 0);
                    var product = credits.First();
                    var pickupsWithNoPriceOrDiscount = Order.OrderLines.Where(x => x.ItemNid == ItemNid && x.QtyOrdered < 0);
                    foreach (var pickup in pickupsWithNoPriceOrDiscount)
                    {
                        pickup.SetPriceAndDiscountForProductReturn(ePromoPlan.Default, product.UnitPrice, product.UnitDisc, true);
                    }
                }
            }
        }

        /// <summary>
        /// Adds quantity times case equivalency for each line with an item. Negative lines reduce
        /// the total, and lines with item 0 are skipped.
        /// </summary>
        public static decimal GetTotalCaseEquivalency(MobileCache mobileCache, Order Order)
        {
            decimal Result = 0.0M;
            foreach (sollevik.PricingLogic.OrderLine ol in Order.OrderLines)
            {
                if (ol.ItemNid != 0)
                {
                    ItemRecord it = mobileCache.MobileDownload.ItemRecord(ol.ItemNid);
                    Result += ol.QtyOrdered * it.GetCaseEquivForThisAltPack();
                }
            }
            return Result;
        }

        public static bool HasHeldOrders(MobileCache mobileCache)
        {
            return mobileCache.MobileUpload.Orders.Any(x => x.HeldStatus);
        }

        /// <summary>
        /// Returns the first uploaded order matching the customer and equipment, parsed from its
        /// blob. Otherwise it builds a new presell vending replenishment order numbered from the
        /// cache. The calculator cache gets customer, ship date and salesperson before payment
        /// terms are looked up and EndConstructor runs. Price, discount and delivery-charge flags
        /// are set after that.
        /// </summary>
        public static Order GetVendPresellOrder(MobileCache mobileCache, int LoggedInEmpNid, int CusNid, int EquipNid)
        {
            var existing = mobileCache.MobileUpload.Orders.FirstOrDefault(x => x.ToCusNid == CusNid && x.ToEquipNid == EquipNid);
            if (existing != null)
            {
                var order = MobileOrderParser.FromBlob(mobileCache, mobileCache.OrderCalculatorCache, existing.Blob);
                return order;
            }

            const bool isPresell = true;
            var orderNumber = mobileCache.GetNextAvailableOrderNumber(isPresell);
            var o = new Order(mobileCache.OrderCalculatorCache, orderNumber, isPresell);
            o.ToCusNid = CusNid;
            o.OrderedDate = DateTime.Now;
            // Ships on the earliest next scheduled date after now among the customer's
            // vending-driver events. With no such event the default date falls back to tomorrow.
            var nextDeliveryDate = mobileCache.MobileDownload.Customer(CusNid).GetEvents(mobileCache.MobileDownload).CustomerEvents.Where(x => x.Task == eTask.VendingDriver).Select(x => x.GetNextScheduleDateAfter(DateTime.Now)).OrderBy(x => x).FirstOrDefault();
            o.ShippedDate = nextDeliveryDate == default(DateTime) ? DateTime.Today.AddDays(1) : nextDeliveryDate;
            o.IsVendingReplenishment = true;
            o.IsPresell = true;
            o.ToEquipNid = EquipNid;
            o.SlsEmpNid = LoggedInEmpNid;
            o.EnteredDate = DateTime.Now;
            o.EnteredByNid = LoggedInEmpNid;
            o.OrderType = eOrderType.FreshPresellOrder;            
            o.OrderCalculatorCache.CusNid = o.ToCusNid;
            o.OrderCalculatorCache.ShipDate = (ShortDate)o.ShippedDate;
            o.OrderCalculatorCache.SlsEmpNid = o.SlsEmpNid;
            o.LookupPaymentTerms();
            o.EndConstructor(true);
            o.DoNotChargeUnitDeliveryCharge = true;
            o.DoNotChargeUnitFreight = true;
            o.SuppressLookupPrices = true;
            o.SuppressLookupDiscounts = true;
            return o;
        }

        /// <summary>
        /// Returns the order number of the vending presell order for this customer and equipment,
        /// or 0 when there is none. SingleOrDefault throws if more than one order matches.
        /// </summary>
        public static int GetTicketNumberIfVendPresellOrderExists(MobileCache mobileCache, int CusNid, int EquipNid)
        {
            var existing = mobileCache.MobileUpload.Orders.SingleOrDefault(x => x.ToCusNid == CusNid && x.ToEquipNid == EquipNid);
            if (existing != null)
            {
                return existing.OrderNumber;
            }
            return 0;
        }
    }
}
