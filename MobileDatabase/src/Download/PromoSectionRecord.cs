/*
 * Holds one downloaded promotion section: a fixed run of scalar settings read from a FieldScanner,
 * plus a compact text blob. The blob expands into the section's PromoItem array and its note. The
 * constructor reads every field in stream order and then enumerates GetPromoItems, and that
 * enumeration is what assigns the note. GetPromoItems keeps running values that each item token
 * captures, so the values set once apply to every item listed after them. The other members are
 * read-only accessors, a trigger-group lookup and a display string for the date range.
 */
using System;
using sollevik;
using System.Linq;
using System.Text;
using sollevik.PricingLogic;
using System.Collections.Generic;

namespace MobileDatabase.Download
{
    public class PromoSectionRecord : PlusOptionRecord
    {
        public PromoSectionRecord() { }
        /// <summary>
        /// Returns a fresh placeholder on each call, named "[Not downloaded]". It is built by the
        /// parameterless constructor, so PromoItems stays null and every other field keeps its
        /// default value.
        /// </summary>
        public static PromoSectionRecord UnknownPromoSection
        {
            get { return new PromoSectionRecord() { RecName = "[Not downloaded]" }; }
        }

        #region Private and Public Fields
        bool isMixAndMatch;        public bool IsMixAndMatch { get { return isMixAndMatch; } }
        int caseMinimum;           public int CaseMinimum { get { return caseMinimum; } }
        int promoCodeNid;          public int PromoCodeNid { get { return promoCodeNid; } }
        ShortDate startDate;       public ShortDate StartDate { get { return startDate; } }
        ShortDate? endDate;        public ShortDate? EndDate { get { return endDate; } }
        bool isBuyXGetY;           public bool IsBuyXGetY { get { return isBuyXGetY; } }
        int qtyX;                  public int QtyX { get { return qtyX; } }
        int qtyY;                  public int QtyY { get { return qtyY; } }
        bool isActualPrice;        public bool IsActualPrice { get { return isActualPrice; } }
        bool isPercentOff;         public bool IsPercentOff { get { return isPercentOff; } }
        string note;               public string Note { get { return note; } }
        public bool IsQualifiedPromo { get; private set; }
        public bool IsContractPromo { get; private set; }
        public bool IsCaseRollupPromo { get; private set; }
        public bool IsFullPriceTriggers { get; private set; }
        public int TriggerGroup1Minimum { get; private set; }
        public int TriggerGroup2Minimum { get; private set; }
        public int TriggerGroup3Minimum { get; private set; }
        public int TriggerGroup4Minimum { get; private set; }
        public int TriggerGroup5Minimum { get; private set; }
        public ePromoPlan PromoPlan { get; private set; }
        public bool IsDayOfWeekPromo { get; private set; }
        public bool SundayPromo    { get; private set; }
        public bool MondayPromo    { get; private set; }
        public bool TuesdayPromo   { get; private set; }
        public bool WednesdayPromo { get; private set; }
        public bool ThursdayPromo  { get; private set; }
        public bool FridayPromo    { get; private set; }
        public bool SaturdayPromo  { get; private set; }

        public bool IsProratedAmount { get; private set; }
        public bool AdditionalFeePromo_IsTax { get; private set; }
        public readonly PromoItem[] PromoItems;
        #endregion Private and Public Fields

