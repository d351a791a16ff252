/*
 * Renders a print request to a portable or desktop printer through the PrinterCE barcode printer
 * object, then reports success or the printer exception. Print configures the printer from the
 * request's config and then calls, in fixed order, the section renderer, customer signature,
 * driver signature, alcohol or tobacco disclaimer and peerless disclaimer. Each of these reads and
 * advances the shared TextX/TextY cursor, so each one starts where the one before it stopped.
 * Report sections are laid out on a grid of 80 logical columns and text rows, and grid positions
 * are turned into inch coordinates. Lines that would overlap earlier text on their row can be
 * deferred to an inserted row, which pushes later lines and boxes down.
 */
using System;
using System.Collections.Generic;

using sollevik;

using FieldSoftware.PrinterCE_NetCF;

using MobileDatabase;
using System.Drawing;
using System.Windows.Forms;

namespace MobilePrinting
{
    static class PrCEPrinter
    {
        /// <summary>
        /// Passed to the BarcodeCE constructor in Print; it is the only use of this field.
        /// </summary>
        static string MiretoLicenceNumber = "YOUR-PRINTERCE-LICENCE";

        /// <summary>
        /// Builds the whole document on one printer object and always returns a PrintResult: the
        /// plain one on success, or one carrying the PrinterCEException. Other exception types,
        /// such as a failed Enum.Parse of the port settings or an unknown printer type, leave this
        /// method after the finally block has shut the printer down.
        /// </summary>
        public static PrintResult Print(PrintRequest request)
        {
            BarcodeCE Prce = null; //since printing includes barcodes, we need the barcode version of the printer object, not the base printer
            // Starts as the success result; the catch block replaces it only when a
            // PrinterCEException is thrown.
            PrintResult ret = new PrintResult(request);

            // The port, port speed, printer type, paper size, form feed and left offset used below
            // and in the section renderer all come from this config.
            Config conf = request.PrintInfo.Config;

            try
            {
                // Created inside the try so that a printer exception thrown by the constructor is
                // also turned into an error result.
                Prce = new BarcodeCE(MiretoLicenceNumber);
                // Call member functions to set font, indexes, char widths, etc.
                Prce.PrOrientation = PrinterCE_Base.ORIENTATION.PORTRAIT;
                // Everything set after this, including the paper size and the 0.25 gap below, is
                // in inches. Helpers that switch to pixels switch back before they return.
                Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.INCHES;
                Prce.FontName = "Tahoma";
                Prce.FontSize = -8;
                Prce.PgIndentLeft = 0;
                Prce.PgIndentTop = 0;
                Prce.PrBottomMargin = 0;
                // setup printer property settings try to match up with the device default settings if any.
                Prce.SetupPrinter(GetPrinterType(conf.PrinterType),
                            (PrinterCE_Base.PORT)Enum.Parse(typeof(PrinterCE_Base.PORT), conf.PrinterCommPort, true),
                            (PrinterCE_Base.PORT_SPEED)Enum.Parse(typeof(PrinterCE_Base.PORT_SPEED), conf.CommPortSpeed.ToString(), true),
                            true);

                // setup paper/media from the configured paper size, portrait
                Prce.SetupPaperCustom(PrinterCE_Base.ORIENTATION.PORTRAIT,
                            conf.PrinterPaperWidth,
                            conf.PrinterPaperHeight);

                // setup the remaining device default setting that is not defined in the SetupPrinter and SetupPaper
                unchecked
                {
                    // Only the form feed setting and length come from config; the other six
                    // arguments are all -1. The unchecked block lets the constant -1 be cast to
                    // each enum type whatever its underlying type.
                    Prce.SetupPrinterOther(PrinterCE_Base.FORMFEED_SETTING.INT,        //Form feed
                                           conf.PrinterFormFeed,               //Formfeed Length
                                           (PrinterCE_Base.DENSITY)(-1),
                                           (PrinterCE_Base.SERIAL_HANDSHAKE)(-1),
                                           (PrinterCE_Base.BITFLAG)(-1),
                                           (PrinterCE_Base.COMPRESSION)(-1),
                                           (PrinterCE_Base.DITHER)(-1),
                                           (PrinterCE_Base.PRINTQUALITY)(-1));
                }
                // move to a good starting position
                // Prce will automatically AddLF, FormFeed, call EndPage and EndDoc if its is needed when it developed the document...
                Prce.PrTopMargin = 0;

                // These five steps share the printer's TextY cursor, so their order is the order
                // in which the blocks appear on the page.
                PrintThermalReport(request.PrintInfo, Prce, request);
                PrintSignature(request, request.PrintInfo, Prce);
                PrintDriverSignature (request, request.PrintInfo, Prce);
                PrintAlcoholicSignatureDisclaimer(request.PrintInfo, request, Prce);
                PrintPeerlessInfo(request, request.PrintInfo, Prce);

                // Ends the document with a gap of a quarter inch and a rule from the current X to
                // the page width, then ejects the page before EndDoc.
                Prce.TextY += 0.25;
                Prce.DrawLine(Prce.TextX, Prce.TextY, Prce.PrPgWidth, Prce.TextY);
                Prce.NewPage();

                Prce.EndDoc();  // Close the document                               
            }
            catch (PrinterCEException e)
            {
                // ShutDown runs here, and the field is nulled so that the finally block doesn't
                // shut the printer down a second time.
                if (Prce != null) { Prce.ShutDown(); Prce = null; }
                ret = new PrintResult(request, e);
            }
            finally
            {
                // On success this is the only shutdown. For exception types not caught above, it
                // still runs before the exception propagates.
                if (Prce != null) { Prce.ShutDown(); Prce = null; }
            }
            // This runs only after the try completed or a PrinterCEException was caught;
            // exceptions of any other type skip it.
            request.Report.Cleanup();
            return ret;
        }

