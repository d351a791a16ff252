/*
 * Represents one sales-order line: its quantities, prices, discounts, deposits, promo-plan amounts
 * and debit/credit slots, plus the display and extended totals derived from them. Stored values
 * live in f, mobile-side values in mf and derived values in c. Most setters compare the new value,
 * write f, raise a change notification, call Compute to rebuild c and send the parent ticket a
 * Recompute or AccumulateComputedFields command, all inside a BeginLoad/EndLoad pair. Compute asks
 * the database cache for item, price-basis, write-off and promo names only when those ids change.
 * SetUnitPrice and SetPromoPlanData keep the unit price at or above the on-invoice promo-plan
 * total, SetPromoDataCore caps manual discounts to what is left, and a line may belong to only one
 * Order, whose settings several methods read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace sollevik.PricingLogic
{
    // WARNING!!!  You must change the version number in RouteBook.ProjData.Class1's project file, when changing this file.
    public class OrderLine : TicketLine, IDrCrOrderLine, INotifyPropertyChanged
    {
        /// <summary>
        /// Stored state of a line, kept in a struct so the copy constructor copies all of it in one
        /// assignment. The factory methods and NegateAllQtyFields write these members directly,
        /// which skips the property setters' checks, change notifications and Compute.
        /// </summary>
        public struct Fields
        {
            public int Seq;
            /// <summary>
            /// Set on the auto deposit lines this class builds; while true, IsEditable is false and
            /// IsReturnOrAdjustment returns false.
            /// </summary>
            public bool AutoFreeGoodsLine;
            public bool IsPreferredFreeGoodLine;
            public int PriceBasisNid;
            public int CrvContainerTypeNid;
            public string ItemNameOverride;
            public int QtyOrdered;
            public int QtyShipped;
            public int? QtyPickedSoFar;
            public int? CrossDockWhseNid;
            public int? CrossDockTransferNumber;
            public int QtyBackordered;
            public int QtyShippedWhenVoided;
            public int QtyDeliveryDriverAdjustment;
            public int QtyLayerRoundingAdjustment;
            /// <summary>
            /// Zero here together with a nonzero UnitDisc makes the line discount-only (see
            /// IsDiscountOnly); SetUnitPrice rejects a negative price.
            /// </summary>
            public decimal UnitPrice;
            public decimal UnitDisc;
            public decimal UnitDeposit;
            public decimal CarrierDeposit;
            public decimal BagCredit;
            public decimal StatePickupCredit;
            public decimal UnitCRV;
            public decimal UnitFreight;
            public decimal UnitDeliveryCharge;
            public decimal UnitCost;
            public decimal UnitExciseTax;
            public decimal CityExciseTax;
            public decimal UnitSplitCaseCharge;
            public int? RebateSupNid;
            public decimal RebateAmount;
            public bool NoPrice;
            public int ItemWriteoffNid;
            public decimal WeightOrMeasure;
            public int Promo1Nid;
            /// <summary>
            /// The count that UnitDisc applies to: XUnitDisc multiplies UnitDisc by this, not by
            /// QtyShipped. For a manual discount its sign must match QtyShipped.
            /// </summary>
            public int QtyDiscounted;
            public bool WasAutoCut;
            public bool IsSample;
            public bool IsBillAndHold;
            public bool IsCloseDatedInMarket;
            // Note: The IsCloseDatedInMarket value cannot also serve the requirements
            // of the similarly-named CloseDatedShip property arising in the Service Ticket
            // business logic, since Service Tickets are distinct from Orders and thus
            // there is no chance that they can be placed on the same PLObject.

            public bool IsManualPrice;
            public bool IsManualDiscount;
            public bool IsManualDeposit;
            public bool IsManualRebate;
            /// <summary>
            /// When true, a change to QtyShipped is copied into QtyDiscounted, and an associated
            /// discount-only line with this flag is left alone when its parent line's shipped
            /// quantity grows.
            /// </summary>
            public bool PreservePricing;
            public decimal ItemWeight;
            public int? CombinedFromTicket;
            public short? MergeSequenceTag;
            public int? QtyCloseDateRequested;
            public int? QtyCloseDateShipped;
            public int? QtyCloseDatePickedSoFar;
            /// <summary>
            /// The ItemWriteoffNid setter clears this whenever the new reason is not a
            /// delivery-adjustment reason.
            /// </summary>
            public bool BasePricesAndPromosOnQtyOrdered;
            public bool OmitFromSalesReports;
            public Decimal2 CostOverheadPct;

            /// <summary>
            /// Debit slots, one per money component, reached only through the IDrCrOrderLine
            /// properties near the end; nothing in this class computes them.
            /// </summary>
            public int Dr_Price;
            public int Dr_Discount;
            public int Dr_Cost;
            public int Dr_ExciseTax;
            public int Dr_CityExciseTax;
            public int Dr_CRV;
            public int Dr_SplitCaseCharge;
            public int Dr_DeliveryCharge;
            public int Dr_FreightCharge;
            public int Dr_Deposit;
            public int Dr_CarrierDeposit;
            public int Dr_BagCredit;
            public int Dr_StatePickupCredit;
            public int Dr_RebateAmount;
            public int Dr_CCFOffInvoice;
            public int Dr_CCFOnInvoice;
            public int Dr_CMAOffInvoice;
            public int Dr_CMAOnInvoice;
            public int Dr_CTMOffInvoice;
            public int Dr_CTMOnInvoice;

            /// <summary>
            /// Credit slots paired with the Dr_ members above and handled the same way.
            /// </summary>
            public int Cr_Price;
            public int Cr_Discount;
            public int Cr_Cost;
            public int Cr_ExciseTax;
            public int Cr_CityExciseTax;
            public int Cr_CRV;
            public int Cr_SplitCaseCharge;
            public int Cr_DeliveryCharge;
            public int Cr_FreightCharge;
            public int Cr_Deposit;
            public int Cr_CarrierDeposit;
            public int Cr_BagCredit;
            public int Cr_StatePickupCredit;
            public int Cr_RebateAmount;
            public int Cr_CCFOffInvoice;
            public int Cr_CCFOnInvoice;
            public int Cr_CMAOffInvoice;
            public int Cr_CMAOnInvoice;
            public int Cr_CTMOffInvoice;
            public int Cr_CTMOnInvoice;

            public ShortDate? DateCode;
            /// <summary>
            /// On-invoice promo-plan ids and amounts. The three On amounts are subtracted in every
            /// price-less-discount figure Compute derives, and their sum is the floor under the
            /// unit price.
            /// </summary>
            public int? CMAOnNid;
            public int? CCFOnNid;
            public int? CTMOnNid;
            public decimal? CMAOnAmt;
            public decimal? CCFOnAmt;
            public decimal? CTMOnAmt;
            /// <summary>
            /// Off-invoice promo-plan ids and amounts; unlike the On ones they never enter the
            /// price, discount or floor arithmetic in this class.
            /// </summary>
            public int? CMAOffNid;
            public int? CCFOffNid;
            public decimal? CMAOffAmt;
            public decimal? CCFOffAmt;
            public int? CTMOffNid;
            public decimal? CTMOffAmt;

            /// <summary>
            /// When true, HasInventoryImpact is computed as false.
            /// </summary>
            public bool IsUsedOnServiceTicket;
        }
//-----------------------------------
        private struct ComputedFields
        {
            /// <summary>
            /// Compute rebuilds this struct on every run. The id copies kept here let the next run
            /// tell whether the item, price basis, write-off and promo ids changed, so it can reuse
            /// the names instead of asking the database cache again.
            /// </summary>
            public int ItemNid;
            public string ItemRecKey;
            public string ItemRecName;
            public string ItemPackName;
            public int Promo1Nid;
            public string Promo1RecKey;
            public string Promo1RecName;
            public int ItemWriteoffNid;
            public string ItemWriteoffRecKey;
            public string ItemWriteoffRecName;
            public int PriceBasisNid;
            public string PriceBasisRecKey;
            public string PriceBasisRecName;
            public int AltPackFamilyNid;
            public string AltPackFamilyRecKey;
            public string AltPackFamilyRecName;
            public bool IsKeg;
            public bool IsCase;
            public bool IsBillingCode;
            public bool IsPart;
            public bool IsTapHandle;
            public bool IsPOS;
            public bool IsEmpty;
            public bool IsDunnage;
            public bool IsGas;
            public bool IsRawGoods;
            public bool IsAlcohol;
            public string RetailUPC;

            /// <summary>
            /// From here on every value is recomputed from f on each run; none of them are carried
            /// over from the previous run.
            /// </summary>
            public bool IsFullDeposit;
            public bool IsEmptyDeposit;
            public decimal UnitPriceLessDisc;
            public decimal UnitPricePlusDeposit;
            public decimal UnitPriceLessDiscPlusDeposit;
            public decimal UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge;
            /// <summary>
            /// X values are quantity-extended totals: per-unit amounts times QtyShipped
            /// (QtyDiscounted for UnitDisc), mostly rounded to two places by Numbers.Round2.
            /// </summary>
            public decimal XUnitPrice;
            public decimal XUnitDisc;
            public decimal XUnitDeposit;
            public decimal XUnitCRV;
            public decimal XUnitFreight;
            public decimal XUnitDeliveryCharge;
            public decimal XUnitCost;
            public decimal XItemWeight;
            public decimal XUnitPriceLessDisc;
            public decimal XUnitPricePlusDeposit;
            public decimal XUnitPriceLessDiscPlusDeposit;
            public decimal XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge;
            public string DiscountDescription;
        }
//-----------------------------------
        private struct MobileFields
        {
            /// <summary>
            /// Values edited on the mobile side. BuildTo, Count, RouteBookBuildTo, RetailPrice,
            /// EditedRetailPrice and the three retail date-code values are kept equal across every
            /// line of one order with the same ItemNid by
            /// FixupRedundantPropertiesForSameItemOnOtherLines.
            /// </summary>
            public int BuildTo;
            public decimal Count;
            public decimal RouteBookBuildTo;
            public decimal RetailPrice;
            public bool EditedRetailPrice;
            /// <summary>
            /// Write-once through its property: the setter ignores every change after the first
            /// non-null value.
            /// </summary>
            public int? OriginalQtyShipped;
            public ShortDate RetailDateCode;
            public int RetailDateCodeQty;
            public bool EditedRetailDateCodeEntry;
            public string PickAndShipDateCodes;
            public int? QtyShippedWhenOpened;
            public decimal AdditionalFees;
            public int? OriginalItemWriteoffNid;
            public int Uniqueifier;
            public bool WasDownloaded;
        }

        /// <summary>
        /// Public so factory methods and callers can write stored values directly; such writes
        /// raise no notification and do not run Compute.
        /// </summary>
        public Fields f;
        /// <summary>
        /// Mobile-side values, exposed through the Mobile fields region.
        /// </summary>
        private MobileFields mf;
        /// <summary>
        /// Derived values, replaced wholesale by Compute and read by the Computed Fields
        /// properties.
        /// </summary>
        private ComputedFields c;

        /// <summary>
        /// Owning order, or null for a detached line, such as a freshly built factory line or the
        /// temporary alt-pack line in SetExtendedReturnReasonFields.
        /// </summary>
        private Order _parent;
        /// <summary>
        /// OrderCalculatorCache calls this .
        /// This throws an exception if the same line is added to two different orders.
        /// AddOrderLine() in Order had better be prepared to handle that.
        /// </summary>
        public Order Parent
        {
            get { return _parent; }
            // Detaching with null is always allowed and setting the same order again changes
            // nothing; setting a different order while attached throws. The HasInventoryImpact
            // refresh runs in every case, so a detached line always ends with false.
            set
            {
                if (value == null)
                {
                    _parent = null;
                }
                else
                {
                    if (_parent != null && _parent != value)
                    {
                        throw new ApplicationException("An OrderLine can only belong to a single Order");
                    }

                    _parent = value;
                }

                ComputeValueForHasInventoryImpact();
            }
        }

        /// <summary>
        /// Backing value for NoteLink; the copy constructor does not copy it.
        /// </summary>
        private int noteLink;

        /// <summary>
        /// Used to help determine which of the four coupe lines to apply to.
        /// </summary>
        public short? ChildLineGroupingTag;

        /// <summary>
        /// Copy constructor, where NOT to copy the LineItemNid but everything else.
        /// </summary>
        /// <param name="orderLine"></param>
        public OrderLine(OrderLine orderLine)
            : base(orderLine._databaseCache)
        {
            // A zero LineItemNid marks the copy as a new line. The three structs are value types,
            // so the assignments copy every member and later edits to the copy leave the source
            // alone; Parent, NoteLink, ChildLineGroupingTag and the auto properties are not
            // carried over.
            LineItemNid = 0;
            ItemNid = orderLine.ItemNid;
            // f is copied after ItemNid is assigned, so whatever that assignment does to the
            // stored values is overwritten by the source line's values.
            f = orderLine.f;
            mf = orderLine.mf;
            c = orderLine.c;
        }
        public OrderLine(IDatabaseCache databaseCache)
            : base(databaseCache)
        {
            LineItemNid = 0;
        }
        /// <summary>
        /// Keeps the given LineItemNid, unlike the other two constructors, which set it to zero.
        /// </summary>
        public OrderLine(IDatabaseCache databaseCache, long lineItemNid)
            : base(databaseCache)
        {

            LineItemNid = lineItemNid;
        }

        /// <summary>
        /// Summary text: key, name, O= ordered, S= shipped, unit price in the current culture's
        /// currency format, QtyDiscounted, the unit discount in currency format, and the cross-dock
        /// warehouse id, which prints as blank when null.
        /// </summary>
        public override string ToString()
        {
            return
                string.Format(
                    "{0} {1} O={2} S={3} {4:c} {5} @ {6:c} xd={7}",
                    ItemRecKey, ItemRecName, QtyOrdered, QtyShipped, UnitPrice, QtyDiscounted, UnitDisc, CrossDockWhseNid);
        }

        public int? ParentSlsEmpNid { get; set; }

        public DateTime? ParentOrderedDate { get; set; }

        public int? CommOverrideSlsEmpNid { get; set; }

        public int? CommOverrideDrvEmpNid { get; set; }

        /// <summary>
        /// Falls back from the line override, to the value copied from the parent, to the parent
        /// order itself; Parent must be set when both nullable values are null. Example: override
        /// null and ParentSlsEmpNid 12 returns 12 without reading Parent.
        /// </summary>
        public int CommSlsEmpNid
        {
            get
            {
                return CommOverrideSlsEmpNid ?? ParentSlsEmpNid ?? Parent.SlsEmpNid;
            }
        }

        public int CommDrvEmpNid
        {
            // There is no copied parent value here: without an override it reads Parent.DrvEmpNid
            // directly, so Parent must be set.
            get { return CommOverrideDrvEmpNid ?? Parent.DrvEmpNid; }
        }

        public int QtyAlreadyOnBackorder { get; set; }

        /// <summary>
        /// Builds the driver-facing note from the quantities; returns null, not an empty string,
        /// when there is nothing to report.
        /// </summary>
        public string ImportantUserInfo
        {
            get
            {
                var messages = new List<string>();

                // Only a negative driver adjustment counts as a cut; a positive adjustment becomes
                // 0 here and is never reported.
                var qtyDeliveryDriverAdjustmentAbs = this.QtyDeliveryDriverAdjustment < 0 ? -this.QtyDeliveryDriverAdjustment : 0;
                var qtyAutoCut = 0;
                // The auto-cut is the shortfall between ordered and shipped, counted only when
                // both are positive and shipped is below ordered.
                if (this.QtyOrdered > 0 && this.QtyShipped > 0 && this.QtyShipped < this.QtyOrdered)
                    qtyAutoCut = this.QtyOrdered - this.QtyShipped;
                // Whatever part of the shortfall is not explained by backorders or the driver's
                // cut is reported as the shop cut. Example: ordered 10, shipped 6, backordered 2,
                // driver adjustment -1 gives auto-cut 4, shop cut 4 - 2 - 1 = 1, and the text "1
                // cut, 1 cut by driver, 2 backordered", using the other wording when WasAutoCut is
                // set.
                var qtyShopCut = qtyAutoCut - this.QtyBackordered - qtyDeliveryDriverAdjustmentAbs;
                if (qtyShopCut < 0)
                    qtyShopCut = 0;
                if (qtyShopCut > 0)
                    messages.Add(string.Format(this.WasAutoCut ? "{0} cut by OTL" : "{0} cut", qtyShopCut));

                if (qtyDeliveryDriverAdjustmentAbs > 0)
                    messages.Add(string.Format("{0} cut by driver", qtyDeliveryDriverAdjustmentAbs));

                if (this.QtyBackordered > 0)
                    messages.Add(string.Format("{0} backordered", this.QtyBackordered));

                // A write-off reason name takes priority; only lines without one and with a
                // negative shipped quantity get the generic restock wording.
                if (!string.IsNullOrEmpty(this.ItemWriteoffRecName))
                    messages.Add(this.ItemWriteoffRecName);
                else if (this.QtyShipped < 0)
                    messages.Add("Return for restock");

                if (messages.Count == 0)
                    return null;

                return string.Join(", ", messages.ToArray());
            }
        }

        #region Mobile fields
        /// <summary>
        /// The public setter writes this line and then copies all the shared mobile values to the
        /// same item's other lines; the OnJustThisLine setter below writes only this line and
        /// raises the RetailDateCode notification.
        /// </summary>
        public ShortDate RetailDateCode
        {
            get { return mf.RetailDateCode; }
            set
            {
                if (value != mf.RetailDateCode)
                {
                    RetailDateCodeOnJustThisLine = value;

                    FixupRedundantPropertiesForSameItemOnOtherLines();
                }
            }
        }
        /// <summary>
        /// Write-only, and it never calls the sibling copy, so the copy loop can update another
        /// line through it without re-entering that loop. The other OnJustThisLine setters below
        /// follow the same pattern.
        /// </summary>
        public ShortDate RetailDateCodeOnJustThisLine
        {
            set
            {
                if (value != mf.RetailDateCode)
                {
                    mf.RetailDateCode = value;
                    NotifyPropertyChanged("RetailDateCode");
                }
            }
        }

        public int RetailDateCodeQty
        {
            get { return mf.RetailDateCodeQty; }
            set
            {
                if (value != mf.RetailDateCodeQty)
                {
                    RetailDateCodeQtyOnJustThisLine = value;

                    FixupRedundantPropertiesForSameItemOnOtherLines();
                }
            }
        }
        public int RetailDateCodeQtyOnJustThisLine
        {
            set
            {
                if (value != mf.RetailDateCodeQty)
                {
                    mf.RetailDateCodeQty = value;
                    NotifyPropertyChanged("RetailDateCodeQty");
                }
            }
        }

        public bool EditedRetailDateCodeEntry
        {
            get { return mf.EditedRetailDateCodeEntry; }
            set
            {
                if (value != mf.EditedRetailDateCodeEntry)
                {
                    EditedRetailDateCodeOnJustThisLine = value;

                    FixupRedundantPropertiesForSameItemOnOtherLines();
                }
            }
        }
        public bool EditedRetailDateCodeOnJustThisLine
        {
            set
            {
                if (value != mf.EditedRetailDateCodeEntry)
                {
                    mf.EditedRetailDateCodeEntry = value;
                    NotifyPropertyChanged("EditedRetailDateCodeEntry");
                }
            }
        }

        public decimal RetailPrice
        {
            get { return mf.RetailPrice; }
            set
            {
                if (value != mf.RetailPrice)
                {
                    RetailPriceOnJustThisLine = value;

                    FixupRedundantPropertiesForSameItemOnOtherLines();
                }
            }
        }
        public decimal RetailPriceOnJustThisLine
        {
            set
            {
                if (value != mf.RetailPrice)
                {
                    mf.RetailPrice = value;
                    NotifyPropertyChanged("RetailPrice");
                }
            }
        }

        public bool EditedRetailPrice
        {
            get { return mf.EditedRetailPrice; }
            set
            {
                if (value != mf.EditedRetailPrice)
                {
                    EditedRetailPriceOnJustThisLine = value;

                    FixupRedundantPropertiesForSameItemOnOtherLines();
                }
            }
        }
        public bool EditedRetailPriceOnJustThisLine
        {
            set
            {
                if (value != mf.EditedRetailPrice)
                {
                    mf.EditedRetailPrice = value;
                    NotifyPropertyChanged("EditedRetailPrice");
                }
            }
        }

        public decimal Count
        {
            get { return mf.Count; }
            set
            {
                if (value != mf.Count)
                {
                    CountOnJustThisLine = value;

                    FixupRedundantPropertiesForSameItemOnOtherLines();
                }
            }
        }
        public decimal CountOnJustThisLine
        {
            set
            {
                if (value != mf.Count)
                {
                    mf.Count = value;
                    NotifyPropertyChanged("Count");
                }
            }
        }

        public int BuildTo
        {
            get { return mf.BuildTo; }
            set
            {
                if (value != mf.BuildTo)
                {
                    BuildToOnJustThisLine = value;

                    FixupRedundantPropertiesForSameItemOnOtherLines();
                }
            }
        }
        public int BuildToOnJustThisLine
        {
            set
            {
                if (value != mf.BuildTo)
                {
                    mf.BuildTo = value;
                    NotifyPropertyChanged("BuildTo");
                }
            }
        }

        public decimal RouteBookBuildTo
        {
            get { return mf.RouteBookBuildTo; }
            set
            {
                if (value != mf.RouteBookBuildTo)
                {
                    RouteBookBuildToOnJustThisLine = value;

                    FixupRedundantPropertiesForSameItemOnOtherLines();
                }
            }
        }
        public decimal RouteBookBuildToOnJustThisLine
        {
            set
            {
                if (value != mf.RouteBookBuildTo)
                {
                    mf.RouteBookBuildTo = value;
                    NotifyPropertyChanged("RouteBookBuildTo");
                }
            }
        }

        /// <summary>
        /// Copies every shared mobile value, not just the one that changed, from this line to each
        /// other line of the parent order with the same ItemNid. It writes through the
        /// OnJustThisLine setters, which notify only on a real change and never call back here, so
        /// the copy cannot recurse. A line with no Parent has no siblings and returns at once.
        /// </summary>
        void FixupRedundantPropertiesForSameItemOnOtherLines()
        {
            if (Parent == null)
                return;

            foreach (OrderLine line in Parent.OrderLines)
            {
                // The reference comparison excludes this line itself; lines for other items are
                // untouched.
                if (line.ItemNid == this.ItemNid && line != this)
                {
                    line.BuildToOnJustThisLine = this.BuildTo;
                    line.CountOnJustThisLine = this.Count;
                    line.EditedRetailDateCodeOnJustThisLine = this.EditedRetailDateCodeEntry;
                    line.EditedRetailPriceOnJustThisLine = this.EditedRetailPrice;
                    line.RetailDateCodeOnJustThisLine = this.RetailDateCode;
                    line.RetailDateCodeQtyOnJustThisLine = this.RetailDateCodeQty;
                    line.RetailPriceOnJustThisLine = this.RetailPrice;
                    line.RouteBookBuildToOnJustThisLine = this.RouteBookBuildTo;
                }
            }
        }

        /// <summary>
        /// Plain pass-through with no change notification.
        /// </summary>
        public string PickAndShipDateCodes
        {
            get { return mf.PickAndShipDateCodes; }
            set { mf.PickAndShipDateCodes = value; }
        }

        /// <summary>
        /// Used to track how close-dated changes are made.
        /// </summary>
        public int? OriginalQtyShipped
        {
            get { return mf.OriginalQtyShipped; }
            set
            {
                // Only the first non-null value sticks: once HasValue is true the condition fails
                // for every later value, null included. Example: null, then 10, then 8 leaves 10.
                if (mf.OriginalQtyShipped != value && !mf.OriginalQtyShipped.HasValue)
                {
                    mf.OriginalQtyShipped = value;
                    NotifyPropertyChanged("OriginalQtyShipped");
                }
            }
        }

        /// <summary>
        /// Used to track how cancellations and credits are made.
        /// </summary>
        public int? OriginalItemWriteoffNid
        {
            get { return mf.OriginalItemWriteoffNid; }
            set
            {
                if (mf.OriginalItemWriteoffNid != value)
                {
                    mf.OriginalItemWriteoffNid = value;
                    NotifyPropertyChanged("OriginalItemWriteoffNid");
                }
            }
        }

        /// <summary>
        /// Used to disambiguate each line among those on the same order with the same ItemNid Value.
        /// </summary>
        public int Uniqueifier
        {
            get { return mf.Uniqueifier; }
            set
            {
                if (mf.Uniqueifier != value)
                {
                    mf.Uniqueifier = value;
                    NotifyPropertyChanged("Uniqueifier");
                }
            }
        }

        /// <summary>
        /// Indicates that this line has been downloaded to a mobile client.
        /// </summary>
        public bool WasDownloaded
        {
            get { return mf.WasDownloaded; }
            set
            {
                if (mf.WasDownloaded != value)
                {
                    mf.WasDownloaded = value;
                    NotifyPropertyChanged("WasDownloaded");
                }
            }
        }


        // If the driver never opens it, this will be null
        public int? QtyShippedWhenOpened
        {
            // No change notification is raised for this value, unlike its neighbours.
            get { return mf.QtyShippedWhenOpened; }
            set
            {
                if (mf.QtyShippedWhenOpened != value)
                    mf.QtyShippedWhenOpened = value;
            }
        }

        /// <summary>
        /// This is the place over on the mobile client side for accumulating
        /// the intra-line assessment of the Per Keg Service Charge, the Minimal
        /// Order Charge, and the License Convenience Fee.
        /// The total Order-Scoped Service Charge will be the sum of the
        /// AdditionalFees value across all the lines.
        /// </summary>
        public decimal AdditionalFees
        {
            get { return mf.AdditionalFees; }
            set
            {
                if (mf.AdditionalFees != value)
                {
                    mf.AdditionalFees = value;
                    NotifyPropertyChanged("AdditionalFees");
                }
            }
        }

        #endregion

        #region Computed Fields

        /// <summary>
        /// Give ToOtherItemListCommand something that sorts by Product ID and Pack level.
        /// </summary>
        public Key99 SortItemRecKey
        {
            // A new Key99 is built from the key on every read; how it orders is up to Key99.
            get { return new Key99(ItemRecKey); }
        }

        public string SortItemRecName
        {
            // Name first with the key appended, so lines with equal names fall back to key order;
            // for example name "Lager" and key "12" give "Lager12".
            get { return ItemRecName + ItemRecKey; }
        }

        public int NoteLink
        {
            get 
            { 
                return noteLink; 
            }
            set 
            { 
                noteLink = value; 
            }
        }

        public int? CoopCusNid { get; set; }
        /// <summary>
        /// Like the other Computed Fields properties, this returns what the last Compute run
        /// stored; it is empty when ItemNid is 0.
        /// </summary>
        public string ItemRecKey
        {
            get { return c.ItemRecKey; }
        }

        public bool IsKeg
        {
            get { return c.IsKeg; }
        }

        public bool IsCase
        {
            get { return c.IsCase; }
        }

        public bool IsBillingCode
        {
            get { return c.IsBillingCode; }
        }

        public bool IsPart
        {
            get { return c.IsPart; }
        }

        public bool IsTapHandle
        {
            get { return c.IsTapHandle; }
        }

        public bool IsPOS
        {
            get { return c.IsPOS; }
        }

        public bool IsEmpty
        {
            get { return c.IsEmpty; }
        }

        public bool IsDunnage
        {
            get { return c.IsDunnage; }
        }

        public bool IsGas
        {
            get { return c.IsGas; }
        }

        public bool IsAlcohol
        {
            get { return c.IsAlcohol; }
        }

        public bool IsRawGoods
        {
            get { return c.IsRawGoods; }
        }

        public string RetailUPC
        {
            get { return c.RetailUPC; }
        }

        /// <summary>
        /// True only for a case item that is its own alt-pack family head. ItemNid 0 is excluded
        /// explicitly, because Compute also sets AltPackFamilyNid to 0 then and the two would
        /// match.
        /// </summary>
        public bool IsCaseItemForInvoices
        {
            get { return IsCase && ItemNid > 0 && ItemNid == AltPackFamilyNid; }
        }

        public bool IsKegItemForInvoices
        {
            get { return IsKeg && ItemNid > 0 && ItemNid == AltPackFamilyNid; }
        }

        public int AltPackFamilyNid
        {
            get { return c.AltPackFamilyNid; }
        }

        public string AltPackFamilyRecKey
        {
            get { return c.AltPackFamilyRecKey; }
        }

        public string AltPackFamilyRecName
        {
            get { return c.AltPackFamilyRecName; }
        }

        public string ItemWriteoffRecKey
        {
            get { return c.ItemWriteoffRecKey; }
        }

        public string ItemWriteoffRecName
        {
            get { return c.ItemWriteoffRecName; }
        }

        public string Promo1RecKey
        {
            get { return c.Promo1RecKey; }
        }

        public string Promo1RecName
        {
            get { return c.Promo1RecName; }
        }

        public string PriceBasisRecKey
        {
            get { return c.PriceBasisRecKey; }
        }


        public string PriceBasisRecName
        {
            get { return c.PriceBasisRecName; }
        }

        public decimal UnitPriceLessDisc
        {
            get { return c.UnitPriceLessDisc; }
        }

        public decimal UnitPricePlusDeposit
        {
            get { return c.UnitPricePlusDeposit; }
        }

        public decimal UnitPriceLessDiscPlusDeposit
        {
            get { return c.UnitPriceLessDiscPlusDeposit; }
        }

        public decimal UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge
        {
            get { return c.UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge; }
        }

        public bool IsFullDeposit
        {
            get { return c.IsFullDeposit; }
        }

        public bool IsEmptyDeposit
        {
            get { return c.IsEmptyDeposit; }
        }

        public decimal XUnitPrice
        {
            get { return c.XUnitPrice; }
        }

        public decimal XUnitDisc
        {
            get { return c.XUnitDisc; }
        }

        public decimal XUnitDeposit
        {
            get { return c.XUnitDeposit; }
        }

        public decimal XUnitCRV
        {
            get { return c.XUnitCRV; }
        }

        public decimal XUnitFreight
        {
            get { return c.XUnitFreight; }
        }

        public decimal XUnitDeliveryCharge
        {
            get { return c.XUnitDeliveryCharge; }
        }

        public decimal XUnitCost
        {
            get { return c.XUnitCost; }
        }

        public decimal XItemWeight
        {
            get { return c.XItemWeight; }
        }

        public decimal XUnitPriceLessDisc
        {
            get { return c.XUnitPriceLessDisc; }
        }

        public decimal XUnitPricePlusDeposit
        {
            get { return c.XUnitPricePlusDeposit; }
        }

        public decimal XUnitPriceLessDiscPlusDeposit
        {
            get { return c.XUnitPriceLessDiscPlusDeposit; }
        }

        public decimal XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge
        {
            get { return c.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge; }
        }

        /// <summary>
        /// Reading gives Compute's driver text. Writing null or empty hands the line back to
        /// automatic promos through ForceAutoPromo; any other text is parsed as a decimal with the
        /// invariant culture ("1.25", not "1,25") and forced as a manual unit discount, so text
        /// such as "3 free" throws a FormatException.
        /// </summary>
        public string DiscountDescription
        {
            get { return c.DiscountDescription; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    ForceAutoPromo();
                else
                    ForceUnitDisc(decimal.Parse(value, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Rebuilds c from f and ItemNid, then raises a display notification for each cached value
        /// that changed. It does nothing until construction has finished, and while changeNesting
        /// is above zero it only sets pendingSetComputedFields and returns. The previous c is kept
        /// in oldC so names for unchanged ids are reused instead of fetched again, and so
        /// notifications fire only for real changes.
        /// </summary>
        public override void Compute()
        {
            if (!isFinishedConstructing)
                return;

            if (changeNesting > 0)
            {
                pendingSetComputedFields = true;
                return;
            }

            ComputedFields oldC = c;

            // Starting from a default struct means any member not assigned below ends up zero,
            // null or false; for example XUnitCost and XItemWeight stay 0 on discount-only lines.
            c = new ComputedFields();

            // Copying the ids lets the next run compare against this one.
            c.ItemNid = ItemNid;
            c.PriceBasisNid = f.PriceBasisNid;
            c.ItemWriteoffNid = f.ItemWriteoffNid;
            c.Promo1Nid = f.Promo1Nid;


            // Warning: If we were ever to fixup the xxxRecKey or the xxxRecName values underneath the properties here,
            // we'd have to keep the mobile caclulator, which uses its own clone of this this code, in sync with any changes
            // made here..

            if (IsDiscountOnlyLine)
            {
                // Sales discount lines are not subject to freight nor delivery charges.
                f.UnitFreight = 0;
                f.UnitDeliveryCharge = 0;
            }

            // Item attributes come from one of three sources: blanks for ItemNid 0, the previous
            // run's values when ItemNid is unchanged, or a fresh GetItemInfo lookup otherwise.
            CachedItem itemNidInfo;
            if (c.ItemNid == 0)
            {
                c.ItemRecKey = string.Empty;
                c.ItemPackName = string.Empty;
                c.IsKeg = false;
                c.IsCase = false;
                c.IsBillingCode = false;
                c.IsAlcohol = false;
                c.IsPart = false;
                c.IsTapHandle = false;
                c.IsPOS = false;
                c.IsEmpty = false;
                c.IsDunnage = false;
                c.IsRawGoods = false;
                c.RetailUPC = string.Empty;
                c.AltPackFamilyNid = 0;
            }
            else if (c.ItemNid == oldC.ItemNid)
            {
                // The ItemNid is unchanged, so reuse the previously computed item values.
                c.ItemRecKey = oldC.ItemRecKey;
                c.ItemRecName = oldC.ItemRecName;
                c.ItemPackName = oldC.ItemPackName;
                c.IsKeg = oldC.IsKeg;
                c.IsCase = oldC.IsCase;
                c.IsBillingCode = oldC.IsBillingCode;
                c.IsAlcohol = oldC.IsAlcohol;
                c.IsPart = oldC.IsPart;
                c.IsTapHandle = oldC.IsTapHandle;
                c.IsPOS = oldC.IsPOS;
                c.IsEmpty = oldC.IsEmpty;
                c.IsDunnage = oldC.IsDunnage;
                c.IsGas = oldC.IsGas;
                c.IsRawGoods = oldC.IsRawGoods;
                c.RetailUPC = oldC.RetailUPC;
                c.AltPackFamilyNid = oldC.AltPackFamilyNid;
            }
            else
            {
                // Reached only when the id differs from the last run, so the cache is asked once
                // per item change.
                itemNidInfo = _databaseCache.GetItemInfo(ItemNid);
                c.ItemRecKey = itemNidInfo.RecKey;
                c.ItemRecName = itemNidInfo.RecName;
                c.ItemPackName = itemNidInfo.PackName;
                c.IsKeg = itemNidInfo.IsKeg;
                c.IsCase = itemNidInfo.IsCase;
                c.IsBillingCode = itemNidInfo.IsBillingCode;
                c.IsAlcohol = itemNidInfo.IsAlcohol;
                c.IsPart = itemNidInfo.IsPart;
                c.IsTapHandle = itemNidInfo.IsTapHandle;
                c.IsPOS = itemNidInfo.IsPOS;
                c.IsEmpty = itemNidInfo.IsEmpty;
                c.IsDunnage = itemNidInfo.IsDunnage;
                c.IsGas = itemNidInfo.IsGas;
                c.IsRawGoods = itemNidInfo.IsRawGoods;
                c.RetailUPC = (string)itemNidInfo.RetailUPC;
                c.AltPackFamilyNid = itemNidInfo.AltPackFamilyNid;
                
            }

            CachedItem altPackFamilyNidInfo;

            // The alt-pack family names follow the same reuse rule, with one more shortcut: when
            // the item is its own family head, its key and name are copied without a second
            // lookup.
            if (c.AltPackFamilyNid == 0)
            {
                c.AltPackFamilyRecKey = string.Empty;
                c.AltPackFamilyRecName = string.Empty;
            }
            else if (c.AltPackFamilyNid == oldC.AltPackFamilyNid)
            {
                c.AltPackFamilyRecKey = oldC.AltPackFamilyRecKey;
                c.AltPackFamilyRecName = oldC.AltPackFamilyRecName;
            }
            else if (c.AltPackFamilyNid == c.ItemNid)
            {
                c.AltPackFamilyRecKey = c.ItemRecKey;
                c.AltPackFamilyRecName = c.ItemRecName;
            }
            else
            {
                altPackFamilyNidInfo = _databaseCache.GetItemInfo(c.AltPackFamilyNid);
                c.AltPackFamilyRecKey = altPackFamilyNidInfo.RecKey;
                c.AltPackFamilyRecName = altPackFamilyNidInfo.RecName;
            }

            // Price basis, write-off reason and promo names repeat the pattern: empty for id 0,
            // reused for an unchanged id, otherwise key and name fetched from the database cache.
            if (c.PriceBasisNid == 0)
            {
                c.PriceBasisRecKey = string.Empty;
                c.PriceBasisRecName = string.Empty;
            }
            else if (c.PriceBasisNid == oldC.PriceBasisNid)
            {
                c.PriceBasisRecKey = oldC.PriceBasisRecKey;
                c.PriceBasisRecName = oldC.PriceBasisRecName;
            }
            else
            {
                c.PriceBasisRecKey = _databaseCache.GetPriceBasisRecKey(f.PriceBasisNid);
                c.PriceBasisRecName = _databaseCache.GetPriceBasisRecName(f.PriceBasisNid);
            }

            if (c.ItemWriteoffNid == 0)
            {
                c.ItemWriteoffRecKey = string.Empty;
                c.ItemWriteoffRecName = string.Empty;
            }
            else if (c.ItemWriteoffNid == oldC.ItemWriteoffNid)
            {
                c.ItemWriteoffRecKey = oldC.ItemWriteoffRecKey;
                c.ItemWriteoffRecName = oldC.ItemWriteoffRecName;
            }
            else
            {
                c.ItemWriteoffRecKey = _databaseCache.GetItemWriteoffRecKey(f.ItemWriteoffNid);
                c.ItemWriteoffRecName = _databaseCache.GetItemWriteoffRecName(f.ItemWriteoffNid);
            }

            if (c.Promo1Nid == 0)
            {
                c.Promo1RecKey = string.Empty;
                c.Promo1RecName = string.Empty;
            }
            else if (c.Promo1Nid == oldC.Promo1Nid)
            {
                c.Promo1RecKey = oldC.Promo1RecKey;
                c.Promo1RecName = oldC.Promo1RecName;
            }
            else
            {
                c.Promo1RecKey = _databaseCache.GetPromoRecKey(f.Promo1Nid);
                c.Promo1RecName = _databaseCache.GetPromoRecName(f.Promo1Nid);
            }

            // A full deposit is a priced line that also carries a deposit; an empty deposit
            // carries a deposit at a zero price. Both need a deposit above zero.
            c.IsFullDeposit = f.UnitPrice > 0M && f.UnitDeposit > 0M;
            c.IsEmptyDeposit = f.UnitPrice == 0M && f.UnitDeposit > 0M;

            // UnitPrice, etc.

            c.UnitPriceLessDisc = f.UnitPrice - (f.UnitDisc + (f.CMAOnAmt ?? 0) + (f.CTMOnAmt ?? 0) + (f.CCFOnAmt ?? 0));
            // In these four per-unit figures the discount side is UnitDisc plus the three
            // on-invoice promo-plan amounts, nulls counted as 0, and the deposit side is
            // UnitDeposit plus UnitCRV. Example: price 20, UnitDisc 2, CMAOnAmt 1, deposit 1.20,
            // CRV 0.10 give 17 less discount, 21.30 plus deposit and 18.30 less discount plus
            // deposit; the last figure then adds freight and delivery charge.
            c.UnitPricePlusDeposit = f.UnitPrice + f.UnitDeposit + f.UnitCRV;
            c.UnitPriceLessDiscPlusDeposit = f.UnitPrice - (f.UnitDisc + (f.CMAOnAmt ?? 0) + (f.CTMOnAmt ?? 0) + (f.CCFOnAmt ?? 0)) + f.UnitDeposit + f.UnitCRV;
            c.UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge = f.UnitPrice - (f.UnitDisc + (f.CMAOnAmt ?? 0) + (f.CTMOnAmt ?? 0) + (f.CCFOnAmt ?? 0)) + f.UnitDeposit + f.UnitCRV + f.UnitFreight + f.UnitDeliveryCharge;

            // E-commerce reports.
            c.XUnitPrice = Numbers.Round2((decimal)f.QtyShipped * f.UnitPrice);
            // UnitDisc is extended by QtyDiscounted while the on-invoice plan amounts are extended
            // by QtyShipped, and the sum is rounded once. Example: shipped 3, discounted 2,
            // UnitDisc 2.00, CMAOnAmt 1.00 gives 2 x 2 + 3 x 1 = 7.00, against an XUnitPrice of
            // 60.00 at price 20.
            c.XUnitDisc = Numbers.Round2((decimal)f.QtyDiscounted * f.UnitDisc + (decimal)f.QtyShipped * ((f.CMAOnAmt ?? 0) + (f.CTMOnAmt ?? 0) + (f.CCFOnAmt ?? 0)));
            // This test is the negation of IsDiscountOnly. Cost and weight are not rounded, unlike
            // the money totals around them.
            if (f.UnitPrice != 0 || f.UnitDisc == 0)
            {
                // Discount-only lines get no cost or weight, so that gross profit percentages
                // are not computed ridiculously low.
                c.XUnitCost = (decimal)f.QtyShipped * f.UnitCost;
                c.XItemWeight = (decimal)f.QtyShipped * f.ItemWeight;
            }

            // Each extended charge is rounded on its own, so the sums below add parts that are
            // already rounded.
            c.XUnitDeposit = Numbers.Round2((decimal)f.QtyShipped * f.UnitDeposit);
            c.XUnitCRV = Numbers.Round2((decimal)f.QtyShipped * f.UnitCRV);
            c.XUnitFreight = Numbers.Round2((decimal)f.QtyShipped * f.UnitFreight);
            c.XUnitDeliveryCharge = Numbers.Round2((decimal)f.QtyShipped * f.UnitDeliveryCharge);
            
            // Example continued: 60.00 - 7.00 gives 53.00.
            c.XUnitPriceLessDisc = c.XUnitPrice - c.XUnitDisc;
            c.XUnitPricePlusDeposit = c.XUnitPrice + c.XUnitDeposit + c.XUnitCRV;
            c.XUnitPriceLessDiscPlusDeposit = c.XUnitPrice - c.XUnitDisc + c.XUnitDeposit + c.XUnitCRV;
            c.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge = c.XUnitPrice - c.XUnitDisc + c.XUnitDeposit + c.XUnitCRV + c.XUnitFreight + c.XUnitDeliveryCharge;


            // Used to help give specific info to the drivers.
            if (f.UnitDisc == 0)
            {
                // The driver text takes the first case that fits: no discount gives an empty
                // string; a discount equal to the price gives "N free" using QtyDiscounted; a
                // discount on only part of the shipped quantity gives "N @ amount"; otherwise only
                // the amount.
                c.DiscountDescription = string.Empty;
            }
            else if (UnitDisc == UnitPrice)
            {
                // Compares the UnitDisc and UnitPrice properties; price 5.00 and discount 5.00
                // with QtyDiscounted 3 reads "3 free".
                c.DiscountDescription = string.Format("{0} free", f.QtyDiscounted);
            }
            else if (f.QtyDiscounted != 0 && f.QtyDiscounted != f.QtyShipped)
            {
                // Example: QtyDiscounted 2 of 5 shipped at UnitDisc 1.5 gives "2 @ 1.50". With
                // four-decimal prices the "0.00##" format shows up to two more digits, so 1.2345
                // prints as "1.2345" while 1.5 still prints as "1.50".
                if (_databaseCache.NumberOfDecimalsInLineItemPrices == 4)
                    c.DiscountDescription = string.Format("{0} @ {1:0.00##}", f.QtyDiscounted, f.UnitDisc);
                else
                    c.DiscountDescription = string.Format("{0} @ {1:0.00}", f.QtyDiscounted, f.UnitDisc);
            }
            else
            {
                // Reached when QtyDiscounted is 0 or equals QtyShipped, so the count is left out.
                if (_databaseCache.NumberOfDecimalsInLineItemPrices == 4)
                    c.DiscountDescription = string.Format("{0:0.00##}", f.UnitDisc);
                else
                    c.DiscountDescription = string.Format("{0:0.00}", f.UnitDisc);
            }


            // Only trigger the PropertyChanged if the property's value changed.
            if (IsNotifyDisplayPropertyChangedEnabled)
            {
                // When display notifications are disabled this whole block is skipped, though c
                // has already been rebuilt above.
                if (oldC.ItemRecKey != c.ItemRecKey)
                    NotifyDisplayPropertyChanged("ItemRecKey");
                if (oldC.ItemRecName != c.ItemRecName)
                    NotifyDisplayPropertyChanged("ItemRecName");
                if (oldC.ItemPackName != c.ItemPackName)
                    NotifyDisplayPropertyChanged("ItemPackName");
                if (oldC.IsKeg != c.IsKeg)
                    NotifyDisplayPropertyChanged("IsKeg");
                if (oldC.IsCase != c.IsCase)
                    NotifyDisplayPropertyChanged("IsCase");
                if (oldC.IsBillingCode != c.IsBillingCode)
                    NotifyDisplayPropertyChanged("IsBillingCode");
                if (oldC.IsAlcohol != c.IsAlcohol)
                    NotifyDisplayPropertyChanged("IsAlcohol");
                if (oldC.IsPart != c.IsPart)
                    NotifyDisplayPropertyChanged("IsPart");
                if (oldC.IsTapHandle != c.IsTapHandle)
                    NotifyDisplayPropertyChanged("IsTapHandle");
                if (oldC.IsPOS != c.IsPOS)
                    NotifyDisplayPropertyChanged("IsPOS");
                if (oldC.IsEmpty != c.IsEmpty)
                    NotifyDisplayPropertyChanged("IsEmpty");
                if (oldC.IsDunnage != c.IsDunnage)
                    NotifyDisplayPropertyChanged("IsDunnage");
                if (oldC.IsRawGoods != c.IsRawGoods)
                    NotifyDisplayPropertyChanged("IsRawGoods");
                if (oldC.RetailUPC != c.RetailUPC)
                    NotifyDisplayPropertyChanged("RetailUPC");
                if (oldC.AltPackFamilyNid != c.AltPackFamilyNid)
                    NotifyDisplayPropertyChanged("AltPackFamilyNid");
                if (oldC.AltPackFamilyRecKey != c.AltPackFamilyRecKey)
                    NotifyDisplayPropertyChanged("AltPackFamilyRecKey");
                if (oldC.AltPackFamilyRecName != c.AltPackFamilyRecName)
                    NotifyDisplayPropertyChanged("AltPackFamilyRecName");
                if (oldC.Promo1RecKey != c.Promo1RecKey)
                    NotifyDisplayPropertyChanged("Promo1RecKey");
                if (oldC.Promo1RecName != c.Promo1RecName)
                    NotifyDisplayPropertyChanged("Promo1RecName");
                if (oldC.ItemWriteoffRecKey != c.ItemWriteoffRecKey)
                    NotifyDisplayPropertyChanged("ItemWriteoffRecKey");
                if (oldC.ItemWriteoffRecName != c.ItemWriteoffRecName)
                    NotifyDisplayPropertyChanged("ItemWriteoffRecName");
                if (oldC.PriceBasisRecKey != c.PriceBasisRecKey)
                    NotifyDisplayPropertyChanged("PriceBasisRecKey");
                if (oldC.PriceBasisRecName != c.PriceBasisRecName)
                    NotifyDisplayPropertyChanged("PriceBasisRecName");

                if (oldC.IsFullDeposit != c.IsFullDeposit)
                    NotifyDisplayPropertyChanged("IsFullDeposit");
                if (oldC.IsEmptyDeposit != c.IsEmptyDeposit)
                    NotifyDisplayPropertyChanged("IsEmptyDeposit");
                if (oldC.UnitPriceLessDisc != c.UnitPriceLessDisc)
                    NotifyDisplayPropertyChanged("UnitPriceLessDisc");
                if (oldC.UnitPricePlusDeposit != c.UnitPricePlusDeposit)
                    NotifyDisplayPropertyChanged("UnitPricePlusDeposit");
                if (oldC.UnitPriceLessDiscPlusDeposit != c.UnitPriceLessDiscPlusDeposit)
                    NotifyDisplayPropertyChanged("UnitPriceLessDiscPlusDeposit");
                if (oldC.UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge != c.UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge)
                    NotifyDisplayPropertyChanged("UnitPriceLessDiscPlusDepositFreightAndDeliveryCharge");


                if (oldC.XUnitPrice != c.XUnitPrice)
                    NotifyDisplayPropertyChanged("XUnitPrice");
                if (oldC.XUnitDisc != c.XUnitDisc)
                    NotifyDisplayPropertyChanged("XUnitDisc");
                if (oldC.XUnitDeposit != c.XUnitDeposit)
                    NotifyDisplayPropertyChanged("XUnitDeposit");
                if (oldC.XUnitCRV != c.XUnitCRV)
                    NotifyDisplayPropertyChanged("XUnitCRV");
                if (oldC.XUnitFreight != c.XUnitFreight)
                    NotifyDisplayPropertyChanged("XUnitFreight");
                if (oldC.XUnitDeliveryCharge != c.XUnitDeliveryCharge)
                    NotifyDisplayPropertyChanged("XUnitDeliveryCharge");
                if (oldC.XUnitCost != c.XUnitCost)
                    NotifyDisplayPropertyChanged("XUnitCost");
                if (oldC.XItemWeight != c.XItemWeight)
                    NotifyDisplayPropertyChanged("XItemWeight");
                if (oldC.XUnitPriceLessDisc != c.XUnitPriceLessDisc)
                    NotifyDisplayPropertyChanged("XUnitPriceLessDisc");
                if (oldC.XUnitPricePlusDeposit != c.XUnitPricePlusDeposit)
                    NotifyDisplayPropertyChanged("XUnitPricePlusDeposit");
                if (oldC.XUnitPriceLessDiscPlusDeposit != c.XUnitPriceLessDiscPlusDeposit)
                    NotifyDisplayPropertyChanged("XUnitPriceLessDiscPlusDeposit");
                if (oldC.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge != c.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge)
                    NotifyDisplayPropertyChanged("XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge");
                if (oldC.DiscountDescription != c.DiscountDescription)
                    NotifyDisplayPropertyChanged("DiscountDescription");
            }
        }
        #endregion
//--------------------------

        public int Seq
        {
            get { return f.Seq; }
            set
            {
                if (value != f.Seq)
                {
                    f.Seq = value;
                    NotifyPropertyChanged("Seq");
                }
            }
        }

        public bool AutoFreeGoodsLine
        {
            get { return f.AutoFreeGoodsLine; }
            set
            {
                if (value != f.AutoFreeGoodsLine)
                {
                    f.AutoFreeGoodsLine = value;
                    NotifyPropertyChanged("AutoFreeGoodsLine");
                }
            }
        }

        /// <summary>
        /// Auto-created lines and discount-only lines are not editable; SetUnitPrice checks this
        /// before adjusting a manual discount after a price change.
        /// </summary>
        public bool IsEditable
        {
            get { return !f.AutoFreeGoodsLine && !IsDiscountOnlyLine; }
        }


        /// <summary>
        /// A line might not be a discount-only line, and the discount might not be a free good, but
        /// if some of the free good got given out and other amounts not, then those other lines would
        /// be considered 'preferred' free goods lines.
        /// </summary>
        public bool IsPreferredFreeGoodLine
        {
            get { return f.IsPreferredFreeGoodLine; }
            set
            {
                if (value != f.IsPreferredFreeGoodLine)
                {
                    f.IsPreferredFreeGoodLine = value;
                    NotifyPropertyChanged("IsPreferredFreeGoodLine");
                }
            }
        }

        /// <summary>
        /// Coke promos can have two free kegs that always sort together.  This method gets one of those unused indices.
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static short GetNewMergeSequenceTag(IEnumerable<OrderLine> lines)
        {
            // Returns one more than the highest tag in use, counting untagged lines as 0, so a
            // null, empty or wholly untagged list yields 1. Example: tags 1, 3 and null give 4.
            // Gaps below the maximum are never reused.
            if (lines == null)
                return 1;

            var limitedLines = lines.Where(x => x != null);
            // Any() guards Max, which throws on an empty sequence once the null entries are
            // filtered out.
            short oldMax = limitedLines.Any() ? limitedLines.Max(x => x.MergeSequenceTag ?? 0) : (short)0;
            return (short)(1 + oldMax);
        }

        /// <summary>
        /// Sets per-unit freight and delivery charge from the item's package, through the property
        /// setters so each change recomputes the line. Discount-only lines, empty items and items
        /// without a package get zero; the parent order can waive either charge, and a detached
        /// line takes the package values.
        /// </summary>
        internal void ComputeUnitFreightAndDeliveryCharge()
        {
            if (IsDiscountOnlyLine)
            {
                UnitFreight = 0;
                UnitDeliveryCharge = 0;
                return;
            }

            // The item is looked up here rather than read from c, so the result does not depend on
            // Compute having run for the current item.
            var item = _databaseCache.GetItemInfo(ItemNid);
            if (item.IsEmpty || item.PackageNid == 0)
            {
                UnitFreight = 0;
                UnitDeliveryCharge = 0;
            }
            else
            {
                var package = _databaseCache.GetPackageInfo(item.PackageNid);
                if (Parent == null || !Parent.DoNotChargeUnitFreight)
                    UnitFreight = package.UnitFreight;
                else
                    UnitFreight = 0;
                if (Parent == null || !Parent.DoNotChargeUnitDeliveryCharge)
                    UnitDeliveryCharge = package.UnitDeliveryCharge;
                else
                    UnitDeliveryCharge = 0;
            }
        }

        /// <summary>
        /// An event handler for changes to ItemNid; it resets the item-dependent values
        /// and ends by calling SendticketCommand.
        /// </summary>
        protected override void OnNewItemNid()
        {
            // Item-level defaults are loaded first so the freight and price steps below see the
            // new item. The manual-deposit flag is dropped, the price goes back to 0 and
            // non-manual, and both promo sets are cleared, so the old item's price and promos do
            // not carry over.
            var itemInfo = _databaseCache.GetItemInfo(ItemNid);
            WeightOrMeasure = itemInfo.WeightOrMeasure;
            ItemWeight = itemInfo.ItemWeight;
            PriceBasisNid = itemInfo.PriceBasisNid;
            
            ComputeUnitFreightAndDeliveryCharge();

            IsManualDeposit = false;

            // For an empty or dunnage item SetUnitPrice returns at once when the price is 0, so
            // such an item keeps its existing price.
            SetUnitPrice(0M, 0M, false, false);
            ClearPromoData();
            ResetPromoPlanData();

            // Ends with inventory impact, a fresh Compute, the shared mobile copy and a full
            // ticket Recompute. Because the copy runs from this line outward, lines already
            // holding the new item take this line's mobile values.
            ComputeValueForHasInventoryImpact();
            Compute();
            FixupRedundantPropertiesForSameItemOnOtherLines();
            SendticketCommand(eTicketCommand.Recompute);

        }


        /// <summary>
        /// A non-empty override wins over the cached item name; with ItemNid 0 and no override the
        /// name is an empty string. Setting the name stores an override.
        /// </summary>
        public string ItemRecName
        {
            get
            {
                if (! string.IsNullOrEmpty(f.ItemNameOverride))
                    return f.ItemNameOverride;
                else
                {
                    if (ItemNid == 0)
                        return "";
                    else
                        return c.ItemRecName;
                }
            }

            set { ItemNameOverride = value; }
        }

        public string ItemNameOverride
        {
            get { return f.ItemNameOverride; }
            set
            {
                if (value != f.ItemNameOverride)
                {
                    // Null, empty or whitespace-only text is stored as null, so clearing the
                    // override falls back to the item name. ItemRecName is notified as well
                    // because its result depends on this value.
                    f.ItemNameOverride = (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(value.Trim())) ? (string)null : value;
                    NotifyPropertyChanged("ItemNameOverride");
                    NotifyPropertyChanged("ItemRecName");
                }
            }
        }

        /// <summary>
        /// Given a long string, and a maximum line length, break it up nicely into lines.
        /// </summary>
        /// <param name="Note"></param>
        /// <param name="LineLength"></param>
        public static IEnumerable<string> SplitNoteLine(string Note, int LineLength)
        {
            //Fixup spaces.
            var reg = new Regex(@"[\s]+", RegexOptions.Singleline);
            // This is an iterator, so none of the work runs until the result is enumerated. Every
            // run of whitespace, newlines included, becomes one space and the ends are trimmed; a
            // note of only whitespace yields a single empty line, and a null note makes
            // Regex.Replace throw.
            var words = reg.Replace(Note, " ").Trim().Split(' ');

            //Fixup any words that are too long.
            var newWords = new List<string>();
            // Words longer than LineLength are cut into LineLength pieces plus the remainder; with
            // LineLength 5, "defghij" becomes "defgh" and "ij".
            foreach (var w in words)
            {
                if (w.Length > LineLength)
                {
                    var tempWord = w;
                    while (tempWord.Length > LineLength)
                    {
                        var firstPart = tempWord.Substring(0, LineLength);
                        tempWord = tempWord.Substring(LineLength, tempWord.Length - LineLength);
                        newWords.Add(firstPart);
                    }
                    newWords.Add(tempWord);
                }
                else
                {
                    newWords.Add(w);
                }
            }

            //Now, break properly by length.
            if (newWords.Any())
            {
                // Greedy packing: a word joins the current line if the line, a space and the word
                // fit in LineLength; otherwise the current line is emitted. Example with
                // LineLength 5 and words "abc", "defgh", "ij", "k": lines "abc", "defgh", "ij k".
                var tempLine = newWords.First();
                foreach (var nextWord in newWords.Skip(1))
                {
                    var newLine = tempLine + " " + nextWord;
                    if (newLine.Length <= LineLength)
                    {
                        tempLine = newLine;
                    }
                    else
                    {
                        yield return tempLine;
                        tempLine = nextWord;
                    }
                }
                // The last line is always emitted, however short.
                yield return tempLine;
            }

        }


        public string ItemPackName
        {
            get { return c.ItemPackName; }
            // Setting a pack name switches the line to the alt-pack item whose pack name matches
            // exactly (case-sensitive) by assigning ItemNid; if none matches, it throws and
            // ItemNid is unchanged.
            set
            {
                // Even some of the pack-of-1 units (GALL, LTRL, GRAM) have AltPackFamilyNids, e.g., CARL, CASE, and UTIL.
                foreach (int possibleItemNid in _databaseCache.GetAltPackNids(ItemNid))
                {
                    var altPackName = _databaseCache.GetItemPackName(possibleItemNid);
                    if (altPackName == value)
                    {
                        ItemNid = possibleItemNid;
                        return;
                    }
                }

                throw new ApplicationException("ItemPackName is not valid for Item");


            }
        }



        /// <summary>
        /// This takes care of both the Ordered and Shipped values, and throws only one PropertyChanged for the group.
        /// </summary>
        public int QtyOrderedAndShipped
        {
            get { return f.QtyShipped; }
            set
            {
                // Both quantity setters run inside one BeginLoad/EndLoad pair, and the getter
                // reports the shipped quantity. Each inner setter acts only when its own value
                // differs.
                try
                {
                    BeginLoad();
                    QtyOrdered = value;
                    QtyShipped = value;
                    NotifyDisplayPropertyChanged("QtyOrderedAndShipped");
                }
                finally
                {
                    EndLoad();
                }
            }
        }

        /// <summary>
        /// Arose in the Inspection Report, where user can set the layer size rounding for pre-overhaul pallets.
        /// </summary>
        public void SetManualPriceDepositDiscountAndRebate()
        {
            // The flags are written straight into f with no notification or Compute; the checks
            // that read them, such as SetPriceAndDiscountForProductReturn and
            // SetRebateAmountAndRebateSupNid, then leave those values alone.
            f.IsManualPrice = true;
            f.IsManualDeposit = true;
            f.IsManualDiscount = true;
            f.IsManualRebate = true;
        }

        /// <summary>
        /// Made for the website to record the layer rounding quantity adjustment without
        /// raising cascading events into the myriad of event handers that are involved
        /// while typing into the QtyShipped prpoerty in the price calculation.
        /// </summary>
        /// <param name="adjustmentQuantity"></param>
        public void SetLayerRoundingAdjustment(int adjustmentQuantity)
        {
            // Works with the change in adjustment, not the new total, so repeated calls do not
            // stack. Example: previous adjustment 2, new 5 gives a delta of 3, added to QtyShipped
            // and, on a new order, to QtyOrdered. Parent must be set.
            var deltaQty = adjustmentQuantity - this.f.QtyLayerRoundingAdjustment;

            // The QtyOrdered setter zeroes the stored adjustment, which is why the delta is taken
            // first and the adjustment property is set last.
            if (Parent.IsNewOrder)
            {
                // If Sales Rep ever edits the original order, then only ship a pallet's worth even if we rounded up earlier.
                this.QtyOrdered += deltaQty;
            }

            this.QtyShipped += deltaQty;
            this.QtyLayerRoundingAdjustment = adjustmentQuantity;
        }

        public void NegateAllQtyFields()
        {
            // Flips the sign of each quantity field directly in f, leaving nulls as null; no
            // notification, Compute or ticket command follows. QtyLayerRoundingAdjustment is not
            // among the negated fields.
            f.QtyBackordered = -f.QtyBackordered;
            f.QtyCloseDateRequested = f.QtyCloseDateRequested.HasValue ? -f.QtyCloseDateRequested.Value : (int?)null;
            f.QtyCloseDateShipped = f.QtyCloseDateShipped.HasValue ? -f.QtyCloseDateShipped.Value : (int?)null;
            f.QtyCloseDatePickedSoFar = f.QtyCloseDatePickedSoFar.HasValue ? -f.QtyCloseDatePickedSoFar.Value : (int?)null;
            f.QtyDeliveryDriverAdjustment = -f.QtyDeliveryDriverAdjustment;
            f.QtyDiscounted = -f.QtyDiscounted;
            f.QtyOrdered = -f.QtyOrdered;
            f.QtyShipped = -f.QtyShipped;
            f.QtyPickedSoFar = f.QtyPickedSoFar.HasValue ? -f.QtyPickedSoFar.Value : (int?)null;
            f.QtyShippedWhenVoided = -f.QtyShippedWhenVoided;
        }

        public int QtyOrdered
        {
            get { return f.QtyOrdered; }
            set
            {
                if (value != f.QtyOrdered)
                {
                    try
                    {
                        BeginLoad();

                        f.QtyOrdered = value;
                        NotifyPropertyChanged("QtyOrdered");

                        // Any change to the ordered quantity discards the layer rounding
                        // adjustment, written straight to f without its own notification.
                        f.QtyLayerRoundingAdjustment = 0;
                        // Cause the UnitPrice to be recomputed, to compensate for the possibly different QtyShipped.
                        Compute();
                        SendticketCommand(eTicketCommand.Recompute);
                    }
                    finally
                    {
                        EndLoad();
                    }
                }
            }
        }

        public int QtyShipped
        {
            get { return f.QtyShipped; }
            set
            {
                if (value != f.QtyShipped)
                {
                    try
                    {
                        BeginLoad();


                        // This branch runs before the new value is stored, so SetUnitPrice and the
                        // removal of discount-only lines still see the old negative quantity.
                        if (f.QtyShipped < 0 && value >= 0)
                        {
                            // In a return, changing the sign might change the promo being applied to the line,
                            // so the promo data is cleared and the price is re-applied.
                            ClearPromoData();
                            ResetPromoPlanData();
                            SetUnitPrice(UnitPrice, UnitSplitCaseCharge, NoPrice, false);
                            if (!IsDiscountOnlyLine && Parent != null)
                                Parent.RemoveAssociatedDiscountOnlyLines(this);
                        }

                        // The old quantity is kept for the delta applied to the associated
                        // discount-only lines below.
                        var qtyShipped = f.QtyShipped;

                        f.QtyShipped = value;
                        NotifyPropertyChanged("QtyShipped");


                        // QtyDiscounted follows QtyShipped for manual discounts, preserved pricing
                        // and returns, so the whole quantity stays discounted.
                        if (f.IsManualDiscount || f.PreservePricing || value < 0)
                        {

                            // Up the QtyDiscounted, too.
                            f.QtyDiscounted = value;
                            NotifyPropertyChanged("QtyDiscounted");

                        }
                        
                        // We want to keep all the auto-free-goods lines in same order
                        // as the one that triggered their automatic existence.

                        // Called 'manual' but actually deals with promo confirm added free goods.
                        if (!IsDiscountOnlyLine && Parent != null && ! Parent.IsPutBuyXGetYOnOneLineRunning && ! Parent.IsPutBuyXGetYOnTwoLinesRunning)
                        {


                            // Skipped while the order's buy-X-get-Y placement is running. For each
                            // associated manual discount-only line, delta is how much this line
                            // shrank. Example on a sale: shipped 10 to 7 gives delta 3, dropping a
                            // free line at 2 to max(0, 2 - 3) = 0; 10 to 12 gives delta -2 and
                            // raises a free line at 2 to 4, unless that line has PreservePricing
                            // set.
                            foreach (var dol in Parent.GetAssociatedManualDiscountOnlyLines(this))
                            {
                                var delta = qtyShipped - value;
                                if (delta >= 0 || value <= 0 || !dol.PreservePricing) // PreservePricing == IsNonModifiableFreeGood
                                {
                                    // The clamps keep the free line's sign matched to this line:
                                    // never above 0 on a return, never below 0 on a sale, and
                                    // exactly 0 when this line goes to 0.
                                    if (value < 0)
                                        dol.QtyShipped = Math.Min(dol.QtyShipped - delta, 0);
                                    else if (value > 0)
                                        dol.QtyShipped = Math.Max(0, dol.QtyShipped - delta);
                                    else
                                        dol.QtyShipped = 0;

                                    // Written directly so the free line's whole quantity stays
                                    // discounted.
                                    dol.f.QtyDiscounted = dol.QtyShipped;
                                }
                            }
                        }
                        // Cause the UnitPrice to be recomputed,
                        // to compensate for the possibly different QtyShipped.
                        Compute();
                        SendticketCommand(eTicketCommand.Recompute);
                    }
                    finally
                    {
                        EndLoad();
                    }
                }

            }
        }

        public int? QtyPickedSoFar
        {
            get { return f.QtyPickedSoFar; }
            set
            {
                if (value != f.QtyPickedSoFar)
                {
                    // The pick, cross-dock, void, backorder, rounding and close-date quantities do
                    // not call Compute; they only ask the ticket to AccumulateComputedFields.
                    f.QtyPickedSoFar = value;
                    NotifyPropertyChanged("QtyPickedSoFar");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }

        public int? CrossDockWhseNid
        {
            get { return f.CrossDockWhseNid; }
            set
            {
                if (value != f.CrossDockWhseNid)
                {
                    f.CrossDockWhseNid = value;
                    NotifyPropertyChanged("CrossDockWhseNid");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }

        public int? CrossDockTransferNumber
        {
            get { return f.CrossDockTransferNumber; }
            set
            {
                if (value != f.CrossDockTransferNumber)
                {
                    f.CrossDockTransferNumber = value;
                    NotifyPropertyChanged("CrossDockTransferNumber");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }


        /// <summary>
        /// Once a line has been cancelled, then the QtyShipped field will be changed to zero,... 
        /// </summary>
        public int QtyShippedWhenVoided
        {
            get { return f.QtyShippedWhenVoided; }
            set
            {
                if (value != f.QtyShippedWhenVoided)
                {
                    f.QtyShippedWhenVoided = value;
                    NotifyPropertyChanged("QtyShippedWhenVoided");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }

        public int QtyBackordered
        {
            get { return f.QtyBackordered; }
            set
            {
                if (value != f.QtyBackordered)
                {
                    f.QtyBackordered = value;
                    NotifyPropertyChanged("QtyBackordered");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }

        public int QtyDeliveryDriverAdjustment
        {
            get { return f.QtyDeliveryDriverAdjustment; }
            set
            {
                if (value != f.QtyDeliveryDriverAdjustment)
                {
                    f.QtyDeliveryDriverAdjustment = value;
                    NotifyPropertyChanged("QtyDeliveryDriverAdjustment");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }

        /// <summary>
        /// Calculate the delivery date adjustment, which will primarily be a cut, but possibly also a later add-back.
        /// </summary>
        public void UpdateQtyDeliveryDriverAdjustment()
        {
            // Was this line downloaded?  If not, then run away.
            if (! OriginalQtyShipped.HasValue)
                QtyDeliveryDriverAdjustment = 0;
            else 
                QtyDeliveryDriverAdjustment = this.QtyShipped - OriginalQtyShipped.Value;
        }


        /// <summary>
        /// The quantity added to or removed from the line by layer rounding.
        /// </summary>
        public int QtyLayerRoundingAdjustment
        {
            get { return f.QtyLayerRoundingAdjustment; }
            private set
            {
                // Only SetLayerRoundingAdjustment sets this through the property; the QtyOrdered
                // setter resets the field directly.
                if (value != f.QtyLayerRoundingAdjustment)
                {
                    f.QtyLayerRoundingAdjustment = value;
                    NotifyPropertyChanged("QtyLayerRoundingAdjustment");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }


        /// <summary>
        /// This takes care of both the Requested and Picked values, and
        /// throws only one PropertyChanged for the group.
        /// </summary>
        public int? QtyCloseDateRequestedAndShipped
        {
            get { return f.QtyCloseDateShipped; }
            set
            {
                // Unlike QtyOrderedAndShipped there is no BeginLoad/EndLoad pair here, and the
                // getter returns the shipped value.
                QtyCloseDateRequested = value;
                QtyCloseDateShipped = value;
                NotifyDisplayPropertyChanged("QtyCloseDateRequestedAndShipped");
            }
        }

        public int? QtyCloseDateRequested
        {
            get { return f.QtyCloseDateRequested; }
            set
            {
                if (value != f.QtyCloseDateRequested)
                {
                    f.QtyCloseDateRequested = value;
                    NotifyPropertyChanged("QtyCloseDateRequested");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }

        public int? QtyCloseDateShipped
        {
            get { return f.QtyCloseDateShipped; }
            set
            {
                if (value != f.QtyCloseDateShipped)
                {
                    f.QtyCloseDateShipped = value;
                    NotifyPropertyChanged("QtyCloseDateShipped");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }


        public int? QtyCloseDatePickedSoFar
        {
            get { return f.QtyCloseDatePickedSoFar; }
            set
            {
                if (value != f.QtyCloseDatePickedSoFar)
                {
                    f.QtyCloseDatePickedSoFar = value;
                    NotifyPropertyChanged("QtyCloseDatePickedSoFar");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }

        public int CTCPressure
        {
            // Zero once any close-dated pick has been recorded, even a pick of 0; before that, the
            // close-dated shipped quantity, or 0 when none is set.
            get { return QtyCloseDatePickedSoFar.HasValue ? 0 : QtyCloseDateShipped ?? 0; }
        }
#region Price

        public decimal UnitPrice
        {
            get { return f.UnitPrice; }
            // Setting the price always makes it manual and also resets the split-case charge to 0,
            // through ForceUnitPrice.
            set { ForceUnitPrice(value); }
        }

        public bool NoPrice
        {
            get { return f.NoPrice; }
        }

        public bool IsManualPrice
        {
            get { return f.IsManualPrice; }
        }





        public void ForceUnitPrice(decimal unitPrice)
        {
            try
            {
                BeginLoad();
                SetUnitPrice(unitPrice, 0.0M, false, true);
                Compute();
                SendticketCommand(eTicketCommand.Recompute);
            }
            finally
            {
                EndLoad();
            }
        }

        public void ForceAutoUnitPrice()
        {
            try
            {
                BeginLoad();
                // Only the manual flag is cleared; the stored price itself is not changed here.
                f.IsManualPrice = false;
                Compute();
                SendticketCommand(eTicketCommand.Recompute);
            }
            finally
            {
                EndLoad();
            }
        }

        public static OrderLine GetDiscountOnlyOrderLine(IDatabaseCache databaseCache, int ItemNid, int QtyDiscounted, int PromoNid, decimal UnitDisc, decimal RebateAmount, bool IsManual, short? GroupingTag)
        {
            // Builds a detached line by writing f directly, so no setter logic runs. UnitPrice
            // stays 0, which with a nonzero UnitDisc makes IsDiscountOnly true; ordered, shipped
            // and discounted quantities all equal QtyDiscounted, and the one IsManual flag marks
            // price, deposit and discount. Parent is not set.
            var orderLine = new OrderLine(databaseCache);
            orderLine.ItemNid = ItemNid;
            orderLine.f.QtyOrdered = QtyDiscounted;
            orderLine.f.QtyShipped = QtyDiscounted;
            orderLine.f.QtyDiscounted = QtyDiscounted;
            orderLine.f.IsManualDeposit = IsManual;
            orderLine.f.IsManualDiscount = IsManual;
            orderLine.f.Promo1Nid = PromoNid;
            orderLine.f.UnitDisc = UnitDisc;
            orderLine.f.RebateAmount = RebateAmount;
            orderLine.f.IsManualPrice = IsManual;
            orderLine.ChildLineGroupingTag = GroupingTag;
            return orderLine;
        }

        internal static OrderLine GetAutoDepositItemOrderLine(IDatabaseCache databaseCache, int ItemNid, int QtyNeeded)
        {
            // Detached, auto-created line; AutoFreeGoodsLine makes it non-editable and keeps
            // IsReturnOrAdjustment false. The quantities are written to f, skipping the QtyOrdered
            // and QtyShipped setter logic.
            OrderLine orderLine = new OrderLine(databaseCache);
            orderLine.ItemNid = ItemNid;
            orderLine.AutoFreeGoodsLine = true;
            orderLine.f.QtyOrdered = QtyNeeded;
            orderLine.f.QtyShipped = QtyNeeded;
            return orderLine;
        }

        /// <summary>
        /// Central price setter: it validates, stores price, split-case charge and flags, keeps the
        /// price at or above the on-invoice promo-plan total, adjusts a manual discount to the new
        /// price, and recomputes the line and the ticket only if something changed. Most price
        /// changes in this class go through it.
        /// </summary>
        public void SetUnitPrice(decimal unitPrice, decimal unitSplitCaseCharge, bool noPrice, bool isManualPrice)
        {

            //Some units are construction components on service tickets and also disposable on orders. This
            //code was wiping out their defaulted prices.
            CachedItem itemNidInfo = _databaseCache.GetItemInfo(ItemNid);
            // Empty and dunnage items change price only when the line's parent order is delivered
            // or legacy and the new price is nonzero; in every other case the call returns with no
            // validation and no change.
            if (itemNidInfo.IsEmpty || itemNidInfo.IsDunnage)
            {
                if (Parent == null || (Parent.DeliveredDate == DateTime.MinValue && !Parent.IsLegacyTicket) || unitPrice == 0m)
                {
                    return;
                }
            }
            // A call that changes nothing returns before the checks, so repeating the current
            // values never throws.
            if (unitPrice == f.UnitPrice && unitSplitCaseCharge == f.UnitSplitCaseCharge && noPrice == f.NoPrice && isManualPrice == f.IsManualPrice)
                return;

            if (unitPrice < 0M)
                throw new ApplicationException("The unit price cannot be negative");

            if (unitSplitCaseCharge < 0M)
                throw new ApplicationException("The split-case charge cannot be negative");

            try
            {
                BeginLoad();

                // A manual zero price turns the line into a sample: the promo and discount are set
                // to a manual zero, the current rebate is kept, and IsSample is set.
                if (unitPrice == 0M)
                {
                    if (isManualPrice)
                    {
                        SetPromoData(0, QtyShipped, 0, RebateAmount, true);
                        IsSample = true;
                    }

                }

                bool doCompute = false;

                // Captured before any change so that a switch into or out of discount-only status
                // can refresh freight and delivery charges below.
                bool wasDiscountOnly = IsDiscountOnlyLine;


                if (isManualPrice != f.IsManualPrice)
                {
                    doCompute = true;
                    f.IsManualPrice = isManualPrice;
                    NotifyPropertyChanged("IsManualPrice");
                }
                if (noPrice != f.NoPrice)
                {
                    doCompute = true;
                    f.NoPrice = noPrice;
                    NotifyPropertyChanged("NoPrice");
                }

                if (unitPrice != f.UnitPrice)
                {
                    // Checked against the old price: true when a manual discount took the whole
                    // price left after the on-invoice plan amounts. Example: price 10, plan total
                    // 2, manual discount 8; a new price of 12 then sets the discount to 10, so the
                    // line stays fully discounted.
                    bool wasManualDiscountThatEqualedUnitPriceMinusPromoX = f.IsManualDiscount && f.UnitPrice > 0 && f.UnitDisc > 0 && f.UnitPrice - GetCokePromoTotal() - f.UnitDisc == 0M;
                    doCompute = true;
                    f.UnitPrice = unitPrice;
                    // Raises the price to the plan total if it fell below it; discount-only lines
                    // are skipped.
                    SetUnitPriceToBeNoLowerThanCokePromoTotal();
                    NotifyPropertyChanged("UnitPrice");
                    if (IsEditable)
                    {
                        if (wasManualDiscountThatEqualedUnitPriceMinusPromoX)
                        {
                            f.UnitDisc = f.UnitPrice - GetCokePromoTotal();
                            NotifyPropertyChanged("UnitDisc");
                        }
                        else if (f.IsManualDiscount)
                        {
                            // Other manual discounts are only capped to what the new price leaves
                            // after the plan amounts; automatic discounts are not touched here.
                            f.UnitDisc = GetMaxUnitDisc(f.UnitDisc);
                            NotifyPropertyChanged("UnitDisc");
                        }
                    }
                    ComputeValueForHasInventoryImpact();
                }
                
                if (unitSplitCaseCharge != f.UnitSplitCaseCharge)
                {
                    doCompute = true;
                    f.UnitSplitCaseCharge = unitSplitCaseCharge;
                    NotifyPropertyChanged("UnitSplitCaseCharge");
                }

                // When switching between discount-only and non-discount-only, upgrade or downgrade the freight and deliery charge.
                if (wasDiscountOnly != IsDiscountOnlyLine)
                {
                    ComputeUnitFreightAndDeliveryCharge();
                    doCompute = true;
                }

                if (doCompute)
                {
                    Compute();
                    SendticketCommand(eTicketCommand.Recompute);
                }
            }
            finally
            {
                EndLoad();
            }
        }


        public decimal UnitFreight
        {
            get { return f.UnitFreight; }
            set
            {
                if (value != f.UnitFreight)
                {
                    try
                    {
                        BeginLoad();

                        f.UnitFreight = value;
                        NotifyPropertyChanged("UnitFreight");
                        Compute();
                        // Freight and delivery charge changes recompute the line but ask the
                        // ticket only to accumulate, not for a full Recompute.
                        SendticketCommand(eTicketCommand.AccumulateComputedFields);
                    }
                    finally
                    {
                        EndLoad();
                    }
                }
            }
        }


        public decimal UnitDeliveryCharge
        {
            get { return f.UnitDeliveryCharge; }
            set
            {
                if (value != f.UnitDeliveryCharge)
                {
                    try
                    {
                        BeginLoad();

                        f.UnitDeliveryCharge = value;
                        NotifyPropertyChanged("UnitDeliveryCharge");
                        Compute();
                        SendticketCommand(eTicketCommand.AccumulateComputedFields);
                    }
                    finally
                    {
                        EndLoad();
                    }
                }
            }
        }


        /// <summary>
        /// The manual flag is set first; the UnitDeposit setter then validates, stores and
        /// recomputes. If the deposit is unchanged, only the flag changes.
        /// </summary>
        public void ForceUnitDeposit(decimal unitDeposit)
        {
            IsManualDeposit = true;
            UnitDeposit = unitDeposit;
        }


        public void ForceAutoDeposit()
        {
            try
            {
                BeginLoad();
                // The deposit value stays as it is; only the flag is cleared before the ticket
                // Recompute.
                IsManualDeposit = false;
                Compute();
                SendticketCommand(eTicketCommand.Recompute);
            }
            finally
            {
                EndLoad();
            }
        }

        public decimal UnitCRV
        {
            get { return f.UnitCRV; }
            set
            {
                if (value != f.UnitCRV)
                {
                    // Negative values are rejected, with the item name and key in the message,
                    // before BeginLoad, so nothing changes on failure.
                    if (value < 0M)
                        throw new ApplicationException(ItemRecName + " [#" + ItemRecKey + "] The CRV cannot be negative");
                    try
                    {
                        BeginLoad();

                        f.UnitCRV = value;
                        NotifyPropertyChanged("UnitCRV");
                        Compute();
                        SendticketCommand(eTicketCommand.Recompute);
                    }
                    finally
                    {
                        EndLoad();
                    }
                }
            }
        }

        public decimal UnitDeposit
        {
            get { return f.UnitDeposit; }
            set
            {
                if (value != f.UnitDeposit)
                {
                    if (value < 0M)
                        throw new ApplicationException(ItemRecName + " [#" + ItemRecKey + "] The deposit cannot be negative");
                    try
                    {
                        BeginLoad();


                        f.UnitDeposit = value;
                        NotifyPropertyChanged("UnitDeposit");
                        Compute();
                        SendticketCommand(eTicketCommand.Recompute);
                    }
                    finally
                    {
                        EndLoad();
                    }
                }
            }
        }

        /// <summary>
        /// This comes from the order line download, where in the legacy version we had detailed knowledge of the intervening levels of deposit and how to recombine them into the proper zero-based unit deposit value.
        /// </summary>
        /// <param name="proratedUnitDeposit">This stands in for the posted deposit value, which only occurs in the dispatch manifest, as properties for both the deposit and the lesser constituent deposits that edit to match each other in the dispatch manifest are publicly visible.</param>
        public void SetProratedUnitDeposit(MoneyX proratedUnitDeposit)
        {

            // Rebuilds the full unit deposit by adding the three constituent deposits back onto
            // the prorated value. Example: 1.00 prorated + 0.10 carrier + 0.05 bag + 0 state
            // pickup stores 1.15, through the UnitDeposit setter's check and recompute.
            this.UnitDeposit = (decimal)proratedUnitDeposit + this.CarrierDeposit + this.BagCredit + this.StatePickupCredit;
        }

        /// <summary>
        /// In route book there is no editable field for the below-the-drivers-radar constituent deposit lines `CarrierDeposit`,
        /// so any of those deposits set by the PricingCalculator which had never been picked up return back to zero
        /// on the next recalculation triggered by simply opening the route book.
        /// 
        /// This method, combined with the above method, reraises the carrier deposit on the order beneath the drivers-radar
        /// and thus causes the order-to-inventory-move service to orchestrate a pick-up move to match.
        /// </summary>
        public decimal CarrierDeposit
        {
            get { return f.CarrierDeposit; }
            set
            {
                if (value != f.CarrierDeposit)
                {
                    if (value < 0M)
                        throw new ApplicationException(ItemRecName + " [#" + ItemRecKey + "] The CarrierDeposit cannot be negative");

                    // The three constituent deposits only validate and notify; they neither run
                    // Compute nor message the ticket, and Compute's deposit sums read only
                    // UnitDeposit.
                    f.CarrierDeposit = value;
                    NotifyPropertyChanged("CarrierDeposit");
                }
            }
        }

        public decimal BagCredit
        {
            get { return f.BagCredit; }
            set
            {
                if (value != f.BagCredit)
                {
                    if (value < 0M)
                        throw new ApplicationException(ItemRecName + " [#" + ItemRecKey + "] The BagCredit cannot be negative");

                    f.BagCredit = value;
                    NotifyPropertyChanged("BagCredit");
                }
            }
        }

        public decimal StatePickupCredit
        {
            get { return f.StatePickupCredit; }
            set
            {
                if (value != f.StatePickupCredit)
                {
                    if (value < 0M)
                        throw new ApplicationException(ItemRecName + " [#" + ItemRecKey + "] The StatePickupCredit cannot be negative");

                    f.StatePickupCredit = value;
                    NotifyPropertyChanged("StatePickupCredit");
                }
            }
        }

        public decimal UnitCost
        {
            get { return f.UnitCost; }
            set
            {
                // Negative costs are stored as 0, so -3 stores 0. UnitCostPlusExciseTax is
                // notified too, because it sums cost and both excise taxes.
                decimal newUnitCost = Math.Max(value, 0M);
                if (value != f.UnitCost)
                {
                    try
                    {
                        BeginLoad();

                        f.UnitCost = newUnitCost;
                        NotifyPropertyChanged("UnitCost");
                        NotifyPropertyChanged("UnitCostPlusExciseTax");
                        Compute();
                        SendticketCommand(eTicketCommand.AccumulateComputedFields);
                    }
                    finally
                    {
                        EndLoad();
                    }
                }
            }
        }

        public decimal UnitCostPlusExciseTax
        {
            // Example: cost 5.00, state excise 0.30 and city excise 0.10 give 5.40.
            get { return f.UnitCost + f.UnitExciseTax + f.CityExciseTax; }
        }


        public decimal UnitExciseTax
        {
            get { return f.UnitExciseTax; }
            set
            {
                if (value != f.UnitExciseTax)
                {
                    // The excise taxes feed only UnitCostPlusExciseTax, so no Compute runs; the
                    // ticket is asked to accumulate.
                    if (value < 0M)
                        throw new ApplicationException(ItemRecName + " [#" + ItemRecKey + "] The State UnitExciseTax cannot be negative");
                    f.UnitExciseTax = value;
                    NotifyPropertyChanged("UnitExciseTax");
                    NotifyPropertyChanged("UnitCostPlusExciseTax");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }
        public decimal CityExciseTax
        {
            get { return f.CityExciseTax; }
            set
            {
                if (value != f.CityExciseTax)
                {
                    if (value < 0M)
                        throw new ApplicationException(ItemRecName + " [#" + ItemRecKey + "] The CityExciseTax cannot be negative");
                    f.CityExciseTax = value;
                    NotifyPropertyChanged("CityExciseTax");
                    NotifyPropertyChanged("UnitCostPlusExciseTax");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }

        public int ItemWriteoffNid
        {
            get { return f.ItemWriteoffNid; }
            set
            {
                if (value != f.ItemWriteoffNid)
                {
                    try
                    {
                        BeginLoad();
                        f.ItemWriteoffNid = value;
                        // A reason that is not a delivery-adjustment reason turns
                        // BasePricesAndPromosOnQtyOrdered off; a delivery-adjustment reason leaves
                        // the flag as it was.
                        if (!_databaseCache.ItemWriteoffNidIsDeliveryAdjustmentReason(value))
                            BasePricesAndPromosOnQtyOrdered = false;
                        NotifyPropertyChanged("ItemWriteoffNid");
                        Compute();
                        SendticketCommand(eTicketCommand.Recompute);
                    }
                    finally
                    {
                        EndLoad();
                    }
                }
            }
        }

        public int? RebateSupNid
        {
            get { return f.RebateSupNid; }
            set
            {
                // 0 and null count as equal and 0 is stored as null, so setting 0 on a line with
                // no rebate supplier does nothing. Example: current 7, set 0, stores null.
                if ((value ?? 0) != (f.RebateSupNid ?? 0))
                {
                    f.RebateSupNid = value != 0 ? value : null;
                    NotifyPropertyChanged("RebateSupNid");
                }
            }
        }

        public int CrvContainerTypeNid
        {
            get { return f.CrvContainerTypeNid; }
            set
            {
                if (value != f.CrvContainerTypeNid)
                {
                    try
                    {
                        BeginLoad();
                        f.CrvContainerTypeNid = value;
                        NotifyPropertyChanged("CrvContainerTypeNid");
                        Compute();
                        SendticketCommand(eTicketCommand.Recompute);
                    }
                    finally
                    {
                        EndLoad();
                    }
                }
            }
        }

        /// <summary>
        /// 'EA' (Each) and 'CASE' (Case) are powerful enough to determine units displayed
        /// in all but free text reports (and we could store them there + send them down
        /// through the wsdl but since most pricing decisions are per-case we don't want to)
        /// </summary>
        public int PriceBasisNid
        {
            get { return f.PriceBasisNid; }
            set
            {
                if (value != f.PriceBasisNid)
                {
                    try
                    {
                        BeginLoad();
                        f.PriceBasisNid = value;
                        NotifyPropertyChanged("PriceBasisNid");
                        Compute();
                        SendticketCommand(eTicketCommand.Recompute);
                    }
                    finally
                    {
                        EndLoad();
                    }
                }
            }
        }
        public decimal ItemWeight
        {
            get { return f.ItemWeight; }
            // Only OnNewItemNid sets this, from the item info; it raises
            // NotifyDisplayPropertyChanged rather than NotifyPropertyChanged.
            private set
            {
                if (value != f.ItemWeight)
                {
                    try
                    {
                        BeginLoad();
                        f.ItemWeight = value;
                        NotifyDisplayPropertyChanged("ItemWeight");
                        Compute();
                        SendticketCommand(eTicketCommand.Recompute);
                    }
                    finally
                    {
                        EndLoad();
                    }
                }
            }
        }

        /// <summary>
        /// If a user doesn't like the default item weight/measure, we'll take their value 
        /// instead, but call it item weight. Sample on an order: Budweiser in a plastic keg.
        /// </summary>
        public decimal WeightOrMeasure
        {
            get { return f.WeightOrMeasure; }
            set
            {
                if (value != f.WeightOrMeasure)
                {
                    try
                    {
                        BeginLoad();
                        f.WeightOrMeasure = value;
                        NotifyPropertyChanged("WeightOrMeasure");
                        Compute();
                        SendticketCommand(eTicketCommand.Recompute);
                    }
                    finally
                    {
                        EndLoad();
                    }
                }
            }
        }

        /// <summary>
        /// Applies a return's price and discount unless the user already set them manually, or
        /// forcePrice overrides that; the price becomes manual. For the discount the order's
        /// calculator cache looks for a promo matching item, price and discount: a match sets
        /// default-plan promo data or the given plan's id and amount; with no match the default
        /// plan gets a non-manual discount without promo or rebate, and other plans get nothing.
        /// Parent must be set.
        /// </summary>
        public void SetPriceAndDiscountForProductReturn(ePromoPlan promoPlan, decimal unitPrice, decimal unitDisc, bool forcePrice)
        {
            if (!IsManualPrice || forcePrice)
            {
                if (unitPrice != UnitPrice)
                    SetUnitPrice(unitPrice, 0m, false, true);
            }
            if (!IsManualDiscount || forcePrice)
            {
                int promo1Nid;
                decimal RebateAmount;
                int decimals = Parent.OrderCalculatorCache.NumberOfDecimalsInLineItemPrices;
                if (Parent.OrderCalculatorCache.FindPromoInfoForProductReturn(promoPlan, ItemNid, unitPrice, unitDisc, decimals, out promo1Nid, out RebateAmount))
                {
                    if (promoPlan == ePromoPlan.Default)
                        SetPromoData(promo1Nid, QtyShipped, unitDisc, RebateAmount, false);
                    else
                        SetPromoPlanData(promoPlan, unitDisc, promo1Nid);
                }
                else
                {
                    if (promoPlan == ePromoPlan.Default)
                        SetPromoData(0, QtyShipped, unitDisc, 0M, false);
                }

            }
        }

        public bool IsReturnOrAdjustment()
        {
            if (IsDiscountOnlyLine)
                return false;
            if (AutoFreeGoodsLine)
                return false;

            bool isNegativeQty = QtyShipped < 0;
            // On a downloaded line any change from the original shipped quantity counts, up or
            // down. If OriginalQtyShipped is null, comparing it with a value gives true, so such a
            // downloaded line counts as well.
            bool isDecreasingQty = WasDownloaded && QtyShipped != OriginalQtyShipped;

            if (! isNegativeQty && ! isDecreasingQty)
                return false;

            return true;
        }

        /// <summary>
        /// Clears the manual price, deposit and discount flags straight in f, without notification;
        /// the manual rebate flag is kept.
        /// </summary>
        public void PackChanging()
        {
            f.IsManualPrice = false;
            f.IsManualDeposit = false;
            f.IsManualDiscount = false;
        }

        public void SetDeliveryAdjustmentReason(int itemWriteoffNid)
        {
            // The flag is set first; the ItemWriteoffNid setter then clears it again if the reason
            // is not a delivery-adjustment reason, so only such reasons can leave it true. If the
            // reason equals the current one, the setter does nothing.
            BasePricesAndPromosOnQtyOrdered =  _databaseCache.AdjustmentReasonBasesPricesAndPromosOnQtyOrdered(itemWriteoffNid);
            ItemWriteoffNid = itemWriteoffNid;
        }

        public void SetExtendedReturnReasonFields(int itemWriteoffNid, decimal unitPrice, decimal unitDisc, List<FreebieNeedingNewOrderLine> additionalDiscountLines)
        {
            // Sets the reason, turns off qty-ordered basing and forces the given price and
            // discount, then marks both manual so a later non-forced
            // SetPriceAndDiscountForProductReturn leaves them alone.
            ItemWriteoffNid = itemWriteoffNid;
            BasePricesAndPromosOnQtyOrdered = false;
            SetPriceAndDiscountForProductReturn(ePromoPlan.Default, unitPrice, unitDisc, true);
            f.IsManualPrice = true;
            f.IsManualDiscount = true;
            // A line with no deposit whose item is not its own alt-pack family head borrows the
            // deposit of one family-head unit and divides it by the item's AltPackCasecount.
            // Example: 2.40 for the family unit and a case count of 24 store 0.10 as a manual
            // deposit.
            if (UnitDeposit == 0 && ItemNid != AltPackFamilyNid)
            {
                // A copy keeps this line's values while it is repointed at the family item with
                // quantity 1. It is attached to Parent only around the ComputeDepositsAndCRV call
                // and then detached; nothing here adds it to the order's lines.
                var altPackOrderLine = new OrderLine(this);
                altPackOrderLine.QtyOrdered = 1;
                altPackOrderLine.QtyShipped = 1;
                altPackOrderLine.ItemNid = AltPackFamilyNid; //use alt pack to get the deposit
                altPackOrderLine.Parent = Parent;
                Parent.OrderCalculatorCache.ComputeDepositsAndCRV(altPackOrderLine); // Just use 1 ea. to get the Unit Values
                altPackOrderLine.Parent = null;
                UnitDeposit = altPackOrderLine.UnitDeposit / _databaseCache.GetItemInfo(ItemNid).AltPackCasecount;
                f.IsManualDeposit = true;
            }
            Parent.AddDiscountOnlyLines(additionalDiscountLines, this);
        }

        public void SetExtendedReturnReasonFields(int itemWriteoffNid, decimal unitPrice, decimal unitDisc, List<FreebieNeedingNewOrderLine> autoLines, decimal rebateAmount, int promoNid)
        {
            int promoNidFound;
            decimal rebateAmountFound;
            var decimals = Parent.OrderCalculatorCache.NumberOfDecimalsInLineItemPrices;
            // When both the caller's promo and rebate match what the calculator cache finds, they
            // are applied as automatic promo data; on a mismatch the discount and rebate are
            // applied as manual with no promo; with no match nothing is set here. The
            // four-argument overload then runs its own forced price and discount step.
            if (Parent.OrderCalculatorCache.FindPromoInfoForProductReturn(ePromoPlan.Default, ItemNid, unitPrice, unitDisc, decimals, out promoNidFound, out rebateAmountFound))
            {
                if (rebateAmount == rebateAmountFound && promoNidFound == promoNid)
                    SetPromoData(promoNid, QtyShipped, unitDisc, rebateAmountFound, false);
                else
                    SetPromoData(0, QtyShipped, unitDisc, rebateAmount, true);
            }
            SetExtendedReturnReasonFields(itemWriteoffNid, unitPrice, unitDisc, autoLines);
        }

        public void SetPriceAndDiscountAndRebateAmountForProductReturn(decimal unitPrice, decimal unitDisc, decimal rebateAmount, int promoNid, bool forcePrice)
        {
            // Unlike the overloads above, the price is always set manual, and the promo check
            // falls back to a manual discount with the caller's rebate both on a mismatch and when
            // nothing is found. The manual flags are then written directly.
            SetUnitPrice(unitPrice, 0m, false, true);
            int promoNidFound;
            decimal rebateAmountFound;
            var decimals = Parent.OrderCalculatorCache.NumberOfDecimalsInLineItemPrices;
            if (Parent.OrderCalculatorCache.FindPromoInfoForProductReturn(ePromoPlan.Default, ItemNid, unitPrice, unitDisc, decimals, out promoNidFound, out rebateAmountFound))
            {
                if (rebateAmount == rebateAmountFound && promoNidFound == promoNid)
                    SetPromoData(promoNid, QtyShipped, unitDisc, rebateAmountFound, false);
                else
                    SetPromoData(0, QtyShipped, unitDisc, rebateAmount, true);
            }
            else
            {
                SetPromoData(0, QtyShipped, unitDisc, rebateAmount, true);
            }
            f.IsManualPrice = true;
            f.IsManualDiscount = true;
        }

        /// <summary>
        /// Zeros promo id, discount, rebate and discounted quantity as automatic data. While
        /// IsManualRebate is set the rebate is kept, because SetPromoDataCore skips it then, and
        /// this call does not clear that flag.
        /// </summary>
        public void ClearPromoData()
        {
            SetPromoDataCore(0, 0, 0M, 0M, false, true);
        }

        public void ForceManualRebate(bool isManualRebate)
        {
            f.IsManualRebate = isManualRebate;
        }

        public void SetPromoData(int promo1Nid, int qtyDiscounted, decimal unitDisc, decimal rebateAmount, bool isManualDiscount)
        {
            SetPromoDataCore(promo1Nid, qtyDiscounted, unitDisc, rebateAmount, isManualDiscount, true);
        }

        /// <summary>
        /// The overload without fixupQtyDiscounted always fixes up; pass false to keep the given
        /// discounted quantity exactly.
        /// </summary>
        public void SetPromoData(int promo1Nid, int qtyDiscounted, decimal unitDisc, decimal rebateAmount, bool isManualDiscount, bool fixupQtyDiscounted)
        {
            SetPromoDataCore(promo1Nid, qtyDiscounted, unitDisc, rebateAmount, isManualDiscount, fixupQtyDiscounted);
        }

        /// <summary>
        /// Validates and stores promo id, unit discount, rebate, discounted quantity and manual
        /// flag, then recomputes and asks the ticket to accumulate only if one of them changed.
        /// </summary>
        private void SetPromoDataCore(int promo1Nid, int qtyDiscounted, decimal unitDisc, decimal rebateAmount, bool isManualDiscount, bool fixupQtyDiscounted)
        {

            // Let items ship-as-ordered discount the quantities without having to know in advance which they will be.
            if (fixupQtyDiscounted)
            {
                // A nonzero discount that is manual or promo-less applies to the whole shipped
                // quantity, whatever count was passed. Example: SetPromoData(0, 3, 1.00, 0, true)
                // with 5 shipped stores QtyDiscounted 5.
                if (unitDisc != 0M)
                {
                    if (isManualDiscount || promo1Nid == 0)
                    {
                        qtyDiscounted = f.QtyShipped;
                    }
                }

                //This should be the case where we clear. Clearing can come from iPad and simply clears out discounts because something's preferred...
                if (unitDisc == 0M && rebateAmount == 0M && promo1Nid == 0)
                    qtyDiscounted = 0;
            }

            // When all five values already match, nothing is validated or recomputed.
            if (promo1Nid == f.Promo1Nid && qtyDiscounted == f.QtyDiscounted && unitDisc == f.UnitDisc && rebateAmount == f.RebateAmount && isManualDiscount == f.IsManualDiscount)
                return;

            if (isManualDiscount)
            {
                // A manual discounted quantity must match the shipped sign. Example: shipped 5
                // allows 0 to 5, shipped -5 allows -5 to 0, and shipped 0 allows only 0.
                if (this.f.QtyShipped > 0)
                {
                    if (qtyDiscounted < 0 || qtyDiscounted > f.QtyShipped)
                        throw new ApplicationException("QtyDiscounted must be from 0 to the QtyShipped");
                }
                else
                {
                    if (qtyDiscounted > 0 || -qtyDiscounted > -f.QtyShipped)
                        throw new ApplicationException("QtyDiscounted must be from 0 to the QtyShipped, and must be negative if the QtyShipped is also negative");
                }

                // A discount above the price is allowed only as a discount-only pairing, that is a
                // zero price with a nonzero discount.
                if (unitDisc > f.UnitPrice && ! IsDiscountOnly(f.UnitPrice, unitDisc))
                    throw new ApplicationException("The UnitDisc cannot exceed the UnitPrice");
            }

            try
            {
                BeginLoad();
                bool doCompute = false;
                if (f.Promo1Nid != promo1Nid)
                {
                    doCompute = true;
                    f.Promo1Nid = promo1Nid;
                    NotifyPropertyChanged("Promo1Nid");
                }

                if (f.UnitDisc != unitDisc)
                {
                    doCompute = true;
                    // A discount-only line keeps the discount as given; otherwise it is capped to
                    // the price left after the on-invoice plan amounts.
                    if (IsDiscountOnly(UnitPrice, unitDisc))
                        f.UnitDisc = unitDisc;
                    else
                        f.UnitDisc = GetMaxUnitDisc(unitDisc);
                    ComputeValueForHasInventoryImpact();
                    NotifyPropertyChanged("UnitDisc");
                }

                // Adjust RebateAmount unless user in iPad edited it.
                if (f.RebateAmount != rebateAmount && ! f.IsManualRebate)
                {
                    doCompute = true;
                    f.RebateAmount = rebateAmount;
                    NotifyPropertyChanged("RebateAmount");                    
                }

                // At least- default to all of QtyShipped, since only order promos have
                // this, but surely some of them are not applicable to every case ordered.
                if (f.QtyDiscounted != qtyDiscounted)
                {
                    doCompute = true;
                    f.QtyDiscounted = qtyDiscounted;
                    NotifyPropertyChanged("QtyDiscounted");
                }

                // user can edit QtyDiscounted too
                if (f.IsManualDiscount != isManualDiscount)
                {
                    doCompute = true;
                    f.IsManualDiscount = isManualDiscount;
                    NotifyPropertyChanged("IsManualDiscount");
                }

                if (doCompute)
                {
                    Compute();
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
            finally
            {
                EndLoad();
            }
        }

        public void SetPromoPlanData(ePromoPlan PromoPlan, decimal unitDisc, int promo1Nid)
        {
            try
            {
                BeginLoad();
                bool doCompute = false;
                // Only the member pair for the given plan is updated; any other plan value,
                // Default included, changes nothing in this chain. The id is stored as given, so 0
                // stays 0 rather than null.
                if (PromoPlan == ePromoPlan.CMAOnInvoice && (f.CMAOnNid != promo1Nid || f.CMAOnAmt != unitDisc))
                {
                    doCompute = true;
                    f.CMAOnNid = promo1Nid;
                    f.CMAOnAmt = unitDisc;
                    NotifyPropertyChanged("CMAOnNid");
                    NotifyPropertyChanged("CMAOnAmt");
                }
                else if (PromoPlan == ePromoPlan.CTMOnInvoice && (f.CTMOnNid != promo1Nid || f.CTMOnAmt != unitDisc))
                {
                    doCompute = true;
                    f.CTMOnNid = promo1Nid;
                    f.CTMOnAmt = unitDisc;
                    NotifyPropertyChanged("CTMOnNid");
                    NotifyPropertyChanged("CTMOnAmt");
                }
                else if (PromoPlan == ePromoPlan.CCFOnInvoice && (f.CCFOnNid != promo1Nid || f.CCFOnAmt != unitDisc))
                {
                    doCompute = true;
                    f.CCFOnNid = promo1Nid;
                    f.CCFOnAmt = unitDisc;
                    NotifyPropertyChanged("CCFOnNid");
                    NotifyPropertyChanged("CCFOnAmt");
                }
                else if (PromoPlan == ePromoPlan.CMAOffInvoice && (f.CMAOffNid != promo1Nid || f.CMAOffAmt != unitDisc))
                {
                    doCompute = true;
                    f.CMAOffNid = promo1Nid;
                    f.CMAOffAmt = unitDisc;
                    NotifyPropertyChanged("CMAOffNid");
                    NotifyPropertyChanged("CMAOffAmt");
                }
                else if (PromoPlan == ePromoPlan.CTMOffInvoice && (f.CTMOffNid != promo1Nid || f.CTMOffAmt != unitDisc))
                {
                    doCompute = true;
                    f.CTMOffNid = promo1Nid;
                    f.CTMOffAmt = unitDisc;
                    NotifyPropertyChanged("CTMOffNid");
                    NotifyPropertyChanged("CTMOffAmt");
                }
                else if (PromoPlan == ePromoPlan.CCFOffInvoice && (f.CCFOffNid != promo1Nid || f.CCFOffAmt != unitDisc))
                {
                    doCompute = true;
                    f.CCFOffNid = promo1Nid;
                    f.CCFOffAmt = unitDisc;
                    NotifyPropertyChanged("CCFOffNid");
                    NotifyPropertyChanged("CCFOffAmt");
                }
                // After the update the price is raised if the on-invoice total now exceeds it.
                // Example: price 1.00 and a new CMAOnInvoice amount of 1.25 raise the price to
                // 1.25. On a discount-only line the raise is skipped, but UnitPrice is still
                // notified.
                if (f.UnitPrice < GetCokePromoTotal())
                {
                    SetUnitPriceToBeNoLowerThanCokePromoTotal();
                    ComputeValueForHasInventoryImpact();
                    NotifyPropertyChanged("UnitPrice");
                }
                if (doCompute)
                {
                    Compute();
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
            finally
            {
                EndLoad();
            }
        }

        /// <summary>
        /// Clears all six plan pairs and always recomputes and asks the ticket to accumulate, even
        /// when they were already null.
        /// </summary>
        public void ResetPromoPlanData()
        {
            BeginLoad();
            f.CMAOnNid = null;
            f.CMAOnAmt = null;
            NotifyPropertyChanged("CMAOnNid");
            NotifyPropertyChanged("CMAOnAmt");
            f.CCFOnNid = null;
            f.CCFOnAmt = null;
            NotifyPropertyChanged("CCFOnNid");
            NotifyPropertyChanged("CCFOnAmt");
            f.CTMOnNid = null;
            f.CTMOnAmt = null;
            NotifyPropertyChanged("CTMOnNid");
            NotifyPropertyChanged("CTMOnAmt");
            f.CMAOffNid = null;
            f.CMAOffAmt = null;
            NotifyPropertyChanged("CMAOffNid");
            NotifyPropertyChanged("CMAOffAmt");
            f.CCFOffNid = null;
            f.CCFOffAmt = null;
            NotifyPropertyChanged("CCFOffNid");
            NotifyPropertyChanged("CCFOffAmt");
            f.CTMOffNid = null;
            f.CTMOffAmt = null;
            NotifyPropertyChanged("CTMOffNid");
            NotifyPropertyChanged("CTMOffAmt");
            Compute();
            SendticketCommand(eTicketCommand.AccumulateComputedFields);
            EndLoad();
        }

        /// <summary>
        /// Only the three on-invoice amounts count, nulls as 0; off-invoice amounts never do.
        /// Example: CMA 0.50, CTM null and CCF 0.25 give 0.75.
        /// </summary>
        public decimal GetCokePromoTotal()
        {
            return (f.CMAOnAmt ?? 0M) + (f.CTMOnAmt ?? 0M) + (f.CCFOnAmt ?? 0M);
        }

        /// <summary>
        /// Keeps the stored price from falling below the on-invoice plan total by writing f
        /// directly, with no notification; both callers notify UnitPrice afterwards.
        /// </summary>
        private void SetUnitPriceToBeNoLowerThanCokePromoTotal()
        {
            if (IsDiscountOnlyLine)
                return;
            if (f.UnitPrice < GetCokePromoTotal())
                f.UnitPrice = GetCokePromoTotal();
        }

        /// <summary>
        /// Caps a positive discount at the price minus the on-invoice plan total; zero or negative
        /// proposals pass through unchanged. Example: price 10 and plan total 3 turn 8 into 7 and
        /// leave 5 as 5; with a plan total of 10 or more any positive proposal becomes 0.
        /// </summary>
        private decimal GetMaxUnitDisc(decimal proposedDiscount)
        {
            if (proposedDiscount <= 0)
                return proposedDiscount;

            decimal MaxAvailableManualDiscount = f.UnitPrice - GetCokePromoTotal();
            if (MaxAvailableManualDiscount <= 0)
                return 0;
            if (proposedDiscount > MaxAvailableManualDiscount)
                return MaxAvailableManualDiscount;

            return proposedDiscount;
        }


        /// <summary>
        /// Each item can earn 0,1 or 2 promos.
        /// Each promo has a price qualification and presumably none of those price qualifications are overlapping.
        /// Therefore it is always ok to force the Promo1Nid, mostly used for exporting promos that customer didn't earn.
        /// </summary>
        /// <param name="forcedPromo1Nid"></param>
        /// <param name="order"> </param>
        public void ForcePromo1Nid(int forcedPromo1Nid, Order order)
        {
            // Only a promo section offered for this item on the given order can be forced; its
            // discount and rebate for the current price are applied as manual. If no section
            // matches, it throws without changing anything.
            foreach (var discountPromoSection in order.GetItemPromoSections(ItemNid))
            {
                if (discountPromoSection.PromoSectionNid == forcedPromo1Nid)
                {
                    try
                    {
                        BeginLoad();
                        OrderDiscount discount = discountPromoSection.GetItemPromoForForcePromo1Nid(ItemNid, f.UnitPrice, order.OrderCalculatorCache.NumberOfDecimalsInLineItemPrices);
                        SetPromoData(forcedPromo1Nid, f.QtyShipped, discount.UnitDisc, discount.UnitRebate, true);
                        Compute();
                        SendticketCommand(eTicketCommand.Recompute);
                    }
                    finally
                    {
                        EndLoad();
                    }
                    return;
                }
            }
            throw new ApplicationException("SetOrderDiscount() could not find the promoSectionNid for this itemid");
        }

        /// <summary>
        /// A forced discount has no promo and a zero rebate (kept unchanged while the rebate is
        /// manual), covers the whole shipped quantity, and is capped like any manual discount
        /// unless the line is discount-only.
        /// </summary>
        public void ForceUnitDisc(decimal forcedUnitDisc)
        {
            try
            {
                BeginLoad();
                SetPromoData(0, f.QtyShipped, forcedUnitDisc, 0M, true);
                Compute();
                SendticketCommand(eTicketCommand.Recompute);
            }
            finally
            {
                EndLoad();
            }
        }

        public void ForceAutoPromo()
        {
            // Nothing to undo when the discount is already automatic. Otherwise both promo sets
            // are cleared, each recomputing on its own, and the ticket is asked for a full
            // Recompute.
            if (!f.IsManualDiscount)
                return;
            try
            {
                BeginLoad();
                ClearPromoData();
                ResetPromoPlanData();

                SendticketCommand(eTicketCommand.Recompute);
            }
            finally
            {
                EndLoad();
            }
        }

        public int Promo1Nid
        {
            get { return f.Promo1Nid; }
        }

        public decimal UnitSplitCaseCharge
        {
            get { return f.UnitSplitCaseCharge; }
            set
            {
                if (value != f.UnitSplitCaseCharge)
                {
                    if (value < 0M)
                        throw new ApplicationException(ItemRecName + " [#" + ItemRecKey + "] The split case charge cannot be negative");
                    try
                    {
                        BeginLoad();
                        f.UnitSplitCaseCharge = value;
                    }
                    finally
                    {
                        EndLoad();
                    }
                }
            }
        }

        public decimal UnitDisc
        {
            get { return f.UnitDisc; }
            set { ForceUnitDisc(value); }
        }

        /// <summary>
        /// Reads the on-invoice amounts through their properties, which give null when price equals
        /// discount, so a fully discounted line reports only UnitDisc. Example: price 5, UnitDisc 5
        /// and CMAOnAmt 1 give 5, not 6.
        /// </summary>
        public decimal UnitDiscPlusCokeOnInvoiceDiscounts
        {
            get { return UnitDisc + (CMAOnAmt ?? 0) + (CTMOnAmt ?? 0) + (CCFOnAmt ?? 0); }
        }


        public int QtyDiscounted
        {
            get { return f.QtyDiscounted; }
        }

        public decimal RebateAmount
        {
            get { return f.RebateAmount; }
        }

        /// <summary>
        /// Writes the rebate straight into f and sets the manual flag, so
        /// SetRebateAmountAndRebateSupNid and SetPromoDataCore stop changing it until
        /// ForceManualRebate(false) clears the flag.
        /// </summary>
        public void ForceRebatesManually(int? RebateSupNid, decimal RebateAmount)
        {

            this.RebateSupNid = RebateSupNid;
            this.f.RebateAmount = RebateAmount;
            ForceManualRebate(true);
        }

        public void SetRebateAmountAndRebateSupNid(int? RebateSupNid, decimal RebateAmount)
        {
            // The whole call is ignored while the rebate is manual.
            if (f.IsManualRebate)
            {
                return;
            }
            this.RebateSupNid = RebateSupNid;
            this.f.RebateAmount = RebateAmount;
            // Don't touch IsManualRebate field beyond ForceManualRebate(...) which sets the initial False value and
            // ClearPromoData() which correctly resets the value to False when wiping out the RebateSupNid and RebateAmount.

        }

        public bool IsBillAndHold
        {
            get { return f.IsBillAndHold; }
            set
            {
                if (!value.Equals(f.IsBillAndHold))
                {
                    f.IsBillAndHold = value;
                    NotifyPropertyChanged("IsBillAndHold");
                }
            }
        }

        public bool IsCloseDatedInMarket
        {
            get { return f.IsCloseDatedInMarket; }
            set
            {
                if (value == f.IsCloseDatedInMarket)
                    return;
                f.IsCloseDatedInMarket = value;
                NotifyPropertyChanged("IsCloseDatedInMarket");
            }
        }

        public bool IsManualDiscount
        {
            get { return f.IsManualDiscount; }
        }

        /// <summary>
        /// Plain flag with no notification or recompute.
        /// </summary>
        public bool IsManualDeposit
        {
            get { return f.IsManualDeposit; }
            set { f.IsManualDeposit = value; }
        }

        public bool IsManualRebate
        {
            get { return f.IsManualRebate; }
        }

        public bool PreservePricing
        {
            get { return f.PreservePricing; }
            set { f.PreservePricing = value; }
        }

        // Is used as part of a service ticket/order
        public bool IsUsedOnServiceTicket
        {
            get { return f.IsUsedOnServiceTicket; }
            set
            {
                if (f.IsUsedOnServiceTicket != value)
                {
                    f.IsUsedOnServiceTicket = value;
                    ComputeValueForHasInventoryImpact();
                    NotifyPropertyChanged("IsUsedOnServiceTicket");
                }
            }
        }

        public bool HasInventoryImpact { get; set; }

        /// <summary>
        /// Refreshed by the Parent setter, OnNewItemNid, price and discount changes and
        /// IsUsedOnServiceTicket. A detached line always gets false; otherwise discount-only and
        /// service-ticket lines are excluded and the database cache decides for the item.
        /// </summary>
        private void ComputeValueForHasInventoryImpact()
        {
            HasInventoryImpact = Parent != null && ComputeValueForHasInventoryImpact(
                    Parent.DatabaseCache, IsDiscountOnlyLine, IsUsedOnServiceTicket, ItemNid);
        }

        /// <summary>
        /// Usable without a line; the cache is asked only when the first two checks pass.
        /// </summary>
        public static bool ComputeValueForHasInventoryImpact(IDatabaseCache databaseCache, bool IsDiscountOnlyLine, bool IsUsedOnServiceTicket, int ItemNid)
        {
            return !IsDiscountOnlyLine && !IsUsedOnServiceTicket && databaseCache.HasInventoryImpact(ItemNid);
        }

        public bool IsDiscountOnlyLine
        {
            get { return IsDiscountOnly(UnitPrice, UnitDisc); }
        }

        public bool IsReturnLine
        {
            get
            {
                // Adds the voided quantity back in, so a line shipped 0 after voiding with
                // QtyShippedWhenVoided -3 gives -3 and still counts as a return line.
                return ItemNid != 0 && IsDiscountOnlyLine == false && QtyShipped + QtyShippedWhenVoided < 0;
            }
        }

        public bool CanBePicked
        {
            // Only lines with an item, a positive shipped quantity, a price or no discount, and no
            // billing code can be picked.
            get { return !IsDiscountOnlyLine && !IsBillingCode && ItemNid != 0 && QtyShipped > 0; }
        }

        public static bool IsDiscountOnly(decimal UnitPrice, decimal UnitDisc)
        {
            // A zero price with any nonzero discount, positive or negative; a priced line is never
            // discount-only.
            return UnitPrice == 0.0M && UnitDisc != 0.0M;
        }


        public bool WasAutoCut
        {
            get { return f.WasAutoCut; }
            set
            {
                if (value != f.WasAutoCut)
                {
                    f.WasAutoCut = value;
                    NotifyPropertyChanged("WasAutoCut");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }

        /// <summary>
        /// 1st bit is used by (drivers on) route books, so explicitly check for the 2nd bit.
        /// </summary>
        public bool BasePricesAndPromosOnQtyOrdered
        {
            get { return f.BasePricesAndPromosOnQtyOrdered; }
            set
            {
                if (value != f.BasePricesAndPromosOnQtyOrdered)
                {
                    f.BasePricesAndPromosOnQtyOrdered = value;
                    NotifyPropertyChanged("BasePricesAndPromosOnQtyOrdered");
                }
            }
        }

        /// <summary>
        /// Used by Sample discount. This one's claw-backable discounts use IsSample == true, whereas in contrast,
        /// the old I'm a Retailer scheme incorporated an unclawbackable discount designated by an itemWriteoffNid,
        /// which at that time was directly supported within the route book for those itemWriteoffNids whose
        /// HasSample field was set to true.
        /// </summary>
        public bool IsSample
        {
            get { return f.IsSample; }
            set
            {
                if (value != f.IsSample)
                {
                    f.IsSample = value;
                    NotifyPropertyChanged("IsSample");
                    SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }

        public int? CombinedFromTicket
        {
            get { return f.CombinedFromTicket; }
            set
            {
                if (value != f.CombinedFromTicket)
                {
                    f.CombinedFromTicket = value;
                    NotifyPropertyChanged("CombinedFromTicket");
                }
            }
        }

        public short? MergeSequenceTag
        {
            get { return f.MergeSequenceTag; }
            set
            {
                if (value != f.MergeSequenceTag)
                {
                    f.MergeSequenceTag = value;
                    NotifyPropertyChanged("MergeSequenceTag");
                }
            }
        }       

        #endregion
        public bool HasDrCr { get; set; }

        #region IDrCrOrderLine Members

        /// <summary>
        /// These pass-through properties implement IDrCrOrderLine; the setters write only on a
        /// change and raise no notification or recompute.
        /// </summary>
        public int Dr_Price
        {
            get { return f.Dr_Price; }
            set { if (f.Dr_Price != value) f.Dr_Price = value; }
        }

        public int Dr_Discount
        {
            get { return f.Dr_Discount; }
            set { if (f.Dr_Discount != value) f.Dr_Discount = value; }
        }

        public int Dr_Cost
        {
            get { return f.Dr_Cost; }
            set { if (f.Dr_Cost != value) f.Dr_Cost = value; }
        }

        public int Dr_ExciseTax
        {
            get { return f.Dr_ExciseTax; }
            set { if (f.Dr_ExciseTax != value) f.Dr_ExciseTax = value; }
        }

        public int Dr_CityExciseTax
        {
            get { return f.Dr_CityExciseTax; }
            set { if (f.Dr_CityExciseTax != value) f.Dr_CityExciseTax = value; }
        }

        public int Dr_CRV
        {
            get { return f.Dr_CRV; }
            set { if (f.Dr_CRV != value) f.Dr_CRV = value; }
        }

        public int Dr_SplitCaseCharge
        {
            get { return f.Dr_SplitCaseCharge; }
            set { if (f.Dr_SplitCaseCharge != value) f.Dr_SplitCaseCharge = value; }
        }

        public int Dr_DeliveryCharge
        {
            get { return f.Dr_DeliveryCharge; }
            set { if (f.Dr_DeliveryCharge != value) f.Dr_DeliveryCharge = value; }
        }

        public int Dr_FreightCharge
        {
            get { return f.Dr_FreightCharge; }
            set { if (f.Dr_FreightCharge != value) f.Dr_FreightCharge = value; }
        }

        public int Dr_Deposit
        {
            get { return f.Dr_Deposit; }
            set { if (f.Dr_Deposit != value) f.Dr_Deposit = value; }
        }

        public int Dr_CarrierDeposit
        {
            get { return f.Dr_CarrierDeposit; }
            set { if (f.Dr_CarrierDeposit != value) f.Dr_CarrierDeposit = value; }
        }

        public int Dr_BagCredit
        {
            get { return f.Dr_BagCredit; }
            set { if (f.Dr_BagCredit != value) f.Dr_BagCredit = value; }
        }

        public int Dr_StatePickupCredit
        {
            get { return f.Dr_StatePickupCredit; }
            set { if (f.Dr_StatePickupCredit != value) f.Dr_StatePickupCredit = value; }
        }

        public int Dr_RebateAmount
        {
            get { return f.Dr_RebateAmount; }
            set { if (f.Dr_RebateAmount != value) f.Dr_RebateAmount = value; }
        }

        public int Dr_CCFOffInvoice
        {
            get { return f.Dr_CCFOffInvoice; }
            set { if (f.Dr_CCFOffInvoice != value) f.Dr_CCFOffInvoice = value; }
        }

        public int Dr_CCFOnInvoice
        {
            get { return f.Dr_CCFOnInvoice; }
            set { if (f.Dr_CCFOnInvoice != value) f.Dr_CCFOnInvoice = value; }
        }

        public int Dr_CMAOffInvoice
        {
            get { return f.Dr_CMAOffInvoice; }
            set { if (f.Dr_CMAOffInvoice != value) f.Dr_CMAOffInvoice = value; }
        }

        public int Dr_CMAOnInvoice
        {
            get { return f.Dr_CMAOnInvoice; }
            set { if (f.Dr_CMAOnInvoice != value) f.Dr_CMAOnInvoice = value; }
        }

        public int Dr_CTMOffInvoice
        {
            get { return f.Dr_CTMOffInvoice; }
            set { if (f.Dr_CTMOffInvoice != value) f.Dr_CTMOffInvoice = value; }
        }

        public int Dr_CTMOnInvoice
        {
            get { return f.Dr_CTMOnInvoice; }
            set { if (f.Dr_CTMOnInvoice != value) f.Dr_CTMOnInvoice = value; }
        }

        public int Cr_Price
        {
            get { return f.Cr_Price; }
            set { if (f.Cr_Price != value) f.Cr_Price = value; }
        }

        public int Cr_Discount
        {
            get { return f.Cr_Discount; }
            set { if (f.Cr_Discount != value) f.Cr_Discount = value; }
        }

        public int Cr_Cost
        {
            get { return f.Cr_Cost; }
            set { if (f.Cr_Cost != value) f.Cr_Cost = value; }
        }

        public int Cr_ExciseTax
        {
            get { return f.Cr_ExciseTax; }
            set { if (f.Cr_ExciseTax != value) f.Cr_ExciseTax = value; }
        }

        public int Cr_CityExciseTax
        {
            get { return f.Cr_CityExciseTax; }
            set { if (f.Cr_CityExciseTax != value) f.Cr_CityExciseTax = value; }
        }

        public int Cr_CRV
        {
            get { return f.Cr_CRV; }
            set { if (f.Cr_CRV != value) f.Cr_CRV = value; }
        }

        public int Cr_SplitCaseCharge
        {
            get { return f.Cr_SplitCaseCharge; }
            set { if (f.Cr_SplitCaseCharge != value) f.Cr_SplitCaseCharge = value; }
        }

        public int Cr_DeliveryCharge
        {
            get { return f.Cr_DeliveryCharge; }
            set { if (f.Cr_DeliveryCharge != value) f.Cr_DeliveryCharge = value; }
        }

        public int Cr_FreightCharge
        {
            get { return f.Cr_FreightCharge; }
            set { if (f.Cr_FreightCharge != value) f.Cr_FreightCharge = value; }
        }

        public int Cr_Deposit
        {
            get { return f.Cr_Deposit; }
            set { if (f.Cr_Deposit != value) f.Cr_Deposit = value; }
        }

        public int Cr_CarrierDeposit
        {
            get { return f.Cr_CarrierDeposit; }
            set { if (f.Cr_CarrierDeposit != value) f.Cr_CarrierDeposit = value; }
        }

        public int Cr_BagCredit
        {
            get { return f.Cr_BagCredit; }
            set { if (f.Cr_BagCredit != value) f.Cr_BagCredit = value; }
        }

        public int Cr_StatePickupCredit
        {
            get { return f.Cr_StatePickupCredit; }
            set { if (f.Cr_StatePickupCredit != value) f.Cr_StatePickupCredit = value; }
        }

        public int Cr_RebateAmount
        {
            get { return f.Cr_RebateAmount; }
            set { if (f.Cr_RebateAmount != value) f.Cr_RebateAmount = value; }
        }

        public int Cr_CCFOffInvoice
        {
            get { return f.Cr_CCFOffInvoice; }
            set { if (f.Cr_CCFOffInvoice != value) f.Cr_CCFOffInvoice = value; }
        }

        public int Cr_CCFOnInvoice
        {
            get { return f.Cr_CCFOnInvoice; }
            set { if (f.Cr_CCFOnInvoice != value) f.Cr_CCFOnInvoice = value; }
        }

        public int Cr_CMAOffInvoice
        {
            get { return f.Cr_CMAOffInvoice; }
            set { if (f.Cr_CMAOffInvoice != value) f.Cr_CMAOffInvoice = value; }
        }

        public int Cr_CMAOnInvoice
        {
            get { return f.Cr_CMAOnInvoice; }
            set { if (f.Cr_CMAOnInvoice != value) f.Cr_CMAOnInvoice = value; }
        }

        public int Cr_CTMOffInvoice
        {
            get { return f.Cr_CTMOffInvoice; }
            set { if (f.Cr_CTMOffInvoice != value) f.Cr_CTMOffInvoice = value; }
        }

        public int Cr_CTMOnInvoice
        {
            get { return f.Cr_CTMOnInvoice; }
            set { if (f.Cr_CTMOnInvoice != value) f.Cr_CTMOnInvoice = value; }
        }
        #endregion

        #region Promo Hist
        public ShortDate? DateCode
        {
            get { return f.DateCode; }
            // HasValue is compared first so a null and a value are unequal without reading Value.
            set
            {
                if ((f.DateCode.HasValue != value.HasValue) || (f.DateCode.HasValue && f.DateCode.Value != value.Value))
                {
                    f.DateCode = value;
                    NotifyPropertyChanged("DateCode");
                }
            }
        }

        /// <summary>
        /// Use this one to be able to zero these CMA items out without clearing other values.
        /// </summary>
        public int? CMAOnNid
        {
            // Only the getters hide the value; the stored f members remain, and Compute and the
            // on-invoice total read f directly, so hidden amounts still count in the prices.
            get
            {
                // If it's whacked out before the promo engine starts up, suppress its representation in the route book to the drivers.
                if (f.UnitPrice == f.UnitDisc)
                    return null;
                return f.CMAOnNid;
            }
            set
            {
                // Setting through these properties only stores and notifies; SetPromoPlanData also
                // recomputes and keeps the price floor.
                if (f.CMAOnNid != value)
                {
                    f.CMAOnNid = value;
                    NotifyPropertyChanged("CMAOnNid");
                }
            }
        }
        /// <summary>
        /// Use this one to be able to zero these CMA items out without clearing other values.
        /// </summary>
        public int? CTMOnNid
        {
            get
            {
                // If it's whacked out before the promo engine starts up, suppress its representation in the route book to the drivers.
                if (f.UnitPrice == f.UnitDisc)
                    return null;                        
                return f.CTMOnNid;
            }
            set
            {
                if (f.CTMOnNid != value)
                {
                    f.CTMOnNid = value;
                    NotifyPropertyChanged("CTMOnNid");
                }
            }
        }
        /// <summary>
        /// Use this one to be able to zero these CMA items out without clearing other values.
        /// </summary>
        public int? CCFOnNid
        {
            get
            {
                // If it's whacked out before the promo engine starts up, suppress its representation in the route book to the drivers.
                if (f.UnitPrice == f.UnitDisc)
                    return null;
                
                return f.CCFOnNid;
            }
            set
            {
                if (f.CCFOnNid != value)
                {
                    f.CCFOnNid = value;
                    NotifyPropertyChanged("CCFOnNid");
                }
            }
        }
        /// <summary>
        /// Use this one to be able to zero these CMA items out without clearing other values.
        /// </summary>
        public decimal? CMAOnAmt
        {
            get
            {
                if (f.UnitPrice == f.UnitDisc)
                    return null;
                return f.CMAOnAmt;
            }
            set
            {
                if (f.CMAOnAmt != value)
                {
                    f.CMAOnAmt = value;
                    NotifyPropertyChanged("CMAOnAmt");
                }
            }
        }
        /// <summary>
        /// Use this one to be able to zero these CMA items out without clearing other values.
        /// </summary>
        public decimal? CTMOnAmt
        {
            get
            {
                if (f.UnitPrice == f.UnitDisc)
                    return null;
                return f.CTMOnAmt;
            }
            set
            {
                if (f.CTMOnAmt != value)
                {
                    f.CTMOnAmt = value;
                    NotifyPropertyChanged("CTMOnAmt");
                }
            }
        }
        /// <summary>
        /// Use this one to be able to zero these CMA items out without clearing other values.
        /// </summary>
        public decimal? CCFOnAmt
        {
            get
            {
                if (f.UnitPrice == f.UnitDisc)
                    return null;
                return f.CCFOnAmt;
            }
            set
            {
                if (f.CCFOnAmt != value)
                {
                    f.CCFOnAmt = value;
                    NotifyPropertyChanged("CCFOnAmt");
                }
            }
        }

        public int? CMAOffNid
        {
            // Off-invoice values are never hidden, whatever the price and discount.
            get { return f.CMAOffNid; }
            set
            {
                if (f.CMAOffNid != value)
                {
                    f.CMAOffNid = value;
                    NotifyPropertyChanged("CMAOffNid");
                }
            }
        }

        public int? CTMOffNid
        {
            get { return f.CTMOffNid; }
            set
            {
                if (f.CTMOffNid != value)
                {
                    f.CTMOffNid = value;
                    NotifyPropertyChanged("CTMOffNid");
                }
            }
        }

        public int? CCFOffNid
        {
            get { return f.CCFOffNid; }
            set
            {
                if (f.CCFOffNid != value)
                {
                    f.CCFOffNid = value;
                    NotifyPropertyChanged("CCFOffNid");
                }
            }
        }

        public decimal? CMAOffAmt
        {
            get { return f.CMAOffAmt; }
            set
            {
                if (f.CMAOffAmt != value)
                {
                    f.CMAOffAmt = value;
                    NotifyPropertyChanged("CMAOffAmt");
                }
            }
        }

        public decimal? CTMOffAmt
        {
            get { return f.CTMOffAmt; }
            set
            {
                if (f.CTMOffAmt != value)
                {
                    f.CTMOffAmt = value;
                    NotifyPropertyChanged("CTMOffAmt");
                }
            }
        }

        public decimal? CCFOffAmt
        {
            get { return f.CCFOffAmt; }
            set
            {
                if (f.CCFOffAmt != value)
                {
                    f.CCFOffAmt = value;
                    NotifyPropertyChanged("CCFOffAmt");
                }
            }
        }

        #endregion
    }
}
