/*
 * Reads the card reader's LED and smart card state through the {RS?} query; the inherited
 * PrinterState parsing splits the reply body after {RS!} into key:value pairs on ';', and the
 * getters read those pairs back.
 */
namespace AlveZo.Printer.Configuration {
    public class CardReaderStatus : PrinterState {
        // Parameters
        public bool GreenLEDStatus_IsPresent { get { return ContainsData(GREEN_LED_STATUS_KEY) && IsString(GREEN_LED_STATUS_KEY); } }
        /// <summary>
        /// LED states come back as the raw text, or as null when G is absent.
        /// </summary>
        public string GreenLEDStatus { get { return Parse_string(GREEN_LED_STATUS_KEY); } }
        public bool SmartCardPowerEnabled_IsPresent { get { return ContainsData(SMART_CARD_POWER_ENABLED_KEY) && IsString(SMART_CARD_POWER_ENABLED_KEY); } }
        /// <summary>
        /// The two smart card flags use 1 and 0 rather than Y/N; any other value, such as "2",
        /// makes the getter throw ArgumentException, and an absent key reads false.
        /// </summary>
        public bool SmartCardPowerEnabled { get { return Parse_boolean(SMART_CARD_POWER_ENABLED_KEY, "1", "0"); } }
        public bool RedLEDStatus_IsPresent { get { return ContainsData(RED_LED_STATUS_KEY) && IsString(RED_LED_STATUS_KEY); } }
        public string RedLEDStatus { get { return Parse_string(RED_LED_STATUS_KEY); } }
        public bool SmartCardPresent_IsPresent { get { return ContainsData(SMART_CARD_PRESENT_KEY) && IsString(SMART_CARD_PRESENT_KEY); } }
        public bool SmartCardPresent { get { return Parse_boolean(SMART_CARD_PRESENT_KEY, "1", "0"); } }

        // Constants Definition
        private const string GREEN_LED_STATUS_KEY = "G";
        private const string SMART_CARD_POWER_ENABLED_KEY = "P";
        private const string RED_LED_STATUS_KEY = "R";
        private const string SMART_CARD_PRESENT_KEY = "S";

        public CardReaderStatus()
            : base() {

            m_QueryDescription = "Card Reader Status";
            m_Query = "{RS?}";
            m_QueryResponseHeader = "{RS!";

            // Add Names of all parameters returned
            AddName(GREEN_LED_STATUS_KEY, "Green LED Status");
            AddName(SMART_CARD_POWER_ENABLED_KEY, "Smart Card Power Enabled");
            AddName(RED_LED_STATUS_KEY, "Red LED Status");
            AddName(SMART_CARD_PRESENT_KEY, "Smart Card Present");
        }
    }
}
