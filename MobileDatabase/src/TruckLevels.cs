/*
 * Builds per-item inventory levels for the handheld's truck from a MobileCache. The constructor
 * seeds beginning quantities from the download's truck levels. It then books orders, item
 * transfers, purchases and vend tickets from each prior upload and then the current upload. Every
 * quantity is converted to a CaseQty and booked on the Level of the item's alt pack family.
 * GetLevel creates a family's Level on first use and sets its Actual from the current upload's
 * truck count at that moment. Exp is derived from the booked columns, OS compares Actual against
 * it, and GetLevels filters and sorts the finished levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using sollevik;
using MobileDatabase.Download;
using sollevik.PricingLogic;
using sollevik.VendLib;

namespace MobileDatabase
{
    /// <summary>
    /// Class to get the TruckLevels repo. 
    /// </summary>
    public class TruckLevels
    {
        /// <summary>
        /// Levels keyed by alt pack family nid, so all packs of one family share one row.
        /// </summary>
        private RecNidArray<Level> levels = new RecNidArray<Level>();

        private MobileCache _mobileCache;
        private OrderCalculatorCache _orderCalculatorCache;
        /// <summary>
        /// The handheld's truck; item transfers are booked only when this truck is their source or
        /// destination.
        /// </summary>
        private int trkNid;

        #region Public: Constructor

        /// <summary>
        /// Returns the truck levels repo
        /// </summary>
        /// <param name="mobileCache"></param>
        /// <param name="orderCalculatorCache"></param>
        public TruckLevels(MobileCache mobileCache, OrderCalculatorCache orderCalculatorCache)
            : this(mobileCache, orderCalculatorCache, _ => true)
        {
        }

        /// <summary>
        /// Returns the truck levels repo
        /// </summary>
        /// <param name="mobileCache"></param>
        /// <param name="orderCalculatorCache"></param>
        /// <param name="itemTransferFilter"></param>
        public TruckLevels(MobileCache mobileCache, OrderCalculatorCache orderCalculatorCache,
                           Func<ItemTransfer, bool> itemTransferFilter)
        {
            _mobileCache = mobileCache;
            _orderCalculatorCache = orderCalculatorCache;

            trkNid = mobileCache.MobileDownload.HandheldRecord.TrkNid;

            // The download supplies the beginning quantities, then prior uploads are booked, then
            // the current upload. Each column is summed with +=, so every source adds onto the
            // same family Level.
            AddMobileDownload(mobileCache.MobileDownload);

            foreach (MobileUpload priorMobileUpload in mobileCache.PriorMobileUploads)
            {
                AddMobileUpload(priorMobileUpload, itemTransferFilter);
            }

            AddMobileUpload(mobileCache.MobileUpload, itemTransferFilter);
        }

        private void AddMobileDownload(MobileDownload download)
        {
            // Only items with a nonzero truck level contribute to Beg.
            foreach (ItemRecord ir in download.AllItemRecords.Where(x => (x.TruckLevel != 0)))
            {
                // When the alt pack is not a fraction of the primary pack, only the family's own
                // item (AltPackFamilyNid equal to ItemNid) counts, so the other packs of such a
                // family add nothing to Beg.
                if (!ir.AltPackIsFractionOfPrimaryPack && ir.AltPackFamilyNid != ir.ItemNid)
                    continue;

                if (!_mobileCache.HasInventoryImpact(ir.ItemNid))
                    continue;

                // truck level
                Level level = GetLevel(ir.RecNid);
                level.Beg += GetCaseQty(ir.RecNid, ir.TruckLevel);

                if (!level.AltPackFamilyItems.Contains(ir.RecNid))
                    level.AltPackFamilyItems.Add(ir.RecNid);
            }
        }

        /// <summary>
        /// Books one upload: orders, then item transfers through the caller's filter, then
        /// purchases, and vend tickets only when the vending plugin is installed.
        /// </summary>
        private void AddMobileUpload(MobileUpload upload, Func<ItemTransfer, bool> itemTransferFilter)
        {
            foreach (OrderBlob orderBlob in upload.Orders)
            {
                AddOrder(orderBlob);
            }

            foreach (ItemTransfer itemTransfer in upload.ItemTransfers)
            {
                AddItemTransfer(itemTransfer, itemTransferFilter);
            }

            foreach (Purchase purchase in upload.Purchases)
            {
                AddPurchase(purchase);
            }

            if (_mobileCache.MobileDownload.HandheldRecord.IsVendingPluginInstalled)
            {
                foreach (VendTicket vendTicket in upload.VendTickets)
                {
                    AddVendTicket(vendTicket);
                }
            }
        }

        private void AddVendTicket(VendTicket vendTicket)
        {
            foreach (VendTicketLine vtl in vendTicket.Lines)
            {
                // Only fill lines move stock, and the filled quantity is booked as Used on the
                // filled item's family.
                if (vtl.LineType != eVendTicketLineType.Fill)
                    continue;

                int qtyFilled = ((VendFill)vtl).QtyFilled;
                int itemNid = ((VendFill)vtl).ItemNid;

                if (!_mobileCache.HasInventoryImpact(itemNid))
                    continue;

                Level level = GetLevel(itemNid);
                level.Used += GetCaseQty(itemNid, qtyFilled);

                if (!level.AltPackFamilyItems.Contains(itemNid))
                    level.AltPackFamilyItems.Add(itemNid);
            }
        }

        private void AddPurchase(Purchase purchase)
        {
            if (purchase.IsVoided)
                return;
        }

        private void AddItemTransfer(ItemTransfer itemTransfer, Func<ItemTransfer, bool> itemTransferFilter)
        {
            // The caller's filter runs first; the two-argument constructor passes one that accepts
            // every transfer. Voided, place-to-place and adds tickets are then ignored.
            if (!itemTransferFilter(itemTransfer))
                return;

            if (itemTransfer.IsVoided)
                return;

            if (itemTransfer.TransferTicketType == ItemTransfer.eTransferTicketType.PlaceToPlaceTransfer)
                return;

            if (itemTransfer.TransferTicketType == ItemTransfer.eTransferTicketType.Adds)
                return;

            // Writeoffs count only when they leave this truck, and only lines with a nonzero
            // QtyWriteoff are added to Woff.
            if (itemTransfer.TransferTicketType == ItemTransfer.eTransferTicketType.Writeoffs)
            {
                if (itemTransfer.FromTrkNid != trkNid)
                    return;

                foreach (ItemTransferLine line in itemTransfer.Lines)
                {
                    if ((line.QtyWriteoff == 0) || !_mobileCache.HasInventoryImpact(((TicketLine)line).ItemNid))
                        continue;

                    Level level = GetLevel(((TicketLine)line).ItemNid);
                    level.Woff += GetCaseQty(((TicketLine)line).ItemNid, line.QtyWriteoff);

                    if (!level.AltPackFamilyItems.Contains(((TicketLine)line).ItemNid))
                        level.AltPackFamilyItems.Add(((TicketLine)line).ItemNid);
                }
                return;
            }

            bool isReceipt;

            // The source is checked first, so a ticket whose source and destination are both this
            // truck is treated as a shipment. A ticket that touches neither truck is ignored.
            if (itemTransfer.FromTrkNid == trkNid)
            {
                isReceipt = false;
            }
            else if (itemTransfer.ToTrkNid == trkNid)
            {
                isReceipt = true;
            }
            else
            {
                return;
            }

            if (isReceipt)
            {
                // Since anyone can now do a truck to truck transfer regardles wheather 
                // HHPD.QuantityVerificationWithDriversTransfers is set we will use ConfirmedByNid 
                // to add to the ADD not the VerifiedByNid
                if (itemTransfer.ConfirmedByNid == 0)
                    return;

                // Each nonzero QtyShipped on a confirmed receipt is added to Add.
                foreach (ItemTransferLine line in itemTransfer.Lines)
                {
                    if ((line.QtyShipped == 0) || !_mobileCache.HasInventoryImpact(((TicketLine)line).ItemNid))
                        continue;

                    Level level = GetLevel(((TicketLine)line).ItemNid);
                    level.Add += GetCaseQty(((TicketLine)line).ItemNid, line.QtyShipped);

                    if (!level.AltPackFamilyItems.Contains(((TicketLine)line).ItemNid))
                        level.AltPackFamilyItems.Add(((TicketLine)line).ItemNid);
                }
                return;
            }

            // isShipment
            if (itemTransfer.VerifiedByNid == 0)
                return;

            foreach (ItemTransferLine line in itemTransfer.Lines)
            {
                if (line.QtyShipped == 0)
                    continue;

                if (itemTransfer.TransferTicketType != ItemTransfer.eTransferTicketType.Cuts
                    && itemTransfer.TransferTicketType != ItemTransfer.eTransferTicketType.HotShotTransferOut)
                    continue;

                if (!_mobileCache.HasInventoryImpact(((TicketLine)line).ItemNid))
                    continue;

                Level level = GetLevel(((TicketLine)line).ItemNid);
                level.Cut += GetCaseQty(((TicketLine)line).ItemNid, line.QtyShipped);

                if (!level.AltPackFamilyItems.Contains(((TicketLine)line).ItemNid))
                    level.AltPackFamilyItems.Add(((TicketLine)line).ItemNid);
            }
        }

        private void AddOrder(OrderBlob orderBlob)
        {
            // Presell, vending replenishment, warehouse (nonzero WhseNid) and voided orders never
            // touch truck levels.
            if (orderBlob.IsPresell)
                return;

            if (orderBlob.IsVendingReplenishment)
                return;

            if (orderBlob.WhseNid != 0)
                return;

            if (orderBlob.IsVoided)
                return;

            // Of the remaining orders, one counts only when it is delivered, held, or carries a
            // push-off reason.
            if (!orderBlob.IsDelivered
                && !orderBlob.HeldStatus
                && String.IsNullOrEmpty(orderBlob.PushOffReason)) // for pushoffs
                return;

            foreach (OrderBlob.Line line in orderBlob.Lines)
            {
                AddOrderLine(orderBlob, line);
            }
        }

        private void AddOrderLine(OrderBlob orderBlob, OrderBlob.Line line)
        {
            // Discount-only lines, items without inventory impact and zero quantities are skipped
            // before any Level is created.
            if (OrderLine.IsDiscountOnly(line.UnitPrice, line.UnitDisc))
                return;

            if (!_mobileCache.HasInventoryImpact(line.ItemNid))
                return;

            if (line.QtyShipped == 0)
                return;

            // truck level
            Level level = GetLevel(line.ItemNid);

            // Positive quantities leave the truck. A push-off whose reason ends with "[LOT]" goes
            // to Pushed_LOT, any other push-off goes to Pushed_NOLOT, and everything else goes to
            // Used.
            if (0 < line.QtyShipped)
            {
                if (!String.IsNullOrEmpty(orderBlob.PushOffReason))
                {
                    if (orderBlob.PushOffReason.EndsWith("[LOT]"))
                        level.Pushed_LOT += GetCaseQty(line.ItemNid, line.QtyShipped);
                    else
                        level.Pushed_NOLOT += GetCaseQty(line.ItemNid, line.QtyShipped);
                }
                else
                    level.Used += GetCaseQty(line.ItemNid, line.QtyShipped);
            }
            else if (_mobileCache.IsNonSellableReturnReason(line.ItemWriteoffNid))
                level.NonSellable += GetCaseQty(line.ItemNid, Math.Abs(line.QtyShipped));
            else if (String.IsNullOrEmpty(orderBlob.PushOffReason)) // for pushoffs
                level.Ret += GetCaseQty(line.ItemNid, -line.QtyShipped);
            else
                return;

            // Records which items of the family have booked a quantity, each at most once.
            if (!level.AltPackFamilyItems.Contains(line.ItemNid))
                level.AltPackFamilyItems.Add(line.ItemNid);
        }

        /// <summary>
        /// Return the actuals for an item, taking into account all its alt packs.
        /// </summary>
        /// <param name="altPackFamilyNid"></param>
        /// <returns></returns>
        public CaseQty GetActual(int altPackFamilyNid)
        {
            // Starts from zero and adds every truck count line whose item belongs to the requested
            // family, each converted with its own item's alt pack conversion. With no truck count
            // in the current upload, the result stays zero.
            CaseQty actual = GetCaseQty(altPackFamilyNid, 0);

            if (_mobileCache.MobileUpload.HasTruckCount)
            {
                foreach (TruckCountLine truckCountLine in _mobileCache.MobileUpload.TruckCount.Lines)
                {
                    int itemNid = truckCountLine.ItemNid;
                    int itemAltPackFamilyNid = _mobileCache.MobileDownload.ItemRecord(itemNid).AltPackFamilyNid;

                    if (altPackFamilyNid != itemAltPackFamilyNid)
                        continue;

                    actual += GetCaseQty(itemNid, truckCountLine.QtyCounted);
                }
            }

            return actual;
        }

        /// <summary>
        /// Pairs a raw quantity with the item's alt pack conversion from the order calculator
        /// cache; every booked amount goes through here.
        /// </summary>
        public CaseQty GetCaseQty(int itemNid, int qty)
        {
            AltPackConversion altPackConversion = _orderCalculatorCache.GetAltPackConversion(itemNid);
            return new CaseQty(qty, altPackConversion);
        }

        /// <summary>
        /// Return the level of the alt pack family of the item, creating it when needed.
        /// </summary>
        /// <param name="itemNid"></param>
        /// <returns></returns>
        public Level GetLevel(int itemNid)
        {
            ItemRecord itemRecord = _mobileCache.MobileDownload.ItemRecord(itemNid);
            ItemRecord familyRecord = _mobileCache.MobileDownload.ItemRecord(itemRecord.AltPackFamilyNid);
            Level level;

            // On a family's first use this creates its Level and fills the names, pack name and
            // category from the family's record. Actual is computed once, at creation, from the
            // current truck count.
            if (!levels.TryGetValue(itemRecord.AltPackFamilyNid, out level))
            {
                levels[itemRecord.AltPackFamilyNid] = level = new Level();
                level.ItemNid = itemRecord.AltPackFamilyNid;
                level.ItemPackName = _mobileCache.GetItemPackName(itemRecord.AltPackFamilyNid);
                level.ItemRecKey = familyRecord.RecKey;
                level.ItemRecName = familyRecord.RecName;
                level.Actual = GetActual(itemRecord.AltPackFamilyNid);

                Category category = _mobileCache.MobileDownload.Category(familyRecord.CategoryNid);
                level.ItemCategory = category.RecName;
            }

            return level;
        }

        #endregion Public: Constructor

        #region Public: Level

        public class Level : IRecNid
        {
            /// <summary>
            /// Distinct item nids of the family that have booked a quantity on this Level; every
            /// adder checks Contains first.
            /// </summary>
            public List<int> AltPackFamilyItems = new List<int>();

            public Level()
            {
            }

            public int ItemNid { get; set; }
            public string ItemPackName { get; set; }
            public string ItemRecKey { get; set; }
            public string ItemRecName { get; set; }
            public CaseQty Actual { get; set; }
            public CaseQty Beg { get; set; }
            public CaseQty Add { get; set; }
            public CaseQty Cut { get; set; }
            public CaseQty Woff { get; set; }
            public CaseQty Used { get; set; }
            public CaseQty Ret { get; set; }
            public CaseQty NonSellable { get; set; }
            public CaseQty Pushed_LOT { get; set; }
            public CaseQty Pushed_NOLOT { get; set; }

            /// <summary>
            /// Expected on-truck quantity: Beg + Add + Ret + NonSellable, minus Cut, Woff, Used and
            /// Pushed_LOT; Pushed_NOLOT is not part of it. For example, Beg 10, Add 2, Used 5, Ret
            /// 1 and the rest zero give Exp 8.
            /// </summary>
            public CaseQty Exp
            {
                get
                {
                    return (Beg + Add - Cut - Woff - Used - Pushed_LOT + Ret + NonSellable);
                }
            }

            /// <summary>
            /// Counted minus expected: with Exp 8 and a count of 7, OS is -1.
            /// </summary>
            public CaseQty OS
            {
                get
                {
                    return (Actual - Exp);
                }
            }

            /// <summary>
            /// Returns the family nid, the same key under which the Level is stored.
            /// </summary>
            public int RecNid
            {
                get
                {
                    return ItemNid;
                }
            }

            public string ItemCategory { get; set; }

        }

        /// <summary>
        /// Return an array of all the Levels in this repo.
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public Level[] GetLevels(eFilter filter, eSort sort)
        {
            // Filters first and then sorts, returning a new array on each call; the stored levels
            // are not changed.
            List<Level> allLevelsList = new List<Level>();

            foreach (Level level in levels.Values)
            {
                switch (filter)
                {
                    case eFilter.AllWithExpectedLevels:
                        if (level.Exp != new CaseQty(0))
                            allLevelsList.Add(level);
                        break;

                    case eFilter.AllWithOS:
                        if (level.OS != new CaseQty(0))
                            allLevelsList.Add(level);
                        break;

                    case eFilter.AllWithExpectedLevelsOrLOT:
                        if ((level.Exp != new CaseQty(0)) || (level.Pushed_LOT != new CaseQty(0)))
                            allLevelsList.Add(level);
                        break;


                    case eFilter.AllWithLevels:
                    // Every filter without its own case lands here; a level is kept when Actual or
                    // any booked column is nonzero.
                    default:
                        if (
                            (level.Actual != new CaseQty(0))
                            ||
                             (level.Beg != new CaseQty(0))
                                || (level.Add != new CaseQty(0))
                                    || (level.Cut != new CaseQty(0))
                                        || (level.Woff != new CaseQty(0))
                                            || (level.Used != new CaseQty(0))
                                                || (level.Ret != new CaseQty(0))
                                                || (level.NonSellable != new CaseQty(0))
                                                   || (level.Pushed_LOT != new CaseQty(0))
                                                      || (level.Pushed_NOLOT != new CaseQty(0))

                            )
                            allLevelsList.Add(level);
                        break;
                }
            }

            // Sorts without a case here leave the levels in their filtered order.
            switch (sort)
            {
                case eSort.Category:
                    allLevelsList.Sort(
                            (x, y) =>
                            {
                                // Levels in the same category are ordered by item name.
                                return (x.ItemCategory != y.ItemCategory
                                        ? x.ItemCategory.CompareTo(y.ItemCategory)
                                        : x.ItemRecName.CompareTo(y.ItemRecName));
                            }
                        );
                    break;

                case eSort.Expected:
                    allLevelsList.Sort(
                            delegate(Level x, Level y)
                            {
                                // Equal Exp values fall back to item name; otherwise
                                // CaseQty.CompareTo decides the order.
                                if (x.Exp == y.Exp)
                                    return x.ItemRecName.CompareTo(y.ItemRecName);

                                return x.Exp.CompareTo(y.Exp);
                            }
                        );
                    break;

                case eSort.ItemRecName:
                    allLevelsList.Sort(
                            (x, y) =>
                            {
                                return x.ItemRecName.CompareTo(y.ItemRecName);
                            }
                        );
                    break;

                case eSort.PackName:
                    allLevelsList.Sort(
                            (x, y) =>
                            {
                                // Levels with the same pack name are ordered by item name.
                                return (x.ItemPackName != y.ItemPackName
                                        ? x.ItemPackName.CompareTo(y.ItemPackName)
                                        : x.ItemRecName.CompareTo(y.ItemRecName));
                            }
                        );
                    break;
            }

            return allLevelsList.ToArray();
        }

        public enum eFilter
        {
            /// <summary>
            /// nothing will exist so query will be empty
            /// </summary>
            None,

            /// <summary>
            /// any level will pass
            /// </summary>
            AllWithLevels,

            /// <summary>
            /// if Exp=0x0x0 then i want to filter it out
            /// </summary>
            AllWithExpectedLevels,

            /// <summary>
            /// all non zero OS
            /// </summary>
            AllWithOS,

            /// <summary>
            /// all items with Exp &lt;&gt; 0x0x0 or Pushed_LOT &lt;&gt; 0x0x0
            /// </summary>
            AllWithExpectedLevelsOrLOT,

            /// <summary>
            /// The report entries' filters; GetLevels has no case for them, so they pass like AllWithLevels
            /// </summary>
            BelowStockUpLevel,
            AboveStockUpLevel,
            Default,
            Transferred,
            Returned,
            Overage,
            NotReturned
        }

        public enum eSort
        {
            /// <summary>
            /// Do not sortt the lists
            /// </summary>
            None,

            /// <summary>
            /// Sort by item rec name
            /// </summary>
            ItemRecName,

            /// <summary>
            /// Sort by Category
            /// </summary>
            Category,

            /// <summary>
            /// sort by Expected (descending)
            /// </summary>
            Expected,

            /// <summary>
            /// Sort by item pack and than rec name
            /// </summary>
            PackName,

            /// <summary>
            /// The report entries' sorts; GetLevels has no case for them, so they leave the list unsorted
            /// </summary>
            Status,
            ItemCode,
            ItemNid,
            ItemNumber
        }

        #endregion Public: Level
    }
}
