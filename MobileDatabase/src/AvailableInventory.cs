/*
 * Works out how much of an item, summed over all its alternate packs, can still be sold from the
 * handheld's truck or from a warehouse. It starts from the downloaded levels, which are the truck
 * level in truck mode and sellable warehouse inventory otherwise. It then adds signed quantities
 * taken from orders, transfers, writeoffs and vending fills in the prior and current mobile
 * uploads, and allows for customer allocations. The constructor clears the allocation pending
 * counters and builds the upload adjustments for the route warehouse. Asking about a different
 * warehouse rebuilds them. Tickets whose numbers match those given to the constructor are skipped
 * while the uploads are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase
{
    /// <summary>
    /// Pairs the quantity on hand with the part of customer allocations counted as used up;
    /// GetAvailableAndTotalUsedFromAllocations never puts a negative value in the second field.
    /// </summary>
    public class AvailableInventoryAndTotalUsedFromAllocations
    {
        public CaseQty Available { get; private set; }
        public CaseQty TotalUsedUpFromAllocations { get; private set; }

        public AvailableInventoryAndTotalUsedFromAllocations(CaseQty available, CaseQty totalUsedUpFromAllocations)
        {
            Available = available;
            TotalUsedUpFromAllocations = totalUsedUpFromAllocations;
        }
    }

    public class AvailableInventory
    {
        private readonly MobileCache _mobileCache;
        /// <summary>
        /// Allocation records for every customer; this class writes their QtyPending and
        /// QtyPendingOnDeliveries in place each time the upload adjustments are rebuilt.
        /// </summary>
        private readonly Download.CusAllocations _allCustomerAllocations;

        private readonly bool isTruck;
        private readonly int orderTicketNumber;
        private readonly int itemTransferTicketNumber;
        private readonly int purchaseTicketNumber;
        private readonly int vendingTicketNumber;
        private readonly int trkNid;
        /// <summary>
        /// Warehouse the upload adjustments were built for; it is not readonly because querying
        /// another warehouse switches it and triggers a rebuild.
        /// </summary>
        private int whseNid;
        /// <summary>
        /// Signed per-item quantities from uploaded tickets, negative for stock that went out and
        /// positive for stock that came in, keyed so they can be summed per alt pack family.
        /// </summary>
        private ItemQtys depletionsInMobileUploads;

        /// <summary>
        /// Quantities on the ticket being checked; the constructor starts it empty, and setting it
        /// to null makes the availability checks return null or zero.
        /// </summary>
        public ItemQtys TicketQtys { get; set; }

        public CaseQty? OverCommittedQty(int whseNid, int itemNid, bool bIsPresell, int cusNid)
        {
            // A null result here means "not checked", which IsOverCommitted reads as not
            // over-committed.
            if (TicketQtys == null)
            {
                return null;
            }

            var item = _mobileCache.MobileDownload.ItemRecord(itemNid);
            var altPackFamilyNid = item.AltPackFamilyNid;

            GetAvailableAndTotalUsedFromAllocations(whseNid, item, ShortDate.Today);

            var qtyAvaliableForSale = GetQtyAvailableForSaleConsideringAllocations(whseNid, item, bIsPresell, cusNid);

            // Ticket quantities are summed across the whole alt pack family, so mixed packs of one
            // product are checked together.
            var qtyOrdered = TicketQtys.GetQtyForAltPackFamilyNid(altPackFamilyNid);

            // Example: 12 ordered against 10 available for sale returns 2; ordering 10 or fewer
            // returns zero.
            if (qtyOrdered > qtyAvaliableForSale)
            {
                return qtyOrdered - qtyAvaliableForSale;
            }
            return CaseQty.Zero;
        }

        /// <summary>
        /// Presell availability adds back stock held for allocations, because presell orders can
        /// draw on them; truck sales see only the on-hand figure.
        /// </summary>
        public CaseQty GetQtyAvailableForSaleConsideringAllocations(int whseNid, Download.ItemRecord item, bool bIsPresell, int cusNid)
        {
            if (TicketQtys == null)
            {
                return 0;
            }

            var availableAndTotalUsedFromAllocations = this.GetAvailableAndTotalUsedFromAllocations(whseNid, item, ShortDate.Today);

            CaseQty result;

            if (bIsPresell)
            {
                // Only this customer's allocation records count, and only those for this exact
                // ItemNid; the ship date is not checked in this loop.
                var itemAllocations = GetCustomerAllocationRecords(cusNid);
                var altPackConversion = new AltPackConversion(item.AltPackCasecount, item.AltPackIsFractionOfPrimaryPack);
                var qtyOnUnshippedAllocation = new CaseQty(0,altPackConversion );
                foreach (var itemAllocation in itemAllocations)
                {
                    if (item.ItemNid == itemAllocation.ItemNid)
                    {
                        qtyOnUnshippedAllocation += new CaseQty(itemAllocation.QtyAvailable, altPackConversion);
                    }
                }

                // Example: 5 available, 2 used up from allocations and 3 left on this customer's
                // allocation gives 10 available for presell.
                result = availableAndTotalUsedFromAllocations.Available + availableAndTotalUsedFromAllocations.TotalUsedUpFromAllocations + qtyOnUnshippedAllocation;
            }
            else
            {
                result = availableAndTotalUsedFromAllocations.Available;
            }
            return result;
        }

        public bool IsOverCommitted(int whseNid, int ItemNid, bool bIsPresell, int cusNid)
        {
            var overCommittedQty = OverCommittedQty(whseNid, ItemNid, bIsPresell, cusNid);
            // Null (no ticket quantities) and any zero or negative excess both give false.
            return overCommittedQty != null && overCommittedQty > 0;
        }

        /// <summary>
        /// Returns the plain on-hand figure, with upload adjustments included but allocations
        /// ignored.
        /// </summary>
        public CaseQty GetAvailableQtyForItemNid(int whseNid, int itemNid)
        {
            var item = _mobileCache.MobileDownload.ItemRecord(itemNid);
            var usedAndAvailable = GetUsedAndAvailable(whseNid, item, ShortDate.Today);
            return usedAndAvailable.TotalAvailable;
        }

        public AvailableInventory(MobileCache mobileCache, bool isTruck, int orderTicketNumber, int itemTransferTicketNumber, int purchaseTicketNumber, int vendingTicketNumber)
        {
            // Reads from the parameter, because _mobileCache is not assigned yet at this point.
            _allCustomerAllocations = mobileCache.MobileDownload.GetCustomerAllocations();
            TicketQtys = new ItemQtys(mobileCache.OrderCalculatorCache);

            foreach (var itemAllocation in _allCustomerAllocations.AllCustomerAllocations)
            {
                itemAllocation.QtyPending = 0;
                itemAllocation.QtyPendingOnDeliveries = 0;
            }

            _mobileCache = mobileCache;
            this.isTruck = isTruck;
            this.orderTicketNumber = orderTicketNumber;
            this.itemTransferTicketNumber = itemTransferTicketNumber;
            this.purchaseTicketNumber = purchaseTicketNumber;
            this.vendingTicketNumber = vendingTicketNumber;
            // Truck writeoffs and transfers are matched against this truck id; the starting
            // warehouse is the handheld's route warehouse.
            trkNid = mobileCache.MobileDownload.HandheldRecord.TrkNid;
            whseNid = mobileCache.MobileDownload.HandheldRecord.RouteWhseNid;

            // Must run last, because reading the uploads depends on whseNid, trkNid, isTruck and
            // the ticket numbers set above.
            ResetDepletionsInMobileUploads();
        }


        /// <summary>
        /// Rebuilds the depletions from prior uploads plus the current upload. This runs again
        /// whenever the warehouse changes, and allocation pending quantities are cleared before
        /// each rebuild.
        /// </summary>
        private void ResetDepletionsInMobileUploads()
        {
            // A fresh table is needed, and the pending counters must be zeroed, because AddOrder
            // adds to them rather than setting them, so a rebuild without resetting would count
            // every order twice.
            depletionsInMobileUploads = new ItemQtys(_mobileCache.OrderCalculatorCache);
            foreach (var itemAllocation in _allCustomerAllocations.AllCustomerAllocations)
            {
                itemAllocation.QtyPending = 0;
                itemAllocation.QtyPendingOnDeliveries = 0;
            }
            foreach (var mobileUpload in _mobileCache.PriorMobileUploads)
            {
                AddMobileUpload(mobileUpload);
            }

            AddMobileUpload(_mobileCache.MobileUpload);
        }

        public ItemAllocation[] GetCustomerAllocationRecords(int cusNid)
        {
            return _allCustomerAllocations[cusNid];
        }


        public AvailableInventoryAndTotalUsedFromAllocations GetAvailableAndTotalUsedFromAllocations(int whseNid, int itemNid, ShortDate shipDate)
        {
            var item = _mobileCache.MobileDownload.ItemRecord(itemNid);
            return GetAvailableAndTotalUsedFromAllocations(whseNid, item, shipDate);
        }

        /// <summary>
        /// Negative used-up values are replaced with zero in the item's own pack conversion.
        /// Example: original 10, available 6 and 5 pending on deliveries gives -1, which becomes 0.
        /// </summary>
        public AvailableInventoryAndTotalUsedFromAllocations GetAvailableAndTotalUsedFromAllocations(int whseNid, Download.ItemRecord item, ShortDate shipDate)
        {
            var usedAndAvailable = GetUsedAndAvailable(whseNid, item, shipDate);

            if (usedAndAvailable.TotalUsedUpFromAllocations < 0)
            {
                return new AvailableInventoryAndTotalUsedFromAllocations(usedAndAvailable.TotalAvailable, new CaseQty(0, new AltPackConversion(item.AltPackCasecount, item.AltPackIsFractionOfPrimaryPack)));
            }
            return new AvailableInventoryAndTotalUsedFromAllocations(usedAndAvailable.TotalAvailable, usedAndAvailable.TotalUsedUpFromAllocations);
        }


        /// <summary>
        /// Lazily yields RecNid for each primary pack with truck-sale stock above zero. It uses the
        /// warehouse last queried, which is the route warehouse until another one is asked for.
        /// </summary>
        public IEnumerable<int> GetItemNidsWithQtyAvailableForSaleOnTruck(int cusNid)
        {
            bool isPresell = false;
            foreach (var item in _mobileCache.MobileDownload.AllItemRecords.Where(x => x.IsPrimaryPack))
            {
                // Presell is false, so allocations are not added back and only the on-hand figure
                // decides.
                var qty = GetQtyAvailableForSaleConsideringAllocations(whseNid, item, isPresell, cusNid);
                if (qty > 0)
                {
                    yield return item.RecNid;
                }
            }
        }

        public CaseQty GetQtyAvailableForSaleOnTruck(int cusNid, int itemNid)
        {
            var item = _mobileCache.MobileDownload.ItemRecord(itemNid);
            bool isPresell = false;
            var qty = GetQtyAvailableForSaleConsideringAllocations(whseNid, item, isPresell, cusNid);
            return qty;
        }

        /// <summary>
        /// Every public availability query ends here, so this is where switching warehouses
        /// rebuilds the upload adjustments.
        /// </summary>
        private UsedAndAvailable GetUsedAndAvailable(int whseNid, Download.ItemRecord item, ShortDate shipDate)
        {
            if (this.whseNid != whseNid)
            {
                this.whseNid = whseNid;
                ResetDepletionsInMobileUploads();
            }

            // Maps each alt pack nid of the item to its record, so the levels of every pack in the
            // family can be summed and allocations can be matched to any of them.
            var allCASImailingRecords =
                _mobileCache.GetAltPackNids(item.ItemNid).ToDictionary(
                    altPackNid => altPackNid,
                    altPackNid => _mobileCache.MobileDownload.ItemRecord(altPackNid));

            var totalAvailable = (CaseQty)0;

            foreach (var itemRecord in allCASImailingRecords.Values)
            {
                // Truck mode uses the downloaded truck level and ignores whseNid; warehouse mode
                // asks the cache for sellable inventory in the current warehouse.
                int qtyAvailable = isTruck ? itemRecord.TruckLevel : _mobileCache.GetSellableInventory(whseNid, itemRecord.ItemNid);
                var conversion = new AltPackConversion(itemRecord.AltPackCasecount, itemRecord.AltPackIsFractionOfPrimaryPack);
                // Each pack's count is converted through its own case conversion, so mixed packs
                // add up in one unit.
                totalAvailable += new CaseQty(qtyAvailable, conversion );
            }
            // Adds the signed quantities from uploaded tickets for the whole family.
            totalAvailable += depletionsInMobileUploads.GetQtyForAltPackFamilyNid(item.AltPackFamilyNid);


            var qtyAvailableOnAllocations = new CaseQty(0, new AltPackConversion(item.AltPackCasecount, item.AltPackIsFractionOfPrimaryPack));
            var qtyOriginallyAllocated = new CaseQty(0, new AltPackConversion(item.AltPackCasecount, item.AltPackIsFractionOfPrimaryPack));
            var qtyAlreadySoldFromAllocations = new CaseQty(0, new AltPackConversion(item.AltPackCasecount, item.AltPackIsFractionOfPrimaryPack));

            // Covers the allocations of all customers whose date range contains shipDate and whose
            // item is any pack in the family.
            foreach (var itemAllocation in _allCustomerAllocations.AllCustomerAllocations)
            {
                var containsShipDate = itemAllocation.Contains(shipDate);
                if (containsShipDate)
                {
                    var itemRecord = DictionaryExtensions.GetOrDefault(allCASImailingRecords, itemAllocation.ItemNid);
                    if (itemRecord != null)
                    {
                        var conversion = new AltPackConversion(itemRecord.AltPackCasecount, itemRecord.AltPackIsFractionOfPrimaryPack);
                        qtyAvailableOnAllocations += new CaseQty(itemAllocation.QtyAvailable, conversion );
                        qtyOriginallyAllocated += new CaseQty(itemAllocation.OriginalQtyAvailable, conversion );
                        qtyAlreadySoldFromAllocations += new CaseQty(itemAllocation.QtyPendingOnDeliveries, conversion );
                    }
                }
            }

            // The part of the original allocation that is gone but not accounted for by deliveries
            // counted from uploads. Example: original 10, available 4 and 2 pending on deliveries
            // gives 4. The result can be negative.
            var qtyLowerOnAllocationThanSold = qtyOriginallyAllocated - qtyAvailableOnAllocations - qtyAlreadySoldFromAllocations;

            return new UsedAndAvailable
                       {
                           TotalAvailable = totalAvailable,
                           TotalUsedUpFromAllocations = qtyLowerOnAllocationThanSold,
                       };
        }

        private class UsedAndAvailable
        {
            public CaseQty TotalAvailable { get; set; }
            public CaseQty TotalUsedUpFromAllocations { get; set; }
        }

        /// <summary>
        /// Orders count when their host warehouse is the current one; transfers count when either
        /// end's host warehouse matches; vend tickets count only when the vending plugin is
        /// installed.
        /// </summary>
        private void AddMobileUpload(MobileUpload upload)
        {
            foreach (var order in upload.Orders)
            {
                if (_mobileCache.GetHostWhseNid(order.WhseNid, order.TrkNid, 0) == whseNid)
                {
                    AddOrder(order);
                }
            }

            foreach (var itemTransfer in upload.ItemTransfers)
            {
                if ((itemTransfer.ToHostWhseNid == whseNid) || (itemTransfer.FromHostWhseNid == whseNid))
                {
                    AddItemTransfer(itemTransfer);
                }
            }


            foreach (var purchase in upload.Purchases)
            {
                if (purchase.ToHostWhseNid == whseNid)
                {
                    AddPurchase(purchase);
                }
            }

            if (_mobileCache.MobileDownload.HandheldRecord.IsVendingPluginInstalled)
            {
                foreach (var vendTicket in upload.VendTickets)
                {
                    if (vendTicket.HostWhseNid == whseNid)
                    {
                        AddVendTicket(vendTicket);
                    }
                }
            }
        }

        private void AddVendTicket(sollevik.VendLib.VendTicket vendTicket)
        {
            foreach (var ticketLine in vendTicket.Lines)
            {
                // The current vending ticket is left out; only fill lines take stock away.
                if ((vendTicket.TicketNumber != vendingTicketNumber) && (ticketLine.LineType == sollevik.VendLib.eVendTicketLineType.Fill))
                {
                    int qtyOut = ((sollevik.VendLib.VendFill)ticketLine).QtyFilled;
                    if (qtyOut != 0)
                    {
                        var itemNid = ((sollevik.VendLib.VendFill)ticketLine).ItemNid;
                        var altPackFamilyNid = _mobileCache.MobileDownload.ItemRecord(itemNid).AltPackFamilyNid;
                        // A fill removes stock, so the quantity filled is subtracted. Example:
                        // filling 6 lowers the family by 6.
                        depletionsInMobileUploads.Add(itemNid, altPackFamilyNid, -qtyOut);
                    }
                }
            }
        }

        private void AddPurchase(Purchase purchase)
        {
            if (purchase.TicketNumber == purchaseTicketNumber)
            {
                return;
            }

            if (purchase.IsVoided)
            {
                return;
            }
        }

        private void AddItemTransfer(ItemTransfer itemTransfer)
        {
            if (itemTransfer.TicketNumber == itemTransferTicketNumber)
            {
                return;
            }

            if (itemTransfer.IsVoided)
            {
                return;
            }

            // Returns and trucker returns leave availability unchanged here.
            if (itemTransfer.TransferTicketType == ItemTransfer.eTransferTicketType.Return)
            {
                return;
            }

            if (itemTransfer.TransferTicketType == ItemTransfer.eTransferTicketType.ReturnByTrucker)
            {
                return;
            }

            // Writeoffs count only when they come from this truck in truck mode, or from this
            // warehouse otherwise, and each one lowers stock by the quantity written off.
            if (itemTransfer.TransferTicketType == ItemTransfer.eTransferTicketType.Writeoffs)
            {
                if (isTruck)
                {
                    if (itemTransfer.FromTrkNid != trkNid)
                    {
                        return;
                    }
                }
                else
                {
                    if (itemTransfer.FromWhseNid != whseNid)
                    {
                        return;
                    }
                }

                foreach (ItemTransferLine line in itemTransfer.Lines)
                {
                    if (line.QtyWriteoff != 0)
                    {
                        depletionsInMobileUploads.Add(line.ItemNid, line.AltPackFamilyNid, -line.QtyWriteoff);
                    }
                }
                return;
            }

            // The "from" side is tested first, so a transfer naming this truck or warehouse on
            // both ends is treated as outgoing.
            bool incoming;
            if (isTruck)
            {
                if (itemTransfer.FromTrkNid == trkNid)
                {
                    incoming = false;
                }
                else if (itemTransfer.ToTrkNid == trkNid)
                {
                    incoming = true;
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (itemTransfer.FromWhseNid == whseNid)
                {
                    incoming = false;
                }
                else if (itemTransfer.ToWhseNid == whseNid)
                {
                    incoming = true;
                }
                else
                {
                    return;
                }
            }

            if (incoming)
            {
                // Incoming stock is added only once the transfer has been confirmed.
                if (itemTransfer.ConfirmedByNid == 0)
                {
                    return;
                }

                foreach (ItemTransferLine line in itemTransfer.Lines)
                {
                    if (line.QtyShipped != 0)
                    {
                        depletionsInMobileUploads.Add(line.ItemNid, line.AltPackFamilyNid, line.QtyShipped);
                    }
                }
            }
            else
            {
                // Outgoing stock is subtracted only once the transfer has been verified.
                if (itemTransfer.VerifiedByNid == 0)
                {
                    return;
                }

                foreach (ItemTransferLine line in itemTransfer.Lines)
                {
                    if (line.QtyShipped != 0)
                    {
                        depletionsInMobileUploads.Add(line.ItemNid, line.AltPackFamilyNid, -line.QtyShipped);
                    }
                }
            }
        }

        private void AddOrder(OrderBlob orderBlob)
        {
            if (orderBlob.OrderNumber == orderTicketNumber)
            {
                return;
            }

            if (orderBlob.IsVoided)
            {
                return;
            }

            // Lines whose writeoff reason is a non-sellable return are dropped from both the
            // allocation tracking and the depletion step below.
            var orderLinesWithInventoryImpact =
                orderBlob.Lines.Where(x => !_mobileCache.IsNonSellableReturnReason(x.ItemWriteoffNid)).ToArray();

            // Orders that are presold, delivered, held, or pushed off with a reason ending in
            // "[LOT]" count against the customer's allocations.
            if (orderBlob.IsPresell || orderBlob.IsDelivered || orderBlob.HeldStatus || (!String.IsNullOrEmpty(orderBlob.PushOffReason) && (orderBlob.PushOffReason.EndsWith("[LOT]"))))
            {
                foreach (var line in orderLinesWithInventoryImpact)
                {
                    if (_mobileCache.MobileDownload.HandheldRecord.RequiresAllocationSupport && line.HasInventoryImpact)
                    {
                        var item = _mobileCache.MobileDownload.ItemRecord(line.ItemNid);
                        if (!item.IsEmpty)
                        {
                            var customerAllocationRecords = _allCustomerAllocations[orderBlob.ToCusNid];
                            foreach (var customerAllocationRecord in customerAllocationRecords)
                            {
                                // The shipped date must fall inside the allocation's date range,
                                // with both ends included.
                                if (customerAllocationRecord.ItemNid == line.ItemNid &&
                                    orderBlob.ShippedDate >= customerAllocationRecord.AllocationDate &&
                                    orderBlob.ShippedDate <= customerAllocationRecord.AllocationThruDate)
                                {
                                    if (orderBlob.OrderType == eOrderType.Return ||
                                        orderBlob.OrderType == eOrderType.ReturnByTrucker)
                                    {
                                        // On returns the difference is used. Example: 5 ordered
                                        // and 2 shipped adds -3 to the pending count.
                                        customerAllocationRecord.QtyPending += line.QtyShipped - line.QtyOrdered;
                                    }
                                    else
                                    {
                                        customerAllocationRecord.QtyPending += line.QtyShipped;
                                    }

                                    // Only orders that are not presell add to
                                    // QtyPendingOnDeliveries, which GetUsedAndAvailable subtracts
                                    // from the used-up allocation figure.
                                    if (!orderBlob.IsPresell)
                                    {
                                        if (orderBlob.OrderType == eOrderType.Return ||
                                            orderBlob.OrderType == eOrderType.ReturnByTrucker)
                                        {
                                            customerAllocationRecord.QtyPendingOnDeliveries += line.QtyShipped -
                                                                                           line.QtyOrdered;
                                        }
                                        else
                                        {
                                            customerAllocationRecord.QtyPendingOnDeliveries += line.QtyShipped;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Truck mode takes out stock for orders that are delivered, on a lot or held;
            // warehouse (pick ticket) mode takes it out only for presell orders.
            if (isTruck)
            {
                var isOnALot = !String.IsNullOrEmpty(orderBlob.PushOffReason) && orderBlob.PushOffReason.EndsWith("[LOT]");
                var hasInventoryOnTruck = orderBlob.IsDelivered || isOnALot || orderBlob.HeldStatus;
                if (!hasInventoryOnTruck) // is a presell order that has not been delivered yet
                {
                    return;
                }
            }
            else // pick ticket
            {
                if (!orderBlob.IsPresell)
                {
                    return;
                }
            }

            foreach (OrderBlob.Line line in orderLinesWithInventoryImpact)
            {
                if (line.HasInventoryImpact)
                {
                    // Shipped quantity is subtracted for each line that has an inventory impact.
                    depletionsInMobileUploads.Add(line.ItemNid, line.AltPackFamilyNid, -line.QtyShipped);
                }
            }
        }
    }
}
