using System;
using System.Collections.Generic;

namespace sollevik {

	/// <summary>
	/// A number X 10,000 entered into SQL as money type, ranging in value
	/// from -214,748.3648 to 214,748.3647
	/// </summary>
	public struct Money4 : IComparable<Money4>, IEqualityComparer<Money4>, IComparable, IFormattable, IConvertible {

		public static Money4 Zero = new Money4 { RawValue = 0 };

		/// <summary>
		/// MinValue and MaxValue use the full int range, so raw amounts run from -2,147,483,648 to
		/// 2,147,483,647 ten-thousandths.
		/// </summary>
		public static Money4 MinValue = new Money4 { RawValue = Int32.MinValue };

		public static Money4 MaxValue = new Money4 { RawValue = Int32.MaxValue };

		private static decimal MinDecimal = new decimal(Int32.MinValue);
		private static decimal MaxDecimal = new decimal(Int32.MaxValue);

		internal int RawValue;

		/// <summary>
		/// The number value x 10,000
		/// </summary>
		public int GetRawValue() =>
			this.RawValue;

		/// <summary>
		/// The number value x 10,000
		/// </summary>
		public static Money4 FromRawValue(int RawValue) {
			return new Money4 { RawValue = RawValue };
		}

		/// <summary>
		/// Prints four places only when the raw value has digits below the cent. 12.3400 prints as
		/// c2 and 12.3456 prints as c4.
		/// </summary>
		public string ToStringC2OrC4() => this.ToString(this.Is4Decimals ? "c4" : "c2");

		/// <summary>
		/// A raw value that is a multiple of 100 has no sub-cent part. For example, 123400 gives
		/// false and 123456 gives true.
		/// </summary>
		public bool Is4Decimals => RawValue % 100 != 0;

		/// <summary>
		/// Initializes a Money object with the given decimal value. The conversion
		/// rounds the decimal value.
		/// </summary>
		public Money4(decimal Value) {
			decimal ValueScaled;
			if (Value > 0) {
				// The scale here is fixed at four places and does not follow MoneyX.Decimals.
				// Adding 0.00005 away from zero before truncation rounds half away from zero, so
				// 1.23455 becomes 12346.
				ValueScaled = (Value + 0.00005m) * 10000;
			} else {
				ValueScaled = (Value - 0.00005m) * 10000;
			}
			if (ValueScaled < MinDecimal) {
				throw new ArgumentException($"{Value} is less than the minimum Money4 value of {MinValue}", "Value");
			}
			if (ValueScaled > MaxDecimal) {
				throw new ArgumentException($"{Value} is larger than the maximum Money4 value of {MaxValue}", "Value");
			}
			RawValue = (int)ValueScaled;
		}

		/// <summary>
		/// Implicit conversion from a Monetary object to a decimal
		/// </summary>
		public static implicit operator decimal(Money4 val) =>
			val.RawValue / 10000m;

		/// <summary>
		/// Explicit conversion from a monetary object to a double
		/// </summary>
		public static explicit operator double(Money4 val) =>
			val.RawValue / 10000d;

		/// <summary>
		/// Explicit conversion from a decimal to a monetary object
		/// </summary>
		public static explicit operator Money4(decimal val) {
			return new Money4(val);
		}

		/// <summary>
		/// Explicit conversion from a Money4 to Money2
		/// </summary>
		public static explicit operator Money2(Money4 val) {
			// Half-cent rounding away from zero. 12350 becomes 124 and -12349 becomes -123.
			int rounded = (checked(val.RawValue + (val.RawValue >= 0 ? 50 : -50)) / 100);
			return new Money2 { RawValue = rounded };
		}

		/// <summary>
		/// Explicit conversion from a Money2 to Money4 (larger type)
		/// </summary>
		public static explicit operator Money4(Money2 val) {
			// Checked arithmetic throws OverflowException for Money2 raw values whose magnitude
			// exceeds about 21,474,836.
			int r = checked(val.RawValue * 100);
			return new Money4 { RawValue = r };
		}




		#region * Operator Implementations *

		/// <summary>
		/// Defines the integer multiplication operation for a Money object by another
		/// integer object as frequently required in monetary calculations (e.g. 
		/// Decimal * Monetary = Monetary). This function ensures that the result is 
		/// of the type Monetary, not of type Decimal or Int32. Calculations are 
		/// performed without conversions to Decimal, utilizing integer arithmetic.
		/// </summary>
		public static Money4 operator *(int x, Money4 y) {
			int prod = checked(x * y.RawValue);
			return new Money4 { RawValue = prod };
		}

		/// <summary>
		/// Defines the integer multiplication operation for a Money object by another
		/// integer object as frequently required in monetary calculations (e.g. 
		/// Decimal * Monetary = Monetary). This function ensures that the result is 
		/// of the type Monetary, not of type Decimal or Int32. Calculations are 
		/// performed without conversions to Decimal, utilizing integer arithmetic.
		/// </summary>
		public static Money4 operator *(Money4 x, int y) {
			int prod = checked(x.RawValue * y);
			return new Money4 { RawValue = prod };
		}

