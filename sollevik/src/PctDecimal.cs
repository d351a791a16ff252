using System;

namespace sollevik {
    /// <summary>
    /// Keeps the count and total separately so that sums stay exact, and derives the ratio only
    /// when it is read.
    /// </summary>
    public struct PctDecimal : IComparable<PctDecimal>, IEquatable<PctDecimal>, IConvertible {
        private decimal _Numerator;
        private decimal _Denominator;
        public decimal Denominator {
            get { return _Denominator; }
            set { _Denominator = value; }
        }
        public decimal Numerator {
            get { return _Numerator; }
            set { _Numerator = value; }
        }
        /// <summary>
        /// No check is made here, so a zero or negative total is accepted.
        /// </summary>
        public PctDecimal(decimal Numerator, decimal Denominator) {
            _Denominator = Denominator;
            _Numerator = Numerator;
        }
        public static explicit operator decimal(PctDecimal val) {
            // A zero total gives 0 rather than throwing DivideByZeroException, so 3 of 0 reads as
            // 0.
            if (val.Denominator == 0m) return 0m;
            return val.Numerator / val.Denominator;
        }
        public static explicit operator double(PctDecimal val) {
            if (val.Denominator == 0m) return 0d;
            // Divides in decimal first, then converts the quotient to double.
            return (double)(val.Numerator / val.Denominator);
        }
        /// <summary>
        /// Unary minus operator. Returns the negation of its operand.
        /// </summary>
        public static PctDecimal operator -(PctDecimal x) {
            // Negating both parts leaves the ratio unchanged: 1 of 2 becomes -1 of -2, still 0.5.
            return new PctDecimal(-(x.Numerator), -(x.Denominator));
        }
        /// <summary>
        /// Subtraction operator. Returns the difference of two values.
        /// </summary>
        public static PctDecimal operator -(PctDecimal x, PctDecimal y) {
            // Removes a part from a sum by adding its negated count and total: 4 of 6 minus 3 of 4
            // gives 1 of 2.
            return x + new PctDecimal(-y.Numerator, -y.Denominator);
        }
        /// <summary>
        /// Equality operator. Returns a value indicating whether this instance is equal to a specified <see cref="PctDecimal"/> object.
        /// </summary>
        public static bool operator ==(PctDecimal x, PctDecimal y) {
            return x.CompareTo(y) == 0;
        }
        /// <summary>
        /// Inequality operator. Returns a value indicating whether this instance is not equal to a specified <see cref="PctDecimal"/> object.
        /// </summary>
        public static bool operator !=(PctDecimal x, PctDecimal y) {
            return x.CompareTo(y) != 0;
        }
        /// <summary>
        /// Less than operator. Returns a value indicating whether a specified instance is less than another specified instance.
        /// </summary>
        public static bool operator <(PctDecimal x, PctDecimal y) {
            return x.CompareTo(y) < 0;
        }
        /// <summary>
        /// Greater than operator.  Returns a value indicating whether a specified instance is greater than another specified instance.
        /// </summary>
        public static bool operator >(PctDecimal x, PctDecimal y) {
            return x.CompareTo(y) > 0;
        }
        /// <summary>
        /// Less than or equal to operator. Returns a value indicating whether a specified instance is less than or equal to another specified instance.
        /// </summary>
        public static bool operator <=(PctDecimal x, PctDecimal y) {
            return x.CompareTo(y) <= 0;
        }
        /// <summary>
        /// Greater than or equal to operator. Returns a value indicating whether a specified instance is more than or equal to another specified instance.
        /// </summary>
        public static bool operator >=(PctDecimal x, PctDecimal y) {
            return x.CompareTo(y) >= 0;
        }
        /// <summary>
        /// Adds two specified PctDecimals.
        /// </summary>
        public static PctDecimal operator +(PctDecimal x, PctDecimal y) {
            // Sums counts and totals rather than ratios, so partial results combine as one larger
            // sample: 1 of 2 plus 3 of 4 gives 4 of 6 (about 0.6667), not 1.25.
            return new PctDecimal(x.Numerator + y.Numerator, x.Denominator + y.Denominator);
        }

