/*
 * Turns a PrintRequest into a lazily produced stream of printer command strings, while subclasses
 * supply the actual command syntax through the abstract Draw, Download, Prepare and Flush members.
 * The constructor fixes the character and row metrics, reads the left offset and has the request
 * build its automatic sections. Render first emits image downloads for all icons and the report
 * preamble, then walks every section chunk by chunk, converting the grid rows and columns of text,
 * boxes, barcodes and icons into coordinates. In collision-checked columns, text that would
 * overlap earlier text on its row is moved to an inserted extra row, and each insertion shifts
 * everything below it down by one row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static MobilePrinting.PrintReport;

namespace MobilePrinting
{
    public abstract class CommandBuilderBase
    {
        /// <summary>
        /// Scale for text whose Size is zero or negative; any positive Size uses _largeFont
        /// instead.
        /// </summary>
        private const int SmallFont = 1;

        private readonly int _characterWidth;
        private readonly int _lineHeight;
        private readonly int _characterSpacing;
        private readonly int _largeFont;
        /// <summary>
        /// Left offset from the request's printer info; it stays 0 when no request is given.
        /// </summary>
        internal readonly int XOffset;
        private readonly PrintRequest _printRequest;

        /// <summary>
        /// Each primitive returns the commands for one element at coordinates this class has
        /// already computed; scale is either SmallFont or _largeFont.
        /// </summary>
        protected abstract IEnumerable<string> DrawText(string text, int x, int y, int scale);
        protected abstract IEnumerable<string> DrawBox(int x, int y, int width, int height);
        protected abstract IEnumerable<string> DrawBarcode(PrintReport.PrintBarcode.CodeType code, string rawCode, int x, int y, int width, int height);
        protected abstract IEnumerable<string> DrawImage(PrintIcon line, int x, int y);
        protected abstract IEnumerable<string> DownloadImage(PrintIcon line);

        public virtual string NewLine
        {
            get { return "\r\n"; }
        }

        public abstract IEnumerable<string> PreparePrinter();
        public abstract IEnumerable<string> CancelCurrentPrintJob();
        protected abstract IEnumerable<string> PrepareForReport();
        protected abstract IEnumerable<string> Flush();
        protected abstract IEnumerable<string> FlushSection();

        public virtual string GenerateFormatHeaderAfterRendering()
        {
            return "";
        }

        /// <summary>
        /// The flag picks 22-dot rows with large scale 3, or 24-dot rows with scale 2; width 10 and
        /// spacing 2 are the same in both. The row height must be set before the request builds its
        /// sections from it.
        /// </summary>
        protected CommandBuilderBase(PrintRequest printRequest, bool isAlvezo)
        {
            _printRequest = printRequest;
            if (isAlvezo)
            {
                _lineHeight = 22;
                _largeFont = 3;
                _characterSpacing = 2;
                _characterWidth = 10;
            }
            else
            {
                _lineHeight = 24;
                _largeFont = 2;
                _characterSpacing = 2;
                _characterWidth = 10;
            }

            // A null request skips offset and section setup, but Render still reads _printRequest,
            // so rendering needs a request.
            if (printRequest != null)
            {
                XOffset = printRequest.PrintInfo.PrinterLeftOffsetPixels;
                _printRequest.MakeAutomaticSections(_lineHeight);
            }
        }

        /// <summary>
        /// Nothing is generated until the result is enumerated, and each enumeration repeats the
        /// whole walk, including the prepare and flush commands.
        /// </summary>
        public IEnumerable<string> Render()
        {
            foreach (var lines in RenderCore())
            {
                foreach (var line in lines)
                    yield return line;
            }
        }

        private IEnumerable<IEnumerable<string>> RenderCore()
        {
            // Rows used by earlier sections; it is added to every row so each section is placed
            // below the one before.
            var sectionOffset = 0;
            yield return PreparePrinter();

            // Every icon in every section is downloaded before PrepareForReport, so all downloads
            // come before any drawing.
            foreach (var section in _printRequest.AllSections)
            {
                foreach (var icon in section.Lines.Icons)
                {
                    yield return DownloadImage(icon);
                }
            }

            yield return PrepareForReport();

            foreach (var section in _printRequest.AllSections)
            {
                var maxSectionOffset = 0;
                // Rows at which an extra row was inserted for pushed text; it is shared by all
                // chunks of the section and counted to shift later rows.
                var multiBlockOffset = new List<int>();

                foreach (var sectionLinesChunk in section.Lines.GetSectionChunks())
                {
                    List<PrintLine> pushedToNextLine;

                    var curRow = -1;
                    var armedNewRowStart = -1;
                    // End X of the last text drawn on the current row; -1 at the start of a row,
                    // so the first text never collides.
                    var rowBeingEnded = -1;
                    pushedToNextLine = new List<PrintLine>();
                    foreach (var line in sectionLinesChunk.Lines)
                    {

                        // Blank text draws nothing, but it still records its row, so a trailing
                        // empty row counts toward the section's height.
                        if (string.IsNullOrEmpty((line.Text ?? "").Trim()))
                        {
                            if (curRow != line.Row)
                                armedNewRowStart = line.Row;
                            continue;
                        }

                        // Counts insertions at or above this row: insertions at rows 4 and 9 shift
                        // row 6 by 1.
                        var blockOffset = multiBlockOffset.Count(x => x <= line.Row);

                        if (curRow != line.Row) // entering new row
                        {
                            curRow = line.Row;
                            armedNewRowStart = line.Row;
                            rowBeingEnded = -1;

                            if (pushedToNextLine.Any())// exiting a row whose colliding text was pushed to an extra line
                            {
                                // Example: the pushed text came from row 3 and the new row is 4,
                                // with no earlier insertions. The offset becomes 1, so the pushed
                                // text prints at grid row 4 and row 4's own text moves to 5.
                                blockOffset++;

                                multiBlockOffset.Add(armedNewRowStart);
                                armedNewRowStart++;

                                foreach (var pushedToNextLineLine in pushedToNextLine)
                                {
                                    var columnOnNextRow = section.MyColumns[pushedToNextLineLine.Column];
                                    yield return RenderText(pushedToNextLineLine.Text, pushedToNextLineLine.Size, pushedToNextLineLine.Row, columnOnNextRow.ColumnLocation, columnOnNextRow.Alignment, sectionOffset, blockOffset);
                                }
                            }
                            pushedToNextLine = new List<PrintLine>();
                        }

                        var column = section.MyColumns[line.Column];
                        // Only columns listed in ColumnCollideCheck are tested: a line whose
                        // trimmed text starts at or before the previous text's end is held back
                        // for an inserted row.
                        if (section.ColumnCollideCheck != null &&
                            section.ColumnCollideCheck.Contains(line.Column) &&
                            GetColStartingX(line.Text.Trim(), line.Size, column.ColumnLocation, column.Alignment) <= rowBeingEnded)
                        {
                            pushedToNextLine.Add(line);
                            continue;
                        }
                        yield return RenderText(line.Text, line.Size, line.Row, column.ColumnLocation, column.Alignment, sectionOffset, blockOffset);
                        rowBeingEnded = GetColEndingX(line.Text, line.Size, column.ColumnLocation, column.Alignment);

                    }

                    // Section height follows armedNewRowStart, which also covers blank rows and
                    // rows bumped by insertion.
                    maxSectionOffset = Math.Max(maxSectionOffset, armedNewRowStart);

                    // Pushed text on the chunk's last row has no later row to trigger the
                    // insertion, so the extra row is added here, directly after it.
                    if (pushedToNextLine.Any())
                    {
                        var blockOffsetForThisLine = multiBlockOffset.Count(x => x <= pushedToNextLine.First().Row);
                        armedNewRowStart++;
                        multiBlockOffset.Add(armedNewRowStart);

                        foreach (var pushedToNextLineLine in pushedToNextLine)
                        {
                            var columnOnNextRow = section.MyColumns[pushedToNextLineLine.Column];
                            yield return RenderText(pushedToNextLineLine.Text, pushedToNextLineLine.Size, pushedToNextLineLine.Row, columnOnNextRow.ColumnLocation, columnOnNextRow.Alignment, sectionOffset, blockOffsetForThisLine + 1);
                        }
                    }

                    // Boxes, barcodes and icons are drawn after the text, shifted by the
                    // insertions at their start row, and their end rows extend the section height.
                    foreach (var box in sectionLinesChunk.Boxes)
                    {
                        var blockOffsetForThisBox = multiBlockOffset.Count(x => x <= box.StartRow);
                        yield return RenderBox(box.StartRow, box.EndRow, box.StartCol, box.EndCol, sectionOffset, blockOffsetForThisBox);
                        if (!string.IsNullOrEmpty(box.TextFillContent))
                        {
                            // A box spanning rows 2 to 6 and columns 10 to 30 gets its large
                            // centred label on row 4 at column 19.
                            var textRowOnBox = (box.EndRow - box.StartRow) / 2 + box.StartRow;
                            var textColOnBox = (box.EndCol - box.StartCol) / 2 + box.StartCol - 1;
                            yield return RenderText(box.TextFillContent, 2, textRowOnBox, textColOnBox, ColumnDefinition.Justification.Center, sectionOffset, blockOffsetForThisBox);
                        }
                        maxSectionOffset = Math.Max(maxSectionOffset, box.EndRow);
                    }

                    foreach (var bar in sectionLinesChunk.Bars)
                    {
                        var blockOffsetForThisBar = multiBlockOffset.Count(x => x <= bar.StartRow);
                        yield return RenderBarCode(bar.CodeText, bar.Code, bar.StartRow, bar.EndRow, bar.StartCol, bar.EndCol, sectionOffset, blockOffsetForThisBar);
                        if (!string.IsNullOrEmpty(bar.PhatTextBesideCode))
                        {
                            var textOffsetOnBar = (bar.EndRow - bar.StartRow) / 2 + bar.StartRow;
                            // Right-side text is left-aligned at the end column; otherwise it is
                            // right-aligned just before the start column.
                            if (bar.WhichSide == PrintReport.PrintBarcode.PhatTextSide.RightOfBarcode)
                                yield return RenderText(bar.PhatTextBesideCode, 2, textOffsetOnBar, bar.EndCol, ColumnDefinition.Justification.Left, sectionOffset, blockOffsetForThisBar);
                            else
                                yield return RenderText(bar.PhatTextBesideCode, 2, textOffsetOnBar, bar.StartCol - 1, ColumnDefinition.Justification.Right, sectionOffset, blockOffsetForThisBar);
                        }
                        maxSectionOffset = Math.Max(maxSectionOffset, bar.EndRow);
                    }

                    foreach (var icon in sectionLinesChunk.Icons)
                    {
                        var blockOffsetForThisIcon = multiBlockOffset.Count(z => z <= icon.StartRow);
                        // Icons skip the text alignment logic and take their coordinates straight
                        // from the start cell.
                        var x = _characterWidth * (icon.StartCol - 1);
                        var y = _lineHeight * (icon.StartRow + sectionOffset + blockOffsetForThisIcon);
                        yield return DrawImage(icon, x, y);
                        maxSectionOffset = Math.Max(maxSectionOffset, icon.EndRow);
                    }

                    // FlushSection is emitted after every chunk, not just once per section.
                    yield return FlushSection();
                }
                // A section with highest row 7 and 2 insertions moves the next section down by 10
                // rows.
                sectionOffset += maxSectionOffset + multiBlockOffset.Count() + 1;
            }
            yield return Flush();
        }

        private int GetColEndingX(string text, int size, int col, ColumnDefinition.Justification alignment)
        {
            var begin = GetColStartingX(text, size, col, alignment);
            // The end uses width plus spacing per character at the text's font scale, so large
            // text ends where it is drawn; a 5-character string at scale 1 ends 60 dots after
            // its start.
            var len = (_characterWidth * (size <= 0 ? SmallFont : _largeFont) + _characterSpacing) * text.Length;
            var end = begin + len;
            return end;
        }

        private int GetColStartingX(string text, int size, int col, ColumnDefinition.Justification alignment)
        {
            // Column 1 is x 0 and each column is one character wide, so column 11 starts at 100.
            // Right-aligning "abc" at scale 1 subtracts its width of 34, giving 66; centring
            // subtracts 17, giving 83.
            var x = _characterWidth * (col - 1);
            var scale = size <= 0 ? SmallFont : _largeFont;
            if (alignment == ColumnDefinition.Justification.Center)
                x = 0 + x - (GetStringWidth(text, scale) / 2);
            if (alignment == ColumnDefinition.Justification.Right)
                x = 0 + x - GetStringWidth(text, scale);


            // More than 60 copies of a single character, such as a rule line, always start at the
            // left edge, whatever the column or alignment.
            if (text.Length > 60 && text.Distinct().Count() == 1)
                x = 0;



            return x;
        }

        private IEnumerable<string> RenderText(string text, int size, int row, int col, ColumnDefinition.Justification alignment, int currentRow, int offset)
        {
            if (text == null)
                text = string.Empty;

            var x = GetColStartingX(text, size, col, alignment);

            // With 24-dot rows, row 3, section offset 10 and insertion offset 1 give y = 24 × 14 =
            // 336.
            var y = _lineHeight * (row + currentRow + offset);
            var scale = size <= 0 ? SmallFont : _largeFont;
            return DrawText(text, x, y, scale);
        }

        private IEnumerable<string> RenderBox(int row, int endRow, int col, int endCol, int currentRow, int offset)
        {
            var x = _characterWidth * (col - 1);
            var y = _lineHeight * (row + currentRow + offset);
            // Width and height cover the columns and rows from start to end, so columns 5 to 25
            // give x 40 and width 200.
            var width = _characterWidth * (endCol - 1) - x;
            var height = _lineHeight * (endRow + currentRow + offset) - y;
            return DrawBox(x, y, width, height);
        }

        private IEnumerable<string> RenderBarCode(string rawCode, PrintReport.PrintBarcode.CodeType codeType, int row, int endRow, int col, int endCol, int currentRow, int offset)
        {
            // An empty code yields no barcode commands, but the caller may still draw the side
            // text.
            if (string.IsNullOrEmpty(rawCode))
                return new string[] { };

            var x = _characterWidth * (col - 1);
            var y = _lineHeight * (row + currentRow + offset);
            var width = _characterWidth * (endCol - 1) - x;
            var height = _lineHeight * (endRow + currentRow + offset) - y;
            return DrawBarcode(codeType, rawCode, x, y, width, height);
        }

        private int GetStringWidth(string text, int scale)
        {
            // Counts n glyphs at the scale plus n-1 gaps, so "abc" at scale 2 is 60 + 4 = 64 wide.
            return (text.Length * (_characterWidth * scale)) + ((text.Length - 1) * _characterSpacing);
        }
    }
}
