/*
 * Builds CPCL text commands for label fields: linear barcodes, human-readable barcode text,
 * PDF417, MaxiCode and Aztec symbols, boxes and lines, fill patterns and graphics headers. Each
 * item class keeps public settings and has an internal Command property. That property builds the
 * command string again on each read, so an item can be changed and rendered again. Optional
 * parameters use two small generic wrappers that emit nothing until a value is assigned. One emits
 * an inline keyword, the other a keyword on its own new line. An orientation of exactly 90 adds a
 * V prefix to the command.
 */
using System;

namespace Zebra.Printing
{
    /// <summary>
    /// Optional inline parameter. Nothing is emitted until val is assigned, even if the assigned
    /// value is the type's default. Once assigned, it cannot be marked unused again.
    /// </summary>
    public class CpclBarcodeOptionalField<T>
    {
        public T val
        {
            set
            {
                _val = value;
                _used = true;
            }
            get
            {
                return _val;
            }
        }

        private T _val;
        private Boolean _used = false;
        private String Prefix = "";
        public CpclBarcodeOptionalField(String prefix)
        {
            Prefix = prefix;
        }
        /// <summary>
        /// The prefixes carry their own leading space, so " XD" with val 2 gives " XD 2", ready to
        /// follow the coordinates directly. Convert.ToString formats decimals with the current
        /// culture. If conversion throws, the result is empty and the parameter is dropped.
        /// </summary>
        internal String Command
        {
            get
            {
                String _command = "";
                try
                {
                    if (_used)
                    {
                        _command = Prefix + " " + Convert.ToString(_val);
                    }
                    return _command;
                }
                catch
                {
                    return _command;
                }
            }
        }

    }

    /// <summary>
    /// Keeps the same assign-once rule as CpclBarcodeOptionalField, but each value goes on its own
    /// line. The output starts with CRLF: prefix "POST" with val "12345" gives CRLF + "POST 12345".
    /// A run of these after a header line puts each keyword on a separate line.
    /// </summary>
    public class CpclBarcodeOptionalFieldLineTerminated<T>
    {
        public T val
        {
            set
            {
                _val = value;
                _used = true;
            }
            get
            {
                return _val;
            }
        }

        private T _val;
        private Boolean _used = false;
        private String Prefix = "";
        public CpclBarcodeOptionalFieldLineTerminated(String prefix)
        {
            Prefix = prefix;
        }
        internal String Command
        {
            get
            {
                try
                {
                    if (_used)
                    {
                        return "\r\n" + Prefix + " " + Convert.ToString(_val);
                    }
                    else
                    {
                        return "";
                    }
                }
                catch
                {
                    return "";
                }
            }
        }
    }

    //FIELD COMMANDS
    public class CpclBarcodeItem
    {
        /// <summary>
        /// Member order matters because each ordinal indexes _BarcodeNames. Inserting or reordering
        /// a member shifts every name after it.
        /// </summary>
        public enum Symbology
        {
            UPCA,
            UPCA2,
            UPCA5,
            EAN13,
            EAN132,
            EAN135,
            EAN8,
            EAN82,
            EAN85,
            C39,
            C39C,
            F39,
            F39C,
            C93,
            I2OF5,
            I2OF5C,
            I2OF5G,
            C128,
            UCCEAN128,
            CODABAR,
            CODABAR16,
            MSI,
            MSI10,
            MSI1010,
            MSI1110,
            POSTNET,
            FIM
        };

        /// <summary>
        /// Printer keywords, in the same order as Symbology. C39 maps to "39", C93 to "93" and C128
        /// to "128".
        /// </summary>
        private static String[] _BarcodeNames = {"UPCA", "UPCA2", "UPCA5", "EAN13", "EAN132", "EAN135", "EAN8",
        "EAN82", "EAN85", "39", "39C", "F39", "F39C", "93", "I2OF5", "I2OF5C", "I2OF5G", "128", "UCCEAN128",
        "CODABAR", "CODABAR16", "MSI", "MSI10", "MSI1010", "MSI1110", "POSTNET", "FIM" };
        private int _iBarcodeSymbology = 0;
        /// <summary>
        /// Setting the enum also overwrites sBarcodeSymbology with the matching name, e.g. C128
        /// (ordinal 17) stores "128". Setting sBarcodeSymbology directly afterwards leaves
        /// iBarcodeSymbology unchanged, so the two can disagree, and Command reads only the string.
        /// </summary>
        public Symbology iBarcodeSymbology
        {
            get { return (Symbology)_iBarcodeSymbology; }
            set { if (((int)value) >= 0 && ((int)value) <= _BarcodeNames.Length) { _iBarcodeSymbology = (int)value; _sBarcodeSymbology = _BarcodeNames[(int)value]; } }
        }
        private String _sBarcodeSymbology = "";
        public String sBarcodeSymbology
        {
            get { return _sBarcodeSymbology; }
            set { _sBarcodeSymbology = value; }
        }

