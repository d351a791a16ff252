/*
 * Represents one counted item on a truck count ticket. It stores counted and expected quantities,
 * gives their difference, and caches the item's key, name and pack name looked up from the
 * database cache. Compute refreshes that cache, skips the lookups when ItemNid is unchanged, and
 * is deferred while changes are nested or before construction finishes. A new ItemNid runs Compute
 * and then sends the ticket a Recompute command.
 */
using System;
using System.ComponentModel;


namespace sollevik.PricingLogic
{
    public class TruckCountLine : TicketLine, INotifyPropertyChanged
    {
        /// <summary>
        /// Both are structs, so Compute can keep the old c as a separate copy to compare against.
        /// </summary>
        Fields f;        // Not bound to GUI
        ComputedFields c;  // Only has getter properties
        
        public TruckCountLine( IDatabaseCache databaseCache, int itemNid, int qtyCounted, int qtyExpected ) : this( databaseCache ) {
            this.ItemNid = itemNid;
            this.QtyCounted = qtyCounted;
            this.QtyExpected = qtyExpected;
        }

        public TruckCountLine( IDatabaseCache databaseCache )
            : base( databaseCache ) {
        }

        public override string ToString() {
            return string.Format( "{0} {1} {2} C={3}", this.ItemRecKey, this.ItemRecName, this.ItemPackName, this.QtyCounted );
        }

        #region Public accessors

        public int QtyCounted {
            get { return f.QtyCounted; }
            set {
                // Only a real change raises PropertyChanged; QtyExpected never raises it.
                if( value != f.QtyCounted ) {
                    f.QtyCounted = value;
                    this.NotifyPropertyChanged( "QtyCounted" );
                }
            }
        }

        public int QtyExpected {
            get { return f.QtyExpected; }
            set {
                f.QtyExpected = value;
            }
        }

        /// <summary>
        /// Counted minus expected: 12 counted against 10 expected gives 2, and 8 counted gives -2.
        /// </summary>
        public int QtyOS {
            get { return f.QtyCounted - f.QtyExpected; }
        }

        public string ItemRecKey {
            get { return c.ItemRecKey; }
        }

        public string ItemRecName {
            get { return c.ItemRecName; }
        }

        public string ItemPackName {
            get { return c.ItemPackName; }
        }

        
        
        #endregion // Public accessors
      
        public override void Compute() {

            // Before construction finishes nothing is computed; while changeNesting is above zero,
            // the work is only flagged as pending.
            if( !this.isFinishedConstructing ) return;

            if( this.changeNesting > 0 ) {
                this.pendingSetComputedFields = true;
                return;
            }

            ComputedFields prevFields = this.c;
            c = new ComputedFields();
            c.ItemNid = this.ItemNid;

            // Until a compute has stored values, prevFields is the default struct with ItemNid 0,
            // so any nonzero ItemNid triggers the lookups, while ItemNid 0 keeps the null strings.
            if( c.ItemNid == prevFields.ItemNid ) {
                // "Optimize" out recomputes of these database fields
                c.ItemRecKey = prevFields.ItemRecKey;
                c.ItemRecName = prevFields.ItemRecName;
                c.ItemPackName = prevFields.ItemPackName;
            } else {
                // ItemNid changed, so look them up again.
                c.ItemRecKey = this._databaseCache.GetItemRecKey( this.ItemNid );
                c.ItemRecName = this._databaseCache.GetItemRecName( this.ItemNid );
                c.ItemPackName = this._databaseCache.GetItemPackName( this.ItemNid );
            }

            // Send change notification to any bound UI controls that need to be refreshed.
            if( prevFields.ItemRecKey != c.ItemRecKey ) {
                this.NotifyDisplayPropertyChanged( "ItemRecKey" );
            }
            if( prevFields.ItemRecName != c.ItemRecName ) {
                this.NotifyDisplayPropertyChanged( "ItemRecName" );
            }
            if( prevFields.ItemPackName != c.ItemPackName ) {
                this.NotifyDisplayPropertyChanged( "ItemPackName" );
            }
        }

        /// <summary>
        /// Compute runs first, so the item text is current before the ticket is told to recompute.
        /// </summary>
        protected override void OnNewItemNid() {
            // Action to take when this.ItemNid has just been changed.  
            this.Compute();
            this.SendticketCommand( TicketLine.eTicketCommand.Recompute );
        }

        #region Privates and embelleshments

        private struct ComputedFields {
            public int ItemNid;
            public string ItemRecKey;
            public string ItemRecName;
            public string ItemPackName;
        }

        // Primary data is stored in Fields and can be modified by set()
        private struct Fields {
            public int QtyCounted;
            public int QtyExpected;
        }
        #endregion // Privates
    }
}
