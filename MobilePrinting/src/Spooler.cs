/*
 * Static helpers that turn order data into printable text and groupings for invoices.
 * SplitDelFreeReturns sorts the print sequence into delivered, free-good and pickup order line
 * indexes, and CollectDeliveryAndReturnDiscrepencies sums quantities per item to find lines where
 * the shipped count differs from the ordered count. SplitRecName and GetSplitLines wrap long text
 * to fixed column widths, and PrintLine uses SplitRecName to lay out one record as four-column
 * rows in a report body. GetPackGroupings groups item lines by package name and pulls each line's
 * trailing note lines (ItemNid 0) into the same group through GetNoteLineIndexesForLine. No state
 * is shared between calls; every method works only from its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using sollevik.PricingLogic;
using sollevik.VendLib;

using MobileDatabase;
using MobileDatabase.Download;

using CommonTypes;

namespace MobilePrinting
{
    /// <summary>
    /// Manages printing on PC
    /// </summary>
    public static partial class Spooler
    {
        /// <summary>
        /// This number must EXACTLY equal the number of '-' chars between quotes.
        /// </summary>
        public const string EightyDashes = "--------------------------------------------------------------------------------";

        /// <summary>
        /// This number must EXACTLY equal the number of '_' chars between quotes.
        /// </summary>
        public const string EightyUnders = "________________________________________________________________________________";


        /// <summary>
        /// This number must EXACTLY equal the number of '_' chars between quotes.
        /// </summary>
        public const string EightyProportionalUnders = "__________________________________________________________________";


        /// <summary>
        /// This number must EXACTLY equal the number of '-' chars between quotes.
        /// </summary>
        public const string EightyProportionalDashes = "------------------------------------------------------------------";


        /// <summary>
        /// This number must EXACTLY equal the number of '-' chars between quotes.
        /// </summary>
        public const string FortyDashes = "----------------------------------------";


        /// <summary>
        /// This number must EXACTLY equal the number of '_' chars between quotes.
        /// </summary>
        public const string FortyProportionalUnders = "__________________________";


        /// <summary>
        /// This number must EXACTLY equal the number of '_' chars between quotes.
        /// </summary>
        public const string FortyFiveProportionalUnders = "_______________________________";


        /// <summary>
        /// Gives format specifier to string.Format() that aligns THE '.'.
        /// </summary>
        public const string Prc9Format = "{0,9:#####0.00}";


        /// <summary>
        /// Gives format specifier to string.Format() that aligns THE '.'.
        /// </summary>
        public const string Prc11Format = "{0,11:#####0.0000}";


        private const int TotalNumberOfColumns = 80;

        // ================================================================== PrintLine

        private static void PrintLine(
                  PrintReport.SectionLines body,
                  int qty,
                  string itemName,
                  string itemKey,
                  string cusName,
                  string salespersonName,
                  string itemWriteoffName)
        {
            // The item name wraps at 30 characters, while the customer and salesperson names below
            // wrap at 20, so each fits its own column.
            string name1, name2, name3;
            SplitRecName(itemName, 30, out name1, out name2, out name3);

            string cusName1, cusName2, cusName3;
            SplitRecName(cusName, 20, out cusName1, out cusName2, out cusName3);

            string salesperson1, salesperson2, salesperson3;
            SplitRecName(salespersonName, 20, out salesperson1, out salesperson2, out salesperson3);

            // The first row carries the quantity, the first part of the item name, the item key
            // and the first part of the customer name in that column order.
            body.Add(
                qty.ToString(),
                name1,
                itemKey,
                cusName1);

            // A continuation row is added when either the item name or the customer name still has
            // text, so the two columns wrap side by side; empty cells are passed as "".
            if (!(string.IsNullOrEmpty(name2) && string.IsNullOrEmpty(cusName2)))
            {
                body.Add(
                    "",
                    name2,
                    "",
                    cusName2);
            }

            if (!(string.IsNullOrEmpty(name3) && string.IsNullOrEmpty(cusName3)))
            {
                body.Add(
                    "",
                    name3,
                    "",
                    cusName3);
            }

            // The reason row puts the salesperson in the customer column, so that column lists the
            // customer's lines and then the salesperson's lines.
            body.Add(
                "Reason: " + itemWriteoffName,
                "",
                "",
                salesperson1);

            if (!string.IsNullOrEmpty(salesperson2))
            {
                body.Add(
                "",
                "",
                "",
                salesperson2);
            }

            if (!string.IsNullOrEmpty(salesperson3))
            {
                body.Add(
                "",
                "",
                "",
                salesperson3);
            }

            // The call with no column values closes the record after its salesperson rows.
            body.Add();            
        }



        /// <summary>
        /// Splits the print sequence into delivered, free-good and picked-up
        /// order line indexes, and totals the gallons delivered.
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="o"></param>
        /// <param name="DeliveredIndexes"></param>
        /// <param name="FreeIndexes"></param>
        /// <param name="ReturnedIndexes"></param>
        /// <param name="GallonsDelivered"></param>
        public static void SplitDelFreeReturns(
            PrintInfo pi, 
            Order o, 
            out List<int> DeliveredIndexes,
            out List<int> FreeIndexes,
            out List<int> ReturnedIndexes,
            out decimal GallonsDelivered)
        {
            // The index lists come from the overload below; this overload only adds the gallons
            // total.
            SplitDelFreeReturns(pi, o, out DeliveredIndexes, out FreeIndexes, out ReturnedIndexes);

            var delm = from orderlineIndex in DeliveredIndexes
                        select o.OrderLines[orderlineIndex];

            // Lines with ItemNid 0 are left out of the sum. For example, 10 cases shipped of an
            // item with 2.5 gallons per case add 25 to GallonsDelivered.
            GallonsDelivered =
                (from x in delm
                where x.ItemNid != 0
                select x).Sum(y => (decimal)y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
        }



        /// <summary>
        /// Splits the print sequence into delivered, free-good and picked-up
        /// order line indexes, each ordered by print sequence.
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="o"></param>
        /// <param name="DeliveredIndexes"></param>
        /// <param name="FreeIndexes"></param>
        /// <param name="ReturnedIndexes"></param>
        public static void SplitDelFreeReturns(
            PrintInfo pi, 
            Order o, 
            out List<int> DeliveredIndexes,
            out List<int> FreeIndexes,
            out List<int> ReturnedIndexes)
        {
            // Each of the three queries keeps only one disposition and orders by PrintSequence, so
            // each list holds OrderLines indexes in printed order. An entry whose disposition is
            // none of the three appears in no list.
            DeliveredIndexes = (from n in pi.OrderLinePrintSequence
                                where n.Disposition == OrderLinePrintInfo.Affinity.Delivery
                                orderby n.PrintSequence
                                select n.OrderLineIndex).ToList();
                         
            FreeIndexes = (from n in pi.OrderLinePrintSequence
                                where n.Disposition == OrderLinePrintInfo.Affinity.FreeGood
                                orderby n.PrintSequence
                                select n.OrderLineIndex).ToList();

            ReturnedIndexes = (from n in pi.OrderLinePrintSequence
                                where n.Disposition == OrderLinePrintInfo.Affinity.Pickup
                                orderby n.PrintSequence
                                select n.OrderLineIndex).ToList();
        }



        /// <summary>
        /// Compute "# delivered" - data required to print the interleaved 
        /// Discrepant lines next to each delivered line, and the "special-ordered"
        /// columns next to/under the QtyOrdered,QtyBackedOrdered columns.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="RealDeliveryDiscrepencies"></param>
        /// <param name="RealReturnDiscrepencies"></param>
        public static void CollectDeliveryAndReturnDiscrepencies(
            Order o,
            out List<Discrepency> RealDeliveryDiscrepencies,
            out List<Discrepency> RealReturnDiscrepencies)
        {
            // Quantities are summed per ItemNid, with delivery and return lines kept in separate
            // maps, so one item spread over several lines is compared only as a whole.
            var discrepenciesD = new Dictionary<int, Discrepency>();
            var discrepenciesR = new Dictionary<int, Discrepency>();

            RealDeliveryDiscrepencies = new List<Discrepency>();
            RealReturnDiscrepencies = new List<Discrepency>();

            foreach (var line in o.OrderLines)
            {
                // Note lines (ItemNid 0), discount-only lines and lines used on a service ticket
                // take no part in the comparison.
                if (line.ItemNid != 0 &&
                    !line.IsDiscountOnlyLine && 
                    !line.IsUsedOnServiceTicket)
                {
                    // A line counts as a delivery when it has a positive ordered quantity, or when
                    // nothing was ordered but something was shipped. Everything else, such as a
                    // negative ordered quantity or zero ordered with zero or negative shipped,
                    // falls through to the return map.
                    if (line.QtyOrdered == 0 && line.QtyShipped > 0 ||
                        line.QtyOrdered > 0)
                    {
                        // A repeated item adds to the existing entry. For example, lines ordered 3
                        // shipped 2 and ordered 1 shipped 1 for the same item give ordered 4,
                        // delivered 3.
                        if (discrepenciesD.ContainsKey(line.ItemNid))
                        {
                            discrepenciesD[line.ItemNid].QtyOrdered += line.QtyOrdered;
                            discrepenciesD[line.ItemNid].QtyDelivered += line.QtyShipped;
                            discrepenciesD[line.ItemNid].QtyBackordered += line.QtyBackordered;
                            continue;
                        }

                        discrepenciesD[line.ItemNid] = new Discrepency
                            {
                                ItemNid = line.ItemNid,
                                QtyOrdered = line.QtyOrdered,
                                QtyDelivered = line.QtyShipped,
                                QtyBackordered = line.QtyBackordered
                            };
                        continue;
                    }
                    
                    // Return entries track only ordered and shipped quantities; backorders are not
                    // recorded for them.
                    if (discrepenciesR.ContainsKey(line.ItemNid))
                    {
                        discrepenciesR[line.ItemNid].QtyOrdered += line.QtyOrdered;
                        discrepenciesR[line.ItemNid].QtyDelivered += line.QtyShipped;
                        continue;
                    }
                    
                    discrepenciesR[line.ItemNid] = new Discrepency
                    {
                        ItemNid = line.ItemNid,
                        QtyOrdered = line.QtyOrdered,
                        QtyDelivered = line.QtyShipped
                    };
                }
            }

            // Only items whose summed ordered and delivered quantities differ are reported. In the
            // example above, 4 against 3 is reported, while 4 against 4 is not. The backordered
            // quantity plays no part in this test.
            foreach (var d in discrepenciesD)
            {
                if (d.Value.QtyOrdered != d.Value.QtyDelivered)
                {
                    RealDeliveryDiscrepencies.Add(d.Value);
                }
            }




            foreach (var d in discrepenciesR)
            {
                if (d.Value.QtyOrdered != d.Value.QtyDelivered)
                {
                   RealReturnDiscrepencies.Add(d.Value);
                }
            }
        }




        /// <summary>
        /// Does any of the 'Advertisement' lines 1 to 10 hold text?
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        private static bool HasAdvertisements(PrintInfo pi)
        {
            // Advertisement lines are numbered from 1 to 10 inclusive. The loop stops at the first
            // one that is not null or empty.
            for (var n = 1; n <= 10; ++n)
            {
                var adLine = pi.GetAdvertisementLine(n);
                if (!string.IsNullOrEmpty(adLine))
                {
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Splits up an item name that has been truncated so that it can be
        /// printed on more than 1 column width line in the printed invoice.
        /// </summary>
        /// <param name="recName"></param>
        /// <param name="lineLength"></param>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <param name="line3"></param>
        public static void SplitRecName(string recName, int lineLength, out string line1, out string line2, out string line3)
        {
            line1 = "";
            line2 = "";
            line3 = "";

            // recName must not be null, because its Length is read here. A name within lineLength
            // is returned whole in line1, with line2 and line3 left empty.
            if (recName.Length > lineLength)
            {
                // Splitting on single spaces gives empty strings wherever spaces repeat. These are
                // dropped so that runs of spaces collapse.
                var words = recName.Split(' ');

                var wList = new List<string>();
                foreach (var w in words)
                {
                    if (!string.IsNullOrEmpty(w))
                    {
                        wList.Add(w);
                    }
                }

                // index2 and index3 hold the word index at which line2 and line3 start. They stay
                // -1 when all words fit on the line before, and then the later loops are skipped.
                var index2 = -1;
                var index3 = -1;

                int j;

                for (var i = 0; i < wList.Count; i++)
                {

                    // A word longer than the line is replaced in place by two pieces: the part
                    // that fits in what remains of line1, then the rest. After RemoveAt, position
                    // i holds the first piece, which the checks below then place.
                    if (wList[i].Length > lineLength)
                    {
                        var wi = wList[i];
                        var first = wi.Substring(0, lineLength - line1.Length);
                        var second = wi.Substring(lineLength - line1.Length);
                        wList.Insert(i + 1, first);
                        wList.Insert(i + 2, second);
                        wList.RemoveAt(i);
                    }

                    // Words fill the line greedily, each followed by a space. For example, "ABC
                    // DEF GHI" at width 8 gives "ABC " and then "ABC DEF ". Adding GHI would reach
                    // 11 characters, so index2 becomes 2 and line2 becomes "GHI ".
                    if ((line1 + wList[i]).Length < lineLength)
                    {
                        line1 = line1 + wList[i] + " ";
                    } 
                    else if ((line1 + wList[i]).Length == lineLength)
                    {
                        line1 = line1 + wList[i];
                        index2 = i + 1;
                        break;
                    }
                    else
                    {
                        index2 = i;
                        break;
                    }
                }
                
                // The second and third passes repeat the first pass's rules on line2 and line3.
                // Any words left after line3 is full are not placed in any line.
                if (index2 != -1)
                {
                    for (j = index2; j < wList.Count; j++)
                    {
                        if (wList[j].Length > lineLength)
                        {
                            var wj = wList[j];
                            var first = wj.Substring(0, lineLength - line2.Length);
                            var second = wj.Substring(lineLength - line2.Length);
                            wList.Insert(j + 1, first);
                            wList.Insert(j + 2, second);
                            wList.RemoveAt(j);
                        }

                        if ((line2 + wList[j]).Length < lineLength)
                        {
                            line2 = line2 + wList[j] + " ";
                        }
                        else if ((line2 + wList[j]).Length == lineLength)
                        {
                            line2 = line2 + wList[j];
                            index3 = j + 1;
                            break;
                        }
                        else
                        {
                            index3 = j;
                            break;
                        }
                    }
                }

                if (index3 != -1)
                {
                    for (j = index3; j < wList.Count; j++)
                    {
                        if (wList[j].Length > lineLength)
                        {
                            var wj = wList[j];
                            var first = wj.Substring(0, lineLength - line3.Length);
                            var second = wj.Substring(lineLength - line3.Length);
                            wList.Insert(j + 1, first);
                            wList.Insert(j + 2, second);
                            wList.RemoveAt(j);
                        }

                        if ((line3 + wList[j]).Length < lineLength)
                        {
                            line3 = line3 + wList[j] + " ";
                        }
                        else if ((line3 + wList[j]).Length == lineLength)
                        {
                            line3 = line3 + wList[j];
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                line1 = recName;
            }
        }




        /// <summary>
        /// Separates a string into hard newlines so marquee width invariants are honored.
        /// </summary>
        /// <param name="maxChars"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static List<string> GetSplitLines(int maxChars, string msg)
        {
            var written = new List<string>();

            // A message that already fits is returned as a single entry unchanged, even if it
            // contains CR, LF or tab characters.
            if (msg.Length <= maxChars)
            {
                written.Add(msg);
                return written;
            }

            var hardNewlines = new[] { '\r', '\n', '\t' };

            // CR, LF and tab all act as line breaks. A CR LF pair therefore yields an empty piece
            // between them, which is added as an empty line further down.
            var hardLines = msg.Split(hardNewlines);

            foreach (var hardLine in hardLines)
            {
                if (hardLine.Length > maxChars)
                {
                    var scratch = new List<string>();

                    // A piece wider than maxChars is split at spaces. Words that are still too
                    // wide are cut into chunks of maxChars. For example, with maxChars 5,
                    // "abcdefghijk" becomes "abcde", "fghij" and "k".
                    var splitByWords = hardLine.Split(' ');
                    foreach (var wordLine in splitByWords)
                    {
                        if (wordLine.Length > maxChars)
                        {
                            var line = wordLine;

                            while (line.Length > maxChars)
                            {
                                var strSegment = line.Substring(0, maxChars);                                    
                                scratch.Add(strSegment);
                                var rem = line.Substring(maxChars);
                                line = rem;
                            }

                            if (line.Length >= 0)
                            {
                                scratch.Add(line);
                            }

                            continue;
                        }

                        scratch.Add(wordLine);
                    }

                    // Words are packed greedily with one space between them. Because accum starts
                    // empty, each candidate has a leading space, which Trim removes when the line
                    // is written out.
                    var accum = "";
                    foreach (var wordLine in scratch)
                    {
                        var checkLength = accum + " " + wordLine;
                        // When the next word would push the line past maxChars, the current line
                        // is written and the word starts a new one.
                        if (checkLength.Length > maxChars)
                        {
                            written.Add(accum.Trim());
                            accum = wordLine;
                        }
                        else
                        {
                            accum = accum + " " + wordLine;
                        }
                    }

                    if (accum.Trim() != "")
                    {
                        written.Add(accum.Trim());
                    }
                    
                    continue;
                }

                // A hard line that already fits is trimmed of surrounding spaces and kept as its
                // own output line.
                written.Add(hardLine.Trim());
            }

            return written;
        }




        /// <summary>
        /// Is 'discount' to be printed on the invoice, or not?
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static string GetDiscountOnlyString(OrderLine line)
        {
            // Text is produced only for a line with no positive unit price and a positive unit
            // discount; all other lines get "".
            if (line.UnitPrice <= 0 && line.UnitDisc > 0)
            {
                // The absolute value is shown, so a negative shipped quantity such as -3 prints as
                // 3.
                var qty = System.Math.Abs(line.QtyShipped).ToString();

                // The discount uses the c2 or c4 currency format, matching the two- or
                // four-decimal money setting, under the current culture.
                return "=> " + qty + " discounted @ " +
                        (line.UnitDisc.ToString((sollevik.MoneyX.Decimals == sollevik.MoneyX.eDecimals.two) ? "c2" : "c4")) +
                        " off";
            }

            return "";
        }




        /// <summary>
        /// Get the note line indexes after index - the index is normally
        /// the index of the item line to which these notes refer.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="orderLineIndex"></param>
        /// <returns></returns>
        private static IEnumerable<int> GetNoteLineIndexesForLine(
            Order o, int orderLineIndex)
        {
            // Yields the indexes that follow orderLineIndex while ItemNid is 0, stopping at the
            // next item line or at the end of OrderLines. It yields nothing when the next line is
            // an item line. Nothing is yielded until the result is enumerated.
            int index = orderLineIndex + 1;
            while(index < o.OrderLines.Count &&  o.OrderLines[index].ItemNid == 0)
            {
                yield return index++;
            }
        }
        // ===========================================================================





        /// <summary>
        /// For the list of indexes passed in, group them by 'pack'.
        /// The resulting map has 'Pack' as EntryKey, and a list of
        /// Order/OrderLine indexes as Entry 'Value'
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="indexes"></param>
        /// <param name="o"></param>
        /// <returns></returns>
        private static Dictionary<string, List<int>> GetPackGroupings(
                PrintInfo pi, 
                IEnumerable<int> indexes,
                Order o)
        {
            var packGrouping = new Dictionary<string, List<int>>();

            // Note line indexes already pulled into a group are remembered here, so that if the
            // caller's indexes also include them they are not grouped again as items.
            var encounteredIndexes = new sollevik.HashSet<int>();
            foreach (var index in indexes)
            {
                if (!encounteredIndexes.Contains(index))
                {
                    // ToArray enumerates the notes once, because the same set is used both for the
                    // group and for the encountered set.
                    var noteIndexes = GetNoteLineIndexesForLine(o, index).ToArray();

                    // The key is the package name returned for the line's ItemNid. Lines whose
                    // items share a package name land in the same list.
                    var aItemPackageName = pi.GetItemPackageName(o.OrderLines[index].ItemNid);

                    if (packGrouping.Keys.Contains(aItemPackageName))
                    {
                        packGrouping[aItemPackageName].Add(index);
                    }
                    else
                    {
                        packGrouping.Add(
                            aItemPackageName, new List<int> {index});
                    }

                    // Each line's notes are appended right after it, so a group reads item, its
                    // notes, next item, its notes.
                    packGrouping[aItemPackageName].AddRange(
                        noteIndexes);

                    foreach (var ni in noteIndexes)
                    {
                        encounteredIndexes.Add(ni);
                    }
                }
            }

            return packGrouping;
        }
        // ==========================================================================
    }
}
