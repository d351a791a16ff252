using sollevik;

namespace MobileDatabase.Download
{
    /// <summary>
    /// Explicit values keep stored password types stable, so existing numbers should not change.
    /// </summary>
    public enum ePasswordType
    {
        /// <summary>
        /// No password: nothing to enter or remember.
        /// </summary>
        None = -1,
        Access = 0,
        BillingCodePrice = 1,
        Deposit = 2,
        ForcePromo = 3,
        NonReturnablesOverride = 4,
        NonReturnablesPresellOverride = 5,
        OrderDisc = 6,
        OrderPrice = 7,
        OverShort = 8,
        TruckAdjustments = 9
    }
}
