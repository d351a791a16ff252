using sollevik.PricingLogic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.VendLib
{

public class VendPlanogram
{
    public int VendPlanogramNid { get { return VendInventory.EquipNid; } }
    public DateTime? PlanogramFromDate { get; set; }
    public DateTime? PlanogramThruDate { get; set; }
    public Money2? SingleVendPrice { get; set; }
    public bool IsVendSetupPlanogram { get; set; }

    public VendInventory VendInventory { get; set; }

    public IEnumerable<VendPlanogramColumn> GetVendPlanogramColumns()
    {
        foreach (VendColumn vc in VendInventory.VendColumns)
        {
            VendLevel vl = VendInventory.GetVendLevelOrNull(vc.ColumnID);

            // A column with no vend level gets a null ItemNid, not zero.
            int? ItemNid = (vl == null) ? (int?)null : vl.ItemNid;

            var pvc = new VendPlanogramColumn()
            {
                ColumnID = vc.ColumnID,
                ItemNid = ItemNid,
                Par = vc.Par,
                VendPrice = vc.VendPrice
            };

            yield return pvc;
        }
    }

    public static IEnumerable<string> GetChanges(IDatabaseCache databaseCache, VendInventory oldVI, VendInventory newVI, bool IncludeColumnChangeMessages)
    {
        // Both dictionaries throw on a duplicate ColumnID.
        var oldCols = oldVI.VendColumns.ToDictionary(x => x.ColumnID);
        var newCols = newVI.VendColumns.ToDictionary(x => x.ColumnID);

        if (IncludeColumnChangeMessages)
        {
            // columns in old but not in new are removed
            foreach (string colid in oldCols.Keys.Where(x => !newCols.ContainsKey(x)))
                yield return "Remove column " + colid;

            foreach (string colid in newCols.Keys.Where(x => !oldCols.ContainsKey(x)))
            {
                var msg = "";

                var x = new List<string>();

                VendColumn newCol = newVI.GetVendColumnOrNull(colid);

                // A zero price or zero par is left out of the message, and a column with none of
                // price, par or item gets the bare "Add column" text.
                if (newCol.VendPrice != 0m)
                    x.Add(string.Format("@ {0:c2}", newCol.VendPrice));

                if (newCol.Par > 0)
                    x.Add(string.Format("Par={0}", newCol.Par));

                VendLevel newVL = newVI.GetVendLevelOrNull(colid);
                if (newVL != null)
                {
                    var ItemRecName = databaseCache.GetItemRecName(newVL.ItemNid);
                    x.Add(ItemRecName);
                }

                if (x.Count == 0)
                    msg = "Add column " + colid;
                else
                    msg = string.Format("Add column {0}: {1}", colid, string.Join(", ", x.ToArray()));

                yield return msg;
            }
        }

        // columns in both old and new differ in par or price or vend level
        foreach (var colid in oldCols.Keys.Where(x => newCols.ContainsKey(x)))
        {
            VendColumn oldCol = oldCols[colid];
            VendColumn newCol = newCols[colid];

            VendLevel oldVL = oldVI.GetVendLevelOrNull(colid);
            VendLevel newVL = newVI.GetVendLevelOrNull(colid);

            // A missing vend level is read as item 0, meaning no item.
            int oldItemNid = oldVL == null ? 0 : oldVL.ItemNid;
            int newItemNid = newVL == null ? 0 : newVL.ItemNid;

            var x = new List<string>();

            // A change to a zero par, zero price or no item is not reported, matching how such
            // values are ignored when ticket lines are built outside vend setup.
            if (oldCol.Par != newCol.Par && newCol.Par != 0)
                x.Add(string.Format("change par from {0} to {1}", oldCol.Par, newCol.Par));

            if (oldCol.VendPrice != newCol.VendPrice && newCol.VendPrice != 0m)
                x.Add(string.Format("change price from {0:c2} to {1:c2}", oldCol.VendPrice, newCol.VendPrice));

            if (oldItemNid != newItemNid && newItemNid != 0)
            {
                if (oldItemNid == 0)
                    x.Add(string.Format("add {0}", databaseCache.GetItemRecName(newItemNid)));
                else
                    x.Add(string.Format("replace {0} with {1}", databaseCache.GetItemRecName(oldItemNid), databaseCache.GetItemRecName(newItemNid)));
            }


            if (x.Count <= 0)
                continue;

            yield return string.Format("Column {0}: {1}", colid, string.Join(", ", x.ToArray()));
        }

        // ideally columns should remain in the same order
        if (IncludeColumnChangeMessages)
        {
            var oldColIDs = string.Join(",", oldVI.VendColumns.Select(x => x.ColumnID).ToArray());
            var newColIDs = string.Join(",", newVI.VendColumns.Select(x => x.ColumnID).ToArray());
            // The IDs are joined in list order, so a pure reordering with the same set of columns
            // still produces this message.
            if (oldColIDs != newColIDs)
                yield return string.Format("Columns should be: {0}", newColIDs);
        }
    }

    public IEnumerable<string> GetComplianceMessages(IDatabaseCache databaseCache, VendInventory vi, bool IncludeColumnChangeMessages)
    {
        // The given machine is the old side and this planogram the new side, so each message
        // describes what would bring the machine into line with the planogram.
        return GetChanges(databaseCache, vi, this.VendInventory, IncludeColumnChangeMessages);
    }

    // return a series of vending ticket lines which would synchronize the given machine (vi) to the given Planogram (Desired)
    //  (the ticket lines are applied to a working copy of the machine, the given machine is left unchanged)
    public static IEnumerable<VendTicketLine> GetAutomaticPlanogramChanges(IDatabaseCache databaseCache, VendInventory vi, VendInventory Planogram, bool IsVendSetupPlanogram)
    {
        // The copy constructor gives a working machine that each ticket line is applied to in
        // turn, so later steps see the effect of earlier ones while the caller's machine is left
        // as passed in.
        vi = new VendInventory(vi);

        // A machine counts as single vend price when every vend level is zero; with no vend levels
        // at all, All returns true, so an empty machine is treated as single vend price.
        bool IsSingleVendPriceMachine = vi.VendLevels.All(x => x.Level == 0);

        // ToDictionary throws on a duplicate ColumnID, so both machine and planogram must have
        // unique column IDs; these snapshots are taken before any ticket line is applied.
        var oldCols = vi.VendColumns.ToDictionary(x => x.ColumnID);
        var newCols = Planogram.VendColumns.ToDictionary(x => x.ColumnID);


        { // first - prepare for the rest of the ticket lines by removing any column in the
          // current machine which is not in the Planogram, then add the Planogram's new columns

            { // columns in old but not in new are removed
                foreach (string colid in oldCols.Keys.Where(x => !newCols.ContainsKey(x)))
                {
                    var ItemNid = vi.GetItemNidInColumn(colid) ?? 0;

                    if (ItemNid != 0)
                    {
                        var vl = vi.GetVendLevelOrNull(colid);
                        int OriginalLevel = vl == null ? 0 : vl.Level;


                        // Outside a vend setup planogram, a column whose item still holds a
                        // nonzero level is skipped entirely: no item removal and no column drop is
                        // produced for it, so the column stays in the machine.
                        if (OriginalLevel != 0)
                        {
                            if (IsVendSetupPlanogram)
                            {
                                // remove this item's levels
                                var VendedQty = 0;
                                // The level is driven to zero by a change of minus the current
                                // level with nothing vended, e.g. a level of 7 gives NewLevel =
                                // -7; this must come before the item is removed from the column.
                                var NewLevel = 0 - OriginalLevel;

                                var vt = new VendLegacyQty(0, 0, colid, ItemNid, VendedQty, NewLevel, databaseCache.IsQtyVendedBasedOnFills);
                                VendCalculator.ApplyVendTicketLine(vi, vt);
                                yield return vt;
                            }
                            else
                                continue;
                        }

                        // remove this item from this column!
                        var vrc = new VendRemoveItemFromColumn(0, 0, colid, ItemNid);

                        VendCalculator.ApplyVendTicketLine(vi, vrc);
                        yield return vrc;
                    }

                    // drop this machine column
                    var vt2 = VendDropColumn.GetVendDropColumn(vi, colid);

                    VendCalculator.ApplyVendTicketLine(vi, vt2);
                    yield return vt2;
                }
            }

            // add new columns
            if (IsVendSetupPlanogram)
            {
                // add columns IN the Vend Setup Planogram
                var AddColumns = Planogram.VendColumns.Where(x => !oldCols.ContainsKey(x.ColumnID));

                foreach (VendColumn vc in AddColumns)
                {
                    var vt = VendAddColumn.GetVendAddColumn(vi, vc.ColumnID, vc.Par, vc.VendPrice);

                    VendCalculator.ApplyVendTicketLine(vi, vt);
                    yield return vt;

                    // Item and level come from the planogram, not the working machine, because the
                    // column was just created and holds nothing yet.
                    var vl = Planogram.GetVendLevelOrNull(vc.ColumnID);
                    int ItemNid = vl == null ? 0 : vl.ItemNid;
                    int Level = vl == null ? 0 : vl.Level;

                    if (ItemNid != 0)
                    {
                        // add the Planogram's item to the new column
                        var vac = new VendAddItemToColumn(0, 0, vc.ColumnID, ItemNid);

                        VendCalculator.ApplyVendTicketLine(vi, vac);
                        yield return vac;

                        if (Level != 0)
                        {
                            // set the item's level
                            var VendedQty = Level;
                            var NewLevel = Level;

                            var vlq = new VendLegacyQty(0, 0, vc.ColumnID, ItemNid, VendedQty, NewLevel, databaseCache.IsQtyVendedBasedOnFills);
                            VendCalculator.ApplyVendTicketLine(vi, vlq);
                            yield return vlq;
                        }
                    }
                }
            }
            else
            {
                // add columns which aren't already defined
                var AddColumns = Planogram.VendColumns.Where(x => !oldCols.ContainsKey(x.ColumnID));

                foreach (VendColumn vc in AddColumns)
                {
                    Money2 NewColPrice;
                    // On a machine with vend levels the new column is added at a zero price, since
                    // prices there are not set per column.
                    if (IsSingleVendPriceMachine)
                    {
                        // just use the column's price
                        NewColPrice = vc.VendPrice;
                    }
                    else
                        NewColPrice = Money2.Zero;

                    var vt = VendAddColumn.GetVendAddColumn(vi, vc.ColumnID, vc.Par, NewColPrice);

                    VendCalculator.ApplyVendTicketLine(vi, vt);
                    yield return vt;
                }
            }
        }


        // after we know which columns need to be added or removed, imposing the planogram should really
        // remove any item that was in a column but is no longer in the planogram (IF the item was in a column when
        // the item is NOT in the planogram THERE but the column IS)
        if (IsVendSetupPlanogram)
        {
            foreach (var colid in oldCols.Keys.Where(x => newCols.ContainsKey(x)))
            {
                var oldCol = oldCols[colid];
                var newCol = newCols[colid];

                // The old item and level are read from the working copy, not from oldCols, so any
                // change made by an earlier ticket line is seen.
                var oldVL = vi.GetVendLevelOrNull(colid);
                int oldItemNid = oldVL == null ? 0 : oldVL.ItemNid;
                int oldLevel = oldVL == null ? 0 : oldVL.Level;

                var newVL = Planogram.GetVendLevelOrNull(colid);
                int newItemNid = newVL == null ? 0 : newVL.ItemNid;
                int newLevel = newVL == null ? 0 : newVL.Level;


                // Any difference in item or level clears the column and rebuilds it, even when
                // only the level differs and the item stays the same.
                if (oldItemNid != newItemNid || oldLevel != newLevel)
                {
                    if (oldItemNid != 0)
                    {
                        // drop an exiting item from a column?
                        if (oldLevel != 0)
                        {
                            // remove this item's levels (replaced later)
                            var VendedQty = 0;
                            // The old level is cleared first with a negative change, e.g. 4
                            // becomes -4, so the item can then be removed from the column.
                            var NewLevel = 0 - oldLevel;

                            var vt = new VendLegacyQty(0, 0, colid, oldItemNid, VendedQty, NewLevel, databaseCache.IsQtyVendedBasedOnFills);
                            VendCalculator.ApplyVendTicketLine(vi, vt);
                            yield return vt;
                        }

                        // remove this item from this column! (replaced later)
                        var vrc = new VendRemoveItemFromColumn(0, 0, colid, oldItemNid);

                        VendCalculator.ApplyVendTicketLine(vi, vrc);
                        yield return vrc;
                    }

                    if (newItemNid != 0)
                    {
                        // add a new item to a column?
                        {
                            // add a new item in this level
                            var vac = new VendAddItemToColumn(0, 0, colid, newItemNid);

                            VendCalculator.ApplyVendTicketLine(vi, vac);
                            yield return vac;
                        }

                        if (newLevel != 0)
                        {
                            // set the new item's level
                            var VendedQty = newLevel;
                            var NewLevel = newLevel;

                            var vt = new VendLegacyQty(0, 0, colid, newItemNid, VendedQty, NewLevel, databaseCache.IsQtyVendedBasedOnFills);
                            VendCalculator.ApplyVendTicketLine(vi, vt);
                            yield return vt;
                        }
                    }
                }


                // These par and price comparisons use the column snapshots taken before any ticket
                // line was applied, so a change made earlier to the working copy does not affect
                // them.
                if (oldCol.Par != newCol.Par)
                {
                    var vpc = new VendParChange(0, 0, colid, oldCol.Par, newCol.Par);

                    VendCalculator.ApplyVendTicketLine(vi, vpc);
                    yield return vpc;
                }

                // In a vend setup planogram the planogram price is always imposed, even when it is
                // zero.
                if (oldCol.VendPrice != newCol.VendPrice)
                {
                    var vpc = new VendPriceChange(0, 0, colid, oldCol.VendPrice, newCol.VendPrice);

                    VendCalculator.ApplyVendTicketLine(vi, vpc);
                    yield return vpc;
                }
            }
        }
        else
        {
            foreach (var colid in oldCols.Keys.Where(x => newCols.ContainsKey(x)))
            {
                VendColumn oldCol = oldCols[colid];
                VendColumn newCol = newCols[colid];

                // A zero par in the planogram is taken as "not specified" and leaves the machine's
                // par unchanged.
                if (oldCol.Par != newCol.Par && newCol.Par != 0)
                {
                    // par changed and isn't being set to zero: which usually happens to mean
                    // the item was swapped and the par is 0 in the new column since no par
                    // was specified 
                    {
                        var vpc = new VendParChange(0, 0, colid, oldCol.Par, newCol.Par);

                        VendCalculator.ApplyVendTicketLine(vi, vpc);
                        yield return vpc;
                    }
                }

                // only change a machine column's price IF the planogram column has a specific
                // price AND the machine has no vend levels
                if (IsSingleVendPriceMachine && (oldCol.VendPrice != newCol.VendPrice) && (newCol.VendPrice != 0m))
                {
                    var vpc = new VendPriceChange(0, 0, colid, oldCol.VendPrice, newCol.VendPrice);

                    VendCalculator.ApplyVendTicketLine(vi, vpc);
                    yield return vpc;
                }

                var oldVL = vi.GetVendLevelOrNull(colid);
                int oldItemNid = oldVL == null ? 0 : oldVL.ItemNid;

                var newVL = Planogram.GetVendLevelOrNull(colid);
                int newItemNid = newVL == null ? 0 : newVL.ItemNid;

                // Outside vend setup, an item is only added to an empty column; an existing item
                // is never replaced or removed, and levels are never touched.
                if (oldItemNid == 0 && newItemNid != 0)
                {
                    // add a new item to a column
                    {
                        // add a new item in this level
                        var vac = new VendAddItemToColumn(0, 0, colid, newItemNid);

                        VendCalculator.ApplyVendTicketLine(vi, vac);
                        yield return vac;
                    }
                }
            }
        }
    }
}

}
