using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.IO;

namespace sollevik
{
	/// <summary>
	/// A quantity representing either cases, or a pack that is a fraction of a case
	/// (eg, 1/2 case, or "kegs" (1/6 of a whole keg), etc).
	/// Values are stored internally as fractions.  For example, if a pack is one quarter
	/// of a case, its internal storage format will be 1/4 (carton 1, fraction 4).
	/// Of course, all retailers have cases, so it is exact, and simple to convert
	/// those.  For "breakfasts", "cakes", "favas", "units", etc, we just use fake fractions
	/// that are virtual, but useful for normalizing logic.  As an internal validation,
	/// a special fraction of 0 means "raw" - it is the native fraction and this data
	/// should never leave the device boundary.  It just means we think we are getting
	/// this right before we hook it up to the server.
	/// The raw format is scaled by 2 to reserve the bottom bit for representing mixed-container quantities.  For example, 1 crate of cold beer and 7 bottles
	/// is NOT (1 + (7 /12)) crates.  Rather, it's (1 + (7 /12))/6 cases, which may or may not be possible in practice, and may or may not be
	/// the best way to express a particular thing.  The "mixed" bit will be set aggressively, and arbitrarily.
	/// For the same reason, you can't compare two mixed quantities directly - once you do a conversion, you diverge.  In these cases, use GetDecimal() and round as you like.
	/// </summary>
	public struct CaseQty : IComparable, IConvertible
    {
        const int maxCasecount = 2160;
		long rawValue;

        /// <summary>
        /// Bit 0 is the mixed flag, bits 1 to 15 hold the fraction and bits 16 and up hold the
        /// signed quantity in units of 1/Fraction case.
        /// </summary>
        public bool IsMixed { get { return (rawValue & 1) != 0; } }
        /// <summary>
        /// The 15 fraction bits allow up to 32767, so maxCasecount (2160) always fits.
        /// </summary>
        public int Fraction { get { return (int)(((uint)rawValue & 0x0000fffe)>>1); } }
        /// <summary>
        /// The arithmetic shift keeps the sign, so a negative quantity reads back negative.
        /// </summary>
        public long Qty { get { return rawValue >> 16; } }
        public double Cases { get
        {
            if (Fraction == 0 || Fraction==1)
                return Qty;
            else if (IsMixed)
                return (double)Decimal4;    // so the comparisons work around rounding
            else
                return Qty / Fraction;
        } }

        /// <summary>
        /// This is the count of packs beyond whole cases. For example, Qty 7 with Fraction 4 gives
        /// 3 loose packs.
        /// </summary>
        public long Loose { get
        {
			if (Fraction == 0 || Fraction == 1 || IsMixed)
				return 0;
			return Qty % Fraction;
        } }

        public bool IsPositive { get { return Qty > 0; } }
        public bool IsNegative { get { return Qty < 0; } }
        public bool IsZero { get { return Qty == 0; } }

        public CaseQty AbsoluteValue { get
        {
            return IsPositive ? this : -this;
        } }

        public CaseQty? GetNullIfZero { get
        {
            if (IsZero)
                return null;
            else
                return this;
        } }


        public static CaseQty Min(CaseQty a,CaseQty b)
        {
            if (a < b)
                return a;
            else
                return b;
        }
        public static CaseQty Max(CaseQty a, CaseQty b)
        {
            if (a > b)
                return a;
            else
                return b;
        }
        /// <summary>
        /// The low 16 bits hold the fraction and the mixed flag. When both match, the raw values
        /// order the same way as the quantities.
        /// </summary>
        static bool MeasuresMatch(CaseQty x,CaseQty y)
        {
            return (x.rawValue & 0xffff)==(y.rawValue & 0xffff);
        }