        /// <summary>
        /// Returns the decimal result rounded to the specified length.
        /// </summary>
        /// <param name="fractionLength">Specifies the length of the decimal fractional component to round the result to.</param>
        public decimal GetDecimal(int fractionLength) {
            return Numbers.Round(Decimal, fractionLength);
        }
        /// <summary>
        /// Returns the decimal value of this instance with no fractional component, <see cref="Numbers.Round0"/>.
        /// </summary>
        public decimal Decimal0 {
            get { return Numbers.Round0(Decimal); }
        }
        /// <summary>
        /// Returns the decimal value of this instance with a single fractional component, <see cref="Numbers.Round1"/>.
        /// </summary>
        public decimal Decimal1 {
            get { return Numbers.Round1(Decimal); }
        }
        /// <summary>
        /// Returns the decimal value of this instance with two fractional components, <see cref="Numbers.Round2"/>.
        /// </summary>
        public decimal Decimal2 {
            get { return Numbers.Round2(Decimal); }
        }
        /// <summary>
        /// Returns the decimal value of this instance with three fractional components, <see cref="Numbers.Round3"/>.
        /// </summary>
        public decimal Decimal3 {
            get { return Numbers.Round3(Decimal); }
        }
        /// <summary>
        /// Returns the decimal value of this instance with four fractional components, <see cref="Numbers.Round4"/>.
        /// </summary>
        public decimal Decimal4 {
            get { return Numbers.Round4(Decimal); }
        }
        /// <summary>
        /// Specifies whether this data type performs as a percentage value in general ToString() calls. If this 
        /// is set to false, ToString() returns a string indicating the calculation, eg, "1 of 2". If this is set
        /// to true, ToString() returns the decimal value as if it were a percentage. The most commong purpose of this flag
        /// is to enable selective translation, ie, currently set to false to view the calculation on a debug page.
        /// Default = true
        /// </summary>
        public static bool ToStringDisplaysPercentages = true;
        /// <summary>
        /// Converts a <see cref="PctDecimal"/> value to a <see cref="System.Decimal"/>.
        /// </summary>
        public decimal Decimal{get{ return (decimal)this;}}
        /// <summary>
        /// Converts a <see cref="PctDecimal"/> value to a <see cref="System.Double"/>.
        /// </summary>
        public double Double { get { return (double)this; } }
        /// <summary>
        /// Converts a <see cref="PctDecimal"/> value to a <see cref="System.String"/> using the specified decimalFormat string.
        /// If the decimalFormat string is null or empty, a "1 of 2" string is returned.
        /// </summary>
        public string ToString(string decimalFormat) {
            // A null or empty format always gives the "x of y" form, whatever
            // ToStringDisplaysPercentages holds.
            if (string.IsNullOrEmpty(decimalFormat))
                return string.Format("{0} of {1}", Numerator, Denominator);
            // The format applies to the ratio, so a percent format such as "p1" scales it by 100:
            // 1 of 2 prints as 50.0 with the culture's percent sign.
            return Decimal.ToString(decimalFormat);
        }
        /// <summary>
        /// If <see cref="ToStringDisplaysPercentages"/> is true, formats the decimal value as if it were a percentage.
        /// If <see cref="ToStringDisplaysPercentages"/> is false, returns a string indicating the calculation, e.g., "1 of 2".
        /// </summary>
        public override string ToString() {
            // This flag is static, so changing it affects every instance, GetTypeCode included.
            if (ToStringDisplaysPercentages)
                return Decimal.ToString("p2");
            return string.Format("{0} of {1}", Numerator, Denominator);
        }
        #region IConvertible Members
        public ulong ToUInt64(IFormatProvider provider) {
            return 0;
        }
        public sbyte ToSByte(IFormatProvider provider) {
            return 0;
        }
        public double ToDouble(IFormatProvider provider) {
            return (double)this;
        }
        public DateTime ToDateTime(System.IFormatProvider provider) {
            return new DateTime(0);
        }
        public float ToSingle(System.IFormatProvider provider) {
            return 0;
        }
        public bool ToBoolean(IFormatProvider provider) {
            return false;
        }
        public int ToInt32(IFormatProvider provider) {
            return 0;
        }
        public ushort ToUInt16(IFormatProvider provider) {
            return 0;
        }
        public short ToInt16(IFormatProvider provider) {
            return 0;
        }
        string IConvertible.ToString(IFormatProvider provider) {
            return null;
        }
        public byte ToByte(IFormatProvider provider) {
            return 0;
        }
        public char ToChar(IFormatProvider provider) {
            return '\0';
        }
        public long ToInt64(IFormatProvider provider) {
            return 0;
        }
        /// <summary>
        /// The reported type code follows the static display flag rather than the stored data.
        /// </summary>
        public TypeCode GetTypeCode() {
            if (ToStringDisplaysPercentages)
                return TypeCode.Decimal;
            return TypeCode.String;
        }
        public decimal ToDecimal(IFormatProvider provider) {
            return (decimal)this;
        }
        public object ToType(Type conversionType, IFormatProvider provider) {
            return null;
        }
        public uint ToUInt32(IFormatProvider provider) {
            return 0;
        }
        #endregion
        #region IComparable<PctDecimal> Members
        /// <summary>
        /// Ordering and the comparison operators use the ratio only, so 1 of 2 and 2 of 4 compare
        /// as equal, as do 0 of 0 and 5 of 0, which both count as 0.
        /// </summary>
        public int CompareTo(PctDecimal other) {
            return ((decimal)this).CompareTo((decimal)other);
        }
        #endregion
        #region IEquatable<PctDecimal> Members
        /// <summary>
        /// Unlike ==, this requires the same count and the same total, so 1 of 2 does not equal 2
        /// of 4 here.
        /// </summary>
        public bool Equals(PctDecimal other) {
            return this.Denominator == other.Denominator && this.Numerator == other.Numerator;
        }
        public override bool Equals(object other) {
            return (other is PctDecimal) && Equals((PctDecimal)other);
        }
        public override int GetHashCode() {
            // Values equal under Equals share a denominator, so they get the same hash. The cast
            // drops any fraction, and a denominator outside the int range throws
            // OverflowException.
            return (int)Denominator;
        }
        #endregion
    }
}
