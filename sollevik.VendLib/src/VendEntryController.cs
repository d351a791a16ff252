#define RutherfordQualityAssurance

using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using sollevik.PricingLogic;
using static sollevik.VendLib.DexResults;

namespace sollevik.VendLib
{
    /// <summary>
    /// Designed to be the single repository class to track and update Vend Machine
    /// state.  Presentation layer classes can use this ViewModelish class directly 
    /// or derive classes from this to provide extended functionality.
    /// </summary>    
    public class VendEntryController : INotifyPropertyChanged 
    {
        VendTicket _vendTicket;        
        readonly VendInventory _oldVendInventory;
        Order _replenishmentOrder;
        Order _newVendPresellOrder;
        readonly MachineVendColumns _machineVendColumns;        

        IDatabaseCache _databaseCache { get; set; }

        public IDatabaseCache DatabaseCache { get { return _databaseCache; } }
        public bool IsQtyVendedBasedOnFills { get { return _databaseCache.IsQtyVendedBasedOnFills; } }
        public bool VendFillsAreInCases { get { return _databaseCache.VendFillsAreInCases(this.EquipNid); } }        

        public VendInventory OldVendInventory
        {
            get { return _oldVendInventory;  }
        }

        Dictionary<int, VendItemController> _itemControllersByItemNid = new Dictionary<int, VendItemController>();
        readonly List<VendItemController> _itemControllers = new List<VendItemController>();
        private readonly Dictionary<int /*item*/, int /*qty*/> _legacyLevels = new Dictionary<int, int>();
        
        #region VendTicket Meters
        public int NumberOfMeters
        {
            get { return _vendTicket.Meters.Count; }
        }

        public VendTicketMeter GetMeterByIndex(int index)
        {
            return _vendTicket.Meters[index];
        }

        public IEnumerable<VendTicketMeter> GetMeters()
        {
            return _vendTicket.Meters;
        }

        public Money2? Refunds
        {
            get { return _vendTicket.Refunds == Money2.Zero ? (Money2?)null : _vendTicket.Refunds; }
            set
            {
                _vendTicket.Refunds = value ?? Money2.Zero;
            }
        }

        public string BagNumber
        {
            get { return _vendTicket.BagNumber; }
            set { _vendTicket.BagNumber = string.IsNullOrEmpty(value)?null:value; }
        }

        public bool IsLegacyTicket
        {
            get { return _vendTicket.IsLegacyTicket; }
            set { _vendTicket.IsLegacyTicket = value; }
        }

        public void SetLegacyLevel(int itemNid, int qty)
        {
            _legacyLevels[itemNid] = qty;
        }

        public int? GetLegacyLevel(int itemNid)
        {
            return _legacyLevels.ContainsKey(itemNid) ? (int?)_legacyLevels[itemNid] : null;
        }
        #endregion

        //
        // Entire order
        //        
        public Order ReplenishmentOrder
        {
            get { return _replenishmentOrder;  }
        }

        private string[] _todoMessages = new string[0];        

        public string[] TodoMessages
        {
            get { return _todoMessages; }
        }

        public Order NewVendPresellOrder
        {
            get { return _newVendPresellOrder; }
            set { _newVendPresellOrder = value; }
        }

        public List<VendItemController> ItemControllers
        {
            get { return _itemControllers; }
        }

        public VendItemController GetVendItemControllerByIndex(int index)
        {
            return _itemControllers[index];
        }

        public VendItemController GetVendItemControllerByItem(int itemNid)
        {
            return _itemControllersByItemNid.GetOrDefault(itemNid, (VendItemController)null);
        }

        public int CusNid
        {
            get { return _vendTicket.CusNid; }
        }

        public int EquipNid
        {
            get { return _vendTicket.EquipNid; }
        }
        
        #region public functions */

        public int GetIndexOfItem(int itemNid)
        {
            for (int i = 0; i < _itemControllers.Count; i++)
            {
                if (_itemControllers[i].ItemNid == itemNid)
                {
                    return i;
                }
            }
            throw new ArgumentException(string.Format("ItemNid {0} not found", itemNid));
        }

        private int GetItemNidOrZero(VendTicketLine line)
        {
            if (line is VendFill)
                return ((VendFill)line).ItemNid;
            if (line is VendCount)
                return ((VendCount)line).ItemNid;
            if (line is VendAddItemToColumn)
                return ((VendAddItemToColumn)line).ItemNid;
            if (line is VendRemoveItemFromColumn)
                return ((VendRemoveItemFromColumn)line).ItemNid;

            return 0;
        }