		/// <summary>
		/// Defines the integer division operation for a Money object by another
		/// integer object as frequently required in monetary calculations (e.g. 
		/// Decimalized = MoneyAccum / 12). This function ensures that the result is 
		/// of the type Monetary, not of type Decimal or Int32.
		/// this paid for 12 months
		/// 2718 : 2718/12 = 226, r=6 
		/// 2728 : 2728/12 = 227, r=-4 
		/// 2738 : 2738/12 = 227, r=-4 
		/// 2748 : 2748/12 = 228, r=-6 
		/// </summary>
		public static Money4 operator /(Money4 x, int y) {
			// A negative divisor is folded into the dividend first, so the rounding below only has
			// to handle a positive y. Negating Int32.MinValue throws OverflowException here.
			int prod = x.RawValue;
			if (y < 0) {
				prod = checked(0 - prod);
				y = checked(0 - y);
			}
			//-6: ((0 - -6) * 10 / 12 + 5) / 10 = 5/10 = no rounding this time
			if (prod < 0) {
				// The quotient is taken at ten times resolution, then 5 is added and the result is
				// divided by 10, rounding half away from zero. For 2718 / 12: 27180 / 12 = 2265,
				// plus 5 is 2270, divided by 10 gives 227. For -2718, the magnitude is rounded the
				// same way and then negated, giving -227.
				prod = (checked(0 - (((0 - prod) * 10) / y + 5))) / 10;
			} else {
				// prod * 10 is checked, so raw values above about 214,748,364 throw
				// OverflowException. A y of 0 throws DivideByZeroException.
				prod = (checked((prod * 10) / y + 5)) / 10;
			}
			return new Money4 { RawValue = prod };
		}

		/// <summary>
		/// Defines the subtraction operation for a Money object by another Money object
		/// </summary>
		public static Money4 operator -(Money4 x, Money4 y) {
			int result = checked(x.RawValue - y.RawValue);
			return new Money4 { RawValue = result };
		}

		/// <summary>
		/// Defines the addition operation for a Money object by another Money object
		/// </summary>
		public static Money4 operator +(Money4 x, Money4 y) {
			int result = checked(x.RawValue + y.RawValue);
			return new Money4 { RawValue = result };
		}

		/// <summary>
		/// Defines the equality operation for a Money object by another Money object
		/// </summary>
		public static bool operator ==(Money4 x, Money4 y) {
			return (x.RawValue == y.RawValue);
		}

		/// <summary>
		/// Defines the inequality operation for a Money object by another Money object
		/// </summary>
		public static bool operator !=(Money4 x, Money4 y) {
			return (x.RawValue != y.RawValue);
		}

		/// <summary>
		/// Defines the less then operation for a Money object by another Money object
		/// </summary>
		public static bool operator <(Money4 x, Money4 y) {
			return (x.RawValue < y.RawValue);
		}

		/// <summary>
		/// Defines the greater than operation for a Money object by another Money object
		/// </summary>
		public static bool operator >(Money4 x, Money4 y) {
			return (x.RawValue > y.RawValue);
		}

		/// <summary>
		/// Defines the less equals operation for a Money object by another Money object
		/// </summary>
		public static bool operator <=(Money4 x, Money4 y) {
			return (x.RawValue <= y.RawValue);
		}

		/// <summary>
		/// Defines the greater than or equal operation for a Money object by another Money object
		/// </summary>
		public static bool operator >=(Money4 x, Money4 y) {
			return (x.RawValue >= y.RawValue);
		}

		/// <summary>
		/// Defines the negation operation for a Monetary object.
		/// </summary>
		public static Money4 operator -(Money4 x) {
			// This is not checked, so negating MinValue wraps back to MinValue.
			return new Money4 { RawValue = -x.RawValue };
		}


		public bool Equals(Money4 x, Money4 y) {
			return x.RawValue == y.RawValue;
		}

		public int GetHashCode(Money4 obj) {
			return obj.RawValue.GetHashCode();
		}

		public int CompareTo(Money4 other) {
			return this.RawValue.CompareTo(other.RawValue);
		}

		public override bool Equals(object obj) {
			if (obj is Money4) {
				Money4 value = (Money4)obj;
				return this.RawValue == value.RawValue;
			}
			return false;
		}
		public override int GetHashCode() {
			return this.RawValue.GetHashCode();
		}

		public int CompareTo(object obj) {
			// The unboxing cast throws for null or for any type other than Money4.
			Money4 other = (Money4)obj;
			return this.RawValue.CompareTo(other.RawValue);
		}

		public string ToString(string format, IFormatProvider formatProvider) {
			return ((decimal)this.RawValue / 10000m).ToString(format, formatProvider);
		}

		public string ToString(string format) => ToString(format, null);

		/// <summary>
		/// Always four places, whatever MoneyX.Decimals is set to.
		/// </summary>
		public override string ToString() => ((decimal)this.RawValue / 10000m).ToString("n4");

		public TypeCode GetTypeCode() {
			// Reports Double, while MoneyX reports Decimal for the same interface.
			return TypeCode.Double;
		}

		public bool ToBoolean(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		public byte ToByte(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		public char ToChar(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		public DateTime ToDateTime(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		public decimal ToDecimal(IFormatProvider provider) {
			return this;  //invokes the decimal conversion operator
		}

		public double ToDouble(IFormatProvider provider) {
			return (double)this;  //invokes the double conversion operator
		}

		public Int16 ToInt16(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		public Int32 ToInt32(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		public Int64 ToInt64(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		public sbyte ToSByte(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		public float ToSingle(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		public string ToString(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		public object ToType(Type conversionType, IFormatProvider provider) {
			throw new NotImplementedException();
		}

		public UInt16 ToUInt16(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		public UInt32 ToUInt32(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		public UInt64 ToUInt64(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		#endregion


	}

}
