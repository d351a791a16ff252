/*
 * Builds a line-print job as an ordered list of command objects and turns it into printer bytes.
 * Set methods, property setters and Add overloads append to PrintObjects, so the order of calls is
 * the order of output. ConvertToBytes then walks the list, prefixes most items with the utility
 * header, and hands each piece to printData. Raw strings such as form feeds and backspaces, data
 * sources and signatures bypass that header. Range-checked settings are kept in command holders
 * whose value persists between calls.
 */
using System;
using System.Text;
using System.IO;

namespace Zebra.Printing
{
    //This class supports generation of CPCL commands used to print on line print thermal printers.
    public class CpclLinePrint : CpclCommonCommands
    {
       /// <summary>
       /// Prefix placed before each utility command in ConvertToBytes. Raw strings, data-source
       /// strings and signatures are written without it.
       /// </summary>
       string _UtilitiesHeader = "! U1 ";

        //Constructor
        public CpclLinePrint() { }

        //Command generators
        public void SetLinePrintFont( string fontName, int fontSize, decimal lineHeight)
        {
            // text font inititation
            CpclLpCommand newFont = new CpclLpCommand();
 
            newFont.cFont.Name = fontName;
            newFont.cFont.Size = fontSize;
            newFont.Height = lineHeight;
            
            // Each Set method adds a new command object rather than changing an earlier one, so
            // commands reach the printer in call order.
            Add(newFont);
        }

        public void SetLineFeedHeight(decimal lineFeedHeight)
        {
            //line height inititation.
            CpclLfCommand lineFeed = new CpclLfCommand();

            lineFeed.Height = lineFeedHeight;

            Add(lineFeed);
        }

        public void SetXCoordinate(decimal x)
        {
            // Only X is assigned; how an unset Y is rendered is left to CpclSetCoordinateCommand.
            CpclSetCoordinateCommand setCoordinateCommand = new CpclSetCoordinateCommand();

            setCoordinateCommand.X = x;

            Add(setCoordinateCommand);
        }

        public void SetYCoordinate(decimal y)
        {
            CpclSetCoordinateCommand setCoordinateCommand = new CpclSetCoordinateCommand();

            setCoordinateCommand.Y = y;

            Add(setCoordinateCommand);
        }

        public void SetXYCoordinate(decimal x, decimal y)
        {
            CpclSetCoordinateCommand setCoordinateCommand = new CpclSetCoordinateCommand();

            setCoordinateCommand.X = x;
            setCoordinateCommand.Y = y;

            Add(setCoordinateCommand);
        }

        public void SetXYRelativeCoordinate(decimal x, decimal y)
        {
            CpclSetRelativeCoordinateCommand setCoordinateCommand = new CpclSetRelativeCoordinateCommand();

            setCoordinateCommand.X = x;
            setCoordinateCommand.Y = y;

            Add(setCoordinateCommand);
        }

        // Set text bould.
        CpclCommandDecimalNumericRange SetTextBoldnessCommand = new CpclCommandDecimalNumericRange("SETBOLD", 0, 5, 0);

        public decimal TextBoldness
        {
            get
            {
                return SetTextBoldnessCommand.val;
            }

            set
            {
                // Every assignment queues a command, even a rejected one: setting 9 keeps the
                // value at 0 and still adds SETBOLD 0 to the job.
                SetTextBoldnessCommand.val = value;
                CpclCommandString Command = new CpclCommandString();
                Command.Command = SetTextBoldnessCommand.Command;
                Add (Command); 
            }

        }

        // Set Left Margin
        CpclCommandDecimalNumericRange LeftMarginCommand = new CpclCommandDecimalNumericRange("LMARGIN", 0, 839, 0);

        public decimal LeftMargin
        {
            get
            {
                return LeftMarginCommand.val;
            }

            set
            {
                // Same pattern: the LMARGIN command carries whatever value the 0 to 839 range left
                // in place.
                LeftMarginCommand.val = value;
                CpclCommandString Command = new CpclCommandString();
                Command.Command = LeftMarginCommand.Command;
                Add(Command);
            }

        }

