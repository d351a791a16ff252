using System;
using System.Globalization;

namespace sollevik
{
	public static class DateTimeExtensions
	{
		public static DateTime GetSaturdayOfThisWeek(this DateTime Source)
		{
			// Saturday minus the current day is 0 to 6, so this always moves forward; Sunday gets
			// +6.
			DayOfWeek dow = (DayOfWeek)(DayOfWeek.Saturday - Source.DayOfWeek);

			return Source.AddDays((int)dow);
		}

		public static bool IsInTheSameMinuteAs(this DateTime x, DateTime y)
		{
			// 600000000 ticks is one minute, so both values are floored to whole minutes.
			return (x.Ticks / 600000000L) == (y.Ticks / 600000000L);
		}



		public static DateTime GetMondayOfThisWeek(this DateTime Source)
		{
			// This can be negative: Sunday gets +1, the following Monday, and Saturday gets -5.
			// GetPriorMonday moves Sunday back 6 instead.
			DayOfWeek dow = (DayOfWeek)(DayOfWeek.Monday - Source.DayOfWeek);

			return Source.AddDays((int)dow);
		}

		public static DateTime GetPriorMonday(this DateTime Source)
		{
			int DayDiff = (int)Source.DayOfWeek - (int)DayOfWeek.Monday;
			if (DayDiff < 0)
				DayDiff += 7;
			return Source.AddDays(-DayDiff);
		}


		public static DateTime GetFirstDayOfMonth(this DateTime source)
		{
			return new DateTime(source.Year, source.Month, 1);
		}

		public static DateTime GetLastDayOfMonth(this DateTime Source)
		{
			// .net Datetime has a MaxValue and can't compute a day after the max Value
			if (Source >= DateTime.MaxValue) return Source;
			return new DateTime(Source.Year, Source.Month, 1).AddMonths(1).AddDays(-1);
		}

		public static int GetWeekOfYear(this DateTime Source, DayOfWeek FirstDayOfWeek)
		{
			GregorianCalendar cal = new GregorianCalendar();

			// There are many different ways to get the "week of the year"
			// This function was added for display purposes for a field with values between 1 and 6.
			// So it doesn't really matter if the first day of the year is actually week 0 or 1.
			return cal.GetWeekOfYear(Source, CalendarWeekRule.FirstDay, FirstDayOfWeek);
		}

		public static DateTime GetTimeWithoutSecondsOrMilliseconds(this DateTime src)
		{
			int TSeconds = (src.Second * 1000) + src.Millisecond;
			return src.AddMilliseconds(-TSeconds).AddTicks(-(src.Ticks % TimeSpan.TicksPerMillisecond));
		}

		public static DateTime GetEndOfDay(this DateTime src)
		{
			DateTime dt = src.Date;
			// The last instant is 3 ms before midnight, 23:59:59.997.
			return dt.AddDays(1).AddMilliseconds(-3);
		}
	}
}
