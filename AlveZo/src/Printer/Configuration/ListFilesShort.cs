/*
 * Describes the printer's short file listing query: it sends {LS?}, expects replies that start
 * with {LS!, and keeps the whole reply under the empty key. Files hands that reply to
 * AvalancheFileData.Parse, and passes an empty string instead when no data came back.
 */
using System;
using System.Collections.Generic;

using AlveZo.Connection;
using AlveZo.Printer.Configuration;

namespace AlveZo.Printer.Configuration
{
    public class ListFilesShort : PrinterState
    {
        #region Files

        public Boolean Files_IsPresent
        {
            get { return this.ContainsData("") && this.IsString(""); }
        }
        public List<AvalancheFileData> Files
        {
            get { return AvalancheFileData.Parse((this.ContainsData(""))?(this.QueryResult("")):("")); }
        }

        #endregion
        public ListFilesShort()
            : base()
        {
            m_QueryDescription = "List Files Short";
            m_Query = "{LS?}";
            m_QueryResponseHeader = "{LS!";

            this.AddName("", "Files");
        }
    }
}