        // Set Page Height - [page-height] is used to define the height of a label to be printed. 
        CpclCommandDecimalNumericRange PageHeightCommand = new CpclCommandDecimalNumericRange("PAGE-HEIGHT", 0, 65535, 400);

        public decimal PageHeight
        {
            get
            {
                return PageHeightCommand.val;
            }

            set
            {
                // Queues PAGE-HEIGHT with the current value. The default of 400 is not sent until
                // this setter is used.
                PageHeightCommand.val = value;
                CpclCommandString Command = new CpclCommandString();
                Command.Command = PageHeightCommand.Command;
                Add(Command);
            }

        }

        // LP timeout, a value from 0 to 255 in 125ms increments.
        // SETLP-TIMEOUT n

        CpclCommandIntNumericRange LpTimeoutCommand = new CpclCommandIntNumericRange("SETLP-TIMEOUT", 0, 255, 1);
       
        public int LpTimeoutIn125MsIncrements
        {
            get
            {
                return LpTimeoutCommand.val ;
            }

            set
            {
                // A value above 255 or below 0 is ignored, and the SETLP-TIMEOUT command still
                // queued here carries the previous count, which starts at 1.
                LpTimeoutCommand.val = value;
                CpclCommandString Command = new CpclCommandString();
                Command.Command = LpTimeoutCommand.Command;
                Add(Command);
            }

        }

        public int LpTimeoutInOneMsIncrements
        {
            //get is not implemented.

            set
            {
                CpclPrinterTimer LpTimer = new CpclPrinterTimer();

                // CpclPrinterTimer converts milliseconds to 125 ms units. The result goes through
                // the same 0 to 255 check, so an out-of-range conversion leaves the earlier count
                // in the queued command.
                LpTimer.TimeoutMS = value;

               //set command value (n) in 125 ms increments.
               LpTimeoutCommand.val = LpTimer.Timeout125MS;
               CpclCommandString Command = new CpclCommandString();
               Command.Command = LpTimeoutCommand.Command;
                Add(Command);
            }

        }

        // FormFeed() - Sends a form feed character.
        public void FormFeed()
        {
            string Ctrl = "\f";
            // Added as a plain string, so ConvertToBytes writes the form feed with no utility
            // header.
            Add(Ctrl);
        }

        // BackSpace (n) - n represents the number of backspaces to be executed.
        public void BackSpace(int backSpaceCount)
        {
            string Command = "";
            // Adds one backspace character per count, so 3 gives three; zero or a negative count
            // adds an empty string.
            for (int ix = 0; ix < backSpaceCount; ix ++)
            {
                Command += '\b';
            }

            Add(Command);
        }

        //Compiler methods
        // Some objects defined here and not in the base class.
        // This prevents addition of unsupported commands when ordinary "Add(x)" is used.

        public void Add(CpclLpCommand setLpCommand)
        {
            PrintObjects.Add(setLpCommand);
        }


        public void Add(CpclLfCommand setLfCommand)
        {
            PrintObjects.Add(setLfCommand);
        }


        public void Add(CpclSetCoordinateCommand setCoordinateCommand)
        {
                PrintObjects.Add(setCoordinateCommand);
        }


        public void Add(CpclSetRelativeCoordinateCommand setCoordinateCommand)
        {
            PrintObjects.Add(setCoordinateCommand);
        }



        public void Add(CpclLinePrintBarcodeItem barcodeItem)
        {
            PrintObjects.Add(barcodeItem);
        }

        /// <summary>
        /// A signature is later framed as a separate label rather than sent as a utility command.
        /// </summary>
        public void Add(Zebra.UI.SignaturePrintControl signature)
        {
            PrintObjects.Add(signature);
        }

