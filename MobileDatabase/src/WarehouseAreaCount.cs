/*
 * A mutable data holder for one count of a warehouse area: the warehouse and area nids, when and
 * by whom it was entered, a ticket number, and its count tags.
 */
using System;
using System.Collections.Generic;
namespace MobileDatabase
{
    public class WarehouseAreaCount
    {
        private int whseNid;

        public int WhseNid
        {
            get { return whseNid; }
            set { whseNid = value; }
        }
        private int warehouseAreaNid;

        public int WarehouseAreaNid
        {
            get { return warehouseAreaNid; }
            set { warehouseAreaNid = value; }
        }
        private DateTime entryTime;

        public DateTime EntryTime
        {
            get { return entryTime; }
            set { entryTime = value; }
        }

        private int enteredByNid;

        public int EnteredByNid
        {
            get { return enteredByNid; }
            set { enteredByNid = value; }
        }
        private int ticketNumber;

        public int TicketNumber
        {
            get { return ticketNumber; }
            set { ticketNumber = value; }
        }
        /// <summary>
        /// Starts as an empty list so tags can be added right away. The setter can replace it,
        /// including with null.
        /// </summary>
        private System.Collections.Generic.List<CountTag> countTags = new System.Collections.Generic.List<CountTag>();

        public System.Collections.Generic.List<CountTag> CountTags
        {
            get { return countTags; }
            set { countTags = value; }
        }
    }
}