        public static readonly CaseQty Zero = new CaseQty(0);
        public static implicit operator CaseQty(int val)
        {
            if (val == 0)
                return CaseQty.Zero;
            else
                return new CaseQty(val, 1);
        }
        /// <summary>
        /// The bits are built as (qty &lt;&lt; 16) + (fraction &lt;&lt; 1) + mixed. For example, 3
        /// quarters gives (3 &lt;&lt; 16) + 8 = 196616. A zero quantity always becomes raw 0,
        /// whatever the fraction, so every zero compares equal to Zero.
        /// </summary>
        static long GetRawValue(long qty, int fraction, bool isMixed)
        {
			if (qty == 0)
				return 0;
			if (fraction <= 0)
				throw new ArgumentException(string.Format("Fraction must be >= 0 - not {0}", fraction),"fraction");
			// A fraction above 2160 is rescaled to 2160 and the result is marked mixed. For
			// example, qty 5 of 1/4320 becomes (5 * 2160) / 4320 = 2.5, which the cast truncates
			// to qty 2 of 1/2160.
			if (fraction > maxCasecount)
			{
				// the fraction is too precise, so we're going to lose it and make the result invalid
				qty = (long)((double)(qty * maxCasecount) / fraction);
				fraction = maxCasecount;
				isMixed = true;
			}
            return (qty << 16) + (fraction << 1) + (isMixed ? 1 : 0);
        }
		public CaseQty(long rawValue)
		{
			this.rawValue = rawValue;
		}
        /// <summary>
        /// An unmixed value is written as cases, or as "cases/loose" with "x" and the fraction
        /// appended. For example, Qty 7 with Fraction 4 is written as "1/3x4". A mixed value is
        /// written as "q&lt;qty&gt;f&lt;fraction&gt;", and the result is parsed back and checked
        /// before it is returned.
        /// </summary>
        public static string GetRoundTripString(CaseQty Qty)
        {
            if (!Qty.IsMixed)
            {
                string ret = Qty.ToString();
                if (ret.IndexOf('/') >= 0)
                    ret += "x" + Qty.Fraction;
                return ret;
            }
            else
            {
                string ret = "q" + Qty.Qty + "f" + Qty.Fraction;
                var roundtrip = FromRoundTripString(ret);
                if (roundtrip != Qty)
                    throw new Exception();
                return ret;
            }
        }
        /// <summary>
        /// This accepts the three forms GetRoundTripString writes. A null or empty string gives
        /// Zero. Malformed text throws from the Parse calls or from the explicit throw.
        /// </summary>
        public static CaseQty FromRoundTripString(string RoundTripString)
        {
            if (string.IsNullOrEmpty(RoundTripString))  // we explicitly accept empty strings - only because the 0 results could be confused. Maybe we should just be more strict?
                return Zero;
            if (RoundTripString.StartsWith("q"))
            {
                string[] K = RoundTripString.Substring(1).Split('f');
                long q = long.Parse(K[0]);
                int f = int.Parse(K[1]);
                return new CaseQty(q, f, true);
            }
            else
            {
                // first, check for a pack of 1
                int qty = 0,mul=1;
                bool isQty = true;
                // A leading '-' followed only by digits is read as whole cases. For example, "-12"
                // gives -12 cases with fraction 1.
                for (int i = 0; i < RoundTripString.Length; i++)
                {
                    char c = RoundTripString[i];
                    if (c == '-' && i == 0)
                        mul = -1;
                    else if (Char.IsDigit(c))
                        qty = qty * 10 + (c - '0');
                    else
                    {
                        isQty = false;
                        break;
                    }
                }
                if (isQty)
                    return new CaseQty(qty * mul, 1);
                // ok, now we have a real fraction
                int fraction_index = RoundTripString.IndexOf('/');
                if (fraction_index < 0)
                    throw new Exception();
                int x_index = RoundTripString.IndexOf('x');
                // The cases part keeps its own sign, so the loose part is negated to match. For
                // example, "-1/3x4" gives -1 * 4 + -3 = -7 quarters.
                int cases = Int32.Parse(RoundTripString.Substring(0, fraction_index));
                int carton_qty = Int32.Parse(RoundTripString.Substring(fraction_index + 1, x_index - fraction_index - 1));
                int casecount = Int32.Parse(RoundTripString.Substring(x_index + 1));
                bool is_negative = RoundTripString.StartsWith("-");
                if (is_negative)
                    carton_qty = -carton_qty;
                return new CaseQty(cases * casecount + carton_qty, casecount);
            }
        }

