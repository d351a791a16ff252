/*
 * Extends the small order line record with price, discount, deposit and order-level payment
 * details, passed in directly or read from an OrderLine and its parent.
 */
namespace sollevik.PricingLogic
{
    public class TinyOrderLineWithPricingInfo : TinyOrderLineInfo
    {
        public TinyOrderLineWithPricingInfo(int orderNumber, int itemNid, int qtyShipped, decimal orderTotalChargedOrCredited, int orderPaymentTermsNid, int qtyDiscounted, decimal unitPrice, decimal unitDisc, decimal unitDeposit, bool isDelivered)
            : base(orderNumber, itemNid, qtyShipped)
        {
            OrderTotalChargedOrCredited = orderTotalChargedOrCredited;
            OrderPaymentTermsNid = orderPaymentTermsNid;
            QtyDiscounted = qtyDiscounted;
            UnitPrice = unitPrice;
            UnitDisc = unitDisc;
            UnitDeposit = unitDeposit;
            IsDelivered = isDelivered;
        }
        /// <summary>
        /// Uses the parent's invoice total as the order total, and treats the order as delivered
        /// only when DeliveredByNid is positive and it was either not delivered by handheld or has
        /// signature vectors, so a handheld delivery without signature vectors stays undelivered.
        /// </summary>
        public TinyOrderLineWithPricingInfo(OrderLine line)
            : this(line.Parent.OrderNumber, line.ItemNid, line.QtyShipped, line.Parent.InvoiceTotal, line.Parent.PaymentTermsNid, line.QtyDiscounted, line.UnitPrice, line.UnitDisc, line.UnitDeposit, line.Parent.DeliveredByNid > 0 && (!line.Parent.DeliveredByHandheld || line.Parent.SignatureVectors != null)) { }
        public decimal OrderTotalChargedOrCredited { get; set; }
        public int OrderPaymentTermsNid { get; set; }
        /// <summary>
        /// Derived only in the OrderLine constructor; the other constructor takes it as given.
        /// </summary>
        public bool IsDelivered { get; set; }
        public int QtyDiscounted { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal UnitDisc { get; set; }
        public decimal UnitDeposit { get; set; }
    }
}
