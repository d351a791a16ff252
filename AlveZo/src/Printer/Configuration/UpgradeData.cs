using System;

namespace AlveZo.Printer.Configuration
{
    public class UpgradeData : PrinterState
    {
        #region .: Constructors :.

        public UpgradeData()
            : base()
        {
            m_QueryDescription = "Upgrade Data";
            m_Query = "{CU?}";
            m_QueryResponseHeader = "{CU!";
            AddName("F", "Path and File");
            AddName("I", "Server IP Address");
            AddName("P", "Server Port");
            AddName("T", "Data Type");
            AddName("V", "Upgrade Package Version");
        }

        #endregion

        #region .: Properties :.

        public bool PathAndFile_IsPresent
        {
            get { return ContainsData("F") && IsString("F"); }
        }
        public String PathAndFile
        {
            get { return Parse_string("F"); }
        }
        public bool ServerIPAddress_IsPresent
        {
            get { return ContainsData("I") && IsString("I"); }
        }
        public String ServerIPAddress
        {
            get { return Parse_string("I"); }
        }
        public bool ServerPort_IsPresent
        {
            // Presence here needs IsInteger rather than IsString, to match the Parse_long getter
            // below; the same holds for T.
            get { return ContainsData("P") && IsInteger("P"); }
        }
        public long ServerPort
        {
            get { return Parse_long("P"); }
        }
        public bool DataType_IsPresent
        {
            get { return ContainsData("T") && IsInteger("T"); }
        }
        public long DataType
        {
            get { return Parse_long("T"); }
        }
        public bool Version_IsPresent
        {
            get { return ContainsData("V") && IsString("V"); }
        }
        public String Version
        {
            get { return Parse_string("V"); }
        }

        #endregion
    }
}
