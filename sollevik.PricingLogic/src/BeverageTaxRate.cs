/*
 * Tax rates held as a state part and a city part; Zero is a shared instance with both rates at
 * zero.
 */
namespace sollevik.PricingLogic
{
  public class BeverageTaxRate
  {
    public decimal StateTaxRate { get; private set; }
    public decimal CityTaxRate { get; private set; }

    public BeverageTaxRate(decimal StateTaxRate, decimal CityTaxRate)
    {
      this.StateTaxRate = StateTaxRate;
      this.CityTaxRate = CityTaxRate;
    }

    public static BeverageTaxRate Zero = new BeverageTaxRate(0, 0);
  }
}
