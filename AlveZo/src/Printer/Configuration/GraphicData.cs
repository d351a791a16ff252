using System;
using System.Collections.Generic;

namespace AlveZo.Printer.Configuration
{
    /// <summary>
    /// This class contains the information that comprises the printer User Graphic Display Configuration
    /// </summary>
    public class GraphicData : PrinterData
    {
        #region Properties

        /// <summary>
        /// Indicates if the value in the CharactersPerInch is set
        /// </summary>
        public bool CharactersPerInch_IsPresent
        {
            get { return ContainsData("CPI") && IsString("CPI"); }
        }

        /// <summary>
        /// Gets the printer's current CharactersPerInch (Read Only)
        /// </summary>
        public string CharactersPerInch
        {
            get { return Parse_string("CPI"); }
        }

        /// <summary>
        /// Indicates if the value in the MemoryLocation is set
        /// </summary>
        public bool MemoryLocation_IsPresent
        {
            get { return ContainsData("L") && IsString("L"); }
        }

        /// <summary>
        /// Gets the printer's current MemoryLocation (Read Only)
        /// </summary>
        public string MemoryLocation
        {
            get { return Parse_string("L"); }
        }

        /// <summary>
        /// Indicates if the value in the OneCharacterName is set
        /// </summary>
        public bool OneCharacterName_IsPresent
        {
            get { return ContainsData("N1") && IsString("N1"); }
        }

        /// <summary>
        /// Gets the printer's current OneCharacterName (Read Only)
        /// </summary>
        public string OneCharacterName
        {
            get { return Parse_string("N1"); }
        }

        /// <summary>
        /// Indicates if the value in the FiveCharacterName is set
        /// </summary>
        public bool FiveCharacterName_IsPresent
        {
            get { return ContainsData("N5") && IsString("N5"); }
        }

        /// <summary>
        /// Gets the printer's current FiveCharacterName (Read Only)
        /// </summary>
        public string FiveCharacterName
        {
            get { return Parse_string("N5"); }
        }

        /// <summary>
        /// Indicates if the value in the UserDate is set
        /// </summary>
        public bool UserDate_IsPresent
        {
            get { return ContainsData("UD") && IsString("UD"); }
        }

        /// <summary>
        /// Gets the printer's current UserDate (Read Only)
        /// </summary>
        public string UserDate
        {
            get { return Parse_string("UD"); }
        }

        /// <summary>
        /// Indicates if the value in the UserDescription is set
        /// </summary>
        public bool UserDescription_IsPresent
        {
            get { return ContainsData("US") && IsString("US"); }
        }

        /// <summary>
        /// Gets the printer's current UserDescription (Read Only)
        /// </summary>
        public string UserDescription
        {
            get { return Parse_string("US"); }
        }

        /// <summary>
        /// Indicates if the value in the UserVersion is set
        /// </summary>
        public bool UserVersion_IsPresent
        {
            get { return ContainsData("UV") && IsString("UV"); }
        }

        /// <summary>
        /// Gets the printer's current UserVersion (Read Only)
        /// </summary>
        public string UserVersion
        {
            get { return Parse_string("UV"); }
        }

        #endregion // Properties

        #region Constructors

        /// <summary>
        /// creates the default configuration for holding Graphic Data
        /// </summary>
        public GraphicData()
        {
            // Query and header are empty because this class is never sent as a query of its own;
            // its data comes in through Parse from another reply.
            m_QueryDescription = "GraphicData";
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

        #endregion // Constructors

        #region Operations

        /// <summary>
        /// Splits the text on ';' and builds one GraphicData for each part, keeping the order of
        /// the input.
        /// </summary>
        internal static List<GraphicData> Parse(string text)
        {
            List<GraphicData> graphicsDataList = new List<GraphicData>();

            // An empty or absent text gives no items. Empty parts are dropped, so a trailing ';'
            // or "a;;b" adds no GraphicData items with nothing present.
            if (string.IsNullOrEmpty(text))
                return graphicsDataList;
            string[] graphicsDataSections = text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            GraphicData g;
            foreach (string graphic in graphicsDataSections)
            {
                g = new GraphicData();
                // Trim takes off white space round each part before Update, so spaces after a ';'
                // do not reach the field parser.
                g.Update(graphic.Trim());

                graphicsDataList.Add(g);
            }

            return graphicsDataList;
        }

        #endregion
    }
}
