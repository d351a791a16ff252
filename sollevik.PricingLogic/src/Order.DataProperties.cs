using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Xml.Linq;
#if !CF
using System.ComponentModel;
#endif

namespace sollevik.PricingLogic
{
	/// <summary>
	/// This is the main Order class for holding and managing order data. This class is serializable to XML 
	/// for storage in the PhoneServer DB and for transfer from Driver to Server.
	/// </summary>
	public partial class Order : INotifyPropertyChanged, IDrCrOrder
	{
		#region Data properties that are serialized to an Order XML file

		/// <summary>
		/// Can be set to "delivery", "count_only", or "sales_report" to indicate what this Order is
		/// </summary>
		public eOrderType OrderType { get; set; }

		/// <summary>
		/// Returns whether the current Order was one which was downloaded at some point from the Server and therefore has a lot
		/// of legacy logic concerning its Order lines and various data returned by the Calc on the Server.
		/// 
		/// This is really important to note, because it will cause GetOrderLinesWithPrices (on the Server) to * not * apply
		/// Credit Invoices to Orders in this mode.  Due to the sequence of calls that happens on the Server's driver page, the Driver app
		/// will subsequent to downloading such an Order do an XmlCalc, thus recalculating prices.  If the Driver's changes to this order
		/// are delivered and stored to a new revision, the new revision ALSO needs to have Credit Invoices applied to it, so we must
		/// render the new revision calculation capable of applying the Credit Invoices RAW, whereas prior, the Server applied Credit Invoices
		/// to the *old* revision, meaning the additional changes that would need the Credit Invoices to be applied to the new revision never got this application.
		/// 
		/// Note that if Credit Invoices have an expiration date, we still need to check (on the Server) to make sure that those resulting Credit Invoices are allowed to be
		/// applied on the day of delivery.
		/// </summary>
		public bool IsDeliveringADownloadedOrder
		{
			get { return OrderType == eOrderType.DeliveryOfDownloadedOrder || OrderType == eOrderType.DownloadedOrderToBeDelivered; }
		}

		/// <summary>
		/// If this Order is a summary order then this will be a positive value corresponding to number of invoices summarized to this order
		/// </summary>
		public int NumberSummarized { get; set; }

		/// <summary>
		/// If the order has been summarized then this number will be the Order number of the summary order
		/// </summary>
		public int SummaryOrderNumber { get; set; }

		/// <summary>
		/// This is a u16-encoded list of nids and quantities that this order had when it was last recomputed, and is the basis for auto-reloading the Order
		/// when recalc'ing invoices.
		/// 
		/// If you need to lookup the Item Nids in this string, you must use NumberEncoding.Unescape, which does the
		/// proper UTF8-to-UFT16 decoding - C#'s "JSON_Parse" function will incorrectly decode the string into UTF8 which
		/// will break everything.
		/// </summary>
		public string SerializedItems { get; set; }

		/// <summary>
		/// The reason this order was pushed off, if it was pushed off
		/// </summary>
		public string PushOffReason
		{
			get => _pushOffReason ?? "";
			set => _pushOffReason = value;
		}

		/// <summary>
		/// The reason this order was voided, if it was voided
		/// </summary>
		public string VoidReason
		{
			get => _voidReason ?? "";
			set => _voidReason = value;
		}

		/// <summary>
		/// time order was entered
		/// </summary>
		public DateTime EntryTime { get; set; }

		/// <summary>
		/// Date the order was pushed off
		/// </summary>
		public DateTime PushOffDate { get; set; }

		/// <summary>
		/// Gross amount of bill
		/// </summary>
		public decimal TotalGross { get; set; }

		/// <summary>
		/// total value of deposit including carrier deposit
		/// </summary>
		public decimal TotalDeposit { get; set; }

		/// <summary>
		/// total value of deposits actually collected at the point of sale
		/// </summary>
		public decimal TotalCollectedDeposit { get; set; }

		/// <summary>
		/// total value of deposits used to pay for the order - for reporting sales as business transaction, not substantive transaction
		/// </summary>
		public decimal TotalRedeemedDeposit { get; set; }

		/// <summary>
		/// total after discount
		/// </summary>
		public decimal TotalGrossLessDisc { get; set; }

		/// <summary>
		/// total before tax
		/// </summary>
		public decimal TotalBeforeTax { get; set; }

		/// <summary>
		/// total value after tax, deposits, and discounts
		/// </summary>
		public decimal TotalDue { get; set; }

		/// <summary>
		/// whether this order is on hold
		/// </summary>
		public bool HeldStatus { get; set; }

		/// <summary>
		/// whether this order is on hold, as manually overridden or not
		/// </summary>
		public bool ManualHold { get; set; }

