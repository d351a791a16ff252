/*
 * Flattens an Order into a fixed, denormalized snapshot for sales history reporting. The
 * constructor copies header and money fields from the Order and builds the blob text with
 * MobileOrderParser.ToBlob when none is supplied. It then runs SetLines to copy the filtered lines
 * and fill ItemInfos. Only after that does it run ComputeSoldAndReturnedTotals, which reads Lines
 * and item data from the IDatabaseCache to produce case, keg and other quantities. Every property
 * has a private setter, so nothing changes after construction. The query methods either scan
 * Lines, treating a positive QtyShipped as sold and a negative one as returned, or look up
 * ItemInfos by item nid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase
{
    // orderblob stores everything we need to know about an order in a compact non-normalized way
    // its primarily for fast sales history reporting without parsing the entire order blob each time we need to know what was sold
    public class OrderBlob
    {
        /// <summary>
        /// Holds the caller's blob as given. When the caller passes null, it holds the text
        /// MobileOrderParser.ToBlob produces for the order instead.
        /// </summary>
        public string Blob { get; private set; }

        public int CoopTicketNumber { get; private set; }
        public String ShipAdr1 { get; private set; }
        public String ShipAdr2 { get; private set; }
        public String ShipCity { get; private set; }
        public String ShipZip { get; private set; }
        public String ShipState { get; private set; }
        public String PoNumber { get; private set; }
        public decimal InvoiceTotal { get; private set; }

        /// <summary>
        /// If IsCharge, this is InvoiceTotal, otherwise 0. Less confusing naming.
        /// </summary>
        public decimal GetTotalChargedOnAccount()
        {
            // Example: with IsCharge true and InvoiceTotal 125.40 this returns 125.40. With
            // IsCharge false it returns 0 whatever the invoice total is.
            return IsCharge ? InvoiceTotal : 0;
        }

        public int OrderNumber { get; private set; }
        public int ToCusNid { get; private set; }
        public int ToEquipNid { get; private set; }
        public int DrvEmpNid { get; private set; }
        public int SlsEmpNid { get; private set; }
        public eOrderType OrderType { get; private set; }
        public eOrderDEXStatus OrderDEXStatus { get; private set; }
        public bool HeldStatus { get; private set; }
        public bool ManualHold { get; private set; }
        public DateTime EnteredDate { get; private set; }
        public bool IsEft { get; private set; }

        /// <summary>
        /// if this order was a direct pay then the payment was made at the time of delivery
        /// in which case this order has the right to appear in direct pay reports and is not to appear on unpaided entered reports
        /// </summary>
        public bool IsCharge { get; private set; }
        
        public bool IsDelivered { get; private set; }
        public bool DeliveredByHandheld { get; private set; }
        public bool IsVoided { get; private set; }
        public bool IsHotShot { get; private set; }
        public String VoidReason { get; private set; }
        public bool IsPresell { get; private set; }
        public bool IsOffTruck { get; private set; }
        public int TrkNid { get; private set; }
        public int WhseNid { get; private set; }
        public int HostWhseNid { get; private set; }
        public int DeliveryChargeNid { get; private set; }
        public ShortDate ShippedDate { get; private set; }
        public ShortDate EarlyPayByDate { get; private set; }
        public ShortDate OrderedDate { get; private set; }
        /// <summary>
        /// Null unless the order's PushOffDate differed from DateTime.MinValue. PushOffReason is
        /// copied under the same condition, so it also stays null otherwise.
        /// </summary>
        public ShortDate? PushOffDate { get; private set; }
        public ShortDate? PromoDate { get; private set; }
        public DateTime? DeliveredDate { get; private set; }
        /// <summary>
        /// Prefers the delivery time and falls back to ShippedDate when DeliveredDate is null or
        /// MinValue. The constructor leaves DeliveredDate null when the order's value is MinValue,
        /// so undelivered orders report by ship date.
        /// </summary>
        public DateTime SalesHistoryDate { get { return DeliveredDate == null || DeliveredDate == DateTime.MinValue ? ShippedDate : DeliveredDate.Value; } }
        public string PushOffReason { get; private set; }
        public string PackNote { get; private set; }
        public string OrderTypeRecName { get; private set; }
        public int OrderTypeNid { get; private set; }
        /// <summary>
        /// Empty string when the order's LoadNumber is 0. Otherwise it is the number formatted with
        /// the invariant culture, so 1234 becomes "1234".
        /// </summary>
        public string LoadNumberText { get; private set; }
        public bool IsVendingReplenishment { get; private set; }

        /// <summary>
        /// Never null after construction, because a null or empty array on the order is replaced by
        /// a new zero-length array.
        /// </summary>
        public int[] OrderNumbersForPartitioner { get; private set; }

        public decimal TotalChargedOrCredited { get; private set; }
        public decimal XUnitPriceLessDiscPlusDeposit { get; private set; }
        public decimal XUnitPriceLessDiscPlusDepositCharged { get; private set; }
        public decimal XUnitPriceLessDiscPlusDepositCredited { get; private set; }
        public decimal XUnitDepositCharged { get; private set; }
        public decimal XUnitDepositCredited { get; private set; }
        public decimal XUnitCRVCharged { get; private set; }
        public decimal XUnitCRVCredited { get; private set; }
        public decimal XUnitDisc { get; private set; }
        public decimal DiscountAmt { get; private set; }
        public decimal SalesTax { get; private set; }
        public decimal TotalFreight { get; private set; }
        public decimal TotalAllFreightAndDeliveryCharges { get; private set; }
        /// <summary>
        /// Set from ComputeSoldAndReturnedTotals. The sold and returned quantities are all
        /// non-negative, because returns are negated before they are added.
        /// </summary>
        public CaseQty XSoldCasesQty { get; private set; }
        public CaseQty XSoldKegsQty { get; private set; }
        public CaseQty XSoldOtherQty { get; private set; }
        public CaseQty XSoldTotalQty { get; private set; }
        public decimal XSoldCasesDollars { get; private set; }
        public decimal XSoldKegsDollars { get; private set; }
        public decimal XSoldOtherDollars { get; private set; }
        public decimal XSoldTotalDollars { get; private set; }
        public CaseQty XReturnedCasesQty { get; private set; }
        public CaseQty XReturnedKegsQty { get; private set; }
        public CaseQty XReturnedOtherQty { get; private set; }
        public CaseQty XReturnedTotalQty { get; private set; }
        public decimal XReturnedCasesDollars { get; private set; }
        public decimal XReturnedKegsDollars { get; private set; }
        public decimal XReturnedOtherDollars { get; private set; }
        public decimal XReturnedTotalDollars { get; private set; }
        public int PaymentTermsNid { get; private set; }
        public decimal EarlyPayDiscountAmtPossible { get; private set; }
        /// <summary>
        /// Uses ShortDate.MinValue as the stored marker for no due date. The constructor maps a
        /// null order.DueDate to MinValue, and DueDate maps it back to null.
        /// </summary>
        private ShortDate _dueDate;
        public ShortDate? DueDate { get { return _dueDate != ShortDate.MinValue ? (ShortDate?)_dueDate : null; } }
        public int CompanyNid { get; private set; }
        public decimal POAAmount { get; private set; }
        public int DeliverySequence { get; private set; }
        public bool HasSignature { get; private set; }

        /// <summary>
        /// if we receive an order capture type 6 off the truck, this indicates that this is a 'vending fill' order
        /// and it is not the delivery of product, but something the specialist can use to re-supply the vending machine regardless
        /// of whether product was sold or not.
        /// </summary>
        public bool IsForPlanogramReset { get; private set; }

        /// <summary>
        /// Filled by SetLines. Lines with item nid 0, and lines carrying the session-only marker,
        /// never appear here.
        /// </summary>
        public ICollection<Line> Lines { get; private set; }
        /// <summary>
        /// Keyed by item nid. When several lines share an item, the last line copied wins, so the
        /// GetProper methods return that line's values.
        /// </summary>
        public Dictionary<int, ItemInfo> ItemInfos { get; private set; }
        /// <summary>
        /// Per-line copy of the order line's quantities and pricing. Nullable source amounts are
        /// stored as 0.
        /// </summary>
        public class Line
        {
            public int ItemNid { get; set; }
            public int AltPackFamilyNid { get; set; }
            public int QtyOrdered { get; set; }
            public int QtyShipped { get; set; }
            /// <summary>
            /// Kept nullable, unlike the close-date quantities, which SetLines converts from null
            /// to 0.
            /// </summary>
            public int? OriginalQtyShipped { get; set; }
            public int QtyCloseDateRequested { get; set; }
            public int QtyCloseDateShipped { get; set; }
            public int QtyDiscounted { get; set; }
            public bool HasInventoryImpact { get; set; }
            public Money4 UnitPrice { get; set; }
            public Money4 CMAOnAmt { get; set; }
            public Money4 CTMOnAmt { get; set; }
            public Money4 CCFOnAmt { get; set; }
            public Money4 CMAOffAmt { get; set; }
            public Money4 CTMOffAmt { get; set; }
            public Money4 CCFOffAmt { get; set; }
            public Money4 UnitDisc { get; set; }
            public Money4 UnitDeposit { get; set; }
            /// <summary>
            /// Net unit price: subtracts the discount and the three On amounts, then adds the
            /// deposit; the Off amounts are not used here. Example: UnitPrice 10.00, UnitDisc 1.00,
            /// CMAOnAmt 0.50, the other On amounts 0 and UnitDeposit 1.20 give 9.70.
            /// </summary>
            public Money4 UnitPriceLessDiscPlusDeposit { get { return UnitPrice - UnitDisc - CMAOnAmt - CTMOnAmt - CCFOnAmt + UnitDeposit; } }
            public string PickAndShipDateCodes { get; set; }
            public ShortDate? DateCode { get; set; }
            public bool AutoFreeGoodsLine { get; set; }
            public int Seq { get; set; }
            public int Promo1Nid { get; set; }
            public int ItemWriteoffNid { get; set; }
            /// <summary>
            /// Delegates to OrderLine.IsDiscountOnly with the price and discount. GetOrderMinimums
            /// uses it to ignore lines that sell nothing.
            /// </summary>
            public bool IsDiscountOnlyLine { get { return OrderLine.IsDiscountOnly(UnitPrice, UnitDisc); } }
        }
        /// <summary>
        /// Per-item values copied from an order line for build-to and count lookups. They are not
        /// summed across lines.
        /// </summary>
        public class ItemInfo
        {
            public Money2 RetailPrice { get; set; }
            public int BuildTo { get; set; }
            public Decimal2 Count { get; set; }
            public Decimal2 RouteBookBuildTo { get; set; }
        }
        /// <summary>
        /// Rebuilds both collections from scratch. It must run before ComputeSoldAndReturnedTotals
        /// and the query methods, which all read Lines or ItemInfos.
        /// </summary>
        private void SetLines(Order Order)
        {
            ItemInfos = new Dictionary<int, ItemInfo>();
            Lines = new List<Line>();
            foreach (OrderLine line in Order.OrderLines) {
                if (line.ItemNid == 0) continue; // keep backend valid or invalid items out
                
                if (line.QtyShipped == 0 && line.QtyOrdered == 0 && line.Count == -999999) continue; // keep invalid session only nids out

                // Count and RouteBookBuildTo are converted to Decimal2 on the way in.
                var iteminfo = new ItemInfo {
                    RetailPrice = line.RetailPrice,
                    BuildTo = line.BuildTo,
                    Count = (Decimal2)line.Count,
                    RouteBookBuildTo = (Decimal2)line.RouteBookBuildTo,
                };
                // Uses indexer assignment rather than Add, so a repeated item nid overwrites the
                // entry instead of throwing. The later line's values are the ones kept.
                ItemInfos[line.ItemNid] = iteminfo;

                // Adds one Line per surviving order line, in source order. Repeated items stay as
                // separate lines here, unlike in ItemInfos.
                Lines.Add(new Line {
                    AltPackFamilyNid = line.AltPackFamilyNid,
                    ItemNid = line.ItemNid,
                    QtyOrdered = line.QtyOrdered,
                    QtyShipped = line.QtyShipped,
                    OriginalQtyShipped = line.OriginalQtyShipped,
                    QtyCloseDateRequested = line.QtyCloseDateRequested ?? 0,
                    QtyCloseDateShipped = line.QtyCloseDateShipped ?? 0,
                    QtyDiscounted = line.QtyDiscounted,
                    HasInventoryImpact = line.HasInventoryImpact,
                    UnitPrice = (Money4)line.UnitPrice,
                    UnitDisc = (Money4)line.UnitDisc,
                    UnitDeposit = (Money4)line.UnitDeposit,
                    PickAndShipDateCodes = line.PickAndShipDateCodes,
                    DateCode = line.DateCode,
                    CMAOnAmt = (Money4)(line.CMAOnAmt ?? 0),
                    CTMOnAmt = (Money4)(line.CTMOnAmt ?? 0),
                    CCFOnAmt = (Money4)(line.CCFOnAmt ?? 0),
                    AutoFreeGoodsLine = line.AutoFreeGoodsLine,
                    Seq = line.Seq,
                    CMAOffAmt = (Money4)(line.CMAOffAmt ?? 0),
                    CTMOffAmt = (Money4)(line.CTMOffAmt ?? 0),
                    CCFOffAmt = (Money4)(line.CCFOffAmt ?? 0),
                    Promo1Nid = line.Promo1Nid,
                    ItemWriteoffNid = line.ItemWriteoffNid,
                });
            }
        }
        /// <summary>
        /// Pass a null blob for a new order so one is generated. An existing blob is stored as
        /// given, without being checked against the order.
        /// </summary>
        public OrderBlob(IDatabaseCache databaseCache, Order order, string blob)
        {
            // this is a brand new order and we need to make the blob and convert it
            if (blob == null) {
                blob = MobileDatabase.Upload.MobileOrderParser.ToBlob(order); // ToBlob tests round trip for itself
            }
            Blob = blob;
            OrderNumber = order.OrderNumber;
            CoopTicketNumber = order.CoopTicketNumber;
            PoNumber = order.PoNumber;
            InvoiceTotal = order.InvoiceTotal;
            ShipAdr1 = order.ShipAdr1;
            ShipAdr2 = order.ShipAdr2;
            ShipCity = order.ShipCity;
            ShipState = order.ShipState;
            ShipZip = order.ShipZip;
            ToCusNid = order.ToCusNid;
            ToEquipNid = order.ToEquipNid;
            TrkNid = order.TrkNid;
            WhseNid = order.WhseNid;
            HostWhseNid = order.HostWhseNid;
            DrvEmpNid = order.DrvEmpNid;
            SlsEmpNid = order.SlsEmpNid;
            OrderType = order.OrderType;
            HeldStatus = order.HeldStatus;
            ManualHold = order.ManualHold;
            EnteredDate = order.EnteredDate;
            IsEft = order.IsEft;
            IsCharge = order.IsCharge;
            IsDelivered = order.IsDelivered;
            DeliveredByHandheld = order.DeliveredByHandheld;
            // False when SignatureVectors is null or empty, so a missing collection is treated the
            // same as no signature.
            HasSignature = order.SignatureVectors != null && order.SignatureVectors.Any();
            IsVoided = order.IsVoided;
            VoidReason = order.VoidReason;
            IsPresell = order.IsPresell;
            IsOffTruck = order.IsOffTruck;
            OrderDEXStatus = order.OrderDEXStatus;
            IsVendingReplenishment = order.IsVendingReplenishment;
            
			TotalChargedOrCredited = order.TotalChargedOrCredited;
			XUnitPriceLessDiscPlusDeposit = order.XUnitPriceLessDiscPlusDeposit;
			XUnitPriceLessDiscPlusDepositCharged = order.XUnitPriceLessDiscPlusDepositCharged;
			XUnitPriceLessDiscPlusDepositCredited = order.XUnitPriceLessDiscPlusDepositCredited;
			XUnitDepositCharged = order.XUnitDepositCharged;
			XUnitDepositCredited = order.XUnitDepositCredited;
			XUnitCRVCharged = order.XUnitCRVCharged;
			XUnitCRVCredited = order.XUnitCRVCredited;
			XUnitDisc = order.XUnitDisc;
			SalesTax = order.SalesTax;
            DiscountAmt = order.DiscountAmt;
			TotalFreight = order.TotalFreight;
			TotalAllFreightAndDeliveryCharges = order.TotalAllFreightAndDeliveryCharges;
			XSoldCasesDollars = order.XSoldCasesDollars;
			XSoldKegsDollars = order.XSoldKegsDollars;
			XSoldOtherDollars = order.XSoldOtherDollars;
			XSoldTotalDollars = order.XSoldTotalDollars;
			XReturnedCasesDollars = order.XReturnedCasesDollars;
			XReturnedKegsDollars = order.XReturnedKegsDollars;
			XReturnedOtherDollars = order.XReturnedOtherDollars;
			XReturnedTotalDollars = order.XReturnedTotalDollars;

            // Explicit casts convert the order's dates to ShortDate. DeliveredDate, copied below,
            // keeps its full DateTime.
            ShippedDate = (ShortDate)order.ShippedDate;
            EarlyPayByDate = (ShortDate)order.EarlyPayByDate;
            IsHotShot = order.IsHotShot;
            OrderedDate = (ShortDate)order.OrderedDate;
            PromoDate = order.PromoDate;
            // A MinValue PushOffDate on the order means no push-off, and in that case both
            // PushOffDate and PushOffReason stay null.
            if (order.PushOffDate != DateTime.MinValue) {
                PushOffDate = (ShortDate)order.PushOffDate;
                PushOffReason = order.PushOffReason;
            }
            if (order.DeliveredDate != DateTime.MinValue) {
                DeliveredDate = order.DeliveredDate;
            }
            PackNote = order.PackNote;
            if (order.OrderNumbersForPartitioner == null || order.OrderNumbersForPartitioner.Length == 0) {
                OrderNumbersForPartitioner = new int[0];
            }
            else {
                OrderNumbersForPartitioner = order.OrderNumbersForPartitioner;
            }
            OrderTypeRecName = order.OrderTypeRecName;
            OrderTypeNid = order.OrderTypeNid;
            LoadNumberText = order.LoadNumber == 0 ? String.Empty : order.LoadNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
            DeliveryChargeNid = order.DeliveryChargeNid;
            EarlyPayDiscountAmtPossible = order.EarlyPayDiscountAmtPossible;
            CompanyNid = order.CompanyNid;
            PaymentTermsNid = order.PaymentTermsNid;
            POAAmount = order.POAAmount;
            _dueDate = order.DueDate ?? ShortDate.MinValue;
            IsForPlanogramReset = order.IsForPlanogramReset;

            // Order matters here: SetLines fills Lines, and the totals computed next read it.
            SetLines(order);

            CaseQty soldkegs, soldcases, soldother, returnedkegs, returnedcases, returnedother;
            ComputeSoldAndReturnedTotals(databaseCache, out soldkegs, out soldcases, out soldother, out returnedkegs, out returnedcases, out returnedother);
            XSoldCasesQty = soldcases;
            XSoldKegsQty = soldkegs;
            XSoldOtherQty = soldother;
            // Each total is the sum of the three categories. Without the beer and wine plugin,
            // cases and kegs stay 0, so the totals equal the other quantities.
            XSoldTotalQty = soldcases + soldkegs + soldother;
            XReturnedCasesQty = returnedcases;
            XReturnedKegsQty = returnedkegs;
            XReturnedOtherQty = returnedother;
            XReturnedTotalQty = returnedcases + returnedkegs + returnedother;
            DeliverySequence = order.DeliverySequence;
        }

        /// <summary>
        /// very much like the op, but without taking the dollars or going through the inventory adjustment rigamarole
        /// </summary>
        /// <param name="databaseCache"></param>
        private void ComputeSoldAndReturnedTotals(IDatabaseCache databaseCache,
            out CaseQty qTotalSoldKegs, out CaseQty qTotalSoldCases, out CaseQty qTotalSoldOther,
            out CaseQty qTotalReturnedKegs, out CaseQty qTotalReturnedCases, out CaseQty qTotalReturnedOther)
        {
            // All six totals start at zero, so an order with no qualifying lines reports zero for
            // each.
            qTotalSoldKegs = (CaseQty)0;
            qTotalSoldCases = (CaseQty)0;
            qTotalSoldOther = (CaseQty)0;
            qTotalReturnedKegs = (CaseQty)0;
            qTotalReturnedCases = (CaseQty)0;
            qTotalReturnedOther = (CaseQty)0;

            // Walks the lines SetLines kept. The sign of QtyShipped decides sold versus returned,
            // and returned amounts are negated so they add up as positive quantities.
            foreach (Line line in Lines) {
                if (line.ItemNid == 0) continue; //(for old school records)
                if (OrderLine.IsDiscountOnly(line.UnitPrice, line.UnitDisc)) continue; // not bothering with unit deposits etc

                // Zero-quantity lines are skipped, so they cause no cache lookup and never land in
                // the returned totals.
                if (line.QtyShipped == 0) continue;

                CachedItem item = databaseCache.GetItemInfo(line.ItemNid);
                // The item's AltPackCasecount and AltPackIsFractionOfPrimaryPack feed the
                // conversion that turns the raw QtyShipped into a CaseQty.
                var conv = new AltPackConversion(item.AltPackCasecount, item.AltPackIsFractionOfPrimaryPack);
                var qty = new CaseQty(line.QtyShipped, conv);

                // Lines are split by item kind only when the beer and wine plugin is installed.
                // IsCase is tested before IsKeg, so an item flagged as both counts as cases, and
                // anything else goes to other.
                if (databaseCache.IsBeerWinePluginInstalled) {
                    if (item.IsCase) {
                        if (qty > (CaseQty)0) {
                            qTotalSoldCases += qty;
                        }
                        else {
                            qTotalReturnedCases += -qty;
                        }
                        continue;
                    }
                    if (item.IsKeg) {
                        if (qty > (CaseQty)0) {
                            qTotalSoldKegs += qty;
                        }
                        else {
                            qTotalReturnedKegs += -qty;
                        }
                        continue;
                    }

                    if (qty > (CaseQty)0) {
                        qTotalSoldOther += qty;
                    }
                    else {
                        qTotalReturnedOther += -qty;
                    }
                    continue;
                }
                // Without the plugin, every line goes to the other totals.
                if (qty > (CaseQty)0) {
                    qTotalSoldOther += qty;
                }
                else {
                    qTotalReturnedOther += -qty;
                }
            }
        }

        /// <summary>
        /// Adds only positive shipped quantities for the item and skips discount-only lines.
        /// Example: lines of +5 and -2 give 5.
        /// </summary>
        public int GetQtySoldOnThisOrder(int itemNid) {
            int qty = 0;
            foreach (Line line in Lines) {
                if (line.ItemNid == itemNid && !OrderLine.IsDiscountOnly(line.UnitPrice, line.UnitDisc)) { // not bothering with unit deposits etc
                    if (line.QtyShipped > 0) {
                        qty += line.QtyShipped;
                    }
                }
            }
            return qty;
        }


        /// <summary>
        /// Nets sales against returns for the item, again skipping discount-only lines. Example:
        /// lines of +5 and -2 give 3.
        /// </summary>
        public int GetTotalQtyIncludingReturns(int itemNid) {
            int qty = 0;
            foreach (Line line in Lines) {
                if (line.ItemNid == itemNid && !OrderLine.IsDiscountOnly(line.UnitPrice, line.UnitDisc)) { // not bothering with unit deposits etc
                    qty += line.QtyShipped;
                }
            }
            return qty;
        }



        /// <summary>
        /// Leaves both ref arguments untouched when the item has no entry, so the caller's values
        /// act as defaults.
        /// </summary>
        public void GetProperRouteBookBuildToLevelAndCount(int itemNid, ref decimal routeBookBuildTo, ref decimal count) {
            ItemInfo iteminfo;
            if (ItemInfos.TryGetValue(itemNid, out iteminfo)) {
                routeBookBuildTo = iteminfo.RouteBookBuildTo;
                count = iteminfo.Count;
            }
        }
        /// <summary>
        /// Same pattern as the route book version, but with the integer BuildTo.
        /// </summary>
        public void GetProperBuildToLevelAndCount(int itemNid, ref int buildTo, ref decimal count) {
            ItemInfo iteminfo;
            if (ItemInfos.TryGetValue(itemNid, out iteminfo)) {
                buildTo = iteminfo.BuildTo;
                count = iteminfo.Count;
            }
        }
        

        /// <summary>
        /// Returns null rather than a default when the item is not in ItemInfos. The next two
        /// methods do the same for BuildTo and Count.
        /// </summary>
        public Decimal2? GetProperRouteBookBuildToLevel(int itemNid) {
            ItemInfo iteminfo;
            if (ItemInfos.TryGetValue(itemNid, out iteminfo)) {
                return iteminfo.RouteBookBuildTo;
            }
            return null;
        }
        public int? GetProperBuildToLevel(int itemNid) {
            ItemInfo iteminfo;
            if (ItemInfos.TryGetValue(itemNid, out iteminfo)) {
                return iteminfo.BuildTo;
            }
            return null;
        }
        public Decimal2? GetProperCount(int itemNid) {
            ItemInfo iteminfo;
            if (ItemInfos.TryGetValue(itemNid, out iteminfo)) {
                return iteminfo.Count;
            }
            return null;
        }



        /// <summary>
        /// Groups lines by item nid into sold and returned quantities and dollars, using QtyShipped
        /// times UnitPriceLessDiscPlusDeposit. Discount-only lines are not skipped here. Example:
        /// lines of +4 and -1 at 2.50 give QtySold 4, DollarsSold 10.00, QtyReturned 1 and
        /// DollarsReturned 2.50.
        /// </summary>
        public Dictionary<int, RecapItem> GetRecappedItems()
        {
            var recap = new Dictionary<int, RecapItem>();
            foreach (var oLine in Lines) {
                if (recap.ContainsKey(oLine.ItemNid)) {
                    if (oLine.QtyShipped > 0) {
                        recap[oLine.ItemNid].QtySold += oLine.QtyShipped;
                        recap[oLine.ItemNid].DollarsSold += oLine.QtyShipped * (decimal)oLine.UnitPriceLessDiscPlusDeposit;
                    }
                    else {
                        recap[oLine.ItemNid].QtyReturned += -oLine.QtyShipped;
                        recap[oLine.ItemNid].DollarsReturned += -oLine.QtyShipped * (decimal)oLine.UnitPriceLessDiscPlusDeposit;
                    }
                }
                else {
                    if (oLine.QtyShipped > 0) {
                        recap.Add(oLine.ItemNid, new RecapItem(oLine.QtyShipped, 0, oLine.QtyShipped * (decimal)oLine.UnitPriceLessDiscPlusDeposit, 0));
                    }
                    else {
                        recap.Add(oLine.ItemNid, new RecapItem(0, -oLine.QtyShipped, 0, -oLine.QtyShipped * (decimal)oLine.UnitPriceLessDiscPlusDeposit));
                    }
                }
            }
            return recap;
        }


        /// <summary>
        /// Returns 0 when no line has a positive item nid. Otherwise it picks one line and asks the
        /// cache for that item's company under HostWhseNid.
        /// </summary>
        public int GetCompanyNid(MobileCache mobileCache)
        {
            if (!Lines.Any(x => x.ItemNid > 0)) {
                return 0;
            }

            // If any line affects partition requirements, the first such line decides. If none
            // does, the first line with a positive item nid decides.
            if (!Lines.Any(x => OrderPartitioner.ItemAffectsPartitionRequirements(mobileCache, x.ItemNid, true))) {
                // first item always correct
                return mobileCache.GetItemCompanyNid(HostWhseNid, Lines.First(x => x.ItemNid > 0).ItemNid);
            }
            else {
                // NOTE!!!!! if we change the logic of this function here, we must also change OrderPartitioner.GetCompanyNid, which is the backend (equivalent) version of this logic
                return mobileCache.GetItemCompanyNid(HostWhseNid, Lines.First(x => x.ItemNid > 0 && OrderPartitioner.ItemAffectsPartitionRequirements(mobileCache, x.ItemNid, true)).ItemNid);
            }
        }

        /// <summary>
        /// Combines order-level values (number, total charged or credited, payment terms and
        /// signature flag) with one line's quantities and pricing. Nothing checks that the line
        /// belongs to the given blob.
        /// </summary>
        public static TinyOrderLineWithPricingInfo CreateTinyOrderLine(OrderBlob blob, Line line)
        {
            return new TinyOrderLineWithPricingInfo(
                blob.OrderNumber,
                line.ItemNid,
                line.QtyShipped,
                blob.TotalChargedOrCredited,
                blob.PaymentTermsNid,
                line.QtyDiscounted,
                line.UnitPrice,
                line.UnitDisc,
                line.UnitDeposit,
                blob.HasSignature);
        }

        /// <summary>
        /// Should between 0 and 2 minimum order records be sent as part of the dynamic file.
        /// </summary>
        /// <param name="databaseCache"></param>
        /// <returns></returns>
        public IEnumerable<OrderMinimum> GetOrderMinimums(IDatabaseCache databaseCache)
        {
            // Only presell orders can get minimums. Voided, empty, hot shot and return orders are
            // excluded next.
            if (!IsPresell)
                return new OrderMinimum[0];
            if (IsVoided || Lines.Count == 0 || IsHotShot || OrderType == eOrderType.Return)
                return new OrderMinimum[0];
            // Also returns none when no line actually sells something, meaning a line with a
            // positive item nid, a positive QtyShipped and not discount-only.
            if (!Lines.Any(x => x.ItemNid > 0 && x.QtyShipped > 0 && !x.IsDiscountOnlyLine)) {
                // i have to keep support for len 0 because there was an early design that put 0 len blobs into legacy text files. Eg, no order lines since it was just a csr billing customer and not selling anything.
                return new OrderMinimum[0];
            }
            // Otherwise the customer's minimum order quantities come straight from the cache,
            // looked up by ToCusNid.
            return databaseCache.GetMinimumOrderQuantities(ToCusNid);
        }
    }
}
