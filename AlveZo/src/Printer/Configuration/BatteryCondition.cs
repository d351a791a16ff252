/*
 * Reads the printer's battery state. The constructor registers the {BT?} query, its expected {BT!}
 * reply header and the keys it knows, and after an inherited Update call each property reads its
 * value back out of the parsed reply. The inherited PrinterState parsing keeps the text between
 * the header and the first '}' and splits it into key:value pairs on ';', so {BT!CH:Y;PS:A;T:25.5}
 * gives CH=Y, PS=A and T=25.5. Check each _IsPresent getter before its value getter, because the
 * value getters fall back to false, Unset or 0 when a key is absent.
 */
namespace AlveZo.Printer.Configuration {
    public class BatteryCondition : PrinterState {
        /// <summary>
        /// The named members hold the ASCII codes of the reply letters, so DCOverBattery is 65; the
        /// PowerSource getter below never yields Unknown.
        /// </summary>
        public enum PowerSourceValue { Unset = -2, Unknown = -1, DCOverBattery = (byte)'A', BatteryOverDC = (byte)'B', BatteryEliminator = (byte)'C' } ;

        // Parameters
        public bool ChargerConnected_IsPresent { get { return ContainsData(CHARGER_CONNECTED_KEY) && IsString(CHARGER_CONNECTED_KEY); } }
        public bool ChargerConnected { get { return Parse_boolean(CHARGER_CONNECTED_KEY, "Y", "N"); } }
        public bool PowerSource_IsPresent { get { return ContainsData(POWER_SOURCE_KEY) && IsString(POWER_SOURCE_KEY); } }
        public PowerSourceValue PowerSource { 
            get { 
                PowerSourceValue result = PowerSourceValue.Unset;
                if (ContainsData(POWER_SOURCE_KEY)) {
                    // The raw value is compared case-sensitively and without trimming, so "a", "
                    // A" or a missing PS key all leave the result at Unset.
                    if (QueryResult(POWER_SOURCE_KEY) == "A") { result = PowerSourceValue.DCOverBattery; }
                    else if (QueryResult(POWER_SOURCE_KEY) == "B") { result = PowerSourceValue.BatteryOverDC; }
                    else if (QueryResult(POWER_SOURCE_KEY) == "C") { result = PowerSourceValue.BatteryEliminator; }
                    else { result = PowerSourceValue.Unset; }
                }
                return result;
            } 
        }
        public bool BatteryTemperature_IsPresent { get { return ContainsData(BATTERY_TEMP_KEY) && IsDouble(BATTERY_TEMP_KEY); } }
        /// <summary>
        /// Parse_double takes the leading run of digits, signs and dots, so T:25.5C gives 25.5; an
        /// absent or unparsable value gives 0, which only BatteryTemperature_IsPresent tells apart
        /// from a real zero.
        /// </summary>
        public double BatteryTemperature { get { return Parse_double(BATTERY_TEMP_KEY); } }
        public bool VoltageBatterySingle_IsPresent { get { return ContainsData(VOLTAGE_BATTERY_SINGLE_KEY) && IsDouble(VOLTAGE_BATTERY_SINGLE_KEY); } }
        public double VoltageBatterySingle { get { return Parse_double(VOLTAGE_BATTERY_SINGLE_KEY); } }
        public bool VoltageBattery1_IsPresent { get { return ContainsData(VOLTAGE_BATTERY_1_KEY) && IsDouble(VOLTAGE_BATTERY_1_KEY); } }
        public double VoltageBattery1 { get { return Parse_double(VOLTAGE_BATTERY_1_KEY); } }
        public bool VoltageBattery2_IsPresent { get { return ContainsData(VOLTAGE_BATTERY_2_KEY) && IsDouble(VOLTAGE_BATTERY_2_KEY); } }
        public double VoltageBattery2 { get { return Parse_double(VOLTAGE_BATTERY_2_KEY); } }
        public bool VoltageBatteryEliminator_IsPresent { get { return ContainsData(VOLTAGE_BATTERY_ELIMINATOR_KEY) && IsDouble(VOLTAGE_BATTERY_ELIMINATOR_KEY); } }
        public double VoltageBatteryEliminator { get { return Parse_double(VOLTAGE_BATTERY_ELIMINATOR_KEY); } }

        // Constants Definition
        private const string CHARGER_CONNECTED_KEY = "CH";
        private const string POWER_SOURCE_KEY = "PS";
        private const string BATTERY_TEMP_KEY = "T";
        private const string VOLTAGE_BATTERY_SINGLE_KEY = "V";
        private const string VOLTAGE_BATTERY_1_KEY = "V1";
        private const string VOLTAGE_BATTERY_2_KEY = "V2";
        private const string VOLTAGE_BATTERY_ELIMINATOR_KEY = "VE";

        public BatteryCondition()
            : base() {

            m_QueryDescription = "Battery Condition";
            m_Query = "{BT?}";
            m_QueryResponseHeader = "{BT!";

            // Add Names of all parameters returned
            AddName(CHARGER_CONNECTED_KEY, "Charger Connected");
            AddName(POWER_SOURCE_KEY, "Power Source");
            AddName(BATTERY_TEMP_KEY, "Battery Temperature");
            AddName(VOLTAGE_BATTERY_SINGLE_KEY, "Voltage Battery Single");
            AddName(VOLTAGE_BATTERY_1_KEY, "Voltage Battery 1");
            AddName(VOLTAGE_BATTERY_2_KEY, "Voltage Battery 2");
            AddName(VOLTAGE_BATTERY_ELIMINATOR_KEY, "Voltage Battery Eliminator");
        }

    }
}
