namespace sollevik.enums
{
    /// <summary>
    /// Describes the available prorate options
    /// </summary>
    public enum eCostComponentProrateOption
    {
        /// <summary>
        /// Price = 0 is the default, and later options count up from it by position.
        /// </summary>
        Price = 0,
        Weight,
        LastReceipt,
        NoProrating,
        NbrPrimaryPacks,
        Gallons
    }
}
