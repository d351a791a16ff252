using System;
using System.Collections.Generic;

namespace AlveZo.Printer.Configuration {
    /// <summary>
    /// Holds the data of one file entry reported by the printer
    /// </summary>
    public class AvalancheFileData : PrinterData {
        /// <summary>
        /// Flag data Supported or not
        /// </summary>
        public string Flags { get { return this.Parse_string("F"); } }
        /// <summary>
        /// Flag Is Present
        /// </summary>
        public bool Flags_IsPresent { get { return this.ContainsData("F") && this.IsString("F"); } }
        /// <summary>
        /// Name parameter for data responses Supported or not
        /// </summary>
        public string Name { get { return this.Parse_string("N"); } }
        /// <summary>
        /// Name Is Present
        /// </summary>
        public bool Name_IsPresent { get { return this.ContainsData("N") && this.IsString("N"); } }
        /// <summary>
        /// Size parameter for data responses Supported or not
        /// </summary>
        public long Size { get { return this.Parse_long("S"); } }
        /// <summary>
        /// Size Is Present
        /// </summary>
        public bool Size_IsPresent { get { return this.ContainsData("S") && this.IsInteger("S"); } }
        /// <summary>
        /// Constructor for a AvalancheFileData printer state
        /// </summary>
        public AvalancheFileData() {
            // File entries are never queried on their own, so the query and header stay empty;
            // they are only filled by Parse.
            m_QueryDescription = "AvalancheFileData";
            m_Query = "";
            m_QueryResponseHeader = "";
            AddName("F", "Flags");
            AddName("N", "Name");
            AddName("S", "Size");
        }
        /// <summary>
        /// Splits on ';' and makes one entry per piece, so "a;b" gives two entries; empty pieces,
        /// such as after a trailing ';', and empty or null text give no entries.
        /// </summary>
        internal static List<AvalancheFileData> Parse(string text) {
            List<AvalancheFileData> fileList = new List<AvalancheFileData>();
            if (string.IsNullOrEmpty(text))
                return fileList;
            string[] list = text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string record in list) {
                AvalancheFileData item = new AvalancheFileData();
                // Surrounding whitespace is trimmed so each record parses the same whatever
                // spacing the printer uses between entries.
                item.Update(record.Trim());
                fileList.Add(item);
            }
            return fileList;
        }
    }
}
