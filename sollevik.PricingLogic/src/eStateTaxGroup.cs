/*
 * Lists two state tax groups, numbered implicitly 0 and 1 by declaration order.
 */
namespace sollevik.PricingLogic
{
    public enum eStateTaxGroup
    {
        GroupB,
        GroupC
    }
}
