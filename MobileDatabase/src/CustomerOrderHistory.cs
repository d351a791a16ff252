/*
 * Builds a customer's recent order history for display, with one row per date and status. The
 * constructor reads four sources in turn: prior uploads, the current upload, downloaded
 * deliveries, and the customer's downloaded item sales. It skips the active order and any order
 * number already taken from an earlier source, so the first source that lists an order wins. Each
 * order line becomes a OneItem, which is filed under a OneDay keyed by date text plus status.
 * AddItem merges lines for the same item through Accumulate. At the end the rows are sorted newest
 * first and cut to maxOneDayEntries.
 */
using System;
using System.Collections.Generic;

namespace MobileDatabase {
    public class CustomerOrderHistory {
        /// <summary>
        /// One history row holds every order that shares a date and status, with their lines merged
        /// per item. Reading Items discards the per-item map, so every AddItem call has to come
        /// before the first read of Items.
        /// </summary>
        public class OneDay {
            private List<string> orderNumbers = new List<string>();
            private DateTime date;
            private string status;
            private bool hasCuts;
            private bool hasAdds;

            /// <summary>
            /// Order numbers appear in the order they were first added, joined by commas with no
            /// spaces, e.g. "1001,1005".
            /// </summary>
            public string OrderNumbers{
                get{ return string.Join(",", orderNumbers.ToArray()); }
            }
            public DateTime Date { get { return date; } }
            public string Status { get { return status; } }
            public bool HasCuts { get { return hasCuts; } }
            public bool HasAdds { get { return hasAdds; } }

            /// <summary>
            /// Returns the empty string when no line had a cut or an add; if both flags are set,
            /// the combined text is returned.
            /// </summary>
            public string CutsDescription {
                get {
                    if (hasCuts && hasAdds) return "Cuts + adds";
                    if (hasCuts) return "Had cuts";
                    if (hasAdds) return "Had adds";
                    return "";
                }
            }

            public string ViewOrder{
                get{ return "         View"; }
            }

            /// <summary>
            /// Working map from ItemNid to the merged item. AddItem fills it, and it is set to null
            /// once Items builds its array.
            /// </summary>
            private Dictionary<int, OneItem> itemsByItemNid = new Dictionary<int, OneItem>();
            private OneItem[] items;

            /// <summary>
            /// On the first read, the merged items are copied into an array, sorted
            /// case-insensitively by RecName and cached. Later reads return that same array.
            /// </summary>
            public OneItem[] Items {
                get {
                    if (items == null) {
                        items = new List<OneItem>(itemsByItemNid.Values).ToArray();
                        itemsByItemNid = null;
                        Array.Sort(items, (x, y) => string.Compare(x.RecName, y.RecName, true));
                    }
                    return items;
                }
            }

            internal OneDay(DateTime date, string status, int orderNumber){
                // The time of day is dropped, so the row holds only the calendar date.
                this.date = date.Date;
                this.status = status;
                // Order numbers are kept as invariant-culture text, so the duplicate check in
                // AddOrderNumber compares like with like.
                this.orderNumbers.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture,"{0}",orderNumber));
            }

            internal void AddItem(OneItem oneItem) {
                // The flags come from each incoming line's own QtyCut, not from the merged totals.
                // A short line and an over line for the same item therefore set both flags even if
                // they cancel out, and a null QtyCut sets neither.
                if (oneItem.QtyCut < 0) hasCuts = true;
                else if (oneItem.QtyCut > 0) hasAdds = true;

                OneItem item;    
                // The first line for an item seeds an entry with zero quantity, zero amounts and
                // null delivery, so every line, the first included, goes through Accumulate.
                if (! itemsByItemNid.TryGetValue(oneItem.ItemNid, out item))
                    itemsByItemNid[oneItem.ItemNid] = item = new OneItem(oneItem.ItemNid, oneItem.RecKey, oneItem.RecName, oneItem.PackName, 0, null, 0, 0, 0, false);
                item.Accumulate(oneItem);
            }