        /// <summary>
        /// Renders each section of the request in list order. Every call starts again from TextX 0
        /// and reads the current TextY.
        /// </summary>
        private static void PrintThermalReport(PrintInfo pi, BarcodeCE Prce, PrintRequest request)
        {
            foreach (PrintReport.Section section in request.AllSections)
            {
                PrintSection(pi, Prce, section, request.Report.PrintReportType);
            }
        }

        /// <summary>
        /// Lays out one section in four passes: icons first, then text lines with page ejects and
        /// column collision handling, then boxes, then barcodes. Boxes come after the text, so they
        /// see any row shifts made while the text was drawn. Rows are converted to Y values with
        /// the font's string height. Columns are 1/80 of the printable width.
        /// </summary>
        static void PrintSection(PrintInfo pi, BarcodeCE Prce, PrintReport.Section section,
            PrintReportType printReportType)
        {
            double lastX = 0;
            double lastY = 0;            
            

            // PgIndentLeft is set while the scale is pixels, so the configured pixel offset is
            // read as pixels. The scale then goes back to inches for all later coordinates.
            Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.PIXELS;
            Prce.PgIndentLeft = pi.Config.PrinterLeftOffsetPixels;            
            Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.INCHES;

            Prce.TextX = 0;
            // The same pixel offset is converted to inches so that it can be taken off the usable
            // width.
            double leftOffset = Prce.ConvertCoord((double)pi.Config.PrinterLeftOffsetPixels, PrinterCE_Base.MEASUREMENT_UNITS.PIXELS, PrinterCE_Base.MEASUREMENT_UNITS.INCHES);
            // The width of one "W" is also taken off the page width. Example: a 4.0 in page, a 0.1
            // in "W" and no offset give 3.9 in, so each of the 80 logical columns is 0.04875 in
            // wide. A text is deferred when it would start within a third of a column (0.01625 in)
            // after the end of the previous text.
            double maxPrintableWidth = Prce.PrPgWidth - Prce.GetStringWidth("W") - leftOffset;
            //this manages how PER LOGICAL COLUMN spacing is done.. 80 'logical columns' across the page
            double widthPerLogicalColumn = maxPrintableWidth / 80.0;
            //used for the column collision check
            double printBlanksPerCol = widthPerLogicalColumn / 3.0;
            // This stays 0 throughout the method, so the row pitch is just the current font's
            // string height.
            double defaultLineHeight = 0;

            double charWidth = 0;
            
            double StartX = Prce.TextX;

            // Icons and boxes are placed relative to this Y. It is captured before the icon pass
            // moves TextY.
            double StartY = Prce.TextY;
            lastX = Prce.TextX;
            // Text rows are measured from this Y as well. It is taken before the icons are drawn,
            // so the icon pass does not move the text down.
            lastY = Prce.TextY;
            // lastX is 0 at every call to CalculateStartOfX, so any column that keeps the X it is
            // passed starts at the left indent.
            lastX = 0;
            
            if (section.Lines.Icons.Count > 0)
            {
                double savedX = Prce.TextX;
                double savedY = Prce.TextY;
               double newMaxYForIcons = Prce.TextY;
                foreach(PrintReport.PrintIcon b in section.Lines.Icons)
                {
                    // Rows and columns are turned into inch coordinates. Example: StartRow 2 with
                    // a string height of 0.15 gives StartY + 0.30. Taking off half a row (0.075)
                    // then gives StartY + 0.225, which makes the grid point the middle of the
                    // cell.
                    double startY = (b.StartRow * (Prce.GetStringHeight + defaultLineHeight)) + StartY;
                    double endY = (b.EndRow * (Prce.GetStringHeight + defaultLineHeight)) + StartY;
                    double startX = b.StartCol * widthPerLogicalColumn;
                    double endX = b.EndCol * widthPerLogicalColumn;

                    if (newMaxYForIcons < endY)
                        newMaxYForIcons = endY;

                    startY -= (Prce.GetStringHeight + defaultLineHeight) / 2;
                    endY -= (Prce.GetStringHeight + defaultLineHeight) / 2;
                    startX -= widthPerLogicalColumn / 2;
                    endX -= widthPerLogicalColumn / 2;

                    // The picture is drawn from a file, so the raw JPEG bytes are written to a
                    // temp file first. The section is told to delete the file later, not here.
                    string tempFName = MobileDatabase.MobileCache.GetTempFileName(MobileDatabase.MobileFolders.Singleton.TempFolder);
                    MobileDatabase.StorageHelper.WriteAllBytes(tempFName, b.RawJpegBytes);
                    //if the picture fits within the page width, center it on the page
                    double picx = 0;
                    double picy = 0;
                    bool ret = Prce.GetPictureDims(tempFName, out picx, out picy);
                    // When the dimensions are known and the picture is narrower than the page, it
                    // is centred horizontally. The bottom of the icon area then becomes the
                    // picture's bottom plus one row. This assignment replaces the running maximum
                    // rather than comparing against it.
                    if (ret && picx < Prce.PrPgWidth)
                    {
                        startX = Prce.PrPgWidth / 2 - picx / 2;
                        newMaxYForIcons = startY + picy + Prce.GetStringHeight + defaultLineHeight;
                        
                    }

                    Prce.DrawPicture(tempFName, startX, startY);
                    section.RememberToDeleteThisTempFile(tempFName);
                    
                }
                // Only TextY is moved below the icons. The barcode pass and the later printing
                // steps read it.
                Prce.TextX = savedX;
                Prce.TextY = newMaxYForIcons;
            }

           

            // Holds the lines deferred by the collision check until the next row change or the end
            // of the section.
            List<PrintReport.PrintLine> lineList = new List<PrintReport.PrintLine>();
            int currentRow = 0;

                // Row spacing comes from the difference between a line's Row and currentRow. Lines
                // are therefore expected in ascending Row order; a smaller Row after a larger one
                // would move Y upward.
                for (int i = 0; i < section.Lines.Lines.Count; i++)
                {
                    PrintReport.PrintLine curLine = section.Lines.Lines[i];
                    // MyColumns must hold an entry for the Column of every line.
                    PrintReport.ColumnDefinition colInfo = section.MyColumns[curLine.Column];
                    // Text is trimmed before it is measured and drawn, and a null text is drawn as
                    // one space.
                    string drawThis = curLine.Text;
                    if (drawThis == null) drawThis = " ";
                    else drawThis = curLine.Text.Trim();
                    double thisStrWidth = Prce.GetStringWidth(drawThis);
                    double lineHeight = Prce.GetStringHeight;
                    bool printPageEjectExpression = false;
                    //if its a scansheet
                    if (printReportType == PrintReportType.Scansheet)
                    {
                        //if it will force an illegal page eject, nullify the formfeed, forcing the printer to eject the page based on
                        //column information that we provide... 
                        printPageEjectExpression = ((lastY + (8 * (lineHeight + defaultLineHeight))) >= Prce.PrPgHeight);
                    }

                    // Everything in this block runs once per new row: the page eject check, the
                    // flush of deferred lines and the move down to the new row.
                    if (curLine.Row != currentRow)//do the illegal page eject ...
                    {
                        if (printReportType != PrintReportType.Scansheet)
                        {
                            printPageEjectExpression = (lastY + lineHeight + defaultLineHeight) >= Prce.PrPgHeight;
                        }
                        //this is the forced illegal page eject condition
                        if (printPageEjectExpression)
                        {
                            unchecked
                            {
                                // The form feed length is set to 0 for this eject only, and the
                                // configured length is restored right after NewPage. A forced
                                // break therefore feeds no extra paper.
                                Prce.SetupPrinterOther((PrinterCE_Base.FORMFEED_SETTING)PrinterCE_Base.FORMFEED_SETTING.INT, 0, (PrinterCE_Base.DENSITY)(-1), (PrinterCE_Base.SERIAL_HANDSHAKE)(-1), (PrinterCE_Base.BITFLAG)(-1), (PrinterCE_Base.COMPRESSION)(-1), (PrinterCE_Base.DITHER)(-1), (PrinterCE_Base.PRINTQUALITY)(-1));
                            }

                            Prce.NewPage();
                            unchecked
                            {
                                Prce.SetupPrinterOther((PrinterCE_Base.FORMFEED_SETTING)PrinterCE_Base.FORMFEED_SETTING.INT, (double)(pi.Config.PrinterFormFeed), (PrinterCE_Base.DENSITY)(-1), (PrinterCE_Base.SERIAL_HANDSHAKE)(-1), (PrinterCE_Base.BITFLAG)(-1), (PrinterCE_Base.COMPRESSION)(-1), (PrinterCE_Base.DITHER)(-1), (PrinterCE_Base.PRINTQUALITY)(-1));
                            }

                            lastY = 0;
                            currentRow = 0;
                            int rowOffset = curLine.Row;
                            //because we just forced a page eject, we need to reset the row numbers on the nxt lines...
                            for (int j = i; j < section.Lines.Lines.Count; j++)
                            {
                                // The remaining lines are renumbered so that the current line
                                // becomes row 0 of the new page; for example, rows 40, 41 and 42
                                // become 0, 1 and 2. Boxes, icons and barcodes keep their rows.
                                section.Lines.Lines[j].Row -= rowOffset; //adjust the row count so that the rows are in context of the new page
                            }
                        }
                        //end of the forced illegal page eject
                        //when we change in the line which is not considered a new line with column collision..
                        //we need to force print it...
                        if (lineList.Count > 0)
                        {
                            // Deferred lines are printed on a row inserted before this new row,
                            // and this row and the later lines are pushed down one. currentRow and
                            // lastY come back already adjusted.
                            RenderCollidingColumn(Prce, section, widthPerLogicalColumn, defaultLineHeight, ref lastX, ref lastY, lineList, ref currentRow, i, curLine, section.Lines.Boxes);
                        }
                        // Moves Y by whole rows. Example: going from row 2 to row 5 with a pitch
                        // of 0.15 moves lastY down 0.45. Skipped rows therefore stay blank.
                        lastY += (lineHeight + defaultLineHeight) * (curLine.Row - currentRow);
                        currentRow = curLine.Row;
                        // charWidth goes back to 0, so on a new row the collision check compares
                        // against the left edge.
                        lastX = 0;
                        charWidth = 0;
                    }
                    // The position depends on the column's location and alignment; see
                    // CalculateStartOfX.
                    double startX = CalculateStartOfX(widthPerLogicalColumn, lastX, colInfo, thisStrWidth);
                    
                    // A non-empty line in a checked column is deferred when it would start no more
                    // than a third of a column after the right edge of the text drawn before it.
                    // Example: the previous text ends at 1.20, the threshold is 0.0167 and the
                    // line would start at 1.21, so it is deferred. The check also defers a line at
                    // the very left of a new row, because charWidth is 0 there.
                    if (section.ColumnCollideCheck != null && section.ColumnCollideCheck.Contains(curLine.Column) && (startX <= charWidth + printBlanksPerCol) && string.IsNullOrEmpty(curLine.Text) == false)
                    {
                        lineList.Add(curLine);
                    }
                    else
                    {
                        string lineText = curLine.Text;
                        if (lineText == null) lineText = " ";
                        else lineText = curLine.Text.Trim();
                        Prce.DrawText(drawThis,startX,lastY);
                        // Records the right edge of this text as the point the next line on the
                        // row is checked against.
                        charWidth = startX + thisStrWidth;

                    }
                }

                // Deferred lines from the last row are flushed against the last line. For example,
                // with that line on row 7 and currentRow 7, Y moves down one row inside the flush
                // and one more row here.
                if (lineList.Count > 0)
                {
                    int curLineIndex = section.Lines.Lines.Count - 1;
                    PrintReport.PrintLine v = section.Lines.Lines[curLineIndex];
                    RenderCollidingColumn(Prce, section, widthPerLogicalColumn, defaultLineHeight, ref lastX, ref lastY, lineList, ref currentRow, curLineIndex, v, section.Lines.Boxes);
                    lastY += (Prce.GetStringHeight + defaultLineHeight) * (v.Row - currentRow);
                    lastX = 0;
                    currentRow = v.Row;
                }

                //boxes
                if (section.Lines.Boxes.Count > 0)
                {
                    // The line width and the cursor are saved so that drawing the boxes leaves
                    // both unchanged for the later steps.
                    double currentDrawWidth = Prce.DrawWidth;
                    double savedX = Prce.TextX;
                    double savedY = Prce.TextY;

                    // The line width is 0.02, in inches, because the scale is inches here.
                    Prce.DrawWidth = .02;
                    foreach (PrintReport.PrintBox b in section.Lines.Boxes)
                    {
                        // The grid is turned into coordinates in the same way as for icons, with
                        // half a row and half a column taken off. Boxes are drawn after the text,
                        // so any row shift from deferred lines is already included.
                        double startY = (b.StartRow * (Prce.GetStringHeight + defaultLineHeight)) + StartY;
                        double endY = (b.EndRow * (Prce.GetStringHeight + defaultLineHeight)) + StartY;
                        double startX = b.StartCol * widthPerLogicalColumn;
                        double endX = b.EndCol * widthPerLogicalColumn;

                        startY -= (Prce.GetStringHeight + defaultLineHeight) / 2;
                        endY -= (Prce.GetStringHeight + defaultLineHeight) / 2;
                        startX -= widthPerLogicalColumn / 2;
                        endX -= widthPerLogicalColumn / 2;

                        Prce.DrawRect(startX, startY, endX, endY);

                        // The fill text is drawn at size 24 and centred in the box. Example: a box
                        // from X 1.0 to 3.0 with text 0.6 wide gives 1.0 + 1.0 - 0.3 = 1.7. The
                        // previous font size is restored after each box.
                        int savedFontSize = Prce.FontSize;
                        Prce.FontSize = 24;
                        double halfBoxHeight = (endY - startY) / 2;
                        double adjustYForTxtChunk = halfBoxHeight - (Prce.GetStringHeight / 2);
                        double adjustX = Prce.GetStringWidth(b.TextFillContent);

                        double halfBoxWidth = (endX - startX) / 2;
                        double adjustXForTxtChunk = halfBoxWidth - (adjustX / 2);

                        
                        // Both X and Y are moved into the box from its start corner.
                        adjustYForTxtChunk += startY;
                        adjustXForTxtChunk += startX;
                        Prce.DrawText(b.TextFillContent, adjustXForTxtChunk, adjustYForTxtChunk);
                        Prce.FontSize = savedFontSize;

                    }

                    Prce.DrawWidth = currentDrawWidth;
                    Prce.TextX = savedX;
                    Prce.TextY = savedY;
                }

                    //barcodes... load them at the outer column edges of the markets... not going to spend lots of time on this,
                    //but they should try to keep the barcode and its text to the side of the card.. and the underneath text (phat text i call it)
                    //to the other side of the card..

                    if (section.Lines.Bars.Count > 0)
                    {
                        // The cursor is saved here and restored after all barcodes have been
                        // drawn.
                        double savedX = Prce.TextX;
                        double savedY = Prce.TextY;
                        foreach (PrintReport.PrintBarcode prntBar in section.Lines.Bars)
                        {
                            // Every barcode in the section is drawn two string heights above the
                            // saved TextY, at its start column. Code128 text is passed through as
                            // it is.
                            double curMaxYForIcons = savedY;
                            curMaxYForIcons -= 2*Prce.GetStringHeight;

                            double startX = prntBar.StartCol * widthPerLogicalColumn;
                            double endX = prntBar.EndCol * widthPerLogicalColumn;

                            switch (prntBar.Code)
                            {
                                case PrintReport.PrintBarcode.CodeType.Code128:
                                    Prce.DrawCode128(prntBar.CodeText, startX, curMaxYForIcons);
                                    break;
                                case PrintReport.PrintBarcode.CodeType.Upc:
                                    #region UPC printing
                                    // A UPC is built from the code text's length. Lengths 13, 12
                                    // and 11 take a system number from the first character. Length
                                    // 13 uses UPC_E; lengths 8 and 7 use UPC_A_SHORT with no
                                    // second part. Example with 12 characters: "012345678905"
                                    // gives system number 0, u "12345" and d "67890". Any other
                                    // length leaves u empty, so nothing is drawn.
                                    string upc = prntBar.CodeText;
                                    int nsystemnumber = 0;
                                    BarcodeCE.TYPE_UPC upcType = BarcodeCE.TYPE_UPC.UPC_A;
                                    string u, d;
                                    u = string.Empty;
                                    d = string.Empty;

                                    if (upc.Length == 13)
                                    {
                                        upcType = BarcodeCE.TYPE_UPC.UPC_E;
                                        // int.Parse throws a FormatException when this character
                                        // is not a digit. That exception is not a
                                        // PrinterCEException.
                                        nsystemnumber = int.Parse(upc.Substring(0, 1));
                                        u = upc.Substring(1, 6);
                                        d = upc.Substring(7, 5);
                                    }
                                    else if (upc.Length == 12)
                                    {
                                        nsystemnumber = int.Parse(upc.Substring(0, 1));
                                        u = upc.Substring(1, 5);
                                        d = upc.Substring(6, 5);
                                    }
                                    else if (upc.Length == 11)
                                    {
                                        nsystemnumber = int.Parse(upc.Substring(0, 1));

                                        u = upc.Substring(1, 5);
                                        d = upc.Substring(6, 5);
                                    }
                                    else if (upc.Length == 10)
                                    {
                                        u = upc.Substring(0, 5);
                                        d = upc.Substring(5, 5);
                                    }
                                    else if (upc.Length == 8)
                                    {
                                        upcType = BarcodeCE.TYPE_UPC.UPC_A_SHORT;
                                        // For 8 characters the first character is skipped and the
                                        // next six are used. For 7 characters, below, the first
                                        // six are used.
                                        u = upc.Substring(1, 6);
                                        d = string.Empty;
                                    }
                                    else if (upc.Length == 7)
                                    {
                                        upcType = BarcodeCE.TYPE_UPC.UPC_A_SHORT;
                                        u = upc.Substring(0, 6);
                                        d = string.Empty;

                                    }

                                    if (string.IsNullOrEmpty(u) == false)
                                    {
                                        // The UPC is scaled to fit; the null argument and the
                                        // value 40 are passed to the library as they stand.
                                        Prce.DrawUPC(u, d, null, startX, curMaxYForIcons,BarcodeCE.BARCODE_FONTSIZE.Normal,upcType,nsystemnumber,BarcodeCE.BARCODE_FIT.Scale, 40);
                                    }
                                    #endregion
                                    break;
                            }

                            //might be needed to include a normal sized text chunk with the barcode
                            if (string.IsNullOrEmpty(prntBar.PhatTextBesideCode) == false)
                            {
                                double cury = curMaxYForIcons;
                                
                                int savedFontSize = Prce.FontSize;
                                // This text is drawn at size 18 and right-aligned so that it ends
                                // at logical column 45, at the barcode's Y. Example: with columns
                                // 0.05 wide and text 0.8 wide, it starts at 2.25 - 0.8 = 1.45.
                                Prce.FontSize = 18;
                                double stringwidth = Prce.GetStringWidth(prntBar.PhatTextBesideCode);

                                double startXText = (45 * widthPerLogicalColumn) - stringwidth;
                                Prce.DrawText(prntBar.PhatTextBesideCode, startXText, cury);
                                Prce.FontSize = savedFontSize;
                            }
                        }
                        //restore the saved stuff
                        Prce.TextX = savedX;
                        Prce.TextY = savedY;
                    }
                    // TextX is left at 0 for the next section or step, while TextY stays where the
                    // icon pass left it.
                    Prce.TextX = 0;

        }

        

        
        /// <summary>
        /// Draws the deferred lines on a new row one pitch below y, each at its own column position
        /// with a base X of 0, and then clears the list. It then pushes down by one row every line
        /// from curLineIndex onward and every box in the section. It also resets x and sets
        /// currentRow so that the caller's next advance lands on the shifted row. Example: with
        /// currentRow 3 and v on row 5, currentRow becomes 4 and v becomes row 6. The caller then
        /// adds two rows, three in total with the inserted row.
        /// </summary>
        static void RenderCollidingColumn(BarcodeCE Prce, PrintReport.Section section, double widthPerLogicalColumn, double defaultLineHeight, ref double x, ref double y, List<PrintReport.PrintLine> pushedToNextLine, ref int currentRow, int curLineIndex, PrintReport.PrintLine v, List<PrintReport.PrintBox> boxesInSameSection)
        {
            // The row is captured before the shift loop; currentRow ends up one row past its
            // value on entry, the row the deferred lines are printed on.
            int saved = v.Row;
            // This added row holds the deferred lines.
            y += (Prce.GetStringHeight + defaultLineHeight);
            //print the leftover..
            foreach (PrintReport.PrintLine deferredLine in pushedToNextLine)
            {
                PrintReport.ColumnDefinition colInfo = section.MyColumns[deferredLine.Column];
                double thisStrWidth = Prce.GetStringWidth(deferredLine.Text);
                // Base X 0 means that a column which keeps its passed-in X is drawn at the left
                // indent.
                double aX = CalculateStartOfX(widthPerLogicalColumn, 0, colInfo, thisStrWidth);
                string lineText;
                lineText = deferredLine.Text;
                if (lineText == null) lineText = " ";
                else lineText = deferredLine.Text.Trim();
                Prce.DrawText(lineText, aX, y);
            }
            // The list is cleared so that the same lines aren't printed again at the next flush.
            pushedToNextLine.Clear();
            //then shift things down by one row...
            for (int j = curLineIndex; j < section.Lines.Lines.Count; j++)
            {
                section.Lines.Lines[j].Row++; //shift the row down by one
            }
            // Only boxes are shifted. Icons and barcodes in the section keep their rows.
            if (boxesInSameSection != null && boxesInSameSection.Count > 0)
            {
                foreach (PrintReport.PrintBox b in boxesInSameSection)
                {
                    b.StartRow += 1;
                    b.EndRow += 1;
                }
            }
            x = 0;
            // currentRow does not pass v's row before the shift: after a page eject v was
            // renumbered to the caller's row, and on the last row v is on that row already.
            currentRow = Math.Min(currentRow + 1, saved);

        }
        /// <summary>
        /// Draws the order's customer signature, or the truck inventory checker's, from its line
        /// vectors at one pixel per unit, starting 80 pixels below the current cursor. It then
        /// leaves TextY 40 pixels below the lowest point drawn. When there are no vectors, only the
        /// left indent is reset.
        /// </summary>
        static void PrintSignature(PrintRequest request, PrintInfo pi, BarcodeCE Prce)
        {
            Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.PIXELS;
            Prce.PgIndentLeft = pi.Config.PrinterLeftOffsetPixels;
            Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.INCHES;

            SignatureVector[] sigs = GetCustomerSignature(request);
            if ((sigs != null) && (sigs.Length > 0))
            {
                double savedDrawWidth = Prce.DrawWidth;
                // Pixels are used while the signature is drawn; the scale and line width are
                // restored at the end of the block.
                Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.PIXELS;
                Prce.DrawWidth = 3;
                Prce.TextY += 80;
                double startAtX = Prce.TextX;
                double startAtY = Prce.TextY;
                double scale = 1;
                // minX and minY start at 0, so they change only when a vector has negative
                // coordinates. The whole signature is then shifted so that its left and top edges
                // land on the start point. For each vector, the smaller of its two ends is
                // compared.
                double minX = 0, minY = 0, maxY = 0;
                //find the top and left boundaries...
                foreach(sollevik.SignatureVector vector in sigs)
                {
                    if ((vector.FromX < vector.ToX) && (vector.FromX < minX))
                        minX = vector.FromX;
                    else if ((vector.ToX < minX))
                        minX = vector.ToX;

                    if ((vector.FromY < vector.ToY) && (vector.FromY < minY))
                        minY = vector.FromY;
                    else if ((vector.ToY < minY))
                        minY = vector.ToY;
                }

                foreach (sollevik.SignatureVector vector in sigs)
                {
                    
                    double newFromX = (vector.FromX * scale) + startAtX - minX;
                    double newFromY = (vector.FromY * scale) + startAtY - minY;
                    double newToX = (vector.ToX * scale) + startAtX - minX;
                    double newToY = (vector.ToY * scale) + startAtY - minY;

                    //take the 'lowest' Y.. thats the maximum 
                    if ((newFromY > newToY) && (newFromY > maxY))
                        maxY = newFromY;
                    else if (newToY > maxY)
                        maxY = newToY;

                    Prce.DrawLine(newFromX, newFromY, newToX, newToY, Color.Black);

                }
                //lets start printing something after the signature...
                Prce.TextY = maxY + 40;


                Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.INCHES;
                Prce.DrawWidth = savedDrawWidth;
            }
        }

