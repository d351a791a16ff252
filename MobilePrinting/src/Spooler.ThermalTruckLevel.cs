/*
 * Builds thermal printouts as PrintReport sections wrapped in a PrintRequest. The truck-level
 * report reads the levels with the caller's filter and sort. It picks one of four column layouts,
 * based on single-line mode and on whether any item has a pushed-off LOT count. It then writes a
 * legend header, one block per item while summing every quantity, a totals block, and a closing
 * rule. The single-line invoice generator runs in a fixed order: it fetches wine prices, then
 * writes the shared invoice header lines, the customer and license header, the body (whose BTL
 * layout depends on those prices) and the footer.
 */
using System;
using System.Collections.Generic;

using System.Linq;


namespace MobilePrinting
{
    /// <summary>
    /// The Spooler is the object that generates the PrintRequest.
    /// 
    /// PrintInfo is the object that is passed to the spooler to get the information
    /// needed to build the PrintRequest.
    /// </summary>
    public static partial class Spooler
    {
        private partial class ThermalTruckLevel
        {
            /// <summary>
            /// Rows come out in the order GetLevels returns for the given filter and sort. The
            /// layout flag and the LOT detection together decide the columns used by the headings,
            /// item rows and totals, so all three stay aligned.
            /// </summary>
            public PrintRequest GenerateAsDisplayed(int trkNid, PrintInfo pi, MobileDatabase.TruckLevels truckLevels, MobileDatabase.TruckLevels.eFilter currentFilter, MobileDatabase.TruckLevels.eSort currentSort, bool useSingleLineFormat)
            {
                var report = new PrintReport(PrintReportType.TruckLevel);
                var levels = truckLevels.GetLevels(currentFilter, currentSort);

                // Running totals across every printed item. sumExp adds each item's own Exp value
                // rather than recomputing EXP from the other sums.
                sollevik.CaseQty sumBeg = 0, sumAdd = 0, sumCut = 0, sumWoff = 0, sumUsed = 0, sumRet = 0, sumNonSellable = 0, sumExp = 0, sumLot = 0;

                // LOT columns appear only if at least one level has a positive Pushed_LOT. For
                // example, levels with LOT 0, 0 and 3 switch the whole report, including the zero
                // items, to the LOT layouts. With no levels at all, Any is false and the layouts
                // without LOT are used.
                var usesModernFormat = levels.Any(level => level.Pushed_LOT > 0);
                // The nested conditional picks one of four column definitions: single-line with or
                // without LOT, or double-line with or without LOT. The same choice is reused for
                // the levels and totals sections so their columns match.
                var sections = useSingleLineFormat ? usesModernFormat ? _singleLineWithLot : _singleLine : usesModernFormat ? _doubleLineWithLot : _doubleLine;

                {
                    // The header uses a left column and a right-aligned column. Single-value lines
                    // fill the left one, and the driver line puts its timestamp in the right one.
                    var headerSection = report.AddSection("L1", "R80");
                    headerSection.Add();
                    headerSection.Add();
                    headerSection.Add();
                    headerSection.Add(GetReportName(trkNid, pi));
                    // The 't' specifier yields only the first letter of the AM/PM designator, and
                    // the literal M after the format item completes it. So 2:05 PM prints as
                    // "02:05 PM".
                    headerSection.Add(string.Format("Driver: {0}", pi.CurrentEmployeeRecName),
                        string.Format("{0:MM/dd/yy hh:mm t}M", DateTime.Now));
                    headerSection.Add();
                    headerSection.Add(EightyUnders);
                    headerSection.Add();
                    headerSection.Add("BEG = Beginning Level");
                    headerSection.Add("ADD = Added to truck");
                    headerSection.Add("CUT = Cut from truck");
                    headerSection.Add("OFF = Written off from truck");
                    headerSection.Add("USE = Delivered to customers");
                    headerSection.Add("RET = Sellable returns");
                    headerSection.Add("NSR = Non-sellable returns");
                    // The LOT legend line, and LOT in the EXP formula, appear only when the LOT
                    // columns are printed. The blank spacer before the formula is written on both
                    // branches.
                    if (usesModernFormat)
                    {
                        headerSection.Add("LOT = Pushed off and left on truck");
                        headerSection.Add();
                        headerSection.Add("EXP = Expected count (BEG + ADD - CUT - OFF - USE - LOT + RET + NSR");
                    }
                    else
                    {
                        headerSection.Add();
                        headerSection.Add("EXP = Expected count (BEG + ADD - CUT - OFF - USE + RET + NSR)");
                    }

                    var levelsSection = report.AddSection(sections);
                    levelsSection.Add();
                        // Headings mirror the row layout below. Single-line puts Pack first and
                        // the item name last. Double-line puts a description heading on its own
                        // line above numeric headings led by the item number.
                        if (useSingleLineFormat)
                        {
                            if (usesModernFormat)
                            {
                                levelsSection.Add("Pack", "BEG",
                                    "ADD", "CUT",
                                    "OFF", "USE",
                                    "LOT", "RET", "NSR",
                                    "EXP", "Item");
                            }
                            else
                            {
                                levelsSection.Add("Pack", "BEG",
                                    "ADD", "CUT",
                                    "OFF", "USE",
                                    "RET", "NSR",
                                    "EXP", "Item");
                            }
                        }
                        else
                        {
                        levelsSection.Add("Description and Pack");
                        if (usesModernFormat)
                        {
                            levelsSection.Add("Item #", "BEG",
                                "ADD", "CUT",
                                "OFF", "USE",
                                "LOT", "RET", "NSR",
                                "EXP");
                        }
                        else
                        {
                            levelsSection.Add("Item #", "BEG",
                                "ADD", "CUT",
                                "OFF", "USE",
                                "RET", "NSR",
                                "EXP");
                        }
                    }
                    levelsSection.Add(EightyUnders);


                    foreach (var level in levels)
                    {
                        // Builds "[key] name", e.g. "[1234] Some Item", and splits it with
                        // GetSplitLines at width 25. Only the single-line layout uses these
                        // pieces: the first goes on the data row and the rest on continuation
                        // rows.
                        var nameList = GetSplitLines(25, string.Format("[{0}] {1}", level.ItemRecKey, level.ItemRecName));

                        sumBeg += level.Beg;
                        sumAdd += level.Add;
                        sumCut += level.Cut;
                        sumWoff += level.Woff;
                        sumUsed += level.Used;
                        sumRet += level.Ret;
                        sumNonSellable += level.NonSellable;
                        sumExp += level.Exp;
                        sumLot += level.Pushed_LOT;

                        // Each quantity is formatted by InvPrint for its cell; the raw values were
                        // already added to the sums above.
                        var iBeg = InvPrint(level.Beg);
                        var iAdd = InvPrint(level.Add);
                        var iCut = InvPrint(level.Cut);
                        var iWoff = InvPrint(level.Woff);
                        var iUsed = InvPrint(level.Used);
                        var iRet = InvPrint(level.Ret);
                        var iNonSellable = InvPrint(level.NonSellable);
                        var iExp = InvPrint(level.Exp);
                        var iLot = InvPrint(level.Pushed_LOT);

                        if (useSingleLineFormat)
                        {
                            if (usesModernFormat)
                            {
                                levelsSection.Add(level.ItemPackName,
                                    iBeg,
                                    iAdd, iCut,
                                    iWoff, iUsed,
                                    iLot, iRet,
                                    iNonSellable, iExp,
                                    nameList[0]);
                                // Continuation rows carry only a name piece, with an empty string
                                // in every earlier column so the piece lands in the Item column.
                                // The LOT layout needs ten blanks here, the other layout nine.
                                foreach (var namePart in nameList.Skip(1))
                                {
                                    levelsSection.Add("",
                                        "",
                                        "", "",
                                        "", "",
                                        "", "",
                                        "", "",
                                        namePart);
                                }
                            }
                            else
                            {
                                levelsSection.Add(level.ItemPackName,
                                    iBeg,
                                    iAdd, iCut,
                                    iWoff, iUsed,
                                    iRet, iNonSellable, iExp,
                                    nameList[0]);
                                foreach (var namePart in nameList.Skip(1))
                                {
                                    levelsSection.Add("",
                                        "",
                                        "", "",
                                        "", "",
                                        "", "",
                                        "", namePart);
                                }
                            }
                        }
                        else
                        {
                            // In double-line mode each item takes two rows: description and pack
                            // first, then the item key followed by the quantities.
                            levelsSection.Add(string.Format("{0} {1}", level.ItemRecName, level.ItemPackName));
                                if (usesModernFormat)
                                {
                                    levelsSection.Add(level.ItemRecKey,
                                iBeg,
                                iAdd, iCut,
                                iWoff, iUsed,
                                iLot, iRet,
                                iNonSellable, iExp);
                                }
                                else
                                {
                                    levelsSection.Add(level.ItemRecKey,
                                iBeg,
                                iAdd, iCut,
                                iWoff, iUsed,
                                iRet, iNonSellable, iExp);
                                }
                            }
                        // A blank line closes every item block, in both layouts.
                        levelsSection.Add();
                    }
                    levelsSection.Add(EightyUnders);


                    // Totals go through the same InvPrint formatting as the per-item cells.
                    var sBeg = InvPrint(sumBeg);
                    var sAdd = InvPrint(sumAdd);
                    var sCut = InvPrint(sumCut);
                    var sWoff = InvPrint(sumWoff);
                    var sUsed = InvPrint(sumUsed);
                    var sRet = InvPrint(sumRet);
                    var sNonSellable = InvPrint(sumNonSellable);
                    var sExp = InvPrint(sumExp);
                    var sLot = InvPrint(sumLot);

                {
                    // Totals reuse the levels' column definition. Their headings start with an
                    // empty first cell instead of Pack or Item #, and they have no trailing Item
                    // column even in single-line mode.
                    var totalsSection = report.AddSection(sections);
                        totalsSection.Add();
                        totalsSection.Add();
                    if (usesModernFormat)
                    {
                        totalsSection.Add("", "BEG",
                            "ADD", "CUT",
                            "OFF", "USE",
                            "LOT", "RET",
                            "NSR", "EXP");
                    }
                    else
                    {
                        totalsSection.Add("", "BEG",
                            "ADD", "CUT",
                            "OFF", "USE",
                            "RET", "NSR",
                            "EXP");
                    }
                        if (usesModernFormat)
                        {
                            // The "Totals" label sits in the first column, with the sums in the
                            // same column order as the item rows.
                            totalsSection.Add("Totals", sBeg,
                                sAdd, sCut,
                                sWoff, sUsed,
                                sLot, sRet,
                                sNonSellable, sExp);
                        }
                        else
                        {
                            totalsSection.Add("Totals", sBeg,
                                sAdd, sCut,
                                sWoff, sUsed,
                                sRet, sNonSellable, sExp);
                        }
                        totalsSection.Add();
                        totalsSection.Add();
                }

                {
                    // The closing block is a blank line, a rule and another blank line; after it
                    // the request is built from the finished report.
                    var closingSection = report.AddSection("C40");
                    closingSection.Add();
                    closingSection.Add(EightyUnders);
                    closingSection.Add();

                    // The request's name comes from the same GetReportName call used for the
                    // header line, with the same truck and PrintInfo.
                    return new PrintRequest(pi, report, GetReportName(trkNid, pi));
                }
                }
            }

