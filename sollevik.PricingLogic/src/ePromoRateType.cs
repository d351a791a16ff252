/*
 * Lists the ways a promotion rate is stated, numbered implicitly 0 through 2.
 */
namespace sollevik.PricingLogic
{
    public enum ePromoRateType
    {
        CentsOff,
        PercentOff,
        ActualPrice
    }
}