        /// <summary>
        /// Draws the driver or truck inspection signature in the same way as the customer
        /// signature, but with no 80-pixel gap above it. It starts at the current TextY, which
        /// already lies 40 pixels below any customer signature drawn before it.
        /// </summary>
        static void PrintDriverSignature(PrintRequest request, PrintInfo pi, BarcodeCE Prce)
        {
            Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.PIXELS;
            Prce.PgIndentLeft = pi.Config.PrinterLeftOffsetPixels;
            Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.INCHES;

            SignatureVector[] sigs = GetDriverOrTruckInspectionSignature(request);
            if ((sigs != null) && (sigs.Length > 0))
            {
                double savedDrawWidth = Prce.DrawWidth;
                Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.PIXELS;
                Prce.DrawWidth = 3;
                double startAtX = Prce.TextX;
                double startAtY = Prce.TextY;
                double scale = 1;
                double minX = 0, minY = 0, maxY = 0;
                //find the top and left boundaries...
                foreach (sollevik.SignatureVector vector in sigs)
                {
                    if ((vector.FromX < vector.ToX) && (vector.FromX < minX))
                        minX = vector.FromX;
                    else if ((vector.ToX < minX))
                        minX = vector.ToX;

                    if ((vector.FromY < vector.ToY) && (vector.FromY < minY))
                        minY = vector.FromY;
                    else if ((vector.ToY < minY))
                        minY = vector.ToY;
                }

                foreach (sollevik.SignatureVector vector in sigs)
                {

                    double newFromX = (vector.FromX * scale) + startAtX - minX;
                    double newFromY = (vector.FromY * scale) + startAtY - minY;
                    double newToX = (vector.ToX * scale) + startAtX - minX;
                    double newToY = (vector.ToY * scale) + startAtY - minY;

                    //take the 'lowest' Y.. thats the maximum 
                    if ((newFromY > newToY) && (newFromY > maxY))
                        maxY = newFromY;
                    else if (newToY > maxY)
                        maxY = newToY;

                    Prce.DrawLine(newFromX, newFromY, newToX, newToY, Color.Black);

                }
                //lets start printing something after the signature...
                Prce.TextY = maxY + 40;

                Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.INCHES;
                Prce.DrawWidth = savedDrawWidth;
            }
        }

