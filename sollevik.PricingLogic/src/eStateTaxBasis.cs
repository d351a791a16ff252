/*
 * Lists three bases a state tax may use, numbered 0 to 2 by declaration order.
 */
namespace sollevik.PricingLogic
{
    public enum eStateTaxBasis
    {
        PerGallon,
        PercentageOfRevenue,
        PercentageOfSampleCost
    }
}
