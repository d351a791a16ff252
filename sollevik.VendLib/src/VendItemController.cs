using System;
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;

namespace sollevik.VendLib
{
	public class VendItemController : System.ComponentModel.INotifyPropertyChanged
	{
		private readonly VendEntryController _vendEntryController;
		private readonly VendInventory _oldVendInventory;
		private readonly bool _isQtyVendedBasedOnFills;

		public event EventHandler<EventArgs> DataChanged;
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Fills in this item can be in cases, and when an item can be filled in cases,
		/// the item's QtyFilled is expected to be a multiple of alt-pack cases
		/// </summary>
		public bool VendFillsAreInCases
		{
			get { return _vendEntryController.VendFillsAreInCases; }
		}

		private bool _beginLoad = false;
		/// <summary>
		/// Loads cannot be nested; a second BeginLoad before EndLoad throws. While loading, change
		/// events are suppressed.
		/// </summary>
		public void BeginLoad()
		{
			if (_beginLoad)
				throw new Exception();
			_beginLoad = true;
		}

		public void EndLoad()
		{
			if (!_beginLoad)
				throw new Exception();
			_beginLoad = false;
			this.RecomputeCalculatedQtys();
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			if (_beginLoad)
				return;
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		private void NotifyDataChanged()
		{
			if (_beginLoad)
				return;
			if (this.DataChanged != null)
				this.DataChanged(this, new EventArgs());
		}

		/// <summary>
		/// True iff this item's .VendClosingInventoryAndOverfilled, VendClosingInventory, VendQtySold, VendQtyFilled, VendQtyCounted, and VendPrice
		/// were locked in by closing out this machine.
		/// </summary>
		public bool IsMachineClosedOut
		{
			get { return _vendEntryController.IsClosedOutByThisVendTicket; }
		}

		/// <summary> Item has been taken completely out of this machine (no columns, zero new level) </summary>
		public bool IsPulled
		{
			// A fake column means the item holds no real column.
			get { return !this.IsNew && _newClosing == 0 && _newColumns.IsFakeColumn; }
		}

		/// <summary> Item is new to this machine (no columns, zero old level) </summary>
		public bool IsNew
		{
			get { return _oldClosing == 0 && _oldColumns.IsFakeColumn; }
		}

		#region Sealed show-only fields from VendInventory
		private readonly int _altPackFamilyNid;

		public int AltPackFamilyNid
		{
			get
			{
				return _altPackFamilyNid;
			}
		}

		/// <summary>
		/// If > 0, user's can cound in lots of this many units.
		/// If zero, all counts and fills are in units.
		/// </summary>
		public int AltPackCaseCount
		{
			get
			{
				return _altPackCasecount;
			}
		}

		private readonly int _itemNid;

		public int ItemNid
		{
			get
			{
				return _itemNid;
			}
		}

		private readonly int _altPackCasecount;
		private readonly string _itemRecName;

		public string ItemRecName
		{
			get
			{
				return _itemRecName;
			}
		}

		private readonly string _itemRecKey;

		public string ItemRecKey
		{
			get
			{
				return _itemRecKey;
			}
		}

		private readonly bool _itemWasNewlyAdded;

		public bool ItemWasNewlyAdded
		{
			get
			{
				return _itemWasNewlyAdded;
			}
		}

		private readonly VendColumnConfig _oldColumns;
		private readonly int _oldClosing;

		public int OldClosing
		{
			get
			{
				return _oldClosing;
			}
		}

		private readonly int? _oldPar;

		public int? OldPar
		{
			get
			{
				return _oldPar;
			}
		}

		private readonly Money2? _oldPrice;

		public Money2? OldPrice
		{
			get
			{
				return _oldPrice;
			}
		}
		#endregion

		#region Changeable fields
		private VendColumnConfig _newColumns;

		public IEnumerable<string> Errors
		{
			get
			{
				return _errors;
			}
		}

		public IEnumerable<string> Warnings
		{
			get
			{
				return _warnings;
			}
		}

		/// <summary>
		/// Opening count of items vended based on count.
		/// This is the number of the item counted in the machine at the beginning of the count.
		/// </summary>
		private int? _qtyCounted;

		public int? QtyCounted
		{
			get
			{
				return _qtyCounted;
			}

			set
			{
				SetQtyCountedAndComputeQtyFilledAndQtyOverfilled(value, VendFillsAreInCases);
				RecomputeCalculatedQtys();
			}
		}

		/// <summary>
		/// For count based-vendors, this is the amount of cash that should be vended with the given count at the
		/// old price. ExpectedCash is only valid for count-based vendors - for fill-based vendors or for fill-and-count
		/// vendors (or when an item has no price), ExpectedCash will be null.
		/// </summary>
		private Money2? _expectedCash;

		public Money2? ExpectedCash
		{
			get
			{
				return _expectedCash;
			}
		}

		/// <summary>
		/// Level of the item after the machine is vended
		/// </summary>
		private int _newClosing;

		public int NewClosing
		{
			get
			{
				return _newClosing;
			}
		}

		/// <summary>
		/// Par of the item after the machine is vended (null if no pars are being used)
		/// </summary>
		private int? _newPar;

		public int? NewPar
		{
			get
			{
				return _newPar;
			}

			set
			{
				SetNewParCore(value);
				RecomputeCalculatedQtys();
			}
		}

		internal void SetNewParCore(int? value)
		{
			// Fill-based vending always keeps a par (null becomes 0). Count-based vending treats 0
			// as "no par". The columns always get 0 for no par.
			if (_isQtyVendedBasedOnFills)
				_newPar = (value == null) ? 0 : value;
			else
				_newPar = (value == 0) ? null : value;
			_vendEntryController.SetParForColumns((value == null) ? 0 : value.Value, _newColumns.ColumnIDs);
			NotifyPropertyChanged("NewPar");
		}

		/// <summary>
		/// Price of the item after the machine is vended
		/// </summary>
		private Money2? _newPrice;

		public Money2? NewPrice
		{
			get
			{
				return _newPrice;
			}
			set
			{
				SetNewPriceCore(value);
				RecomputeCalculatedQtys();
			}
		}

		internal void SetNewPriceCore(Money2? value)
		{
			_newPrice = value;
			_vendEntryController.SetPriceForColumns((value == null) ? Money2.Zero : value.Value, _newColumns.ColumnIDs);
			NotifyPropertyChanged("NewPrice");
		}

		private int? _qtyFilled;

		public int? QtyFilled
		{
			get
			{
				return _qtyFilled;
			}

			set
			{
				SetQtyFilledAndResetNewParForNewItemsCore(value);
				RecomputeCalculatedQtys();
			}
		}

		public int? QtyCloseout
		{
			get
			{
				return _qtyCloseout;
			}

			set
			{
				SetQtyCloseoutCore(value);
				RecomputeCalculatedQtys();
			}
		}

		public int? QtyDexed
		{
			get
			{
				return _qtyDexed;
			}

			set
			{
				SetQtyDexedAndPotentiallyQtyCountedCore(value);
				RecomputeCalculatedQtys();
			}
		}

		public int? QtyOverfilled
		{
			get
			{
				return _qtyOverfilled;
			}

			set
			{
				SetQtyOverfilledAndResetQtyCountedCore(value);
				RecomputeCalculatedQtys();
			}
		}

		public int? InitialCount
		{
			get
			{
				return _initialCount;
			}

			set
			{
				SetInitialCountCore(value);
				RecomputeCalculatedQtys();
			}
		}

		private void SetQtyFilledAndResetNewParForNewItemsCore(int? value)
		{
			SetQtyFilledCore(value);

			// New items in fill-based vending take the fill as their par, and a cleared fill gives
			// a par of 0.
			if (this.IsNew && this.IsQtyVendedBasedOnFills)
			{
				this.SetNewParCore(_qtyFilled);	// for new items, initialize par the value of the fill
			}
		}

		public void SetQtyFilledCore(int? value)
		{
			// A fill of 0 is stored as null, so "no fill" has only one representation.
			_qtyFilled = (value == 0) ? (int?)null : value;
			NotifyPropertyChanged("QtyFilled");
		}

		/// <summary>
		/// Set the opening count and discard the closing count
		/// </summary>
		/// <param name="value"></param>
		private void SetQtyCloseoutCore(int? value)
		{
			_qtyCloseout = value;

			if (_qtyCloseout != null)
			{
				_qtyCounted = _qtyCloseout;
				// A closeout takes out everything counted, so the fill is the negated count.
				// Example: closeout 7 gives a count of 7 and a fill of -7.
				_qtyFilled = (_qtyCounted == null) ? (int?)null : -_qtyCounted.Value;
				_qtyOverfilled = null;
				if(_qtyFilled == 0)
					_qtyFilled = null;
			}
			else
			{
				_qtyFilled = null;
				_qtyCounted = null;
				_qtyOverfilled = null;
			}

			NotifyPropertyChanged("QtyCloseout");
			NotifyPropertyChanged("QtyCounted");
			NotifyPropertyChanged("QtyFilled");
			NotifyPropertyChanged("QtyOverfilled");
		}

		/// <summary>
		/// This value will be null until the item has been closed out
		/// </summary>
		public int? QtySold
		{
			get
			{
				return _qtySold;
			}
		}

		private void SetQtyDexedAndPotentiallyQtyCountedCore(int? value)
		{
			SetQtyDexedCore(value);

			if (!_qtyDexed.HasValue)
				return;

			// Example: old level 20 with 8 dexed gives an opening count of 12. Dex above the old
			// level gives a count of 0.
			int newQtyCounted = _oldClosing - _qtyDexed.Value;
			if (newQtyCounted >= 0)
				SetQtyCountedCore(newQtyCounted);	// if the dex numbers seems reasonable, adjust the opening count
			else
				SetQtyCountedCore(0);				// if the dex numbers are crazy, skip adjusting the opening count and let the vend calc what to fill
			return;
		}

		public void SetQtyDexedCore(int? qtyDexed)
		{
			_qtyDexed = qtyDexed;
			NotifyPropertyChanged("QtyDexed");
		}

		public void SetQtyCountedInLegacyTicket(int? value)
		{
			SetQtyCountedCore(value);
			this.RecomputeCalculatedQtys();
		}

		private void SetQtyCountedAndComputeQtyFilledAndQtyOverfilled(int? value, bool fillsAreInCases)
		{
			SetQtyCountedCore(value);

			// if there's a par, then set qty fill to get the machine up to par
			if (_newPar.HasValue)
			{
				int newQty;
				// A count at or above par gives a fill of 0, which SetQtyFilledCore stores as
				// null.
				if (_qtyCounted.HasValue && _newPar.HasValue && (_qtyCounted < _newPar))
					newQty = _newPar.Value - _qtyCounted.Value;
				else
					newQty = 0;

				if (fillsAreInCases)
					newQty = GetUnitsAsMultipleOfCaseCount(newQty);

				SetQtyFilledCore(newQty);
			}

			// A count and an over/under are mutually exclusive in CalculatedQtys, so entering a
			// count clears the over/under.
			if (_qtyOverfilled != null)
			{
				_qtyOverfilled = null;
				NotifyPropertyChanged("QtyOverfilled");
			}
		}

		/// <summary> This property should be used only by code that is generating vend tickets from vend tickets on disk </summary>
		internal void SetQtyCountedCore(int? qtyCounted)
		{
			_qtyCounted = qtyCounted;
			NotifyPropertyChanged("QtyCounted");
		}

		public void SetQtyOverfilledAndResetQtyCountedCore(int? value)
		{
			SetQtyOverfilledCore(value);

			// Same rule in reverse: entering an over/under clears the opening count.
			if (_qtyCounted != null)
				SetQtyCountedCore(null);
		}

		public void SetQtyOverfilledCore(int? value)
		{
			_qtyOverfilled = value;
			NotifyPropertyChanged("QtyOverfilled");
		}

		private void SetInitialCountCore(int? value)
		{
			_initialCount = value;
			NotifyPropertyChanged("InitialCount");
		}

		public void SetQtyFilled(int? qtyFilled, bool fillsAreInCases)
		{
			// Only positive fills are converted from cases. Example: 2 cases of 12 is 24 units.
			// Null, zero and negative fills pass through as units.
			if (fillsAreInCases && qtyFilled > 0)
			{
				this.QtyFilled = qtyFilled * this.AltPackCaseCount;
			}
			else
			{
				this.QtyFilled = qtyFilled;
			}
		}

		public int? GetQtyFilled(bool fillsAreInCases)
		{
			if (fillsAreInCases && this.QtyFilled > 0)
			{
				// Integer division, so a fill that is not a whole number of cases is rounded down:
				// 30 units at 12 per case reads as 2.
				return this.QtyFilled / this.AltPackCaseCount;
			}
			else
			{
				return this.QtyFilled;
			}
		}

		/// <summary>
		/// True iff the machine is being vended with an All-Fills ticket, and is therefore being vended
		/// based on the size of fills and not on the opening quantity.
		/// </summary>
		public bool IsQtyVendedBasedOnFills
		{
			get
			{
				return _isQtyVendedBasedOnFills;
			}
		}

		private int? _qtyOverfilled;
		private int? _qtyCloseout;
		private int? _initialCount;
		private int? _qtyDexed;
		private int? _qtySold;
		private int? _computedQtyOverfilled;

		public IEnumerable<string> GetErrorsPreventingPosting(IDatabaseCache databaseCache)
		{
			return Errors;
		}

		/// <summary> Set the level of each column at the machine.  This method can be used when gathering dex from vends from vend tickets </summary>
		public void SetQtyDexed(Dictionary<string, DexResults.DexQtyPair> qtyPairsByColumnID, bool fillsAreInCases, bool gotFillsFromReplenishmentOrder)
		{
			this.SetQtyDexedCore(qtyPairsByColumnID, fillsAreInCases, gotFillsFromReplenishmentOrder);
			this.RecomputeCalculatedQtys();
		}

		private void SetQtyDexedCore(Dictionary<string, DexResults.DexQtyPair> qtyPairsByColumnID, bool fillsAreInCases, bool gotFillsFromReplenishmentOrder)
		{
			int qtyDexed = 0;
			// Only the item's old columns are summed. Columns missing from the dictionary add
			// nothing.
			foreach (string columnID in _oldColumns.ColumnIDs)
				if (qtyPairsByColumnID.ContainsKey(columnID))
					qtyDexed += qtyPairsByColumnID[columnID].QtyDexed;

			this.SetQtyDexedAndPotentiallyQtyCountedCore(qtyDexed);

			// Fills already taken from a replenishment order, or a dex total of 0, leave the fill
			// as it is.
			if (gotFillsFromReplenishmentOrder || qtyDexed == 0)
				return;

			int vendedQty;
			if (this.QtyCounted == null)
				return;			// if qty counted is null, then it cannot be adjusted

			// Example: par 20 with 12 counted gives a fill of 8. With no par, the fill restores
			// the old level. A count above the target gives a negative fill.
			if (this.NewPar != null)
				vendedQty = this.NewPar.Value - this.QtyCounted.Value;
			else
				vendedQty = this.OldClosing - this.QtyCounted.Value;

			if (fillsAreInCases)
				vendedQty = GetUnitsAsMultipleOfCaseCount(vendedQty);

			this.SetQtyFilledCore(vendedQty);
		}

		private int GetUnitsAsMultipleOfCaseCount(int unitsToFill)
		{
			// Rounds down to whole cases unless the remainder is at least three quarters of a
			// case. Example with 12 per case: 21 units is 1.75 + .25 = 2 cases, so 24; 20 units is
			// 1.67 + .25, truncated to 1 case, so 12. The int cast truncates toward zero, so a
			// small negative shortfall such as -5 becomes 0.
			int caseCount = (int)((double)unitsToFill / (double)this._altPackCasecount + .25);	// allow some creep
			unitsToFill = caseCount * this._altPackCasecount;
			return unitsToFill;
		}

		public IEnumerable<VendSetupLine> GetVendSetupLines(int equipNid)
		{
			string[] columnIDs = this._newColumns.ColumnIDs;
			// Level and par are split evenly across the new columns, and the remainder goes to the
			// first column. Example: level 10 over 3 columns gives 4, 3, 3. With no par, every
			// column gets a null par.
			int levelPerColumn = this.InitialCount.GetValueOrDefault(0) / columnIDs.Length;
			int parPerColumn = this.NewPar.GetValueOrDefault(0) / columnIDs.Length;
			int levelRemainder = this.InitialCount.GetValueOrDefault(0) - levelPerColumn * columnIDs.Length;
			int parRemainder = this.NewPar.GetValueOrDefault(0) - parPerColumn * columnIDs.Length;
			Money2 priceForAllColumns = this.NewPrice.Value;

			foreach (string columnID in columnIDs)
			{
				int? initialPar = null;
				if (this.NewPar != null)
				{
					initialPar = parPerColumn + parRemainder;
					parRemainder = 0;
				}

				int initialClosing = levelPerColumn + levelRemainder;
				levelRemainder = 0;

				var sl = new VendSetupLine(equipNid, columnID, this._itemNid, initialPar, initialClosing, priceForAllColumns);
				yield return sl;
			}
		}
		#endregion

		#region Internals
		private VendItemController.Return[] _returns = new VendItemController.Return[0];
		private string[] _errors = new string[0];
		private string[] _warnings = new string[0];

		internal VendItemController(IDatabaseCache databaseCache, VendEntryController vendEntryController, VendInventory oldVendInventory, int itemNid, string[] newColumnIDs)
		{
			_vendEntryController = vendEntryController;
			_oldVendInventory = oldVendInventory;
			_isQtyVendedBasedOnFills = vendEntryController.IsQtyVendedBasedOnFills;

			CachedItem cachedItem = databaseCache.GetItemInfo(itemNid);
			_itemNid = itemNid;
			_altPackFamilyNid = cachedItem.AltPackFamilyNid;
			_altPackCasecount = cachedItem.AltPackCasecount;
			_itemRecKey = cachedItem.RecKey;
			_itemRecName = cachedItem.RecName;

			if (oldVendInventory.ContainsItem(itemNid))
			{
				_itemWasNewlyAdded = false;
				_oldPrice = oldVendInventory.GetPrice(itemNid);
				_oldPar = oldVendInventory.GetPar(itemNid);

				// A stored par of 0 is read as "no par".
				if (_oldPar == 0)
					_oldPar = null;

				var vendLevels = oldVendInventory.GetVendLevelsForItem(itemNid).ToArray();
				// The old level is the sum of the levels in all the item's old columns.
				_oldClosing = vendLevels.Sum(x => x.Level);
				var vendColumns = oldVendInventory.GetVendColumnsForItem(itemNid).ToArray();
				_oldColumns = new VendColumnConfig(vendColumns.Select(x => x.ColumnID));
			}
			else
			{
				_itemWasNewlyAdded = true;
				_oldPrice = null;
				_oldPar = null;
				_oldClosing = 0;
				_oldColumns = new VendColumnConfig("");
			}

			// With no new column IDs given, the item keeps its old columns. Price and par start
			// from the old values.
			if (newColumnIDs != null)
				_newColumns = new VendColumnConfig(newColumnIDs);
			else
				_newColumns = _oldColumns;

			_newPrice = _oldPrice;
			_newPar = _oldPar;
			this.RecomputeCalculatedQtys();
		}

		private struct Return
		{
			public readonly int QtyToReturn;
			public readonly int ReturnReasonNid;

			public Return(int qtyToreturn, int returnReasonNid)
			{
				QtyToReturn = qtyToreturn;
				ReturnReasonNid = returnReasonNid;
			}
		}

		public override string ToString()
		{
			return string.Format("{0} of {1} in {2}", this.NewClosing, this.ItemRecName, this.GetDescriptionOfColumnIDs("No columns"));
		}

		private static class NoteHelper
		{
			private static string _noColumnsMessage = eoLocale.GetText("No columns");

			public static IEnumerable<string> GetConfigurationChanges(VendItemController vendItemController, IDatabaseCache cache)
			{
				foreach (string error in vendItemController.Errors)
					yield return error;

				string status;
				status = GetColumnStatus(vendItemController, true);
				yield return status;
				status = GetParStatus(vendItemController, true);
				yield return status;
				status = GetPriceStatus(vendItemController, true);
				yield return status;

				if (vendItemController.NewClosing != vendItemController.OldClosing)
				{
					status = string.Format("closing qty changed from {0} to {1}", vendItemController.OldClosing, vendItemController.NewClosing);
					yield return status;
				}
			}

			public static IEnumerable<string> GetDescriptionOfChanges(VendItemController vendItemController, IDatabaseCache cache)
			{
				foreach (string error in vendItemController.Errors)
					yield return error;
				foreach (string warning in vendItemController.Warnings)
					yield return warning;

				string status = GetColumnStatus(vendItemController, false);
				yield return status;
				status = GetParStatus(vendItemController, false);
				yield return status;
				status = GetPriceStatus(vendItemController, false);
				yield return status;
				status = GetOldClosingAndOverfilledStatus(vendItemController);
				yield return status;

				if (vendItemController.QtyCounted != null)
				{
					status = "Opening count: " + vendItemController.QtyCounted;
					yield return status;
				}

				foreach (int returnReasonNid in vendItemController.GetReturnReasonNidsUsed())
				{
					status = string.Format("Return {0} ({1})", vendItemController.GetQtyRemoved(returnReasonNid), cache.GetItemWriteoffRecName(returnReasonNid));
					yield return status;
				}

				if (vendItemController.QtyFilled != null)
				{
					status = "Fill " + vendItemController.QtyFilled;
					yield return status;
				}
				if (vendItemController.QtySold != null)
				{
					string plus;
					if (vendItemController.OldPrice == null)
					{
						plus = string.Format("Vended {0} but no old vend price", vendItemController.QtySold);
					}
					else
					{
						plus = string.Format("Vended {0} at {1:c2} = {2:c2}", vendItemController.QtySold, vendItemController.OldPrice.Value, vendItemController.ExpectedCash.Value);
					}
					status = plus;
					yield return status;
				}
				if (vendItemController.IsNew)
				{
					status = "New item needs columns set";
					yield return status;
				}
				if (vendItemController.IsPulled)
				{
					status = "Item deleted from this machine (no new level and no columns)";
					yield return status;
				}
				else
				{
					status = GetNewClosingAndOverfilledStatus(vendItemController);
					yield return status;
				}
			}

			private static string GetColumnStatus(VendItemController vendItemController, bool showChangesOnly)
			{
				string oldColumnsDescription = vendItemController.GetDescriptionOfOldColumnIDs(_noColumnsMessage);
				string newColumnsDescription = vendItemController.GetDescriptionOfColumnIDs(_noColumnsMessage);
				// Old and new columns are compared by their descriptions, and a missing set is
				// recognised by the localized "No columns" text.
				if (oldColumnsDescription != newColumnsDescription)
				{
					string oldColumns = (vendItemController.NumberOfOldColumns == 1) ? string.Format("column {0}", oldColumnsDescription) : string.Format("columns {0}", oldColumnsDescription);
					string newColumns = (vendItemController.NumberOfColumns == 1) ? string.Format("column {0}", newColumnsDescription) : string.Format("columns {0}", newColumnsDescription);
					if (oldColumnsDescription == _noColumnsMessage)
						return string.Format("set to {0}", newColumns);
					else if (newColumnsDescription == _noColumnsMessage)
						return string.Format("removed from {0}", oldColumns);
					else
						return string.Format("changed from {0} to {1}", oldColumns, newColumns);
				}

				if (!showChangesOnly)
				{
					if (newColumnsDescription == _noColumnsMessage)
						return "No vend columns";
					else if (vendItemController.NumberOfColumns == 1)
						return string.Format("Column {0}", newColumnsDescription);
					else
						return string.Format("Columns {0}", newColumnsDescription);
				}

				return null;
			}

			private static string GetParStatus(VendItemController vendItemController, bool showChangesOnly)
			{
				if (vendItemController.NewPar != vendItemController.OldPar || vendItemController.NewPar.HasValue != vendItemController.OldPar.HasValue)
				{
					if (vendItemController.NewPar == null)
						return string.Format("Par changed from {0} to no-par", vendItemController.OldPar);
					else if (vendItemController.OldPar == null)
						return string.Format("Par initialized to {0}", vendItemController.NewPar);
					else
						return string.Format("Par changed from {0} to {1}", vendItemController.OldPar, vendItemController.NewPar);
				}

				if (!showChangesOnly)
				{
					if (vendItemController.NewPar != null)
						return string.Format("Par is {0}", vendItemController.NewPar);
					else
						return string.Format("No par");
				}

				return null;
			}

			private static string GetPriceStatus(VendItemController vendItemController, bool showChangesOnly)
			{
				if (vendItemController.NewPrice != vendItemController.OldPrice || vendItemController.NewPrice.HasValue != vendItemController.OldPrice.HasValue)
				{
					if (vendItemController.NewPrice == null)
						return string.Format("Price changed from {0:c2} to no-price", vendItemController.OldPrice.Value);
					else if (vendItemController.OldPrice == null)
						return string.Format("Price initialized to {0:c2}", vendItemController.NewPrice.Value);
					else
						return string.Format("Price changed from {0:c2} to {1:c2}", vendItemController.OldPrice.Value, vendItemController.NewPrice.Value);
				}

				if (!showChangesOnly)
				{
					if (vendItemController.NewPrice != null)
						return string.Format("Price is {0:c2}", vendItemController.NewPrice.Value);
					else
						return string.Format("No price is set");
				}

				return null;
			}

			private static string GetLevelAndOverfilledStatus(int level, int? par)
			{
				if (par != null)
				{
					if (level == par)
						return string.Format("{0} (par)", level);

					int overfilled = level - par.Value;
					if (overfilled > 0)
						return string.Format("{0} ({1} over par of {2})", level, overfilled, par);
					else
						return string.Format("{0} ({1} under par of {2})", level, -overfilled, par);
				}

				return string.Format("{0}", level);
			}

			private static string GetOldClosingAndOverfilledStatus(VendItemController vendItemController)
			{
				if (vendItemController.InitialCount != null)
					return string.Format("Initializing inventory to {0}", vendItemController.InitialCount);

				if (vendItemController.ItemWasNewlyAdded)
					return "Item newly added to this vend machine";

				return ("Old level: " + GetLevelAndOverfilledStatus(vendItemController.OldClosing, vendItemController.OldPar));
			}

			private static string GetNewClosingAndOverfilledStatus(VendItemController vendItemController)
			{
				return ("New level: " + GetLevelAndOverfilledStatus(vendItemController.NewClosing, vendItemController.NewPar));
			}

		}

		public IEnumerable<string> GetDescriptionOfChanges(IDatabaseCache cache)
		{
			foreach (string status in NoteHelper.GetDescriptionOfChanges(this, cache))
				if (status != null)
					yield return status;
		}

		/// <summary>
		/// Statuses that are null mean "no change" and are dropped. Each remaining line is prefixed
		/// with the item name from the cache.
		/// </summary>
		public IEnumerable<string> GetConfigurationChanges(IDatabaseCache cache)
		{
			string itemRecName = cache.GetItemRecName(this.ItemNid);

			return NoteHelper.GetConfigurationChanges(this, cache)
				.Where(status => status != null)
				.Select(status => itemRecName + " " + status);
		}

		/// <summary>
		/// Return the vend ticket lines that are needed to configure columns to change from the items original columnIDs to its
		/// new columnIDs.
		/// </summary>
		public IEnumerable<VendTicketLine> GetVendTicketLines()
		{
			string[] originalColumnIDs = _oldColumns.ColumnIDs;
			string[] configurationColumnIDs = _newColumns.ColumnIDs;	// recLines for adding new this item to each new column

			// if the item has been completely pulled out of the machine, it still needs one (fake) column to proceed with accounting the deleted item.
			if(this.IsPulled)
				configurationColumnIDs = new string[]{};

			// Emptying the old set makes every new column get an add line below.
			if(this.IsNew)
				originalColumnIDs = new string[]{};

			// Removals are emitted before additions.
			string[] columnsToDropItemFrom = originalColumnIDs.Except(configurationColumnIDs).ToArray();
			string[] columnsToAddItemTo = configurationColumnIDs.Except(originalColumnIDs).ToArray();

			// remove from columns the item is no longer in
			foreach(string columnIDToDelete in columnsToDropItemFrom)
			{
				VendTicketLine recLine = new VendRemoveItemFromColumn(0, 0, columnIDToDelete, this.ItemNid);
				yield return recLine;
			}

			// add to columns the item is new in
			foreach(string columnIDToAdd in columnsToAddItemTo)
			{
				VendTicketLine recLine = new VendAddItemToColumn(0, 0, columnIDToAdd, this.ItemNid);
				yield return recLine;
			}

			// if this item is both new and deleted - add it to a fake column
			// this is done so that the data exists to account for the existance of the deleted item
			if(this.IsPulled && this.IsNew)
			{
				// Used when the item has neither old nor new real columns. Unset par and price are
				// written as 0 and zero money.
				var recLine = new VendAddColumn(0, 0, _newColumns.FirstColumnID, _newPar ?? 0, _newPrice ?? Money2.Zero);
				yield return recLine;
			}
			// needs drop column rec line
			else if(_oldColumns.IsFakeColumn && !_newColumns.IsFakeColumn)
			{
				// Moving from a fake column to real ones drops the fake column, carrying the par
				// and price recorded on it (0 and zero when it is not found).
				string oldFirstColumnID = _oldColumns.FirstColumnID;	// is a fake column ID

				var oldColumn = _oldVendInventory.GetVendColumnOrNull(oldFirstColumnID);
				int oldPar = (oldColumn == null) ? (int)0 : oldColumn.Par;
				Money2 oldPrice = (oldColumn == null) ? Money2.Zero : oldColumn.VendPrice;

				VendTicketLine recLine = new VendDropColumn(0, 0, _oldColumns.FirstColumnID, oldPar, oldPrice);
				yield return recLine;
			}
			// change of par or price on a fake column
			else if (_oldColumns.IsFakeColumn && _newColumns.IsFakeColumn)
			{
				string newColumnID = _newColumns.FirstColumnID;

				var oldColumn = _oldVendInventory.GetVendColumnOrNull(newColumnID);
				int oldPar = (oldColumn == null) ? (int)0 : oldColumn.Par;
				Money2 oldPrice = (oldColumn == null) ? Money2.Zero : oldColumn.VendPrice;

				int newPar = this._newPar ?? 0;
				Money2 newPrice = this._newPrice ?? Money2.Zero;

				// Par and price lines are written only for values that actually differ; unset
				// values count as 0 and zero money.
				if (oldPar != newPar)
				{
					var recLine = new VendParChange(0, 0, newColumnID, oldPar, newPar);
					yield return recLine;
				}
				if (oldPrice != newPrice)
				{
					var recLine = new VendPriceChange(0, 0, newColumnID, oldPrice, newPrice);
					yield return recLine;
				}
			}


			Money2 oldVendPrice = OldPrice ?? Money2.Zero;
			// A count counts as dexed only with a nonzero dex quantity. Dex with no count goes on
			// the fill line instead.
			bool thisItemWasCounted = QtyCounted != null && (_qtyDexed ?? 0) != 0;
			bool thisItemWasDexedWithoutCount = QtyCounted == null && (_qtyDexed ?? 0) != 0;

			// vending
			if (QtyCounted != null) //if we have an opening count (dexed level)
			{
				VendTicketLine recLine;

				int qtySold = this.QtySold ?? 0;
				int qtyDexed = thisItemWasCounted ? (_qtyDexed ?? 0) : 0;

				var columnID = this._oldColumns.FirstColumnID;
				recLine = new VendCount(_isQtyVendedBasedOnFills, 0, 0, columnID, ItemNid, QtyCounted.Value, qtySold, qtyDexed, oldVendPrice);
				yield return recLine;
			}

			int qtyFilledAndRemoved = this.QtyFilled ?? 0;
			// A fill line is written when anything was filled, returned or entered as over/under,
			// or when dex arrived without a count, even if the fill itself is 0.
			if (qtyFilledAndRemoved != 0 || this.QtyRemoved != 0 || this.QtyOverfilled != null || thisItemWasDexedWithoutCount)
			{
				int qtyFilled = this.QtyFilled ?? 0;
				int qtyOverfilled = this.QtyOverfilled ?? 0;
				// Sales go on the fill line only when there is no opening count; otherwise they
				// are already on the count line.
				int qtyBlondie = this.QtyCounted == null ? (this.QtySold ?? 0) : 0;
				int qtyDexed = thisItemWasDexedWithoutCount ? (this._qtyDexed ?? 0) : 0;

				int? reasonNid = null;	// not used for fills
				// Positive fills go to the first new column; zero or negative quantities go to the
				// first old column.
				string columnID = qtyFilled > 0 ? this._newColumns.FirstColumnID : this._oldColumns.FirstColumnID;
				VendTicketLine recLine = new VendFill(_isQtyVendedBasedOnFills, 0, 0, columnID, ItemNid, qtyFilled, qtyOverfilled, qtyBlondie, qtyDexed, oldVendPrice, reasonNid);
				yield return recLine;
			}

			// Returns are emitted in return-reason order so the ticket does not depend on the
			// order they were entered. They are always positive, so the negated fill always lands
			// on the first old column.
			foreach(var x in _returns.OrderBy(x => x.ReturnReasonNid))
			{
				int qtyFilled = -x.QtyToReturn;
				int qtyOverfilled = 0;
				int qtyBlondie = 0;
				int qtyDexed = 0;

				// items are always removed in this manner, so we need to guarantee that they are always at the end of whatever columns remain after the delete, since
				// they carry all of the removing "fill" weight
				int? reasonNid = x.ReturnReasonNid;
				string columnID = qtyFilled > 0 ? this._newColumns.FirstColumnID : this._oldColumns.FirstColumnID;
				VendTicketLine recLine = new VendFill(_isQtyVendedBasedOnFills, 0, 0, columnID, ItemNid, qtyFilled, qtyOverfilled, qtyBlondie, qtyDexed, oldVendPrice, reasonNid);
				yield return recLine;
			}
		}

		/// <summary>
		/// The number of columns in this item's OldColumns property
		/// </summary>
		public int NumberOfOldColumns
		{
			get { return _oldColumns.NumberOfColumns; }
		}

		/// <summary>
		/// The number of columns in this item's Columns property
		/// </summary>
		public int NumberOfColumns
		{
			get { return _newColumns.NumberOfColumns; }
		}

		public string GetDescriptionOfOldColumnIDs(string whenNull)
		{
			return _oldColumns.GetDescriptionOfColumnIDs(whenNull);
		}
		public string GetDescriptionOfColumnIDs(string whenNull)
		{
			return _newColumns.GetDescriptionOfColumnIDs(whenNull);
		}
		public Key99 GetPrimaryColumnIDAsKey99()
		{
			return (Key99)_newColumns.FirstColumnID;
		}

		public bool ContainsColumn(string columnID)
		{
			return _newColumns.ContainsColumnID(columnID);
		}

		public IEnumerable<int> GetReturnReasonNidsUsed()
		{
			return _returns.Select(x => x.ReturnReasonNid);
		}

		public int? GetQtyRemoved(int returnReasonNid)
		{
			foreach (var x in _returns)
				if (x.ReturnReasonNid == returnReasonNid)
					return x.QtyToReturn;

			return null;
		}

		internal void SetQtyRemovedCore(int returnReasonNid, int? qtyRemovedForThisReturnReason)	// used only by code resurrecting the edit history from disk
		{
			// Replaces any earlier entry for this reason. Zero or null removes the reason
			// entirely, so no entry ever holds a quantity of 0 or less.
			_returns = _returns.Where(x => x.ReturnReasonNid != returnReasonNid).ToArray();
			if (qtyRemovedForThisReturnReason > 0)
				_returns = _returns.ConcatSingle(new Return(qtyRemovedForThisReturnReason.Value, returnReasonNid)).ToArray();
		}

		/// <summary>
		/// Set the number of this item that was removed for a specific reason.  If the item was pulled or the machine
		/// is closed out, the opening count is reset to the number removed.
		/// </summary>
		public void SetQtyRemovedAndRecomputeQtyCountedIfPulledOrClosedOut(int returnReasonNid, int? qtyRemovedForThisReturnReason)
		{
			// Read before the returns change.
			bool itemWasPulled = this.IsPulled;
			SetQtyRemovedCore(returnReasonNid, qtyRemovedForThisReturnReason);
			if (this.IsMachineClosedOut || itemWasPulled)
				this.SetQtyCountedCore(this.QtyRemoved);
			this.RecomputeCalculatedQtys();
		}

		/// <summary>
		/// Close out this item as if the it was removed from the machine,
		/// </summary>
		public void CloseoutItem()
		{
			// Clears returns and fill and sets the count and new level to 0. The recompute that
			// follows then derives sales from the closed-out state.
			_returns = new Return[] { };
			_qtyFilled = null;
			_qtyCounted = 0;
			_newClosing = 0;
			_qtySold = _oldClosing;
			_computedQtyOverfilled = null;
			RecomputeCalculatedQtys();
		}

		/// <summary>
		/// Set this item configuration as it was before the CloseoutItem() method was called on this item.
		/// </summary>
		public void UndoCloseoutItem(bool isUndoingMachineCloseout)
		{
			_returns = new Return[] { };
			_qtyFilled = null;
			_qtyCounted = null;
			_newClosing = _oldClosing;
			// When not undoing a machine closeout, the item is set to those of its old columns
			// that the entry controller no longer reports as non-empty. Only price is restored
			// from the old values.
			if (!isUndoingMachineCloseout)		// if you're not undoing a machine closeout, columns cannot have been modified, so don't check.
			{
				string[] removedColumnIDs = this._oldColumns.ColumnIDs.Except(this._vendEntryController.GetNonEmptyColumnIDs()).ToArray();
				this.SetColumnIDs(removedColumnIDs);
			}
			this._newPrice = this._oldPrice;
			this.RecomputeCalculatedQtys();
		}

		public int QtyRemoved
		{
			get { return _returns.Sum(x => x.QtyToReturn); }
		}

		private void RecomputeCalculatedQtys()
		{
			// Skipped between BeginLoad and EndLoad. EndLoad then runs it once, so fields set
			// during a load are only reconciled at that point.
			if (_beginLoad)
				return;

			// When the item is pulled or the machine is closed out, everything left goes out as
			// returns. The opening count becomes the total returned and the new level is 0. Any
			// errors and warnings are cleared.
			if (this.IsPulled || this.IsMachineClosedOut)
			{
				_qtyFilled = null;
				int newClosing = _returns.Sum(x => x.QtyToReturn);
				_qtyCounted = newClosing;
				_computedQtyOverfilled = null;
				_errors = new string[0];
				_warnings = new string[0];
				_newClosing = 0;
				// Count-based example: old level 15 with 4 returned gives 4 counted and 11 sold.
				// Fill-based vending books the returns as negative sales, here -4.
				_qtySold = _isQtyVendedBasedOnFills ? -newClosing : _oldClosing - _qtyCounted;
				// The lifted multiplication yields null when either sales or the old price is
				// null.
				_expectedCash = _qtySold * _oldPrice;
			}
			else
			{
				int qtyFilledAndRented = this.QtyFilled ?? 0;
				int qtyReturned = _returns.Sum(x => x.QtyToReturn);

				// this class encapsulates the following logic with strong, unit-tested semantics
				var calculatedQtys = new CalculatedQtys(_initialCount, _oldClosing, this._qtyCounted, qtyReturned, qtyFilledAndRented, _newPar, _qtyOverfilled, _isQtyVendedBasedOnFills);
				_errors = calculatedQtys.Errors.ToArray();
				_warnings = calculatedQtys.Warnings.ToArray();
				_newClosing = calculatedQtys.NewClosing;
				// _qtyCounted won't change but remains a nullable int
				_qtySold = calculatedQtys.QtySold;
				_newPar = calculatedQtys.NewPar;
				_computedQtyOverfilled = calculatedQtys.ComputedQtyOverfilled;
				_expectedCash = _qtySold * _oldPrice;
			}
			NotifyPropertyChanged("Errors");
			NotifyPropertyChanged("Warnings");
			NotifyPropertyChanged("NewClosing");
			NotifyPropertyChanged("NewPar");
			NotifyPropertyChanged("QtySold");
			NotifyPropertyChanged("ExpectedCash");
			NotifyPropertyChanged("IsPulled");
			NotifyDataChanged();
		}

		#region CalculatedQtys
		private struct CalculatedQtys
		{
			private readonly int _newClosing;
			private readonly int _qtySold;
			private readonly int? _computedQtyOverfilled;
			private readonly int? _newPar;
			private readonly string[] _errors;
			private readonly string[] _warnings;

			public int? NewPar { get { return _newPar; } }
			public int NewClosing { get { return _newClosing; } }
			/// <summary>
			/// Zero sales come out as null, so QtySold and ExpectedCash stay null when nothing was
			/// sold.
			/// </summary>
			public int? QtySold { get { return _qtySold == 0 ? (int?)null : _qtySold; } }
			public int? ComputedQtyOverfilled { get { return _computedQtyOverfilled; } }
			public IEnumerable<string> Errors { get { return _errors; } }
			public IEnumerable<string> Warnings { get { return _warnings; } }

			public CalculatedQtys(
				int? initialCount, 		// the new level of the item is which ever there is...
				int oldClosing,			// ...of these,...
				int? qtyCounted,		// ...and if qtyDexed is zero, this is null 
				int qtyPulled,			// zero if nothing pulled
				int qtyFilled,			// zero if nothing filled
				int? newPar,			// par for this item, which can be null for no par	
				int? qtyOverfilled,		// overfilled number, which can be null
				bool isQtyVendedBasedOnFills)
			{
				var errors = new List<string>();
				var warnings = new List<string>();

				// This is copied before the par checks below, so a rejected par is still handed
				// back unchanged and the stored par is not cleared by them.
				_newPar = newPar;	// keep track of whether we adjust the par - it's an output parameter

				// An initial count replaces the old closing level for every calculation below. The
				// warning is raised only when an old level was present and differs.
				if (initialCount != null)
				{
					if (oldClosing != 0 && oldClosing != initialCount)
						warnings.Add(string.Format("Initial count of {0} replaces the old closing level of {1}", initialCount, oldClosing));
					oldClosing = initialCount.Value;
				}


				// Each invalid input is recorded as an error and then treated as not entered, so
				// the later steps still produce a level and sales.
				if (newPar < 0)
				{
					errors.Add(string.Format("Par ({0}) ignored because it's negative", newPar));
					newPar = null;
				}
				if (newPar > 999)
				{
					errors.Add(string.Format("Par ({0}) ignored because it exceeds 999", newPar));
					newPar = null;
				}

				if (qtyCounted < 0)
				{
					errors.Add(string.Format("Opening count ({0}) ignored because it's negative", qtyCounted));
					qtyCounted = null;
				}
				if (qtyCounted > 999)
				{
					errors.Add(string.Format("Opening count ({0}) ignored because it exceeds 999", qtyCounted));
					qtyCounted = null;
				}
				// A count smaller than the quantity being pulled would leave negative stock, so
				// the count is dropped.
				if (qtyCounted != null && qtyPulled > qtyCounted)
				{
					errors.Add(string.Format("Opening count ({0}) ignored because {1} are being pulled", qtyCounted, qtyPulled));
					qtyCounted = null;
				}

				if (qtyOverfilled != null && newPar == null)
				{
					errors.Add(string.Format("Par Over/Under ({0}) ignored because there is no par", qtyOverfilled));
					qtyOverfilled = null;
				}
				// An opening count and a par over/under cannot both apply; the count wins.
				if (qtyOverfilled != null && qtyCounted != null)
				{
					errors.Add(string.Format("Par OverUnder ({0}) ignored because there is an opening count of {1}", qtyOverfilled, qtyCounted));
					qtyOverfilled = null;
				}


				// A negative over/under may not push the target below zero. Par 5 with -7 would
				// target -2 and is rejected.
				if (newPar != null && qtyOverfilled < 0)
				{
					int calculatedMinOverfilled = newPar.Value + qtyOverfilled.Value;
					if (calculatedMinOverfilled < 0)
					{
						errors.Add(string.Format("Par OverUnder ({0}) ignored because the par is only {1}", qtyOverfilled, newPar));
						qtyOverfilled = null;
					}
				}

				if (isQtyVendedBasedOnFills)
				{
					// Fill-based vending: each unit filled counts as one sold, returns are
					// subtracted, and no closing level is kept, so it is always 0.
					_qtySold = qtyFilled - qtyPulled;
					_newClosing = 0;
					_computedQtyOverfilled = null;
				}
				else if (qtyCounted != null)
				{
					// Example: old level 20, counted 12, pulled 2, filled 10 gives 8 sold and a
					// new level of 20.
					_qtySold = oldClosing - qtyCounted.Value;
					_newClosing = qtyCounted.Value - qtyPulled + qtyFilled;
					if (newPar != null)
						_computedQtyOverfilled = _newClosing - newPar.Value;
					else
						_computedQtyOverfilled = null;
				}
				else if (newPar != null)
				{
					int newClosing = oldClosing - qtyPulled + qtyFilled;
					int overfill = 0;

					// With a par and no opening count, anything above par (plus any entered
					// over/under) after pulls and fills is booked as sold. Example: old level 10,
					// par 12, fill 8, nothing pulled gives 18, which is 6 over, so 6 are sold and
					// the new level is 12.
					if (newClosing > newPar.Value + (qtyOverfilled ?? 0))
					{
						// When nothing was pulled, filled or entered as over/under, a machine
						// already above par reports no sales.
						if (qtyOverfilled == null && qtyPulled == 0 && qtyFilled == 0)
							overfill = 0;
						else
						{
							overfill = newClosing - (newPar.Value + (qtyOverfilled ?? 0));

							// Without an entered over/under, sales are capped at what was in the
							// machine after pulls. Example: old level 4, par 2, fill 10 gives 14,
							// which is 12 over; the cap makes it 4 sold, a new level of 10 and 8
							// over par.
							if (qtyOverfilled == null && overfill > oldClosing - qtyPulled)
								overfill = oldClosing - qtyPulled;
						}
					}


					int sold = overfill;
					newClosing -= sold;
					
					_newClosing = newClosing;
					_qtySold = sold;
					_computedQtyOverfilled = newClosing - newPar.Value;
					// Only happens when the level after pulls and fills stays at or below par plus
					// over/under, because otherwise the level is cut to exactly that target.
					// Example: par 10, over/under 3, old level 5, fill 2 gives 7, so nothing is
					// sold and the result is 3 under par.
					if (qtyOverfilled != null && _computedQtyOverfilled != qtyOverfilled)
						errors.Add(string.Format("Par OverUnder ({0}) ignored because it exceeds {1}", qtyOverfilled, _computedQtyOverfilled));
				}
				else		// the machine is not started and has no par
				{
					// No count and no par: the level just moves by pulls and fills. A shortfall
					// below zero is booked as negative sales and the level floors at 0. Example:
					// old level 3 with 5 pulled gives level 0 and sold -2.
					int newClosing = oldClosing - qtyPulled + qtyFilled;
					int sold = 0;
					if (newClosing < 0)
						sold = newClosing;
					newClosing -= sold;
					_newClosing = newClosing;
					_qtySold = sold;
					_computedQtyOverfilled = null;
				}

				// These range errors are reported only; the computed values are kept as they are.
				if (_qtySold < -999 || _qtySold > 999)
				{
					errors.Add(string.Format("Invalid sales quantity ({0}) - must be from -999 to 999", _qtySold));
				}
				if (_newClosing < 0 || _newClosing > 999)
				{
					errors.Add(string.Format("Invalid closing inventory ({0}) - must be from 0 to 999", _newClosing));
				}
				if (_computedQtyOverfilled == 0)
					_computedQtyOverfilled = null;

				_errors = errors.ToArray();
				_warnings = warnings.ToArray();
			}
		}
		#endregion

		/// <summary>
		/// Configuration was cleared out, so columns represents which columns this item was dropped from OUTSIDE of this vend (not within this vend).
		/// </summary>
		public void DropColumns(params string[] columnIDs)
		{
			if (!columnIDs.Any())
				return;

			// Only columns this item currently holds are dropped. The remaining set only shrinks,
			// or becomes a new fake ID that no other item holds, so the nested DropColumns calls
			// made on other items return early.
			string[] droppedColumnIDs = _newColumns.ColumnIDs.Where(x => columnIDs.Contains(x)).ToArray();
			if (!droppedColumnIDs.Any())
				return;

			string[] columnIDsLeft = _newColumns.ColumnIDs.Where(x => !droppedColumnIDs.Contains(x)).ToArray();
			SetColumnIDsCore(columnIDsLeft);
			RecomputeCalculatedQtys();
		}

		public bool IsFilledPastPar
		{
			get { return this.NewPar != 0 && this.NewPar != null && this.QtyFilled > this.NewPar; }
		}

		public bool IsChangedToZeroPrice
		{
			// A null new price compares as false, so clearing the price is not reported as a
			// change to zero.
			get { return this.NewPrice != this.OldPrice && (decimal?)this.NewPrice <= 0m; }
		}

		public bool IsFakeColumn()
		{
			return _newColumns.IsFakeColumn;
		}

		public string ColumnIDs
		{
			get { return _newColumns.GetDescriptionOfColumnIDs(null); }

			set
			{
				VendColumnConfig newColumns = new VendColumnConfig(value);
				SetColumnIDsCore(newColumns.ColumnIDs);
				RecomputeCalculatedQtys();
			}
		}

		public void SetColumnIDs(params string[] columnIDs)
		{
			SetColumnIDsCore(columnIDs);
			RecomputeCalculatedQtys();
		}

		/// <summary> Enumerate the actual column ids this item will occupy in the new configuration. </summary>
		public IEnumerable<string> GetColumnIDs()
		{
			return _newColumns.ColumnIDs;
		}

		private void SetColumnIDsCore(params string[] columnIDs)
		{
			// ignore fake column ids, and fall back to a new fake column when no real column is left
			columnIDs = columnIDs.Where(x => !VendColumnConfig.IsFakeColumnID(x)).ToArray();
			if (!columnIDs.Any())
				columnIDs = new string[] { _vendEntryController.AddFakeColumnID() };
			VendColumnConfig code = new VendColumnConfig(columnIDs);

			// see if we need to do anything
			if (code.Equals(this._newColumns))
				return;

			// add new columns or delete which are no longer used by other items
			string[] columnsToAdd = columnIDs.Except(this._newColumns.ColumnIDs).ToArray();
			string[] columnsToDrop = this._newColumns.ColumnIDs.Except(columnIDs).ToArray();
			if (columnsToAdd.Any())
			{
				// A column holds one item, so any column added here is taken away from every other
				// item.
				this._vendEntryController.AddColumns(columnsToAdd);

				// take the added columns away from any other item that occupies them
				foreach (var item in this._vendEntryController.ItemControllers)
					if (item.ItemNid != this.ItemNid)
						item.DropColumns(columnsToAdd);
			}

			// drop columns which are no longer used
			if (columnsToDrop.Any())
			{
				// these columns must be dropped from the vendentrycontroller first
				// so that the at the end of this method, the item will only be
				// applied to its new columns in newcolumnsconfig.column
				foreach (string columnToDrop in columnsToDrop)
				{
					// Fake columns belong to this item alone and are removed outright.
					if (VendColumnConfig.IsFakeColumnID(columnToDrop))
						_vendEntryController.DropColumn(columnToDrop);
					else
					{
						// this line wipes out the price of the column so the back end doesn't create extra levels
						// for a column that has been move to a new multi-column configuration
						_vendEntryController.SetPriceForColumns(Money2.Zero, columnToDrop);
						_vendEntryController.SetParForColumns(0, columnToDrop);
					}
				}
			}

			_newColumns = code;
			// The new columns get the item's price and par, with unset values written as zero
			// money and 0.
			this._vendEntryController.SetPriceForColumns(this._newPrice ?? Money2.Zero, _newColumns.ColumnIDs);
			this._vendEntryController.SetParForColumns(this._newPar ?? 0, _newColumns.ColumnIDs);
			NotifyPropertyChanged("ColumnIDs");
		}

		public void AddColumns(params string[] columnIDs)
		{
			if (!columnIDs.Any())
				return;

			//Find the new columnIDs that don't already exist in the config.
			string[] columnsToAdd = columnIDs.Except(_newColumns.ColumnIDs).ToArray();
			if (!columnsToAdd.Any())
				return;

			string[] columnIDsAfterAdd = _newColumns.ColumnIDs.Concat(columnsToAdd).ToArray();
			SetColumnIDsCore(columnIDsAfterAdd);
			RecomputeCalculatedQtys();
		}
		#endregion

	}
}
