using System;
using System.ComponentModel;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// A purchase ticket: product bought from a supplier into a warehouse, with its lines. The
    /// lines' totals follow the received quantity once ReceivedDate is set, and the ordered
    /// quantity before that. Lifecycle as for ItemTransfer: construct, set the fields, add the
    /// lines with AddLine, then call EndConstructor.
    /// </summary>
    public class Purchase
    {
        private IDatabaseCache _databaseCache;
        /// <summary>
        /// use DatabaseCache only when absolutely necessary...
        /// </summary>
        public IDatabaseCache DatabaseCache
        {
            get { return _databaseCache; }
        }

        OrderCalculatorCache orderCalculatorCache;
        public OrderCalculatorCache OrderCalculatorCache { get { return orderCalculatorCache; } }

        private bool isConstructed;

        private BindingList<PurchaseLine> lines = new BindingList<PurchaseLine>();
        /// <summary>
        /// WARNING: to add lines, use the AddLine method...
        /// </summary>
        public BindingList<PurchaseLine> Lines { get { return lines; } }

        /// <summary>
        /// New is 0, so a purchase reads New until its status is set.
        /// </summary>
        public enum eStatus
        {
            New = 0,
            Ordered = 1,
            Received = 2,
            ReceiveConfirmed = 3,
            Verified = 4,
            Invoiced = 5,
        }

        /// <summary>
        /// The handheld's own state of the ticket: OnHold keeps it from being uploaded, and
        /// EmailReceipt marks a receipt that is only e-mailed.
        /// </summary>
        public enum ePurchaseStatus { OK = 0, OnHold = 1, EmailReceipt = 2 }
        public ePurchaseStatus HandheldPurchaseStatus;

        public Purchase(OrderCalculatorCache orderCalculatorCache, int ticketNumber, bool isNewTicket)
        {
            this._databaseCache = orderCalculatorCache.DatabaseCache;
            this.orderCalculatorCache = orderCalculatorCache;
            this.TicketNumber = ticketNumber;
            this.IsNewTicket = isNewTicket;
        }

        /// <summary>
        /// Ends construction. With recompute false the lines keep the totals they were computed
        /// with when added; with true every line is computed again.
        /// </summary>
        public void EndConstructor(bool recompute)
        {
            this.isConstructed = true;
            if (recompute)
                this.Recompute();
        }

        /// <summary>
        /// Use this method instead of lines.Add... The line is attached to this purchase before
        /// its own construction ends, because its totals read the purchase's ReceivedDate.
        /// </summary>
        public PurchaseLine AddLine(PurchaseLine newLine)
        {
            newLine.Parent = this;
            this.lines.Add(newLine);
            newLine.EndConstructor();
            return newLine;
        }

        public void Recompute()
        {
            foreach (var line in this.lines)
            {
                line.Compute();
            }
        }

        public override string ToString()
        {
            return String.Format("Purchase {0}", this.TicketNumber);
        }

        public int TicketNumber { get; set; }
        public bool IsNewTicket { get; set; }
        /// <summary>
        /// The ticket this one was made from, when a downloaded purchase is edited on the handheld.
        /// </summary>
        public int? OriginalTicketNumber { get; set; }
        public eStatus Status { get; set; }

        public int FromSupNid { get; set; }
        public int? ShipperNid { get; set; }
        public int? PurchaseCategoryNid { get; set; }
        public int? PlantNid { get; set; }
        public string PONum { get; set; }
        public string PlacedWith { get; set; }
        public string Note { get; set; }
        public decimal DiscountAmt { get; set; }

        public int? ToWhseNid { get; set; }
        public string ToWhseRecKey { get { return this._databaseCache.GetWhseRecKey(this.ToWhseNid ?? 0); } }
        public int ToHostWhseNid { get { return this._databaseCache.GetHostWhseNid(this.ToWhseNid ?? 0, 0, 0); } }

        public DateTime OrderedDate { get; set; }
        public DateTime ExpectedDate { get; set; }
        public DateTime? ExpectedShipDate { get; set; }
        public DateTime? EnteredDate { get; set; }
        public int? EnteredByNid { get; set; }

        private DateTime? receivedDate;
        /// <summary>
        /// Setting or clearing it after construction recomputes the lines, since their totals
        /// switch between the ordered and the received quantity.
        /// </summary>
        public DateTime? ReceivedDate
        {
            get { return this.receivedDate; }
            set
            {
                if (value != this.receivedDate)
                {
                    this.receivedDate = value;
                    if (this.isConstructed)
                        this.Recompute();
                }
            }
        }
        public int? ReceivedByNid { get; set; }
        public DateTime? ReceiveConfirmedDate { get; set; }
        public int? ReceiveConfirmedByNid { get; set; }
        public DateTime? VerifiedDate { get; set; }
        public int? VerifiedByNid { get; set; }

        public string SupplierInvoiceNum { get; set; }
        public DateTime? SupplierBillDate { get; set; }
        public DateTime? SupplierBillDueByDate { get; set; }
        public int? SupplierBillByNid { get; set; }
        public DateTime? InvoicedDate { get; set; }
        public int? InvoicedByNid { get; set; }

        public bool IsVoided { get; set; }
        public DateTime? VoidedDate { get; set; }
        public int? VoidedByNid { get; set; }
    }
}
