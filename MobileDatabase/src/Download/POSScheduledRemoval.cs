/*
 * Plain mutable record pairing an item number and quantity with a POS request number, a scheduled
 * removal date and a removal ID; the constructor sets all five properties in order, with no
 * checks.
 */
using System;

namespace MobileDatabase.Download
{
    public class POSScheduledRemoval
    {
        public int ItemNid { get; set; }
        public int Qty { get; set; }
        public int POSRequestNid { get; set; }
        public DateTime ScheduledRemovalDate { get; set; }
        public int ScheduledRemovalID { get; set; }

        public POSScheduledRemoval(int itemNid, int Qty, int POSRequestNid, DateTime ScheduledRemovalDate, int ScheduledRemovalID)
        {
            this.ItemNid = itemNid;
            this.Qty = Qty;
            this.POSRequestNid = POSRequestNid;
            this.ScheduledRemovalDate = ScheduledRemovalDate;
            this.ScheduledRemovalID = ScheduledRemovalID;
        }
    }
}
