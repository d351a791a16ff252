/*
 * Serializes a Walkaround's counts and restocks to text and rebuilds them from it, in two formats.
 * GetBlob and FromBlob use TokenBlob fields lettered by eToken. Header fields come first, then
 * each entry's time delta, list numbers and quantities, each closed by its item number. Times are
 * deltas from FromTime, so Cleanup, or another way of setting FromTime and ThruTime, must run
 * before GetBlob. GetCountHistoryBlob writes a denser counts-only string of numbers, each followed
 * by an eHistoryToken letter, and GetCountHistory parses it lazily.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using sollevik;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    public static class WalkaroundBlob
    {
        /// <summary>
        /// Sets FromTime to the earliest and ThruTime to the latest EntryTime across all counts and
        /// restocks. Example: counts at 9:05 and 9:40 and a restock at 9:20 give 9:05 and 9:40.
        /// With no entries at all, both become the current time.
        /// </summary>
        public static void Cleanup(Walkaround Walkaround)
        {
            // Ensure Walkaround has FromTime and ThruTime.
            //
            // No particular care is needed about preventing long runs of counts without
            // restocks, restocks without counts.  It's not about preventing abuse, it's
            // just about making reasonably compact datastructures.
            DateTime cachedMinTime = DateTime.MaxValue;
            // Starting the minimum at MaxValue and the maximum at MinValue lets the first real
            // entry replace both. With no entries the minimum stays above the maximum, which the
            // check below detects.
            DateTime cachedMaxTime = DateTime.MinValue;

            // FromTime.
            if (Walkaround.Counts.Any())
            {
                foreach (RetailerCount count in Walkaround.Counts.OrderBy(x => x.EntryTime).ThenBy(x => x.ItemNid))
                {
                    if (count.EntryTime < cachedMinTime)
                        cachedMinTime = count.EntryTime;
                    if (count.EntryTime > cachedMaxTime)
                        cachedMaxTime = count.EntryTime;
                }
            }
            if (Walkaround.Restocks.Any())
            {
                foreach (RetailerRestock restock in Walkaround.Restocks.OrderBy(x => x.EntryTime).ThenBy(x => x.ItemNid))
                {
                    if (restock.EntryTime < cachedMinTime)
                        cachedMinTime = restock.EntryTime;
                    if (restock.EntryTime > cachedMaxTime)
                        cachedMaxTime = restock.EntryTime;
                }
            }

            if (cachedMinTime <= cachedMaxTime)
            {
                Walkaround.FromTime = cachedMinTime;
                Walkaround.ThruTime = cachedMaxTime;
            }
            else
            {
                Walkaround.FromTime = DateTime.Now; 
                Walkaround.ThruTime = Walkaround.FromTime;  
            }
        }


        /// <summary>
        /// Letters that close each value in the count history string; the digits just before a
        /// letter are that letter's value.
        /// </summary>
        enum eHistoryToken
        {
            None,
            // Date.
            EntryDate = 'd',
            EntryMinutesDelta = 'm',
            CountRetailerListTypeNid = 'L',
            CountItemNid = 'I',
            QtyCounted = 'C',
            QtyNeeded = 'N',
        }


        /// <summary>
        /// Enumerate count entries in the blob.
        /// </summary>
        public static IEnumerable<RetailerCount> GetCountHistory(string blob)
        {
            // The key is kept across counts, so a list type set by one 'L' applies to every later
            // count until the next 'L'.
            RetailerCount.Key key = new RetailerCount.Key();
            //
            // Current count timestamp.
            //
            DateTime time = DateTime.MinValue;

            // Stays null, meaning not counted, unless a 'C' value comes before the entry's 'I'.
            Decimal2? qtyCounted = null;
            Decimal2 qtyNeeded = Decimal2.Zero;

            // Parsing state.
            int number = 0;
            // Digits build an integer, and '-' marks it negative. Digits after '.' are counted in
            // scaleFactor, so "12.5" leaves number 125 with scaleFactor 1.
            bool negative = false;
            bool haveDecimal = false;
            int scaleFactor = 0;

            foreach (char c in blob)
            {
                if (Char.IsDigit(c))
                {
                    if (haveDecimal)
                        scaleFactor++;
                    number = number * 10 + (c - '0');
                    continue;
                }
                else if (c == '-')
                {
                    negative = true;
                    continue;
                }
                else if (c == '.')
                {
                    haveDecimal = true;
                    continue;
                }

                // New token.  Apply the data saved.
                int scaledInteger = negative
                                  ? -number
                                  : number;
                // Any character that matches no case still ends the value, so its digits are
                // dropped along with the reset below.
                eHistoryToken token = (eHistoryToken)c;
                switch (token)
                {
                    case eHistoryToken.EntryDate:
                        // The value is the date in yyyyMMdd digits. The encoder resets its minute
                        // base on each new date, so the first delta after a date counts from the
                        // start of that day.
                        time = new ShortDate(scaledInteger);
                        break;
                    case eHistoryToken.EntryMinutesDelta:
                        // Deltas add up within a day: "540m" then "15m" give 9:00 and then 9:15,
                        // and a negative delta such as "-5m" steps back.
                        time = time.AddMinutes(scaledInteger);
                        break;

                    case eHistoryToken.CountRetailerListTypeNid:
                        key.RetailerListTypeNid = scaledInteger;
                        break;

                    case eHistoryToken.QtyCounted:
                        // Passes the digits without the point together with the count of decimal
                        // digits, such as 125 with 1 for "12.5".
                        qtyCounted = Decimal2.FromScaledInteger(scaledInteger, scaleFactor);
                        break;

                    // 'I' completes an entry. The count is emitted with the current time and list
                    // type, then both quantities are cleared while the time and list type carry
                    // over.
                    case eHistoryToken.CountItemNid:

                        key.ItemNid = scaledInteger;
                        RetailerCount retailerCount = new RetailerCount(key);
                        retailerCount.EntryTime = time;
                        retailerCount.QtyCounted = qtyCounted;
                        retailerCount.QtyNeeded = qtyNeeded;

                        // Results are produced lazily, so the string is parsed only as far as the
                        // caller enumerates.
                        yield return retailerCount;

                        // Reset for next count.
                        qtyCounted = null;
                        qtyNeeded = Decimal2.Zero;
                        break;

                    case eHistoryToken.QtyNeeded:
                        qtyNeeded = Decimal2.FromScaledInteger(scaledInteger, scaleFactor);
                        break;
                }

                // Prepare for the next token.
                negative = false;
                haveDecimal = false;
                scaleFactor = 0;
                number = 0;
            }
        }


        /// <summary>
        /// Condense Walkaround counts into a history string.
        /// </summary>
        public static string GetCountHistoryBlob(IEnumerable<Walkaround> Walkarounds, bool allowDecimalQtyNeeded)
        {
            // Flattens every walkaround's counts in input order into one history string.
            return GetCountHistoryBlob(Walkarounds.SelectMany(x => x.Counts), allowDecimalQtyNeeded);
        }


        /// <summary>
        /// Writes per count the date digits and "d" (only when the date changes), a minute delta
        /// and "m", the list type and "L" (only when it changes), the counted and needed quantities
        /// when present, and lastly the item number and "I". Two counts on one day at 9:00 and 9:15
        /// in list 3, counting 2 of item 7 and 4 of item 8, give the date, then
        /// "d540m3L2C7I15m4C8I".
        /// </summary>
        public static string GetCountHistoryBlob(IEnumerable<RetailerCount> Counts, bool allowDecimalQtyNeeded)
        {
            StringBuilder blob = new StringBuilder();

            //
            // Previous count entry time.
            //
            ShortDate previousDate = ShortDate.MinValue;
            //
            // Previous encoded minutes.
            //
            int previousMinutes = 0;
            //
            // Last encoded retailer list.
            //
            int retailerListName = 0;

            foreach (RetailerCount Count in Counts)
            {
                ShortDate entryDate = (ShortDate)Count.EntryTime;
                if (entryDate != previousDate)
                {
                    blob.Append(entryDate.yyyyMMdd + "d");
                    previousDate = entryDate;
                    previousMinutes = 0;
                }
                // Time from previous.
                int thisMinutes = (int)Count.EntryTime.TimeOfDay.TotalMinutes;
                // Goes negative when counts are out of time order, which the parser handles
                // through '-'.
                int minutesDelta = thisMinutes - previousMinutes;
                previousMinutes = thisMinutes;
                // Minutes since last code or date - (possibly negative so we add last minutes to get back to start time of day)
                blob.Append(minutesDelta + "m");

                //
                // Encode retailer list if not the last one.
                //
                if (Count.RetailerListTypeNid != retailerListName)
                {
                    retailerListName = Count.RetailerListTypeNid;
                    blob.Append(retailerListName + "L");
                }

                // QtyCounted.
                if (Count.QtyCounted != null)
                    blob.Append(Count.QtyCounted.Value.ToStringWithNoTrailingZeros() + "C");
                // QtyNeeded.
                if (Count.QtyNeeded != Decimal2.Zero)
                    blob.Append(Count.QtyNeeded.ToStringWithNoTrailingZeros(allowDecimalQtyNeeded) + "N");

                // Item number last since it completes the entry.
                blob.Append(Count.ItemNid + "I");
            }
            return blob.ToString();
        }


        public static string GetBlob(Walkaround Walkaround)
        {
            // Uses the form that allows decimal needed and restocked quantities.
            return GetBlob(Walkaround, true);
        }


        /// <summary>
        /// Writes the note (only when non-empty), then the key, customer, employee, FromTime and
        /// ThruTime, then all counts and then all restocks. No time is checked here, so FromTime
        /// must already hold the base the entry deltas are measured from.
        /// </summary>
        public static string GetBlob(Walkaround Walkaround, bool allowDecimalQtyNeededAndRestocked)
        {
            TokenBlob blob = new TokenBlob();

            // FromTime and ThruTime are needed.

            if (!string.IsNullOrEmpty(Walkaround.Note))
                blob.AddString((char)eToken.Note, Walkaround.Note);

            blob.AddInt((char)eToken.WalkaroundKey, Walkaround.WalkaroundKey);

            blob.AddInt((char)eToken.CusNid, Walkaround.CusNid);

            blob.AddInt((char)eToken.EmpNid, Walkaround.EmpNid);

            blob.AddDateTime((char)eToken.FromTime, Walkaround.FromTime);

            blob.AddDateTime((char)eToken.ThruTime, Walkaround.ThruTime);

            //
            // Counts.
            //
            DateTime previousTime = Walkaround.FromTime;
            // Counts and restocks each keep their own delta chain, both starting at FromTime, and
            // FromBlob rebuilds them the same way.
            DateTime previousRestockTime = Walkaround.FromTime;
            if (Walkaround.Counts.Any())
            {
                int retailerListNid = 0;
                foreach (RetailerCount count in Walkaround.Counts)
                {
                    // Count deltas are whole seconds in a long, so fractions of a second are
                    // dropped from each delta.
                    long deltaSeconds = (long)count.EntryTime.Subtract(previousTime).TotalSeconds;
                    previousTime = count.EntryTime;
                    blob.AddLong((char)eToken.CountEntryTimeDelta, deltaSeconds);

                    // The list type is written only when it changes from the previous count,
                    // starting from 0.
                    if (count.RetailerListTypeNid != retailerListNid)
                    {
                        retailerListNid = count.RetailerListTypeNid;
                        blob.AddInt((char)eToken.CountRetailerListTypeNid, retailerListNid);
                    }

                    if (count.QtyCounted != null)
                    {
                        // A zero count is written as an explicit "0" so it stays distinct from a
                        // null (not counted) quantity, which writes no field.
                        if (count.QtyCounted == 0)
                            blob.AddString((char)eToken.QtyCounted, "0");
                        else
                            blob.AddString((char)eToken.QtyCounted, count.QtyCounted.Value.ToStringWithNoTrailingZeros());
                    }

                    // A zero needed quantity writes no field, which FromBlob reads back as zero.
                    if (count.QtyNeeded != 0)
                        blob.AddString((char)eToken.QtyNeeded, count.QtyNeeded.ToStringWithNoTrailingZeros(allowDecimalQtyNeededAndRestocked));

                    // Caller will have looked at this when setting counted or needed.
                    blob.AddInt((char)eToken.CountItemNid, count.ItemNid);
                }
            }

            //
            // Restocks.
            //
            if (Walkaround.Restocks.Any())
            {
                // Minimize blob by remembering retailer list numbers.
                int fromNid = 0;
                int toNid = 0;
                foreach (RetailerRestock restock in Walkaround.Restocks)
                {
                    // Restock deltas are milliseconds held in an int, unlike the second-based
                    // count deltas.
                    int deltaMilliseconds = (int)restock.EntryTime.Subtract(previousRestockTime).TotalMilliseconds;
                    previousRestockTime = restock.EntryTime;
                    blob.AddInt((char)eToken.RestockEntryTimeDelta, deltaMilliseconds);

                    // From and to list numbers are tracked separately, and each is written only
                    // when it changes.
                    if (restock.FromRetailerListTypeNid != fromNid)
                    {
                        fromNid = restock.FromRetailerListTypeNid;
                        blob.AddInt((char)eToken.FromRetailerListTypeNid, restock.FromRetailerListTypeNid);
                    }
                    if (restock.ToRetailerListTypeNid != toNid)
                    {
                        toNid = restock.ToRetailerListTypeNid;
                        blob.AddInt((char)eToken.ToRetailerListTypeNid, restock.ToRetailerListTypeNid);
                    }
                    if (restock.QtyRestocked != 0)
                        blob.AddString((char)eToken.QtyRestocked, restock.QtyRestocked.ToStringWithNoTrailingZeros(allowDecimalQtyNeededAndRestocked));


                    // The item number closes the restock entry, and FromBlob applies the restock
                    // when it reads this field.
                    blob.AddInt((char)eToken.RestockItemNid, restock.ItemNid);
                } 
            }

            return blob.ToString();
        }


        /// <summary>
        /// Replays the fields in order with running state. Per-entry quantities reset after each
        /// item token, while times and list numbers carry over to later entries. FromTime resets
        /// both time chains, so it must come before any delta, as GetBlob writes it. Letters
        /// outside eToken match no case and are ignored.
        /// </summary>
        public static Walkaround FromBlob(string blob)
        {
            Walkaround Walkaround = new Walkaround();

            DateTime countTime = DateTime.MinValue;
            DateTime restockTime = DateTime.MinValue;
            int countListNid = 0;
            int fromListNid = 0;
            int toListNid = 0;
            Decimal2? qtyCounted = null;
            Decimal2 qtyNeeded = Decimal2.Zero;
            Decimal2 qtyRestocked = Decimal2.Zero;
            int itemNid = 0;

            foreach (TokenBlob.Field field in TokenBlob.Tokens(blob))
            {
                eToken token = (eToken)field.Token;
                switch (token)
                {
                    case eToken.Note:
                        Walkaround.Note = field.StringValue;
                        break;

                    case eToken.WalkaroundKey:
                        Walkaround.WalkaroundKey = field.IntValue;
                        break;

                    case eToken.CusNid:
                        Walkaround.CusNid = field.IntValue;
                        break;

                    case eToken.EmpNid:
                        Walkaround.EmpNid = field.IntValue;
                        break;

                    case eToken.FromTime:
                        Walkaround.FromTime = field.DateTimeValue;
                        // Both delta chains restart from the decoded FromTime.
                        countTime = Walkaround.FromTime;
                        restockTime = Walkaround.FromTime;
                        break;
                    case eToken.ThruTime:
                        Walkaround.ThruTime = field.DateTimeValue;
                        break;

                    case eToken.CountEntryTimeDelta:
                        countTime = countTime.AddSeconds(field.LongValue);
                        break;
                    case eToken.CountRetailerListTypeNid:
                        countListNid = field.IntValue;
                        break;
                    case eToken.QtyCounted:
                        // An empty value decodes to null (not counted), while "0" decodes to zero.
                        if (string.IsNullOrEmpty(field.StringValue))
                            qtyCounted = null;
                        else
                            qtyCounted = (Decimal2)Decimal.Parse(field.StringValue);
                        break;
                    case eToken.QtyNeeded:
                        qtyNeeded = (Decimal2)Decimal.Parse(field.StringValue);
                        break;
                    case eToken.CountItemNid:
                        // All counting data was replayed first so we're safe to use whatever we've collected up
                        // to the item number.
                        itemNid = field.IntValue;
                        // Both setters run for every count, even when the blob held only one of
                        // the two quantities, with null or zero for the missing one.
                        Walkaround.SetQtyCounted(countListNid, itemNid, qtyCounted, countTime);
                        Walkaround.SetQtyNeeded(countListNid, itemNid, qtyNeeded, countTime);
                        qtyCounted = null;
                        qtyNeeded = Decimal2.Zero;
                        break;

                    case eToken.RestockEntryTimeDelta:
                        restockTime = restockTime.AddMilliseconds(field.IntValue);
                        break;
                    case eToken.FromRetailerListTypeNid:
                        fromListNid = field.IntValue;
                        break;
                    case eToken.ToRetailerListTypeNid:
                        toListNid = field.IntValue;
                        break;
                    case eToken.QtyRestocked:
                        qtyRestocked = (Decimal2)Decimal.Parse(field.StringValue);
                        break;
                    case eToken.RestockItemNid:
                        itemNid = field.IntValue;
                        // The restock uses the latest from and to list numbers, which may have
                        // been set by an earlier entry.
                        Walkaround.SetQtyRestocked(fromListNid, toListNid, itemNid, qtyRestocked, restockTime);
                        qtyRestocked = Decimal2.Zero;
                        break;
                }
            }
            
            // Apply the walkaround key to every count and restock.
            foreach (RetailerCount retailerCount in Walkaround.Counts)
                retailerCount.WalkaroundKey = Walkaround.WalkaroundKey;
            foreach (RetailerRestock retailerRestock in Walkaround.Restocks)
                retailerRestock.WalkaroundKey = Walkaround.WalkaroundKey;
            
            return Walkaround;
        }


        /// <summary>
        /// Field letters for GetBlob and FromBlob. Some letters match eHistoryToken letters but
        /// belong to the other format, and the two are never mixed.
        /// </summary>
        enum eToken
        {
            WalkaroundKey = 'a',
            CusNid = 'c',
            EmpNid = 'e',
            FromTime = 'f',
            ThruTime = 't',
            Note = 'n',
            CountEntryTimeDelta = 'T',
            CountItemNid = 'I',
            CountRetailerListTypeNid = 'L',
            QtyCounted = 'C',
            QtyNeeded = 'N',
            RestockEntryTimeDelta = 'U',
            RestockItemNid = 'J',
            FromRetailerListTypeNid = 'X',
            ToRetailerListTypeNid = 'Y',
            QtyRestocked = 'R',

        }
    }
}
