/*
 * Builds the printable item-transfer ticket for a move between a truck, warehouse or drop point.
 * Generate first resolves the source and destination records from the cached download. It then
 * fills a header section with driver, date and ticket number, and a subhead that phrases the move
 * according to the inventory operation. The body comes from the shared item-transfer writer,
 * grouped by category or flat, followed by a footer of rules. The finished PrintReport is wrapped
 * in a PrintRequest named after the report.
 */
using System.Drawing;
using System.Drawing.Printing;
using System;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        class ThermalItemTransfer
        {
            const string ReportName = "Item transfers";

            internal ThermalItemTransfer() { }

            public PrintRequest Generate(
                MobileDatabase.MobileCache mobileCache, PrintInfo pi, sollevik.PricingLogic.ItemTransfer t,
                MobileDatabase.eMobileInventoryOperation operation, DateTime dateToReport, MobilePrinting.Common.TruckPreorderPrintPreference PrintPreference)
            {
                var report = new PrintReport(PrintReportType.Transfer);

                MobileDatabase.PlusOptionRecord fromRecord = null;
                MobileDatabase.PlusOptionRecord toRecord = null;

                string fromString = null;
                string toString = null;

                // Each end is resolved by precedence: a nonzero truck id wins over warehouse,
                // which wins over drop point; if all three ids are zero the record and its label
                // both stay null.
                if (t.FromTrkNid != 0)
                {
                    fromRecord = mobileCache.MobileDownload.Truck(t.FromTrkNid);
                    fromString = "Truck";
                }
                else if (t.FromWhseNid != 0)
                {
                    fromRecord = mobileCache.MobileDownload.Warehouse(t.FromWhseNid);
                    fromString = "Warehouse";
                }
                else if (t.FromDropPointNid != 0)
                {
                    fromRecord = mobileCache.MobileDownload.DropPoint(t.FromDropPointNid);
                    fromString = "Drop Point";
                }

                if (t.ToTrkNid != 0)
                {
                    toRecord = mobileCache.MobileDownload.Truck(t.ToTrkNid);
                    toString = "Truck";
                }
                else if (t.ToWhseNid != 0)
                {
                    toRecord = mobileCache.MobileDownload.Warehouse(t.ToWhseNid);
                    toString = "Warehouse";
                }
                else if (t.ToDropPointNid != 0)
                {
                    toRecord = mobileCache.MobileDownload.DropPoint(t.ToDropPointNid);
                    toString = "Drop Point";
                }

                var head = report.AddSection(
                    new[] { "L1", "R80" }); // Widths

                // The "t" specifier prints only the first letter of the AM/PM designator, so a
                // time of 14:05 prints as 02:05P.
                head.Add(
                    string.Format("DRIVER: {0}", pi.CurrentEmployeeRecName),
                    string.Format("{0:MM/dd/yy hh:mmt}", dateToReport));
                head.Add(
                    string.Format("Transfer number {0}", t.TicketNumber),
                    string.Empty);
                head.Add();

                var subhead = report.AddSection(
                    new[] { "C40" }); // Widths

                subhead.Add(EightyProportionalUnders);
                subhead.Add();

                // The move description is skipped only when neither end resolved; with one end
                // missing, its key and name are passed as null, which string.Format renders as
                // empty text.
                if (null != fromRecord || null != toRecord)
                {
                    switch (operation)
                    {
                        case MobileDatabase.eMobileInventoryOperation.Cut:
                            subhead.Add(string.Format("Cut From {0} {1} ({2}) To {3} {4} ({5})", fromString, null != fromRecord ? fromRecord.RecKey : null, null != fromRecord ? fromRecord.RecName : null, toString, null != toRecord ? toRecord.RecKey : null, null != toRecord ? toRecord.RecName : null));
                            break;

                        case MobileDatabase.eMobileInventoryOperation.Reload:
                            // Reload phrases the move from the destination's side, so the to-end
                            // appears before the from-end.
                            subhead.Add(string.Format("Add To {0} {1} ({2}) From {3} {4} ({5})", toString, null != toRecord ? toRecord.RecKey : null, null != toRecord ? toRecord.RecName : null, fromString, null != fromRecord ? fromRecord.RecKey : null, null != fromRecord ? fromRecord.RecName : null));
                            break;

                        case MobileDatabase.eMobileInventoryOperation.Strip:
                            subhead.Add(string.Format("Strip From {0} {1} ({2}) To {3} {4} ({5})", fromString, null != fromRecord ? fromRecord.RecKey : null, null != fromRecord ? fromRecord.RecName : null, toString, null != toRecord ? toRecord.RecKey : null, null != toRecord ? toRecord.RecName : null));
                            
                            // A handheld-level flag adds a dashed rule after the strip line; the
                            // other operations never print it.
                            if (mobileCache.MobileDownload.HandheldRecord.PrintLocationOnStripTruck)
                            {
                                subhead.Add(EightyProportionalDashes);
                            }

                            break;

                        case MobileDatabase.eMobileInventoryOperation.WriteOff:
                            // Write-off names only the source and reads fromRecord without a null
                            // check, so it relies on the source end having resolved.
                            subhead.Add(string.Format("Write-Off From {0} ({1})", fromRecord.RecKey, fromRecord.RecName));
                            // The reason text comes from the write-off reason record looked up by
                            // the transfer's ItemWriteoffNid.
                            subhead.Add(string.Format("Because: {0}", ((MobileDatabase.PlusOptionRecord)mobileCache.MobileDownload.ItemWriteoffReason(t.ItemWriteoffNid)).RecName));
                            break;
                    }
                }

                subhead.Add(EightyProportionalUnders);
                subhead.Add();

                // Any preference other than PrintSortedByCategory falls through to the flat
                // listing.
                if (PrintPreference == MobilePrinting.Common.TruckPreorderPrintPreference.PrintSortedByCategory)
                {
                    var itemCat = new ItemCategorizer();

                    // Categories must be accumulated from the transfer before WriteCategorized
                    // runs, because the categorized writer receives the categorizer rather than
                    // the transfer itself.
                    itemCat.AccumulateCategories(pi, t);
                    MobilePrinting.Common.WriteItemTransferBodyByCategory.WriteCategorized(mobileCache, pi, report, itemCat, "TOTAL", operation, false);
                }
                else
                {
                    MobilePrinting.Common.WriteItemTransferBodyByCategory.WriteFlat(mobileCache, pi, report, t, "TOTAL", operation, false);
                }

               
                var foot = report.AddSection(
                    new[] { "C40" }); // Widths

                foot.Add(EightyProportionalUnders);
                foot.Add();
                foot.Add();

                return new PrintRequest(pi, report, ReportName);
            }
        }
    }
}
