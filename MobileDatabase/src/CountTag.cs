using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MobileDatabase
{
    /// <summary>
    /// A record of a single count tag and the details of the count.
    /// </summary>
    /// <remarks>
    /// The encoded form of a tag consists of (let S and L indicies where necessary code the indicies of smallest & largest packs):
    /// * 2 chars for whseNid
    /// * 3 chars for warehouseAreaNid
    /// * 6 chars for altPackItem
    /// * 6 chars for Largest pack item (STD Nid is best for retail is probably largest case package? or 0 if it's all counted in the smallest package)
    /// * 6 chars for Smallest pack item (STD Nid is best for retail is probably unit package? or 0 if it's all counted in the largest package)
    /// * 5 chars for alt pack item count
    /// * 5 chars for Large package count
    /// * 5 chars for Small package count
    /// * 4 chars for dateCode
    /// * 12 chars for stock location, translated to quasi base 96
    /// </remarks>
    public class CountTag
    {
        /// <summary>
        /// Maps each printable ASCII char (32..126) to a two-digit code "00".."94". It is built
        /// lazily by SetupTranslator on first use.
        /// </summary>
        internal static Dictionary<Char, string> Xlat;

        /// <summary>
        /// Only the fields listed in the class remarks survive ToString; CountedByEmpNid,
        /// LastCountDate, ItemRecName, QtyInPrimaryPacks and TagID are not encoded.
        /// </summary>
        public CountTag(int WhseNid, int WarehouseAreaNid, int AltPackItemNid, int? AltPackItemNidCount, int CountedByEmpNid, DateTime LastCountDate, int? LargeItemNid, int? LargeItemNidCount, int? SmallItemNid, int? SmallItemNidCount, DateTime? DateCode, string StockLocation, string ItemRecName, decimal QtyInPrimaryPacks, string tagID)
        {
            this.WhseNid = WhseNid;
            this.WarehouseAreaNid = WarehouseAreaNid;
            this.AltPackItemNid = AltPackItemNid;
            this.AltPackItemNidCount = AltPackItemNidCount;
            this.CountedByEmpNid = CountedByEmpNid;
            this.LastCountDate = LastCountDate;
            this.LargeItemNid = LargeItemNid;
            this.LargeItemNidCount = LargeItemNidCount;
            this.SmallItemNid = SmallItemNid;
            this.SmallItemNidCount = SmallItemNidCount;
            this.DateCode = DateCode;
            this.StockLocation = StockLocation;
            this.ItemRecName = ItemRecName;
            this.QtyInPrimaryPacks = QtyInPrimaryPacks;
            this.TagID = tagID;
        }

        /// <summary>
        /// Default ctor for serialization
        /// </summary>
        public CountTag()
        {
        }

        /// <summary>
        /// Is the string a count tag?
        /// </summary>
        public static bool IsCountTag(string s)
        {
            // 54 is the sum of the field widths in the remarks: 2+3+6+6+6+5+5+5+4+12.
            return !string.IsNullOrEmpty(s) && s.Length == 54;
        }

        public string TagID { get; set; }

        // The nid of the primary pack - the smallest PIN pack.
        public int AltPackItemNid { get; set; }

        public int? AltPackItemNidCount { get; set; }

        public int WarehouseAreaNid { get; set; }

        public int WhseNid { get; set; }

        public int CountedByEmpNid { get; set; }

        public DateTime LastCountDate { get; set; }

        // Will be the same as altPack since the primary package will just be the smallest sortable package of the alt family.
        public int? LargeItemNid { get; set; }

        // Since this will be the primary pack (which will also be AltPackItem), this should remain null.
        public int? SmallItemNid { get; set; }

        public int? LargeItemNidCount { get; set; }

        // Since this is the primary pack will be of quantity 1, this should remain null.
        public int? SmallItemNidCount { get; set; }

        public DateTime? DateCode { get; set; }

        public string StockLocation { get; set; }

        /// <remarks>
        /// This entry is not used.
        /// </remarks>
        public string ProductCode
        {
            get { return "na"; }
        }

        // Used for transient storage.
        public string ItemRecName { get; set; }

        public decimal QtyInPrimaryPacks { get; set; }

        /// <summary>
        /// Decode the barcode into a count tag.
        /// </summary>
        public static CountTag DecodeFromString(string s, MobileCache mobileCache)
        {
            // An encoded tag is decoded directly. Any other string is treated as a TagID and
            // looked up in recorded counts, then in inventory tags.
            if (IsCountTag(s))
            {
                using (TextReader rdrRw = new StringReader(s))
                {
                    // Reused for each two-char field, including the six stock location pairs.
                    char[] oneC = new char[2];
                    char[] threeC = new char[3];
                    char[] fourC = new char[4];
                    char[] fiveC = new char[5];
                    char[] sixC = new char[6];

                    // Reads must follow the exact field order and widths that ToString writes; any
                    // shift corrupts every later field.
                    rdrRw.Read(oneC, 0, 2);
                    string encWhseNid = new string(oneC);
                    rdrRw.Read(threeC, 0, 3);
                    string encWarehouseAreaNid = new string(threeC);
                    
                    rdrRw.Read(sixC, 0, 6);
                    string encAltPackItemNid = new string(sixC);
                    rdrRw.Read(sixC, 0, 6);
                    string encLargeItemNid = new string(sixC);
                    rdrRw.Read(sixC, 0, 6);
                    string encSmallItemNid = new string(sixC);
                    
                    rdrRw.Read(fiveC, 0, 5);
                    string encAltCount = new string(fiveC);
                    rdrRw.Read(fiveC, 0, 5);
                    string encLargeCount = new string(fiveC);
                    rdrRw.Read(fiveC, 0, 5);
                    string encSmallCount = new string(fiveC);

                    rdrRw.Read(fourC, 0, 4);
                    string encDateCode = new string(fourC);

                    StringBuilder sbLocat = new StringBuilder();
                    // Six pairs give the 12 stock location digits. A "99" pad pair matches no Xlat
                    // entry and decodes to a space, which the Trim below removes.
                    for (int i = 0; i < 6; i++)
                    {
                        rdrRw.Read(oneC, 0, 2);
                        string twoChar = new string(oneC);
                        char theChar = Digi2StockLocTranslate(twoChar);
                        sbLocat.Append(theChar);
                    }
                    string StemStuff = sbLocat.ToString().Trim();

                    // Distill throws FormatException if a field holds non-digits. Distilln turns a
                    // zero Nid or count into null.
                    CountTag theCT = new CountTag()
                    {
                        WhseNid = Distill(encWhseNid),
                        WarehouseAreaNid = Distill(encWarehouseAreaNid),

                        AltPackItemNid = Distill(encAltPackItemNid),
                        LargeItemNid = Distilln(encLargeItemNid),
                        SmallItemNid = Distilln(encSmallItemNid),

                        AltPackItemNidCount = Distilln(encAltCount),
                        LargeItemNidCount = Distilln(encLargeCount),
                        SmallItemNidCount = Distilln(encSmallCount),

                        DateCode = DeCodeDaysSince(Distill(encDateCode)),

                        StockLocation = StemStuff

                    };

                    return theCT;
                }
            }
            else
            {
                // See if it matches an existing count record.
                foreach (WarehouseAreaCount warehouseAreaCount in mobileCache.MobileUpload.WarehouseAreaCounts)
                {
                    foreach (CountTag countTag in warehouseAreaCount.CountTags)
                    {
                        if (countTag.TagID == s)
                        {
                            return countTag;
                        }
                    }
                }

                // Before going any deeper, see if it matches any unuploaded count tags.
                for (int i = mobileCache.PriorMobileUploads.Length - 1; i >= 0; i--)
                {
                    MobileUpload mobileUpload = mobileCache.PriorMobileUploads[i];
                    foreach (WarehouseAreaCount warehouseAreaCount in mobileUpload.WarehouseAreaCounts)
                    {
                        foreach (CountTag countTag in warehouseAreaCount.CountTags)
                        {
                            if (countTag.TagID == s)
                            {
                                return countTag;
                            }
                        }
                    }

                }

                // Else Create a count tag based on the inventory tag.
                MobileDatabase.Download.InventoryTag inventoryTag = mobileCache.GetInventoryTag(s);
                // Unknown tag id with no inventory tag: the caller gets null.
                if (inventoryTag == null)
                {
                    return null;
                }

                // Otherwise create a count tag from the inventory tag.
                CountTag countTag_ = new CountTag()
                {
                    AltPackItemNid = inventoryTag.AltPackFamilyNid,
                    AltPackItemNidCount = inventoryTag.PrimaryPackCount,
                    CountedByEmpNid = 0,
                    DateCode = inventoryTag.DateCode,
                    LargeItemNid = inventoryTag.LargestPackNid,
                    SmallItemNid = inventoryTag.SmallestPackNid,
                    LargeItemNidCount = inventoryTag.LargestPackCount,
                    SmallItemNidCount = inventoryTag.SmallestPackCount,
                    StockLocation = inventoryTag.StockLocation,
                    LastCountDate = DateTime.Now,
                    WarehouseAreaNid = inventoryTag.WarehouseAreaNid,
                    WhseNid = inventoryTag.WhseNid,
                    TagID = inventoryTag.TagId
                };

                return countTag_;
            }

        }
        /// <summary>
        /// Day 0 means no date code. So 2000-01-01 itself and any date before it decode to null.
        /// Example: 31 gives 2000-02-01.
        /// </summary>
        internal static DateTime? DeCodeDaysSince(int daysSince)
        {
            if (daysSince == 0)  return null;
            return new DateTime(2000, 1, 1).AddDays(daysSince);
        }

        /// <summary>
        /// Convert a zero padded decimal string into its integer value, i.e. 
        /// 0 is 000000, 1 is 000001. you get it.
        /// </summary>
        internal static int Distill(string encoded)
        {
            // Uses the invariant culture so the barcode digits parse the same on every device
            // locale.
            return int.Parse(encoded, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same as Distill, except that 0 is interpreted as a null.
        /// </summary>
        internal static int? Distilln(string encoded)
        {
            // Zero is the encoding of null, so a real value of 0 cannot round-trip.
            int val = int.Parse(encoded, CultureInfo.InvariantCulture);
            if (val == 0) return null;
            return val;
        }


        /// <summary>
        /// Boring utility.
        /// </summary>
        internal static string D2(int val)
        {
            return val.ToString("d02");
        }

        /// <summary>
        /// Boring utility.
        /// </summary>
        internal static string D2(int? val)
        {
            // Null encodes as zeros, matching the Distilln decode of zero to null.
            if (!val.HasValue) return "00";
            return D2(val.Value);
        }

        /// <summary>
        /// Boring utility.
        /// </summary>
        internal static string D3(int val)
        {
            return val.ToString("d03");
        }

        /// <summary>
        /// Boring utility.
        /// </summary>
        internal static string D3(int? val)
        {
            if (!val.HasValue) return "000";
            return D3(val.Value);
        }

        /// <summary>
        /// Boring utility.
        /// </summary>
        internal static string D4(int val)
        {
            return val.ToString("d04");
        }

        /// <summary>
        /// Boring utility.
        /// </summary>
        internal static string D4(int? val)
        {
            if (!val.HasValue) return "0000";
            return D4(val.Value);
        }

        /// <summary>
        /// Boring utility.
        /// </summary>
        internal static string D5(int val)
        {
            return val.ToString("d05");
        }

        /// <summary>
        /// Boring utility.
        /// </summary>
        internal static string D5(int? val)
        {
            if (!val.HasValue) return "00000";
            return D5(val.Value);
        }

        /// <summary>
        /// Boring utility.
        /// </summary>
        internal static string D6(int val)
        {
            return val.ToString("d06");
        }

        /// <summary>
        /// Boring utility.
        /// </summary>
        internal static string D6(int? val)
        {
            if (!val.HasValue) return "000000";
            return D6(val.Value);
        }

        /// <summary>
        /// Boring utility.
        /// </summary>
        internal static int DaysSince(DateTime? val)
        {
            // Days since 2000-01-01, clamped at 0. Example: 2000-02-01 gives 31, written by D4 as
            // "0031". Only values up to 9999 fit the four-char field.
            if (!val.HasValue) return 0;
            DateTime epoc = new DateTime(2000, 1, 1);
            return Math.Max((val.Value - epoc).Days, 0);
        }

        /// <summary>
        /// Decode 2 chars into the correct stockloc char.
        /// </summary>
        internal static char Digi2StockLocTranslate(string TwoCharStockCode)
        {
            // Xlat is filled lazily, so the lookup below never runs against a null dictionary.
            if (Xlat == null)
            {
                SetupTranslator();
            }
            // A linear search of the values is acceptable because the table holds only 95 entries.
            foreach (var entry in Xlat)
            {
                if (TwoCharStockCode.Equals(entry.Value))
                {
                    return entry.Key;
                }
            }
            return ' ';
        }

        /// <summary>
        /// Translate a stock location into digits we'll use to encode with.
        /// </summary>
        internal static string StockLocToDigits(string stockLocation)
        {
            // I'm going to translate the stock location into a 12 digit, nine padded, two digits per character number.
            if (Xlat == null)
            {
                SetupTranslator();
            }

            // An empty or null location becomes all nines, which decodes back to an empty string.
            if (string.IsNullOrEmpty(stockLocation))
            {
                return "999999999999";
            }

            var sb = new StringBuilder();
            foreach (var c in stockLocation)
            {
                // Throws KeyNotFoundException for characters outside ASCII 32..126.
                sb.Append(Xlat[c]);
            }

            // The result is 12 digits only when the location has at most six characters. Example:
            // "A1" gives "3317" followed by eight nines.
            var pad = 12 - (stockLocation.Length * 2);
            for (int i = 0; i < pad; i++)
            {
                sb.Append("9");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sets up the character translation array, with a pre-chosen radix.
        /// </summary>
        internal static void SetupTranslator()
        {
            Xlat = new Dictionary<Char, string>();
            for (int i = 32; i <= 126; i++)
            {
                Char c = (char)i;
                // The code is the char minus 32, so a space is "00" and '~' is "94". Codes never
                // reach 99, which keeps "99" free for padding.
                string s = D2(i - 32);
                Xlat.Add(c, s);
            }
        }

        /// <summary>
        /// Encode as defined within the remarks.
        /// </summary>
        public override string ToString()
        {
            // Get the id tags.
            string encWhseNid = D2(this.WhseNid);
            // Values wider than the field produce more digits and break the fixed 54-char layout.
            string encWarehouseAreaNid = D3(this.WarehouseAreaNid);

            // Get the PIN items.
            string encAltPackItemNid = D6(this.AltPackItemNid);
            string encLargeItemNid = D6(this.LargeItemNid);
            string encSmallItemNid = D6(this.SmallItemNid);

            // Get the pin item pack nonVars.
            string encAltCount = D5(this.AltPackItemNidCount);
            string encLargeCount = D5(this.LargeItemNidCount);
            string encSmallCount = D5(this.SmallItemNidCount);

            // Get the date code
            string encDateCode = D4(DaysSince(this.DateCode));

            // Get the location.
            string encStockLoc = StockLocToDigits(this.StockLocation);

            // Construct the count tag as specified.
            string s = encWhseNid + encWarehouseAreaNid + encAltPackItemNid + encLargeItemNid + encSmallItemNid + encAltCount + encLargeCount + encSmallCount + encDateCode + encStockLoc;
            return s;
        }

    }
}
