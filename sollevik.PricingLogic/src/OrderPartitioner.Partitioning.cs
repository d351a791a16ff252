/*
 * Splits an order into several orders by running a chain of partitioners, each of which may divide
 * every partition produced so far. The static GetOrderPartitions builds the chain from order,
 * customer and driver settings. It seeds the chain with one partition holding all kept and
 * suggested lines, and stamps driver delivery dates on the results. GetPartitionedOrders turns the
 * partitions back into orders: with none or one it updates and recomputes the original order, and
 * with several it builds a new order per partition, settles payment terms and gives the whole
 * freight charge to a single order.
 */
namespace sollevik.PricingLogic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class OrderPartitioner
    {
        /// <summary>
        /// The list is stored by reference, not copied, so a partitioner added to the caller's list
        /// after construction still runs; the keg route partitioner added later in the static
        /// GetOrderPartitions takes part this way, as the last step.
        /// </summary>
        private OrderPartitioner(ICollection<IOrderPartitioner> Partitioners)
        {
            this.Partitioners = Partitioners;
        }

        /// <summary>
        /// Applies the partitioners in collection order, each one to every partition left by the
        /// previous one, and flattens the results. Example: one starting partition, a terms split
        /// into two, then a company split of one of those into two, gives three. With no
        /// partitioners the single initial partition comes back. A partitioner that returns no
        /// partitions for an input drops that input from the result.
        /// </summary>
        public IList<OrderPartition> GetOrderPartitions(IDatabaseCache databaseCache, OrderCalculatorCache OrderCalculatorCache, OrderPartition InitialOrderPartition)
        {
            var result = new List<OrderPartition> { InitialOrderPartition };
            foreach (var partitioner in this.Partitioners)
            {
                result = result.SelectMany(p => partitioner.GetOrderPartitions(databaseCache, OrderCalculatorCache, p))
                    .ToList();
            }

            return result;
        }

        /// <summary>
        /// Maps each driver to one delivery entry. The first entry for a driver is kept, and a
        /// later one replaces it only if its date is after today and earlier than the kept date.
        /// Example: entries for driver 7 dated three days ahead, then one day ahead, leave the
        /// one-day entry; an entry dated today never replaces another.
        /// </summary>
        private static Dictionary<int, DeliveryInfoForPartitioning> GetDriverInfoDictionary(Order order, DeliveryInfoForPartitioning[] DeliveryInfo)
        {
            var result = new Dictionary<int, DeliveryInfoForPartitioning>();
            foreach (var info in DeliveryInfo)
            {
                if (result.Keys.Contains(info.DriverNid))
                {
                    if (info.DeliveryDate > DateTime.Today && info.DeliveryDate < result[info.DriverNid].DeliveryDate)
                    {
                        result[info.DriverNid] = info;
                    }
                }
                else
                {
                    result[info.DriverNid] = info;
                }
            }

            // make sure the order's route is in the driver info. This is needed when ItemsCanBeAddedToOrder is false
            // otherwise when you change order date order partitioning will fail
            // the DeliveryInfo array might not contain all the drivers when ItemsCanBeAddedToOrder is false, since we get the array from 
            // the schedule instead of from the order
            if (!result.ContainsKey(order.DrvEmpNid))
            {
                result[order.DrvEmpNid] = new DeliveryInfoForPartitioning
                {
                    IsOffScheduleDelivery = order.IsOffScheduleDelivery,
                    DriverNid = order.DrvEmpNid,
                    DeliveryDate = (ShortDate)order.ShippedDate
                };
            }

            return result;
        }

        /// <summary>
        /// Returns false for item 0 without a cache lookup. Billing codes count only when the cache
        /// setting includes them in terms partitioning, and gas never counts. By company, dunnage
        /// is also excluded; otherwise parts, tap handles, POS, empties and raw goods are excluded
        /// instead.
        /// </summary>
        public static bool ItemAffectsPartitionRequirements(IDatabaseCache databaseCache, int ItemNid, bool ByCompany)
        {
            if (ItemNid == 0)
            {
                return false;
            }

            var item = databaseCache.GetItemInfo(ItemNid);
            if (ByCompany)
            {
                return (!item.IsBillingCode || databaseCache.IncludeBillingCodesInTermsPartitioning)
                       && !item.IsDunnage
                       && !item.IsGas;
            }

            return (!item.IsBillingCode || databaseCache.IncludeBillingCodesInTermsPartitioning)
                   && !item.IsPart
                   && !item.IsTapHandle
                   && !item.IsPOS
                   && !item.IsEmpty
                   && !item.IsRawGoods
                   && !item.IsGas;
        }

        /// <summary>
        /// Returns null, meaning no partitioning, for an order that is not new unless the caller
        /// forces it. Otherwise the chain runs in this order: payment terms always; truck
        /// restrictions only with more than one driver; returns when the customer wants them on a
        /// separate invoice and the order type does not opt out; company unless the order is a vend
        /// presell; keg route last, only on the unforced path for orders not off truck.
        /// </summary>
        public static IList<OrderPartition> GetOrderPartitions(Order Order, DeliveryInfoForPartitioning[] DeliveryInfo, IEnumerable<OrderLine> RemovedLines, IEnumerable<PartitionLine> SuggestedLines, bool bCreatePartitionsForOrdersThatAreNotNew = false)
        {
            if (!Order.IsNewOrder
                && !bCreatePartitionsForOrdersThatAreNotNew)
            {
                return null;
            }

            var driverInfoDict = GetDriverInfoDictionary(Order, DeliveryInfo);

            var partitioners = new List<IOrderPartitioner>
            {
                new PaymentTermsPartitioner(Order.OrderCalculatorCache),
                // OrderCalculator.GetDriverInfo calls IsDeliveryTruckRestrictionSatisfied, which relies on the GetOrderPartitions method, so don't put this inside the bCreatePartitionsForOrdersThatAreNotNew
                // only create this partition if there is more than 1 driver, because otherwise you get unneccesary splits when truck restricted items are added to an existing order
            };

            if (driverInfoDict.Count > 1)
            {
                partitioners.Add(new DeliveryTruckRestrictionsPartitioner(driverInfoDict.Keys, Order.IgnoreDeliveryTruckRestrictions));
            }

            var customer = Order.DatabaseCache.GetCustomerInfo(Order.ToCusNid);
            if (customer.ReturnsOnSeparateInvoice && !Order.DatabaseCache.OrderTypeIgnoresReturnPartitioning(Order.OrderTypeNid))
            {
                partitioners.Add(new ReturnsPartitioner());
            }

            if (!Order.IsVendPresell )
            {
                partitioners.Add(new CompanyPartitioner(Order.HostWhseNid));
            }

            var orderPartitioner = new OrderPartitioner(partitioners);

            if (!bCreatePartitionsForOrdersThatAreNotNew && !Order.IsOffTruck)
            {
                partitioners.Add(new KegRoutePartitioner(driverInfoDict.Keys));
            }

            // Removed lines are left out of the starting partition, and suggested lines, already
            // in partition form, are appended after the kept ones.
            var orderLines =
                RemovedLines == null ? Order.OrderLines : Order.OrderLines.Except(RemovedLines);
            var partitionLines = orderLines.Select(l => new PartitionLine(l));
            if (SuggestedLines != null)
            {
                partitionLines = partitionLines.Concat(SuggestedLines);
            }

            var startingPartition = new OrderPartition(partitionLines)
                                    {
                                        CusNid = Order.ToCusNid,
                                        IsBillAndHold = Order.IsBillAndHold,
                                        CompanyNid = Order.CompanyNid
                                    };
            // With exactly one driver no truck restriction split runs, so the driver is set on the
            // starting partition here and its delivery date is filled in below.
            if (driverInfoDict.Count == 1)
            {
                startingPartition.DriverNid = driverInfoDict.Keys.Single();
            }

            var result = orderPartitioner.GetOrderPartitions(
                    Order.DatabaseCache,
                    Order.OrderCalculatorCache,
                    startingPartition);
            // Partitions with a driver take that driver's delivery date and off-schedule flag from
            // the dictionary. The lookup expects the driver to be one of its keys, which are the
            // only drivers passed to the truck restriction and keg route partitioners.
            foreach (var partition in result)
            {
                if (partition.DriverNid.HasValue)
                {
                    var driverNid = partition.DriverNid.Value;
                    partition.DeliveryDate = driverInfoDict[driverNid].DeliveryDate;
                    partition.IsOffScheduleDelivery = driverInfoDict[driverNid].IsOffScheduleDelivery;
                }
            }

            return result;
        }

        /// <summary>
        /// Takes partitions from order.GetOrderPartitions. With null, the original order keeps its
        /// lines, gets looked-up payment terms and is recomputed; with one partition, the original
        /// order takes that partition's fields. In both cases the original order is the single
        /// element returned. With several partitions a fresh order is built for each, in partition
        /// order, and the original order is only recomputed to learn its freight.
        /// </summary>
        internal static IList<Order> GetPartitionedOrders(Order order)
        {
            IList<OrderPartition> orderPartitions = order.GetOrderPartitions();

            if (orderPartitions == null)
            {
                order.LookupPaymentTerms();
                // If we are going to create a special order that ends up crediting us, we know that the backend
                // will partition, so we remove the order type and Bill and Hold status before continuing to recompute.
                if (order.IsBillAndHold)
                {
                    // A single negative line quantity is enough to trigger this.
                    if (order.OrderLines.Any(x => x.QtyOrderedAndShipped < 0))
                    {
                        order.OrderTypeNid = 0;
                        order.IsBillAndHold = false;
                    }
                }
                order.Recompute();
                return new[] { order };
            }

            if (orderPartitions.Count == 1)
            {
                CopyPartitionInfoToNewOrder(orderPartitions[0], order);
                // Partition terms apply only when the order has no special payment terms; a
                // partition value of 0 means no terms were set, so terms are looked up instead.
                if (!order.IsSpecialPaymentTerms)
                {
                    if (orderPartitions[0].PaymentTermsNid != 0)
                    {
                        order.PaymentTermsNid = orderPartitions[0].PaymentTermsNid;
                    }
                    else
                    {
                        order.LookupPaymentTerms();
                    }
                }

                // If we are going to create a special order that ends up crediting us, we know that the backend
                // will partition, so we remove the order type and Bill and Hold status before continuing to recompute.
                if (order.IsBillAndHold)
                {
                    if (order.OrderLines.Any(x => x.QtyOrderedAndShipped < 0))
                    {
                        order.OrderTypeNid = 0;
                        order.IsBillAndHold = false;
                    }
                }
                order.Recompute();
                return new[] { order };
            }

            // Order numbers pair with partitions by index: the original number goes to the first
            // partition, then any numbers listed for the partitioner, and the rest are padded with
            // 0. Example: three partitions, order 1001 and listed {1002} give 1001, 1002, 0;
            // listed numbers beyond the partition count go unused.
            var orderNumbers = new List<int> { order.OrderNumber };
            if (order.OrderNumbersForPartitioner != null)
            {
                foreach (var orderNumber in order.OrderNumbersForPartitioner)
                {
                    orderNumbers.Add(orderNumber);
                }
            }

            while (orderNumbers.Count < orderPartitions.Count)
            {
                orderNumbers.Add(0);
            }

            var orders = new List<Order>();
            for (int i = 0; i < orderPartitions.Count; i++)
            {
                OrderPartition partition = orderPartitions[i];
                
                var orderNumber = orderNumbers[i];
                var newOrder = new Order(order.OrderCalculatorCache, orderNumber, order.IsNewOrder);
                CopyOrderInfoToNewOrder(order, newOrder);
                // Partition info is copied after order info so its company, Bill and Hold, driver
                // and date values override those taken from the original order.
                CopyPartitionInfoToNewOrder(partition, newOrder); // because ctor will mess up IsBillAndHold false's

                foreach (var partitionLine in partition.Lines)
                {
                    // Each partition line is added as a new OrderLine built from it; a line whose
                    // Parent is still null after being added is pointed at the new order.
                    var cloneLine = new OrderLine(partitionLine.OrderLine);
                    newOrder.AddOrderLine(cloneLine);
                    
                    if (cloneLine.Parent == null)
                    {
                        cloneLine.Parent = newOrder;
                    }
                }

                bool preserveQuotedDiscounts = order.DatabaseCache.PreserveQuotedDiscountsAfterPartitioning;

                // Compares the new order's line values with a recomputed clone of it, summed per
                // item. Where a sum differs, the current value is one a fresh recompute would not
                // produce, so the matching manual flag is set on every line of that item to keep
                // it. Manual flags are only turned on here, never cleared.
                if (preserveQuotedDiscounts)
                {
                    // Buy X get Y lines are split onto two lines for the comparison and merged
                    // back onto one line afterwards.
                    newOrder.PutBuyXGetYOnTwoLines();

                    var unpartitionedClone = Order.CloneWithLinesAndRecompute(newOrder);

                    // ToLookup yields an empty group for an item missing from the clone, so that
                    // side sums to 0.
                    var partitionedLines = newOrder.OrderLines.ToLookup(x => x.ItemNid);
                    var unpartitionedCloneLines = unpartitionedClone.OrderLines.ToLookup(x => x.ItemNid);

                    foreach ( var group in partitionedLines)
                    {
                        bool preservedPrice = false;
                        bool preservedDiscount = false;
                        bool preservedDeposit = false;
                        bool preservedRebate = false;
                        var unpartitionedGroup = unpartitionedCloneLines[group.Key];

                        // Example: an item's lines sum XUnitPrice to 10.00 while the clone's sum
                        // to 9.50, so preservedPrice is true and all that item's lines become
                        // manual price. A rebate difference also counts as a discount difference.
                        preservedPrice = group.Sum(x => x.XUnitPrice) != unpartitionedGroup.Sum(x => x.XUnitPrice);
                        preservedRebate = group.Sum(x => x.RebateAmount * x.QtyDiscounted) != unpartitionedGroup.Sum(x => x.RebateAmount * x.QtyDiscounted);
                        preservedDiscount = group.Sum(x => x.XUnitDisc) != unpartitionedGroup.Sum(x => x.XUnitDisc) || preservedRebate;
                        preservedDeposit = group.Sum(x => x.XUnitDeposit) != unpartitionedGroup.Sum(x => x.XUnitDeposit);

                        foreach (var line in newOrder.OrderLines.Where(x => x.ItemNid == group.Key))
                        {
                            // Lines with a preserved discount lose their automatic free goods
                            // status and get MergeSequenceTag -1.
                            line.AutoFreeGoodsLine = line.AutoFreeGoodsLine && !preservedDiscount;
                            line.f.IsManualPrice = line.f.IsManualPrice ? true : preservedPrice;
                            line.f.IsManualDiscount = line.f.IsManualDiscount ? true : preservedDiscount;
                            line.f.IsManualDeposit = line.f.IsManualDeposit ? true : preservedDeposit;
                            line.f.IsManualRebate = line.f.IsManualRebate ? true : preservedRebate;

                            if (preservedDiscount)
                            {
                                line.MergeSequenceTag = -1;
                            }
                        }
                    }

                    newOrder.PutBuyXGetYOnOneLine();
                }
                // If we are going to create a special order that ends up crediting us, we know that the backend
                // will partition, so we remove the order type and Bill and Hold status before continuing to recompute.
                if (newOrder.OrderLines.Any(x => x.QtyOrderedAndShipped < 0) && partition.IsBillAndHold)
                {
                    newOrder.OrderTypeNid = 0;
                    newOrder.IsBillAndHold = false;
                }

                if (partition.PaymentTermsNid != 0)
                {
                    newOrder.PaymentTermsNid = partition.PaymentTermsNid;
                }
                else
                {
                    newOrder.LookupPaymentTerms();
                }

                newOrder.EndConstructor(true); // not a Linq to SQL object

                orders.Add(newOrder);
            }

            order.RecomputeUsingExistingOrderLinePrices(); // this will apply the appropriate delivery charge

            // Freight goes onto one new order: the first whose payment terms match the customer's
            // delivery charge terms, or the first order when none match; every other order gets 0.
            // Example: freight 15.00 over orders with terms A and B, and customer delivery charge
            // terms B, gives the second order 15.00 and the first 0.
            if (orders.Count > 0 && order.TotalFreight > 0)
            {
                int customerDeliveryChargePaymentTermNid =
                    order.DatabaseCache.GetCustomerDeliveryChargePaymentTermNid(order.ToCusNid);
                Order ordersDeliveryChargeNewOrder =
                    orders.FirstOrDefault(x => x.PaymentTermsNid == customerDeliveryChargePaymentTermNid);
                if (ordersDeliveryChargeNewOrder != null)
                {
                    ordersDeliveryChargeNewOrder.SetTotalFreight(order.TotalFreight);
                    foreach (var kv in orders)
                    {
                        if (!kv.Equals(ordersDeliveryChargeNewOrder))
                        {
                            kv.SetTotalFreight(0);
                        }
                    }
                }
                else
                {
                    orders[0].SetTotalFreight(order.TotalFreight);
                    for (int newOrderIndex = 1; newOrderIndex < orderPartitions.Count; newOrderIndex++)
                    {
                        orders[newOrderIndex].SetTotalFreight(0);
                    }
                }
            }

            return orders;
        }

        /// <summary>
        /// Copies header fields from the original order onto a split order. The truck is copied
        /// only for hotshot or off-truck orders; for others it is left to
        /// CopyPartitionInfoToNewOrder.
        /// </summary>
        private static void CopyOrderInfoToNewOrder(Order oldOrder, Order newOrder)
        {
            newOrder.SlsEmpNid = oldOrder.SlsEmpNid;
            newOrder.ShippedDate = oldOrder.ShippedDate;
            newOrder.PromoDate = oldOrder.PromoDate;
            newOrder.OrderedDate = oldOrder.OrderedDate;
            newOrder.IsTaxable = oldOrder.IsTaxable;
            newOrder.PoNumber = oldOrder.PoNumber;
            newOrder.ShipAdr1 = oldOrder.ShipAdr1;
            newOrder.ShipAdr2 = oldOrder.ShipAdr2;
            newOrder.ShipCity = oldOrder.ShipCity;
            newOrder.ShipState = oldOrder.ShipState;
            newOrder.ShipZip = oldOrder.ShipZip;
            newOrder.IsTelsell = oldOrder.IsTelsell;
            newOrder.IsPresell = oldOrder.IsPresell;
            newOrder.IsOffTruck = oldOrder.IsOffTruck;
            newOrder.IsHotShot = oldOrder.IsHotShot;
            newOrder.IsOtc = oldOrder.IsOtc;
            newOrder.IsVendingReplenishment = oldOrder.IsVendingReplenishment;
            newOrder.EnteredByNid = oldOrder.EnteredByNid;
            newOrder.EnteredDate = oldOrder.EnteredDate;
            newOrder.IsBulkOrder = oldOrder.IsBulkOrder;
            newOrder.OrderTypeNid = oldOrder.OrderTypeNid;
            newOrder.OrderType = oldOrder.OrderType;
            newOrder.InvoiceNote = oldOrder.InvoiceNote;
            newOrder.PackNote = oldOrder.PackNote;
            newOrder.ReceivablesNote = oldOrder.ReceivablesNote;
            newOrder.ReceivedBy = oldOrder.ReceivedBy;
            newOrder.TakenFrom = oldOrder.TakenFrom;
            newOrder.DeliveredDate = oldOrder.DeliveredDate;
            newOrder.DeliveredByNid = oldOrder.DeliveredByNid;
            newOrder.DeliveryChargeNid = oldOrder.DeliveryChargeNid;
            newOrder.IsAutoDeliveryCharge = oldOrder.IsAutoDeliveryCharge;

            // when recreating a partitioned credit (which we now know ahead of time), we create a regular
            // credit order (as opposed to a BinH credit order), so the additional final credits could not
            // be created if this was set.
            newOrder.IsBillAndHold = oldOrder.IsBillAndHold;

            newOrder.CoopCusNid = oldOrder.CoopCusNid;
            newOrder.WhseNid = oldOrder.WhseNid;
            if (oldOrder.IsHotShot || oldOrder.IsOffTruck)
            {
                //The truck of the hotshot order should not change in the partition.
                newOrder.TrkNid = oldOrder.TrkNid;
            }

            newOrder.CompanyNid = oldOrder.CompanyNid;

            newOrder.BillAndHoldOrderNumber = oldOrder.BillAndHoldOrderNumber;
            newOrder.BillAndHoldTransactionType = oldOrder.BillAndHoldTransactionType;
            newOrder.BillAndHoldBuddyOrderNumber = oldOrder.BillAndHoldBuddyOrderNumber;
        }

        /// <summary>
        /// Sets nullable partition values only when the partition has them, while company and Bill
        /// and Hold are always overwritten. It then settles where the order ships from. A hotshot
        /// keeps its truck and warehouse, and an off-truck order with a truck clears its warehouse.
        /// An order with a driver and neither truck nor warehouse takes the driver's default truck
        /// or the driver's warehouse. Any other order with neither gets the customer's warehouse
        /// unless IsOtc is set.
        /// </summary>
        private static void CopyPartitionInfoToNewOrder(OrderPartition partition, Order newOrder)
        {
            newOrder.PartitionDescription = partition.Description;
            if (partition.CusNid.HasValue)
            {
                newOrder.ToCusNid = partition.CusNid.Value;
            }
            if (partition.IsOffScheduleDelivery.HasValue)
            {
                newOrder.IsOffScheduleDelivery = partition.IsOffScheduleDelivery.Value;
            }
            if (partition.DriverNid.HasValue)
            {
                newOrder.DrvEmpNid = partition.DriverNid.Value;
                // if assigning to truck and setting TrkNid to zero instead of set TrkNid to and restoring it once 
                // the driver route is saved in ipad.
                // IsAutoDriverRouteAssignmentDone replaced in backend with DeliveriesUseTruckInventory while processing order from ipad
                if (!newOrder.IsHotShot && !newOrder.IsOffTruck) newOrder.f.TrkNid = 0;
            }
            // A hotshot keeps the shipped date copied from the original order.
            if (partition.DeliveryDate.HasValue && !newOrder.IsHotShot) // since a hotshot is not other than E019.
            {
                newOrder.ShippedDate = partition.DeliveryDate.Value;
            }
            if (partition.PromoDate.HasValue)
            {
                newOrder.PromoDate = partition.PromoDate.Value;
            }
            if (partition.IsOffScheduleDelivery.HasValue)
            {
                newOrder.IsOffScheduleDelivery = partition.IsOffScheduleDelivery.Value;
            }

            newOrder.CompanyNid = partition.CompanyNid;
            newOrder.IsBillAndHold = partition.IsBillAndHold;

            if (newOrder.IsHotShot)
            {
                return;
            }
            if (newOrder.IsOffTruck && newOrder.TrkNid != 0)
            {
                newOrder.WhseNid = 0;
                return;
            }

            // Example: a driver with DeliveriesUseTruckInventory and default truck 5 gives TrkNid
            // 5 and WhseNid 0; without that setting it gives TrkNid 0 and the driver's warehouse.
            if (newOrder.DrvEmpNid != 0 && !newOrder.IsOtc && newOrder.WhseNid == 0 && newOrder.TrkNid == 0)
            {
                var driver = newOrder.DatabaseCache.GetEmpInfo(newOrder.DrvEmpNid);
                if (driver.DeliveriesUseTruckInventory)
                {
                    newOrder.TrkNid = driver.DefaultTruckNid;
                    newOrder.WhseNid = 0;
                }
                else
                {
                    newOrder.TrkNid = 0;
                    newOrder.WhseNid = driver.WhseNid;
                }
            }
            else if (newOrder.WhseNid == 0 && newOrder.TrkNid == 0)
            {
                newOrder.TrkNid = 0;
                if (!newOrder.IsOtc)
                {
                    newOrder.WhseNid = newOrder.DatabaseCache.GetCustomerInfo(newOrder.ToCusNid).WhseNid;
                }
            }
        }

        /// <summary>
        /// The same list object passed to the constructor, applied in order by the instance
        /// GetOrderPartitions.
        /// </summary>
        private ICollection<IOrderPartitioner> Partitioners;
    }
}