        public string GetVendMachineStatus(int equipNid, string fullScheduleDescription, bool scheduledForToday)
        {
            var parts = new List<string>();

            if (IsClosedOutByThisVendTicket)
            {
                parts.Add(eoLocale.Translated("Closing out the machine"));
            }
            else if (IsInitializedByThisVendTicket)
            {
                parts.Add(eoLocale.Translated("Initializing the machine"));
            }
            if (!string.IsNullOrEmpty(BagNumber))
            {
                parts.Add(eoLocale.Format("Bag #{0}", BagNumber));
            }

            var totals = new EntryTotals(_databaseCache, this, null);
            parts.AddRange(totals.GetFormattedNumbersForMachineStatus());

            // if there is no Vend Machine Status, show the fullScheduleDescription
            if (!parts.Any()) { return fullScheduleDescription; }

            if (!IsClosedOutByThisVendTicket && !IsInitializedByThisVendTicket && scheduledForToday == false)
                parts.Add(eoLocale.Translated("Was unscheduled"));

            return string.Join(" | ", parts.ToArray());
        }

        #endregion

        /// <summary>
        /// Constructor for a new blank VendTicket.
        /// </summary>
        public VendEntryController(
            IDatabaseCache databaseCache, VendInventory oldVendInventory, VendPlanogram vendPlanogram,
            VendTicket existingTicket)
        {
            _databaseCache = databaseCache;
            _oldVendInventory = oldVendInventory;
            _vendTicket = existingTicket ?? new VendTicket();

            // load the vend machine columns from old vend inventory and do not modify it
            _machineVendColumns = new MachineVendColumns(oldVendInventory);

            _vendTicket.Meters = oldVendInventory.GetRelevantVendTicketMeters(_vendTicket).ToList();
            
            VendInventory newVendInventory = existingTicket == null ? oldVendInventory : VendCalculator.ApplyVendTicket(oldVendInventory, existingTicket);

            // merge the items in the machine with those on the ticket
            int[] vendLevelItemNids = oldVendInventory.VendLevels.Select(x => x.ItemNid).Distinct().ToArray();
            int[] ticketItemNids = _vendTicket.Lines.Select(x => GetItemNidOrZero(x)).Where(x => x != 0).Distinct().ToArray();
            int[] itemNids = vendLevelItemNids.Concat(ticketItemNids).Distinct().OrderBy(x => x).ToArray();
            _itemControllers = itemNids.Select(x =>
            {
                string[] columnIDs = newVendInventory.GetVendColumnsForItem(x)
                    .Select(y => y.ColumnID)
                    .ToArray();
                return new VendItemController(this.DatabaseCache, this, _oldVendInventory, x, columnIDs);
            })
                .ToList();
            _itemControllersByItemNid = _itemControllers.ToDictionary(x => x.ItemNid);

            OrderByColumn();
            
            // load the ticket lines into the VendItemControllers
            if (_vendTicket.Lines.Any())
            {
                // modify the columns
                foreach (var vendAddColumn in _vendTicket.Lines.OfType<VendAddColumn>())
                {
                    _machineVendColumns.AddColumns(vendAddColumn.ColumnID);
                }
                foreach (var dropColumn in _vendTicket.Lines.OfType<VendDropColumn>())
                {
                    _machineVendColumns.DropColumn(dropColumn.ColumnID);
                }
                foreach (var vendParChange in _vendTicket.Lines.OfType<VendParChange>())
                {
                    _machineVendColumns.SetPar(vendParChange.ColumnID, vendParChange.NewPar);
                }
                foreach (var pc in _vendTicket.Lines.OfType<VendPriceChange>())
                {
                    _machineVendColumns.SetVendPrice(pc.ColumnID, pc.NewVendPrice);
                }

                foreach (VendItemController itemController in _itemControllers)
                {
                    itemController.BeginLoad();
                }
                foreach (var vendAddItemToColumn in _vendTicket.Lines.OfType<VendAddItemToColumn>())
                {
                    VendItemController vendItemController = GetVendItemControllerByItem(vendAddItemToColumn.ItemNid);
                    vendItemController.AddColumns(vendAddItemToColumn.ColumnID);
                }
                foreach (var vendRemoveItemFromColumn in _vendTicket.Lines.OfType<VendRemoveItemFromColumn>())
                {
                    VendItemController vendItemController = GetVendItemControllerByItem(vendRemoveItemFromColumn.ItemNid);
                    vendItemController.DropColumns(vendRemoveItemFromColumn.ColumnID);
                }
                foreach (var vendCount in _vendTicket.Lines.OfType<VendCount>())
                {
                    VendItemController ic = GetVendItemControllerByItem(vendCount.ItemNid);
                    ic.SetQtyCountedCore((ic.QtyCounted ?? 0) + vendCount.QtyCounted);
                    if (vendCount.QtyDexed != 0)
                    {
                        ic.SetQtyDexedCore((ic.QtyDexed ?? 0) + vendCount.QtyDexed);
                    }
                }
                foreach (var line in _vendTicket.Lines.OfType<VendFill>())
                {
                    VendItemController ic = GetVendItemControllerByItem(line.ItemNid);
                    if (line.ItemWriteoffNid == null)
                    {
                        ic.SetQtyFilledCore((ic.QtyFilled ?? 0) + line.QtyFilled);

                        if (line.QtyOverfilled != 0) { ic.SetQtyOverfilledCore((ic.QtyOverfilled ?? 0) + line.QtyOverfilled); }
                        if (line.QtyDexed != 0) { ic.SetQtyDexedCore((ic.QtyDexed ?? 0) + line.QtyDexed); }
                    }
                    else
                    {
                        // a fill with a writeoff represents short-dated snack items
                        ic.SetQtyRemovedCore((int)line.ItemWriteoffNid, -line.QtyFilled);
                    }
                }
            
                foreach (VendItemController itemController in _itemControllers)
                {
                    string[] columnIDs = itemController.GetColumnIDs().ToArray();
                    int par = columnIDs.Select(x => _machineVendColumns.GetPar(x)).Sum();
                    Money2 vendPrice = _machineVendColumns.GetVendPrice(columnIDs[0]);
                    itemController.SetNewParCore(par);
                    itemController.SetNewPriceCore(vendPrice);
                    itemController.EndLoad();
                }
            }

            if (vendPlanogram != null && vendPlanogram.VendInventory != null && vendPlanogram.VendInventory.VendColumns != null &&
                vendPlanogram.VendInventory.VendColumns.Count != 0)
            {
                vendPlanogram.GetVendPlanogramColumns().ToDictionary(x => x.ColumnID);
            }

        }

