/*
 * Decodes a compact text blob of build-to counts into an array of BuildToCount records. The blob
 * opens with eight ASCII digits giving a base date. After that come numbers, each ended by a
 * one-letter code: uppercase codes add to a running total, lowercase ones subtract, and 'i' emits
 * a record from the current totals. Totals carry over from one record to the next, so each
 * record's values are encoded as changes from the previous record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using sollevik;
using System.Globalization;

namespace MobileDatabase.Download {
    public class CusBuildToCounts {
        public BuildToCount[] Counts { get; private set; }

        public override string ToString() {
            return String.Format("{0} counts", Counts.Length);
        }

        /// <summary>
        /// Folds the first eight bytes as decimal digits into an int and formats it back with the
        /// invariant culture, giving the text ParseExact expects. A blob shorter than eight bytes
        /// fails here with an index error.
        /// </summary>
        private static string GetYYYYMMDD(byte[] b) {
            int val = 0;
            for (int i = 0; i < 8; ++i) {
                val = val * 10 + b[i] - '0';
            }
            return val.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public CusBuildToCounts(IEnumerable<byte> BuildToCountsBlob) {
            // A null blob yields an empty Counts array rather than null.
            if (BuildToCountsBlob == null) {
                Counts = new BuildToCount[0];
                return;
            }

            var bytes = BuildToCountsBlob.ToArray();
            int cases = 0;
            int bottles = 0;
            int cans = 0;
            int pendingCount = 0;
            //YYYYMMDD
            var baseDate = DateTime.ParseExact(GetYYYYMMDD(bytes), "yyyyMMdd", null);
            // Day offset from the base date. 'D' and 'd' change it, and dt is recomputed from
            // baseDate each time, so offsets accumulate rather than compound.
            int cumulativeDaysElapsed = 0;
            var dt = baseDate;
            int numCounts = 0;
            List<BuildToCount> cnts = new List<BuildToCount>();

            // Data for counts starts after the 8 bytes of date.
            for (int i = 8; i < bytes.Length; ++i) {
                char c = (char)bytes[i];
                // Digits build the pending number: the bytes "125C" give 1, then 12, then 125,
                // before 'C' adds 125 to cases. The number is cleared after every letter, and
                // digits after the last letter are ignored.
                if (c >= '0' && c <= '9') {
                    pendingCount = pendingCount * 10 + (c - '0');
                    continue;
                }
                switch (c) {
                    // 'X' carries the record count and starts a fresh list with that capacity.
                    case 'X':
                        numCounts = pendingCount;
                        cnts = new List<BuildToCount>(numCounts);
                        break;
                    case 'C':
                        cases = cases + pendingCount;
                        break;
                    // 'Q' and 'q' change cases by 25 per unit.
                    case 'Q':
                        cases = cases + pendingCount * 25;
                        break;
                    case 'B':
                        bottles = bottles + pendingCount;
                        break;
                    case 'T':
                        cans = cans + pendingCount;
                        break;
                    case 'D':
                        cumulativeDaysElapsed += pendingCount;
                        dt = baseDate.AddDays(cumulativeDaysElapsed);
                        break;
                    case 'c':
                        cases -= pendingCount;
                        break;
                    case 'q':
                        cases -= pendingCount * 25;
                        break;
                    case 'b':
                        bottles -= pendingCount;
                        break;
                    case 't':
                        cans -= pendingCount;
                        break;
                    case 'd':
                        cumulativeDaysElapsed -= pendingCount;
                        dt = baseDate.AddDays(cumulativeDaysElapsed);
                        break;
                    case 'i':
                        var itemNid = pendingCount;
                        // Arguments fill the constructor positionally with the running cans,
                        // bottles and cases totals. Cases are kept in hundredths, so a total of
                        // 250 becomes 2.50.
                        cnts.Add(new BuildToCount(itemNid, (ShortDate)dt, cans, bottles, new Decimal2((decimal)cases / (100))));
                        break;
                    // Any other byte, including whitespace or a separator, aborts the whole
                    // decode.
                    default:
                        throw new ApplicationException("Bad Build-to counts data");
                }
                pendingCount = 0;
            }

            Counts = cnts.ToArray();
        }

        public class BuildToCount {
            public int ItemNid { get; private set; }
            public ShortDate EnteredDate { get; private set; }
            public int OrderNumber { get; private set; }
            public int BuildTo { get; private set; }
            public Decimal2 Count { get; private set; }


            public BuildToCount(int ItemNid, ShortDate EnteredDate, int OrderNumber, int BuildTo, Decimal2 Count) {
                this.ItemNid = ItemNid;
                this.EnteredDate = EnteredDate;
                this.OrderNumber = OrderNumber;
                this.BuildTo = BuildTo;
                this.Count = Count;
            }

            public override string ToString() {
                return String.Format("{0:d} Order={1} ItemNid={2} BuildTo={3} Count={4}",
                    EnteredDate, OrderNumber, ItemNid, BuildTo, Count
                );
            }

        }
    }
}
