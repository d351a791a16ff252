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

        /// <summary>
        /// The download sends some dates as whole seconds since 1 January 1970 (UTC); 0 or less
        /// means no date and gives ShortDate.MinValue.
        /// </summary>
        public static sollevik.ShortDate ConvertDtSecsToShortDate(int dtSecs)
        {
            if (dtSecs <= 0)
                return sollevik.ShortDate.MinValue;
            return new sollevik.ShortDate(new System.DateTime(1970, 1, 1).AddSeconds(dtSecs));
        }

        /// <summary>
        /// True when cusNid stands in text as a whole number, not as part of a longer one: 12 is
        /// in "a12,b" but not in "a123".
        /// </summary>
        public static bool IsCustomerNidInString(string text, int cusNid)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            string nid = cusNid.ToString(CultureInfo.InvariantCulture);
            for (int ix = text.IndexOf(nid); ix >= 0; ix = text.IndexOf(nid, ix + 1))
            {
                bool digitBefore = ix > 0 && char.IsDigit(text[ix - 1]);
                bool digitAfter = ix + nid.Length < text.Length && char.IsDigit(text[ix + nid.Length]);
                if (!digitBefore && !digitAfter)
                    return true;
            }
            return false;
        }
    }

}
