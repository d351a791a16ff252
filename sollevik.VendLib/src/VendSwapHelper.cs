/*
 * Records item swaps in a vending machine and keeps a ticket, a to-do list, an order and its par
 * lines in step with them. The helper holds shared references to the inventory, ticket and order
 * and to the swap, to-do and line lists, and changes those lists in place. A new swap that starts
 * from an item an earlier swap put in is merged with that earlier swap, so each stored swap runs
 * from the item it replaced. Every applied swap goes through DoSwap, which rewrites the order's
 * notes with the serialized to-dos and swaps in the format that VendSwap provides.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using sollevik.PricingLogic;

namespace sollevik.VendLib
{
    public class VendSwapHelper
    {
        private IDatabaseCache _databaseCache { get; set; }
        private VendInventory _inv;
        private VendTicket _tkt;
        private Order _order;
        private IList<VendSwap> _swaps;
        private IList<VendTodo> _todos;
        private IList<VendingParAndOrderLine> _lines;

        public VendSwapHelper(IDatabaseCache databaseCache, VendInventory inv, VendTicket tkt, Order order, IList<VendSwap> swaps, IList<VendTodo> todos, IList<VendingParAndOrderLine> lines)
        {
            _databaseCache = databaseCache;
            _inv = inv;
            _tkt = tkt;
            _swaps = swaps;
            _todos = todos;
            _lines = lines;
            _order = order;
        }

        /// <summary>
        /// Example: a prior swap of A to B over 3 cols and a new swap of B to C over 2 cols give a
        /// compatible count of 2. A to B is undone, A to B is re-added for 1 col, and A to C is
        /// added for 2 cols. The new swap, now at 0 cols, is not stored.
        /// </summary>
        public void UpdateSwapsTodosAndPresellTicket(VendingParAndOrderLine currentLine, int oldItemNid, int newItemNid, int numberOfColsToSwap, bool fillInCases)
        {
            VendSwap newSwap = new VendSwap { OldItemNid = oldItemNid, NewItemNid = newItemNid, ColsToSwap = numberOfColsToSwap, SwapDescription = GetSwapDescription(numberOfColsToSwap, oldItemNid, newItemNid) };

            VendSwap[] priorSwapsWhereNewItemNidIsTheOldItemNidOfNewSwap =
                _swaps.Where(x => x.NewItemNid == newSwap.OldItemNid).ToArray();

            foreach (VendSwap swap in priorSwapsWhereNewItemNidIsTheOldItemNidOfNewSwap)
            {
                // Once earlier swaps have absorbed all of the new swap's columns, nothing remains
                // to add.
                if (newSwap.ColsToSwap == 0)
                    return;

                int numberOfColsToSwapThatAreCompatible = Math.Min(swap.ColsToSwap, newSwap.ColsToSwap);

                // Undoing first returns all of the earlier swap's columns to its original item
                // before they are split.
                UndoSwap(swap, fillInCases);

                // Looked up after the undo, which may add or remove par lines; First throws if no
                // line has the original item's family.
                var orderedItemsLine = _lines.First(x => x.Line.AltPackFamilyNid == _databaseCache.GetAltPackFamilyNid(swap.OldItemNid));

                // Columns of the earlier swap beyond the compatible count stay swapped to its new
                // item.
                if (swap.ColsToSwap > numberOfColsToSwapThatAreCompatible)
                {
                    var swapBack = new VendSwap {OldItemNid = swap.OldItemNid, NewItemNid = swap.NewItemNid, ColsToSwap = swap.ColsToSwap - numberOfColsToSwapThatAreCompatible, SwapDescription = GetSwapDescription(swap.ColsToSwap - numberOfColsToSwapThatAreCompatible, swap.OldItemNid, swap.NewItemNid) };
                    // Each swap is added to the list before DoSwap so that the rewritten swap note
                    // includes it.
                    _swaps.Add(swapBack);
                    DoSwap(swapBack, _inv, orderedItemsLine, fillInCases);
                }

                var swap2 = new VendSwap {OldItemNid = swap.OldItemNid, NewItemNid = newSwap.NewItemNid, ColsToSwap = numberOfColsToSwapThatAreCompatible, SwapDescription = GetSwapDescription(numberOfColsToSwapThatAreCompatible, swap.OldItemNid, newSwap.NewItemNid)};
                _swaps.Add(swap2);
                DoSwap(swap2, _inv, orderedItemsLine, fillInCases);

                newSwap.ColsToSwap -= numberOfColsToSwapThatAreCompatible;
            }

            if (newSwap.ColsToSwap != 0)
            {
                _swaps.Add(newSwap);
                DoSwap(newSwap, _inv, currentLine, fillInCases);
            }
        }

        /// <summary>
        /// Applies one swap. To-dos are updated against the inventory as the current ticket leaves
        /// it and written back into the ticket, and only then are par lines recomputed, since that
        /// step re-applies the ticket. row is the par line of the item being swapped out.
        /// </summary>
        private void DoSwap(VendSwap Swap, VendInventory inv, VendingParAndOrderLine row, bool fillInCases)
        {
            var newInv = VendCalculator.ApplyVendTicket(inv, _tkt);
            VendTodo.UpdateVendTodoListForSwap(_databaseCache, Swap.OldItemNid, Swap.NewItemNid, Swap.ColsToSwap, newInv, _todos);
            VendTodo.ApplyTodosToTicket(this._databaseCache, inv, _tkt, _todos);

            // With fillInCases, a new order line is added under the new item's alt-pack family nid
            // instead of the item nid.
            var itemNidToFill = fillInCases ? _databaseCache.GetAltPackFamilyNid(Swap.NewItemNid) : Swap.NewItemNid;
            VendingParAndOrderLine.UpdateParAndOrderLines(_databaseCache, inv, _tkt, _lines, row, _order, Swap.NewItemNid, itemNidToFill);

            // Both notes are rewritten whole after every swap: the to-dos go to InvoiceNote and
            // the swaps to ReceivablesNote.
            _order.InvoiceNote = VendTodo.SerializeToString(_todos);
            _order.ReceivablesNote = VendSwap.Serialize(_swaps);
        }

        public void UndoSwap(VendSwap SwapToUndo, bool fillInCases)
        {
            // Removed before DoSwap, so the rewritten swap note no longer lists it.
            _swaps.Remove(SwapToUndo);
            
            var orderedItemsLine = _lines.First(x => x.Line.AltPackFamilyNid == _databaseCache.GetAltPackFamilyNid(SwapToUndo.NewItemNid));
            // The reverse swap is applied but never stored, so it carries no description.
            var undoSwap = new VendSwap {OldItemNid = SwapToUndo.NewItemNid, NewItemNid = SwapToUndo.OldItemNid, ColsToSwap = SwapToUndo.ColsToSwap};
            DoSwap(undoSwap, _inv, orderedItemsLine, fillInCases);
        }

        private string GetSwapDescription(int colsToSwap, int oldItemNid, int newItemNid)
        {
            return string.Format("Swap {0} cols of {1} for {2}", colsToSwap, _databaseCache.GetItemRecName(oldItemNid), _databaseCache.GetItemRecName(newItemNid));
        }
    }

    public class VendSwap
    {
        public int OldItemNid { get; set; }
        public int NewItemNid { get; set; }
        public int ColsToSwap { get; set; }
        public string SwapDescription { get; set; }
        /// <summary>
        /// Writes each swap as cols,old,new and joins the swaps with semicolons; the description is
        /// not kept. Example: 2 cols of item 5 for item 9 becomes 2,5,9.
        /// </summary>
        public static string Serialize(IEnumerable<VendSwap> swaps)
        {
            return string.Join(";", (from s in swaps
                                     select string.Format("{0},{1},{2}",
                                                          s.ColsToSwap, s.OldItemNid, s.NewItemNid)).ToArray());
        }
        
        /// <summary>
        /// Lazily reads the Serialize format back. Null or empty input gives no swaps, and a
        /// malformed entry throws from int.Parse when it is enumerated; SwapDescription stays
        /// unset.
        /// </summary>
        public static IEnumerable<VendSwap> Deserialize(string swapString)
        {
            if (string.IsNullOrEmpty(swapString))
                yield break;

            string[] swaps = swapString.Split(';');
            foreach (string singleSwap in swaps)
            {
                string[] values = singleSwap.Split(',');
                yield return new VendSwap
                {
                    ColsToSwap = int.Parse(values[0]),
                    OldItemNid = int.Parse(values[1]),
                    NewItemNid = int.Parse(values[2]),
                };
            }
        }
    }
}
