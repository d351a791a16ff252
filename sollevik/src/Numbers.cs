/*
 * Rounds decimal and double values half away from zero, finds a decimal's ceiling and its count of
 * fractional digits, and parses, formats and edits numbers written with a trailing ¼, ½ or ¾
 * glyph. For 0 to 4 places the Round and RoundN methods strip the sign, floor the scaled value
 * plus 0.5, then restore the sign. HalvesAndQuarters.Parse is the parser that the part getters and
 * AppendCharToFormattedText build on, and GetFormattedNumber turns a decimal back into glyph text.
 */
using System;
using System.Globalization;
using System.Security.Policy;

namespace sollevik
{
    public static class Numbers
    {
        /// <summary>
        /// Works on the absolute value so that Math.Floor(x + 0.5) rounds midpoints away from zero
        /// for both signs; for example 2.345 with 2 decimals gives floor(234.5 + 0.5) / 100 = 2.35,
        /// and -2.345 gives -2.35.
        /// </summary>
        public static decimal Round(decimal value, int nDecimals)
        {
            decimal result;
            bool isNegative = false;

            if (value < 0)
            {
                isNegative = true;
                value = -value;
            }

            switch(nDecimals)
            {
                case 0:
                    result = Math.Floor(value + 0.5m);
                    break;
                case 1:
                    result = Math.Floor(value * 10 + 0.5m) / 10;
                    break;
                case 2:
                    result = Math.Floor(value * 100 + 0.5m) / 100;
                    break;
                case 3:
                    result = Math.Floor(value * 1000 + 0.5m) / 1000;
                    break;
                case 4:
                    result = Math.Floor(value * 10000 + 0.5m) / 10000;
                    break;
                // Other counts go to Math.Round, which rounds midpoints to even, so 0.000025 at 5
                // places gives 0.00002; a negative count makes it throw
                // ArgumentOutOfRangeException.
                default:
                    result = Math.Round(value, nDecimals);
                    break;
            }

            return isNegative ? -result : result;
        }

        /// <summary>
        /// Double counterpart using the same scheme; its Math.Round fallback rounds midpoints to
        /// even and accepts only 0 to 15 digits.
        /// </summary>
        public static double Round(double value, int nDecimals)
        {
            double result;
            bool isNegative = false;

            if (value < 0)
            {
                isNegative = true;
                value = -value;
            }

            switch (nDecimals)
            {
                case 0:
                    result = Math.Floor(value + 0.5);
                    break;
                case 1:
                    result = Math.Floor(value * 10 + 0.5) / 10;
                    break;
                case 2:
                    result = Math.Floor(value * 100 + 0.5) / 100;
                    break;
                case 3:
                    result = Math.Floor(value * 1000 + 0.5) / 1000;
                    break;
                case 4:
                    result = Math.Floor(value * 10000 + 0.5) / 10000;
                    break;
                default:
                    result = Math.Round(value, nDecimals);
                    break;
            }

            return isNegative ? -result : result;
        }

        public static decimal Round(decimal value)
        {
            return Round(value, 0);
        }

        public static double Round(double value)
        {
            return Round(value, 0);
        }

        public static decimal Round0(decimal value)
        {
            if (value < 0)
                return -Math.Floor(-value + 0.5m);
            else
                return Math.Floor(value + 0.5m);
        }
        

        /// <summary>
        /// The double RoundN helpers delegate to Round(value, N), while the decimal ones repeat its
        /// arithmetic inline.
        /// </summary>
        public static double Round1(double value)
        {
            return Round(value, 1);
        }

        /// <summary>
        /// For -1.25 the negative branch computes -floor(12.5 + 0.5) / 10 = -1.3, matching
        /// Round(-1.25m, 1).
        /// </summary>
        public static decimal Round1(decimal value)
        {
            if (value < 0)
                return -Math.Floor(-value * 10 + 0.5m) / 10;
            else
                return Math.Floor(value * 10 + 0.5m) / 10;
        }


        public static double Round2(double value)
        {
            return Round(value, 2);
        }

        public static decimal Round2(decimal value)
        {
            if (value < 0)
                return -Math.Floor(-value * 100 + 0.5m) / 100;
            else
                return Math.Floor(value * 100 + 0.5m) / 100;
        }


        public static double Round3(double value)
        {
            return Round(value, 3);
        }

        public static decimal Round3(decimal value)
        {
            if (value < 0)
                return -Math.Floor(-value * 1000 + 0.5m) / 1000;
            else
                return Math.Floor(value * 1000 + 0.5m) / 1000;
        }
        

        public static double Round4(double value)
        {
            return Round(value, 4);
        }

