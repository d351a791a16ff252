/*
 * Represents an inclusive span of whole days whose ends are cleared to midnight and put in order
 * when a range is built. Ranges can be made for a year, a month, a calendar quarter or any two
 * dates. The type also supplies a display caption, equality, ordering, overlap tests and merging.
 * Equality, hashing and the comparison operators look only at From and Thru, while CompareTo also
 * weighs SortSeq and DateRangeType. Merge uses Intersects to combine overlapping ranges. SnapTo
 * rounds dates down to a coarser interval so that Intersects can test overlap at that grain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik {
    /// <summary>
    /// A date range supporting the basic query time-period parameters.
    /// </summary>
    [Serializable]
    public class DateRange : IEquatable<DateRange>, IComparable<DateRange>, IComparable {

        /// <summary>
        /// Start of the range, inclusive; the protected constructor makes it the earlier of the two
        /// given dates, with the time removed.
        /// </summary>
        public DateTime From { get; protected set; }
        /// <summary>
        /// End of the range, inclusive and never before From.
        /// </summary>
        public DateTime Thru { get; protected set; }
        /// <summary>
        /// Set only through the protected constructor: ByPeriodName passes "Q1" to "Q4", and every
        /// public constructor passes null. The quarter caption shows it as argument {2}.
        /// </summary>
        public string Period { get; protected set; }
        public eDateRangeType DateRangeType { get; protected set; }

        /// <summary>
        /// First key in CompareTo; it defaults to 0 and no constructor sets it.
        /// </summary>
        public int SortSeq { get; set; }
        string _Caption;
        public string Caption {
            get {
                // An explicit caption wins; a null or empty one falls back to a format chosen by
                // DateRangeType, filled with From, Thru and Period as arguments 0, 1 and 2.
                if(string.IsNullOrEmpty(_Caption))
                    return string.Format(GetCaptionFormat(DateRangeType), From, Thru, Period);
                return _Caption;
            }
            set {
                this._Caption = value;
            }
        }
        /// <summary>
        /// The formats use argument 0 for From, 1 for Thru and 2 for Period; full months and years
        /// show only Thru, and Weekday shows only From. string.Format is called with no provider,
        /// so names and separators follow the current culture.
        /// </summary>
        private static string GetCaptionFormat(eDateRangeType dateRangeType) {
            switch(dateRangeType) {
            case eDateRangeType.FullMonth:
                // MMM=MonthName, yyyy=Year4
                return "{1:MMM yyyy}";
            case eDateRangeType.FullYear:
                // yyyy=Year4
                return "{1:yyyy}";
            case eDateRangeType.PartialMonth:
                // MMM=MonthName, %d/d=Day, yyyy=Year4
                return "{0:MMM} {0:%d}-{1:d yyyy}";
            case eDateRangeType.PartialYear:
                // M=MonthNum, d=DayNum, yy=Year2
                return "{0:M/d} - {1:M/d/yy}";
            case eDateRangeType.Weekday:
                // ddd=DayOfWeekName
                return "{0:ddd}";
            case eDateRangeType.Quarter:
                // yyyy=Year4
                return "{1:yyyy} {2}";
            case eDateRangeType.Daily:
                return "{0:M/d/yy}";
            default:
                // Also covers PartialYear, which has no case of its own, so both ends are shown.
                return "{0:M/d/yy} - {1:M/d/yy}";

            }
        }

        private static DateTime GetMonthStart(int year, int month) {
            return new DateTime(year, month, 1);
        }

        private static DateTime GetMonthEnd(int year, int month) {
            // DaysInMonth handles February in leap years; an out-of-range month makes DateTime
            // throw ArgumentOutOfRangeException.
            return new DateTime(year, month, DateTime.DaysInMonth(year, month));
        }

        /// <summary>
        /// Simplistic Quarter determination
        /// </summary>
        /// <param name="date">The date passed</param>
        /// <returns>The range representing the associated quarter</returns>
        public static DateRange GetQuarter(DateTime date) {
            // Builds each quarter of date.Year in turn and returns the first one that contains the
            // date. Contains compares against date.Date, so the time of day does not matter, and
            // the four quarters together cover every day of the year.
            var q = ByPeriodName(date.Year, "Q1");
            if(q.Contains(date)) return q;
            var q2 = ByPeriodName(date.Year, "Q2");
            if(q2.Contains(date)) return q2;
            var q3 = ByPeriodName(date.Year, "Q3");
            if(q3.Contains(date)) return q3;
            var q4 = ByPeriodName(date.Year, "Q4");
            if(q4.Contains(date)) return q4;
            throw new ApplicationException(string.Format("Unable to identify quarter for {0}", date));
        }
        public static DateRange ByPeriodName(int year, string periodName) {
            // The match is exact and case-sensitive, so "q1" or "Q5" reaches the throwing default.
            switch(periodName) {
            case "Q1":
                return new DateRange(GetMonthStart(year, 1), GetMonthEnd(year, 3), eDateRangeType.Quarter, periodName);
            case "Q2":
                return new DateRange(GetMonthStart(year, 4), GetMonthEnd(year, 6), eDateRangeType.Quarter, periodName);
            case "Q3":
                return new DateRange(GetMonthStart(year, 7), GetMonthEnd(year, 9), eDateRangeType.Quarter, periodName);
            case "Q4":
                return new DateRange(GetMonthStart(year, 10), GetMonthEnd(year, 12), eDateRangeType.Quarter, periodName);
            default:
                throw new ApplicationException(string.Format("Unknown time-period parameter: {0} for {1}", periodName, year));
            }
        }

        /// <summary>
        /// Gives a single-day Weekday range for today.
        /// </summary>
        private DateRange() : this(DateTime.Today, DateTime.Today, eDateRangeType.Weekday) { }
        public DateRange(int year) : this(GetMonthStart(year, 1), GetMonthEnd(year, 12), eDateRangeType.FullYear) { }
        public DateRange(int year, int month) : this(GetMonthStart(year, month), GetMonthEnd(year, month), eDateRangeType.FullMonth) { }
        public DateRange(DateTime date) : this(date, date) { }
        public DateRange(DateTime date, eDateRangeType dateRangeType) : this(date, date, dateRangeType) { }
        /// <summary>
        /// from == thru compares full values, times included, before they are cut to midnight, so
        /// two different times on the same day get PartialYear rather than Daily.
        /// </summary>
        public DateRange(DateTime from, DateTime thru) : this(from, thru, from == thru ? eDateRangeType.Daily : eDateRangeType.PartialYear) { }
        public DateRange(DateTime from, DateTime thru, eDateRangeType dateRangeType) : this(from, thru, dateRangeType, null) { }
        protected DateRange(DateTime from, DateTime thru, eDateRangeType dateRangeType, string periodName) {
            // Swaps reversed ends and drops the times, so every range satisfies From <= Thru and
            // holds whole days.
            if(from.Date > thru.Date) {
                this.From = thru.Date;
                this.Thru = from.Date;
            } else {
                this.From = from.Date;
                this.Thru = thru.Date;
            }
            this.DateRangeType = dateRangeType;
            this.Period = periodName;
        }

        /// <summary>
        /// Just print out the caption
        /// </summary>
        /// <returns>Hopefully readable range</returns>
        public override string ToString() {
            return Caption;
        }

        /// <summary>
        /// Mechanism for partitioning the current range into days
        /// </summary>
        public IEnumerable<DateTime> EachDay() {
            // Lazily yields every day from From through Thru inclusive; a one-day range yields
            // exactly one date.
            for(var d = this.From; d <= this.Thru; d = d.AddDays(1))
                yield return d;
        }

        /// <summary>
        /// Just want this range to be a good element for hashing
        /// </summary>
        public override int GetHashCode() {
            // Uses the same two fields as Equals and ==, so ranges that are equal hash alike;
            // SortSeq, type and caption play no part.
            return From.GetHashCode() ^ Thru.GetHashCode();
        }
        public bool Equals(DateRange other) {
            if((object)other == null) return false;
            return (From == other.From) && (Thru == other.Thru);
        }
        public override bool Equals(object obj) {
            var other = obj as DateRange;
            if((object)other == null) return false;
            return (From == other.From) && (Thru == other.Thru);
        }

        /// <summary>
        /// Date ranges could be stored sorted by the order in which they may have been rendered on a chart..
        /// (e.g. monthly, quarterly, anually, etc.)
        /// </summary>
        public virtual int CompareTo(object other) {
            return CompareTo(other as DateRange);
        }
        public int CompareTo(DateRange other) {
            // A null other returns -1, so a real range sorts before null.
            if((object)other == null) return -1;

            // sort by a renderer-defined sequence
            int c = 0;
            // SortSeq decides first, then Thru ascending, then From with its sign flipped. Among
            // ranges ending on the same day, the one with the later From, the shorter one, comes
            // first; for example, a month sorts before the full year that ends on the same day.
            if((c = this.SortSeq.CompareTo(other.SortSeq)) != 0)
                return c;

            // prefer more recent
            if((c = this.Thru.CompareTo(other.Thru)) != 0)
                return c;

            // if are from the same end 
            if((c = -this.From.CompareTo(other.From)) != 0)
                return c;

            // lastly by range type so we have a consistent sort sequence
            if((c = this.DateRangeType.CompareTo(other.DateRangeType)) != 0)
                return c;

            return 0;
        }
        /// <summary>
        /// Orders on dates alone, ignoring SortSeq and type, so the operators below can disagree
        /// with CompareTo; null sorts after any range and two nulls tie.
        /// </summary>
        private static int CompareFromAndThruDateComponents(DateRange x, DateRange other) {
            if((object)x == null) {
                if((object)other == null) return 0;
                else return 1;
            } else {
                if((object)other == null) return -1;
            }

            int c = 0;

            // prefer more recent
            if((c = x.Thru.CompareTo(other.Thru)) != 0)
                return c;
            // if are from the same end 
            if((c = -x.From.CompareTo(other.From)) != 0)
                return c;

            return 0;
        }
        public static bool operator >(DateRange a, DateRange b) {
            return CompareFromAndThruDateComponents(a, b) > 0;
        }
        public static bool operator <(DateRange a, DateRange b) {
            return CompareFromAndThruDateComponents(a, b) < 0;
        }
        public static bool operator >=(DateRange a, DateRange b) {
            return CompareFromAndThruDateComponents(a, b) >= 0;
        }
        public static bool operator <=(DateRange a, DateRange b) {
            return CompareFromAndThruDateComponents(a, b) <= 0;
        }
        /// <summary>
        /// ReferenceEquals handles two nulls and the same instance; after that, one null side makes
        /// the ranges unequal.
        /// </summary>
        public static bool operator ==(DateRange a, DateRange b) {
            if(ReferenceEquals(a, b))
                return true;
            if((object)a == null || (object)b == null)
                return false;
            // ignore anything but the data realted to the range itself.
            return a.From == b.From && a.Thru == b.Thru;
        }
        public static bool operator !=(DateRange a, DateRange b) {
            return !(a == b);
        }

        public static DateRange[] Merge(IEnumerable<DateRange> overlappingRanges) {
            // Materializes the sequence once, then uses the array overload.
            return Merge(overlappingRanges.ToArray());
        }
        /// <summary>
        /// Returns a merged set of date ranges.
        /// </summary>
        public static DateRange[] Merge(params DateRange[] overlappingRanges) {

            if(overlappingRanges.Length == 0) return new DateRange[0];

            List<DateRange> result = new List<DateRange>(overlappingRanges.Length);

            // Each input absorbs every result entry it intersects: the two are replaced by one
            // range spanning both, and j-- re-checks the entry that moved into the freed slot.
            // Bounds are inclusive, so ranges sharing a day merge, for example days 1–10 and 10–20
            // become 1–20. Days 1–10 and 11–20 stay separate because 10 >= 11 fails.
            for(int i = 0; i < overlappingRanges.Length; i++) {
                DateRange current = overlappingRanges[i];
                bool isMatched = false;
                for(int j = 0; j < result.Count; j++) {
                    if(result[j].Intersects(current)) {
                        DateTime from = result[j].From < current.From ? result[j].From : current.From;
                        DateTime thru = result[j].Thru > current.Thru ? result[j].Thru : current.Thru;
                        current = new DateRange(from, thru);
                        result.RemoveAt(j);
                        j--;
                        isMatched = true;
                    }
                }
                // An input that matched nothing is kept as the same instance with its SortSeq and
                // caption. A merged range is new, with SortSeq 0, no caption, and type Daily or
                // PartialYear.
                if(!isMatched) {
                    result.Add(overlappingRanges[i]);
                } else {
                    result.Add(current);
                }
            }

            // now sort them in the correct order and return a new array
            result.Sort();

            // result was sorted in place by CompareTo just before this copy.
            return result.ToArray();
        }


        public bool Contains(DateRange target) {
            // Inclusive at both ends: a range contains itself.
            return target.From >= this.From && target.Thru <= this.Thru;
        }
        public bool Contains(DateTime target) {
            // Intersects wraps the date in a one-day range, so only its calendar day counts.
            return Intersects(target);
        }

        public enum SnapInterval {
            None,
            Second,
            Minute,
            Hour,
            Day,
            IsoWeek,
            Month,
            Year,
            Decade
        }
        public bool Intersects(DateTime target) {
            return Intersects(target, SnapInterval.None);
        }
        public bool Intersects(DateTime target, SnapInterval snap) {
            return Intersects(new DateRange(target), snap);
        }
        public bool Intersects(DateRange target) {
            return Intersects(target, SnapInterval.None);
        }
        /// <summary>
        /// When snapping, both ranges are rounded down before the test. For example, under Month a
        /// range on the 3rd and another on the 25th of the same month intersect.
        /// </summary>
        public bool Intersects(DateRange target, SnapInterval snap) {
            var thisRange = this;
            var otherRange = target;
            if(snap != SnapInterval.None) {
                thisRange = SnapTo(this, snap);
                otherRange = SnapTo(target, snap);
            }
            // Inclusive overlap test: true when each range starts no later than the other ends.
            return thisRange.Thru >= otherRange.From && thisRange.From <= otherRange.Thru;
        }

        public static DateRange SnapTo(DateRange toSnap, SnapInterval snap) {
            // assumes that the expected interval is a multiple of the duration
            var from = SnapTo(toSnap.From, snap);
            // The ends are already at midnight, so Second, Minute, Hour and Day leave a range
            // unchanged; only coarser intervals move it.
            var thru = SnapTo(toSnap.Thru, snap);
            // The result is Daily when both ends snap to the same day and PartialYear otherwise.
            return new DateRange(from, thru);
        }

        public static DateTime SnapTo(DateTime toSnap, SnapInterval snap) {
            switch(snap) {
            case SnapInterval.Second:
                // Drops sub-second ticks; this DateTime constructor gives Kind Unspecified, as do
                // the Minute, Hour, Month, Year and Decade cases.
                return new DateTime(toSnap.Year, toSnap.Month, toSnap.Day, toSnap.Hour, toSnap.Minute, toSnap.Second);
            case SnapInterval.Minute:
                return new DateTime(toSnap.Year, toSnap.Month, toSnap.Day, toSnap.Hour, toSnap.Minute, 0);
            case SnapInterval.Hour:
                return new DateTime(toSnap.Year, toSnap.Month, toSnap.Day, toSnap.Hour, 0, 0);
            case SnapInterval.Day:
                return toSnap.Date;
            case SnapInterval.IsoWeek:
                // Rounds down to whatever date IsoWeek.GetStartOfIsoWeek returns, with its time
                // cleared.
                return IsoWeek.GetStartOfIsoWeek(toSnap).Date;
            case SnapInterval.Month:
                return new DateTime(toSnap.Year, toSnap.Month, 1);
            case SnapInterval.Year:
                return new DateTime(toSnap.Year, 1, 1);
            case SnapInterval.Decade:
                // Rounds the year down to a multiple of ten: 1987 / 10 = 198.7, floored to 198,
                // times 10 gives 1 January 1980.
                return new DateTime((int)(10 * Math.Floor((double)toSnap.Year / 10)), 1, 1);
            case SnapInterval.None:
            default:
                return toSnap;
            }
        }
    }
}
