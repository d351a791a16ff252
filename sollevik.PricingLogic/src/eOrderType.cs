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
        OrderRequest,
        // The order types below are the ones the handheld's files test for by these names
        // (returns, credits, voided and pushed-off orders, invoice kinds); appended so the numbers
        // above keep their values.
        Return,
        ReturnByTrucker,
        Stop,
        VoidOrder,
        NotDelivery,
        PickUp,
        ConsignedRead,
        Standard,
        OutOfStock_OrderShorted,
        OutOfStock_OrderVoided,
        Credit,
        Invoice,
        QRO,
        CreditMemo,
        CustomerCredit,
        VendorCredit,
        Returned,
        MISC_RETURN,
        NonSales,
        DeliveryCredit,
        OrderReturn,
        StampedOrderReturn,
        Adjustment,
        PendingInstall,
        DeliveryMakeShort,
        HandheldReview,
        Holding,
        CashVan,
        SWAP,
        ApToDeliver,
        ToDeliverAndDeduct
    }
}
