/*
 * Formats decimals with the current culture's "C" currency pattern; one overload then removes the
 * current region's currency symbol from that text.
 */
using System;

namespace sollevik
{
    public static class CurrencyExtensions
    {
        public static string ToCurrencyWithoutSymbol(this decimal amount)
        {
            string currency = System.Globalization.RegionInfo.CurrentRegion.CurrencySymbol;
            string text = amount.ToString("C").Replace(currency, "");

            return text;
        }

        public static string ToCurrency(this decimal amount)
        {
            return amount.ToString("C");
        }
    }
}
