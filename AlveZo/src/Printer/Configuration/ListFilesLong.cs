namespace AlveZo.Printer.Configuration
{
    /// <summary>
    /// Holds the long file listing reported by the printer
    /// </summary>
    public class ListFilesLong : PrinterState
    {
        /// <summary>
        /// Files
        /// </summary>
        public System.Collections.Generic.List<AvalancheFileData> Files{ get { return AvalancheFileData.Parse( this.ContainsData("") ? this.QueryResult("")  : "" ); } }
        /// <summary>
        /// Files Is Present
        /// </summary>
        public bool Files_IsPresent{ get { return this.ContainsData("") && this.IsString("");    } }
        /// <summary>
        /// Constructor for a ListFilesLong printer state
        /// </summary>
        public ListFilesLong()
        {
            // The file list is read from a single unnamed value, registered under the empty key.
            m_QueryDescription = "List Files Long";
            // This query asks the printer for its long file listing; the answer is matched by the
            // response header below.
            m_Query = "{LL?}";
            m_QueryResponseHeader = "{LL!";
            AddName("","Files");
        }
    }
}
