/*
 * Describes the printer options query for PrinterState. The constructor sets the {PO?} command,
 * the {PO!} reply header and a display name for each one-letter field key. Each option then has a
 * pair of properties: an _IsPresent check that the key holds data of the expected type, and a
 * getter that parses that key's value as a long, a string or a boolean.
 */
using System;

using AlveZo.Connection;
using AlveZo.Printer.Configuration;

namespace AlveZo.Printer.Configuration
{
    public class PrinterOptions : PrinterState
    {
        #region SCR Device

        public Boolean SCRDevice_IsPresent
        {
            // Presence needs both the key and an integer value, so a field that arrives as text
            // reads as absent.
            get { return this.ContainsData("B") && this.IsInteger("B"); }
        }
        public Int64 SCRDevice
        {
            // This getter, like every getter in the class, parses without checking presence, so
            // check SCRDevice_IsPresent first.
            get { return this.Parse_long("B"); }
        }

        #endregion
        #region CF Device

        public Boolean CFDevice_IsPresent
        {
            get { return this.ContainsData("C") && this.IsInteger("C"); }
        }
        public Int64 CFDevice
        {
            get { return this.Parse_long("C"); }
        }

        #endregion
        #region Printer Description

        public Boolean PrinterDescription_IsPresent
        {
            // String fields only need the key to hold a string before they count as present.
            get { return this.ContainsData("D") && this.IsString("D"); }
        }
        public String PrinterDescription
        {
            get { return this.Parse_string("D"); }
        }

        #endregion
        #region Text Fixture String

        public Boolean TextFixtureString_IsPresent
        {
            get { return this.ContainsData("F") && this.IsString("F"); }
        }
        public String TextFixtureString
        {
            get { return this.Parse_string("F"); }
        }

        #endregion
        #region SPI Device

        public Boolean SPIDevice_IsPresent
        {
            get { return this.ContainsData("I") && this.IsInteger("I"); }
        }
        public Int64 SPIDevice
        {
            get { return this.Parse_long("I"); }
        }

        #endregion
        #region Manufacturing Date

        public Boolean ManufacturingDate_IsPresent
        {
            get { return this.ContainsData("M") && this.IsString("M"); }
        }
        public String ManufacturingDate
        {
            get { return this.Parse_string("M"); }
        }

        #endregion
        #region Serial Number

        public Boolean SerialNumber_IsPresent
        {
            get { return this.ContainsData("N") && this.IsString("N"); }
        }
        public String SerialNumber
        {
            get { return this.Parse_string("N"); }
        }

        #endregion
        #region Part Number

        public Boolean PartNumber_IsPresent
        {
            get { return this.ContainsData("P") && this.IsString("P"); }
        }
        public String PartNumber
        {
            get { return this.Parse_string("P"); }
        }

        #endregion
        #region Certification Flag Status

        public Boolean CertificationFlagStatus_IsPresent
        {
            get { return this.ContainsData("R") && this.IsString("R"); }
        }
        public Boolean CertificationFlagStatus
        {
            // Parse_boolean is given "1" and "0" as the two values it compares against, while the
            // presence check accepts any string.
            get { return this.Parse_boolean("R", "1", "0"); }
        }

        #endregion
        #region SDIO Device

        public Boolean SDIODevice_IsPresent
        {
            get { return this.ContainsData("S") && this.IsInteger("S"); }
        }
        public Int64 SDIODevice
        {
            get { return this.Parse_long("S"); }
        }

        #endregion
        #region Printer Type

        public Boolean PrinterType_IsPresent
        {
            get { return this.ContainsData("T") && this.IsInteger("T"); }
        }
        public Int64 PrinterType
        {
            get { return this.Parse_long("T"); }
        }

        #endregion
        public PrinterOptions()
            : base()
        {
            m_QueryDescription = "Printer Options";
            m_Query = "{PO?}";
            m_QueryResponseHeader = "{PO!";

            // These keys are the same letters the properties above look up; the second argument is
            // the label shown for that field.
            this.AddName("B", "SCR Device");
            this.AddName("C", "CF Device");
            this.AddName("D", "Printer Description");
            this.AddName("F", "Text Fixture String");
            this.AddName("I", "SPI Device");
            this.AddName("M", "Manufacturing Date");
            this.AddName("N", "Serial Number");
            this.AddName("P", "Part Number");
            this.AddName("R", "Certification Flag Status");
            this.AddName("S", "SDIO Device");
            this.AddName("T", "Printer Type");
        }
    }
}
