using System;
using System.Collections.Generic;
using System.Linq;


namespace sollevik.PricingLogic {
	/// <summary>
	/// Trims over-committed order lines to the available stock. Subclasses decide what counts as
	/// over-committed and how much is in excess; all cuts stay in the wrapper lines until
	/// ApplyChanges.
	/// </summary>
	public abstract class OrderCut {

		#region Overcommitting Enums and Classes

		public enum CutMode { CutQtyShipped, CutQtyOrderedAndShipped };

		/// <summary>
		/// Working copy of one order line's quantities, so proposed cuts can be shown and declined
		/// without touching the order.
		/// </summary>
		public class OrderLineWithCuts {

			public OrderLine OriginalLine { get; private set; }

			public Boolean WasOvercommitted { get; internal set; }

			public Int32 CutQtyOrdered { get; set; }
			public Int32 CutQtyShipped { get; set; }
			public Int32 CutQtyBackordered { get; set; }
			public Int32 CutQtyAlreadyOnBackorder { get; set; }

			public Key99 ItemRecKey {
				get {
					return (Key99)this.OriginalLine.ItemRecKey;
				}
			}
			public String ItemRecName {
				get {
					return this.OriginalLine.ItemRecName;
				}
			}
			public Int32 QtyOrdered {
				get {
					return this.OriginalLine.QtyOrdered;
				}
			}

			/// <summary>
			/// Reading returns the shipped quantity only, but writing sets both ordered and shipped
			/// to the same value.
			/// </summary>
			public Int32 CutQtyOrderedAndShipped {
				get {
					return this.CutQtyShipped;
				}
				set {
					this.CutQtyOrdered = value;
					this.CutQtyShipped = value;
				}
			}

			public OrderLineWithCuts( OrderLine originalLine ) {
				this.OriginalLine = originalLine;
				this.WasOvercommitted = false;
				this.CutQtyOrdered = originalLine.QtyOrdered;
				this.CutQtyShipped = originalLine.QtyShipped;
				this.CutQtyBackordered = originalLine.QtyBackordered;
				this.CutQtyAlreadyOnBackorder = originalLine.QtyAlreadyOnBackorder;
			}

			internal void ApplyChanges() {
				this.OriginalLine.QtyOrdered = this.CutQtyOrdered;
				this.OriginalLine.QtyShipped = this.CutQtyShipped;
				this.OriginalLine.QtyBackordered = this.CutQtyBackordered;
				this.OriginalLine.QtyAlreadyOnBackorder = this.CutQtyAlreadyOnBackorder;
			}
		}
		#endregion // Overcommitting Enums and Classes

		#region Member Variables
		protected Order _originalOrder;    // Note: You must call ApplyChanges() to modify the original order.
		private List<OrderLineWithCuts> _linesWithCuts;
		#endregion // Member Variables

		#region Accessors
		public IEnumerable<OrderLineWithCuts> OvercommittedLines() {
			return this._linesWithCuts.Where( line => line.WasOvercommitted );
		}
		public Boolean HasSomethingToCut() {
			return this._linesWithCuts.Any( line => line.WasOvercommitted );
		}
		#endregion // Accessors

		#region Properties

		/// <summary>This is more accurately "OrderFitsTheInventory" because if an order gets an OutOfStock, the inventory is ok and we don't need to prompt to CutOrderPrompt</summary>
		public Boolean OrderIsOkByInventory { get; private set; }

		public string PromptTitle { get; private set; }
		public string PromptMessage { get; private set; }

		#endregion // Properties

