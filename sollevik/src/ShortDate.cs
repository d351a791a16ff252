/*
 * Stores a calendar date as an unsigned 16-bit count of days since 1 January 1900, with no time of
 * day. Building from a DateTime, adding days and adding months all clamp the resulting count to
 * 0..65535, so out-of-span results collapse to MinValue or MaxValue. Comparison, equality and
 * hashing use only the day count. Calendar parts, day of week and formatting come from converting
 * back to DateTime. An integer and a string in yyyyMMdd form give compact round trips.
 */
using System;

namespace sollevik
{
	public struct ShortDate : IComparable<ShortDate>, IComparable,IEquatable<ShortDate>,IFormattable,IExcelAutoFormat
	{
		/// <summary>
		/// The value counts days since Date0: 0 is MinValue, and 65535, about 179 years later, is
		/// MaxValue.
		/// </summary>
		public readonly ushort DayOffset;
		private static DateTime Date0 = new DateTime(1900, 1, 1).AddDays(0);
		public static readonly ShortDate MinValue = new ShortDate((ushort)0);
		public static readonly ShortDate MaxValue = new ShortDate((ushort)65535);

		public DayOfWeek DayOfWeek { get { return ((DateTime)this).DayOfWeek; } }
		public ShortDate GetMonday()
		{
			// Weeks run Monday to Sunday here, so Sunday steps back six days to the Monday before
			// it.
			switch (DayOfWeek)
			{
				case DayOfWeek.Monday: return this;
				case DayOfWeek.Tuesday: return AddDays(-1);
				case DayOfWeek.Wednesday: return AddDays(-2);
				case DayOfWeek.Thursday: return AddDays(-3);
				case DayOfWeek.Friday: return AddDays(-4);
				case DayOfWeek.Saturday: return AddDays(-5);
				case DayOfWeek.Sunday: return AddDays(-6);
				default:
					throw new ArgumentException();
			}
		}

		/// <param name="date">Date to be advanced to the following Monday through Friday</param>
		public static ShortDate GetNextWeekday(ShortDate date)
		{
			// Friday, Saturday and Sunday all give the following Monday, and every other day gives
			// the next day.
			ShortDate DayAfter = date.AddDays(1);
			if(DayAfter.DayOfWeek == DayOfWeek.Saturday)
			{
				return DayAfter.AddDays(2);
			}
			else if(DayAfter.DayOfWeek == DayOfWeek.Sunday)
			{
				return DayAfter.AddDays(1);
			}
			else
			{
				return DayAfter;
			}
		}


		public static ShortDate Min(ShortDate a, ShortDate b)
		{
			return a < b ? a : b;
		}
		public static ShortDate Max(ShortDate a, ShortDate b)
		{
			return a > b ? a : b;
		}

		public ShortDate GetFirstOfMonth()
		{
			DateTime dt = new DateTime(this.Year, this.Month, 1);
			return (ShortDate)dt;
		}

		


		public ShortDate(DateTime date)
			: this(GetOffset(date))
		{
		}
		public ShortDate(ushort DayOffset)
		{
			this.DayOffset = DayOffset;
		}

		private static ushort GetOffset(DateTime date)
		{
			// TimeSpan.Days truncates toward zero, which drops any time of day. For example, 2
			// January 1900 at 18:00 gives 1.
			int dst = date.Subtract(Date0).Days;
			if (dst < 0) return 0;
			if (dst > 65535) return 65535;
			return (ushort)dst;
		}

		public int Day { get { return ((DateTime)this).Day; } }
		public int Month { get { return ((DateTime)this).Month; } }
		public int Year { get { return ((DateTime)this).Year; } }





		public ShortDate AddDays(int days)
		{
			if (days == 0) return this;
			// The sum is done in int before clamping, so large or negative steps stop at the ends
			// instead of wrapping the ushort.
			days += DayOffset;
			if (days < 0) days = 0;
			else if (days > 65535) days = 65535;
			return new ShortDate((ushort)days);
		}
		public ShortDate AddWeeks(int nWeeks)
		{
			return AddDays(nWeeks * 7);
		}
		public ShortDate AddMonths(int nMonths)
		{
			if (nMonths == 0) return this;
			// Going through DateTime respects month lengths: 31 January plus one month gives the
			// last day of February, and the result is clamped on the way back.
			return (ShortDate)((DateTime)this).AddMonths(nMonths);
		}
		public ShortDate AddQuarters(int nQuarters)
		{
			if (nQuarters == 0) return this;
			return this.AddMonths(3 * nQuarters);
		}
		public ShortDate AddYears(int nYears)
		{
			return this.AddMonths(nYears * 12);
		}