        public CpclFieldCoordinate Coordinate = new CpclFieldCoordinate();
        public CpclFieldOrientation FieldOrientation = new CpclFieldOrientation();

        public String Text = "";

        private string _Command = "";
        public CpclCountField Count = new CpclCountField();

        /// <summary>
        /// Width, Ratio and Height go into the command as they are. Decimals are formatted by
        /// string concatenation under the current culture.
        /// </summary>
        public decimal Width = 1;
        public int Ratio = 1;
        public decimal Height = 100;
        /// <summary>
        /// Leaves sBarcodeSymbology empty, so a symbology must be set before Command gives a usable
        /// line. iBarcodeSymbology still reads as UPCA, although no name was stored.
        /// </summary>
        public CpclBarcodeItem()
        {

        }
        /// <summary>
        /// The orientation is cast to its integer value. Only exactly 90 later gives the rotated
        /// form.
        /// </summary>
        public CpclBarcodeItem(CpclBarcodeOrientation orientation, Symbology symbology, decimal width, int ratio, decimal height, decimal xCoordinate, decimal yCoordinate, string text)
        {
            this.iBarcodeSymbology = symbology;
            this.FieldOrientation.Orient = (int)orientation;
            this.Width = width;
            this.Ratio = ratio;
            this.Height = height;
            this.Coordinate.X = xCoordinate;
            this.Coordinate.Y = yCoordinate;
            this.Text = text;
        }
        /// <summary>
        /// Takes the keyword string directly, for symbologies not in Symbology. iBarcodeSymbology
        /// stays at its default.
        /// </summary>
        public CpclBarcodeItem(CpclBarcodeOrientation orientation, string symbology, decimal width, int ratio, decimal height, decimal xCoordinate, decimal yCoordinate, string text)
        {
            this.sBarcodeSymbology = symbology;
            this.FieldOrientation.Orient = (int)orientation;
            this.Width = width;
            this.Ratio = ratio;
            this.Height = height;
            this.Coordinate.X = xCoordinate;
            this.Coordinate.Y = yCoordinate;
            this.Text = text;
        }
        /// <summary>
        /// Field order is fixed: symbology, width, ratio, height, coordinates and data, then CRLF
        /// and whatever Count emits. Example: C128, width 1, ratio 1, height 50, text "ABC",
        /// orientation 90 gives "VBARCODE 128 1 1 50 " + coordinates + " ABC" + CRLF, then the
        /// count text.
        /// </summary>
        internal string Command
        {
            get
            {
                _Command = "";
                if (FieldOrientation.Orient == 90)
                {
                    _Command += "V";
                }
                _Command += "BARCODE " + this.sBarcodeSymbology + " " + this.Width + " " + this.Ratio + " " + this.Height + " " + this.Coordinate.Command + " " + this.Text + "\r\n" + this.Count.Command;
                return _Command;
            }
        }
    }

    /// <summary>
    /// Builds its command the same way as the base class, but both constructors set orientation 0.
    /// The V prefix is left off unless FieldOrientation is changed later.
    /// </summary>
    public class CpclLinePrintBarcodeItem : CpclBarcodeItem
    {
        public CpclLinePrintBarcodeItem()
        {

        }
        public CpclLinePrintBarcodeItem(Symbology symbology, decimal width, int ratio, decimal height, decimal xCoordinate, decimal yCoordinate, string text)
        {
            this.iBarcodeSymbology = symbology;
            this.FieldOrientation.Orient = 0;
            this.Width = width;
            this.Ratio = ratio;
            this.Height = height;
            this.Coordinate.X = xCoordinate;
            this.Coordinate.Y = yCoordinate;
            this.Text = text;
        }
        public CpclLinePrintBarcodeItem(string symbology, decimal width, int ratio, decimal height, decimal xCoordinate, decimal yCoordinate, string text)
        {
            this.sBarcodeSymbology = symbology;
            this.FieldOrientation.Orient = 0;
            this.Width = width;
            this.Ratio = ratio;
            this.Height = height;
            this.Coordinate.X = xCoordinate;
            this.Coordinate.Y = yCoordinate;
            this.Text = text;
        }
    }