		protected void Init( IDatabaseCache databaseCache, Order orderToCut, CutMode cutMode, Boolean onlyCutNewLines, int excludedProductSetNid ) {
			this._originalOrder = orderToCut;

			// Remaining excess per alt-pack family, filled on first use and reduced as each line
			// of that family is cut.
			Dictionary<int, CaseQty> excessCaseQtyHashTable = new Dictionary<int, CaseQty>();

			this._linesWithCuts =
				( from line in this._originalOrder.OrderLines
				  select new OrderLineWithCuts( line ) ).ToList();

			// Nid 0 means nothing is excluded, which gives an empty set.
			var productSetFamilyHash = excludedProductSetNid == 0 ? new RecNidSet() : databaseCache.GetProductSetAltPackFamilyNidSet( excludedProductSetNid, false );

			foreach( var cutLine in this._linesWithCuts ) {

				OrderLine originalLine = cutLine.OriginalLine;

				if( originalLine.ItemNid == 0 ) continue;
				if( !originalLine.HasInventoryImpact ) continue;
				if( originalLine.IsEmpty || originalLine.IsDunnage ) continue;

				Int32 intestingQty = this.GetIntestingQty( originalLine, cutMode );
				if( intestingQty < 0 ) {
					// Principle - this really should never happen, but if 
					// it does then throwing a fit will do no good.  
					// This order is at least as valid as what came from the database.
					continue;
				}

				if( productSetFamilyHash.Any() && productSetFamilyHash.Contains( originalLine.AltPackFamilyNid ) ) continue;

				// Lines that fit inventory are not over-committed, backordered or not, and are left out of the cut.
				if( !this.IsLineOverCommitted( originalLine ) ) {
					cutLine.CutQtyBackordered = 0;
					continue;
				}

				cutLine.WasOvercommitted = true;
				// With onlyCutNewLines, lines already saved (LineItemNid not zero) are flagged but
				// keep their quantities.
				if( !onlyCutNewLines || originalLine.LineItemNid == 0 ) {

					// Lookup excess for family
					Int32 alt_pack_family_nid = originalLine.AltPackFamilyNid;
					CachedItem item = databaseCache.GetItemInfo( originalLine.ItemNid );

					if( !excessCaseQtyHashTable.ContainsKey( alt_pack_family_nid ) ) {
						excessCaseQtyHashTable[alt_pack_family_nid] = this.GetExcessQty( orderToCut, originalLine );
					}
					CaseQty excessCaseQty = excessCaseQtyHashTable[alt_pack_family_nid];
					// Rounded up to whole units so a partial case of excess still cuts a full
					// unit.
					Int32 excessQty = item.GetIntegralQty( excessCaseQty, roundAwayFromZero: true );


					// Get whichever quantity is smaller: this item's portion of the excess quantity, or its full intesting quantity.
					Int32 intestingCutQty = Math.Min( excessQty, intestingQty );
					this.SetInterestingQty( cutLine, cutMode, intestingQty - intestingCutQty );

					// Subtract the amount we are cutting so that the next line of this item family doesn't also get cut
					// e.g. 1 case of blue peppers and 1 case of red peppers -- we don't need to cut 2 cases because
					// cutting 1 case of either blue or red might be enough (depending on alt pack settings)
					excessCaseQtyHashTable[alt_pack_family_nid] -= item.GetCaseQty( intestingCutQty );
				}

				this.ExtraOverCommitLogic( cutLine );
			}

			// Recalculate message for cutting order
			bool anythingToCut = excessCaseQtyHashTable.Any( pair => pair.Value > 0 );
			this.OrderIsOkByInventory = !anythingToCut;
			this.PromptTitle = this.GetAutoCutTitle();
			this.PromptMessage = this.GetAutoCutMessage();
		}

		/// <summary>
		/// Writes only the over-committed lines back, between BeginLoad and EndLoad so the order
		/// handles them as one batch.
		/// </summary>
		public void ApplyChanges( Boolean preserveBackorderPricing ) {
			// Note: this will generate change entries in the order's transaction log.

			this._originalOrder.BeginLoad();

			// If preserveBackorderPricing is true, we need to preserve the pricing for 
			// every order line.  And then after we finish, we need to take it back off 
			// from the lines that we didn't want to preserve.  Ugh ...
			if( preserveBackorderPricing )
				this._originalOrder.OrderLines.ForEach( x => x.PreservePricing = true );

			foreach( var line in this.OvercommittedLines() ) {
				line.ApplyChanges();
			}

			// Take the preservation back off from the lines where it's not needed.
			if( preserveBackorderPricing )
				this._originalOrder.RemoveUnneededPreservePricingBits();

			this._originalOrder.EndLoad();
		}

