using System;
using System.Collections.Generic;

namespace sollevik {

	/// <summary>
	/// A number X 100 entered into SQL as money type, ranging in value
	/// from -21,474,836.48 to 21,474,836.47
	/// </summary>
	public struct MoneyX : IComparable<MoneyX>, IEqualityComparer<MoneyX>, IComparable, IFormattable, IConvertible {

		/// <summary>
		/// Zero, MinValue and MaxValue are public static fields, not readonly, so any caller can
		/// reassign them for the whole process.
		/// </summary>
		public static MoneyX Zero = new MoneyX { RawValue = 0 };

		public static MoneyX MinValue = new MoneyX { RawValue = Int32.MinValue };

		public static MoneyX MaxValue = new MoneyX { RawValue = Int32.MaxValue };

		/// <summary>
		/// Bounds for the scaled decimal before it is cast to int, so an out-of-range amount throws
		/// ArgumentException instead of wrapping.
		/// </summary>
		private static decimal MinDecimal = new decimal(Int32.MinValue);
		private static decimal MaxDecimal = new decimal(Int32.MaxValue);

		internal int RawValue;

		/// <summary>
		/// The number value x 100
		/// </summary>
		public int GetRawValue() =>
			this.RawValue;

		/// <summary>
		/// The number value x 100
		/// </summary>
		public static MoneyX FromRawValue(int RawValue) {
			return new MoneyX { RawValue = RawValue };
		}

		/// <summary>
		/// These four fields and the format must always match the current Decimals setting. Only
		/// the Decimals setter keeps them in step.
		/// </summary>
		internal static decimal _Rounding = new decimal(0.005);

		internal static int _Scaling = 100;

		internal static decimal _ScalingAsDecimal = new decimal(100);

		internal static double _ScalingAsDouble = 100.0;

		internal static string _DefaultToStringFormat = "n2"; //"c2" aligned right inserts a blank in front of the $

		private static eDecimals _Decimals = eDecimals.two;

		/// <summary>
		/// The number of decimals MoneyX values are scaled to. Setting it also sets
		/// the rounding, the scaling and the default ToString format.
		/// 
		/// NOTE: the default is two.
		/// </summary>
		public static MoneyX.eDecimals Decimals {
			get {
				return MoneyX._Decimals;
			}
			set {
				// This state is process-wide. Any MoneyX value created under the old setting keeps
				// its RawValue but is read at the new scale, so 12345 shows as 123.45 under two
				// and 1.2345 under four.
				MoneyX._Decimals = value;
				if (value == eDecimals.two) {
					_Rounding = 0.005m;
					_Scaling = 100;
					_ScalingAsDecimal = 100m;
					_ScalingAsDouble = 100d;
					_DefaultToStringFormat = "n2";
				} else { //eDecimals.four
					_Rounding = 0.00005m;
					_Scaling = 10000;
					_ScalingAsDecimal = 10000m;
					_ScalingAsDouble = 10000d;
					_DefaultToStringFormat = "n4";
				}
			}
		}

		/// <summary>
		/// All MoneyX and Money4 values are in multiples of 100 internally. Values for RawValue
		/// are scaled by 100 and cannot be odd numbers (e.g. 101). This method allows us to force
		/// a MoneyX value to be rounded.
		/// </summary>
		public static MoneyX ForceRoundUp(decimal Value) {
			decimal ValueScaled;
			decimal Rounding;
			// Two-decimal example: 1.231 gives (1.231 + 0.0099) * 100 = 124.09, which is cast to
			// 124, so 1.24. An exact 1.23 gives 123.99, which stays 123.
			if (Decimals == eDecimals.two) {
				Rounding = 0.0099m;
			} else {
				Rounding = 0.00009m;
			}
			// Zero goes down the negative branch, and the int cast truncates toward zero, so the
			// result is 0.
			if (Value > 0) {
				ValueScaled = (Value + Rounding) * _Scaling;
			} else {
				ValueScaled = (Value - Rounding) * _Scaling;
			}
			if (ValueScaled < MinDecimal) {
				throw new ArgumentException($"{Value} is less than the minimum MoneyX value of {MinValue}", "Value");
			}
			if (ValueScaled > MaxDecimal) {
				throw new ArgumentException($"{Value} is larger than the maximum MoneyX value of {MaxValue}", "Value");
			}
			return new MoneyX { RawValue = (int)ValueScaled };
		}

