/*
 * Reads a warehouse record from a FieldScanner: shipping address, coordinates, keg deposit, pallet
 * optimization settings, next-day delivery cutoff and several text blobs that are unpacked during
 * construction. Each Fetch call consumes the next field, so the scanner constructor must fetch in
 * exactly the order the record was written. Stock levels, close-dated levels and on-order
 * quantities are decoded from digit-and-letter byte blobs into private dictionaries. These are set
 * to null when empty, so the lookup methods can tell "no level data" apart from "item not
 * stocked". IsPastWarehouseCutoffDate combines the cutoff settings with the no-sell-days blob to
 * warn about late next-day orders.
 */
namespace MobileDatabase.Download
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using sollevik;
    using sollevik.PricingLogic;
    using System.Globalization;

    public class Warehouse : PlusOptionRecord
    {
        /// <summary>
        /// ItemNid to available quantity. It is null when the blob held no items or when the
        /// parameterless constructor was used.
        /// </summary>
        private Dictionary<int, int> itemLevels;
        /// <summary>
        /// ItemNid to close-dated quantity, filled from the same blob entries as itemLevels and set
        /// to null under the same conditions.
        /// </summary>
        private Dictionary<int, int> CloseDateLevels;
        /// <summary>
        /// On-order details keyed by AltPackFamilyNid. It is null when the on-order blob held no
        /// entries.
        /// </summary>
        private Dictionary<int, OnOrderInfo> OnOrderByAltPackFamilyNid;

        private string shipAdr1 = "";
        private string shipAdr2 = "";
        private string shipCity = "";
        private string shipState = "";
        private string shipZip = "";
        private string shipAdr3 = "";
        /// <summary>
        /// Area id to area name, filled from the areas blob in the scanner constructor.
        /// </summary>
        private Dictionary<int, string> warehouseAreas = new Dictionary<int, string>();

        public Warehouse()
        {
        }

        public string ShipAdr1
        {
            get { return this.shipAdr1; }
        }

        public string ShipAdr2
        {
            get { return this.shipAdr2; }
        }

        public string ShipCity
        {
            get { return this.shipCity; }
        }

        public string ShipState
        {
            get { return this.shipState; }
        }

        public string ShipZip
        {
            get { return this.shipZip; }
        }

        public string ShipAdr3
        {
            get { return this.shipAdr3; }
        }
        
        public Dictionary<int, string> WarehouseAreas
        {
            get { return this.warehouseAreas; }
        }

        public decimal KegDeposit { get; private set; }

        public double ShipLatitude { get; private set; }
        public double ShipLongitude { get; private set; }
        public int? DefaultOffDayDeliveryDriverNid { get; private set; }

        public string NoSellDaysBlob { get; private set; }

        public bool HasKegDeposit { get; private set; }

        public int CompanyNid { get; private set; }

        public int VendProductSetNid { get; private set; }

        public string WarehouseItemAvailability { get; private set; }

        public PalletOptimizationLayerPickItem[] PalletOptimizationCoreItems { get; private set; }
        public PalletOptimizationLayerFillerItem[] PalletOptimizationLayerFillerItems { get; private set; }
        public bool PalletOptimizationUseLayerPickRounding { get; private set; }
        public bool PalletOptimizationUsePercentCompleteLayerRounding { get; private set; }
        public bool PalletOptimizationUsePackageFillLayerRounding { get; private set; }
        public byte LayerRoundingPercentCompleteMinimumX100 { get; private set; }
        public byte LayerRoundingPackageFillPercentMinimumX100 { get; private set; }
        /// <summary>
        /// True when any one of the three layer rounding modes is on. The minimum thresholds and
        /// the rounding item lists do not affect it.
        /// </summary>
        public bool PalletOptimizationEnabled
        {
            get
            {
                return this.PalletOptimizationUseLayerPickRounding || this.PalletOptimizationUsePackageFillLayerRounding || this.PalletOptimizationUsePercentCompleteLayerRounding;
            }
        }

        public bool AllowMobileHotShotRequests { get; private set; }
        public DateTime? NextDayDeliveryCutoffTime { get; private set; }
        public int? NextDayDeliveryCutoffWarningWindowInMinutes { get; private set; }

        public RecNidSet PalletOptimizationPercentCompleteLayerRoundingItems { get; private set; }
        public int? SellableItemsProductSetNid { get; private set; }

        public TruckReplenSettings TruckReplenSettings { get; private set; }

        public bool InMarketSameProduct { get; private set; }

        /// <summary>
        /// Where the warehouse stands in the login list's warehouse order.
        /// </summary>
        public int DisplayOrder { get; private set; }

        /// <summary>
        /// The warehouse as an option of an employee's login warehouses (EmployeeLoginInformation.Warehouses): its RecNid.
        /// </summary>
        public int Wropt { get { return this.RecNid; } }

        /// <summary>
        /// The base constructor reads the shared record fields first, so RecNid is already set when
        /// UnblobCoreItems and UnblobLayerFillerItems copy it into each item. Adding, removing or
        /// reordering a Fetch call here shifts every later field.
        /// </summary>
        internal
        Warehouse(FieldScanner rr)
            : base(rr)
        {
            this.shipAdr1 = rr.FetchField();
            this.shipAdr2 = rr.FetchField();
            this.shipCity = rr.FetchField();
            this.shipState = rr.FetchField();
            this.shipZip = rr.FetchField();
            this.shipAdr3 = rr.FetchField();

            string warehouseAreasBlob = rr.FetchField();

            this.KegDeposit = rr.FetchAmount2();

            string lat = rr.FetchField();
            string lon = rr.FetchField();

            // Both coordinates must be present. If either is empty, both stay 0.
            if (!string.IsNullOrEmpty(lat) && !string.IsNullOrEmpty(lon))
            {
                // coordinates are synced in invariant format, so parse them culture-independently
                this.ShipLatitude = double.Parse(lat, CultureInfo.InvariantCulture);
                this.ShipLongitude = double.Parse(lon, CultureInfo.InvariantCulture);
            }

            // Areas arrive as "name{id}" segments, each closed by '}'. For example,
            // "Dock{3}Cooler{7}" splits into "Dock{3", "Cooler{7" and "", and gives {3: "Dock", 7:
            // "Cooler"}. The empty trailing segment is skipped.
            if(!string.IsNullOrEmpty(warehouseAreasBlob))
            {
                string[] warehouseAreasObjects = warehouseAreasBlob.Split(new char[] { '}' });
                foreach (var warehouseAreasObject in warehouseAreasObjects)
                {
                    if(!string.IsNullOrEmpty(warehouseAreasObject))
                    {
                        var warehouseArea = warehouseAreasObject.Split(new char[] { '{' });
                        // A repeated area id makes Add throw. A segment with no '{' makes the [1]
                        // index throw.
                        this.warehouseAreas.Add(int.Parse(warehouseArea[1], CultureInfo.InvariantCulture), warehouseArea[0]);
                    }
                }
            }

            var tmpDefaultOffDayDeliveryDriverNid = rr.FetchField();
            var driverNid = 0;

            if (!string.IsNullOrEmpty(tmpDefaultOffDayDeliveryDriverNid))
            {
                driverNid = int.Parse(tmpDefaultOffDayDeliveryDriverNid, CultureInfo.InvariantCulture);
            }

            // An empty field and a driver id of 0 both end up as null.
            this.DefaultOffDayDeliveryDriverNid = driverNid == 0 ? new int?() : driverNid;
            this.NoSellDaysBlob = rr.FetchBigString();

            this.HasKegDeposit = rr.FetchBool();

            this.CompanyNid = rr.FetchInt();

            this.VendProductSetNid = rr.FetchInt();

            itemLevels = new Dictionary<int, int>();
            CloseDateLevels = new Dictionary<int, int>();
            OnOrderByAltPackFamilyNid = new Dictionary<int, OnOrderInfo>();

            var qtysItemsBlob = rr.FetchNullableByteArray();

            // Builds both level dictionaries from the same entries. If an ItemNid appears twice,
            // the later entry overwrites the earlier one.
            foreach (ItemQtyInfo info in GetItemQtyInfo(qtysItemsBlob))
            {
                this.itemLevels[info.ItemNid] = info.Qty;
                this.CloseDateLevels[info.ItemNid] = info.QtyCloseDated;
            }
            // Turning empty into null is what lets GetAvailableInventory and
            // GetAvailableCloseDatedInventory return null rather than 0.
            if (itemLevels.Count == 0)
            {
                itemLevels = null;
            }
            if (CloseDateLevels.Count == 0)
            {
                CloseDateLevels = null;
            }

            this.PalletOptimizationCoreItems = UnblobCoreItems(rr.FetchField());

            var onOrderBlob = rr.FetchNullableByteArray();

            // ToDictionary throws if two entries share an AltPackFamilyNid. A null blob yields no
            // entries, so the dictionary ends up null.
            OnOrderByAltPackFamilyNid = GetOnOrderInfo(onOrderBlob).ToDictionary(x => x.AltPackFamilyNid);
            if (OnOrderByAltPackFamilyNid.Count == 0)
            {
                OnOrderByAltPackFamilyNid = null;
            }

            this.PalletOptimizationUseLayerPickRounding = rr.FetchBool();
            this.PalletOptimizationUsePercentCompleteLayerRounding = rr.FetchBool();
            this.PalletOptimizationUsePackageFillLayerRounding = rr.FetchBool();

            this.LayerRoundingPercentCompleteMinimumX100 = (byte)rr.FetchInt();
            this.LayerRoundingPackageFillPercentMinimumX100 = (byte)rr.FetchInt();
            string layerRoundingItems = rr.FetchBigString();
            // A comma-separated id list; for example, "4,9" gives a set holding 4 and 9. An empty
            // or null field gives an empty set, never null.
            if (!string.IsNullOrEmpty(layerRoundingItems))
            {
                this.PalletOptimizationPercentCompleteLayerRoundingItems = new RecNidSet(layerRoundingItems.Split(',').Select(x => int.Parse(x)));
            }
            else
            {
                this.PalletOptimizationPercentCompleteLayerRoundingItems = new RecNidSet();
            }
            this.PalletOptimizationLayerFillerItems = UnblobLayerFillerItems(rr.FetchField());
            this.NextDayDeliveryCutoffTime = rr.FetchNullableDateTime();
            this.NextDayDeliveryCutoffWarningWindowInMinutes = rr.FetchNullableInt();
            this.AllowMobileHotShotRequests = rr.FetchBool();
            this.SellableItemsProductSetNid = rr.FetchNullableInt();

            // A stored 0 is treated the same as no product set.
            if (this.SellableItemsProductSetNid != null)
            {
                if (this.SellableItemsProductSetNid == 0)
                {
                    this.SellableItemsProductSetNid = null;
                }
            }

            this.TruckReplenSettings = TruckReplenSettings.FromBlob(rr.FetchField());

            this.InMarketSameProduct = rr.FetchBool();

            this.DisplayOrder = rr.FetchInt();
        }
        
        public
        bool HasLevels
        {
            // False both when no level data was synced and when the dictionary was set to null.
            get { return this.itemLevels != null && this.itemLevels.Any(); }
        }

        /// <summary>
        /// Returns null when the warehouse has no level data at all. When level data exists, an
        /// item that is not in it returns 0.
        /// </summary>
        public
        int? GetAvailableInventory(int itemNid)
        {
            if (this.itemLevels == null)
            {
                return null;
            }

            int qty;
            if (this.itemLevels.TryGetValue(itemNid, out qty))
            {
                return qty;
            }
            return 0;
        }

        /// <summary>
        /// Same null-versus-0 rule as GetAvailableInventory, using the close-dated levels.
        /// </summary>
        public
        int? GetAvailableCloseDatedInventory(int itemNid)
        {
            if (this.CloseDateLevels == null)
            {
                return null;
            }

            int qty;
            if (this.CloseDateLevels.TryGetValue(itemNid, out qty))
            {
                return qty;
            }
            return 0;
        }

        /// <summary>
        /// Returns true, with a message for the user, only for orders shipping on the next selling
        /// day while the current time is inside the warning window or past the cutoff. In every
        /// other case it returns false with an empty message.
        /// </summary>
        public
        bool IsPastWarehouseCutoffDate(DateTime orderShipDate, bool callingFromEoTouch, out string warningMessage)
        {
            warningMessage = "";

            if (this.NextDayDeliveryCutoffTime != null)
            {
                // Next selling day on or after tomorrow, according to NoSellDaysBlob.
                // orderShipDate must equal it exactly, including the time component, because the
                // comparison uses ==.
                var nextSellingDay = sollevik.NoSellDaysBlob.GetNextSellingDay(NoSellDaysBlob, DateTime.Today.AddDays(1));
                if (orderShipDate == nextSellingDay)
                {
                    var timeNow = DateTime.Now;
                    // Only the time of day of the cutoff is used, in minutes since midnight. For
                    // example, a cutoff of 15:00 gives 900, and a 30-minute window gives a start
                    // of 870. At 14:45 (885) the first warning applies; at 15:10 (910) the second
                    // one applies.
                    var cutoffEnd = ((DateTime)NextDayDeliveryCutoffTime).TimeOfDay.TotalMinutes;
                    var cutoffStart = cutoffEnd - (NextDayDeliveryCutoffWarningWindowInMinutes ?? 0);

                    var endMessage = callingFromEoTouch ? eoLocale.GetText("Do you want to proceed?") : eoLocale.GetText("Do you want to review the invoice?");

                    // Both bounds are strict: at exactly cutoffStart no warning is given, and
                    // exactly cutoffEnd falls to the next check. With no window set, start equals
                    // end, so this branch can never match.
                    if (timeNow.TimeOfDay.TotalMinutes > cutoffStart && timeNow.TimeOfDay.TotalMinutes < cutoffEnd)
                    {
                        warningMessage = eoLocale.Format("The order entry upload cutoff period ends at {0:h:mm tt}. Please upload before this time or the order will be pushed to the next scheduled delivery day.", NextDayDeliveryCutoffTime.Value) + " " + endMessage;
                        return true;
                    }

                    if (timeNow.TimeOfDay.TotalMinutes >= cutoffEnd)
                    {
                        warningMessage = eoLocale.Format("The order entry cutoff period ended for orders today at {0:h:mm tt}. When uploaded, this order will be pushed to the next scheduled delivery day.", NextDayDeliveryCutoffTime.Value) + " " + endMessage;
                        return true;
                    }
                }
            }

            return false;        
        }

        private class ItemQtyInfo
        {
            public int ItemNid { get; set; }
            public int Qty { get; set; }

            public int QtyCloseDated { get; set; }
        }

        /// <summary>
        /// Decodes the stock blob. Digits accumulate a number, and each letter decides what the
        /// number was: 'Q' is the quantity, 'C' the close-dated quantity, and 'I' is the ItemNid,
        /// which ends the entry. For example, "5Q2C101I" yields ItemNid 101, Qty 5, QtyCloseDated
        /// 2. A null blob yields nothing, and any other non-digit byte throws ArgumentException.
        /// </summary>
        private static IEnumerable<ItemQtyInfo> GetItemQtyInfo(IEnumerable<Byte> qtyItemBlob)
        {
            if (qtyItemBlob != null)
            {
                int Qty = 0;
                int QtyCloseDated = 0;
                int RecNid = 0;

                foreach (var item in qtyItemBlob)
                {
                    var c = (char)item;

                    if (char.IsDigit(c))
                    {
                        RecNid = (RecNid * 10) + (c - '0');
                    }
                    else
                    {
                        switch (c)
                        {
                            // Qty and QtyCloseDated are not reset after 'I', so an entry without
                            // its own 'Q' or 'C' reuses the last value read.
                            case 'Q': Qty = RecNid; RecNid = 0; break;
                            case 'C': QtyCloseDated = RecNid; RecNid = 0; break;
                            case 'I':
                                yield return new ItemQtyInfo() { ItemNid = RecNid, Qty = Qty, QtyCloseDated = QtyCloseDated };
                                RecNid = 0;
                                break;
                            default:
                                throw new ArgumentException();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same letter scheme as GetItemQtyInfo: 'Q' is the quantity ordered, 'D' the expected
        /// date, and 'I' the AltPackFamilyNid, which ends the entry. Any other non-digit byte
        /// throws ArgumentException. The quantity and date carry over between entries, and the date
        /// starts at ShortDate.MaxValue when no 'D' has been seen.
        /// </summary>
        private static IEnumerable<OnOrderInfo> GetOnOrderInfo(IEnumerable<Byte> onOrderBlob)
        {
            if (onOrderBlob != null)
            {
                int QtyOrdered = 0;
                ShortDate ExpectedDate = ShortDate.MaxValue;
                int AltPackFamilyNid = 0;

                foreach (var item in onOrderBlob)
                {
                    var c = (char)item;

                    if (char.IsDigit(c))
                    {
                        AltPackFamilyNid = (AltPackFamilyNid * 10) + (c - '0');
                    }
                    else
                    {
                        switch (c)
                        {
                            case 'Q': QtyOrdered = AltPackFamilyNid; AltPackFamilyNid = 0; break;
                            // The accumulated number is passed to the ShortDate constructor as is.
                            case 'D': ExpectedDate = new ShortDate(AltPackFamilyNid); AltPackFamilyNid = 0; break;
                            case 'I':
                                yield return new OnOrderInfo() { AltPackFamilyNid = AltPackFamilyNid, QtyOrdered = QtyOrdered, ExpectedDate = (DateTime)ExpectedDate };
                                AltPackFamilyNid = 0;
                                break;
                            default:
                                throw new ArgumentException();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null both when no on-order data was synced and when this AltPackFamilyNid has no
        /// entry.
        /// </summary>
        public
        OnOrderInfo GetOnOrderInventory(int altPackFamilyNid)
        {
            OnOrderInfo info;
            if (OnOrderByAltPackFamilyNid != null && OnOrderByAltPackFamilyNid.TryGetValue(altPackFamilyNid, out info))
            {
                return info;
            }
            return null;
        }

        public
        class OnOrderInfo
        {
            public int AltPackFamilyNid { get; set; }
            public int QtyOrdered { get; set; }
            public DateTime ExpectedDate { get; set; }
        }

        public 
        struct WarehouseInventoryAvailability
        {
            private int whseNid;
            private int itemNid;
            private int quantity;

            public int WarehouseNid
            {
                get { return this.whseNid; }
                internal set { this.whseNid = value; }
            }

            public int ItemNid
            {
                get { return this.itemNid; }
                internal set { this.itemNid = value; }
            }

            public int Quantity
            {
                get { return this.quantity; }
                internal set { this.quantity = value; }
            }
        }

        /// <summary>
        /// Records are separated by ';' and hold "itemNid,minQty,sequence". For example,
        /// "10,2,1;11,4,2;" gives two items, and the empty piece after the last ';' is dropped. A
        /// record with fewer than three fields throws.
        /// </summary>
        private
        PalletOptimizationLayerPickItem[] UnblobCoreItems(string blob)
        {
            var items = blob.Split(new char[] { ';' }).Where(x => !string.IsNullOrEmpty(x));

            return items.Select(
                x =>
                {
                    var fields = x.Split(new char[] { ',' });
                    var itemNid = int.Parse(fields[0]);
                    var minQty = int.Parse(fields[1]);
                    var sequence = int.Parse(fields[2]);
                    return new PalletOptimizationLayerPickItem() { WhseNid = this.RecNid, ItemNid = itemNid, MinQty = minQty, Sequence = sequence };
                }).ToArray();
        }

        /// <summary>
        /// Same layout as UnblobCoreItems, with each record read as
        /// "altPackFamilyNid,packageNid,sequence".
        /// </summary>
        private
        PalletOptimizationLayerFillerItem[] UnblobLayerFillerItems(string blob)
        {
            var items = blob.Split(new char[] { ';' }).Where(x => !string.IsNullOrEmpty(x));

            return items.Select(
                x =>
                {
                    var fields = x.Split(new char[] { ',' });
                    var altPackFamilyNid = int.Parse(fields[0]);
                    var packageNid = int.Parse(fields[1]);
                    var sequence = int.Parse(fields[2]);
                    return new PalletOptimizationLayerFillerItem() { WhseNid = this.RecNid, AltPackFamilyNid = altPackFamilyNid, PkgNid = packageNid, Sequence = sequence };
                }).ToArray();
        }

    }
}
