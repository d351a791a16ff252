/*
 * Describes a payment term: discount days and percent, charge and EFT flags, processing mode, and
 * cash-only rule.
 */
namespace sollevik.PricingLogic
{
	public interface CachedPaymentTerm
	{
		int PaymentTermNid { get; }
		int TermDiscountDays { get; }
		decimal TermDiscountPct { get; }
		bool IsCharge { get; }
		bool IsEFT { get; }
		ePaymentProcessing PaymentProcessing { get; }
		bool CashOnlyNoChecks { get; }
	}
}
