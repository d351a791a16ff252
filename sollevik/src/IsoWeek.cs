/*
 * Represents an ISO-8601 week by its Monday (Date), together with its ISO year, week number and
 * weekday. Instances are built from a year/week/day triple, from a date, or from a parsed string.
 * The date constructor finds the correct ISO year through WeekOne, which keeps week-one Mondays in
 * a static array guarded by a lock and extends that array toward earlier or later years on demand.
 * Equality, hashing, ordering and the operators compare only Date, so two instances with the same
 * Monday but different Day values are equal. Shifting and the range helpers step seven days at a
 * time from Date and rebuild through the date constructor.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;

namespace sollevik
{
    /// <remarks>
    /// This class represents a week per the specification in ISO-8601.
    /// </remarks>
    /// <example>
    /// 	18 October 2005 is in week: 2005-W42-2
    /// </example>
    public class IsoWeek : IEquatable<IsoWeek>, IComparable<IsoWeek>, IComparable
    {
        /// <summary>
        /// The year takes two to four digits, both hyphens are optional and the day group is
        /// optional. The pattern is not anchored, so it can match inside a longer string. For
        /// "2005-W42-2" it yields y=2005, w=42 and d=2.
        /// </summary>
        public const string RegexPattern = @"(?<y>\d{2,4})-?W(?<w>\d{2})-?(?<d>\d{1,2})?";
        public const string Format = "{0:0000}-W{1:00}-{2}";
        public const string FormatWithoutDay = "{0:0000}-W{1:00}";

        #region Properties

        /// <summary>
        /// This is the first day of the month containing the Monday. For a week that crosses a
        /// month boundary it is the earlier month, and EndMonth is the later one.
        /// </summary>
        public ShortDate Month
        { get { return new ShortDate(Date.Year, Date.Month, 1); } }
        /// <summary>
        /// These are public fields, and assigning them does not recompute Date, which equality,
        /// ordering and the ranges rely on.
        /// </summary>
        public int Year;
        public int Week;
        public int Day;
        /// <summary>
        /// DaysInPart1 counts the days from Date onward that fall in Date's month, and DaysInPart2
        /// counts the rest. For a week starting Monday 29 January, three days are in January, so
        /// the split is 3 and 4.
        /// </summary>
        public int DaysInPart1;
        public int DaysInPart2;

        public ShortDate EndMonth
        { get { return new ShortDate(EndDate.Year, EndDate.Month, 1); } }

        public ShortDate Date;
        public ShortDate EndDate
        {
            // This is the Sunday that ends the week.
            get { return Date.AddDays(6); }
        }
        
        public DateRange RangeInDaysAsDateRange
        {
            get { return new DateRange((DateTime)this.Date, (DateTime)this.EndDate); }
        }

        public ShortDateRange RangeInDays
        {
            get { return new ShortDateRange(Date, EndDate); }
        }
        
        #endregion

        public IsoWeek(int year)
            : this(year, 1, 1)
        {
        }

        public IsoWeek(int year, int week)
            : this(year, week, 1)
        {
        }

        /// <summary>
        /// Date is the week-one Monday plus (week - 1) * 7 days. Day is stored but never moves
        /// Date, so Date is always the Monday. Week is not range-checked, so week 0 gives the
        /// Monday seven days before week one.
        /// </summary>
        public IsoWeek(int year, int week, int day)
        {
            this.Year = year;
            this.Week = week;
            this.Day = day;
            this.Date = IsoWeek.WeekOne(year).AddDays((week - 1) * 7);

            this.DaysInPart1 = 7;
            this.DaysInPart2 = 0;

            // The loop stops at the first day in a different month, leaving i - 1 days in part
            // one. If all seven days share a month, it ends with the split 7 and 0.
            int i = 1;
            while (i <= 7 && this.Date.Month == this.Date.AddDays(i - 1).Month)
            {
                this.DaysInPart1 = i;
                this.DaysInPart2 = 7 - i;
                ++i;
            }
        }

        /// <summary>
        /// The ShortDate constructor runs first. The time-of-day check only happens after that, so
        /// any time part has already been dropped when the exception is thrown.
        /// </summary>
        public IsoWeek(DateTime date) : this((ShortDate)date)
        {
            if (date != date.Date)
                throw new ArgumentException("The provided date has time data that would be truncated if converted to an IsoWeek."
                    + " Try passing {_YourDateTimeExpression_}.Date to this constructor instead.");
        }

        public IsoWeek(ShortDate date)
        {
            // This moves back to the Monday, so Date is set before the ISO year and week are
            // known.
            this.Date = date.AddDays(-GetOffsetIntoWeek(date));
            this.Year = date.Year;

            DateTime monday;

            // The week-one Monday can be as early as 29 December of the previous year, so 29 to 31
            // December may belong to week one of the next year. They do so only when they are on
            // or after that Monday.
            if (date >= new DateTime(this.Year, 12, 29))
            {
                monday = IsoWeek.WeekOne(this.Year + 1);

                if (date < monday)
                    monday = IsoWeek.WeekOne(this.Year);
                else
                    this.Year++;
            }
            else
            {
                // Dates from 1 to 3 January that fall before this year's week-one Monday belong to
                // the previous ISO year, so Year is decremented before it is looked up. For
                // example, Saturday 1 Jan 2005 is before Monday 3 Jan 2005, so Year becomes 2004
                // and the Monday becomes 29 Dec 2003. The gap is 369 days, and 369 / 7 = 52, plus
                // 1 gives week 53.
                monday = IsoWeek.WeekOne(this.Year);

                if (date < monday)
                    monday = IsoWeek.WeekOne(--this.Year);
            }

            this.Week = ((date - monday).Days / 7) + 1;

            // .NET numbers Sunday as 0, so it is remapped to 7, giving Monday=1 through Sunday=7.
            this.Day = (int)date.DayOfWeek;

            if (this.Day == 0)
                this.Day = 7;

            this.DaysInPart1 = 7;
            this.DaysInPart2 = 0;

            // determine weekstuff
            int i = 1;
            while (i <= 7 && this.Date.Month == this.Date.AddDays(i - 1).Month)
            {
                this.DaysInPart1 = i;
                this.DaysInPart2 = 7 - i;
                ++i;
            }
        }

        /// <summary>
        /// The shift starts from the Monday, so the result always has Day 1.
        /// </summary>
        public IsoWeek ShiftWeeks(int numberOfWeeks)
        {
            return new IsoWeek(this.Date.AddDays(7 * numberOfWeeks));
        }

        public IsoWeek ShiftYears(int numberOfYears)
        {
            // This moves exactly 52 weeks (364 days) for each year requested.
            return this.ShiftWeeks(numberOfYears * 52);
        }

        public override string ToString()
        {
            // Day 1 is written without the day suffix. Parse reads that form back with day 1,
            // because the day group is optional.
            if (this.Day == 1)
            {
                return string.Format(FormatWithoutDay, this.Year, this.Week);
            }

            return string.Format(Format, this.Year, this.Week, this.Day);
        }

        #region Equals and GetHashCode implementation

        public override int GetHashCode()
        {
            // The hash uses Date, the same field that equality uses.
            return this.Date.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj != null && (this.Date == ((IsoWeek)obj).Date);
        }

        public bool Equals(IsoWeek other)
        {
            return object.ReferenceEquals(this, other) || (!object.Equals(other, null) && (this.Date == other.Date));
        }

        /// <summary>
        /// A null other compares as 0, which is equal.
        /// </summary>
        public int CompareTo(IsoWeek other)
        {
            if (!object.Equals(other, null))
                return this.Date.CompareTo(other.Date);

            return 0;
        }

        public int CompareTo(object obj)
        {
            return this.CompareTo(obj as IsoWeek);
        }

        #endregion

        /// <summary>
        /// The cache is seeded with the current year only. The call ten years back then makes
        /// WeekOne's downward branch fill in the ten earlier years. _syncRoot must exist before any
        /// WeekOne call.
        /// </summary>
        static IsoWeek()
        {
            _W01s = new ShortDate[0];
            _syncRoot = new Object();

            lock (_syncRoot)
            {
                DateTime now = DateTime.Today;
                _FirstYear = _LastYear = now.Year;

                ShortDate W01_ = CalculateWeekOne(_FirstYear);

                _W01s = new ShortDate[] { W01_ };

                IsoWeek.WeekOne(DateTime.Today.Year - 10);
            }
        }
        /// <summary>
        /// Gets the current IsoWeek.
        /// </summary>
        /// <value>The current IsoWeek.</value>
        public static IsoWeek Current
        { get { return new IsoWeek(DateTime.Today); } }
        /// <summary>
        /// The regex is tried first. If it does not match, the text goes to DateTime.Parse, which
        /// uses the current culture, and any failure there becomes an ArgumentException. A group
        /// that fails int.Parse keeps the default 1, so a missing day means Monday. A two-digit
        /// year such as "05" becomes year 5, not 2005.
        /// </summary>
        public static IsoWeek Parse(string isoWeekExpression)
        {
            Match m = Regex.Match(isoWeekExpression, RegexPattern);

            if (m.Success == false)
            {
                try
                {
                    DateTime date = DateTime.Parse(isoWeekExpression);

                    IsoWeek answer = new IsoWeek(date);

                    return answer;
                }
                catch
                {
                    throw new ArgumentException("The provided string does not represent a valid ISO Week.", "isoWeekExpression");
                }
            }

            int year = 1, week = 1, day = 1;

            try
            {
                year = int.Parse(m.Groups["y"].Value);
            }
            catch
            {
            }
            try
            {
                week = int.Parse(m.Groups["w"].Value);
            }
            catch
            {
            }
            try
            {
                day = int.Parse(m.Groups["d"].Value);
            }
            catch
            {
            }

            return new IsoWeek(year, week, day);
        }

        /// <summary>
        /// This follows the same steps as Parse. The outer catch turns any other exception into
        /// false, for example from a null input or from a year such as "00" that WeekOne rejects.
        /// </summary>
        public static bool TryParse(string isoWeekExpression, out IsoWeek isoWeek)
        {
            try
            {
                Match m = Regex.Match(isoWeekExpression, RegexPattern);

                if (m.Success == false)
                {
                    try
                    {
                        DateTime date = DateTime.Parse(isoWeekExpression);

                        isoWeek = new IsoWeek(date);

                        return true;
                    }
                    catch
                    {
                        isoWeek = null;
                        return false;
                    }
                }

                int year = 1, week = 1, day = 1;

                try
                {
                    year = int.Parse(m.Groups["y"].Value);
                }
                catch
                {
                }
                try
                {
                    week = int.Parse(m.Groups["w"].Value);
                }
                catch
                {
                }
                try
                {
                    day = int.Parse(m.Groups["d"].Value);
                }
                catch
                {
                }

                isoWeek = new IsoWeek(year, week, day);

                return true;
            }
            catch
            {
                isoWeek = null;
                return false;
            }
        }

        public static DateTime GetStartOfIsoWeek(DateTime date)
        {
            // The time part is stripped first, so the DateTime constructor's truncation check
            // cannot throw.
            date = date.Date;

            return (DateTime)new IsoWeek(date).Date;
        }

        public static IsoWeek[] GetIsoWeeksSpanningRange(DateTime start, DateTime end)
        {
            IsoWeek startWeek, endWeek;

            // Derive / calculate data, including end and start weeks.
            startWeek = new IsoWeek(start);
            endWeek = new IsoWeek(end);

            // When the end falls in the same week as the start, or earlier, only the start week is
            // returned.
            if (startWeek >= endWeek)
                return new IsoWeek[] { startWeek };

            // how many weeks are there between end and start, whole weeks?
            int weeks = (((DateTime)endWeek.Date - (DateTime)startWeek.Date).Days / 7) + 1;

            // Range(0, weeks - 1) leaves out the end week. For a start in W10 and an end in W12,
            // weeks=3 and the result is W10 and W11.
            return System.Linq.Enumerable.ToArray(Enumerable.Select(Enumerable.Range(0, weeks - 1), x => startWeek.ShiftWeeks(x)));
        }

        public static IsoWeek[] GetIsoWeeksSpanningRangeInclusive(DateTime start, DateTime end)
        {
            IsoWeek startWeek, endWeek;

            // Derive / calculate data, including end and start weeks.
            startWeek = new IsoWeek(start);
            endWeek = new IsoWeek(end);

            if (startWeek >= endWeek)
                return new IsoWeek[] { startWeek };

            // how many weeks are there between end and start, whole weeks?
            int weeks = (((DateTime)endWeek.Date - (DateTime)startWeek.Date).Days / 7) + 1;

            // Unlike the method above, this one includes the end week, so a start in W10 and an
            // end in W12 gives W10, W11 and W12.
            return Enumerable.ToArray(Enumerable.Select(Enumerable.Range(0, weeks), x => startWeek.ShiftWeeks(x)));
        }

        public static int GetOffsetIntoWeek(DateTime date)
        {
            // This returns the number of days after Monday: Monday gives 0 and Sunday gives 6.
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    return 6;
                case DayOfWeek.Monday:
                    return 0;
                case DayOfWeek.Tuesday:
                    return 1;
                case DayOfWeek.Wednesday:
                    return 2;
                case DayOfWeek.Thursday:
                    return 3;
                case DayOfWeek.Friday:
                    return 4;
                case DayOfWeek.Saturday:
                    return 5;
            }

            // you'll never reach this spot.
            return 0;
        }

        #region Mathematical operator overloads (<, >, <=, >=, ==, !=)

        public static bool operator >(IsoWeek a, IsoWeek b)
        {
            // A null a is neither greater nor less than anything. A null b makes CompareTo return
            // 0, so a comparison against null is false both ways.
            return !Object.Equals(a, null) && a.CompareTo(b) > 0;
        }
        public static bool operator <(IsoWeek a, IsoWeek b)
        {
            return !Object.Equals(a, null) && a.CompareTo(b) < 0;
        }

        public static bool operator >=(IsoWeek a, IsoWeek b)
        {
            // These are built on == and the strict operators, so null >= null and null <= null are
            // true.
            return a == b || a > b;
        }
        public static bool operator <=(IsoWeek a, IsoWeek b)
        {
            return a == b || a < b;
        }

        public static bool operator ==(IsoWeek a, IsoWeek b)
        {
            // Object.Equals is used for the null checks so this operator does not call itself
            // recursively.
            return (!Object.Equals(a, null) && a.Equals(b)) || (Object.Equals(a, null) && Object.Equals(b, null));
        }
        public static bool operator !=(IsoWeek a, IsoWeek b)
        {
            // This parses as (a == b) == false.
            return a == b == false;
        }

        #endregion
        #region Conversions (Implicit, Explicit)

        public static implicit operator DateTime(IsoWeek isoWeek)
        {
            // The conversion gives the Monday of the week.
            return (DateTime)isoWeek.Date;
        }

        public static implicit operator DateRange(IsoWeek isoWeek)
        {
            return new DateRange((DateTime)isoWeek.Date, (DateTime)isoWeek.EndDate);
        }

        public static explicit operator IsoWeek(DateTime date)
        {
            return new IsoWeek(date);
        }

        public static explicit operator IsoWeek(DateRange dateRange)
        {
            IsoWeek answer = new IsoWeek((DateTime)dateRange.From);

            // Only a range running exactly from a Monday to the following Sunday converts. Any
            // other range throws.
            if (answer.Date != dateRange.From || answer.EndDate != dateRange.Thru)
                throw new InvalidCastException("The provided DateRange is not an IsoWeek.");

            return answer;
        }

        public static explicit operator IsoWeek(ShortDateRange dateRange)
        {
            IsoWeek answer = new IsoWeek(dateRange.FromDate);

            // As with DateRange, the range must be exactly the Monday-to-Sunday span built from
            // FromDate.
            if (answer.RangeInDays != dateRange)
                throw new InvalidCastException("The provided DateRange is not an IsoWeek.");

            return answer;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Gets the first day (Monday) of ISO week one of the specified year.
        /// </summary>
        public static ShortDate WeekOne(int year)
        {
            lock (_syncRoot)
            {
                // This is the fast path when the year already lies in the cached span.
                if (year >= _FirstYear && year <= _LastYear)
                    return _W01s[year - _FirstYear];
            }

            // These bounds match the year range DateTime supports.
            if (year < 1)
                throw new ArgumentException("year < 1", "year");

            if (9999 < year)
                throw new ArgumentException("9999 < year", "year");

            if (year < _FirstYear)
            {
                lock (_syncRoot)
                {
                    // The check is repeated under the lock because another thread may have
                    // extended the cache after the first check.
                    if (year >= _FirstYear)
                        return _W01s[year - _FirstYear];

                    // The new array covers year through _LastYear. Existing entries are copied at
                    // offset _FirstYear - year, and the gap is then calculated. With a cache of
                    // 2015–2025 and a request for 2010, the array has 16 slots and the old entries
                    // start at index 5.
                    ShortDate[] dn = new ShortDate[_LastYear - year + 1];

                    Array.Copy(_W01s, 0, dn, _FirstYear - year, _W01s.Length);

                    for (int i = year; i < _FirstYear; i++)
                        dn[i - year] = CalculateWeekOne(i);

                    _W01s = dn;
                    _FirstYear = year;

                    return _W01s[0];
                }
            }

            if (year > _LastYear)
            {
                lock (_syncRoot)
                {
                    if (year <= _LastYear)
                        return _W01s[year - _FirstYear];

                    // _FirstYear does not change here, so Array.Resize keeps the existing entries
                    // at their indices and only the new tail is calculated.
                    Array.Resize(ref _W01s, year - _FirstYear + 1);

                    for (int i = _LastYear + 1; i <= year; i++)
                        _W01s[i - _FirstYear] = CalculateWeekOne(i);

                    _LastYear = year;

                    return _W01s[_LastYear - _FirstYear];
                }
            }

            // Another thread cached the year after the first check.
            lock (_syncRoot)
            {
                return _W01s[year - _FirstYear];
            }
        }

        /// <summary>
        /// Week one is the week containing 4 January. Its weekday is mapped to 1–7 and the method
        /// steps back to Monday. For 2005, 4 January is a Tuesday (2), so 1 - 2 = -1 gives 3
        /// January.
        /// </summary>
        private static ShortDate CalculateWeekOne(int year)
        {
            ShortDate jan4 = new ShortDate(year, 1, 4);

            return jan4.AddDays(1 - ((jan4.DayOfWeek == DayOfWeek.Sunday) ? 7 : (int)jan4.DayOfWeek));
        }

        #endregion

        /// <summary>
        /// _W01s[i] holds the week-one Monday of year _FirstYear + i, and its length is _LastYear -
        /// _FirstYear + 1. All three fields are changed only while _syncRoot is held.
        /// </summary>
        private static ShortDate[] _W01s;
        private static int _FirstYear;
        private static int _LastYear;
        private static readonly object _syncRoot;
    }
}
