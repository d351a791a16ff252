/*
 * Holds one font entry as seven string fields, each with a presence check that needs data and an
 * IsString match, and a getter. The query and reply header are empty. The static Parse builds a
 * list of entries from a ';'-separated text and fills each one through Update.
 */
using System;
using System.Collections.Generic;

namespace AlveZo.Printer.Configuration
{
    public class FontData : PrinterData
    {
        #region .: Constructors :.

        public FontData()
            : base()
        {
            m_QueryDescription = "FontData";
            m_Query = "";
            m_QueryResponseHeader = "";
            AddName("CPI", "Characters Per Inch");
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
        /// Presence needs both stored data and an IsString match; the getter itself does no check.
        /// </summary>
        public bool CharactersPerInch_IsPresent
        {
            get { return ContainsData("CPI") && IsString("CPI"); }
        }
        public String CharactersPerInch
        {
            get { return Parse_string("CPI"); }
        }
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
        /// Unlike FormatData.Parse, this keeps empty pieces. "A; B;" gives three entries, the last
        /// one updated with an empty string, and an empty text gives one such entry. A null text
        /// throws, because Split is called on it directly.
        /// </summary>
        internal static List<FontData> Parse(String text)
        {
            List<FontData> dataList = new List<FontData>();
            String[] fontDataList = text.Split(';');
            foreach (String fontData in fontDataList)
            {
                // Each piece gets a new instance, so keys filled for one font are not carried into
                // the next entry.
                FontData newFontData = new FontData();
                newFontData.Update(fontData.Trim());
                dataList.Add(newFontData);
            }
            return dataList;
        }

        #endregion
    }
}
