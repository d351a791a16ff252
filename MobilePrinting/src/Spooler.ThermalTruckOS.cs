/*
 * Builds printable inventory reports for one truck from its truck levels, read with the caller's
 * current filter and sort: an over/short report of expected, actual and difference counts, and a
 * current-levels report grouped by item category. Each generator creates a PrintReport, adds
 * sections whose string arrays set the column layout, and fills each section with Add calls whose
 * cell counts match that layout. It then wraps the report, the PrintInfo and a report name in a
 * PrintRequest. The useSingleLineFormat flag changes spacing or row shape, and the category report
 * adds a LOT column whenever any level has pushed LOT stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalTruckOS
        {
            private static string GetReportNameForByCategory(int trkNid, PrintInfo pi)
            {
                return string.Format("INVENTORY OVER/SHORT FOR TRUCK {0} ({1}) BY CATEGORY",
                                                   pi.GetTruckRecKey(trkNid), pi.GetTruckRecName(trkNid));
            }

            /// <summary>
            /// Lists every level returned for the current filter and sort, one row per item,
            /// followed by a single grand-total row. Expected, actual and over/short counts are
            /// summed while the rows are written. No sorting is done here, so rows print in the
            /// order GetLevels returns them.
            /// </summary>
            public PrintRequest GenerateAsDisplayed(
                int trkNid,
                PrintInfo pi, 
                MobileDatabase.TruckLevels truckLevels, 
                MobileDatabase.TruckLevels.eFilter currentFilter, 
                MobileDatabase.TruckLevels.eSort currentSort, 
                bool useSingleLineFormat)
            {
                // The report type is TruckOS, which sets this report apart from the TruckLevel
                // report built below.
                PrintReport pr = new PrintReport(PrintReportType.TruckOS);
                DateTime currentDateTime = DateTime.Now;

                // The filter decides which items appear and the sort decides their order. With an
                // empty result only the headings, a zero total row and the closing rule are
                // printed.
                MobileDatabase.TruckLevels.Level[] allLevels = truckLevels.GetLevels(
                    currentFilter, currentSort);

                // These running totals start at zero and grow once per level inside the loop
                // below. That is why the TOTAL row shows "." when no levels match.
                sollevik.CaseQty expTotal = 0;
                sollevik.CaseQty actTotal = 0;
                sollevik.CaseQty osTotal = 0;

                // Heading of 80 column report without using fixed with space seperated description:
                PrintReport.SectionLines reportTitle = pr.AddSection("L1", "R80");

                // Three argument-less rows sit above the title, in front of the title text.
                reportTitle.Add();
                reportTitle.Add();
                reportTitle.Add();

                // An empty second cell keeps the row at the two cells this section declares.
                // Driver name and timestamp go on the next row.
                reportTitle.Add(string.Format("INVENTORY OVER/SHORT FOR TRUCK {0} ({1})",
                    pi.GetTruckRecKey(trkNid), pi.GetTruckRecName(trkNid)), "");
                // The format ends in a single "t", which prints only the first character of the
                // culture's AM/PM designator, for example "P" instead of "PM".
                reportTitle.Add(
                    string.Format("DRIVER: {0}", pi.CurrentEmployeeRecName),
                    string.Format("{0:MM/dd/yy hh:mmt}", currentDateTime));
                reportTitle.Add();
                reportTitle.Add();

                // Six column specs, one for each cell of the header row and of every item row:
                // key, pack, three counts and description. Whenever a row is added here it must
                // pass six cells, or none.
                PrintReport.SectionLines headersAndLine = pr.AddSection("R7", "L10", "R24", "R32", "R40", "L41");
                headersAndLine.Add();
                headersAndLine.Add("Item", "Pack", "Exp", "Act", "+/-", "Description");
                headersAndLine.Add();


                // subsequent segments for each levels
                foreach (MobileDatabase.TruckLevels.Level wk in allLevels)
                {
                    // Totals are built from the raw values, before any zero is swapped for ".".
                    // Display formatting therefore never affects the sums.
                    expTotal += wk.Exp;
                    actTotal += wk.Actual;
                    osTotal += wk.OS;


                    // format if description wraps into another or two lines
                    string wkExp =(wk.Exp == 0)? "." : wk.Exp.ToString();
                    string wkAct = (wk.Actual == 0) ? "." : wk.Actual.ToString();
                    string wkOS = (wk.OS == 0) ? "." : wk.OS.ToString();
                    // Names of up to 24 characters fit the description column on one row. Longer
                    // names are cut into 20-character pieces, and only the first piece shares a
                    // row with the counts.
                    if (wk.ItemRecName.Length > 24)
                    {
                        // split item name across up to 3 lines
                        string hd, tl, tl2;
                        // Example: a 50-character name gives hd = characters 0–19 and tl =
                        // characters 20–39, then tl2 = characters 40–49 inside the branch below. A
                        // 30-character name gives hd and a 10-character tl, and tl2 stays empty.
                        hd = wk.ItemRecName.Substring(0, 20);
                        tl = wk.ItemRecName.Substring(20);
                        tl2 = "";
                        // A third line is needed only when more than 40 characters remain past the
                        // first piece. Otherwise tl keeps the whole rest and tl2 stays empty, so
                        // no third row is printed.
                        if (tl.Length > 20)
                        {
                            tl = wk.ItemRecName.Substring(20, 20);
                            tl2 = wk.ItemRecName.Substring(40);
                            if (tl2.Length > 20) { tl2 = wk.ItemRecName.Substring(60) + "..."; }
                        }
                        // print first line
                        if (hd != "")
                        {
                            headersAndLine.Add(wk.ItemRecKey, wk.ItemPackName, wkExp, wkAct, wkOS, hd);
                        }
                        // second line
                        if (tl != "")
                        {
                            // Continuation rows leave the five number cells blank. The wrapped
                            // text then lines up under the description column without repeating
                            // the counts.
                            headersAndLine.Add("", "", "", "", "", tl);
                        }
                        // third line
                        if (tl2 != "")
                        {
                            headersAndLine.Add("", "", "", "", "", tl2);
                        }
                        // Without single-line format, each item ends with a blank six-cell row,
                        // which spaces items apart. The same rule is applied in the short-name
                        // branch below.
                        if (useSingleLineFormat == false) // print empty line for extra space 
                        {
                            headersAndLine.Add("", "", "", "", "", "");
                        }
                    }
                    else
                    {
                        headersAndLine.Add(wk.ItemRecKey, wk.ItemPackName, wkExp, wkAct, wkOS, wk.ItemRecName);
                        if (useSingleLineFormat == false) // print empty line for extra space 
                        {
                            headersAndLine.Add("", "", "", "", "", "");
                        }
                    }
                }

                headersAndLine.Add();

                // calc and format validations
                string totalExp = (expTotal == 0) ? "." : expTotal.ToString();
                string totalAct = (actTotal == 0) ? "." : actTotal.ToString();
                string totalOS = (osTotal == 0) ? "." : osTotal.ToString();

                // The hyphen strings go only in the three count columns, so the rule sits directly
                // above the totals it belongs to.
                string hyphens = "-------";
                headersAndLine.Add("", "", hyphens, hyphens, hyphens, "");
                headersAndLine.Add("", "", totalExp, totalAct, totalOS, "TOTAL");
                headersAndLine.Add();

                // This closing section has one column, used for the rule across the bottom of the
                // report.
                PrintReport.SectionLines endLines = pr.AddSection("C40");
                endLines.Add();
                endLines.Add(EightyUnders);
                endLines.Add();

                return new PrintRequest(pi, pr, GetReportName(trkNid, pi));
            }
        }

        private partial class ThermalTruckLevel
        {
            /// <summary>
            /// Each array is a column layout for one of the four row shapes. Its length must equal
            /// the number of cells per row: 10 and 11 for single-line rows without and with LOT,
            /// and 9 and 10 for the count rows of double-line output.
            /// </summary>
            private readonly string[] _singleLine =
                { "L1", "R11", "R16", "R21", "R26", "R31", "R36", "R41", "R46", "L48" };
            private readonly string[] _singleLineWithLot = 
                { "L1", "R11", "R16", "R21", "R26", "R31", "R36", "R41", "R46", "R51", "L53" };
            /// <summary>
            /// In double-line layouts the description moves to its own row. The count columns can
            /// then spread to column 80, with tighter spacing when the extra LOT column must fit.
            /// </summary>
            private readonly string[] _doubleLine = 
                { "L1", "R20", "R29", "R37", "R45", "R54", "R62", "R71", "R80" };
            private readonly string[] _doubleLineWithLot =
                { "L1", "R20", "R28", "R36", "R42", "R50", "R58", "R64", "R72", "R80" };

            internal ThermalTruckLevel()
            {
            }

            // call for grouped by item type in rows
            public PrintRequest GenerateByCategory(
                int trkNid, 
                PrintInfo pi, 
                MobileDatabase.TruckLevels truckLevels, 
                MobileDatabase.TruckLevels.eFilter currentFilter, 
                MobileDatabase.TruckLevels.eSort currentSort, 
                bool useSingleLineFormat)
            {
                // Works in three stages: a legend heading, then per category the item rows and a
                // subtotal, then grand totals over all categories. Categories and their totals
                // come from one InventoryAccumulator.
                PrintReport pr = new PrintReport(PrintReportType.TruckLevel);
                MobileDatabase.TruckLevels.Level[] allLevels = truckLevels.GetLevels(currentFilter, currentSort);

                // The LOT column is only printed when at least one level has a positive
                // Pushed_LOT. This flag decides the layout, the headers, the legend and every row
                // below it.
                bool containsPushedLOTs = allLevels.Any(level => level.Pushed_LOT > 0);

                // The nested conditional picks one of four layouts. Example: single-line with no
                // pushed LOT gives _singleLine, with 10 columns that match the 10-cell header and
                // item rows.
                string[] hLines = useSingleLineFormat
                    ? containsPushedLOTs ? this._singleLineWithLot : this._singleLine
                    : containsPushedLOTs ? this._doubleLineWithLot : this._doubleLine;
                // The accumulator is built from the same filtered, sorted levels. Its category
                // groups and totals therefore cover exactly the rows that are printed.
                InventoryAccumulator accumulator = new InventoryAccumulator(allLevels);

                // first page heading if by item category
                PrintReport.SectionLines headLineEnds = pr.AddSection("L1", "R80");
                headLineEnds.Add();
                headLineEnds.Add();
                headLineEnds.Add();
                headLineEnds.Add(GetReportNameForByCategory(trkNid, pi));
                // The single "t" gives the first letter of the AM/PM designator, and the literal
                // "M" after it completes it. This yields "AM" or "PM" in cultures whose
                // designators use those words.
                headLineEnds.Add(
                    string.Format("Driver: {0}", pi.CurrentEmployeeRecName),
                    string.Format("{0:MM/dd/yy  hh:mm t}M", DateTime.Now)
                    );
                headLineEnds.Add();
                headLineEnds.Add(EightyUnders);
                headLineEnds.Add();
                headLineEnds.Add("BEG = Beginning Level");
                headLineEnds.Add("ADD = Added to truck");
                headLineEnds.Add("CUT = Cut from truck");
                headLineEnds.Add("OFF = Written off from truck");
                headLineEnds.Add("USE = Delivered to customers");
                headLineEnds.Add("RET = Sellable return");
                headLineEnds.Add("NSR = Non-sellable return");
                // The EXP formula shown must match the columns being printed. LOT is subtracted
                // only in the variant that has a LOT column.
                if (containsPushedLOTs)
                {
                    headLineEnds.Add("", "LOT = Pushed off and left on truck");
                    headLineEnds.Add();
                    headLineEnds.Add("", "EXP = Expected count (BEG + ADD - CUT - OFF - USE - LOT + RET + NSR");
                }
                else
                {
                    headLineEnds.Add();
                    headLineEnds.Add("", "EXP = Expected count (BEG + ADD - CUT - OFF - USE + RET + NSR)");
                }

                // set up column headers
                PrintReport.SectionLines headersAndLine = pr.AddSection(hLines);
                // This section uses the chosen layout, so the header rows below must pass the same
                // number of cells as every item row.
                headersAndLine.Add();
                headersAndLine.Add(EightyUnders);
                headersAndLine.Add();
                if (useSingleLineFormat)
                {
                    if (containsPushedLOTs)
                    {
                        headersAndLine.Add("Pack", "BEG", "ADD", "CUT", "OFF", "USE", "LOT", "RET", "NSR", "EXP", "Item");
                    }
                    else
                    {
                        headersAndLine.Add("Pack", "BEG", "ADD", "CUT", "OFF", "USE", "RET", "NSR", "EXP", "Item");
                    }
                }
                else
                {
                    // The double-line header takes two rows, mirroring the item rows. Name and
                    // pack go on the first row, and the item number with the counts goes on the
                    // second.
                    headersAndLine.Add("Description and Pack");
                    if (containsPushedLOTs)
                    {
                        headersAndLine.Add("Item #", "BEG", "ADD", "CUT", "OFF", "USE", "LOT", "RET", "NSR", "EXP");
                    }
                    else
                    {
                        headersAndLine.Add("Item #", "BEG", "ADD", "CUT", "OFF", "USE", "RET", "NSR", "EXP");
                    }
                }

                // subsequent segments for each category
                foreach (KeyValuePair<string, List<MobileDatabase.TruckLevels.Level>> wk in accumulator.levelsByItemCategory)
                {
                    // The category name serves as the heading and also as the key into every
                    // per-category total dictionary of the accumulator.
                    string icName = wk.Key;

                    PrintReport.SectionLines catHeading = pr.AddSection("L1");
                    catHeading.Add(EightyUnders);
                    catHeading.Add(icName);
                    catHeading.Add();

                    // A new section with the same layout is made for each category. Its rows stay
                    // aligned with the column headers printed once above.
                    PrintReport.SectionLines headersAndRows = pr.AddSection(hLines);
                    headersAndRows.Add();

                    foreach (MobileDatabase.TruckLevels.Level wkl in wk.Value)
                    {
                        // The description column is narrower when the LOT column is present, 21
                        // characters instead of 26. With the 26-character limit the extra column
                        // would not fit.
                        int descLen = containsPushedLOTs ? 21 : 26;
                        // The item key is shown in brackets in front of the name. Indexing
                        // descLines[0] below assumes GetSplitLines returns at least one line.
                        List<string> descLines = GetSplitLines(descLen, "[" + wkl.ItemRecKey + "] " + wkl.ItemRecName);

                        string begForm = InvPrint(wkl.Beg);
                        string addForm = InvPrint(wkl.Add);
                        string cutForm = InvPrint(wkl.Cut);
                        string woffForm = InvPrint(wkl.Woff);
                        string useForm = InvPrint(wkl.Used);
                        string sellRetForm = InvPrint(wkl.Ret);
                        string nonSellForm = InvPrint(wkl.NonSellable);
                        string expForm = InvPrint(wkl.Exp);
                        string lotForm = InvPrint(wkl.Pushed_LOT);

                        // Single-line rows put pack, counts and the first description line
                        // together. Any further description lines follow with every count cell
                        // blank.
                        if (useSingleLineFormat)
                        {
                            if (containsPushedLOTs)
                            {
                                headersAndRows.Add(wkl.ItemPackName, begForm, addForm, cutForm, woffForm, useForm, lotForm, sellRetForm,
                                    nonSellForm, expForm, descLines[0]);
                                foreach (string wkLLn in (descLines.Skip(1)))
                                {
                                    headersAndRows.Add("", "", "", "", "", "", "", "", "", "", wkLLn);
                                }
                            }
                            else
                            {
                                headersAndRows.Add(wkl.ItemPackName, begForm, addForm, cutForm, woffForm, useForm, sellRetForm,
                                    nonSellForm, expForm, descLines[0]);
                                foreach (string wkLLn in (descLines.Skip(1)))
                                {
                                    headersAndRows.Add("", "", "", "", "", "", "", "", "", wkLLn);
                                }
                            }
                        }
                        else
                        {
                            // In double-line format the name and pack share one first-column cell.
                            // The next row carries the item number and counts under the second
                            // header row.
                            headersAndRows.Add(wkl.ItemRecName + " " + wkl.ItemPackName);
                            if (containsPushedLOTs)
                            {
                                headersAndRows.Add(wkl.ItemRecKey, begForm, addForm, cutForm, woffForm, useForm, lotForm, sellRetForm,
                                    nonSellForm, expForm);
                            }
                            else
                            {
                                headersAndRows.Add(wkl.ItemRecKey, begForm, addForm, cutForm, woffForm, useForm, sellRetForm,
                                    nonSellForm, expForm);
                            }
                        }
                    }

                    headersAndRows.Add("");

                    // The subtotals come from the accumulator rather than from summing here, and
                    // each one is looked up by the category name.
                    string begTotal = InvPrint(accumulator.BegByCategory[icName]);
                    string addTotal = InvPrint(accumulator.AddByCategory[icName]);
                    string cutTotal = InvPrint(accumulator.CutByCategory[icName]);
                    string woffTotal = InvPrint(accumulator.OffByCategory[icName]);
                    string useTotal = InvPrint(accumulator.UseByCategory[icName]);
                    string sellRetTotal = InvPrint(accumulator.RetByCategory[icName]);
                    string nonSellTotal = InvPrint(accumulator.NsrByCategory[icName]);
                    string expTotal = InvPrint(accumulator.ExpByCategory[icName]);
                    string lotTotal = InvPrint(accumulator.LOTByCategory[icName]);

                    // The subtotal row starts with an empty first cell, so the totals line up
                    // under the count headers.
                    headersAndRows.Add("Total " + icName);
                    headersAndRows.Add("");
                    if (containsPushedLOTs)
                    {
                        headersAndRows.Add("", begTotal, addTotal, cutTotal, woffTotal, useTotal, lotTotal, sellRetTotal, nonSellTotal, expTotal);
                    }
                    else
                    {
                        headersAndRows.Add("", begTotal, addTotal, cutTotal, woffTotal, useTotal, sellRetTotal, nonSellTotal, expTotal);
                    }
                    headersAndRows.Add();
                    headersAndRows.Add();
                }

                // The grand totals cover every level the accumulator received, across all
                // categories.
                string begTotals = InvPrint(accumulator.TotalBeg);
                string addTotals = InvPrint(accumulator.TotalAdd);
                string cutTotals = InvPrint(accumulator.TotalCut);
                string woffTotals = InvPrint(accumulator.TotalOff);
                string useTotals = InvPrint(accumulator.TotalUse);
                string sellRetTotals = InvPrint(accumulator.TotalRet);
                string nonSellTotals = InvPrint(accumulator.TotalNsr);
                string expTotals = InvPrint(accumulator.TotalExp);
                string lotTotals = InvPrint(accumulator.TotalLOT);

                // The header row is printed again next to the grand totals, since the column
                // headers may be far up the printout.
                PrintReport.SectionLines endLines = pr.AddSection(hLines);
                endLines.Add();
                endLines.Add(EightyUnders);
                endLines.Add();
                if (containsPushedLOTs)
                {
                    endLines.Add("", "BEG", "ADD", "CUT", "OFF", "USE", "LOT", "RET", "NSR", "EXP");
                    endLines.Add("Totals", begTotals, addTotals, cutTotals, woffTotals, useTotals, lotTotals, sellRetTotals, nonSellTotals, expTotals);
                }
                else
                {
                    endLines.Add("", "BEG", "ADD", "CUT", "OFF", "USE", "RET", "NSR", "EXP");
                    endLines.Add("Totals", begTotals, addTotals, cutTotals, woffTotals, useTotals, sellRetTotals, nonSellTotals, expTotals);
                }
                endLines.Add();
                endLines.Add();

                // A one-column section closes the report with a rule, separate from the count
                // layout.
                PrintReport.SectionLines endLine = pr.AddSection("L1");
                endLine.Add();
                endLine.Add(EightyUnders);
                endLine.Add();

                // The name passed to the request is the same text printed as the report title.
                return new PrintRequest(pi, pr, GetReportNameForByCategory(trkNid, pi));
            }

            /// <summary>
            /// Builds the report title from the truck's record key and name, looked up through
            /// PrintInfo.
            /// </summary>
            private static string GetReportNameForByCategory(int trkNid, PrintInfo pi)
            {
                return string.Format("Current Levels For Truck {0} ({1}) By Category",
                                                  pi.GetTruckRecKey(trkNid), pi.GetTruckRecName(trkNid));
            }
        }
    }
}
