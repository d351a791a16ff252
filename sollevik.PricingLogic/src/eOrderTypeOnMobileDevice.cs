namespace sollevik.PricingLogic
{
    public enum eOrderTypeOnMobileDevice
    {
        /// <summary>
        /// Numbered implicitly from 0. Add new members at the end to keep existing numbers.
        /// </summary>
        Presale,
        Offtruck,
        HotShotOrderRequest,
        InMarket,
        DirectSwap,
        OrderRequest,
        Delivery,
        /// <summary>
        /// Any order, as the retailer-list checks ask for it.
        /// </summary>
        Order
    }
}
