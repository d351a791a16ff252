/*
 * Decides which payment kinds are allowed for a set of payment terms.
 */
using sollevik.PricingLogic;

namespace MobileDatabase
{
    public static class ReceivablesHelper
    {
        public static bool CanDoNonCashPayment( MobileDownload mobileDownload, Download.Employee employee, params CachedPaymentTerm[] terms )
        {
            // Under the IsCalroZo flag, or when the employee may not change payment terms, every
            // term must be a charge term; with no terms the answer is true.
            if( mobileDownload.IsCalroZo || false == employee.MayChangePaymentTermsOnOrders )
                foreach( var pt in terms )
                    if( false == pt.IsCharge )
                        return false;

            return true;
        }

        public static bool CanDoCheckPayment( params CachedPaymentTerm[] terms )
        {
            // Any cash-only-no-checks term rules out checks; with no terms, checks are allowed.
            foreach( var pt in terms )
                if( pt.CashOnlyNoChecks )
                    return false;

            return true;
        }
    }
}
