/*
 * Holds the reply to the {FM?} query. Its only key is the empty string, so PrinterState parsing
 * stores the whole reply body under that key, and Formats passes that text to FormatData.Parse, or
 * an empty string when it is absent.
 */
using System.Collections.Generic;

namespace AlveZo.Printer.Configuration {
    public class FormatList : PrinterState {
        // Parameters
        public bool Formats_IsPresent { get { return ContainsData(FORMATS_KEY) && IsString(FORMATS_KEY); } }
        public List<FormatData> Formats { get { return FormatData.Parse(ContainsData(FORMATS_KEY) ? QueryResult(FORMATS_KEY) : ""); } }

        // Constants Definition
        private const string FORMATS_KEY = "";

        public FormatList()
            : base() {

            m_QueryDescription = "Format List";
            m_Query = "{FM?}";
            m_QueryResponseHeader = "{FM!";

            // Add Names of all parameters returned
            AddName(FORMATS_KEY, "Formats");

        }

    }
}
