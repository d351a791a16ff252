/*
 * Maps a quantity of one item onto another item through a multiplier.
 */
namespace sollevik.PricingLogic
{
	public class KegConversion
	{
		public int ToItemNid { get; set; }
		public int FromItemNid { get; set; }
		public double Multiplier { get; set; }
	}

}
