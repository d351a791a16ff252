/*
 * Keeps one machine's columns (par and price), per-item stock levels tied to columns, and cash and
 * unit meters in three lists that every method reads or changes in place. A level whose ColumnID
 * is empty holds stock for an item that is in no column. Adding an item to a column, removing it,
 * or dropping a column moves stock between the item's levels and spreads it evenly. Meter readings
 * and prices are written both to this inventory and to the current ticket. The remaining methods
 * build a ticket that clears empty columns, suggest common pars and prices, and choose which
 * meters a ticket should show.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.VendLib
{
    public class VendInventory
    {
        public VendInventory()
        {
            // Every list starts empty rather than null, so the other methods can add to and search
            // them without checks; the setup-line constructor runs this first.
            VendColumns = new List<VendColumn>();
            VendLevels = new List<VendLevel>();
            Meters = new List<VendMeter>();
        }

        public VendInventory(int EquipNid, VendSetupLine[] SetupLines)
            : this()
        {
            this.EquipNid = EquipNid;

            // Every setup line gets a column, including lines that carry no item.
            foreach (VendSetupLine sl in SetupLines)
                VendColumns.Add(new VendColumn(EquipNid, sl.ColumnID, sl.Par, sl.VendPrice));

            // Only lines with a positive ItemNid get a level, so a column can exist with no level
            // at all.
            VendSetupLine[] filteredLines = SetupLines.Where(y => y.ItemNid > 0).ToArray();
            foreach (VendSetupLine sl in filteredLines)
                VendLevels.Add(new VendLevel(EquipNid, sl.ColumnID, sl.ItemNid, sl.Qty));
        }

        public VendInventory(VendInventory vi)
        {
            this.EquipNid = vi.EquipNid;
            // New column, level and meter objects are built for the copy, so editing an entry in
            // one inventory does not change the other.
            VendColumns = vi.VendColumns.Select(x => new VendColumn(x.EquipNid, x.ColumnID, x.Par, x.VendPrice)).ToList();
            VendLevels = vi.VendLevels.Select(x => new VendLevel(x.EquipNid, x.ColumnID, x.ItemNid, x.Level)).ToList();
            Meters = vi.Meters.Select(x => new VendMeter(x.EquipNid, x.MeterType, x.MeterSequence, x.MeterPrice, x.MeterReading)).ToList();
            this.NumberOfCashMeters = vi.NumberOfCashMeters;
            this.NumberOfUnitMeters = vi.NumberOfUnitMeters;
        }

        public int EquipNid { get; set; }

        public int NumberOfCashMeters { get; private set; }
        public int NumberOfUnitMeters { get; private set; }

        public List<VendColumn> VendColumns { get; set; }
        public List<VendLevel> VendLevels { get; set; }
        public List<VendMeter> Meters { get; set; }

        public VendMeter GetMeter(eVendTicketMeterType MeterType, int MeterSequence)
        {
            // Looks up the meter by both type and sequence; if none matches, it creates one with a
            // null price and reading and adds it to Meters, so this never returns null and even a
            // lookup can grow the list.
            foreach (VendMeter m in Meters)
                if (m.MeterType == MeterType && m.MeterSequence == MeterSequence)
                    return m;

            VendMeter vm = new VendMeter(this.EquipNid, MeterType, MeterSequence, null, null);
            Meters.Add(vm);
            return vm;
        }

        public void ResetNumberOfMeters(int NumberOfCashMeters, int NumberOfUnitMeters)
        {
            this.NumberOfCashMeters = NumberOfCashMeters;
            this.NumberOfUnitMeters = NumberOfUnitMeters;

            // Makes sure meters with sequences 0 to count-1 exist for each type; for example, 2
            // cash and 1 unit gives Cash 0, Cash 1 and Unit 0. Meters beyond the new counts are
            // kept, not removed.
            for (int i = 0; i < NumberOfCashMeters; i++)
                GetMeter(eVendTicketMeterType.Cash, i);

            for (int i = 0; i < NumberOfUnitMeters; i++)
                GetMeter(eVendTicketMeterType.Unit, i);
        }

        public static void RecordMeterPrice(VendInventory vi, VendTicket currentVendTicket, eVendTicketMeterType MeterType, int MeterSequence, Money2? NewPrice)
        {
            // The inventory meter is created here if it is missing, so the price is always kept on
            // the equipment as well as on the ticket.
            vi.GetMeter(MeterType, MeterSequence).MeterPrice = NewPrice;
            currentVendTicket.GetMeter(MeterType, MeterSequence).NewPrice = NewPrice;
        }

        public static void RecordMeterTestVends(VendTicket currentVendTicket, eVendTicketMeterType MeterType, int MeterSequence, int? TestVends)
        {
            // Test vends are recorded only on the ticket; the inventory's meters are left
            // unchanged.
            currentVendTicket.GetMeter(MeterType, MeterSequence).TestVends = TestVends;
        }

        public VendTicket GetVendTicketToRemoveItemsAndPricesAndPars(int equipNid, int cusNid, int empNid, DateTime timeOfService, int trkNid)
        {
            // Every line built here uses detail ref 0, and each line's index is vendLines.Count at
            // the time it is added, so the lines are numbered 0, 1, 2 in the order they are added.
            int vendTicketDetailRefInProgress = 0;
            List<VendTicketLine> vendLines = new List<VendTicketLine>();

            // Every level with zero stock becomes a remove-item line for its column.
            VendLevel[] deadColumns = VendLevels.Where(x => x.Level == 0).ToArray();
            foreach (VendLevel vl in deadColumns)
            {
                VendRemoveItemFromColumn removeEntry = new VendRemoveItemFromColumn(vendTicketDetailRefInProgress, vendLines.Count, vl.ColumnID, vl.ItemNid);
                vendLines.Add(removeEntry);
            }

            foreach (VendColumn col in VendColumns)
                if (!VendLevels.Any(x => x.Level != 0 && col.ColumnID == x.ColumnID))
                {
                    VendPriceChange removeEntry = new VendPriceChange(vendTicketDetailRefInProgress, vendLines.Count, col.ColumnID, col.VendPrice, Money2.Zero);
                    vendLines.Add(removeEntry);
                }

            foreach (VendColumn col in VendColumns)
                if (!VendLevels.Any(x => x.Level != 0 && col.ColumnID == x.ColumnID))
                {
                    VendParChange removeEntry = new VendParChange(vendTicketDetailRefInProgress, vendLines.Count, col.ColumnID, col.Par, 0);
                    vendLines.Add(removeEntry);
                }

            // The equipment id comes from the parameter, not from this.EquipNid, and empNid is
            // used both as driver and as the person who entered the ticket.
            VendTicket vt = new VendTicket()
            {
                EquipNid = equipNid,
                CusNid = cusNid,
                DriverNid = empNid,
                EnteredByEmpNid = empNid,
                TimeOfService = timeOfService,
                TrkNid = trkNid
            };
            vt.Lines.AddRange(vendLines);

            return vt;
        }

        public static void RecordMeterReading(VendInventory vi, VendTicket currentVendTicket, eVendTicketMeterType MeterType, int MeterSequence, int? NewReading)
        {
            // As with prices, the reading is stored on the inventory meter (created if missing)
            // and on the ticket meter.
            vi.GetMeter(MeterType, MeterSequence).MeterReading = NewReading;
            currentVendTicket.GetMeter(MeterType, MeterSequence).NewReading = NewReading;
        }

        public VendLevel GetVendLevelOrNull(string ColumnID)
        {
            // Returns the first level in the column; any further levels in the same column are
            // ignored.
            foreach (var s in VendLevels)
                if (s.ColumnID == ColumnID)
                    return s;

            return null;
        }

        public IEnumerable<string> AllVendColumns
        {
            get { return VendColumns.Select(x => x.ColumnID); }
        }

        public VendColumn GetVendColumnOrNull(string ColumnID)
        {
            foreach (var x in VendColumns)
                if (x.ColumnID == ColumnID)
                    return x;

            return null;
        }

        /// <summary>
        /// Returns null when the column has no level, even if the column itself exists.
        /// </summary>
        public int? GetItemNidInColumn(string ColumnID)
        {
            foreach (var x in VendLevels)
                if (x.ColumnID == ColumnID)
                    return x.ItemNid;
            return null;
        }

        public void GetOrAddVendColumn(string ColumnID, int? Par, Money2? VendPrice)
        {
            // Null arguments leave the existing values as they are; a column created here starts
            // with par 0 and a zero price.
            var col = GetOrAddVendColumn(ColumnID);

            if (Par != null)
                col.Par = Par.Value;

            if (VendPrice != null)
                col.VendPrice = VendPrice.Value;
        }

        private VendColumn GetOrAddVendColumn(string ColumnID)
        {
            // SingleOrDefault throws if two columns share this ColumnID.
            VendColumn col = VendColumns.SingleOrDefault(x => x.ColumnID == ColumnID);
            if (col == null)
            {
                col = new VendColumn(EquipNid, ColumnID, 0, Money2.Zero);
                VendColumns.Add(col);
            }
            return col;
        }

        public void DropColumn(string ColumnID)
        {
            // The item ids are copied into an array first because RemoveItemFromColumn removes
            // entries from VendLevels while this loop runs. Each item's stock moves to its other
            // columns, or to an unassigned level, before the column goes.
            int[] itemNids = VendLevels.Where(x => x.ColumnID == ColumnID).Select(x => x.ItemNid).ToArray();
            foreach (int itemNid in itemNids)
                this.RemoveItemFromColumn(ColumnID, itemNid);

            // The column list is replaced with a new list, so a reference a caller holds to the
            // old VendColumns list will still contain the column.
            VendColumns = VendColumns.Where(x => x.ColumnID != ColumnID).ToList();
        }

        public void AddToItemLevel(int itemNid, int LevelDelta)
        {
            // The delta goes onto the item's first level and is then spread over all of its
            // levels. For example, levels 4 and 2 with +3 give 7 and 2, a total of 9, which
            // becomes 5 and 4. An unknown item gets a new unassigned level holding the delta.
            VendLevel[] vendLevels = GetVendLevelsForItem(itemNid).ToArray();
            if (vendLevels.Any())
            {
                vendLevels[0].Level += LevelDelta;
                ProrateLevelsOverColumns(vendLevels);
                return;
            }

            VendLevels.Add(new VendLevel(EquipNid, "", itemNid, LevelDelta));
        }

        public void AddItemToColumn(string ColumnID, int itemNid)
        {
            VendLevel[] myExistingVendLevelsForItem = GetVendLevelsForItem(itemNid).ToArray();
            if (myExistingVendLevelsForItem.Any(x => x.ColumnID == ColumnID))
                return;     // If we already have an inventory level for this item in this column, we are done

            // An unassigned level for the item is reused by giving it this column, so its stock is
            // kept; otherwise a new level starting at 0 is added.
            VendLevel existingVendLevel = myExistingVendLevelsForItem.FirstOrDefault(x => string.IsNullOrEmpty(x.ColumnID));
            if (existingVendLevel == null)
            {
                VendLevels.Add(new VendLevel(EquipNid, ColumnID, itemNid, 0));
                // The array is read again so that it includes the new level; in the other branch
                // the existing object is changed in place and is already in the array.
                myExistingVendLevelsForItem = GetVendLevelsForItem(itemNid).ToArray();
            }
            else
                existingVendLevel.ColumnID = ColumnID;

            // For example, an item with 6 in column A that is added to column B gives A:6 and B:0,
            // which are spread to 3 and 3.
            if (myExistingVendLevelsForItem.Length > 1)
                ProrateLevelsOverColumns(myExistingVendLevelsForItem);
        }

        public void RemoveItemFromColumn(string ColumnID, int itemNid)
        {
            VendLevel[] myVendLevelsForItem = GetVendLevelsForItem(itemNid).ToArray();

            VendLevel[] VendLevelsInColumn = myVendLevelsForItem.Where(x => x.ColumnID == ColumnID).ToArray();
            // The other levels can include an unassigned level with an empty ColumnID.
            VendLevel[] VendLevelsNotInColumn = myVendLevelsForItem.Where(x => x.ColumnID != ColumnID).ToArray();

            if (VendLevelsInColumn.Length == 0)
                return;  // This item not in the column, we are done

            foreach (VendLevel vl in VendLevelsInColumn)
                VendLevels.Remove(vl);

            // The removed stock is summed before it is moved; when it is zero, nothing else is
            // changed.
            int amountRemoved = VendLevelsInColumn.Sum(x => x.Level);

            if (amountRemoved == 0)
                return;

            if (VendLevelsNotInColumn.Length == 0)
            {
                // If the item is not in any other columns, we create a new level
                VendLevels.Add(new VendLevel(EquipNid, "", itemNid, amountRemoved));
                return;
            }

            // If it is in another column, put it there
            VendLevelsNotInColumn[0].Level += amountRemoved;
            ProrateLevelsOverColumns(VendLevelsNotInColumn);
        }

        private static void ProrateLevelsOverColumns(VendLevel[] VendLevels)
        {
            if (VendLevels.Length <= 1)
                return;

            int TotalLevel = VendLevels.Sum(x => x.Level);

            // Integer division truncates, and the remainder goes to the first level: a total of 10
            // over 3 levels gives 4, 3, 3. C# truncates toward zero, so a total of -7 over 2
            // levels gives -4 and -3.
            int AveragePerColumn = TotalLevel / VendLevels.Length;
            int remainder = TotalLevel - AveragePerColumn * VendLevels.Length;

            for (int x = 0; x < (VendLevels.Length); x++)
            {
                if (x == 0)
                    VendLevels[x].Level = AveragePerColumn + remainder;
                else
                    VendLevels[x].Level = AveragePerColumn;
            }
        }

        public IEnumerable<VendLevel> GetVendLevelsForItem(int itemNid)
        {
            // The query runs each time it is enumerated; callers that change VendLevels call
            // ToArray on it first.
            return VendLevels.Where(x => x.ItemNid == itemNid);
        }

        public VendColumn GetVendColumn(string columnID)
        {
            // Throws InvalidOperationException when no column matches, unlike GetVendColumnOrNull.
            return VendColumns.First(x => x.ColumnID == columnID);
        }

        public IEnumerable<VendColumn> GetVendColumnsForItem(int itemNid)
        {
            // Levels whose ColumnID matches no column, such as unassigned levels, are left out.
            return GetVendLevelsForItem(itemNid).Select(x => GetVendColumnOrNull(x.ColumnID)).Where(x => x != null);
        }

        public int GetPar(int itemNid)
        {
            // Sums the pars of all columns that hold the item; the result is 0 when it is in no
            // column.
            int par = GetVendColumnsForItem(itemNid).Sum(x => x.Par);
            return par;
        }

        public int GetLevel(int itemNid)
        {
            return GetVendLevelsForItem(itemNid).Sum(x => x.Level);
        }

        public Money2? GetPrice(int itemNid)
        {
            // Only the first column in level order sets the price, even if the item's other
            // columns have different prices.
            VendColumn col = GetVendColumnsForItem(itemNid).FirstOrDefault();
            if (col != null)
                return col.VendPrice;

            return null;
        }

        public IEnumerable<int> GetAllItemNids()
        {
            // Includes items that only have an unassigned level.
            return VendLevels.Select(x => x.ItemNid).Distinct();
        }

        public bool ContainsItem(int itemNid)
        {
            return VendLevels.Any(x => x.ItemNid == itemNid);
        }

        public bool HasNonZeroInventoryLevel()
        {
            return VendLevels.Any(x => x.Level != 0);
        }

        #region Top 7 en masse

        public int[] GetTop7Par(int? itemNidToIgnore, IEnumerable<int> currentPars)
        {
            // Despite the variable's name, this holds the pars of every item except the ignored
            // one; a null itemNidToIgnore ignores nothing. Append adds currentPars to these
            // values.
            IEnumerable<int> suggestedPrices = GetAllItemNids().Where(x => x != itemNidToIgnore).Select(x => GetPar(x));
            if (currentPars != null)
                suggestedPrices = suggestedPrices.Append(currentPars);

            suggestedPrices = suggestedPrices
                .GroupBy(x => x)    // For every distinct item
                .OrderByDescending(x => x.Count())  // Order by the count of those items
                .Take(7)    // Take the first 7
                .Select(x => x.Key)    // Pluck the distinct value of the distinct item, e.g. the item that was in the list 7 times, and its value is 12
                .OrderByDescending(x => x);  // Order by the distinct value
            // Zeros are removed after the top 7 are taken, so the result can be shorter than 7.
            // For example, pars 10,10,10,8,8,0 give 10, 8 and 0; dropping 0 leaves [10, 8].
            return suggestedPrices.Where(x => x != 0).ToArray();
        }

        public Money2[] GetTop7Price(int? itemNidToIgnore, IEnumerable<Money2> currentPrices)
        {
            // Items with no price, meaning items in no column, are skipped.
            IEnumerable<Money2> suggestedPrices = GetAllItemNids()
                .Where(x => x != itemNidToIgnore)
                .Select(x => GetPrice(x))
                .Where(x => x != null)
                .Select(x => x.Value);
            if (currentPrices != null)
                suggestedPrices = suggestedPrices.Append(currentPrices);

            suggestedPrices = suggestedPrices
                .GroupBy(x => x)    // For every distinct item
                .OrderByDescending(x => x.Count())  // Order by the count of those items
                .Take(7)    // Take the first 7
                .Select(x => x.Key)    // Pluck the distinct value of the distinct item, e.g. the item that was in the list 7 times, and its value is 12
                .OrderByDescending(x => x);  // Order by the distinct value

            // These fallback prices are used only when there are no values at all; if every value
            // found is zero, the result is an empty array.
            if (!suggestedPrices.Any())
                return new Money2[]
                {
                    (Money2)1.75m,
                    (Money2)1.50m,
                    (Money2)1.25m,
                    (Money2)1.00m,
                    (Money2)0.75m,
                    (Money2)0.60m,
                    (Money2)0.50m
                };

            return suggestedPrices.Where(x => x != Money2.Zero).ToArray();
        }
        #endregion

        public IEnumerable<VendTicketMeter> GetRelevantVendTicketMeters(VendTicket vendTicket)
        {
            // Equipment meters that are not already on the ticket are turned into new ticket
            // meters, with the old reading and price taken from the inventory. These objects are
            // not added to the ticket.
            VendTicketMeter[] vendEquipmentMeters = Meters
                .Where(m => !vendTicket.Meters.Any(vtm => vtm.MeterSequence == m.MeterSequence && vtm.MeterType == m.MeterType))
                .Select(m => new VendTicketMeter()
                {
                    MeterSequence = m.MeterSequence,
                    MeterType = m.MeterType,
                    OldReading = m.MeterReading,
                    OldPrice = m.MeterPrice
                })
                .ToArray();

            IEnumerable<VendTicketMeter> allRelevantUnitAndPriceMeters = vendEquipmentMeters.Where(x => x.MeterType == eVendTicketMeterType.Unit);
            IEnumerable<VendTicketMeter> allRelevantCashAndPriceMeters = vendEquipmentMeters.Where(x => x.MeterType == eVendTicketMeterType.Cash);

            IEnumerable<VendTicketMeter> allUnitMeters = vendTicket.Meters
                .Where(x => x.MeterType == eVendTicketMeterType.Unit)
                .Append(allRelevantUnitAndPriceMeters);

            IEnumerable<VendTicketMeter> allCashMeters = vendTicket.Meters
                .Where(x => x.MeterType == eVendTicketMeterType.Cash)
                .Append(allRelevantCashAndPriceMeters);

            // For each type, the ticket's own meters come first and equipment meters fill the
            // remaining places, up to the configured counts. The result lists cash meters first,
            // then unit meters. For example, with 2 cash meters, a ticket holding Cash 1 and
            // equipment holding Cash 0 and Cash 1 gives the ticket's Cash 1 followed by a new Cash
            // 0.
            IEnumerable<VendTicketMeter> allRelevantMeters = allCashMeters.Take(NumberOfCashMeters)
                .Append(allUnitMeters.Take(NumberOfUnitMeters));

            return allRelevantMeters;
        }
    }
}