        public static decimal Round4(decimal value)
        {
            if (value < 0)
                return -Math.Floor(-value * 10000 + 0.5m) / 10000;
            else
                return Math.Floor(value * 10000 + 0.5m) / 10000;
        }

        /// <summary>
        /// Relies on the int cast truncating toward zero: 2.1 gives 2 and then 3, while -2.7
        /// truncates to -2, already its ceiling; whole values come back unchanged. Values outside
        /// the int range make the cast throw OverflowException.
        /// </summary>
        public static decimal Ceiling(decimal value)
        {
            var integral = (int)value;
            if ((decimal)integral == value)
                return value;

            return value > 0 ? integral + 1 : integral;
        }

        /// <summary>
        /// Counts fractional digits by shifting the fraction one place left and dropping the whole
        /// part until nothing remains: 2.125 leaves 0.125, then 0.25, 0.5 and 0, giving 3. Trailing
        /// zeros do not count, so 1.50 gives 1.
        /// </summary>
        public static int GetDecimalPlaces(decimal decimalValue)
        {
            decimalValue = Math.Abs(decimalValue);
            decimalValue = decimalValue - (int)decimalValue;

            var decimalPlaces = 0;
            while (decimalValue > 0)
            {
                decimalPlaces++;
                decimalValue = decimalValue * 10;
                decimalValue = decimalValue - (int)decimalValue;
            }

            return decimalPlaces;
        }

        /// <summary>
        /// Handles numbers whose fraction is written as one trailing ¼, ½ or ¾ glyph, alongside
        /// plain decimals that use '.'.
        /// </summary>
        public static class HalvesAndQuarters
        {
            public const string Quarter = "¼";
            public const string Half = "½";
            public const string ThreeQuarters = "¾";
            public static decimal? Parse(string sValue)
            {
                int integralPortion;
                decimal fractionPortion;
                return Parse(sValue, out integralPortion, out fractionPortion);
            }

            /// <summary>
            /// Returns the parsed value, or null for blank or unparseable text, with both out parts
            /// zero on null; the two parts always share the value's sign, so "-2.75" splits into -2
            /// and -0.75.
            /// </summary>
            public static decimal? Parse(string sValue, out int integralPortion, out decimal fractionPortion)
            {
                sValue = sValue.Trim();

                if (String.IsNullOrEmpty(sValue))
                {
                    integralPortion = 0;
                    fractionPortion = 0.00m;
                    return null;
                }

                // Text containing '.' is parsed as a plain decimal, so a glyph combined with a
                // decimal point fails to parse and yields null.
                if (sValue.Contains(DecimalPoint.ToString()))
                {
                    try
                    {
                        // Parsed with the invariant culture, matching DecimalPoint, which is
                        // always '.'.
                        var dValue = decimal.Parse(sValue, CultureInfo.InvariantCulture);
                        integralPortion = (int)dValue;
                        fractionPortion = dValue - integralPortion;
                        return dValue;
                    }
                    catch
                    {
                        integralPortion = 0;
                        fractionPortion = 0;
                        return null;
                    }
                }

                // Only the last character is checked for a glyph; any other last character leaves
                // the fraction at zero, and the whole text must then parse as an integer.
                switch (sValue[sValue.Length - 1].ToString())
                {
                    case Quarter:
                        fractionPortion = 0.25m;
                        break;
                    case Half:
                        fractionPortion = 0.50m;
                        break;
                    case ThreeQuarters:
                        fractionPortion = 0.75m;
                        break;
                    default:
                        fractionPortion = 0.00m;
                        break;
                }

                var isNegative = sValue.StartsWith("-");
                var start = isNegative ? 1 : 0;
                // end counts the characters to drop, the leading '-' and the glyph: for "-3½"
                // start is 1 and end is 2, so Substring(1, 1) yields "3", while "½" alone leaves
                // an empty string and an integral part of 0.
                var end = start + (fractionPortion == 0.00m ? 0 : 1);

                sValue = sValue.Substring(start, sValue.Length - end).Trim();

                try
                {
                    integralPortion = String.IsNullOrEmpty(sValue) ? 0 : int.Parse(sValue);
                }
                catch
                {
                    integralPortion = 0;
                    fractionPortion = 0;
                    return null;
                }

                // The sign was stripped before int.Parse, so it is applied here to both parts:
                // "-3½" becomes -3 and -0.5, returning -3.5.
                if (isNegative)
                {
                    integralPortion = -integralPortion;
                    fractionPortion = -fractionPortion;
                }

                return integralPortion + fractionPortion;
            }

            /// <summary>
            /// Both part getters return 0 for text that does not parse, because Parse zeroes its
            /// out values in that case.
            /// </summary>
            public static decimal GetIntegralPart(string sValue)
            {
                int integralPortion;
                decimal fractionPortion;
                Parse(sValue, out integralPortion, out fractionPortion);
                return integralPortion;
            }