    /// <summary>
    /// Renders "BARCODE-TEXT OFF" + CRLF when disabled. When enabled it renders the font's command
    /// and the offset, e.g. "BARCODE-TEXT " + font + " 2" + CRLF for Offset 2.
    /// </summary>
    public class CpclBarcodeText
    {
        internal String Command
        {
            get
            {
                _Command = "BARCODE-TEXT ";
                if (this.Enabled == false)
                {
                    _Command += "OFF";
                }
                else
                {
                    _Command += cFont.Command + " " + Offset;
                }
                _Command += "\r\n";
                return _Command;
            }
        }
        public Boolean Enabled = false;
        public CpclFont cFont = new CpclFont();
        public decimal Offset = 0;
        private string _Command;
        public CpclBarcodeText()
        {

        }
        public CpclBarcodeText(Boolean enable)
        {
            this.Enabled = enable;
        }
        public CpclBarcodeText(Boolean enable, CpclFont font, decimal offset)
        {
            this.Enabled = enable;
            this.cFont = font;
            this.Offset = offset;
        }
        /// <summary>
        /// Writes name and size into this item's own default CpclFont. The three-argument overload
        /// stores the caller's font object instead, so later changes to that object show up here.
        /// </summary>
        public CpclBarcodeText(Boolean enable, string fontName, int fontSize, decimal offset)
        {
            this.Enabled = enable;
            this.cFont.Name = fontName;
            this.cFont.Size = fontSize;
            this.Offset = offset;
        }
    }

    public class CpclPDF417BarcodeItem
    {
        /// <summary>
        /// The header holds the coordinates, then only the options that were assigned. The data
        /// goes on its own line and ENDPDF closes the block. With the short constructor the header
        /// is "BARCODE PDF-417 " + coordinates alone. After Columns.val = 3 it also has " C 3".
        /// </summary>
        internal String Command
        {
            get
            {
                _Command = "";
                if (FieldOrientation.Orient == 90)
                {
                    _Command += "V";
                }
                _Command += "BARCODE PDF-417 " + this.Coordinate.Command + NarrowElementWidth.Command + NarrowElementHeight.Command + Columns.Command + SecurityLevel.Command;
                _Command += "\r\n" + this.Text + "\r\nENDPDF\r\n";
                return _Command;
            }
        }

        public CpclFieldCoordinate Coordinate = new CpclFieldCoordinate();
        public CpclFieldOrientation FieldOrientation = new CpclFieldOrientation();

        public String Text = "";
        public CpclBarcodeOptionalField<decimal> NarrowElementWidth = new CpclBarcodeOptionalField<decimal>(" XD");
        public CpclBarcodeOptionalField<decimal> NarrowElementHeight = new CpclBarcodeOptionalField<decimal>(" YD");
        public CpclBarcodeOptionalField<int> Columns = new CpclBarcodeOptionalField<int>(" C");
        public CpclBarcodeOptionalField<int> SecurityLevel = new CpclBarcodeOptionalField<int>(" S");
        private string _Command = "";
        public CpclPDF417BarcodeItem()
        {

        }
        /// <summary>
        /// Assigning every option marks all four as used, so all of them appear in the header even
        /// when zero is passed.
        /// </summary>
        public CpclPDF417BarcodeItem(CpclBarcodeOrientation orientation, decimal xCoordinate, decimal yCoordinate, decimal narrowElementWidth, decimal narrowElementHeight, int columns, int security, string text)
        {
            this.FieldOrientation.Orient = (int)orientation;
            this.Coordinate.X = xCoordinate;
            this.Coordinate.Y = yCoordinate;
            this.NarrowElementWidth.val = narrowElementWidth;
            this.NarrowElementHeight.val = narrowElementHeight;
            this.Columns.val = columns;
            this.SecurityLevel.val = security;
            this.Text = text;
        }
        public CpclPDF417BarcodeItem(CpclBarcodeOrientation orientation, decimal xCoordinate, decimal yCoordinate, string text)
        {
            this.FieldOrientation.Orient = (int)orientation;
            this.Coordinate.X = xCoordinate;
            this.Coordinate.Y = yCoordinate;
            this.Text = text;
        }
    }

