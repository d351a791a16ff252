/*
 * Holds one tax result: a total plus state, county, city, local and wholesale parts. The amounts
 * can be set through properties or all at once through the eight-argument constructor. The
 * parameterless constructor leaves every amount at zero.
 */
namespace sollevik.PricingLogic
{
    public class TaxDue
    {
        public decimal TotalTax { get; set; }
        public decimal StateTax { get; set; }
        public decimal StateTaxB { get; set; }
        public decimal StateTaxC { get; set; }
        public decimal CountyTax { get; set; }
        public decimal CityTax { get; set; }
        public decimal LocalTax { get; set; }
        public decimal WholesaleTax { get; set; }

        /// <summary>
        /// Arguments map to properties in declaration order. Nothing checks that the parts add up
        /// to totalTax.
        /// </summary>
        public TaxDue(decimal totalTax, decimal stateTax, decimal stateTaxB, decimal stateTaxC, decimal countyTax, decimal cityTax, decimal localTax, decimal wholesaleTax)
        {
            this.TotalTax = totalTax;
            this.StateTax = stateTax;
            this.StateTaxB = stateTaxB;
            this.StateTaxC = stateTaxC;
            this.CountyTax = countyTax;
            this.CityTax = cityTax;
            this.LocalTax = localTax;
            this.WholesaleTax = wholesaleTax;
        }
        public TaxDue()
        {
        }
    }
}
