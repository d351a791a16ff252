/*
 * Exposes an order's posting accounts, its links to a ledger batch, an inventory batch, an order
 * type, a delivery charge rule and a void reason, and its many flags and notes, all as properties
 * over one backing record. Most setters ignore a value equal to the stored one and otherwise store
 * it and raise a change notification. Linked records come as an id, a text RecKey and a display
 * RecName, kept in step through the database cache. Freight flows from
 * RecomputeDeliveryAndFreightCharges through each line's unit charges into CalculateTotalFreight,
 * which may share one delivery charge with related orders, and then into SetTotalFreight. Void
 * resets taxes, workflow flags, freight, batch links and shipped quantities between BeginLoad and
 * EndLoad.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace sollevik.PricingLogic {
    /// <summary>
    /// Missing documentation
    /// </summary>
    public partial class Order : INotifyPropertyChanged,IDrCrOrder {

        #region Debit and credit accounts

        /// <summary>
        /// Debit account for sales tax state C
        /// </summary>
        public int Dr_SalesTaxStateC {
            // The debit and credit account properties in this region pass values straight through.
            // Unlike most properties further down, their setters neither compare with the old
            // value nor raise a change notification, so anything bound to them is not told when an
            // account number changes.
            get {
                return f.Dr_SalesTaxStateC;
            }
            set {
                f.Dr_SalesTaxStateC = value;
            }
        }

        /// <summary>
        /// Debit account for county sales tax
        /// </summary>
        public int Dr_SalesTaxCounty {
            get {
                return f.Dr_SalesTaxCounty;
            }
            set {
                f.Dr_SalesTaxCounty = value;
            }
        }

        /// <summary>
        /// Debit account for city sales tax
        /// </summary>
        public int Dr_SalesTaxCity {
            get {
                return f.Dr_SalesTaxCity;
            }
            set {
                f.Dr_SalesTaxCity = value;
            }
        }

        /// <summary>
        /// Debit account for local sales tax
        /// </summary>
        public int Dr_SalesTaxLocal {
            get {
                return f.Dr_SalesTaxLocal;
            }
            set {
                f.Dr_SalesTaxLocal = value;
            }
        }

        /// <summary>
        /// Debit account for wholesale sales tax
        /// </summary>
        public int Dr_SalesTaxWholesale {
            get {
                return f.Dr_SalesTaxWholesale;
            }
            set {
                f.Dr_SalesTaxWholesale = value;
            }
        }

        /// <summary>
        /// Debit account for total freight
        /// </summary>
        public int Dr_TotalFreight {
            get {
                return f.Dr_TotalFreight;
            }
            set {
                f.Dr_TotalFreight = value;
            }
        }

        /// <summary>
        /// Debit account for discount amount
        /// </summary>
        public int Dr_DiscountAmt {
            get {
                return f.Dr_DiscountAmt;
            }
            set {
                f.Dr_DiscountAmt = value;
            }
        }

        /// <summary>
        /// Credit account for sales tax
        /// </summary>
        public int Cr_SalesTax {
            // The credit side has a general Cr_SalesTax account plus state, state B and state C
            // accounts. The debit side in this region starts at state C, so the two groups are not
            // a one-to-one mirror.
            get {
                return f.Cr_SalesTax;
            }
            set {
                f.Cr_SalesTax = value;
            }
        }

        /// <summary>
        /// Credit account for state sales tax
        /// </summary>
        public int Cr_SalesTaxState {
            get {
                return f.Cr_SalesTaxState;
            }
            set {
                f.Cr_SalesTaxState = value;
            }
        }

        /// <summary>
        /// Credit account for sales tax state B
        /// </summary>
        public int Cr_SalesTaxStateB {
            get {
                return f.Cr_SalesTaxStateB;
            }
            set {
                f.Cr_SalesTaxStateB = value;
            }
        }

        /// <summary>
        /// Credit account for sales tax state C
        /// </summary>
        public int Cr_SalesTaxStateC {
            get {
                return f.Cr_SalesTaxStateC;
            }
            set {
                f.Cr_SalesTaxStateC = value;
            }
        }

        /// <summary>
        /// Credit account for county sales tax
        /// </summary>
        public int Cr_SalesTaxCounty {
            get {
                return f.Cr_SalesTaxCounty;
            }
            set {
                f.Cr_SalesTaxCounty = value;
            }
        }

        /// <summary>
        /// Credit account for city sales tax
        /// </summary>
        public int Cr_SalesTaxCity {
            get {
                return f.Cr_SalesTaxCity;
            }
            set {
                f.Cr_SalesTaxCity = value;
            }
        }

        /// <summary>
        /// Credit account for local sales tax
        /// </summary>
        public int Cr_SalesTaxLocal {
            get {
                return f.Cr_SalesTaxLocal;
            }
            set {
                f.Cr_SalesTaxLocal = value;
            }
        }

        /// <summary>
        /// Credit account for wholesale sales tax
        /// </summary>
        public int Cr_SalesTaxWholesale {
            get {
                return f.Cr_SalesTaxWholesale;
            }
            set {
                f.Cr_SalesTaxWholesale = value;
            }
        }

        /// <summary>
        /// Credit account for total freight
        /// </summary>
        public int Cr_TotalFreight {
            get {
                return f.Cr_TotalFreight;
            }
            set {
                f.Cr_TotalFreight = value;
            }
        }

        /// <summary>
        /// Credit account for discount amount
        /// </summary>
        public int Cr_DiscountAmt {
            get {
                return f.Cr_DiscountAmt;
            }
            set {
                f.Cr_DiscountAmt = value;
            }
        }
        #endregion

        #region LedgerBatchRecKey’s and LedgerBatchRecName

        /// <summary>
        /// Notify that the whole LedgerBatchNid Property Changed
        /// </summary>
        private void NotifyLedgerBatchNidChanged() {
            // All three names are raised together because the id, the RecKey and the RecName
            // describe one link. A binding on any of them has to refresh whenever the link
            // changes, whichever of the id or key setters caused it.
            NotifyPropertyChanged("LedgerBatchNid");
            NotifyPropertyChanged("LedgerBatchRecKey");
            NotifyPropertyChanged("LedgerBatchRecName");
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int LedgerBatchNid {
            get {
                return f.LedgerBatchNid;
            }
            set {
                // An unchanged id is ignored, so assigning the same id again neither drops the
                // cached key nor fires notifications.
                if (value != f.LedgerBatchNid) {
                    f.LedgerBatchNid = value;
                    // Dropping the cached key defers the key lookup until LedgerBatchRecKey is
                    // next read. Without this the getter would keep returning the key of the
                    // previously linked batch.
                    _lazyLedgerBatchRecKey = null;
                    NotifyLedgerBatchNidChanged(); ;
                }
            }
        }

        /// <summary>
        /// LedgerBatch’s RecKey (consisting of its CompanyNumber and BatchNumber)  (pseudo key)
        /// </summary>
        public string LedgerBatchRecKey {
            get {
                if(_lazyLedgerBatchRecKey == null) {
                    //potentially another thread also executing concurrently finds _lazyLedgerBatchRecKey == null
                    //and again calculates _lazyLedgerBatchRecKey concurrently. Such extra calculation is
                    //acceptable than synchronization
                    _lazyLedgerBatchRecKey = _databaseCache.GetLedgerBatchRecKey(this.LedgerBatchNid);
                }
                // If the cache returns null, the field stays null and the lookup is repeated on
                // every later read until a non-null key comes back.
                return _lazyLedgerBatchRecKey;
            }
			set {
				// The comparison uses the field, not the getter, so no lookup happens here. A key
				// that was never read is still null, and assigning null to it does nothing.
				if (value != _lazyLedgerBatchRecKey) {
					_lazyLedgerBatchRecKey = value;
                    // The id is written to the record directly rather than through LedgerBatchNid,
                    // whose setter would drop the key just stored. Whatever id the cache maps the
                    // key to is kept as it is.
                    f.LedgerBatchNid = _databaseCache.GetLedgerBatchRecNid(_lazyLedgerBatchRecKey);
					NotifyLedgerBatchNidChanged();
				}
            }
        }
        /// <summary>
        /// Method to retrieve rec name.
        /// </summary>
        public String LedgerBatchRecName {
            get {
                // An id of 0 means no batch is linked. Example: if key 12 is set and the cache
                // maps it to id 0, the name is "#12: NOT ON FILE". With a null or empty key the
                // name is an empty string.
                if(f.LedgerBatchNid == 0) {
					// This goes through the property getter, so a key that has not been cached yet
					// is looked up here for id 0.
					if (!string.IsNullOrEmpty(this.LedgerBatchRecKey)) {
						return String.Format("#{0}: NOT ON FILE", this.LedgerBatchRecKey);
					} else {
						return "";
					}
                }
                // For a non-zero id the name comes from the cache on every read and is not stored
                // on the order.
                return _databaseCache.GetLedgerBatchRecName(f.LedgerBatchNid);
            }
        }
		#endregion

		#region InventoryBatchRecKey’s and InventoryBatchRecName

		/// <summary>
		/// Notify that the whole InventoryBatchNid Property Changed
		/// </summary>
		private void NotifyInventoryBatchNidChanged() {
			// The inventory batch link uses the same id, key and name scheme as the ledger batch,
			// and all three names are raised together for the same reason.
			NotifyPropertyChanged("InventoryBatchNid");
			NotifyPropertyChanged("InventoryBatchRecKey");
			NotifyPropertyChanged("InventoryBatchRecName");
		}

		/// <summary>
		/// Missing documentation
		/// </summary>
		public int InventoryBatchNid {
			get {
				return f.InventoryBatchNid;
			}
			set {
				if (value != f.InventoryBatchNid) {
					f.InventoryBatchNid = value;
					// Dropping the cached key makes the next read of InventoryBatchRecKey fetch
					// the key for the new id instead of returning the old one.
					_lazyInventoryBatchRecKey = null;
					NotifyInventoryBatchNidChanged(); ;
				}
			}
		}

		/// <summary>
		/// InventoryBatch’s RecKey (consisting of its CompanyNumber and BatchNumber)  (pseudo key)
		/// </summary>
		public string InventoryBatchRecKey {
			get {
				if(_lazyInventoryBatchRecKey == null) {
					//potentially another thread also executing concurrently finds _lazyInventoryBatchRecKey == null
					//and again calculates _lazyInventoryBatchRecKey concurrently. Such extra calculation is
					//acceptable than synchronization
					_lazyInventoryBatchRecKey = _databaseCache.GetInventoryBatchRecKey(this.InventoryBatchNid);
				}
				// A null key from the cache is not remembered, so each read retries the lookup
				// until a key is found.
				return _lazyInventoryBatchRecKey;
			}
			set {
				if (value != _lazyInventoryBatchRecKey) {
					_lazyInventoryBatchRecKey = value;
                    // The id is stored directly so the key just assigned stays cached. The id is
                    // what the cache maps that key to.
                    f.InventoryBatchNid = _databaseCache.GetInventoryBatchRecNid(_lazyInventoryBatchRecKey);
					NotifyInventoryBatchNidChanged();
				}
			}
		}
		/// <summary>
		/// Method to retrieve rec name.
		/// </summary>
		public String InventoryBatchRecName {
			get {
				// Example: key 7 with no matching batch leaves id 0, and the name becomes "#7: NOT
				// ON FILE". No key at all gives an empty name.
				if(f.InventoryBatchNid == 0) {
					if (!string.IsNullOrEmpty(this.InventoryBatchRecKey)) {
						return String.Format("#{0}: NOT ON FILE", this.InventoryBatchRecKey);
					} else {
						return "";
					}
				}
				return _databaseCache.GetInventoryBatchRecName(f.InventoryBatchNid);
			}
		}
		#endregion

        #region OrderTypeRecKey and OrderTypeRecName fields

        /// <summary>
        /// Notify that the whole OrderTypeNid Property Changed
        /// </summary>
        private void NotifyOrderTypeNidChanged() {
            // The order type link raises its id, key and name together, like the batch links
            // above.
            NotifyPropertyChanged("OrderTypeNid");
            NotifyPropertyChanged("OrderTypeRecKey");
            NotifyPropertyChanged("OrderTypeRecName");
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int OrderTypeNid {
            get {
                return f.OrderTypeNid;
            }
            set {
                if (value != f.OrderTypeNid) {
                    f.OrderTypeNid = value;
                    // Unlike the batch links, the key is fetched right away when the id changes.
                    // OrderTypeRecKey's getter is therefore a plain field read with no lazy
                    // lookup.
                    this.orderTypeRecKey = _databaseCache.GetOrderTypeRecKey(value);
                    NotifyOrderTypeNidChanged();
                }
            }
        }

        /// <summary>
        /// OrderType’s RecKey (pseudo key)
        /// </summary>
        public string OrderTypeRecKey {
            get {
                return this.orderTypeRecKey;
            }
            set {
                if(value != this.orderTypeRecKey) {
                    this.orderTypeRecKey = value;
                    // The id is written straight to the record so the assigned key is kept instead
                    // of being replaced by a fresh lookup from the id.
                    f.OrderTypeNid = _databaseCache.GetOrderTypeRecNid(this.orderTypeRecKey);
                    NotifyOrderTypeNidChanged();
                }
            }
        }

        /// <summary>
        /// Method to retrieve rec name.
        /// </summary>
        public String OrderTypeRecName {
            get {
                if(f.OrderTypeNid == 0) {
                    // This reads the key field, not the property, so building the name never
                    // triggers a cache lookup.
                    if(!string.IsNullOrEmpty(this.orderTypeRecKey)) {
                        return String.Format("#{0}: NOT ON FILE", this.orderTypeRecKey);
                    } else {
                        return "";
                    }
                }
                return _databaseCache.GetOrderTypeRecName(f.OrderTypeNid);
            }
        }
        #endregion

        /// <summary>
        /// This method does nothing for delivered orders, so their stored freight stays fixed. It
        /// also does nothing while the order is still being constructed. Otherwise every line first
        /// recomputes its own unit freight and delivery charge, and only then is the order total
        /// recalculated.
        /// </summary>
        public void RecomputeDeliveryAndFreightCharges() {
            if(this.IsDelivered) return;

            if(this.StateOfConstruction == eStateOfConstruction.Constructing) return;

            foreach(OrderLine orderLine in this.OrderLines) {
                orderLine.ComputeUnitFreightAndDeliveryCharge();
            }

            // The order total comes after the loop because CalculateAndSetTotalFreight may rely on
            // the lines' freshly computed values.
            this.CalculateAndSetTotalFreight();
        }

        /// <summary>
        /// if the pluging is not installed the result will return null
        /// </summary>
        public DeliveryChargeRule DeliveryChargeRule {
            get {
                // An id of 0 gives null without asking the calculator cache. A non-zero id is
                // looked up on every read, and the rule is not stored on the order.
                if(f.DeliveryChargeNid != 0)
                    return orderCalculatorCache.GetDeliveryChargeRule(f.DeliveryChargeNid);
                return null;
            }
        }

        /// <summary>
        /// to Calculate and Set Total Freight   
        /// </summary>
        private void CalculateAndSetTotalFreight() {
            // to get  Total Freight
            decimal totalFreight = CalculateTotalFreight();
            // to Set the Total Freight
            SetTotalFreight(totalFreight);
        }
        /// <summary>
        /// to calculate the total amount of freight
        /// </summary>
        /// <returns>the total freight for this order</returns>
        private decimal CalculateTotalFreight() {
            // When the delivery charge is not automatic, the existing total freight is kept.
            if(!(IsAutoDeliveryCharge)) {
                return TotalFreight;
            }
            // if the DeliveredDate is not null and it is an update, not a new order, then return Total Freight
            if((!(f.DeliveredDate == DateTime.MinValue)) && !IsNewOrder) {
                // The "not null" test compares against DateTime.MinValue, the value the record
                // holds when no delivered date is set. A new order is recomputed even if it
                // already carries a delivered date.
                return TotalFreight;
            }
            // The state record comes from the ship-to customer's ship state and may be null. Every
            // later use checks for null first.
            StateRecord state = _databaseCache.GetStateRecord(_databaseCache.GetCusShipState(this.ToCusNid));
            //if there is no DeliveryChargeRule for current order
            if((f.DeliveryChargeNid == 0)) {
                //if there is no ready to ship state or no charge for it, return 0
                if((state == null)
                        || (state.DeliveryChargeAmount == 0m)) {
                    // Example: with no rule and a state charge of 0, freight is 0 without looking
                    // at any lines or related orders. With no rule but a state charge of 5.00, the
                    // method carries on.
                    return 0;
                }
            }
            // if this order is Voided
            if(IsVoided) {
                // return 0
                return 0;
            }
            // isMiverio is true only when the cache's database number equals one of the two listed
            // values. It affects both the shared-charge rule and the flat state charge test below.
            bool isMiverio = (_databaseCache.RutherfordDatabaseNumber == "IL-1079-1096" ||
                _databaseCache.RutherfordDatabaseNumber == "IL-1068-1091");

            int chargeOwnerOrderNumber;
            IEnumerable<TinyOrderLineWithPricingInfo> orderLinesToUse;

            // This decides whether this order shares a single delivery charge with related orders.
            // Through out parameters it returns the owner order number and the lines to price.
            bool useOnlyOneDeliveryCharge = this.UseOnlyOneDeliveryCharge(
                out chargeOwnerOrderNumber, out orderLinesToUse);

            // When related stops share one charge, only the owner order, which is the lowest
            // numbered one, carries it and the others get 0. Under isMiverio, every order in the
            // group goes on to compute its own amount.
            if(!isMiverio) {
                if(useOnlyOneDeliveryCharge) {
                    if(this.OrderNumber != chargeOwnerOrderNumber) {
                        return 0;
                    }
                }
            }

            // Customer info is fetched here for the retail test below. The flat state charge is
            // used only for customers that are not non-retail.
            CachedCustomer cust = _databaseCache.GetCustomerInfo(ToCusNid);

            // The state's flat amount replaces the rule-based calculation for retail customers
            // when any line is an alcohol item, or, under isMiverio, a product with a positive
            // shipped quantity. Example: state charge 5.00 and one alcohol line gives freight
            // 5.00, whatever the rule would compute.
            if(state != null && state.DeliveryChargeAmount > 0m && !cust.IsNonRetail &&
                this.OrderLines.Any(
                    x => _databaseCache.GetItemInfo(x.ItemNid).IsAlcohol == true ||
                    ((isMiverio && _databaseCache.GetItemInfo(x.ItemNid).IsProduct() &&
                        x.QtyShipped > 0)
                    ))
                ) {
                return state.DeliveryChargeAmount;
            }

            // When no earlier case applied, the amount comes from the rule's calculator. Every
            // line chosen by the sharing decision is added with its shipped and discounted
            // quantities, unit price, unit discount and unit deposit, and the calculator returns
            // the total. When those lines include related orders, the amount is computed over all
            // of them.
            DeliveryChargeCalculator calculator = new DeliveryChargeCalculator(
                this.orderCalculatorCache, f.DeliveryChargeNid);

            foreach(TinyOrderLineWithPricingInfo line in orderLinesToUse) {
                calculator.Add(line.ItemNid, line.QtyShipped, line.QtyDiscounted,
                    line.UnitPrice, line.UnitDisc, line.UnitDeposit);
            }
            return calculator.GetDeliveryChargeAmount();
        }
        /// <summary>
        /// When there is more than one distinct delivery charge for the same customer with
        /// same delivery charge set, and same sales history date or order date
        /// then this method will return true.
        /// 
        /// The chargeOwnerOrderNumber will be the lowest numbered order 
        /// </summary>
        public bool UseOnlyOneDeliveryCharge(out int chargeOwnerOrderNumber) {
            // This public form serves callers that only need the yes or no answer and the owner
            // order number. The gathered lines are discarded.
            IEnumerable<TinyOrderLineWithPricingInfo> orderLinesToUse;
            return this.UseOnlyOneDeliveryCharge(out chargeOwnerOrderNumber, out orderLinesToUse);
        }
        private bool UseOnlyOneDeliveryCharge(out int chargeOwnerOrderNumber,
            out IEnumerable<TinyOrderLineWithPricingInfo> orderLinesToUse
            ) {
            // This builds a fixed array of this order's own lines in their pricing form. Calling
            // ToArray means repeated enumeration does not repeat the projection.
            Func<IEnumerable<TinyOrderLineWithPricingInfo>> getOnlyMySingleStopTinyLines = () => {
                return this.OrderLines.Select(
                    line => new TinyOrderLineWithPricingInfo(line)
                    ).ToArray();
            };
            // This puts this order's own lines first, then adds the lines of related orders that
            // match its order number, ship-to customer, driver, delivery charge rule and sales
            // history date. It is passed on as a function, so the related-order query runs only if
            // the rule's method invokes it.
            Func<IEnumerable<TinyOrderLineWithPricingInfo>> getAllStops = () => {
                var onlyMySingleStopTinyLines = getOnlyMySingleStopTinyLines();

                var relatedLines = _databaseCache.GetRelatedOrderLinesForDeliveryCharge(
                    this.OrderNumber, this.ToCusNid, this.DrvEmpNid,
                    this.DeliveryChargeNid, SalesHistoryDate, this.OrderCalculatorCache)
                        .ToArray();

                return onlyMySingleStopTinyLines.Concat(relatedLines).ToArray();
            };

            // The customer's delivery charge payment term is looked up once and passed into the
            // rule's decision.
            int deliveryChargePaymentTermNid = this._databaseCache
                .GetCustomerDeliveryChargePaymentTermNid(this.ToCusNid);
            StateRecord shipReadyToShipState = _databaseCache.GetStateRecord(
                _databaseCache.GetCusShipState(this.ToCusNid));

            // A missing state record counts as a state charge of 0.
            decimal chargeAmountFromShipReadyToShipState = shipReadyToShipState == null
                ? 0m : shipReadyToShipState.DeliveryChargeAmount;

            DeliveryChargeRule deliveryChargeRule = this.DeliveryChargeRule;
            // With neither a rule nor a state charge there is nothing to share. The owner number
            // is 0, only this order's lines are used, and the result is false.
            if (deliveryChargeRule == null &&
                chargeAmountFromShipReadyToShipState == 0
                ) {
                chargeOwnerOrderNumber = 0;
                orderLinesToUse = getOnlyMySingleStopTinyLines();
                return false;
            }

            // When only a state charge exists, a new rule carrying that amount is built so the
            // same sharing decision applies. Example: no rule and a state charge of 5.00 builds a
            // rule with ChargeAmount 5.00.
            deliveryChargeRule = deliveryChargeRule ?? new DeliveryChargeRule() {
                ChargeAmount = chargeAmountFromShipReadyToShipState
            };
            return deliveryChargeRule.UseOnlyOneDeliveryCharge(
                out chargeOwnerOrderNumber, out orderLinesToUse,
                getAllStops, getOnlyMySingleStopTinyLines,
                deliveryChargePaymentTermNid);
        }
        /// <summary>
        /// Sets the total freight without recomputing the order
        /// </summary>
        public void SetTotalFreight(decimal totalFreight) {
            // Assigning an equal value changes nothing and raises no events. A real change
            // notifies TotalFreight, notifies the combined total through
            // NotifyPropertyChangedOnly, and reaccumulates computed fields. Unlike the
            // TotalFreight setter, it does not run Recompute.
            if(totalFreight != this.f.TotalFreight) {
                f.TotalFreight = totalFreight;
                NotifyPropertyChanged("TotalFreight");
                NotifyPropertyChangedOnly("TotalAllFreightAndDeliveryCharges");
                AccumulateComputedFields();
            }
        }
        /// <summary>
        /// Total Freight and Delivery Charges
        /// </summary>
        public decimal TotalAllFreightAndDeliveryCharges {
            get {
                // Example: total freight 10.00, XUnitDeliveryCharge 2.50 and XUnitFreight 1.25
                // give 13.75.
                return TotalFreight + XUnitDeliveryCharge + XUnitFreight;
            }
        }
        /// <summary>
        /// Missing documentation
        /// </summary>
        public decimal TotalFreight {
            get {
                return f.TotalFreight;
            }
            set {
                if(value != f.TotalFreight) {
                    // The value is stored and notified through SetTotalFreight, and then a full
                    // Recompute runs. To change freight without recomputing, call SetTotalFreight
                    // directly.
                    this.SetTotalFreight(value);
                    Recompute();
                }
            }
        }

        /// <summary>
        /// True if TotalFreight is zero, but IsAutoDeliveryCharge is true
        /// </summary>
        public bool TotalFreightWasAutoCleared {
            get {
                // Example: auto charge on with freight 0 gives true. Freight 0 with auto charge
                // off gives false, and so does any non-zero freight.
                return TotalFreight == 0 && IsAutoDeliveryCharge;
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsOffScheduleDelivery {
            get {
                return f.IsOffScheduleDelivery;
            }
            set {
                if(value != f.IsOffScheduleDelivery) {
                    // Partitions are invalidated before the new flag is written, and only when the
                    // flag actually changes.
                    InvalidatePartitions();
                    f.IsOffScheduleDelivery = value;
                    NotifyPropertyChanged("IsOffScheduleDelivery");
                }
            }
        }


        public bool IsAutoDeliveryCharge {
            get {
                return f.IsAutoDeliveryCharge;
            }
            set {
                if(value != f.IsAutoDeliveryCharge) {
                    // Turning the automatic charge off throws an ApplicationException unless the
                    // delivery charge plugin is installed. Turning it on is never refused. The
                    // check runs before the field changes, so a refused call leaves the order as
                    // it was.
                    if(!value && !_databaseCache.IsDeliveryChargePluginInstalled)
                        throw new System.ApplicationException(
                            "You cannot turn-off the AutoDeliveryCharge without the DeliveryChargePlugin");
                    f.IsAutoDeliveryCharge = value;
                    NotifyPropertyChanged("IsAutoDeliveryCharge");
                    // Every real change of mode is followed by a full Recompute.
                    this.Recompute();
                }
            }
        }


        /// <summary>
        /// Notify that the whole DeliveryChargeNid Property Changed
        /// </summary>
        private void NotifyDeliveryChargeNidChanged() {
            NotifyPropertyChanged("DeliveryChargeNid");
            NotifyPropertyChanged("DeliveryChargeRecKey");
            NotifyPropertyChanged("DeliveryChargeRecName");
            // DeliveryChargeRule is raised with NotifyPropertyChangedOnly, unlike the other three
            // names. The rule is read fresh from the id each time it is requested.
            NotifyPropertyChangedOnly("DeliveryChargeRule");
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int DeliveryChargeNid {
            get {
                return f.DeliveryChargeNid;
            }
            set {
                if(value != f.DeliveryChargeNid) {
                    // A non-zero id is refused without the plugin, while 0 is always accepted. The
                    // check runs before anything is stored.
                    if(value != 0 && !_databaseCache.IsDeliveryChargePluginInstalled)
                        throw new System.ApplicationException(
                            "You cannot set a DeliveryChargeNid without the DeliveryChargePlugin");

                    f.DeliveryChargeNid = value;
                    // The key is fetched right away, so DeliveryChargeRecKey's getter is a plain
                    // field read.
                    this.deliveryChargeRecKey = _databaseCache.GetDeliveryChargeRecKey(value);

                    NotifyDeliveryChargeNidChanged();
                }
            }
        }


        /// <summary>
        /// DeliveryCharge’s RecKey (pseudo key)
        /// </summary>
        public string DeliveryChargeRecKey {
            get {
                return this.deliveryChargeRecKey;
            }
            set {
                if(value != this.deliveryChargeRecKey) {
                    this.deliveryChargeRecKey = value;
                    // The id is written straight to the record so the key just assigned is kept.
                    // The id is whatever the cache maps that key to.
                    f.DeliveryChargeNid = _databaseCache.GetDeliveryChargeRecNid(this.deliveryChargeRecKey);
                    NotifyDeliveryChargeNidChanged();
                }
            }
        }

        /// <summary>
        /// Method to retrieve rec name.
        /// </summary>
        public String DeliveryChargeRecName {
            get {
                if(f.DeliveryChargeNid == 0) {
                    // Example: key 3 that maps to no rule leaves id 0 and gives the name "#3: NOT
                    // ON FILE". A null or empty key gives an empty name.
                    if(!string.IsNullOrEmpty(this.deliveryChargeRecKey)) {
                        return String.Format("#{0}: NOT ON FILE", this.deliveryChargeRecKey);
                    } else {
                        return "";
                    }
                }
                return _databaseCache.GetDeliveryChargeRecName(f.DeliveryChargeNid);
            }
        }

        #region VoidReasonNid, etc.


        /// <summary>
        /// Notify that the whole VoidReasonNid Property Changed
        /// </summary>
        private void NotifyVoidReasonNidChanged() {
            // The void reason id, key and name are raised together so every bound view of the link
            // refreshes.
            NotifyPropertyChanged("VoidReasonNid");
            NotifyPropertyChanged("VoidReasonRecKey");
            NotifyPropertyChanged("VoidReasonRecName");
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int VoidReasonNid {
            get {
                return f.VoidReasonNid;
            }
            set {
                if(value != f.VoidReasonNid) {
                    f.VoidReasonNid = value;
                    // The key is fetched right away when the id changes, so VoidReasonRecKey needs
                    // no lazy lookup.
                    this.voidReasonRecKey = _databaseCache.GetVoidReasonRecKey(value);

                    NotifyVoidReasonNidChanged();
                }
            }
        }


        /// <summary>
        /// VoidReason’s RecKey (pseudo key)
        /// </summary>
        public string VoidReasonRecKey {
            get {
                return this.voidReasonRecKey;
            }
            set {
                if(value != this.voidReasonRecKey) {
                    this.voidReasonRecKey = value;
                    // The id is written directly so the assigned key is kept. It is whatever id
                    // the cache maps that key to.
                    f.VoidReasonNid = _databaseCache.GetVoidReasonRecNid(this.voidReasonRecKey);
                    NotifyVoidReasonNidChanged();
                }
            }
        }

        /// <summary>
        /// Method to retrieve rec name.
        /// </summary>
        public String VoidReasonRecName {
            get {
                // Unlike the other RecName properties, an id of 0 always gives an empty name, even
                // when a key was set that matched nothing.
                if(f.VoidReasonNid == 0) {
                    return "";
                }
                return _databaseCache.GetVoidReasonRecName(f.VoidReasonNid);
            }
        }
        #endregion
        /// <summary>
        /// Missing documentation
        /// </summary>
        public int OriginalErroneousOrderNumber {
            get {
                return f.OriginalErroneousOrderNumber;
            }
            set {
                // This and the plain setters that follow use the shared pattern: an equal value is
                // ignored, and otherwise the value is stored and only its own name is notified.
                if(value != f.OriginalErroneousOrderNumber) {
                    f.OriginalErroneousOrderNumber = value;
                    NotifyPropertyChanged("OriginalErroneousOrderNumber");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int PushedOffCloneOrderNumber {
            get {
                return f.PushedOffCloneOrderNumber;
            }
            set {
                if(value != f.PushedOffCloneOrderNumber) {
                    f.PushedOffCloneOrderNumber = value;
                    NotifyPropertyChanged("PushedOffCloneOrderNumber");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int CoopTicketNumber {
            get {
                return f.CoopTicketNumber;
            }
            set {
                if(value != f.CoopTicketNumber) {
                    f.CoopTicketNumber = value;
                    NotifyPropertyChanged("CoopTicketNumber");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int ServiceTicketNumber {
            get {
                return f.ServiceTicketNumber;
            }
            set {
                if(value != f.ServiceTicketNumber) {
                    f.ServiceTicketNumber = value;
                    NotifyPropertyChanged("ServiceTicketNumber");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int PushedOffCount {
            get {
                return f.PushedOffCount;
            }
            set {
                if(value != f.PushedOffCount) {
                    f.PushedOffCount = value;
                    NotifyPropertyChanged("PushedOffCount");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int OrderNumber {
            get {
                return f.OrderNumber;
            }
            set {
                // Only values from 1 through 999999999 are accepted. Anything else, including 0
                // and negatives, throws ArgumentException before the order changes. Example:
                // 1000000000 throws, while 999999999 is stored.
                if(value <= 0 || value > 999999999)
                    throw new ArgumentException(String.Format("Invalid OrderNumber: {0}", value));
                SetOrderNumber(value);

            }
        }

        /// <summary>
        /// A function to eliminate an exception when calling Order.OrderNumber = 0 withoin its method
        /// </summary>
        public void SetOrderNumberToZero() {
            // This resets the number to 0 through the private setter, which skips the range check
            // of the OrderNumber setter.
            this.SetOrderNumber(0);
        }

        /// <summary>
        /// Both the public setter and the zero reset end here. An unchanged number does nothing.
        /// Otherwise the number is stored, handed to the allocations calculator, notified, and
        /// computed fields are reaccumulated.
        /// </summary>
        private void SetOrderNumber(int orderNumber) {
            if(orderNumber != f.OrderNumber) {
                f.OrderNumber = orderNumber;
                SetOrderNumberForAllocationsCalculator();
                NotifyPropertyChanged("OrderNumber");
                AccumulateComputedFields();
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int OriginalTicketNumber {
            get {
                return f.OriginalTicketNumber;
            }
            set {
                if(value != f.OriginalTicketNumber) {
                    f.OriginalTicketNumber = value;
                    NotifyPropertyChanged("OriginalTicketNumber");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsPickableOrder {
            get {
                return f.IsPickableOrder;
            }
            set {
                if(value != f.IsPickableOrder) {
                    f.IsPickableOrder = value;
                    NotifyPropertyChanged("IsPickableOrder");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsNonRetail {
            get {
                return f.IsNonRetail;
            }
            set {
                if(value != f.IsNonRetail) {
                    f.IsNonRetail = value;
                    NotifyPropertyChanged("IsNonRetail");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public DateTime OrderedDate {
            get {
                return f.OrderedDate;
            }
            set {
                if(value != f.OrderedDate) {
                    f.OrderedDate = value;
                    NotifyPropertyChanged("OrderedDate");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public DateTime ShippedDate {
            get {
                return f.ShippedDate;
            }
            set {
                if(value != f.ShippedDate) {
                    var oldValue = f.ShippedDate;

                    // Only a change of calendar date invalidates partitions, recomputes and
                    // refreshes the due date. A change in time of day alone is stored and notified
                    // but triggers none of these. Example: moving from 9:00 to 15:00 on the same
                    // day only notifies.
                    if(oldValue.Date != value.Date) {
                        this.InvalidatePartitions();
                    }

                    f.ShippedDate = value;

                    NotifyPropertyChanged("ShippedDate");

                    // Recompute and the due date refresh run after the new date is stored, so both
                    // see the new date. Partitions are invalidated before the store.
                    if(oldValue.Date != value.Date) {
                        this.Recompute();
                        this.InvalidateDueDateAndReceivableDescription();
                    }

                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public DateTime EnteredDate {
            get {
                return f.EnteredDate;
            }
            set {
                if(value != f.EnteredDate) {
                    f.EnteredDate = value;
                    NotifyPropertyChanged("EnteredDate");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public DateTime? OriginalDeliveryDate { get; set; }


        /// <summary>
        /// Missing documentation
        /// </summary>
        public Boolean IsVendPresell {
            get {
                // This is true only for presell orders that have a non-zero ToEquipNid.
                return this.IsPresell && this.ToEquipNid != 0;
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public Boolean IsInventoryComingFromTheDeliveryTruck {
            get {
                // The checks run in order and the first match wins. Off-truck always counts as
                // coming from the truck, then presell and vend presell never do, then vending
                // replenishment does, and only after that does the order type decide. Example: an
                // order that is both off-truck and presell gives true.
                if(this.IsOffTruck) return true;
                if(this.IsPresell || this.IsVendPresell) return false;
                if(this.IsVendingReplenishment) return true;
                // Only the three truck-delivery order types give true. Fresh presell orders, order
                // requests, both picking types and any other type give false.
                switch(this.OrderType) {
                    case eOrderType.FreshOfftruckOrder:
                    case eOrderType.DeliveryOfDownloadedOrder:
                    case eOrderType.DownloadedOrderToBeDelivered:
                        return true;
                    case eOrderType.FreshPresellOrder:
                    case eOrderType.OrderRequest:
                        return false;
                    case eOrderType.OrderToPick:
                    case eOrderType.OrderToPickAndDeliver:
                        return false;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsPresell {
            get {
                return f.IsPresell;
            }
            set {
                if(value != f.IsPresell) {
                    f.IsPresell = value;
                    NotifyPropertyChanged("IsPresell");
                    // This flag and the order-kind flags below reaccumulate computed fields after
                    // notifying. Setters that only notify, such as IsPickableOrder, do not.
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsCoop {
            get {
                return f.IsCoop;
            }
            set {
                if(value != f.IsCoop) {
                    f.IsCoop = value;
                    NotifyPropertyChanged("IsCoop");
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsCoopDeliveryPoint {
            get {
                return f.IsCoopDeliveryPoint;
            }
            set {
                if(value != f.IsCoopDeliveryPoint) {
                    f.IsCoopDeliveryPoint = value;
                    NotifyPropertyChanged("IsCoopDeliveryPoint");
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int CoopCusNid {
            get {
                return f.CoopCusNid;
            }
            set {
                if(value != f.CoopCusNid) {
                    f.CoopCusNid = value;
                    NotifyPropertyChanged("CoopCusNid");
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsBillAndHold {
            get {
                return f.IsBillAndHold;
            }
            set {
                if(value != f.IsBillAndHold) {
                    f.IsBillAndHold = value;
                    NotifyPropertyChanged("IsBillAndHold");
                    // Every line gets the same bill-and-hold flag, so the order and its lines
                    // agree after the change.
                    foreach(OrderLine orderLine in this.OrderLines) {
                        orderLine.IsBillAndHold = value;
                    }
                    // Turning the flag on sets PromoDate to the date part of OrderedDate, and
                    // turning it off clears PromoDate to null. Example: an order placed at 14:30
                    // on a given day gets that day as its promo date.
                    if(value) {
                        this.PromoDate = (ShortDate)this.OrderedDate.Date;
                    } else {
                        this.PromoDate = null;
                    }
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsTelsell {
            get {
                return f.IsTelsell;
            }
            set {
                if(value != f.IsTelsell) {
                    f.IsTelsell = value;
                    NotifyPropertyChanged("IsTelsell");
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsHotShot {
            get {
                return f.IsHotShot;
            }
            set {
                if(value != f.IsHotShot) {
                    f.IsHotShot = value;
                    NotifyPropertyChanged("IsHotShot");
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsOffTruck {
            get {
                return f.IsOffTruck;
            }
            set {
                if(value != f.IsOffTruck) {
                    f.IsOffTruck = value;
                    NotifyPropertyChanged("IsOffTruck");
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsOtc {
            get {
                return f.IsOtc;
            }
            set {
                if(value != f.IsOtc) {
                    f.IsOtc = value;
                    NotifyPropertyChanged("IsOtc");
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsVendingReplenishment {
            get {
                return f.IsVendingReplenishment;
            }
            set {
                if(value != f.IsVendingReplenishment) {
                    f.IsVendingReplenishment = value;
                    NotifyPropertyChanged("IsVendingReplenishment");
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsTruckReplenishment {
            get {
                return f.IsTruckReplenishment;
            }
            set {
                if(value != f.IsTruckReplenishment) {
                    f.IsTruckReplenishment = value;
                    NotifyPropertyChanged("IsTruckReplenishment");
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int ReplenishmentVendTicketNumber {
            get {
                return f.ReplenishmentVendTicketNumber;
            }
            set {
                if(value != f.ReplenishmentVendTicketNumber) {
                    f.ReplenishmentVendTicketNumber = value;
                    NotifyPropertyChanged("ReplenishmentVendTicketNumber");
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsLegacyTicket {
            get {
                return f.IsLegacyTicket;
            }
            set {
                if(value != f.IsLegacyTicket) {
                    f.IsLegacyTicket = value;
                    NotifyPropertyChanged("IsLegacyTicket");
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsSkippedDelivery {
            get {
                return f.IsSkippedDelivery;
            }
            set {
                if(value != f.IsSkippedDelivery) {
                    f.IsSkippedDelivery = value;
                    NotifyPropertyChanged("IsSkippedDelivery");
                    AccumulateComputedFields();
                }
            }
        }


        /// <summary>
        /// Missing documentation
        /// </summary>
        public Boolean DeliveredByHandheld {
            get {
                return f.DeliveredByHandheld;
            }
            set {
                if(value != f.DeliveredByHandheld) {
                    f.DeliveredByHandheld = value;
                    NotifyPropertyChanged("DeliveredByHandheld");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int InDistributorPurchaseTicketNumber {
            get {
                return f.InDistributorPurchaseTicketNumber;
            }
            set {
                if(value != f.InDistributorPurchaseTicketNumber) {
                    f.InDistributorPurchaseTicketNumber = value;
                    NotifyPropertyChanged("InDistributorPurchaseTicketNumber");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public int DeliverySequence {
            get {
                return f.DeliverySequence;
            }
            set {
                if(value != f.DeliverySequence) {
                    f.DeliverySequence = value;
                    NotifyPropertyChanged("DeliverySequence");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public String TakenFrom {
            get {
                return f.TakenFrom;
            }
            set {
                // Strings are compared by value, so assigning equal text does not notify. A change
                // between null and any text does notify.
                if(value != f.TakenFrom) {
                    f.TakenFrom = value;
                    NotifyPropertyChanged("TakenFrom");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public String PoNumber {
            get {
                return f.PoNumber;
            }
            set {
                if(value != f.PoNumber) {
                    f.PoNumber = value;
                    NotifyPropertyChanged("PoNumber");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public String PackNote {
            get {
                return f.PackNote;
            }
            set {
                if(value != f.PackNote) {
                    f.PackNote = value;
                    NotifyPropertyChanged("PackNote");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public String InvoiceNote {
            get {
                return f.InvoiceNote;
            }
            set {
                if(value != f.InvoiceNote) {
                    f.InvoiceNote = value;
                    NotifyPropertyChanged("InvoiceNote");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public String ReceivablesNote {
            get {
                return f.ReceivablesNote;
            }
            set {
                if(value != f.ReceivablesNote) {
                    f.ReceivablesNote = value;
                    NotifyPropertyChanged("ReceivablesNote");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public String TaxExemptNum {
            get {
                return f.TaxExemptNum;
            }
            set {
                if(value != f.TaxExemptNum) {
                    f.TaxExemptNum = value;
                    NotifyPropertyChanged("TaxExemptNum");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public String SkipReason {
            get {
                return f.SkipReason;
            }
            set {
                if(value != f.SkipReason) {
                    f.SkipReason = value;
                    NotifyPropertyChanged("SkipReason");
                }
            }
        }


        /// <summary>
        /// Missing documentation
        /// </summary>
        public int? LegacySourceNid {
            get {
                return f.LegacySourceNid;
            }
            set {
                // The nullable comparison treats a change between null and a number as a change.
                // Null to null does not notify.
                if(value != f.LegacySourceNid) {
                    f.LegacySourceNid = value;
                    NotifyPropertyChanged("LegacySourceNid");
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public String LegacyOrderNumber {
            get {
                return f.LegacyOrderNumber;
            }
            set {
                if(value != f.LegacyOrderNumber) {
                    f.LegacyOrderNumber = value;
                    NotifyPropertyChanged("LegacyOrderNumber");
                }
            }
        }

        /// <summary>
        /// to Void Order with given Void Reason
        /// </summary>
        /// <param name="voidedByNid">who voided the order</param>
        /// <param name="voidedDate">when the order was voided</param>
        /// <param name="voidReason">why the order was voided</param>
        public void Void(int voidedByNid, DateTime voidedDate, String voidReason) {
            // The plain Void runs first, and the voiding employee, date and reason are recorded
            // after it.
            this.Void();
            VoidedByNid = voidedByNid;
            VoidedDate = voidedDate;
            VoidReason = voidReason;
        }


        /// <summary>
        /// to Void Order, Set Files and Items 
        /// </summary>
        public void Void() {
            // All resets happen between BeginLoad and EndLoad, so the order is closed with EndLoad
            // once the lines have been cleared.
            BeginLoad();
            IsVoided = true;
            IsTaxable = false;
            // All eight sales tax amounts are set to zero, and taxability is turned off first.
            SetSalesTax(0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m);

            // The workflow stage becomes finished, and every step flag below is cleared, so a
            // voided order waits for nothing.
            WaitingForWhat = sollevik.PricingLogic.WaitingForWhat.Finished;

            NeedsAuthentication = false;
            NeedsVerification = false;
            NeedsPickList = false;
            NeedsToBeStaged = false;
            NeedsDeliveryDocument = false;
            NeedsToBeLoaded = false;
            NeedsDeliveryConfirmation = false;
            NeedsFollowupInvoice = false;

            // Freight is set to 0 through its setter. Automatic delivery charge is then switched
            // on, which that setter never refuses, so voiding works without the plugin.
            TotalFreight = 0;
            IsAutoDeliveryCharge = true;
            // Both batch ids go to 0 through their setters, which drops the cached keys and
            // notifies the id, key and name of each link.
            InventoryBatchNid = 0;
            LedgerBatchNid = 0;


            // The loop walks a copy of the lines, so it is unaffected if changing a line's
            // quantity alters the OrderLines collection.
            foreach(OrderLine ol in this.OrderLines.ToList()) {
                // The shipped quantity is saved only when nothing is saved yet, so voiding again
                // keeps the first amount. Example: shipped 6 with 0 saved saves 6, and a second
                // void finds 6 saved and leaves it.
                if(ol.QtyShippedWhenVoided == 0){
                    ol.QtyShippedWhenVoided+=ol.QtyShipped;
                }
                ol.QtyShipped = 0;
            }

            EndLoad();
        }



        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsVoided {
            get {
                return f.IsVoided;
            }
            set {
                if(value != f.IsVoided) {
                    f.IsVoided = value;
                    NotifyPropertyChanged("IsVoided");
                    // Setting the void flag reaccumulates computed fields right away. This is the
                    // same flag that CalculateTotalFreight checks to give a voided order zero
                    // freight.
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Missing documentation
        /// </summary>
        public bool IsExported {
            get {
                return f.IsExported;
            }
            set {
                // Unlike IsVoided, a change here only notifies and leaves the computed fields
                // untouched.
                if(value != f.IsExported) {
                    f.IsExported = value;
                    NotifyPropertyChanged("IsExported");
                }
            }
        }


    }
}
