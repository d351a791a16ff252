/*
 * Holds the result that comes back for a sent invoice: optional totals, order numbers, and changes
 * at line level and invoice level. Nullable values tell apart "not reported" and zero. The
 * constructor defaults IsAcknowledgement to true and starts with an empty change list, and each
 * DEXChange likewise starts with an empty AdjustmentChanges list, so callers can add items without
 * null checks.
 */
using System.Collections.Generic;

namespace DEXLib
{
    public class DEXResponse
    {
        public int? TotalQty { get; set; }
        public decimal? TotalDollars { get; set; }
        public decimal? TotalDeposit { get; set; }
        public string OrderNumber { get; set; }

        /// <summary>
        /// Not yet used, for edi... Retailer will sometimes send back a retailer number in the ack, overriding
        /// DSD and OSI or vice-versa
        /// </summary>
        public string RetailerOrderNumber { get; set; }

        /// <summary>
        /// Starts empty rather than null, because the constructor creates it.
        /// </summary>
        public List<DEXChange> LineLevelChanges { get; set; }
        public DEXChange InvoiceLevelChange { get; set; }
        public bool IsAcknowledgement { get; set; }
        public string IntegrityCheckValue { get; set; }
        public int AdjustmentNumber { get; set; }
        public bool IsReturnInvoice { get; set; }
        public bool IsFromRetailer { get; set; }

        public DEXResponse()
        {
            IsAcknowledgement = true;
            LineLevelChanges = new List<DEXChange>();
        }

        /// <summary>
        /// Identifies the changed line by SequenceNumber together with its UPCs and pack name. A
        /// null ChangeQtyTo or ChangePriceTo means that value is not changed.
        /// </summary>
        public class DEXChange
        {
            public int SequenceNumber { get; set; }
            public int? ChangeQtyTo { get; set; }
            public decimal? ChangePriceTo { get; set; }
            public string RetailUPC { get; set; }
            public string CaseUPC { get; set; }
            public string DEXPackName { get; set; }

            public DEXChange()
            {
                AdjustmentChanges = new List<DEXAdjustmentChange>();
            }

            public List<DEXAdjustmentChange> AdjustmentChanges { get; set; }
            /// <summary>
            /// This is a struct, so an item read from AdjustmentChanges is a copy; to edit an
            /// entry, read it, change it, and store it back at its index.
            /// </summary>
            public struct DEXAdjustmentChange
            {
                public string AdjustmentType { get; set; }
                public decimal? ChangeAdjustmentTo { get; set; }
                public int? ChangeQtyTo { get; set; }
                public bool IsDiscount { get; set; }
            }
        }
    }
}