    public class CpclMaxicodeBarcodeItem
    {

        /// <summary>
        /// There is no orientation check, so MaxiCode never gets the V prefix. The header line is
        /// followed by one line per assigned field: POST, CC, SC and UPS5 first, then one of two
        /// tag sets, then ZIPPER and FILLC, and ENDMAXICODE on its own line.
        /// </summary>
        internal String Command
        {
            get
            {
                _Command = "";
                _Command += "BARCODE MAXICODE " + this.Coordinate.Command;
                _Command += this.Post.Command + this.CountryCode.Command + this.ServiceClass.Command + this.UseUps5Tags.Command;
                // The UPS5 tag set is chosen only when UseUps5Tags was assigned and equals 1. If
                // it was never assigned, or holds any other value, only the MSG line from
                // Ups5OffTags can be written. Both groups can hold values at once, but only one
                // group is written.
                if((UseUps5Tags.Command.Length>0)&&(UseUps5Tags.val == 1)) 
                {
                    _Command += Ups5OnTags.LowPriorityMessageHeader.Command + Ups5OnTags.TransportationDataFormatHeader.Command + Ups5OnTags.TrackingNumber.Command + Ups5OnTags.StandardCarrierAlphaCode.Command + Ups5OnTags.Shipper.Command + Ups5OnTags.PickDay.Command +
                        Ups5OnTags.ShipId.Command + Ups5OnTags.PackageNofX.Command + Ups5OnTags.Weight.Command + Ups5OnTags.ValidateAddress.Command + Ups5OnTags.StreetAddress.Command + Ups5OnTags.City.Command +
                        Ups5OnTags.State.Command + Ups5OnTags.ExtraUserDefinedFields.Command + Ups5OnTags.EndOfTransmissionCharacter.Command + Ups5OnTags.FieldSeparatorCharacter.Command + Ups5OnTags.FormatTypeSeparator.Command;
                }
                else
                {
                    _Command += this.Ups5OffTags.LowPriorityMessage.Command;
                }
                    _Command += Zipper.Command + FillCharacter.Command;
                _Command += "\r\nENDMAXICODE\r\n";
                return _Command;
            }
        }

        public CpclFieldCoordinate Coordinate = new CpclFieldCoordinate();

