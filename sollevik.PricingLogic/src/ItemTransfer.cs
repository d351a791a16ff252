using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// Satisfies IDrCrItemTransfer by exposing its lines as IDrCrItemTransferLine through
    /// DrCrItemTransferLines, and INotifyPropertyChanged through NotifyPropertyChanged, which also
    /// records each changed name so HasChanges and ChangedProperties can report it.
    /// </summary>
    public class ItemTransfer : IDrCrItemTransfer, INotifyPropertyChanged
    {
        /// <summary>
        /// Taken from the OrderCalculatorCache in the constructor and never reassigned in this
        /// class; the id-to-key and key-to-id lookups, record names, host-warehouse lookups and
        /// item deposits all go through it.
        /// </summary>
        private IDatabaseCache _databaseCache { get; set; }
        /// <summary>
        /// use DatabaseCache only when absolutely necessary...
        /// </summary>
        public IDatabaseCache DatabaseCache
        {
            get { return _databaseCache; }
        }
        /// <summary>
        /// Ordered line storage; each line's Seq mirrors its index here and is renumbered by
        /// ResetSequences after adds, inserts, moves and removes. Bound views receive ListChanged
        /// events from it unless a bulk operation turns them off for a moment.
        /// </summary>
        private BindingList<ItemTransferLine> lines = new BindingList<ItemTransferLine>();

        #region machinery
        /// <summary>
        /// Construction lifecycle: Constructing until EndConstructor starts, InsideEndConstructor
        /// while it runs (property notifications are dropped then), and Constructed afterwards;
        /// nothing in this class moves the state backwards.
        /// </summary>
        internal enum eStateOfConstruction { Constructing, InsideEndConstructor, Constructed }
        eStateOfConstruction stateOfConstruction = eStateOfConstruction.Constructing;
        internal eStateOfConstruction StateOfConstruction { get { return stateOfConstruction; } }
        #endregion

        #region Public properties/methods
        /// <summary>
        /// True in both Constructing and InsideEndConstructor. Most setters use it to store and
        /// notify even when the new value equals the old one, so a loaded value still goes through
        /// its key lookup when it matches the default.
        /// </summary>
        internal bool IsConstructing { get { return (this.stateOfConstruction != eStateOfConstruction.Constructed); } }
        
        /// <summary>
        /// Shared calculator that supplies per-item unit costs in ComputeCosts; Recompute and
        /// ActivateItemCalculatorCache set its ShipDate from ExpectedTransferDate before it is
        /// used.
        /// </summary>
        OrderCalculatorCache orderCalculatorCache;
        public OrderCalculatorCache OrderCalculatorCache { get { return orderCalculatorCache; } }
        
        /// <summary>
        /// WARNING: to add lines, use the AddLine method...
        /// </summary>
        /// <returns></returns>
        public BindingList<ItemTransferLine> Lines { get { return lines; } }

        /// <summary>
        /// Set from the constructor argument; Clone passes true, so every clone reports itself as a
        /// new ticket.
        /// </summary>
        public bool IsNewTicket { get; set; }

        public bool ModifiedByHandheld { get; set; }

        bool isGpInventoryWriteoff;
        public bool IsGPInventoryWriteoff
        {
            get { return isGpInventoryWriteoff; }
            set { isGpInventoryWriteoff = value; }
        }

        /// <summary>
        /// Starts empty; the getter turns a null assigned through the setter back into an empty
        /// string, so readers do not see null.
        /// </summary>
        string editableStatus = "";
        public string EditableStatus 
        { 
            get
            {
                if (string.IsNullOrEmpty(editableStatus))
                    return "";
                return editableStatus;
            }
            set { editableStatus = value; } 
        }

        public enum eTransferStatus { Unprocessed = 0, ReadyToUpload = 1, Uploaded = 2 }
        /// <summary>
        /// A public field, not a property, so assigning it raises no PropertyChanged and is not
        /// recorded in changedFlags or HasChanges.
        /// </summary>
        public eTransferStatus HandheldTransferStatus;

        /// <summary>
        /// Cast is applied lazily, so enumerating the result reads the Lines list as it stands at
        /// that moment rather than when the property was fetched.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IDrCrItemTransferLine> DrCrItemTransferLines { get { return Lines.Cast<IDrCrItemTransferLine>(); } }

        public bool IsBeingProcessedByWarehouseHH { get; set; }

        /// <summary>
        /// This indicates that the ItemTransfer overall should be processed by ULM
        /// and the transactions written to the DrCrTransactions table.  Individual
        /// lines may be excluded from this based on Line.ExcludeFromDrCrTable flag.
        /// 
        /// This is false if a manager is doing a GP-only adjustment.
        /// </summary>
        public bool SendToDrCrTable { get { return VerifiedDate != DateTime.MinValue && !isGpInventoryWriteoff; } }

        /// <summary>
        /// Re-entrancy guard for Line_ItemTransferCommand: while a line-triggered Recompute or
        /// AccumulateComputedFields is running, further commands raised by lines are ignored.
        /// </summary>
        private bool processingItemTransferCommand = false;

        /// <summary>
        /// All persisted header values in one value-type struct, so Clone copies the whole header
        /// with a single assignment and GetReversingTicket can swap from/to members directly,
        /// bypassing setters, key lookups and notifications.
        /// </summary>
        private struct Fields
        {
            public int TicketNumber;
            public int EnteredByNid;
            public DateTime EnteredDate;
            public int FromInventoryBatchNid;
            public int FromTrkNid;
            public int FromWhseNid;
            public int FromHostWhseNid;
            public int FromDropPointNid;
            public int FromEmpNid;
            public int ToInventoryBatchNid;
            public int ToTrkNid;
            public int ToWhseNid;
            public int ToHostWhseNid;
            public int ToDropPointNid;
            public int ToEmpNid;
            public int? DriverNid;
            public int? HelperNid;
            public int? DriverActionTypeNid;
            public int? HelperActionTypeNid;
            public int? APExportBatchNid;
            public bool NeedsAPBills;
            public bool HasAllAPBills;
            public string ItemLocationsBlob;
            public eWMSLocationType FromWMSLocationType;
            public int FromWMSLocationID;
            public eWMSLocationType ToWMSLocationType;
            public int ToWMSLocationID;
            public int? PickOrderNumber;
            public int? FromReplenishmentPurchaseNumber;
            public int? CheckInStartedByEmpNid;
            public DateTime? CheckInStartedTime;
            public int? CheckInCompletedByEmpNid;
            public DateTime? CheckInCompletedTime;
            public int VerifiedByNid;
            public DateTime VerifiedDate;
            public int ConfirmedByNid;
            public DateTime ConfirmedDate;
            public int WaybilledByNid;
            public DateTime WaybilledDate;
            public bool IsVoided;
            public int ByEmpNid;
            public DateTime ExpectedTransferDate;
            public DateTime TruckAssignmentTimeStamp;
            public int ItemWriteoffNid;
            public int TransferTypeNid;
            public bool IsLegacyTicket;
            public byte LoadNumber;
            public bool TruckSetViaTruckAssignmentPlugin;
            public bool IsProcessedByULM;
            public DateTime ModifiedByRoadNetTime;
            public string ILSReferenceID;
            public int LedgerBatchNid;
            public string Note;
            public int HotShotOrderNumber;
            public bool IsHotShotTransferOut;
            public bool IsHotShotTransferIn;
            public int AdjustmentForItemTransferTicketNumber;
            public bool IsCrossDockLocked;

            public ItemTransfer.eTransferTicketType TransferTicketType;
            public ItemTransfer.eStatus Status;
        }
        /// <summary>
        /// Header storage written by the setters and read straight back by most getters; the cached
        /// record keys live outside it.
        /// </summary>
        private Fields f;

        /// <summary>
        /// Underlying integers follow declaration order from 0, e.g. Adds is 0, Load is 7 and
        /// HotShotTransferIn is 12. GetTicketTypeDescription maps the first thirteen members to
        /// display text.
        /// </summary>
        public enum eTransferTicketType
        {
            Adds,
            Cuts,
            Writeoffs,
            PreorderedLoad,
            Kits,
            Repacks,
            SummaryTransfer,
            Load,
            SummaryTransferFromOTL,
            PlaceToPlaceTransfer,
            StripTruck,
            HotShotTransferOut,
            HotShotTransferIn,
            // Ticket types the handheld's files test for by these names; appended so the numbers
            // above keep their values.
            Return,
            ReturnByTrucker,
            InventoryReassignment,
            BackhaulTicket,
        }

        /// <summary>
        /// Explicit values; Finished is 0, so a default Fields struct starts out Finished.
        /// RepositionInQueue orders four of these as WaitingForWaybill, WaitingForVerification,
        /// WaitingForConfirmation, Finished, and GetStatusMessage words the four waiting states and
        /// shows any other value as Finished.
        /// </summary>
        public enum eStatus
        {
            Finished = 0,
            WaitingForWaybill = 1,
            WaitingForVerification = 2,
            WaitingForConfirmation = 3,
            WaitingForReconciliation = 4,
            TransferQueued = 5,
        }

        /// <summary>
        /// Only stores the caches, ticket number and new flag. It writes f.TicketNumber directly,
        /// so the range check in the TicketNumber setter is skipped and Clone can pass 0. The
        /// object stays Constructing until EndConstructor, so loaders set properties and add lines
        /// first.
        /// </summary>
        public ItemTransfer(OrderCalculatorCache orderCalculatorCache, int ticketNumber, bool isNewTicket)
        {
            this._databaseCache = orderCalculatorCache.DatabaseCache;
            this.orderCalculatorCache = orderCalculatorCache;
            this.f.TicketNumber = ticketNumber;
            this.IsNewTicket = isNewTicket;
        }
        /// <summary>
        /// Renumbers Seq from 0 in list order; e.g. after inserting a line at index 1 into three
        /// lines, Seq reads 0,1,2,3 with the new line holding 1.
        /// </summary>
        private void ResetSequences()
        {
            int seq = 0;
            foreach (var line in this.lines)
            {
                line.Seq = seq++;
            }
        }
        /// <summary>
        /// Handler that AddLine attaches to each line's TicketCommand and that RemoveLines and
        /// ClearLines detach; it lets a line ask the transfer for a full recompute with cost lookup
        /// or for a plain re-total.
        /// </summary>
        private void Line_ItemTransferCommand(object sender, TicketLine.TicketCommandEventArgs e)
        {
            // A command arriving while one is being handled is dropped, so a line reacting to the
            // recompute cannot start a nested one.
            if (this.processingItemTransferCommand)
                return;
            this.processingItemTransferCommand = true;
            switch (e.TicketCommand)
            {
                case TicketLine.eTicketCommand.Recompute:
                    this.Recompute();
                    break;
                case TicketLine.eTicketCommand.AccumulateComputedFields:
                    this.AccumulateComputedFields();
                    break;
                default:
                    // Any command value other than these two throws ApplicationException naming
                    // it.
                    throw new System.ApplicationException(String.Format("Unknown ItemTransferCommand: {0}", e.TicketCommand));
            }
            this.processingItemTransferCommand = false;
        }
        /// <summary>
        /// Single-line wrapper; going through RemoveLines keeps unsubscription, resequencing and
        /// the closing Recompute the same as for a batch.
        /// </summary>
        public void RemoveLine(ItemTransferLine line)
        {
            this.RemoveLines(new ItemTransferLine[] { line });
        }
        /// <summary>
        /// returns the position in the list where the set of lines got moved...
        /// </summary>
        /// <param name="linesToMove"></param>
        /// <returns></returns>
        public int MoveLines(ItemTransferLine[] linesToMove, bool moveUp)
        {
            // MoveLines takes the block out, then reinserts it in the given order at
            // currentPosition-1 (up) or currentPosition+1 (down), both applied to the shortened
            // list, and returns where the first moved line lands. Example: A,B,C,D,E moving [B,C]
            // down: currentPosition is 1, the list becomes A,D,E, newPosition is 2, the result is
            // A,D,B,C,E and 2 is returned. Moving [C] up in A,B,C gives A,C,B and returns 1. Empty
            // input changes nothing and returns 0.
            if (linesToMove.Length == 0)
                return 0;
            // Mutes ListChanged during the remove and insert steps so bound views do not refresh
            // after each one; the ResetBindings at the end reports the finished order in one
            // event.
            this.lines.RaiseListChangedEvents = false;

            var firstLineToMove = linesToMove[0];

            // Read before removal; the target index below is then applied to the list after the
            // block has been taken out.
            int currentPosition = this.lines.IndexOf(firstLineToMove);

            foreach (var line in linesToMove)
            {
                this.lines.Remove(line);
            }
            int newPosition;
            {
                // Clamped: moving up from the top stays at 0, and moving down is capped at the
                // shortened list's count, which appends. Example: moving [C] down in A,B,C gives
                // currentPosition 2 and count 2, so newPosition is 2 and C is appended back at the
                // end.
                if (moveUp)
                    newPosition = currentPosition > 0 ? (currentPosition - 1) : 0;
                else
                    newPosition = currentPosition < this.lines.Count ? (currentPosition + 1) : this.lines.Count;
                // When the target equals the count the block is appended in order with Add;
                // otherwise each line is inserted at consecutive indexes so the block keeps its
                // order.
                if (newPosition == this.lines.Count)
                {
                    foreach (var insertedLine in linesToMove)
                    {
                        this.lines.Add(insertedLine);
                    }
                }
                else
                {
                    for (int i = 0; i < linesToMove.Length; i++)
                    {
                        this.lines.Insert(newPosition + i, linesToMove[i]);
                    }
                }
            }
            // Seq values are refreshed before events are switched back on, so the reset
            // notification is raised after the numbering matches the new order.
            this.ResetSequences();
            this.lines.RaiseListChangedEvents = true;
            this.lines.ResetBindings();
            return newPosition;
        }
        /// <summary>
        /// Detaches and removes the given lines, recomputes, and returns an index for the caller to
        /// select: the first removed line's old position, pulled back to the new last index if it
        /// is now past the end. Example: removing the last of three lines gives position 2, count
        /// 2, and returns 1. Empty input returns -1, as does a list left empty or a first line not
        /// found.
        /// </summary>
        public int RemoveLines(ItemTransferLine[] linesToRemove)
        {
            if (linesToRemove.Length == 0)
                return -1;
            var firstLineToRemove = linesToRemove[0];
            int currentPosition = this.lines.IndexOf(firstLineToRemove);

            // BeginLoad throws unless EndConstructor has run, so this method needs a constructed
            // transfer. Inside the load the transfer's property events are held back and any
            // Recompute is deferred to EndLoad.
            this.BeginLoad();
            // A single removal keeps the BindingList's own per-item event; several removals are
            // muted and followed by one reset event.
            if (linesToRemove.Length > 1)
                this.lines.RaiseListChangedEvents = false;
            foreach (var line in linesToRemove)
            {
                // Unsubscribing before removal keeps a removed line from sending commands to this
                // transfer later.
                line.TicketCommand -= new EventHandler<TicketLine.TicketCommandEventArgs>(this.Line_ItemTransferCommand);
                this.lines.Remove(line);
            }
            this.ResetSequences();
            if (linesToRemove.Length > 1)
            {
                this.lines.RaiseListChangedEvents = true;
                this.lines.ResetBindings();
            }
            this.EndLoad();
            // Full recompute after the load ends, so unit costs are refreshed and totals rebuilt
            // without the removed lines.
            this.Recompute();

            if (currentPosition >= this.lines.Count)
                currentPosition = this.lines.Count - 1;

            return currentPosition;
        }
        /// <summary>
        /// use this instead of: ItemTransfer.Lines.Clear();
        /// </summary>
        public void ClearLines()
        {
            // ClearLines detaches the handler from each line before clearing, so cleared lines no
            // longer call back into this transfer, then recomputes so totals are rebuilt over the
            // empty list.
            foreach (var line in this.lines)
            {
                line.TicketCommand -= new EventHandler<TicketLine.TicketCommandEventArgs>(this.Line_ItemTransferCommand);
            }
            this.lines.Clear();
            this.Recompute();
        }
        /// <summary>
        /// Use this method instead of lines.Add...
        /// </summary>
        /// <param name="newLine"></param>
        /// <returns></returns>
        public ItemTransferLine AddLine(ItemTransferLine newLine)
        {
            // AddLine appends by passing the current last line as the anchor, or null when the
            // list is empty; it returns the same instance that was passed in.
            if (this.lines.Count == 0)
            {
                AddLine(newLine, null);
            }
            else
            {
                AddLine(newLine, this.lines[this.lines.Count - 1]);
            }
            return newLine;
        }
        /// <summary>
        /// use index == 0 to insert on top...
        /// </summary>
        /// <param name="index"></param>
        /// <param name="newLine"></param>
        /// <returns></returns>
        public ItemTransferLine InsertLine(int index, ItemTransferLine newLine)
        {
            // Index counts positions in Lines: 0 goes to the head, otherwise the line is placed
            // after lines[index-1], which puts it at index. Example: with A,B,C, index 2 anchors
            // on B and gives A,B,new,C; index 3 anchors on C and appends. An index above Count
            // makes the list indexer throw.
            if (index == 0)
            {
                this.AddLine(newLine, null);
            }
            else
            {
                this.AddLine(newLine, this.lines[index - 1]);
            }
            return newLine;
        }

        /// <summary>
        /// Inserts the line after the given line.
        /// </summary>
        /// <param name="newLine"></param>
        /// <param name="afterLine">if null, inserts at head of lineitems</param>
        /// <returns></returns>
        public ItemTransferLine AddLine(ItemTransferLine newLine, ItemTransferLine afterLine /* can be null! -- which means insert at head of list */)
        {
            // Central insertion path used by the other add and insert methods and by Clone: it
            // sets the parent, places the line, renumbers Seq, finishes the line's construction,
            // enrols it in an active load, subscribes to its TicketCommand and recomputes. Parent
            // is assigned before the line's EndConstructor runs.
            newLine.Parent = this;
            if (this.lines.Count == 0)
            {
                this.lines.Add(newLine);
            }
            else
            {
                if (afterLine == null)
                {
                    this.lines.Insert(0, newLine);
                }
                else if ((object)afterLine == (object)this.lines[this.lines.Count - 1])
                {
                    this.lines.Add(newLine);
                }
                else
                {
                    // An anchor that is not in the list gives IndexOf -1, which places the new
                    // line at index 0.
                    int index = lines.IndexOf(afterLine);
                    this.lines.Insert(index + 1, newLine);
                }
            }
            this.ResetSequences();
            // The line's own construction is finished here, after it has its parent, position and
            // Seq.
            newLine.EndConstructor();

            // A line added between BeginLoad and EndLoad is put into load mode as well, so
            // EndLoad's loop over the lines ends its load along with the others.
            if (this.isInsideBeginLoad)
                newLine.BeginLoad();

            // Subscribed after EndConstructor and load setup, so commands the line raises during
            // that setup are not received here.
            newLine.TicketCommand += new EventHandler<TicketLine.TicketCommandEventArgs>(this.Line_ItemTransferCommand);
            // Does nothing while the transfer is still Constructing and only flags a deferred
            // recompute inside a load; otherwise costs for all lines are refreshed on each add.
            this.Recompute();
            return newLine;
        }
        /// <summary>
        /// </summary>
        /// <param name="itemNid"></param>
        /// <param name="qtyShipped"></param>
        /// <returns></returns>
        public ItemTransferLine AddLine(int itemNid,
            int qtyShipped)
        {
            // Builds a line on this transfer's database cache with only an item and a shipped
            // quantity, then appends it; a negative quantity counts toward the returned totals in
            // AccumulateComputedFields.
            var newLine = new ItemTransferLine(this._databaseCache);
            newLine.ItemNid = itemNid;
            newLine.QtyShipped = qtyShipped;
            return this.AddLine(newLine);
        }

        /// <summary>
        /// A header line with the ticket number followed by one line per ItemTransferLine.ToString,
        /// joined with CRLF; an empty transfer gives just the header and a trailing CRLF.
        /// </summary>
        public override string ToString()
        {
            var lineTexts = new List<string>();
            foreach (var line in this.lines)
            {
                lineTexts.Add(line.ToString());
            }
            return String.Format("Item Transfer {0}\r\n{1}", this.TicketNumber, String.Join("\r\n", lineTexts.ToArray()));
        }

        /// <summary>
        /// Id, key and display name describe one value, so a change through either the id or the
        /// key setter announces all three names.
        /// </summary>
        private void NotifyEnteredByNidChanged()
        {
            this.NotifyPropertyChanged("EnteredByNid");
            this.NotifyPropertyChanged("EnteredByRecKey");
            this.NotifyPropertyChanged("EnteredByRecName");
        }

        /// <summary>
        /// Only the stored value and its own event change here; StatusMessage, which includes the
        /// type text, is rebuilt only at the next AccumulateComputedFields.
        /// </summary>
        public ItemTransfer.eTransferTicketType TransferTicketType
        {
            get { return this.f.TransferTicketType; }
            set
            {
                if (this.IsConstructing || value != this.f.TransferTicketType)
                {
                    this.f.TransferTicketType = value;
                    this.NotifyPropertyChanged("TransferTicketType");
                }
            }
        }
        /// <summary>
        /// Writing Status does not refresh StatusMessage; that happens at the next
        /// AccumulateComputedFields, e.g. from EndLoad or a setter that triggers it.
        /// </summary>
        public eStatus Status
        {
            get { return this.f.Status; }
            set
            {
                if (this.IsConstructing || value != this.f.Status)
                {
                    this.f.Status = value;
                    this.NotifyPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Key cache for EnteredByNid, stored outside Fields, so copying f as Clone does leaves it
        /// at its initial empty value.
        /// </summary>
        private string enteredByRecKey = "";
        /// <summary>
        /// The id setter looks up the key, and the key setter below looks up the id. Each side
        /// writes the other's backing store directly rather than its setter, so the pair does not
        /// bounce between the two setters.
        /// </summary>
        public int EnteredByNid
        {
            get { return this.f.EnteredByNid; }
            set
            {
                if (this.IsConstructing || value != this.f.EnteredByNid)
                {
                    this.f.EnteredByNid = value;
                    this.enteredByRecKey = this._databaseCache.GetEmpRecKey(value);
                    this.NotifyEnteredByNidChanged();
                }
            }
        }
        /// <summary>
        /// The id becomes whatever GetEmpRecNid returns for the key; when that is 0, the name
        /// getter reports the key as not on file.
        /// </summary>
        public string EnteredByRecKey
        {
            get { return this.enteredByRecKey; }
            set
            {
                if (this.IsConstructing || value != this.enteredByRecKey)
                {
                    this.enteredByRecKey = value;
                    this.f.EnteredByNid = this._databaseCache.GetEmpRecNid(this.enteredByRecKey);
                    this.NotifyEnteredByNidChanged();
                }
            }
        }
        /// <summary>
        /// Three outcomes: a non-zero id gives the cached employee name; id 0 with a key entered
        /// gives '#KEY: NOT ON FILE', e.g. key 123 shows '#123: NOT ON FILE'; id 0 with no key
        /// gives an empty string. The other RecName getters follow this shape, ItemWriteoffRecName
        /// with an extra prefix.
        /// </summary>
        public string EnteredByRecName
        {
            get
            {
                if (this.f.EnteredByNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.enteredByRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.enteredByRecKey);
                    return "";
                }
                return this._databaseCache.GetEmpRecName(this.f.EnteredByNid);
            }
        }

        private void NotifyFromTrkNidChanged()
        {
            this.NotifyPropertyChanged("FromTrkNid");
            this.NotifyPropertyChanged("FromTrkRecKey");
            this.NotifyPropertyChanged("FromTrkRecName");
        }
        private string fromTrkRecKey = "";
        /// <summary>
        /// Besides the key lookup, a truck change re-derives FromHostWhseNid from the current
        /// from-warehouse, truck and drop-point ids. The key setter below sets the id without this
        /// step.
        /// </summary>
        public int FromTrkNid
        {
            get { return this.f.FromTrkNid; }
            set
            {
                if (this.IsConstructing || value != this.f.FromTrkNid)
                {
                    this.f.FromTrkNid = value;
                    this.fromTrkRecKey = this._databaseCache.GetTruckRecKey(value);
                    this.NotifyFromTrkNidChanged();
                    // Goes through the FromHostWhseNid setter, which notifies only on a real
                    // change and has no construction check.
                    this.FromHostWhseNid = this._databaseCache.GetHostWhseNid(this.FromWhseNid, this.FromTrkNid, this.FromDropPointNid);
                }
            }
        }
        /// <summary>
        /// Sets f.FromTrkNid directly, so the host warehouse is not re-derived on this path.
        /// </summary>
        public string FromTrkRecKey
        {
            get { return this.fromTrkRecKey; }
            set
            {
                if (this.IsConstructing || value != this.fromTrkRecKey)
                {
                    this.fromTrkRecKey = value;
                    this.f.FromTrkNid = this._databaseCache.GetTruckRecNid(this.fromTrkRecKey);
                    this.NotifyFromTrkNidChanged();
                }
            }
        }
        /// <summary>
        /// Same not-on-file rule as EnteredByRecName, using the truck lookups.
        /// </summary>
        public string FromTrkRecName
        {
            get
            {
                if (this.f.FromTrkNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.fromTrkRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.fromTrkRecKey);
                    return "";
                }
                return this._databaseCache.GetTruckRecName(this.f.FromTrkNid);
            }
        }

        private void NotifyToTrkNidChanged()
        {
            this.NotifyPropertyChanged("ToTrkNid");
            this.NotifyPropertyChanged("ToTrkRecKey");
            this.NotifyPropertyChanged("ToTrkRecName");
        }

        private string toTrkRecKey = "";
        /// <summary>
        /// Mirror of FromTrkNid for the destination: a truck change also re-derives ToHostWhseNid
        /// from the to-warehouse, truck and drop-point ids.
        /// </summary>
        public int ToTrkNid
        {
            get { return this.f.ToTrkNid; }
            set
            {
                if (this.IsConstructing || value != this.f.ToTrkNid)
                {
                    this.f.ToTrkNid = value;
                    this.toTrkRecKey = this._databaseCache.GetTruckRecKey(value);
                    this.NotifyToTrkNidChanged();
                    this.ToHostWhseNid = this._databaseCache.GetHostWhseNid(this.ToWhseNid, this.ToTrkNid, this.ToDropPointNid);
                }
            }
        }
        /// <summary>
        /// Sets f.ToTrkNid directly, so ToHostWhseNid is not re-derived here.
        /// </summary>
        public string ToTrkRecKey
        {
            get { return this.toTrkRecKey; }
            set
            {
                if (this.IsConstructing || value != this.toTrkRecKey)
                {
                    this.toTrkRecKey = value;
                    this.f.ToTrkNid = this._databaseCache.GetTruckRecNid(this.toTrkRecKey);
                    this.NotifyToTrkNidChanged();
                }
            }
        }
        public string ToTrkRecName
        {
            get
            {
                if (this.f.ToTrkNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.toTrkRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.toTrkRecKey);
                    return "";
                }
                return this._databaseCache.GetTruckRecName(this.f.ToTrkNid);
            }
        }

        /// <summary>
        /// Normally derived rather than entered: the from-warehouse, truck and drop-point id
        /// setters and EndConstructor fill it from GetHostWhseNid. ComputeCosts uses it as the
        /// warehouse for unit-cost lookup and FromLocationHandle uses it in place of FromWhseNid.
        /// Setting it does not trigger Recompute.
        /// </summary>
        public int FromHostWhseNid  
        { 
            get { return this.f.FromHostWhseNid; }
            set
            {
                if (value != this.f.FromHostWhseNid)
                {
                    this.f.FromHostWhseNid = value;
                    this.NotifyPropertyChanged("FromHostWhseNid");
                }
            }
        }
        /// <summary>
        /// Destination counterpart of FromHostWhseNid, filled by the to-side id setters and
        /// EndConstructor and used by ToLocationHandle.
        /// </summary>
        public int ToHostWhseNid    
        {
            get { return this.f.ToHostWhseNid; }
            set
            {
                if (value != this.f.ToHostWhseNid)
                {
                    this.f.ToHostWhseNid = value;
                    this.NotifyPropertyChanged("ToHostWhseNid");
                }
            }
        }

        /// <summary>
        /// Uses the entered warehouse ids, not the derived host ids; e.g. from warehouse 3 to a
        /// truck with ToWhseNid 0 gives false.
        /// </summary>
        public bool IsWarehouseToWarehouse
        {
            get { return (this.FromWhseNid != 0 && this.ToWhseNid != 0); }
        }

        /// <summary>
        /// Unlike the truck and drop-point notifiers, this one also re-totals, which rebuilds
        /// StatusMessage and the other computed values.
        /// </summary>
        private void NotifyFromWhseNidChanged()
        {
            this.NotifyPropertyChanged("FromWhseNid");
            this.NotifyPropertyChanged("FromWhseRecKey");
            this.NotifyPropertyChanged("FromWhseRecName");
            this.AccumulateComputedFields();
        }
        private string fromWhseRecKey = "";
        /// <summary>
        /// The notification and re-total run first, and FromHostWhseNid is re-derived afterwards.
        /// Line unit costs are not looked up again here; that happens on the next Recompute.
        /// </summary>
        public int FromWhseNid
        {
            get { return this.f.FromWhseNid; }
            set
            {
                if (this.IsConstructing || value != this.f.FromWhseNid)
                {
                    this.f.FromWhseNid = value;
                    this.fromWhseRecKey = this._databaseCache.GetWhseRecKey(value);
                    this.NotifyFromWhseNidChanged();
                    this.FromHostWhseNid = this._databaseCache.GetHostWhseNid(this.FromWhseNid, this.FromTrkNid, this.FromDropPointNid);
                }
            }
        }
        /// <summary>
        /// Sets f.FromWhseNid directly, so the FromWhseNid setter's host-warehouse refresh does not
        /// run on this path.
        /// </summary>
        public string FromWhseRecKey
        {
            get { return this.fromWhseRecKey; }
            set
            {
                if (this.IsConstructing || value != this.fromWhseRecKey)
                {
                    this.fromWhseRecKey = value;
                    this.f.FromWhseNid = this._databaseCache.GetWhseRecNid(this.fromWhseRecKey);
                    this.NotifyFromWhseNidChanged();
                }
            }
        }
        public string FromWhseRecName
        {
            get
            {
                if (this.f.FromWhseNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.fromWhseRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.fromWhseRecKey);
                    return "";
                }
                return this._databaseCache.GetWhseRecName(this.f.FromWhseNid);
            }
        }

        private void NotifyToWhseNidChanged()
        {
            this.NotifyPropertyChanged("ToWhseNid");
            this.NotifyPropertyChanged("ToWhseRecKey");
            this.NotifyPropertyChanged("ToWhseRecName");
            this.AccumulateComputedFields();
        }

        private string toWhseRecKey = "";
        /// <summary>
        /// Destination counterpart of FromWhseNid: key lookup, notification with re-total, then
        /// ToHostWhseNid re-derived from the to-side ids.
        /// </summary>
        public int ToWhseNid
        {
            get { return this.f.ToWhseNid; }
            set
            {
                if (this.IsConstructing || value != this.f.ToWhseNid)
                {
                    this.f.ToWhseNid = value;
                    this.toWhseRecKey = this._databaseCache.GetWhseRecKey(value);
                    this.NotifyToWhseNidChanged();
                    this.ToHostWhseNid = this._databaseCache.GetHostWhseNid(this.ToWhseNid, this.ToTrkNid, this.ToDropPointNid);
                }
            }
        }
        /// <summary>
        /// Sets f.ToWhseNid directly, so ToHostWhseNid is not re-derived here.
        /// </summary>
        public string ToWhseRecKey
        {
            get { return this.toWhseRecKey; }
            set
            {
                if (this.IsConstructing || value != this.toWhseRecKey)
                {
                    this.toWhseRecKey = value;
                    this.f.ToWhseNid = this._databaseCache.GetWhseRecNid(this.toWhseRecKey);
                    this.NotifyToWhseNidChanged();
                }
            }
        }
        public string ToWhseRecName
        {
            get
            {
                if (this.f.ToWhseNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.toWhseRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.toWhseRecKey);
                    return "";
                }
                return this._databaseCache.GetWhseRecName(this.f.ToWhseNid);
            }
        }

        private void NotifyFromDropPointNidChanged()
        {
            this.NotifyPropertyChanged("FromDropPointNid");
            this.NotifyPropertyChanged("FromDropPointRecKey");
            this.NotifyPropertyChanged("FromDropPointRecName");
        }

        private string fromDropPointRecKey = "";
        /// <summary>
        /// A drop-point change re-derives FromHostWhseNid the same way the from-warehouse and
        /// from-truck setters do.
        /// </summary>
        public int FromDropPointNid
        {
            get { return this.f.FromDropPointNid; }
            set
            {
                if (this.IsConstructing || value != this.f.FromDropPointNid)
                {
                    this.f.FromDropPointNid = value;
                    this.fromDropPointRecKey = this._databaseCache.GetDropPointRecKey(value);
                    this.NotifyFromDropPointNidChanged();
                    this.FromHostWhseNid = this._databaseCache.GetHostWhseNid(this.FromWhseNid, this.FromTrkNid, this.FromDropPointNid);
                }
            }
        }
        /// <summary>
        /// Sets f.FromDropPointNid directly, so the host warehouse is not re-derived on this path.
        /// </summary>
        public string FromDropPointRecKey
        {
            get { return this.fromDropPointRecKey; }
            set
            {
                if (this.IsConstructing || value != this.fromDropPointRecKey)
                {
                    this.fromDropPointRecKey = value;
                    this.f.FromDropPointNid = this._databaseCache.GetDropPointRecNid(this.fromDropPointRecKey);
                    this.NotifyFromDropPointNidChanged();
                }
            }
        }
        public string FromDropPointRecName
        {
            get
            {
                if (this.f.FromDropPointNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.fromDropPointRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.fromDropPointRecKey);
                    return "";
                }
                return this._databaseCache.GetDropPointRecName(this.f.FromDropPointNid);
            }
        }

        private void NotifyToDropPointNidChanged()
        {
            this.NotifyPropertyChanged("ToDropPointNid");
            this.NotifyPropertyChanged("ToDropPointRecKey");
            this.NotifyPropertyChanged("ToDropPointRecName");
        }
        private string toDropPointRecKey = "";
        /// <summary>
        /// Destination counterpart: a drop-point change re-derives ToHostWhseNid.
        /// </summary>
        public int ToDropPointNid
        {
            get { return this.f.ToDropPointNid; }
            set
            {
                if (this.IsConstructing || value != this.f.ToDropPointNid)
                {
                    this.f.ToDropPointNid = value;
                    this.toDropPointRecKey = this._databaseCache.GetDropPointRecKey(value);
                    this.NotifyToDropPointNidChanged();
                    this.ToHostWhseNid = this._databaseCache.GetHostWhseNid(this.ToWhseNid, this.ToTrkNid, this.ToDropPointNid);
                }
            }
        }
        public string ToDropPointRecKey
        {
            get { return this.toDropPointRecKey; }
            set
            {
                if (this.IsConstructing || value != this.toDropPointRecKey)
                {
                    this.toDropPointRecKey = value;
                    this.f.ToDropPointNid = this._databaseCache.GetDropPointRecNid(this.toDropPointRecKey);
                    this.NotifyToDropPointNidChanged();
                }
            }
        }


        private void NotifyDriverNidChanged()
        {
            this.NotifyPropertyChanged("DriverNid");
        }
        /// <summary>
        /// Nullable, with no key or name pair; null means none. Outside construction, assigning the
        /// current value, null included, returns early without notifying.
        /// </summary>
        public int? DriverNid
        {
            get { return this.f.DriverNid; }
            set
            {
                if (!this.IsConstructing)
                {
                    if (value == this.f.DriverNid)
                        return;
                }
                this.f.DriverNid = value;
                this.NotifyDriverNidChanged();
            }
        }

        private void NotifyDriverActionTypeNidChanged()
        {
            this.NotifyPropertyChanged("DriverActionTypeNid");
        }
        /// <summary>
        /// Same nullable rule as DriverNid: an equal value is ignored once constructed, otherwise
        /// stored and announced under its own name only.
        /// </summary>
        public int? DriverActionTypeNid
        {
            get { return this.f.DriverActionTypeNid; }
            set
            {
                if (!this.IsConstructing)
                {
                    if (value == this.f.DriverActionTypeNid)
                        return;
                }
                this.f.DriverActionTypeNid = value;
                this.NotifyDriverActionTypeNidChanged();
            }
        }

        private void NotifyHelperNidChanged()
        {
            this.NotifyPropertyChanged("HelperNid");
        }
        /// <summary>
        /// Same nullable rule as DriverNid.
        /// </summary>
        public int? HelperNid
        {
            get { return this.f.HelperNid; }
            set
            {
                if (!this.IsConstructing)
                {
                    if (value == this.f.HelperNid)
                        return;
                }
                this.f.HelperNid = value;
                this.NotifyHelperNidChanged();
            }
        }

        private void NotifyHelperActionTypeNidChanged()
        {
            this.NotifyPropertyChanged("HelperActionTypeNid");
        }
        /// <summary>
        /// Same nullable rule as DriverNid.
        /// </summary>
        public int? HelperActionTypeNid
        {
            get { return this.f.HelperActionTypeNid; }
            set
            {
                if (!this.IsConstructing)
                {
                    if (value == this.f.HelperActionTypeNid)
                        return;
                }
                this.f.HelperActionTypeNid = value;
                this.NotifyHelperActionTypeNidChanged();
            }
        }

        /// <summary>
        /// Same not-on-file rule as the other name getters, using the drop-point lookups on
        /// ToDropPointNid.
        /// </summary>
        public string ToDropPointRecName
        {
            get
            {
                if (this.f.ToDropPointNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.toDropPointRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.toDropPointRecKey);
                    return "";
                }
                return this._databaseCache.GetDropPointRecName(this.f.ToDropPointNid);
            }
        }
        
        /// <summary>
        /// The key and name for this id are announced under the FromDistributor names, which share
        /// storage with FromEmpNid; a change also re-totals.
        /// </summary>
        private void NotifyFromEmpNidChanged()
        {
            this.NotifyPropertyChanged("FromEmpNid");
            this.NotifyPropertyChanged("FromDistributorRecKey");
            this.NotifyPropertyChanged("FromDistributorRecName");
            this.AccumulateComputedFields();
        }
        private string fromEmpRecKey = "";
        /// <summary>
        /// The key for a new id is read with GetEmpRecKey, while the key setter and name getter
        /// below use GetCusRecNid and GetCusRecName for the same id.
        /// </summary>
        public int FromEmpNid
        {
            get { return this.f.FromEmpNid; }
            set
            {
                if (this.IsConstructing || value != this.f.FromEmpNid)
                {
                    this.f.FromEmpNid = value;
                    this.fromEmpRecKey = this._databaseCache.GetEmpRecKey(value);
                    this.NotifyFromEmpNidChanged();
                }
            }
        }
        /// <summary>
        /// The id is resolved with GetCusRecNid and written straight into f.FromEmpNid.
        /// </summary>
        public string FromDistributorRecKey
        {
            get { return this.fromEmpRecKey; }
            set
            {
                if (this.IsConstructing || value != this.fromEmpRecKey)
                {
                    this.fromEmpRecKey = value;
                    this.f.FromEmpNid = this._databaseCache.GetCusRecNid(this.fromEmpRecKey);
                    this.NotifyFromEmpNidChanged();
                }
            }
        }
        public string FromDistributorRecName
        {
            get
            {
                if (this.f.FromEmpNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.fromEmpRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.fromEmpRecKey);
                    return "";
                }
                return this._databaseCache.GetCusRecName(this.f.FromEmpNid);
            }
        }

        private void NotifyToEmpNidChanged()
        {
            this.NotifyPropertyChanged("ToEmpNid");
            this.NotifyPropertyChanged("ToDistributorRecKey");
            this.NotifyPropertyChanged("ToDistributorRecName");
            this.AccumulateComputedFields();
        }
        private string toDistributorRecKey = "";
        /// <summary>
        /// Destination counterpart of FromEmpNid: key read with GetEmpRecKey, then the
        /// ToDistributor names are announced and totals rebuilt.
        /// </summary>
        public int ToEmpNid
        {
            get { return this.f.ToEmpNid; }
            set
            {
                if (this.IsConstructing || value != this.f.ToEmpNid)
                {
                    this.f.ToEmpNid = value;
                    this.toDistributorRecKey = this._databaseCache.GetEmpRecKey(value);
                    this.NotifyToEmpNidChanged();
                }
            }
        }

        /// <summary>
        /// Stored and returned as given; compared by string equality, so once constructed only a
        /// differing text notifies.
        /// </summary>
        public string ItemLocationsBlob
        {
            get { return this.f.ItemLocationsBlob; }
            set
            {
                if (this.IsConstructing || this.ItemLocationsBlob != value)
                {
                    this.f.ItemLocationsBlob = value;
                    this.NotifyPropertyChanged("ItemLocationsBlob");
                }
            }
        }

        /// <summary>
        /// Built on each read from the host warehouse (not FromWhseNid), truck, drop point and WMS
        /// location type and id; how the five are combined is decided by LocationHandle.
        /// </summary>
        public LocationHandle FromLocationHandle
        {
            get
            {
                return LocationHandle.FromWarehouseTruckDropPointOrWMSLocation(
                    this.FromHostWhseNid,
                    this.FromTrkNid,
                    this.FromDropPointNid,
                    this.FromWMSLocationType,
                    this.FromWMSLocationID);
            }
        }

        /// <summary>
        /// No key lookup and no host re-derivation; the value feeds FromLocationHandle only.
        /// </summary>
        public eWMSLocationType FromWMSLocationType
        {
            get { return this.f.FromWMSLocationType; }
            set
            {
                if (this.IsConstructing || value != this.f.FromWMSLocationType)
                {
                    this.f.FromWMSLocationType = value;
                    this.NotifyPropertyChanged("FromWMSLocationType");
                }
            }
        }

        public int FromWMSLocationID
        {
            get { return this.f.FromWMSLocationID; }
            set
            {
                if (this.IsConstructing || value != this.f.FromWMSLocationID)
                {
                    this.f.FromWMSLocationID = value;
                    this.NotifyPropertyChanged("FromWMSLocationID");
                }
            }
        }

        /// <summary>
        /// Destination counterpart of FromLocationHandle, built on each read from ToHostWhseNid and
        /// the other to-side values.
        /// </summary>
        public LocationHandle ToLocationHandle
        {
            get
            {
                return LocationHandle.FromWarehouseTruckDropPointOrWMSLocation(
                    this.ToHostWhseNid,
                    this.ToTrkNid,
                    this.ToDropPointNid,
                    this.ToWMSLocationType,
                    this.ToWMSLocationID);
            }
        }

        public eWMSLocationType ToWMSLocationType
        {
            get { return this.f.ToWMSLocationType; }
            set
            {
                if (this.IsConstructing || value != this.f.ToWMSLocationType)
                {
                    this.f.ToWMSLocationType = value;
                    this.NotifyPropertyChanged("ToWMSLocationType");
                }
            }
        }

        public int ToWMSLocationID
        {
            get { return this.f.ToWMSLocationID; }
            set
            {
                if (this.IsConstructing || value != this.f.ToWMSLocationID)
                {
                    this.f.ToWMSLocationID = value;
                    this.NotifyPropertyChanged("ToWMSLocationID");
                }
            }
        }

        /// <summary>
        /// The id is resolved with GetCusRecNid and written straight into f.ToEmpNid before the
        /// to-side notifier runs.
        /// </summary>
        public string ToDistributorRecKey
        {
            get { return this.toDistributorRecKey; }
            set
            {
                if (this.IsConstructing || value != this.toDistributorRecKey)
                {
                    this.toDistributorRecKey = value;
                    this.f.ToEmpNid = this._databaseCache.GetCusRecNid(this.toDistributorRecKey);
                    this.NotifyToEmpNidChanged();
                }
            }
        }
        /// <summary>
        /// Same not-on-file rule as the other name getters, using the customer lookups on ToEmpNid.
        /// </summary>
        public string ToDistributorRecName
        {
            get
            {
                if (this.f.ToEmpNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.toDistributorRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.toDistributorRecKey);
                    return "";
                }
                return this._databaseCache.GetCusRecName(this.f.ToEmpNid);
            }
        }

        private void NotifyConfirmedByNidChanged()
        {
            this.NotifyPropertyChanged("ConfirmedByNid");
            this.NotifyPropertyChanged("ConfirmedByRecKey");
            this.NotifyPropertyChanged("ConfirmedByRecName");
        }
        private string confirmedByRecKey = "";
        /// <summary>
        /// MarkAsCheckInCompleted and RepositionInQueue assign this through the setter, so the key
        /// lookup and notifications follow those calls too.
        /// </summary>
        public int ConfirmedByNid
        {
            get { return this.f.ConfirmedByNid; }
            set
            {
                if (this.IsConstructing || value != this.f.ConfirmedByNid)
                {
                    this.f.ConfirmedByNid = value;
                    this.confirmedByRecKey = this._databaseCache.GetEmpRecKey(value);
                    this.NotifyConfirmedByNidChanged();
                }
            }
        }
        public string ConfirmedByRecKey
        {
            get { return this.confirmedByRecKey; }
            set
            {
                if (this.IsConstructing || value != this.confirmedByRecKey)
                {
                    this.confirmedByRecKey = value;
                    this.f.ConfirmedByNid = this._databaseCache.GetEmpRecNid(this.confirmedByRecKey);
                    this.NotifyConfirmedByNidChanged();
                }
            }
        }
        public string ConfirmedByRecName
        {
            get
            {
                if (this.f.ConfirmedByNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.confirmedByRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.confirmedByRecKey);
                    return "";
                }
                return this._databaseCache.GetEmpRecName(this.f.ConfirmedByNid);
            }
        }

        /// <summary>
        /// Records who started receiving and when. Throws while VerifiedDate is still
        /// DateTime.MinValue, i.e. before the transfer was sent. Once both started values are set,
        /// later calls leave them as they are, so the first recorded start is kept.
        /// </summary>
        public void MarkAsCheckInStarted(int empNid, DateTime startTime)
        {
            if(this.VerifiedDate == DateTime.MinValue)
                throw new System.Exception("ItemTransfers cannot be received until after they are sent.");
            if (this.f.CheckInStartedByEmpNid.HasValue && this.f.CheckInStartedTime.HasValue)
                return; // idempotent/quiet...

            // Written into f directly, since these two have only getters; each value is announced
            // under its own name.
            this.f.CheckInStartedByEmpNid = empNid;
            this.NotifyPropertyChanged("CheckInStartedByEmpNid");
            this.f.CheckInStartedTime = startTime;
            this.NotifyPropertyChanged("CheckInStartedTime");
        }
        public int? CheckInStartedByEmpNid { get { return this.f.CheckInStartedByEmpNid; } }
        public DateTime? CheckInStartedTime { get { return this.f.CheckInStartedTime; } }

        /// <summary>
        /// Finishes receipt: sets ConfirmedByNid, the completion fields and Status Finished, and
        /// sets ConfirmedDate to completionTime unless adjustedConfirmedDate is true, in which case
        /// the existing ConfirmedDate is kept. Same sent check and first-call-kept rule as
        /// MarkAsCheckInStarted; it does not check whether check-in was started.
        /// </summary>
        public void MarkAsCheckInCompleted(int empNid, DateTime completionTime, bool adjustedConfirmedDate)
        {
            if (this.VerifiedDate == DateTime.MinValue)
                throw new System.Exception("ItemTransfers cannot be received until after they are sent.");
            if (this.f.CheckInCompletedByEmpNid.HasValue && this.f.CheckInCompletedTime.HasValue)
                return; // idempotent/quiet...

            // Goes through the setter, so the confirmer's key is looked up and the three confirmer
            // names are announced.
            this.ConfirmedByNid = empNid;
            this.f.CheckInCompletedByEmpNid = empNid;
            this.NotifyPropertyChanged("CheckInCompletedByEmpNid");
            if (!adjustedConfirmedDate)
            {
                this.ConfirmedDate = completionTime;
            }
            this.f.CheckInCompletedTime = completionTime;
            this.NotifyPropertyChanged("CheckInCompletedTime");
            // Status is set last; its setter announces Status, but StatusMessage is only rebuilt
            // at the next AccumulateComputedFields.
            this.Status = eStatus.Finished;
        }
        public int? CheckInCompletedByEmpNid { get { return this.f.CheckInCompletedByEmpNid; } }
        public DateTime? CheckInCompletedTime { get { return this.f.CheckInCompletedTime; } }

        /// <summary>
        /// Nullable, same rule as DriverNid: once constructed an equal value is ignored, otherwise
        /// stored and announced.
        /// </summary>
        public int? PickOrderNumber 
        { 
            get { return this.f.PickOrderNumber; }
            set
            {
                if(!this.IsConstructing)
                {
                    if(value == this.f.PickOrderNumber)
                        return;
                }
                this.f.PickOrderNumber = value;
                this.NotifyPropertyChanged("PickOrderNumber");
            }
        }

        /// <summary>
        /// Same nullable rule as PickOrderNumber.
        /// </summary>
        public int? FromReplenishmentPurchaseNumber 
        {
            get { return this.f.FromReplenishmentPurchaseNumber; }
            set
            {
                if (!this.IsConstructing)
                {
                    if (value == this.f.FromReplenishmentPurchaseNumber)
                        return;
                }
                this.f.FromReplenishmentPurchaseNumber = value;
                this.NotifyPropertyChanged("FromReplenishmentPurchaseNumber");
            }
        }

        private void NotifyVerifyByNidChanged()
        {
            this.NotifyPropertyChanged("VerifiedByNid");
            this.NotifyPropertyChanged("VerifiedByRecKey");
            this.NotifyPropertyChanged("VerifiedByRecName");
        }

        /// <summary>
        /// Based on VerifiedByNid being non-zero, while SendToDrCrTable and the check-in methods
        /// test VerifiedDate instead.
        /// </summary>
        public bool IsSent { get { return this.VerifiedByNid != 0; } }

        private string verifiedByRecKey = "";
        /// <summary>
        /// RepositionInQueue clears this to 0 through the setter when a ticket is moved back before
        /// verification.
        /// </summary>
        public int VerifiedByNid
        {
            get { return this.f.VerifiedByNid; }
            set
            {
                if (this.IsConstructing || value != this.f.VerifiedByNid)
                {
                    this.f.VerifiedByNid = value;
                    this.verifiedByRecKey = this._databaseCache.GetEmpRecKey(value);
                    this.NotifyVerifyByNidChanged();
                }
            }
        }
        public string VerifiedByRecKey
        {
            get { return this.verifiedByRecKey; }
            set
            {
                if (this.IsConstructing || value != this.verifiedByRecKey)
                {
                    this.verifiedByRecKey = value;
                    this.f.VerifiedByNid = this._databaseCache.GetEmpRecNid(this.verifiedByRecKey);
                    this.NotifyVerifyByNidChanged();
                }
            }
        }
        public string VerifiedByRecName
        {
            get
            {
                if (this.f.VerifiedByNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.verifiedByRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.verifiedByRecKey);
                    return "";
                }
                return this._databaseCache.GetEmpRecName(this.f.VerifiedByNid);
            }
        }

        private void NotifyWaybilledByNidChanged()
        {
            this.NotifyPropertyChanged("WaybilledByNid");
            this.NotifyPropertyChanged("WaybilledByRecKey");
            this.NotifyPropertyChanged("WaybilledByRecName");
        }

        private string waybilledByRecKey = "";
        /// <summary>
        /// RepositionInQueue clears this to 0 through the setter when a ticket is moved back to
        /// WaitingForWaybill.
        /// </summary>
        public int WaybilledByNid
        {
            get { return this.f.WaybilledByNid; }
            set
            {
                if (this.IsConstructing || value != this.f.WaybilledByNid)
                {
                    this.f.WaybilledByNid = value;
                    this.waybilledByRecKey = this._databaseCache.GetEmpRecKey(value);
                    this.NotifyWaybilledByNidChanged();
                }
            }
        }
        public string WaybilledByRecKey
        {
            get { return this.waybilledByRecKey; }
            set
            {
                if (this.IsConstructing || value != this.waybilledByRecKey)
                {
                    this.waybilledByRecKey = value;
                    this.f.WaybilledByNid = this._databaseCache.GetEmpRecNid(this.waybilledByRecKey);
                    this.NotifyWaybilledByNidChanged();
                }
            }
        }
        public string WaybilledByRecName
        {
            get
            {
                if (this.f.WaybilledByNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.waybilledByRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.waybilledByRecKey);
                    return "";
                }
                return this._databaseCache.GetEmpRecName(this.f.WaybilledByNid);
            }
        }

        /// <summary>
        /// Unlike the other key caches this one can be null: the id setter nulls it so that
        /// SetItemWriteoffNidInfo knows to look the key up.
        /// </summary>
        private string itemWriteoffRecKey = "";
        /// <summary>
        /// Fills whichever half of the id/key pair is missing: a key with id 0 resolves the id; a
        /// positive id with a null key resolves the key. The two setters below clear the other half
        /// first to choose the branch. Example: setting ItemWriteoffNid to 5 nulls the key, so the
        /// second branch looks up the key for 5.
        /// </summary>
        private void SetItemWriteoffNidInfo()
        {
            if (this.itemWriteoffRecKey != null && this.f.ItemWriteoffNid == 0)
            {
                this.f.ItemWriteoffNid = this._databaseCache.GetItemWriteoffRecNid(this.itemWriteoffRecKey);
            }
            else if (this.f.ItemWriteoffNid > 0 && this.itemWriteoffRecKey == null)
            {
                this.itemWriteoffRecKey = this._databaseCache.GetItemWriteoffRecKey(this.f.ItemWriteoffNid);
            }
            // Call these anyway because some Get'rs may be returning something other than the
            // last-assigned value...
            this.NotifyPropertyChanged("ItemWriteoffNid");
            this.NotifyPropertyChanged("ItemWriteoffRecKey");
            this.NotifyPropertyChanged("ItemWriteoffRecName");
        }
        /// <summary>
        /// Assigning 0 leaves the key null, neither branch runs, and the name getter returns an
        /// empty string.
        /// </summary>
        public int ItemWriteoffNid
        {
            get { return this.f.ItemWriteoffNid; }
            set
            {
                if (this.IsConstructing || value != this.f.ItemWriteoffNid)
                {
                    this.f.ItemWriteoffNid = value;
                    this.itemWriteoffRecKey = null;
                    this.SetItemWriteoffNidInfo();
                }
            }
        }
        /// <summary>
        /// The id is zeroed so the first branch resolves it from the new key; assigning null clears
        /// both halves.
        /// </summary>
        public string ItemWriteoffRecKey
        {
            get { return this.itemWriteoffRecKey; }
            set
            {
                if (this.IsConstructing || value != this.itemWriteoffRecKey)
                {
                    this.itemWriteoffRecKey = value;
                    this.f.ItemWriteoffNid = 0;
                    this.SetItemWriteoffNidInfo();
                }
            }
        }
        /// <summary>
        /// Uses an 'ItemWriteoff #' prefix in its not-on-file text, e.g. '#' becomes 'ItemWriteoff
        /// #77: NOT ON FILE' for key 77.
        /// </summary>
        public string ItemWriteoffRecName
        {
            get
            {
                if (this.f.ItemWriteoffNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.itemWriteoffRecKey))
                        return String.Format("ItemWriteoff #{0}: NOT ON FILE", this.itemWriteoffRecKey);
                    return "";
                }
                return this._databaseCache.GetItemWriteoffRecName(this.f.ItemWriteoffNid);
            }
        }

        /// <summary>
        /// No key is cached for this id; TransferTypeRecKey and TransferTypeRecName query the cache
        /// on every read, so announcing all three names is enough for bound views to refresh.
        /// </summary>
        public int TransferTypeNid
        {
            get { return this.f.TransferTypeNid; }
            set
            {
                if (this.IsConstructing || value != this.f.TransferTypeNid)
                {
                    this.f.TransferTypeNid = value;
                    this.NotifyPropertyChanged("TransferTypeNid");
                    this.NotifyPropertyChanged("TransferTypeRecKey");
                    this.NotifyPropertyChanged("TransferTypeRecName");
                }
            }
        }
        public string TransferTypeRecKey
        {
            get { return this._databaseCache.GetTransferTypeRecKey(this.TransferTypeNid); }
        }
        public string TransferTypeRecName
        {
            get { return this._databaseCache.GetTransferTypeRecName(this.TransferTypeNid); }
        }

        private string loadedByRecKey = "";
        private void NotifyByEmpNidChanged()
        {
            this.NotifyPropertyChanged("ByEmpNid");
            this.NotifyPropertyChanged("ByEmpRecKey");
            this.NotifyPropertyChanged("ByEmpRecName");
        }
        /// <summary>
        /// Same id/key pattern as EnteredByNid, using the employee lookups and the loadedByRecKey
        /// cache.
        /// </summary>
        public int ByEmpNid
        {
            get { return this.f.ByEmpNid; }
            set
            {
                if (this.IsConstructing || value != this.f.ByEmpNid)
                {
                    this.f.ByEmpNid = value;
                    this.loadedByRecKey = this._databaseCache.GetEmpRecKey(value);
                    this.NotifyByEmpNidChanged();
                }
            }
        }
        public string ByEmpRecKey
        {
            get { return this.loadedByRecKey; }
            set
            {
                if (this.IsConstructing || value != this.loadedByRecKey)
                {
                    this.loadedByRecKey = value;
                    this.f.ByEmpNid = this._databaseCache.GetEmpRecNid(this.loadedByRecKey);
                    this.NotifyByEmpNidChanged();
                }
            }
        }
        public string ByEmpRecName
        {
            get
            {
                if (this.f.ByEmpNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.loadedByRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.loadedByRecKey);
                    return "";
                }
                return this._databaseCache.GetEmpRecName(this.f.ByEmpNid);
            }
        }

        private string ledgerBatchRecKey = "";
        private void NotifyLedgerBatchNidChanged()
        {
            this.NotifyPropertyChanged("LedgerBatchNid");
            this.NotifyPropertyChanged("LedgerBatchRecKey");
            this.NotifyPropertyChanged("LedgerBatchRecName");
        }
        /// <summary>
        /// Same id/key pattern, using the ledger-batch lookups.
        /// </summary>
        public int LedgerBatchNid
        {
            get { return this.f.LedgerBatchNid; }
            set
            {
                if (this.IsConstructing || value != this.f.LedgerBatchNid)
                {
                    this.f.LedgerBatchNid = value;
                    this.ledgerBatchRecKey = this._databaseCache.GetLedgerBatchRecKey(value);
                    this.NotifyLedgerBatchNidChanged();
                }
            }
        }
        public string LedgerBatchRecKey
        {
            get { return this.ledgerBatchRecKey; }
            set
            {
                if (this.IsConstructing || value != this.ledgerBatchRecKey)
                {
                    this.ledgerBatchRecKey = value;
                    this.f.LedgerBatchNid = this._databaseCache.GetLedgerBatchRecNid(this.ledgerBatchRecKey);
                    this.NotifyLedgerBatchNidChanged();
                }
            }
        }
        public string LedgerBatchRecName
        {
            get
            {
                if (this.f.LedgerBatchNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.ledgerBatchRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.ledgerBatchRecKey);
                    return "";
                }
                return this._databaseCache.GetLedgerBatchRecName(this.f.LedgerBatchNid);
            }
        }

        private void NotifyAPExportBatchNidChanged()
        {
            this.NotifyPropertyChanged("APExportBatchNid");
        }
        /// <summary>
        /// Same nullable rule as DriverNid.
        /// </summary>
        public int? APExportBatchNid
        {
            get { return this.f.APExportBatchNid; }
            set
            {
                if (!this.IsConstructing)
                {
                    if (value == this.f.APExportBatchNid)
                        return;
                }
                this.f.APExportBatchNid = value;
                this.NotifyAPExportBatchNidChanged();
            }
        }

        private string fromInventoryBatchRecKey = "";
        private void NotifyFromInventoryBatchNidChanged()
        {
            this.NotifyPropertyChanged("FromInventoryBatchNid");
            this.NotifyPropertyChanged("FromInventoryBatchRecKey");
            this.NotifyPropertyChanged("FromInventoryBatchRecName");
        }
        /// <summary>
        /// Same id/key pattern, using the inventory-batch lookups.
        /// </summary>
        public int FromInventoryBatchNid
        {
            get { return this.f.FromInventoryBatchNid; }
            set
            {
                if (this.IsConstructing || value != this.f.FromInventoryBatchNid)
                {
                    this.f.FromInventoryBatchNid = value;
                    this.fromInventoryBatchRecKey = this._databaseCache.GetInventoryBatchRecKey(value);
                    this.NotifyFromInventoryBatchNidChanged();
                }
            }
        }
        public string FromInventoryBatchRecKey
        {
            get { return this.fromInventoryBatchRecKey; }
            set
            {
                if (this.IsConstructing || value != this.fromInventoryBatchRecKey)
                {
                    this.fromInventoryBatchRecKey = value;
                    this.f.FromInventoryBatchNid = this._databaseCache.GetInventoryBatchRecNid(this.fromInventoryBatchRecKey);
                    this.NotifyFromInventoryBatchNidChanged();
                }
            }
        }
        public string FromInventoryBatchRecName
        {
            get
            {
                if (this.f.FromInventoryBatchNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.fromInventoryBatchRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.fromInventoryBatchRecKey);
                    return "";
                }
                return this._databaseCache.GetInventoryBatchRecName(this.f.FromInventoryBatchNid);
            }
        }

        private string toInventoryBatchRecKey = "";
        private void NotifyToInventoryBatchNidChanged()
        {
            this.NotifyPropertyChanged("ToInventoryBatchNid");
            this.NotifyPropertyChanged("ToInventoryBatchRecKey");
            this.NotifyPropertyChanged("ToInventoryBatchRecName");
        }
        /// <summary>
        /// Destination counterpart, same inventory-batch lookups.
        /// </summary>
        public int ToInventoryBatchNid
        {
            get { return this.f.ToInventoryBatchNid; }
            set
            {
                if (this.IsConstructing || value != this.f.ToInventoryBatchNid)
                {
                    this.f.ToInventoryBatchNid = value;
                    this.toInventoryBatchRecKey = this._databaseCache.GetInventoryBatchRecKey(value);
                    this.NotifyToInventoryBatchNidChanged();
                }
            }
        }
        public string ToInventoryBatchRecKey
        {
            get { return this.toInventoryBatchRecKey; }
            set
            {
                if (this.IsConstructing || value != this.toInventoryBatchRecKey)
                {
                    this.toInventoryBatchRecKey = value;
                    this.f.ToInventoryBatchNid = this._databaseCache.GetInventoryBatchRecNid(this.toInventoryBatchRecKey);
                    this.NotifyToInventoryBatchNidChanged();
                }
            }
        }
        public string ToInventoryBatchRecName
        {
            get
            {
                if (this.f.ToInventoryBatchNid == 0)
                {
                    if (!System.String.IsNullOrEmpty(this.toInventoryBatchRecKey))
                        return String.Format("#{0}: NOT ON FILE", this.toInventoryBatchRecKey);
                    return "";
                }
                return this._databaseCache.GetInventoryBatchRecName(this.f.ToInventoryBatchNid);
            }
        }

        /// <summary>
        /// No equality or construction check: every assignment notifies and records the name, even
        /// when the value is unchanged.
        /// </summary>
        public bool NeedsAPBills
        {
            get { return this.f.NeedsAPBills; }
            set { this.f.NeedsAPBills = value; this.NotifyPropertyChanged("NeedsAPBills"); }
        }

        public bool HasAllAPBills
        {
            get { return this.f.HasAllAPBills; }
            set { this.f.HasAllAPBills = value; this.NotifyPropertyChanged("HasAllAPBills"); }
        }

        /// <summary>
        /// A value outside 1..999999999 throws ArgumentException before anything is stored, e.g. 0
        /// or 1000000000. The constructor and GetReversingTicket write f.TicketNumber directly and
        /// can leave it at 0.
        /// </summary>
        public int TicketNumber
        {
            get { return this.f.TicketNumber; }
            set
            {
                if (value <= 0 || value > 999999999)
                    throw new ArgumentException(String.Format("Invalid TicketNumber: {0}", value));
                if (this.IsConstructing || value != this.f.TicketNumber)
                {
                    this.f.TicketNumber = value;
                    this.NotifyPropertyChanged("TicketNumber");
                    this.AccumulateComputedFields();
                }
            }
        }
        public DateTime TruckAssignmentTimeStamp
        {
            get { return this.f.TruckAssignmentTimeStamp; }
            set
            {
                if (this.IsConstructing || value != this.f.TruckAssignmentTimeStamp)
                {
                    this.f.TruckAssignmentTimeStamp = value;
                    this.NotifyPropertyChanged("TruckAssignmentTimeStamp");
                }
            }
        }
        /// <summary>
        /// Recompute only when the calendar day changes: moving from a morning to an evening time
        /// on the same day notifies but keeps existing costs, while moving to another day resets
        /// the calculator's ShipDate and looks costs up again.
        /// </summary>
        public DateTime ExpectedTransferDate
        {
            get { return this.f.ExpectedTransferDate; }
            set
            {
                if (this.IsConstructing || value != this.f.ExpectedTransferDate)
                {
                    // Taken before the store, since it compares against the old value.
                    bool dateChanged = (value.Date != this.f.ExpectedTransferDate.Date);
                    this.f.ExpectedTransferDate = value;
                    this.NotifyPropertyChanged("ExpectedTransferDate");
                    if (dateChanged)
                        this.Recompute();
                }
            }
        }
        public DateTime EnteredDate
        {
            get { return this.f.EnteredDate; }
            set
            {
                if (this.IsConstructing || value != this.f.EnteredDate)
                {
                    this.f.EnteredDate = value;
                    this.NotifyPropertyChanged("EnteredDate");
                }
            }
        }

        public bool IsLegacyTicket
        {
            get { return this.f.IsLegacyTicket; }
            set
            {
                if (this.IsConstructing || value != this.f.IsLegacyTicket)
                {
                    this.f.IsLegacyTicket = value;
                    this.NotifyPropertyChanged("IsLegacyTicket");
                    this.AccumulateComputedFields();
                }
            }
        }
        public bool TruckSetViaTruckAssignmentPlugin
        {
            get { return this.f.TruckSetViaTruckAssignmentPlugin; }
            set
            {
                if (this.IsConstructing || value != this.f.TruckSetViaTruckAssignmentPlugin)
                {
                    this.f.TruckSetViaTruckAssignmentPlugin = value;
                    this.NotifyPropertyChanged("TruckSetViaTruckAssignmentPlugin");
                }
            }
        }
        /// <summary>
        /// A stored null reads back as an empty string; the setter compares against the raw stored
        /// value, so replacing null with an empty string still notifies.
        /// </summary>
        public string Note
        {
            get { return this.f.Note ?? ""; }
            set
            {
                if (this.IsConstructing || value != this.f.Note)
                {
                    this.f.Note = value;
                    this.NotifyPropertyChanged("Note");
                }
            }
        }
        /// <summary>
        /// A change also re-totals the computed fields.
        /// </summary>
        public bool IsVoided
        {
            get { return this.f.IsVoided; }
            set
            {
                if (this.IsConstructing || value != this.f.IsVoided)
                {
                    this.f.IsVoided = value;
                    this.NotifyPropertyChanged("IsVoided");
                    this.AccumulateComputedFields();
                }
            }
        }
        /// <summary>
        /// Feeds ToSalesHistoryDate at the next accumulation; DateTime.MinValue counts as unset and
        /// falls back to ExpectedTransferDate. This setter does not re-total by itself.
        /// </summary>
        public DateTime ConfirmedDate
        {
            get { return this.f.ConfirmedDate; }
            set
            {
                if (this.IsConstructing || value != this.f.ConfirmedDate)
                {
                    this.f.ConfirmedDate = value;
                    this.NotifyPropertyChanged("ConfirmedDate");
                }
            }
        }
        /// <summary>
        /// DateTime.MinValue means not yet sent: SendToDrCrTable returns false and both check-in
        /// methods throw. It also feeds FromSalesHistoryDate at the next accumulation, without
        /// re-totaling here.
        /// </summary>
        public DateTime VerifiedDate
        {
            get { return this.f.VerifiedDate; }
            set
            {
                if (this.IsConstructing || value != this.f.VerifiedDate)
                {
                    this.f.VerifiedDate = value;
                    this.NotifyPropertyChanged("VerifiedDate");
                }
            }
        }
        /// <summary>
        /// A change also re-totals the computed fields.
        /// </summary>
        public DateTime WaybilledDate
        {
            get { return this.f.WaybilledDate; }
            set
            {
                if (this.IsConstructing || value != this.f.WaybilledDate)
                {
                    this.f.WaybilledDate = value;
                    this.NotifyPropertyChanged("WaybilledDate");
                    this.AccumulateComputedFields();
                }
            }
        }
        public DateTime ModifiedByRoadNetTime
        {
            get { return this.f.ModifiedByRoadNetTime; }
            set
            {
                if (this.IsConstructing || value != this.f.ModifiedByRoadNetTime)
                {
                    this.f.ModifiedByRoadNetTime = value;
                    this.NotifyPropertyChanged("ModifiedByRoadNetTime");
                }
            }
        }
        public string ILSReferenceID
        {
            get { return this.f.ILSReferenceID; }
            set
            {
                if (this.IsConstructing || value != this.f.ILSReferenceID)
                {
                    this.f.ILSReferenceID = value;
                    this.NotifyPropertyChanged("ILSReferenceID");
                }
            }
        }
        public bool IsProcessedByULM
        {
            get { return this.f.IsProcessedByULM; }
            set
            {
                if (this.IsConstructing || value != this.f.IsProcessedByULM)
                {
                    this.f.IsProcessedByULM = value;
                    this.NotifyPropertyChanged("IsProcessedByULM");
                }
            }
        }
        public byte LoadNumber
        {
            get { return this.f.LoadNumber; }
            set
            {
                if (this.IsConstructing || value != this.f.LoadNumber)
                {
                    this.f.LoadNumber = value;
                    this.NotifyPropertyChanged("LoadNumber");
                }
            }
        }
        public bool IsHotShotTransferOut
        {
            get { return this.f.IsHotShotTransferOut; }
            set
            {
                if (this.IsConstructing || value != this.f.IsHotShotTransferOut)
                {
                    this.f.IsHotShotTransferOut = value;
                    this.NotifyPropertyChanged("IsHotShotTransferOut");
                }
            }
        }
        public bool IsHotShotTransferIn
        {
            get { return this.f.IsHotShotTransferIn; }
            set
            {
                if (this.IsConstructing || value != this.f.IsHotShotTransferIn)
                {
                    this.f.IsHotShotTransferIn = value;
                    this.NotifyPropertyChanged("IsHotShotTransferIn");
                }
            }
        }
        public int HotShotOrderNumber
        {
            get { return this.f.HotShotOrderNumber; }
            set
            {
                if (this.IsConstructing || value != this.f.HotShotOrderNumber)
                {
                    this.f.HotShotOrderNumber = value;
                    this.NotifyPropertyChanged("HotShotOrderNumber");
                }
            }
        }
        public int AdjustmentForItemTransferTicketNumber
        {
            get { return this.f.AdjustmentForItemTransferTicketNumber; }
            set
            {
                if (this.IsConstructing || value != this.f.AdjustmentForItemTransferTicketNumber)
                {
                    this.f.AdjustmentForItemTransferTicketNumber = value;
                    this.NotifyPropertyChanged("AdjustmentForItemTransferTicketNumber");
                }
            }
        }
        public bool IsCrossDockLocked
        {
            get { return this.f.IsCrossDockLocked; }
            set
            {
                if (this.IsConstructing || value != this.f.IsCrossDockLocked)
                {
                    this.f.IsCrossDockLocked = value;
                    this.NotifyPropertyChanged("IsCrossDockLocked");
                }
            }
        }

        /// <summary>
        /// Container for eight totals with value equality over all eight; not filled anywhere in
        /// this class.
        /// </summary>
        public class SqlInfo
        {
            public int TotalKegs { get; set; }
            public int TotalCases { get; set; }
            public int TotalOther { get; set; }
            public int TotalLoose { get; set; }
            public int TotalQtyKitted { get; set; }
            public int TotalQtyRepacked { get; set; }
            public int TotalQtyShipped { get; set; }
            public int TotalQtyWriteoff { get; set; }

            public override bool Equals(object obj)
            {
                SqlInfo other = obj as SqlInfo;
                if (other == null)
                    return false;
                return ((this.TotalKegs == other.TotalKegs) && (this.TotalCases == other.TotalCases) &&
                    (this.TotalOther == other.TotalOther) && (this.TotalLoose == other.TotalLoose) &&
                    (this.TotalQtyKitted == other.TotalQtyKitted) && (this.TotalQtyRepacked == other.TotalQtyRepacked) &&
                    (this.TotalQtyShipped == other.TotalQtyShipped) && (this.TotalQtyWriteoff == other.TotalQtyWriteoff));
            }
            /// <summary>
            /// ORs only the first four totals, which is enough for equal objects to hash equally
            /// since they share those four; e.g. kegs 1 and cases 2 with the others 0 give 1|2 = 3.
            /// </summary>
            public override int GetHashCode()
            {
                return this.TotalKegs.GetHashCode() | this.TotalCases.GetHashCode() | this.TotalOther.GetHashCode() | this.TotalLoose.GetHashCode();
            }
        }
        SqlInfo _SQL;
        public eRouteTransactionPeriod RouteTransactionPeriod { get; set; }
        /// <summary>
        /// Created on first read, so the getter does not return null; assigning null makes the next
        /// read create a fresh empty instance.
        /// </summary>
        public SqlInfo SQL { get { if (this._SQL == null) this._SQL = new SqlInfo(); return this._SQL; } set { this._SQL = value; } }

        /// <summary>
        /// Sets the shared calculator's ShipDate from ExpectedTransferDate, the same step Recompute
        /// takes before costing.
        /// </summary>
        public void ActivateItemCalculatorCache(int itemNid)
        {
            this.orderCalculatorCache.ShipDate = (ShortDate)this.ExpectedTransferDate;
        }

        /// <summary>
        /// Requests a recompute with cost lookup; the guards in the private overload decide whether
        /// it runs now, later or not at all.
        /// </summary>
        public void Recompute()
        {
            this.Recompute(true);
        }
        /// <summary>
        /// Set only while ComputeCosts walks the lines, so a Recompute or AccumulateComputedFields
        /// reached during that loop returns at once instead of restarting the work.
        /// </summary>
        bool insideRecomputeNow = false;
        /// <summary>
        /// Skipped while Constructing; inside a load it only records that a recompute is owed,
        /// which EndLoad then runs. Otherwise it sets ShipDate, refreshes line costs when asked,
        /// then re-totals. It does run InsideEndConstructor, which is how EndConstructor(true)
        /// costs the lines.
        /// </summary>
        private void Recompute(bool lookupPrices)
        {
            if (this.stateOfConstruction == eStateOfConstruction.Constructing)
                return;
            if (this.insideRecomputeNow)
                return;
            if (this.isInsideBeginLoad)
            {
                this.doRecomputeAtEndLoad = true;
                return;
            }
            // Set before costing because GetUnitCost runs on this shared calculator.
            this.orderCalculatorCache.ShipDate = (ShortDate)this.ExpectedTransferDate;
            if (lookupPrices)
                this.ComputeCosts(this.orderCalculatorCache);
            this.AccumulateComputedFields();
        }
        /// <summary>
        /// For each line with an item, takes the unit cost for FromHostWhseNid from the calculator
        /// and the supplier deposit from the item info. Lines with ItemNid 0 keep whatever cost and
        /// deposit they had.
        /// </summary>
        private void ComputeCosts(OrderCalculatorCache orderCalculatorCache)
        {
            this.insideRecomputeNow = true;
            foreach (var line in this.lines)
            {
                if (line.ItemNid != 0)
                {
                    line.FromUnitCost = orderCalculatorCache.GetUnitCost(this.FromHostWhseNid, line.ItemNid);
                    line.FromUnitDeposit = this._databaseCache.GetItemInfo(line.ItemNid).SupplierDeposit;
                }
            }
            this.insideRecomputeNow = false;
        }

        #endregion

        #region Accumulator properties

        /// <summary>
        /// Derived totals, rebuilt from scratch by AccumulateComputedFields; being a struct,
        /// copying c into a local takes a snapshot for the before/after comparison.
        /// </summary>
        private struct ComputedFields
        {
            public int TotalQtyKitted { get; set; }
            public int TotalQtyRepacked { get; set; }
            public int TotalQtyShipped { get; set; }
            public int TotalQtyWriteoff { get; set; }
            public decimal XFromUnitCost { get; set; }
            public decimal XFromUnitDeposit { get; set; }
            public int XShippedCasesQty { get; set; }
            public int XShippedKegsQty { get; set; }
            public int XShippedOtherQty { get; set; }
            public int XShippedTotalQty { get; set; }
            public int XReturnedCasesQty { get; set; }
            public int XReturnedKegsQty { get; set; }
            public int XReturnedOtherQty { get; set; }
            public int XReturnedTotalQty { get; set; }
            public DateTime FromSalesHistoryDate { get; set; }
            public DateTime ToSalesHistoryDate { get; set; }
            public string StatusMessage { get; set; }
            public bool hasAlcoholProduct { get; set; }
            public bool hasNonAlcoholProduct { get; set; }
        }
        ComputedFields c;

        /// <summary>
        /// Read-only views of the last AccumulateComputedFields run; they do not change between
        /// runs.
        /// </summary>
        public int TotalQtyKitted { get { return c.TotalQtyKitted; } }
        public int TotalQtyRepacked { get { return c.TotalQtyRepacked; } }
        public int TotalQtyShipped { get { return c.TotalQtyShipped; } }
        public int TotalQtyWriteoff { get { return c.TotalQtyWriteoff; } }

        public DateTime FromSalesHistoryDate { get { return this.c.FromSalesHistoryDate; } }
        public DateTime ToSalesHistoryDate { get { return this.c.ToSalesHistoryDate; } }

        public bool HasAlcoholProduct { get { return this.c.hasAlcoholProduct; } }
        public bool HasNonAlcoholProduct { get { return this.c.hasNonAlcoholProduct; } }
        public string StatusMessage { get { return this.c.StatusMessage; } }
        public decimal XFromUnitCost { get { return this.c.XFromUnitCost; } }
        public decimal XFromUnitDeposit { get { return this.c.XFromUnitDeposit; } }
        public int XShippedCasesQty { get { return this.c.XShippedCasesQty; } }
        public int XShippedKegsQty { get { return this.c.XShippedKegsQty; } }
        public int XShippedOtherQty { get { return this.c.XShippedOtherQty; } }
        public int XShippedTotalQty { get { return this.c.XShippedTotalQty; } }
        public int XReturnedCasesQty { get { return this.c.XReturnedCasesQty; } }
        public int XReturnedKegsQty { get { return this.c.XReturnedKegsQty; } }
        public int XReturnedOtherQty { get { return this.c.XReturnedOtherQty; } }
        public int XReturnedTotalQty { get { return this.c.XReturnedTotalQty; } }

        /// <summary>
        /// Display text per ticket type, used as the start of StatusMessage.
        /// </summary>
        private string GetTicketTypeDescription()
        {
            switch (this.f.TransferTicketType)
            {
                case eTransferTicketType.Adds: return "Adds (reloads)";
                case eTransferTicketType.Cuts: return "Cuts (returns)";
                case eTransferTicketType.Writeoffs: return "Writeoffs";
                case eTransferTicketType.PreorderedLoad: return "Preorder";
                case eTransferTicketType.Kits: return "Kits";
                case eTransferTicketType.Repacks: return "Repacks";
                case eTransferTicketType.SummaryTransfer: return "Load from SummaryTransfer";
                case eTransferTicketType.HotShotTransferOut: return "Hot shot load out to truck";
                case eTransferTicketType.HotShotTransferIn: return "Hot shot load in from truck";
                case eTransferTicketType.Load: return "Load";
                case eTransferTicketType.SummaryTransferFromOTL: return "Load from OrdersToLoads";
                case eTransferTicketType.PlaceToPlaceTransfer: return "Transfer";
                case eTransferTicketType.StripTruck: return "StripTruck ticket";
            }
            // A value without a case above throws ApplicationException naming it.
            throw new System.ApplicationException(String.Format("Unknown transfer-ticket type: {0}", this.f.TransferTicketType));
        }
        /// <summary>
        /// Joins an optional 'Legacy ' prefix, the type text and the status text with no separator;
        /// e.g. a legacy Cuts ticket waiting for verification gives 'Legacy Cuts (returns)Waiting
        /// to be sent'.
        /// </summary>
        private string GetStatusMessage()
        {
            string statusDesc;
            if (this.Status == eStatus.WaitingForWaybill)
                statusDesc = "Waiting to be printed";
            else if (this.Status == eStatus.WaitingForVerification)
                statusDesc = "Waiting to be sent";
            else if (this.Status == eStatus.WaitingForConfirmation)
                statusDesc = "Waiting to be received";
            else if (this.Status == eStatus.WaitingForReconciliation)
                statusDesc = "Waiting to be reconciled";
            else
                statusDesc = "Finished";
            string msg = (this.IsLegacyTicket ? "Legacy " : "") + GetTicketTypeDescription() + statusDesc;
            return msg;
        }

        /// <summary>
        /// Rebuilds every value in c from the lines and header dates, then raises PropertyChanged
        /// only where the result differs from the previous snapshot. Skipped while Constructing and
        /// while ComputeCosts is looping. Lines with ItemNid 0 are ignored. A positive QtyShipped
        /// counts as shipped; zero or negative counts as returned and is negated, e.g. -4 on a keg
        /// line adds 4 to XReturnedKegsQty and XReturnedTotalQty when the beer/wine plug-in is
        /// reported installed.
        /// </summary>
        internal void AccumulateComputedFields()
        {
            if (this.stateOfConstruction == eStateOfConstruction.Constructing)
                return;
            if (this.insideRecomputeNow)
                return;
            var oldC = this.c;
            // Starting from a fresh struct means removed lines drop out of the sums and flags.
            this.c = new ComputedFields();  // reset them first

            this.c.StatusMessage = GetStatusMessage();

            // Sales-history dates use the actual sent and received dates when set and fall back to
            // the expected date; an unsent ticket gets its expected date for both.
            this.c.FromSalesHistoryDate = (this.f.VerifiedDate != System.DateTime.MinValue) ? this.f.VerifiedDate : this.ExpectedTransferDate;
            this.c.ToSalesHistoryDate = (this.f.ConfirmedDate != System.DateTime.MinValue) ? this.f.ConfirmedDate : this.ExpectedTransferDate;
            this.c.hasAlcoholProduct = false;
            this.c.hasNonAlcoholProduct = false;

            foreach (var line in this.lines)
            {
                if (line.ItemNid != 0)
                {
                    // Only ordinary products decide the alcohol flags; billing codes, parts, tap
                    // handles, POS, empties and raw goods still add to the costs and quantities
                    // below.
                    if (!line.IsBillingCode && !line.IsPart && !line.IsTapHandle && !line.IsPOS && !line.IsEmpty && !line.IsRawGoods)
                    {
                        if (line.IsAlcohol)
                            this.c.hasAlcoholProduct = true;
                        else
                            this.c.hasNonAlcoholProduct = true;
                    }
                    // Sums each line's own extended cost and deposit as the line reports them.
                    this.c.XFromUnitCost += line.XFromUnitCost;
                    this.c.XFromUnitDeposit += line.XFromUnitDeposit;
                    this.c.TotalQtyKitted += line.QtyKitted;
                    this.c.TotalQtyRepacked += line.QtyRepacked;
                    this.c.TotalQtyShipped += line.QtyShipped;
                    this.c.TotalQtyWriteoff += line.QtyWriteoff;
                    if (line.QtyShipped > 0)
                    {
                        // With the plug-in installed shipped quantities split into cases, kegs and
                        // other; without it all of it goes to Other.
                        if (this._databaseCache.IsBeerWinePluginInstalled)
                        {
                            if (line.IsCase) this.c.XShippedCasesQty += line.QtyShipped;
                            else if (line.IsKeg) this.c.XShippedKegsQty += line.QtyShipped;
                            else this.c.XShippedOtherQty += line.QtyShipped;
                        }
                        else this.c.XShippedOtherQty += line.QtyShipped;
                        this.c.XShippedTotalQty += line.QtyShipped;
                    }
                    else
                    {
                        // Zero quantities reach this branch but add nothing. Negated so returned
                        // totals come out positive, e.g. -3 adds 3; the same plug-in rule decides
                        // the case/keg split.
                        if (this._databaseCache.IsBeerWinePluginInstalled)
                        {
                            if (line.IsCase) this.c.XReturnedCasesQty -= line.QtyShipped;
                            else if (line.IsKeg) this.c.XReturnedKegsQty -= line.QtyShipped;
                            else this.c.XReturnedOtherQty -= line.QtyShipped;
                        }
                        else this.c.XReturnedOtherQty -= line.QtyShipped;
                        this.c.XReturnedTotalQty -= line.QtyShipped;
                    }
                }
            }

            // Comparisons against the snapshot limit events to values that actually moved.
            if (oldC.FromSalesHistoryDate != this.c.FromSalesHistoryDate)
                this.NotifyPropertyChanged("FromSalesHistoryDate");
            if (oldC.ToSalesHistoryDate != this.c.ToSalesHistoryDate)
                this.NotifyPropertyChanged("ToSalesHistoryDate");

            if (oldC.StatusMessage != this.c.StatusMessage)
                this.NotifyPropertyChanged("StatusMessage");
            if (oldC.XFromUnitCost != c.XFromUnitCost)
                NotifyPropertyChanged("XFromUnitCost");
            if (oldC.XFromUnitDeposit != c.XFromUnitDeposit)
                NotifyPropertyChanged("XFromUnitDeposit");
            if (oldC.hasAlcoholProduct != this.c.hasAlcoholProduct)
                this.NotifyPropertyChanged("HasAlcoholProduct");
            if (oldC.hasNonAlcoholProduct != this.c.hasNonAlcoholProduct)
                this.NotifyPropertyChanged("HasNonAlcoholProduct");

            if (oldC.XShippedCasesQty != c.XShippedCasesQty)
                this.NotifyPropertyChanged("XShippedCasesQty");
            if (oldC.XShippedKegsQty != c.XShippedKegsQty)
                this.NotifyPropertyChanged("XShippedKegsQty");
            if (oldC.XShippedOtherQty != c.XShippedOtherQty)
                this.NotifyPropertyChanged("XShippedOtherQty");
            if (oldC.XShippedTotalQty != c.XShippedTotalQty)
                this.NotifyPropertyChanged("XShippedTotalQty");
            if (oldC.XReturnedCasesQty != c.XReturnedCasesQty)
                this.NotifyPropertyChanged("XReturnedCasesQty");
            if (oldC.XReturnedKegsQty != c.XReturnedKegsQty)
                this.NotifyPropertyChanged("XReturnedKegsQty");
            if (oldC.XReturnedOtherQty != c.XReturnedOtherQty)
                this.NotifyPropertyChanged("XReturnedOtherQty");
            if (oldC.XReturnedTotalQty != c.XReturnedTotalQty)
                this.NotifyPropertyChanged("XReturnedTotalQty");
        }

        #endregion

        /// <summary>
        /// Computed on every read over the live lines, independent of the accumulated totals; e.g.
        /// freight 1.50 on 4 shipped plus 2.00 on -1 gives 6.00 - 2.00 = 4.00.
        /// </summary>
        public decimal TotalExtendedW2WUnitCost 
        { 
            get 
            {
                return Lines.Sum(x => x.W2WFreightCost * x.QtyShipped);
            } 
        }

        #region INotifyPropertyChanged members/methods
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// True only for names passed to NotifyPropertyChanged since the last HasChanges = false;
        /// NotifyPropertyChangedOnly does not record names.
        /// </summary>
        public bool IsChanged(string propertyName)
        {
            if (this.changedFlags == null)
                return false;
            return (this.changedFlags.ContainsKey(propertyName));
        }

        /// <summary>
        /// Raises the event without touching changedFlags, so HasChanges is unaffected; silent
        /// InsideEndConstructor and inside a load.
        /// </summary>
        protected void NotifyPropertyChangedOnly(string propertyName)
        {
            if (this.stateOfConstruction == eStateOfConstruction.InsideEndConstructor)
                return;
            if (!this.isInsideBeginLoad && this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Records the name and raises the event. Silent InsideEndConstructor. The first recorded
        /// change also raises a HasChanges event, since HasChanges turns true at that point. Inside
        /// a load the name is still recorded but no events are raised.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.stateOfConstruction == eStateOfConstruction.InsideEndConstructor)
                return;
            if (this.changedFlags == null)
            {
                this.changedFlags = new Dictionary<string, bool>();
                if (!this.isInsideBeginLoad && this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HasChanges"));
            }
            this.changedFlags[propertyName] = true;
            if (!this.isInsideBeginLoad && this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the dictionary's live key view: names recorded later appear in it, but after
        /// HasChanges = false it keeps the old set while new changes go into a new dictionary.
        /// </summary>
        public IEnumerable<string> ChangedProperties
        {
            get
            {
                if (this.changedFlags != null)
                    return this.changedFlags.Keys;
                return Enumerable.Empty<string>();
            }
        }
        /// <summary>
        /// Null means nothing recorded; only key presence is tested.
        /// </summary>
        Dictionary<string, bool> changedFlags = null;
        /// <summary>
        /// Only false is accepted, and only once Constructed; it drops the record and clears
        /// HasChanges on each line too. Changes recorded while Constructing stay recorded until
        /// this is set.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return (this.changedFlags != null);
            }
            set
            {
                if(value == true)
                    throw new ApplicationException("You can only set HasChanges to 'false' to clear any changes recorded so far");
                if (this.stateOfConstruction != eStateOfConstruction.Constructed)
                    throw new ApplicationException("You can only set HasChanges to 'false' after the EndConstructor() call");
                this.changedFlags = null;
                foreach (var line in this.lines)
                    line.HasChanges = false;
            }
        }

        internal bool IsInsideBeginLoad { get { return this.isInsideBeginLoad; } }
        bool isInsideBeginLoad = false;
        /// <summary>
        /// Set by Recompute when called inside a load; cleared by BeginLoad and by EndLoad when it
        /// runs the owed recompute.
        /// </summary>
        bool doRecomputeAtEndLoad = false;
        /// <summary>
        /// Enters batch mode for the transfer and each current line: the transfer's events are held
        /// back (names are still recorded) and Recompute is deferred. Lines added meanwhile join
        /// through AddLine. A second BeginLoad resets the owed-recompute flag, and one EndLoad ends
        /// the batch.
        /// </summary>
        public void BeginLoad()
        {
            if (this.stateOfConstruction != eStateOfConstruction.Constructed)
                throw new ApplicationException("Call EndConstructor() first");
            this.isInsideBeginLoad = true;
            this.doRecomputeAtEndLoad = false;
            foreach (var line in this.lines)
                line.BeginLoad();
        }
        /// <summary>
        /// Leaves batch mode, ends each line's load, then runs either the owed full Recompute or
        /// just a re-total, which raises events for totals that differ from before the batch.
        /// Property events held back during the batch are not replayed.
        /// </summary>
        public void EndLoad()
        {
            if (this.stateOfConstruction != eStateOfConstruction.Constructed)
                throw new ApplicationException("Call EndConstructor() first");
            this.isInsideBeginLoad = false;
            foreach (var line in this.lines)
                line.EndLoad();
            if (this.doRecomputeAtEndLoad)
            {
                this.doRecomputeAtEndLoad = false;
                this.Recompute();
            }
            else
                this.AccumulateComputedFields();
        }
        #endregion

        #region EndConstructor, Clone and Reversing-ticket methods

        /// <summary>
        /// Finishes construction: only host warehouses still 0 are derived, so loaded host ids are
        /// kept; then totals are computed, with cost lookup when doRecompute is true. Notifications
        /// are dropped for the whole call because the state is InsideEndConstructor; afterwards
        /// setters compare before storing.
        /// </summary>
        public void EndConstructor(bool doRecompute)
        {
            this.stateOfConstruction = eStateOfConstruction.InsideEndConstructor;
            // Goes through the setter, which has no construction check and whose notification is
            // dropped at this stage.
            if (this.FromHostWhseNid == 0)
                this.FromHostWhseNid = this._databaseCache.GetHostWhseNid(this.FromWhseNid, this.FromTrkNid, this.FromDropPointNid);
            if (this.ToHostWhseNid == 0)
                this.ToHostWhseNid = this._databaseCache.GetHostWhseNid(this.ToWhseNid, this.ToTrkNid, this.ToDropPointNid);
            if (doRecompute)
                this.Recompute();
            else
                this.AccumulateComputedFields();
            this.stateOfConstruction = eStateOfConstruction.Constructed;
        }
        /// <summary>
        /// Copies the header struct whole and clones each line with the given cache into a new
        /// transfer built on the given calculator, then runs EndConstructor(true) so costs are
        /// looked up again. The copy keeps the source ticket number because f is overwritten after
        /// the constructor stored 0; line ids are copied only when preserveLineitemNids is true.
        /// </summary>
        public ItemTransfer Clone(IDatabaseCache databaseCache, OrderCalculatorCache OrderCalculatorCache, bool preserveLineitemNids)
        {
            var newItemTransfer = new ItemTransfer(OrderCalculatorCache, 0, true);
            newItemTransfer.f = this.f;
            ItemTransferLine copiedLine;
            foreach (var line in this.Lines)
            {
                copiedLine = line.Clone(databaseCache);
                if (preserveLineitemNids)
                    copiedLine.LineItemNid = line.LineItemNid;
                // AddLine runs while the clone is still Constructing, so its Recompute calls
                // return at once and costing waits for EndConstructor.
                newItemTransfer.AddLine(copiedLine);
            }
            newItemTransfer.EndConstructor(true);
            return newItemTransfer;
        }

        /// <summary>
        /// used by more than writeoffs... also used for moving one item from place to place.
        /// </summary>
        /// <param name="databaseCache"></param>
        /// <param name="OrderCalculatorCache"></param>
        /// <returns></returns>
        public ItemTransfer GetReversingTicket(IDatabaseCache databaseCache, OrderCalculatorCache OrderCalculatorCache)
        {
            // GetReversingTicket clones without line ids, zeroes the ticket number and swaps each
            // from/to location member in f, including host warehouses and WMS locations; e.g.
            // warehouse 3 to truck 7 becomes truck 7 to warehouse 3. Direct struct writes skip
            // setters, so no key lookups or notifications happen. The final Recompute costs lines
            // at the new from host, the original destination; line quantities are kept as they
            // were.
            var reversingTicket = this.Clone(databaseCache, OrderCalculatorCache, false);

            reversingTicket.f.TicketNumber = 0;
            reversingTicket.f.FromDropPointNid = this.f.ToDropPointNid;
            reversingTicket.f.FromEmpNid = this.f.ToEmpNid;
            reversingTicket.f.FromHostWhseNid = this.f.ToHostWhseNid;
            reversingTicket.f.FromInventoryBatchNid = this.f.ToInventoryBatchNid;
            reversingTicket.f.FromTrkNid = this.f.ToTrkNid;
            reversingTicket.f.FromWMSLocationID = this.f.ToWMSLocationID;
            reversingTicket.f.FromWMSLocationType = this.f.ToWMSLocationType;
            reversingTicket.f.FromWhseNid = this.f.ToWhseNid;
            reversingTicket.f.ToDropPointNid = this.f.FromDropPointNid;
            reversingTicket.f.ToEmpNid = this.f.FromEmpNid;
            reversingTicket.f.ToHostWhseNid = this.f.FromHostWhseNid;
            reversingTicket.f.ToInventoryBatchNid = this.f.FromInventoryBatchNid;
            reversingTicket.f.ToTrkNid = this.f.FromTrkNid;
            reversingTicket.f.ToWMSLocationID = this.f.FromWMSLocationID;
            reversingTicket.f.ToWMSLocationType = this.f.FromWMSLocationType;
            reversingTicket.f.ToWhseNid = this.f.FromWhseNid;
            reversingTicket.Recompute();
            return reversingTicket;
        }

        /// <summary>
        /// reposition the ticket's status to the given newQueue. 
        /// </summary>
        /// <param name="newQueue"></param>
        public void RepositionInQueue(ItemTransfer.eStatus newQueue)
        {
            // Moves the ticket back to an earlier stage by clearing the who/when of each stage in
            // between. Stages run WaitingForWaybill, WaitingForVerification,
            // WaitingForConfirmation, Finished.
            var QueueOrder = new ItemTransfer.eStatus[] { 
                eStatus.WaitingForWaybill, 
                eStatus.WaitingForVerification, 
                eStatus.WaitingForConfirmation,
                eStatus.Finished
            };

            int newQueueIndex = Array.IndexOf(QueueOrder, newQueue);
            int oldQueueIndex = Array.IndexOf(QueueOrder, this.Status);
            // Moving forward throws; e.g. a WaitingForWaybill ticket (index 0) sent to
            // WaitingForConfirmation (index 2).
            if (newQueueIndex > oldQueueIndex)
                throw new ApplicationException("Cannot move transfer forward in queue automatically.");

            int confirmedQueueIndex = Array.IndexOf(QueueOrder, eStatus.WaitingForConfirmation);
            // A Finished ticket (index 3) cannot return to any of the three waiting stages.
            if (newQueueIndex <= confirmedQueueIndex && oldQueueIndex > confirmedQueueIndex)
                throw new ApplicationException("Cannot move received item transfer back to pending Status.");

            // Each entry undoes the stage that takes a ticket out of that queue, resetting its
            // employee id to 0 and date to DateTime.MinValue through the setters, so keys and
            // notifications follow.
            var removalActions = new Dictionary<ItemTransfer.eStatus, Action<int, DateTime>>{
                { eStatus.WaitingForWaybill,      (n,d) => { WaybilledByNid = n; WaybilledDate = d; } },
                { eStatus.WaitingForVerification, (n,d) => { VerifiedByNid  = n; VerifiedDate  = d; } },
                { eStatus.WaitingForConfirmation, (n,d) => { ConfirmedByNid = n; ConfirmedDate = d; } }
            };

            // Example: from WaitingForConfirmation (2) to WaitingForWaybill (0) clears
            // verification (i=1) then waybill (i=0); the stage at the old index is left alone.
            // Clearing VerifiedDate also makes SendToDrCrTable false. Equal indexes clear nothing
            // and only reassign Status.
            for (int i = oldQueueIndex - 1; i >= newQueueIndex; i--) // backwards from one-before-oldQueue until newqueue...
                removalActions[QueueOrder[i]](0, DateTime.MinValue);
            this.Status = newQueue;
        }
        #endregion

        #region Timeline methods/props
        /// <summary>
        /// Yields waybilled, verified, confirmed and entered entries in that order, keeping those
        /// that have a date or are marked needed, then casts each to TicketTimelineEntry. Each
        /// entry is built with IsNeededEvent true, so all four come back, with HasInfo false where
        /// the date is still the default.
        /// </summary>
        public IEnumerable<TicketTimelineEntry> GetTimelineEntries()
        {
            IEnumerable<TempTimelineEntry> tteList = GetTempTimelineEntries();
            // only select the ones we need...
            IEnumerable<TicketTimelineEntry> selected = tteList.Where(IsRequiredTimelineEntry).Select(entry => (TicketTimelineEntry)entry);
            return selected;
        }
        private bool IsRequiredTimelineEntry(TempTimelineEntry entry)
        {
            return entry.HasInfo || entry.IsNeededEvent;
        }

        /// <summary>
        /// Iterator: the values are read when the result is enumerated, not when the method is
        /// called, so enumerating later shows later values. HasInfo compares with
        /// default(DateTime), the same value as the DateTime.MinValue used elsewhere as unset.
        /// </summary>
        private IEnumerable<TempTimelineEntry> GetTempTimelineEntries()
        {
            yield return new TempTimelineEntry
            {
                EmpNid = this.WaybilledByNid,
                EventTime = this.WaybilledDate,
                EventType = TicketTimelineEntry.eEventType.Waybilled,
                HasInfo = (this.WaybilledDate != default(DateTime)),
                IsNeededEvent = true,
            };
            yield return new TempTimelineEntry
            {
                EmpNid = this.VerifiedByNid,
                EventTime = this.VerifiedDate,
                EventType = TicketTimelineEntry.eEventType.Verified,
                HasInfo = (this.VerifiedDate != default(DateTime)),
                IsNeededEvent = true,
            };
            yield return new TempTimelineEntry
            {
                EmpNid = this.ConfirmedByNid,
                EventTime = this.ConfirmedDate,
                EventType = TicketTimelineEntry.eEventType.Confirmed,
                HasInfo = (this.ConfirmedDate != default(DateTime)),
                IsNeededEvent = true,
            };
            yield return new TempTimelineEntry
            {
                EmpNid = this.EnteredByNid,
                EventTime = this.EnteredDate,
                EventType = TicketTimelineEntry.eEventType.Entered,
                HasInfo = (this.EnteredDate != default(DateTime)),
                IsNeededEvent = true,
            };
        }

        #endregion
    }
}
