/*
 * Holds invoice display settings and two profit-calculator records that are kept as text.
 * InvoiceSettings is plain data: a column list string plus on/off flags. Each calculator writes
 * itself with ToBlob as Name=Value pairs joined by commas. Its string constructor rebuilds it from
 * such text through Config.TokenEqualsValue.FromBlob. IsForThisDatabase ties a calculator to a
 * MobileDownload by checking both the item nid it names and that item's cleaned name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase
{
    /// <summary>
    /// Plain holder of invoice layout choices; every bool flag defaults to false, and only Columns
    /// starts with a preset value.
    /// </summary>
    public class InvoiceSettings
    {
        /// <summary>
        /// The default lists eleven comma-separated Name=1 pairs; the setter stores any string as
        /// given, without checking its form.
        /// </summary>
        string _Columns = "Count=1,Build=1,Qty=1,Item=1,Pack=1,Number=1,UPC=1,Price=1,Disc=1,Deposit=1,XTotal=1";
        public string Columns
        {
            get
            {
                return this._Columns;
            }
            set
            {
                _Columns = value;
            }
        }
        /// <summary>
        /// These flags are auto-properties with no logic or side effects of their own.
        /// </summary>
        public bool ShowColumnHeaders { get; set; }
        public bool ShowCounts { get; set; }
        public bool ShowPkgCharges { get; set; }
        public bool ShowRetailPrices { get; set; }
        public bool AutoSetQtyBasedOnCount { get; set; }
        public bool ShowRetailUPC { get; set; }
        public bool ShowRetailDateCodes { get; set; }
        public bool ShowCRV { get; set; }
        public bool ShowBackorderedQty { get; set; }
        public bool ShowCMACTMCCF { get; set; }
        public bool LeftHandedMode { get; set; }
    }

    /// <summary>
    /// properties are equivalent values, but avoid the ambiguity on decimal places.
    /// when a property is a generic string, that implies that there is flexibility (i.e invalid values are allowed)
    /// otherwise, it is a decimal
    /// </summary>
    public class OptionsProfitCalculator
    {
        public string OptionsProductName { get; set; }
        public string Mrg1 { get; set; }
        public string Mrk1 { get; set; }
        public string UnitPrice1 { get; set; }
        /// <summary>
        /// Case counts are ints and go through int.Parse when read back, while the margin, markup
        /// and price fields stay raw strings.
        /// </summary>
        public int NCases1 { get; set; }
        public string Mrg2 { get; set; }
        public string Mrk2 { get; set; }
        public string UnitPrice2 { get; set; }
        public int NCases2 { get; set; }
        public string Mrg3 { get; set; }
        public string Mrk3 { get; set; }
        public string UnitPrice3 { get; set; }
        public int NCases3 { get; set; }
        public int OptionsItemNid { get; set; }

        /// <summary>
        /// IsValidItemNid is checked first, so ItemRecord is only called with a nid the download
        /// accepts; then the item's cleaned RecName must equal OptionsProductName exactly, case
        /// included.
        /// </summary>
        public bool IsForThisDatabase(MobileDownload mobileDownload)
        {
            //check to see if itemnid is a valid index, has the same itemname, packsize
            if (!mobileDownload.IsValidItemNid(this.OptionsItemNid))
                return false;

            var itemName = GetCleanedUpProductName(mobileDownload.ItemRecord(this.OptionsItemNid).RecName);

            if (itemName != this.OptionsProductName)
                return false;

            return true;
        }

        /// <summary>
        /// Replaces each comma with a space before StringHelper.CleanWhiteSpace, so "Cola,12oz"
        /// becomes "Cola 12oz"; ToBlob separates pairs with commas, so a name without them stays
        /// one pair.
        /// </summary>
        private static string GetCleanedUpProductName(string recName)
        {
            //remove commas from productname
            return StringHelper.CleanWhiteSpace(recName.Replace(",", " "));
        }

        internal string ToBlob()
        {
            var l = new List<string>();

            // Only the product name is cleaned here; the other string values are written as they
            // are stored.
            l.Add(String.Format("{0}={1}", "OptionsProductName", GetCleanedUpProductName(this.OptionsProductName)));
            l.Add(String.Format("{0}={1}", "Mrg1", this.Mrg1));
            l.Add(String.Format("{0}={1}", "Mrk1", this.Mrk1));
            l.Add(String.Format("{0}={1}", "UnitPrice1", this.UnitPrice1));
            l.Add(String.Format("{0}={1}", "NCases1", this.NCases1));
            l.Add(String.Format("{0}={1}", "Mrg2", this.Mrg2));
            l.Add(String.Format("{0}={1}", "Mrk2", this.Mrk2));
            l.Add(String.Format("{0}={1}", "UnitPrice2", this.UnitPrice2));
            l.Add(String.Format("{0}={1}", "NCases2", this.NCases2));
            l.Add(String.Format("{0}={1}", "Mrg3", this.Mrg3));
            l.Add(String.Format("{0}={1}", "Mrk3", this.Mrk3));
            l.Add(String.Format("{0}={1}", "UnitPrice3", this.UnitPrice3));
            l.Add(String.Format("{0}={1}", "NCases3", this.NCases3));
            l.Add(String.Format("{0}={1}", "OptionsItemNid", this.OptionsItemNid));

            // The result looks like "OptionsProductName=Cola 12oz,Mrg1=...,OptionsItemNid=42",
            // with fourteen pairs in a fixed order.
            return String.Join(",", l.ToArray());
        }

        public OptionsProfitCalculator()
        {
        }

        /// <summary>
        /// Each pair from FromBlob is read as the token at index 0 and the value at index 1. Tokens
        /// not named in the switch are skipped, and absent ones leave strings null and counts 0.
        /// </summary>
        public OptionsProfitCalculator(string blob)
        {
            foreach (var tokenValue in Config.TokenEqualsValue.FromBlob(blob))
            {
                var token = tokenValue[0];
                var value = tokenValue[1];
                switch (token)
                {
                    case "OptionsProductName": this.OptionsProductName = value; break;
                    case "Mrg1": this.Mrg1 = value; break;
                    case "Mrk1": this.Mrk1 = value; break;
                    case "UnitPrice1": this.UnitPrice1 = value; break;
                    // int.Parse with the invariant culture throws FormatException on a non-numeric
                    // or empty count, and that exception ends construction.
                    case "NCases1": this.NCases1 = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "Mrg2": this.Mrg2 = value; break;
                    case "Mrk2": this.Mrk2 = value; break;
                    case "UnitPrice2": this.UnitPrice2 = value; break;
                    case "NCases2": this.NCases2 = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "Mrg3": this.Mrg3 = value; break;
                    case "Mrk3": this.Mrk3 = value; break;
                    case "UnitPrice3": this.UnitPrice3 = value; break;
                    case "NCases3": this.NCases3 = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "OptionsItemNid": this.OptionsItemNid = int.Parse(value, CultureInfo.InvariantCulture); break;
                }
            }
        }
    }

    /// <summary>
    /// properties are equivalent values, but avoid the ambiguity on decimal places.
    /// when a property is a generic string, that implies that there is flexibility (i.e invalid values are allowed)
    /// otherwise, it is a decimal
    /// </summary>
    public class DisplayProfitCalculator
    {
        public string DisplayProductName { get; set; }
        public int DisplayNCases { get; set; }
        public Money2 DisplayUnitPrice { get; set; }
        public int DisplayItemNid { get; set; }
        public int DisplayUnitsPerCase { get; set; }
        public Money2 DisplayCostPerCase { get; set; }

        /// <summary>
        /// Follows the same rule as the options calculator: DisplayItemNid must be valid, and that
        /// item's cleaned name must equal DisplayProductName.
        /// </summary>
        public bool IsForThisDatabase(MobileDownload mobileDownload)
        {
            //check to see if itemnid is a valid index, has the same itemname, packsize
            if (!mobileDownload.IsValidItemNid(this.DisplayItemNid))
                return false;

            var itemName = GetCleanedUpProductName(mobileDownload.ItemRecord(this.DisplayItemNid).RecName);

            if (itemName != this.DisplayProductName)
                return false;

            return true;
        }

        private static string GetCleanedUpProductName(string recName)
        {
            //remove commas from productname
            return StringHelper.CleanWhiteSpace(recName.Replace(",", " "));
        }

        internal string ToBlob()
        {
            var l = new List<string>();

            l.Add(String.Format("{0}={1}", "DisplayProductName", GetCleanedUpProductName(this.DisplayProductName)));
            l.Add(String.Format("{0}={1}", "DisplayNCases", this.DisplayNCases));
            // The Money2 values are written through String.Format with the invariant culture, the
            // same culture the blob constructor uses to parse them back.
            l.Add(String.Format(CultureInfo.InvariantCulture, "{0}={1}", "DisplayUnitPrice", this.DisplayUnitPrice));
            l.Add(String.Format("{0}={1}", "DisplayItemNid", this.DisplayItemNid));
            l.Add(String.Format("{0}={1}", "DisplayUnitsPerCase", this.DisplayUnitsPerCase));
            l.Add(String.Format(CultureInfo.InvariantCulture, "{0}={1}", "DisplayCostPerCase", this.DisplayCostPerCase));

            return String.Join(",", l.ToArray());
        }

        public DisplayProfitCalculator()
        {
        }

        /// <summary>
        /// Rebuilds from a blob the same way: unknown tokens are skipped, missing ones keep their
        /// defaults, and any int or decimal that fails to parse throws.
        /// </summary>
        public DisplayProfitCalculator(string blob)
        {
            foreach (var tokenValue in Config.TokenEqualsValue.FromBlob(blob))
            {
                var token = tokenValue[0];
                var value = tokenValue[1];
                switch (token)
                {
                    case "DisplayProductName": this.DisplayProductName = value; break;
                    case "DisplayNCases": this.DisplayNCases = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "DisplayUnitPrice": this.DisplayUnitPrice = (Money2)decimal.Parse(value, CultureInfo.InvariantCulture); break;
                    case "DisplayItemNid": this.DisplayItemNid = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "DisplayUnitsPerCase": this.DisplayUnitsPerCase = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "DisplayCostPerCase": this.DisplayCostPerCase = (Money2)decimal.Parse(value, CultureInfo.InvariantCulture); break;
                }
            }
        }
    }
}
