/*
 * Builds a printable report as an ordered list of sections, each laid out on a grid of rows and up
 * to 80 logical columns. A section is created from column definitions such as "L24" and hands back
 * its SectionLines, through which callers add text rows, boxes, icons and barcodes; each text row
 * advances that object's own row counter. Rendering code can split a section's content into
 * row-based chunks with GetSectionChunks and place each text field horizontally with
 * CalculateStartOfX. Sections can also record temporary files and streams, which Cleanup on the
 * report releases section by section.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Linq;


using MobileDatabase;
using System.Data;
using System.Data.Common;
using sollevik;
using sollevik.PricingLogic;


namespace MobilePrinting
{
    public class PrintReport
    {
        /// <summary>
        /// Set only by the constructors, so a report keeps the type it was created with.
        /// </summary>
        public PrintReportType PrintReportType
        {
            get;
            private set;
        }

        /// <summary>
        /// Sections are kept in print order; the field is readonly, but AddSection and
        /// PrependSection change the list's contents.
        /// </summary>
        public readonly List<Section> MySections = new List<Section>();


        public PrintReport(PrintReportType reportType)
        {
            this.PrintReportType = reportType;
        }


        /// <summary>
        /// Reads the file into a new single-column section, left aligned at column 1, adding one
        /// row for each line the reader yields; the using block disposes the reader even if adding
        /// a row throws.
        /// </summary>
        public PrintReport(PrintReportType reportType, string filePath)
        {
            this.PrintReportType = reportType;

            PrintReport.SectionLines l = AddSection("L1");

            using (TextReader t = new StreamReader(filePath))
            {
                foreach (var line in t.ReadLines())
                {
                    l.Add(line);
                }
            }
        }

        /// <summary>
        /// Returns the new section's Lines, not the Section, so callers can chain Add calls; the
        /// Section constructor checks the definitions first, so an invalid one throws before
        /// anything is added to MySections.
        /// </summary>
        public PrintReport.SectionLines AddSection(params string[] columnDefs)
        {
            PrintReport.Section    a = new PrintReport.Section(columnDefs);
            MySections.Add(a);
            return a.Lines;
        }

        /// <summary>
        /// Inserts at index 0, so after two calls the section prepended last prints first.
        /// </summary>
        public PrintReport.SectionLines PrependSection(params string[] columnDefs)
        {
            PrintReport.Section    a = new PrintReport.Section(columnDefs);
            MySections.Insert(0, a);
            return a.Lines;
        }

        /// <summary>
        /// The section is not put in MySections, so this report neither prints it nor cleans it up
        /// in Cleanup unless the caller adds it.
        /// </summary>
        public Section CreateSectionButDontAddIt(params string[] columnDefs)
        {
            return new Section(columnDefs);
        }

        private string _subTitleText;

        /// <summary>
        /// The line under the title; setting it prints it, centred.
        /// </summary>
        public string SubTitleText
        {
            get { return _subTitleText; }
            set
            {
                _subTitleText = value;
                // Each assignment appends a fresh one-column section centred on column 40, so
                // setting the subtitle twice prints two lines; the getter returns only the last
                // value.
                AddSection("C40").Add(value);
            }
        }

        /// <summary>
        /// Adds the text as a line of the last section, or of a new one when there is none.
        /// </summary>
        public void CurrentAppendingLine(string text)
        {
            (MySections.Count == 0 ? AddSection("L1") : MySections[MySections.Count - 1].Lines).Add(text);
        }

        /// <summary>
        /// Adds the lines of a print definition file as a section, as the file constructor does; a file that is not
        /// there adds nothing.
        /// </summary>
        public void LoadXml(string filePath)
        {
            // A missing file returns before any section is created; each successful call appends
            // another section, so loading the same file twice prints its lines twice.
            if (!File.Exists(filePath))
                return;
            PrintReport.SectionLines l = AddSection("L1");
            using (TextReader t = new StreamReader(filePath))
            {
                foreach (var line in t.ReadLines())
                {
                    l.Add(line);
                }
            }
        }

        /// <summary>
        /// Bounds of an element on the section grid; rows start at 0 and EndRow is the last row the
        /// element occupies, since TotalNumberOfRowsInSection adds 1 to the largest EndRow and
        /// GetSectionChunks sorts and splits on these values.
        /// </summary>
        public interface IPrintLayout 
        {

            int StartRow   { get;    }
            int EndRow     { get;  }

            int StartCol   { get;  }
            int EndCol { get; }
        }

        public class PrintBox: IPrintLayout
        {
            public int StartRow { get; set; }
            public int EndRow { get; set; }

            public int StartCol { get; set; }
            public int EndCol { get; set; }

            public string TextFillContent { get; set; }
        }

        /// <summary>
        /// A single cell: the start and end bounds both return Row and Column, where Column is the
        /// index into the section's column definitions (from 0, as set by Add), not the 1–80 print
        /// position.
        /// </summary>
        public class PrintLine: IPrintLayout
        {
            public int Size { get; set; }
            public string Name { get; set; }
            public string Text { get; set; }

            public int Row { get; set; }
            public int Column { get; set; }

            public int StartRow
            {
                get { return Row; }
            }
            public int EndRow
            {
                get { return Row; }
            }
            public int StartCol
            {
                get { return Column; }
            }
            public int EndCol
            {
                get { return Column; }
            }

        }

        public class PrintIcon : IPrintLayout
        {
            public int StartRow{get;set;}
            public int EndRow { get; set; }
            public int StartCol { get; set; }
            public int EndCol { get; set; }

            public byte[] RawBytesToPrint { get; set; }
            public byte[] RawJpegBytes { get; set; }

            public string Filename { get; set; }
            public int Stride { get; set; }

            public int Height { get; set; }

            /// <summary>
            /// Defaults to true, and AddIcon does not set it, so icons added through AddIcon keep
            /// dithering on unless a caller changes the field afterwards.
            /// </summary>
            public bool Dithering = true;
        }


        public class PrintBarcode : IPrintLayout
        {
            public enum CodeType {
                Upc, Code128, Code39
            }

            public enum PhatTextSide
            {
                LeftOfBarcode, RightOfBarcode
            }

            public CodeType Code { get; set; }

            public int StartRow { get; set; }
            public int EndRow { get; set; }
            public int StartCol { get; set; }
            public int EndCol { get; set; }


            public string CodeText { get; set; }

            public string PhatTextBesideCode { get; set; }

            public PhatTextSide WhichSide { get; set; }

        }

        /// <summary>
        /// ColumnLocation holds the 1–80 position parsed by Section; CalculateStartOfX multiplies
        /// it by the width of one logical column.
        /// </summary>
        public class ColumnDefinition
        {
            public enum Justification
            {
                Left, Center, Right
            }
            public Justification Alignment { get; set; }
            public int ColumnLocation { get; set; }
        }

        public class Section
        {
            /// <summary>
            /// One entry per definition, in the order given; its length fixes how many fields each
            /// row added through Lines has.
            /// </summary>
            public ColumnDefinition[] MyColumns;


            /// <summary>
            /// Holds the right-hand index of each adjacent column pair registered by
            /// PreventCollisionBetween; it stays null until the first registration.
            /// </summary>
            internal List<int> ColumnCollideCheck;

            internal Section(params string[] columnDefs)
            {
                // columnDefs are "L24" for "Left aligned at col 24", "R67" for "Right aligned at col 67", "C32" for "Centered at col 32"

                if (columnDefs == null || columnDefs.Length == 0)
                {
                    throw new ApplicationException("New PrintReport.Section was expecting at least one column");
                }

                // Definitions are parsed left to right, and the first bad one throws, so no
                // Section exists with only part of its columns.
                List<ColumnDefinition> columns = new List<ColumnDefinition>();

                foreach (var definition in columnDefs)
                {
                    // A definition needs the letter plus at least one digit, so "L" alone throws
                    // here before any parsing.
                    if (definition.Length < 2)
                    {
                        throw new ApplicationException(
                            string.Format("Invalid column definition, Did not expect '{0}' and it should be at least two characters", definition));
                    }

                    ColumnDefinition.Justification alignment;

                    char alignmentName = definition[0];
                    // The letter is case-insensitive: "r12" and "R12" both mean right aligned at
                    // column 12.
                    switch (alignmentName)
                    {
                        case 'L':
                        case 'l':
                            alignment = ColumnDefinition.Justification.Left;
                            break;
                        case 'R':
                        case 'r':
                            alignment = ColumnDefinition.Justification.Right;
                            break;
                        case 'C':
                        case 'c':
                            alignment = ColumnDefinition.Justification.Center;
                            break;
                        default:
                            throw new ApplicationException(
                                string.Format("Invalid column justification alignment indicator '{0}', expected an alignment tag of L, R or C", definition));
                    }

                    int column;
                    try
                    {
                        // Everything after the first character must parse as an int; any failure,
                        // including overflow, becomes an ApplicationException naming the whole
                        // definition.
                        column = int.Parse(definition.Substring(1));
                    }
                    catch
                    {
                        throw new ApplicationException(
                         string.Format("Invalid column number in definition '{0}', expected a number instead of this unparsable text", definition));
                    }
                    // Only positions 1 through 80 pass, so "L0" and "R81" both throw.
                    if (column < 1  || column > 80)
                    {
                        throw new ApplicationException(
                           string.Format("Invalid column number in definition. Expected a column number from 1 through 80, not '{0}'", column));

                    }
                    columns.Add(new ColumnDefinition() { Alignment = alignment, ColumnLocation = column });
                }

                MyColumns = columns.ToArray();

                // Lines is created after MyColumns is filled so its NumberOfColumns matches the
                // parsed count.
                Lines = new SectionLines(MyColumns.Length, this);
            }

            public SectionLines Lines
            {
                get;
                set;
            }

            private List<string> _tempFilesToDeleteAfterRender;
            private List<System.IO.Stream> _streamsToCloseAfterRender;

            /// <summary>
            /// The copy shares the same MyColumns array, starts with empty Lines at row 0 and gets
            /// its own list of collision columns; temp files and streams are not copied.
            /// </summary>
            internal Section(Section duplicate)
            {
                this.MyColumns = duplicate.MyColumns;
                this.Lines = new SectionLines(MyColumns.Length, this);
                if (duplicate.ColumnCollideCheck != null)
                {
                    this.ColumnCollideCheck = new List<int>(duplicate.ColumnCollideCheck);
                }
            }

            /// <summary>
            /// Closes any recorded streams first and then deletes any recorded temp files; both
            /// lists are dropped afterwards, so calling Cleanup again does nothing more.
            /// </summary>
            internal void Cleanup()
            {
                CloseTemporaryStreams();
                DeleteTempFilesNow();
            }
            

            void CloseTemporaryStreams()
            {
                if (_streamsToCloseAfterRender != null)
                {
                    for (int i = 0; i < _streamsToCloseAfterRender.Count; i++)
                    {
                        // An exception from Close ends the loop early, leaving later streams open
                        // and the list in place.
                        _streamsToCloseAfterRender[i].Close();
                        _streamsToCloseAfterRender[i] = null;
                    }
                    _streamsToCloseAfterRender.Clear();
                    _streamsToCloseAfterRender = null;
                }
            }

            void DeleteTempFilesNow()
            {
                if (_tempFilesToDeleteAfterRender == null || _tempFilesToDeleteAfterRender.Count == 0)
                {
                    return;
                }
               // All paths go to MobileCache.DeleteFiles in one call; the list is cleared only
               // after that call returns.
               MobileCache.DeleteFiles( _tempFilesToDeleteAfterRender.ToArray());
                _tempFilesToDeleteAfterRender = null;
            }

            /// <summary>
            /// Paths build up, duplicates included, until Cleanup deletes them.
            /// </summary>
            public void RememberToDeleteThisTempFile(string pathName)
            {
                if (_tempFilesToDeleteAfterRender == null)
                {
                    _tempFilesToDeleteAfterRender = new List<string>();
                }
                _tempFilesToDeleteAfterRender.Add(pathName);
            }

            /// <summary>
            /// Only neighbouring indexes are accepted: with three columns, (1, 2) is recorded,
            /// while (0, 2), (-1, 0) and (2, 3) each throw ArgumentException.
            /// </summary>
            public void PreventCollisionBetween(int columnIndexA, int columnIndexB)
            {
                if (columnIndexB - columnIndexA != 1)
                {
                    throw new ArgumentException(
                        string.Format("Collision prevention is incorrectly defined for two adjacent columns, columnIndexA={0} and columnIndexB={1}", columnIndexA, columnIndexB));
                }
                if (columnIndexA < 0)
                {
                    throw new ArgumentException(
                        string.Format("Collision column index A is invalid (must be a positive number and instead is {0})", columnIndexA));
                }
                if (columnIndexB > MyColumns.Length - 1)
                {
                    throw new ArgumentException(
                     string.Format("Collision column index B is invalid ({0}), it must be less than or equal to the number of columns ({1})", columnIndexB, MyColumns.Length));
                }
                if (ColumnCollideCheck == null)
                {
                    ColumnCollideCheck = new List<int>();
                }
                // Only the right-hand index is stored, so ShouldCheckCollision is asked with that
                // index; registering the same pair twice adds a duplicate, which Contains ignores.
                ColumnCollideCheck.Add(columnIndexB);
            }

            public bool ShouldCheckCollision(int column)
            {
                return ColumnCollideCheck != null && ColumnCollideCheck.Contains(column);
            }


            /// <summary>
            /// Returns the left edge at which to draw a field of the given width, using the field's
            /// column position and alignment.
            /// </summary>
            internal double CalculateStartOfX(double widthPerLogicalColumn, double x, ColumnDefinition forThisField,
                double thisStringWidth)
            {
                double start = x;
                // Fields at column 1 keep the caller's x whatever their alignment.
                if (forThisField.ColumnLocation != 1)
                {
                    switch (forThisField.Alignment)
                    {
                        case ColumnDefinition.Justification.Left:
                            // Example: width 7.5 per column, "L24" starts at 24 × 7.5 = 180.
                            start = forThisField.ColumnLocation * widthPerLogicalColumn;
                            break;
                        case ColumnDefinition.Justification.Center:
                            // Example: width 10, "C40", string width 60 gives 400 + 5 − 30 = 375,
                            // so the text is centred on the middle of column 40; a result below 0
                            // is raised to 0.
                            start = (forThisField.ColumnLocation * widthPerLogicalColumn) + (widthPerLogicalColumn / 2) - (thisStringWidth / 2);
                            if (start < 0.0) start = 0.0;
                            break;
                        case ColumnDefinition.Justification.Right:
                            // All of the items to the left are right justified at their own column position, moving leftwards towards the left margin
                            start = (forThisField.ColumnLocation * widthPerLogicalColumn) - thisStringWidth;
                            if (start < 0.0) start = 0.0;
                            break;
                    }
                }
                return start;
            }

    }

        /// <summary>
        /// Holds the four kinds of element of one section and the row counter that text rows are
        /// written at.
        /// </summary>
        public class SectionLines
        {
            public int NumberOfColumns
            {
                get;
                private set;
            }

            /// <summary>
            /// The next row Add and AddBigText write to, starting at 0; boxes, icons and barcodes
            /// carry explicit rows and do not move it.
            /// </summary>
            int _currentRow;
            private readonly Section _parentSection;

            public List<PrintBox> Boxes { get; set; }
            public List<PrintLine> Lines { get; set; }
            public List<PrintIcon> Icons { get; set; }
            public List<PrintBarcode> Bars { get; set; }


            public int TotalNumberOfRowsInSection
            {
                get
                {
                    if (AllContent.Any() == false)
                    {
                        return 0;
                    }
                    // Example: text rows 0 to 4 and a box ending at row 7 give 8 rows.
                    return AllContent.Max(x => x.EndRow) + 1;
                }
            }


            /// <summary>
            /// Enumerated lazily in a fixed order: boxes, lines, icons, then barcodes; each read
            /// walks the lists again.
            /// </summary>
            public IEnumerable<IPrintLayout> AllContent
            {
                get
                {
                    foreach (var x in this.Boxes)
                    {
                        yield return x;
                    }
                    foreach (var x in this.Lines)
                    {
                        yield return x;
                    }
                    foreach (var x in this.Icons)
                    {
                        yield return x;
                    }
                    foreach (var x in this.Bars)
                    {
                        yield return x;
                    }
                }
            }

            public int TotalNumberOfElements
            {
                get
                {
                    return Lines.Count + Boxes.Count + Icons.Count + Bars.Count;
                }
            }

            internal SectionLines(int numberOfColumns, Section parentSection)
            {
                this.NumberOfColumns = numberOfColumns;
                this.Lines = new List<PrintLine>();
                this.Boxes = new List<PrintBox>();
                this.Icons = new List<PrintIcon>();
                this.Bars= new List<PrintBarcode>();
                _parentSection = parentSection;
            }


            /// <summary>
            /// Also added to the requested chunk size to set the starting capacity of each chunk
            /// list.
            /// </summary>
            internal const int IdealChunkSize = 50;
            internal IEnumerable<SectionLines> GetSectionChunks()
            {
               return this.GetSectionChunks(IdealChunkSize, 0);
            }

            /// <summary>
            /// Splits the content into runs of about chunkSize rows without cutting through an
            /// element that spans rows; offset shifts every row before comparison, but the elements
            /// themselves keep their own row numbers.
            /// </summary>
            public IEnumerable<SectionLines> GetSectionChunks(int chunkSize, int offset)
            {
                var lines = this.AllContent.OrderBy(x => x.StartRow).ThenBy(x => x.EndRow);

                // With no elements the capacity is 0, the loop never runs and nothing is yielded.
                var chunk = new List<IPrintLayout>(Math.Min(chunkSize + IdealChunkSize, this.TotalNumberOfElements));
                int nextTargetedRow = chunkSize;
                // Once an element reaches the targeted row, its end row becomes the cut row; the
                // chunk stays open until an element starts below it.
                int? secretRowThatHelpsGapDataToAppearInOtherSections = null;

                foreach (var line in lines)
                {
                    int endRow = line.EndRow+offset;
                    int startRow = line.StartRow+offset;

                    // Example, chunkSize 50 and offset 0: a box on rows 48–55 reaches row 50, so
                    // the cut row becomes 55 and lines on rows 49 to 55 stay in this chunk.
                    if (!secretRowThatHelpsGapDataToAppearInOtherSections.HasValue && endRow >= nextTargetedRow)
                    {
                        secretRowThatHelpsGapDataToAppearInOtherSections = endRow;
                    }

                    // Continuing the example: the first element starting at row 56 closes the
                    // chunk, so the box and the text beside it print together.
                    if (secretRowThatHelpsGapDataToAppearInOtherSections.HasValue
                        && startRow > secretRowThatHelpsGapDataToAppearInOtherSections)
                    {
                        // Each chunk is a new SectionLines holding the same element objects, tied
                        // to the same parent section, with its row counter at 0.
                        yield return
                            new SectionLines(this.NumberOfColumns,
                                this._parentSection)
                            {
                                Bars = chunk.OfType<PrintBarcode>().ToList(),
                                Boxes = chunk.OfType<PrintBox>().ToList(),
                                Icons = chunk.OfType<PrintIcon>().ToList(),
                                Lines = chunk.OfType<PrintLine>().ToList()
                            };

                        chunk.Clear();
                        // The next target is measured from the cut row, so in the example the next
                        // chunk closes once an element reaches row 105.
                        nextTargetedRow = secretRowThatHelpsGapDataToAppearInOtherSections.Value + chunkSize;
                        secretRowThatHelpsGapDataToAppearInOtherSections = null;
                    }
                    chunk.Add(line);
                }
                // Whatever remains after the last cut becomes the final chunk.
                if (chunk.Any())
                {
                    yield return
                        new SectionLines(this.NumberOfColumns,
                            this._parentSection)
                        {
                            Bars = chunk.OfType<PrintBarcode>().ToList(),
                            Boxes = chunk.OfType<PrintBox>().ToList(),
                            Icons = chunk.OfType<PrintIcon>().ToList(),
                            Lines = chunk.OfType<PrintLine>().ToList()
                        };
                }
            }

            /// <summary>
            /// Stores the box with the rows and columns given; the text row counter is not moved,
            /// so EnsureNextLineIsBelowLastBox can be called to move it.
            /// </summary>
            public void AddBox(
                int startRow, int endRow,
                int startCol, int endCol,

                string textInsideBox)
            {
                Boxes.Add(new PrintBox()
                {
                    StartRow = startRow,
                    EndRow = endRow,
                    StartCol = startCol,
                    EndCol = endCol,

                    TextFillContent = textInsideBox
                });

            }

            /// <summary>
            /// Stores both byte arrays as given and keeps grfFileName as Filename; Dithering keeps
            /// its default of true.
            /// </summary>
            public void AddIcon(
                 int startRow, int endRow,
                int startCol, int endCol,
                byte[] rawBytesToPrint, byte[] rawJpegBytes,string grfFileName, int stride, int height

)
            {
                Icons.Add(new PrintIcon()
                {
                    StartRow = startRow,
                    EndRow = endRow,

                    StartCol = startCol,
                    EndCol = endCol,


                    RawBytesToPrint = rawBytesToPrint,
                    RawJpegBytes = rawJpegBytes,

                    Stride = stride,
                    Height = height,
                    Filename=grfFileName
                });

            }

            public void AddBarcode(
                 int startRow, int endRow,
                int startCol, int endCol,
                 PrintBarcode.CodeType codeType,
                 string codeText,
                string bigTextNextToCode,
                PrintBarcode.PhatTextSide whichSide
                )
            {
                Bars.Add(new PrintBarcode()
                {
                    StartRow = startRow,
                    EndRow = endRow,
                    StartCol = startCol,
                    EndCol = endCol,
                    Code = codeType,
                    CodeText = codeText,
                    PhatTextBesideCode = bigTextNextToCode,
                    WhichSide = whichSide
                });

            }


            /// <summary>
            /// Example: in a 3-column section, Add("Qty", "Item") adds three PrintLines on the
            /// current row, the third with empty text, then moves to the next row; Add() or
            /// Add(null) adds only a blank row.
            /// </summary>
            public SectionLines Add(params string[] field)
            {
                if (field == null || field.Length == 0)
                {
                    _currentRow++;
                    return this;
                }
                if (field.Length > this.NumberOfColumns)
                {
                    // More fields than columns throws before anything is added, so the row counter
                    // and Lines stay unchanged.
                    throw new ApplicationException(
                        string.Format("PrintReport.SectionLines.Add too many columns... was expecting {0} columns and instead was called with {1} columns",
                        NumberOfColumns, field.Length));
                }
                for (int i = 0; i < field.Length; i++)
                {
                    // Regular text gets Size 0 and Name "7", while AddBigText uses its font size
                    // and Name "4".
                    this.Lines.Add(new PrintLine() { Column = i, Row = _currentRow, Text = field[i], Size = 0,Name="7" });
                }
                if (field.Length != this.NumberOfColumns)
                {
                    for (int i = field.Length; i < this.NumberOfColumns; i++)
                    {
                        // Missing trailing columns are padded with empty text, so each row has one
                        // PrintLine per column.
                        this.Lines.Add(new PrintLine() { Column = i, Row = _currentRow, Text = string.Empty, Size = 0, Name = "7" });
                    }
                }
                _currentRow++;
                return this;
            }

            /// <summary>
            /// Leaves a blank line, as Add with no fields does.
            /// </summary>
            public SectionLines Blank()
            {
                return Add();
            }

            /// <summary>
            /// Example, bottom-justified: a field with 2 lines in a row block of 4 gives j = −2, so
            /// rows 0 and 1 return "" and rows 2 and 3 return its two lines.
            /// </summary>
            static string GetContentOfLineI(string[] lines, int i, int nLines, bool bottomJustify)
            {
                if (bottomJustify)
                {
                    int j = lines.Length - nLines;
                    if (j + i >= 0)
                    {
                        return lines[j + i];
                    }
                }
                else
                {
                    if (i < lines.Length)
                    {
                        return lines[i];
                    }
                }

                return "";
            }

            public void AddMultiLine(params string[] fields)
            {
                // Each field is split with ReadLines, and the field with the most lines sets how
                // many rows are added; an empty fields array makes Max throw
                // InvalidOperationException.
                string[][] fieldLines = fields.Select(x => x.ReadLines().ToArray()).ToArray();
                int nLines = fieldLines.Max(x => x.Length);
                // Always bottom-justified, so shorter fields are padded with empty text at the top
                // and all fields share their last row.
                bool bottomJustify = true;
                for (int i = 0; i < nLines; i++ )
                {
                    string[] linesForThisSpaceAcrossLines = fieldLines.Select(x=>PrintReport.SectionLines.GetContentOfLineI(x, i, nLines, bottomJustify)).ToArray();
                    this.Add(linesForThisSpaceAcrossLines);
                }
            }

            /// <summary>
            /// A count of zero or less adds nothing.
            /// </summary>
            public void AddBlankLines(int numberOfLinesToAdd)
            {
                for (int i = 0; i < numberOfLinesToAdd; i++)
                {
                    Add();
                }
            }

            /// <summary>
            /// This method ensures the next line added is below the last drawn BOX
            /// </summary>
            public void EnsureNextLineIsBelowLastBox()
            {
                // First throws InvalidOperationException when the section has no boxes.
                var lowestBox = Boxes.OrderByDescending(x => x.EndRow).First();
                var lastRowNumberForBox = lowestBox.EndRow;
                // Example: a box ending at row 6 moves a counter at row 4 to row 6; a counter at
                // row 9 is left alone.
                if (_currentRow < lastRowNumberForBox)
                {
                    this._currentRow = lastRowNumberForBox;
                }
            }

            /// <summary>
            /// Works like Add, but every cell carries FontSize and Name "4", and the row advance
            /// depends on the size.
            /// </summary>
            public void AddBigText(int FontSize, params string[] field)
            {
                if (field == null || field.Length == 0)
                {
                    _currentRow++;
                    return;
                }
                if (field.Length > this.NumberOfColumns)
                {
                    throw new ApplicationException(
                        string.Format("PrintReport.SectionLines.Add too many columns... was expecting {0} columns and instead was called with {1} columns",
                        NumberOfColumns, field.Length));
                }
                for (int i = 0; i < field.Length; i++)
                {
                    this.Lines.Add(new PrintLine() { Column = i, Row = _currentRow, Text = field[i], Size = FontSize, 
                        Name = "4"
                    });
                }
                if (field.Length != this.NumberOfColumns)
                {
                    for (int i = field.Length; i < this.NumberOfColumns; i++)
                    {
                        this.Lines.Add(new PrintLine() { 
                            Column = i, Row = _currentRow, Text = string.Empty, Size = FontSize, 
                            Name = "4"
                        });
                    }
                }
                // Sizes up to 5 reserve that many rows, so size 3 makes the next line land three
                // rows down; larger sizes advance one row, and size 0 leaves the counter where it
                // is.
                if (FontSize <= 5)
                {
                    _currentRow += FontSize;
                }
                else
                {
                    _currentRow++;
                }
            }

            /// <summary>
            /// Passes the pair to the owning section, so the rule applies to every row of that
            /// section and to each chunk taken from it.
            /// </summary>
            public void PreventCollisionBetween(int columnIndexA, int columnIndexB)
            {
                _parentSection.PreventCollisionBetween(columnIndexA, columnIndexB);
            }
        }

        /// <summary>
        /// Only sections in MySections are reached, so sections from CreateSectionButDontAddIt are
        /// not cleaned up here.
        /// </summary>
        internal void Cleanup()
        {
            foreach (var section in this.MySections)
            {
                section.Cleanup();
            }
        }
    }


}
