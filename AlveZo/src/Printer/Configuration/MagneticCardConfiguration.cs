/*
 * Reads the magnetic card reader settings through the {MC?} query. The inherited PrinterState
 * parsing splits the reply body after {MC!} into key:value pairs on ';', because its '|' splitting
 * applies only to the {MR?} query. The getters read each value back after an Update, and the
 * constructor fixes the key order used in listings.
 */
namespace AlveZo.Printer.Configuration {
    public class MagneticCardConfiguration : PrinterState {
        // Parameters
        public bool AutoPrint_IsPresent { get { return ContainsData(AUTOPRINT_KEY) && IsString(AUTOPRINT_KEY); } }
        /// <summary>
        /// Every flag here is ON/OFF; the value is upper-cased before comparing, so "off" reads
        /// false, while any other word such as "Y" throws ArgumentException.
        /// </summary>
        public bool AutoPrint { get { return Parse_boolean(AUTOPRINT_KEY, "ON", "OFF"); } }
        public bool CardReadDirection_IsPresent { get { return ContainsData(CARD_READ_DIRECTION_KEY) && IsString(CARD_READ_DIRECTION_KEY); } }
        /// <summary>
        /// Returned as raw text with no check of its contents; null when DIR is absent.
        /// </summary>
        public string CardReadDirection { get { return Parse_string(CARD_READ_DIRECTION_KEY); } }
        public bool Enabled_IsPresent { get { return ContainsData(ENABLED_KEY) && IsString(ENABLED_KEY); } }
        public bool Enabled { get { return Parse_boolean(ENABLED_KEY, "ON", "OFF"); } }
        public bool AutoSend_IsPresent { get { return ContainsData(AUTOSEND_KEY) && IsString(AUTOSEND_KEY); } }
        public bool AutoSend { get { return Parse_boolean(AUTOSEND_KEY, "ON", "OFF"); } }
        public bool Track1Enabled_IsPresent { get { return ContainsData(TRACK1_ENABLED_KEY) && IsString(TRACK1_ENABLED_KEY); } }
        public bool Track1Enabled { get { return Parse_boolean(TRACK1_ENABLED_KEY, "ON", "OFF"); } }
        public bool Track2Enabled_IsPresent { get { return ContainsData(TRACK2_ENABLED_KEY) && IsString(TRACK2_ENABLED_KEY); } }
        public bool Track2Enabled { get { return Parse_boolean(TRACK2_ENABLED_KEY, "ON", "OFF"); } }
        public bool Track3Enabled_IsPresent { get { return ContainsData(TRACK3_ENABLED_KEY) && IsString(TRACK3_ENABLED_KEY); } }
        public bool Track3Enabled { get { return Parse_boolean(TRACK3_ENABLED_KEY, "ON", "OFF"); } }

        // Constants Definition
        private const string AUTOPRINT_KEY = "A";
        /// <summary>
        /// Keys can be longer than one letter, because the whole text before the ':' in each pair
        /// is matched as the key.
        /// </summary>
        private const string CARD_READ_DIRECTION_KEY = "DIR";
        private const string ENABLED_KEY = "EN";
        private const string AUTOSEND_KEY = "S";
        private const string TRACK1_ENABLED_KEY = "T1";
        private const string TRACK2_ENABLED_KEY = "T2";
        private const string TRACK3_ENABLED_KEY = "T3";

        public MagneticCardConfiguration()
            : base() {
            m_QueryDescription = "Magnetic Card Configuration";
            m_Query = "{MC?}";
            m_QueryResponseHeader = "{MC!";

            // Add Names of all parameters returned
            AddName(AUTOPRINT_KEY, "Auto Print");
            AddName(CARD_READ_DIRECTION_KEY, "Card Read Direction");
            AddName(ENABLED_KEY, "Enabled");
            AddName(AUTOSEND_KEY, "Auto Send");
            AddName(TRACK1_ENABLED_KEY, "Track 1 Enabled");
            AddName(TRACK2_ENABLED_KEY, "Track 2 Enabled");
            AddName(TRACK3_ENABLED_KEY, "Track 3 Enabled");
        }
    }
}
