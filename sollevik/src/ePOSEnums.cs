/*
 * Converts request statuses to and from display text, and turns date-code label strings into
 * dates. ParseSellByDate calls ParseDateCode, which tries the brand's label format through
 * DateCodeLabels and falls back to DateTime.Parse. ParseDateCode records that fallback in an
 * instance flag, and ParseSellByDate reads the flag right after the call, so both must run in that
 * order on the same instance.
 */
using System;
using System.Runtime.CompilerServices;

namespace sollevik
{
    public static class ePOSRequestStatusExtensions
    {
        /// <summary>
        /// scheduledRemovalDateStr is read only for RemoveBy. A status not listed in the switch
        /// throws NotImplementedException.
        /// </summary>
        public static string GetDescriptionString(this ePOSRequestStatus statusEnum, string scheduledRemovalDateStr)
        {            
            switch (statusEnum)
            {
                case (ePOSRequestStatus.Placed):
                    return "Placed";
                case (ePOSRequestStatus.ToPlace):
                    return "To place";
                case (ePOSRequestStatus.ToPickup):
                    return "To pickup";
                case (ePOSRequestStatus.Denied):
                    return "Denied";
                case (ePOSRequestStatus.Approved):
                    return "Approved";
                case (ePOSRequestStatus.Requested):
                    return "Requested";
                case (ePOSRequestStatus.RemoveBy):
                    return "Remove by " + scheduledRemovalDateStr;                
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Text that matches none of the six fixed strings maps to RemoveBy. That covers "Remove by
        /// " with any date, but also null or misspelled text.
        /// </summary>
        public static ePOSRequestStatus FromDescriptionString(string statusString)
        {
            switch (statusString)
            {
                case ("Placed"):
                    return ePOSRequestStatus.Placed;
                case ("To place"):
                    return ePOSRequestStatus.ToPlace;
                case ("To pickup"):
                    return ePOSRequestStatus.ToPickup;
                case ("Denied"):
                    return ePOSRequestStatus.Denied;
                case ("Approved"):
                    return ePOSRequestStatus.Approved;
                case ("Requested"):
                    return ePOSRequestStatus.Requested;
                default:
                    return ePOSRequestStatus.RemoveBy;
            }            
        }
    }

    public class CodeDateParser
    {
        /// <summary>
        /// Set by ParseDateCode and FormatDateCode, and read by ParseSellByDate to tell which
        /// parser produced the date.
        /// </summary>
        private bool UsedFallbackMechanism;

        public ShortDate? ParseSellByDate(string Input, eDateCodeLabelFormat Format, bool DateCodeIsSellByDate, int? ItemShelfLifeDays)
        {
            DateTime? ParsedDateCode = ParseDateCode(Input, Format);
            if (ParsedDateCode == null || ParsedDateCode.Value == ShortDate.MinValue)
            {
                return null;
            }

            // A date from DateTime.Parse, or one already marked as a sell-by date, is returned
            // unchanged. Only a label-format date gets the shelf life added: parsed 3 March with
            // 10 days gives 13 March, and a null shelf life adds 0.
            if (UsedFallbackMechanism || DateCodeIsSellByDate) return (ShortDate?)ParsedDateCode;

            // A shifted date equal to ShortDate.MinValue is returned as null.
            return ((ShortDate?)ParsedDateCode.Value.AddDays(ItemShelfLifeDays ?? 0)) == ShortDate.MinValue ? (ShortDate?)null : (ShortDate?)ParsedDateCode.Value.AddDays(ItemShelfLifeDays ?? 0);
        }

        public DateTime? ParseDateCode(string Input, eDateCodeLabelFormat FormatForBrand)
        {
            if (Input == null || Input.Trim().Length == 0) return null;

            UsedFallbackMechanism = false;

            DateTime? ParsedDateCode;
            if (FormatForBrand != eDateCodeLabelFormat.None)
            {
                try
                {
                    ParsedDateCode = DateCodeLabels.LabelToDateTime(FormatForBrand, Input);
                    // A MinValue result or any exception from the label parser falls through to
                    // DateTime.Parse below.
                    if (ParsedDateCode != DateTime.MinValue) return ParsedDateCode;
                }
                catch { }
            }

            try
            {
                // DateTime.Parse reads the text with the current culture's date rules.
                ParsedDateCode = DateTime.Parse(Input); 
                UsedFallbackMechanism = true;
                return ParsedDateCode;
            }
            catch
            {
                return null;
            }
        }

        public string FormatDateCode(DateTime? DateCode, eDateCodeLabelFormat LabelFormat)
        {
            UsedFallbackMechanism = false;
            return DateCode == null ? null : DateCodeLabels.DateTimeToLabel(LabelFormat, DateCode.Value);
        }
    }
}
