/*
 * Stores one printer query and its parsed reply as named text values, and turns them into typed
 * results and readable listings. Subclasses set m_Query, m_QueryDescription and
 * m_QueryResponseHeader and register their keys with AddName in their constructors. Update then
 * runs the virtual QuerySettings on a reply and replaces the current values, which the protected
 * Parse_ and Is helpers and QueryResult then read. Registered keys are listed in registration
 * order, and keys found in the reply but never registered are kept and listed after them as
 * unknown.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using System.Globalization;

namespace AlveZo.Printer.Configuration {
    public abstract class PrinterData {
        protected class NameValue {
            /// <summary>
            /// Pairs a reply key with its raw, untrimmed value text.
            /// </summary>
            public NameValue(string name, string value) { m_Name = name; m_Value = value; }

            public string Name { get { return m_Name; } }
            public string Value { get { return m_Value; } }

            public string m_Name;
            public string m_Value;
        }

        /// <summary>
        /// m_Query is stored without the escape character and gets it prefixed here each time, so
        /// {BT?} is sent as ESC followed by {BT?}.
        /// </summary>
        public string Query { get { return AlveZo.Printer.Document.ESC + m_Query; } }
        public string QueryDescription { get { return m_QueryDescription; } }

        /// <summary>
        /// True once the last Update parsed at least one pair; a reply without the expected header
        /// leaves it false.
        /// </summary>
        public virtual bool Valid { get { return m_NameValuePairs_Queried.Count > 0; } }

        public void Update(string responseString) {
            // If QuerySettings throws, on a duplicate key for example, neither dictionary changes,
            // so the previous values stay readable.
            m_NameValuePairs_Queried = QuerySettings(responseString);

            // Update previous settings dictionary to current settings dictionary
            m_NameValuePairs_Current.Clear();
            // Current is rebuilt from the queried pairs rather than merged into, so a key missing
            // from the new reply no longer reads as present.
            foreach (string name in m_NameValuePairs_Queried.Keys) {
                m_NameValuePairs_Current.Add(name, m_NameValuePairs_Queried[name]);
            }
        }

        public string QueryResult(string name) {
            // Returns null for an absent key instead of throwing.
            string value = null;
            if (m_NameValuePairs_Current.ContainsKey(name)) {
                value = m_NameValuePairs_Current[name].Value;
            }
            return value;
        }

        public virtual List<string> QueryResults() {
            // Unknown keys are numbered from 1 in the dictionary's enumeration order, so two
            // unregistered keys appear as Unknown1 and Unknown2 after all the known ones.
            int unknownNameCount = 1;
            List<string> outputList = new List<string>();
            // Iterate settings and add formatted text to output (Exclude unknown parameter values)
            foreach (string name in m_NamesOrder) {
                if (m_NameValuePairs_Current.ContainsKey(name)) {
                    outputList.Add(string.Format("{0}\t{1}", name, m_NameValuePairs_Current[name].Value));
                }
            }

            // Iterate settings and add formatted text to output ONLY unknown parameter values
            foreach (NameValue nameValue in m_NameValuePairs_Current.Values) {
                if (!m_Names.ContainsKey(nameValue.Name)) {
                    outputList.Add(string.Format("Unknown{0}\t{1}", unknownNameCount++, nameValue.Value));
                }
            }

            return outputList;
        }

        public override string ToString() {
            return ToString("L");
        }

        public virtual string ToString(string format) {
            string output = "";
            string outputExtraParameters = "";

            // Long format contains text descriptions
            if (format == "L") {
                // With format L each known key is shown as description(key): value, for example
                // Power Source(PS): A.
                output += m_QueryDescription + "\n";
                // Iterate settings and add formatted text to output (Exclude unknown parameter values)
                foreach (string name in m_NamesOrder) {
                    if (m_NameValuePairs_Current.ContainsKey(name)) {
                        output += string.Format("\t{0}({1}): {2}\n", m_Names[name], m_NameValuePairs_Current[name].Name, m_NameValuePairs_Current[name].Value);
                    }
                }

                // Iterate settings and add formatted text to output ONLY unknown parameter values
                foreach (NameValue nameValue in m_NameValuePairs_Current.Values) {
                    if (!m_Names.ContainsKey(nameValue.Name)) {
                        outputExtraParameters += string.Format("\t*** Unknown Parameter({0}): {1}\n", nameValue.Name, nameValue.Value);
                    }
                }

                // Short format contains only name and value pairs
            } else if (format == "S") {
                // Iterate settings and add formatted text to output (Exclude unknown parameter values)
                foreach (string name in m_NamesOrder) {
                    if (m_NameValuePairs_Current.ContainsKey(name)) {
                        // A class whose single key is the empty string prints just the value.
                        if(name != "")
                            output += string.Format("{0}: {1}\n", m_NameValuePairs_Current[name].Name, m_NameValuePairs_Current[name].Value);
                        else
                            output += string.Format("{0}\n", m_NameValuePairs_Current[name].Value);
                    }
                }

                // Iterate settings and add formatted text to output ONLY unknown parameter values
                foreach (NameValue nameValue in m_NameValuePairs_Current.Values) {
                    if (!m_Names.ContainsKey(nameValue.Name)) {
                        outputExtraParameters += string.Format("{0}: {1}\n", nameValue.Name, nameValue.Value);
                    }
                }
            } else {
                // Any other format, including lowercase l or s, throws.
                throw new ArgumentOutOfRangeException("ToString parameter must be 'L' or 'S'");
            }

            return output + outputExtraParameters;
        }

        public override bool Equals(object that) {
            try {
                // Equality compares the long listing text, which holds the description and every
                // value; a null argument throws inside the try, so the method returns false.
                return this.ToString() == that.ToString();
            } catch {
                return false;
            }
        }

        public override int GetHashCode() {
            // Hashes the same text that Equals compares, so equal objects hash alike.
            return this.ToString().GetHashCode();
        }


        /// <summary>
        /// The base parser does no header trimming and splits pairs on ',', so BT:1,X:2 yields BT=1
        /// and X=2; PrinterState overrides it for query replies.
        /// </summary>
        protected virtual Dictionary<string, NameValue> QuerySettings(string queryResults) {
            Dictionary<string, NameValue> settingsPairs = new Dictionary<string, NameValue>();

            // Setup Regular Expression
            Regex nameValueRegex = new Regex(@"(?<name>[^:]+):(?<value>[^,]*),*", RegexOptions.Singleline);
            for (Match match = nameValueRegex.Match(queryResults); match.Success; match = match.NextMatch()) {
                // Get name and value from matched text
                string name = match.Groups["name"].ToString();
                string value = match.Groups["value"].ToString();
                // Validate name and value. Throw exception if name is duplicate. Just leave value alone.
                if (settingsPairs.ContainsKey(name)) {
                    // A key seen twice in one reply aborts the whole parse, and Update lets the
                    // exception propagate.
                    throw new Exception(string.Format("Duplicate parameter '{0}' found in query '{1}': {2}", name, m_Query, queryResults));
                }
                if (m_Names.ContainsKey(name)) {
                    settingsPairs.Add(name, new NameValue(name, value));
                } else {
                    settingsPairs.Add(name, new NameValue(name, value));
                }
            }

            return settingsPairs;
        }

        protected void AddName(string parameter, string description) {
            // Dictionary.Add throws on a repeated key, so each key can be registered only once;
            // the list keeps the registration order that the listings use.
            m_Names.Add(parameter, description);
            m_NamesOrder.Add(parameter);
        }

        protected bool ContainsData(string parameter) {
            return m_NameValuePairs_Current.ContainsKey(parameter);
        }

        /// <summary>
        /// The key must be present, because the indexer throws otherwise; this is why every
        /// _IsPresent getter checks ContainsData first with &amp;&amp;.
        /// </summary>
        protected bool IsInteger(string name) {
            int pos = 0;
            string value = m_NameValuePairs_Current[name].Value.Trim();
            // Consume 0-9 or '-' or '+' and then Parse that setting for an integer
            while (pos < value.Length) {
                // Only the leading run is tested, so 12ab passes as 12, abc fails, and 1+2 fails
                // because int.Parse rejects the run.
                if ((value[pos] >= '0' && value[pos] <= '9') || value[pos] == '-' || value[pos] == '+') { pos++; } else { break; }
            }
            // If no integer then return default value
            if (pos == 0) { return false; }
            try {
                // int.Parse also fails above 2147483647, so such values report false here, just as
                // Parse_long reads them as 0.
                int.Parse(value.Substring(0, pos));
            } catch {
                // Exception, so return default value
                return false;
            }
            return value != null && value.Length > 0;
        }

        protected bool IsDouble(string name) {
            int pos = 0;
            string value = m_NameValuePairs_Current[name].Value.Trim();
            // Consume 0-9 or '-' or '+' or '.' and then Parse that setting for a double
            while (pos < value.Length) {
                if ((value[pos] >= '0' && value[pos] <= '9') || value[pos] == '-' || value[pos] == '+' || value[pos] == '.') { pos++; } else { break; }
            }
            // If no double then return default value
            if (pos == 0) { return false; }
            try {
                // Invariant culture makes '.' the decimal point whatever the system locale, so
                // 3.7V passes as 3.7 while 1.2.3 fails.
                double.Parse(value.Substring(0, pos), CultureInfo.InvariantCulture);
            } catch {
                // Exception, so return default value
                return false;
            }
            return value != null && value.Length > 0;
        }

        protected bool IsString(string name) {
            // An empty value, as in the reply pair CH:, counts as not present; the key itself must
            // exist.
            string value = m_NameValuePairs_Current[name].Value;
            return value != null && value.Length > 0;
        }

        protected bool Parse_boolean(string name, string trueValue, string falseValue) {
            // A missing key returns false rather than throwing.
            bool result = false;
            if (m_NameValuePairs_Current.ContainsKey(name)) {
                // The value is upper-cased but not trimmed, so callers must pass uppercase
                // trueValue and falseValue; y reads true for Y/N, while " Y" throws.
                string value = m_NameValuePairs_Current[name].Value.ToUpper();

                if (value == trueValue) { result = true;
                } else if (value == falseValue) { result = false;
                } else { throw new ArgumentException(string.Format("Boolean value should have been \"{0}\" or \"{1}\" but instead was \"{2}\".", trueValue, falseValue, value)); }

            }
            return result;
        }

        protected long Parse_long(string name) {
            long result = 0;
            if (m_NameValuePairs_Current.ContainsKey(name)) {
                string value = m_NameValuePairs_Current[name].Value.Trim();

                // Find end of numerical characters
                int pos = 0;
                while (pos < value.Length) {
                    // The scan stops at the first character that is not a digit or sign; if none
                    // is found, the empty Substring makes int.Parse throw and 0 is kept.
                    if ((value[pos] >= '0' && value[pos] <= '9') || value[pos] == '-' || value[pos] == '+') { pos++; } else { break; }
                }

                try {
                    result = int.Parse(value.Substring(0, pos));
                } catch {
                    // Do nothing, leave default value
                }
            }
            return result;
        }

        protected double Parse_double(string name) {
            double result = 0;
            if (m_NameValuePairs_Current.ContainsKey(name)) {
                string value = m_NameValuePairs_Current[name].Value.Trim();

                // Find end of numeric characters
                int pos = 0;
                while (pos < value.Length) {
                    // Uses the same scan as IsDouble, so the two agree: 25.5C gives 25.5, and an
                    // unparsable run gives 0.
                    if ((value[pos] >= '0' && value[pos] <= '9') || value[pos] == '-' || value[pos] == '+' || value[pos] == '.') { pos++; } else { break; }
                }

                try {
                    result = double.Parse(value.Substring(0, pos), CultureInfo.InvariantCulture);
                } catch {
                    // Do nothing, leave default values
                }
            }
            return result;
        }

        protected string Parse_string(string name) {
            // Null marks an absent key; a present empty value is returned as the empty string.
            string result = null;
            if (m_NameValuePairs_Current.ContainsKey(name)) {
                result = m_NameValuePairs_Current[name].Value; 
            }
            return result;
        }

        protected List<string> Parse_stringlist(string text) {
            List<string> strings = new List<string>();
            return strings;
        }

        protected string m_Query;
        protected string m_QueryDescription;
        protected string m_QueryResponseHeader;
        /// <summary>
        /// Maps each registered key to its description; keys outside this map are treated as
        /// unknown in the listings.
        /// </summary>
        protected Dictionary<string, string> m_Names = new Dictionary<string, string>(); 
        private List<string> m_NamesOrder = new List<string>();
        /// <summary>
        /// Queried holds the pairs from the last parse, and Current holds the copy that every
        /// getter and listing reads.
        /// </summary>
        private Dictionary<string, NameValue> m_NameValuePairs_Queried = new Dictionary<string, NameValue>();
        private Dictionary<string, NameValue> m_NameValuePairs_Current = new Dictionary<string, NameValue>();
    }
}
