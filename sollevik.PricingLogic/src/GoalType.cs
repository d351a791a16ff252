/*
 * Two goal kinds; Sales is zero and therefore the default.
 */
namespace sollevik.PricingLogic
{
	public enum GoalType
	{
		Sales = 0,
		Distribution
	}
}