        /// <summary>
        /// Picks the order's driver signature when there is an order, signature printing is on for
        /// orders and the vectors are non-empty. Otherwise it picks the truck inspection signature
        /// under the same three conditions, then the truck inventory driver signature when it is
        /// non-null, and otherwise returns an empty array. The result is never null.
        /// </summary>
        public static SignatureVector[] GetDriverOrTruckInspectionSignature(PrintRequest request)
        {
            if ((request.Order != null && request.PrintSignatureOnOrder && request.Order.DriverSignatureVectors != null
                && request.Order.DriverSignatureVectors.Length > 0) || 
                (request.TruckInspection != null && request.PrintTruckInspectionSignature && request.TruckInspection.SignatureVectors != null
                && request.TruckInspection.SignatureVectors.Length > 0))
            {
                sollevik.SignatureVector[] ret;
                // The order's vectors are returned only when the order part matched; otherwise
                // the inspection's vectors are returned.
                if(request.Order != null && request.PrintSignatureOnOrder && request.Order.DriverSignatureVectors != null
                    && request.Order.DriverSignatureVectors.Length > 0)
                    ret = request.Order.DriverSignatureVectors;
               else
                    ret = request.TruckInspection.SignatureVectors;
               
                return ret;
            }
            else if (request.TruckInventoryDriverSignature != null)
            {
                return request.TruckInventoryDriverSignature;
            }
            else
                return new sollevik.SignatureVector[0];
        }

