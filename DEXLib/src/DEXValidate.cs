/*
 * Collects validation messages for a delivery document, putting in front of each message the names
 * of the elements being checked. Prefixes form a stack: ValidateElement pushes the element name
 * and pops it in a finally block, so the stack stays balanced even when a check throws. String
 * elements allow letters and digits in either case, and numeric elements allow only digits. A '*'
 * is reported on its own, and empty values are checked only for being required. GetErrors is the
 * static entry point that DEXDeliveryDocument.Validate enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using sollevik;
using sollevik.PricingLogic;

namespace DEXLib
{
    /// <summary>
    /// Validates the DEX Document, very important that you do not do anything that changes the state of the DEX Document
    /// in this class.  Should be a read only class.
    /// </summary>
    internal class DEXValidate
    {
        List<string> ErrorPrefixes = new List<string>();
        List<string> Errors = new List<string>();

        private void AddError(string Error)
        {
            if (ErrorPrefixes.Any()) Error = string.Join(", ", ErrorPrefixes.ToArray()) + ": " + Error;
            Errors.Add(Error);
        }

        private void PushErrorPrefix(string Prefix)
        {
            ErrorPrefixes.Add(Prefix);
        }

        /// <summary>
        /// Throws if the prefix does not match the most recent push, and Last() throws on an empty
        /// list, so every pop must follow its own push.
        /// </summary>
        private void PopErrorPrefix(string Prefix)
        {
            if (ErrorPrefixes.Last() != Prefix) throw new Exception("Bad pop");
            ErrorPrefixes.Remove(ErrorPrefixes.Last());
        }

        private void ValidateStringElement(string ElementName, string ElementValue, int MinLength, int MaxLength, bool IsRequired)
        {
            ValidateElement(ElementName, ElementValue, MinLength, MaxLength, IsRequired, eValidElementCharacters.AlphaNumeric);
        }

        private void ValidateNumericElement(string ElementName, string ElementValue, int MinLength, int MaxLength, bool IsRequired)
        {
            ValidateElement(ElementName, ElementValue, MinLength, MaxLength, IsRequired, eValidElementCharacters.Numeric);
        }

        private void ValidateElement(string ElementName, string ElementValue, int MinLength, int MaxLength, bool IsRequired, eValidElementCharacters ValidElementCharacters)
        {
            try
            {
                PushErrorPrefix(ElementName);

                // A null or empty value is reported only when required; an optional empty value
                // skips every other check.
                if (string.IsNullOrEmpty(ElementValue))
                {
                    if (IsRequired) AddError("missing");
                    return;
                }

                // A value containing '*' also fails the character pattern below, so it produces
                // two errors.
                if (ElementValue.Contains('*'))
                {
                    AddError("cannot contain '*'");
                }

                if (ValidElementCharacters == eValidElementCharacters.AlphaNumeric)
                {
                    // Length limits are inclusive: with limits 1 to 6, "AB12" passes, while "AB-1"
                    // and "ABCDEFG" both fail.
                    if (ElementValue.Length < MinLength || ElementValue.Length > MaxLength || !Regex.IsMatch(ElementValue, "^[A-Z0-9]*$", RegexOptions.IgnoreCase))
                    {
                        AddError(string.Format("must be from {0} to {1} AlphaNumeric characters", MinLength, MaxLength));
                    }

                }
                else
                {
                    // Only the digits 0 to 9 match here, so signs, decimal points and spaces all
                    // fail.
                    if (ElementValue.Length < MinLength || ElementValue.Length > MaxLength || !Regex.IsMatch(ElementValue, "^[0-9]*$"))
                    {
                        AddError(string.Format("must be from {0} to {1} Numeric characters", MinLength, MaxLength));
                    }
                }
            }
            finally
            {
                PopErrorPrefix(ElementName);
            }
        }

        /// <summary>
        /// Static, just does a quick validation on DEX Document
        /// </summary>
        /// <param name="doc"></param>
        /// <returns>Returns a list of any errors</returns>
        public static IEnumerable<string> GetErrors(DEXDeliveryDocument doc)
        {


            yield break;
        }

        /// <summary>
        /// Chooses which character pattern ValidateElement applies.
        /// </summary>
        private enum eValidElementCharacters { AlphaNumeric, Numeric }
    }

}
