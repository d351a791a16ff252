/*
 * Provides a two-decimal fixed-point number type, report layout records that round-trip through
 * XML, and a converter from Zebra label bitmap data to a PCX image. Decimal2 keeps its value as an
 * int scaled by 100. Parsing, conversion from decimal, arithmetic, comparison and formatting all
 * read or write that scaled int. ReportLayout.GetFromString reads Report elements and passes each
 * one's inner XML to DxFormat.FromXml, while ToXElement and GetXElement write the same element and
 * attribute names back out. PCX.ConvertGrfToPcx writes a fixed 128-byte header and then the
 * inverted pixel bytes, run-length encoded one Stride-sized piece at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Drawing.Printing;
using System.IO;

namespace sollevik
{

    #region Decimal Class
    /// <summary>
    /// This Decimal2 value type is stored in binary and scaled 100x to enforce 2
    /// units of accuracy directly in binary. Comparisons and calculations are made
    /// directly against the binary value, optimizing performance. This is not an
    /// exact clone of decimal, it may not cover every possible scenario.
    /// </summary>
    public struct Decimal2 : IComparable<Decimal2>, IEqualityComparer<Decimal2>, IComparable, IFormattable, IConvertible
    {
        // Properties
        // -------------------------
        public static Decimal2 Zero = new Decimal2 { RawValue = 0 };
        /// <summary>
        /// The range is that of the raw int divided by 100, so MinValue is -21474836.48 and
        /// MaxValue is 21474836.47.
        /// </summary>
        public static Decimal2 MinValue = new Decimal2 { RawValue = Int32.MinValue };
        public static Decimal2 MaxValue = new Decimal2 { RawValue = Int32.MaxValue };

        // Convert to and from this mysterious scaled integer format
        // --------------------------------------------
        public int GetRawValue()
        {
            // The raw value is the number times 100, so 12.34 is 1234 and -0.05 is -5; the default
            // struct value is raw 0, which is zero.
            return this.RawValue;
        }

        public static Decimal2 FromRawValue(int RawValue)
        {
            var d = new Decimal2();
            d.RawValue = RawValue;
            return d;
        }

        /// <summary>
        /// Brings an integer that has nDecimalPlaces implied decimals to exactly two places. Extra
        /// places are dropped by integer division, which truncates toward zero, so n=12345 with 3
        /// places gives raw 1234 (12.34). One place multiplies by 10 (5 becomes raw 50, 0.50). Zero
        /// or a negative count multiplies by 100.
        /// </summary>
        public static Decimal2 FromScaledInteger(int n, int nDecimalPlaces)
        {
            while (nDecimalPlaces > 2)
            {
                n = n / 10;
                nDecimalPlaces--;
            }
            if (nDecimalPlaces == 2)
                return new Decimal2 { RawValue = n };
            else if (nDecimalPlaces == 1)
                return new Decimal2 { RawValue = n * 10 };
            else
                return new Decimal2 { RawValue = n * 100 };
        }

        /// <summary>
        /// Null and DBNull map to null. Other values are turned into text with the invariant
        /// culture, so the decimal separator is '.', which is the only one Parse accepts.
        /// </summary>
        public static Decimal2? FromObject(object x)
        {
            if (x == null || x == DBNull.Value) return null;
            return Parse(Convert.ToString(x, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Collects every digit into one integer and counts the digits after the first '.'. For
        /// example, "-12.345" gives n=12345 with 3 places, is negated to -12345, and
        /// FromScaledInteger truncates that to -12.34. A '-' at any position negates the whole
        /// value. An empty string gives zero. Any other character, including '+', spaces, commas or
        /// an exponent, throws ArgumentException.
        /// </summary>
        public static Decimal2 Parse(string sValue)
        {
            // pull out decimal point manually
            int n = 0;
            bool bNeg = false;
            bool bDec = false;
            int nDecimalPlaces = 0;

            foreach (char c in sValue)
            {
                if (char.IsDigit(c))
                {
                    if (bDec) nDecimalPlaces++;
                    n = (n * 10) + (c - '0');
                }

                else if (c == '-')
                    bNeg = true;
                else if (c == '.')
                    bDec = true;
                else
                    throw new ArgumentException();
            }
            if (bNeg) n = -n;

            return Decimal2.FromScaledInteger(n, nDecimalPlaces);
        }

        // Constructors
        // ------------
        public Decimal2(Decimal Value)
        {
            // Adds or subtracts half a cent before scaling, and the int cast then truncates toward
            // zero, which rounds half away from zero. 1.235 becomes 124.0, which is raw 124, and
            // -1.235 becomes raw -124. Zero takes the else branch, giving -0.5, which truncates to
            // 0. The range checks run on the scaled value, so they match the int range of
            // RawValue.
            Decimal y;
            if (Value > 0)
                y = (Value + 0.005M) * 100;
            else
                y = (Value - 0.005M) * 100;

            if (y < MinDecimal)
                throw new ArgumentException(string.Format("{0} is less than the minimum Decimal2 value of {1}", Value, Decimal2.MinValue), "Value");
            if (y > MaxDecimal)
                throw new ArgumentException(string.Format("{0} is larger than the maximum Decimal2 value of {1}", Value, Decimal2.MaxValue), "Value");

            this.RawValue = (int)y;
        }

        static decimal MinDecimal = new Decimal(Int32.MinValue);
        static decimal MaxDecimal = new Decimal(Int32.MaxValue);

        // Casting
        // -----------------------
        public static implicit operator Decimal(Decimal2 val)
        {
            // Widening to decimal is exact because every raw int divided by 100 fits in a decimal,
            // so this conversion can be implicit. The reverse conversion is explicit because it
            // may round or throw.
            return (decimal)val.RawValue / 100;
        }

        public static explicit operator Decimal2(Decimal val)
        {
            return new Decimal2(val);
        }

        // Arithmetic operators
        // --------------------
        public static Decimal2 operator *(int x, Decimal2 y)
        {
            // Scales by a whole number in the raw domain, for example 3 * 1.50 (raw 150) gives raw
            // 450, which is 4.50. The checked context turns int overflow into OverflowException.
            int nVal = checked(x * y.RawValue);
            return new Decimal2{RawValue=nVal};
        }
        public static Decimal2 operator *(Decimal2 x, int y)
        {
            int nVal = checked(x.RawValue * y);
            return new Decimal2 { RawValue = nVal };
        }

        public static Decimal2 operator -(Decimal2 x, Decimal2 y)
        {
            // Subtraction and addition work directly on the raw ints because both sides share the
            // same scale of 100. Checked arithmetic throws OverflowException when the result
            // leaves the int range.
            int n = checked(x.RawValue - y.RawValue);
            return new Decimal2 { RawValue = n };
        }
        public static Decimal2 operator +(Decimal2 x, Decimal2 y)
        {
            int n = checked(x.RawValue + y.RawValue);
            return new Decimal2 { RawValue = n };
        }

        /// <summary>
        /// Each equality and ordering operator compares only the raw ints, which orders values
        /// exactly as their decimal equivalents would be ordered.
        /// </summary>
        public static bool operator ==(Decimal2 x, Decimal2 y)
        {
            return x.RawValue == y.RawValue;
        }

        public static bool operator !=(Decimal2 x, Decimal2 y)
        {
            return x.RawValue != y.RawValue;
        }

        public static bool operator <(Decimal2 x, Decimal2 y)
        {
            return x.RawValue < y.RawValue;
        }

        public static bool operator >(Decimal2 x, Decimal2 y)
        {
            return x.RawValue > y.RawValue;
        }

        public static bool operator <=(Decimal2 x, Decimal2 y)
        {
            return x.RawValue <= y.RawValue;
        }

        public static bool operator >=(Decimal2 x, Decimal2 y)
        {
            return x.RawValue >= y.RawValue;
        }


        public static Decimal2 operator -(Decimal2 x)
        {
            return new Decimal2 { RawValue = -x.RawValue };
        }

        // IEqualityComparer<T> interface
        // --------------------------
        public bool Equals(Decimal2 x, Decimal2 y)
        {
            // Any instance can act as the IEqualityComparer, because its own value is ignored.
            // Only the two arguments' raw values are compared, and the hash matches that test.
            return x.RawValue == y.RawValue;
        }

        public int GetHashCode(Decimal2 obj)
        {
            return obj.RawValue.GetHashCode();
        }

        // IComparable<Decimal2> interface
        // ------------------------
        public int CompareTo(Decimal2 other)
        {
            return RawValue.CompareTo(other.RawValue);
        }

        // Object overrides
        // -----------------------
        public override bool Equals(object obj)
        {
            // Only a boxed Decimal2 can be equal. A decimal holding the same amount returns false,
            // because it fails the type test.
            if (!(obj is Decimal2)) return false;
            Decimal2 d = (Decimal2)obj;
            return RawValue == d.RawValue;
        }
        public override int GetHashCode()
        {
            return RawValue.GetHashCode();
        }

        // IComparable Methods
        // -----------------------
        public int CompareTo(object obj)
        {
            // The unboxing cast throws InvalidCastException for any other type and
            // NullReferenceException for null.
            Decimal2 d = (Decimal2)obj;
            return RawValue.CompareTo(d.RawValue);
        }

        // IFormattable interface
        // -------------------
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Convert decimal to string first
            Decimal d = new Decimal(RawValue) / 100;
            // Formatting is handed to decimal, so every decimal format string works here. When the
            // provider is null, decimal uses the current culture.
            return d.ToString(format, formatProvider);
        }

        public string ToString(string format)
        {
            return this.ToString(format, null);
        }

        // ToString override
        // ----------------------

        public override string ToString()
        {
            // display 2 decimals
            Decimal d = (Decimal)RawValue / 100;
            // The "n2" format always shows two decimals and uses the current culture's group
            // separator, so raw 123456 shows as 1,234.56 under an English culture.
            return d.ToString("n2");
        }

        // Converts to a string with no trailing zeros/decimal point
        // Example: 2.20 becomes 2.2, 2.00 becomes 2
        public string ToStringWithNoTrailingZeros()
        {
            // Raw 220 fails the whole-number test and is formatted with "0.##" as 2.2. Raw 200 is
            // whole and is printed by integer division as 2.
            if (RawValue % 100 != 0)
            {
                decimal d = (decimal)RawValue / 100;
                return d.ToString("0.##");
            }
            else
            {
                return (RawValue / 100).ToString();
            }
        }

        /// <summary>
        /// When allowFraction is false, the fraction is dropped by integer division, which
        /// truncates toward zero. Raw 250 prints as 2 and raw -250 prints as -2.
        /// </summary>
        public string ToStringWithNoTrailingZeros(bool allowFraction)
        {
            if ((RawValue % 100 == 0) || allowFraction == false)
            {
                return (RawValue / 100).ToString();
            }
            else
            {
                decimal d = (decimal)RawValue / 100;
                return d.ToString("0.##");
            }
        }

        // IConvertible interface
        public TypeCode GetTypeCode()
        {
            // Reports Decimal as the type code, and only the decimal and double conversions below
            // return a value. Every other IConvertible member throws NotSupportedException,
            // including ToString(IFormatProvider).
            return TypeCode.Decimal;
        }


        public bool ToBoolean(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public byte ToByte(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public char ToChar(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            // Relies on the implicit Decimal2-to-decimal operator, so the result is exact.
            return this;
        }

        public double ToDouble(IFormatProvider provider)
        {
            return (double)(decimal)this;
        }

        public short ToInt16(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public int ToInt32(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public long ToInt64(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }


        public float ToSingle(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public string ToString(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        // The raw integer, a 2-decimal value is this with the last 2 digits as the
        // digits after the decimal point
        internal int RawValue;

    }
    #endregion

}

namespace sollevik
{
    // Helper class for storing info about report layouts
    public class ReportLayout
    {
        /// <summary>
        /// These three names are matched as substrings of FormatsAvailable by the IsXxxSupported
        /// checks. ToXElement also writes them as a fixed list.
        /// </summary>
        public const string HTMLFormat = "HTML";
        public const string PDFFormat = "PDF";
        public const string XMLFormat = "XML";

        public string ReportName { get; set; }
        public string UniqueID { get; set; }
        public string LayoutName { get; set; }
        public string FullDescription { get; set; }
        public int IonReportLayoutNid { get; set; }
        public string IonReportType { get; set; }
        public string FormatsAvailable { get; set; }
        public bool ActiveFlag { get; set; }
        public string AuthorName { get; set; }
        public DxFormat[] DxFormats { get; set; }

        /// <summary>
        /// Treats a null DxFormats array as zero entries, so callers don't need a null check.
        /// </summary>
        public int DxFormatCount
        {
            get
            {
                return this.DxFormats == null ? 0 : this.DxFormats.Length;
            }
        }

        /// <summary>
        /// XAttribute rejects null values, so every string property written here must be set. A
        /// null DxFormats still produces an empty DxFormats child element. FormatsAvailable is
        /// written as "HTML, XML, PDF" from the constants, and ActiveFlag and AuthorName are not
        /// written.
        /// </summary>
        public XElement ToXElement()
        {
            var x = new XElement("Report",
                new XAttribute("ReportName", this.ReportName),
                new XAttribute("UniqueID", this.UniqueID),
                new XAttribute("LayoutName", this.LayoutName),
                new XAttribute("FullDescription", this.FullDescription),
                new XAttribute("IonReportLayoutNid", this.IonReportLayoutNid),
                new XAttribute("IonReportType", this.IonReportType),
                new XAttribute("FormatsAvailable", string.Format("{0}, {1}, {2}", HTMLFormat, XMLFormat, PDFFormat)),
                new XElement("DxFormats", from f in this.DxFormats ?? new DxFormat[0] select f.GetXElement())
                );

            return x;
        }

        /// <summary>
        /// Uses plain substring search, so "PDF" matches any FormatsAvailable text that contains
        /// it, such as "HTML, XML, PDF". A null layout or an empty format gives false.
        /// </summary>
        static bool IsFormatSupported(ReportLayout ReportLayout, string Format)
        {
            return (ReportLayout != null &&
                !string.IsNullOrEmpty(ReportLayout.FormatsAvailable) &&
                !string.IsNullOrEmpty(Format) &&
                ReportLayout.FormatsAvailable.Contains(Format));
        }

        public static bool IsPDFSupported(ReportLayout ReportLayout)
        {
            return IsFormatSupported(ReportLayout, PDFFormat);
        }

        public static bool IsHTMLSupported(ReportLayout ReportLayout)
        {
            return IsFormatSupported(ReportLayout, HTMLFormat);
        }

        public static bool IsXMLSupported(ReportLayout ReportLayout)
        {
            return IsFormatSupported(ReportLayout, XMLFormat);
        }

        /// <summary>
        /// This is a lazy iterator, so the XML is not parsed until the result is first enumerated.
        /// Setting XmlResolver to null stops the document from resolving external resources. A
        /// missing attribute makes the indexer return null, which then throws on InnerText. A
        /// non-numeric layout id throws FormatException. ActiveFlag and AuthorName keep their
        /// defaults.
        /// </summary>
        public static IEnumerable<ReportLayout> GetFromString(string Source)
        {
            var doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(Source);
            var reports = doc.SelectNodes("/Reports/Report");
            foreach (System.Xml.XmlNode r in reports)
            {
                var report = new ReportLayout();
                report.ReportName = r.Attributes["ReportName"].InnerText;
                report.UniqueID = r.Attributes["UniqueID"].InnerText;
                report.LayoutName = r.Attributes["LayoutName"].InnerText;
                report.FullDescription = r.Attributes["FullDescription"].InnerText;
                report.IonReportLayoutNid = int.Parse(r.Attributes["IonReportLayoutNid"].InnerText);
                report.IonReportType = r.Attributes["IonReportType"].InnerText;
                report.FormatsAvailable = r.Attributes["FormatsAvailable"].InnerText;
                // Passes the Report element's inner XML, which is expected to be a single
                // DxFormats element written by ToXElement. LoadXml would reject text that has more
                // than one root element.
                report.DxFormats = DxFormat.FromXml(r.InnerXml).ToArray();
                yield return report;
            }
        }

    }

    public class DxFormat
    {
        public int ReportNid { get; set; }
        public string FormatName { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? LastModified { get; set; }
        public bool ActiveFlag { get; set; }

        /// <summary>
        /// Writes ActiveFlag only when it is false, as "0". FromXml treats a missing attribute as
        /// active, so the flag round-trips. CreatedOn and LastModified are not serialized.
        /// </summary>
        public XElement GetXElement()
        {
            var x = new XElement("DxFormat",
                new XAttribute("ReportNid", this.ReportNid),
                new XAttribute("FormatName", this.FormatName)
                );
            if (ActiveFlag == false)
                x.SetAttributeValue("ActiveFlag", "0");

            return x;
        }

        public static IEnumerable<DxFormat> FromXml(string Source)
        {
            var doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(Source);
            var dxFormats = doc.SelectNodes("/DxFormats/DxFormat");
            foreach (System.Xml.XmlNode r in dxFormats)
            {
                var dxFormat = new DxFormat()
                {
                    ReportNid = int.Parse(r.Attributes["ReportNid"].InnerText),
                    FormatName = r.Attributes["FormatName"].InnerText,
                    ActiveFlag = true,       // default to active
                };

                // Any ActiveFlag value other than "0" counts as active.
                var activeFlagAttributes = r.Attributes["ActiveFlag"];
                if (activeFlagAttributes != null)
                    dxFormat.ActiveFlag = (activeFlagAttributes.Value != "0");

                yield return dxFormat;
            }
        }
    }
}

namespace sollevik
{
    /// <summary>
    /// This utility converts a Grf printer file for a Zebra barcode label to a Pcx image file.
    /// Pcx is a 1-bit image format supported by Crystal.
    /// </summary>
    public class PCX
    {
        /// <summary>
        /// XOR with 0xFF inverts every bit, for example 0x0F becomes 0xF0. This way set bits in the
        /// label data map to palette index 0, which is black, and clear bits map to white.
        /// </summary>
        public static byte[] ConvertGrfToPcx(ZebraGrfData grf)
        {
            // pcx wants complemented bytes
            var wantedByteStream = from x in grf.Bytes select (byte)(x ^ 0xFF);

            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                PcxHeader.WriteBinary(bw, grf);

                // The inverted bytes are cut into Stride-sized pieces and each piece is encoded on
                // its own, so no run ever crosses a piece boundary. Because the query is lazy, the
                // inversion happens here while the bytes are written.
                foreach (byte x in from scanLine in wantedByteStream.Split<byte>(grf.Stride)
                                   from b in Compressor.CompressUsingPcxRunLengthEncoding(scanLine)
                                   select b)
                    bw.Write(x);

                bw.Flush();
                return ms.ToArray();
            }
        }

        private class PcxHeader
        {
            private const byte Manufacturer = 10;
            private const byte Version = 5;
            private const byte Encoding = 1;
            private const byte BitsPerPixel = 1;
            private const short XMin = 0;
            private const short YMin = 0;
            private const byte Reserved = 0;
            private const byte NumberOfColorPlanes = 1;
            private const short PaletteInfo = 1;
            private readonly short XMax;
            private readonly short YMax;
            private readonly short HRes;
            private readonly short VRes;
            private readonly byte[] ColorMap;
            private readonly short BytesPerScanLine;
            private readonly byte[] UnusedHeader;

            internal readonly System.Drawing.Rectangle Dimensions;
            internal readonly int UncompressedPixelDataSizeInBytes;
            internal readonly int Stride;

            internal static void WriteBinary(BinaryWriter w, ZebraGrfData grf)
            {
                // Palette entry 0 stays black (0,0,0) and entry 1 is set to white (FF,FF,FF). The
                // other fourteen entries stay zero.
                var colorMap = new byte[16 * 3];
                colorMap[3] = 0xFF;
                colorMap[4] = 0xFF;
                colorMap[5] = 0xFF;

                // Fields are written in fixed order and BinaryWriter stores each short
                // little-endian. The total is 1+1+1+1+2+2+2+2+2+2+48+1+1+2+2+58 = 128 bytes, which
                // is the PCX header size. This writer uses literal values, not the readonly fields
                // declared above.
                w.Write((byte)10);

                // Version
                w.Write((byte)5);

                // Encoding
                w.Write((byte)1);

                // BitsPerPixel
                w.Write((byte)1);

                // XMin, YMin
                w.Write((short)0);
                w.Write((short)0);

                // XMax, YMax
                w.Write((short)(grf.Bounds.Width - 1));
                // The maxima are inclusive coordinates, so an image 400 pixels wide gives an XMax
                // of 399.
                w.Write((short)(grf.Bounds.Height - 1));

                // HRes VRes
                w.Write((short)96);
                w.Write((short)96);

                // ColorMap (48 bytes)
                w.Write(colorMap);

                // Reserved
                w.Write((byte)0);

                // NumberOfColorPlanes
                w.Write((byte)1);

                // Bytes per line (Must be even)
                w.Write((short)grf.Stride);

                // PaletteInfo
                w.Write((short)1);

                // 58 bytes
                w.Write(new byte[58]);
            }
        }

        /// <summary>
        /// A byte with both top bits set (0xC0 or more) is a run code whose low six bits are the
        /// count. The byte that follows it is the value to repeat.
        /// </summary>
        public class Compressor
        {
            private const byte RunCodeMask = 192;
            private const byte RunLengthMask = 63;

            /// <summary>
            /// Runs are capped at 63 because only six bits hold the count. Seventy zero bytes
            /// encode as FF 00 C7 00. A lone byte is written bare unless it is 0xC0 or above, in
            /// which case it needs a count-1 run code so a decoder does not read it as a code: 00
            /// 00 00 C5 becomes C3 00 C1 C5.
            /// </summary>
            public static IEnumerable<byte> CompressUsingPcxRunLengthEncoding(IEnumerable<byte> input)
            {
                byte currentRunLength = 0;
                byte currentRunContent = 0;

                foreach (byte x in input)
                {
                    // The starting state of content 0 and length 0 is safe. A first byte of 0 just
                    // extends the empty run to length 1, and any other first byte falls to the
                    // else branch, where nothing is emitted because the length is still 0.
                    if (x == currentRunContent && currentRunLength < RunLengthMask)
                    {
                        // If we already have a series of this byte we can just add to the run
                        currentRunLength++;
                    }
                    else
                    {
                        // Otherwise, emit the current run (if there is one)
                        if (currentRunLength > 0)
                        {
                            if (currentRunLength > 1 || HasRunBitsSet(currentRunContent))
                            {
                                yield return MakeRunCode(currentRunLength);
                            }

                            yield return currentRunContent;
                        }

                        // Start a new run
                        currentRunContent = x;
                        currentRunLength = 1;
                    }
                }

                // An empty input leaves the length at 0. Because this is an iterator, the
                // exception surfaces only when enumeration reaches the end, not when the method is
                // called.
                if (currentRunLength == 0)
                {
                    throw new ArgumentException("The provided byte stream must not be empty.");
                }

                // Flushes the last run using the same rule as inside the loop.
                if (currentRunLength > 1 || HasRunBitsSet(currentRunContent))
                {
                    yield return MakeRunCode(currentRunLength);
                }

                // Flush the final run
                yield return currentRunContent;
            }

            /// <summary>
            /// Reverses the encoding: a run code followed by 0x00, such as C3 00, yields three zero
            /// bytes. Any byte below 0xC0 that does not follow a run code passes through unchanged.
            /// </summary>
            public static IEnumerable<byte> DecompressFromPcxRunLengthFormat(IEnumerable<byte> input)
            {
                int bytesEmitted = 0;
                int currentRunLength = 0;

                foreach (byte x in input)
                {
                    // The byte after a run code is always taken as the value to repeat, even if it
                    // is itself 0xC0 or above.
                    if (currentRunLength > 0)
                    {
                        // Emit run
                        for (int i = 0; i < currentRunLength; i++)
                        {
                            bytesEmitted++;
                            yield return x;
                        }

                        currentRunLength = 0;
                    }
                    else if (HasRunBitsSet(x))
                    {
                        // Enter Run
                        currentRunLength = ParseRunLength(x);
                    }
                    else
                    {
                        // No change
                        yield return x;
                        bytesEmitted++;
                    }
                }
            }

            private static bool HasRunBitsSet(byte code)
            {
                return (RunCodeMask & code) == RunCodeMask;
            }

            /// <summary>
            /// Rejects 64 and above because the count must fit in the low six bits. The compressor
            /// never passes more than 63.
            /// </summary>
            private static byte MakeRunCode(byte length)
            {
                if (length >= 64)
                {
                    throw new ArgumentOutOfRangeException("length", "Must be less than 64");
                }

                return (byte)(RunCodeMask | length);
            }

            /// <summary>
            /// Masks off the two flag bits, so 0xC7 gives a count of 7.
            /// </summary>
            private static byte ParseRunLength(byte runCode)
            {
                if (!HasRunBitsSet(runCode))
                {
                    throw new ArgumentOutOfRangeException("runCode", "Two most significant bits must be set");
                }

                return (byte)(RunLengthMask & runCode);
            }
        }
    }
}