        /// <summary>
        /// Draws the peerless disclaimer one string height below the current TextY. Each line then
        /// moves down by the string height plus 0.05 in, and TextY ends below the last line.
        /// </summary>
        private static void PrintPeerlessInfo(PrintRequest request, PrintInfo pi, BarcodeCE Prce)
        {
            Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.PIXELS;
            Prce.PgIndentLeft = pi.Config.PrinterLeftOffsetPixels;
            Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.INCHES;

            //here we put in a peerless disclaimer if needed...
            string[] peerless = GetPeerlessDisclaimer(pi, request);
            if (peerless != null && peerless.Length > 0)
            {
                double x = Prce.TextX;
                double y = Prce.TextY + Prce.GetStringHeight ;
                foreach (string line in peerless)
                {
                    Prce.DrawText(line, x, y);
                    y += Prce.GetStringHeight+0.05;
                }
                Prce.TextY = y;
            }
        }

        /// <summary>
        /// The response may include an array of strings to be printed on a single column
        /// </summary>
        /// <param name="pi"></param>
        /// <returns>an array of strings to be output</returns>
        public static string[] GetPeerlessDisclaimer(PrintInfo pi, PrintRequest request)
        {
            // Stays empty unless the user peerless plugin is installed, or the NewJerseyTax plugin
            // is installed and the request has an order; in those cases it holds the fixed five
            // lines.
            string[] ret = new string[0];
            if (pi.IsUserPeerlessPluginInstalled || 
                (pi.IsNewJerseyTaxPluginInstalled && request.Order != null))
            {
                ret = new string[] 
                    { 
                        "__________________________________________________________________", 
                        "Prices include local, state tax & all deposits.  A fee of 1.5%",
                        "per month, 18% per annum will be charged on all items not paid",
                        "in 30 days.  Customers will be responsible for collection and",
                        "litigation fees."
                    };
            }
            return ret;
        }

