/*
 * Holds settings for a draft keg profit calculation: a product name, an item number, and two sets
 * of serving size, head size, serving price, ounces per keg and cost per keg. ToBlob and the blob
 * constructor round-trip all twelve fields as comma-separated Name=value pairs, with prices and
 * ounce counts formatted and parsed in invariant culture. Because commas separate the pairs,
 * GetCleanedUpProductName replaces commas in the product name before it is written.
 * IsForThisDatabase applies the same cleanup to the item record's name and requires an exact match
 * with the stored name, so the stored name must already be in cleaned form.
 */
using sollevik;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{
    public class DraftProfitCalculator
    {
        public string DraftProductName { get; set; } 

        // These are the keg head sizes that should be matched in the database.
        public int DraftServingSize1{ get; set; }

        public int DraftHeadSize1 { get; set; }

        /// <summary>
        /// Filled from the blob by parsing a decimal and casting it to Money2.
        /// </summary>
        public Money2 DraftServingPrice1 { get; set; }

        public int DraftServingSize2 { get; set; }

        public int DraftHeadSize2 { get; set; }

        public Money2 DraftServingPrice2 { get; set; }

        public int DraftItemNid { get; set; }

        /// <summary>
        /// Ounce counts for the first and second keg sets, written and read in invariant culture.
        /// </summary>
        public decimal DraftOuncesPerKeg1 { get; set; }
        public decimal DraftOuncesPerKeg2 { get; set; }

        // The asking price per keg, per the supplier, per the manufacturer.
        // Might be negotiated, but might not.
        public Money2 DraftCostPerKeg1 { get; set; } 

        public Money2 DraftCostPerKeg2 { get; set; }

        /// <summary> 
        /// !!!IMPORTANT: You must remember to add any new fields to the IsForThisDatabase routine !!!
        /// </summary>
        public bool IsForThisDatabase(MobileDownload mobileDownload)
        {
            // The item number is checked first, so ItemRecord is only consulted once the number is
            // known to be valid in this download.
            if (!mobileDownload.IsValidItemNid(this.DraftItemNid)) return false;
            // Commas in the record name become spaces before StringHelper.CleanWhiteSpace is
            // applied; the != comparison is ordinal and case-sensitive, so any difference left
            // after cleanup fails the check.
            string scrubbedProductName = GetCleanedUpProductName(mobileDownload.ItemRecord(this.DraftItemNid).RecName);
            if (scrubbedProductName != this.DraftProductName) return false;

            return true;

        }

        /// <summary>
        /// Removing commas stops the name from being split into extra pairs when it is read back
        /// from the comma-joined blob.
        /// </summary>
        static private string GetCleanedUpProductName(string recName)
        {
            return StringHelper.CleanWhiteSpace(recName.Replace(",", " "));
        }

        internal string ToBlob()
        {
            List<string> list = new List<string>();
            // The name is cleaned as it is written, so a name read back from the blob is already
            // in the form that IsForThisDatabase compares against.
            list.Add(string.Format("DraftProductName={0}", GetCleanedUpProductName(this.DraftProductName)));
            list.Add(string.Format("DraftServingSize1={0}", this.DraftServingSize1));
            list.Add(string.Format("DraftHeadSize1={0}", this.DraftHeadSize1));
            list.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "DraftServingPrice1={0}", this.DraftServingPrice1));
            list.Add(string.Format("DraftServingSize2={0}", this.DraftServingSize2));
            list.Add(string.Format("DraftHeadSize2={0}", this.DraftHeadSize2));
            list.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "DraftServingPrice2={0}", this.DraftServingPrice2));
            list.Add(string.Format("DraftItemNid={0}", this.DraftItemNid));
            list.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "DraftOuncesPerKeg1={0}", this.DraftOuncesPerKeg1));
            list.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "DraftOuncesPerKeg2={0}", this.DraftOuncesPerKeg2));
            list.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "DraftCostPerKeg1={0}", this.DraftCostPerKeg1));
            list.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "DraftCostPerKeg2={0}", this.DraftCostPerKeg2));
            return string.Join(",", list.ToArray());
        }

        public DraftProfitCalculator() { }
        public DraftProfitCalculator(string blob)
        {
            IEnumerable<Config.TokenEqualsValue> tevs = Config.TokenEqualsValue.FromBlob(blob);
            foreach (Config.TokenEqualsValue tev in tevs)
            {
                // Keys not listed here are ignored, and a key missing from the blob leaves its
                // field at its default, so a blob without DraftProductName leaves the name null; a
                // malformed number makes the parse throw.
                switch (tev[0])
                {
                    // The name is taken verbatim with no cleanup, so it matches the item record
                    // only if it was written in cleaned form, as ToBlob does.
                    case "DraftProductName": this.DraftProductName= tev[1]; break;
                    case "DraftServingSize1": this.DraftServingSize1 = int.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "DraftHeadSize1": this.DraftHeadSize1 = int.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    // Money2 fields are parsed as decimal in invariant culture and then cast,
                    // which mirrors the invariant-culture formatting in ToBlob.
                    case "DraftServingPrice1": this.DraftServingPrice1 = (Money2)decimal.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "DraftServingSize2": this.DraftServingSize2 = int.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "DraftHeadSize2": this.DraftHeadSize2= int.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "DraftServingPrice2": this.DraftServingPrice2 = (Money2)decimal.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "DraftItemNid": this.DraftItemNid = int.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "DraftOuncesPerKeg1": this.DraftOuncesPerKeg1 = decimal.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "DraftOuncesPerKeg2": this.DraftOuncesPerKeg2 = decimal.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "DraftCostPerKeg1": this.DraftCostPerKeg1 = (Money2)decimal.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                    case "DraftCostPerKeg2": this.DraftCostPerKeg2 = (Money2)decimal.Parse(tev[1], System.Globalization.CultureInfo.InvariantCulture); break;
                }
            }
        }
    }
}
