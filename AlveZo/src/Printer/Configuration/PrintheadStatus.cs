/*
 * Describes the printhead status query: it sends {PH?}, expects replies headed {PH!, and stores
 * each field under a key that may be one letter or several, such as DD, PINS, PT and TD. Paired
 * properties check that a key holds the expected type and then parse it. Temperature is the only
 * field read as a double and the model the only string; the rest are read as longs.
 */
using System;

using AlveZo.Connection;
using AlveZo.Printer.Configuration;

namespace AlveZo.Printer.Configuration
{
    public class PrintheadStatus : PrinterState
    {
        #region DPI

        public Boolean DPI_IsPresent
        {
            // Presence requires both the DD key and an integer value; each getter in this class
            // parses without making that check.
            get { return this.ContainsData("DD") && this.IsInteger("DD"); }
        }
        public Int64 DPI
        {
            get { return this.Parse_long("DD"); }
        }

        #endregion
        #region Printhead Model

        public Boolean PrintheadModel_IsPresent
        {
            get { return this.ContainsData("M") && this.IsString("M"); }
        }
        public String PrintheadModel
        {
            get { return this.Parse_string("M"); }
        }

        #endregion
        #region Printhead Pins

        public Boolean PrintheadPins_IsPresent
        {
            get { return this.ContainsData("PINS") && this.IsInteger("PINS"); }
        }
        public Int64 PrintheadPins
        {
            get { return this.Parse_long("PINS"); }
        }

        #endregion
        #region Print Time

        public Boolean PrintTime_IsPresent
        {
            get { return this.ContainsData("PT") && this.IsInteger("PT"); }
        }
        public Int64 PrintTime
        {
            get { return this.Parse_long("PT"); }
        }

        #endregion
        #region Printhead Temperature

        public Boolean PrintheadTemperature_IsPresent
        {
            // Only this field uses IsDouble and Parse_double.
            get { return this.ContainsData("T") && this.IsDouble("T"); }
        }
        public Double PrintheadTemperature
        {
            get { return this.Parse_double("T"); }
        }

        #endregion
        #region Printhead Width

        public Boolean PrintheadWidth_IsPresent
        {
            get { return this.ContainsData("TD") && this.IsInteger("TD"); }
        }
        public Int64 PrintheadWidth
        {
            get { return this.Parse_long("TD"); }
        }

        #endregion
        #region Page Width

        public Boolean PageWidth_IsPresent
        {
            get { return this.ContainsData("W") && this.IsInteger("W"); }
        }
        public Int64 PageWidth
        {
            get { return this.Parse_long("W"); }
        }

        #endregion
        public PrintheadStatus()
            : base()
        {
            m_QueryDescription = "Printhead Status";
            m_Query = "{PH?}";
            m_QueryResponseHeader = "{PH!";

            // Multi-letter keys such as DD and PINS sit beside the single letters M, T and W, and
            // each key is registered with its display label.
            this.AddName("DD", "DPI");
            this.AddName("M", "Printhead Model");
            this.AddName("PINS", "Printhead Pins");
            this.AddName("PT", "Print Time");
            this.AddName("T", "Printhead Temperature");
            this.AddName("TD", "Printhead Width");
            this.AddName("W", "Page Width");
        }
    }
}
