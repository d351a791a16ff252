namespace sollevik
{
    /// <summary>
    /// The kind of beverage a brand makes, downloaded as an int with the brand. Ohio's minimum
    /// retail price (RetailPriceHelper) has a tax rate per kind; Liquor marks items that print
    /// with the wine and spirits notices.
    /// </summary>
    public enum eBrandBeverageType
    {
        Other = 0,
        Beer = 1,
        CiderPerry = 2,
        WineUpTo16Percent = 3,
        WineOver16Percent = 4,
        Liquor = 5,
    }
}
