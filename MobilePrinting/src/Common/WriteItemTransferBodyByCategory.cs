/*
 * Prints the body of an item transfer ticket onto a PrintReport, either as a flat list of transfer
 * lines or grouped under sorted category headings. For strip-truck operations, both paths split
 * items into three put-away groups (default, breakage and close-to-code), and each group sits
 * under a ruled header written by AddPutawayHeader; other operations print a single group. Each
 * group method writes one row per item with quantity, pack, key and name, then optional stock and
 * backstock location rows, and ends with a quantity total. Callers supply the report, the mobile
 * cache used for item and location lookups, the total label and whether zero-quantity lines are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using PricingLogic = sollevik.PricingLogic;

namespace MobilePrinting.Common
{
    // Using this class to moved code from WriteItemTransferBody(::, ::, PrintReport report, ::, ::, ::, ::) into this class
    // because printing by category requires a lot of code but I want WriteItemTransferBody to remain readable.
    internal sealed class WriteItemTransferBodyByCategory
    {
        /// <summary>
        /// Writes a three-row banner: a rule in the second column, the label alone in the first
        /// column, then a second rule, so each put-away group starts with a clearly separated
        /// title.
        /// </summary>
        private static void AddPutawayHeader(PrintReport report, string label)
        {
            var divider = report.AddSection(new[] { "L5", "C40" });
            divider.Add(new[] { string.Empty, "__________________________________________________________________" });
            divider.Add(new[] { label });
            divider.Add(new[] { string.Empty, "__________________________________________________________________" });
        }

        internal static void WriteFlat(MobileDatabase.MobileCache mobileCache, PrintInfo pi, PrintReport report, PricingLogic.ItemTransfer t, string totalLabel, MobileDatabase.eMobileInventoryOperation operation, bool stripZeroQtyLines)
        {
            // Need to split the printing in two: put away and not put away.
            // See WriteFlatPutawayGroup for implementation.

            List<PricingLogic.ItemTransferLine> putawayByDefaultLines = t.Lines.Where(x => x.AutoPutaway == eAutoPutaway.PutawayByDefaultSetting).ToList();
            // In strip mode only lines whose AutoPutaway is one of these three values are printed,
            // so a line with any other value appears in none of the groups.
            List<PricingLogic.ItemTransferLine> putawayToBreakageLines = t.Lines.Where(x => x.AutoPutaway == eAutoPutaway.PutawayToBreakage).ToList();
            List<PricingLogic.ItemTransferLine> putawayToCloseToCodeLines = t.Lines.Where(x => x.AutoPutaway == eAutoPutaway.PutawayToCloseToCode).ToList();

            if (operation == MobileDatabase.eMobileInventoryOperation.Strip)
            {
                AddPutawayHeader(report, "Put away to default");

                // Each group is printed even when its list is empty, which produces its header and
                // a total row of 0.
                WriteFlatPutawayGroup(mobileCache, report, putawayByDefaultLines, t.TransferTicketType, totalLabel, operation, stripZeroQtyLines, true);

                AddPutawayHeader(report, "Put away to breakage");

                WriteFlatPutawayGroup(mobileCache, report, putawayToBreakageLines, t.TransferTicketType, totalLabel, operation, stripZeroQtyLines, false);

                AddPutawayHeader(report, "Put away to close-to-code");

                WriteFlatPutawayGroup(mobileCache, report, putawayToCloseToCodeLines, t.TransferTicketType, totalLabel, operation, stripZeroQtyLines, false);
            }
            else
            {
                // Outside strip mode the AutoPutaway split is ignored, and every line goes into
                // one group with no put-away header.
                WriteFlatPutawayGroup(mobileCache, report, t.Lines.ToList(), t.TransferTicketType, totalLabel, operation, stripZeroQtyLines, true);
            }
        }

        private static void WriteFlatPutawayGroup(MobileDatabase.MobileCache mobileCache, PrintReport report, List<PricingLogic.ItemTransferLine> lines, PricingLogic.ItemTransfer.eTransferTicketType transferTicketType, string totalLabel, MobileDatabase.eMobileInventoryOperation operation, bool stripZeroQtyLines, bool showLocations)
        {
            var section = report.AddSection(new[] { "R5", "L9", "L15", "L23", "L30" });
            var qtyTotal = 0;
            int qty;
            foreach (var l in lines)
            {
                qty = 0;
                // The printed quantity depends on the ticket type: write-off tickets use
                // QtyWriteoff, strip-truck tickets use QtyRepacked, and all others use QtyShipped.
                switch (transferTicketType)
                {
                    case PricingLogic.ItemTransfer.eTransferTicketType.Writeoffs:
                        qty = l.QtyWriteoff;
                        break;
                    case PricingLogic.ItemTransfer.eTransferTicketType.StripTruck:
                        qty = l.QtyRepacked;
                        break;
                    default:
                        qty = l.QtyShipped;
                        break;
                }
                if (stripZeroQtyLines)
                {
                    // Only an exact zero is dropped; negative quantities still print and reduce
                    // the total.
                    if (qty == 0)
                    {
                        continue;
                    }
                }
                var rec = mobileCache.MobileDownload.ItemRecord(l.ItemNid);
                var location = mobileCache.GetItemStockLocation(l.ItemNid);
                var backLocation = mobileCache.GetItemBackStockLocation(l.ItemNid);

                // The row's cells are quantity, pack name, item key, an empty cell and item name,
                // matching the section's five column specs.
                section.Add(new[] { qty.ToString(), rec.PackName, rec.RecKey, string.Empty, rec.RecName });

                // Location rows need both a strip operation and the handheld's
                // PrintLocationOnStripTruck setting. Each row is added only when its location
                // string is non-empty, so an item gets zero, one or two extra rows.
                if (operation == MobileDatabase.eMobileInventoryOperation.Strip && mobileCache.MobileDownload.HandheldRecord.PrintLocationOnStripTruck)
                {
                    if (!string.IsNullOrEmpty(location))
                    {
                        section.Add(new[] { string.Empty, "LOCATION", string.Empty, location, string.Empty });
                    }
                    if (!string.IsNullOrEmpty(backLocation))
                    {
                        section.Add(new[] { string.Empty, "BACKSTOCK", string.Empty, backLocation, string.Empty });
                    }
                }

                // Only printed lines are summed. For example, quantities 3, 0 and 5 with
                // zero-stripping on give two rows and a total of 8; with it off they give three
                // rows and still 8.
                qtyTotal = qtyTotal + qty;
            }

            // The total row has four cells, which puts the label in the fourth column, under the
            // empty cell of the item rows.
            section.Add(new[] { qtyTotal.ToString(), string.Empty, string.Empty, totalLabel });
        }

        /// <summary>
        /// Categorized counterpart of WriteFlat, where the categorizer's ItemsByCategory maps each
        /// category name to its pick lines.
        /// </summary>
        internal static void WriteCategorized(MobileDatabase.MobileCache mobileCache, PrintInfo pi, PrintReport report, Spooler.ItemCategorizer byCat, string totalLabel, MobileDatabase.eMobileInventoryOperation operation, bool stripZeroQtyLines)
        {
            // Need to split the printing in two: put away and not put away.
            // See WriteCategorizedPutawayGroup for implementation.

            bool isStripTruck = operation == MobileDatabase.eMobileInventoryOperation.Strip;

            if (isStripTruck)
            {
                AddPutawayHeader(report, "Put away to default");
            }

            var cats = byCat.ItemsByCategory.Keys.Select(x => x).ToList();
            // Categories print in List<string>.Sort order, the default string comparison,
            // regardless of the dictionary's own key order.
            cats.Sort();

            List<Spooler.PickData> byCategoryList;

            foreach (string cat in cats)
            {
                // In strip mode each category shows only its default put-away items; breakage and
                // close-to-code items are printed afterwards, gathered across all categories.
                byCategoryList = isStripTruck ? (byCat.ItemsByCategory[cat].Where(x => x.AutoPutaway == eAutoPutaway.PutawayByDefaultSetting).ToList()) : byCat.ItemsByCategory[cat];

                if (stripZeroQtyLines)
                {
                    // A category is skipped when none of its lines has a positive quantity, while
                    // the group method drops only zeros. For example, quantities {0, -2} skip the
                    // whole category, and {0, 4} print it with a single row for 4.
                    if (!byCategoryList.Any(x => x.Qty > 0))
                    {
                        continue;
                    }
                }

                // The category banner is an empty row, a rule in the second column, then the
                // category name in the first.
                var clCat = report.AddSection(new[] { "L1", "C40" });
                clCat.Add(new string[0]);
                clCat.Add(new[] { string.Empty, "__________________________________________________________________" });
                clCat.Add(new[] { cat, string.Empty });

                WriteCategorizedPutawayGroup(mobileCache, report, cat, byCategoryList, totalLabel, operation, stripZeroQtyLines);
            }

            if (isStripTruck)
            {
                AddPutawayHeader(report, "Put away to breakage");

                byCategoryList = byCat.ItemsByCategory.SelectMany(x => x.Value).Where(z => z.AutoPutaway == eAutoPutaway.PutawayToBreakage).ToList();

                // Breakage lines from every category are printed as one list with no category
                // headings; the empty cat leaves the last cell of the total row blank.
                WriteCategorizedPutawayGroup(mobileCache, report, string.Empty, byCategoryList, totalLabel, operation, stripZeroQtyLines);

                AddPutawayHeader(report, "Put away to close-to-code");

                List<Spooler.PickData> ctc = byCat.ItemsByCategory.SelectMany(x => x.Value).Where(z => z.AutoPutaway == eAutoPutaway.PutawayToCloseToCode).ToList();

                // Close-to-code lines are gathered the same way, and the group prints with its
                // header and a zero total even when the list is empty.
                WriteCategorizedPutawayGroup(mobileCache, report, string.Empty, ctc, totalLabel, operation, stripZeroQtyLines);
            }
        }

        private static void WriteCategorizedPutawayGroup(MobileDatabase.MobileCache mobileCache, PrintReport report, string cat, List<Spooler.PickData> categorizedLines, string totalLabel, MobileDatabase.eMobileInventoryOperation operation, bool stripZeroQtyLines)
        {
            // Uses the same five-column layout as the flat group, so both paths line up
            // identically on paper.
            var section = report.AddSection(new[] { "R5", "L9", "L15", "L23", "L30" });

            var qtyTotal = 0;

            foreach (var l in categorizedLines)
            {
                if (stripZeroQtyLines)
                {
                    if (l.Qty == 0)
                    {
                        continue;
                    }
                }

                var rec = mobileCache.MobileDownload.ItemRecord(l.ItemNid);
                var location = mobileCache.GetItemStockLocation(l.ItemNid);
                var backLocation = mobileCache.GetItemBackStockLocation(l.ItemNid);

                // Unlike the flat path, the row's quantity, pack, key and name come from the
                // PickData itself rather than from the item record.
                section.Add(new[] { l.Qty.ToString(), l.PackName, l.RecKey, string.Empty, l.RecName });

                if (operation == MobileDatabase.eMobileInventoryOperation.Strip && mobileCache.MobileDownload.HandheldRecord.PrintLocationOnStripTruck)
                {
                    if (!string.IsNullOrEmpty(location))
                    {
                        section.Add(new[] { string.Empty, "LOCATION", string.Empty, location, string.Empty });
                    }
                    if (!string.IsNullOrEmpty(backLocation))
                    {
                        section.Add(new[] { string.Empty, "BACKSTOCK", string.Empty, backLocation, string.Empty });
                    }
                    // In strip-with-locations mode each item block ends with a dashed line, even
                    // when it had no location rows.
                    section.Add(new[] { "------------------------------------------------------------------" });
                }

                qtyTotal += l.Qty;
            }

            // The total row holds the quantity, the label, and then the category name in the last
            // column, which is empty for the breakage and close-to-code groups.
            section.Add(new[] { qtyTotal.ToString(), totalLabel, string.Empty, string.Empty, cat });
        }
    }
}
