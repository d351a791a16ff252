/*
 * Turns drawn report elements (text, boxes, barcodes, images) into ZPL command strings for a Zebra
 * printer. PrepareForReport renders the report twice: first with _measuring set, when output is
 * discarded and only the bottom edge in _labelLength and each section's height in _chunkLengths
 * are kept, then for real, emitting setup and one ^XA…^XZ format per chunk with its own ^LL
 * length. Draw methods shift y by _yOffset so each chunk starts at its top. Logos are downloaded
 * to printer storage once per process and recalled by path, while signatures are sent inline with
 * ZPL ASCII compression.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using sollevik;

namespace MobilePrinting
{
    public class CommandBuilderForZebra : CommandBuilderBase
    {
        /// <summary>
        /// Static, so it is shared by every builder instance and subclass; it names the logos
        /// already downloaded and lasts until ResetLogoFiles clears it.
        /// </summary>
        protected static readonly sollevik.HashSet<string> LogoFiles = new sollevik.HashSet<string>();
        public static void ResetLogoFiles()
        {
            LogoFiles.Clear();
        }

        /// <summary>
        /// Heights in dots of each section recorded during the measuring pass; index 0 sets the
        /// first format's ^LL and _onChunk walks the rest.
        /// </summary>
        protected readonly List<int> _chunkLengths = new List<int>();
        /// <summary>
        /// Largest bottom edge drawn so far, in absolute report coordinates before any offset.
        /// </summary>
        protected int _labelLength;
        protected int _priorLabelLength;
        protected bool _measuring;
        protected int _onChunk;
        /// <summary>
        /// Absolute y where the current chunk begins; subtracted from every y drawn in it.
        /// </summary>
        protected int _yOffset;
        protected string _imageCommand = ZPL.ImageMove;

        public CommandBuilderForZebra(PrintRequest printRequest)
            : base(printRequest, false)
        {
        }

        protected int OffsetY(int y)
        {
            // Clamped at 0 so items above the chunk start land on its top row; with _yOffset 400,
            // y 500 becomes 100 and y 300 becomes 0.
            return Math.Max(0, y - this._yOffset);
        }

        protected override IEnumerable<string> DrawText(string text, int x, int y, int scale)
        {
            // Extent is taken before offsetting so chunk lengths stay in absolute coordinates;
            // scale 2 reserves 48 dots.
            this._labelLength = Math.Max(this._labelLength, y + (scale * 24));
            y = OffsetY(y);
            var h = scale * 18;
            var w = scale * 10;
            // Scale 2 gives font height 36 and width 20, so this becomes "^ADN,36,20".
            var com = CommandBuilderForZebra.Command(ZPL.SetBitmappedFont, h, w);
            var origin = CommandBuilderForZebra.Command(ZPL.FieldOrigin, x, y);
            yield return com + origin + CommandBuilderForZebra.Command(ZPL.FieldData, text) + CommandBuilderForZebra.Command(ZPL.FieldSeparator);
        }

        protected override IEnumerable<string> DrawBox(int x, int y, int width, int height)
        {
            this._labelLength = Math.Max(this._labelLength, y + height);
            y = OffsetY(y);
            var origin = CommandBuilderForZebra.Command(ZPL.FieldOrigin, x, y);
            // The third ^GB value, 3, is the border thickness in dots.
            yield return origin + Command(ZPL.GraphicBox, width, height, 3) + ZPL.FieldSeparator;
        }

        protected override IEnumerable<string> DrawBarcode(PrintReport.PrintBarcode.CodeType code, string rawCode, int x, int y, int width,
                                                           int height)
        {
            this._labelLength = Math.Max(this._labelLength, y + height);
            y = OffsetY(y);
            String barcodeType;
            if (code == PrintReport.PrintBarcode.CodeType.Code128)
                barcodeType = ZPL.BarcodeCode128;
            else if (code == PrintReport.PrintBarcode.CodeType.Upc)
            {
                // Barcode symbology is chosen from the digit count: 13 gives EAN-13, 10 to 12
                // gives UPC-A, 7 or 8 gives UPC-E, and any other length, such as 9 or 14, falls
                // back to Code 128.
                if (rawCode.Length == 13)
                    barcodeType = ZPL.BarcodeEAN13;
                else if (rawCode.Length >= 10 && rawCode.Length <= 12)
                    barcodeType = ZPL.BarcodeUPCA;
                else if (rawCode.Length >= 7 && rawCode.Length <= 8)
                    barcodeType = ZPL.BarcodeUPCE;
                else
                    barcodeType = ZPL.BarcodeCode128;
            }
            else
                barcodeType = ZPL.BarcodeCode128;

            var origin = CommandBuilderForZebra.Command(ZPL.FieldOrigin, x, y);
            const String field = ZPL.BarCodeFieldDefault;
            // '2' is a single char, not char[], so Command emits "^BY2"; the type prefix already
            // ends in a comma, so height 80 yields "^BCN,80".
            yield return origin + CommandBuilderForZebra.Command(field, '2') + CommandBuilderForZebra.Command(barcodeType, height) +
                         CommandBuilderForZebra.Command(ZPL.FieldData, rawCode) + ZPL.FieldSeparator;
        }

        protected override IEnumerable<string> DrawImage(PrintReport.PrintIcon line, int x, int y)
        {
            this._labelLength = Math.Max(this._labelLength, y + line.Height);
            y = OffsetY(y);
            if (line.Filename == "AUTOGRAF")
            {
                // Signatures are not stored on the printer, so the bitmap is split into rows and
                // sent inline in the field.
                var signatureLines = ImageBytesToArrayOfLines(line.RawBytesToPrint, line.Stride);

                var origin = CommandBuilderForZebra.Command(ZPL.FieldOrigin, x, y);
                // Yields "^GFA,total,total,stride," then the compressed rows; the byte count is
                // given twice, as both total and field size.
                yield return origin + CommandBuilderForZebra.Command(ZPL.GraphicField, 'A', line.RawBytesToPrint.Length,
                                              line.RawBytesToPrint.Length, line.Stride, signatureLines) + ZPL.FieldSeparator;
            }
            else
            {
                var origin = CommandBuilderForZebra.Command(ZPL.FieldOrigin, x, y);
                // Recalls the stored copy as e:NAME.GRF with the command held in _imageCommand,
                // which subclasses may replace.
                yield return origin + CommandBuilderForZebra.Command(_imageCommand, GetZebraFilePath(isLogo: true, addExtension: true, fileName: line.Filename)) +
                             CommandBuilderForZebra.Command(ZPL.FieldSeparator);
            }
        }

        protected override IEnumerable<String> DownloadImage(PrintReport.PrintIcon line)
        {
            // Skipped while measuring so the discarded pass neither sends a download nor marks the
            // logo as already sent.
            if (!_measuring && !(line.Filename == "AUTOGRAF") && !LogoFiles.Contains(line.Filename))
            {
                // Sent as its own ^XA…^XZ format ahead of the label; the ~DG name carries no
                // extension, while DrawImage adds .GRF when recalling.
                yield return
                    ZPL.StartFormat +
                    Command(
                        ZPL.DownloadGraphics, 
                        GetZebraFilePath(isLogo: true, addExtension: false, fileName: line.Filename), 
                        line.RawBytesToPrint.Length, 
                        line.Stride, 
                        ImageBytesToArrayOfLines(line.RawBytesToPrint, line.Stride)) +
                    ZPL.EndFormat;
                // Runs only when the caller enumerates past the yielded command, so the logo
                // counts as sent once that command has been taken.
                LogoFiles.Add(line.Filename);
            }
        }

        public static string GetCommandToSetToZPL()
        {
            // An SGD line, not ZPL, that switches the printer's command language to ZPL; CRLFs
            // surround it so it stands on its own line.
            return "\r\n" +
               "! U1 setvar \"device.languages\" \"zpl\"" + "\r\n";
        }

        public override IEnumerable<string> PreparePrinter()
        {
            if (!_measuring)
            {
                yield return
                    GetCommandToSetToZPL() +
                    ZPL.StartFormat +
                    ZPL.SetZPLModeToVersion2 +
                    ZPL.EndFormat;
            }
        }

        public override IEnumerable<string> CancelCurrentPrintJob()
        {
            // Two separate strings: an SGD line that cancels stored formats and re-selects ZPL,
            // then a ZPL format with ~JA to cancel all jobs and ~DN to abort any unfinished
            // graphic download.
            yield return "\r\n" + "! U1 do \"formats.cancel_all\" \"\"" + "\r\n" +
                        "! U1 setvar \"device.languages\" \"zpl\"" + "\r\n";

            yield return ZPL.StartFormat + 
                    ZPL.CancelAll + 
                    ZPL.AbortDownloadGraphic +
                    ZPL.EndFormat;
        }

        /// <summary>
        /// Virtual so a subclass can choose orientation; here the label prints inverted.
        /// </summary>
        protected virtual String PrintOrientationComand
        {
            get { return ZPL.PrintOrientationInverted; }
        }

        protected override IEnumerable<string> PrepareForReport()
        {
            // A call made while _measuring is already set yields nothing.
            if (!_measuring)
            {
                this._measuring = true;
                var renderResult = this.Render();
                // The empty callback only consumes the render result; its strings are thrown away
                // and only the recorded chunk lengths are kept.
                renderResult.ForEach(s =>
                {
                });
                // Reset so the real pass measures extents from zero again.
                this._labelLength = 0;
                this._measuring = false;
                // Needs at least one recorded chunk, since _chunkLengths[0] sets the first label
                // length; ^MNN selects continuous media, ^LS applies XOffset and ^JUS saves these
                // settings on the printer.
                yield return ZPL.StartFormat + ZPL.SetZPLModeToVersion2 + ZPL.EndFormat +
                             ZPL.StartFormat + PrintOrientationComand + ZPL.ContinuousFeedMediaTracking +
                             CommandBuilderForZebra.Command(ZPL.LabelLength, _chunkLengths[0]) +
                             CommandBuilderForZebra.Command(ZPL.LabelShift, XOffset) + ZPL.EndFormat +
                             ZPL.StartFormat + ZPL.SaveConfiguration + ZPL.EndFormat;
                // Opens the format that the first chunk's drawing commands go into.
                yield return CommandBuilderForZebra.Command(ZPL.StartFormat);
            }
        }

        protected override IEnumerable<string> Flush()
        {
            // Closes the last open format, then sends a separate format that only sets the label
            // length.
            yield return CommandBuilderForZebra.Command(ZPL.EndFormat);
            yield return ZPL.StartFormat + CommandBuilderForZebra.Command(ZPL.LabelLength, 160) + ZPL.EndFormat;
        }

        protected override IEnumerable<string> FlushSection()
        {
            if (this._measuring)
            {
                // Section heights are the difference between successive extents: sections ending
                // at 400 and 900 record 400 and 500.
                this._chunkLengths.Add(this._labelLength - this._priorLabelLength);
                this._priorLabelLength = this._labelLength;
            }
            else
            {
                // Chunk 0 was opened by PrepareForReport, so the index is advanced before looking
                // up the next length.
                if (++this._onChunk < this._chunkLengths.Count)
                {
                    var chunkLength = this._chunkLengths[this._onChunk];
                    // With chunks [400, 500], leaving the first sets _yOffset to 400 and sends
                    // ^LL500, so an item at y 450 is drawn at 50.
                    this._yOffset = this._labelLength;
                    yield return ZPL.EndFormat + ZPL.StartFormat + CommandBuilderForZebra.Command(ZPL.LabelLength, chunkLength) + ZPL.EndFormat + ZPL.StartFormat;
                }
                else
                {
                    // With no recorded chunk left, the format closes and a 100-dot format holding
                    // a blank field at 0,0 is opened, which Flush later closes.
                    yield return ZPL.EndFormat + ZPL.StartFormat + CommandBuilderForZebra.Command(ZPL.LabelLength, 100) + ZPL.EndFormat +
                            ZPL.StartFormat + CommandBuilderForZebra.Command(ZPL.FieldOrigin, 0, 0) + CommandBuilderForZebra.Command(ZPL.FieldData, " ") +
                                 CommandBuilderForZebra.Command(ZPL.FieldSeparator);
                }
            }
        }

        protected byte[][] ImageBytesToArrayOfLines(byte[] bytes, int stride)
        {
            // Returns one byte array per image row, the shape Command checks for on its last
            // argument to select compressed output.
            return bytes.Split(stride).Select(x => x.ToArray()).ToArray();
        }

        protected static String Command(string command, params object[] arguments)
        {
            var builder = new StringBuilder();

            // A trailing char[] or byte[][] is held back from the comma list because it is written
            // after it in a different form.
            var takeCount = arguments.Length;
            if (arguments.Any())
            {
                if (arguments.Last() is char[] || arguments.Last() is byte[][])
                    takeCount--;
            }

            // Other arguments are joined with commas straight after the command: Command("^FO",
            // 10, 20) gives "^FO10,20", and no arguments gives the bare command.
            builder.Append(command +
                string.Join(",",
                    arguments.Take(takeCount).Select(x => x.ToString()).ToArray()
                )
            );

            if (takeCount >= arguments.Length)
                return builder.ToString();

            builder.Append(',');

            if (arguments.Last() is char[])
                builder.Append(arguments.Last());
            else if (arguments.Last() is IEnumerable<byte[]>)
                ZebraSignature.AppendZPLCompressedString(builder, (IEnumerable<byte[]>)arguments.Last());
            return builder.ToString();
        }

        private string GetZebraDrive(bool isLogo)
        {
            if (isLogo)
            {
                return "e";
            }
            else
            {
                return "r";
            }
        }

        private string GetZebraFilePath(bool isLogo, bool addExtension, string fileName)
        {
            // Logos give "e:NAME.GRF" with the extension and "e:NAME" without it.
            var zebraPath = GetZebraDrive(isLogo) + ':' + fileName + (addExtension ? ".GRF" : "");
            return zebraPath;
        }

        private static class ZebraSignature
        {
            /// <summary>
            /// Writes rows as ZPL ASCII-compressed hex: a row equal to the one before becomes ':',
            /// and runs of a repeated digit get count letters in front, G–Y for 1–19 and g–z for
            /// multiples of 20 up to 400.
            /// </summary>
            internal static void AppendZPLCompressedString(StringBuilder sb, IEnumerable<byte[]> lines)
            {
                byte[] previousLine = null;
                int copies;
                int y;
                int z;
                foreach (var line in lines)
                {
                    if (previousLine != null && previousLine.SequenceEqual(line))
                        sb.Append(':'); // Replace a duplicate line with a ':'
                    else
                    {
                        previousLine = line;
                        foreach (HexPair pair in HexPair.GetHexPairs(line.GetHexDigits()))
                        {
                            copies = pair.Copies;
                            // A row's final run of '0' is cut short: one zero is written as '0',
                            // two as ',' and an odd count above one as '0,'; the comma fills the
                            // rest of the row with zeros.
                            if (pair.IsLast && pair.HexDigit == '0')
                            {
                                if (copies%2 == 1)
                                    sb.Append('0');

                                if (copies < 2)
                                    break;
                                
                                sb.Append(',');
                                break;
                            }

                            if (copies > 1)
                            {
                                // Counts are split into twenties and a remainder; 45 gives y 2 and
                                // z 5, so "hK" goes before the digit, while a single copy gets no
                                // prefix.
                                y = copies/20;
                                z = copies%20;
                                // Each 'z' stands for 400, that is 20 twenties, leaving y between
                                // 1 and 20 for a single letter from g to z.
                                for (; y > 20; y -= 20)
                                    sb.Append('z');
                                if (y > 0)
                                    sb.Append((Char)('g' + y - 1));
                                if (z > 0)
                                    sb.Append((Char)('G' + z - 1));
                            }

                            sb.Append(pair.HexDigit);
                        }
                    }
                }
            }

            /// <summary>
            /// One run of identical hex digits in a row, with a flag for the row's final run.
            /// </summary>
            private struct HexPair
            {
                public readonly int Copies;
                public readonly Char HexDigit;
                public readonly Boolean IsLast;

                private HexPair(int copies, Char hexDigit, Boolean isLast)
                {
                    this.Copies = copies;
                    this.HexDigit = hexDigit;
                    this.IsLast = isLast;
                }

                internal static IEnumerable<HexPair> GetHexPairs(IEnumerable<Char> hexDigits)
                {
                    // Runs are counted from the first digit; empty input yields no pairs.
                    int count = 0;
                    Char last = '\0';
                    Char current;
                    foreach (var item in hexDigits)
                    {
                        current = item;
                        if (current == last)
                        {
                            count++;
                            continue;
                        }
                        if (count > 0)
                            yield return new HexPair(count, last, false);
                        count = 1;
                        last = current;
                    }
                    // Only the run still open when the input ends is flagged IsLast, which drives
                    // the trailing-zero handling.
                    if (count > 0)
                        yield return new HexPair(count, last, true);
                }
            }
        }

        /// <summary>
        /// ZPL command prefixes; those ending in a comma already carry the N orientation parameter,
        /// so Command adds the next value straight after them.
        /// </summary>
        protected static class ZPL
        {
            public const string CancelAll = "~JA";

            public const string AbortDownloadGraphic = "~DN";

            public const string SetZPLModeToVersion2 = "^SZ2";

            public const string BarcodeCode128 = "^BCN,";

            public const string BarcodeEAN13 = "^BEN,";

            public const string BarcodeUPCA = "^BUN,";

            public const string BarcodeUPCE = "^B9N,";

            public const string PrintOrientationInverted = "^POI";

            public const string PrintOrientationNormal = "^PON";

            public const string SetBitmappedFont = "^ADN,";

            public const string BarCodeFieldDefault = "^BY";

            public const string DownloadGraphics = "~DG";

            public const string DownloadObject = "~DY";

            public const string FieldData = "^FD";

            public const string FieldOrigin = "^FO";

            public const string FieldSeparator = "^FS";

            public const string GraphicBox = "^GB";

            public const string GraphicDiagonalLine = "^GD";

            public const string GraphicField = "^GF";

            public const string ContinuousFeedMediaTracking = "^MNN";

            public const string LabelLength = "^LL";

            public const string LabelShift = "^LS";

            public const string LabelWidth = "^LW";

            public const string StartFormat = "^XA";

            public const string EndFormat = "^XZ";

            public const string RecallGraphic = "^XG";

            public const string ImageMove = "^IM";

            public const string SaveConfiguration = "^JUS";

            public const String StartPrint = "^SP";

            public const String DeleteFile = "^ID";

        }
    }
}