        /// <summary>
        /// Draws the disclaimer lines starting right at the current TextY, with the same line
        /// spacing as the peerless block, and leaves TextY below them.
        /// </summary>
        static void PrintAlcoholicSignatureDisclaimer(PrintInfo pi, PrintRequest request, BarcodeCE Prce)
        {

            Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.PIXELS;
            Prce.PgIndentLeft = pi.Config.PrinterLeftOffsetPixels;
            Prce.ScaleMode = PrinterCE_Base.MEASUREMENT_UNITS.INCHES;

            string[] disclaimer = GetAlcoholicSignatureDisclaimer(pi, request);
            if (disclaimer != null && disclaimer.Length > 0)
            {
                double x = Prce.TextX;
                double y = Prce.TextY;
                foreach (string line in disclaimer)
                {
                    Prce.DrawText(line, x, y);
                    y += Prce.GetStringHeight + 0.05;
                }
                Prce.TextY = y;
            }
        }

        /// <summary>
        /// The response may include an array of strings to be printed on a single column
        /// </summary>
        /// <param name="pi"></param>
        /// <returns>an array of strings to be output</returns>
        static string[] GetAlcoholicSignatureDisclaimer(PrintInfo pi, PrintRequest request)
        {
            string[] ret = new string[0];
            // The invoice format is looked up only when there is an order, because the && operator
            // stops on a null order.
            bool isArizona = request.Order != null && pi.GetHandheldInvoiceFormat(request.Order.ToCusNid, request.Order.CompanyNid) == eHandheldInvoiceFormat.ArizonaTobacco;
            // Lines are returned only when signature printing is on for orders and the order
            // either has an alcohol product or uses the ArizonaTobacco format. The tobacco wording
            // wins when both apply.
            if (request.Order != null && request.PrintSignatureOnOrder && (request.Order.HasAlcoholProduct || isArizona))
            {
                if (isArizona)
                    ret = new string[] { "I AFFIRM THAT, BY LAW, I AM AUTHORIZED TO PURCHASE", "AND RECEIVE THE TOBACCO ITEMS ON THIS INVOICE." };
                else
                    ret = new string[] { "I AFFIRM THAT, BY LAW, I AM AUTHORIZED TO PURCHASE", "AND RECEIVE THE ALCOHOLIC ITEMS ON THIS INVOICE." };
            }
            return ret;

        }

