namespace sollevik.PricingLogic
{
    /// <summary>
    /// The parts of a purchase line's unit cost that a supplier or freight bill can charge
    /// (PurchaseLine.GetBillCostComponent/SetBillCostComponent). Drmemo is the discount, which
    /// counts against the bill.
    /// </summary>
    public enum eBillCostComponent
    {
        NetCost,
        Drmemo,
        Deposit,
        Freight,
        ExciseTax,
        Cost1,
        Cost2,
        Cost3,
        Cost4,
        Cost5,
        Cost6,
        Cost7,
        Cost8,
        Cost9,
        Cost10,
    }
}