        /// <summary>
        /// Maps a group number from 1 to 5 onto the matching TriggerGroupNMinimum property. Any
        /// other number throws ArgumentOutOfRangeException, so callers must stay within that range.
        /// </summary>
        public int GetTriggerGroupMinimum(int TriggerGroup)
        {
            switch (TriggerGroup)
            {
                case 1: return TriggerGroup1Minimum;
                case 2: return TriggerGroup2Minimum;
                case 3: return TriggerGroup3Minimum;
                case 4: return TriggerGroup4Minimum;
                case 5: return TriggerGroup5Minimum;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Builds a short label from the start date in "MM/dd" form. It then appends " - " and the
        /// end date, or " ... " when EndDate is null to show the section has no end.
        /// </summary>
        public string SectionDateRange
        {
            get
            {
                var rangeText = StartDate.ToString("MM/dd");
                if (EndDate != null) rangeText += " - " + EndDate.Value.ToString("MM/dd");
                else rangeText += " ... ";
                return rangeText;
            }
        }

        #region Construction
        /// <summary>
        /// Reads fields strictly in stream order after the base record's fields. Each Fetch call
        /// consumes the next field, so inserting, removing or reordering a line here shifts every
        /// later value.
        /// </summary>
        internal PromoSectionRecord(FieldScanner rr) : base(rr)
        {
            // The first field is the item blob. It is kept aside and expanded only at the end,
            // after all scalar fields are read.
            string blob = rr.FetchField(new StringBuilder());
            // The second field is read and discarded so the fields after it stay aligned.
            rr.FetchField(new StringBuilder());
            isMixAndMatch = rr.FetchBool();
            caseMinimum   = rr.FetchInt();
            promoCodeNid  = rr.FetchInt();
            startDate     = rr.FetchShortDate();
            endDate       = rr.FetchNullableShortDate();
            isBuyXGetY    = rr.FetchBool();
            qtyX          = rr.FetchInt();
            qtyY          = rr.FetchInt();
            isActualPrice = rr.FetchBool();
            isPercentOff  = rr.FetchBool();
            IsQualifiedPromo = rr.FetchBool();
            TriggerGroup1Minimum = rr.FetchInt();
            TriggerGroup2Minimum = rr.FetchInt();
            TriggerGroup3Minimum = rr.FetchInt();
            TriggerGroup4Minimum = rr.FetchInt();
            TriggerGroup5Minimum = rr.FetchInt();
            IsContractPromo = rr.FetchBool();
            PromoPlan = (ePromoPlan)rr.FetchInt();
            IsCaseRollupPromo = rr.FetchBool();
            IsFullPriceTriggers = rr.FetchBool();
            IsDayOfWeekPromo = rr.FetchBool();
            SundayPromo    = rr.FetchBool();
            MondayPromo    = rr.FetchBool();
            TuesdayPromo   = rr.FetchBool();
            WednesdayPromo = rr.FetchBool();
            ThursdayPromo  = rr.FetchBool();
            FridayPromo    = rr.FetchBool();
            SaturdayPromo  = rr.FetchBool();
            IsProratedAmount = rr.FetchBool();
            AdditionalFeePromo_IsTax = rr.FetchBool();
            // ToArray runs the lazy iterator immediately, so both the items and the note are set
            // before the constructor returns.
            PromoItems = GetPromoItems(blob, this).ToArray();
        }

        /// <summary>
        /// Parses the blob left to right as a run of tokens. A quoted token sets the note. Every
        /// other token is an optional minus sign and decimal digits, followed by one letter that
        /// says which running value the number sets. Running values persist across tokens, and each
        /// 'i' token yields a PromoItem built from the values current at that point; "250p5i7i"
        /// yields two items that both carry 250 as their promo price. Any unknown letter throws
        /// ApplicationException.
        /// </summary>
        private IEnumerable<PromoItem> GetPromoItems(string blob, PromoSectionRecord promoSectionRecord)
        {
            var gMinimumPrice = 0;
            var gAvgPph = 0;
            var gMaxSavings = 0;
            var gMaxDiscountPercent = 0;
            var gFromDate = ShortDate.MinValue;
            var gThruDate = ShortDate.MinValue;
            var gIsAccountedCases = false;
            var iPromoItemNetPrice = 0;
            var iPromoItemQuantity = 0;
            var crumb = 0;
            int iEnd = blob.Length;
            // The note is reset at the start of each enumeration, so a blob without a quoted token
            // leaves it empty rather than null.
            note = "";
            while (crumb < iEnd)
            {
                if (blob[crumb] == '\'')
                { // Embedded promo section message note (chomp to end of quote)
                    // Scans to the closing quote, treating a doubled quote as an escaped literal
                    // quote; afterwards quoteEnd sits one past the closing quote, where an 'n'
                    // must follow. Example: for 'it''s'n at crumb 0 the scan stops at 7, len is 7,
                    // and the substring from 1 of length 5 is it''s. That unescapes to it's, and
                    // parsing resumes at 8.
                    var quoteEnd = crumb + 1;
                    while (true)
                    {
                        if (blob[quoteEnd] == '\'' && blob[quoteEnd + 1] != '\'') { ++quoteEnd; break; }
                        if (blob[quoteEnd] == '\'' && blob[quoteEnd + 1] == '\'') quoteEnd += 2;
                        else ++quoteEnd;
                    }
                    var len = quoteEnd - crumb;
                    if (blob[quoteEnd] != 'n') throw new ApplicationException("Bad PromoItemsBlob");
                    note = blob.Substring(crumb + 1, len - 2);
                    note = note.Replace("''", "'");
                    crumb = quoteEnd + 1;
                    continue;
                }
                // A token with no digits leaves sum at 0, so a bare letter such as "p" sets its
                // value to zero.
                var sum = 0;
                var isNeg = false;
                if (blob[crumb] == '-') { isNeg = true; ++crumb; }
                while (char.IsDigit(blob[crumb])) sum = (sum * 10) + (blob[crumb++] - '0');
                if (isNeg) sum = -sum;
                // crumb++ consumes the code letter, so the next loop pass starts on the following
                // token.
                switch (blob[crumb++])
                {
                    case 'p': gMinimumPrice = sum; continue;
                    case 'a': gAvgPph = sum; continue;
                    case 'x': gMaxSavings = sum; continue;
                    case 's': new ShortDate(sum); continue;
                    case 'e': if (sum != 0) new ShortDate?(new ShortDate(sum)); continue;
                    // Only exactly 1 sets the flag; any other number, including 2, clears it.
                    case 't': gIsAccountedCases = sum == 1; continue;
                    case 'g': gMaxDiscountPercent = sum; continue;
                    // For 'f' and 'r', zero means no override and maps to ShortDate.MinValue. Any
                    // other number is passed to ShortDate as the date value.
                    case 'f': if (sum == 0) gFromDate = ShortDate.MinValue; else gFromDate = new ShortDate(sum); continue;
                    case 'r': if (sum == 0) gThruDate = ShortDate.MinValue; else gThruDate = new ShortDate(sum); continue;
                    // Each 'i' emits one item without resetting the running values, so later items
                    // reuse them unless a new token overrides one.
                    case 'i':
                        iPromoItemQuantity = sum;
                        var promoItem = new PromoItem(
                            promoSectionNid: promoSectionRecord.RecNid,
                            itemNid: iPromoItemQuantity,
                            promoPrice: gMinimumPrice,
                            unitRebate: gAvgPph,
                            amountOff: gMaxSavings,
                            TriggerGroup: iPromoItemNetPrice,
                            isExplicitTriggerItem: gIsAccountedCases,
                            percentOff: gMaxDiscountPercent,
                            fromDateOverride: gFromDate,
                            thruDateOverride: gThruDate
                        );
                        // Items are produced lazily; nothing after this point runs until the
                        // caller asks for the next item.
                        yield return promoItem;
                        continue;
                    default: throw new ApplicationException("Bad PromoItemsBlob");
                }
            }
        }
        #endregion Construction
    }
}
