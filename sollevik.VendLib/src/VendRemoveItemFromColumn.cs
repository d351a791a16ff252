/*
 * Ticket line recording that an item was taken out of a column. It carries the item nid, expects
 * no cash, and describes itself by nid, column and, when a cache is given, the item's name.
 */
using System.Collections.Generic;
using System.Linq;

namespace sollevik.VendLib
{
	public class VendRemoveItemFromColumn : VendTicketLine
	{
		public int ItemNid { get; set; }

        public VendRemoveItemFromColumn(int TicketNumber, int EntrySequence, string ColumnID, int ItemNid)
            :base(TicketNumber, EntrySequence, eVendTicketLineType.RemoveItemFromColumn, ColumnID)
        {
            this.ItemNid = ItemNid;
        }
        public override Money2 CashExpected { get { return Money2.Zero; } }


        protected override IEnumerable<string> GetDescriptionLines(PricingLogic.IDatabaseCache databaseCache)
        {
            yield return string.Format("ItemNid={0}", ItemNid);
            yield return string.Format("removed from column {0}", ColumnID);
            // ToString passes a null cache, so the name lookup is skipped there.
            if (databaseCache != null)
                yield return databaseCache.GetItemRecName(ItemNid);
        }
	}
}
