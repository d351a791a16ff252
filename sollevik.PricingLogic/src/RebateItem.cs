/*
 * Converts rebate items to a compact text blob and back. Each value is a run of digits and dots
 * ended by a one-letter tag, and an A tag closes each item. GetBlob delta-encodes: a field is
 * written only when it differs from the previous item's value, except WhseNid and
 * AltPackFamilyNid, which are written for every item. FromBlob carries the last seen values in a
 * scratch item and yields a new RebateItem at each A. ItemRecName and ItemRecKey look up through
 * the cache passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using sollevik.PricingLogic;

namespace sollevik.PricingLogic
{
    public class RebateItem
    {
        /// <summary>
        /// Used only by the ItemRecName and ItemRecKey getters. Instances built with null here,
        /// such as the scratch items in FromBlob and GetBlob, throw NullReferenceException from
        /// those getters.
        /// </summary>
        private IDatabaseCache _databaseCache { get; set; }

        public RebateItem(IDatabaseCache databaseCache)
        {
            _databaseCache = databaseCache;
        }

        public int RebateSupNid { get; set; }
        public int AltPackFamilyNid { get; set; }
        public int IdentityColumn { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ThruDate { get; set; }
        public decimal MaxAllowance { get; set; }
        public decimal? SplitPct { get; set; }
        public decimal? SuggestedPTR { get; set; }
        public decimal NetPTR { get; set; }
        public int? WhseNid { get; set; }
        public string ItemRecName { get { return this._databaseCache.GetItemRecName(this.AltPackFamilyNid); } }
        public string ItemRecKey { get { return this._databaseCache.GetItemRecKey(this.AltPackFamilyNid); } }
        /// <summary>
        /// Lazy iterator: parsing happens as the caller enumerates. A malformed blob throws only
        /// when the bad tag is reached, after earlier items have been yielded. A null or empty blob
        /// yields nothing.
        /// </summary>
        public static IEnumerable<RebateItem> FromBlob(IDatabaseCache databaseCache, string blob)
        {
            if (!string.IsNullOrEmpty(blob))
            {
                // Digits and dots collect in sb until a letter tag ends the token. The tag
                // consumes the token, and sb is reset after every tag.
                var sb = new StringBuilder();

                // The scratch item holds the latest value of each field. A tag that the blob does
                // not repeat keeps the previous item's value, which matches GetBlob's delta
                // encoding.
                RebateItem r = new RebateItem(null);

                foreach (char c in blob)
                {
                    if (Char.IsDigit(c) || c == '.')
                    {
                        sb.Append(c);
                    }
                    else
                    {
                        switch (c)
                        {
                            case 'V':
                                // The version token must parse as an integer or an exception is
                                // thrown, but its value does not change how the rest is read.
                                int blobVersion = Int32.Parse(sb.ToString(), CultureInfo.InvariantCulture);
                                break;
                            case 'S':
                                r.RebateSupNid = Int32.Parse(sb.ToString(), CultureInfo.InvariantCulture);
                                break;
                            case 'F':
                                // Dates must be exactly eight digits in year, month, day order, as
                                // GetBlob writes them.
                                r.FromDate = DateTime.ParseExact(sb.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture);
                                break;
                            case 'T':
                                r.ThruDate = DateTime.ParseExact(sb.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture);
                                break;
                            case 'M':
                                r.MaxAllowance = Decimal.Parse(sb.ToString(), CultureInfo.InvariantCulture);
                                break;
                            case 'N':
                                r.NetPTR = Decimal.Parse(sb.ToString(), CultureInfo.InvariantCulture);
                                break;
                            case 'P':
                                // An empty token before P, R or W means null, which is how GetBlob
                                // writes a null value.
                                if (sb.Length == 0)
                                {
                                    r.SplitPct = null;
                                }
                                else
                                {
                                    r.SplitPct = Decimal.Parse(sb.ToString(), CultureInfo.InvariantCulture);
                                }
                                break;
                            case 'R':
                                if (sb.Length == 0)
                                {
                                    r.SuggestedPTR = null;
                                }
                                else
                                {
                                    r.SuggestedPTR = Decimal.Parse(sb.ToString(), CultureInfo.InvariantCulture);

                                }
                                break;
                            case 'W':
                                if (sb.Length == 0)
                                {
                                    r.WhseNid = null;
                                }
                                else
                                {
                                    r.WhseNid = Int32.Parse(sb.ToString(), CultureInfo.InvariantCulture);
                                }
                                break;
                            case 'A':
                                // Each A closes one item. Its token becomes AltPackFamilyNid and
                                // the other fields are copied from the scratch item. The new item
                                // gets the caller's cache so its name and key getters work.
                                // IdentityColumn is 0 because the blob does not carry it.
                                yield return new RebateItem(databaseCache)
                                {
                                    AltPackFamilyNid = Int32.Parse(sb.ToString(), CultureInfo.InvariantCulture),
                                    RebateSupNid = r.RebateSupNid,
                                    FromDate = r.FromDate,
                                    ThruDate = r.ThruDate,
                                    MaxAllowance = r.MaxAllowance,
                                    NetPTR = r.NetPTR,
                                    SplitPct = r.SplitPct,
                                    SuggestedPTR = r.SuggestedPTR,
                                    WhseNid = r.WhseNid,
                                    IdentityColumn = 0,
                                };
                                break;
                            default:
                                // Any character other than digits, the dot and the tag letters
                                // above throws.
                                throw new Exception("Invalid RebateItemsBlob");
                        }
                        sb = new StringBuilder();
                    }
                }
            }
        }

        /// <summary>
        /// Empty input gives an empty string, which FromBlob reads as no items. Otherwise the blob
        /// starts with version 1.
        /// </summary>
        public static string GetBlob(IEnumerable<RebateItem> RebateItems)
        {
            if (!RebateItems.Any())
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append("1V");
            // The comparison baseline starts as a default item, so zero numbers, DateTime.MinValue
            // dates and null fields are omitted even for the first item. FromBlob's scratch item
            // starts with the same defaults, so these values read back unchanged.
            RebateItem lastRebateItem = new RebateItem(null);

            foreach (RebateItem ri in RebateItems)
            {
                if (ri.RebateSupNid != lastRebateItem.RebateSupNid)
                {
                    sb.Append(ri.RebateSupNid.ToString(CultureInfo.InvariantCulture) + "S");
                }
                if (ri.FromDate != lastRebateItem.FromDate)
                {
                    sb.Append(ri.FromDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "F");
                }
                if (ri.ThruDate != lastRebateItem.ThruDate)
                {
                    sb.Append(ri.ThruDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "T");
                }
                if (ri.MaxAllowance != lastRebateItem.MaxAllowance)
                {
                    sb.Append(ri.MaxAllowance.ToString(CultureInfo.InvariantCulture) + "M");
                }
                if (ri.NetPTR != lastRebateItem.NetPTR)
                {
                    sb.Append(ri.NetPTR.ToString(CultureInfo.InvariantCulture) + "N");
                }
                // A null SplitPct after a non-null one is written as a bare P, which FromBlob
                // turns back into null. SuggestedPTR below follows the same rule with R.
                if (ri.SplitPct != lastRebateItem.SplitPct)
                {
                    if (ri.SplitPct == null)
                        sb.Append("P");
                    else
                        sb.Append(ri.SplitPct.Value.ToString(CultureInfo.InvariantCulture) + "P");
                }
                if (ri.SuggestedPTR != lastRebateItem.SuggestedPTR)
                {
                    if (ri.SuggestedPTR == null)
                        sb.Append("R");
                    else
                        sb.Append(ri.SuggestedPTR.Value.ToString(CultureInfo.InvariantCulture) + "R");

                }
                // WhseNid is written for every item even when it is unchanged. For example, items
                // with RebateSupNid 3, NetPTR 2.5, no warehouse and AltPackFamilyNid 5 and 6 give
                // 1V3S2.5NW5AW6A, which FromBlob reads back as the same two items.
                if (ri.WhseNid != null)
                {
                    sb.Append(ri.WhseNid.Value.ToString(CultureInfo.InvariantCulture) + "W");
                }
                else
                {
                    sb.Append("W");
                }

                sb.Append(ri.AltPackFamilyNid.ToString(CultureInfo.InvariantCulture) + "A");

                // The baseline moves to the item just written, so each later item is compared with
                // the one before it in enumeration order.
                lastRebateItem = ri;
            }
            return sb.ToString();
        }
    }
}
