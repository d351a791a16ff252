/*
 * Holds one order's header state and its lines, and keeps line changes tied to the order's
 * recalculation. The constructor binds the order to a calculator cache, sets its number and
 * new-order flag, and pushes an allocation number into that cache. The static clone helpers copy
 * the header, deep-copy the lines, and finish with EndConstructor. The line-list methods add,
 * insert, move and remove lines, keeping discount-only lines attached to their parent lines and
 * suppressing binding events while the list is rearranged. Each added line's TicketCommand event
 * is routed to one handler, which runs Recompute or AccumulateComputedFields once the order is
 * fully constructed and no guard flag blocks it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.ComponentModel; 

namespace sollevik.PricingLogic 
{
    public partial class Order : INotifyPropertyChanged, IDrCrOrder
    {   

        #region Construction

        /// tracks whether we've completed constructing the Order object or not. 
        // By default all calculations will execute unless recompute calculations are turned off.
        // With recomputation slightly off, then anytime some calculation is rerun (based on the Order object
        // state changed) we may end up indirectly calling the recompute function. In those cases (which would 
        // be typically occur only when the incoming XML document was Complete) there is no reason to 
        // recompute when the object state has been defined.
        private eStateOfConstruction stateOfConstruction = eStateOfConstruction.Constructing;

        internal eStateOfConstruction StateOfConstruction { get { return this.stateOfConstruction; } }
        /// <summary>
        /// True only once the state has reached Constructed; until then OrderLine_ticketCommand
        /// ignores every command a line raises.
        /// </summary>
        public bool IsConstructed()
        {
            return this.stateOfConstruction == eStateOfConstruction.Constructed;
        }
        /// <summary>
        /// Moving back to Constructing makes OrderLine_ticketCommand drop line commands again until
        /// the state becomes Constructed.
        /// </summary>
        public void SetStateOfConstructionToConstructing()
        {
            if (this.stateOfConstruction != eStateOfConstruction.Constructing)
                this.stateOfConstruction = eStateOfConstruction.Constructing;
        }

        private bool isFromBlobbing = false;
        public bool IsFromBlobbing
        {
            get { return isFromBlobbing; }
            set { isFromBlobbing = value; }
        }

        /// <summary>
        /// Set once, in the constructor, from the calculator cache's DatabaseCache; the public
        /// property has no setter.
        /// </summary>
        protected IDatabaseCache _databaseCache { get; set; }
        public IDatabaseCache DatabaseCache
        {
            get { return _databaseCache; }
        }

        protected OrderCalculatorCache orderCalculatorCache;

        public OrderCalculatorCache OrderCalculatorCache
        {
            get { return orderCalculatorCache; }
        }
        
        /// <summary>
        /// The order starts in the Constructing state, so no line command triggers a recompute
        /// until construction is finished.
        /// </summary>
        public Order(OrderCalculatorCache orderCalculatorCache, int orderNumber, bool isNewOrder)
        {
            // A null cache is rejected before any field is touched, because the database cache and
            // the allocation number both come from it.
            if (orderCalculatorCache == null)
                throw new ArgumentNullException("orderCalculatorCache", "OrderCalculatorCache object cannot be null. ");
            _databaseCache = orderCalculatorCache.DatabaseCache;

            this.orderCalculatorCache = orderCalculatorCache;
            // Works because the field initializer for f runs before this constructor body.
            f.OrderNumber = orderNumber;
            this.isNewOrder = isNewOrder;
            this.OrderNumbersForPartitioner = new int[] { };
            this.DeliveryInfo = new DeliveryInfoForPartitioning[] { };
            // Must come after orderCalculatorCache and isNewOrder are assigned, since it reads
            // both.
            SetOrderNumberForAllocationsCalculator();
        }

        /// <summary>
        /// Bound list of lines; Move and Remove switch off RaiseListChangedEvents while they
        /// rearrange it, then issue one ResetBindings.
        /// </summary>
        protected SortableBindingList<OrderLine> orderLines = new SortableBindingList<OrderLine>();
        protected List<DeliveryAdjustment> handheldDeliveryAdjustments = new List<DeliveryAdjustment>();
        protected List<VerifiedPalletLine> verifiedPalletLines = new List<VerifiedPalletLine>();
        public SortableBindingList<OrderLine> OrderLines { get { return this.orderLines; } }
        public List<DeliveryAdjustment> HandheldDeliveryAdjustments { get { return handheldDeliveryAdjustments; } }
        public List<VerifiedPalletLine> VerifiedPalletLines { get { return verifiedPalletLines; } }

        private string partitionDescription = "";
        public string PartitionDescription { get { return partitionDescription; } internal set { partitionDescription = value; } }

        private DeliveryInfoForPartitioning[] deliveryInfo = new DeliveryInfoForPartitioning[] { };

        public bool ProductSetContainsAltPackFamilyNid(int ProductSetNid, int AltPackFamilyNid)
        {
            return orderCalculatorCache.ProductSetContainsAltPackFamilyNid(ProductSetNid, AltPackFamilyNid);
        }

        /// <summary>
        /// Passes the request to each line in list order; the order itself computes nothing here.
        /// </summary>
        public void UpdateQtyDeliveryDriverAdjustment()
        {
            foreach (var ordLine in this.OrderLines)
                ordLine.UpdateQtyDeliveryDriverAdjustment();
        }

        private bool isNewOrder = false; 
        /// <summary>
        /// Writes to the shared calculator cache only when the flag actually changes. For example,
        /// switching from false to true resets the cache's allocation number to 0.
        /// </summary>
        public bool IsNewOrder { get { return isNewOrder; } set { if (isNewOrder != value) { isNewOrder = value; SetOrderNumberForAllocationsCalculator(); } } }  

        /// <summary>
        /// Cast is lazy, so each enumeration reflects the lines currently in the list.
        /// </summary>
        public IEnumerable<IDrCrOrderLine> DrCrOrderLines { get { return OrderLines.Cast<IDrCrOrderLine>(); } }

        public bool IgnoreDeliveryTruckRestrictions { get; set; }

        private Order.SqlInfo _SQL;
        public Order.Fields f = new Order.Fields();

        /// <summary>
        /// New orders use 0 and existing orders use their own number. The cache object is shared,
        /// so constructing any Order, clones included, overwrites this value for every order using
        /// that cache.
        /// </summary>
        private void SetOrderNumberForAllocationsCalculator()
        {
            orderCalculatorCache.OrderNumberForAllocationsCalculator = IsNewOrder ? 0 : OrderNumber;
        }

        /// <summary>
        /// The clone keeps Constructing as its state because this method never calls
        /// EndConstructor. Callers add lines and then call EndConstructor themselves.
        /// </summary>
        public static Order CloneOrderWithNoLines(Order Order)
        {
            // The clone takes the source order's number and new-order flag, so its constructor
            // leaves the shared calculator cache at the same allocation number as the source.
            Order ClonedOrder = new Order(Order.orderCalculatorCache, Order.OrderNumber, Order.IsNewOrder);
            ClonedOrder.f = Order.f;

            // Copies the private key fields directly, so no property setter logic runs on the
            // clone.
            ClonedOrder.authenticatedByRecKey = Order.authenticatedByRecKey;
            ClonedOrder.autoCODPriorPaymentTermsRecKey = Order.autoCODPriorPaymentTermsRecKey;
            ClonedOrder.deliveredByRecKey = Order.deliveredByRecKey;
            ClonedOrder.deliveryChargeRecKey = Order.deliveryChargeRecKey;
            ClonedOrder.deliveryDocumentByRecKey = Order.deliveryDocumentByRecKey;
            ClonedOrder.dispatchedByRecKey = Order.dispatchedByRecKey;
            ClonedOrder.dropPointRecKey = Order.dropPointRecKey;
            ClonedOrder.drvEmpRecKey = Order.drvEmpRecKey;
            ClonedOrder.ediInvoiceByRecKey = Order.ediInvoiceByRecKey;
            ClonedOrder.ediPaymentByRecKey = Order.ediPaymentByRecKey;
            ClonedOrder.ediShipNoticeByRecKey = Order.ediShipNoticeByRecKey;
            ClonedOrder.enteredByRecKey = Order.enteredByRecKey;
            ClonedOrder.followupInvoiceByRecKey = Order.followupInvoiceByRecKey;
            ClonedOrder.fromDistributorRecKey = Order.fromDistributorRecKey;
            ClonedOrder._lazyInventoryBatchRecKey = Order._lazyInventoryBatchRecKey;
            ClonedOrder._lazyLedgerBatchRecKey = Order._lazyLedgerBatchRecKey;
            ClonedOrder.loadedByRecKey = Order.loadedByRecKey;
            ClonedOrder.orderTypeRecKey = Order.orderTypeRecKey;
            ClonedOrder.otlCommitByRecKey = Order.otlCommitByRecKey;
            ClonedOrder.palletizedByRecKey = Order.palletizedByRecKey;
            ClonedOrder.paymentTermsRecKey = Order.paymentTermsRecKey;
            ClonedOrder.pickListByRecKey = Order.pickListByRecKey;
            ClonedOrder.slsEmpRecKey = Order.slsEmpRecKey;
            ClonedOrder.stagedByRecKey = Order.stagedByRecKey;
            ClonedOrder.toCusRecKey = Order.toCusRecKey;
            ClonedOrder.toDistributorRecKey = Order.toDistributorRecKey;
            ClonedOrder.toEquipRecKey = Order.toEquipRecKey;
            ClonedOrder.trkRecKey = Order.trkRecKey;
            ClonedOrder.verifiedByRecKey = Order.verifiedByRecKey;
            ClonedOrder.voidedByRecKey = Order.voidedByRecKey;
            ClonedOrder.voidReasonRecKey = Order.voidReasonRecKey;
            ClonedOrder.whseRecKey = Order.whseRecKey;

            // Order type, the POA flag and both signature vector arrays are carried over along
            // with the keys.
            ClonedOrder.POAExpected = Order.POAExpected;
            ClonedOrder.signatureVectors = Order.signatureVectors;
            ClonedOrder.driverSignatureVectors = Order.driverSignatureVectors;
            ClonedOrder.OrderType = Order.OrderType;

            return ClonedOrder;
        }

        /// <summary>
        /// Each line is copied with the OrderLine copy constructor and appended after the previous
        /// one. Buy-X-get-Y lines are then put on one line, and EndConstructor(true) finishes the
        /// clone.
        /// </summary>
        public static Order CloneWithLinesAndRecompute(Order Order)
        {
            Order ClonedOrder = CloneOrderWithNoLines(Order);

            foreach (OrderLine d in Order.OrderLines)
                ClonedOrder.AddOrderLine(new OrderLine(d));

            ClonedOrder.PutBuyXGetYOnOneLine();
            ClonedOrder.EndConstructor(true);

            return ClonedOrder;
        }

        /// <summary>
        /// The default overload always merges buy-X-get-Y lines onto one line.
        /// </summary>
        public static Order CloneWithLinesNoRecompute(Order order) { return CloneWithLinesNoRecompute(order, true); }

        /// <summary>
        /// Same steps as CloneWithLinesAndRecompute, but EndConstructor gets false. When
        /// putBuyXGetYOnOneLine is false, the lines keep exactly the layout of the source.
        /// </summary>
        public static Order CloneWithLinesNoRecompute(Order order, bool putBuyXGetYOnOneLine)
        {

            Order ClonedOrder = CloneOrderWithNoLines(order);

            foreach (OrderLine d in order.OrderLines)
                ClonedOrder.AddOrderLine(new OrderLine(d));

            if (putBuyXGetYOnOneLine)
                ClonedOrder.PutBuyXGetYOnOneLine();
            ClonedOrder.EndConstructor(false);

            return ClonedOrder;
        }

        /// <summary>
        /// Clone a Order for user re-entry within the Sales Order Entry Form.
        /// The procedure starts with an understanding that ALL orders that we
        /// clone from the server (which we assume are the orders we will use for
        /// re-entry) have had APPLY BUY X GET Y ON TWO LINES OUR ALREADY. In other
        /// words, they have a single, available (non-bought-out), discount only (UnitPrice and QtyShipped)
        /// line for every group of Buy X GET Y discounts. In order for the user to view/manipulate these
        /// orders then, we: 
        /// 1. From the orders that are cloned from the server we first get rid of ALL discount-only lines 
        ///    (even if the user can't make changes to the order)
        /// 2. We put all the discounts and freebies on ONE line for the user to enter
        /// </summary>
        /// <param name="order">The Order to clone</param>
        /// <returns>A new, re-entrable Order</returns>
        public static Order CloneWithLinesMergingAutoLinesNoRecompute(Order order)
        {
            // With no discount-only lines there is nothing to merge, so a plain clone with
            // one-line buy-X-get-Y is enough.
            if (!order.OrderLines.Any(x => x.IsDiscountOnlyLine))
                return CloneWithLinesNoRecompute(order);

            // Reached only when discount-only lines exist, so the callee skips its own recompute
            // fallback and finishes with EndConstructor(false).
            return CloneWithLinesMergingAutoLines(order);
        }


        /// <summary>
        /// Changes the source as it works: the source is put on two lines first and restored to one
        /// line at the end. If anything throws in between, the source is left in its two-line
        /// layout.
        /// </summary>
        public static Order CloneWithLinesMergingAutoLines(Order Order)
        {
            // With no discount-only lines this falls back to a full clone that ends with
            // EndConstructor(true).
            if (!Order.OrderLines.Any(x => x.IsDiscountOnlyLine))
                return CloneWithLinesAndRecompute(Order);

            // Spreads the source onto two lines so that each discount lands on its own
            // discount-only line, which the loop below can fold back into its parent.
            Order.PutBuyXGetYOnTwoLines();

            Order ClonedOrder = CloneOrderWithNoLines(Order);

            // Holds a copy of the latest regular line that has not yet been added, so the
            // discount-only lines after it can be merged into it.
            OrderLine AccumBXGYOL = null;

            foreach (OrderLine d in Order.OrderLines)
            {
                // Freebie lines are copied as they are. A pending accumulator is not flushed here,
                // so it is added after this freebie line.
                if (d.QtyShipped != 0 && d.UnitPriceLessDisc == 0M)
                {
                    // If the order has a freebie line, we just clone it and put it in
                    ClonedOrder.AddOrderLine(new OrderLine(d));
                }
                else if (d.IsDiscountOnlyLine)
                {
                    // A discount-only line can be merged only when an accumulator exists and its
                    // QtyShipped equals the discount line's. Otherwise the pending line and this
                    // discount line are added separately, and the accumulator is cleared, so any
                    // later discount-only lines stay separate until the next regular line.
                    if (AccumBXGYOL == null || AccumBXGYOL.QtyShipped != d.QtyShipped)
                    {
                        // If there is no current accumulating line to put this freebie quantity on, or 
                        // there is one but the freebie quantities don't match, we simply clone the 
                        // existing line and make it our accumulator line. 
                        if (AccumBXGYOL != null)
                            ClonedOrder.AddOrderLine(AccumBXGYOL);

                        ClonedOrder.AddOrderLine(new OrderLine(d));
                        AccumBXGYOL = null;
                    }
                    else
                    {

                        // Otherwise, we take this discount and freebie quantity And add it to our accum line
                        int NewPromoId = AccumBXGYOL.Promo1Nid;
                        if (NewPromoId == 0)
                            NewPromoId = d.Promo1Nid;
                        int NewFreebieQuantity = AccumBXGYOL.QtyShipped;
                        decimal NewUnitDisc = AccumBXGYOL.UnitDisc + d.UnitDisc;
                        decimal NewRebateAmount = AccumBXGYOL.RebateAmount;
                        AccumBXGYOL.SetPromoData(NewPromoId, NewFreebieQuantity, NewUnitDisc, NewRebateAmount, true);
                    }
                }
                else
                {
                    // If there is a current accumulating line, put it in, so that (should
                    // we get another freebie line for this same line) it will be the current line
                    if (AccumBXGYOL != null)
                        ClonedOrder.AddOrderLine(AccumBXGYOL);

                    // Start a new accumulating line
                    AccumBXGYOL = new OrderLine(d);
                }
            }
            // Flushes the last pending line, which the loop only adds when it meets another
            // regular line.
            if (AccumBXGYOL != null)
                ClonedOrder.AddOrderLine(AccumBXGYOL);


            // The clone is finished without a recompute before the source is put back on one line.
            ClonedOrder.EndConstructor(false);
            Order.PutBuyXGetYOnOneLine();

            return ClonedOrder; 
        }

        /// <summary>
        /// Returns one more than the highest existing value, or 1 for an empty order. For example,
        /// lines with 1, 4 and 2 give 5; a lower removed value is not reused.
        /// </summary>
        public int GetUniqueifier()
        {
            if (!OrderLines.Any())
                return 1; 

            return OrderLines.Max(x => x.Uniqueifier) + 1;
        }    

    #endregion

        /// <summary>
        /// Key fields default to the empty string and are copied one by one by
        /// CloneOrderWithNoLines.
        /// </summary>
        private string enteredByRecKey = "";
        private string trkRecKey = "";
        private string whseRecKey = "";
        private string dropPointRecKey = "";
        private string drvEmpRecKey = "";
        private string slsEmpRecKey = "";
        private string toCusRecKey = "";
        private string toEquipRecKey = "";
        private string fromDistributorRecKey = "";
        private string toDistributorRecKey = "";
        private string autoCODPriorPaymentTermsRecKey = "";
        private string paymentTermsRecKey = "";
        private string authenticatedByRecKey = "";
        private string verifiedByRecKey = "";
        private string pickListByRecKey = "";
        private string dispatchedByRecKey = "";
        private string palletizedByRecKey = "";
        private string ediShipNoticeByRecKey = "";
        private string ediInvoiceByRecKey = "";
        private string ediPaymentByRecKey = "";
        private string otlCommitByRecKey = "";
        private string stagedByRecKey = "";
        private string deliveryDocumentByRecKey = "";
        private string loadedByRecKey = "";
        private string deliveredByRecKey = "";
        private string followupInvoiceByRecKey = "";
        private string voidedByRecKey = "";
        private string orderTypeRecKey = "";
        private string deliveryChargeRecKey = "";
        private string voidReasonRecKey = "";

        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        private UnusedFreebie[] _UnusedFreebies = new UnusedFreebie[] { };

        /// <summary>
        /// Set while OrderLine_ticketCommand runs a command, so commands raised during that
        /// recompute are ignored instead of starting another one.
        /// </summary>
        private bool processingticketCommand = false;
        private bool isAccumulateComputedFieldsRunning = false;
        /// <summary>
        /// While either flag is true, OrderLine_ticketCommand ignores line commands.
        /// </summary>
        internal bool IsPutBuyXGetYOnOneLineRunning = false;
        internal bool IsPutBuyXGetYOnTwoLinesRunning = false;


        private string _pushOffReason;
        private string _voidReason;

        /// <summary>
        /// CloneOrderWithNoLines carries over the vector arrays.
        /// </summary>
        private byte[] signatureBytes;
        private SignatureVector[] signatureVectors;
        private byte[] driverSignatureBytes;
        private SignatureVector[] driverSignatureVectors;

        private IList<OrderPartition> _partitions;
        private DateTime cachedAutoBumpsDate = DateTime.MinValue;

        /// <summary>
        /// The guards are checked in order: not yet constructed, already handling a command, or
        /// rearranging buy-X-get-Y lines all drop the command. Inside a BeginLoad, a Recompute
        /// request is only recorded in DoRecomputeAtEndLoad and other commands are dropped.
        /// </summary>
        private void OrderLine_ticketCommand(object sender, TicketLine.TicketCommandEventArgs e)
        {
            if (this.stateOfConstruction != eStateOfConstruction.Constructed)
                return;
            if (processingticketCommand)
                return;

            if (IsPutBuyXGetYOnOneLineRunning || IsPutBuyXGetYOnTwoLinesRunning)
                return;

            if (IsInsideBeginLoad)
            {
                if (e.TicketCommand == TicketLine.eTicketCommand.Recompute)
                    DoRecomputeAtEndLoad = true;

                return; 
            }

            // Set before the switch so that a line raising another command during Recompute or
            // AccumulateComputedFields is ignored.
            processingticketCommand = true;

            OrderLine ChangedLine = (OrderLine)sender;
            switch (e.TicketCommand)
            {
                case TicketLine.eTicketCommand.Recompute:
                    Recompute();
                    break;
                case TicketLine.eTicketCommand.AccumulateComputedFields:
                    AccumulateComputedFields();
                    break;
                default:
                    break;
            }

            processingticketCommand = false;
        }

        #region Errors

        /// <summary>
        /// Returns null when the edit is allowed, otherwise a message for the user. When
        /// NewUnitDisc is null the price branch reads NewUnitPrice.Value, so callers must pass at
        /// least one of the two new values.
        /// </summary>
        public static string GetNewPriceOrDiscountError(decimal CurrentUnitPrice, decimal CurrentCokePromoTotal, decimal CurrentUnitDisc, decimal? NewUnitPrice, decimal? NewUnitDisc)
        {

            // Checked before anything else, so no edit of a line that is already discount-only
            // gets past this point.
            if (OrderLine.IsDiscountOnly(CurrentUnitPrice, CurrentUnitDisc))
                return "You may not modify a discount-only line";

            // A zero price on a line that carries a discount would turn it into a discount-only
            // line.
            if (NewUnitPrice != null && NewUnitPrice == 0M && CurrentUnitDisc != 0M)
                return "You may not enter a discount-only line";
            // When the current price is 0, any non-zero new discount is refused.
            if (NewUnitDisc != null && CurrentUnitPrice == 0M && (NewUnitDisc != 0M || NewUnitDisc == null))
                return "You may not enter a discount-only line";

            if (NewUnitDisc != null)
            {
                decimal NewDisc = NewUnitDisc.Value;
                if (NewDisc < 0M)
                    return "You may not enter a negative discount";

                if (!OrderLine.IsDiscountOnly(CurrentUnitPrice, CurrentUnitDisc))
                {
                    if (OrderLine.IsDiscountOnly(CurrentUnitPrice, NewDisc))
                        return "You cannot make a non-discount-only line into a discount-only line";

                    // The discount may not exceed the price minus the current promo total. For
                    // example, price 2.00 with promo total 0.50 rejects a discount of 1.60, and
                    // the message is formatted with the current culture's currency.
                    if (NewDisc > CurrentUnitPrice - CurrentCokePromoTotal)
                        return String.Format("You cannot enter a discount that exceeds {0:c}", CurrentUnitPrice - CurrentCokePromoTotal);
                }
                else
                {
                    if (!OrderLine.IsDiscountOnly(CurrentUnitPrice, NewDisc))
                        return "You may not change a non-discount-only line to be a discount-only line";
                }
            }
            else
            {
                decimal NewPrice = NewUnitPrice.Value;
                if (NewPrice < 0M)
                    return "You may not enter a negative price";

                if (!OrderLine.IsDiscountOnly(CurrentUnitPrice, CurrentUnitDisc))
                {
                    if (OrderLine.IsDiscountOnly(NewPrice, CurrentUnitDisc))
                        return "You cannot make a non-discount-only line into a discount-only line";

                    // The price must cover the promo total plus the discount. For example, promo
                    // 0.50 and discount 0.75 require a price of at least 1.25.
                    if (NewPrice < CurrentCokePromoTotal + CurrentUnitDisc)
                        return String.Format("The price must be at least {0:c}", CurrentCokePromoTotal + CurrentUnitDisc);
                }
                else
                {

                    if (!OrderLine.IsDiscountOnly(NewPrice, CurrentUnitDisc))
                        return "You may not change a non-discount-only line to be a discount-only line";
                }
            }

            return null;
        }
        #endregion

        #region OrderLines

        /// <summary>
        /// Clears all of the order lines and recalculates everythign
        /// </summary>
        public void ClearOrderLines()
        {
            // The handlers are detached before clearing so the removed lines no longer call back
            // into this order. Partitions are then invalidated and totals recomputed.
            foreach (OrderLine d in orderLines)
            {
                d.TicketCommand -= new EventHandler<TicketLine.TicketCommandEventArgs>(OrderLine_ticketCommand);
            }
            orderLines.Clear();
            InvalidatePartitions();
            Recompute();
        }


        /// <summary>
        /// The current last line is passed as the predecessor, or null when the list is empty.
        /// </summary>
        public OrderLine AddOrderLine(OrderLine newOrderLine)
        {
            if (orderLines.Count == 0)
            {
                AddOrderLineCore(newOrderLine, null);
            }
            else
            {
                AddOrderLineCore(newOrderLine, orderLines[orderLines.Count - 1]);
            }
            return newOrderLine;
        }

        public OrderLine InsertOrderLine(int index, OrderLine newOrderLine)
        {
            // An index of 0 or below inserts with no predecessor; any other index uses the line at
            // index - 1 as the predecessor.
            if (index <= 0)
            {
                AddOrderLineCore(newOrderLine, null);
            }
            else
            {
                AddOrderLineCore(newOrderLine, orderLines[index - 1]);
            }
            return newOrderLine;
        }

        public void UpdateOrderForAutoCODTerms(int CODPaymentTermsNid, bool bUseCODTermsOnOrder)
        {
            // Returns early when COD is not being applied and no prior terms were saved, since
            // there is nothing to switch or restore.
            if (!bUseCODTermsOnOrder && !f.AutoCODPriorPaymentTermsNid.HasValue)
                return;

            SwitchAutoCODPaymentTerms(CODPaymentTermsNid, bUseCODTermsOnOrder);
        }

        public void RemoveOrderLine(OrderLine orderLine)
        {
            RemoveOrderLines(new OrderLine[] { orderLine });
        }

        /// <summary>
        /// Returns the new index of the first moved line. Discount-only lines are taken out, the
        /// moved lines are reinserted as one block in array order, and the discount-only lines are
        /// appended and then placed next to their parents again.
        /// </summary>
        public int MoveOrderLines(OrderLine[] orderLinesToMove, bool moveUp)
        {
            if (orderLinesToMove.Length == 0)
                return 0;

            // A selection made up only of discount-only lines is not moved.
            if (orderLinesToMove.All(x => x.IsDiscountOnlyLine))
                return orderLines.IndexOf(orderLinesToMove[0]);

            orderLines.RaiseListChangedEvents = false;

            orderLinesToMove = orderLinesToMove.Where(x => !x.IsDiscountOnlyLine).ToArray();
            OrderLine[] DiscountOnlyLines = orderLines.Where(x => x.IsDiscountOnlyLine).ToArray();
            foreach (var ddoLine in DiscountOnlyLines)
                orderLines.Remove(ddoLine);

            // The target position comes from the first line in the array, measured in the list
            // without discount-only lines.
            int StartIndex = orderLines.IndexOf(orderLinesToMove[0]);
            foreach (OrderLine d in orderLinesToMove)
                orderLines.Remove(d);

            int NewIndex;
            // For example, with A B C, moving B up gives B A C. Moving B down gives StartIndex 1,
            // the list A C, NewIndex 2 equal to Count, so B is appended and the result is A C B.
            if (moveUp)
                NewIndex = StartIndex > 0 ? StartIndex - 1 : 0;
            else
                NewIndex = StartIndex < orderLines.Count
                        ? StartIndex + 1
                        : orderLines.Count;
            if (NewIndex == orderLines.Count)
            {
                foreach (OrderLine d in orderLinesToMove)
                    orderLines.Add(d);
            }
            else
            {
                for (int i = 0; i < orderLinesToMove.Length; i++)
                    orderLines.Insert(NewIndex + i, orderLinesToMove[i]);
            }

            foreach (var ddoLine in DiscountOnlyLines)
                orderLines.Add(ddoLine);

            EnsureDiscountOnlyLinesAreAdjacentToParentLines();

            // Events are switched back on before the single ResetBindings, so bound views refresh
            // once.
            orderLines.RaiseListChangedEvents = true;

            orderLines.ResetBindings();

            return orderLines.IndexOf(orderLinesToMove[0]);
        }

        /// <summary>
        /// Removes multiple lines at once and resets the bindings of the sortable binding list at the end, suppressing raise list changed events until then. 
        /// Also suppresses onorderlinelisstchanged until after all lines have been removed
        /// </summary>
        /// <param name="orderLinesToRemove">An enumeration of orderline objects to remove</param>
        public int RemoveOrderLines(OrderLine[] orderLinesToRemove)
        {
            // Returns -1 for an empty request. Otherwise returns the old index of the first
            // removed line, clamped to the new last index; this is -1 when the list ends up empty.
            if (orderLinesToRemove.Length == 0)
                return -1;

            int RetVal = orderLines.IndexOf(orderLinesToRemove[0]);
            // Between BeginLoad and EndLoad, line commands only record that a recompute is needed.
            // Partitions are invalidated and an explicit Recompute follows afterwards.
            this.BeginLoad();

            // Events are suppressed only for multi-line removals; a single removal raises the
            // list's normal change event.
            if (orderLinesToRemove.Length > 1)
                orderLines.RaiseListChangedEvents = false;

            foreach (OrderLine orderLine in orderLinesToRemove)
            {
                UnhookAndRemoveOrderLine(orderLine);
            }

            // Renumbers the remaining lines so that Seq stays contiguous from 0.
            ResetSequences();

            if (orderLinesToRemove.Length > 1)
            {
                orderLines.RaiseListChangedEvents = true;
                orderLines.ResetBindings();
            }

            EndLoad();

            InvalidatePartitions();
            Recompute();

            if (RetVal >= orderLines.Count)
                RetVal = orderLines.Count - 1;

            return RetVal;
        }

        /// <summary>
        /// Clears the parent link, removes any associated discount-only lines, then detaches the
        /// handler and removes the line. A discount-only line does not cascade.
        /// </summary>
        private void UnhookAndRemoveOrderLine(OrderLine orderLine)
        {
            orderLine.Parent = null;
            if (!orderLine.IsDiscountOnlyLine)
                RemoveAssociatedDiscountOnlyLines(orderLine);

            orderLine.TicketCommand -= new EventHandler<TicketLine.TicketCommandEventArgs>(OrderLine_ticketCommand);
            orderLines.Remove(orderLine);
        }

        public void ResetSequences()
        {
            int x = 0;
            // Seq follows the current list position: 0, 1, 2 and so on.
            foreach (OrderLine d in orderLines)
            {
                d.Seq = x++;
            }
        }

        /// <summary>
        /// Only removes automatically generated lines - manual discounts are still attached to thier parent lines.
        /// This should only be called from inside the order lines collection vs. the RemoveAssociatedOrderLines function, which handles both!
        /// </summary>
        public void RemoveAssociatedDiscountOnlyLines(OrderLine orderLine)
        {
            // The previous flag value is saved and restored, so a nested call does not clear a
            // flag set by an outer caller.
            var OldManipulatingLinesForAutoFreeGoods = this.ManipulatingLinesForAutoFreeGoods;
            ManipulatingLinesForAutoFreeGoods = true;
            foreach (var ordLine in GetAssociatedManualDiscountOnlyLines(orderLine))
                UnhookAndRemoveOrderLine(ordLine);
            ManipulatingLinesForAutoFreeGoods = OldManipulatingLinesForAutoFreeGoods;
        }

        public void LockForBackordering(bool adjustmentReasonUsesQtyOrdered)
        {
            // When the adjustment reason uses the quantity ordered, no line is changed.
            if (adjustmentReasonUsesQtyOrdered)
                return;

            // set the flag 
            foreach (OrderLine o in OrderLines)
            {
                // Every line becomes manually priced and manually discounted, and loses its
                // auto-free-goods mark.
                o.AutoFreeGoodsLine = false;
                o.f.IsManualPrice = true;
                o.f.IsManualDiscount = true;
            }
        }

        #endregion

        #region Object Change Notification
        #endregion

        #region Object Changed/Cache Management

        private Dictionary<string, bool> changedFlags;

        private bool isSalesTaxChanged = false;

        private int ChangeNesting = 0;

        /// <summary>
        /// Set by OrderLine_ticketCommand when a Recompute request arrives inside BeginLoad.
        /// </summary>
        private bool DoRecomputeAtEndLoad = false;

        private string _lazyLedgerBatchRecKey;
        private string _lazyInventoryBatchRecKey;
        #endregion

        #region Partitioner, DueDateCalculator

        private bool IsDueDateComputed = false;


        #endregion

        #region Recompute

        bool insideRecomputeNow = false;


        AutoBumpQty[] cachedAutoBumpQtys;

        private TriggerQtys _triggerQtys;
        #endregion

        /// <summary>
        /// Backing store for the order's computed values; AccumulateComputedFields is the command
        /// lines raise to refresh them.
        /// </summary>
        private ComputedFields c = new ComputedFields();

        /// <summary>
        /// Backing array for OrderNumbersForPartitioner; the constructor sets it to empty.
        /// </summary>
        private int[] orderNumbersForPartitioner;
    }
}
