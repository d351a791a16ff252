/*
 * Pairs an order line with display text for its par. The static update keeps these pairs and the
 * order in step after a vend ticket changes which items sit in which columns, working on the
 * inventory as the ticket leaves it.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;

namespace sollevik.VendLib
{
    public class VendingParAndOrderLine
    {
        /// <summary>
        /// Must be set before any passthrough member is used, since each one reads or writes it.
        /// </summary>
        public OrderLine Line { get; set; }
        /// <summary>
        /// Display text such as "18 units", not a number.
        /// </summary>
        public string Par { get; set; }

        #region passthrough
        public int QtyOrderedAndShipped
        {
            get { return Line.QtyOrderedAndShipped; }
            set { Line.QtyOrderedAndShipped = value; }
        }

        public string ItemPackName { get { return Line.ItemPackName; } }
        
        public string ItemRecKey { get { return Line.ItemRecKey; } }

        public string ItemRecName { get { return Line.ItemRecName; } }
        #endregion

        
        public static void UpdateParAndOrderLines(IDatabaseCache databaseCache, VendInventory inv, VendTicket tkt, IList<VendingParAndOrderLine> parsAndOrderLines, VendingParAndOrderLine selectedLine, Order mobileOrder, int newItemNid, int fillItemNid)
        {
            var newInv = VendCalculator.ApplyVendTicket(inv, tkt);
            // Old-item columns match by alt-pack family, so any pack of that family counts, while
            // new-item columns match the exact item nid. Both queries are lazy and run again on
            // each use.
            var colsOfOldItem = newInv.VendLevels.Where(x =>databaseCache.GetAltPackFamilyNid(x.ItemNid) == selectedLine.Line.AltPackFamilyNid).Select(x => x.ColumnID);
            var colsOfNewItem = newInv.VendLevels.Where(x => x.ItemNid == newItemNid).Select(x => x.ColumnID);

            // Looked up before any removal; SingleOrDefault throws if two lines share the family.
            var newItemOrderLine = parsAndOrderLines.SingleOrDefault(x => x.Line.AltPackFamilyNid == databaseCache.GetAltPackFamilyNid(newItemNid));

            //if we no longer have any of the old item active in the machine after the transaction, remove the order line
            if (!colsOfOldItem.Any())
            {
                mobileOrder.RemoveOrderLine(selectedLine.Line);
                parsAndOrderLines.Remove(selectedLine);
            }
            else //otherwise update the quantities (only par has changed)
            {
                var parOldItem = newInv.VendColumns.Where(x => colsOfOldItem.Contains(x.ColumnID)).Sum(x => x.Par);
                selectedLine.Par = parOldItem + " units";
                // Example: old-item columns with pars 10 and 8 give "18 units", and an ordered
                // quantity of 25 is cut to 18.
                selectedLine.Line.QtyOrderedAndShipped = System.Math.Min(selectedLine.Line.QtyOrderedAndShipped, parOldItem);
            }

            //create the order line for the new item if it isn't there yet
            if (newItemOrderLine == null)
            {
                // The new line is created with fillItemNid, which may be a family nid rather than
                // newItemNid.
                var orderLine = mobileOrder.AddOrderLine(fillItemNid, 0, 0);
                newItemOrderLine = new VendingParAndOrderLine { Line = orderLine };
                parsAndOrderLines.Add(newItemOrderLine);
            }

            newItemOrderLine.Par = newInv.VendColumns.Where(x => colsOfNewItem.Contains(x.ColumnID)).Sum(x => x.Par) + " units";
        }
    }
}