		/// <summary>
		/// All MoneyX and Money4 values are in multiples of 100 internally. Values for RawValue
		/// are scaled by 100 and cannot be odd numbers (e.g. 101). This method allows us to force
		/// a MoneyX value to be rounded.
		/// </summary>
		public static MoneyX ForceRoundDown(decimal Value) {
			decimal ValueScaled;
			if (Value > 0) {
				// With no offset added, the int cast truncates toward zero. 1.239 becomes 123 and
				// -1.239 becomes -123.
				ValueScaled = (Value) * _Scaling;
			} else {
				ValueScaled = (Value) * _Scaling;
			}
			if (ValueScaled < MinDecimal) {
				throw new ArgumentException($"{Value} is less than the minimum MoneyX value of {MinValue}", "Value");
			}
			if (ValueScaled > MaxDecimal) {
				throw new ArgumentException($"{Value} is larger than the maximum MoneyX value of {MaxValue}", "Value");
			}
			return new MoneyX { RawValue = (int)ValueScaled };
		}

		/// <summary>
		/// Initializes the Monetary value
		/// </summary>
		public MoneyX(decimal Value) {
			decimal ValueScaled;
			// The half-unit is added away from zero before the truncating int cast, which rounds
			// half away from zero. At two decimals, 1.235 gives 123.5 + 0.5 = 124, and -1.235
			// gives -124. Zero takes the negative branch and gives -0.5, which casts to 0.
			if (Value > 0) {
				ValueScaled = (Value + _Rounding) * _Scaling;
			} else {
				ValueScaled = (Value - _Rounding) * _Scaling;
			}
			// The range check runs on the value after rounding, so a value just under the limit
			// can still be rejected once the half-unit is added.
			if (ValueScaled < MinDecimal) {
				throw new ArgumentException($"{Value} is less than the minimum MoneyX value of {MinValue}", "Value");
			}
			if (ValueScaled > MaxDecimal) {
				throw new ArgumentException($"{Value} is larger than the maximum MoneyX value of {MaxValue}", "Value");
			}
			RawValue = (int)ValueScaled;
		}

		/// <summary>
		/// Implicit conversion from a Monetary object to a decimal
		/// </summary>
		public static implicit operator decimal(MoneyX val) =>
			val.RawValue / _ScalingAsDecimal;

		/// <summary>
		/// Explicit conversion from a Monetary object to a double
		/// </summary>
		public static explicit operator double(MoneyX val) =>
			val.RawValue / _ScalingAsDouble;

		/// <summary>
		/// Explicit conversion from a decimal to a calculation money object
		/// </summary>
		public static explicit operator MoneyX(decimal val) {
			return new MoneyX(val);
		}

		/// <summary>
		/// Explicit conversion from a MoneyX to Money2
		/// </summary>
		public static explicit operator Money2(MoneyX val) {
			// Under two decimals, MoneyX already has Money2's scale, so the raw value is copied as
			// is. Otherwise it holds four places and is rounded half away from zero: 12350 + 50 =
			// 12400, divided by 100 gives 124.
			if (Decimals == eDecimals.two) { return new Money2 { RawValue = val.RawValue }; }
			int rounded = (checked(val.RawValue + (val.RawValue >= 0 ? 50 : -50)) / 100);
			return new Money2 { RawValue = rounded };
		}

