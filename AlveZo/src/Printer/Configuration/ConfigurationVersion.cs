/*
 * Exposes the configuration version reply as two string fields, T and V, each with a presence
 * check and a getter, set up with the {CV?} query and the {CV!} reply header.
 */
using System;

namespace AlveZo.Printer.Configuration
{
    public class ConfigurationVersion : PrinterState
    {
        #region .: Constructors :.

        public ConfigurationVersion()
            : base()
        {
            m_QueryDescription = "Configuration Version";
            m_Query = "{CV?}";
            m_QueryResponseHeader = "{CV!";
            AddName("T", "Upgrade Type");
            AddName("V", "Upgrade Version");
        }

        #endregion

        #region .: Properties :.

        /// <summary>
        /// True only when T holds data that passes the IsString check; the getter below reads it
        /// without that check.
        /// </summary>
        public bool UpgradeType_IsPresent
        {
            get { return ContainsData("T") && IsString("T"); }
        }
        public String UpgradeType
        {
            get { return Parse_string("T"); }
        }
        public bool UpgradeVersion_IsPresent
        {
            get { return ContainsData("V") && IsString("V"); }
        }
        public String UpgradeVersion
        {
            get { return Parse_string("V"); }
        }

        #endregion
    }
}