        /// <summary>
        /// Use this to serialize to a service or to a file.  Safer than serializing the struct.
        /// Deserialize by passing it to the constructor.
        /// </summary>
		public long RawValue { get { return rawValue; } }
		/// <summary>
		/// If the converted fraction evenly divides the family casecount and is smaller, the value
		/// is restated in the family's fraction. For example, 3 of 1/4 with a family casecount of
		/// 12 becomes 9 of 1/12.
		/// </summary>
		public CaseQty(int qty, int altPackFamilyCasecount, AltPackConversion altPackConversion)
			: this(qty, altPackConversion)
		{
			int f = Fraction;
			long q = Qty;
			if (f != 0 && f < altPackFamilyCasecount && altPackFamilyCasecount % f == 0)
			{
				q *= altPackFamilyCasecount / f;
				rawValue = GetRawValue(q, altPackFamilyCasecount, false);
			}
		}

        public CaseQty(int qty, AltPackConversion altPackConversion)
        :
            this(qty,altPackConversion.AltPackIsFractionOfPrimaryPack,altPackConversion.AltPackCasecount)
        {
        }
        /// <summary>
        /// For a fractional alt pack, qty counts packs of 1/AltPackCasecount case. Otherwise each
        /// alt pack holds AltPackCasecount whole units of fraction 1.
        /// </summary>
        public CaseQty(int qty, bool AltPackIsFractionOfPrimaryPack,int AltPackCasecount)
        {
            if (AltPackIsFractionOfPrimaryPack)
                // qty is really a number of this alt pack - so convert it to refer to the primary pack casecount
                rawValue = GetRawValue(qty, AltPackCasecount, false);
			else
				rawValue = GetRawValue(qty * AltPackCasecount, 1, false);
		}

        public CaseQty(int qty, int fraction)
        {
            rawValue = GetRawValue(qty, fraction, false);
        }
        private CaseQty(long qty, int fraction, bool isMixed)
        {
            rawValue = GetRawValue(qty, fraction, isMixed);
        }
        // some basic operators are allowed, Must keep scaling,
        // excluding unsafe functions, such as *
        public static explicit operator int(CaseQty val)
        {
			if (val.Qty == 0)
				return 0;
            return (int)(val.Qty / val.Fraction);
        }
        public static explicit operator decimal(CaseQty val)
        {
			if (val.Qty == 0)
				return 0;
            else
                return (decimal)val.Qty / val.Fraction;
        }
        public static explicit operator double(CaseQty val)
        {
			if (val.Qty == 0)
				return 0;
            else
                return (double)val.Qty / val.Fraction;
        }
        public static CaseQty operator- (CaseQty x)
        {
            return new CaseQty(-x.Qty, x.Fraction, x.IsMixed);
        }

        // subtraction is implemented by negating y and adding
        public static CaseQty operator- (CaseQty x, CaseQty y)
        {
            return x + new CaseQty(-y.Qty, y.Fraction, y.IsMixed);
        }

        #region comparison operators

        // comparison operators can either work directly on raw bits,
        // or do the decimal conversion as appropriate
        public static bool operator ==(CaseQty x, CaseQty y)
        {
			if (MeasuresMatch(x, y))
				return x.rawValue == y.rawValue;
            else
                return (double)x == (double)y;
        }
        public static bool operator !=(CaseQty x, CaseQty y)
        {
			if (MeasuresMatch(x, y))
				return x.rawValue != y.rawValue;
            else
                return (double)x != (double)y;
        }
        public static bool operator <(CaseQty x, CaseQty y)
        {
			if (MeasuresMatch(x, y))
				return x.rawValue < y.rawValue;
            else
                return (double)x < (double)y;
        }
        public static bool operator >(CaseQty x, CaseQty y)
        {
			if (MeasuresMatch(x, y))
				return x.rawValue > y.rawValue;
            else
                return (double)x > (double)y;
        }
        public static bool operator <=(CaseQty x, CaseQty y)
        {
			if (MeasuresMatch(x, y))
				return x.rawValue <= y.rawValue;
            else
                return (double)x <= (double)y;
        }
        public static bool operator >=(CaseQty x, CaseQty y)
        {
			if (MeasuresMatch(x, y))
				return x.rawValue >= y.rawValue;
            else
                return (double)x >= (double)y;
        }
        #endregion
        