		/// <summary>
		/// Explicit conversion from a MoneyX to Money4
		/// </summary>
		public static explicit operator Money4(MoneyX val) {
			// Under four decimals, the scales are equal. Otherwise the value is widened by 100, so
			// 123.45 becomes 1234500, and checked throws OverflowException beyond about 21,474,836
			// raw.
			if (Decimals == eDecimals.four) { return new Money4 { RawValue = val.RawValue }; }
			int rounded = (checked(val.RawValue * 100));
			return new Money4 { RawValue = rounded };
		}

		/// <summary>
		/// Implicit conversion from a Money2 to a MoneyX
		/// </summary>
		public static implicit operator MoneyX(Money2 val) {
			// This conversion is implicit but can throw OverflowException under four decimals,
			// because Money2 raw values above 21,474,836 cannot be scaled by 100.
			if (Decimals == eDecimals.two) { return new MoneyX { RawValue = val.RawValue }; }
			int roundedtoMoney4 = (checked(val.RawValue * 100));
			return new MoneyX { RawValue = roundedtoMoney4 };
		}

		/// <summary>
		/// Explicit conversion from a Money4 to a MoneyX
		/// </summary>
		public static explicit operator MoneyX(Money4 val) {
			if (Decimals == eDecimals.four) { return new MoneyX { RawValue = val.RawValue }; }
			// Narrowing from four to two places adds 50 away from zero before the truncating
			// division. -12350 becomes -124.
			int rounded = (checked(val.RawValue + (val.RawValue >= 0 ? 50 : -50)) / 100);
			return new MoneyX { RawValue = rounded };
		}


		#region * Operator Implementations *

		/// <summary>
		/// Defines the integer multiplication operation for a Money object by another
		/// integer object as frequently required in monetary calculations (e.g. 
		/// Decimal * Monetary = Monetary). This function ensures that the result is 
		/// of the type Monetary, not of type Decimal or Int32. Calculations are 
		/// performed without conversions to Decimal, utilizing integer arithmetic.
		/// </summary>
		public static MoneyX operator *(int x, MoneyX y) {
			// Only whole-number factors are supported. Checked arithmetic turns overflow into
			// OverflowException instead of a wrapped amount.
			int prod = checked(x * y.RawValue);
			return new MoneyX { RawValue = prod };
		}

		/// <summary>
		/// Defines the integer multiplication operation for a Money object by another
		/// integer object as frequently required in monetary calculations (e.g. 
		/// Decimal * Monetary = Monetary). This function ensures that the result is 
		/// of the type Monetary, not of type Decimal or Int32. Calculations are 
		/// performed without conversions to Decimal, utilizing integer arithmetic.
		/// </summary>
		public static MoneyX operator *(MoneyX x, int y) {
			int prod = checked(x.RawValue * y);
			return new MoneyX { RawValue = prod };
		}

		/// <summary>
		/// Defines the subtraction operation for a Money object by another Money object
		/// </summary>
		public static MoneyX operator -(MoneyX x, MoneyX y) {
			int result = checked(x.RawValue - y.RawValue);
			return new MoneyX { RawValue = result };
		}

		/// <summary>
		/// Defines the addition operation for a Money object by another Money object
		/// </summary>
		public static MoneyX operator +(MoneyX x, MoneyX y) {
			// Both operands are assumed to be at the same Decimals setting, because only the raw
			// integers are added.
			int result = checked(x.RawValue + y.RawValue);
			return new MoneyX { RawValue = result };
		}

		/// <summary>
		/// Defines the equality operation for a Money object by another Money object
		/// </summary>
		public static bool operator ==(MoneyX x, MoneyX y) {
			return (x.RawValue == y.RawValue);
		}

		/// <summary>
		/// Defines the inequality operation for a Money object by another Money object
		/// </summary>
		public static bool operator !=(MoneyX x, MoneyX y) {
			return (x.RawValue != y.RawValue);
		}

		/// <summary>
		/// Defines the less then operation for a Money object by another Money object
		/// </summary>
		public static bool operator <(MoneyX x, MoneyX y) {
			return (x.RawValue < y.RawValue);
		}

