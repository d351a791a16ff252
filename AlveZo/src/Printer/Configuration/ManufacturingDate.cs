/*
 * Holds the reply to the {MD?} query as one string: the empty key makes PrinterState parsing keep
 * the whole text between {MD! and the first '}' under that key, and MD returns it, or null before
 * any reply.
 */
namespace AlveZo.Printer.Configuration {
    public class ManufacturingDate : PrinterState {
        // Parameters
        public bool MD_IsPresent { get { return ContainsData(MANUFACTURING_DATE_KEY) && IsString(MANUFACTURING_DATE_KEY); } }
        public string MD { get { return Parse_string(MANUFACTURING_DATE_KEY); } }

        // Constants Definition
        private const string MANUFACTURING_DATE_KEY = "";

        public ManufacturingDate()
            : base() {

            m_QueryDescription = "Manufacturing Date";
            m_Query = "{MD?}";
            m_QueryResponseHeader = "{MD!";

            // Add Names of all parameters returned
            AddName(MANUFACTURING_DATE_KEY, "MD");

        }
    }
}