        /// <summary>
        /// Returns the left X for a text. A ColumnLocation of 1 keeps the X passed in. Left
        /// alignment starts at the column's edge, and center alignment centres the text on the
        /// middle of the column. Right alignment makes the text end at the column's left edge.
        /// Center and right results below 0 are clamped to 0, and an alignment outside these three
        /// keeps the X passed in.
        /// </summary>
        static double CalculateStartOfX(double widthPerLogicalColumn, double x, PrintReport.ColumnDefinition forThisField, double thisStringWidth)
        {
            double startX = x;

            if (forThisField.ColumnLocation != 1) //auto columns have top priority, cant change their placement, everything must adjust to their 'width'
            {
                switch (forThisField.Alignment)
                {
                    case PrintReport.ColumnDefinition.Justification.Left:
                        startX = forThisField.ColumnLocation * widthPerLogicalColumn;
                        break;
                    case PrintReport.ColumnDefinition.Justification.Center:
                        startX = forThisField.ColumnLocation * widthPerLogicalColumn;
                        startX += widthPerLogicalColumn / 2;
                        startX -= thisStringWidth / 2;
                        if (startX < 0) 
                            startX = 0;
                        break;
                    // Example: column 40 with a width of 0.05 gives 2.0, so a text 0.5 wide starts
                    // at 1.5 and ends at 2.0.
                    case PrintReport.ColumnDefinition.Justification.Right:
                        startX = forThisField.ColumnLocation * widthPerLogicalColumn;
                        startX -= thisStringWidth;
                        if (startX < 0) 
                            startX = 0;
                        break;
                }
            }
            return startX;
        }

