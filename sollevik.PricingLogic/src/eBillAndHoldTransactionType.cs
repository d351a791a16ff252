namespace sollevik.PricingLogic
{
    /// <summary>
    /// The part an order plays in a bill and hold: a plain order (None), the bill that is not
    /// repriced once saved (BillOnly), or the staging and deliver orders that are linked as
    /// buddies.
    /// </summary>
    public enum eBillAndHoldTransactionType
    {
        None = 0,
        BillOnly = 1,
        BillAndHoldStage = 2,
        BillAndHoldDeliver = 3,
    }
}
