/*
 * A mutable record of a promo section's discount and rebate on an order line, with its quantity.
 */
namespace sollevik.PricingLogic
{
  public class FreebieNeedingNewOrderLine
  {
    public int        PromoSectionNid { get; set; }
    public OrderLine  OrderLine       { get; set; }
    public int        QtyDiscounted   { get; set; }
    public decimal    UnitDisc        { get; set; }
    public decimal    RebateAmount    { get; set; }
  }
}
