namespace MobileDatabase
{
    using System.Globalization;

    public static class Misc
    {
        /// <summary>
        /// Invalid input, null and empty text all return false with a value of 0. Parsing always
        /// uses the invariant culture, so the device's regional settings have no effect.
        /// </summary>
        public static bool IntTryParse(string input, out int value)
        {
            bool isValidValue = false;
            value = 0;

            if (input == "")
                return isValidValue;

            try
            {
                value = int.Parse(input, CultureInfo.InvariantCulture);
                isValidValue = true;
            }
            catch { }

            return isValidValue;
        }

        /// <summary>
        /// Uses the same rules as IntTryParse, with the invariant decimal separator '.'.
        /// </summary>
        public static bool DecimalTryParse(string input, out decimal value)
        {
            bool isValidValue = false;
            value = 0;

            if (input == "")
                return isValidValue;

            try
            {
                value = decimal.Parse(input, CultureInfo.InvariantCulture);
                isValidValue = true;
            }
            catch { }

            return isValidValue;
        }
    }

}