        public CpclBarcodeOptionalFieldLineTerminated<string> Post = new CpclBarcodeOptionalFieldLineTerminated<string>("POST");
        public CpclBarcodeOptionalFieldLineTerminated<string> CountryCode = new CpclBarcodeOptionalFieldLineTerminated<string>("CC");
        public CpclBarcodeOptionalFieldLineTerminated<string> ServiceClass = new CpclBarcodeOptionalFieldLineTerminated<string>("SC");
        public CpclBarcodeOptionalFieldLineTerminated<int> UseUps5Tags = new CpclBarcodeOptionalFieldLineTerminated<int>("UPS5");
        public class CpclMaxicodeUps5OffTags
        {
            public CpclBarcodeOptionalFieldLineTerminated<string> LowPriorityMessage = new CpclBarcodeOptionalFieldLineTerminated<string>("MSG");
        }
        /// <summary>
        /// Command writes these fields in their declaration order. Unassigned ones produce nothing.
        /// </summary>
        public class CpclMaxicodeUps5OnTags
        {
            public CpclBarcodeOptionalFieldLineTerminated<string> LowPriorityMessageHeader = new CpclBarcodeOptionalFieldLineTerminated<string>("LPMS");
            public CpclBarcodeOptionalFieldLineTerminated<string> TransportationDataFormatHeader = new CpclBarcodeOptionalFieldLineTerminated<string>("HEAD");
            public CpclBarcodeOptionalFieldLineTerminated<string> TrackingNumber = new CpclBarcodeOptionalFieldLineTerminated<string>("TN");
            public CpclBarcodeOptionalFieldLineTerminated<string> StandardCarrierAlphaCode = new CpclBarcodeOptionalFieldLineTerminated<string>("SCAC");
            public CpclBarcodeOptionalFieldLineTerminated<string> Shipper = new CpclBarcodeOptionalFieldLineTerminated<string>("SHIPPER");
            public CpclBarcodeOptionalFieldLineTerminated<string> PickDay = new CpclBarcodeOptionalFieldLineTerminated<string>("PICKDAY");
            public CpclBarcodeOptionalFieldLineTerminated<string> ShipId = new CpclBarcodeOptionalFieldLineTerminated<string>("SHIPID");
            public CpclBarcodeOptionalFieldLineTerminated<string> PackageNofX = new CpclBarcodeOptionalFieldLineTerminated<string>("NX");
            public CpclBarcodeOptionalFieldLineTerminated<string> Weight = new CpclBarcodeOptionalFieldLineTerminated<string>("WEIGHT");
            public CpclBarcodeOptionalFieldLineTerminated<string> ValidateAddress = new CpclBarcodeOptionalFieldLineTerminated<string>("VAL");
            public CpclBarcodeOptionalFieldLineTerminated<string> StreetAddress = new CpclBarcodeOptionalFieldLineTerminated<string>("STADDR");
            public CpclBarcodeOptionalFieldLineTerminated<string> City = new CpclBarcodeOptionalFieldLineTerminated<string>("CITY");
            public CpclBarcodeOptionalFieldLineTerminated<string> State = new CpclBarcodeOptionalFieldLineTerminated<string>("ST");
            public CpclBarcodeOptionalFieldLineTerminated<string> ExtraUserDefinedFields = new CpclBarcodeOptionalFieldLineTerminated<string>("EXTRA");
            /// <summary>
            /// These byte fields print their number through Convert.ToString, so assigning 4 writes
            /// "EOT 4", not the character itself.
            /// </summary>
            public CpclBarcodeOptionalFieldLineTerminated<byte> EndOfTransmissionCharacter = new CpclBarcodeOptionalFieldLineTerminated<byte>("EOT");
            public CpclBarcodeOptionalFieldLineTerminated<byte> FieldSeparatorCharacter = new CpclBarcodeOptionalFieldLineTerminated<byte>("GS");
            public CpclBarcodeOptionalFieldLineTerminated<byte> FormatTypeSeparator = new CpclBarcodeOptionalFieldLineTerminated<byte>("RS");
        }
        public CpclMaxicodeUps5OffTags Ups5OffTags = new CpclMaxicodeUps5OffTags();
        public CpclMaxicodeUps5OnTags Ups5OnTags= new CpclMaxicodeUps5OnTags();
        public CpclBarcodeOptionalFieldLineTerminated<int> Zipper = new CpclBarcodeOptionalFieldLineTerminated<int>("ZIPPER");
        public CpclBarcodeOptionalFieldLineTerminated<byte> FillCharacter = new CpclBarcodeOptionalFieldLineTerminated<byte>("FILLC");
        private string _Command = "";
        public CpclMaxicodeBarcodeItem()
        {

        }
        /// <summary>
        /// Sets only the position. Every other field is left out until assigned.
        /// </summary>
        public CpclMaxicodeBarcodeItem(decimal xCoordinate, decimal yCoordinate)
        {
            this.Coordinate.X = xCoordinate;
            this.Coordinate.Y = yCoordinate;
        }
    }

    public class CpclAztecBarcodeItem
    {
        /// <summary>
        /// Same layout as PDF417. Optional inline parameters follow the coordinates in the fixed
        /// order XD, ECP, ME, F, M, ID, then come the data line and ENDAZTEC. The output order
        /// comes from this expression, not from the order in which the constructors assign values.
        /// </summary>
        internal String Command
        {
            get
            {
                _Command = "";
                if (FieldOrientation.Orient == 90)
                {
                    _Command += "V";
                }
                _Command += "BARCODE AZTEC " + this.Coordinate.Command + ElementWidth.Command + ErrorControlParameter.Command + IsMenuSymbol.Command + Flags.Command + NumberOfSymbolsForMessage.Command + IdText.Command;

                _Command += "\r\n" + this.Text + "\r\nENDAZTEC\r\n";
                return _Command;
            }
        }