		public int Subtract(ShortDate date)
		{
			// This is a signed day difference, so the earlier date minus a date 30 days later
			// gives -30.
			return (1 * this.DayOffset) - date.DayOffset;
		}


		public int yyyyMMdd
		{
			get
			{
				DateTime d = this;
				// For example, 5 March 2024 gives 20240305.
				return d.Year * 10000 + d.Month * 100 + d.Day;
			}
		}
		public ShortDate(int yyyy, int MM, int dd)
			: this(new DateTime(yyyy, MM, dd))
		{
		}
		public ShortDate(int yyyyMMdd)
			: this(new DateTime(yyyyMMdd / 10000, (yyyyMMdd / 100) % 100, yyyyMMdd % 100))
		{
		}

		public static implicit operator DateTime(ShortDate val)
		{
			return Date0.AddDays((int)val.DayOffset);
		}
		public static explicit operator ShortDate(DateTime val)
		{
			return new ShortDate(val);
		}

		public static bool operator ==(ShortDate x, ShortDate y)
		{
			return (x.DayOffset == y.DayOffset);
		}
		public static bool operator !=(ShortDate x, ShortDate y)
		{
			return (x.DayOffset != y.DayOffset);
		}
		public static bool operator <(ShortDate x, ShortDate y)
		{
			return x.DayOffset < y.DayOffset;
		}
		public static bool operator >(ShortDate x, ShortDate y)
		{
			return x.DayOffset > y.DayOffset;
		}
		public static bool operator <=(ShortDate x, ShortDate y)
		{
			return x.DayOffset <= y.DayOffset;
		}
		public static bool operator >=(ShortDate x, ShortDate y)
		{
			return x.DayOffset >= y.DayOffset;
		}

		#region Object-type members.
		#region IEquatable<ShortDate> Members

		public bool Equals(ShortDate other)
		{
			return this.DayOffset == other.DayOffset;
		}

		#endregion
		public override bool Equals(object obj)
		{
			if (!(obj is ShortDate))
			{
				return false;
			}
			ShortDate theOther = (ShortDate)obj;
			return this.DayOffset == theOther.DayOffset;
		}


		public override int GetHashCode()
		{
			return this.DayOffset;
		}

		#endregion


		#region IComparable<ShortDate> Members

		public int CompareTo(ShortDate other)
		{
			return this.DayOffset.CompareTo(other.DayOffset);
		}

		#endregion

		#region IComparable Members

		int IComparable.CompareTo(object obj)
		{
			var tgt = obj as ShortDate?;
			// A null or non-ShortDate argument returns -1, placing this instance before it.
			if (tgt == null) return -1;
			return CompareTo(tgt.Value);
		}

		#endregion



		#region IFormattable Members

		public string ToRoundTripString()
		{
			// Pairs with FromRoundTripString, which parses the same eight-digit pattern exactly
			// and throws FormatException on any other shape.
			return ToString("yyyyMMdd");
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			return ((DateTime)this).ToString(format, formatProvider);
		}

		#endregion

		#region IFormattable Members

		public string ToString(string format)
		{
			return ToString(format, null);
		}

		public override string ToString()
		{
			return ToString("d");
		}
		#endregion

		/// <summary>
		/// These are rebuilt from the local clock's date each time they are read.
		/// </summary>
		public static ShortDate Yesterday { get { return (ShortDate)DateTime.Today.AddDays(-1); } }
		public static ShortDate Today { get { return (ShortDate)DateTime.Today; } }
		public static ShortDate Tomorrow { get { return (ShortDate)DateTime.Today.AddDays(1); } }
		#region IExcelAutoFormat Members
		public object GetExcelAutoFormattedValue()
		{
			return (DateTime)this;
		}
		#endregion

		public static ShortDate FromRoundTripString(string str)
		{
			var x = DateTime.ParseExact(str, "yyyyMMdd", null);
			return (ShortDate)x;
		}
	}
}
