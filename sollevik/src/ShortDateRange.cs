/*
 * Represents an inclusive span of ShortDate values and classifies it as a single day, a
 * Monday-started seven-day week, a calendar month, quarter or year, or Unknown. Each constructor
 * fixes NumberOfDays and the range type once. That type then steers AddPeriods, the Add* shifters,
 * GetShortDateRangesNotStraddlingMonths and the period tokens of the custom formatter. Static
 * factories build ranges from a basis date plus a day, week, month, quarter or year number, and
 * for most of them 0 selects the period holding the basis date. Equality, hashing and ordering
 * look only at FromDate and ThruDate, and a process-wide dictionary caches captions keyed by those
 * two values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace sollevik
{
	public struct ShortDateRange : IComparable<ShortDateRange>, IEquatable<ShortDateRange>, IFormattable
	{
		/// <summary>
		/// FromDate and ThruDate are both inclusive ends. All four fields are readonly and set once
		/// by a constructor, so every shift, trim or intersection returns a new range.
		/// </summary>
		public readonly ShortDate FromDate;

		public readonly ShortDate ThruDate;

		/// <summary>
		/// Counts both ends, so a range whose ends are equal holds 1 day. The empty results of the
		/// DateRange and sequence constructors, and Zero, hold 0.
		/// </summary>
		public readonly int NumberOfDays;

		/// <summary>
		/// Fixed from the two ends at construction. AddPeriods and the '#' tokens of
		/// ToString(format, provider) dispatch on it.
		/// </summary>
		public readonly eShortDateRangeType ShortDateRangeType;

		public bool Contains(ShortDate date)
		{
			return (date >= FromDate) && (date <= ThruDate);
		}

		public bool Contains(DateTime date)
		{
			ShortDate dateAsShortDate = (ShortDate) date;
			return (dateAsShortDate >= FromDate) && (dateAsShortDate <= ThruDate);
		}

		/// <summary>
		/// True only when the other range lies wholly inside this one; shared end days count as
		/// inside.
		/// </summary>
		public bool Contains(ShortDateRange range)
		{
			return (range.FromDate >= FromDate) && (range.ThruDate <= ThruDate);
		}

		/// <summary>
		/// Checks run in a fixed order and the first match wins. The 7-day test comes before the
		/// year test, so a Monday-started week that crosses New Year is still IsoWeek. A 7-day
		/// range starting on any other weekday is Unknown and never reaches the month tests.
		/// </summary>
		private static eShortDateRangeType GetShortDateRangeType(ShortDate fromDate, ShortDate thruDate, int numberOfDays)
		{
			if (fromDate == thruDate)
			{
				
				return eShortDateRangeType.Day;
				
			}
			
			if (numberOfDays == 7)
			{
				if (fromDate.DayOfWeek == DayOfWeek.Monday)
				{
					return eShortDateRangeType.IsoWeek;
				}
				return eShortDateRangeType.Unknown;
			}

			int fromYear = fromDate.Year;
			int fromMonth = fromDate.Month;
			int fromDay = fromDate.Day;

			int thruYear = thruDate.Year;
			int thruMonth = thruDate.Month;
			int thruDay = thruDate.Day;

			// Month, quarter and year types all need both ends in one calendar year, so anything
			// crossing a year boundary here is Unknown.
			if (fromYear != thruYear)
			{
				return eShortDateRangeType.Unknown;
			}
			if (fromMonth == thruMonth && fromDay == 1 && DateTime.DaysInMonth(thruYear, thruMonth) == thruDay)
			{
				return eShortDateRangeType.Month;
			}
			if (fromMonth == 1 && fromDay == 1 && thruMonth == 12 && thruDay == 31)
			{
				return eShortDateRangeType.Year;
			}
			// Only quarters starting in month 1, 4, 7 or 10 qualify. Day 1 of month 4 through the
			// last day of month 6 is a Quarter, while the same shape from month 2 to month 4 falls
			// through to Unknown.
			switch (fromMonth)
			{
				case 1:
				case 4:
				case 7:
				case 10:
					if (thruMonth == fromMonth + 2 && fromDay == 1 && DateTime.DaysInMonth(thruYear, thruMonth) == thruDay)
					{
						return eShortDateRangeType.Quarter;
					}
					break;
			}
			return eShortDateRangeType.Unknown;
		}

		public ShortDateRange(ShortDate fromDate, ShortDate thruDate)
		{
			
			FromDate = fromDate;

			ThruDate = thruDate;

			// The +1 makes the count inclusive; the classifier below needs this count for its week
			// test.
			NumberOfDays = ThruDate.Subtract(FromDate) + 1;

			ShortDateRangeType = GetShortDateRangeType(fromDate, thruDate, NumberOfDays);

		}

		/// <summary>
		/// numberOfDays includes the start day, so 7 gives the start plus six more days, which is
		/// how the week factories build their ranges.
		/// </summary>
		public ShortDateRange(ShortDate fromDate, int numberOfDays) : this(fromDate, fromDate.AddDays(numberOfDays - 1))
		{
		}
		
		/// <summary>
		/// Input is one or two '-'-separated integers, each handed to the ShortDate int
		/// constructor. A single part gives a one-day range, and a part that is not an integer
		/// makes Int32.Parse throw.
		/// </summary>
		public static ShortDateRange FromYearMonthDayEncoded(string s)
		{
			string[] words = s.Split(new char[]{'-'});

			ShortDate fromDate = new ShortDate(Int32.Parse(words[0]));

			ShortDate thruDate = (words.Length == 1) ? fromDate : new ShortDate(Int32.Parse(words[1]));
			
			return new ShortDateRange(fromDate, thruDate);
		}

		public string GetYearMonthDayEncoded()
		{
			string s = FromDate.ToString("yyyyMMdd");

			// A one-day range writes only its start, which FromYearMonthDayEncoded reads back as a
			// one-day range.
			return (NumberOfDays == 1) ? s : s + "-" + ThruDate.ToString("yyyyMMdd");
		}

		public ShortDateRange(DateRange dateRange)
		{
			// A source starting at or before ShortDate.MinValue yields an empty range pinned at
			// MinValue, with 0 days and type Unknown.
			if (dateRange.From > ShortDate.MinValue)
			{
				FromDate = (ShortDate) dateRange.From;
				ThruDate = (ShortDate) dateRange.Thru;
				
				NumberOfDays = ThruDate.Subtract(FromDate) + 1;

				
				ShortDateRangeType = GetShortDateRangeType(FromDate, ThruDate, NumberOfDays);
			}
			else
			{
				FromDate = ShortDate.MinValue;
				ThruDate = ShortDate.MinValue;
				NumberOfDays = 0;
				ShortDateRangeType = eShortDateRangeType.Unknown;
			}
		}
		
		public ShortDateRange(DateTime fromDate, DateTime thruDate) : this((ShortDate) fromDate, (ShortDate) thruDate)
		{
		}

		/// <summary>
		/// Produces the bounding span from the earliest start to the latest end, so gaps between
		/// the input ranges are included. Calling this() zero-fills every field first, so the
		/// struct may be read inside the loop. The sentinels are set inverted so the first range
		/// replaces both.
		/// </summary>
		public ShortDateRange(IEnumerable<ShortDateRange> allRanges) :this()
		{
			FromDate = ShortDate.MaxValue;
			ThruDate = ShortDate.MinValue;
			NumberOfDays = 0;
			foreach (ShortDateRange range in allRanges)
			{
				if (range.FromDate < FromDate)
				{
					FromDate = range.FromDate;
				}
				if (range.ThruDate > ThruDate)
				{
					ThruDate = range.ThruDate;
				}
			}
			// A start still at MaxValue means no range moved it, as with an empty sequence; the
			// result is then pinned at MinValue with 0 days.
			if (FromDate != ShortDate.MaxValue)
			{
				NumberOfDays = ThruDate.Subtract(FromDate) + 1;

				
				ShortDateRangeType = GetShortDateRangeType(FromDate, ThruDate, NumberOfDays);
			}
			else
			{
				FromDate = ShortDate.MinValue;
				ThruDate = ShortDate.MinValue;
				ShortDateRangeType = eShortDateRangeType.Unknown;
			}
		}

		public string GetFormattedCaption(string captionFormat)
		{
			// Format item 0 is the range itself, so a caption format such as "{0:P#}" is routed
			// through ToString(format, provider), while items 1 and 2 use ShortDate formatting.
			return string.Format(captionFormat, this, FromDate, ThruDate);
		}

		public ShortDateRange GetIntersectionWith(ShortDateRange range)
		{
			// The overlap runs from the later start to the earlier end. If those cross, the ranges
			// are disjoint and Zero is returned.
			ShortDate startDate = (FromDate >= range.FromDate) ? FromDate : range.FromDate;
			ShortDate endDate = (ThruDate <= range.ThruDate) ? ThruDate : range.ThruDate;
			if (endDate < startDate)
			{
				return Zero;
			}
			return new ShortDateRange(startDate, endDate);
		}

		public bool IntersectsWith(ShortDateRange dateRange)
		{
			// Relies on Zero having 0 days. Ranges that touch on a single shared day intersect
			// with 1 day.
			return GetIntersectionWith(dateRange).NumberOfDays > 0;
		}


		/// <summary>
		/// Cache shared by every range for the life of the process, keyed through Equals and
		/// GetHashCode on the two ends only, and never emptied.
		/// </summary>
		private static Dictionary<ShortDateRange, string> _captions = new Dictionary<ShortDateRange, string>();

		public string GetDateCaption(bool UseISOWeeks)
		{
			string text;
			// The key is the range alone, so the caption stored on the first call for a range is
			// what later calls return.
			if (!_captions.TryGetValue(this, out text))
			{
				// The caption depends on length alone. 7 days gives the IsoWeek text or the start
				// date, 1 day gives the start date, and any other length gives the start's
				// abbreviated month and year.
				if (NumberOfDays == 7)
				{
					if (UseISOWeeks)
					{
						IsoWeek isoWeek = new IsoWeek(FromDate);
						text = isoWeek.ToString();
					}
					else
					{
						text = FromDate.ToString("d");
					}
				}
				else if (NumberOfDays == 1)
				{
					text = FromDate.ToString("d");
				}
				else
				{
					text = FromDate.ToString("MMM yyyy");
				}
				_captions[this] = text;
			}
			return text;
		}


		public ShortDateRange TrimEnd(ShortDate maxDate)
		{
			ShortDate thruDate = (ThruDate > maxDate) ? maxDate : ThruDate;
			return new ShortDateRange(FromDate, thruDate);
		}


		public ShortDateRange TrimStart(ShortDate minDate)
		{
			ShortDate fromDate = (FromDate < minDate) ? minDate : FromDate;
			return new ShortDateRange(fromDate, ThruDate);
		}

		/// <summary>
		/// Clamps both ends into minDate..maxDate and rebuilds, so the type is reclassified.
		/// Trimming a full month to a 7-day span that starts on a Monday yields IsoWeek.
		/// </summary>
		public ShortDateRange Trim(ShortDate minDate, ShortDate maxDate)
		{
			ShortDate fromDate = (FromDate < minDate) ? minDate : FromDate;
			ShortDate thruDate = (ThruDate > maxDate) ? maxDate : ThruDate;
			return new ShortDateRange(fromDate, thruDate);
		}

		[Obsolete("Use Trim() instead")]
		public ShortDateRange GetClippedRange(ShortDate minDate, ShortDate maxDate)
		{
			ShortDate fromDate = (FromDate < minDate) ? minDate : FromDate;
			ShortDate thruDate = (ThruDate > maxDate) ? maxDate : ThruDate;
			return new ShortDateRange(fromDate, thruDate);
		}

		public DateRange GetDateRange()
		{
			return new DateRange(FromDate, ThruDate);
		}

		/// <summary>
		/// Builds the leadInDays days just before fromDate, leaving fromDate itself out: leadInDays
		/// 3 gives fromDate-3 through fromDate-1.
		/// </summary>
		public static ShortDateRange FromLeadInDays(ShortDate fromDate, int leadInDays)
		{
			ShortDate thruDate = fromDate.AddDays(-1);
			fromDate = fromDate.AddDays(-leadInDays);
			return new ShortDateRange(fromDate, thruDate);
		}

		private static ShortDate AddYears(ShortDate date, int nYears)
		{
			if (nYears == 0)
			{
				return date;
			}
			int year = date.Year + nYears;
			int month = date.Month;
			int day = date.Day;
			if (month == 2 && day == 29)
			{
				int lastDayOfFeb = DateTime.DaysInMonth(year, 2);
				if (day > lastDayOfFeb)
				{
					day = lastDayOfFeb;
				}
			}
			return new ShortDate(year, month, day);
		}

		/// <summary>
		/// Moves by whole periods of the range's own type; Unknown ranges throw ArgumentException.
		/// </summary>
		public ShortDateRange AddPeriods(int nPeriods)
		{
			switch (ShortDateRangeType)
			{
				case eShortDateRangeType.Day:
					return AddDays(nPeriods);
				case eShortDateRangeType.IsoWeek:
					return AddWeeks(nPeriods);
				case eShortDateRangeType.Month:
					return AddMonths(nPeriods);
				case eShortDateRangeType.Quarter:
					return AddQuarters(nPeriods);
				case eShortDateRangeType.Year:
					return AddYears(nPeriods);
			}
			throw new ArgumentException($"AddPeriods cannot determine the type of period for {ToString()}");
		}

		public ShortDateRange AddDays(int nDays)
		{
			// Shifting both ends by the same count keeps the length, and the new constructor call
			// reclassifies the type.
			return new ShortDateRange(FromDate.AddDays(nDays), ThruDate.AddDays(nDays));
		}

		public ShortDateRange AddWeeks(int nWeeks)
		{
			return new ShortDateRange(FromDate.AddWeeks(nWeeks), ThruDate.AddWeeks(nWeeks));
		}

		public ShortDateRange AddMonths(int nMonths)
		{
			// For a full month the end is rebuilt as the day before one month after the new start,
			// rather than being shifted. The result therefore spans the target month's own length.
			if (ShortDateRangeType == eShortDateRangeType.Month)
			{
				ShortDate fromMonth = FromDate.AddMonths(nMonths);
				return new ShortDateRange(fromMonth, fromMonth.AddMonths(1).AddDays(-1));
			}
			return new ShortDateRange(FromDate.AddMonths(nMonths), ThruDate.AddMonths(nMonths));
		}

		public ShortDateRange AddQuarters(int nQuarters)
		{
			// Same rebuilding as for months, using three months for a full quarter.
			if (ShortDateRangeType == eShortDateRangeType.Quarter)
			{
				ShortDate fromQuarter = FromDate.AddQuarters(nQuarters);
				return new ShortDateRange(fromQuarter, fromQuarter.AddMonths(3).AddDays(-1));
			}
			return new ShortDateRange(FromDate.AddQuarters(nQuarters), ThruDate.AddQuarters(nQuarters));
		}

		public ShortDateRange AddYears(int nYears)
		{
			// ISO weeks move by 52 weeks per year, so they stay Monday-started. Every other type
			// moves by 12 months per year through AddMonths, which keeps full months whole. nYears
			// 2 gives 104 weeks or 24 months.
			if (ShortDateRangeType == eShortDateRangeType.IsoWeek)
			{
				return AddWeeks(52 * nYears);
			}
			return AddMonths(12 * nYears);
		}


		/// <summary>
		/// Each yielded week starts at the value from FromDate.GetMonday() and steps 7 days. The
		/// loop runs while a week starts on or before ThruDate, so the first and last weeks may
		/// extend past the range. A 0-day range yields nothing.
		/// </summary>
		public IEnumerable<ShortDateRange> GetWeeksCoveringRange()
		{
			if (NumberOfDays != 0)
			{
				for (ShortDate monday = FromDate.GetMonday(); monday <= ThruDate; monday = monday.AddDays(7))
				{
					yield return new ShortDateRange(monday, monday.AddDays(6));
				}
			}
		}

		/// <summary>
		/// Because this is an iterator, the ArgumentException for a non-IsoWeek range is thrown
		/// when enumeration starts, not at the call.
		/// </summary>
		public IEnumerable<ShortDateRange> GetShortDateRangesNotStraddlingMonths()
		{
			if (this.ShortDateRangeType != eShortDateRangeType.IsoWeek)
			{
				throw new ArgumentException();
			}
			int fromMonth = this.FromDate.Month;
			if (fromMonth == this.ThruDate.Month)
			{
				yield return this;
				yield break;
			}
			// A 7-day range can touch at most two months, so splitting at the first of ThruDate's
			// month gives both pieces, for example 3 days in the old month and 4 in the new.
			ShortDate firstOfThruMonth = this.ThruDate.GetFirstOfMonth();
			ShortDate lastOfFromMonth = firstOfThruMonth.AddDays(-1);
			yield return new ShortDateRange(this.FromDate, lastOfFromMonth);
			yield return new ShortDateRange(firstOfThruMonth, this.ThruDate);
		}

		/// <summary>
		/// dayNumber 0 returns basisDate itself. Otherwise it is a 1-based day of basisDate's year,
		/// and numbers past the year's length roll into the next year: 366 in a non-leap year gives
		/// 1 January of the following year.
		/// </summary>
		public static ShortDateRange FromDay(ShortDate basisDate, int dayNumber)
		{
			if (dayNumber < 0)
			{
				throw new ArgumentException(string.Format("bad dayNumber = {0}", dayNumber));
			}
			if (dayNumber == 0)
			{
				return new ShortDateRange(basisDate, basisDate);
			}
			DateTime firstDayOfYear = new DateTime(basisDate.Year, 1, 1);
			DateTime date = firstDayOfYear.AddDays((double)(dayNumber - 1));
			return new ShortDateRange(date, date);
		}

		public static ShortDateRange FromIsoWeek(ShortDate basisDate, int weekNumber)
		{
			if (weekNumber < 0)
			{
				throw new ArgumentException(string.Format("bad weekNumber = {0}", weekNumber));
			}
			// Week 0 means the 7 days starting at basisDate.GetMonday().
			if (weekNumber == 0)
			{
				ShortDate monday1 = basisDate.GetMonday();
				return new ShortDateRange(monday1, 7);
			}
			ShortDate monday2 = IsoWeek.WeekOne(basisDate.Year);
			// Week n starts (n-1)*7 days after the Monday from IsoWeek.WeekOne, so week 3 starts
			// 14 days later.
			ShortDate monday3 = monday2.AddDays((weekNumber - 1) * 7);
			return new ShortDateRange(monday3, 7);
		}


		public static ShortDateRange FromMonth(ShortDate basisDate, int monthNumber)
		{
			if (monthNumber < 0)
			{
				throw new ArgumentException(string.Format("bad monthNumber = {0}", monthNumber));
			}
			int year = basisDate.Year;
			int month;
			if (monthNumber == 0)
			{
				month = basisDate.Month;
			}
			else
			{
				// Numbers above 12 carry into later years: 14 gives month 2 of the following year,
				// and 25 gives month 1 two years on.
				while (monthNumber > 12)
				{
					year++;
					monthNumber -= 12;
				}
				month = monthNumber;
			}
			DateTime firstDayOfMonth = new DateTime(year, month, 1);
			int numberOfDays = DateTime.DaysInMonth(year, month);
			DateTime lastDayOfMonth = new DateTime(year, month, numberOfDays);
			return new ShortDateRange(firstDayOfMonth, lastDayOfMonth);
		}

		public static ShortDateRange FromMonthByOffset(ShortDate basisDate, int monthOffset)
		{
			int year = basisDate.Year;
			int month = basisDate.Month;
			if (monthOffset != 0)
			{
				int monthNumber = month + monthOffset;
				// Totals below 1 borrow years: month 2 with offset -3 gives -1, which becomes
				// month 11 of the previous year. Totals above 12 carry forward the same way.
				for (; monthNumber < 1; monthNumber += 12)
				{
					year--;
				}
				while (monthNumber > 12)
				{
					year++;
					monthNumber -= 12;
				}
				month = monthNumber;
			}
			DateTime firstDayOfMonth = new DateTime(year, month, 1);
			int numberOfDays = DateTime.DaysInMonth(year, month);
			DateTime lastDayOfMonth = new DateTime(year, month, numberOfDays);
			return new ShortDateRange(firstDayOfMonth, lastDayOfMonth);
		}

		public static ShortDateRange FromQuarter(ShortDate basisDate, int quarterNumber)
		{
			if (quarterNumber < 0)
			{
				throw new ArgumentException(string.Format("bad quarterNumber = {0}", quarterNumber));
			}
			int year = basisDate.Year;
			int quarterOffset;
			if (quarterNumber == 0)
			{
				// Quarter 0 is the one holding basisDate: month 5 gives (5-1)/3 = 1, so the
				// quarter runs from month 4 through month 6.
				quarterOffset = (basisDate.Month - 1) / 3;
			}
			else
			{
				quarterOffset = quarterNumber - 1;
			}
			// Quarter numbers above 4 push fromMonth past 12 (5 gives 13), which the DateTime
			// constructor rejects with ArgumentOutOfRangeException.
			int fromMonth = 1 + quarterOffset * 3;
			int thruMonth = fromMonth + 2;
			DateTime firstDayOfQuarter = new DateTime(year, fromMonth, 1);
			int numberOfDays = DateTime.DaysInMonth(year, thruMonth);
			DateTime lastDayOfQuarter = new DateTime(year, thruMonth, numberOfDays);
			return new ShortDateRange(firstDayOfQuarter, lastDayOfQuarter);
		}

		public static ShortDateRange FromMTD(ShortDate thruDate)
		{
			// Runs from day 1 of thruDate's month through thruDate, so on day 1 it is a single day
			// classified as Day.
			ShortDate fromDate = new ShortDate(thruDate.Year, thruDate.Month, 1);
			return new ShortDateRange(fromDate, thruDate);
		}

		public static ShortDateRange FromYTD(ShortDate thruDate)
		{
			ShortDate fromDate = new ShortDate(thruDate.Year, 1, 1);
			return new ShortDateRange(fromDate, thruDate);
		}

		public static ShortDateRange FromYear(ShortDate basisDate, int year)
		{
			if (year < 0)
			{
				throw new ArgumentException(string.Format("bad year = {0}", year));
			}
			// Year 0 selects basisDate's year. Any other value is taken as a literal year, and
			// values above 9999 make DateTime throw.
			if (year == 0)
			{
				year = basisDate.Year;
			}
			DateTime firstDayOfYear = new DateTime(year, 1, 1);
			DateTime lastDayOfYear = new DateTime(year, 12, 31);
			return new ShortDateRange(firstDayOfYear, lastDayOfYear);
		}

		public static ShortDateRange FromIsoWeek(IsoWeek week)
		{
			ShortDate monday = week.Date;
			return new ShortDateRange(monday, 7);
		}

		/// <summary>
		/// Returns 0 unless the range starts on day 1 and ends on the last day of the month two
		/// after its start, within one year. ToString reads it only for Quarter ranges, where
		/// fromMonth is 1, 4, 7 or 10: fromMonth 7 gives 1 + 6/3 = 3.
		/// </summary>
		private int QuarterNumber
		{
			get
			{
				int fromYear = FromDate.Year;
				int thruYear = ThruDate.Year;
				if (fromYear != thruYear)
				{
					return 0;
				}
				int fromDay = FromDate.Day;
				if (fromDay != 1)
				{
					return 0;
				}
				int thruDay = ThruDate.Day;
				int thruMonth = ThruDate.Month;
				int thruDaysInMonth = DateTime.DaysInMonth(ThruDate.Year, ThruDate.Month);
				if (thruDay != thruDaysInMonth)
				{
					return 0;
				}
				int fromMonth = FromDate.Month;
				if (thruMonth != fromMonth + 2)
				{
					return 0;
				}
				return 1 + (fromMonth - 1) / 3;
			}
		}

		private int IsoWeekNumber
		{
			get
			{
				// Week one of the following year is tried first, so a late-December FromDate that
				// already lies in the next ISO year counts from that year's week one and gets week
				// 1.
				ShortDate weekOne = IsoWeek.WeekOne(FromDate.Year + 1);
				if (FromDate < weekOne)
				{
					weekOne = IsoWeek.WeekOne(FromDate.Year);
				}
				TimeSpan difference = ((DateTime) FromDate).Subtract(weekOne);
				// This counts whole weeks from week one of the ISO year holding FromDate. A FromDate 14 days
				// after that Monday gives week 3.
				int weekOffset = (int)difference.TotalDays / 7;
				return 1 + weekOffset;
			}
		}

		/// <summary>
		/// 1-based day of the year for Day ranges and 0 for any other type; the first day of month
		/// 2 gives 1 + 31 = 32.
		/// </summary>
		private int DayNumber
		{
			get
			{
				if (ShortDateRangeType != eShortDateRangeType.Day)
				{
					return 0;
				}
				TimeSpan difference = ((DateTime) FromDate).Subtract(new DateTime(FromDate.Year, 1, 1));
				int dayOffset = (int)difference.TotalDays;
				return 1 + dayOffset;
			}
		}

		public ShortDate GetDayOfWeek(DayOfWeek weekDay)
		{
			// Works for any 7-day range, not only Monday-started ones, because the offset is taken
			// from FromDate's own weekday.
			if (NumberOfDays == 7)
			{
				// Days forward from FromDate, wrapped into 0..6. A range starting on Wednesday (3)
				// asked for Monday (1) gives -2 + 7 = 5, the sixth day of the range.
				int nDays = (int)weekDay - (int)FromDate.DayOfWeek;
				if (nDays < 0)
				{
					nDays += 7;
				}
				return FromDate.AddDays(nDays);
			}
			throw new ApplicationException("GetDayOfWeek can only be called on week-based date ranges.");
		}

		/// <summary>
		/// Tries all seven starting weekdays against all seven requested weekdays. Each result must
		/// have the requested weekday and lie inside the range.
		/// </summary>
		public static bool TestGetDayOfWeek()
		{
			ShortDate fromDate = new ShortDate(2016, 1, 1);
			for (int day = 0; day < 7; day++)
			{
				ShortDate fromDate2 = fromDate.AddDays(day);
				ShortDateRange range = new ShortDateRange(fromDate2, 7);
				for (DayOfWeek weekDay = DayOfWeek.Sunday; weekDay <= DayOfWeek.Saturday; weekDay = (DayOfWeek)((int)weekDay + 1))
				{
					ShortDate date = range.GetDayOfWeek(weekDay);
					if (date.DayOfWeek != weekDay)
					{
						return false;
					}
					if (!range.Contains(date))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Every field is at its default, so NumberOfDays is 0. GetIntersectionWith returns this
		/// value for disjoint ranges.
		/// </summary>
		public static readonly ShortDateRange Zero = default(ShortDateRange);

		public override int GetHashCode()
		{
			// Only FromDate feeds the hash. Equal ranges still hash alike, while ranges sharing a
			// start but not an end share a hash.
			return FromDate.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return obj is ShortDateRange && obj != null && Equals((ShortDateRange) obj);
		}

		public bool Equals(ShortDateRange other)
		{
			return FromDate.Equals(other.FromDate) && ThruDate.Equals(other.ThruDate);
		}

		public static bool operator ==(ShortDateRange x, ShortDateRange y)
		{
			// object.Equals boxes both values and ends in the Equals(object) override, which
			// compares the two ends.
			return Equals(x, y);
		}

		public static bool operator !=(ShortDateRange x, ShortDateRange y)
		{
			return !(x == y);
		}

		public IEnumerable<ShortDate> GetDates()
		{
			// Yields NumberOfDays consecutive dates from FromDate, and nothing for an empty range.
			for (int nDays = 0; nDays < NumberOfDays; nDays++)
			{
				yield return FromDate.AddDays(nDays);
			}
		}


		// ----------------------------------------------------------------
		// IComparable
		// ----------------------------------------------------------------


		public int CompareTo(ShortDateRange other)
		{
			// Orders by start, then by end, so a shorter range sorts before a longer one with the
			// same start. The result is 0 exactly when Equals is true.
			if (FromDate != other.FromDate)
			{
				return FromDate.CompareTo(other.FromDate);
			}
			return ThruDate.CompareTo(other.ThruDate);
		}

		// ----------------------------------------------------------------
		// IFormattable
		// ----------------------------------------------------------------

		public string ToString(string format, IFormatProvider formatProvider)
		{
			// A null or empty format falls back to the "start - end" form of ToString().
			if (string.IsNullOrEmpty(format))
			{
				return ToString();
			}
			string intervalPrefix;
			int periodNumber;
			// Prefix and number are worked out only when the format contains '#', since only the
			// "#", "p#" and "P#" tokens use them. A Quarter range for quarter 3 gives "q" and 3,
			// so "P#" renders "Q3".
			if (format.IndexOf('#') >= 0)
			{
				switch (ShortDateRangeType)
				{
					case eShortDateRangeType.Day:
						intervalPrefix = "d";
						periodNumber = DayNumber;
						break;
					case eShortDateRangeType.IsoWeek:
						intervalPrefix = "w";
						periodNumber = IsoWeekNumber;
						break;
					case eShortDateRangeType.Month:
						intervalPrefix = "m";
						periodNumber = FromDate.Month;
						break;
					case eShortDateRangeType.Quarter:
						intervalPrefix = "q";
						periodNumber = QuarterNumber;
						break;
					case eShortDateRangeType.Year:
						intervalPrefix = "y";
						periodNumber = FromDate.Year;
						break;
					case eShortDateRangeType.Unknown:
					default:
						intervalPrefix = "?";
						periodNumber = 0;
						break;
				}
			}
			else
			{
				intervalPrefix = string.Empty;
				periodNumber = 0;
			}
			// At each position the tokens are tried first to last and the first match wins. So
			// "p#" beats "#", and for each letter the longer token comes first, so "yyyy" is taken
			// whole rather than as two "yy".
			string[] formats = new string[23]
			{
				"p#", "yyyy", "yy", "mmmm", "mmm", "mm", "m", "dddd", "ddd", "dd",
				"d", "#", "P#", "YYYY", "YY", "MMMM", "MMM", "MM", "M", "DDDD",
				"DDD", "DD", "D"
			};
			StringBuilder sb = new StringBuilder();
			int nChars;
			// On a match i advances by the token length through nChars. Otherwise one character is
			// copied as is, i advances by the inner i++, and nChars stays 0.
			for (int i = 0; i < format.Length; i += nChars)
			{
				nChars = 0;
				string replacement = null;
				string[] array = formats;
				foreach (string subformat in array)
				{
					replacement = ReplaceSubstring(format, i, subformat, intervalPrefix, periodNumber);
					if (replacement != null)
					{
						nChars = subformat.Length;
						break;
					}
				}
				if (replacement == null)
				{
					sb.Append(format[i]);
					i++;
				}
				else
				{
					sb.Append(replacement);
				}
			}
			return sb.ToString();
		}

		private string ReplaceSubstring(string s, int offset, string subformat, string prefix, int periodNumber)
		{
			for (int i = 0; i < subformat.Length; i++)
			{
				// Returns null when the token does not match here, including when it would run
				// past the end of the format.
				if (offset + i >= s.Length || s[offset + i] != subformat[i])
				{
					return null;
				}
			}
			string longFormat = null;
			// An uppercase token upper-cases its final text. "M" and "D" map like "m" and "d", so
			// they differ only in case.
			bool isUpper = char.IsUpper(subformat.First());
			switch (subformat)
			{
				case "#":
					return periodNumber.ToString();
				case "p#":
					return prefix + periodNumber;
				case "P#":
					return prefix.ToUpper() + periodNumber;
				case "YY":
					longFormat = "yy";
					break;
				case "YYYY":
					longFormat = "yyyy";
					break;
				case "m":
				case "M":
					// Lowercase m tokens map to M because lowercase m means minutes in .NET custom
					// formats. A one-letter format string is read as a standard format, so '%'
					// forces the custom month or day number.
					longFormat = "%M";
					break;
				case "mm":
					longFormat = "MM";
					break;
				case "mmm":
					longFormat = "MMM";
					break;
				case "mmmm":
					longFormat = "MMMM";
					break;
				case "d":
				case "D":
					longFormat = "%d";
					break;
				case "DD":
					longFormat = "dd";
					break;
				case "DDD":
					longFormat = "ddd";
					break;
				case "DDDD":
					longFormat = "dddd";
					break;
				// Unlisted tokens such as "yyyy", "MMM" or "ddd" pass through unchanged as .NET
				// custom formats.
				default:
					longFormat = subformat;
					break;
			}
			string text = FromDate.ToString(longFormat);
			string toString = ThruDate.ToString(longFormat);
			// Start and end are rendered separately and joined with '-' only when they differ. So
			// "mmm" on a Month range gives one month name, while on a Quarter it gives the first
			// and last month names, such as "Jan-Mar".
			string stringValue = ((!(text == toString)) ? (text + "-" + toString) : text);
			if (isUpper)
			{
				stringValue = stringValue.ToUpper();
			}
			return stringValue;
		}

		#region Overrides of ValueType

		public override string ToString()
		{
			return string.Format("{0:d} - {1:d}", FromDate, ThruDate);
		}

		#endregion
	}
}
