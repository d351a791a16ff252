/*
 * Holds one line of an item transfer, splitting its state between a struct of editable values and
 * a struct of derived values (item names and flags, alternate-pack, writeoff and kit names, and
 * amounts extended by QtyShipped). Compute rebuilds the derived struct from the editable one and
 * the current ItemNid. It reuses earlier lookups when an id has not changed, queries the database
 * cache when it has, and raises a notification only for derived properties whose value differs.
 * Setters for pricing inputs store the value, notify, call Compute and send the owning ticket a
 * command, most of them between BeginLoad and EndLoad. The debit, credit and reference setters
 * only store and notify.
 */
using System;
using System.Linq.Expressions;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// Summary description for ItemTransferLine.
    /// </summary>
    public class ItemTransferLine : TicketLine, IDrCrItemTransferLine, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts the line with LineItemNid 0; the second constructor takes the LineItemNid from
        /// its caller instead.
        /// </summary>
        public ItemTransferLine( IDatabaseCache databaseCache )
            : base(databaseCache)
        {
            this.LineItemNid = 0;
        }

        public ItemTransferLine(IDatabaseCache databaseCache,  long lineItemNid )
            : base(databaseCache)
        {
            this.LineItemNid = lineItemNid;
        }


        #region Fields


        // Warning, Don't forget to include any fields to compare in either Compute() or OnNewItemNid

        private Fields f;

        /// <summary>
        /// Cache of derived values, replaced as a whole by each Compute that gets past its early
        /// returns; every computed getter reads from here, so those getters show the values from
        /// the last completed Compute.
        /// </summary>
        private ComputedFields c;

        /// <summary>
        /// Owning transfer, set through Parent, which allows only one non-null owner at a time.
        /// </summary>
        private ItemTransfer _parent;


        #endregion

        #region Printing

        /// <summary>
        /// Produces key, name and shipped quantity, e.g. key "A1", name "Lager", quantity 5 gives
        /// "A1 Lager QtyShipped=5"; before Compute has loaded an item the key and name are null and
        /// string.Format writes them as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} QtyShipped={2}",
                                 this.ItemRecKey,
                                 this.ItemRecName,
                                 this.QtyShipped);
        }

        #endregion



        #region IDrCrItemTransferLine Members

        /// <summary>
        /// Plain flag with no change notification and no effect on any computation in this class.
        /// </summary>
        public bool HasDrCr { get; set; }
        
        /// <summary>
        /// Constant true; there is no setter, so every line reports it.
        /// </summary>
        public bool SendToDrCrTable
        {
            get { return  true; }
        }

        #endregion

        #region Computed Fields


        /// <summary>
        /// Shipped quantity times FromUnitCost, as stored by the last Compute.
        /// </summary>
        public decimal XFromUnitCost
        {
            get { return c.XFromUnitCost; }
        }

        /// <summary>
        /// Shipped quantity times FromUnitDeposit, as stored by the last Compute.
        /// </summary>
        public decimal XFromUnitDeposit
        {
            get { return c.XFromUnitDeposit; }
        }

        /// <summary>
        /// Shipped quantity times W2WFreightCost, as stored by the last Compute.
        /// </summary>
        public decimal XW2WFreightCost
        {
            get { return c.XW2WFreightCost; }
        }

        /// <summary>
        /// Null whenever either W2W excise tax is null, because ToUnitCost is null in that case and
        /// the product with it stays null.
        /// </summary>
        public decimal? XToUnitCost
        {
            get { return c.XToUnitCost; }
        }

        /// <summary>
        /// Null when W2WFromUnitExciseTax is null; otherwise that tax times QtyShipped.
        /// </summary>
        public decimal? XW2WFromUnitExciseTax
        {
            get { return c.XW2WFromUnitExciseTax; }
        }

        public decimal? XW2WToUnitExciseTax
        {
            get { return c.XW2WToUnitExciseTax; }
        }

        /// <summary>
        /// Null until Compute has run with a nonzero ItemNid, and null again after ItemNid goes
        /// back to 0.
        /// </summary>
        public string ItemRecKey
        {
            get { return c.ItemRecKey; }
        }

        public string ItemRecName
        {
            get { return c.ItemRecName; }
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


        /// <summary>
        /// Like the other item flags, false while no item is loaded, because Compute starts from a
        /// zeroed struct.
        /// </summary>
        public bool IsEmpty
        {
            get { return c.IsEmpty; }
        }

        public bool IsAlcohol
        {
            get { return c.IsAlcohol; }
        }

        public bool IsRawGoods
        {
            get { return c.IsRawGoods; }
        }

        public string ItemWriteoffRecKey
        {
            get { return c.ItemWriteoffRecKey; }
        }

        public string ItemWriteoffRecName
        {
            get { return c.ItemWriteoffRecName; }
        }

        /// <summary>
        /// Comes from the cached item record; Compute uses it to decide how to load the two
        /// alternate-pack name properties.
        /// </summary>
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

        public string KitRecKey
        {
            get { return c.KitRecKey; }
        }

        public string KitRecName
        {
            get { return c.KitRecName; }
        }


        /// <summary>
        /// A value type, so the assignment at the start of Compute takes a full copy of the old
        /// values, and that copy is the baseline for both reuse and change notification.
        /// </summary>
        private struct ComputedFields
        {
            public decimal XFromUnitCost;
            public decimal XFromUnitDeposit;
            public decimal XW2WFreightCost;
            public decimal? XToUnitCost;
            public decimal? XW2WFromUnitExciseTax;
            public decimal? XW2WToUnitExciseTax;

            /// <summary>
            /// Snapshot of the line's ItemNid at the last Compute; comparing it to the current
            /// ItemNid is the only way Compute detects an item change.
            /// </summary>
            public int ItemNid;
            public string ItemRecKey;
            public string ItemRecName;
            public string ItemPackName;

            /// <summary>
            /// Snapshot of the writeoff id used for the same reuse test as ItemNid.
            /// </summary>
            public int ItemWriteoffNid;
            public string ItemWriteoffRecKey;
            public string ItemWriteoffRecName;


            public int AltPackFamilyNid;
            public string AltPackFamilyRecKey;
            public string AltPackFamilyRecName;

            /// <summary>
            /// Snapshot of the kit id used for the same reuse test as ItemNid.
            /// </summary>
            public int KitNid;
            public string KitRecKey;
            public string KitRecName;

            public bool IsKeg;
            public bool IsCase;
            public bool IsBillingCode;
            public bool IsPart;
            public bool IsTapHandle;
            public bool IsPOS;
            public bool IsEmpty;
            public bool IsRawGoods;
            public bool IsAlcohol;
        }


        /// <summary>
        /// Recomputes the derived struct; each name pair is reused when its id matches the previous
        /// run, so editing a price does not repeat database cache lookups, and only differing
        /// properties raise events.
        /// </summary>
        public override void Compute()
        {

            // Calls made before construction finishes leave the cache untouched, so it keeps its
            // default contents until a later Compute.
            if (!this.isFinishedConstructing)
            {
                return;
            }

            // While a change batch is open, only a flag is recorded and the cache keeps its old
            // values; what later acts on pendingSetComputedFields lies outside this class.
            if (this.changeNesting > 0)
            {
                this.pendingSetComputedFields = true;
                return;
            }

            // save the old computed fields for later comparison
            ComputedFields oldc = this.c;

            // Starting from a fresh struct means any branch not taken below leaves its fields at
            // null, false or 0; for example, changing ItemNid from 10 to 0 takes neither item
            // branch and clears every item name and flag.
            c = new ComputedFields();
            // These three ids are copied first because every reuse test below compares them with
            // the matching ids in the old copy.
            c.ItemNid = this.ItemNid;
            c.KitNid = f.KitNid;
            c.ItemWriteoffNid = f.ItemWriteoffNid;




            // ItemNid changed

            if (c.ItemNid == oldc.ItemNid)
            {
                // Item has not changed copy

                c.ItemRecKey = oldc.ItemRecKey;
                c.ItemRecName = oldc.ItemRecName;
                c.ItemPackName = oldc.ItemPackName;
                c.IsKeg = oldc.IsKeg;
                c.IsCase = oldc.IsCase;
                c.IsBillingCode = oldc.IsBillingCode;
                c.IsAlcohol = oldc.IsAlcohol;

                c.IsPart = oldc.IsPart;
                c.IsTapHandle = oldc.IsTapHandle;
                c.IsPOS = oldc.IsPOS;
                c.IsEmpty = oldc.IsEmpty;

                // Copied along with the flags, so an unchanged item also keeps its alternate-pack
                // family and the test below reuses the old family names.
                c.AltPackFamilyNid = oldc.AltPackFamilyNid;
                c.IsRawGoods = oldc.IsRawGoods;
            }
            else if (c.ItemNid != 0)
            {
                // Reached only when the item changed to a nonzero id; a single GetItemInfo call
                // supplies the names, pack name, flags and alternate-pack family together.
                CachedItem item = _databaseCache.GetItemInfo(this.ItemNid);

                c.ItemRecKey = item.RecKey;
                c.ItemRecName = item.RecName;
                c.ItemPackName = item.PackName;
                c.IsKeg = item.IsKeg;
                c.IsCase = item.IsCase;
                c.IsBillingCode = item.IsBillingCode;
                c.IsAlcohol = item.IsAlcohol;
                c.IsPart = item.IsPart;
                c.IsTapHandle = item.IsTapHandle;
                c.IsPOS = item.IsPOS;
                c.IsEmpty = item.IsEmpty;
                c.AltPackFamilyNid = item.AltPackFamilyNid;
                c.IsRawGoods = item.IsRawGoods;
            }

            // Alt pack family nid depends on item nid
            if (c.AltPackFamilyNid == oldc.AltPackFamilyNid)
            {
                // Family unchanged since the last run: reuse names. For example, moving from item
                // 10 to item 11 when both report family 10 needs no lookup.
                c.AltPackFamilyRecKey = oldc.AltPackFamilyRecKey;
                c.AltPackFamilyRecName = oldc.AltPackFamilyRecName;
            }
            else if (c.AltPackFamilyNid == c.ItemNid)
            {
                // The family is the item itself, so its names were already loaded above. This
                // branch also handles clearing the item: ItemNid 0 gives family 0, which equals
                // the item id, so both family names become the cleared item's null names without a
                // lookup.
                c.AltPackFamilyRecKey = c.ItemRecKey;
                c.AltPackFamilyRecName = c.ItemRecName;
            }
            else
            {
                // Any other family id needs two separate cache lookups, one for the key and one
                // for the name.
                c.AltPackFamilyRecKey = _databaseCache.GetItemRecKey(c.AltPackFamilyNid);
                c.AltPackFamilyRecName = _databaseCache.GetItemRecName(c.AltPackFamilyNid);
            }

            // writeoff nid changed

            if (c.ItemWriteoffNid == oldc.ItemWriteoffNid)
            {
                // Item writeoff has not changed then copy

                c.ItemWriteoffRecKey = oldc.ItemWriteoffRecKey;
                // Any change, including a change to 0, goes to the cache, so the names shown for a
                // cleared writeoff are whatever the cache returns for id 0.
                c.ItemWriteoffRecName = oldc.ItemWriteoffRecName;
            }
            else
            {
                // fetch item writeoff info
                c.ItemWriteoffRecKey = _databaseCache.GetItemWriteoffRecKey( this.f.ItemWriteoffNid);
                // Reads from f rather than c, which holds the same id because c.ItemWriteoffNid
                // was copied from f at the start.
                c.ItemWriteoffRecName = _databaseCache.GetItemWriteoffRecName(this.f.ItemWriteoffNid);
            }


            // The kit id is resolved through the item lookups, not writeoff ones, and like the
            // writeoff a change to 0 still calls the cache.
            if (c.KitNid == oldc.KitNid)
            {
                // Kit has not changed copy

                c.KitRecKey = oldc.KitRecKey;
                c.KitRecName = oldc.KitRecName;
            }
            else
            {
                c.KitRecKey = _databaseCache.GetItemRecKey(this.f.KitNid);
                c.KitRecName = _databaseCache.GetItemRecName(this.f.KitNid);
            }


            // nothing is computed here other than these relatively simple extended values

            c.XFromUnitCost = this.f.QtyShipped * this.FromUnitCost;
            // For example, QtyShipped 3 and FromUnitDeposit 0.10 give 0.30. The QtyShipped setter
            // does not call Compute itself, so these products pick up a new quantity only when
            // Compute next runs.
            c.XFromUnitDeposit = this.f.QtyShipped * this.FromUnitDeposit;
            // Multiplies by the stored freight value directly; the freight setter calls Compute,
            // so freight edits are reflected at once.
            c.XW2WFreightCost = this.f.QtyShipped * this.f.W2WFreightCost;

            // ToUnitCost is FromUnitCost plus the to-excise minus the from-excise; with 12.00,
            // 1.50 and 1.00 it is 12.50, and QtyShipped 4 gives 50.00. Either excise being null
            // makes the result null.
            c.XToUnitCost = this.f.QtyShipped * this.ToUnitCost;

            // Lifted nullable multiply: a null tax stays null rather than becoming zero.
            c.XW2WFromUnitExciseTax = this.f.QtyShipped * this.f.W2WFromUnitExciseTax;
            c.XW2WToUnitExciseTax = this.f.QtyShipped * this.f.W2WToUnitExciseTax;

            // comare the new computed fields to the old computed fields and notify the display if they are different
            // note that the order of the changes for recalculating cost is such that XFromUnitCost should change first

            if (oldc.ItemRecKey != c.ItemRecKey)
                this.NotifyDisplayPropertyChanged("ItemRecKey");

            // String inequality compares text, so the same name fetched again from the cache
            // raises no event.
            if (oldc.ItemRecName != c.ItemRecName)
                this.NotifyDisplayPropertyChanged("ItemRecName");

            if (oldc.ItemPackName != c.ItemPackName)
                this.NotifyDisplayPropertyChanged("ItemPackName");

            if (oldc.IsKeg != c.IsKeg)
                this.NotifyDisplayPropertyChanged("IsKeg");

            if (oldc.IsCase != c.IsCase)
                this.NotifyDisplayPropertyChanged("IsCase");

            if (oldc.IsBillingCode != c.IsBillingCode)
                this.NotifyDisplayPropertyChanged("IsBillingCode");

            if (oldc.IsAlcohol != c.IsAlcohol)
                this.NotifyDisplayPropertyChanged("IsAlcohol");

            if (oldc.IsPart != c.IsPart)
                this.NotifyDisplayPropertyChanged("IsPart");

            if (oldc.IsTapHandle != c.IsTapHandle)
                this.NotifyDisplayPropertyChanged("IsTapHandle");

            if (oldc.IsPOS != c.IsPOS)
                this.NotifyDisplayPropertyChanged("IsPOS");

            if (oldc.IsEmpty != c.IsEmpty)
                this.NotifyDisplayPropertyChanged("IsEmpty");

            // The id is compared as well as the names, because a new family id can arrive with the
            // same names.
            if (oldc.AltPackFamilyNid != c.AltPackFamilyNid)
                this.NotifyDisplayPropertyChanged("AltPackFamilyNid");

            if (oldc.IsRawGoods != c.IsRawGoods)
                this.NotifyDisplayPropertyChanged("IsRawGoods");

            if (oldc.AltPackFamilyRecKey != c.AltPackFamilyRecKey)
                this.NotifyDisplayPropertyChanged("AltPackFamilyRecKey");

            if (oldc.AltPackFamilyRecName != c.AltPackFamilyRecName)
                this.NotifyDisplayPropertyChanged("AltPackFamilyRecName");


            // Reached after every name and flag comparison; all identity notifications come before
            // the extended amounts below.
            if (oldc.ItemWriteoffRecKey != c.ItemWriteoffRecKey)
                this.NotifyDisplayPropertyChanged("ItemWriteoffRecKey");

            if (oldc.ItemWriteoffRecName != c.ItemWriteoffRecName)
                this.NotifyDisplayPropertyChanged("ItemWriteoffRecName");

            if (oldc.KitRecKey != c.KitRecKey)
                this.NotifyDisplayPropertyChanged("KitRecKey");

            if (oldc.KitRecName != c.KitRecName)
                this.NotifyDisplayPropertyChanged("KitRecName");

            // Extended amounts are compared last, after every identity and name change has been
            // reported.
            if (oldc.XFromUnitCost != c.XFromUnitCost)
                this.NotifyDisplayPropertyChanged("XFromUnitCost");

            if (oldc.XFromUnitDeposit != c.XFromUnitDeposit)
                this.NotifyDisplayPropertyChanged("XFromUnitDeposit");

            if (oldc.XW2WFreightCost != c.XW2WFreightCost)
                this.NotifyPropertyChanged("XW2WFreightCost");

            // Nullable comparison: null against null counts as equal, and null against any number
            // counts as a change.
            if (oldc.XToUnitCost != c.XToUnitCost)
                this.NotifyDisplayPropertyChanged("XToUnitCost");

            if (oldc.XW2WFromUnitExciseTax != c.XW2WFromUnitExciseTax)
                this.NotifyDisplayPropertyChanged("XW2WFromUnitExciseTax");

            if (oldc.XW2WToUnitExciseTax != c.XW2WToUnitExciseTax)
                this.NotifyPropertyChanged("XW2WToUnitExciseTax");
        }

        #endregion

        #region Fields

        /// <summary>
        /// Value type holding everything that is stored rather than derived; Clone copies it whole
        /// with one assignment.
        /// </summary>
        private struct Fields
        {
            // only add fields at the end

            // Editable Fields

            public int Seq;

            /// <summary>
            /// Resolved to kit names in Compute.
            /// </summary>
            public int KitNid;

            public int ItemWriteoffNid;

            /// <summary>
            /// Never negative, because the setter clamps below zero to 0.
            /// </summary>
            public decimal FromUnitCost;

            /// <summary>
            /// Never negative, because the setter throws for negative input before storing
            /// anything.
            /// </summary>
            public decimal FromUnitDeposit;

            /// <summary>
            /// Multiplier for every extended amount in Compute.
            /// </summary>
            public int QtyShipped;

            public int QtyWriteoff;

            public int QtyKitted;

            public int QtyRepacked;

            public int OriginalLoadRequest;

            // DrCrChanges

            public int Dr_TransferOutCost;

            public int Dr_TransferInCost;

            public int Dr_RepackCost;

            public int Dr_WriteoffCost;

            public int Dr_RepackSupplierDeposit;

            public int Dr_TransferOutSupplierDeposit;

            public int Dr_TransferInSupplierDeposit;

            public int Dr_WriteoffSupplierDeposit;

            public int Dr_W2WFreightCost;

            public int Dr_TransferInW2WFreightCost;

            public int Dr_TransferOutW2WFreightCost;

            public int Dr_TransferInW2WExciseTax;

            public int Dr_TransferOutW2WExciseTax;

            public int Dr_TransferInW2WCostDifferential;

            public int Dr_TransferOutW2WCostDifferential;

            public int Cr_TransferOutCost;

            public int Cr_TransferInCost;

            public int Cr_RepackCost;

            public int Cr_WriteoffCost;

            public int Cr_RepackSupplierDeposit;

            public int Cr_TransferOutSupplierDeposit;

            public int Cr_TransferInSupplierDeposit;

            public int Cr_WriteoffSupplierDeposit;

            public int Cr_W2WFreightCost;

            public int Cr_TransferInW2WFreightCost;

            public int Cr_TransferOutW2WFreightCost;

            public int Cr_TransferInW2WExciseTax;

            public int Cr_TransferOutW2WExciseTax;

            public int Cr_TransferInW2WCostDifferential;

            public int Cr_TransferOutW2WCostDifferential;

            public int AccruedPayableAccountNid;

            /// <summary>
            /// Nullable, so a line can have no date code at all.
            /// </summary>
            public ShortDate ?DateCode;
            public eAutoPutaway AutoPutaway;


            public int ToCompanyNid;
            public int FromCompanyNid;

            // Trucklogic Link
            
            
            public decimal W2WFreightCost;

            /// <summary>
            /// A null here makes ToUnitCost, XToUnitCost and XW2WFromUnitExciseTax null.
            /// </summary>
            public decimal ?W2WFromUnitExciseTax;

            public decimal ?W2WToUnitExciseTax;

            public decimal ?W2WCostDifferential;

        }



        #endregion

        /// <summary>
        /// Object initializers run after the constructor and in written order, so the fields are
        /// copied by value before ItemNid is set and any handling of the new item sees the copied
        /// values. Parent, HasDrCr and the derived cache are not copied, so the clone starts
        /// without an owner and gets derived values only from a later Compute.
        /// </summary>
        public ItemTransferLine Clone(IDatabaseCache databaseCache)
        {
            var clonedItemTransferLine = new ItemTransferLine(databaseCache)
                                             {
                                                 f = this.f,
                                                 ItemNid = this.ItemNid
                                             };

            return clonedItemTransferLine;
        }

        
        /// <summary>
        /// Compute runs before the ticket is told to recompute, so the item's names, flags and
        /// extended amounts are already current when the ticket responds.
        /// </summary>
        protected override void OnNewItemNid()
        {
            this.Compute();
            this.SendticketCommand(eTicketCommand.Recompute);
        }

        /// <summary>
        /// Picking a pack name switches the line to the alternate-pack item with that name.
        /// </summary>
        public string ItemPackName
        {
            set
            {
                // Walks the alternate-pack ids of the current item and stops at the first whose
                // pack name equals the value exactly (ordinal, case-sensitive); e.g. ids 10 and 11
                // with packs "12oz" and "16oz" and value "16oz" set ItemNid to 11.
                foreach (int altItemNid in _databaseCache.GetAltPackNids(this.ItemNid))
                {
                    if (_databaseCache.GetItemPackName(altItemNid) == value)
                    {
                        this.ItemNid = altItemNid;
                        return;
                    }
                }
                // Reached when no alternate pack matches, including when the cache returns no ids;
                // ItemNid is left as it was.
                throw new System.ApplicationException("ItemPackName is not valid for Item");
            }

            get
            {
                return c.ItemPackName;
            }
        }

        /// <summary>
        /// Changes the kit and recomputes so the kit names follow; the finally block ensures
        /// EndLoad runs even when Compute or a change handler throws.
        /// </summary>
        public int KitNid
        {
            get { return f.KitNid; }

            set
            {
                // During construction the value is applied even if equal, so the stored id, the
                // notification and the recompute all happen at least once.
                if (this.IsConstructing || value != f.KitNid)
                {
                    try
                    {
                        this.BeginLoad();

                        f.KitNid = value;
                        this.NotifyPropertyChanged("KitNid");

                        this.Compute();
                    }
                    finally
                    {
                        this.EndLoad();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as KitNid, recomputing so the writeoff names follow the new id.
        /// </summary>
        public int ItemWriteoffNid
        {
            get { return f.ItemWriteoffNid; }

            set
            {
                if (this.IsConstructing || value != f.ItemWriteoffNid)
                {
                    try
                    {
                        this.BeginLoad();

                        f.ItemWriteoffNid = value;
                        this.NotifyPropertyChanged("ItemWriteoffNid");

                        this.Compute();
                    }
                    finally
                    {
                        this.EndLoad();
                    }
                }
            }
        }



        /// <summary>
        /// Does not call Compute; it only asks the ticket to recompute, so the extended amounts
        /// here update when Compute is next run.
        /// </summary>
        public int QtyShipped
        {
            get { return f.QtyShipped; }

            set
            {
                if (this.IsConstructing || value != f.QtyShipped)
                {
                    try
                    {
                        this.BeginLoad();

                        f.QtyShipped = value;
                        this.NotifyPropertyChanged("QtyShipped");

                        this.SendticketCommand(eTicketCommand.Recompute);
                    }
                    finally
                    {
                        this.EndLoad();
                    }
                }
            }
        }

        /// <summary>
        /// Stored without BeginLoad or Compute; the ticket is asked to accumulate derived totals
        /// rather than recompute.
        /// </summary>
        public int QtyWriteoff
        {
            get { return f.QtyWriteoff; }

            set
            {
                if (this.IsConstructing || value != f.QtyWriteoff)
                {
                    f.QtyWriteoff = value;
                    this.NotifyPropertyChanged("QtyWriteoff");
                    this.SendticketCommand(eTicketCommand.AccumulateComputedFields);

                }
            }
        }

        /// <summary>
        /// Same pattern as QtyWriteoff: store, notify, then ask the ticket to accumulate.
        /// </summary>
        public int QtyKitted
        {
            get { return f.QtyKitted; }

            set
            {
                if (this.IsConstructing || value != f.QtyKitted)
                {
                    f.QtyKitted = value;
                    this.NotifyPropertyChanged("QtyKitted");
                    this.SendticketCommand(eTicketCommand.AccumulateComputedFields);

                }
            }
        }

        /// <summary>
        /// Same pattern as QtyWriteoff.
        /// </summary>
        public int QtyRepacked
        {
            get { return f.QtyRepacked; }

            set
            {
                if (this.IsConstructing || value != f.QtyRepacked)
                {
                    f.QtyRepacked = value;
                    this.NotifyPropertyChanged("QtyRepacked");
                    this.SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
            }
        }

        /// <summary>
        /// Same pattern as QtyWriteoff.
        /// </summary>
        public int OriginalLoadRequest
        {
            get { return f.OriginalLoadRequest; }

            set
            {
                if (this.IsConstructing || value != f.OriginalLoadRequest)
                {
                    f.OriginalLoadRequest = value;
                    this.NotifyPropertyChanged("OriginalLoadRequest");
                    this.SendticketCommand(eTicketCommand.AccumulateComputedFields);

                }
            }
        }


        public decimal FromUnitCost
        {
            get { return f.FromUnitCost; }

            set
            {
                // Negative input is clamped, e.g. -2.50 is stored as 0; the change test uses the
                // clamped value, so setting -1 while the cost is already 0 does nothing.
                decimal v = Math.Max(value, 0);

                if (this.IsConstructing || v != f.FromUnitCost)
                {
                    try
                    {
                        this.BeginLoad();

                        f.FromUnitCost = v;
                        this.NotifyPropertyChanged("FromUnitCost");

                        // Compute runs before the ticket accumulates, so its totals see the new
                        // XFromUnitCost and XToUnitCost.
                        this.Compute();
                        this.SendticketCommand(eTicketCommand.AccumulateComputedFields);
                    }
                    finally
                    {
                        this.EndLoad();
                    }
                }
            }
        }

        public decimal FromUnitDeposit
        {
            get { return f.FromUnitDeposit; }

            set
            {
                if (this.IsConstructing || value != f.FromUnitDeposit)
                {
                    // Checked after the change test and before any state changes, so a rejected
                    // value leaves the line untouched.
                    if (value < 0)
                    {
                        throw new ApplicationException("The deposit cannot be negative");
                    }

                    try
                    {
                        this.BeginLoad();

                        f.FromUnitDeposit = value;
                        this.NotifyPropertyChanged("FromUnitDeposit");

                        this.Compute();
                        this.SendticketCommand(eTicketCommand.AccumulateComputedFields);
                    }
                    finally
                    {
                        this.EndLoad();
                    }
                }
            }
        }


        public decimal? W2WFromUnitExciseTax
        {
            get { return f.W2WFromUnitExciseTax; }

            set
            {
                // Nullable equality treats null and null as equal, so clearing an already-null tax
                // returns early unless the line is still constructing.
                if (!this.IsConstructing && value == f.W2WFromUnitExciseTax) return;
                
                try
                {
                    this.BeginLoad();

                    f.W2WFromUnitExciseTax = value;
                    this.NotifyPropertyChanged("W2WFromUnitExciseTax");

                    // Recompute is needed because this tax feeds ToUnitCost and two extended
                    // values.
                    this.Compute();
                    this.SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
                finally
                {
                    this.EndLoad();
                }
            }
        }

        public decimal? W2WToUnitExciseTax
        {
            get { return f.W2WToUnitExciseTax; }

            set
            {
                // Same early-return rule as the from-side excise tax.
                if (!this.IsConstructing && value == f.W2WToUnitExciseTax) return;
                
                try
                {
                    this.BeginLoad();

                    f.W2WToUnitExciseTax = value;
                    this.NotifyPropertyChanged("W2WToUnitExciseTax");

                    this.Compute();
                    this.SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
                finally
                {
                    this.EndLoad();
                }
            }
        }


        public decimal? ToUnitCost
        {
            // Not stored; computed on every read with lifted nullable arithmetic, so a null tax on
            // either side makes the result null.
            get { return FromUnitCost + W2WToUnitExciseTax - W2WFromUnitExciseTax; }
        }

        public decimal W2WFreightCost
        {
            get { return f.W2WFreightCost; }

            set
            {
                // Unlike FromUnitCost, negative freight is neither clamped nor rejected.
                if (this.IsConstructing || value != f.W2WFreightCost)
                {
                    try
                    {
                        this.BeginLoad();

                        f.W2WFreightCost = value;
                        this.NotifyPropertyChanged("W2WFreightCost");

                        this.Compute();
                        this.SendticketCommand(eTicketCommand.AccumulateComputedFields);
                    }
                    finally
                    {
                        this.EndLoad();
                    }
                }
            }
        }


        public decimal? W2WCostDifferential
        {
            get { return f.W2WCostDifferential; }

            set
            {
                // Runs the same store, recompute and accumulate steps as the excise taxes, even
                // though Compute never reads this value.
                if (!this.IsConstructing && value == f.W2WCostDifferential) return;
                
                try
                {
                    this.BeginLoad();

                    f.W2WCostDifferential = value;
                    this.NotifyPropertyChanged("W2WCostDifferential");

                    this.Compute();
                    this.SendticketCommand(eTicketCommand.AccumulateComputedFields);
                }
                finally
                {
                    this.EndLoad();
                }
            }
        }

        #region IDrCrTransferLine Members

        #region DrCr

        /// <summary>
        /// Debit setters ignore IsConstructing and trigger no recompute: an equal value is dropped
        /// silently, and any other value is stored and reported.
        /// </summary>
        public int Dr_TransferOutCost
        {
            get { return f.Dr_TransferOutCost; }

            set
            {
                if (this.f.Dr_TransferOutCost != value)
                {
                    this.f.Dr_TransferOutCost = value;
                    this.NotifyPropertyChanged("Dr_TransferOutCost");
                }
            }
        }

        public int Dr_TransferInCost
        {
            get { return f.Dr_TransferInCost; }

            set
            {
                if (this.f.Dr_TransferInCost != value)
                {
                    this.f.Dr_TransferInCost = value;
                    this.NotifyPropertyChanged("Dr_TransferInCost");
                }
            }
        }

        public int Dr_RepackCost
        {
            get { return f.Dr_RepackCost; }

            set
            {
                if (this.f.Dr_RepackCost != value)
                {
                    this.f.Dr_RepackCost = value;
                    this.NotifyPropertyChanged("Dr_RepackCost");
                }
            }
        }

        public int Dr_WriteoffCost
        {
            get { return f.Dr_WriteoffCost; }

            set
            {
                if (this.f.Dr_WriteoffCost != value)
                {
                    this.f.Dr_WriteoffCost = value;
                    this.NotifyPropertyChanged("Dr_WriteoffCost");
                }
            }
        }

        public int Dr_RepackSupplierDeposit
        {
            get { return f.Dr_RepackSupplierDeposit; }

            set
            {
                if (this.f.Dr_RepackSupplierDeposit != value)
                {
                    this.f.Dr_RepackSupplierDeposit = value;
                    this.NotifyPropertyChanged("Dr_RepackSupplierDeposit");
                }
            }
        }

        public int Dr_TransferOutSupplierDeposit
        {
            get { return f.Dr_TransferOutSupplierDeposit; }

            set
            {
                if (this.f.Dr_TransferOutSupplierDeposit != value)
                {
                    this.f.Dr_TransferOutSupplierDeposit = value;
                    this.NotifyPropertyChanged("Dr_TransferOutSupplierDeposit");
                }
            }
        }

        public int Dr_TransferInSupplierDeposit
        {
            get { return f.Dr_TransferInSupplierDeposit; }

            set
            {
                if (this.f.Dr_TransferInSupplierDeposit != value)
                {
                    this.f.Dr_TransferInSupplierDeposit = value;
                    this.NotifyPropertyChanged("Dr_TransferInSupplierDeposit");
                }
            }
        }

        public int Dr_WriteoffSupplierDeposit
        {
            get { return f.Dr_WriteoffSupplierDeposit; }

            set
            {
                if (this.f.Dr_WriteoffSupplierDeposit != value)
                {
                    this.f.Dr_WriteoffSupplierDeposit = value;
                    this.NotifyPropertyChanged("Dr_WriteoffSupplierDeposit");
                }
            }
        }

        /// <summary>
        /// Separate from the transfer-in and transfer-out freight debits that follow; each has its
        /// own stored value and event.
        /// </summary>
        public int Dr_W2WFreightCost
        {
            get { return f.Dr_W2WFreightCost; }

            set
            {
                if (this.f.Dr_W2WFreightCost != value)
                {
                    this.f.Dr_W2WFreightCost = value;
                    this.NotifyPropertyChanged("Dr_W2WFreightCost");
                }
            }
        }

        public int Dr_TransferInW2WFreightCost
        {
            get { return f.Dr_TransferInW2WFreightCost; }

            set
            {
                if (this.f.Dr_TransferInW2WFreightCost != value)
                {
                    this.f.Dr_TransferInW2WFreightCost = value;
                    this.NotifyPropertyChanged("Dr_TransferInW2WFreightCost");
                }
            }
        }

        public int Dr_TransferOutW2WFreightCost
        {
            get { return f.Dr_TransferOutW2WFreightCost; }

            set
            {
                if (this.f.Dr_TransferOutW2WFreightCost != value)
                {
                    this.f.Dr_TransferOutW2WFreightCost = value;
                    this.NotifyPropertyChanged("Dr_TransferOutW2WFreightCost");
                }
            }
        }
        public int Dr_TransferInW2WExciseTax
        {
            get { return f.Dr_TransferInW2WExciseTax; }

            set
            {
                if (this.f.Dr_TransferInW2WExciseTax != value)
                {
                    this.f.Dr_TransferInW2WExciseTax = value;
                    this.NotifyPropertyChanged("Dr_TransferInW2WExciseTax");
                }
            }
        }
        public int Dr_TransferOutW2WExciseTax
        {
            get { return f.Dr_TransferOutW2WExciseTax; }

            set
            {
                if (this.f.Dr_TransferOutW2WExciseTax != value)
                {
                    this.f.Dr_TransferOutW2WExciseTax = value;
                    this.NotifyPropertyChanged("Dr_TransferOutW2WExciseTax");
                }
            }
        }

        public int Dr_TransferInW2WCostDifferential
        {
            get { return f.Dr_TransferInW2WCostDifferential; }

            set
            {
                if (this.f.Dr_TransferInW2WCostDifferential != value)
                {
                    this.f.Dr_TransferInW2WCostDifferential = value;
                    this.NotifyPropertyChanged("Dr_TransferInW2WCostDifferential");
                }
            }
        }
        public int Dr_TransferOutW2WCostDifferential
        {
            get { return f.Dr_TransferOutW2WCostDifferential; }

            set
            {
                if (this.f.Dr_TransferOutW2WCostDifferential != value)
                {
                    this.f.Dr_TransferOutW2WCostDifferential = value;
                    this.NotifyPropertyChanged("Dr_TransferOutW2WCostDifferential");
                }
            }
        }

        #endregion

        #region Cr

        /// <summary>
        /// Credit setters follow the same store-and-notify rule as the debit setters above.
        /// </summary>
        public int Cr_TransferOutCost
        {
            get { return f.Cr_TransferOutCost; }

            set
            {
                if (this.f.Cr_TransferOutCost != value)
                {
                    this.f.Cr_TransferOutCost = value;
                    this.NotifyPropertyChanged("Cr_TransferOutCost");
                }
            }
        }

        public int Cr_TransferInCost
        {
            get { return f.Cr_TransferInCost; }

            set
            {
                if (this.f.Cr_TransferInCost != value)
                {
                    this.f.Cr_TransferInCost = value;
                    this.NotifyPropertyChanged("Cr_TransferInCost");
                }
            }
        }

        public int Cr_RepackCost
        {
            get { return f.Cr_RepackCost; }

            set
            {
                if (this.f.Cr_RepackCost != value)
                {
                    this.f.Cr_RepackCost = value;
                    this.NotifyPropertyChanged("Cr_RepackCost");
                }
            }
        }

        public int Cr_WriteoffCost
        {
            get { return f.Cr_WriteoffCost; }

            set
            {
                if (this.f.Cr_WriteoffCost != value)
                {
                    this.f.Cr_WriteoffCost = value;
                    this.NotifyPropertyChanged("Cr_WriteoffCost");
                }
            }
        }

        public int Cr_RepackSupplierDeposit
        {
            get { return f.Cr_RepackSupplierDeposit; }

            set
            {
                if (this.f.Cr_RepackSupplierDeposit != value)
                {
                    this.f.Cr_RepackSupplierDeposit = value;
                    this.NotifyPropertyChanged("Cr_RepackSupplierDeposit");
                }
            }
        }

        public int Cr_TransferOutSupplierDeposit
        {
            get { return f.Cr_TransferOutSupplierDeposit; }

            set
            {
                if (this.f.Cr_TransferOutSupplierDeposit != value)
                {
                    this.f.Cr_TransferOutSupplierDeposit = value;
                    this.NotifyPropertyChanged("Cr_TransferOutSupplierDeposit");
                }
            }
        }

        public int Cr_TransferInSupplierDeposit
        {
            get { return f.Cr_TransferInSupplierDeposit; }

            set
            {
                if (this.f.Cr_TransferInSupplierDeposit != value)
                {
                    this.f.Cr_TransferInSupplierDeposit = value;
                    this.NotifyPropertyChanged("Cr_TransferInSupplierDeposit");
                }
            }
        }

        public int Cr_WriteoffSupplierDeposit
        {
            get { return f.Cr_WriteoffSupplierDeposit; }

            set
            {
                if (this.f.Cr_WriteoffSupplierDeposit != value)
                {
                    this.f.Cr_WriteoffSupplierDeposit = value;
                    this.NotifyPropertyChanged("Cr_WriteoffSupplierDeposit");
                }
            }
        }

        /// <summary>
        /// Separate from the transfer-in and transfer-out freight credits that follow; each has its
        /// own stored value and event.
        /// </summary>
        public int Cr_W2WFreightCost
        {
            get { return f.Cr_W2WFreightCost; }

            set
            {
                if (this.f.Cr_W2WFreightCost != value)
                {
                    this.f.Cr_W2WFreightCost = value;
                    this.NotifyPropertyChanged("Cr_W2WFreightCost");
                }
            }
        }

        public int Cr_TransferInW2WFreightCost
        {
            get { return f.Cr_TransferInW2WFreightCost; }

            set
            {
                if (this.f.Cr_TransferInW2WFreightCost != value)
                {
                    this.f.Cr_TransferInW2WFreightCost = value;
                    this.NotifyPropertyChanged("Cr_TransferInW2WFreightCost");
                }
            }
        }

        public int Cr_TransferOutW2WFreightCost
        {
            get { return f.Cr_TransferOutW2WFreightCost; }

            set
            {
                if (this.f.Cr_TransferOutW2WFreightCost != value)
                {
                    this.f.Cr_TransferOutW2WFreightCost = value;
                    this.NotifyPropertyChanged("Cr_TransferOutW2WFreightCost");
                }
            }
        }
        public int Cr_TransferInW2WExciseTax
        {
            get { return f.Cr_TransferInW2WExciseTax; }

            set
            {
                if (this.f.Cr_TransferInW2WExciseTax != value)
                {
                    this.f.Cr_TransferInW2WExciseTax = value;
                    this.NotifyPropertyChanged("Cr_TransferInW2WExciseTax");
                }
            }
        }
        public int Cr_TransferOutW2WExciseTax
        {
            get { return f.Cr_TransferOutW2WExciseTax; }

            set
            {
                if (this.f.Cr_TransferOutW2WExciseTax != value)
                {
                    this.f.Cr_TransferOutW2WExciseTax = value;
                    this.NotifyPropertyChanged("Cr_TransferOutW2WExciseTax");
                }
            }
        }

        public int Cr_TransferInW2WCostDifferential
        {
            get { return f.Cr_TransferInW2WCostDifferential; }

            set
            {
                if (this.f.Cr_TransferInW2WCostDifferential != value)
                {
                    this.f.Cr_TransferInW2WCostDifferential = value;
                    this.NotifyPropertyChanged("Cr_TransferInW2WCostDifferential");
                }
            }
        }
        public int Cr_TransferOutW2WCostDifferential
        {
            get { return f.Cr_TransferOutW2WCostDifferential; }

            set
            {
                if (this.f.Cr_TransferOutW2WCostDifferential != value)
                {
                    this.f.Cr_TransferOutW2WCostDifferential = value;
                    this.NotifyPropertyChanged("Cr_TransferOutW2WCostDifferential");
                }
            }
        }

        #endregion


        /// <summary>
        /// Stored and reported only, with the same equality check as the debit and credit values.
        /// </summary>
        public int AccruedPayableAccountNid
        {
            get { return f.AccruedPayableAccountNid; }

            set
            {
                if (this.f.AccruedPayableAccountNid != value)
                {
                    this.f.AccruedPayableAccountNid = value;
                    this.NotifyPropertyChanged("AccruedPayableAccountNid");
                }
            }
        }



       
        #endregion

        public ShortDate? DateCode
        {
            get { return f.DateCode; }
            set
            {
                // Lifted comparison on the nullable date, so null-to-null is no change and
                // null-to-date is one.
                if (f.DateCode != value)
                {
                    f.DateCode = value;

                    NotifyPropertyChanged("DateCode");
                }
            }
        }

        /// <summary>
        /// Store and notify only; no recompute or ticket command follows.
        /// </summary>
        public eAutoPutaway AutoPutaway
        {
            get { return f.AutoPutaway; }
            set
            {
                if (this.f.AutoPutaway != value)
                {
                    this.f.AutoPutaway = value;
                    this.NotifyPropertyChanged("AutoPutaway");
                }
            }
        }

        /// <summary>
        /// Company ids are stored and reported only; nothing in this class uses them for pricing.
        /// </summary>
        public int ToCompanyNid
        {
            get { return f.ToCompanyNid; }

            set
            {
                if (this.f.ToCompanyNid != value)
                {
                    this.f.ToCompanyNid = value;
                    this.NotifyPropertyChanged("ToCompanyNid");
                }
            }
        }

        public int FromCompanyNid
        {
            get { return f.FromCompanyNid; }

            set
            {
                if (this.f.FromCompanyNid != value)
                {
                    this.f.FromCompanyNid = value;
                    this.NotifyPropertyChanged("FromCompanyNid");
                }
            }
        }


        /// <summary>
        /// Assigning null always detaches the line. A non-null owner can be set when there is none
        /// or when it is the same owner; moving straight from one transfer to another throws, so
        /// the line must be cleared first.
        /// </summary>
        public ItemTransfer Parent
        {
            get { return _parent; }

            set
            {

                if (value == null)
                {
                    this._parent = null;
                    return;
                }

                // Compares with the ItemTransfer inequality operator, and the exception is raised
                // before _parent changes, so a rejected assignment leaves the old owner attached.
                if (_parent != null && _parent != value)
                        throw new ApplicationException("An ItemTransferLine can only belong to a single ItemTransfer");

                this._parent = value;
            }
        }

        /// <summary>
        /// Ordering value with the IsConstructing rule used by the quantity setters, but with no
        /// recompute or ticket command.
        /// </summary>
        public int Seq
        {
            get { return f.Seq; }

            set
            {
                if (this.IsConstructing || value != f.Seq)
                {
                    f.Seq = value;
                    this.NotifyPropertyChanged("Seq");
                }
            }
        }
    }
}
