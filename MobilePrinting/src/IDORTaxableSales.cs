/*
 * Plain holder of three settable decimal amounts for separate periods.
 */
namespace MobilePrinting
{
	public class IDORTaxableSales
	{
		public decimal ThisMonth;
		public decimal PriorMonth;
		public decimal ThisOrder;
	}
}