        /// <summary>
        /// Converts Print objects into bytes
        /// </summary>
        internal void ConvertToBytes() 
        {
            // One builder is reused and cleared at the top of each pass, so each item becomes its
            // own AddByteData call.
            StringBuilder CommandString = new StringBuilder();
            // Restart conversion each time the instance is used.
            printData.PrintByteDataCount = 0;
            

            // Convert all print objects
            foreach (object item in PrintObjects) 
            {
                CommandString.Length = 0;

                // Dispatch goes by the simple name of the runtime type, so a derived type with
                // another name matches no case and adds an empty string.
                switch (item.GetType().Name)
                {
                    case "String":
                        // Strings pass through unchanged, such as the form feed and backspaces
                        // above.
                        CommandString.Append((string)item);
                        break;
                    case "CpclCommandString":
                        CommandString.Append(_UtilitiesHeader);
                        CommandString.Append(((CpclCommandString)item).Command);
                        break;
                    case "CpclOnOutOfPaper":
                        CommandString.Append(_UtilitiesHeader);
                        CommandString.Append(((CpclOnOutOfPaper)item).Command);
                        break;
                    case "CpclUnitOfMeasure":
                        CommandString.Append(_UtilitiesHeader);
                        CommandString.Append(((CpclUnitOfMeasure)item).Command);
                        break;
                    case "CpclLpCommand":
                        CommandString.Append(_UtilitiesHeader);
                        CommandString.Append(((CpclLpCommand)item).Command);
                        break;
                    case "CpclLfCommand":
                        CommandString.Append(_UtilitiesHeader);
                        CommandString.Append(((CpclLfCommand)item).Command);
                        break;

                    case "CpclSetCoordinateCommand":
                            CommandString.Append(_UtilitiesHeader);
                            CommandString.Append(((CpclSetCoordinateCommand)item).Command);
                        break;

                    case "CpclSetRelativeCoordinateCommand":
                        CommandString.Append(_UtilitiesHeader);
                        CommandString.Append(((CpclSetRelativeCoordinateCommand)item).Command);
                        break;

                    case "CpclSetFormFeedCommand":
                        CommandString.Append(_UtilitiesHeader);
                        CommandString.Append(((CpclSetFormFeedCommand)item).Command);
                        break;
                    case "CpclFieldJustification":
                        CommandString.Append(_UtilitiesHeader);
                        CommandString.Append(((CpclFieldJustification)item).Command);
                        break;
                    case "CpclLinePrintBarcodeItem":
                        CommandString.Append(_UtilitiesHeader);
                        CommandString.Append(((CpclLinePrintBarcodeItem)item).Command);
                        break;
                    case "CpclPcxGraphicsItem":
                        CommandString.Append(_UtilitiesHeader);
                        CommandString.Append(((CpclPcxGraphicsItem)item).Command);
                        break;
                    case "CpclBarcodeText":
                        CommandString.Append(_UtilitiesHeader);
                        CommandString.Append(((CpclBarcodeText)item).Command);
                        break;
                    case "CpclSetMag":
                        CommandString.Append(_UtilitiesHeader);
                        CommandString.Append(((CpclSetMag)item).Command);
                        break;
                    case "SignaturePrintControl":
                        // The signature becomes a whole label: a header line that takes the
                        // control's Height, then its own commands, then PRINT.
                        CommandString.Append("! 0 200 200 " + ((Zebra.UI.SignaturePrintControl)item).Height + " 1\r\n");
                        CommandString.Append(((Zebra.UI.SignaturePrintControl)item).Command);
                        CommandString.Append("PRINT\r\n");
                        break;
                    case "CpclPrintDataSourceItem":
                        // A string source is sent as written, with no header; stream and byte
                        // sources are handled after the switch.
                        CommandString.Append(((CpclPrintDataSourceItem)item).Str);
                        break;
                }

                // Pieces are appended in list order. For a data source with no string, the block
                // below then adds the whole stream from offset 0, or else ByteData; a stream wins
                // when both are set.
                printData.AddByteData(CommandString.ToString());

                //Process data source
                if (item.GetType().Name == "CpclPrintDataSourceItem" &&
                     ((CpclPrintDataSourceItem)item).Str == null)
                {
                    // A data source item given a string is appended by the case above, so Str
                    // excludes it from this branch.
                    if (((CpclPrintDataSourceItem)item).Stream != null)
                        printData.AddByteData(((CpclPrintDataSourceItem)item).Stream, 0, (int)((CpclPrintDataSourceItem)item).Stream.Length);
                    else if (((CpclPrintDataSourceItem)item).ByteData != null)
                        printData.AddByteData((((CpclPrintDataSourceItem)item).ByteData), 0, ((CpclPrintDataSourceItem)item).ByteData.Length);
                }
            }
        }
    }
}