            public static decimal GetFractionalPart(string sValue)
            {
                int integralPortion;
                decimal fractionPortion;
                Parse(sValue, out integralPortion, out fractionPortion);
                return fractionPortion;
            }

            public static char DecimalPoint
            {
                get { return '.'; }
            }
            public static string GetFormattedNumber(bool HalvesAndQuarters, int MaximumDecimalPlaces, decimal value)
            {
                if (!HalvesAndQuarters)
                {
                    // Builds a custom format of '.' followed by MaximumDecimalPlaces zeros, e.g.
                    // ".00" for 2, so 3.5 prints as "3.50"; a count of 0 or less uses "0" and
                    // prints a whole number. In a custom format '.' is shown as the current
                    // culture's decimal separator.
                    string afterDecimal = (MaximumDecimalPlaces > 0) ? $"{DecimalPoint}{"".PadLeft(MaximumDecimalPlaces, '0')}" : "0";
                    return value.ToString(afterDecimal);
                }

                var isNegative = value < 0;
                value = Math.Abs(value);
                // Works on the absolute value and truncates through the long cast, so the fraction
                // lies in [0, 1) and the sign is prefixed separately.
                var fractionalPart = value - (long)value;
                var integralPart = Convert.ToString((long)value);
                var sign = isNegative ? $"-" : $"";

                if (fractionalPart == 0)
                    return sign + integralPart;

                // A zero integral part is dropped so that 0.5 prints as "½" and -0.5 as "-½".
                if (integralPart == "0")
                    integralPart = "";

                // Fractions are bucketed, never carried into the whole number: up to 0.25 prints
                // ¼, up to 0.5 prints ½, anything above prints ¾, so 2.1 gives "2¼" and 2.9 gives
                // "2¾".
                if (fractionalPart <= 0.25m)
                    return sign + integralPart + Quarter;

                if (fractionalPart <= 0.50m)
                    return sign + integralPart + Half;

                return sign + integralPart + ThreeQuarters;
            }
            /// <summary>
            /// Returns the text after typing additionalText onto originalText: empty text takes the
            /// character as is, while unparseable text, or a character that is neither '.', a glyph
            /// nor a digit, leaves originalText unchanged.
            /// </summary>
            public static string AppendCharToFormattedText(char additionalText, string originalText)
            {
                if (String.IsNullOrEmpty(originalText))
                {
                    return additionalText.ToString();
                }

                int integralPortion;
                decimal fractionPortion;

                var value = Parse(originalText, out integralPortion, out fractionPortion);

                if (!value.HasValue)
                {
                    return originalText;
                }

                var additionalNonNumericChar = additionalText == DecimalPoint;

                if (additionalNonNumericChar)
                {
                    // A decimal point restarts the fraction: the text is rebuilt from the integral
                    // part alone, so "3½" and "3.25" both become "3.".
                    return $"{integralPortion.ToString()}{DecimalPoint}";
                }

                var isNegative = value < 0;
                var additionalHalvesAndQuartersChar = additionalText.ToString().Equals(Quarter) || additionalText.ToString().Equals(ThreeQuarters) || additionalText.ToString().Equals(Half);
                // A glyph replaces any existing fraction: "3½" with ¼ gives "3¼", and a zero
                // integral part keeps only its sign, so "-½" with ¾ gives "-¾".
                if (additionalHalvesAndQuartersChar)
                {
                    string originalTextToAdd;
                    if (integralPortion != 0)
                    {
                        originalTextToAdd = $"{integralPortion.ToString()}";
                    }
                    else if (isNegative) { originalTextToAdd = $"-"; }
                    else { originalTextToAdd = String.Empty; }

                    return $"{originalTextToAdd}{additionalText}";
                }

                bool isDigit = char.IsDigit(additionalText);
                if (isDigit)
                {
                    bool containsHalvesAndQuartersChar = originalText.Contains(Quarter) || originalText.Contains(ThreeQuarters) || originalText.Contains(Half);

                    if (containsHalvesAndQuartersChar)
                    {
                        // With a glyph present the digit goes before it: "3½" with 4 gives "34½",
                        // the glyph being rebuilt by GetFormattedNumber from the absolute
                        // fraction; without one the digit is simply appended, so "3.2" with 5
                        // gives "3.25".
                        var appended = $"{integralPortion.ToString()}{additionalText}";

                        if (fractionPortion != 0)
                        {
                            appended += GetFormattedNumber(true, 0, Math.Abs(fractionPortion));
                        }

                        return appended;
                    }
                    else
                    {
                        return $"{originalText}{additionalText}";
                    }
                }

                return originalText;
            }
        }
    }
}
