/*
 * Plain holder that pairs an item id with a quantity needed.
 */
namespace sollevik.PricingLogic
{
    internal class DunnageKegOrEmptyNeedingNewOrderLine
    {
        public int ItemNid { get; set; }
        public int QtyNeeded { get; set; }
    }
}