        public override bool Equals(Object obj)
        {
			if (!(obj is CaseQty))
				return false;
			return this == (CaseQty)obj;
        }

        public override int GetHashCode()
        {
            // there are some requirements around hash code / Equals implementations when Equals is overridden
            // https://msdn.microsoft.com/en-us/library/system.object.gethashcode(v=vs.110).aspx
            return ((double)this).GetHashCode();
        }

        /// <summary>
        /// A zero operand returns the other operand unchanged, so a zero with any fraction never
        /// changes the other value's measure.
        /// </summary>
        public static CaseQty operator+ (CaseQty x, CaseQty y)
        {
			if (x.Qty == 0)
				return y;
			if (y.Qty == 0)
				return x;
			if (MeasuresMatch(x, y))
				// both are using the same measures - just add qty
                return new CaseQty() { rawValue=x.rawValue+(y.rawValue&~0xffff) };  //  can't call our constructor here because we might blow up on some large-scale conversions
			else if (x.Fraction == y.Fraction)
				return new CaseQty(x.Qty + y.Qty, x.Fraction, x.IsMixed || y.IsMixed);
			else if (x.Fraction == 1)
				return new CaseQty(x.Qty * y.Fraction + y.Qty, y.Fraction, y.IsMixed);
			else if (y.Fraction == 1)
				return new CaseQty(y.Qty * x.Fraction + x.Qty, x.Fraction, x.IsMixed);
            else if (x.Fraction % y.Fraction == 0)
                return new CaseQty(x.Qty + y.Qty * (x.Fraction / y.Fraction), x.Fraction, x.IsMixed || y.IsMixed);
            else if (y.Fraction % x.Fraction == 0)
                return new CaseQty(y.Qty + x.Qty * (y.Fraction / x.Fraction), y.Fraction, x.IsMixed || y.IsMixed);
            else
            {
                // Unrelated fractions are multiplied together and the result is marked mixed. For
                // example, 1/3 and 1/4 use 12, and if the product exceeds 2160, GetRawValue
                // rescales the sum.
                int common_fraction = x.Fraction * y.Fraction;
                return new CaseQty(x.Qty * common_fraction / x.Fraction + y.Qty * common_fraction / y.Fraction, common_fraction, true);
            }
        }