        public CpclFieldCoordinate Coordinate = new CpclFieldCoordinate();
        public CpclFieldOrientation FieldOrientation = new CpclFieldOrientation();

        public String Text = "";
        public CpclBarcodeOptionalField<decimal> ElementWidth = new CpclBarcodeOptionalField<decimal>(" XD");
        public CpclBarcodeOptionalField<int> ErrorControlParameter = new CpclBarcodeOptionalField<int>(" ECP");
        public CpclBarcodeOptionalField<int> IsMenuSymbol = new CpclBarcodeOptionalField<int>(" ME");
        public CpclBarcodeOptionalField<int> Flags = new CpclBarcodeOptionalField<int>(" F");
        public CpclBarcodeOptionalField<int> NumberOfSymbolsForMessage = new CpclBarcodeOptionalField<int>(" M");
        /// <summary>
        /// A string option. Assigning it, even with null or an empty string, marks it used, so the
        /// ID keyword is still written.
        /// </summary>
        public CpclBarcodeOptionalField<string> IdText = new CpclBarcodeOptionalField<string>(" ID");
        private string _Command = "";
        public CpclAztecBarcodeItem()
        {

        }
        public CpclAztecBarcodeItem(CpclBarcodeOrientation orientation, decimal xCoordinate, decimal yCoordinate, decimal elementWidth, int errorControlParameter, int flags, int isMenuSymbol, int numberOfSymbolsForMessage, string idText, string text)
        {
            this.FieldOrientation.Orient = (int)orientation;
            this.Coordinate.X = xCoordinate;
            this.Coordinate.Y = yCoordinate;
            this.ElementWidth.val = elementWidth;
            this.ErrorControlParameter.val = errorControlParameter;
            this.Flags.val = flags;
            this.IsMenuSymbol.val = isMenuSymbol;
            this.NumberOfSymbolsForMessage.val = numberOfSymbolsForMessage;
            this.IdText.val = idText;
            this.Text = text;
        }
        /// <summary>
        /// Marks only ElementWidth as used; the other options stay out of the command.
        /// </summary>
        public CpclAztecBarcodeItem(CpclBarcodeOrientation orientation, decimal xCoordinate, decimal yCoordinate, decimal elementWidth, string text)
        {
            this.FieldOrientation.Orient = (int)orientation;
            this.Coordinate.X = xCoordinate;
            this.Coordinate.Y = yCoordinate;
            this.ElementWidth.val = elementWidth;
            this.Text = text;
        }
        public CpclAztecBarcodeItem(CpclBarcodeOrientation orientation, decimal xCoordinate, decimal yCoordinate, string text)
        {
            this.FieldOrientation.Orient = (int)orientation;
            this.Coordinate.X = xCoordinate;
            this.Coordinate.Y = yCoordinate;
            this.Text = text;
        }
    }

    /// <summary>
    /// Draws a box or line between two corners. Command gives the keyword, top-left coordinates,
    /// bottom-right coordinates and Width, e.g. a LINE with width 2 becomes "LINE " + corner1 + " "
    /// + corner2 + " 2" + CRLF.
    /// </summary>
    public class CpclDrawingItem
    {
        public CpclFieldCoordinate TopLeftCoordinate = new CpclFieldCoordinate();
        public CpclFieldCoordinate BottomRightCoordinate = new CpclFieldCoordinate();
        public CpclDrawingType DrawingType = CpclDrawingType.Line;
        public decimal Width;
        /// <summary>
        /// Maps DrawingType's numeric value to _DrawingNames by index. A value of zero or below is
        /// first rewritten to Box, and the rewrite changes the public field itself, so reading
        /// Command can change DrawingType.
        /// </summary>
        private String sDrawingType
        {
            get
            {
                if (((int)DrawingType <= 0) || ((int)DrawingType > _DrawingNames.Length))
                {
                    DrawingType = CpclDrawingType.Box;
                }
                return _DrawingNames[(int)DrawingType];
            }
        }

        private static String[] _DrawingNames = { "BOX", "LINE", "INVERSE-LINE" };