            private static string GetReportName(int trkNid, PrintInfo pi)
            {
                // Combines the truck's record key and name looked up through PrintInfo. For
                // example, key 12 and name North give "Current Levels For Truck 12 (North)".
                return string.Format("Current Levels For Truck {0} ({1})", pi.GetTruckRecKey(trkNid), pi.GetTruckRecName(trkNid));
            }
        }


        private partial class ThermalInvoiceSingleLineNoUpc
        {
            /// <summary>
            /// Assigned at the start of every Generate call, before the header, body or footer are
            /// written.
            /// </summary>
            private WineItemPrices wineItemPrices;

            internal ThermalInvoiceSingleLineNoUpc()
            {
            }

            /// <summary>
            /// Call order matters. Wine prices are fetched first because their HasPrices flag
            /// chooses the body layout. The shared invoice header lines then precede this invoice's
            /// own header, body and footer in the report.
            /// </summary>
            public void Generate(PrintReport report, PrintInfo pi, sollevik.PricingLogic.Order o, List<MobileDatabase.MobilePayment> p)
            {
                     wineItemPrices = pi.GetWineItemPricesForBTLColumn(o);
                     var showBTLcolumn = wineItemPrices.HasPrices;

                    Spooler.SpoolInvoiceHeaderLines(pi, report, o.CompanyNid, null);

                    Header(pi, o, report);

                    Body(pi: pi, o: o, report: report, bShowBTLcolumn: showBTLcolumn);

                    Footer(pi, o, p, report);
                
            }