            public override string ToString() {
                return string.Format("{0:d} {1} Cuts={2} Adds={3}", date, status, HasCuts, HasAdds);
            }

            internal void AddOrderNumber(int orderNumber) {
                // Duplicates are ignored, so an order whose several lines land in this day is
                // listed once.
                if(!this.orderNumbers.Contains(string.Format(System.Globalization.CultureInfo.InvariantCulture,"{0}",orderNumber)))
                    this.orderNumbers.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture,"{0}",orderNumber));
            }
        }

        /// <summary>
        /// One item's quantities and extended amounts (unit value times quantity ordered). Lines
        /// can be summed, and the per-unit values are recovered as weighted averages.
        /// </summary>
        public class OneItem {
            private int itemNid;
            private string packName;
            private string recKey;
            private string recName;
            private int qtyOrdered;
            private int? qtyDelivered;
            private decimal xUnitPrice;
            private decimal xUnitDisc;
            private decimal xUnitDeposit;

            /// <summary>
            /// Average unit price over all accumulated units, e.g. 4 at 2.50 plus 2 at 3.00 gives
            /// 16.00 / 6 ≈ 2.667. A zero ordered quantity returns 0 instead of dividing by zero.
            /// </summary>
            public decimal UnitPrice {
                get {
                    if (QtyOrdered == 0) return 0;
                    return xUnitPrice / qtyOrdered;
                }
            }
            public decimal UnitDisc {
                get {
                    if (QtyOrdered == 0) return 0;
                    return xUnitDisc / qtyOrdered;
                }
            }
            public decimal UnitDeposit {
                get {
                    if (QtyOrdered == 0) return 0;
                    return xUnitDeposit / qtyOrdered;
                }
            }
            /// <summary>
            /// Extended price less extended discount plus extended deposit, e.g. 10.00 - 1.00 +
            /// 0.40 = 9.40. The result is 0 whenever the ordered quantity is 0, even if amounts
            /// were accumulated.
            /// </summary>
            public decimal Total {
                get {
                    if (QtyOrdered == 0) return 0;
                    return (xUnitPrice - xUnitDisc) + xUnitDeposit;
                }
            }

            public int ItemNid { get { return itemNid; } }
            public string PackName { get { return packName; } }
            public string RecKey { get { return recKey; } }
            public string RecName { get { return recName; } }

            public int QtyOrdered {
                get { return qtyOrdered; }
                internal set { qtyOrdered = value; }
            }
            public int? QtyDelivered {
                get { return qtyDelivered; }
                internal set { qtyDelivered = value; }
            }
            /// <summary>
            /// Delivered minus ordered. A negative value is a cut (ordered 10, delivered 8 gives
            /// -2) and a positive value is an add (ordered 0, delivered 3 gives 3). The result is
            /// null while delivery is unknown, and a negative delivery against nothing ordered
            /// gives 0.
            /// </summary>
            public int? QtyCut {
                get {
                    if (qtyDelivered == null)
                        return null;
                    if (qtyOrdered == 0 && qtyDelivered < 0)
                        return 0;
                    return qtyDelivered - qtyOrdered;
                }
            }

            public bool IsAutoDisc { get; private set; }

            public OneItem(int itemNid, string recKey, string recName, string packName, int qtyOrdered, int? qtyDelivered, decimal unitPrice, decimal unitDisc, decimal unitDeposit, bool isAutoDisc) {
                this.itemNid = itemNid;
                this.recKey = recKey;
                this.recName = recName;
                this.packName = packName;
                this.qtyOrdered = qtyOrdered;
                this.qtyDelivered = qtyDelivered;
                // Amounts are stored already multiplied by the quantity ordered, and the Unit
                // getters divide them back.
                this.xUnitPrice = unitPrice * qtyOrdered;
                this.xUnitDisc = unitDisc * qtyOrdered;
                this.xUnitDeposit = unitDeposit * qtyOrdered;
                this.IsAutoDisc = isAutoDisc;
            }

            public void Accumulate(OneItem item) {
                // Merging two different items would mix their prices, so this throws.
                if (this.itemNid != item.ItemNid) throw new Exception("Can't accumulate different items");
                this.xUnitPrice += item.xUnitPrice;
                this.xUnitDisc += item.xUnitDisc;
                this.xUnitDeposit += item.xUnitDeposit;
                if (item.IsAutoDisc)
                    return; // don't accumulate quantities for auto disc, but do still accumulate the price.
                this.qtyOrdered += item.QtyOrdered;
                // Delivered stays null until some line reports a delivery. A null total then
                // starts at 0, so the added quantity is not lost to null arithmetic.
                if (item.qtyDelivered != null) {
                    if (this.qtyDelivered == null) this.qtyDelivered = 0;
                    this.qtyDelivered += item.QtyDelivered;
                }
            }
        }

        private OneDay[] days;
        public OneDay[] Days { get { return days; } }

        /// <summary>
        /// Files every line of one order under the OneDay for its date and the given status,
        /// creating that day the first time it is needed.
        /// </summary>
        private void AddOrder(MobileCache mobileCache, Dictionary<string, OneDay> tempDays, string status, OrderBlob orderBlob) {
            DateTime date;
            // Deliveries of downloaded orders and stops are dated by DeliveredDate, and all other
            // order types by ShippedDate. Both dates are cast without a null check, so the one
            // used must be set.
            bool isDelivering = orderBlob.OrderType == sollevik.PricingLogic.eOrderType.DeliveryOfDownloadedOrder || orderBlob.OrderType == sollevik.PricingLogic.eOrderType.Stop;
            if (isDelivering) {
                date = orderBlob.DeliveredDate.Value;
            } else {
                date = (DateTime)orderBlob.ShippedDate;
            }
            foreach (OrderBlob.Line line in orderBlob.Lines) {
                int? qtyDelivered = line.QtyShipped;
                // Lines with nothing ordered and nothing shipped are left out. An order made only
                // of such lines creates no day, although the constructor has already marked it
                // seen.
                if (line.QtyOrdered == 0 && line.QtyShipped == 0)
                    continue;
                // A line counts as auto discount only when it is an auto free-goods line priced at
                // 0. Accumulate then adds its amounts but not its quantities.
                OneItem item = new OneItem(
                    line.ItemNid, 
                    mobileCache.GetItemRecKey(line.ItemNid), 
                    mobileCache.GetItemRecName(line.ItemNid), 
                    mobileCache.GetItemPackName(line.ItemNid), 
                    line.QtyOrdered, 
                    qtyDelivered, 
                    line.UnitPrice, 
                    line.UnitDisc, 
                    line.UnitDeposit,
                    line.AutoFreeGoodsLine && line.UnitPrice==0
                );

                // The key is the current culture's short date plus the status, so the same date
                // with different statuses gives separate rows.
                string key = string.Format("{0:d} {1}", date, status);
                OneDay thisDay;
                if (!tempDays.TryGetValue(key, out thisDay)) {
                    tempDays[key] = thisDay = new OneDay(date, status, orderBlob.OrderNumber);
                } else { 
                    thisDay.AddOrderNumber(orderBlob.OrderNumber);
                }
                thisDay.AddItem(item);
            }
        }

        internal CustomerOrderHistory(MobileCache mobileCache, int cusNid, int activeOrderNumber, int maxOneDayEntries) {
            Dictionary<string, OneDay> tempDays = new Dictionary<string, OneDay>();
            Dictionary<int, bool> seenOrderNumbers = new Dictionary<int, bool>();

            foreach (MobileUpload mobileUpload in mobileCache.PriorMobileUploads) {
                foreach (OrderBlob orderBlob in mobileUpload.Orders) {
                    // The order number is marked seen before AddOrder, so the same number in a
                    // later source is skipped.
                    if (activeOrderNumber == orderBlob.OrderNumber) continue;
                    if (seenOrderNumbers.ContainsKey(orderBlob.OrderNumber)) continue;
                    if (orderBlob.ToCusNid != cusNid) continue;
                    seenOrderNumbers[orderBlob.OrderNumber] = true;
                    AddOrder(mobileCache, tempDays, "Uploaded", orderBlob);
                }
            }

            foreach (OrderBlob orderBlob in mobileCache.MobileUpload.Orders) {
                if (activeOrderNumber == orderBlob.OrderNumber) continue;
                if (seenOrderNumbers.ContainsKey(orderBlob.OrderNumber)) continue;
                if (orderBlob.ToCusNid != cusNid) continue;
                seenOrderNumbers[orderBlob.OrderNumber] = true;
                AddOrder(mobileCache, tempDays, "Ready to upload", orderBlob);
            }

            foreach (OrderBlob orderBlob in mobileCache.DownloadedDeliveries) {
                if (activeOrderNumber == orderBlob.OrderNumber) continue;
                if (seenOrderNumbers.ContainsKey(orderBlob.OrderNumber)) continue;
                if (orderBlob.ToCusNid != cusNid) continue;
                seenOrderNumbers[orderBlob.OrderNumber] = true;
                AddOrder(mobileCache, tempDays, "To be delivered by you", orderBlob);
            }

            // Sale rows are read through Customer(cusNid), so there is no ToCusNid check. Rows are
            // never added to seenOrderNumbers, so several rows of one order are all kept.
            foreach (MobileDatabase.Download.CusItemSale cusItemSale in mobileCache.MobileDownload.Customer(cusNid).GetCusItemSalesSortedByOrderedDate(sollevik.ShortDate.MinValue)) {
                if (cusItemSale.OrderNumber == activeOrderNumber) continue;
                if (seenOrderNumbers.ContainsKey(cusItemSale.OrderNumber)) continue;
                sollevik.ShortDate date = cusItemSale.DeliveryDate;
                int? qtyDelivered = cusItemSale.QtyShipped;
                string status = "Waiting for delivery";
                // The status depends only on IsDelivered.
                if (cusItemSale.IsDelivered) status = "Delivered";
                OneItem item = new OneItem(
                    cusItemSale.ItemNid,
                    mobileCache.GetItemRecKey(cusItemSale.ItemNid),
                    mobileCache.GetItemRecName(cusItemSale.ItemNid),
                    mobileCache.GetItemPackName(cusItemSale.ItemNid),
                    cusItemSale.QtyOrdered,
                    qtyDelivered,
                    cusItemSale.UnitPrice,
                    cusItemSale.UnitDisc,
                    cusItemSale.UnitDeposit,
                    cusItemSale.AutoFreeGoodsLine && cusItemSale.UnitPrice == 0
                );
                string key = string.Format("{0:d} {1}", date, status);
                OneDay thisDay;
                if (!tempDays.TryGetValue(key, out thisDay)) {
                    tempDays[key] = thisDay = new OneDay((DateTime)date, status, cusItemSale.OrderNumber);
                }else{
                    thisDay.AddOrderNumber(cusItemSale.OrderNumber);
                }
                thisDay.AddItem(item);
            }

            {
                List<OneDay> list = new List<OneDay>(tempDays.Values);
                // Rows are sorted newest first. Rows with the same date but a different status
                // keep no fixed order, because List.Sort is not stable.
                list.Sort(delegate(OneDay x, OneDay y) {
                    return y.Date.CompareTo(x.Date);
                });
                {
                    List<OneDay> ndays = new List<OneDay>();
                    // Keeps at most maxOneDayEntries of the newest rows. A zero or negative limit
                    // gives an empty array, and if there are fewer rows than the limit, all of
                    // them are kept.
                    for (int i = 0; (i < maxOneDayEntries) && (i < list.Count); i++) {
                        ndays.Add(list[i]);
                    }
                    days = ndays.ToArray();
                }
            }
        }
    }
}
