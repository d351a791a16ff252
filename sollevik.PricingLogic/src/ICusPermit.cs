/*
 * Read-only customer permit record: license number, thru date, and suspended and delinquent flags.
 */
namespace sollevik.PricingLogic
{
	public interface ICusPermit
	{
		int CusNid { get; }
		int PermitNid { get; }
		string LicenseNumber { get; }
		ShortDate ThruDate { get; }
		bool IsSuspended { get; }
		bool IsDelinquent { get; }

	}

}
