using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik
{
    /// <summary>
    /// Fixed-point amount held as a 64-bit count of hundredths, so RawValue 1234 is 12.34.
    /// Equality, ordering and hashing all work on RawValue alone.
    /// </summary>
    public struct Money2Long : IComparable<Money2Long>, IEqualityComparer<Money2Long>, IComparable, IFormattable, IConvertible
    {
        /// <summary>
        /// Value of '0'.
        /// </summary>
        public static Money2Long Zero;

        /// <summary>
        /// Minimum value Money2Long can contain.
        /// </summary>
        public static Money2Long MinValue;

        /// <summary>
        /// Maximum value Money2Long can contain.
        /// </summary>
        public static Money2Long MaxValue;

        /// <summary>
        /// Sets every static bound before any instance is built, so the constructors' range checks
        /// always compare against filled-in limits.
        /// </summary>
        static Money2Long()
        {
            Zero = new Money2Long { RawValue = 0 };

            // The limits are the Int64 extremes in hundredths, so MaxValue is about 92 233 720 368
            // 547 758.07.
            MinValue = new Money2Long { RawValue = Int64.MinValue };
            MaxValue = new Money2Long { RawValue = Int64.MaxValue };

            // These bounds are in raw hundredths, not whole units. The constructors compare them
            // against the value after it has been scaled by 100.
            MinDecimal = Int64.MinValue;
            MaxDecimal = Int64.MaxValue;

            // Same raw bounds as doubles, for the double constructor.
            MinDouble = Int64.MinValue;
            MaxDouble = Int64.MaxValue;
        }

        /// <summary>
        /// Minimum decimal value Money can contain.
        /// </summary>
        private static Decimal MinDecimal;

        /// <summary>
        /// Maximum decimal value Money can contain.
        /// </summary>
        private static Decimal MaxDecimal;
                
        /// <summary>
        /// Minimum double value Money can contain.
        /// </summary>
        private static double MinDouble;

        /// <summary>
        /// Maximum double value Money can contain.
        /// </summary>
        private static double MaxDouble;

        /// <summary>
        /// Internal integer representation of the Money2Long.
        /// </summary>
        internal Int64 RawValue;

        #region Raw
        #region Get RawValue

        /// <summary>
        /// Retrieve RawValue
        /// </summary>
        /// <returns>RawValue</returns>
        public Int64 GetRawValue()
        {
            return this.RawValue;
        }
        #endregion
        #region FromRawValue

        /// <summary>
        /// Convert Money2Long via RawValue
        /// </summary>
        /// <param name="RawValue">RawValue</param>
        /// <returns>INSTRING Money2Long Result</returns>
        public static Money2Long FromRawValue(Int64 RawValue)
        {
            // Takes a count of hundredths with no scaling or range check: FromRawValue(1234) is
            // 12.34.
            return new Money2Long { RawValue = RawValue };
        }
        #endregion
        #endregion

        #region Constructors

        #region From Decimal

        /// <summary>
        /// Money2 Constructor generating a Money2Long from a decimal value.
        /// </summary>
        /// <param name="Value">The Value to convert to Money2.</param>
        public Money2Long(Decimal Value)
        {
            // Rounds half away from zero to two places. The value is shifted by half a cent away
            // from zero, scaled by 100, and the cast drops the rest. For example, 12.345 gives
            // (12.350) * 100 = 1235, so 12.35, and -12.345 gives -1235.
            decimal temp;
            if(Value > 0)
            {
                temp = (Value + (new decimal(5)/new decimal(1000)))*new decimal(100);
            }
            else
            {
                // Zero takes this branch: (0 - 0.005) * 100 = -0.5, and the cast truncates that to
                // 0. Values between -0.005 and 0.005 likewise end at 0.
                temp = (Value - (new decimal(5)/new decimal(1000)))*new decimal(100);
            }
            // Checked before the cast, so an out-of-range input raises ArgumentException naming
            // the input rather than failing in the conversion.
            if (temp < MinDecimal)
            {
                throw new ArgumentException(string.Format("{0} is less than the minimum Money2Long value of {1}", Value, MinValue), "Value");
            }
            if (temp > MaxDecimal)
            {
                throw new ArgumentException(string.Format("{0} is larger than the maximum Money2Long value of {1}", Value, MaxValue), "Value");
            }
            // The decimal-to-Int64 cast truncates toward zero, which finishes the rounding begun
            // above.
            this.RawValue = (Int64)temp;
        }

        /// <summary>
        /// Convert to Money2 Long
        /// </summary>
        /// <param name="val">Decimal Value</param>
        /// <returns>Money2Long</returns>
        public static explicit operator Money2Long(Decimal val)
        {
            return new Money2Long(val);
        }
        #endregion
        #region From double

        /// <summary>
        /// Money2 Constructor generating a Money2Long from a double value.
        /// </summary>
        /// <param name="Value">The Value to convert to Money2.</param>
        public Money2Long(Double Value)
        {
            // Same half-away-from-zero rounding as the decimal constructor, but in double
            // arithmetic. The half-cent shift acts on the nearest representable double, not on the
            // exact decimal written.
            double temp;
            if (Value > 0)
            {
                temp = (Value + (0.005)) * 100;
            }
            else
            {
                temp = (Value - (0.005)) * 100;
            }
            // Bounds are raw hundredths, compared after scaling, as in the decimal constructor.
            if (temp < MinDouble)
            {
                throw new ArgumentException(string.Format("{0} is less than the minimum Money2Long value of {1}", Value, MinValue), "Value");
            }
            if (temp > MaxDouble)
            {
                throw new ArgumentException(string.Format("{0} is larger than the maximum Money2Long value of {1}", Value, MaxValue), "Value");
            }
            // The double-to-Int64 cast truncates toward zero: 2.5 * 100 + 0.5 = 250.5 becomes 250.
            this.RawValue = (Int64)temp;
        }

        /// <summary>
        /// Convert to Money2 Long
        /// </summary>
        /// <param name="val">Double Value</param>
        /// <returns>Money2Long</returns>
        public static explicit operator Money2Long(Double val)
        {
            return new Money2Long(val);
        }
        #endregion
        #region From Money2

        /// <summary>
        /// Convert from Money2
        /// </summary>
        /// <param name="val">Money2</param>
        /// <returns>Money2Long</returns>
        public static implicit operator Money2Long(Money2 val)
        {
            // Both types count hundredths, so the raw value carries over unchanged. This is
            // implicit because every Int32 fits in an Int64.
            return new Money2Long { RawValue = val.RawValue };
        }
        #endregion
        #region From Money4

        /// <summary>
        /// Convert from Money4
        /// </summary>
        /// <param name="val">Money4</param>
        /// <returns>Money2Long</returns>
        public static explicit operator Money2Long(Money4 val)
        {
            // Divides the raw value by 100 with half rounding away from zero. Adding ±50 before
            // integer division, which truncates toward zero, does the rounding: 12345 gives 12395
            // / 100 = 123, and -12345 gives -12395 / 100 = -123.
            Int64 temp = (val.RawValue + (val.RawValue < 0 ? -50L : 50L)) / 100L;
            return new Money2Long { RawValue = temp };
        }
        #endregion
        #region From MoneyX

        /// <summary>
        /// Convert from MoneyX
        /// </summary>
        /// <param name="val">MoneyX</param>
        /// <returns>Money2Long</returns>
        public static explicit operator Money2Long(MoneyX val)
        {
            // When MoneyX.Decimals is 0, MoneyX raw values are copied as they are. Otherwise they
            // are divided by 100 with the same ±50 rounding used for Money4.
            if (MoneyX.Decimals == 0)
            {
                return new Money2Long { RawValue = val.RawValue };
            }
            else
            {
                // For example, raw 9950 gives 10000 / 100 = 100, and raw -9949 gives -9999 / 100 =
                // -99.
                Int64 temp2 = (val.RawValue + (val.RawValue < 0 ? -50L : 50L)) / 100L;
                return new Money2Long { RawValue = temp2 };
            }
        }
        #endregion
        #region From MoneyXLong

        /// <summary>
        /// Convert from MoneyXLong
        /// </summary>
        /// <param name="val">MoneyXLong</param>
        /// <returns>Money2Long</returns>
        public static explicit operator Money2Long(MoneyXLong val)
        {
            // Follows the same MoneyX.Decimals rule as the MoneyX conversion, applied to the
            // 64-bit raw value.
            if (MoneyX.Decimals == 0)
            {
                return new Money2Long { RawValue = val.RawValue };
            }
            else
            {
                // Checked, so adding 50 at the Int64 extremes throws OverflowException instead of
                // wrapping.
                checked
                {
                    Int64 temp2 = (val.RawValue + (val.RawValue < 0 ? -50 : 50)) / 100;
                    return new Money2Long { RawValue = temp2 };
                }
            }
        }
        #endregion
        #endregion

        #region To Decimal

        /// <summary>
        /// Convert to Decimal
        /// </summary>
        /// <param name="val">Money2Long</param>
        /// <returns>Decimal</returns>
        public static implicit operator Decimal(Money2Long val)
        {
            // Exact conversion: raw 1234 gives 12.34m. Decimal holds any Int64 / 100 without loss.
            return (((Decimal)val.RawValue) / new Decimal(100));
        }
        #endregion
        #region To Money2

        /// <summary>
        /// Convert to Money2
        /// </summary>
        /// <param name="val">Money2Long</param>
        /// <returns>Money2</returns>
        public static explicit operator Money2(Money2Long val)
        {
            // Checked narrowing. A raw value outside Int32 throws OverflowException rather than
            // being silently cut to 32 bits.
            checked
            {
                Int32 temp = (Int32)val.RawValue;
                return new Money2 { RawValue = temp };
            }
        }
        #endregion
        #region To Money4

        /// <summary>
        /// Convert to Money4
        /// </summary>
        /// <param name="val">Money2Long</param>
        /// <returns>Money4</returns>
        public static explicit operator Money4(Money2Long val)
        {
            // Scales hundredths up by 100 (raw 1234 gives 123400). Both the Int64 multiply and the
            // Int32 narrowing are checked, so either overflow throws OverflowException.
            checked
            {
                Int32 temp = (Int32)(val.RawValue * 100);
                return new Money4 { RawValue = temp };
            }
        }
        #endregion
        #region To MoneyX

        /// <summary>
        /// Convert to MoneyX
        /// </summary>
        /// <param name="val">Money2Long</param>
        /// <returns>MoneyX</returns>
        public static explicit operator MoneyX(Money2Long val)
        {
            // Mirrors the MoneyX-to-Money2Long rule. With Decimals 0 the raw value is kept;
            // otherwise it is multiplied by 100. Narrowing to Int32 is checked in both branches.
            if (MoneyX.Decimals == 0)
            {
                checked
                {
                    Int32 temp = (Int32)val.RawValue;
                    return new MoneyX { RawValue = temp };
                }
            }
            else
            {
                checked
                {
                    Int32 temp2 = (Int32)(val.RawValue * 100);
                    return new MoneyX { RawValue = temp2 };
                }
            }
        }
        #endregion
        #region To MoneyXLong

        /// <summary>
        /// Convert to MoneyXLong
        /// </summary>
        /// <param name="val">Money2Long</param>
        /// <returns>MoneyXLong</returns>
        public static explicit operator MoneyXLong(Money2Long val)
        {
            // Same MoneyX.Decimals rule as above, into a 64-bit raw value, so only the multiply by
            // 100 can overflow.
            if (MoneyX.Decimals == 0)
            {
                checked
                {
                    Int64 temp = (Int64)val.RawValue;
                    return new MoneyXLong { RawValue = temp };
                }
            }
            else
            {
                checked
                {
                    Int64 temp2 = (val.RawValue * 100);
                    return new MoneyXLong { RawValue = temp2 };
                }
            }
        }
        #endregion

        #region Arithmetic

        #region Multiply
        /// <summary>
        /// Multiply by int
        /// </summary>
        /// <param name="x">Int</param>
        /// <param name="y">Money2Long</param>
        /// <returns>Money2Long</returns>
        public static Money2Long operator *(int x, Money2Long y)
        {
            // Scaling by a whole count keeps two places exactly: 3 * 12.34 gives raw 3 * 1234 =
            // 3702, which is 37.02. Overflow throws OverflowException.
            checked
            {
                Int64 temp = x * y.RawValue;
                return new Money2Long { RawValue = temp };
            }
        }

        /// <summary>
        /// Multiply by int
        /// </summary>
        /// <param name="x">Money2Long</param>
        /// <param name="y">Int</param>
        /// <returns>Money2Long</returns>
        public static Money2Long operator *(Money2Long x, int y)
        {
            // Same as the int-first overload, with the operands reversed. Overflow throws
            // OverflowException.
            checked
            {
                Int64 temp = x.RawValue * y;
                return new Money2Long { RawValue = temp };
            }
        }
        #endregion
        #region Subtract

        /// <summary>
        /// Subtract Money2Long
        /// </summary>
        /// <param name="x">Money2Long</param>
        /// <param name="y">Money2Long</param>
        /// <returns>Money2Long</returns>
        public static Money2Long operator -(Money2Long x, Money2Long y)
        {
            // Checked, so results beyond the Int64 range throw OverflowException instead of
            // wrapping.
            checked
            {
                Int64 temp = x.RawValue - y.RawValue;
                return new Money2Long { RawValue = temp };
            }
        }
        #endregion
        #region Add

        /// <summary>
        /// Add Money2Long
        /// </summary>
        /// <param name="x">Money2Long</param>
        /// <param name="y">Money2Long</param>
        /// <returns>Money2Long</returns>
        public static Money2Long operator +(Money2Long x, Money2Long y)
        {
            // Checked, so results beyond the Int64 range throw OverflowException instead of
            // wrapping.
            checked
            {
                Int64 temp = x.RawValue + y.RawValue;
                return new Money2Long { RawValue = temp };
            }
        }
        #endregion
        #region Equality

        /// <summary>
        /// Test for equality between Money2Long objects.
        /// </summary>
        /// <param name="x">Money2Long</param>
        /// <param name="y">Money2Long</param>
        /// <returns>Bool result</returns>
        public static bool operator ==(Money2Long x, Money2Long y)
        {
            // Compares raw hundredths only, so two values are equal exactly when their amounts to
            // two places match.
            return x.RawValue == y.RawValue;
        }
        
        /// <summary>
        /// Test for inequality between Money2Long objects.
        /// </summary>
        /// <param name="x">Money2Long</param>
        /// <param name="y">Money2Long</param>
        /// <returns>Bool result</returns>
        public static bool operator !=(Money2Long x, Money2Long y)
        {
            return !(x.RawValue == y.RawValue);
        }

        /// <summary>
        /// Test for less than between Money2Long objects.
        /// </summary>
        /// <param name="x">Money2Long</param>
        /// <param name="y">Money2Long</param>
        /// <returns>Bool result</returns>
        public static bool operator <(Money2Long x, Money2Long y)
        {
            return x.RawValue < y.RawValue;
        }

        /// <summary>
        /// Test for greater than between Money2Long objects.
        /// </summary>
        /// <param name="x">Money2Long</param>
        /// <param name="y">Money2Long</param>
        /// <returns>Bool result</returns>
        public static bool operator >(Money2Long x, Money2Long y)
        {
            return x.RawValue > y.RawValue;
        }

        /// <summary>
        /// Test for less than equal between Money2Long objects.
        /// </summary>
        /// <param name="x">Money2Long</param>
        /// <param name="y">Money2Long</param>
        /// <returns>Bool result</returns>
        public static bool operator <=(Money2Long x, Money2Long y)
        {
            return x.RawValue <= y.RawValue;
        }

        /// <summary>
        /// Test for greater than equal between Money2Long objects.
        /// </summary>
        /// <param name="x">Money2Long</param>
        /// <param name="y">Money2Long</param>
        /// <returns>Bool result</returns>
        public static bool operator >=(Money2Long x, Money2Long y)
        {
            return x.RawValue >= y.RawValue;
        }

        #endregion
        #region Negation

        /// <summary>
        /// Negate Money2Long
        /// </summary>
        /// <param name="x">Money2Long</param>
        /// <returns>Money2Long</returns>
        public static Money2Long operator -(Money2Long x)
        {
            // Not inside a checked block, so the default overflow context of the build applies to
            // -(Int64.MinValue).
            return new Money2Long { RawValue = -(x.RawValue) };
        }
        #endregion
        #endregion

        #region IEqualityComparer<Money> implementation.

        /// <summary>
        /// Equality comparison for class instances.
        /// </summary>
        /// <param name="x">Money2Long</param>
        /// <param name="y">Money2Long</param>
        /// <returns>Bool result</returns>
        public bool Equals(Money2Long x, Money2Long y)
        {
            // IEqualityComparer member that ignores the instance it is called on. Any Money2Long,
            // including Zero, can serve as the comparer.
            return x.RawValue == y.RawValue;
        }

        /// <summary>
        /// Hash Code Fetch
        /// </summary>
        /// <param name="obj">Money2Long</param>
        /// <returns>INSTRING Hash code result</returns>
        public int GetHashCode(Money2Long obj)
        {
            // Matches Equals(x, y). Equal raw values always give equal hashes.
            return obj.RawValue.GetHashCode();
        }
        #endregion

        #region IComparable<Money2Long> implementation.

        /// <summary>
        /// Comparison of class instances.
        /// </summary>
        /// <param name="other">Money2Long</param>
        /// <returns>INSTRING Comparison result</returns>
        public int CompareTo(Money2Long other)
        {
            // Ordering follows the signed raw value, so it agrees with the <, > and == operators.
            return this.RawValue.CompareTo(other.RawValue);
        }
        #endregion
        #region Object Overrides

        #region Equals

        /// <summary>
        /// Equality comparison against an object.
        /// </summary>
        /// <param name="obj">Object</param>
        /// <returns>Bool result.</returns>
        public override bool Equals(object obj)
        {
            // Returns false for null and for any other type, including a boxed Money2 of the same
            // amount.
            if (!(obj is Money2Long))
            {
                return false;
            }
            Money2Long temp = (Money2Long)obj;
            return this.RawValue == temp.RawValue;
        }

        #endregion

        #region GetHashCode

        /// <summary>
        /// Hash Code fetch
        /// </summary>
        /// <returns>INSTRING result</returns>
        public override int GetHashCode()
        {
            return this.RawValue.GetHashCode();
        }
        #endregion

        #region CompareTo

        /// <summary>
        /// Comparison against an object.
        /// </summary>
        /// <param name="obj">Object</param>
        /// <returns>INSTRING comparison result.</returns>
        public int CompareTo(object obj)
        {
            // Unboxing needs a boxed Money2Long. Any other type throws InvalidCastException, and
            // null throws NullReferenceException.
            Money2Long temp = (Money2Long)obj;
            return this.RawValue.CompareTo(temp.RawValue);
        }
        #endregion
        #region ToString

        /// <summary>
        /// To string with format
        /// </summary>
        /// <param name="format">String Format</param>
        /// <param name="formatProvider">Format Provider</param>
        /// <returns>String result</returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Formats the exact decimal amount. A null formatProvider falls back to the current
            // culture.
            return (((Decimal)this.RawValue) / new Decimal(100)).ToString(format, formatProvider);
        }

        /// <summary>
        /// To string with format
        /// </summary>
        /// <param name="format">String format</param>
        /// <returns>String result</returns>
        public string ToString(string format)
        {
            return this.ToString(format, null);
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            // "n2" always shows two places with the current culture's group and decimal
            // separators: raw 123456 gives "1,234.56" under an English culture.
            return (((Decimal)this.RawValue) / new Decimal(100)).ToString("n2");
        }
        #endregion
        #endregion

        #region IConvertable implementation

        #region GetTypeCode

        /// <summary>
        /// Convert GetTypeCode
        /// </summary>
        /// <returns>TypeCode result</returns>
        public TypeCode GetTypeCode()
        {
            return TypeCode.Decimal;
        }
        #endregion
        #region ToBoolean

        /// <summary>
        /// Convert ToBoolean
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Bool result</returns>
        public bool ToBoolean(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToByte

        /// <summary>
        /// Convert ToByte
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Byte result</returns>
        public byte ToByte(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToChar

        /// <summary>
        /// Convert ToChar
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Char result</returns>
        public char ToChar(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToDateTime

        /// <summary>
        /// Convert ToDateTime
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>DateTime result</returns>
        public DateTime ToDateTime(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToDecimal

        /// <summary>
        /// Convert ToDecimal
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Decimal result</returns>
        public decimal ToDecimal(IFormatProvider provider)
        {
            // Uses the implicit decimal operator, so the result is exact and the provider is not
            // consulted.
            return this;
        }
        #endregion
        #region ToDouble

        /// <summary>
        /// Convert ToDouble
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Double result</returns>
        public double ToDouble(IFormatProvider provider)
        {
            // Goes through decimal first, so the double is the nearest one to the exact two-place
            // amount.
            return (double)((decimal)this);
        }
        #endregion
        #region ToInt16

        /// <summary>
        /// Convert ToInt16
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Int16 result</returns>
        public Int16 ToInt16(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToInt32

        /// <summary>
        /// Convert ToInt32
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Int32 result</returns>
        public Int32 ToInt32(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToInt64

        /// <summary>
        /// Convert ToInt64
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Int64 result</returns>
        public Int64 ToInt64(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToSByte

        /// <summary>
        /// Convert ToSByte
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Int8 result</returns>
        public sbyte ToSByte(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToSingle

        /// <summary>
        /// Convert ToSingle
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Single result</returns>
        public float ToSingle(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToString

        /// <summary>
        /// String conversion against a format provider
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>String result</returns>
        public string ToString(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToType

        /// <summary>
        /// Convert ToType
        /// </summary>
        /// <param name="conversionType">Conversion Type</param>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>The invoker</returns>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToUInt16

        /// <summary>
        /// Convert ToUInt16
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>UInt16 result</returns>
        public UInt16 ToUInt16(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToUInt32

        /// <summary>
        /// Convert ToUInt32
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>UInt32 result</returns>
        public UInt32 ToUInt32(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToUInt64

        /// <summary>
        /// Convert ToUInt64
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>UInt64 result</returns>
        public UInt64 ToUInt64(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Fixed-point amount held as a 32-bit count of hundredths (RawValue 1234 is 12.34), giving a
    /// range of about ±21 474 836.47. Semantics match Money2Long at half the width.
    /// </summary>
    public struct Money2 : IComparable<Money2>, IEqualityComparer<Money2>, IComparable, IFormattable, IConvertible
    {
        /// <summary>
        /// Value of '0'.
        /// </summary>
        public static Money2 Zero;

        /// <summary>
        /// Minimum value Money2 can contain.
        /// </summary>
        public static Money2 MinValue;

        /// <summary>
        /// Maximum value Money2 can contain.
        /// </summary>
        public static Money2 MaxValue;

        /// <summary>
        /// Fills in the bounds before any instance exists, so the constructors' range checks always
        /// use set limits.
        /// </summary>
        static Money2()
        {
            Zero = new Money2 { RawValue = 0 };

            MinValue = new Money2 { RawValue = Int32.MinValue };
            MaxValue = new Money2 { RawValue = Int32.MaxValue };

            // Raw bounds in hundredths, compared after the input has been scaled by 100.
            MinDecimal = Int32.MinValue;
            MaxDecimal = Int32.MaxValue;

            MinDouble = Int32.MinValue;
            MaxDouble = Int32.MaxValue;
        }

        /// <summary>
        /// Minimum decimal value Money can contain.
        /// </summary>
        private static Decimal MinDecimal;

        /// <summary>
        /// Maximum decimal value Money can contain.
        /// </summary>
        private static Decimal MaxDecimal;

        /// <summary>
        /// Minimum double value Money can contain.
        /// </summary>
        private static double MinDouble;

        /// <summary>
        /// Maximum double value Money can contain.
        /// </summary>
        private static double MaxDouble;

        /// <summary>
        /// Internal integer representation of the Money2.
        /// </summary>
        internal Int32 RawValue;

        #region Raw
        #region Get RawValue

        /// <summary>
        /// Retrieve RawValue
        /// </summary>
        /// <returns>RawValue</returns>
        public Int32 GetRawValue()
        {
            return this.RawValue;
        }
        #endregion
        #region FromRawValue

        /// <summary>
        /// Convert Money2 via RawValue
        /// </summary>
        /// <param name="RawValue">RawValue</param>
        /// <returns>INSTRING Money2 Result</returns>
        public static Money2 FromRawValue(Int32 RawValue)
        {
            // Takes hundredths directly with no scaling or range check.
            return new Money2 { RawValue = RawValue };
        }
        #endregion
        #endregion

        #region Constructors

        #region From Decimal

        /// <summary>
        /// Money2 Constructor generating a Money2 from a decimal value.
        /// </summary>
        /// <param name="Value">The Value to convert to Money2.</param>
        public Money2(Decimal Value)
        {
            // Rounds half away from zero to two places: 0.125 gives (0.130) * 100 = 13, and -0.125
            // gives -13. Zero passes through the else branch to -0.5, which truncates to 0.
            decimal temp;
            if (Value > 0)
            {
                temp = (Value + (new decimal(5) / new decimal(1000))) * new decimal(100);
            }
            else
            {
                temp = (Value - (new decimal(5) / new decimal(1000))) * new decimal(100);
            }
            // Checked on the scaled value before the cast, so an out-of-range input raises
            // ArgumentException naming the input.
            if (temp < MinDecimal)
            {
                throw new ArgumentException(string.Format("{0} is less than the minimum Money2 value of {1}", Value, MinValue), "Value");
            }
            if (temp > MaxDecimal)
            {
                throw new ArgumentException(string.Format("{0} is larger than the maximum Money2 value of {1}", Value, MaxValue), "Value");
            }
            this.RawValue = (Int32)temp;
        }
        #endregion
        #region From Double

        /// <summary>
        /// Money2 Constructor generating a Money2 from a double value.
        /// </summary>
        /// <param name="Value">The Value to convert to Money2.</param>
        public Money2(Double Value)
        {
            // Same rounding as the decimal constructor, done in double arithmetic on the nearest
            // representable double.
            double temp;
            if (Value > 0)
            {
                temp = (Value + .005d) * 100d;
            }
            else
            {
                temp = (Value - .005d) * 100d;
            }
            if (temp < MinDouble)
            {
                throw new ArgumentException(string.Format("{0} is less than the minimum Money2 value of {1}", Value, MinValue), "Value");
            }
            if (temp > MaxDouble)
            {
                throw new ArgumentException(string.Format("{0} is larger than the maximum Money2 value of {1}", Value, MaxValue), "Value");
            }
            // The cast truncates toward zero, which finishes the half-away-from-zero rounding.
            this.RawValue = (Int32)temp;
        }
        #endregion
        #endregion

        #region To Decimal

        /// <summary>
        /// Convert to Decimal
        /// </summary>
        /// <param name="val">Money2</param>
        /// <returns>Decimal</returns>
        public static implicit operator Decimal(Money2 val)
        {
            // Exact conversion: raw -50 gives -0.50m.
            return (((Decimal)val.RawValue) / new Decimal(100));
        }
        #endregion
        #region From Decimal

        /// <summary>
        /// Convert to Money2
        /// </summary>
        /// <param name="val">Decimal</param>
        /// <returns>Money2</returns>
        public static implicit operator Money2(Decimal val)
        {
            return new Money2(val);
        }
        #endregion
        #region From Int

        /// <summary>
        /// Convert to Money2
        /// </summary>
        /// <param name="val">Int</param>
        /// <returns>Money2</returns>
        public static explicit operator Money2(Int32 val)
        {
            // Whole units become hundredths: 7 becomes raw 700. Checked, so values beyond the
            // Int32 raw range throw OverflowException.
            return new Money2 { RawValue = checked(val * 100) };
        }
        #endregion
        #region From Double

        /// <summary>
        /// Convert to Money2
        /// </summary>
        /// <param name="val">Double</param>
        /// <returns>Money2</returns>
        public static explicit operator Money2(Double val)
        {
            return new Money2(val);
        }
        #endregion

        #region Arithmetic

        #region Multiply
        /// <summary>
        /// Multiply by int
        /// </summary>
        /// <param name="x">Int</param>
        /// <param name="y">Money2</param>
        /// <returns>Money2</returns>
        public static Money2 operator *(Int32 x, Money2 y)
        {
            // Checked, so products beyond the Int32 range throw OverflowException: 1000 * 21
            // 474.84 overflows.
            checked
            {
                Int32 temp = x * y.RawValue;
                return new Money2 { RawValue = temp };
            }
        }

        /// <summary>
        /// Multiply by int
        /// </summary>
        /// <param name="x">Money2</param>
        /// <param name="y">Int</param>
        /// <returns>Money2</returns>
        public static Money2 operator *(Money2 x, Int32 y)
        {
            checked
            {
                // Same as the int-first overload, with the operands reversed. Overflow throws
                // OverflowException.
                Int32 temp = x.RawValue * y;
                return new Money2 { RawValue = temp };
            }
        }
        #endregion
        #region Subtract

        /// <summary>
        /// Subtract Money2
        /// </summary>
        /// <param name="x">Money2</param>
        /// <param name="y">Money2</param>
        /// <returns>Money2</returns>
        public static Money2 operator -(Money2 x, Money2 y)
        {
            checked
            {
                // Checked, so results beyond the Int32 range throw OverflowException instead of
                // wrapping.
                Int32 temp = x.RawValue - y.RawValue;
                return new Money2 { RawValue = temp };
            }
        }
        #endregion
        #region Add

        /// <summary>
        /// Add Money2
        /// </summary>
        /// <param name="x">Money2</param>
        /// <param name="y">Money2</param>
        /// <returns>Money2</returns>
        public static Money2 operator +(Money2 x, Money2 y)
        {
            checked
            {
                // Checked. Two amounts of about 11 million each already exceed the Int32 raw range
                // and throw OverflowException.
                Int32 temp = x.RawValue + y.RawValue;
                return new Money2 { RawValue = temp };
            }
        }
        #endregion
        #region Equality

        /// <summary>
        /// Test for equality between Money2 objects.
        /// </summary>
        /// <param name="x">Money2</param>
        /// <param name="y">Money2</param>
        /// <returns>Bool result</returns>
        public static bool operator ==(Money2 x, Money2 y)
        {
            // Compares raw hundredths only.
            return x.RawValue == y.RawValue;
        }

        /// <summary>
        /// Test for inequality between Money2 objects.
        /// </summary>
        /// <param name="x">Money2</param>
        /// <param name="y">Money2</param>
        /// <returns>Bool result</returns>
        public static bool operator !=(Money2 x, Money2 y)
        {
            return !(x.RawValue == y.RawValue);
        }

        /// <summary>
        /// Test for less than between Money2 objects.
        /// </summary>
        /// <param name="x">Money2</param>
        /// <param name="y">Money2</param>
        /// <returns>Bool result</returns>
        public static bool operator <(Money2 x, Money2 y)
        {
            return x.RawValue < y.RawValue;
        }

        /// <summary>
        /// Test for greater than between Money2 objects.
        /// </summary>
        /// <param name="x">Money2</param>
        /// <param name="y">Money2</param>
        /// <returns>Bool result</returns>
        public static bool operator >(Money2 x, Money2 y)
        {
            return x.RawValue > y.RawValue;
        }

        /// <summary>
        /// Test for less than equal between Money2 objects.
        /// </summary>
        /// <param name="x">Money2</param>
        /// <param name="y">Money2</param>
        /// <returns>Bool result</returns>
        public static bool operator <=(Money2 x, Money2 y)
        {
            return x.RawValue <= y.RawValue;
        }

        /// <summary>
        /// Test for greater than equal between Money2 objects.
        /// </summary>
        /// <param name="x">Money2</param>
        /// <param name="y">Money2</param>
        /// <returns>Bool result</returns>
        public static bool operator >=(Money2 x, Money2 y)
        {
            return x.RawValue >= y.RawValue;
        }

        #endregion
        #region Negation

        /// <summary>
        /// Negate Money2
        /// </summary>
        /// <param name="x">Money2</param>
        /// <returns>Money2</returns>
        public static Money2 operator -(Money2 x)
        {
            // Not inside a checked block, so the default overflow context applies to
            // -(Int32.MinValue).
            return new Money2 { RawValue = -(x.RawValue) };
        }
        #endregion
        #endregion

        #region IEqualityComparer<Money> implementation.

        /// <summary>
        /// Equality comparison for class instances.
        /// </summary>
        /// <param name="x">Money2</param>
        /// <param name="y">Money2</param>
        /// <returns>Bool result</returns>
        public bool Equals(Money2 x, Money2 y)
        {
            // Ignores the instance it is called on, so any Money2 can serve as the comparer.
            return x.RawValue == y.RawValue;
        }

        /// <summary>
        /// Hash Code Fetch
        /// </summary>
        /// <param name="obj">Money2</param>
        /// <returns>INSTRING Hash code result</returns>
        public int GetHashCode(Money2 obj)
        {
            // Agrees with Equals(x, y). Equal raw values always hash alike.
            return obj.RawValue.GetHashCode();
        }
        #endregion

        #region IComparable<Money2> implementation.

        /// <summary>
        /// Comparison of class instances.
        /// </summary>
        /// <param name="other">Money2</param>
        /// <returns>INSTRING Comparison result</returns>
        public int CompareTo(Money2 other)
        {
            // Signed raw ordering, consistent with the comparison operators.
            return this.RawValue.CompareTo(other.RawValue);
        }
        #endregion
        #region Object Overrides

        #region Equals

        /// <summary>
        /// Equality comparison against an object.
        /// </summary>
        /// <param name="obj">Object</param>
        /// <returns>Bool result.</returns>
        public override bool Equals(object obj)
        {
            // Returns false for null and for other types, including a boxed Money2Long of the same
            // amount.
            if (!(obj is Money2))
            {
                return false;
            }
            Money2 temp = (Money2)obj;
            return this.RawValue == temp.RawValue;
        }

        #endregion

        #region GetHashCode

        /// <summary>
        /// Hash Code fetch
        /// </summary>
        /// <returns>INSTRING result</returns>
        public override int GetHashCode()
        {
            return this.RawValue.GetHashCode();
        }
        #endregion

        #region CompareTo

        /// <summary>
        /// Comparison against an object.
        /// </summary>
        /// <param name="obj">Object</param>
        /// <returns>INSTRING comparison result.</returns>
        public int CompareTo(object obj)
        {
            // Unboxing needs a boxed Money2. Other types throw InvalidCastException, and null
            // throws NullReferenceException.
            Money2 temp = (Money2)obj;
            return this.RawValue.CompareTo(temp.RawValue);
        }
        #endregion
        #region ToString

        /// <summary>
        /// To string with format
        /// </summary>
        /// <param name="format">String Format</param>
        /// <param name="formatProvider">Format Provider</param>
        /// <returns>String result</returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // A null formatProvider means the current culture.
            return (((Decimal)this.RawValue) / new Decimal(100)).ToString(format, formatProvider);
        }

        /// <summary>
        /// To string with format
        /// </summary>
        /// <param name="format">String format</param>
        /// <returns>String result</returns>
        public string ToString(string format)
        {
            return this.ToString(format, null);
        }

        /// <summary>
        /// To string
        /// </summary>
        /// <returns>String result</returns>
        public override string ToString()
        {
            // Two fixed places with the current culture's separators.
            return (((Decimal)this.RawValue) / new Decimal(100)).ToString("n2");
        }
        #endregion
        #endregion

        #region IConvertable implementation

        #region GetTypeCode

        /// <summary>
        /// Convert GetTypeCode
        /// </summary>
        /// <returns>TypeCode result</returns>
        public TypeCode GetTypeCode()
        {
            // Reports Decimal so that Convert-based code treats this as a decimal.
            return TypeCode.Decimal;
        }
        #endregion
        #region ToBoolean

        /// <summary>
        /// Convert ToBoolean
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Bool result</returns>
        public bool ToBoolean(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToByte

        /// <summary>
        /// Convert ToByte
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Byte result</returns>
        public byte ToByte(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToChar

        /// <summary>
        /// Convert ToChar
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Char result</returns>
        public char ToChar(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToDateTime

        /// <summary>
        /// Convert ToDateTime
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>DateTime result</returns>
        public DateTime ToDateTime(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToDecimal

        /// <summary>
        /// Convert ToDecimal
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Decimal result</returns>
        public decimal ToDecimal(IFormatProvider provider)
        {
            // Exact, through the implicit decimal operator. The provider is not consulted.
            return this;
        }
        #endregion
        #region ToDouble

        /// <summary>
        /// Convert ToDouble
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Double result</returns>
        public double ToDouble(IFormatProvider provider)
        {
            // Goes through the exact decimal, then to the nearest double.
            return (double)((decimal)this);
        }
        #endregion
        #region ToInt16

        /// <summary>
        /// Convert ToInt16
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Int16 result</returns>
        public Int16 ToInt16(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToInt32

        /// <summary>
        /// Convert ToInt32
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Int32 result</returns>
        public Int32 ToInt32(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToInt64

        /// <summary>
        /// Convert ToInt64
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Int64 result</returns>
        public Int64 ToInt64(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToSByte

        /// <summary>
        /// Convert ToSByte
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Int8 result</returns>
        public sbyte ToSByte(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToSingle

        /// <summary>
        /// Convert ToSingle
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>Single result</returns>
        public float ToSingle(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToString

        /// <summary>
        /// String conversion against a format provider
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>String result</returns>
        public string ToString(IFormatProvider provider)
        {
            // Ignores provider and formats with "n2" in the current culture, giving the same text
            // as ToString().
            return (((Decimal)this.RawValue) / new Decimal(100)).ToString("n2");
        }
        #endregion
        #region ToType

        /// <summary>
        /// Convert ToType
        /// </summary>
        /// <param name="conversionType">Conversion Type</param>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>The invoker</returns>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToUInt16

        /// <summary>
        /// Convert ToUInt16
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>UInt16 result</returns>
        public UInt16 ToUInt16(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToUInt32

        /// <summary>
        /// Convert ToUInt32
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>UInt32 result</returns>
        public UInt32 ToUInt32(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region ToUInt64

        /// <summary>
        /// Convert ToUInt64
        /// </summary>
        /// <param name="provider">IFormatProvider</param>
        /// <returns>UInt64 result</returns>
        public UInt64 ToUInt64(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }
        #endregion
        #endregion
    }
}
