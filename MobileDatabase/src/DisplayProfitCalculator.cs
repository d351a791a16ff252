/*
 * Holds two item numbers and two decimal weights for a display profit calculation, and round-trips
 * them through a comma-separated "Name=value" blob. ToBlob writes all four fields, and the blob
 * constructor reads them back through Config.TokenEqualsValue.FromBlob, so the key names in both
 * places must stay identical. IsForThisDatabase checks that a given download knows both item
 * numbers.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase
{
    /// <summary>
    /// Display calculations are oriented towards profit vs. space. 
    /// HighMarginItemNid and LowMarginItemNid should be based on specific items in the WD database,
    /// typically after making these an Incentive. <br />
    /// </summary>
    public class DisplayProfitCalculator
    {
        public int HighMarginItemNid { get; set; }

        public int LowMarginItemNid { get; set; }

        public decimal SpaceBias { get; set; }

        public decimal CaseBias { get; set; }

        /// <summary> 
        /// !!!IMPORTANT: You must remember to add any new fields to the IsForThisDatabase routine !!!
        /// </summary>
        public bool IsForThisDatabase(MobileDownload mobileDownload)
        {
            // Both item numbers must resolve in the given download; the first one that does not
            // ends the check with false, so a calculator set up for another database is rejected.
            if (!mobileDownload.IsValidItemNid(this.HighMarginItemNid)) return false;
            if (!mobileDownload.IsValidItemNid(this.LowMarginItemNid)) return false;
            decimal decimals =
                this.SpaceBias
                + this.CaseBias;
            if (string.IsNullOrEmpty(decimals.ToString())) return false;
            
            return true;

        }

        internal string ToBlob()
        {
            List<string> list = new List<string>();
            list.Add(string.Format("HighMarginItemNid={0}", this.HighMarginItemNid));
            list.Add(string.Format("LowMarginItemNid={0}", this.LowMarginItemNid));
            // Invariant culture keeps the decimal point a period, giving 1.5 rather than 1,5; a
            // comma would clash with the pair separator, and the constructor also parses with
            // invariant culture.
            list.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "SpaceBias={0}", this.SpaceBias));
            list.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "CaseBias={0}", this.CaseBias));
            // Output looks like
            // "HighMarginItemNid=12,LowMarginItemNid=34,SpaceBias=1.5,CaseBias=0.5".
            return string.Join(",", list.ToArray());
        }

        public DisplayProfitCalculator() { }
        public DisplayProfitCalculator(string blob)
        {
            List<Config.TokenEqualsValue> tevs = Config.TokenEqualsValue.FromBlob(blob);
            foreach (Config.TokenEqualsValue tev in tevs)
            {
                // Keys not listed here fall through and are ignored, and a key missing from the
                // blob leaves its field at 0; int.Parse and decimal.Parse throw on a malformed
                // value.
                switch (tev[0])
                {
                    case "HighMarginItemNid": this.HighMarginItemNid = int.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "LowMarginItemNid": this.LowMarginItemNid = int.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "SpaceBias": this.SpaceBias = decimal.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "CaseBias": this.CaseBias = decimal.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    
                }
            }
        }

  }
}