		/// <summary>
		/// true if the order has been delivered
		/// </summary>
		public bool DeliveredStatus { get; set; }

		/// <summary>
		/// true if order items have been changed and calculation has not yet been done to determine that true sum
		/// 
		/// This is persisted to Driver XML when transferring orders, but is removed when storing orders in db on Server
		/// </summary>
		public bool DoRecalcFlag { get; set; }

		/// <summary>
		/// true if the order invoice was printed on the driver as a combined form because multiple customers were on truck when the customer signed
		/// this is recorded in the database so that the reports can know to check dtl_order for cus_nid if this order was a combined invoice
		/// </summary>
		public bool UsedCombinedForm { get; set; }

		/// <summary>
		/// true if the order was retrieved from db and set on the driver, false if created on the driver
		/// this is used to suppress editing of payment method, and entry of payment amount on reprint
		/// </summary>
		public bool IsExistingOrder { get; set; }

		/// <summary>
		/// true if the use printed the review invoice, false otherwise
		/// </summary>
		public bool PrintedReviewInvoice { get; set; }

		/// <summary>
		/// true if the returns processed on the driver were validated as matching the original return or returns
		/// 
		/// This status needs to be reset to false if a user goes back through the order removing returns and rejecting a validation
		/// override
		/// </summary>
		public bool ReturnsValidated
		{
			get;
			set;
		}

		/// <summary>
		/// the amount expected to be paid on account
		/// </summary>
		public Decimal? POAExpected
		{
			get;
			set;
		}

		/// <summary>
		/// Means to include any charges that the Charge Order contains into the Total Due of this Order
		/// </summary>
		public bool IncludeChargeOrderInTotalDue
		{
			get;
			set;
		}

		/// <summary>
		/// List of orders that this Order has been credit applied to
		/// </summary>
		public List<CreditInvoiceApply> OrdersCreditInvoiceAppliedTo
		{
			get;
			set;
		}

		#endregion

		/// <summary>
		/// Computes whether this order should be auto held due to missing survey based on the parameters given
		/// </summary>
		/// <returns>true if the hold status was changed</returns>
		public bool SetAutoHoldDueToMissingSurvey(bool autoHold)
		{
			if (ManualHold)
				return false;	// Don't change auto hold status if held manually

			if (autoHold)
			{
				if (IsVoided)
					autoHold = false;		// Don't set an auto hold if this is a voided order
				else if (ToEquipNid != 0)
					autoHold = false;		// Don't set an auto hold if this is a transfer (not equip)
				else if (IsDelivered)
					autoHold = false;		// Don't set an auto hold if this order is delivered
				else if (!string.IsNullOrEmpty(PushOffReason))
					autoHold = false;		// Don't set an auto hold if this order is pushed off
				else if (OrderType == eOrderType.OrderRequest)
					autoHold = false;		// Don't set an auto hold if this order is an order request
				else
					autoHold = true;
			}
			else
				autoHold = false;

			if (HeldStatus == autoHold)
				return false;  // status was not changed

			HeldStatus = autoHold;

			return true;
		}

		/// <summary>
		/// Returns true if this Order's pick list has already had its changes merged by the server (or has been picked previously
		/// via some other means, e.g. PhoneOrder or direct edits to the Order) or false otherwise
		/// </summary>
		public bool IsAlreadyPickedOrProcessedByOrdersToLoads
		{
			get
			{
				if (IsNewOrder)
					return false;
				if (ProcessedByOrdersToLoads)
					return true;
				if (f.WaitingForWhat == WaitingForWhat.WaitingForPickList)
					return false;
				return true;
			}
		}

