using System.Collections.Generic;
using System.Text.RegularExpressions;
using AlveZo.Connection;
using System;

namespace AlveZo.Printer.Configuration {
    /// <summary>
    /// A query whose reply is framed as header + body + "}" and read back over a connection.
    /// </summary>
    public abstract class PrinterState : PrinterData {
        public void Update(ConnectionBase connection, int timeout) {
            // Stale bytes are dropped first so the reply read next belongs to this query.
            connection.ClearReadBuffer();
            connection.Write(this.Query);
            // Reads up to the closing brace or until the timeout.
            Update(connection.Read("}", timeout));
        }


        protected override Dictionary<string, NameValue> QuerySettings(string responseText) {
            Dictionary<string, NameValue> settingsPairs = new Dictionary<string, NameValue>();

            // A NAK to the magnetic read query is turned into a reply with three empty tracks, so
            // the object still reports those tracks.
            if (m_Query == "{MR?}" && responseText.IndexOf(m_QueryResponseHeader) == -1 && responseText.IndexOf("{N}") != -1) {
                // Special case when {MR?} is NAKed.  When this occurs we want to pretend that a Query response came in and return that instead.
                responseText = "{MR!T1:|T2:|T3:}";
            }

            // Find and trim off both the header and uneccessary text at front of string.
            int startPosition = responseText.IndexOf(m_QueryResponseHeader);
            // No header means the reply is for another query; an empty result makes Valid false.
            if (startPosition == -1) { return settingsPairs; }
            responseText = responseText.Substring(startPosition + m_QueryResponseHeader.Length);

            // Find and trim off everything at end of the string that's uneccessary
            int endPosition = responseText.IndexOf("}");
            if (endPosition == -1) { return settingsPairs; }
            responseText = responseText.Substring(0, endPosition);

            // Check for existance of any supported names and if none then just save the entire string
            if (m_Names.ContainsKey("")) {
                settingsPairs.Add("", new NameValue("", responseText));

            } else {
                Regex nameValueRegex;

                // Special case for MagneticReadMode
                if (m_Query == "{MR?}") {
                    // This reply separates pairs with '|' rather than ';'.
                    nameValueRegex = new Regex(@"(?<name>[^:]+):(?<value>[^|]*)\|*", RegexOptions.Singleline);
                } else {  // Other items use name,value pairs
                    nameValueRegex = new Regex(@"(?<name>[^:]+):(?<value>[^;]*);*", RegexOptions.Singleline);
                }
                for (Match match = nameValueRegex.Match(responseText); match.Success; match = match.NextMatch()) {
                    // Get name and value from matched text
                    string name = match.Groups["name"].ToString();
                    string value = match.Groups["value"].ToString();
                    // Validate name and value. Throw exception if name is duplicate. Just leave value alone.
                    if (settingsPairs.ContainsKey(name)) {
                        throw new Exception(string.Format("Duplicate parameter '{0}' found in query '{1}': {2}", name, m_Query, responseText));
                    }
                    if (m_Names.ContainsKey(name)) {
                        settingsPairs.Add(name, new NameValue(name, value));
                    } else {
                        settingsPairs.Add(name, new NameValue(name, value));
                    }
                }
            }

            return settingsPairs;
        }
    }
}
