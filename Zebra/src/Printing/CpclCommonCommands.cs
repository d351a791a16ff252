/*
 * Shared base for CPCL labels and formats that collects commands into one ordered object list,
 * PrintObjects, which a subclass later walks to produce printer bytes. The Add overloads append
 * objects as they are given. The setting properties keep the current value in a range holder and
 * also append a CpclCommandString carrying that command's text at the moment of the set. Because
 * every set appends, the output follows the order and number of calls: setting Tone twice emits
 * two lines, and reading a getter emits nothing. Country code page selection runs through two
 * private properties that check an index, look up a name and then append a COUNTRY line.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace Zebra.Printing
{
    /// <summary>
    /// CpclCommonCommands defines the major types of CPCL Commands used for
    /// both CPCL Labels and CPCL Formats.
    /// </summary>
    public abstract class CpclCommonCommands
    {
        /// <summary>
        /// Uses the Windows-1252 code page. printData has its own encoding field, which is set
        /// separately.
        /// </summary>
        internal System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(1252);
        /// <summary>
        /// Holds the byte buffer and segment list that subclasses fill when they convert
        /// PrintObjects.
        /// </summary>
        internal PrintData printData = new PrintData();
        /// <summary>
        /// Holds objects of mixed types, so whatever consumes it must handle each type it finds.
        /// The order of the list is the order in which commands are sent.
        /// </summary>
        internal List<object> PrintObjects = new List<object>();


        // Generic CPCL Commands
        private CpclCommandIntNumericRange UnitOfMeasureCommand =
            new CpclCommandIntNumericRange("", 0, 3, 0);
        /// <summary>
        /// Each holder is built with a command name and three numbers that line up with the ranges
        /// and defaults in the property summaries below. Its val backs the getters, and its Command
        /// text is copied into a CpclCommandString on each set.
        /// </summary>
        private CpclCommandIntNumericRange ToneCommand =
            new CpclCommandIntNumericRange("TONE", -99, 200, 0);
        private CpclCommandIntNumericRange ContrastCommand =
            new CpclCommandIntNumericRange("CONTRAST", 0, 3, 0);
        private CpclCommandDecimalNumericRange PageWidthCommand =
            new CpclCommandDecimalNumericRange("PAGE-WIDTH", 0, 65535, 576);
        private CpclCommandIntNumericRange WaitCommand =
            new CpclCommandIntNumericRange("WAIT", 0, 65535, 1);
        private CpclCommandIntNumericRange SetSpeedCommand =
            new CpclCommandIntNumericRange("SPEED", 0, 5, 3);
        private CpclCommandDecimalNumericRange SetSpacingCommand =
            new CpclCommandDecimalNumericRange("SETSP", 0, 65535, 0);
        private CpclCommandDecimalNumericRange PrefeedCommand =
            new CpclCommandDecimalNumericRange("PREFEED", 0, 65535, 0);
        private CpclCommandDecimalNumericRange PostfeedCommand =
            new CpclCommandDecimalNumericRange("POSTFEED", 0, 65535, 0);
        private CpclCommandIntNumericRange BeepCommand =
            new CpclCommandIntNumericRange("BEEP", 0, 65535, 1);
        private CpclCommandNoParameter JournalCommand =
            new CpclCommandNoParameter("JOURNAL");
        private CpclCommandIntNumericRange OnFeedCommand =
            new CpclCommandIntNumericRange("ON-FEED", 0, 2, 0);
        private CpclCommandDecimalNumericRange TopOfFormCommand =
            new CpclCommandDecimalNumericRange("SET-TOF", -200, 200, 1);

        /// <summary>
        /// Name table for CpclCountryCodePageSelections: the selection cast to int indexes it, and
        /// its length bounds what iCountryCodePage accepts. For example, index 8 gives UK.
        /// </summary>
        static private String[] _CountryCodePageNames = {
        "USA", "GERMANY", "FRANCE", "SWEDEN", "SPAIN", "NORWAY", "ITALY", "CP850",
        "UK","LATIN9", "CP874", "CHINA", "KOREA", "BIG5", "JAPAN-S"};

        private CpclCountryCodePageSelections _iCountryCodePage;
        /// <summary>
        /// Starts as USA, but no COUNTRY command is queued until a code page is actually set.
        /// </summary>
        private String _sCountryCodePage = "USA";

        public void SetJustification(CpclFieldJustification.To justification)
        {
            CpclFieldJustification setJustification = new CpclFieldJustification(
                justification);

            Add(setJustification);
        }

        public void SetJustification(CpclFieldJustification.To justification,
            decimal reference)
        {
            CpclFieldJustification setJustification = new CpclFieldJustification(
                justification, reference);

            Add(setJustification);
        }

        /// <summary>
        /// Builds a CpclBarcodeText with the given font and offset, enables it and queues it.
        /// DisableBarcodeText queues a new instance with Enabled false and the font left at its
        /// defaults.
        /// </summary>
        public void EnableBarcodeText( String fontName, int fontSize, decimal offset)
        {
            CpclBarcodeText barcodeText = new CpclBarcodeText();
            barcodeText.cFont.Name = fontName;
            barcodeText.cFont.Size = fontSize;
            barcodeText.Offset = offset;
            barcodeText.Enabled = true;
            Add(barcodeText);
        }

        public void DisableBarcodeText()
        {
            CpclBarcodeText barcodeText = new CpclBarcodeText();
            barcodeText.Enabled = false;
            Add(barcodeText);
        }

        public void SetMag(int wMag, int hMag)
        {
            CpclSetMag setMag = new CpclSetMag(wMag, hMag);
            Add(setMag);
        }

        public void Add(CpclSetMag setMag)
        {
            PrintObjects.Add(setMag);
        }

        public void Add(CpclBarcodeText barcodeText)
        {
            PrintObjects.Add(barcodeText);
        }

        /// <summary>
        /// Adds three entries in a fixed order so that the graphics command, its data source and
        /// the CRLF string stay next to each other in the list.
        /// </summary>
        public void Add(CpclPcxGraphicsItem graphicsItem)
        {
            PrintObjects.Add(graphicsItem);
            PrintObjects.Add(graphicsItem.GraphicsSource);
            PrintObjects.Add("\r\n"); //Allows Graphics to require trailing Byte or not, '\n'
        }

        /// <summary>
        /// Raw text is queued verbatim with no line ending, whereas AddLine appends CRLF.
        /// </summary>
        public void Add(String s)
        {
            PrintObjects.Add(s);
        }

        public void AddLine(String s)
        {
            PrintObjects.Add(s + "\r\n");
        }

        /// <summary>
        /// Internal, so only this assembly can queue preformatted command text. The property
        /// setters below use it to queue their command lines.
        /// </summary>
        internal void Add(CpclCommandString commandString)
        {
            PrintObjects.Add(commandString);
        }

        public void Add(CpclFieldJustification setJustification)
        {
            PrintObjects.Add(setJustification);
        }

        public void Add(CpclOnOutOfPaper onOutOfPaperCommand)
        {
            PrintObjects.Add(onOutOfPaperCommand);
        }

        public void Add(CpclSetFormFeedCommand setFormFeedCommand)
        {
            PrintObjects.Add(setFormFeedCommand);
        }

        /// <summary>
        /// Example: SetFormFeed(50, 10) queues one CpclSetFormFeedCommand with MaxFeed 50 and
        /// SkipLength 10.
        /// </summary>
        public void SetFormFeed(decimal maxFeed, decimal skipLength)
        {
            CpclSetFormFeedCommand setFormFeedCommand = new CpclSetFormFeedCommand();
            setFormFeedCommand.MaxFeed = maxFeed;
            setFormFeedCommand.SkipLength = skipLength;
            Add(setFormFeedCommand);
        }

        public void Add(CpclPrintDataSourceItem printDataSource)
        {
            PrintObjects.Add(printDataSource);
        }

        /// <summary>
        /// Sets the Unit Of Measure. By default, the unit of measure is dots.
        /// </summary>
        public CpclUnitOfMeasure.In UnitOfMeasure
        {
            get
            {
                return (CpclUnitOfMeasure.In)this.UnitOfMeasureCommand.val;
            }
            set
            {
                // The value is stored, then read back as an enum to build the text through
                // CpclUnitOfMeasure rather than through the holder's own Command, whose name is
                // empty.
                this.UnitOfMeasureCommand.val = (int)value;
                CpclCommandString commandString = new CpclCommandString();
                CpclUnitOfMeasure printerUnitOfMeasure =
                    new CpclUnitOfMeasure(
                        (CpclUnitOfMeasure.In)this.UnitOfMeasureCommand.val);

                commandString.Command = printerUnitOfMeasure.Command;
                Add(commandString);
            }
        }

        /// <summary>
        /// Sets the Tone. Valid range is -99 to +200, default = 0.
        /// </summary>
        public int Tone
        {
            get
            {
                return this.ToneCommand.val;
            }
            set
            {
                // The text is taken right after the value is stored. Because it lives in a new
                // CpclCommandString, later sets do not alter lines already queued.
                this.ToneCommand.val = value;
                CpclCommandString commandString = new CpclCommandString();
                commandString.Command = ToneCommand.Command;
                Add(commandString);
            }
        }

        /// <summary>
        /// Sets the Contrast. Valid range is 0 to +3, default = 0.
        /// </summary>
        public int Contrast
        {
            get
            {
                return this.ContrastCommand.val;
            }
            set
            {
                this.ContrastCommand.val = value;
                CpclCommandString commandString = new CpclCommandString();
                commandString.Command = ContrastCommand.Command;
                Add(commandString);
            }
        }

        /// <summary>
        /// Sets the PageWidth. Valid range is 0 to 65535, default = 576 dots.
        /// </summary>
        public decimal PageWidth
        {
            get
            {
                return this.PageWidthCommand.val;
            }
            set
            {
                this.PageWidthCommand.val = value;
                CpclCommandString commandString = new CpclCommandString();
                commandString.Command = PageWidthCommand.Command;
                Add(commandString);
            }
        }

        /// <summary>
        /// Sets the Wait Timer in 125 ms increments. Valid range is 0 to 65535, default = 1.
        /// </summary>
        public int WaitIn125MsIncrements
        {
            get
            {
                return this.WaitCommand.val;
            }
            set
            {
                this.WaitCommand.val = value;
                CpclCommandString commandString = new CpclCommandString();
                commandString.Command = WaitCommand.Command;
                Add(commandString);
            }
        }

        /// <summary>
        /// Sets the Wait Timer in 1 MS increments.
        /// Valid range is 125 to 500000, default = 125.
        /// </summary>
        public int WaitInOneMsIncrements
        {
            // This property is write-only. WaitIn125MsIncrements reads back the rounded count that
            // it stores.
            set
            {
                CpclPrinterTimer time = new CpclPrinterTimer();
                // Rounds up to whole 1/8-second steps: 300 ms gives (300 + 124) / 125 = 3, and 1
                // ms gives 1.
                time.TimeoutMS = value;
                this.WaitCommand.val = time.Timeout125MS;

                CpclCommandString commandString = new CpclCommandString();
                commandString.Command = WaitCommand.Command;
                Add(commandString);
            }
        }

        /// <summary>
        /// Sets the Print Speed. Valid range is 0 to 5, default = 3.
        /// </summary>
        public int Speed
        {
            get
            {
                return this.SetSpeedCommand.val;
            }
            set
            {
                this.SetSpeedCommand.val = value;
                CpclCommandString commandString = new CpclCommandString();
                commandString.Command = SetSpeedCommand.Command;
                Add(commandString);
            }
        }

        /// <summary>
        /// Sets the TextCharacterSpacing. Valid range is 0 to 255 dots, default = 0.
        /// </summary>
        public decimal TextCharacterSpacing
        {
            get
            {
                return this.SetSpacingCommand.val;
            }
            set
            {
                this.SetSpacingCommand.val = value;
                CpclCommandString commandString = new CpclCommandString();
                commandString.Command = SetSpacingCommand.Command;
                Add(commandString);
            }
        }

        /// <summary>
        /// Sets the Prefeed amount. Valid range is 0 to 65535, default = 0.
        /// </summary>
        public decimal Prefeed
        {
            get
            {
                return this.PrefeedCommand.val;
            }
            set
            {
                this.PrefeedCommand.val = value;
                CpclCommandString commandString = new CpclCommandString();
                commandString.Command = PrefeedCommand.Command;
                Add(commandString);
            }
        }

        /// <summary>
        /// Sets the Postfeed amount. Valid range is 0 to 65535, default = 0.
        /// </summary>
        public decimal Postfeed
        {
            get
            {
                return this.PostfeedCommand.val;
            }
            set
            {
                this.PostfeedCommand.val = value;
                CpclCommandString commandString = new CpclCommandString();
                commandString.Command = PostfeedCommand.Command;
                Add(commandString);
            }
        }

        /// <summary>
        /// Sets the Beep in 125 ms increments. Valid range is 0 to 65535, default = 1.
        /// </summary>
        public int BeepIn125MsIncrements
        {
            get
            {
                return this.BeepCommand.val;
            }
            set
            {
                this.BeepCommand.val = value;
                CpclCommandString commandString = new CpclCommandString();
                commandString.Command = BeepCommand.Command;
                Add(commandString);
            }
        }

        /// <summary>
        /// Sets the Beep in 1 ms increment. Valid range is 125 to 500000, default = 125.
        /// </summary>
        public int BeepInOneMsIncrements
        {
            set
            {
                CpclPrinterTimer time = new CpclPrinterTimer();
                // Uses the same rounding as WaitInOneMsIncrements, so 130 ms becomes 2 beep steps.
                time.TimeoutMS = value;
                this.BeepCommand.val = time.Timeout125MS;

                CpclCommandString commandString = new CpclCommandString();
                commandString.Command = BeepCommand.Command;
                Add(commandString);
            }
        }

        /// <summary>
        /// Puts the printer in journal mode.
        /// </summary>
        public void JournalMode()
        {
            // Journal takes no parameter, so each call queues the same line again.
            CpclCommandString commandString = new CpclCommandString();
            commandString.Command = JournalCommand.Command;
            Add(commandString);
        }

        /// <summary>
        /// Sets the OnFeed Handling Mode.
        /// </summary>
        public CpclOnFeedSelections OnFeed
        {
            get
            {
                return (CpclOnFeedSelections)this.OnFeedCommand.val;
            }
            set
            {
                this.OnFeedCommand.val = (int)value;
                CpclCommandString commandString = new CpclCommandString();
                String command = "ON-FEED ";
                // The branch reads the stored OnFeedCommand.val rather than the incoming value. 2
                // maps to REPRINT, 1 to IGNORE and anything else to FEED.
                if (OnFeedCommand.val == 2)
                {
                    command += "REPRINT";
                }
                else if (OnFeedCommand.val == 1)
                {
                    command +=  "IGNORE";
                }
                else
                {
                    command += "FEED";
                }
                // This line has a space before CRLF, giving for example "ON-FEED IGNORE \r\n".
                command += " \r\n";
                commandString.Command = command;
                Add(commandString);
            }
        }

        /// <summary>
        /// Sets the Top Of Form Distance. Adjusts the position of the Label on the media.
        /// Valid range is -200 to 200, default = 1 dot.
        /// </summary>
        public decimal TopOfFormDistance
        {
            get
            {
                return this.TopOfFormCommand.val;
            }
            set
            {
                this.TopOfFormCommand.val = value;
                CpclCommandString commandString = new CpclCommandString();
                commandString.Command = TopOfFormCommand.Command;
                Add(commandString);
            }
        }


        /// <summary>
        /// Retry counts below zero are ignored by CpclOnOutOfPaper, which then keeps its default of
        /// 2.
        /// </summary>
        public void OnOutOfPaper(
            CpclOnOutOfPaper.Actions onOutOfPaperAction,
            int maxRetryCount)
        {
            CpclOnOutOfPaper onOutOfPaperCommand = new CpclOnOutOfPaper(
                onOutOfPaperAction, maxRetryCount);

            Add(onOutOfPaperCommand);
        }

        /// <summary>
        /// Sets the Country Code Page. Called with a string argument.
        /// </summary>
        public void CountryCodePage(String countryCodePage)
        {
            CpclCommandString commandString = new CpclCommandString();
            // The name is inserted as given, with no check against the table, so any string is
            // sent.
            String command = "COUNTRY " + countryCodePage + "\r\n";
            commandString.Command = command;
            Add(commandString);
        }

        /// <summary>
        /// Sets the Country Code Page. Called with a CpclCountryCodePageSelections selection
        /// </summary>
        public void CountryCodePage(CpclCountryCodePageSelections countryCodePage)
        {
            // Routes through the checking setter. An out-of-range selection is dropped and nothing
            // is queued.
            this.iCountryCodePage = countryCodePage;
        }

        private CpclCountryCodePageSelections iCountryCodePage
        {
            get
            {
                return this._iCountryCodePage;
            }
            set
            {
                // Valid indices run from 0 to 14, one for each of the fifteen names.
                if ((int)value >= 0 && (int)value < _CountryCodePageNames.Length)
                {
                    this._iCountryCodePage = value;
                    this.sCountryCodePage = _CountryCodePageNames[
                        (int)this._iCountryCodePage];
                }
            }
        }

        private String sCountryCodePage
        {
            get
            {
                return _sCountryCodePage;
            }
            set
            {
                _sCountryCodePage = value;
                // Assigning this property queues a COUNTRY line, so each assignment adds a
                // command. The getter has no side effect.
                CountryCodePage(_sCountryCodePage);
            }
        }
    }
}