		/// <summary>
		/// Returns true if a route order needs to be committed to the warehouse using OTL-style rules, otherwise false
		/// </summary>
		/// <param name="CommitEmptyOrders">If an Order Request from the phone yields an order with no products on it (e.g. only service fees),
		/// set this to true to cause the Order to be considered to need committing (useful for the legacy OTL stage path only - this behavior is NOT desired for
		/// Orders to Loads)</param>
		/// <returns></returns>
		public bool NeedsOTLCommit(bool CommitEmptyOrders)
		{
			if (IsAlreadyPicked && WhseNid != 0)
			{
				return false;												// if this order has already been picked from the stock then we should not process it into the warehouse
			}
			else if (	IsVoided == false						&&			// Not void
						IsDelivered == false					&&			// Not delivered
						DrvEmpNid != 0							&&			// There must be a driver tied to order
						SummaryTransferTicketNumber == 0		&&			// Not part of a summary
						HotShotTransferOutTicketNumber == 0		&&			// Not part of a hot shot outbound load
						TrkNid != 0								&&			// Must be loaded to a truck
						ProcessedByOrdersToLoads == false		&&			// Not committed already (either OTL or otherwise)
						OTLCommitByNid == 0						&&			// Not committed already (shortly after failed or otherwise) then on the server
						orderLines.Any())								// Must have line items
			{
				if (CommitEmptyOrders)
				{
					return true;
				}
				else
				{
					// Must not be entirely charge only lines
					return this.orderLines.Any(x => x.IsBillingCode == false && x.QtyShipped > 0);
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true if this order was sourced from a warehouse (e.g. drawn from the stock)
		/// </summary>
		public bool IsSourcedFromWarehouse
		{
			get
			{
				return TrkNid == 0 && WhseNid != 0;
			}
		}

		/// <summary>
		/// Given a new and otherwise unparented OrderLine, add it to the Order either at the end, or directly after a given existing
		/// OrderLine in the OrderLine list.  If newOrderLine is a discount-only line for the same item as afterOrderLine and has no
		/// grouping tag yet, it joins the grouping tag of afterOrderLine.
		/// </summary>
		/// <param name="newOrderLine">The other new OrderLine to add</param>
		/// <param name="afterOrderLine">An existing OrderLine after which the other line will be inserted, or null to put the line at the beginning</param>
		/// <returns>The added OrderLine (that was the parameter of this method)</returns>
		public OrderLine AddOrderLineCore(OrderLine newOrderLine, OrderLine afterOrderLine)
		{
			try
			{
				newOrderLine.Parent = this;
				newOrderLine.IsBillAndHold = this.IsBillAndHold;

				if (afterOrderLine != null && !newOrderLine.ChildLineGroupingTag.HasValue && newOrderLine.IsDiscountOnlyLine &&
					afterOrderLine.ItemNid == newOrderLine.ItemNid)
				{
					// Force early stamping of the grouping tag
					short groupTag = this.StampGroupTagOnLineIfNeeded(afterOrderLine);		// Ensure old line is stamped
					newOrderLine.ChildLineGroupingTag = groupTag;	// New order line will participate in the group with the old line
				}

				// Finish prepping the new OrderLine
				newOrderLine.EndConstructor();

				// Now insert the line in the correct place based on what the caller tells us
				if (orderLines.Count == 0)
					orderLines.Add(newOrderLine);
				else if (afterOrderLine == null)
					orderLines.Insert(0, newOrderLine);
				else if (ReferenceEquals(afterOrderLine, orderLines[orderLines.Count - 1]))
					orderLines.Add(newOrderLine);
				else
				{
					int IndexOfInsertionPoint = orderLines.IndexOf(afterOrderLine);
					orderLines.Insert(IndexOfInsertionPoint + 1, newOrderLine);
				}


				ResetSequences();

				if (this.stateOfConstruction != eStateOfConstruction.Constructed)
				{
					// Probably an Order we deserialized from XML on the server side, forget about recompute / resync
					newOrderLine.TicketCommand += this.OrderLine_ticketCommand;
					return newOrderLine;
				}

				// Partitioning system must invalidate its partitions for this change
				if (!this.IsPutBuyXGetYOnTwoLinesRunning)
				{
					this.InvalidatePartitions();
				}

				if (this.IsInsideBeginLoad)
				{
					// Propagate any nested change notifications to the new OrderLine
					for (int i = 0; i < this.ChangeNesting; i++)
						newOrderLine.BeginLoad();
				}

				newOrderLine.TicketCommand += this.OrderLine_ticketCommand;

				if(!this.IsPutBuyXGetYOnTwoLinesRunning)
				{
					this.Recompute();
				}

				return newOrderLine;
			}
			catch (Exception ex)
			{
				throw new Exception(String.Format("Order #{0} OrderLine #{1}: LineItemNid={2} ItemNid={3}: {4}", this.OrderNumber,
					this.orderLines.Count, newOrderLine.LineItemNid, newOrderLine.ItemNid,
					ex.Message), ex);
			}
		}

		/// <summary>
		/// Adds a new OrderLine of an item selected by ItemNid, quantity ordered, and quantity shipped
		/// </summary>
		/// <param name="itemNid">The ItemNid of the item to add.  The item must be a sellable Item</param>
		/// <param name="qtyOrdered">Quantity to order</param>
		/// <param name="qtyShipped">Quantity to ship (deliver) immediately to the customer</param>
		public OrderLine AddOrderLine(int itemNid, int qtyOrdered, int qtyShipped)
		{
			OrderLine newOrderLine = new OrderLine(_databaseCache) { ItemNid = itemNid, QtyOrdered = qtyOrdered, QtyShipped = qtyShipped };

			return AddOrderLine(newOrderLine);
		}

		/// <summary>
		/// Adds a new one-line being a manually-entered discount
		/// </summary>
		/// <param name="ItemNid">The ItmeNid of the returnable row this discount applies to</param>
		/// <param name="QtyDiscounted">The number of the returnable row to discount</param>
		/// <param name="PromoNid">The PromoNid of this discount (required)</param>
		/// <param name="UnitDisc">The per-unit value of the discount</param>
		/// <param name="RebateAmount">The total rebate receivable on the basis of this discount line</param>
		/// <param name="GroupingTag">The grouping tag value to use</param>
		public OrderLine AddManualDiscountOnlyLine(int ItemNid, int QtyDiscounted, int PromoNid, decimal UnitDisc, decimal RebateAmount, short? GroupingTag)
		{
			return AddDiscountOnlyLine(ItemNid, QtyDiscounted, PromoNid, UnitDisc, RebateAmount, IsManual: true, GroupingTag: GroupingTag);
		}

		/// <summary>
		/// Adds a new one-line immoveable discount
		/// </summary>
		/// <param name="ItemNid">The ItmeNid of the returnable row this discount applies to</param>
		/// <param name="QtyDiscounted">The number of the returnable row to discount</param>
		/// <param name="PromoNid">The PromoNid of this discount (required)</param>
		/// <param name="UnitDisc">The per-unit value of the discount</param>
		/// <param name="RebateAmount">The total rebate receivable on the basis of this discount line</param>
		/// <param name="IsManual">true if this is a manual discount, false otherwise</param>
		/// <param name="GroupingTag">The grouping tag value to use, or null to use zero</param>
		public OrderLine AddDiscountOnlyLine(int ItemNid, int QtyDiscounted, int PromoNid, decimal UnitDisc, decimal RebateAmount, bool IsManual, short? GroupingTag)
		{
			OrderLine newLine = OrderLine.GetDiscountOnlyOrderLine(this._databaseCache, ItemNid, QtyDiscounted, PromoNid, UnitDisc, RebateAmount, IsManual, GroupingTag);

			return AddOrderLine(newLine);
		}

		public short StampGroupTagOnLineIfNeeded(OrderLine line)
		{
			if (!line.ChildLineGroupingTag.HasValue)
			{
				short maxGroupTag = this.OrderLines.Max(x => x.ChildLineGroupingTag ?? 0);
				line.ChildLineGroupingTag = (short)(maxGroupTag + 1);
			}
			return line.ChildLineGroupingTag.Value;
		}
		public void SetDeliveryQty(int ItemNid, int NewQtyToDeliver)
		{
			SetDeliveryQty(ItemNid, NewQtyToDeliver, (int?)null);
		}

		public void SetDeliveryQty(int ItemNid, int NewQtyToDeliver, int? ItemWriteoffNid)
		{
			SetDeliveryQty(ItemNid, NewQtyToDeliver, (int?)null, ItemWriteoffNid);
		}

		public void SetDeliveryQty(int itemNid, int newQtyToDeliver, int? newQtyCloseDateToDeliver, int? itemWriteoffNid)
		{
			if (newQtyToDeliver < 0)
				throw new Exception(String.Format("OrderNumber={0} ItemNid={1}: You cannot set the new delivery quantity to a negative number: {2}", OrderNumber, itemNid, newQtyToDeliver));

			if (newQtyCloseDateToDeliver < 0)
				throw new Exception(String.Format("OrderNumber={0} ItemNid={1}: You cannot set the new delivery quantity to a negative number: {2}", OrderNumber, itemNid, newQtyCloseDateToDeliver));

			foreach (OrderLine line in this.orderLines.Where(x => x.QtyOrdered < 0 && x.QtyShipped > 0 || x.QtyOrdered > 0 && x.QtyShipped < 0))
				line.QtyOrdered = 0;
			foreach (OrderLine line in this.orderLines.Where(x => x.QtyCloseDateRequested.HasValue).Where(x => (x.QtyCloseDateRequested < 0 && x.QtyCloseDateShipped > 0) || (x.QtyCloseDateRequested > 0 && x.QtyCloseDateShipped < 0)))
				line.QtyCloseDateRequested = 0;

			OrderLine[] matchingLines = (from x in this.orderLines
										 where x.ItemNid == itemNid && GetQtyWantedOnThisLine(x) >= 0 && x.IsDiscountOnlyLine == false
										 select x).ToArray();

			if (!matchingLines.Any())
			{
				if (newQtyToDeliver == 0)
					return;		// Just clearing it out, not really needed if there were no matching lines

				throw new Exception(String.Format("OrderNumber={0} ItemNid={1}: Setting new delivery quantity to {2} failed because there are no non-pickup OrderLines for the ItemNid, or they are all discount-only lines",
					this.OrderNumber, itemNid, newQtyToDeliver));
			}

			BeginLoad();

			// Lines with the highest close-date quantity wanted are filled first
			foreach (OrderLine line in (from x in matchingLines orderby GetQtyCloseDateWantedOnThisLine(x) ?? 0 descending select x))
			{
				if (newQtyCloseDateToDeliver != null)
				{
					var QtyCloseDateWantedOnThisLine = GetQtyCloseDateWantedOnThisLine(line);
					if (QtyCloseDateWantedOnThisLine != null)
					{
						int howMuchCloseDateLeftOnTheLine = QtyCloseDateWantedOnThisLine.Value;
						int howMuchCloseDateToDeliverOnThisLine = Math.Min(newQtyCloseDateToDeliver.Value, howMuchCloseDateLeftOnTheLine);
						if (line.QtyCloseDateShipped != howMuchCloseDateToDeliverOnThisLine)  // Inventory hit and data pollution prevention
							line.QtyCloseDateShipped = howMuchCloseDateToDeliverOnThisLine;
						newQtyCloseDateToDeliver -= howMuchCloseDateToDeliverOnThisLine;
					}
				}

				int howMuchLeftOnTheLine = GetQtyWantedOnThisLine(line);

				int howMuchToDeliverOnThisLine = Math.Min(newQtyToDeliver, howMuchLeftOnTheLine);

				if (line.QtyShipped != howMuchToDeliverOnThisLine)	// Inventory hit and data pollution prevention
				{
					line.QtyShipped = howMuchToDeliverOnThisLine;
					if (itemWriteoffNid != null)
						line.SetDeliveryAdjustmentReason(itemWriteoffNid.Value);
				}

				newQtyToDeliver -= howMuchToDeliverOnThisLine;
				if (line.ItemWriteoffNid != 0 && line.QtyOrdered != 0 && line.QtyOrdered == line.QtyShipped)
					line.SetDeliveryAdjustmentReason(0);
			}

			if (newQtyToDeliver != 0)
			{
				// We still have some extra left to stuff somewhere, put it on the first line
				matchingLines.First().QtyShipped += newQtyToDeliver;
				newQtyToDeliver = 0;
			}

			if (newQtyCloseDateToDeliver != null && newQtyCloseDateToDeliver != 0)
			{
				var orderLineRadm = (matchingLines.FirstOrDefault(x => GetQtyCloseDateWantedOnThisLine(x) != null) ?? matchingLines.First());
				orderLineRadm.QtyCloseDateShipped = (orderLineRadm.QtyCloseDateShipped ?? 0) + newQtyCloseDateToDeliver.Value;
				newQtyCloseDateToDeliver = 0;
			}

			EndLoad();
		}
		private static int GetQtyWantedOnThisLine(OrderLine ln)
		{
			if (ln.QtyOrdered != 0)
				return ln.QtyOrdered;
			else // Intentionally not checking if ShippedQty is zero also so we can modify returns to be 0 or -1
				return ln.QtyShipped;
		}

		private static int? GetQtyCloseDateWantedOnThisLine(OrderLine ln)
		{
			if (ln.QtyCloseDateRequested != null && ln.QtyCloseDateRequested != 0)
				return ln.QtyCloseDateRequested.Value;
			return ln.QtyCloseDateShipped;
		}

		/// <summary>
		/// Adds a new OrderLine which is simply a note.  This type of OrderLine has the "note" set to the value of the parameter
		/// "note" and no other price-changing properties set
		/// </summary>
		/// <param name="note">String to use as the note (line item description) for this OrderLine when printed on invoices</param>
		public OrderLine AddNoteLine(string note)
		{
			OrderLine nn = new OrderLine(_databaseCache) { ItemRecName = note };

			return AddOrderLine(nn);
		}

		/// <summary>
		/// Adds a new OrderLine which is simply a note.  This line will come after the "afterLine" in the sequence of OrderLines.  Using this method
		/// the note will be added with the same uniqifier as the afterLine.
		/// </summary>
		/// <param name="note">String to use as the note (line item description) for this OrderLine when printed on invoices</param>
		/// <param name="afterLine">The existing OrderLine after which this new OrderLine will be inserted</param>
		public OrderLine AddNoteLineAfterLine(string note, OrderLine afterLine)
		{
			return AddNoteLineAfterLine(note, afterLine.Uniqueifier, afterLine);
		}

		public OrderLine AddNoteLineAfterLine(string note, int uniqueifier, OrderLine afterLineOrNull)
		{
			OrderLine nn = new OrderLine(_databaseCache) { ItemRecName = note, Uniqueifier = uniqueifier };

			return AddOrderLine(nn, afterLineOrNull);
		}

		public OrderLine AddOrderLine(OrderLine newOrderLine, OrderLine afterOrderLine)
		{
			return AddOrderLineCore(newOrderLine, afterOrderLine);
		}

		/// <summary>
		/// Returns the set of Item NIDs for all entities sellable under sales and return distribution (SellableAndReturnableItemNids)
		/// </summary>
		/// <returns>The set of Item NIDs for sales and return distribution items</returns>
		public RecNidSet GetHandheldEligibleNids()
		{
			return new RecNidSet(SellableAndReturnableItemNids);
		}

		/// <summary>
		/// string represenation of the order
		/// </summary>
		override public string ToString()
		{
			System.Collections.Generic.List<String> LineStrings = new List<string>();

			foreach (OrderLine ln in orderLines)
			{
				LineStrings.Add(ln.ToString());
			}

			return string.Format("Order {0}: {1}\r\n{2}", OrderNumber, _databaseCache.GetCusRecName(ToCusNid), string.Join("\r\n", LineStrings.ToArray()));
		}

		public RecNidSet SellableItemNids
		{
			get
			{
				return this.OrderCalculatorCache.SellableItemNids;
			}
		}
		public RecNidSet SellableAndReturnableItemNids
		{
			get
			{
				return this.OrderCalculatorCache.SellableAndReturnableItemNids;
			}
		}

		#region Signatures

		/// <summary>
		/// This is the byte serialization data for the signature from the signature pad or the PDA touch screen (same type of data)
		/// </summary>
		public byte[] SignatureBytes
		{
			get { return signatureBytes; }
			set { this.signatureBytes = value; this.NotifyPropertyChanged("SignatureBytes"); }
		}

		/// <summary>
		/// This is the serialization data for the signature when vectors are used, to make the signature adapt to different display sizes.
		/// </summary>
		public SignatureVector[] SignatureVectors
		{
			get { return this.signatureVectors; }
			set { this.signatureVectors = value; this.NotifyPropertyChanged("SignatureVectors"); }
		}

		/// <summary>
		/// This is the byte serialization data for the signature from the signature pad or the PDA touch screen (same type of data) from the driver
		/// </summary>
		public byte[] DriverSignatureBytes
		{
			get { return driverSignatureBytes; }
			set { this.driverSignatureBytes = value; this.NotifyPropertyChanged("DriverSignatureBytes"); }
		}

		/// <summary>
		/// This is the serialization data for the signature when vectors are used, to make the signature adapt to different display sizes. From the driver.
		/// </summary>
		public SignatureVector[] DriverSignatureVectors
		{
			get { return this.driverSignatureVectors; }
			set { this.driverSignatureVectors = value; this.NotifyPropertyChanged("DriverSignatureVectors"); }
		}
		#endregion

		#region Buy X Get Schemes

		/// <summary>
		/// Puts all the Buy X Get Y One Line Schemes on this order on two lines
		/// </summary>
		public void PutBuyXGetYOnTwoLines()
		{
			// See if we need to even do anything
			if(!this.RequiresSplitLines())
			{
				return;
			}

			try
			{
				this.IsPutBuyXGetYOnTwoLinesRunning = true;
				this.orderLines.RaiseListChangedEvents = false;
				
				List<OrderLine> sitelines = new List<OrderLine>(this.orderLines);

				for (int index = this.orderLines.Count() - 1; index >= 0; index--)
				{
					OrderLine line = sitelines[index];
					if (this.LineEligibleForSplitting(line))
					{
						OrderLine newLine = this.SplitOrderLine(line);
						this.InsertOrderLine(index, newLine);
					}
					else
					{
						// Assign a merge sequence to prevent non-paired lines from ever getting mashed together
						line.MergeSequenceTag = -1;
					}
				}
			}
			finally
			{
				this.orderLines.RaiseListChangedEvents = true;
				this.orderLines.ResetBindings();
				this.IsPutBuyXGetYOnTwoLinesRunning = false;
			}
		}

		private bool RequiresSplitLines()
		{
			return this.orderLines.Any(line => this.LineEligibleForSplitting(line));
		}

		/// <summary>
		/// Puts all Buy X Get Y One Line Schemes on this order on one line
		/// </summary>
		public void PutBuyXGetYOnOneLine()
		{
			try
			{
				this.IsPutBuyXGetYOnOneLineRunning = true;
				this.orderLines.RaiseListChangedEvents = false;
				List<OrderLine> linesToRemove = new List<OrderLine>();

				OrderLine prevLine = null;


				// on server side, do not clear merge sequence tags.
				// we need courier picks to not be considred mergable
				// we need to look for a mergesequencetag on every line to know if server side 
				bool areTheMergeSequenceTagsAllSet = this.orderLines.All(l => l.MergeSequenceTag.HasValue);
				
				foreach (OrderLine line in this.orderLines)
				{
					// Explicitly exclude discount-only lines from consideration
					if (!line.IsDiscountOnlyLine) 
					{
						OrderLine sampleLine = null;
						OrderLine shipLine = null;

						if (areTheMergeSequenceTagsAllSet && LinesEligibleForMerging(prevLine, line)
							|| !areTheMergeSequenceTagsAllSet && this.LegacyLinesEligibleForMerging(prevLine, line))
						{
							
							//-- order them line sample first, ship second
							if (line.UnitDisc == 0 || line.AutoFreeGoodsLine == false)
							{
								sampleLine = line;
								shipLine = prevLine;
							}

							else
							{
								sampleLine = prevLine;
								shipLine = line;
							}
						}

						if (areTheMergeSequenceTagsAllSet && LinesEligibleForMerging(prevLine, line))
						{
							this.MergeBuyXGetYLines(sampleLine, shipLine);
							linesToRemove.Add(shipLine);
						}

						else if (!areTheMergeSequenceTagsAllSet && this.LegacyLinesEligibleForMerging(prevLine, line))
						{
							this.MergeBuyXGetYLines(sampleLine, shipLine);
							linesToRemove.Add(shipLine);
						}
						
						prevLine = line;
					}
				}

				// Now remove the merged lines
				foreach(OrderLine line in linesToRemove)
				{
					this.orderLines.Remove(line);
				}
			}
			finally
			{
				this.IsPutBuyXGetYOnOneLineRunning = false;
				this.orderLines.RaiseListChangedEvents = true;
				this.orderLines.ResetBindings();
			}
		}

		public OrderLine SplitOrderLine(OrderLine line)
		{
			short mergeSequenceTag = line.MergeSequenceTag > 0 ? line.MergeSequenceTag.Value : OrderLine.GetNewMergeSequenceTag(this.OrderLines);
			OrderLine splitLine = new OrderLine(_databaseCache)
			{
				Seq = 0,
				RetailPrice = line.RetailPrice,
				ItemNid = line.ItemNid,
				BuildTo = line.BuildTo,
				RouteBookBuildTo = line.RouteBookBuildTo,
				Count = line.Count,
				IsSample = line.IsSample,
				ItemNameOverride = line.ItemNameOverride,
				ItemWriteoffNid = line.ItemWriteoffNid,
				BasePricesAndPromosOnQtyOrdered = line.BasePricesAndPromosOnQtyOrdered,
				LineItemNid = 0,
				PriceBasisNid = line.PriceBasisNid
			};

			splitLine.SetUnitPrice(line.UnitPrice, line.UnitSplitCaseCharge, line.NoPrice, line.IsManualPrice);

			splitLine.UnitDeposit = line.UnitDeposit;
			splitLine.CarrierDeposit = line.CarrierDeposit;
			splitLine.BagCredit = line.BagCredit;
			splitLine.StatePickupCredit = line.StatePickupCredit;
			splitLine.IsManualDeposit = line.IsManualDeposit;
			splitLine.UnitCost = line.UnitCost;
			splitLine.UnitCRV = line.UnitCRV;
			splitLine.ParentSlsEmpNid = line.ParentSlsEmpNid;
			splitLine.CommOverrideSlsEmpNid = line.CommOverrideSlsEmpNid;
			splitLine.CommOverrideDrvEmpNid = line.CommOverrideDrvEmpNid;
			splitLine.ParentOrderedDate = line.ParentOrderedDate;
			splitLine.CombinedFromTicket = line.CombinedFromTicket;
			splitLine.QtyShipped = line.QtyDiscounted;
			splitLine.PreservePricing = line.PreservePricing;
			splitLine.QtyShippedWhenVoided = line.QtyShippedWhenVoided > 0 ? line.QtyDiscounted : 0;
			splitLine.MergeSequenceTag = mergeSequenceTag;
			splitLine.SetPromoData(line.Promo1Nid, line.QtyDiscounted, line.UnitDisc, line.RebateAmount, line.IsManualDiscount);
			splitLine.SetPromoPlanData(ePromoPlan.CMAOnInvoice, line.CMAOnAmt ?? 0, line.CMAOnNid ?? 0);
			splitLine.SetPromoPlanData(ePromoPlan.CMAOffInvoice, line.CMAOffAmt ?? 0, line.CMAOffNid ?? 0);
			splitLine.SetPromoPlanData(ePromoPlan.CCFOnInvoice, line.CCFOnAmt ?? 0, line.CCFOnNid ?? 0);
			splitLine.SetPromoPlanData(ePromoPlan.CCFOffInvoice, line.CCFOffAmt ?? 0, line.CCFOffNid ?? 0);
			splitLine.SetPromoPlanData(ePromoPlan.CTMOnInvoice, line.CTMOnAmt ?? 0, line.CTMOnNid ?? 0);
			splitLine.SetPromoPlanData(ePromoPlan.CTMOffInvoice, line.CTMOffAmt ?? 0, line.CTMOffNid ?? 0);
			splitLine.AutoFreeGoodsLine = true;
			splitLine.IsPreferredFreeGoodLine = line.IsPreferredFreeGoodLine;

			if (line.QtyOrdered == line.QtyShipped)
			{
				line.QtyOrdered -= line.QtyDiscounted;
				line.QtyShipped -= line.QtyDiscounted;
				splitLine.QtyOrdered = (line.QtyDiscounted);
			}
			else
			{
				line.QtyShipped -= line.QtyDiscounted;
			}

			line.QtyShippedWhenVoided = line.QtyShippedWhenVoided > 0 ? line.QtyShippedWhenVoided - line.QtyDiscounted : 0;
			line.MergeSequenceTag = mergeSequenceTag;

			line.ClearPromoData();
			
			splitLine.Dr_Price = line.Dr_Price;
			splitLine.Dr_Discount = line.Dr_Discount;
			splitLine.Dr_Deposit = line.Dr_Deposit;
			splitLine.Dr_CarrierDeposit = line.Dr_CarrierDeposit;
			splitLine.Dr_BagCredit = line.Dr_BagCredit;
			splitLine.Dr_StatePickupCredit = line.Dr_StatePickupCredit;
			splitLine.Dr_RebateAmount = line.Dr_RebateAmount;
			splitLine.Dr_Cost = line.Dr_Cost;
			splitLine.Dr_ExciseTax = line.Dr_ExciseTax;
			splitLine.Dr_CityExciseTax = line.Dr_CityExciseTax;
			splitLine.Dr_CRV = line.Dr_CRV;
			splitLine.Dr_SplitCaseCharge = line.Dr_SplitCaseCharge;
			splitLine.Dr_DeliveryCharge = line.Dr_DeliveryCharge;
			splitLine.Dr_FreightCharge = line.Dr_FreightCharge;
			splitLine.Dr_CCFOffInvoice = line.Dr_CCFOffInvoice;
			splitLine.Dr_CCFOnInvoice = line.Dr_CCFOnInvoice;
			splitLine.Dr_CMAOffInvoice = line.Dr_CMAOffInvoice;
			splitLine.Dr_CMAOnInvoice = line.Dr_CMAOnInvoice;
			splitLine.Dr_CTMOffInvoice = line.Dr_CTMOffInvoice;
			splitLine.Dr_CTMOnInvoice = line.Dr_CTMOnInvoice;

			splitLine.Cr_Price = line.Cr_Price;
			splitLine.Cr_Discount = line.Cr_Discount;
			splitLine.Cr_Deposit = line.Cr_Deposit;
			splitLine.Cr_CarrierDeposit = line.Cr_CarrierDeposit;
			splitLine.Cr_BagCredit = line.Cr_BagCredit;
			splitLine.Cr_StatePickupCredit = line.Cr_StatePickupCredit;
			splitLine.Cr_RebateAmount = line.Cr_RebateAmount;
			splitLine.Cr_Cost = line.Cr_Cost;
			splitLine.Cr_ExciseTax = line.Cr_ExciseTax;
			splitLine.Cr_CityExciseTax = line.Cr_CityExciseTax;
			splitLine.Cr_CRV = line.Cr_CRV;
			splitLine.Cr_SplitCaseCharge = line.Cr_SplitCaseCharge;
			splitLine.Cr_DeliveryCharge = line.Cr_DeliveryCharge;
			splitLine.Cr_FreightCharge = line.Cr_FreightCharge;
			splitLine.Cr_CCFOffInvoice = line.Cr_CCFOffInvoice;
			splitLine.Cr_CCFOnInvoice = line.Cr_CCFOnInvoice;
			splitLine.Cr_CMAOffInvoice = line.Cr_CMAOffInvoice;
			splitLine.Cr_CMAOnInvoice = line.Cr_CMAOnInvoice;
			splitLine.Cr_CTMOffInvoice = line.Cr_CTMOffInvoice;
			splitLine.Cr_CTMOnInvoice = line.Cr_CTMOnInvoice;
			
			splitLine.Parent = line.Parent;

			return splitLine;
		}

		#endregion
	}
}
