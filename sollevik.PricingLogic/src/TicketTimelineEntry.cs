using System;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// One step in the life of a ticket (order or item transfer): who did it, when, and which
    /// step it was. Built from a TempTimelineEntry once the entries that are not needed are
    /// filtered out.
    /// </summary>
    public class TicketTimelineEntry
    {
        public enum eEventType
        {
            OrderedForVendor,
            OrderEntered,
            Entered,
            Authenticated,
            Waybilled,
            Verified,
            Confirmed,
            PickListed,
            Staged,
            CreatedDeliveryDocument,
            Loaded,
            Palletized,
            Dispatched,
            Delivered,
            FollowupInvoiced,
            EdiShipNotice,
            EdiPayment,
            EdiInvoice,
            OTLCommitted,
            Voided,
        }

        public int EmpNid { get; set; }
        /// <summary>
        /// DateTime.MinValue when the step has not happened yet.
        /// </summary>
        public DateTime EventTime { get; set; }
        public eEventType EventType { get; set; }

        public override string ToString()
        {
            return String.Format("{0} {1} {2}", EventType, EventTime, EmpNid);
        }
    }

    /// <summary>
    /// A timeline entry before filtering: HasInfo says whether the step happened, IsNeededEvent
    /// whether the ticket requires it. Only EmpNid, EventTime and EventType carry over to the
    /// TicketTimelineEntry.
    /// </summary>
    public class TempTimelineEntry
    {
        public int EmpNid { get; set; }
        public DateTime EventTime { get; set; }
        public TicketTimelineEntry.eEventType EventType { get; set; }
        public bool HasInfo { get; set; }
        public bool IsNeededEvent { get; set; }

        public static implicit operator TicketTimelineEntry(TempTimelineEntry entry)
        {
            if (entry == null)
                return null;
            return new TicketTimelineEntry { EmpNid = entry.EmpNid, EventTime = entry.EventTime, EventType = entry.EventType };
        }
    }
}
