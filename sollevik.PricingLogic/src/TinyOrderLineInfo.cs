/*
 * Carries an order number, item and shipped quantity, set directly or copied from an OrderLine and
 * its parent order.
 */
namespace sollevik.PricingLogic
{
    public class TinyOrderLineInfo
    {
        public TinyOrderLineInfo(int orderNumber, int itemNid, int qtyShipped)
        {
            OrderNumber = orderNumber;
            ItemNid = itemNid;
            QtyShipped = qtyShipped;
        }
        /// <summary>
        /// Needs both line and line.Parent to be non-null.
        /// </summary>
        public TinyOrderLineInfo(OrderLine line) : this(line.Parent.OrderNumber, line.ItemNid, line.QtyShipped) { }

        public int OrderNumber { get; set; }

        public int ItemNid { get; set; }

        public int QtyShipped { get; set; }
    }
}
