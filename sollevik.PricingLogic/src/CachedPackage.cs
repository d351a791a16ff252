/*
 * Gives a package's per-unit delivery charge and freight, and its keg-route preference.
 */
namespace sollevik.PricingLogic
{
	public interface CachedPackage
	{
		int PackageNid { get; }
		decimal UnitDeliveryCharge { get; }
		decimal UnitFreight { get; }
		bool PrefersKegDeliveryRoute { get; }
	}
}
