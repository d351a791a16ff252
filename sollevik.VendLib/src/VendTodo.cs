/*
 * Holds per-item column targets for a vending machine and moves them between a string form, a
 * replenishment order's invoice note, messages and ticket edits. A target list is written as
 * "nid=columns" pairs separated by semicolons and is parsed back all-or-nothing. Each target is
 * compared with the number of columns an inventory currently holds for that item. The comparison
 * either yields add/remove instructions or drives a VendEntryController to drop and add columns on
 * a ticket. Swaps between two items adjust the stored targets in place.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using sollevik.PricingLogic;

namespace sollevik.VendLib {
    /// <summary>
    /// NeededColumns is the total number of columns the item should occupy, not a change in that
    /// count.
    /// </summary>
    public struct VendTodo {
        public int ItemNid { get; private set; }
        public int NeededColumns { get; private set; }
        public VendTodo(int itemNid, int neededColumns)
            : this() {
            this.ItemNid = itemNid;
            this.NeededColumns = neededColumns;
        }

        public static VendTodo[] GetVendTodosFromReplenishmentOrder(Order o) {
            var invoiceNote = o.InvoiceNote;
            if ((o.ToEquipNid == 0)||String.IsNullOrEmpty(invoiceNote))
                return new VendTodo[] { };

            return GetVendTodosFromString(invoiceNote);
        }

        /// <summary>
        /// Parses "12=3;40=1;" into item 12 with 3 columns and item 40 with 1, skipping empty
        /// segments such as the one after a trailing semicolon. If any segment fails the pattern,
        /// the whole result is empty rather than partial. Column counts are limited to one to three
        /// digits, so 0 to 999.
        /// </summary>
        public static VendTodo[] GetVendTodosFromString(string instructionString) {
            var instructions = instructionString.Split(';');
            var nonEmptyInstructions = instructions.Where((x) => !String.IsNullOrEmpty(x)).ToArray();
            var validInstruction = new System.Text.RegularExpressions.Regex("^[0-9]+=[0-9]{1,3}$");
            if (nonEmptyInstructions.Any(x => !validInstruction.Match(x).Success))
                return new VendTodo[] { };

            return nonEmptyInstructions.Select(x => {
                var ix_and_depth = x.Split('=');
                var nid = int.Parse(ix_and_depth[0]);
                var depth = int.Parse(ix_and_depth[1]);
                return new VendTodo(nid, depth);
            }).ToArray();
        }

        public static IEnumerable<string> GetVendTodoMessages(IDatabaseCache databaseCache, VendInventory inv, IEnumerable<VendTodo> Todos) {
            var neededPerItem = Todos.Select(todo => {
                var columnsForItem = inv.VendLevels.Where(col => { return col.ItemNid == todo.ItemNid; });
                return new { ItemNid = todo.ItemNid, diff = todo.NeededColumns - columnsForItem.Count() };
            });
            var deltasOrdered = neededPerItem.OrderBy(x => { return x.diff; });
            foreach (var delta in deltasOrdered) {
                var itemName = databaseCache.GetItemRecName(delta.ItemNid);
                if (delta.diff < 0) {
                    yield return String.Format("Remove {0} column{1} of {2}", -delta.diff, (delta.diff == -1 ? "" : "s"), itemName);
                } else if (delta.diff > 0) {
                    yield return String.Format("Add {0} column{1} of {2}", delta.diff, (delta.diff == 1 ? "" : "s"), itemName);
                }
            }
            yield break;
        }

        public static string SerializeToString(IEnumerable<VendTodo> todos) {
            return String.Join(";",todos.Select(x => { return String.Format("{0}={1}", x.ItemNid, x.NeededColumns); }).ToArray());
        }

        public static VendTicket ApplyTodosToTicket(IDatabaseCache databaseCache, VendInventory inv, VendTicket tkt, IEnumerable<VendTodo> Todos) {
            var entryController = new VendEntryController(databaseCache, inv, null, tkt);

            //In order to apply new columns correctly, we need to
            //calculate using quantities from inventory AFTER the knock-offs are calculated.
            entryController.NewVendPresellOrder = null;
            // Diffs are measured against the inventory as it would be after this ticket;
            // reassigning inv affects only this method.
            inv=VendCalculator.ApplyVendTicket(inv, entryController.GetTicket());

            var neededPerItem = Todos.Select(todo => {
                var columnsForItem = inv.VendLevels.Where(col => { return col.ItemNid == todo.ItemNid; });
                return new { ItemNid = todo.ItemNid, diff = todo.NeededColumns - columnsForItem.Count() };
            });
            //Sort by least columns to most to ensure it's as fast as possible.
            foreach (var delta in neededPerItem.OrderBy(x => { return x.diff; })) {
                // SingleOrDefault gives null when the item is not yet on the ticket and throws if
                // the item appears twice.
                var itemController = entryController.ItemControllers.SingleOrDefault(x => x.ItemNid == delta.ItemNid);

                // A negative diff needs an existing controller for the item; without one, nothing
                // is dropped.
                if (delta.diff < 0 && itemController != null) {
                    var numToDrop = -delta.diff;
                    //Reverse because it's a stack (last one is first.)
                    var colIDsToDrop = itemController.GetColumnIDs().Reverse().Take(numToDrop).ToArray();
                    itemController.DropColumns(colIDsToDrop);
                } else if (delta.diff > 0) {
                    var numToAdd = delta.diff;
                    // An item new to the ticket is added first, which counts as one column, and
                    // the rest come from empty columns; Take may return fewer IDs than requested
                    // when empty columns run out.
                    if (itemController == null) {
                        itemController = entryController.AddItemAndGrabFirstFreeColumnWhenPossible(delta.ItemNid);
                        numToAdd -= 1;
                    }
                    if (numToAdd > 0) {
                        var colIDsToAdd = entryController.GetEmptyColumnIDs().Take(numToAdd).ToArray();
                        itemController.AddColumns(colIDsToAdd);
                    }
                }
            }
            return entryController.GetTicket();
        }

        public static void UpdateVendTodoListForSwap(IDatabaseCache databaseCache, int oldItemNid, int newItemNid, int colsToSwap, VendInventory inv, IList<VendTodo> existingTodos) {
            var existingTodoDictionary = existingTodos.ToDictionary(x => x.ItemNid);
            {
                VendTodo oldItemCurrentTodo;
                if (existingTodoDictionary.TryGetValue(oldItemNid, out oldItemCurrentTodo)) {
                    // VendTodo is a struct, so the entry is removed by value, changed on a copy
                    // and added back at the end of the list.
                    existingTodos.Remove(oldItemCurrentTodo);
                    oldItemCurrentTodo.NeededColumns -= colsToSwap;
                    existingTodos.Add(oldItemCurrentTodo);
                } else {
                    var columnsForItem = inv.VendLevels.Where(x => oldItemNid == x.ItemNid).Count();
                    existingTodos.Add(new VendTodo(oldItemNid, columnsForItem - colsToSwap));
                }
            }
            {
                VendTodo newItemCurrentTodo;
                if (existingTodoDictionary.TryGetValue(newItemNid, out newItemCurrentTodo)) {
                    existingTodos.Remove(newItemCurrentTodo);
                    newItemCurrentTodo.NeededColumns += colsToSwap;
                    existingTodos.Add(newItemCurrentTodo);
                } else {
                    var columnsForItem = inv.VendLevels.Where(x => newItemNid == x.ItemNid).Count();
                    existingTodos.Add(new VendTodo(newItemNid, columnsForItem + colsToSwap));
                }
            }
        }
    }
}
