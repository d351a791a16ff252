/*
 * Represents one line of a purchase ticket. Its editable prices, quantities and posting fields
 * live in one private struct, and every derived total lives in a second struct. Setters for
 * quantities and unit amounts (all except unit weight) store the value inside a BeginLoad/EndLoad
 * bracket and then call Compute. Compute rebuilds the derived struct from scratch, choosing
 * received quantity once the parent purchase has a received date and ordered quantity before that.
 * It raises change notifications only for derived values that actually moved, and it reuses item
 * key, name and pack name from the database cache while the item number stays the same. The
 * enum-based bill cost accessors map billing categories onto unit fields, and the parent purchase
 * supplies the date, PO number, ticket number and warehouse that the line reads.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;

namespace sollevik.PricingLogic {
    public class PurchaseLine : TicketLine, IDrCrPurchaseLine, INotifyPropertyChanged {

        /// <summary>
        /// Holds every value Compute derives. Compute replaces the whole struct on each run and
        /// compares it field by field with the previous copy to decide which change notifications
        /// to raise. All writes to it happen in Compute.
        /// </summary>
        struct ComputedFields {
            /// <summary>
            /// Item number that the cached key, name and pack name were looked up for. Compute
            /// compares it with the current item number to decide whether a fresh lookup is needed.
            /// </summary>
            public int ItemNid;
            public string ItemRecKey;
            public string ItemRecName;
            public string ItemPackName;
            /// <summary>
            /// Received quantity once the parent has a received date, otherwise ordered quantity.
            /// Every total below is this value times the matching unit amount.
            /// </summary>
            public int QtyReceivedOrOrdered;
            public bool IsEmptyDeposit;
            public bool IsFullDeposit;
            public decimal TotalCost;
            public decimal TotalCostComponent1;
            public decimal TotalCostComponent2;
            public decimal TotalCostComponent3;
            public decimal TotalCostComponent4;
            public decimal TotalCostComponent5;
            public decimal TotalCostComponent6;
            public decimal TotalCostComponent7;
            public decimal TotalCostComponent8;
            public decimal TotalCostComponent9;
            public decimal TotalCostComponent10;
            public decimal TotalCustomsDuty;
            public decimal TotalCustomsOtherPayments;
            public decimal TotalCustomsTax;
            public decimal TotalCustoms;
            public decimal TotalDeposit;
            public decimal TotalDisc;
            public decimal TotalExciseTax;
            public decimal TotalFreight;
            public decimal TotalPurchasePrice;
            /// <summary>
            /// Per-unit cost without deposit: purchase price minus discount, plus freight, excise,
            /// the three customs amounts and all ten cost components.
            /// </summary>
            public decimal UnitCost;
            public decimal TotalWeight;
            /// <summary>
            /// Quantity times the sum of unit cost and unit deposit, so it is the only total that
            /// combines deposit with cost.
            /// </summary>
            public decimal LineTotal;
        }

        /// <summary>
        /// Raw editable state of the line. Because it is a struct, one assignment copies all these
        /// values at once, which is how ClonePurchaseLine duplicates a line.
        /// </summary>
        struct Fields {
            public string DateCodes;
            public int Seq;
            public string ItemNameOverride;
            /// <summary>
            /// Nullable, so "no forecast" stays distinct from a forecast of zero. No derived value
            /// reads it.
            /// </summary>
            public int? QtyForecast;
            public int QtyOrdered;
            public int QtyReceived;
            public decimal UnitCostComponent1;
            public decimal UnitCostComponent2;
            public decimal UnitCostComponent3;
            public decimal UnitCostComponent4;
            public decimal UnitCostComponent5;
            public decimal UnitCostComponent6;
            public decimal UnitCostComponent7;
            public decimal UnitCostComponent8;
            public decimal UnitCostComponent9;
            public decimal UnitCostComponent10;
            public decimal UnitCustomsDuty;
            public decimal UnitCustomsOtherPayments;
            public decimal UnitCustomsTax;
            public decimal UnitDeposit;
            public decimal UnitDisc;
            public decimal UnitExciseTax;
            public decimal UnitFreight;
            public decimal UnitPurchasePrice;
            public decimal UnitWeight;
            // fields for drcr
            public int Dr_PurchasePrice;
            public int Dr_Discount;
            public int Dr_Deposit;
            public int Dr_Freight;
            public int Dr_CostComponent1;
            public int Dr_CostComponent2;
            public int Dr_CostComponent3;
            public int Dr_CostComponent4;
            public int Dr_CostComponent5;
            public int Dr_CostComponent6;
            public int Dr_CostComponent7;
            public int Dr_CostComponent8;
            public int Dr_CostComponent9;
            public int Dr_CostComponent10;
            public int Dr_ExciseTax;
            public int Dr_IntercompanyPayableIn;
            public int Dr_IntercompanyPayableOut;
            public int AccruedPayableAccountNid;
            public int IntercompanyAccruedPayableAccountNid;

            public int Cr_PurchasePrice;
            public int Cr_Discount;
            public int Cr_Deposit;
            public int Cr_Freight;
            public int Cr_CostComponent1;
            public int Cr_CostComponent2;
            public int Cr_CostComponent3;
            public int Cr_CostComponent4;
            public int Cr_CostComponent5;
            public int Cr_CostComponent6;
            public int Cr_CostComponent7;
            public int Cr_CostComponent8;
            public int Cr_CostComponent9;
            public int Cr_CostComponent10;
            public int Cr_ExciseTax;
            public int Cr_IntercompanyPayableIn;
            public int Cr_IntercompanyPayableOut;

            public bool CheckedIn;
            public string SupItemAlias;
            public bool IsReversedByOrReversesTicket;
            public string DrCrPreviewInfo;

            public int PlantNid;
        }
        /// <summary>
        /// Editable state, read and written through the properties below.
        /// </summary>
        Fields f;
        /// <summary>
        /// Derived state produced only by Compute and exposed read-only through the total
        /// properties.
        /// </summary>
        ComputedFields c;

        /// <summary>
        /// Owning purchase. Compute reads its received date, and PONum, ParentTicketNumber and
        /// ToWhseRecKey read through it, so it has to be set before any of these run. Only
        /// HasInventoryChanges checks it for null.
        /// </summary>
        internal Purchase Parent { get; set; }

        /// <summary>
        /// Passes the database cache to the base line. Compute and the ItemPackName setter look
        /// items up through _databaseCache.
        /// </summary>
        public PurchaseLine(IDatabaseCache databaseCache) : base(databaseCache) { 
        }

        /// <summary>
        /// Short text for display or debugging. For example, key K1, name Widget and 10 ordered
        /// give "K1 Widget O=10". The name comes from ItemRecName, so an override name appears
        /// instead of the cached one.
        /// </summary>
        public override string ToString() {
            return string.Format("{0} {1} O={2}", ItemRecKey, ItemRecName, QtyOrdered);
        }

        /// <summary>
        /// True only when something besides line order changed, so renumbering lines alone does not
        /// count as an edit. With no changes at all it returns false before scanning the list.
        /// </summary>
        public bool HasChangesOtherThanSequence {
            get {
                if (!HasChanges) return false;
                return this.ChangedProperties.Any(x => x != "Seq");
            }
        }

        public bool HasInventoryChanges {
            get {
                if (!HasChanges) return false;
                // Items the cache reports as having no inventory impact never count, whatever
                // changed. Without a parent this check is skipped and only the changed-property
                // list decides.
                if (Parent != null && !Parent.DatabaseCache.HasInventoryImpact(this.ItemNid)) 
                    return false;
                // Looks for the derived QtyReceivedOrOrdered name, which Compute raises only when
                // the chosen quantity actually moves. So editing ordered quantity after the
                // received date is set does not count here.
                return this.ChangedProperties.Contains("QtyReceivedOrOrdered");
            }
        }

        /// <summary>
        /// Plain flag with no change notification and no backing field in the structs, so cloning a
        /// line does not carry it over.
        /// </summary>
        public bool HasDrCr { get; set; }
        /// <summary>
        /// Each debit and credit property below follows one pattern: store into the field struct
        /// and raise a notification under its own name only when the value differs. None of them
        /// triggers Compute or affects a total.
        /// </summary>
        public int Dr_PurchasePrice { get { return f.Dr_PurchasePrice; } set { if (f.Dr_PurchasePrice != value) { f.Dr_PurchasePrice = value; NotifyPropertyChanged("Dr_PurchasePrice"); } } }
        public int Dr_Discount { get { return f.Dr_Discount; } set { if (f.Dr_Discount != value) { f.Dr_Discount = value; NotifyPropertyChanged("Dr_Discount"); } } }
        public int Dr_Deposit { get { return f.Dr_Deposit; } set { if (f.Dr_Deposit != value) { f.Dr_Deposit = value; NotifyPropertyChanged("Dr_Deposit"); } } }
        public int Dr_Freight { get { return f.Dr_Freight; } set { if (f.Dr_Freight != value) { f.Dr_Freight = value; NotifyPropertyChanged("Dr_Freight"); } } }
        public int Dr_CostComponent1 { get { return f.Dr_CostComponent1; } set { if (f.Dr_CostComponent1 != value) { f.Dr_CostComponent1 = value; NotifyPropertyChanged("Dr_CostComponent1"); } } }
        public int Dr_CostComponent2 { get { return f.Dr_CostComponent2; } set { if (f.Dr_CostComponent2 != value) { f.Dr_CostComponent2 = value; NotifyPropertyChanged("Dr_CostComponent2"); } } }
        public int Dr_CostComponent3 { get { return f.Dr_CostComponent3; } set { if (f.Dr_CostComponent3 != value) { f.Dr_CostComponent3 = value; NotifyPropertyChanged("Dr_CostComponent3"); } } }
        public int Dr_CostComponent4 { get { return f.Dr_CostComponent4; } set { if (f.Dr_CostComponent4 != value) { f.Dr_CostComponent4 = value; NotifyPropertyChanged("Dr_CostComponent4"); } } }
        public int Dr_CostComponent5 { get { return f.Dr_CostComponent5; } set { if (f.Dr_CostComponent5 != value) { f.Dr_CostComponent5 = value; NotifyPropertyChanged("Dr_CostComponent5"); } } }
        public int Dr_CostComponent6 { get { return f.Dr_CostComponent6; } set { if (f.Dr_CostComponent6 != value) { f.Dr_CostComponent6 = value; NotifyPropertyChanged("Dr_CostComponent6"); } } }
        public int Dr_CostComponent7 { get { return f.Dr_CostComponent7; } set { if (f.Dr_CostComponent7 != value) { f.Dr_CostComponent7 = value; NotifyPropertyChanged("Dr_CostComponent7"); } } }
        public int Dr_CostComponent8 { get { return f.Dr_CostComponent8; } set { if (f.Dr_CostComponent8 != value) { f.Dr_CostComponent8 = value; NotifyPropertyChanged("Dr_CostComponent8"); } } }
        public int Dr_CostComponent9 { get { return f.Dr_CostComponent9; } set { if (f.Dr_CostComponent9 != value) { f.Dr_CostComponent9 = value; NotifyPropertyChanged("Dr_CostComponent9"); } } }
        public int Dr_CostComponent10 { get { return f.Dr_CostComponent10; } set { if (f.Dr_CostComponent10 != value) { f.Dr_CostComponent10 = value; NotifyPropertyChanged("Dr_CostComponent10"); } } }
        public int Dr_ExciseTax { get { return f.Dr_ExciseTax; } set { if (f.Dr_ExciseTax != value) { f.Dr_ExciseTax = value; NotifyPropertyChanged("Dr_ExciseTax"); } } }
        public int Dr_IntercompanyPayableIn { get { return f.Dr_IntercompanyPayableIn; } set { if (f.Dr_IntercompanyPayableIn != value) { f.Dr_IntercompanyPayableIn = value; NotifyPropertyChanged("Dr_IntercompanyPayableIn"); } } }
        public int Dr_IntercompanyPayableOut { get { return f.Dr_IntercompanyPayableOut; } set { if (f.Dr_IntercompanyPayableOut != value) { f.Dr_IntercompanyPayableOut = value; NotifyPropertyChanged("Dr_IntercompanyPayableOut"); } } }
        public int AccruedPayableAccountNid { get { return f.AccruedPayableAccountNid; } set { if (f.AccruedPayableAccountNid != value) { f.AccruedPayableAccountNid = value; NotifyPropertyChanged("AccruedPayableAccountNid"); } } }
        public int IntercompanyAccruedPayableAccountNid { get { return f.IntercompanyAccruedPayableAccountNid; } set { if (f.IntercompanyAccruedPayableAccountNid != value) { f.IntercompanyAccruedPayableAccountNid = value; NotifyPropertyChanged("IntercompanyAccruedPayableAccountNid"); } } }

        /// <summary>
        /// Credit counterparts of the debit properties above, with the same notify-only-on-change
        /// behaviour.
        /// </summary>
        public int Cr_PurchasePrice { get { return f.Cr_PurchasePrice; } set { if (f.Cr_PurchasePrice != value) { f.Cr_PurchasePrice = value; NotifyPropertyChanged("Cr_PurchasePrice"); } } }
        public int Cr_Discount { get { return f.Cr_Discount; } set { if (f.Cr_Discount != value) { f.Cr_Discount = value; NotifyPropertyChanged("Cr_Discount"); } } }
        public int Cr_Deposit { get { return f.Cr_Deposit; } set { if (f.Cr_Deposit != value) { f.Cr_Deposit = value; NotifyPropertyChanged("Cr_Deposit"); } } }
        public int Cr_Freight { get { return f.Cr_Freight; } set { if (f.Cr_Freight != value) { f.Cr_Freight = value; NotifyPropertyChanged("Cr_Freight"); } } }
        public int Cr_CostComponent1 { get { return f.Cr_CostComponent1; } set { if (f.Cr_CostComponent1 != value) { f.Cr_CostComponent1 = value; NotifyPropertyChanged("Cr_CostComponent1"); } } }
        public int Cr_CostComponent2 { get { return f.Cr_CostComponent2; } set { if (f.Cr_CostComponent2 != value) { f.Cr_CostComponent2 = value; NotifyPropertyChanged("Cr_CostComponent2"); } } }
        public int Cr_CostComponent3 { get { return f.Cr_CostComponent3; } set { if (f.Cr_CostComponent3 != value) { f.Cr_CostComponent3 = value; NotifyPropertyChanged("Cr_CostComponent3"); } } }
        public int Cr_CostComponent4 { get { return f.Cr_CostComponent4; } set { if (f.Cr_CostComponent4 != value) { f.Cr_CostComponent4 = value; NotifyPropertyChanged("Cr_CostComponent4"); } } }
        public int Cr_CostComponent5 { get { return f.Cr_CostComponent5; } set { if (f.Cr_CostComponent5 != value) { f.Cr_CostComponent5 = value; NotifyPropertyChanged("Cr_CostComponent5"); } } }
        public int Cr_CostComponent6 { get { return f.Cr_CostComponent6; } set { if (f.Cr_CostComponent6 != value) { f.Cr_CostComponent6 = value; NotifyPropertyChanged("Cr_CostComponent6"); } } }
        public int Cr_CostComponent7 { get { return f.Cr_CostComponent7; } set { if (f.Cr_CostComponent7 != value) { f.Cr_CostComponent7 = value; NotifyPropertyChanged("Cr_CostComponent7"); } } }
        public int Cr_CostComponent8 { get { return f.Cr_CostComponent8; } set { if (f.Cr_CostComponent8 != value) { f.Cr_CostComponent8 = value; NotifyPropertyChanged("Cr_CostComponent8"); } } }
        public int Cr_CostComponent9 { get { return f.Cr_CostComponent9; } set { if (f.Cr_CostComponent9 != value) { f.Cr_CostComponent9 = value; NotifyPropertyChanged("Cr_CostComponent9"); } } }
        public int Cr_CostComponent10 { get { return f.Cr_CostComponent10; } set { if (f.Cr_CostComponent10 != value) { f.Cr_CostComponent10 = value; NotifyPropertyChanged("Cr_CostComponent10"); } } }
        public int Cr_ExciseTax { get { return f.Cr_ExciseTax; } set { if (f.Cr_ExciseTax != value) { f.Cr_ExciseTax = value; NotifyPropertyChanged("Cr_ExciseTax"); } } }
        public int Cr_IntercompanyPayableIn { get { return f.Cr_IntercompanyPayableIn; } set { if (f.Cr_IntercompanyPayableIn != value) { f.Cr_IntercompanyPayableIn = value; NotifyPropertyChanged("Cr_IntercompanyPayableIn"); } } }
        public int Cr_IntercompanyPayableOut { get { return f.Cr_IntercompanyPayableOut; } set { if (f.Cr_IntercompanyPayableOut != value) { f.Cr_IntercompanyPayableOut = value; NotifyPropertyChanged("Cr_IntercompanyPayableOut"); } } }

        public bool CheckedIn {
            get { return f.CheckedIn; } set { if (f.CheckedIn != value) { f.CheckedIn = value; NotifyPropertyChanged("CheckedIn"); } }
        }
        public bool IsReversedByOrReversesTicket {
            get { return f.IsReversedByOrReversesTicket; } set { if (f.IsReversedByOrReversesTicket != value) { f.IsReversedByOrReversesTicket = value; NotifyPropertyChanged("IsReversedByOrReversesTicket"); } }
        }


        /// <summary>
        /// Unlike most properties here, the setter stores a new value without raising any change
        /// notification.
        /// </summary>
        public string DrCrPreviewInfo {
            get { return f.DrCrPreviewInfo; }
            set {
                if (f.DrCrPreviewInfo != value) {
                    f.DrCrPreviewInfo = value;
                }
            }
        }

        public int PlantNid {
            get { return f.PlantNid; }
            set { 
                if (f.PlantNid != value) {
                    f.PlantNid = value;
                } 
                // Raises the notification on every assignment, even when the value is unchanged,
                // because the call sits outside the comparison.
                NotifyPropertyChanged("PlantNid");
            }
        }
        /// <summary>
        /// Stores and notifies on every assignment without comparing to the old value; DateCodes
        /// below behaves the same way.
        /// </summary>
        public string SupItemAlias {
            get { return f.SupItemAlias; }
            set { f.SupItemAlias = value; NotifyPropertyChanged("SupItemAlias"); }
        }
        /// <summary>
        /// Line order. It notifies only on a real change, and HasChangesOtherThanSequence ignores
        /// changes to this name.
        /// </summary>
        public int Seq {
            get { return f.Seq; }
            set {
                if (value != f.Seq) {
                    f.Seq = value;
                    this.NotifyPropertyChanged("Seq");
                }
            }
        }
        public string DateCodes {
            get { return f.DateCodes; }
            set { f.DateCodes = value; NotifyPropertyChanged("DateCodes"); }
        }

        /// <summary>
        /// The getter checks in order: a non-empty override wins, then an empty string for a line
        /// with no item (ItemNid 0), then the name cached by Compute. The setter never touches the
        /// cached name; it writes the override.
        /// </summary>
        public string ItemRecName {
            get {
                if (!string.IsNullOrEmpty(f.ItemNameOverride)) return f.ItemNameOverride;
                if (ItemNid == 0) return "";
                return c.ItemRecName;
            }
            set {
                // Assigning null or whitespace clears the override, so the getter falls back to
                // the cached item name.
                this.ItemNameOverride = value;
                NotifyPropertyChanged("ItemRecName");
            }
        }
        public string ItemNameOverride {
            get { return f.ItemNameOverride; }
            set {
                // During construction the value is applied even when equal, so notifications are
                // raised for the initial state.
                if (this.IsConstructing || value != f.ItemNameOverride) {
                    // Null, empty and whitespace-only input all become null; for example "  "
                    // stores null. Non-blank input is kept as given, untrimmed.
                    f.ItemNameOverride = value == null || string.IsNullOrEmpty(value.Trim()) ? null : value;
                    NotifyPropertyChanged("ItemNameOverride");
                    NotifyPropertyChanged("ItemRecName"); // calculated fields
                }
            }
        }
        /// <summary>
        /// The getter returns the pack name Compute cached for the current item. The setter
        /// switches packs: it searches the item's alternative pack numbers for one whose name
        /// matches exactly and sets ItemNid to it. The first match wins; with no match it throws
        /// ApplicationException and leaves the item unchanged.
        /// </summary>
        public string ItemPackName {
            get { return c.ItemPackName; }
            set {
                foreach(int alt in _databaseCache.GetAltPackNids(this.ItemNid)) 
                    if (_databaseCache.GetItemPackName(alt) == value) {
                        this.ItemNid = alt;
                        return;
                    }
                throw new ApplicationException("ItemPackName is not valid for Item");
            }
        }
        /// <summary>
        /// Same shape as the amount setters: the store, the notification and Compute run inside
        /// BeginLoad/EndLoad, and finally makes sure EndLoad runs even if Compute throws. No
        /// derived value depends on the forecast.
        /// </summary>
        public int? QtyForecast {
            get {  return f.QtyForecast; }
            set {
                if (f.QtyForecast != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.QtyForecast = value;
                        NotifyPropertyChanged("QtyForecast");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        /// <summary>
        /// Ordered quantity drives every total only while the parent has no received date. After
        /// that, a change still runs Compute but leaves the totals as they were.
        /// </summary>
        public int QtyOrdered {
            get { return f.QtyOrdered;  }
            set {
                if (f.QtyOrdered != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.QtyOrdered = value;
                        NotifyPropertyChanged("QtyOrdered");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        /// <summary>
        /// Received quantity drives the totals once the parent has a received date.
        /// GetTotalNetCostComponents also uses it, whatever the date.
        /// </summary>
        public int QtyReceived {
            get { return f.QtyReceived; }
            set {
                if (f.QtyReceived != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.QtyReceived = value;
                        NotifyPropertyChanged("QtyReceived");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        /// <summary>
        /// Not clamped: ordering 10 and receiving 12 gives -2. It reads the fields directly, so it
        /// stays current even while Compute is deferred.
        /// </summary>
        public int QtyToBeReceived {
            get { return f.QtyOrdered - f.QtyReceived; }
        }
        /// <summary>
        /// Builds a new array on each call, with component 1 at index 0 through component 10 at
        /// index 9. Writing into the array does not change the line.
        /// </summary>
        public decimal[] UnitCostComponents {
            get {
                return new decimal[] {
                    this.UnitCostComponent1,
                    this.UnitCostComponent2,
                    this.UnitCostComponent3,
                    this.UnitCostComponent4,
                    this.UnitCostComponent5,
                    this.UnitCostComponent6,
                    this.UnitCostComponent7,
                    this.UnitCostComponent8,
                    this.UnitCostComponent9,
                    this.UnitCostComponent10,
                };
            }
        }
        /// <summary>
        /// All ten cost component setters share one shape: skip when unchanged unless constructing,
        /// otherwise store, notify and recompute inside BeginLoad/EndLoad.
        /// </summary>
        public decimal UnitCostComponent1 {
            get { return f.UnitCostComponent1; }
            set {
                if (f.UnitCostComponent1 != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitCostComponent1 = value;
                        NotifyPropertyChanged("UnitCostComponent1");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        public decimal UnitCostComponent2 {
            get { return f.UnitCostComponent2; }
            set {
                if (f.UnitCostComponent2 != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitCostComponent2 = value;
                        NotifyPropertyChanged("UnitCostComponent2");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        public decimal UnitCostComponent3 {
            get { return f.UnitCostComponent3; }
            set {
                if (f.UnitCostComponent3 != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitCostComponent3 = value;
                        NotifyPropertyChanged("UnitCostComponent3");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        public decimal UnitCostComponent4 {
            get { return f.UnitCostComponent4; }
            set {
                if (f.UnitCostComponent4 != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitCostComponent4 = value;
                        NotifyPropertyChanged("UnitCostComponent4");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        public decimal UnitCostComponent5 {
            get { return f.UnitCostComponent5; }
            set {
                if (f.UnitCostComponent5 != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitCostComponent5 = value;
                        NotifyPropertyChanged("UnitCostComponent5");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        public decimal UnitCostComponent6 {
            get { return f.UnitCostComponent6; }
            set {
                if (f.UnitCostComponent6 != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitCostComponent6 = value;
                        NotifyPropertyChanged("UnitCostComponent6");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        public decimal UnitCostComponent7 {
            get { return f.UnitCostComponent7; }
            set {
                if (f.UnitCostComponent7 != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitCostComponent7 = value;
                        NotifyPropertyChanged("UnitCostComponent7");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        public decimal UnitCostComponent8 {
            get { return f.UnitCostComponent8; }
            set {
                if (f.UnitCostComponent8 != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitCostComponent8 = value;
                        NotifyPropertyChanged("UnitCostComponent8");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        public decimal UnitCostComponent9 {
            get { return f.UnitCostComponent9; }
            set {
                if (f.UnitCostComponent9 != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitCostComponent9 = value;
                        NotifyPropertyChanged("UnitCostComponent9");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        public decimal UnitCostComponent10 {
            get { return f.UnitCostComponent10; }
            set {
                if (f.UnitCostComponent10 != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitCostComponent10 = value;
                        NotifyPropertyChanged("UnitCostComponent10");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        /// <summary>
        /// The three customs setters follow the same pattern, and UnitCustoms below exposes their
        /// sum.
        /// </summary>
        public decimal UnitCustomsDuty {
            get { return f.UnitCustomsDuty; }
            set {
                if (f.UnitCustomsDuty != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitCustomsDuty = value;
                        NotifyPropertyChanged("UnitCustomsDuty");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        public decimal UnitCustomsOtherPayments {
            get { return f.UnitCustomsOtherPayments; }
            set {
                if (f.UnitCustomsOtherPayments != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitCustomsOtherPayments = value;
                        NotifyPropertyChanged("UnitCustomsOtherPayments");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        public decimal UnitCustomsTax {
            get { return f.UnitCustomsTax; }
            set {
                if (f.UnitCustomsTax != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitCustomsTax = value;
                        NotifyPropertyChanged("UnitCustomsTax");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        /// <summary>
        /// Summed on each read from the three customs fields; for example, duty 1, other payments
        /// 0.5 and tax 2 give 3.5. It has no setter and raises no notification of its own.
        /// </summary>
        public decimal UnitCustoms {
            get { return UnitCustomsDuty + UnitCustomsOtherPayments + UnitCustomsTax; }
        }
        /// <summary>
        /// Deposit is left out of UnitCost and TotalCost but added into LineTotal. Together with
        /// purchase price it decides the empty and full deposit flags.
        /// </summary>
        public decimal UnitDeposit {
            get { return f.UnitDeposit; }
            set {
                if (f.UnitDeposit != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitDeposit = value;
                        NotifyPropertyChanged("UnitDeposit");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        /// <summary>
        /// Discount is subtracted in UnitCost, and when read as the Drmemo bill component its total
        /// is negated.
        /// </summary>
        public decimal UnitDisc {
            get { return f.UnitDisc; }
            set {
                if (f.UnitDisc != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitDisc = value;
                        NotifyPropertyChanged("UnitDisc");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        public decimal UnitExciseTax {
            get { return f.UnitExciseTax; }
            set {
                if (f.UnitExciseTax != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitExciseTax = value;
                        NotifyPropertyChanged("UnitExciseTax");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        public decimal UnitFreight {
            get { return f.UnitFreight; }
            set {
                if (f.UnitFreight != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitFreight = value;
                        NotifyPropertyChanged("UnitFreight");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        /// <summary>
        /// A purchase price of zero with a positive deposit marks the line as an empty deposit; a
        /// positive price with a positive deposit marks it as full.
        /// </summary>
        public decimal UnitPurchasePrice {
            get { return f.UnitPurchasePrice; }
            set {
                if (f.UnitPurchasePrice != value || this.IsConstructing) {
                    try {
                        BeginLoad();
                        f.UnitPurchasePrice = value;
                        NotifyPropertyChanged("UnitPurchasePrice");
                        Compute();
                    } finally {
                        EndLoad();
                    }
                }
            }
        }
        /// <summary>
        /// TotalWeight only refreshes when some other setter runs Compute, so right after this
        /// assignment it still reflects the old weight.
        /// </summary>
        public decimal UnitWeight {
            get { return f.UnitWeight; }
            set { f.UnitWeight = value;  } // don't have to compute, as it isn't a total.
        }

        /// <summary>
        /// Sums per-component totals based on received quantity, not QtyReceivedOrOrdered. With
        /// QtyReceived 5, UnitDisc 2 and UnitFreight 1, asking for Drmemo and Freight gives -10 + 5
        /// = -5. Passing no arguments sums to 0, and any component without a mapping throws
        /// ArgumentException.
        /// </summary>
        public decimal GetTotalNetCostComponents(params eBillCostComponent[] costComponents) {
            return costComponents.Select(x => this.GetTotalNetCostForComponent(x)).Sum();
        }

        private decimal GetTotalNetCostForComponent(eBillCostComponent costComponent) {
            // Drmemo component is forced to be negative
            if(costComponent==eBillCostComponent.Drmemo) return (this.QtyReceived * -1) * GetBillCostComponent(costComponent);
            // Every other component keeps the sign of its unit amount.
            return this.QtyReceived * GetBillCostComponent(costComponent);
        }

        /// <summary>
        /// Maps a billing category onto the unit field it reads: Drmemo to discount, NetCost to
        /// purchase price, Cost1 to Cost10 to the numbered components, plus Freight, ExciseTax and
        /// Deposit. Customs amounts have no category here, and any other value throws
        /// ArgumentException.
        /// </summary>
        public decimal GetBillCostComponent(eBillCostComponent costComponent) {
            switch(costComponent) {
                case eBillCostComponent.Drmemo: return UnitDisc;
                case eBillCostComponent.Freight: return UnitFreight;
                case eBillCostComponent.NetCost: return UnitPurchasePrice;
                case eBillCostComponent.ExciseTax: return UnitExciseTax;
                case eBillCostComponent.Cost1: return UnitCostComponent1;
                case eBillCostComponent.Cost2: return UnitCostComponent2;
                case eBillCostComponent.Cost3: return UnitCostComponent3;
                case eBillCostComponent.Cost4: return UnitCostComponent4;
                case eBillCostComponent.Cost5: return UnitCostComponent5;
                case eBillCostComponent.Cost6: return UnitCostComponent6;
                case eBillCostComponent.Cost7: return UnitCostComponent7;
                case eBillCostComponent.Cost8: return UnitCostComponent8;
                case eBillCostComponent.Cost9: return UnitCostComponent9;
                case eBillCostComponent.Cost10: return UnitCostComponent10;
                case eBillCostComponent.Deposit: return UnitDeposit;
                default: throw new ArgumentException();
            }
        }

        /// <summary>
        /// Mirror of GetBillCostComponent. It assigns through the properties rather than the
        /// fields, so each call gets the unchanged-value check, the notification and a Compute. An
        /// unmapped category throws before anything is written.
        /// </summary>
        public void SetBillCostComponent(eBillCostComponent costComponent, decimal amount) {
            switch(costComponent) {
                case eBillCostComponent.Drmemo: this.UnitDisc = amount; break;
                case eBillCostComponent.Freight: this.UnitFreight = amount; break;
                case eBillCostComponent.NetCost: this.UnitPurchasePrice = amount; break;
                case eBillCostComponent.ExciseTax: this.UnitExciseTax = amount; break;
                case eBillCostComponent.Cost1: this.UnitCostComponent1 = amount; break;
                case eBillCostComponent.Cost2: this.UnitCostComponent2 = amount; break;
                case eBillCostComponent.Cost3: this.UnitCostComponent3 = amount; break;
                case eBillCostComponent.Cost4: this.UnitCostComponent4 = amount; break;
                case eBillCostComponent.Cost5: this.UnitCostComponent5 = amount; break;
                case eBillCostComponent.Cost6: this.UnitCostComponent6 = amount; break;
                case eBillCostComponent.Cost7: this.UnitCostComponent7 = amount; break;
                case eBillCostComponent.Cost8: this.UnitCostComponent8 = amount; break;
                case eBillCostComponent.Cost9: this.UnitCostComponent9 = amount; break;
                case eBillCostComponent.Cost10: this.UnitCostComponent10 = amount; break;
                case eBillCostComponent.Deposit: this.UnitDeposit = amount; break;
                default: throw new ArgumentException();
            }
        }

        /// <summary>
        /// The properties from here to LineTotal return values cached by the last Compute. They can
        /// lag behind the fields while Compute is deferred or before construction finishes.
        /// </summary>
        public int QtyReceivedOrOrdered { get { return c.QtyReceivedOrOrdered; } }
        /// <summary>
        /// Derived flags, refreshed by Compute together with the totals.
        /// </summary>
        public bool IsEmptyDeposit { get { return c.IsEmptyDeposit;  } } 
        public bool IsFullDeposit { get { return c.IsFullDeposit; } } 
        public decimal TotalCost { get { return c.TotalCost; } }
        public decimal TotalCostComponent1 { get { return c.TotalCostComponent1; } }
        public decimal TotalCostComponent2 { get { return c.TotalCostComponent2; } }
        public decimal TotalCostComponent3 { get { return c.TotalCostComponent3; } }
        public decimal TotalCostComponent4 { get { return c.TotalCostComponent4; } }
        public decimal TotalCostComponent5 { get { return c.TotalCostComponent5; } }
        public decimal TotalCostComponent6 { get { return c.TotalCostComponent6; } }
        public decimal TotalCostComponent7 { get { return c.TotalCostComponent7; } }
        public decimal TotalCostComponent8 { get { return c.TotalCostComponent8; } }
        public decimal TotalCostComponent9 { get { return c.TotalCostComponent9; } }
        public decimal TotalCostComponent10 { get { return c.TotalCostComponent10; } }
        public decimal TotalCustomsDuty { get { return c.TotalCustomsDuty; } }
        public decimal TotalCustomsOtherPayments { get { return c.TotalCustomsOtherPayments; } }
        public decimal TotalCustomsTax { get { return c.TotalCustomsTax; } }
        public decimal TotalCustoms { get { return c.TotalCustoms; } }
        public decimal TotalDeposit { get { return c.TotalDeposit; } }
        public decimal TotalDisc { get { return c.TotalDisc; } }
        public decimal TotalExciseTax { get { return c.TotalExciseTax; } }
        public decimal TotalFreight { get { return c.TotalFreight; } }
        public decimal TotalPurchasePrice { get { return c.TotalPurchasePrice; } }
        public decimal UnitCost { get { return c.UnitCost; } }
        public decimal TotalWeight { get { return c.TotalWeight; } }
        public decimal LineTotal { get { return c.LineTotal; } }

        /// <summary>
        /// Cached by Compute from the item lookup; it stays null whenever the line has no item.
        /// </summary>
        public string ItemRecKey {
            get { return c.ItemRecKey; }
        }

        /// <summary>
        /// Overrides the base version and is called by every quantity and amount setter. It
        /// replaces the derived struct wholesale rather than patching it, so any derived value not
        /// assigned below resets to its default on each run.
        /// </summary>
        public override void Compute() {
            // Does nothing until construction has finished, so initial property assignments leave
            // the derived struct at its defaults.
            if (!this.isFinishedConstructing) return;
            // Inside a change batch the work is deferred: only the pending flag is set, and
            // nothing is recalculated or notified.
            if (changeNesting > 0) {
                this.pendingSetComputedFields = true;
                return;
            }

            // Struct copy of the previous results. It serves the item-lookup shortcut and the
            // comparisons that decide which notifications fire.
            ComputedFields saved = this.c;

            // The problem is that this may cause the props in ComputedFields to change, whereas the
            // user may expect that only the changed fields would change.  We need to check the ComputedFields
            // to see which props have changed.
            this.c = new ComputedFields();
            // Stored first so that the next run can compare item numbers.
            this.c.ItemNid = this.ItemNid;

            // Same item as last time: reuse the cached key, name and pack name and skip the cache
            // lookup. Changing to item 0 takes neither branch, leaving all three null.
            if (this.c.ItemNid == saved.ItemNid) {
                this.c.ItemRecKey = saved.ItemRecKey;
                this.c.ItemRecName = saved.ItemRecName;
                this.c.ItemPackName = saved.ItemPackName;
            } else if (this.c.ItemNid != 0) {
                // New non-zero item: fetch key, name and pack name from the database cache.
                var item = this._databaseCache.GetItemInfo(this.ItemNid);
                this.c.ItemRecKey = item.RecKey;
                this.c.ItemRecName = item.RecName;
                this.c.ItemPackName = item.PackName;
            } 
            // Parent must be set by this point. The received date picks the driving quantity; for
            // example, ordered 10 and received 8 gives 10 before the date is set and 8 after.
            this.c.QtyReceivedOrOrdered =
                this.Parent.ReceivedDate.HasValue ? this.QtyReceived : this.QtyOrdered;
            // Both deposit flags are false when the deposit is zero or negative.
            this.c.IsEmptyDeposit = this.UnitPurchasePrice == 0 && this.UnitDeposit > 0;
            this.c.IsFullDeposit = this.UnitPurchasePrice > 0 && this.UnitDeposit > 0;
            // QtyReceivedOrOrdered is a property over c, so it must be assigned above before these
            // products are taken. Component 10 comes out of numeric order, but each product stands
            // alone.
            this.c.TotalCostComponent1 = this.QtyReceivedOrOrdered * this.UnitCostComponent1;
            this.c.TotalCostComponent10 = this.QtyReceivedOrOrdered * this.UnitCostComponent10;
            this.c.TotalCostComponent2 = this.QtyReceivedOrOrdered * this.UnitCostComponent2;
            this.c.TotalCostComponent3 = this.QtyReceivedOrOrdered * this.UnitCostComponent3;
            this.c.TotalCostComponent4 = this.QtyReceivedOrOrdered * this.UnitCostComponent4;
            this.c.TotalCostComponent5 = this.QtyReceivedOrOrdered * this.UnitCostComponent5;
            this.c.TotalCostComponent6 = this.QtyReceivedOrOrdered * this.UnitCostComponent6;
            this.c.TotalCostComponent7 = this.QtyReceivedOrOrdered * this.UnitCostComponent7;
            this.c.TotalCostComponent8 = this.QtyReceivedOrOrdered * this.UnitCostComponent8;
            this.c.TotalCostComponent9 = this.QtyReceivedOrOrdered * this.UnitCostComponent9;
            this.c.TotalCustomsDuty = this.QtyReceivedOrOrdered * this.UnitCustomsDuty;
            this.c.TotalCustomsOtherPayments = this.QtyReceivedOrOrdered * this.UnitCustomsOtherPayments;
            this.c.TotalCustomsTax = this.QtyReceivedOrOrdered * this.UnitCustomsTax;
            this.c.TotalCustoms = this.QtyReceivedOrOrdered * this.UnitCustoms;
            this.c.TotalDeposit = this.QtyReceivedOrOrdered * this.UnitDeposit;
            this.c.TotalDisc = this.QtyReceivedOrOrdered * this.UnitDisc;
            this.c.TotalExciseTax = this.QtyReceivedOrOrdered * this.UnitExciseTax;
            this.c.TotalFreight = this.QtyReceivedOrOrdered * this.UnitFreight;
            this.c.TotalPurchasePrice = this.QtyReceivedOrOrdered * this.UnitPurchasePrice;
            // UnitCost is also a property over c, so both statements below must finish before
            // TotalCost and LineTotal read it.
            this.c.UnitCost = 
                this.UnitPurchasePrice - this.UnitDisc + this.UnitFreight + 
                this.UnitExciseTax + this.UnitCustomsTax + this.UnitCustomsDuty + 
                this.UnitCustomsOtherPayments;
            this.c.UnitCost +=
                this.UnitCostComponent1 + this.UnitCostComponent2 + this.UnitCostComponent3 + 
                this.UnitCostComponent4 + this.UnitCostComponent5 + this.UnitCostComponent6 + 
                this.UnitCostComponent7 + this.UnitCostComponent8 + this.UnitCostComponent9 + 
                this.UnitCostComponent10;
            // Worked example: quantity 10, price 5, discount 1, freight 0.5, deposit 0.2 and
            // nothing else give UnitCost 4.5, TotalCost 45 and LineTotal 10 × 4.7 = 47.
            this.c.TotalCost = this.QtyReceivedOrOrdered * this.UnitCost;
            this.c.TotalWeight = this.QtyReceivedOrOrdered * this.UnitWeight;
            this.c.LineTotal = this.QtyReceivedOrOrdered * (this.UnitCost + this.UnitDeposit);
            // Notifications start only after every derived value is in place, so a listener
            // reading any total sees the complete new state. Unchanged values raise nothing.
            if (saved.QtyReceivedOrOrdered != this.c.QtyReceivedOrOrdered) NotifyPropertyChanged("QtyReceivedOrOrdered");

            if (saved.IsEmptyDeposit != this.c.IsEmptyDeposit) NotifyPropertyChanged("IsEmptyDeposit");
            if (saved.IsFullDeposit != this.c.IsFullDeposit) NotifyPropertyChanged("IsFullDeposit");

            if (saved.TotalCost != this.c.TotalCost) NotifyPropertyChanged("TotalCost");

            if (saved.TotalCostComponent1 != this.c.TotalCostComponent1) NotifyPropertyChanged("TotalCostComponent1");

            if (saved.TotalCostComponent10 != this.c.TotalCostComponent10) NotifyPropertyChanged("TotalCostComponent10");

            if (saved.TotalCostComponent2 != this.c.TotalCostComponent2) NotifyPropertyChanged("TotalCostComponent2");

            if (saved.TotalCostComponent3 != this.c.TotalCostComponent3) NotifyPropertyChanged("TotalCostComponent3");

            if (saved.TotalCostComponent4 != this.c.TotalCostComponent4) NotifyPropertyChanged("TotalCostComponent4");

            if (saved.TotalCostComponent5 != this.c.TotalCostComponent5) NotifyPropertyChanged("TotalCostComponent5");

            if (saved.TotalCostComponent6 != this.c.TotalCostComponent6) NotifyPropertyChanged("TotalCostComponent6");

            if (saved.TotalCostComponent7 != this.c.TotalCostComponent7) NotifyPropertyChanged("TotalCostComponent7");

            if (saved.TotalCostComponent8 != this.c.TotalCostComponent8) NotifyPropertyChanged("TotalCostComponent8");

            if (saved.TotalCostComponent9 != this.c.TotalCostComponent9) NotifyPropertyChanged("TotalCostComponent9");

            if (saved.TotalCustomsDuty != this.c.TotalCustomsDuty) NotifyPropertyChanged("TotalCustomsDuty");

            if (saved.TotalCustomsOtherPayments != this.c.TotalCustomsOtherPayments) NotifyPropertyChanged("TotalCustomsOtherPayments");

            if (saved.TotalCustomsTax != this.c.TotalCustomsTax) NotifyPropertyChanged("TotalCustomsTax");
            if (saved.TotalCustoms != this.c.TotalCustoms) NotifyPropertyChanged("TotalCustoms");

            if (saved.TotalDeposit != this.c.TotalDeposit) NotifyPropertyChanged("TotalDeposit");

            if (saved.TotalDisc != this.c.TotalDisc) NotifyPropertyChanged("TotalDisc");

            if (saved.TotalExciseTax != this.c.TotalExciseTax) NotifyPropertyChanged("TotalExciseTax");

            if (saved.TotalFreight != this.c.TotalFreight) NotifyPropertyChanged("TotalFreight");

            if (saved.TotalPurchasePrice != this.c.TotalPurchasePrice) NotifyPropertyChanged("TotalPurchasePrice");

            if (saved.UnitCost != this.c.UnitCost) NotifyPropertyChanged("UnitCost");

            if (saved.TotalWeight != this.c.TotalWeight) NotifyPropertyChanged("TotalWeight");
            if (saved.LineTotal != this.c.LineTotal) NotifyPropertyChanged("LineTotal");

            // Item key, name and pack name are announced through the display-change notification
            // rather than the regular one.
            if (saved.ItemRecKey != this.c.ItemRecKey) NotifyDisplayPropertyChanged("ItemRecKey");
            if (saved.ItemRecName != this.c.ItemRecName) NotifyDisplayPropertyChanged("ItemRecName");
            if (saved.ItemPackName != this.c.ItemPackName) NotifyDisplayPropertyChanged("ItemPackName");

        }

        /// <summary>
        /// Copies the field struct by value, then sets ItemNid through the property. The derived
        /// struct, Parent and HasDrCr are not copied, so the clone's totals stay at defaults until
        /// Compute runs with a parent attached.
        /// </summary>
        public static PurchaseLine ClonePurchaseLine(IDatabaseCache databaseCache, PurchaseLine PurchaseLine) {
            var i = new PurchaseLine(databaseCache);
            i.f = PurchaseLine.f;
            // Set separately because the item number is not part of the field struct.
            i.ItemNid = PurchaseLine.ItemNid;
            return i;
        }

        /// <summary>
        /// These pass straight through to the parent purchase and need Parent to be set.
        /// </summary>
        public string PONum { get { return Parent.PONum; } }
        public int ParentTicketNumber { get { return Parent.TicketNumber; } }
        public string ToWhseRecKey { get { return Parent.ToWhseRecKey; } }
    }

}