            private void Header(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report)
            {
                    {
                        // A DeliveredDate equal to DateTime.MinValue is treated as not set, and
                        // the current time is printed instead.
                        var delDate = o.DeliveredDate == DateTime.MinValue ? DateTime.Now : o.DeliveredDate;

                        var custNum = pi.GetCusPhoneNumber(o.ToCusNid);

                        #region header lines

                        var deliveredWhen = string.Format("{0:MM/dd/yy hh:mmtt}", delDate);
                        var whole = string.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
                        // Empty license number or licensee name prints as "Not on file". The
                        // expiry shows N/A whenever the license number is empty, whatever expiry
                        // date is stored.
                        var lncNum = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? pi.GetCusLiquorLicenseNumber(o.ToCusNid) : "Not on file";
                        var lncTo = pi.GetCusLiquorLicenseTo(o.ToCusNid).Length > 0 ? pi.GetCusLiquorLicenseTo(o.ToCusNid) : "Not on file";
                        var lncExp = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0
                                         ? string.Format("{0:MM/dd/yy}", pi.GetCusLiquorLicenseExpirationDate(o.ToCusNid))
                                         : "N/A";

                        // A zero id means no salesperson, terms or order type is attached, so "Not
                        // on file" replaces the record name. The store number gets the same text
                        // when it is null or empty.
                        string soldBy = o.SlsEmpNid == 0 ? "Not on file" : o.SlsEmpRecName;
                        string terms = o.PaymentTermsNid == 0 ? "Not on file" : o.PaymentTermsRecName;
                        string orderType = o.OrderTypeNid == 0 ? "Not on file" : o.OrderTypeRecName;
                        string store = string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)) ? "Not on file" : pi.GetCusStoreNum(o.ToCusNid);