        private string _Command;
        public CpclDrawingItem()
        {

        }
        /// <summary>
        /// Copies X and Y out of the given coordinates instead of keeping the objects, so later
        /// changes to the arguments do not move this item.
        /// </summary>
        public CpclDrawingItem(CpclDrawingType drawingType, CpclFieldCoordinate topLeftCoordinate, CpclFieldCoordinate bottomRightCoordinate, decimal width)
        {
            this.DrawingType = drawingType;
            this.TopLeftCoordinate.X = topLeftCoordinate.X;
            this.TopLeftCoordinate.Y = topLeftCoordinate.Y;
            this.BottomRightCoordinate.X = bottomRightCoordinate.X;
            this.BottomRightCoordinate.Y = bottomRightCoordinate.Y;
            this.Width = width;
        }
        public CpclDrawingItem(CpclDrawingType drawingType, decimal topLeftXCoordinate, decimal topLeftYCoordinate, decimal bottomRightXCoordinate, decimal bottomRightYCoordinate, decimal width)
        {
            this.DrawingType = drawingType;
            this.TopLeftCoordinate.X = topLeftXCoordinate;
            this.TopLeftCoordinate.Y = topLeftYCoordinate;
            this.BottomRightCoordinate.X = bottomRightXCoordinate;
            this.BottomRightCoordinate.Y = bottomRightYCoordinate;
            this.Width = width;
        }
        internal string Command
        {
            get
            {
                _Command = "";
                _Command += this.sDrawingType + " " + this.TopLeftCoordinate.Command + " " + this.BottomRightCoordinate.Command + " " + Width + "\r\n";
                return _Command;
            }
        }

    }

    /// <summary>
    /// Emits the pattern as its integer enum value, "PATTERN " + number + CRLF. The catch returns a
    /// fixed PATTERN 100 line.
    /// </summary>
    public class CpclDrawingPatternItem
    {
        public CpclDrawingPattern Pattern = CpclDrawingPattern.FilledSolid;
        public CpclDrawingPatternItem(CpclDrawingPattern pattern)
        {
            Pattern = pattern;
        }
        internal String Command
        {
            get
            {
                try
                {
                    return "PATTERN " + Convert.ToString((int)this.Pattern) + "\r\n";
                }
                catch
                {
                    return "PATTERN 100\r\n";
                }
            }
        }
    }

    public class CpclGraphicsCommand
    {

        /// <summary>
        /// Gives only the header of a graphics command: V if rotated, CG for Compressed and EG for
        /// any other type, then width, height and coordinates. The result ends with a space and no
        /// line terminator, so whatever is sent next continues the same line.
        /// </summary>
        internal String Command
        {
            get
            {
                _Command = "";
                if (FieldOrientation.Orient == 90)
                {
                    _Command += "V";
                }
                if (GraphicsType == CpclGraphicsType.Compressed)
                {
                    _Command += "CG";
                }
                else
                {
                    _Command += "EG";
                }
                _Command += " " + this.Width + " " + this.Height + " " + this.Coordinate.Command + " ";
                return _Command;
            }
        }

        public CpclFieldCoordinate Coordinate = new CpclFieldCoordinate();
        public CpclFieldOrientation FieldOrientation = new CpclFieldOrientation();
        public CpclGraphicsType GraphicsType;
        public decimal Width;
        public decimal Height;
        private string _Command = "";

        public CpclPrintDataSourceItem GraphicsSource = new CpclPrintDataSourceItem();

        public CpclGraphicsCommand() 
        {

        }
        /// <summary>
        /// This overload stores the caller's coordinate object itself, so later changes to it move
        /// the graphic. The other overload writes X and Y into the item's existing coordinate.
        /// </summary>
        public void SetGraphicsParams(CpclGraphicsOrientation orientation, CpclGraphicsType graphicsType, decimal width, decimal height, CpclFieldCoordinate coordinate)
        {
            FieldOrientation.Orient = (int)orientation;
            GraphicsType = graphicsType;
            Width = width;
            Height = height;
            Coordinate = coordinate;
        }
        public void SetGraphicsParams(CpclGraphicsOrientation orientation, CpclGraphicsType graphicsType, decimal width, decimal height, decimal xCoordinate, decimal yCoordinate)
        {
            FieldOrientation.Orient = (int)orientation;
            GraphicsType = graphicsType;
            Width = width;
            Height = height;
            Coordinate.X = xCoordinate;
            Coordinate.Y = yCoordinate;
        }
    }
}
