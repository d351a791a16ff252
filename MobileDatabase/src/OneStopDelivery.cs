/*
 * Builds a per-pallet, per-item tally of expected and counted quantities from a stop's orders and
 * their pallet lines. From that tally, Results derives mis-picks, pallet removals, pallet
 * additions, order cuts and correct pallet lines, and formats them as text. The constructor alone
 * fills the shared instance state (OrderInsertionSequences and PalletInfos). It must call
 * AddQtyExpected for a pallet line before marking that line verified, because the index lookups
 * create missing pallets and items on demand. The static helpers serve the rest of the delivery
 * workflow: parsing a driver preorder string, totalling charges and applies, saving orders and
 * finalizing payments, recording start-of-day checkout signatures and discrepancy transfers,
 * splitting a case quantity into alt-pack counts, and picking orders for sales and returns under
 * partition rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{
    public class OneStopDelivery
    {
        /// <summary>
        /// Maps each order number to a 1-based sequence in the order AddQtyExpected first saw it.
        /// Results sorts order groups by this value descending, so the most recently added order is
        /// listed and cut first. For example, if orders 500 and 420 arrive in that order, 500 gets
        /// 1 and 420 gets 2, and a shortfall is taken from 420 before 500.
        /// </summary>
        readonly Dictionary<int, int> OrderInsertionSequences = new Dictionary<int, int>();
        /// <summary>
        /// Pallets in first-seen order. The indices that GetIndexOfPalletID returns are positions
        /// in this list and stay valid because entries are only ever appended.
        /// </summary>
        readonly List<PalletInfo> PalletInfos = new List<PalletInfo>();

        /// <summary>
        /// Registers every pallet line that matches an order line's item as expected quantity at
        /// that line's unit price. It then marks adjusted and verified lines. An adjustment sets
        /// available to the pallet quantity plus the adjustment, and a verified line sets it to the
        /// pallet quantity. Verified lines are processed after adjustments for the same key, so
        /// when both exist the verified line's value is the one kept. Example: pallet qty 10 with
        /// an adjustment of -2 gives 8, and a matching verified line then resets it to 10.
        /// </summary>
        private OneStopDelivery(ICollection<sollevik.PricingLogic.Order> orders, ILookup<int, Download.PalletLineInfoRecord> palletLineInfoByOrderNumber)
        {
            // These lookups span all orders and are keyed by anonymous types, which compare by
            // value, so a key built from a pallet line matches keys built from adjustments and
            // verified lines with the same three values.
            var deliveryAdjustmentsByOrderNumberPalletIDItemNid =
                orders.SelectMany(x => x.HandheldDeliveryAdjustments).ToLookup(x => new { x.OrderNumber, x.PalletID, x.ItemNid });

            var verifiedPalletLinesByOrderNumberPalletIDItemNid =
                orders.SelectMany(x => x.VerifiedPalletLines).ToLookup(x => new { x.OrderNumber, x.PalletID, x.ItemNid });

            foreach (var order in orders)
            {
                // Restricts the pallet lines to this order and groups them by item. An order
                // number with no pallet lines yields an empty group, so that order adds nothing.
                var _palletLineInfoByOrderNumberItemNid = palletLineInfoByOrderNumber[order.OrderNumber].ToLookup(x => x.ItemNid);
                foreach (var orderLine in order.OrderLines)
                {
                    foreach (var palletLine in _palletLineInfoByOrderNumberItemNid[orderLine.ItemNid])
                    {
                        // Expected quantity is recorded first, so the pallet and item already
                        // exist when the lookups below run and are found rather than created.
                        AddQtyExpected(palletLine.PalletID, palletLine.OrderNumber, palletLine.ItemNid, palletLine.Qty, orderLine.UnitPrice);
                        var key = new { palletLine.OrderNumber, palletLine.PalletID, palletLine.ItemNid };

                        foreach (var adjustment in deliveryAdjustmentsByOrderNumberPalletIDItemNid[key])
                        {
                            // The adjustment's PalletID equals the pallet line's because both are
                            // part of the lookup key, so this resolves to the pallet just
                            // populated.
                            var _index = GetIndexOfPalletID(adjustment.PalletID);
                            var _index2 = GetIndexOfItemNid(_index, palletLine.ItemNid);
                            SetIsVerified(_index, _index2, true);
                            // Available is the picked quantity corrected by the adjustment; for
                            // example 12 + (-3) = 9. A negative result is stored as-is.
                            SetQtyAvailable(_index, _index2, palletLine.Qty + adjustment.QtyAdjusted);
                        }

                        foreach (var verifiedPalletLine in verifiedPalletLinesByOrderNumberPalletIDItemNid[key])
                        {
                            var _index = GetIndexOfPalletID(verifiedPalletLine.PalletID);
                            var _index2 = GetIndexOfItemNid(_index, palletLine.ItemNid);
                            SetIsVerified(_index, _index2, true);
                            // A verified line with no correction means the pallet quantity counts
                            // as correct.
                            SetQtyAvailable(_index, _index2, palletLine.Qty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Materializes the orders once, because the constructor enumerates them three times.
        /// </summary>
        internal static OneStopDelivery BuildFromOrders(IEnumerable<sollevik.PricingLogic.Order> orders, ILookup<int, Download.PalletLineInfoRecord> palletLineInfoByOrderNumber)
        {
            return new OneStopDelivery(orders.ToArray(), palletLineInfoByOrderNumber);
        }

        /// <summary>
        /// Records expected quantity for one order's item on a pallet. It assigns the order a
        /// sequence number on first sight and creates the pallet and item if needed. Repeated calls
        /// for the same order and price accumulate.
        /// </summary>
        public void AddQtyExpected(string PalletID, int OrderNumber, int ItemNid, int QtyExpected, decimal price)
        {
            if (!OrderInsertionSequences.ContainsKey(OrderNumber))
            {
                // Count + 1 yields 1, 2, 3… in first-seen order. An order's number is never
                // reassigned once set.
                OrderInsertionSequences[OrderNumber] = OrderInsertionSequences.Count + 1;
            }

            var _palletInfo = PalletInfos[GetIndexOfPalletID(PalletID)];
            _palletInfo.AddQtyExpected(OrderNumber, ItemNid, QtyExpected, price);
        }

        /// <summary>
        /// True while any pallet still has an item that is not marked verified, whatever its
        /// quantities.
        /// </summary>
        public bool HasUnprocessedItems { get { return PalletInfos.Any(x => x.GetNumberOfUnprocessedItems() > 0); } }

        public int GetNumberOfPallets()
        {
            return PalletInfos.Count;
        }

        public string GetPalletID(int i)
        {
            var _palletInfo = PalletInfos[i];
            return _palletInfo.PalletID;
        }

        /// <summary>
        /// Pallet IDs match case-insensitively, and the casing first seen is the one stored. On a
        /// miss it appends a new empty pallet and returns that index, so it always succeeds and
        /// cannot be used to test for existence.
        /// </summary>
        public int GetIndexOfPalletID(string PalletID)
        {
            for (int i = 0; i < PalletInfos.Count; i++)
            {
                if (PalletInfos[i].PalletID.Equals(PalletID, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            var _palletInfo = new PalletInfo(PalletID);
            PalletInfos.Add(_palletInfo);
            return PalletInfos.Count - 1;
        }
        
        /// <summary>
        /// Returns the pallet's own list typed as IEnumerable, so a caller sees later changes to
        /// that pallet.
        /// </summary>
        public IEnumerable<PalletInfo.ItemInfo> GetItemInfos(int i)
        {
            var _palletInfo = PalletInfos[i];
            return _palletInfo.GetItemInfos();
        }

        /// <summary>
        /// A pallet counts when none of its items is unverified, so a pallet with no items also
        /// counts.
        /// </summary>
        public int GetNumberOfFullyProcessedPallets()
        {
            return PalletInfos.Count(x => x.GetIsPalletFullyProcessed());
        }
        
        public string GetPalletStatus(int i)
        {
            var _palletInfo = PalletInfos[i];
            return _palletInfo.Status;
        }

        /// <summary>
        /// Builds every result array immediately, so the returned object reflects the state at the
        /// time of this call.
        /// </summary>
        public Results GetResults()
        {
            return new Results(this);
        }

        /// <summary>
        /// i indexes PalletInfos and j indexes that pallet's items. Values outside either list make
        /// the List indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public void SetIsVerified(int i, int j, bool IsVerified)
        {
            var _palletInfo = PalletInfos[i];
            _palletInfo.SetIsVerified(j, IsVerified);
        }

        /// <summary>
        /// Null means the item was never counted. MisPick and PalletRemoval skip such items,
        /// correct pallet lines never include them, and OrderCut treats them as zero available.
        /// </summary>
        public void SetQtyAvailable(int i, int j, int? QtyAvailable)
        {
            var _palletInfo = PalletInfos[i];
            _palletInfo.SetQtyAvailable(j, QtyAvailable);
        }

        /// <summary>
        /// Creates the item on the pallet when it is absent, as PalletInfo.GetIndexOfItemNid does.
        /// </summary>
        public int GetIndexOfItemNid(int i, int ItemNid)
        {
            var _palletInfo = PalletInfos[i];
            return _palletInfo.GetIndexOfItemNid(ItemNid);
        }

        /// <summary>
        /// Keeps items both in a list, whose positions are the j indices used by the setters, and
        /// in a dictionary used by AddQtyExpected for direct lookup.
        /// </summary>
        public class PalletInfo
        {
            readonly List<ItemInfo> ItemInfos = new List<ItemInfo>();
            readonly Dictionary<int, ItemInfo> ItemInfosByItemNid = new Dictionary<int, ItemInfo>();

            public string PalletID { get; private set; }
            
            internal PalletInfo(string PalletID)
            {
                this.PalletID = PalletID;
            }

            internal IEnumerable<ItemInfo> GetItemInfos()
            {
                return ItemInfos;
            }
            
            /// <summary>
            /// Finds or creates the item through the dictionary, adds a new item to both
            /// collections, then accumulates the quantity on it.
            /// </summary>
            internal void AddQtyExpected(int OrderNumber, int ItemNid, int QtyExpected, decimal price)
            {
                ItemInfo _itemInfo;
                if (!ItemInfosByItemNid.TryGetValue(ItemNid, out _itemInfo))
                {
                    _itemInfo = new ItemInfo(ItemNid, this);
                    ItemInfos.Add(_itemInfo);
                    ItemInfosByItemNid[ItemNid] = _itemInfo;
                }

                _itemInfo.AddQtyExpected(OrderNumber, QtyExpected, price);
            }
            
            internal bool GetIsPalletFullyProcessed()
            {
                return GetNumberOfUnprocessedItems() == 0;
            }

            /// <summary>
            /// Counts items whose IsVerified flag is false. Quantities play no part.
            /// </summary>
            internal int GetNumberOfUnprocessedItems()
            {
                var listQuery = from ItemInfo in ItemInfos
                                where !ItemInfo.IsVerified
                                select ItemInfo;

                int count = listQuery.Count();
                return count;
            }

            internal int GetNumberOfItems()
            {
                return ItemInfos.Count;
            }

            /// <summary>
            /// Example: 5 items with 2 unverified reads "2 items to do"; with all verified it reads
            /// "5 items".
            /// </summary>
            internal string Status {
                get
                {
                    int unprocessedItemCount = GetNumberOfUnprocessedItems();
                    int totalItemCount = GetNumberOfItems();

                    if (unprocessedItemCount > 0)
                    {
                        return unprocessedItemCount + " items to do";
                    }
                    else
                    {
                        return totalItemCount + " items";
                    }
                }
            }

            internal void SetQtyAvailable(int i, int? QtyAvailable)
            {
                ItemInfos[i].QtyAvailable = QtyAvailable;
            }

            internal void SetIsVerified(int i, bool IsVerified)
            {
                ItemInfos[i].IsVerified = IsVerified;
            }

            /// <summary>
            /// Linear scan by ItemNid. On a miss it appends a new item carrying a zero-quantity
            /// entry under the order number of the first visible entry on the pallet's first item.
            /// That requires the first item to have at least one nonzero entry, otherwise First
            /// throws InvalidOperationException.
            /// </summary>
            internal int GetIndexOfItemNid(int ItemNid)
            {
                for (int i = 0; i < ItemInfos.Count; i++)
                {
                    PalletInfo.ItemInfo _itemInfo = ItemInfos[i];
                    if (_itemInfo.ItemNid == ItemNid)
                    {
                        return i;
                    }
                }

                var _itemInfoN = new ItemInfo(ItemNid, this);
                // The added entry has quantity 0 and price 0, so QtyExpected stays 0 and
                // GetOrderQtys hides the entry. The item still takes part in MisPick and
                // PalletRemoval once a QtyAvailable is set.
                _itemInfoN.AddQtyExpected(ItemInfos.First().GetOrderQtys().First().OrderNumber, 0, 0);
                ItemInfos.Add(_itemInfoN);
                return ItemInfos.Count - 1;
            }

            /// <summary>
            /// One item on one pallet. QtyExpected is the total across all orders, and OrderQtys
            /// breaks it down by order and price.
            /// </summary>
            public class ItemInfo
            {
                readonly List<OrderQty> OrderQtys = new List<OrderQty>();

                /// <summary>
                /// The running sum of every quantity passed to AddQtyExpected. MisPick,
                /// PalletRemoval, OrderCut and correct pallet lines compare QtyAvailable against
                /// this sum.
                /// </summary>
                public int QtyExpected { get; set; }
                public int? QtyAvailable { get; set; }
                public bool IsVerified { get; set; }
                public readonly int ItemNid;
                public readonly PalletInfo Pallet;

                public ItemInfo(int itemNid, PalletInfo pallet)
                {
                    ItemNid = itemNid;
                    Pallet = pallet;
                }

                /// <summary>
                /// Entries whose quantity is zero are filtered out, which hides the placeholder
                /// added by GetIndexOfItemNid.
                /// </summary>
                public IEnumerable<OrderQty> GetOrderQtys()
                {
                    return OrderQtys.Where(x => x.QtyExpected != 0);
                }

                /// <summary>
                /// Merges into an existing entry only when both order number and price match.
                /// Example: order 7 with 4 at 1.50, then 2 at 1.50, then 3 at 1.25 gives entries
                /// (7, 1.50, 6) and (7, 1.25, 3) and QtyExpected 9. Results group by order number,
                /// so they see order 7 as 9.
                /// </summary>
                public void AddQtyExpected(int orderNumber, int qtyExpected, decimal price)
                {
                    QtyExpected += qtyExpected;
                    var _orderQty = OrderQtys.FirstOrDefault(x => x.OrderNumber == orderNumber && x.Price == price);
                    if (_orderQty != null)
                    {
                        _orderQty.QtyExpected += qtyExpected;
                    }
                    else
                    {
                        OrderQtys.Add(new OrderQty()
                        {
                            OrderNumber = orderNumber,
                            QtyExpected = qtyExpected,
                            Price = price
                        });
                    }
                }

                public class OrderQty
                {
                    public decimal Price { get; set; }
                    public int OrderNumber { get; set; }
                    public int QtyExpected { get; set; }
                }
            }
        }

        /// <summary>
        /// All arrays are computed in the constructor. The order matters because Additions is
        /// derived from the already built MisPicks and Removals.
        /// </summary>
        public class Results
        {
            public readonly MisPick[] MisPicks;
            public readonly PalletRemoval[] Removals;
            public readonly PalletAddition[] Additions;
            public readonly OrderCut[] Cuts;
            public readonly sollevik.PricingLogic.VerifiedPalletLine[] CorrectPalletLines;

            public Results(OneStopDelivery context)
            {
                MisPicks = MisPick.GetAllMisPicks(context).ToArray();
                Removals = PalletRemoval.GetAllPalletRemovals(context).ToArray();
                Additions = PalletAddition.Calculate(MisPicks, Removals).ToArray();
                Cuts = OrderCut.GetAllOrderCuts(context).ToArray();
                CorrectPalletLines = GetAllCorrectPalletLines(context).ToArray();
            }

            /// <summary>
            /// Emits a line only for items whose counted quantity equals the expected total, one
            /// line per distinct order on that item, latest order first. Example: expected 10
            /// across orders 100 and 200 with 10 counted yields lines for 200 and then 100. A null
            /// count never equals, so it yields nothing.
            /// </summary>
            static IEnumerable<sollevik.PricingLogic.VerifiedPalletLine> GetAllCorrectPalletLines(OneStopDelivery context)
            {
                foreach (var pallet in context.PalletInfos)
                {
                    foreach (var item in pallet.GetItemInfos())
                    {
                        if (item.QtyAvailable != item.QtyExpected)
                            continue;

                        // The sequence indexer throws KeyNotFoundException for an order number
                        // that never went through OneStopDelivery.AddQtyExpected. Grouping merges
                        // an order's different price entries into one line.
                        var _ordersByInsertion = item.GetOrderQtys()
                            .GroupBy(x => x.OrderNumber)
                            .OrderByDescending(x => context.OrderInsertionSequences[x.Key]);

                        foreach (var orderGroup in _ordersByInsertion)
                        {
                            yield return new sollevik.PricingLogic.VerifiedPalletLine(orderGroup.Key, pallet.PalletID, item.ItemNid);
                        }
                    }
                }
            }

            /// <summary>
            /// Sections are joined with CRLF. An empty result set produces the single "No
            /// MisPicks…" line.
            /// </summary>
            public string GetDescription(sollevik.PricingLogic.IDatabaseCache databaseCache)
            {
                return string.Join("\r\n", BuildDescriptionLines(databaseCache).ToArray());
            }

            /// <summary>
            /// Sections always appear in the order MisPicks, Cuts, Removals, Additions. Each
            /// section is skipped when empty and otherwise ends with a blank line.
            /// </summary>
            IEnumerable<string> BuildDescriptionLines(sollevik.PricingLogic.IDatabaseCache databaseCache)
            {
                if (!MisPicks.Any() && !Cuts.Any() && !Removals.Any() && !Additions.Any())
                {
                    yield return "No MisPicks, Cuts, Removals or Additions";
                    yield break;
                }

                if (MisPicks.Any())
                {
                    yield return "MisPicks:";
                    foreach (var line in MisPicks.Select(x => x.Describe(databaseCache)))
                        yield return line;
                    yield return "";
                }

                if (Cuts.Any())
                {
                    yield return "Cuts:";
                    foreach (var line in Cuts.Select(x => x.Describe(databaseCache)))
                        yield return line;
                    yield return "";
                }

                if (Removals.Any())
                {
                    yield return "Removals:";
                    foreach (var line in Removals.Select(x => x.Describe(databaseCache)))
                        yield return line;
                    yield return "";
                }

                if (Additions.Any())
                {
                    yield return "Additions:";
                    foreach (var line in Additions.Select(x => x.Describe(databaseCache)))
                        yield return line;
                    yield return "";
                }
            }

            /// <summary>
            /// {0} in the format receives "RecName  (PackName)" and {1} the quantity. An item the
            /// cache does not know gives an error text naming the ItemNid instead of an exception,
            /// so one bad line does not stop the whole description.
            /// </summary>
            static string FormatItemQty(sollevik.PricingLogic.IDatabaseCache databaseCache, int itemNid, int qty, string format)
            {
                var _itemInfo = databaseCache.GetItemInfo(itemNid);
                if (_itemInfo == null)
                {
                    return "ERROR!!!  Encountered unknown ItemNid!!!  -- " + itemNid;
                }

                string _itemDescription = _itemInfo.RecName + "  (" + _itemInfo.PackName + ")";
                return string.Format(format, _itemDescription, qty);
            }

            /// <summary>
            /// Stock to put onto a short pallet, drawn from surplus found on other pallets for the
            /// same item.
            /// </summary>
            public struct PalletAddition
            {
                public readonly string PalletID;
                public readonly int ItemNid;
                public readonly int QtyToAdd;

                private PalletAddition(string PalletID, int ItemNid, int QtyToAdd)
                {
                    this.PalletID = PalletID;
                    this.ItemNid = ItemNid;
                    this.QtyToAdd = QtyToAdd;
                }

                /// <summary>
                /// Pools surplus per item across all removals, then hands it to under-picked
                /// pallets in MisPicks order until the pool runs out. Example: item 9 has 5
                /// surplus, pallet B is short 3 and pallet C short 4, so B gets 3, the pool drops
                /// to 2, and C gets 2. A shortage with no matching surplus produces no addition.
                /// </summary>
                internal static IEnumerable<PalletAddition> Calculate(IEnumerable<MisPick> MisPicks, IEnumerable<PalletRemoval> Removals)
                {
                    var ItemRemovals = Removals
                        .ToLookup(x => x.ItemNid)
                        .Select(x => new { ItemNid = x.Key, QtyRemoved = x.Sum(y => y.QtyToRemove) })
                        .ToDictionary(x => x.ItemNid, x => x.QtyRemoved);

                    // A negative QtyMisPicked means fewer were counted than expected, and its
                    // negation is the amount needed.
                    foreach (var x in MisPicks.Where(y => y.QtyMisPicked < 0))
                    {
                        int QtyNeededForThisPallet = -x.QtyMisPicked;
                        int QtyRemovedFromOtherPallets;
                        // A pool already drained to zero is skipped, so no zero-quantity additions
                        // are produced.
                        if (ItemRemovals.TryGetValue(x.ItemNid, out QtyRemovedFromOtherPallets) && QtyRemovedFromOtherPallets != 0)
                        {
                            int QtyToAddToThisPallet = Math.Min(QtyNeededForThisPallet, QtyRemovedFromOtherPallets);
                            ItemRemovals[x.ItemNid] -= QtyToAddToThisPallet;
                            yield return new PalletAddition(x.PalletID, x.ItemNid, QtyToAddToThisPallet);
                        }
                    }
                }

                internal string Describe(sollevik.PricingLogic.IDatabaseCache databaseCache)
                {
                    return FormatItemQty(databaseCache, ItemNid, QtyToAdd, "{0} Qty to Add:{1} PalletID " + PalletID);
                }
            }

            /// <summary>
            /// Surplus on a pallet: available minus expected when available is greater. For example
            /// 12 counted against 10 expected means remove 2.
            /// </summary>
            public struct PalletRemoval
            {
                public readonly string PalletID;
                public readonly int ItemNid;
                public readonly int QtyToRemove;

                private PalletRemoval(string PalletID, int ItemNid, int QtyToRemove)
                {
                    this.PalletID = PalletID;
                    this.ItemNid = ItemNid;
                    this.QtyToRemove = QtyToRemove;
                }

                internal static IEnumerable<PalletRemoval> GetAllPalletRemovals(OneStopDelivery context)
                {
                    return context.PalletInfos.SelectMany(x => GetPalletRemovals(x));
                }

                static IEnumerable<PalletRemoval> GetPalletRemovals(PalletInfo pallet)
                {
                    return pallet.GetItemInfos()
                        .Where(x => x.QtyAvailable.HasValue && x.QtyAvailable > x.QtyExpected)
                        .Select(x => new PalletRemoval(pallet.PalletID, x.ItemNid, x.QtyAvailable.Value - x.QtyExpected));
                }

                internal string Describe(sollevik.PricingLogic.IDatabaseCache databaseCache)
                {
                    return FormatItemQty(databaseCache, ItemNid, QtyToRemove, "{0} Qty to Remove:{1} PalletID " + PalletID);
                }
            }

            /// <summary>
            /// Any counted item whose quantity differs from expected. QtyMisPicked is available
            /// minus expected, so over-picks are positive and under-picks negative.
            /// </summary>
            public struct MisPick
            {
                public readonly string PalletID;
                public readonly int ItemNid;
                public readonly int QtyMisPicked;
                /// <summary>
                /// Taken from the item's visible entries without de-duplication, so an order with
                /// two prices appears twice.
                /// </summary>
                public readonly int[] OrderNumbers;

                private MisPick(string PalletID, int ItemNid, int QtyMisPicked, IEnumerable<int> OrderNumbers)
                {
                    this.PalletID = PalletID;
                    this.ItemNid = ItemNid;
                    this.QtyMisPicked = QtyMisPicked;
                    this.OrderNumbers = OrderNumbers.ToArray();
                }

                internal static IEnumerable<MisPick> GetAllMisPicks(OneStopDelivery context)
                {
                    return context.PalletInfos.SelectMany(x => GetMisPicks(x));
                }

                static IEnumerable<MisPick> GetMisPicks(PalletInfo pallet)
                {
                    return pallet.GetItemInfos()
                        .Where(x => x.QtyAvailable.HasValue && x.QtyAvailable != x.QtyExpected)
                        .Select(x => new MisPick(pallet.PalletID, x.ItemNid, x.QtyAvailable.Value - x.QtyExpected, x.GetOrderQtys().Select(y => y.OrderNumber)));
                }

                internal string Describe(sollevik.PricingLogic.IDatabaseCache databaseCache)
                {
                    // The wording carries the direction, and the quantity is shown as an absolute
                    // value.
                    string _format = QtyMisPicked < 0 ? "{0} Qty under-picked:{1} PalletID " : "{0} Qty over-picked:{1} PalletID ";
                    return FormatItemQty(databaseCache, ItemNid, Math.Abs(QtyMisPicked), _format + PalletID);
                }
            }

            /// <summary>
            /// One order's share of an item shortfall on a pallet.
            /// </summary>
            public struct OrderCut
            {
                public readonly string PalletID;
                public readonly int OrderNumber;
                public readonly int ItemNid;
                public readonly int OriginalQty;
                public readonly int NewQty;

                public int QtyToCut { get { return OriginalQty - NewQty; } }

                private OrderCut(string PalletID, int OrderNumber, int ItemNid, int OriginalQty, int NewQty)
                {
                    this.PalletID = PalletID;
                    this.OrderNumber = OrderNumber;
                    this.ItemNid = ItemNid;
                    this.OriginalQty = OriginalQty;
                    this.NewQty = NewQty;
                }

                /// <summary>
                /// For each item counted short, or not counted at all, the shortfall is taken from
                /// orders newest-first, each up to its full quantity. Example: order 100 (sequence
                /// 1) expects 6 and order 200 (sequence 2) expects 4, and 3 are available, so the
                /// shortfall is 7. Order 200 is cut 4 to 0, then order 100 is cut 3 to 3.
                /// </summary>
                internal static IEnumerable<OrderCut> GetAllOrderCuts(OneStopDelivery context)
                {
                    foreach (var pallet in context.PalletInfos)
                    {
                        foreach (var item in pallet.GetItemInfos())
                        {
                            // A lifted >= against a null count is false, so uncounted items are
                            // not skipped and the next line treats them as 0 available.
                            if (item.QtyAvailable >= item.QtyExpected)
                                continue;

                            int _qtyLeftToCut = item.QtyExpected - (item.QtyAvailable ?? 0);

                            var _ordersByInsertion = item.GetOrderQtys()
                                .GroupBy(x => x.OrderNumber)
                                .OrderByDescending(x => context.OrderInsertionSequences[x.Key]);

                            foreach (var orderGroup in _ordersByInsertion)
                            {
                                int _orderNumber = orderGroup.Key;
                                int _orderQty = orderGroup.Sum(y => y.QtyExpected);
                                int _qtyCutFromThisOrder = Math.Min(_qtyLeftToCut, _orderQty);
                                // Every cut line carries this order's own original and new
                                // quantities. QtyToCut is therefore this order's share of the
                                // shortfall.
                                int _newQty = _orderQty - _qtyCutFromThisOrder;

                                // Cut lines are emitted only for a positive share.
                                if (_qtyCutFromThisOrder > 0)
                                {
                                    yield return new OrderCut(pallet.PalletID, _orderNumber, item.ItemNid, _orderQty, _newQty);
                                }

                                // Once the shortfall is covered, the loop stops and the older
                                // orders keep their full quantities.
                                _qtyLeftToCut -= _qtyCutFromThisOrder;
                                if (_qtyLeftToCut == 0)
                                    break;
                            }
                        }
                    }
                }

                internal string Describe(sollevik.PricingLogic.IDatabaseCache databaseCache)
                {
                    return FormatItemQty(databaseCache, ItemNid, QtyToCut, "{0} Qty Cut:{1} Order # " + OrderNumber);
                }
            }
        }

        /// <summary>
        /// The order a return line should go on, whether it was newly created, and its index in the
        /// stop's order list.
        /// </summary>
        public struct GetOrderForReturnItemResult
        {
            public readonly bool OrderCreated;
            public readonly sollevik.PricingLogic.Order ReturnOrder;
            public readonly int OrderIndex;

            internal GetOrderForReturnItemResult(bool orderCreated, sollevik.PricingLogic.Order returnOrder, int orderIndex)
            {
                OrderCreated = orderCreated;
                ReturnOrder = returnOrder;
                OrderIndex = orderIndex;
            }
        }

        /// <summary>
        /// Parses the preorder string from left to right. Digits accumulate into a number. Each 'q'
        /// stores that number as the next weekday quantity, Sunday through Saturday. Each 'i'
        /// resolves the number through ItemRecord and adds a transfer line with the quantity for
        /// the requested date's weekday. Example: "1q2q3q4q5q6q7q42i" with a Tuesday date adds the
        /// item looked up for 42 with quantity 3. Day values are not cleared between items, so an
        /// item given fewer than seven 'q' values keeps the later days from the item before it.
        /// </summary>
        public static void LoadDriverPreorder(MobileCache mobileCache, sollevik.PricingLogic.ItemTransfer currentTransfer, DateTime requestedPreOrderedDate)
        {
            string preorder = mobileCache.DriverPreorder;
            if (string.IsNullOrEmpty(preorder))
                return;

            int sundayQty = 0;
            int mondayQty = 0;
            int tuesdayQty = 0;
            int wednesdayQty = 0;
            int thursdayQty = 0;
            int fridayQty = 0;
            int saturdayQty = 0;

            int transferItemQty = 0;
            DateTime requestedOrderedDay = requestedPreOrderedDate;

            int accumulatedValue = 0;
            // Any character other than a digit, 'i' or 'q' just discards the number collected so
            // far.
            for (int i = 0; i < preorder.Length; i++)
            {
                char c = preorder[i];
                if (c >= '0' && c <= '9')
                {
                    accumulatedValue = (accumulatedValue * 10) + (int)(c - '0');
                }
                else
                {
                    switch (c)
                    {
                        case 'i':
                            // Resets the weekday counter so the next item's 'q' values start again
                            // at Sunday.
                            transferItemQty = 0;

                            // An 'i' with no digits, or only zeros, adds no line. Skipping the
                            // reset below has no effect because the value is already 0.
                            if (accumulatedValue == 0)
                                continue;

                            MobileDatabase.Download.ItemRecord dlTransferItem = mobileCache.MobileDownload.ItemRecord(accumulatedValue);
                            int transferItemNid = dlTransferItem.RecNid;

                            int qty = 0;
                            switch (requestedOrderedDay.DayOfWeek)
                            {
                                case DayOfWeek.Sunday:
                                    qty = sundayQty;
                                    break;
                                case DayOfWeek.Monday:
                                    qty = mondayQty;
                                    break;
                                case DayOfWeek.Tuesday:
                                    qty = tuesdayQty;
                                    break;
                                case DayOfWeek.Wednesday:
                                    qty = wednesdayQty;
                                    break;
                                case DayOfWeek.Thursday:
                                    qty = thursdayQty;
                                    break;
                                case DayOfWeek.Friday:
                                    qty = fridayQty;
                                    break;
                                case DayOfWeek.Saturday:
                                    qty = saturdayQty;
                                    break;
                            }

                            currentTransfer.AddLine(transferItemNid, qty);

                            break;
                        // The counter picks which weekday receives the value. An eighth or later
                        // 'q' before the next 'i' matches no case and is discarded, although the
                        // counter still advances.
                        case 'q':
                            int caseIndex = transferItemQty;
                            switch (caseIndex)
                            {
                                case 0:
                                    sundayQty = accumulatedValue;
                                    break;
                                case 1:
                                    mondayQty = accumulatedValue;
                                    break;
                                case 2:
                                    tuesdayQty = accumulatedValue;
                                    break;
                                case 3:
                                    wednesdayQty = accumulatedValue;
                                    break;
                                case 4:
                                    thursdayQty = accumulatedValue;
                                    break;
                                case 5:
                                    fridayQty = accumulatedValue;
                                    break;
                                case 6:
                                    saturdayQty = accumulatedValue;
                                    break;
                            }
                            transferItemQty++;
                            break;
                    }
                    // Every separator starts a fresh number, so "12q" and "12i" each consume the
                    // 12.
                    accumulatedValue = 0;
                }
            }
        }

        /// <summary>
        /// True when the payment terms are flagged IsCharge or IsEFT.
        /// </summary>
        public static bool PaymentIsChargeOrEft(MobileCache mobileCache, int paymentTermsNid)
        {
            sollevik.PricingLogic.CachedPaymentTerm cachedPaymentTermInfo = mobileCache.GetPaymentTermsInfo(paymentTermsNid);
            return cachedPaymentTermInfo.IsCharge || cachedPaymentTermInfo.IsEFT;
        }

        /// <summary>
        /// A delivery passes when it was manually included or when the COD test says so. Either
        /// test alone is enough.
        /// </summary>
        public static Func<T, bool> CombineDeliveryFilterLogic<T>(Func<T, bool> deliveryIsManuallyIncluded, Func<T, bool> deliveryIsCod)
        {
            return delivery => deliveryIsManuallyIncluded(delivery) || deliveryIsCod(delivery);
        }

        /// <summary>
        /// Sums the selector over deliveries passing the filter; no matches give 0.
        /// </summary>
        public static decimal GetTotalCharged<T>(IEnumerable<T> deliveries, Func<T, bool> combinedDeliveryFilter, Func<T, decimal> getAmountCharged)
        {
            decimal _totalCharged = deliveries.Where(combinedDeliveryFilter).Sum(getAmountCharged);
            return _totalCharged;
        }

        /// <summary>
        /// Same shape as GetTotalCharged, but with the credited-amount selector.
        /// </summary>
        public static decimal GetTotalCredited<T>(IEnumerable<T> deliveries, Func<T, bool> combinedDeliveryFilter, Func<T, decimal> getAmountCredited)
        {
            decimal _totalCredited = deliveries.Where(combinedDeliveryFilter).Sum(getAmountCredited);
            return _totalCredited;
        }

        /// <summary>
        /// Same shape again, for the combined charged-or-credited amount.
        /// </summary>
        public static decimal GetTotalChargedOrCredited<T>(IEnumerable<T> deliveries, Func<T, bool> combinedDeliveryFilter, Func<T, decimal> getAmountChargedOrCredited)
        {
            decimal _totalChargedOrCredited = deliveries.Where(combinedDeliveryFilter).Sum(getAmountChargedOrCredited);
            return _totalChargedOrCredited;
        }

        /// <summary>
        /// Sums payment applies whose target order belongs to a delivery passing the filter. The
        /// source list is AllApplies for an auto-partitioned off-truck order and
        /// ScheduledDeliveryPayments otherwise.
        /// </summary>
        public static decimal GetTotalApplied<T>(IEnumerable<T> deliveries, Func<T, bool> combinedDeliveryFilter, Func<T, int> getOrderNumber, MobileAR mobileAR, bool enteringAutoPartitionedOffTruckOrder)
        {
            var _applicableOrderNumbers = deliveries.Where(combinedDeliveryFilter).Select(getOrderNumber).ToArray();

            var _scheduledDeliveryCusPaymentApplies = (enteringAutoPartitionedOffTruckOrder ? mobileAR.AllApplies : (IList<sollevik.PricingLogic.CusPaymentApply>)mobileAR.ScheduledDeliveryPayments);
            // A null target order number becomes -1, so such applies only match an order numbered
            // -1.
            decimal _totalApplied = _scheduledDeliveryCusPaymentApplies.Where(x => _applicableOrderNumbers.Contains(x.ToOrderTicketNumber ?? -1)).Sum(y => y.Amount);
            return _totalApplied;
        }

        /// <summary>
        /// With POA enabled, the first active order (not voided, not held) gets the part of the
        /// payment beyond the normal charge. Normal is totalCharged minus POAExpected, and POA is
        /// totalPaid minus normal, floored at 0. Example: charged 100 and POAExpected 30 give
        /// normal 70; paid 90 gives POA 20, while paid 60 gives -10, stored as 0. The orders are
        /// then saved through the other overload.
        /// </summary>
        public static void SaveOrdersNow(MobileCache mobileCache, List<sollevik.PricingLogic.Order> currentStopOrders, decimal totalCharged, decimal totalPaid, int currentEmployeeRecNid, int currentCustomerRecNid, bool enteringAutoPartitionedOffTruckOrder)
        {
            if (mobileCache.EnablePOA)
            {
                sollevik.PricingLogic.Order[] _campnerOrders = currentStopOrders.Where(o => !o.IsVoided && !o.HeldStatus).ToArray();
                if (_campnerOrders.Any())
                {
                    var _poaOrder = _campnerOrders[0];
                    // When the subtraction is null, normal becomes 0 and the whole payment counts
                    // as POA.
                    var _posNormalAmount = (totalCharged - _poaOrder.POAExpected) ?? 0;
                    var _poaAmount = totalPaid - _posNormalAmount;
                    _poaOrder.POAAmount = Math.Max(0, _poaAmount);
                }
            }

            SaveOrdersNow(mobileCache, currentStopOrders, currentEmployeeRecNid, currentCustomerRecNid, enteringAutoPartitionedOffTruckOrder);
        }

        /// <summary>
        /// Stamps and uploads each active order, finalizes the customer's pending payments and
        /// their applies, finalizes any remaining applies to the active orders, and finally uploads
        /// voided and held orders unchanged.
        /// </summary>
        public static void SaveOrdersNow(MobileCache mobileCache, List<sollevik.PricingLogic.Order> currentStopOrders, int currentEmployeeRecNid, int currentCustomerRecNid, bool enteringAutoPartitionedOffTruckOrder)
        {
            // This query is deferred and is evaluated against the list when SaveVoidedHeldOrders
            // enumerates it at the end.
            sollevik.PricingLogic.Order[] _normalOrders = currentStopOrders.Where(o => !o.IsVoided && !o.HeldStatus).ToArray();
            IEnumerable<sollevik.PricingLogic.Order> _voidedHeldOrders = currentStopOrders.Where(o => o.IsVoided || o.HeldStatus);

            foreach (var order in _normalOrders)
            {
                if (order.OrderType == sollevik.PricingLogic.eOrderType.DownloadedOrderToBeDelivered ||
                    order.OrderType == sollevik.PricingLogic.eOrderType.FreshOfftruckOrder)
                {
                    // DeliveredDate is read once from the clock. Off-truck orders then copy it
                    // into their ordered and shipped dates so all three match.
                    order.DeliveredDate = DateTime.Now;
                    if (order.IsOffTruck)
                    {
                        order.OrderedDate = order.ShippedDate = order.DeliveredDate;
                        order.SlsEmpNid = currentEmployeeRecNid;
                    }
                    order.DrvEmpNid = currentEmployeeRecNid;
                    order.DeliveredByNid = currentEmployeeRecNid;
                    order.DeliveredByHandheld = true;
                    if (order.OrderType == sollevik.PricingLogic.eOrderType.DownloadedOrderToBeDelivered)
                        order.OrderType = sollevik.PricingLogic.eOrderType.DeliveryOfDownloadedOrder;
                }

                // In auto-partitioned mode every active order becomes a fresh off-truck order and
                // loses its lines with zero QtyShipped. The lines are collected first, then
                // removed in one call between BeginLoad and EndLoad, so OrderLines is not changed
                // while it is being enumerated.
                if (enteringAutoPartitionedOffTruckOrder)
                {
                    order.BeginLoad();
                    order.OrderedDate = order.ShippedDate = order.DeliveredDate;
                    order.OrderType = sollevik.PricingLogic.eOrderType.FreshOfftruckOrder;
                    var _toRemove = new List<sollevik.PricingLogic.OrderLine>();
                    bool _needRemoves = false;
                    foreach (sollevik.PricingLogic.OrderLine _ol in order.OrderLines.Where(line => line.QtyShipped == 0))
                    {
                        _toRemove.Add(_ol);
                        _needRemoves = true;
                    }
                    if (_needRemoves)
                    {
                        order.RemoveOrderLines(_toRemove.ToArray());
                    }
                    order.EndLoad();
                }

                // The adjustment update and the session log come before the blob is built, so the
                // uploaded order includes them.
                order.UpdateQtyDeliveryDriverAdjustment();
                SessionLog.AddSessionLoggingForOrder(mobileCache, SessionLog.eSessionLoggingType.QtyPriceDepositDiscount, order, currentCustomerRecNid);
                var orderBlob = new OrderBlob(mobileCache, order, null);
                mobileCache.MobileUpload.AddOrReplaceOrder(orderBlob);
            }
            
            List<sollevik.PricingLogic.CusPaymentApply> _cusPaymentApplies;
            
            // Materialized with ToList before the loop replaces entries in the upload store.
            foreach (var payment in mobileCache.MobileUpload.GetPaymentsForCustomer(currentCustomerRecNid).Where(x => !x.IsFinalized).ToList())
            {
                payment.IsFinalized = true;
                mobileCache.MobileUpload.AddOrReplaceMobilePayment(payment);
                // Each apply is finalized by removing it and re-adding it with IsFinalized set.
                // LineItemNid must have a value, or .Value throws InvalidOperationException.
                foreach (var existingAppliction in mobileCache.MobileUpload.RecordedCusPaymentApplies.Where(x => x.FromCusPaymentNid == payment.PaymentNumber).ToList())
                {
                    mobileCache.MobileUpload.RemoveCusPaymentApply(existingAppliction.LineItemNid.Value);
                    existingAppliction.IsFinalized = true;
                    mobileCache.MobileUpload.AddOrReplaceCusPaymentApply(existingAppliction);
                }
            }

            foreach (var order in _normalOrders)
            {
                //in case they went to checkout page, added a payment, then went back to delivery and deleted the order, all the payments should be gone
                _cusPaymentApplies = mobileCache.MobileUpload.RecordedCusPaymentApplies.Where(x => x.ToOrderTicketNumber == order.OrderNumber).ToList();

                // Queries the per-order ToList snapshot, so removing and re-adding applies in the
                // store does not disturb this enumeration.
                var _notFinalizedNormalCusPaymentApplies = _cusPaymentApplies.Where(x => !x.IsFinalized);
                foreach (var existingNotFinalizedNormalApplication in _notFinalizedNormalCusPaymentApplies)
                {
                    mobileCache.MobileUpload.RemoveCusPaymentApply(existingNotFinalizedNormalApplication.LineItemNid.Value);
                    existingNotFinalizedNormalApplication.IsFinalized = true;
                    mobileCache.MobileUpload.AddOrReplaceCusPaymentApply(existingNotFinalizedNormalApplication);
                }
            }

            // Runs last, after the active orders and payments have been processed.
            SaveVoidedHeldOrders(mobileCache, _voidedHeldOrders);
        }

        /// <summary>
        /// Uploads each order as it stands, with none of the delivery stamping done for active
        /// orders.
        /// </summary>
        public static void SaveVoidedHeldOrders(MobileCache mobileCache, IEnumerable<sollevik.PricingLogic.Order> voidedAndHeldOrders)
        {
            foreach (var orderBlob in voidedAndHeldOrders.Select(order => new OrderBlob(mobileCache, order, null)))
            {
                mobileCache.MobileUpload.AddOrReplaceOrder(orderBlob);
            }
        }

        /// <summary>
        /// Stores or removes the checker signature only when a supervisor is given, and stores or
        /// removes the driver signature every time. A signature is stored if valid and removed
        /// otherwise. When there are discrepancies, each alt-pack family is compared once. Families
        /// counted short go on one finished "Cuts" transfer from the truck to its return warehouse,
        /// and families counted over go on one finished "Adds" transfer from the route warehouse to
        /// the truck. The completed checkout is always logged.
        /// </summary>
        public static void SaveStartOfDayCheckout(MobileCache mobileCache, int currentlyLoggedInEmpNid, int? supervisorEmpNid, bool thereAreDiscrepancies, sollevik.PricingLogic.TruckCount truckCount, sollevik.SignatureVector[] driverSignature, sollevik.SignatureVector[] checkerSignature)
        {
            if (supervisorEmpNid != null)
            {
                if (sollevik.SignatureVector.IsValidSignatureVectorArray(checkerSignature))
                {
                    mobileCache.MobileUpload.AddOrReplaceTruckInventorySignature(new MobileDatabase.Upload.TruckInventorySignature(sollevik.eTruckInventorySignatureType.CheckerCheckout, supervisorEmpNid.Value, DateTime.Now, checkerSignature));
                }
                else
                {
                    mobileCache.MobileUpload.RemoveTruckInventorySignature(sollevik.eTruckInventorySignatureType.CheckerCheckout);
                }
            }

            if (sollevik.SignatureVector.IsValidSignatureVectorArray(driverSignature))
            {
                mobileCache.MobileUpload.AddOrReplaceTruckInventorySignature(new MobileDatabase.Upload.TruckInventorySignature(sollevik.eTruckInventorySignatureType.DriverCheckout, currentlyLoggedInEmpNid, DateTime.Now, driverSignature));
            }
            else
            {
                mobileCache.MobileUpload.RemoveTruckInventorySignature(sollevik.eTruckInventorySignatureType.DriverCheckout);
            }

            if (thereAreDiscrepancies)
            {
                // With no supervisor, the name of employee 0 is looked up.
                string verifiedByDescription = string.Format(" (verified by {0})", mobileCache.GetEmpRecName(supervisorEmpNid ?? 0));

                bool _carrierGain = false;
                bool _carrierUnderCount = false;
                List<int> _itemsDone = new List<int>();

                // ItemHasDiscrepancy already totals the whole family, so each family is checked
                // once. Without this, a family with three count lines would be evaluated three
                // times.
                foreach (var countLine in truckCount.Lines)
                {
                    int dataAltPackFamilyNid = mobileCache.MobileDownload.ItemRecord(countLine.ItemNid).AltPackFamilyNid;
                    if (_itemsDone.Contains(dataAltPackFamilyNid))
                        continue;
                    _itemsDone.Add(dataAltPackFamilyNid);

                    sollevik.CaseQty caseQtyCounted;
                    sollevik.CaseQty caseQtyExpected;
                    // _carrierGain is set when the family's counted total is below expected, and
                    // _carrierUnderCount when it is above.
                    if (ItemHasDiscrepancy(countLine.ItemNid, mobileCache, truckCount, out caseQtyCounted, out caseQtyExpected) && (caseQtyCounted - caseQtyExpected).Decimal < 0)
                        _carrierGain = true;

                    if (ItemHasDiscrepancy(countLine.ItemNid, mobileCache, truckCount, out caseQtyCounted, out caseQtyExpected) && (caseQtyCounted - caseQtyExpected).Decimal > 0)
                        _carrierUnderCount = true;
                }

                if (_carrierGain)
                {
                    // Every workflow stamp uses the same moment and the current employee, and the
                    // ticket is created already Finished.
                    sollevik.PricingLogic.ItemTransfer transferOut = new sollevik.PricingLogic.ItemTransfer(mobileCache.OrderCalculatorCache, mobileCache.GetNextAvailableTransferNumber(), true);
                    DateTime now = DateTime.Now;
                    transferOut.EnteredByNid = currentlyLoggedInEmpNid;
                    transferOut.EnteredDate = now;
                    transferOut.WaybilledByNid = currentlyLoggedInEmpNid;
                    transferOut.WaybilledDate = now;
                    transferOut.VerifiedByNid = currentlyLoggedInEmpNid;
                    transferOut.VerifiedDate = now;
                    transferOut.ConfirmedByNid = currentlyLoggedInEmpNid;
                    transferOut.ConfirmedDate = now;
                    transferOut.ExpectedTransferDate = now;
                    transferOut.FromEmpNid = currentlyLoggedInEmpNid;
                    transferOut.Status = sollevik.PricingLogic.ItemTransfer.eStatus.Finished;
                    transferOut.TransferTicketType = sollevik.PricingLogic.ItemTransfer.eTransferTicketType.Cuts;
                    transferOut.FromTrkNid = mobileCache.MobileDownload.HandheldRecord.TrkNid;
                    transferOut.ToWhseNid = mobileCache.MobileDownload.Truck(transferOut.FromTrkNid).ReturnWhseNid;

                    transferOut.Note = "Check out generated cut" + verifiedByDescription;

                    List<int> _itemsDone2 = new List<int>();

                    foreach (var countLine in truckCount.Lines)
                    {
                        var _itemInfo = mobileCache.MobileDownload.ItemRecord(countLine.ItemNid);
                        int dataAltPackFamilyNid = _itemInfo.AltPackFamilyNid;
                        if (_itemsDone2.Contains(dataAltPackFamilyNid))
                            continue;
                        _itemsDone2.Add(dataAltPackFamilyNid);

                        sollevik.CaseQty caseQtyCounted;
                        sollevik.CaseQty caseQtyExpected;
                        if (ItemHasDiscrepancy(countLine.ItemNid, mobileCache, truckCount, out caseQtyCounted, out caseQtyExpected) && (caseQtyCounted - caseQtyExpected).Decimal < 0)
                        {
                            // Keyed by the case-equivalent of one unit of each issuable alt pack,
                            // kept in ascending order. When two packs have the same equivalent,
                            // the first ID seen wins.
                            SortedList itemCandidates = new SortedList();
                            foreach (int id in mobileCache.GetAltPackNids(_itemInfo.ItemNid))
                            {
                                Download.ItemRecord item = mobileCache.MobileDownload.ItemRecord(id);
                                if (item.CanIssue)
                                {
                                    int altPackCasecount = item.AltPackCasecount;
                                    bool altPackIsFractionOfPrimaryPack = item.AltPackIsFractionOfPrimaryPack;
                                    sollevik.AltPackConversion conversion = new sollevik.AltPackConversion(altPackCasecount, altPackIsFractionOfPrimaryPack);
                                    sollevik.CaseQty qty = new sollevik.CaseQty(1, conversion);
                                    if (!itemCandidates.Contains(qty.Double))
                                    {
                                        itemCandidates.Add(qty.Double, id);
                                    }
                                }
                            }

                            // The difference is negative here, so CalculateComponentQuantities
                            // returns negative counts and the negation below turns them into
                            // positive QtyShipped values.
                            IEnumerable<sollevik.PricingLogic.ItemNidQtyPair> calcs = CalculateComponentQuantities(itemCandidates, (caseQtyCounted - caseQtyExpected).Double);
                            foreach (var itemAndQty in calcs.Select(x => new sollevik.PricingLogic.ItemTransferLine(mobileCache) { ItemNid = x.ItemNid, QtyShipped = -x.Qty }))
                            {
                                transferOut.AddLine(itemAndQty, null);
                            }
                        }
                    }

                    mobileCache.MobileUpload.AddOrReplaceItemTransfer(transferOut);
                }

                if (_carrierUnderCount)
                {
                    sollevik.PricingLogic.ItemTransfer transferIn = new sollevik.PricingLogic.ItemTransfer(mobileCache.OrderCalculatorCache, mobileCache.GetNextAvailableTransferNumber(), true);
                    DateTime now = DateTime.Now;
                    transferIn.EnteredByNid = currentlyLoggedInEmpNid;
                    transferIn.EnteredDate = now;
                    transferIn.WaybilledByNid = currentlyLoggedInEmpNid;
                    transferIn.WaybilledDate = now;
                    transferIn.VerifiedByNid = currentlyLoggedInEmpNid;
                    transferIn.VerifiedDate = now;
                    transferIn.ConfirmedByNid = currentlyLoggedInEmpNid;
                    transferIn.ConfirmedDate = now;
                    transferIn.ExpectedTransferDate = now;
                    transferIn.ToEmpNid = currentlyLoggedInEmpNid;
                    transferIn.Status = sollevik.PricingLogic.ItemTransfer.eStatus.Finished;
                    transferIn.TransferTicketType = sollevik.PricingLogic.ItemTransfer.eTransferTicketType.Adds;
                    // Stock comes from the route warehouse to the truck, the reverse direction of
                    // the cut transfer.
                    transferIn.FromWhseNid = mobileCache.MobileDownload.HandheldRecord.RouteWhseNid;
                    transferIn.ToTrkNid = mobileCache.MobileDownload.HandheldRecord.TrkNid;

                    transferIn.Note = "Check out generated add" + verifiedByDescription;

                    List<int> _itemsDone2 = new List<int>();

                    foreach (var countLine in truckCount.Lines)
                    {
                        var _itemInfo = mobileCache.MobileDownload.ItemRecord(countLine.ItemNid);
                        int dataAltPackFamilyNid = _itemInfo.AltPackFamilyNid;
                        if (_itemsDone2.Contains(dataAltPackFamilyNid))
                            continue;
                        _itemsDone2.Add(dataAltPackFamilyNid);

                        sollevik.CaseQty caseQtyCounted;
                        sollevik.CaseQty caseQtyExpected;
                        if (ItemHasDiscrepancy(countLine.ItemNid, mobileCache, truckCount, out caseQtyCounted, out caseQtyExpected) && (caseQtyCounted - caseQtyExpected).Decimal > 0)
                        {
                            SortedList itemCandidates = new SortedList();
                            // Go through the list of alt pack items needed to produce one case of the item masteritem
                            foreach (int id in mobileCache.GetAltPackNids(_itemInfo.ItemNid))
                            {
                                Download.ItemRecord item = mobileCache.MobileDownload.ItemRecord(id);
                                if (item.CanIssue)
                                {
                                    int altPackCasecount = item.AltPackCasecount;
                                    bool altPackIsFractionOfPrimaryPack = item.AltPackIsFractionOfPrimaryPack;
                                    sollevik.AltPackConversion conversion = new sollevik.AltPackConversion(altPackCasecount, altPackIsFractionOfPrimaryPack);
                                    sollevik.CaseQty qty = new sollevik.CaseQty(1, conversion);
                                    if (!itemCandidates.Contains(qty.Double))
                                    {
                                        itemCandidates.Add(qty.Double, id);
                                    }
                                }
                            }

                            IEnumerable<sollevik.PricingLogic.ItemNidQtyPair> calcs = CalculateComponentQuantities(itemCandidates, (caseQtyCounted - caseQtyExpected).Double);
                            // The difference is positive here, so the counts are already positive
                            // and are used as they are.
                            foreach (var itemAndQty in calcs.Select(x => new sollevik.PricingLogic.ItemTransferLine(mobileCache) { ItemNid = x.ItemNid, QtyShipped = x.Qty }))
                            {
                                transferIn.AddLine(itemAndQty, null);
                            }
                        }
                    }

                    mobileCache.MobileUpload.AddOrReplaceItemTransfer(transferIn);
                }
            }

            // Runs whether or not any transfer was created.
            SessionLogHelper.LogCompletedCheckout(mobileCache);
        }

        /// <summary>
        /// Totals counted and expected over every count line in the same alt-pack family as
        /// itemNid, converting each line through its own record's case count and fraction flag. It
        /// reports a discrepancy when the two totals differ as decimals, and also returns both
        /// totals.
        /// </summary>
        public static bool ItemHasDiscrepancy(int itemNid, MobileCache mobileCache, sollevik.PricingLogic.TruckCount truckCount, out sollevik.CaseQty caseQtyCounted, out sollevik.CaseQty caseQtyExpected)
        {
            int dataAltPackFamilyNid = mobileCache.MobileDownload.ItemRecord(itemNid).AltPackFamilyNid;
            sollevik.CaseQty caseQtyCounted2 = default(sollevik.CaseQty);
            sollevik.CaseQty caseQtyExpected2 = default(sollevik.CaseQty);
            foreach (var countLine in truckCount.Lines)
            {
                Download.ItemRecord dataItem = mobileCache.MobileDownload.ItemRecord(countLine.ItemNid);
                if (dataAltPackFamilyNid == dataItem.AltPackFamilyNid)
                {
                    sollevik.AltPackConversion conversion = new sollevik.AltPackConversion(dataItem.AltPackCasecount, dataItem.AltPackIsFractionOfPrimaryPack);
                    sollevik.CaseQty countedQty = new sollevik.CaseQty(countLine.QtyCounted, conversion);
                    sollevik.CaseQty expectedQty = new sollevik.CaseQty(countLine.QtyExpected, conversion);
                    caseQtyCounted2 += countedQty;
                    caseQtyExpected2 += expectedQty;
                }
            }
            caseQtyCounted = caseQtyCounted2;
            caseQtyExpected = caseQtyExpected2;
            return caseQtyCounted2.Decimal != caseQtyExpected2.Decimal;
        }

        /// <summary>
        /// Searches session log descriptions for the exact, case-sensitive text "Completed check
        /// out", first in earlier uploads and then in the current one.
        /// </summary>
        public static bool AlreadyDidCheckOut(MobileCache mobileCache)
        {
            if (mobileCache.PriorMobileUploads.Any(mobileUpload => mobileUpload.SessionLogEntries.Any(entry => !string.IsNullOrEmpty(entry.Description) && entry.Description.Contains("Completed check out"))))
                return true; //this if block is to detect if the user selected FDL/datecode processing rather than checkout in the middle of this batch
            return mobileCache.MobileUpload.SessionLogEntries.Any(entry => !string.IsNullOrEmpty(entry.Description) && entry.Description.Contains("Completed check out"));
        }

        /// <summary>
        /// For each level with a positive expected quantity, splits that quantity into counts of
        /// the family's alt packs and appends the lines directly to the transfer's Lines list. Each
        /// line goes through EndConstructor rather than AddLine.
        /// </summary>
        public static void PrepopulateStripTruckTransfer(TruckLevels.Level[] levels, sollevik.PricingLogic.ItemTransfer currentTransfer, MobileCache mobileCache)
        {
            if (levels.Length <= 0)
                return;

            foreach (var level in levels)
            {
                // Levels at or below zero contribute no lines.
                if (level.Exp.Double <= 0)
                {
                    continue;
                }

                SortedList itemCandidates = new SortedList();
                foreach (int id in level.AltPackFamilyItems)
                {
                    foreach (int id2 in mobileCache.MobileDownload.GetAltPackNids(id))
                    {
                        Download.ItemRecord item = mobileCache.MobileDownload.ItemRecord(id2);
                        // Packs made of more than one primary pack are left out of the candidates.
                        if (item.NbrPrimaryPacks > 1)
                            continue;
                        int altPackCasecount = item.AltPackCasecount;
                        bool altPackIsFractionOfPrimaryPack = item.AltPackIsFractionOfPrimaryPack;
                        sollevik.AltPackConversion conversion = new sollevik.AltPackConversion(altPackCasecount, altPackIsFractionOfPrimaryPack);
                        sollevik.CaseQty qty = new sollevik.CaseQty(1, conversion);
                        if (!itemCandidates.Contains(qty.Double))
                        {
                            itemCandidates.Add(qty.Double, id2);
                        }
                    }
                }

                IEnumerable<sollevik.PricingLogic.ItemNidQtyPair> calcs = CalculateComponentQuantities(itemCandidates, level.Exp.Double);
                foreach (sollevik.PricingLogic.ItemTransferLine transferLine in calcs.Select(x => new sollevik.PricingLogic.ItemTransferLine(mobileCache) { ItemNid = x.ItemNid, QtyShipped = x.Qty }))
                {
                    transferLine.EndConstructor();
                    currentTransfer.Lines.Add(transferLine);
                }
            }
        }

        /// <summary>
        /// Greedy split of a case quantity into pack counts, taking the largest case-equivalent
        /// first. Example: keys 1.0 and 0.25 with 2.75 give 2 of the 1.0 pack, leaving 0.75, then 3
        /// of the 0.25 pack. A negative input gives the same counts negated. Any remainder smaller
        /// than the smallest key is dropped, and an empty candidate list returns an empty result.
        /// </summary>
        public static List<sollevik.PricingLogic.ItemNidQtyPair> CalculateComponentQuantities(SortedList candidateItems, double expected)
        {
            var result = new List<sollevik.PricingLogic.ItemNidQtyPair>();

            bool isNegative = expected < 0;
            double workingNumber = isNegative ? -expected : expected;
            // Walks the SortedList from its highest key down.
            for (int n = candidateItems.Count - 1; n >= 0; n--)
            {
                double key = (double)candidateItems.GetKey(n);
                // The tolerance admits a key that exceeds the remainder only by floating-point
                // error.
                if (key <= workingNumber + 0.00001)
                {
                    double quotient = workingNumber / key;
                    int useableNumber = (int)Math.Floor(quotient);
                    // Floating-point division can land just below a whole number; for example 0.3
                    // / 0.1 gives 2.9999999999999996, so the floor is 2. One more pack is taken
                    // when it would use up the remainder to within tolerance, giving 3.
                    if (Math.Abs(workingNumber - ((useableNumber + 1) * key)) < 0.00001) // essentially equal
                        useableNumber++;
                    sollevik.PricingLogic.ItemNidQtyPair result2 = new sollevik.PricingLogic.ItemNidQtyPair((int)candidateItems[candidateItems.GetKey(n)], isNegative ? -useableNumber : useableNumber);
                    result.Add(result2);
                    workingNumber -= key * useableNumber;
                }
            }

            return result;
        }

        /// <summary>
        /// True when the customer keeps returns on a separate invoice and the order's type does not
        /// opt out of return partitioning.
        /// </summary>
        public static bool ReturnsOnDifferentOrder(MobileCache mobileCache, sollevik.PricingLogic.Order currOrder)
        {
            return mobileCache.GetCustomerInfo(currOrder.ToCusNid).ReturnsOnSeparateInvoice && !currOrder.DatabaseCache.OrderTypeIgnoresReturnPartitioning(currOrder.OrderTypeNid);
        }

        /// <summary>
        /// Returns the current order when the item fits its partition, first aligning the order's
        /// CompanyNid to the item's company. Otherwise it tries another order at the stop. From an
        /// off-truck order only other off-truck orders qualify. From a regular order, other regular
        /// orders are tried before off-truck ones. If none fits, a new order is created and
        /// appended to currentStopOrders.
        /// </summary>
        public static sollevik.PricingLogic.Order GetOrderForItem(MobileCache mobileCache, List<sollevik.PricingLogic.Order> currentStopOrders, sollevik.PricingLogic.Order currOrder, int itemNid, bool isReturn)
        {
            if (!ViolatesPartition(currOrder, itemNid, isReturn))
            {
                int _itemCompanyNid = currOrder.OrderCalculatorCache.GetItemCompanyNid(currOrder.HostWhseNid, itemNid);
                if (currOrder.CompanyNid != _itemCompanyNid)
                {
                    currOrder.CompanyNid = _itemCompanyNid;
                }
                return currOrder;
            }

            //try to find any order that matches the item.
            sollevik.PricingLogic.Order order = currentStopOrders.Where(x => !x.IsOffTruck && x.OrderNumber != currOrder.OrderNumber).FirstOrDefault(x => !ViolatesPartition(x, itemNid, isReturn));
            sollevik.PricingLogic.Order order2 = currentStopOrders.Where(x => x.IsOffTruck && x.OrderNumber != currOrder.OrderNumber).FirstOrDefault(x => !ViolatesPartition(x, itemNid, isReturn));

            // Both candidates are computed up front, but only the branch matching the current
            // order's kind is used.
            if (currOrder.IsOffTruck)
            {
                if (order2 != null)
                {
                    return order2;
                }
            }
            else
            {
                if (order != null)
                {
                    return order;
                }

                if (order2 != null)
                {
                    return order2;
                }
            }

            //need to create a new order
            sollevik.PricingLogic.Order order3 = OrderCreator.PrepareNewOrder(mobileCache, mobileCache.MobileDownload.Customer(currOrder.ToCusNid), 0, 0, false, true, true);
            order3.EnteredDate = currOrder.EnteredDate;
            currentStopOrders.Add(order3);

            return order3;
        }

        /// <summary>
        /// A new return line goes on a new order. If the stop has none, one is created and returned
        /// at once. If there is exactly one new order, the last order in the list is used.
        /// Otherwise the first new order that fits is used, or another is created. A return on an
        /// existing invoice stays on the current order unless it violates the partition; in that
        /// case any fitting order is used, or a new one is created.
        /// </summary>
        public static GetOrderForReturnItemResult GetOrderForReturnItem(MobileCache mobileCache, List<sollevik.PricingLogic.Order> currentStopOrders, sollevik.PricingLogic.Order currOrder, int productSetNid, int empNid, int itemNid, bool addingNewReturnLineItem, bool addingNewReturnLineItemToExistingInvoice)
        {
            sollevik.PricingLogic.Order currentOrder = currOrder;
            int currentOrderIndex = currentStopOrders.IndexOf(currentOrder);
            bool orderCreated = false;

            if (addingNewReturnLineItem)
            {
                //if there are no new orders, add one already (as all adds will go on new orders)
                bool anyNewOrders = currentStopOrders.Any(x => x.IsNewOrder);
                if (!anyNewOrders)
                {
                    currentOrder = OrderCreator.PrepareNewOrder(mobileCache, mobileCache.MobileDownload.Customer(currOrder.ToCusNid), productSetNid, empNid, false, true, true);
                    currentStopOrders.Add(currentOrder);
                    orderCreated = true;
                    return new GetOrderForReturnItemResult(orderCreated, currentOrder, currentStopOrders.IndexOf(currentOrder));
                }
            }

            //if it's currently just the 1 new order, then use that one
            if (addingNewReturnLineItem)
            {
                // The last list entry is used here without checking that it is the new order.
                if (currentStopOrders.Count(x => x.IsNewOrder) == 1)
                {
                    currentOrder = currentStopOrders.Last();
                }
                else
                {
                    // This fallback can hand back an order that does not fit, so its partition is
                    // checked again next.
                    currentOrder = GetReturnOrderForItem(currentStopOrders, itemNid, false);
                    if (ViolatesPartition(currentOrder, itemNid, true))
                    {
                        currentOrder = OrderCreator.PrepareNewOrder(mobileCache, mobileCache.MobileDownload.Customer(currOrder.ToCusNid), productSetNid, empNid, false, true, true);
                        currentStopOrders.Add(currentOrder);
                        orderCreated = true;
                    }
                }
            }
            else if (addingNewReturnLineItemToExistingInvoice)
            {
                //if returning on the same invoice as a clicked add/GNI on the lookup page, currentOrder and currentOrderIndex will already be set correctly from parameter values, but may need to create a new order
                currentOrder = currentStopOrders[currentOrderIndex];
                if (ViolatesPartition(currentOrder, itemNid, false))
                {
                    currentOrder = GetReturnOrderForItem(currentStopOrders, itemNid, true);
                    if (ViolatesPartition(currentOrder, itemNid, true))
                    {
                        currentOrder = OrderCreator.PrepareNewOrder(mobileCache, mobileCache.MobileDownload.Customer(currOrder.ToCusNid), productSetNid, empNid, false, true, true);
                        currentStopOrders.Add(currentOrder);
                        orderCreated = true;
                    }
                }
            }

            // Recomputed because the chosen order may differ from the original or may have just
            // been appended.
            currentOrderIndex = currentStopOrders.IndexOf(currentOrder);
            return new GetOrderForReturnItemResult(orderCreated, currentOrder, currentOrderIndex);
        }

        /// <summary>
        /// Returns the first order, from new orders only unless allowOldOrders is set, that accepts
        /// a return of the item. Otherwise it returns the last order in the list whatever its kind,
        /// and callers recheck the partition. An empty list makes Last throw
        /// InvalidOperationException.
        /// </summary>
        static sollevik.PricingLogic.Order GetReturnOrderForItem(List<sollevik.PricingLogic.Order> currentStopOrders, int itemNid, bool allowOldOrders)
        {
            foreach (var x in currentStopOrders.Where(x => (allowOldOrders || x.IsNewOrder)))
            {
                if (!ViolatesPartition(x, itemNid, true))
                {
                    return x;
                }
            }

            var _newOrders = currentStopOrders.Last();
            return _newOrders;
        }

        public static sollevik.PricingLogic.OrderLine AddReturnLineToOrder(MobileCache mobileCache, sollevik.PricingLogic.Order currentOrder, int itemNid, int qty, int itemWriteoffNid)
        {
            return AddReturnLineToOrder(mobileCache, currentOrder, itemNid, qty, itemWriteoffNid, "", true, null);
        }

        /// <summary>
        /// Returns are stored with negative QtyShipped. An existing return line for the same item
        /// and writeoff absorbs the quantity: for example -3 minus 2 gives -5, while a qty of -3
        /// brings it to 0 and the line is removed from the order but still returned. A new line
        /// takes the writeoff only when it is not -1, the pack name only when it has non-space
        /// text, and the date code only when the date is readable and present.
        /// </summary>
        public static sollevik.PricingLogic.OrderLine AddReturnLineToOrder(MobileCache mobileCache, sollevik.PricingLogic.Order currentOrder, int itemNid, int qty, int itemWriteoffNid, string packName, bool dateUnreadable, sollevik.ShortDate? dateCode)
        {
            var _orderLine = currentOrder.OrderLines.FirstOrDefault(l => l.ItemNid == itemNid && l.QtyShipped < 0 && l.ItemWriteoffNid == itemWriteoffNid);
            if (_orderLine != null)
            {
                _orderLine.QtyShipped -= qty;

                if (_orderLine.QtyShipped == 0)
                {
                    currentOrder.OrderLines.Remove(_orderLine);
                }
            }
            else
            {
                _orderLine = new sollevik.PricingLogic.OrderLine(mobileCache)
                                 {
                                     ItemNid = itemNid,
                                     QtyShipped = -qty
                                 };

                if (itemWriteoffNid != -1)
                {
                    _orderLine.ItemWriteoffNid = itemWriteoffNid;
                }
                if (!sollevik.str.IsNullOrWhiteSpace(packName))
                {
                    _orderLine.ItemPackName = packName;
                }
                if (!dateUnreadable && dateCode != null)
                {
                    _orderLine.DateCode = dateCode;
                }

                currentOrder.AddOrderLine(_orderLine);
            }

            return _orderLine;
        }

        public static GetOrderForReturnItemResult AddReturn(MobileCache mobileCache, List<sollevik.PricingLogic.Order> currentStopOrders, sollevik.PricingLogic.Order currentOrder, int productSetNid, int empNid, int itemNid, int returnReasonNid, int qty)
        {
            return AddReturn(mobileCache, currentStopOrders, currentOrder, productSetNid, empNid, itemNid, returnReasonNid, qty, "", false, null);
        }

        /// <summary>
        /// Decides whether the return belongs on a separate order. Empty and billing-code items
        /// stay on the current invoice when the customer's partitioner ignores billing codes. The
        /// two mode flags passed on are always opposite, so exactly one branch of
        /// GetOrderForReturnItem runs. The writeoff is set again afterwards, so a merged existing
        /// line also carries it, and payment terms are recomputed for the chosen order.
        /// </summary>
        public static GetOrderForReturnItemResult AddReturn(MobileCache mobileCache, List<sollevik.PricingLogic.Order> currentStopOrders, sollevik.PricingLogic.Order currentOrder, int productSetNid, int empNid, int itemNid, int returnReasonNid, int qty, string packName, bool dateUnreadable, sollevik.ShortDate? dateCode)
        {
            var _returnsOnDifferentOrder = ReturnsOnDifferentOrder(mobileCache, currentOrder);
            if (_returnsOnDifferentOrder)
            {
                var _cachedCustomer = mobileCache.GetCustomerInfo(currentOrder.ToCusNid);

                if (_cachedCustomer.ReturnsPartitionerIgnoresBillingCodes)
                {
                    var _itemRecord = mobileCache.MobileDownload.ItemRecord(itemNid);
                    var _itemIsBillingCode = _itemRecord.IsBillingCode;
                    var _itemIsEmpty = _itemRecord.IsEmpty;

                    //don't offer a new return order if the item return is an empty or billing code
                    //but when selecting billing code or empty, if the current order has any existing item, then make it on a separate order
                    if (_itemIsEmpty || _itemIsBillingCode)
                    {
                        _returnsOnDifferentOrder = false;
                    }
                }
            }

            var _result = GetOrderForReturnItem(mobileCache, currentStopOrders, currentOrder, productSetNid, empNid, itemNid, _returnsOnDifferentOrder, !_returnsOnDifferentOrder);
            var _currentOrder = _result.ReturnOrder;
            var _orderLine = AddReturnLineToOrder(mobileCache, _currentOrder, itemNid, qty, returnReasonNid, packName, dateUnreadable, dateCode);

            _orderLine.ItemWriteoffNid = returnReasonNid;
            _currentOrder.PaymentTermsNid = _currentOrder.GetApplicablePaymentTermsNid();

            return _result;
        }

        /// <summary>
        /// Builds a single trial line, with quantity -1 for a return or 1 for a sale, and asks the
        /// partitioner to combine it with the order's lines that have zero QtyShipped. Any outcome
        /// other than exactly one partition counts as a violation.
        /// </summary>
        public static bool ViolatesPartition(sollevik.PricingLogic.Order order, int itemNid, bool isReturn)
        {
            var _partitionLine = new sollevik.PricingLogic.PartitionLine(itemNid, isReturn ? -1 : 1);
            var _currentOrderLines = order.OrderLines.Where(x => x.QtyShipped == 0).ToArray();

            return sollevik.PricingLogic.OrderPartitioner.GetOrderPartitions(order, order.DeliveryInfo, _currentOrderLines, new[] { _partitionLine }, true).Count != 1;
        }

        /// <summary>
        /// Builds the payment list shown for one order. Applies that are not new mobile payments
        /// become credit-invoice payments, combined with the order's mobile payments. If an amount
        /// is still owed and the one-stop covering payment pays this AR, a synthetic entry copied
        /// from it covers exactly the remainder. Example: total 100 with 60 already paid adds a 40
        /// entry.
        /// </summary>
        public static IEnumerable<MobilePayment> FakeOutMobilePayments(sollevik.PricingLogic.Order o, MobileAR mobileAR)
        {
            var _arInfo = new Download.ArInfoRecord(o);
            var _mobilePayments = mobileAR.GetMobilePaymentsForThisAR(_arInfo);

            var oneStopCoveringPayment = mobileAR.OneStopCoveringPaymentPaysThisAR(_arInfo) ? mobileAR.OneStopCoveringPayment : null;
            var _newCusPaymentPayments = mobileAR.GetNonNewMobilePaymentAppliesToThisAR(_arInfo).Select(x => new MobilePayment()
            {
                PaymentOrderNumber = o.OrderNumber,
                PaymentAmount = x.Amount,
                PaymentType = ePaymentType.CreditInvoice,
                CheckNumber = x.FromOrderTicketNumber.ToString()
            });

            IEnumerable<MobilePayment> _allPayments = _newCusPaymentPayments.Union(_mobilePayments);
            var _remainingTotalCharged = o.TotalChargedOrCredited - _allPayments.Sum(x => x.PaymentAmount);
            // Nothing is added when the order is fully paid or in credit, or when no covering
            // payment applies.
            if (_remainingTotalCharged > 0 && oneStopCoveringPayment != null)
            {
                _allPayments = _allPayments.Union(new[]
                                                      {new MobilePayment()
                                                           {
                                                               CheckNumber = oneStopCoveringPayment.CheckNumber,
                                                               CompanyNid = oneStopCoveringPayment.CompanyNid,
                                                               CouponNumber = oneStopCoveringPayment.CouponNumber,
                                                               PaymentAmount = _remainingTotalCharged,
                                                               PaymentNote = oneStopCoveringPayment.PaymentNote,
                                                               PaymentNumber = oneStopCoveringPayment.PaymentNumber,
                                                               PaymentType = oneStopCoveringPayment.PaymentType,
                                                               ReceiptNumber = oneStopCoveringPayment.ReceiptNumber,
                                                               VoucherNumber = oneStopCoveringPayment.VoucherNumber,
                                                           } });
            }
            return _allPayments;
        }

        /// <summary>
        /// Returns null when the item may be added. The sell-status check comes first, so an item
        /// that cannot be sold reports that reason even if it would also break the partition.
        /// </summary>
        public static string GetReasonItemCantBeAddedToOrder(MobileCache mobileCache, sollevik.PricingLogic.Order currentOrder, int itemNid)
        {
            var _sellStatus = currentOrder.OrderCalculatorCache.GetSellStatus(itemNid);
            if (_sellStatus != sollevik.PricingLogic.AuthorizedItemStatus.OK)
            {
                return string.Format("Sorry, {0} can only be picked up, not sold:\r\n{1}", mobileCache.GetItemRecName(itemNid), sollevik.PricingLogic.OrderCalculatorCache.GetSellStatusMessage(_sellStatus));
            }
            else if (OneStopDelivery.ViolatesPartition(currentOrder, itemNid, false))
            {
                return string.Format("Sorry, {0} can't be added to this order, because it violates partition requirements.\r\nYou may be able to add it to another order for this stop.", mobileCache.GetItemRecName(itemNid));
            }
            return null;
        }

        /// <summary>
        /// Always appends a new line with positive quantity and never merges with an existing line
        /// for the same item, unlike AddReturnLineToOrder.
        /// </summary>
        public static void AddItemToOrder(MobileCache mobileCache, sollevik.PricingLogic.Order currentOrder, int itemNid, int qty)
        {
            var _orderLine = new sollevik.PricingLogic.OrderLine(mobileCache)
                                 {
                                     ItemNid = itemNid,
                                     QtyShipped = qty
                                 };

            currentOrder.AddOrderLine(_orderLine);
        }
    }
}