        public void DropColumn(string columnId)
        {
            _machineVendColumns.DropColumn(columnId);
        }

        public void RenameColumn(string oldColumnID, string newColumnID)
        {
            oldColumnID = oldColumnID.Trim();
            newColumnID = newColumnID.Trim();
            _machineVendColumns.RenameColumn(oldColumnID, newColumnID);            
        }

        public void AddColumns(params string[] columnId)
        {
            _machineVendColumns.AddColumns(columnId);
        }

        public void SetPriceForColumns(Money2 price, params string[] columnIds)
        {
            foreach (string columnId in columnIds)
            {
                _machineVendColumns.SetVendPrice(columnId, price);
            }
        }

        public void SetParForColumns(int par, params string[] columnIds)
        {
            var alloc = GetColumnPars(par, columnIds);
            foreach (var kvp in alloc)
            {
                _machineVendColumns.SetPar(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Returns a Dictionary where the Key is the ColumnID and value Column par
        /// </summary>
        private Dictionary<string, int> GetColumnPars(int par, string[] columnIDs)
        {
            int numCols = columnIDs.Count();
            if (numCols == 0) { return new Dictionary<string, int>(); }
            var alloc = columnIDs.ToDictionary(x => x, x => par / numCols);
            int spareUnits = par % numCols;
            for (int i = 0; i < spareUnits; i++)
            {
                string columnId = columnIDs[i];
                alloc[columnId] = alloc[columnId] + 1;
            }
            return alloc;
        }

        public string GetDescriptionOfColumnIDs()
        {
            VendColumnConfig vcc = _machineVendColumns.GetVendColumnConfig();
            return vcc.GetDescriptionOfColumnIDs(null);
        }

        public IEnumerable<string> GetEmptyColumnIDs()
        {
            var emptyColumnIDs = _machineVendColumns.GetColumnIDs().Except(GetNonEmptyColumnIDs()).ToArray();
            return emptyColumnIDs;
        }

        public IEnumerable<string> GetNonEmptyColumnIDs()
        {
            var nonEmptyColumns = _itemControllers.SelectMany(x => x.GetColumnIDs()).Distinct();
            return (nonEmptyColumns);
        }

        public bool ContainsColumnID(string columnID)
        {
            return _machineVendColumns.ContainsColumn(columnID);
        }

        public VendColumnConfig GetVendColumnConfig()
        {
            return _machineVendColumns.GetVendColumnConfig();
        }

        public bool NeedsColumnConfiguration
        {
            get { return !_machineVendColumns.HasAtLeastOneNonFakeVendColumn; }
        }

        public bool NeedsInitializationOfProducts
        {
            get
            {
                if (ItemControllers.Any()) { return false; }
                bool hasNonZeroInventory = OldVendInventory.HasNonZeroInventoryLevel();
                return hasNonZeroInventory == false;
            }
        }

        // note that this method modifies VendColumns which is the single source for Machine Columns Pars and Prices
        public void SetVendColumns(VendColumnConfig vendColumnConfig)
        {
            var ourConfig = vendColumnConfig.ColumnIDs;
            _machineVendColumns.SetVendColumns(vendColumnConfig);

            // also remove a column from a VendItemController in the case where a column 
            // in this vend item has been dropped
            foreach (VendItemController vendItemController in ItemControllers)
            {
                var columnIDs = vendItemController.GetColumnIDs();
                var columnsToDrop = columnIDs.Where(x => !ourConfig.Contains(x)).ToArray();
                vendItemController.DropColumns(columnsToDrop);
            }
        }

        /// <summary>
        /// This method allows an empty column to be allocated or merchandise to be stocked
        /// in a fake column.
        /// </summary>
        internal string AddFakeColumnID()
        {
            return _machineVendColumns.AddFakeColumnID();
        }

        #region GetTicket

        /// <summary>
        ///  Obtain the VendTicket from the current state of the entry controller
        /// </summary>
        public VendTicket GetTicket()
        {
            var vendItemControllerLines = ItemControllers.SelectMany(x => x.GetVendTicketLines());
            var machineConfigLines = _machineVendColumns.GetVendTicketLines();
            var allLines = machineConfigLines.Concat(vendItemControllerLines);
            _vendTicket.Lines = allLines.ToList();

            for (int i = 0; i < _vendTicket.Lines.Count; i++)
            {
                _vendTicket.Lines[i].EntrySequence = i;
                _vendTicket.Lines[i].TicketNumber = _vendTicket.TicketNumber;
            }

#if RutherfordQualityAssurance            
            RutherfordQualityAssurance_VerifyIntegrityOfTicketLines(_vendTicket);
#endif
            return _vendTicket;
        }

        private void RutherfordQualityAssurance_VerifyIntegrityOfTicketLines(VendTicket vendTicket)
        {
        }

        #endregion

        public IEnumerable<string> GetConfigurationChanges(IDatabaseCache databaseCache)
        {
            return _itemControllers.SelectMany(x => x.GetConfigurationChanges(databaseCache));
        }

        public IEnumerable<int> GetItemNids()
        {
            return _itemControllers
                .Where(x => x.ItemNid > 0)
                .Select(x => x.ItemNid);
        }

        public IEnumerable<VendSetupLine> GetVendSetupLines()
        {
            return _itemControllers.SelectMany(x => x.GetVendSetupLines(_oldVendInventory.EquipNid));
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        public IEnumerable<string> GetErrorsPreventingPosting(IDatabaseCache databaseCache)
        {
            return ItemControllers.SelectMany(x => x.GetErrorsPreventingPosting(databaseCache));
        }

        public IEnumerable<VendColumnAllocation> GetVendColumnAllocations(VendItemController vendItemController)
        {
            string[] columnIDS = GetEmptyColumnIDs()
                .Concat(vendItemController.GetColumnIDs())
                .Where(x => !VendColumnConfig.IsFakeColumnID(x))
                .OrderBy(x => new Key99(x))
                .ToArray();
            return columnIDS.Select(x => new VendColumnAllocation(vendItemController, x)).ToList();
        }

        public VendItemController AddItemAndGrabFirstFreeColumnWhenPossible(int itemNid)
        {
            // if the vend item controller exists, return it
            if (_itemControllersByItemNid.ContainsKey(itemNid))
            {
                return _itemControllersByItemNid[itemNid];
            }

            string columnID = GetEmptyColumnIDs().FirstOrDefault();
            if (columnID == null)
            {
                columnID = _machineVendColumns.AddFakeColumnID();
            }            

            var vendColumnConfig = new VendColumnConfig(columnID);
            Money2 vendPrice = _machineVendColumns.GetVendPrice(columnID);
            int par = _machineVendColumns.GetPar(columnID);
            var vendItemConfig = new VendItemConfig(itemNid, vendPrice, par, vendColumnConfig);
            return AddItem(vendItemConfig);
        }

        public void DropItem(int itemNid, int finalCount)
        {
            VendItemController vendItemController = _itemControllersByItemNid[itemNid];
            vendItemController.SetColumnIDs();
            if (vendItemController.IsNew)
            {
                _itemControllers.Remove(vendItemController);
                _itemControllersByItemNid.Remove(itemNid);
                _machineVendColumns.DropColumn(vendItemController.GetColumnIDs().First());
            }
            else
            {
                vendItemController.CloseoutItem();                
                if (finalCount > 0)
                {
                    const int removedCount = 0;
                    vendItemController.SetQtyRemovedAndRecomputeQtyCountedIfPulledOrClosedOut(removedCount, finalCount);
                }
            }
        }

        public VendItemController AddItem(VendItemConfig vendItemConfig)
        {
            int itemNid = vendItemConfig.ItemNid;
            if (itemNid == 0)
            {
                // no item, only the columns get their par and price
                foreach (string columnID in vendItemConfig.VendColumnConfig.ColumnIDs)
                {
                    _machineVendColumns.SetPar(columnID, vendItemConfig.Par ?? 0);
                    _machineVendColumns.SetVendPrice(columnID, vendItemConfig.VendPrice);
                }
                return null;
            }

            if (_itemControllersByItemNid.ContainsKey(itemNid))
            {
                throw new ArgumentException(string.Format("ItemNid {0} is already in this machine", itemNid));
            }

            var vendItemController = new VendItemController(DatabaseCache, this, _oldVendInventory, itemNid, vendItemConfig.VendColumnConfig.ColumnIDs);
            _itemControllers.Add(vendItemController);
            _itemControllersByItemNid[itemNid] = vendItemController;
            vendItemController.SetColumnIDs(vendItemConfig.VendColumnConfig.ColumnIDs);
            vendItemController.NewPar = vendItemConfig.Par;
            vendItemController.NewPrice = vendItemConfig.VendPrice;
            OrderByColumn();
            return vendItemController;
        }

        public void OrderByColumn()
        {
            var ordered = _itemControllers.OrderBy(x => x.GetPrimaryColumnIDAsKey99()).ToList();
            _itemControllers.Clear();
            _itemControllers.AddRange(ordered);
        }

        public void OrderByName(Func<int, string> GetRecNameOrCleanedUpCokeName)
        {
            var ordered = _itemControllers.OrderBy(x => GetRecNameOrCleanedUpCokeName(x.ItemNid), StringComparer.CurrentCulture).ToList();
            _itemControllers.Clear();
            _itemControllers.AddRange(ordered);
        }

        public bool IsOrderedByName(Func<int, string> GetRecNameOrCleanedUpCokeName)
        {
            for (int i = 1; i < _itemControllers.Count; i++)
            {
                string name = GetRecNameOrCleanedUpCokeName(_itemControllers[i].ItemNid);
                string previousName = GetRecNameOrCleanedUpCokeName(_itemControllers[i - 1].ItemNid);
                if (string.Compare(name, previousName, StringComparison.CurrentCulture) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsOrderedByColumn()
        {
            for (int i = 1; i < _itemControllers.Count; i++)
            {
                Key99 key = _itemControllers[i].GetPrimaryColumnIDAsKey99();
                if (key.CompareTo(_itemControllers[i - 1].GetPrimaryColumnIDAsKey99()) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        public bool ItemExisted(int? itemNid)
        {
            if (itemNid == null) { return false; }
            return _oldVendInventory.ContainsItem(itemNid.Value);
        }

        public void PrepopulateFromOrder(IDatabaseCache databaseCache, Order replenishmentOrder)
        {
            _replenishmentOrder = replenishmentOrder;
            var orderLinesByFamily = replenishmentOrder.OrderLines.ToDictionary(x => x.AltPackFamilyNid);
            foreach (VendItemController itemController in ItemControllers)
            {
                int altPackFamilyNid = databaseCache.GetAltPackFamilyNid(itemController.ItemNid);
                if (!orderLinesByFamily.ContainsKey(altPackFamilyNid)) { continue; }

                OrderLine orderLine = orderLinesByFamily[altPackFamilyNid];
                if (orderLine.AltPackFamilyNid == orderLine.ItemNid)
                {
                    itemController.QtyFilled = orderLine.QtyShipped * itemController.AltPackCaseCount;
                }
                else if (orderLine.ItemNid == itemController.ItemNid)
                {
                    itemController.QtyFilled = orderLine.QtyShipped;
                }
                else
                {
                    decimal orderedCaseCount = databaseCache.GetItemInfo(orderLine.ItemNid).AltPackCasecount;
                    itemController.QtyFilled = (int)Numbers.Round0((decimal)orderLine.QtyShipped / orderedCaseCount * itemController.AltPackCaseCount);
                }
            }

            VendTodo[] vendTodos = VendTodo.GetVendTodosFromReplenishmentOrder(replenishmentOrder);
            _todoMessages = VendTodo.GetVendTodoMessages(databaseCache, OldVendInventory, vendTodos).ToArray();
        }

        #region VendItemConfig  class

        public class VendItemConfig
        {
            public readonly int ItemNid;
            public readonly Money2 VendPrice;
            public readonly int? Par;
            public VendColumnConfig VendColumnConfig;

            public VendItemConfig(int itemNid, Money2 vendPrice, int? par, VendColumnConfig vendColumnConfig)
            {
                ItemNid = itemNid;
                VendPrice = vendPrice;
                Par = par;
                VendColumnConfig = vendColumnConfig;
            }
        }
        #endregion
    
    
        /// <summary>
        /// This class is to help native iPhone UITableViewCell to manage the filling/writing off
        /// of fake columns, and can be used with other presentation technologies as well.
        /// </summary>
        public class VendColumnAllocation
        {
            #region member data
            private readonly VendItemController _vendItemController;
            private readonly string _columnID;
            #endregion  

            #region properties
            public string AllocatedColumnID { get { return _columnID; } }
            
            public bool Allocated {
                get { return _vendItemController.ContainsColumn(_columnID); }
                set
                {
                    if (value) { _vendItemController.AddColumns(_columnID); }
                    else { _vendItemController.DropColumns(_columnID); }
                }
            }
            #endregion


            #region constructor
            internal VendColumnAllocation(VendItemController vendItemController, string columnID)
            {
                if (vendItemController == null) { throw new ArgumentNullException("vendItemController"); }
                _vendItemController = vendItemController;
                _columnID = columnID;
            }
            #endregion
        }

        private class MachineVendColumns
        {
            #region member data
            private int _equipNid;
            private readonly Dictionary<string, VendColumn> _oldVendColumns;
            private readonly Dictionary<string, VendColumn> _newVendColumns; 
            #endregion


            #region Constructor
            public MachineVendColumns(VendInventory oldVendInventory)
            {
                _equipNid = oldVendInventory.EquipNid;
                _oldVendColumns = oldVendInventory.VendColumns.ToDictionary(x => x.ColumnID);
                _newVendColumns = oldVendInventory.VendColumns.Select(x => x.GetClone()).ToDictionary(x => x.ColumnID);
            }
            #endregion

            #region public properties
            public bool HasAtLeastOneNonFakeVendColumn
            {
                get
                {
                    foreach (var columnID in _newVendColumns.Keys)
                    {
                        if (!VendColumnConfig.IsFakeColumnID(columnID)) { return true; }
                    }
                    return false;
                }
            }
            #endregion

            #region private methods
            private VendColumn GetOrAddVendColumn(string columnID)
            {
                if (!_newVendColumns.ContainsKey(columnID))
                {
                    _newVendColumns[columnID] = new VendColumn(_equipNid, columnID, 0, Money2.Zero);
                }

                return _newVendColumns[columnID];
            }
            #endregion

            public bool ContainsColumn(string columnID)
            {
                return _newVendColumns.ContainsKey(columnID);
            }

            public void AddColumns(params string[] columnIDs)
            {
                foreach (var columnID in columnIDs) { GetOrAddVendColumn(columnID); }
            }

            public void DropColumn(string columnID)
            {
                if (_newVendColumns.ContainsKey(columnID)) { _newVendColumns.Remove(columnID); }
            }

            public void RenameColumn(string oldColumnID, string newColumnID)
            {
                var oldColumn = GetOrAddVendColumn(oldColumnID);
                var newColumn = new VendColumn(_equipNid, newColumnID, oldColumn.Par, oldColumn.VendPrice);
                _newVendColumns.Remove(oldColumnID);
                _newVendColumns[newColumnID] = newColumn;                    
            }

            public int GetPar(string columnID)
            {
                return GetOrAddVendColumn(columnID).Par;
            }

            public Money2 GetVendPrice(string columnID)
            {
                return GetOrAddVendColumn(columnID).VendPrice;
            }

            public void SetPar(string columnID, int par)
            {
                GetOrAddVendColumn(columnID).Par = par;
            }

            public void SetVendPrice(string columnID, Money2 vendPrice)
            {
                GetOrAddVendColumn(columnID).VendPrice = vendPrice;
            }

            public IEnumerable<string> GetColumnIDs()
            {
                return _newVendColumns.Keys;
            }

            public VendColumnConfig GetVendColumnConfig()
            {
                var vcc = new VendColumnConfig(GetColumnIDs());
                return vcc;
            }

            public void AddVendColumns(string[] columnIDs)
            {
                var oldColumnIDs = GetColumnIDs().ToArray();
              
                var columnIDsToAdd = columnIDs.Except(oldColumnIDs).ToArray();
                AddColumns(columnIDsToAdd);
            }

            /// <summary>
            ///  If any column IDs in the old config do not appear in the new config,
            ///  they will be dropped and their PAR and Price will disappear.
            /// </summary>
            public void SetVendColumns(VendColumnConfig vendColumnConfig)
            {
                var oldConfig = GetColumnIDs().ToArray();
                var ourConfig = vendColumnConfig.ColumnIDs;

                var columnIDsToAdd = ourConfig.Except(oldConfig).ToArray();
                var columnIDsToDrop = oldConfig.Except(ourConfig).ToArray();

                foreach (var columnID in columnIDsToDrop) { DropColumn(columnID); }
                AddColumns(columnIDsToAdd);
            }

            public string AddFakeColumnID()
            {
                var colIDs = GetColumnIDs().ToArray();
                var fakeColumnID = VendColumnConfig.GetFakeColumnId(colIDs);
                AddColumns(fakeColumnID);
                return fakeColumnID;
            }
            private IEnumerable<VendTicketLine> GetLinesToDropColumns()
            {                
                var columnIDsToOmit = _oldVendColumns.Values.Where(x => !VendColumnConfig.IsFakeColumnID(x.ColumnID) && !_newVendColumns.ContainsKey(x.ColumnID)).OrderBy(x => new Key99(x.ColumnID)).ToArray();
                foreach (var oldColumn in columnIDsToOmit)
                {
                    yield return new VendDropColumn(0, 0, oldColumn.ColumnID, oldColumn.Par, oldColumn.VendPrice);
                }
            }

            private IEnumerable<VendTicketLine> GetLinesToAddColumns()
            {
                var columnIDsToAdd = _newVendColumns.Values.Where(x => !VendColumnConfig.IsFakeColumnID(x.ColumnID) && !_oldVendColumns.ContainsKey(x.ColumnID)).OrderBy(x => new Key99(x.ColumnID)).ToArray();
                foreach (var newColumn in columnIDsToAdd)
                {
                    yield return new VendAddColumn(0, 0, newColumn.ColumnID, newColumn.Par, newColumn.VendPrice);
                }
            }

            private IEnumerable<VendTicketLine> GetLinesToModifyColumnParsAndPrices()
            {
                foreach (var newColumn in _newVendColumns.Values.Where(x => !VendColumnConfig.IsFakeColumnID(x.ColumnID)))
                {
                    var oldColumn = _oldVendColumns.ContainsKey(newColumn.ColumnID) ? _oldVendColumns[newColumn.ColumnID] : null;
                    if (oldColumn == null)
                    {
                        if (newColumn.Par != 0)
                        {
                            yield return new VendParChange(0, 0, newColumn.ColumnID, 0, newColumn.Par);
                        }
                        if (newColumn.VendPrice != Money2.Zero)
                        {
                            yield return new VendPriceChange(0, 0, newColumn.ColumnID, Money2.Zero, newColumn.VendPrice);
                        }
                    }
                    else
                    {
                        if (oldColumn.Par != newColumn.Par)
                        {
                            yield return new VendParChange(0, 0, newColumn.ColumnID, oldColumn.Par, newColumn.Par);
                        }
                        if (oldColumn.VendPrice != newColumn.VendPrice)
                        {
                            yield return new VendPriceChange(0, 0, newColumn.ColumnID, oldColumn.VendPrice, newColumn.VendPrice);
                        }
                    }
                }
            }

            public IEnumerable<VendTicketLine> GetVendTicketLines()
            {
                var linesToAddColumns = GetLinesToAddColumns().ToArray();
                var linesToDropColumns = GetLinesToDropColumns().ToArray();
                var linesToModifyColumnParsAndPrices = GetLinesToModifyColumnParsAndPrices().ToArray();
                var lines = linesToDropColumns.Concat(linesToAddColumns).Concat(linesToModifyColumnParsAndPrices).ToArray();
                return lines;
            }
        }

        public class EntryTotals
        {
            private readonly bool VendFillsAreInCases;
            readonly int nQtyFilled;
            readonly int nQtyRemoved;
            readonly int nQtyClose;
            readonly int nQtyPar;
            readonly int nQtyDexed;
            readonly int nQtyReplen;
            readonly CaseQty QtyFilled;
            readonly CaseQty QtyReplen;
            readonly DateTime ReplenDate;

            static string fillPrefix = eoLocale.GetText("Fill");
            static string pullPrefix = eoLocale.GetText("Pulled");
            static string closePrefix = eoLocale.GetText("Close");
            static string dexPrefix = eoLocale.GetText("Dex");
            static string replenPrefix = eoLocale.GetText("Replen");
            static string noparMessage = eoLocale.GetText("no par");
            static string parPrefix = eoLocale.GetText("par");

            string GetFormattedCases(CaseQty qty, int units)
            {
                if (qty >= (CaseQty)1 && VendFillsAreInCases)
                    return Numbers.HalvesAndQuarters.GetFormattedNumber(true, 2, qty.Decimal) + " cs";
                else
                    return units.ToString();
            }

            public IEnumerable<string> GetFormattedNumbersForMachineStatus()
            {
                if (QtyFilled != CaseQty.Zero)
                    yield return fillPrefix + " " + GetFormattedCases(QtyFilled, nQtyFilled);
                if (nQtyDexed != 0)
                    yield return dexPrefix + " " + nQtyDexed.ToString();
                if (QtyReplen != CaseQty.Zero)
                    yield return eoLocale.Format("Replen {0} on {1:d}", GetFormattedCases(QtyReplen, nQtyReplen), ReplenDate);
            }

            public IEnumerable<string> GetFormattedNumbersForItemStatus()
            {
                if (nQtyClose != 0)
                    yield return closePrefix + " " + nQtyClose.ToString();
                if (nQtyDexed != 0)
                    yield return dexPrefix + " " + nQtyDexed.ToString();
                if (nQtyRemoved != 0)
                    yield return pullPrefix + " " + nQtyRemoved.ToString();
            }

            public IEnumerable<string> GetFormattedNumbersForPulledItem()
            {
                if (nQtyRemoved != 0)
                    yield return pullPrefix + " " + nQtyRemoved.ToString();
            }

            public string GetParFormattedForItemStatus()
            {
                return nQtyPar == 0 ? noparMessage : parPrefix + " " + nQtyPar.ToString();
            }

            public EntryTotals(IDatabaseCache cache, VendEntryController parent, int? itemNid)
            {
                VendFillsAreInCases = parent.VendFillsAreInCases;
                foreach (VendItemController vic in parent._itemControllers)
                {
                    if (itemNid != null && (vic.ItemNid != itemNid || itemNid == null))
                        continue;

                    var ii = cache.GetItemInfo(vic.ItemNid);

                    if (vic.QtyFilled > 0)
                    {
                        nQtyFilled += (int)vic.QtyFilled;
                        QtyFilled += ii.GetCaseQty((int)vic.QtyFilled);
                    }
                    if (vic.QtyRemoved > 0)
                    {
                        nQtyRemoved += vic.QtyRemoved;
                    }
                    if (vic.NewClosing > 0)
                    {
                        nQtyClose += vic.NewClosing;
                    }
                    if (vic.NewPar > 0)
                    {
                        nQtyPar += (int)vic.NewPar;
                    }
                    if (vic.QtyDexed > 0)
                    {
                        nQtyDexed += (int)vic.QtyDexed;
                    }
                }

                if (parent.NewVendPresellOrder != null)
                {
                    ReplenDate = parent.NewVendPresellOrder.ShippedDate;
                    foreach (var ol in parent.NewVendPresellOrder.OrderLines.Where(x => x.ItemNid > 0 && x.QtyOrdered > 0))
                    {
                        if (itemNid != null && (ol.ItemNid != itemNid || itemNid == null))
                            continue;

                        var ii = cache.GetItemInfo(ol.ItemNid);

                        if (ol.QtyOrdered > 0)
                        {
                            nQtyReplen += ol.QtyOrdered;
                            QtyReplen += ii.GetCaseQty(ol.QtyOrdered);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method causes VendItem to request a default value from VendEntryController.
        /// This passes the qty dexed to each VendItemController.  Any qty dexed in the 
        /// replenishment order is excluded, since it got put in the machine at the time
        /// of replenishment.
        /// </summary>
        public void SetQtyDexed(DexQtyPair[] qtyPairs, bool fillsAreInCases)
        {
            bool orderWasPresold = this.ReplenishmentOrder != null;

            var qtyPairsForAllColumns = qtyPairs.ToDictionary(x => x.ColumnID);
            foreach (var vendItemController in _itemControllers)
            {
                vendItemController.SetQtyDexed(qtyPairsForAllColumns, fillsAreInCases, orderWasPresold);
            }
        }

        public bool IsClosedOutByThisVendTicket
        {
            get { return _vendTicket.ChangeFundAmount > (Money2?)Money2.Zero; }
        }

        public bool IsInitializedByThisVendTicket
        {
            get { return _vendTicket.ChangeFundAmount < (Money2?)Money2.Zero; }
        }

        public void UndoMachineCloseout()
        {
            _vendTicket.ChangeFundAmount = null;
            foreach (var itemController in ItemControllers)
                itemController.UndoCloseoutItem(isUndoingMachineCloseout: true);

            ResetAllMeters(eVendTicketMeterStatus.None);
        }

        public void CloseoutMachine(Money2 changeFundAmount)
        {
            if (changeFundAmount == Money2.Zero)
                changeFundAmount = (Money2)0.01m;
            _vendTicket.ChangeFundAmount = changeFundAmount;
            foreach (var itemController in ItemControllers)
                itemController.CloseoutItem();

            ResetAllMeters(eVendTicketMeterStatus.None);
        }

        public void InitalizeMachine(Money2 changeFundAmount)
        {
            if (changeFundAmount == Money2.Zero)
                changeFundAmount = (Money2)0.01m;
            _vendTicket.ChangeFundAmount = -changeFundAmount;

            ResetAllMeters(eVendTicketMeterStatus.Set);
        }

        public void UndoMachineInitialization()
        {
            _vendTicket.ChangeFundAmount = null;

            ResetAllMeters(eVendTicketMeterStatus.None);
        }

        void ResetAllMeters(eVendTicketMeterStatus meterStatus)
        {
            foreach (var meter in _vendTicket.Meters)
            {
                meter.MeterStatus = meterStatus;
                meter.NewReading = null;
                meter.NewPrice = null;
            }
        }
    }
}