                        {
                            // Four columns per row: a left label, its value, a right-aligned
                            // label, and a left-aligned value starting just after it.
                            var s = report.AddSection("L1", "L12", "R57", "L58");
                            s.Add();

                            // When the first ship address line differs from the customer name, the
                            // name gets its own row above the address. When they match, only one
                            // line is printed, so the name never appears twice.
                            if (o.ShipAdr1 != o.ToCusRecName)
                            {
                                //name
                                s.Add(o.ToCusRecName, string.Empty, string.Empty);
                                //phone
                                s.Add(o.ShipAdr1, string.Empty, "Phone", custNum);
                            }
                            else
                            {
                                s.Add(o.ShipAdr1, string.Empty, "Phone", custNum);
                            }

                            //Line2 and Account
                            s.Add(o.ShipAdr2, string.Empty, "Account", o.ToCusRecKey);
                            //cty,st,zip and store
                            s.Add(whole, string.Empty, "Store", store);
                            s.Add(string.Empty, string.Empty, "Terms", terms);

                            // A blank row separates the address block from the order and license
                            // details.
                            s.Add();
                            s.Add("Sold by", soldBy,
                                    "Invoice", o.OrderNumber.ToString());
                            s.Add("Driver", o.DrvEmpRecName,
                                    "PO", o.PoNumber);

                            string first;
                            string second;
                            string third;

                            // The licensee name is split at width 18 into up to three parts. Only
                            // the first two are printed, and the second gets its own row only when
                            // it is non-empty.
                            Spooler.SplitRecName(lncTo, 18, out first, out second, out third);

                            s.Add("Truck", o.TrkRecName,
                                    "Lic'd To", first);

                            if (!string.IsNullOrEmpty(second))
                            {
                                s.Add(string.Empty,
                                        string.Empty,
                                    string.Empty,
                                    second);
                            }

                            // The delivered time uses the fallback computed above, so an
                            // undelivered order shows the print time.
                            s.Add("Delivered", deliveredWhen,
                                    "License", lncNum);

                            s.Add(string.Empty, string.Empty,
                                    "Expires", lncExp);

                            //show Order type where enabled
                            if (pi.IsAllied)
                            {
                                s.Add(string.Empty, string.Empty,
                                        "Order type", orderType);
                            }

                            #endregion

                            // Permit lines come from the shared helper, which gets the customer
                            // id, the report and this header section.
                            Spooler.PrintPermitsOnFile(pi, o.ToCusNid, report, s);
                        }
                    }
            }


            private void Body(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report, bool bShowBTLcolumn)
            {
                //split the lines into: 1) actual invoice lines, 2) del free lines, 3) returns
                List<int> actualInvoiceItems;
                List<int> delFreeItems;
                List<int> returnItems;
                // Splits the order into three id lists before either printer runs. The BTL choice
                // therefore changes only the layout, not which lines fall into invoice,
                // delivered-free or return groups.
                Spooler.SplitDelFreeReturns(pi, o, out actualInvoiceItems, out delFreeItems, out returnItems);

                // The flag comes from Generate, where it was read from the wine prices' HasPrices.
                if (bShowBTLcolumn)
                {
                    PrintBodySectionsWithBTL(pi, o, report, actualInvoiceItems, delFreeItems, returnItems);
                }
                else
                {
                    PrintBodySections(pi, o, report, actualInvoiceItems, delFreeItems, returnItems);
                }
            }
        }
    }
}
