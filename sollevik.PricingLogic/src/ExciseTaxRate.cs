/*
 * Adds an excise tax class id to the state and city rates; Zero hides the base Zero with class 0.
 */
namespace sollevik.PricingLogic
{
  public class ExciseTaxRate : BeverageTaxRate
  {
    public int XTaxClassNid { get; private set; }

    public ExciseTaxRate(int XTaxClassNid, decimal StateTaxRate, decimal CityTaxRate)
      : base(StateTaxRate, CityTaxRate)
    {
      this.XTaxClassNid = XTaxClassNid;
    }

    public static new ExciseTaxRate Zero = new ExciseTaxRate(0, 0, 0);
  }
}
