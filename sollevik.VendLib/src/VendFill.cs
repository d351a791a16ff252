using System.Collections.Generic;
using sollevik.PricingLogic;

namespace sollevik.VendLib
{
    /// <summary>
    /// This class records when a column was filled with a specific item. It may record as well the amount of items sold (vended) during the time period that the column was filled with this item
    /// as well as the number of items overflowing.
    /// There are T_TicketEntryType.Restock entries as well, which record how many items were filled after the column was filled with this amount of items once. To gather all fill and filldex events of a column, you need to
    /// look at both. The first fill and filldex will the the old fill and filldex, so you need to look at both.
    /// </summary>
    public class VendFill : VendTicketLine
    {
        public int ItemNid { get; set; }

        public bool IsQtyVendedBasedOnFills { get; private set; }

        /// <summary>
        /// QtyVended is only an alias of QtySold, so it carries the same doubt about sequence noted
        /// on QtySold.
        /// </summary>
        public int QtyVended { get { return this.QtySold; } }

        public int QtyFilled { get; private set; }
        public int QtyOverfilled { get; private set; }

        /// <summary>
        /// This is the quantity vended as recorded by.... Note: It has been found via experimentation that we can't trust this value because we cannot assume it is recorded by in sequence with the corresponding fill or filldex
        /// operation.
        /// </summary>
        public int QtySold { get; private set; }

        public int QtyDexed { get; private set; }
        public Money2 OldVendPrice { get; private set; }
        public int? ItemWriteoffNid { get; private set; }



        public int Dr_Cost { get; set; }
        public int Cr_Cost { get; set; }
        public int Dr_Revenue { get; set; }
        public int Cr_Revenue { get; set; }
        public decimal UnitCost { get; set; }

        public VendFill(bool IsQtyVendedBasedOnFills, int TicketNumber, int EntrySequence, string ColumnID, int ItemNid, int QtyFilled, int QtyOverfilled, int QtySold, int QtyDexed,
            Money2 OldVendPrice, int? ItemWriteoffNid)
            : base(TicketNumber, EntrySequence, eVendTicketLineType.Fill, ColumnID)
        {
            this.ItemNid = ItemNid;
            this.QtyFilled = QtyFilled;
            this.QtyOverfilled = QtyOverfilled;
            this.QtySold = QtySold;
            this.QtyDexed = QtyDexed;
            this.OldVendPrice = OldVendPrice;

            this.IsQtyVendedBasedOnFills = IsQtyVendedBasedOnFills;
            this.ItemWriteoffNid = ItemWriteoffNid;
        }

        /// <summary>
        /// Builds a sale-adjustment line: nothing is filled or overfilled, only QtySold is carried,
        /// and QtyDexed and ItemWriteoffNid stay at their defaults of 0 and null.
        /// </summary>
        protected VendFill(int TicketNumber, int EntrySequence, string ColumnID, int ItemNid, int QtySold, Money2 OldVendPrice)
            : base(TicketNumber, EntrySequence, eVendTicketLineType.SaleAdjustment, ColumnID)
        {
            this.ItemNid = ItemNid;
            this.QtyFilled = 0;
            this.QtyOverfilled = 0;
            this.QtySold = QtySold;
            this.OldVendPrice = OldVendPrice;
            this.IsQtyVendedBasedOnFills = false;
        }


        #region VendTicketLine Members

        public override Money2 CashExpected
        {
            // Cash is priced at the old vend price, not a new one, so 5 sold at 1.25 expect 6.25;
            // a negative QtySold gives negative cash.
            get { return this.QtySold * this.OldVendPrice; }
        }

        protected override IEnumerable<string> GetDescriptionLines(IDatabaseCache databaseCache)
        {
            yield return string.Format("ItemNid={0}", this.ItemNid);

            yield return string.Format("QtyFilled={0}", this.QtyFilled);

            // Zero sold or overfilled quantities are left out of the description, while ItemNid
            // and QtyFilled are always listed.
            if (this.QtySold != 0)
                yield return string.Format("QtySold={0} @ {1:c2} = {2:c2}", QtySold, OldVendPrice, CashExpected);

            if (this.QtyOverfilled != 0)
                yield return string.Format("QtyOverfilled={0}", this.QtyOverfilled);

            // A write-off reason takes precedence; "Return for restock" is shown only for a
            // negative fill that has no write-off.
            if (this.ItemWriteoffNid != null)
            {
                // Without a cache only the raw id can be shown; with one, the record name is shown
                // instead.
                if (databaseCache == null)
                    yield return string.Format("ItemWriteoffNid={0}", this.ItemWriteoffNid.Value);
                else
                    yield return databaseCache.GetItemWriteoffRecName(this.ItemWriteoffNid.Value);
            }
            else if (this.QtyFilled < 0)
                yield return "Return for restock";

            // The item name is appended last and only when a cache is available.
            if (databaseCache != null)
                yield return databaseCache.GetItemRecName(this.ItemNid);
        }

        #endregion
    }
}
