/*
 * Remembers, for each employee id, which kinds of password have been entered while the process
 * runs, so a later check can skip the prompt. GetPasswordToMatch supplies the expected password,
 * MarkPasswordAsEntered records a success, and IsAlreadyAuthenticated reads both. A null employee
 * id means SharedCache.LoggedInEmpNid throughout. The map is static and shared, and both Clear and
 * ChangePrimaryUser empty it for every employee.
 */
using sollevik;
using MobileDatabase.Download;
using System.Collections.Generic;

namespace MobileDatabase
{
    public static class EmployeePasswordManager
    {
        /// <summary>
        /// Written only through GrantedPermissionsForUser; entries stay until one of the clearing
        /// methods runs.
        /// </summary>
        private static readonly Dictionary<int, sollevik.HashSet<ePasswordType>> EmpNidsAndAuthenticatedPasswordTypes = new Dictionary<int, sollevik.HashSet<ePasswordType>>();

        internal static void Clear()
        {
            EmpNidsAndAuthenticatedPasswordTypes.Clear();
        }

        internal static void ChangePrimaryUser(int newlyAuthenticatedEmpNid)
        {
            // Drops the entries of every employee, the same as Clear.
            EmpNidsAndAuthenticatedPasswordTypes.Clear();
        }

        private static sollevik.HashSet<ePasswordType> GrantedPermissionsForUser(int empNid)
        {
            return EmpNidsAndAuthenticatedPasswordTypes.GetOrInitialize(empNid, () => new sollevik.HashSet<ePasswordType>());
        }

        public static void MarkPasswordAsEntered(this ePasswordType passwordType, int? empNid)
        {
            // None needs no password, so it is never recorded.
            if (passwordType == ePasswordType.None)
            {
                return;
            }

            GrantedPermissionsForUser(empNid ?? SharedCache.LoggedInEmpNid).Add(passwordType);
        }

        public static string GetPasswordToMatch(MobileCache mobileCache, ePasswordType passwordType, int? empNid)
        {
            // The employee is looked up before the switch, even for the two non-returnables types,
            // which read the handheld record instead.
            var employee = mobileCache.MobileDownload.Employee(empNid ?? SharedCache.LoggedInEmpNid);

            switch (passwordType)
            {
                case ePasswordType.Access:
                    return employee.AccessPassword;
                case ePasswordType.ForcePromo:
                    return employee.ForcePromoPassword;
                case ePasswordType.OrderPrice:
                    return employee.OrderPricePassword;
                case ePasswordType.OrderDisc:
                    return employee.OrderDiscPassword;
                case ePasswordType.Deposit:
                    return employee.DepositPassword;
                case ePasswordType.BillingCodePrice:
                    return employee.BillingCodePricePassword;
                case ePasswordType.OverShort:
                    return employee.OverShortPassword;
                case ePasswordType.NonReturnablesOverride:
                    return mobileCache.MobileDownload.HandheldRecord.NonReturnablesOverridePassword;
                case ePasswordType.NonReturnablesPresellOverride:
                    return mobileCache.MobileDownload.HandheldRecord.NonReturnablesPresellOverridePassword;
                case ePasswordType.TruckAdjustments:
                    return employee.TruckAdjustPassword;
                default:
                    // None and any other unlisted type land here.
                    throw new System.ArgumentException("Invalid password type", passwordType.ToString());
            }
        }
        public static bool IsAlreadyAuthenticated(this ePasswordType passwordType, MobileCache mobileCache, int? empNid)
        {
            // A null or empty expected password counts as authenticated, so no prompt is raised
            // for a password that was never set. This lookup runs first, so an unlisted type such
            // as None throws here.
            var shouldNotPromptForMissingPassword = string.IsNullOrEmpty(GetPasswordToMatch(mobileCache, passwordType, empNid));
            if (shouldNotPromptForMissingPassword)
            {
                return true;
            }

            // Reads the map without adding an entry for an employee who has none.
            if (EmpNidsAndAuthenticatedPasswordTypes.ContainsKey(empNid ?? SharedCache.LoggedInEmpNid))
            {
                return EmpNidsAndAuthenticatedPasswordTypes[empNid ?? SharedCache.LoggedInEmpNid].Contains(passwordType);
            }
            return false;
        }

        /// <summary>
        /// An unlisted type throws ArgumentException, as in GetPasswordToMatch.
        /// </summary>
        public static string GetPasswordPromptCaption(ePasswordType passwordType)
        {
            // The cases mirror GetPasswordToMatch, so a type added there needs a caption here too,
            // or prompting for it throws.
            switch (passwordType)
            {
                case ePasswordType.Access:
                    return eoLocale.GetText("Employee access password needed");
                case ePasswordType.ForcePromo:
                    return eoLocale.GetText("Force Promo override code required");
                case ePasswordType.OrderPrice:
                    return eoLocale.GetText("Order Price password needed");
                case ePasswordType.OrderDisc:
                    return eoLocale.GetText("Order Discount password needed");
                case ePasswordType.Deposit:
                    return eoLocale.GetText("Deposit password needed");
                case ePasswordType.BillingCodePrice:
                    return eoLocale.GetText("Billing Code Price password needed");
                case ePasswordType.OverShort:
                    return eoLocale.GetText("Over Short password needed");
                case ePasswordType.NonReturnablesOverride:
                    return eoLocale.GetText("This item is non-returnable. To override, please enter a password below.");
                case ePasswordType.NonReturnablesPresellOverride:
                    return eoLocale.GetText("This item is non-returnable. To override, please enter a password below to schedule a pickup.");
                case ePasswordType.TruckAdjustments:
                    return eoLocale.GetText("Truck Adjust password needed");
                default:
                    throw new System.ArgumentException("Invalid password type", passwordType.ToString());
            }

        }
    }
}
