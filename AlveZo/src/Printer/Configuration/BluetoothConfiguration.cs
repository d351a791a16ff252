/*
 * Reads the printer's Bluetooth settings through the {BL?} query, and the inherited PrinterState
 * parsing splits the reply body after {BL!} into key:value pairs on ';'. The constructor registers
 * each key with its description, and ToString and QueryResults list the known keys in that
 * registration order. Flags are decoded by Parse_boolean, which upper-cases the reply and throws
 * ArgumentException on anything but the two given words, so a Y/N getter that reads "X" throws
 * rather than returning false. Text getters return null and number getters 0 when their key is
 * missing.
 */
namespace AlveZo.Printer.Configuration {
    public class BluetoothConfiguration : PrinterState {
        // Parameters
        public bool Authentication_IsPresent { get { return ContainsData(AUTHENTICATION_KEY) && IsString(AUTHENTICATION_KEY); } }
        public bool Authentication { get { return Parse_boolean(AUTHENTICATION_KEY, "Y", "N"); } }
        public bool BluetoothAddress_IsPresent { get { return ContainsData(BLUETOOTH_ADDRESS_KEY) && IsString(BLUETOOTH_ADDRESS_KEY); } }
        /// <summary>
        /// Only the first ':' separates key from value, so AD:00:11:22 yields "00:11:22"; a value
        /// cannot hold ';' or '}', because either one ends it.
        /// </summary>
        public string BluetoothAddress { get { return Parse_string(BLUETOOTH_ADDRESS_KEY); } }
        public bool Bondable_IsPresent { get { return ContainsData(BONDABLE_KEY) && IsString(BONDABLE_KEY); } }
        public bool Bondable { get { return Parse_boolean(BONDABLE_KEY, "Y", "N"); } }
        public bool Connectable_IsPresent { get { return ContainsData(CONNECTABLE_KEY) && IsString(CONNECTABLE_KEY); } }
        public bool Connectable { get { return Parse_boolean(CONNECTABLE_KEY, "Y", "N"); } }
        public bool DeviceClass_IsPresent { get { return ContainsData(DEVICE_CLASS_KEY) && IsString(DEVICE_CLASS_KEY); } }
        public string DeviceClass { get { return Parse_string(DEVICE_CLASS_KEY); } }
        public bool Discoverable_IsPresent { get { return ContainsData(DISCOVERABLE_KEY) && IsString(DISCOVERABLE_KEY); } }
        public bool Discoverable { get { return Parse_boolean(DISCOVERABLE_KEY, "Y", "N"); } }
        public bool Encryption_IsPresent { get { return ContainsData(ENCRYPTION_KEY) && IsString(ENCRYPTION_KEY); } }
        public bool Encryption { get { return Parse_boolean(ENCRYPTION_KEY, "Y", "N"); } }
        public bool FriendlyName_IsPresent { get { return ContainsData(FRIENDLYNAME_KEY) && IsString(FRIENDLYNAME_KEY); } }
        public string FriendlyName { get { return Parse_string(FRIENDLYNAME_KEY); } }
        public bool InactivityTimeout_IsPresent { get { return ContainsData(INACTIVITYTIMEOUT_KEY) && IsInteger(INACTIVITYTIMEOUT_KEY); } }
        /// <summary>
        /// Parse_long reads the leading digits and signs through int.Parse, so I:300s gives 300,
        /// while a number outside the int range gives 0 and also makes InactivityTimeout_IsPresent
        /// false.
        /// </summary>
        public long InactivityTimeout { get { return Parse_long(INACTIVITYTIMEOUT_KEY); } }
        public bool Passkey_IsPresent { get { return ContainsData(PASSKEY_KEY) && IsString(PASSKEY_KEY); } }
        /// <summary>
        /// Passkey is decoded as a Y/N flag, not returned as text.
        /// </summary>
        public bool Passkey { get { return Parse_boolean(PASSKEY_KEY, "Y", "N"); } }
        public bool Profile_IsPresent { get { return ContainsData(PROFILE_KEY) && IsString(PROFILE_KEY); } }
        public string Profile { get { return Parse_string(PROFILE_KEY); } }
        public bool Power_IsPresent { get { return ContainsData(POWER_KEY) && IsString(POWER_KEY); } }
        /// <summary>
        /// Unlike the other flags here, Power expects ON or OFF; "on" still reads true because the
        /// value is upper-cased first.
        /// </summary>
        public bool Power { get { return Parse_boolean(POWER_KEY, "ON", "OFF"); } }
        public bool ServiceName_IsPresent { get { return ContainsData(SERVICENAME_KEY) && IsString(SERVICENAME_KEY); } }
        public string ServiceName { get { return Parse_string(SERVICENAME_KEY); } }
        public bool WatchdogPeriod_IsPresent { get { return ContainsData(WATCHDOGPERIOD_KEY) && IsInteger(WATCHDOGPERIOD_KEY); } }
        public long WatchdogPeriod { get { return Parse_long(WATCHDOGPERIOD_KEY); } }

        // Constants Definition
        private const string AUTHENTICATION_KEY = "A";
        private const string BLUETOOTH_ADDRESS_KEY = "AD";
        private const string BONDABLE_KEY = "B";
        private const string CONNECTABLE_KEY = "C";
        private const string DEVICE_CLASS_KEY = "CL";
        private const string DISCOVERABLE_KEY = "D";
        private const string ENCRYPTION_KEY = "E";
        private const string FRIENDLYNAME_KEY = "F";
        private const string INACTIVITYTIMEOUT_KEY = "I";
        private const string PASSKEY_KEY = "P";
        private const string PROFILE_KEY = "PR";
        private const string POWER_KEY = "PWR";
        private const string SERVICENAME_KEY = "SN";
        private const string WATCHDOGPERIOD_KEY = "W";

        public BluetoothConfiguration()
            : base() {

            m_QueryDescription = "Bluetooth Configuration";
            // The query is stored without its ESC prefix, which the inherited Query property adds
            // when it is sent.
            m_Query = "{BL?}";
            m_QueryResponseHeader = "{BL!";

            // Add Names of all parameters returned
            AddName(AUTHENTICATION_KEY, "Authentication");
            // AddName adds to a Dictionary, so registering the same key twice throws.
            AddName(BLUETOOTH_ADDRESS_KEY, "Bluetooth Address");
            AddName(BONDABLE_KEY, "Bondable");
            AddName(CONNECTABLE_KEY, "Connectable");
            AddName(DEVICE_CLASS_KEY, "DeviceClass");
            AddName(DISCOVERABLE_KEY, "Discoverable");
            AddName(ENCRYPTION_KEY, "Encryption");
            AddName(FRIENDLYNAME_KEY, "Friendly Name");
            AddName(INACTIVITYTIMEOUT_KEY, "Inactivity Timeout");
            AddName(PASSKEY_KEY, "Passkey");
            AddName(PROFILE_KEY, "Profile");
            AddName(POWER_KEY, "Power");
            AddName(SERVICENAME_KEY, "Service Name");
            AddName(WATCHDOGPERIOD_KEY, "Watchdog Period");
        }

    }
}
