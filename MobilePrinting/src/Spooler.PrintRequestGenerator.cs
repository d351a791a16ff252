/*
 * Holds a deferred PrintInfo-to-PrintRequest function together with an optional password type.
 * GetGenerator gives that function back when no password type is set, or when
 * EmployeePasswordManager reports that the employee is already authenticated for it. Otherwise it
 * returns null, which blocks the print.
 */
using System;
using MobileDatabase;
using MobileDatabase.Download;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        public class PrintRequestGenerator
        {
            private readonly int? _loggedInEmpNId;
            private readonly Func<PrintInfo, PrintRequest> _generator;

            public PrintRequestGenerator(
                Func<PrintInfo, PrintRequest> generator,
                int? loggedInEmpNId,
                ePasswordType? passwordTypeThatNeedsAuthenticationBeforePrinting)
            {
                _generator = generator;
                _loggedInEmpNId = loggedInEmpNId;
                PasswordTypeThatNeedsAuthenticationBeforePrinting = passwordTypeThatNeedsAuthenticationBeforePrinting;
            }

            /// <summary>
            /// This constructor leaves the employee and the password type null, so GetGenerator
            /// always returns the function.
            /// </summary>
            public PrintRequestGenerator(Func<PrintInfo, PrintRequest> generator)
            {
                _generator = generator;
            }

            public ePasswordType? PasswordTypeThatNeedsAuthenticationBeforePrinting { get; private set; }

            public Func<PrintInfo, PrintRequest> GetGenerator(MobileCache mobileCache)
            {
                if (PasswordTypeThatNeedsAuthenticationBeforePrinting == null)
                {
                    return _generator;
                }

                // An employee passed at construction takes priority. Without one, the shared
                // logged-in employee is checked.
                var actualLoggedInEmpNid = _loggedInEmpNId ?? SharedCache.LoggedInEmpNid;
                var isAlreadyAuthenticated = EmployeePasswordManager.IsAlreadyAuthenticated(
                    PasswordTypeThatNeedsAuthenticationBeforePrinting.Value,
                    mobileCache,
                    actualLoggedInEmpNid);

                // A null result tells the caller it may not print. The function itself is never
                // called here.
                if (isAlreadyAuthenticated)
                {
                    return _generator;
                }

                // no printing allowed
                return null;
            }
        }
    }
}
