/*
 * Holds a money amount as a long count of ten-thousandths, so 1.2345 is stored as RawValue 12345.
 * Values built from decimal or double are rounded half away from zero to four places. Conversions
 * to the two-decimal types round half away from zero too, and use checked arithmetic, so a value
 * out of range throws OverflowException instead of wrapping. The conversions involving MoneyX and
 * MoneyXLong branch on the global MoneyX.Decimals setting, so their results depend on that setting
 * when called. Arithmetic, comparison, equality and hashing all work directly on RawValue, and
 * formatting goes through decimal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace sollevik
{
    public struct Money4Long : IComparable<Money4Long>, IEqualityComparer<Money4Long>, IComparable, IFormattable, IConvertible
    {
        #region constants
        /// <summary>
        /// MinValue and MaxValue are the long limits of RawValue, about plus or minus 922 trillion
        /// whole units.
        /// </summary>
        public static Money4Long Zero = new Money4Long { RawValue = 0L };
        public static Money4Long MinValue = new Money4Long { RawValue = long.MinValue };
        public static Money4Long MaxValue = new Money4Long { RawValue = long.MaxValue };

        /// <summary>
        /// These bounds are checked against the already scaled value in the constructors, not
        /// against the caller's value.
        /// </summary>
        static private decimal MinDecimal = new decimal(long.MinValue);
        static private decimal MaxDecimal = new decimal(long.MaxValue);

        static private double MinDouble = -9.223372036854776e+018;
        static private double MaxDouble = +9.223372036854776e+018;

        /// <summary>
        /// 99999999900 ten-thousandths equals 999999999 hundredths (9,999,999.99), the clamp limit
        /// that GetValidMoney2 uses.
        /// </summary>
        static private long nineNines00 = 99999999900L;
        static private int nineNines = 999999999;
        #endregion

        #region field definitions
        internal long RawValue;
        #endregion FILED DEFINITIONS

        #region methods
        public long GetRawValue()
        {
            return RawValue;
        }
        /// <summary>
        /// Clamps instead of throwing: RawValue 123456789000000 exceeds 99999999900 and yields
        /// Money2 raw 999999999. Values inside the limit go through the explicit cast, which rounds
        /// to hundredths.
        /// </summary>
        public Money2 GetValidMoney2()
        {

            if (RawValue < -nineNines00)
            {
                return Money2.FromRawValue(-nineNines);
            }
            else if (RawValue > nineNines00)
            {
                return Money2.FromRawValue(nineNines);
            }
            return (Money2)this;
        }
        public static Money4Long FromRawValue(long RawValue)
        {
            Money4Long rv = new Money4Long();
            rv.RawValue = RawValue;
            return rv;
        }
        #endregion


        #region Properties

        public string ToStringC2OrC4()
        {
            // The currency formats c2 and c4 go through decimal and the current culture, so an
            // amount with nonzero third or fourth decimals keeps them.
            return ToString(Is4Decimals ? "c4" : "c2");
        }


        /// <summary>
        /// True when the third or fourth decimal is nonzero: raw 12345 gives remainder 45 (true),
        /// and raw 12300 gives 0 (false). A negative remainder is still nonzero.
        /// </summary>
        public bool Is4Decimals { get { return ((RawValue % 100L) != 0L); } }

        #endregion

        #region Constructors
        /// <summary>
        /// Adds or subtracts 0.00005 (5 scaled by 10^-5) before scaling, and the long cast then
        /// truncates toward zero, so ties round away from zero: 1.23455 becomes 12346 and -1.23455
        /// becomes -12346. Zero takes the else branch: -0.5 truncates to 0.
        /// </summary>
        public Money4Long(decimal Value)
        {
            decimal rv;
            if(Value > 0)
            {
                rv = (Value + new decimal(5, 0, 0, false, 5)) * 10000;
            }
            else
            {
                rv = (Value - new decimal(5, 0, 0, false, 5)) * 10000;
            }

            if (rv < MinDecimal) throw new ArgumentException(String.Format("{0} is less than the minimum Money4Long value of {1}", Value, MinValue), "Value");
            if (rv > MaxDecimal) throw new ArgumentException(String.Format("{0} is larger than the maximum Money4Long value of {1}", Value, MaxValue), "Value");
            RawValue = (long)rv;
        } // ()
        /// <summary>
        /// Uses the same half-away-from-zero scheme as the decimal constructor, checking the range
        /// on the scaled double.
        /// </summary>
        public Money4Long(double Value)
        {
            double rv;
            if(Value > 0)
            {
                rv = (Value + 0.00005) * 10000;
            }
            else
            {
                rv = (Value - 0.00005) * 10000;
            }

            if (rv < MinDouble) throw new ArgumentException(String.Format("{0} is less than the minimum Money4Long value of {1}", Value, MinValue), "Value");
            if (rv > MaxDouble) throw new ArgumentException(String.Format("{0} is larger than the maximum Money4Long value of {1}", Value, MaxValue), "Value");
            RawValue = (long)rv;
        } // ()
        

        #endregion CONSTRUCTORS

        #region Operators
        public static explicit operator Money4Long(decimal val) { return new Money4Long(val); }
        public static explicit operator Money4Long(double val) { return new Money4Long(val); }
        /// <summary>
        /// The multiply is done in long, so even int.MaxValue times 10000 fits without overflow.
        /// </summary>
        public static explicit operator Money4Long(int val) { Money4Long rv = new Money4Long(); rv.RawValue = val * 10000L; return rv; }

        /// <summary>
        /// Implicit because a Money2 raw value times 100 always fits in a long, so no precision or
        /// range is lost.
        /// </summary>
        public static implicit operator Money4Long(Money2 val) { Money4Long rv = new Money4Long(); rv.RawValue = val.RawValue * 100L; return rv; }
        public static implicit operator Money4Long(Money4 val) { Money4Long rv = new Money4Long(); rv.RawValue = val.RawValue; return rv; }
        public static implicit operator Money4Long(MoneyX val)
        {
            // With four decimals MoneyX already counts ten-thousandths and is copied as is;
            // otherwise its raw value counts hundredths and is scaled by 100.
            if (MoneyX.Decimals == MoneyX.eDecimals.four)
            {
                return new Money4Long() { RawValue = val.RawValue };
            }

            return new Money4Long() { RawValue = val.RawValue * 100L };
        }

        /// <summary>
        /// Explicit because the long times 100 can exceed the long range; checked turns that into
        /// an OverflowException.
        /// </summary>
        public static explicit operator Money4Long(Money2Long val) { Money4Long rv = new Money4Long(); rv.RawValue = checked(val.RawValue * 100L); return rv; }
        public static explicit operator Money4Long(MoneyXLong val)
        {
            if (MoneyX.Decimals == MoneyX.eDecimals.four)
            {
                return new Money4Long() { RawValue = val.RawValue };
            }

            long rawValue = checked(val.RawValue * 100L);
            return new Money4Long() { RawValue = rawValue };
        }

        public static implicit operator decimal(Money4Long val) { return new decimal(val.RawValue) / 10000; }
        public static explicit operator double(Money4Long val) { return (double)val.RawValue / 10000; }

        /// <summary>
        /// Adding 50 with the sign of the value before the truncating division rounds half away
        /// from zero: raw 12350 becomes 12400 / 100 = 124 (1.24), and -12350 becomes -124. The int
        /// cast throws if the result is outside int range.
        /// </summary>
        public static explicit operator Money2(Money4Long val) { Money2 rv = new Money2(); rv.RawValue = checked((int)((val.RawValue + (val.RawValue < 0L ? -50 : 50)) / 100L)); return rv; }
        public static explicit operator Money4(Money4Long val) { Money4 rv = new Money4(); rv.RawValue = checked((int)val.RawValue); return rv; }
        public static explicit operator MoneyX(Money4Long val)
        {
            int rawValue;
            if (MoneyX.Decimals == MoneyX.eDecimals.four)
            {
                rawValue = checked((int)val.RawValue);
            }
            else
            {
                // Rounds to hundredths the same way as the Money2 cast when MoneyX holds two
                // decimals.
                rawValue = checked((int)((val.RawValue + (val.RawValue < 0L ? -50 : 50)) / 100L));
            }
            return new MoneyX() { RawValue = rawValue };
        }

        /// <summary>
        /// Only the rounding addition is inside checked; the division by 100 cannot overflow.
        /// </summary>
        public static explicit operator Money2Long(Money4Long val) { Money2Long rv = new Money2Long(); rv.RawValue = checked(val.RawValue + (val.RawValue < 0L ? -50 : 50)) / 100L; return rv; }
        public static explicit operator MoneyXLong(Money4Long val)
        {
            if (MoneyX.Decimals == MoneyX.eDecimals.four)
            {
                return new MoneyXLong() { RawValue = val.RawValue };
            }

            long rawValue = checked(val.RawValue + (val.RawValue < 0L ? -50 : 50)) / 100L;
            return new MoneyXLong() { RawValue = rawValue };
        }


        // standard math operators
        public static Money4Long operator *(int x, Money4Long y) { return new Money4Long() { RawValue = checked(x * y.RawValue) }; }
        public static Money4Long operator *(Money4Long x, int y) { return new Money4Long() { RawValue = checked(x.RawValue * y) }; }
        /// <summary>
        /// Rounds the quotient half away from zero by dividing ten times the numerator, adding 5
        /// and dividing by 10 again. For example, raw 20000 / 3 gives 200000 / 3 = 66666, plus 5 is
        /// 66671, divided by 10 is 6667 (0.6667). A zero divisor throws DivideByZeroException.
        /// </summary>
        public static Money4Long operator /(Money4Long x, int y)
        {
            long numerator = x.RawValue;
            // A negative divisor moves its sign onto the numerator, so the rounding below only has
            // to handle the numerator's sign.
            if (y < 0)
            {
                numerator = checked(-numerator);
                y = checked(-y);
            }
            if (numerator < 0L)
            {
                // Rounds the magnitude and then restores the sign, so -20000 / 3 gives -6667
                // rather than rounding toward positive infinity.
                numerator = checked(-((((-numerator) * 10L) / ((long)y)) + 5L)) / 10L;
            }
            else
            {
                numerator = checked(((numerator * 10L) / ((long)y)) + 5L) / 10L;
            }
            return new Money4Long() { RawValue = (long)numerator };
        }
        public static Money4Long operator -(Money4Long x, Money4Long y) { return new Money4Long() { RawValue = checked(x.RawValue - y.RawValue) }; }
        public static Money4Long operator +(Money4Long x, Money4Long y) { return new Money4Long() { RawValue = checked(x.RawValue + y.RawValue) }; }

        // comparison operators
        public static bool operator ==(Money4Long x, Money4Long y) { return x.RawValue == y.RawValue; }
        public static bool operator !=(Money4Long x, Money4Long y) { return x.RawValue != y.RawValue; }
        public static bool operator <(Money4Long x, Money4Long y) { return x.RawValue < y.RawValue; }
        public static bool operator >(Money4Long x, Money4Long y) { return x.RawValue > y.RawValue; }
        public static bool operator <=(Money4Long x, Money4Long y) { return x.RawValue <= y.RawValue; }
        public static bool operator >=(Money4Long x, Money4Long y) { return x.RawValue >= y.RawValue; }

        // other unary operators
        public static Money4Long operator -(Money4Long x) { return new Money4Long() { RawValue = -x.RawValue }; }

        #endregion Operators
    
        #region Interface Implementations
        // IEqualityComparer
        public bool Equals(Money4Long x, Money4Long y)
        {
            // These IEqualityComparer members ignore the instance and compare only their
            // arguments' RawValue, so any Money4Long value can serve as a comparer.
            return x.RawValue == y.RawValue;
        }
        public int GetHashCode(Money4Long obj)
        {
            return obj.RawValue.GetHashCode();
        }


        // IComparable<Money4Long>
        public int CompareTo(Money4Long other) { return RawValue.CompareTo(other.RawValue); }

        // IComparable
        public override bool Equals(Object obj)
        {
            // A null or a boxed value of any other type, including another money type with the
            // same amount, returns false.
            if (!(obj is Money4Long)) { return false; }
            Money4Long m = (Money4Long)obj;
            return RawValue == m.RawValue;
        }
        public override int GetHashCode() { return RawValue.GetHashCode(); }
        public int CompareTo(Object obj)
        {
            // The direct unboxing cast throws for null or for any object that is not a boxed
            // Money4Long.
            Money4Long m = (Money4Long)obj;
            return RawValue.CompareTo(m.RawValue);
        } // CompareTo()

        // IFormattable
        public string ToString(String format, IFormatProvider formatProvider) { return ((decimal)this).ToString(format, formatProvider); }
        /// <summary>
        /// A null provider lets decimal format with the current culture.
        /// </summary>
        public string ToString(String format) { return ToString(format, null); }
        /// <summary>
        /// Uses group separators and exactly four decimals with invariant culture, so raw 12345000
        /// prints as "1,234.5000".
        /// </summary>
        public override string ToString() { return ((decimal)this).ToString("n4", CultureInfo.InvariantCulture); }

        // IConvertible
        public TypeCode GetTypeCode() { return TypeCode.Double; }
        public bool ToBoolean(IFormatProvider provider) { throw new NotImplementedException(); }
        public byte ToByte(IFormatProvider provider) { throw new NotImplementedException(); }
        public char ToChar(IFormatProvider provider) { throw new NotImplementedException(); }
        public DateTime ToDateTime(IFormatProvider provider) { throw new NotImplementedException(); }
        public decimal ToDecimal(IFormatProvider provider) { return (decimal)this; }
        public Double ToDouble(IFormatProvider provider) { return (double)this; }
        public Int16 ToInt16(IFormatProvider provider) { throw new NotImplementedException(); }
        public Int32 ToInt32(IFormatProvider provider) { throw new NotImplementedException(); }
        public Int64 ToInt64(IFormatProvider provider) { throw new NotImplementedException(); }
        public SByte ToSByte(IFormatProvider provider) { throw new NotImplementedException(); }
        public Single ToSingle(IFormatProvider provider) { throw new NotImplementedException(); }
        public string ToString(IFormatProvider provider) { throw new NotImplementedException(); }
        public Object ToType(Type conversionType, IFormatProvider provider) { throw new NotImplementedException(); }
        public UInt16 ToUInt16(IFormatProvider provider) { throw new NotImplementedException(); }
        public UInt32 ToUInt32(IFormatProvider provider) { throw new NotImplementedException(); }
        public UInt64 ToUInt64(IFormatProvider provider) { throw new NotImplementedException(); }
        #endregion



    }
}