        /// <summary>
        /// For testing purposes only - do not use as a part of normalization - this conversion will introduce massive rounding errors!
        /// </summary>
        public static explicit operator CaseQty(double d) { return new CaseQty((int)d, 1); }
		public decimal GetDecimal(int fractionLength) { return Numbers.Round(Decimal,fractionLength); }
        public decimal Decimal0 { get { return Numbers.Round0(Decimal); } }
        public decimal Decimal1 { get { return Numbers.Round1(Decimal); } }
        public decimal Decimal2 { get { return Numbers.Round2(Decimal); } }
        public decimal Decimal3 { get { return Numbers.Round3(Decimal); } }
        public decimal Decimal4 { get { return Numbers.Round4(Decimal); } }
        public decimal Decimal { get { return (decimal)this; } }
        public double Double { get { return (double)this; } }
        public string ToString(string decimalFormat)
        {
            return Decimal.ToString(decimalFormat);
        }
        /// <summary>
        /// An unmixed value prints as whole cases when it divides evenly, and as "cases/loose"
        /// otherwise. A mixed value prints as a 4-place decimal.
        /// </summary>
        public override string ToString()
        {
            if (IsMixed)
                return Decimal4.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // for a fraction of 0 or 1, the whole quantity is represented in the "qty" bits
            if (Fraction == 0 || Fraction == 1)
                return Qty.ToString(System.Globalization.CultureInfo.InvariantCulture);


            long q = Qty;
            if (q < 0)
            {
                // The quantity is made positive so that / and % give the case and loose parts. The
                // sign is then written once in front.
                q = -q;
                // for an even multiple, show in cases
                if (q % Fraction == 0)
                    return (-q / Fraction).ToString(System.Globalization.CultureInfo.InvariantCulture);
                else
                    return String.Format("-{0}/{1}", (q / Fraction).ToString(System.Globalization.CultureInfo.InvariantCulture), (q % Fraction).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                // for an even multiple, show in cases
                if (q % Fraction == 0)
                    return (q / Fraction).ToString(System.Globalization.CultureInfo.InvariantCulture);
                else
                    return String.Format("{0}/{1}", (q / Fraction).ToString(System.Globalization.CultureInfo.InvariantCulture), (q % Fraction).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// A null or non-CaseQty argument throws from the unboxing cast. Equal fractions compare by
        /// Qty, and other pairs are compared through double.
        /// </summary>
        public int CompareTo(object obj)
        {
            // This needs to be implemented to full .Net spec for MongoDB
            // http://msdn.microsoft.com/en-us/library/system.icomparable.compareto(v=vs.110).aspx
            // 
            CaseQty q = (CaseQty)obj;
            {
                if (q.Fraction ==Fraction)
                {
                    if (Qty < q.Qty)
                        return -1;
                    else if (Qty > q.Qty)
                        return 1;
                    else
                        return 0;
                }
                else
                    return ((double)this).CompareTo((double)q);
            }
        }
        /// <summary>
        /// This writes the raw 64-bit layout, so the reader constructor restores the exact value,
        /// including the fraction and the mixed flag.
        /// </summary>
        public void WriteToStream(BinaryWriter w)
        {
            w.Write(rawValue);
        }
        public CaseQty(BinaryReader r)
        {
            rawValue = r.ReadInt64();

        }


        // I don't think I want to justify implementing IConvertible since it's not really
        // a stand-alone type.  But MongoDB requires it.
        public ulong ToUInt64(IFormatProvider provider)
        {
            return 0;
        }

        [CLSCompliant(false)]
        public sbyte ToSByte(IFormatProvider provider)
        {
            return 0;
        }

        public double ToDouble(IFormatProvider provider)
        {
            if (Qty == 0)
                return 0;
            else
                return (double)Qty / Fraction;
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            return new DateTime();
        }

        public float ToSingle(IFormatProvider provider)
        {
            return 0;
        }

        public bool ToBoolean(IFormatProvider provider)
        {
            return false;
        }

        public int ToInt32(IFormatProvider provider)
        {
            return 0;
        }

        [CLSCompliant(false)]
        public ushort ToUInt16(IFormatProvider provider)
        {
            return 0;
        }

        public short ToInt16(IFormatProvider provider)
        {
            return 0;
        }

        string IConvertible.ToString(IFormatProvider provider)
        {
            return ToString();
        }

        public byte ToByte(IFormatProvider provider)
        {
            return 0;
        }

        public char ToChar(IFormatProvider provider)
        {
            return (Char)0;
        }

        public long ToInt64(IFormatProvider provider)
        {
            return 0;
        }

        public TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            if (Qty == 0)
                return 0;
            else
                return (decimal)Qty / Fraction;
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            return null;
        }

        [CLSCompliant(false)]
        public uint ToUInt32(IFormatProvider provider)
        {
            return 0;
        }
    }
}
namespace System.Linq
{
    public static class CaseQtyExtensions
    {
        public static sollevik.CaseQty Sum(this IEnumerable<sollevik.CaseQty>objs)
        {
            // An empty sequence sums to Zero. Mixed fractions follow the rules of operator +.
            return objs.Aggregate(sollevik.CaseQty.Zero, (c, k) => c + k);
        }
        public static sollevik.CaseQty Sum<T>(this IEnumerable<T> objs, Func<T, sollevik.CaseQty> selector)
        {
            return objs.Select(selector).Sum();
        }
    }
}