		#region Cut Messages
		private string GetAutoCutTitle() {
			int num_overcommitted_lines = this.OvercommittedLines().Count();
			var text_lines = eoLocale.PluralText( num_overcommitted_lines, "item", "items" );
			var order_text = this._originalOrder.IsNewOrder ? eoLocale.GetText( "the new Order" ) : eoLocale.Format( "Order #{0}", this._originalOrder.OrderNumber );
			var text_is_are = eoLocale.PluralText( num_overcommitted_lines, "is", "are" );
			return eoLocale.Format( "{0} {1} on {2} {3} over-committed.",  // example: 1 item on Order #1234 is over-committed.
						  num_overcommitted_lines, text_lines, order_text, text_is_are
				);
		}
		private string GetAutoCutMessage() {
			// Capacity 7 covers the header, up to five item lines and the overflow line.
			List<string> lines = new List<string>( 7 );
			var overcommittedLines = this.OvercommittedLines().ToArray();

			int num_lines = overcommittedLines.Length;
			var text_quantity = eoLocale.PluralText( num_lines, "change", "changes" );
			lines.Add( eoLocale.Format( "Make the following quantity {0}?", text_quantity ) );

			// Each item line shows the original ordered and shipped quantity against the cut
			// shipped quantity.
			var first_five = from overcommitted_line in overcommittedLines.Take( 5 )
							 // example:     1: 2 => 4
							 select eoLocale.Format( "{0}: {1} => {2}", overcommitted_line.OriginalLine.ItemRecName, overcommitted_line.OriginalLine.QtyOrderedAndShipped, overcommitted_line.CutQtyOrderedAndShipped );

			lines.AddRange( first_five );

			// Keep the message box length down to a few lines
			if( num_lines > 5 ) {
				int num_more = num_lines - 5;
				lines.Add( eoLocale.Format( "...and {0} more.", num_more ) ); // example:  ...and 6 more.
			}

			return String.Join( Environment.NewLine, lines.ToArray() );
		}
		#endregion // Cut Message Creators

		protected abstract Boolean IsLineOverCommitted( OrderLine originalLine );
		protected abstract CaseQty GetExcessQty( Order orderToCut, OrderLine originalLine );
		protected abstract void ExtraOverCommitLogic( OrderLineWithCuts cutLine );

		#region Everyone's Favorite Private Methods

		/// <summary>
		/// An unknown mode throws here, so a new CutMode must be added to both this method and
		/// SetInterestingQty.
		/// </summary>
		private int GetIntestingQty( OrderLine line, CutMode cutMode ) {
			switch( cutMode ) {
				case CutMode.CutQtyShipped:
					return line.QtyShipped;
				case CutMode.CutQtyOrderedAndShipped:
					return line.QtyOrderedAndShipped;
			}
			throw new Exception( String.Format( "Unexpected CutMode: {0}", cutMode ) ); // Just a sanity check here.
		}

		private void SetInterestingQty( OrderLineWithCuts line, CutMode cutMode, int qty ) {
			switch( cutMode ) {
				case CutMode.CutQtyShipped:
					line.CutQtyShipped = qty;
					break;
				case CutMode.CutQtyOrderedAndShipped:
					line.CutQtyOrderedAndShipped = qty;
					break;
				default:
					throw new Exception( String.Format( "Unexpected CutMode: {0}", cutMode ) ); // Just a sanity check here.
			}
		}
		#endregion // Everyone's Favorite Private Methods

	} // end class OrderCut
}
