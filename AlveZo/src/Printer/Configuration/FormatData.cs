/*
 * Holds one format entry as six string fields, the same set as FontData without CPI, each with a
 * presence check and a getter. The query and header are empty. The static Parse splits a
 * ';'-separated text and passes each trimmed piece to Update on a new instance.
 */
using System;
using System.Collections.Generic;

namespace AlveZo.Printer.Configuration
{
    public class FormatData : PrinterData
    {
        #region .: Constructors :.

        public FormatData()
            : base()
        {
            m_QueryDescription = "FormatData";
            m_Query = "";
            m_QueryResponseHeader = "";
            AddName("L", "Memory Location");
            AddName("N1", "One Character Name");
            AddName("N5", "Five Character Name");
            AddName("UD", "User Date");
            AddName("US", "User Description");
            AddName("UV", "User Version");
        }

        #endregion

        #region .: Properties :.

        /// <summary>
        /// Each _IsPresent property is true only when the key holds data that IsString accepts;
        /// each getter calls Parse_string without that check.
        /// </summary>
        public bool MemoryLocation_IsPresent
        {
            get { return ContainsData("L") && IsString("L"); }
        }
        public String MemoryLocation
        {
            get { return Parse_string("L"); }
        }
        public bool OneCharacterName_IsPresent
        {
            get { return ContainsData("N1") && IsString("N1"); }
        }
        public String OneCharacterName
        {
            get { return Parse_string("N1"); }
        }
        public bool FiveCharacterName_IsPresent
        {
            get { return ContainsData("N5") && IsString("N5"); }
        }
        public String FiveCharacterName
        {
            get { return Parse_string("N5"); }
        }
        public bool UserDate_IsPresent
        {
            get { return ContainsData("UD") && IsString("UD"); }
        }
        public String UserDate
        {
            get { return Parse_string("UD"); }
        }
        public bool UserDescription_IsPresent
        {
            get { return ContainsData("US") && IsString("US"); }
        }
        public String UserDescription
        {
            get { return Parse_string("US"); }
        }
        public bool UserVersion_IsPresent
        {
            get { return ContainsData("UV") && IsString("UV"); }
        }
        public String UserVersion
        {
            get { return Parse_string("UV"); }
        }

        #endregion

        #region .: Static Methods :.

        /// <summary>
        /// Splits a list reply on ';' and builds one entry per piece. Empty pieces are dropped:
        /// "A; B;" gives two entries. An empty or null text gives no entries.
        /// </summary>
        internal static List<FormatData> Parse(String text)
        {
            List<FormatData> dataList = new List<FormatData>();
            // Returning early keeps Split from being called on null.
            if (String.IsNullOrEmpty(text))
                return dataList;
            // Empty pieces are removed before Trim runs, so a whitespace-only piece survives: "A;
            // ;B" gives three entries, and the middle one is updated with an empty string.
            String[] formatDataList = text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String formatData in formatDataList)
            {
                // A new instance for each piece keeps one entry's fields from mixing with
                // another's.
                FormatData newFormatData = new FormatData();
                newFormatData.Update(formatData.Trim());
                dataList.Add(newFormatData);
            }
            return dataList;
        }

        #endregion
    }
}