		/// <summary>
		/// Defines the greater than operation for a Money object by another Money object
		/// </summary>
		public static bool operator >(MoneyX x, MoneyX y) {
			return (x.RawValue > y.RawValue);
		}

		/// <summary>
		/// Defines the less equals operation for a Money object by another Money object
		/// </summary>
		public static bool operator <=(MoneyX x, MoneyX y) {
			return (x.RawValue <= y.RawValue);
		}

		/// <summary>
		/// Defines the greater than or equal operation for a Money object by another Money object
		/// </summary>
		public static bool operator >=(MoneyX x, MoneyX y) {
			return (x.RawValue >= y.RawValue);
		}

		/// <summary>
		/// Defines the negation operation for a Monetary object.
		/// </summary>
		public static MoneyX operator -(MoneyX x) {
			// This is not checked, so negating MinValue wraps back to MinValue.
			return new MoneyX { RawValue = -x.RawValue };
		}


		public bool Equals(MoneyX x, MoneyX y) {
			return x.RawValue == y.RawValue;
		}

		public int GetHashCode(MoneyX obj) {
			return obj.RawValue.GetHashCode();
		}

		/// <summary>
		/// Ordering and equality use only RawValue. They are consistent with each other and with
		/// GetHashCode.
		/// </summary>
		public int CompareTo(MoneyX other) {
			return this.RawValue.CompareTo(other.RawValue);
		}

		public override bool Equals(object obj) {
			if (obj is MoneyX) {
				MoneyX value = (MoneyX)obj;
				return this.RawValue == value.RawValue;
			}
			return false;
		}
		public override int GetHashCode() {
			return this.RawValue.GetHashCode();
		}

		public int CompareTo(object obj) {
			// The unboxing cast throws InvalidCastException for any object that is not a MoneyX,
			// and NullReferenceException for null.
			MoneyX other = (MoneyX)obj;
			return this.RawValue.CompareTo(other.RawValue);
		}

		public string ToString(string format, IFormatProvider formatProvider) {
			return ((decimal)this.RawValue / _ScalingAsDecimal).ToString(format, formatProvider);
		}

		public string ToString(string format) => ToString(format, null);

		/// <summary>
		/// The format follows Decimals, so the same value prints with two or four places depending
		/// on the global setting.
		/// </summary>
		public override string ToString() => ((decimal)this.RawValue / _ScalingAsDecimal).ToString(_DefaultToStringFormat);

		/// <summary>
		/// Returns the TypeCode for MoneyX instance
		/// </summary>
		public TypeCode GetTypeCode() {
			// Reports Decimal, matching the decimal that ToDecimal returns.
			return TypeCode.Decimal;
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public bool ToBoolean(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public byte ToByte(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public char ToChar(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public DateTime ToDateTime(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Converts the MonetaryX instance to its equivalent Decimal representation.
		/// </summary>
		public decimal ToDecimal(IFormatProvider provider) {
			return this;  //This code will call our operator
		}

		/// <summary>
		/// Converts the MonetaryX instance to its equivalent Float representation.
		/// </summary>
		public double ToDouble(IFormatProvider provider) {
			return (double)this;  //This code will call our operator
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public Int16 ToInt16(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public Int32 ToInt32(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public Int64 ToInt64(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public sbyte ToSByte(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public float ToSingle(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public string ToString(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public object ToType(Type conversionType, IFormatProvider provider) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public UInt16 ToUInt16(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public UInt32 ToUInt32(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Not implemented
		/// </summary>
		public UInt64 ToUInt64(IFormatProvider provider) {
			throw new NotImplementedException();
		}

		#endregion

		/// <summary>
		/// The number of decimals a MoneyX value holds
		/// </summary>
		public enum eDecimals : int {
			/// <summary>
			/// The underlying values 0 and 1 are ordinals, not decimal counts. The Decimals setter
			/// treats anything other than two as four.
			/// </summary>
			two = 0,
			four = 1,
		}

	}

}