        /// <summary>
        /// Returns the order's customer signature when there is an order, signature printing is on
        /// for orders and the vectors are non-empty. Otherwise it returns the truck inventory
        /// checker signature when that is non-null, and otherwise an empty array. The result is
        /// never null.
        /// </summary>
        public static SignatureVector[] GetCustomerSignature(PrintRequest request)
        {
            if (request.Order != null && request.PrintSignatureOnOrder && request.Order.SignatureVectors != null
                && request.Order.SignatureVectors.Length > 0)
            {
                return request.Order.SignatureVectors;
            }
            else if (request.TruckInventoryCheckerSignature != null)
            {
                return request.TruckInventoryCheckerSignature;
            }
            else
                return new SignatureVector[0];
        }

        /// <summary>
        /// Maps three configured printer types to library printer constants. Any other value throws
        /// a plain Exception, which Print's catch for PrinterCEException does not handle.
        /// </summary>
        static PrinterCE_Base.PRINTER GetPrinterType(ePrinterType configPrinterType)
        {
            switch (configPrinterType)
            {
                case ePrinterType.Zebra_Rw_220: return PrinterCE_Base.PRINTER.ZEBRA_RW_220;
                case ePrinterType.Eddystone_P303: return PrinterCE_Base.PRINTER.EDDYSTONE_P103I;
                case ePrinterType.LaserOrDesktop: return PrinterCE_Base.PRINTER.LASER_PRINTER;
            }
            throw new Exception(configPrinterType + " is not a known PrinterCE printer type");
        }
    }
}
