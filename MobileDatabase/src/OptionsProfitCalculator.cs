using sollevik;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{
    /// <summary>
    /// These profit calculators aim to maximize EITHER the competitive price premiums,
    /// the profit per cost, the profit per case sales (implying more promo buys/depletions),
    /// or the profit per unit space.
    /// <br />
    /// <br />
    /// HighMarginItemNid SHOULD BE set to the number of the Item Master record 
    /// for the most expensive wine you typically offer.
    /// <br />
    /// <br />
    /// LowMarginItemNid SHOULD BE set to the number of the Item Master record
    /// of the a good representative wine that generates fifteen percent margin. 
    /// That number will serve to scale the profit opportunities into a 15% baseline.
    /// <br />
    /// <br />
    /// </summary>
    public class OptionsProfitCalculator
    {
        /// <summary>
        /// Item Master record number of the most expensive wine usually offered. It must exist in
        /// the device catalogue for this setting to apply.
        /// </summary>
        public int HighMarginItemNid { get; set; }

        /// <summary>
        /// Item Master record number of a representative wine at about fifteen percent margin, used
        /// to scale results to that baseline.
        /// </summary>
        public int LowMarginItemNid { get; set; }

        /// <summary>
        /// Weights for the four aims in the summary: price premium, profit per cost, profit per
        /// case and profit per space.
        /// </summary>
        public decimal PriceBias { get; set; }
        public decimal CostBias { get; set; }
        public decimal CaseBias { get; set; }
        public decimal SpaceBias { get; set; }

        /// <summary> 
        /// !!!IMPORTANT: You must remember to add any new fields to the IsForThisDatabase routine !!!
        /// </summary>
        public bool IsForThisDatabase(MobileDownload mobileDownload)
        {
            // Both reference items must be present on this device, or the setting is not used
            // here.
            if (!mobileDownload.IsValidItemNid(this.HighMarginItemNid)) return false;
            if (!mobileDownload.IsValidItemNid(this.LowMarginItemNid)) return false;
            // Every bias is listed so that each field is touched by this check. Add any new field
            // here too.
            decimal decimals =
                this.PriceBias
                + this.CostBias
                + this.CaseBias
                + this.SpaceBias;
            if (string.IsNullOrEmpty(decimals.ToString())) return false;

            return true;

        }

        /// <summary>
        /// Writes the fields in declaration order as comma-joined Token=Value pairs. Order does not
        /// matter when reading back, but the names must match the constructor cases.
        /// </summary>
        internal string ToBlob()
        {
            List<string> list = new List<string>();
            list.Add(string.Format("HighMarginItemNid={0}", this.HighMarginItemNid));
            list.Add(string.Format("LowMarginItemNid={0}", this.LowMarginItemNid));
            list.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "PriceBias={0}", this.PriceBias));
            list.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "CostBias={0}", this.CostBias));
            list.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "CaseBias={0}", this.CaseBias));
            list.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "SpaceBias={0}", this.SpaceBias));
            return string.Join(",", list.ToArray());
        }

        public OptionsProfitCalculator() { }
        /// <summary>
        /// Reads pairs in any order, and a repeated token leaves the last value read. Absent tokens
        /// stay at zero. A bad number throws from Parse.
        /// </summary>
        public OptionsProfitCalculator(string blob)
        {
            List<Config.TokenEqualsValue> tevs = Config.TokenEqualsValue.FromBlob(blob);
            foreach (Config.TokenEqualsValue tev in tevs)
            {
                switch (tev[0])
                {
                    case "HighMarginItemNid": this.HighMarginItemNid = int.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "LowMarginItemNid": this.LowMarginItemNid = int.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "PriceBias": this.PriceBias = decimal.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "CostBias": this.CostBias = decimal.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "CaseBias": this.CaseBias = decimal.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "SpaceBias": this.SpaceBias = decimal.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                }
            }
        }
    }
}
