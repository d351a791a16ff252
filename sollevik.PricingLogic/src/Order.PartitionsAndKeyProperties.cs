/*
 * Part of the Order partial class that checks whether order lines may be merged or split, caches
 * the order's delivery partitions, prunes preserve-pricing flags, and exposes the key reference
 * properties: truck, warehouse, drop point, employees, customer, equipment, distributor and ship
 * address. Each id/key pair stores a numeric id in the record f and a record-key string, and keeps
 * them in step through _databaseCache lookups. A change to either side raises notifications for
 * the id, key and name together. Depending on the key, it also invalidates partitions, re-derives
 * HostWhseNid (whose setter recomputes) or calls Recompute. Partitions come lazily from
 * OrderPartitioner and are dropped whenever a setter calls InvalidatePartitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace sollevik.PricingLogic
{
	public partial class Order : INotifyPropertyChanged, IDrCrOrder
	{
		#region MergeBuyXGetYLines and others from old pricing calculator (used both for Order and for OrderLine)
		/// <summary>
		/// Folds getYLine into buyXLine by adding every quantity counter, so buyXLine carries the
		/// combined totals and getYLine itself is not modified here. Promo fields behave
		/// differently: the promo id, unit discount and rebate are taken from getYLine and
		/// overwrite buyXLine's own. QtyDiscounted is summed, for example 2 + 1 = 3, and the
		/// manual-discount flag is set if either line had it.
		/// </summary>
		private void MergeBuyXGetYLines(OrderLine buyXLine, OrderLine getYLine)
		{
			buyXLine.QtyOrdered += getYLine.QtyOrdered;
			buyXLine.QtyShipped += getYLine.QtyShipped;
            buyXLine.QtyDeliveryDriverAdjustment += getYLine.QtyDeliveryDriverAdjustment;
            buyXLine.QtyBackordered += getYLine.QtyBackordered;
            buyXLine.QtyShippedWhenVoided += getYLine.QtyShippedWhenVoided;

            buyXLine.QtyCloseDateRequested = buyXLine.QtyCloseDateRequested + getYLine.QtyCloseDateRequested;
            buyXLine.QtyCloseDateShipped = buyXLine.QtyCloseDateShipped + getYLine.QtyCloseDateShipped;
            buyXLine.SetPromoData(getYLine.Promo1Nid, buyXLine.QtyDiscounted + getYLine.QtyDiscounted, getYLine.UnitDisc, getYLine.RebateAmount, buyXLine.IsManualDiscount || getYLine.IsManualDiscount);
		}

        /// <summary>
        /// A line qualifies only when it is partly discounted: shipped and discounted quantities
        /// are both non-zero and differ, and the discount is not manual. For example, shipped 5
        /// with discounted 2 qualifies, while shipped 5 with discounted 5, or discounted 0, does
        /// not.
        /// </summary>
        public bool LineEligibleForSplitting(OrderLine line)
        {
            return line.QtyShipped != 0 && line.QtyDiscounted != 0 && line.QtyDiscounted != line.QtyShipped && !line.IsManualDiscount;
        }

        /// <summary>
        /// Both lines must be non-null and carry the same non-null tag other than -1, and neither
        /// may have a manual discount or preserve pricing. The argument order matters, because the
        /// shipped/auto-cut test below is applied only to getYLine.
        /// </summary>
        public bool LinesEligibleForMerging(OrderLine getYLine, OrderLine buyXLine)
        {
            if (getYLine == null || buyXLine == null)
                return false;
            if (getYLine.MergeSequenceTag == null || buyXLine.MergeSequenceTag == null)
                return false;
            if (getYLine.MergeSequenceTag == -1 || buyXLine.MergeSequenceTag == -1)
                return false; //If either doesn't have a merge tag, we don't want to merge them!
            // Only getYLine is checked here; buyXLine may have zero shipped quantity without being
            // auto-cut.
            if (getYLine.QtyShipped == 0 && getYLine.WasAutoCut == false)
                return false; //we only merge lines that were auto-cut, or have a qty that was non-zero when the tag was applied or calculated
            if (getYLine.IsManualDiscount || buyXLine.IsManualDiscount)
                return false; //don't allow merging when the line is manually discounted, since we don't want to do discount calcs
            if (getYLine.PreservePricing || buyXLine.PreservePricing)
                return false; //if line has preserve pricing, don't allow merging because we don't want to do discount calcs to the line
            // Both tags are known to be non-null at this point, so this compares their values
            // directly.
            if (getYLine.MergeSequenceTag != buyXLine.MergeSequenceTag)
                return false;            
            return true;
        }

        /// <summary>
        /// Unlike LinesEligibleForMerging, this does not reject a null tag: two null
        /// MergeSequenceTag values compare equal under nullable ==. Negative shipped quantities are
        /// rejected, and almost every pricing, deposit, tax, commission and identity field must
        /// match exactly.
        /// </summary>
        public bool LegacyLinesEligibleForMerging(OrderLine first, OrderLine second)
        {
            if (first == null || second == null) return false;
            // A negative QtyShipped on either line blocks the merge before any field comparison is
            // made.
            if (first.QtyShipped < 0 || second.QtyShipped < 0) return false;
            if (first.IsManualDiscount || second.IsManualDiscount)
                return false; //don't allow merging when the line is manually discounted, since we don't want to do discount calcs
            if (first.PreservePricing || second.PreservePricing)
                return false; //if line has preserve pricing, don't allow merging because we don't want to do discount calcs to the line

            // Promo1Nid, UnitDisc and RebateAmount use a one-sided wildcard: a zero on first
            // matches any value on second, but not the reverse. For example, first.UnitDisc 0 with
            // second.UnitDisc 0.50 passes, while first 0.50 with second 0 fails. The result can
            // therefore differ when the arguments are swapped.
            if (first.MergeSequenceTag == second.MergeSequenceTag
                && first.ItemNid == second.ItemNid
                && first.RetailPrice == second.RetailPrice
                && first.WeightOrMeasure == second.WeightOrMeasure
                && first.BuildTo == second.BuildTo
                && first.Count == second.Count
                && first.RouteBookBuildTo == second.RouteBookBuildTo
                && first.IsSample == second.IsSample
                && first.ItemNameOverride == second.ItemNameOverride
                && first.ItemWriteoffNid == second.ItemWriteoffNid
                && first.PriceBasisNid == second.PriceBasisNid
                && first.UnitDeposit == second.UnitDeposit
                && first.CarrierDeposit == second.CarrierDeposit
                && first.BagCredit == second.BagCredit
                && first.StatePickupCredit == second.StatePickupCredit
                && first.UnitCRV == second.UnitCRV
                && first.UnitSplitCaseCharge == second.UnitSplitCaseCharge
                && first.IsManualDeposit == second.IsManualDeposit
                && first.UnitCost == second.UnitCost
                && first.UnitExciseTax == second.UnitExciseTax
                && first.CityExciseTax == second.CityExciseTax
                && first.CombinedFromTicket == second.CombinedFromTicket
                && first.ParentSlsEmpNid == second.ParentSlsEmpNid
                && first.CommOverrideSlsEmpNid == second.CommOverrideSlsEmpNid
                && first.CommOverrideDrvEmpNid == second.CommOverrideDrvEmpNid
                && first.ParentOrderedDate == second.ParentOrderedDate
                && first.UnitPrice == second.UnitPrice
                && first.IsManualPrice == second.IsManualPrice
                && first.WasAutoCut == second.WasAutoCut
                && (first.Promo1Nid == 0 || first.Promo1Nid == second.Promo1Nid)
                && (first.UnitDisc == 0 || first.UnitDisc == second.UnitDisc)
                && (first.RebateAmount == 0 || first.RebateAmount == second.RebateAmount)
                )
            {
                // DateCode is nullable, so it is checked separately. The lines match when both
                // codes are null or both have equal values, and a single null fails.
                if ((first.DateCode == null && second.DateCode == null) ||
                (first.DateCode != null && second.DateCode != null && first.DateCode.Value == second.DateCode.Value))
                    return true;
            }
            return false;
        }
		#endregion

		/// <summary>
		/// A plain pass-through. Unlike DeliveryInfo, assigning it neither invalidates partitions
		/// nor recomputes.
		/// </summary>
		public int[] OrderNumbersForPartitioner
		{
			get { return orderNumbersForPartitioner; }
			set
			{
				orderNumbersForPartitioner = value;
			}
		}

		/// <summary>
		/// Partitions are computed from this array, so a new value has to discard the cached ones.
		/// </summary>
		public DeliveryInfoForPartitioning[] DeliveryInfo
		{
			get
			{
				return deliveryInfo;
			}
			set
			{
				// Invalidation runs before Recompute so that any Partitions access during the
				// recompute rebuilds the partitions from the new array instead of returning stale
				// ones.
				deliveryInfo = value;
				InvalidatePartitions();
				Recompute();
			}
		}

        #region PartitionedOrders (including charge orders, no cash deposit orders, etc.)
        /// <summary>
        /// With no partitions, the order stands for itself: its InvoiceTotal if IsCharge, otherwise
        /// 0. With partitions, it sums InvoiceTotal over the partitioned orders from
        /// OrderPartitioner whose IsCharge is set, and gives 0 if none are. Reading Partitions here
        /// may trigger the lazy partition computation.
        /// </summary>
        public decimal GetTotalChargedOnAccount()
		{
			if (Partitions.Count == 0) //if no partitions, just return ourself
			{
				if (IsCharge) return InvoiceTotal;
				return 0.0m;
			}

			return (from Order x in GetPartitionedOrders()
					where x.IsCharge
					select x.InvoiceTotal).Sum();
		}

		/// <summary>
		/// An order with no partitions counts as one, so the result is at least 1.
		/// </summary>
		public int GetNumberOfPartitions() //doesn't add in charge orders
		{
			if (Partitions.Count == 0) return 1;
			else return Partitions.Count;
		}

		public IList<Order> GetPartitionedOrders()
		{
			return OrderPartitioner.GetPartitionedOrders(this);
		}

		/// <summary>
		/// Drops the cache so the next Partitions read recomputes it. Trigger quantities and cached
		/// auto-bump quantities are cleared at the same time, because they depend on the
		/// partitions.
		/// </summary>
		public void InvalidatePartitions()
		{
			_partitions = null;
			InvalidateTriggerQtys();
			cachedAutoBumpQtys = null; //whenever partitions are invalidated, we also have to invalidate cached partition items, since partitions are computed per the *count* of items 
		}

		/// <summary>
		/// Computed lazily on first read. A null result from OrderPartitioner is replaced by an
		/// empty array, which lets callers use Count safely and also records "no partitions" so the
		/// partitioner is not called again on every read. Trigger quantities are invalidated after
		/// each fresh computation.
		/// </summary>
		IList<OrderPartition> Partitions
		{
			get
			{
				if (_partitions == null)
				{
					_partitions = OrderPartitioner.GetOrderPartitions(this, DeliveryInfo, null, null);
					if (_partitions == null)
						_partitions = new OrderPartition[0];

					InvalidateTriggerQtys();
				}

				return _partitions;
			}
		}

		/// <summary>
		/// Turns the empty-array cache value back into null, so callers get null rather than an
		/// empty list when the order is not partitioned.
		/// </summary>
		public IList<OrderPartition> GetOrderPartitions()
		{
			if (Partitions.Count == 0)
				return null;
			else
				return Partitions;
		}

		/// <summary>
		/// Unlike the lazy getter, this recomputes at once even when partitions are already cached,
		/// and passes the extra true argument to the partitioner. A null result is normalised to an
		/// empty array in the same way.
		/// </summary>
		public void ForcePartitionRecalculationForExistingOrder() //This is where partition triggers are changed by user (so that partition triggers are met based on currently-entered-but-not-yet-saved delivery counts)
		{
			_partitions = OrderPartitioner.GetOrderPartitions(this, DeliveryInfo, null, null, true); //override, so that trigger checks by count recheck even when the order is not new
			if (_partitions == null)
				_partitions = new OrderPartition[0];

			InvalidateTriggerQtys();
		}
		#endregion

        /// <summary>
        /// Must run inside a begin-load, otherwise it throws. When no line is backordered, every
        /// PreservePricing flag is cleared and the method returns. Otherwise it seeds a set of
        /// AltPackFamilyNid values and repeats a trial: recompute a clone with preserve pricing
        /// cleared outside the set, then compare its prices against this order. Families of changed
        /// items are added to the set until a pass finds no family outside it. Only families left
        /// in the set keep their flags on this order.
        /// </summary>
        public void RemoveUnneededPreservePricingBits()
        {
            if (!IsInsideBeginLoad)
            {
                throw new Exception("Stamp preserve pricing must be called from inside a begin load");
            }

            if (!(from x in OrderLines where x.QtyBackordered > 0 select x).Any()) //if there are no backorders, just clear out all of the line
            {
                //BackorderRelief doesn't do anything when there aren't any backorders.
                //Just return if user is placing an order without backorders.
                (from x in OrderLines select x).ForEach(x => x.PreservePricing = false);
                return;
            }

            // The seed set holds families that have a line which is fully discounted and
            // backordered but not shipped. For example, UnitPrice 2.00, UnitDisc 2.00, QtyShipped
            // 0 and QtyBackordered 3 puts that line's family in the set, while a UnitPrice of 0
            // never qualifies.
            var altPackFamilyNidsToMarkAsManual = new HashSet<int>(from x in OrderLines where x.UnitDisc == x.UnitPrice && x.UnitPrice != 0 && x.QtyShipped == 0 && x.QtyBackordered > 0 select x.AltPackFamilyNid);

            IEnumerable<OrderScraper.PriceChange> priceChanges = null;

            // priceChanges starts as null, so the body runs at least once. Every later pass runs
            // only after the check at the bottom found a family outside the set, and those
            // families are added at the top of the next pass. The set therefore grows on each
            // repeat.
            while (priceChanges == null || priceChanges.Any())
            {
                //Remember newly found changed items
                //We do this in the loop in case (theoretically) unclearing a lower quantity break allows us to
                //free quantity where another upper item is also changed.
                if (priceChanges != null)
                {
                    foreach (var plc in priceChanges)
                    {
                        altPackFamilyNidsToMarkAsManual.Add(_databaseCache.GetAltPackFamilyNid(plc.ItemNid));
                    }
                }

                // The trial runs on the object returned by CloneWithLinesNoRecompute. The flags on
                // this order's own lines change only after the loop ends.
                var o = Order.CloneWithLinesNoRecompute(this);
                var lines = o.OrderLines;

                (from x in lines
                 where !altPackFamilyNidsToMarkAsManual.Contains(x.AltPackFamilyNid)
                 select x).ForEach(x => x.PreservePricing = false); //clear preserve pricing for everything but discounts to preserve

                // Recompute runs on the clone after its flags are cleared, so the price comparison
                // below sees prices as they would be without preserve pricing.
                o.Recompute(true);

                priceChanges = OrderScraper.GetPriceChanges(_databaseCache, this, o, 0);
                // All also returns true for an empty change list, so the loop stops either when no
                // prices changed or when every changed item's family is already in the set.
                if (priceChanges.All(x => altPackFamilyNidsToMarkAsManual.Contains(_databaseCache.GetAltPackFamilyNid(x.ItemNid))))
                {
                    //If we already know everything that's changed, break out
                    break;
                }
            }

            //Backorder lines that are marked as preserve pricing but don't have good discounts are marked as preserve pricing = false
            (from x in OrderLines where !altPackFamilyNidsToMarkAsManual.Contains(x.AltPackFamilyNid) select x).ForEach(x => x.PreservePricing = false);
        }

        #region SQL
        /// <summary>
        /// The SqlInfo is created on first access and the same instance is returned from then on.
        /// </summary>
        public Order.SqlInfo SQL
		{
			get
			{
				if (_SQL == null)
				{
					_SQL = new Order.SqlInfo();
				}
				return _SQL;
			}
		}
        #endregion

        /// <summary>
        /// The id, record key and record name are all views of the one stored id, so all three are
        /// announced together.
        /// </summary>
        private void NotifyEnteredByNidChanged()
        {
            NotifyPropertyChanged("EnteredByNid");
            NotifyPropertyChanged("EnteredByRecKey");
            NotifyPropertyChanged("EnteredByRecName");
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the result is true when either the vector signature
        /// or the byte signature is non-null and non-empty.
        /// </summary>
        public bool HasSignature
        {
            get { return SignatureVectors != null && SignatureVectors.Any() || SignatureBytes != null && SignatureBytes.Any(); }
        }

        public bool HasDriverSignature
        {
            get { return DriverSignatureVectors != null && DriverSignatureVectors.Any() || DriverSignatureBytes != null && DriverSignatureBytes.Any(); }
        }

        /// <summary>
        /// Any non-zero ServiceTicketNumber, negative values included, counts as a service ticket
        /// bill.
        /// </summary>
        public bool IsServiceTicketBill
        {
            get
            {
                return ServiceTicketNumber != 0;
            }
        }

        /// <summary>
        /// Only an actual change does anything. The id is stored, the matching record key is looked
        /// up from the cache, and the trio notification is raised, so the id and key never disagree
        /// after a set.
        /// </summary>
        public int EnteredByNid
        {
            get { return f.EnteredByNid; }
            set
            {
                if (value != f.EnteredByNid)
                {
                    f.EnteredByNid = value;
                    enteredByRecKey = _databaseCache.GetEmpRecKey(value);
                    NotifyEnteredByNidChanged();
                }
            }
        }


        /// <summary>
        /// The reverse direction: the key is stored and the id is resolved from it. The id is
        /// written to f directly, not through EnteredByNid, so the key is not looked up again and
        /// overwritten.
        /// </summary>
        public string EnteredByRecKey
        {
            get { return enteredByRecKey; }
            set
            {
                if (value != enteredByRecKey)
                {
                    enteredByRecKey = value;
                    f.EnteredByNid = _databaseCache.GetEmpRecNid(enteredByRecKey);
                    NotifyEnteredByNidChanged();
                }
            }
        }

        /// <summary>
        /// An id of 0 means the key did not resolve or was never set. A non-empty key such as "123"
        /// shows as "#123: NOT ON FILE", and an empty or null key shows as "". A resolved id shows
        /// the employee name from the cache.
        /// </summary>
        public string EnteredByRecName
        {
            get
            {
                if (f.EnteredByNid == 0)
                {
                    return enteredByRecKey != null && enteredByRecKey.Length != 0 ? string.Format("#{0}: NOT ON FILE", enteredByRecKey) : ""; //getting used in combo box. *Don't* revert to null.
                }
                else
                    return _databaseCache.GetEmpRecName(f.EnteredByNid);
            }
        }

        /// <summary>
        /// The truck, warehouse and drop-point setters assign the derived host warehouse through
        /// this property, so a real change of host warehouse triggers a Recompute, and an unchanged
        /// one does nothing.
        /// </summary>
        public Int32 HostWhseNid
        {
            get { return f.HostWhseNid; }
            set
            {
                if (value != f.HostWhseNid)
                {
                    f.HostWhseNid = value;
                    NotifyPropertyChanged("HostWhseNid");

                    Recompute();
                }
            }
        }

        /// <summary>
        /// A notifying setter only; it neither recomputes nor invalidates partitions.
        /// </summary>
        public Int32 CompanyNid
        {
            get { return f.CompanyNid; }
            set
            {
                if (value != f.CompanyNid)
                {
                    f.CompanyNid = value;
                    NotifyPropertyChanged("CompanyNid");
                }
            }
        }

        /// <summary>
        /// Builds a location from the host warehouse, truck, drop point and WMS fields. The
        /// callback is invoked only when that location is a warehouse, and its result replaces it.
        /// Truck, drop-point and WMS locations are returned as built.
        /// </summary>
        public LocationHandle GetFromLocationForDrCr(Func<LocationHandle> getQCLocation)
        {
            LocationHandle o = LocationHandle.FromWarehouseTruckDropPointOrWMSLocation(HostWhseNid, TrkNid, DropPointNid, WMSLocationType, WMSLocationID);
            if(o.IsWarehouse)
            {
                return getQCLocation();                
            }
                
            else return o;
        }

        /// <summary>
        /// A notifying setter with no recompute or partition effect.
        /// </summary>
        public eOrderDEXStatus OrderDEXStatus
        {
            get { return f.OrderDEXStatus; }
            set
            {
                if (value != f.OrderDEXStatus)
                {
                    f.OrderDEXStatus = value;
                    NotifyPropertyChanged("OrderDEXStatus");
                }
            }
        }

        /// <summary>
        /// The WMS type and ID feed GetFromLocationForDrCr, but changing them neither invalidates
        /// partitions nor recomputes.
        /// </summary>
        public eWMSLocationType WMSLocationType
        {
            get { return f.WMSLocationType; }
            set
            {
                if (value != f.WMSLocationType)
                {
                    f.WMSLocationType = value;
                    NotifyPropertyChanged("WMSLocationType");
                }
            }
        }

        public int WMSLocationID
        {
            get { return f.WMSLocationID; }
            set
            {
                if (value != f.WMSLocationID)
                {
                    f.WMSLocationID = value;
                    NotifyPropertyChanged("WMSLocationID");
                }
            }
        }

        /// <summary>
        /// Raises the id, key and name notifications for the truck, which share one stored id.
        /// </summary>
        private void NotifyTrkNidChanged()
        {
            NotifyPropertyChanged("TrkNid");
            NotifyPropertyChanged("TrkRecKey");
            NotifyPropertyChanged("TrkRecName");
        }

        /// <summary>
        /// Partitions are invalidated before the new truck is stored. The host warehouse is
        /// re-derived only after f.TrkNid is updated, so the lookup sees the new truck together
        /// with the current warehouse and drop point.
        /// </summary>
        public Int32 TrkNid
        {
            get { return f.TrkNid; }
            set
            {
                if (value != f.TrkNid)
                {
                    InvalidatePartitions();
                    f.TrkNid = value;
                    trkRecKey = _databaseCache.GetTruckRecKey(value);
                    NotifyTrkNidChanged();
                    
                    HostWhseNid = _databaseCache.GetHostWhseNid(WhseNid, TrkNid, DropPointNid);
                }
            }
        }
        /// <summary>
        /// Mirrors TrkNid from the key side. The id resolved from the key is written straight to f,
        /// and the same invalidate-notify-derive order is followed.
        /// </summary>
        public string TrkRecKey
        {
            get { return trkRecKey; }
            set
            {
                if (value != trkRecKey)
                {
                    InvalidatePartitions();
                    trkRecKey = value;
                    f.TrkNid = _databaseCache.GetTruckRecNid(trkRecKey);
                    NotifyTrkNidChanged();
                    HostWhseNid = _databaseCache.GetHostWhseNid(WhseNid, TrkNid, DropPointNid);
                }
            }
        }

        /// <summary>
        /// Follows the same NOT ON FILE and empty-string fallback as the other name properties when
        /// the truck id is 0.
        /// </summary>
        public string TrkRecName
        {
            get
            {
                if (f.TrkNid == 0)
                {
                    return trkRecKey != null && trkRecKey.Length != 0 ? string.Format("#{0}: NOT ON FILE", trkRecKey) : ""; //getting used in combo box. *Don't* revert to null.
                }
                else
                    return _databaseCache.GetTruckRecName(f.TrkNid);
            }
        }

        /// <summary>
        /// AccumulateComputedFields runs here, so it happens before the caller re-derives
        /// HostWhseNid and before any Recompute that follows from that.
        /// </summary>
        private void NotifyWhseNidChanged()
        {
            NotifyPropertyChanged("WhseNid");
            NotifyPropertyChanged("WhseRecKey");
            NotifyPropertyChanged("WhseRecName");

            AccumulateComputedFields(); //some accumulated fields are specific to delivery irs, whose HQ is the WhseCust of the associated OrderDeliveryRegion.  Unfortunately, there might be more than one DIR to a warehouse, so the field has to be attached to the order and updated every time the WhseRecNid changes.
        }


        /// <summary>
        /// Partitions are invalidated first. Then the id and key are updated and the notifications
        /// raised, which also accumulate computed fields. Finally, the host warehouse is re-derived
        /// from the new warehouse.
        /// </summary>
        public Int32 WhseNid
        {
            get { return f.WhseNid; }
            set
            {
                if (value != f.WhseNid)
                {
                    InvalidatePartitions();
                    f.WhseNid = value;
                    whseRecKey = _databaseCache.GetWhseRecKey(value);
                    NotifyWhseNidChanged();

                    HostWhseNid = _databaseCache.GetHostWhseNid(WhseNid, TrkNid, DropPointNid);
                }
            }
        }
        /// <summary>
        /// Mirrors WhseNid from the key side, writing the resolved id straight to f.
        /// </summary>
        public string WhseRecKey
        {
            get { return whseRecKey; }
            set
            {
                if (value != whseRecKey)
                {
                    InvalidatePartitions();
                    whseRecKey = value;
                    f.WhseNid = _databaseCache.GetWhseRecNid(whseRecKey);
                    NotifyWhseNidChanged();
                    HostWhseNid = _databaseCache.GetHostWhseNid(WhseNid, TrkNid, DropPointNid);
                }
            }
        }

        /// <summary>
        /// Uses the same fallback as the other name properties: "#key: NOT ON FILE" for an
        /// unresolved non-empty key, otherwise "".
        /// </summary>
        public string WhseRecName
        {
            get
            {
                if (f.WhseNid == 0)
                {
                    return whseRecKey != null && whseRecKey.Length != 0 ? string.Format("#{0}: NOT ON FILE", whseRecKey) : ""; //getting used in combo box. *Don't* revert to null.
                }
                else
                    return _databaseCache.GetWhseRecName(f.WhseNid);
            }
        }

        /// <summary>
        /// Raises the id, key and name notifications for the drop point.
        /// </summary>
        private void NotifyDropPointNidChanged()
        {
            NotifyPropertyChanged("DropPointNid");
            NotifyPropertyChanged("DropPointRecKey");
            NotifyPropertyChanged("DropPointRecName");
        }

        /// <summary>
        /// Unlike truck and warehouse, changing the drop point does not invalidate partitions, but
        /// it still re-derives the host warehouse, which may trigger a Recompute.
        /// </summary>
        public Int32 DropPointNid
        {
            get { return f.DropPointNid; }
            set
            {
                if (value != f.DropPointNid)
                {
                    f.DropPointNid = value;
                    dropPointRecKey = _databaseCache.GetDropPointRecKey(value);
                    NotifyDropPointNidChanged();

                    HostWhseNid = _databaseCache.GetHostWhseNid(WhseNid, TrkNid, DropPointNid);
                }
            }
        }
        /// <summary>
        /// Mirrors DropPointNid from the key side without invalidating partitions.
        /// </summary>
        public string DropPointRecKey
        {
            get { return dropPointRecKey; }
            set
            {
                if (value != dropPointRecKey)
                {
                    dropPointRecKey = value;
                    f.DropPointNid = _databaseCache.GetDropPointRecNid(dropPointRecKey);
                    NotifyDropPointNidChanged();
                    HostWhseNid = _databaseCache.GetHostWhseNid(WhseNid, TrkNid, DropPointNid);
                }
            }
        }

        /// <summary>
        /// Uses the same fallback as the other name properties when the drop-point id is 0.
        /// </summary>
        public string DropPointRecName
        {
            get
            {
                if (f.DropPointNid == 0)
                {
                    return dropPointRecKey != null && dropPointRecKey.Length != 0 ? string.Format("#{0}: NOT ON FILE", dropPointRecKey) : ""; //getting used in combo box. *Don't* revert to null.
                }
                else
                    return _databaseCache.GetDropPointRecName(f.DropPointNid);
            }
        }

        /// <summary>
        /// Raises the id, key and name notifications for the driver.
        /// </summary>
        private void NotifyDrvEmpNidChanged()
        {
            NotifyPropertyChanged("DrvEmpNid");
            NotifyPropertyChanged("DrvEmpRecKey");
            NotifyPropertyChanged("DrvEmpRecName");
        }

        /// <summary>
        /// Changing the driver invalidates partitions but neither recomputes nor touches the host
        /// warehouse.
        /// </summary>
        public Int32 DrvEmpNid
        {
            get { return f.DrvEmpNid; }
            set
            {
                if (value != f.DrvEmpNid)
                {
                    InvalidatePartitions();
                    f.DrvEmpNid = value;
                    drvEmpRecKey = _databaseCache.GetEmpRecKey(value);
                    NotifyDrvEmpNidChanged();
                }
            }
        }
        /// <summary>
        /// Mirrors DrvEmpNid from the key side, invalidating partitions before the key and id
        /// change.
        /// </summary>
        public string DrvEmpRecKey
        {
            get { return drvEmpRecKey; }
            set
            {
                if (value != drvEmpRecKey)
                {
                    InvalidatePartitions();
                    drvEmpRecKey = value;
                    f.DrvEmpNid = _databaseCache.GetEmpRecNid(drvEmpRecKey);
                    NotifyDrvEmpNidChanged();
                }
            }
        }
        /// <summary>
        /// Uses the same fallback as the other name properties when the driver id is 0.
        /// </summary>
        public string DrvEmpRecName
        {
            get
            {
                if (f.DrvEmpNid == 0)
                {
                    return drvEmpRecKey != null && drvEmpRecKey.Length != 0 ? string.Format("#{0}: NOT ON FILE", drvEmpRecKey) : ""; //getting used in combo box. *Don't* revert to null.
                }
                else
                    return _databaseCache.GetEmpRecName(f.DrvEmpNid);
            }
        }

        /// <summary>
        /// Every sales-employee change, whether from the id or the key, ends in a Recompute after
        /// the three notifications.
        /// </summary>
        private void NotifySlsEmpNidChanged()
        {
            NotifyPropertyChanged("SlsEmpNid");
            NotifyPropertyChanged("SlsEmpRecKey");
            NotifyPropertyChanged("SlsEmpRecName");

            Recompute();
        }


        /// <summary>
        /// Announces the commission sales employee and then recomputes.
        /// </summary>
        private void NotifyCommSlsEmpNidChanged()
        {
            NotifyPropertyChanged("CommSlsEmpNid");
            Recompute();
        }

        /// <summary>
        /// Announces the commission driver and then recomputes.
        /// </summary>
        private void NotifyCommDrvEmpNidChanged()
        {
            NotifyPropertyChanged("CommDrvEmpNid");
            Recompute();
        }

        /// <summary>
        /// Changing the sales employee does not invalidate partitions; the only side effect beyond
        /// key sync is the Recompute inside the notifier.
        /// </summary>
        public Int32 SlsEmpNid
        {
            get { return f.SlsEmpNid; }
            set
            {
                if (value != f.SlsEmpNid)
                {
                    f.SlsEmpNid = value;
                    slsEmpRecKey = _databaseCache.GetEmpRecKey(value);
                    NotifySlsEmpNidChanged();
                }
            }
        }
        /// <summary>
        /// Mirrors SlsEmpNid from the key side, writing the resolved id straight to f.
        /// </summary>
        public string SlsEmpRecKey
        {
            get { return slsEmpRecKey; }
            set
            {
                if (value != slsEmpRecKey)
                {
                    slsEmpRecKey = value;
                    f.SlsEmpNid = _databaseCache.GetEmpRecNid(slsEmpRecKey);
                    NotifySlsEmpNidChanged();
                }
            }
        }
        /// <summary>
        /// Uses the same fallback as the other name properties when the sales-employee id is 0.
        /// </summary>
        public string SlsEmpRecName
        {
            get
            {
                if (f.SlsEmpNid == 0)
                {
                    return slsEmpRecKey != null && slsEmpRecKey.Length != 0 ? string.Format("#{0}: NOT ON FILE", slsEmpRecKey) : ""; //getting used in combo box. *Don't* revert to null.
                }
                else
                    return _databaseCache.GetEmpRecName(f.SlsEmpNid);
            }
        }

        /// <summary>
        /// Writes the customer's ship address straight into f rather than through the Ship*
        /// setters, because those setters would mark the address as overridden. The override flag
        /// is then cleared explicitly.
        /// </summary>
        private void ResetShippingAddress()
        {
            f.ShipAdr1 = _databaseCache.GetCusShipAdr1(ToCusNid);
            f.ShipAdr2 = _databaseCache.GetCusShipAdr2(ToCusNid);
            f.ShipCity = _databaseCache.GetCusShipCity(ToCusNid);
            f.ShipState = _databaseCache.GetCusShipState(ToCusNid);
            f.ShipZip = _databaseCache.GetCusShipZip(ToCusNid);

            NotifyPropertyChangedOnly("ShipAdr1");
            NotifyPropertyChangedOnly("ShipAdr2");
            NotifyPropertyChangedOnly("ShipCity");
            NotifyPropertyChangedOnly("ShipState");
            NotifyPropertyChangedOnly("ShipZip");

            IsShipAddressOverridden = false;
        }

        /// <summary>
        /// The order of steps matters. The calculator cache gets the new customer first, so the
        /// final Recompute sees it. Then come the notifications, the reset of the ship address to
        /// the customer's, and the customer's off-invoice discount percent. Manual-deposit flags
        /// are cleared on every line, and a single Recompute runs at the end.
        /// </summary>
        private void NotifyToCusNidChanged()
        {
            orderCalculatorCache.CusNid = f.ToCusNid;

            NotifyPropertyChanged("ToCusNid");
            NotifyPropertyChanged("ToCusRecKey");
            NotifyPropertyChanged("ToCusRecName");

            ResetShippingAddress();

            OffInvoiceDiscPct = _databaseCache.GetCusOffInvoiceDiscPct(ToCusNid);

            // Every line's manual-deposit flag is cleared whenever the customer changes.
            foreach (var lin in orderLines)
                lin.IsManualDeposit = false;

            Recompute(); //not done in above loop, as we don't want to reassign every value to itself repeatedly
        }


        private void NotifyToEquipNidChanged()
        {
            NotifyPropertyChanged("ToEquipNid");
            NotifyPropertyChanged("ToEquipRecKey");
            NotifyPropertyChanged("ToEquipRecName");
        }

        /// <summary>
        /// The id and key are stored and partitions invalidated before NotifyToCusNidChanged runs,
        /// so the Recompute inside it works from the new customer and fresh partitions.
        /// </summary>
        public Int32 ToCusNid
        {
            get { return f.ToCusNid; }
            set
            {
                if (value != f.ToCusNid)
                {
                    f.ToCusNid = value;
                    toCusRecKey = _databaseCache.GetCusRecKey(value);
                    InvalidatePartitions();
                    NotifyToCusNidChanged();
                }
            }
        }

        /// <summary>
        /// Equipment changes only sync the key and notify; there is no recompute or partition
        /// effect.
        /// </summary>
        public Int32 ToEquipNid
        {
            get { return f.ToEquipNid; }
            set
            {
                if (value != f.ToEquipNid)
                {
                    f.ToEquipNid = value;
                    toEquipRecKey = _databaseCache.GetEquipRecKey(value);
                    NotifyToEquipNidChanged();
                }
            }
        }
        /// <summary>
        /// Mirrors ToCusNid from the key side: the id resolved from the key is written to f, then
        /// partitions are invalidated before the notifier recomputes.
        /// </summary>
        public string ToCusRecKey
        {
            get { return toCusRecKey; }
            set
            {
                if (value != toCusRecKey)
                {
                    toCusRecKey = value;
                    f.ToCusNid = _databaseCache.GetCusRecNid(toCusRecKey);
                    InvalidatePartitions();
                    NotifyToCusNidChanged();
                }
            }
        }
        /// <summary>
        /// Uses the same fallback as the other name properties when the customer id is 0.
        /// </summary>
        public string ToCusRecName
        {
            get
            {
                if (f.ToCusNid == 0)
                {
                    return toCusRecKey != null && toCusRecKey.Length != 0 ? string.Format("#{0}: NOT ON FILE", toCusRecKey) : ""; //getting used in combo box. *Don't* revert to null.
                }
                else
                    return _databaseCache.GetCusRecName(f.ToCusNid);
            }
        }

        /// <summary>
        /// Mirrors ToEquipNid from the key side, writing the resolved id straight to f.
        /// </summary>
        public string ToEquipRecKey
        {
            get { return toEquipRecKey; }
            set
            {
                if (value != toEquipRecKey)
                {
                    toEquipRecKey = value;
                    f.ToEquipNid = _databaseCache.GetEquipRecNid(toEquipRecKey);
                    NotifyToEquipNidChanged();
                }
            }
        }
        /// <summary>
        /// Uses the same fallback as the other name properties when the equipment id is 0.
        /// </summary>
        public string ToEquipRecName
        {
            get
            {
                if (f.ToEquipNid == 0)
                {
                    return toEquipRecKey != null && toEquipRecKey.Length != 0 ? string.Format("#{0}: NOT ON FILE", toEquipRecKey) : ""; //getting used in combo box. *Don't* revert to null.
                }
                else
                    return _databaseCache.GetEquipRecName(f.ToEquipNid);
            }
        }

        /// <summary>
        /// This and the next two properties are plain change-checked setters that only raise their
        /// own notification.
        /// </summary>
        public bool IsSaleToPrivateAgent
        {
            get { return f.IsSaleToPrivateAgent; }
            set
            {
                if (f.IsSaleToPrivateAgent != value)
                {
                    f.IsSaleToPrivateAgent = value;
                    NotifyPropertyChanged("IsSaleToPrivateAgent");
                }
            }
        }

        public bool IsSaleViaPrivateAgent
        {
            get { return f.IsSaleViaPrivateAgent; }
            set
            {
                if (f.IsSaleViaPrivateAgent != value)
                {
                    f.IsSaleViaPrivateAgent = value;
                    NotifyPropertyChanged("IsSaleViaPrivateAgent");
                }
            }
        }

        public Int32 PrivateAgentsPurchaseTicketNumber
        {
            get { return f.PrivateAgentsPurchaseTicketNumber; }
            set
            {
                if (f.PrivateAgentsPurchaseTicketNumber != value)
                {
                    f.PrivateAgentsPurchaseTicketNumber = value;
                    NotifyPropertyChanged("PrivateAgentsPurchaseTicketNumber");
                }
            }
        }

        /// <summary>
        /// Set to true by any edit through the Ship* setters, and cleared only by
        /// ResetShippingAddress among the code shown.
        /// </summary>
        public bool IsShipAddressOverridden
        {
            get { return f.IsShipAddressOverridden; }
            set
            {
                if (value != f.IsShipAddressOverridden)
                {
                    f.IsShipAddressOverridden = value;
                    NotifyPropertyChanged("IsShipAddressOverridden");
                }
            }
        }

        /// <summary>
        /// Each Ship* setter marks the address as overridden on a real change. Code that loads the
        /// customer's address has to write f directly, as ResetShippingAddress does, to avoid
        /// setting the flag.
        /// </summary>
        public String ShipAdr1
        {
            get { return f.ShipAdr1; }
            set
            {
                if (value != f.ShipAdr1)
                {
                    f.ShipAdr1 = value;
                    NotifyPropertyChanged("ShipAdr1");
                    IsShipAddressOverridden = true;
                }
            }
        }

        public String ShipAdr2
        {
            get { return f.ShipAdr2; }
            set
            {
                if (value != f.ShipAdr2)
                {
                    f.ShipAdr2 = value;
                    NotifyPropertyChanged("ShipAdr2");
                    IsShipAddressOverridden = true;
                }
            }
        }
        public String ShipCity
        {
            get { return f.ShipCity; }
            set
            {
                if (value != f.ShipCity)
                {
                    f.ShipCity = value;
                    NotifyPropertyChanged("ShipCity");
                    IsShipAddressOverridden = true;
                }
            }
        }
        public String ShipState
        {
            get { return f.ShipState; }
            set
            {
                if (value != f.ShipState)
                {
                    f.ShipState = value;
                    NotifyPropertyChanged("ShipState");
                    IsShipAddressOverridden = true;
                }
            }
        }
        public String ShipZip
        {
            get { return f.ShipZip; }
            set
            {
                if (value != f.ShipZip)
                {
                    f.ShipZip = value;
                    NotifyPropertyChanged("ShipZip");
                    IsShipAddressOverridden = true;
                }
            }
        }

        /// <summary>
        /// Raises the id, key and name notifications for the distributor, then accumulates computed
        /// fields.
        /// </summary>
        private void NotifyFromDistributorNidChanged()
        {
            NotifyPropertyChanged("FromDistributorNid");
            NotifyPropertyChanged("FromDistributorRecKey");
            NotifyPropertyChanged("FromDistributorRecName");

            AccumulateComputedFields(); //some accumulated fields are specific to a1 from cus headquarters, so changing the fromdistnid means recalc is neeeded
        }

        /// <summary>
        /// The distributor's record key is looked up through the customer cache (GetCusRecKey), so
        /// its id lives in the same table as ToCusNid.
        /// </summary>
        public Int32 FromDistributorNid
        {
            get { return f.FromDistributorNid; }
            set
            {
                if (value != f.FromDistributorNid)
                {
                    f.FromDistributorNid = value;
                    fromDistributorRecKey = _databaseCache.GetCusRecKey(value);
                    NotifyFromDistributorNidChanged();
                }
            }
        }

        /// <summary>
        /// Mirrors FromDistributorNid from the key side, resolving the id through GetCusRecNid.
        /// </summary>
        public string FromDistributorRecKey
        {
            get { return fromDistributorRecKey; }
            set
            {
                if (value != fromDistributorRecKey)
                {
                    fromDistributorRecKey = value;
                    f.FromDistributorNid = _databaseCache.GetCusRecNid(fromDistributorRecKey);
                    NotifyFromDistributorNidChanged();
                }
            }
        }
        /// <summary>
        /// Uses the same fallback as the other name properties, with the name read from the
        /// customer cache.
        /// </summary>
        public string FromDistributorRecName
        {
            get
            {
                if (f.FromDistributorNid == 0)
                {
                    return fromDistributorRecKey != null && fromDistributorRecKey.Length != 0 ? string.Format("#{0}: NOT ON FILE", fromDistributorRecKey) : ""; //getting used in combo box. *Don't* revert to null.
                }
                else
                    return _databaseCache.GetCusRecName(f.FromDistributorNid);
            }
        }
    }
}
