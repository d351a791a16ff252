/*
 * Lays out one copy of a thermal pallet tag: the item name, a sell-by or produced date, the
 * quantity, the pack name, a Code128 barcode of the tag string, the pallet id with a copy counter,
 * and a printed-at timestamp. Runs of empty big-text rows space these fields down the label, so
 * adding or removing blank rows moves everything below them. The copy numbers come from the caller
 * and are only printed.
 */
using System;
using System.Drawing.Printing;

using sollevik;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        class ThermalPalletTag
        {
            internal ThermalPalletTag() { }
            
            public PrintRequest Generate(
                PrintInfo pi, MobileDatabase.PalletTag palletTag, int numberOfCopies, int currentCopy)
            {
                var report = new PrintReport(PrintReportType.PalletTag);

                var section = report.AddSection(
                   new[] { "L1", "L13", "L20", "C35" }); // Widths
                {
                    var itemName = palletTag.ItemName;

                    // Names longer than 30 characters are cut to their first 30, so a 42-character
                    // name loses its last 12.
                    if (palletTag.ItemName.Length > 30)
                    {
                        itemName = palletTag.ItemName.Substring(0, 30);
                    }

                    section.AddBigText(1, itemName);
                    section.AddBigText(1);

                    section.AddBigText(1, EightyProportionalUnders);

                    section.AddBigText(1);

                    section.AddBigText(1);
                    section.AddBigText(1);

                    // IsSellByDate picks the caption, so the same DateCode prints under either
                    // "Sell By" or "Produced" in MM/dd/yyyy form.
                    section.AddBigText(
                        1, string.Empty, (palletTag.IsSellByDate ? "Sell By " : "Produced ") + palletTag.DateCode.ToString("MM/dd/yyyy"));

                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(8, string.Empty, string.Empty, palletTag.Qty.ToString());

                    // Blank rows here only space the quantity away from the pack name below.
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);

                    section.AddBigText(1, string.Empty, string.Empty, string.Empty, palletTag.PackName);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);

                    section.AddBarcode(700, 1, 5, 75,
                        PrintReport.PrintBarcode.CodeType.Code128, palletTag.TagString(), "",
                        PrintReport.PrintBarcode.PhatTextSide.LeftOfBarcode);

                    // With numberOfCopies 3 and currentCopy 2 this reads "PID <id>      Copy 2 of
                    // 3"; the numbers are printed as given and not checked.
                    section.AddBigText(1, string.Empty, "PID " + palletTag.PID + "      Copy " + currentCopy + " of " + numberOfCopies);
                    section.AddBigText(1);

                    section.AddBigText(1, EightyProportionalUnders);
                    section.AddBigText(1);
                    section.AddBigText(1);
                    section.AddBigText(1);

                    // DateTime.Now is read separately for the date and for the time.
                    section.AddBigText(1,
                        string.Empty,
                        "Printed " + System.DateTime.Now.ToString("M/d/yy") + " at " + System.DateTime.Now.ToString("h:mm tt"));
                }
                
                // Unlike the other reports here, no report name is passed to the PrintRequest.
                return new PrintRequest(pi, report);
            }
        }
    }
}
