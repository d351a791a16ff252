namespace AlveZo.Printer.Configuration
{
    /// <summary>
    /// This class contains the information that comprises the printer Magnetic Card Data
    /// </summary>
    public class MagneticCardData : PrinterState
    {
        #region Properties

        /// <summary>
        /// Indicates if the value in the Track1Data is set
        /// </summary>
        public bool Track1Data_IsPresent
        {
            // All three tracks are plain strings; a track the reader did not return simply reads
            // as not present.
            get { return ContainsData("T1") && IsString("T1"); }
        }

        /// <summary>
        /// Gets the Magnetic Card Reader Track 1 Data (Read Only)
        /// </summary>
        public string Track1Data
        {
            get { return Parse_string("T1"); }
        }
        /// <summary>
        /// Indicates if the value in the Track2Data is set
        /// </summary>
        public bool Track2Data_IsPresent
        {
            get { return ContainsData("T2") && IsString("T2"); }
        }

        /// <summary>
        /// Gets the Magnetic Card Reader Track 2 Data (Read Only)
        /// </summary>
        public string Track2Data
        {
            get { return Parse_string("T2"); }
        }
        /// <summary>
        /// Indicates if the value in the Track3Data is set
        /// </summary>
        public bool Track3Data_IsPresent
        {
            get { return ContainsData("T3") && IsString("T3"); }
        }

        /// <summary>
        /// Gets the Magnetic Card Reader Track 3 Data (Read Only)
        /// </summary>
        public string Track3Data
        {
            get { return Parse_string("T3"); }
        }

        #endregion // Properties

        #region Constructors

        /// <summary>
        /// creates the default configuration for holding Magnetic Card Data (Magnetic Card Reader Data {MR})
        /// </summary>
        public MagneticCardData()
        {
            // The query and the header must share the MR letters, or a swipe reply will not match
            // this class.
            m_QueryDescription = "Magnetic Card Data";
            m_Query = "{MR?}";
            m_QueryResponseHeader = "{MR!";

            AddName("T1", "Track 1 Data");
            AddName("T2", "Track 2 Data");
            AddName("T3", "Track 3 Data");
        }

        #endregion // Constructors
    }
}
