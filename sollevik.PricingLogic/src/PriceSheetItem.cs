namespace sollevik.PricingLogic
{
    /// <summary>
    /// One item's prices on a price sheet: column 0 is the base price and columns 1 to 10 the
    /// additional levels. A null price means the column has no price for the item.
    /// </summary>
    public class PriceSheetItem
    {
        public int PriceSheetNid { get; set; }
        public int ItemNid { get; set; }
        public int?[] Prices { get; private set; }

        public PriceSheetItem()
        {
            Prices = new int?[11];
        }
    }
}
