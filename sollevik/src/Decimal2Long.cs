/*
 * Holds a currency amount as a signed 64-bit count of hundredths, so 12.34 is stored as 1234. A
 * decimal is rounded into that form once, in the constructor. Addition, subtraction and integer
 * multiplication then work on the raw counts and throw OverflowException past the long range.
 * Comparison, equality and hashing all use the raw count, and conversion back to decimal divides
 * by 100. FromRawValue and GetRawValue move the count to and from storage without rounding.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik
{
	/// <summary>
	/// Used for currency amounts.
	/// </summary>
	public struct Decimal2Long : IComparable<Decimal2Long>, IEqualityComparer<Decimal2Long>,IComparable,IFormattable,IConvertible
	{
		public static Decimal2Long Zero;

		public static Decimal2Long MinValue;

		public static Decimal2Long MaxValue;

		/// <summary>
		/// These bounds hold the long range as decimals, for the constructor's check of the scaled
		/// value.
		/// </summary>
		private static decimal MinDecimal;

		private static decimal MaxDecimal;

		/// <summary>
		/// GetRawValue is intended to be used to get the value in order to save to SQL.
		/// </summary>
		/// <returns></returns>
		internal long RawValue;

		public long GetRawValue()
		{
			return RawValue;
		}

		/// <summary>
		/// FromRawValue is intended to be used to create a Decimal2 object from a value saved in SQL.
		/// </summary>
		/// <returns></returns>
		public static Decimal2Long FromRawValue(long RawValue)
		{
			// The count is taken as given, with no rounding or range check.
			Decimal2Long dec2 = new Decimal2Long();
			dec2.RawValue = RawValue;
			return dec2;
		}

		public Decimal2Long(decimal Value)
		{
			decimal RoundedValue;
			// Adding or subtracting half a cent before scaling, then truncating, rounds halves
			// away from zero. So 1.235 becomes 124.0 and stores 124, -1.235 stores -124, and 1.234
			// becomes 123.9 and truncates to 123. Zero takes the else branch, giving -0.5, which
			// truncates to 0.
			if (Value > 0)
				RoundedValue = (Value + .005m) * 100m;
			else
				RoundedValue = (Value - .005m) * 100m;

			// The check runs on the scaled value before truncation, so it compares hundredths with
			// the long range.
			if (RoundedValue < MinDecimal)
				throw new ArgumentException(string.Format("{0} is less than the minimum Decimal2Long value of {1}", Value, MinValue), "Value");

			if (RoundedValue > MaxDecimal)
				throw new ArgumentException(string.Format("{0} is larger than the maximum Decimal2Long value of {1}", Value, MaxValue), "Value");

			RawValue = (long)RoundedValue;	// it is already rounded, so truncating converts correctly.
		}



		/// <summary>
		/// Converts a decimal to a Decimal2Long, rounding to the nearest hundredth.
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		public static explicit operator Decimal2Long(decimal val)
		{
			return new Decimal2Long(val);
		}

		public static implicit operator Decimal2Long(Decimal2 val)
		{
			// The count is copied directly, so both types share the same hundredths scale.
			return new Decimal2Long { RawValue = val.RawValue };
		}

		public static implicit operator decimal(Decimal2Long val)
		{
			return ((decimal)val.RawValue) / 100m;
		}

		public static explicit operator Decimal2(Decimal2Long val)
		{
			// Because of checked, counts outside the int range throw OverflowException instead of
			// wrapping.
			int smallValue = checked((int)val.RawValue);
			return new Decimal2 { RawValue = smallValue };
		}

		public static Decimal2Long operator *(int x, Decimal2Long y)
		{
			// Example: 3 times 1.25 multiplies raw 125 to 375, which reads as 3.75.
			return new Decimal2Long { RawValue = checked(x * y.RawValue) };
		}

		public static Decimal2Long operator *(Decimal2Long x, int y)
		{
			return new Decimal2Long { RawValue = checked(x.RawValue * y) };
		}

		public static Decimal2Long operator -(Decimal2Long x, Decimal2Long y)
		{
			return new Decimal2Long { RawValue = checked(x.RawValue - y.RawValue) };
		}

		public static Decimal2Long operator +(Decimal2Long x, Decimal2Long y)
		{
			return new Decimal2Long { RawValue = checked(x.RawValue + y.RawValue) };
		}

		public static bool operator ==(Decimal2Long x, Decimal2Long y)
		{
			return x.RawValue == y.RawValue;
		}

		public static bool operator !=(Decimal2Long x, Decimal2Long y)
		{
			return x.RawValue != y.RawValue;
		}

		public static bool operator <(Decimal2Long x, Decimal2Long y)
		{
			return x.RawValue < y.RawValue;
		}

		public static bool operator >(Decimal2Long x, Decimal2Long y)
		{
			return x.RawValue > y.RawValue;
		}

		public static bool operator <=(Decimal2Long x, Decimal2Long y)
		{
			return x.RawValue <= y.RawValue;
		}

		public static bool operator >=(Decimal2Long x, Decimal2Long y)
		{
			return x.RawValue >= y.RawValue;
		}

		public static Decimal2Long operator -(Decimal2Long x)
		{
			return new Decimal2Long { RawValue = -x.RawValue };
		}

		#region IEqualityComparer<Decimal2> Members

		public bool Equals(Decimal2Long x, Decimal2Long y)	
		{
			return x.RawValue == y.RawValue;
		}

		public int GetHashCode(Decimal2Long obj)
		{
			return obj.RawValue.GetHashCode();
		}

		#endregion

		#region IComparable Members

		public int CompareTo(Decimal2Long other)
		{
			return RawValue.CompareTo(other.RawValue);
		}

		#endregion

		#region object Members

		public override bool Equals(object obj)
		{
			if (!(obj is Decimal2Long))
			{
				return false;
			}
			Decimal2Long dec = (Decimal2Long)obj;
			return RawValue == dec.RawValue;
		}

		public override int GetHashCode()
		{
			return RawValue.GetHashCode();
		}

		#endregion

		#region IComparable Members

		/// <summary>
		/// A boxed value of another type throws InvalidCastException here.
		/// </summary>
		public int CompareTo(object obj)
		{
			Decimal2Long dec = (Decimal2Long)obj;
			return RawValue.CompareTo(dec.RawValue);
		}

		#endregion

		#region IFormattable Members

		public string ToString(string format, IFormatProvider formatProvider)
		{
			// Formatting goes through decimal, so numeric format strings apply to the amount and
			// not to the raw count.
			return ((decimal)RawValue / 100m).ToString(format, formatProvider);
		}

		#endregion
		#region IFormattable Members

		public string ToString(string format)
		{
			return ToString(format, null);
		}
		public override string ToString()
		{
			// The n2 format uses the current culture's separators, so raw 1234567 prints as
			// 12,345.67 under a culture that groups with commas.
			return ((decimal)RawValue / 100m).ToString("n2");
		}
		#endregion

		#region IConvertible Members

		public TypeCode GetTypeCode()
		{
			return TypeCode.Decimal;
		}

		public bool ToBoolean(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public byte ToByte(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public char ToChar(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public DateTime ToDateTime(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public decimal ToDecimal(IFormatProvider provider)
		{
			decimal val = this;
			return val;
		}

		public double ToDouble(IFormatProvider provider)
		{
			double val = (double)((decimal)this);
			return val;
		}

		public short ToInt16(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public int ToInt32(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public long ToInt64(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public sbyte ToSByte(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public float ToSingle(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public string ToString(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public Object ToType(Type conversionType, IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public ushort ToUInt16(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public uint ToUInt32(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public ulong ToUInt64(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		#endregion

		/// <summary>
		/// This runs before the decimal constructor's first use or any static field read, so
		/// MinDecimal and MaxDecimal are set before the range checks need them.
		/// </summary>
		static Decimal2Long()
		{
			Zero = new Decimal2Long { RawValue = 0 };
			MinValue = new Decimal2Long { RawValue = long.MinValue };
			MaxValue = new Decimal2Long { RawValue = long.MaxValue };
			MinDecimal = new decimal(long.MinValue);
			MaxDecimal = new decimal(long.MaxValue);

		}
	}
}
