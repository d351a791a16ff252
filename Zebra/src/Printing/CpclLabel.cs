/*
 * Builds one CPCL label. The inherited PrintObjects list collects text, barcode, drawing, graphics
 * and setting objects, and ConvertToBytes turns them into the printer byte stream held in
 * printData. Conversion writes a header built from the public size fields and format flags, then
 * each object's Command text in list order, then a trailer. Header and trailer are computed at
 * conversion time, so the public fields can change at any point before it. Commands queued by the
 * base setters, by contrast, keep the text they had when set. Data source items add no text but
 * record a segment at the current byte offset.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel.Design;
using Zebra.UI;

namespace Zebra.Printing
{
    public class CpclLabel : CpclCommonCommands
    {
        /// <summary>
        /// Resolution, offset, height and quantity feed only the header line. Height defaults to
        /// 100 and Quantity to 1.
        /// </summary>
        public int xResolution = 200;
        public int yResolution = 200;
        public decimal xOffset;
        public decimal Height = 100;
        public int Quantity = 1;
        private string _Header = "";
        /// <summary>
        /// When this is true and no format is used, the trailer puts FORM before PRINT.
        /// </summary>
        public bool FormFeed = true;
        private string _Trailer = "";
        /// <summary>
        /// These flags decide the header: using a format overrides defining one. Both calls share
        /// _FormatFileName, so the last call sets the name.
        /// </summary>
        private bool _DefineFormat = false;
        private bool _UseFormat = false;

        private String _FormatFileName = "";

        /// <summary>
        /// Initializes a new instance of the CpclLabel.
        /// </summary>
        public CpclLabel()
        {
            this.printData.encoding = System.Text.Encoding.GetEncoding(1252);
        }

        public void AddTextItem(CpclTextOrientation orient,
            String fontName, int fontSize, decimal xCoordinate, decimal yCoordinate,
            String text)
        {
            CpclTextItem cpclTextItem = new CpclTextItem(orient, fontName, fontSize,
            xCoordinate, yCoordinate, text);
            Add(cpclTextItem);
        }

        public void AddBarcodeItem(CpclBarcodeItem.Symbology symbology,
            CpclBarcodeOrientation orientation,
            decimal width, int ratio, decimal height,
            decimal xCoordinate, decimal yCoordinate, String text)
        {

            CpclBarcodeItem cpclBarcodeItem = new CpclBarcodeItem(orientation,
                symbology, width, ratio, height, xCoordinate, yCoordinate, text);

            Add(cpclBarcodeItem);
        }

        /// <summary>
        /// Same as the enum overload, but passes the symbology to CpclBarcodeItem as a string.
        /// </summary>
        public void AddBarcodeItem(String symbology,
            CpclBarcodeOrientation orientation,
            decimal width, int ratio, decimal height,
            decimal xCoordinate, decimal yCoordinate, String text)
        {

            CpclBarcodeItem cpclBarcodeItem = new CpclBarcodeItem(orientation,
                symbology, width, ratio, height, xCoordinate, yCoordinate, text);

            Add(cpclBarcodeItem);
        }
        /// <summary>
        /// Sets the rotation of all tmr or tnr command scalable text fields. applied after the text has
        /// been converted. Valid range for the argument is 0, 90, 180, or 270.
        /// </summary>
        public void SetScalableTextRotation(int rotation)
        {
            CpclScalableTextRotation setRotation =
                new CpclScalableTextRotation(rotation);
            Add(setRotation);
        }

        public void SetPace(CpclPaceSelections paceMode)
        {
            CpclPace pace =
                new CpclPace(paceMode);
            Add(pace);
        }

        public void SetDrawingPattern(CpclDrawingPattern pattern)
        {
            CpclDrawingPatternItem drawingPattern =
                new CpclDrawingPatternItem(pattern);
            Add(drawingPattern);
        }

        /// <summary>
        /// Only sets the flag and name. The DF line is written when ConvertToBytes builds the
        /// header.
        /// </summary>
        public void SetAsFormat(String formatFileName)
        {
            this._DefineFormat = true;
            this._FormatFileName = formatFileName;
        }

        /// <summary>
        /// Once this is set, the header becomes a single UF line and the trailer is empty, so the
        /// size fields, FormFeed and PRINT are all left out.
        /// </summary>
        public void UseFormat(String formatFileName)
        {
            this._UseFormat = true;
            this._FormatFileName = formatFileName;
        }

        public void Add(CpclTextItem textItem)
        {
            PrintObjects.Add(textItem);
        }

        public void Add(CpclFontGroup fontGroup)
        {
            PrintObjects.Add(fontGroup);
        }

        public void Add(CpclTextConcat textConcat)
        {
            PrintObjects.Add(textConcat);
        }

        public void Add(CpclMultilineTextItem multilineText)
        {
            PrintObjects.Add(multilineText);
        }

        public void Add(CpclScalableTextRotation setRotation)
        {
            PrintObjects.Add(setRotation);
        }

        public void Add(CpclScalableTextItem scalableText)
        {
            PrintObjects.Add(scalableText);
        }
        public void Add(CpclScaleToFitTextItem stfText)
        {
            PrintObjects.Add(stfText);
        }

        public void Add(CpclPace setPace)
        {
            PrintObjects.Add(setPace);
        }

        public void Add(CpclBarcodeItem barcodeItem)
        {
            PrintObjects.Add(barcodeItem);
        }

        public void Add(CpclPDF417BarcodeItem barcodeItem)
        {
            PrintObjects.Add(barcodeItem);
        }

        public void Add(CpclMaxicodeBarcodeItem barcodeItem)
        {
            PrintObjects.Add(barcodeItem);
        }

        public void Add(CpclAztecBarcodeItem barcodeItem)
        {
            PrintObjects.Add(barcodeItem);
        }

        public void Add(CpclDrawingItem drawingItem)
        {
            PrintObjects.Add(drawingItem);
        }

        public void Add(CpclDrawingPatternItem drawingPatternItem)
        {
            PrintObjects.Add(drawingPatternItem);
        }

        public void Add(CpclPresentAt presentAtItem)
        {
            PrintObjects.Add(presentAtItem);
        }

        /// <summary>
        /// Builds a CpclPresentAt, which leaves its length at 0 when given a non-positive length.
        /// </summary>
        public void SetPresetAt(decimal length, int retractDelayIn125MsIncrements)
        {
            CpclPresentAt presentAt = new CpclPresentAt(
                length, retractDelayIn125MsIncrements);
            Add(presentAt);
        }

        /// <summary>
        /// Follows the same three-entry pattern as the PCX overload in the base class.
        /// </summary>
        public void Add(CpclExpandedGraphicsItem graphicsItem)
        {
            PrintObjects.Add(graphicsItem);
            PrintObjects.Add(graphicsItem.GraphicsSource);
            PrintObjects.Add("\r\n"); //Allows Graphics to require trailing Byte or not, '\n'
        }

        public void Add(CpclCompressedGraphicsItem graphicsItem)
        {
            PrintObjects.Add(graphicsItem);
            PrintObjects.Add(graphicsItem.GraphicsSource);
            PrintObjects.Add("\r\n"); //Allows Graphics to require trailing Byte or not, '\n'
        }

        public void Add(SignaturePrintControl signature)
        {
            PrintObjects.Add(signature);
        }

        internal void ConvertToBytes()
        {
            String byteString = "";

            // Zeroes the cursor and clears the segments so that a second conversion starts fresh
            // rather than appending to the previous one.
            this.printData.PrintByteDataCount = 0;
            this.printData.Clear();

            // The header goes first and the trailer last, bracketing every queued object.
            this.printData.AddByteData(Header);

            foreach (Object o in this.PrintObjects)
            {
                byteString = "";
                // Matching uses the exact runtime type, so a subclass of a listed type, or any
                // unlisted type, contributes an empty string.
                Type t = o.GetType();
                if (t == typeof(String))
                {
                    byteString = "" + o;
                }
                else if (t == typeof(CpclTextItem))
                {
                    byteString = ((CpclTextItem)o).Command;
                }
                else if (t == typeof(CpclFontGroup))
                {
                    byteString = ((CpclFontGroup)o).Command;
                }
                else if (t == typeof(CpclTextConcat))
                {
                    byteString = ((CpclTextConcat)o).Command;
                }
                else if (t == typeof(CpclMultilineTextItem))
                {
                    byteString = ((CpclMultilineTextItem)o).Command;
                }
                else if (t == typeof(CpclScalableTextItem))
                {
                    byteString = ((CpclScalableTextItem)o).Command;
                }
                else if (t == typeof(CpclScaleToFitTextItem))
                {
                    byteString = ((CpclScaleToFitTextItem)o).Command;
                }
                else if (t == typeof(CpclUnitOfMeasure))
                {
                    byteString = ((CpclUnitOfMeasure)o).Command;
                }
                else if (t == typeof(CpclPace))
                {
                    byteString = ((CpclPace)o).Command;
                }
                else if (t == typeof(CpclScalableTextRotation))
                {
                    byteString = ((CpclScalableTextRotation)o).Command;
                }
                else if (t == typeof(CpclFieldJustification))
                {
                    byteString = ((CpclFieldJustification)o).Command;
                }
                else if (t == typeof(CpclBarcodeItem))
                {
                    byteString = ((CpclBarcodeItem)o).Command;
                }
                else if (t == typeof(CpclPDF417BarcodeItem))
                {
                    byteString = ((CpclPDF417BarcodeItem)o).Command;
                }
                else if (t == typeof(CpclMaxicodeBarcodeItem))
                {
                    byteString = ((CpclMaxicodeBarcodeItem)o).Command;
                }
                else if (t == typeof(CpclAztecBarcodeItem))
                {
                    byteString = ((CpclAztecBarcodeItem)o).Command;
                }
                else if (t == typeof(CpclDrawingItem))
                {
                    byteString = ((CpclDrawingItem)o).Command;
                }
                else if (t == typeof(CpclDrawingPatternItem))
                {
                    byteString = ((CpclDrawingPatternItem)o).Command;
                }
                else if (t == typeof(CpclExpandedGraphicsItem))
                {
                    byteString = ((CpclExpandedGraphicsItem)o).Command;
                }
                else if (t == typeof(CpclCompressedGraphicsItem))
                {
                    byteString = ((CpclCompressedGraphicsItem)o).Command;
                }
                else if (t == typeof(CpclPcxGraphicsItem))
                {
                    byteString = ((CpclPcxGraphicsItem)o).Command;
                }
                else if (t == typeof(CpclCommandString))
                {
                    byteString = ((CpclCommandString)o).Command;
                }
                else if (t == typeof(CpclOnOutOfPaper))
                {
                    byteString = ((CpclOnOutOfPaper)o).Command;
                }
                else if (t == typeof(CpclPresentAt))
                {
                    byteString = ((CpclPresentAt)o).Command;
                }
                else if (t == typeof(CpclSetFormFeedCommand))
                {
                    byteString = ((CpclSetFormFeedCommand)o).Command;
                }
                else if (t == typeof(CpclBarcodeText))
                {
                    byteString = ((CpclBarcodeText)o).Command;
                }
                else if (t == typeof(CpclSetMag))
                {
                    byteString = ((CpclSetMag)o).Command;
                }
                else if (t == typeof(SignaturePrintControl))
                {
                    byteString = ((SignaturePrintControl)o).Command;
                }

                // Runs for every object, including those that matched no branch, in which case the
                // empty string adds no bytes.
                this.printData.AddByteData(byteString);
                // A data source item produces no text. Instead it records where its data belongs,
                // taking Str first, then ByteData, then Stream, and always using the whole source.
                if (t == typeof(CpclPrintDataSourceItem))
                {
                    if (((CpclPrintDataSourceItem)o).Str != null)
                    {
                        this.printData.AddSegment(((CpclPrintDataSourceItem)o).Str);
                    }
                    else if (((CpclPrintDataSourceItem)o).ByteData != null)
                    {
                        this.printData.AddSegment(((CpclPrintDataSourceItem)o).ByteData,
                            0, ((CpclPrintDataSourceItem)o).ByteData.Length);
                    }
                    else if (((CpclPrintDataSourceItem)o).Stream != null)
                    {
                        // The stream length is narrowed to Int32 for the segment count.
                        this.printData.AddSegment(((CpclPrintDataSourceItem)o).Stream,
                            0, (Int32)((CpclPrintDataSourceItem)o).Stream.Length);
                    }
                }
            }
            // The trailer is evaluated here, so FormFeed and the format flags are read at this
            // point.
            this.printData.AddByteData(Trailer);

        }

        private String Header
        {
            get
            {
                String header;
                try
                {
                    // The header is rebuilt from scratch on each read.
                    this._Header = "";

                    if (this._UseFormat)
                    {
                        this._Header += "! UF " + this._FormatFileName + "\r\n";
                    }
                    else
                    {
                        if (this._DefineFormat)
                        {
                            this._Header += "! DF " + this._FormatFileName + "\r\n";
                        }
                        // Example with defaults: xOffset 0, both resolutions 200, Height 100 and
                        // Quantity 1 give "! 0 200 200 100 1\r\n". Decimals are formatted with the
                        // invariant culture.
                        this._Header += "! " +
                            Convert.ToString(this.xOffset, System.Globalization.CultureInfo.InvariantCulture) + " " +
                            this.xResolution + " " +
                            this.yResolution + " " +
                            Convert.ToString(Height, System.Globalization.CultureInfo.InvariantCulture) + " " +
                            this.Quantity + "\r\n";
                    }
                    header = _Header;
                }
                catch
                {
                    // If building the text throws, this fixed header line is returned instead.
                    this._Header = "! 0 200 200 200 1\r\n";
                    header = _Header;
                }

                return header;
            }
        }

        private String Trailer
        {
            get
            {
                this._Trailer = "";
                // With a format in use nothing is appended, so the trailer stays empty.
                if (!this._UseFormat)
                {
                    if (this.FormFeed)
                    {
                        this._Trailer += "FORM\r\n";
                    }
                    this._Trailer += "PRINT\r\n";
                }

                return this._Trailer;
            }
        }
    }


}
