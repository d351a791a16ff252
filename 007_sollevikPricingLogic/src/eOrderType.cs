namespace sollevik.PricingLogic
{
    public enum eOrderType
    {
        /// <summary>
        /// No explicit values, so members number from 0. Inserting or reordering shifts every later
        /// number.
        /// </summary>
        FreshPresellOrder,
        FreshOfftruckOrder,
        DeliveryOfDownloadedOrder,
        DownloadedOrderToBeDelivered,
        OrderToPick,
        OrderToPickAndDeliver,
        OrderRequest
    }
}
