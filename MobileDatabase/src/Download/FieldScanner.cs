using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MobileDatabase.Download
{
    /// <summary>
    /// FieldScanner is used when reading an ASCII file it parses it field by field
    /// 
    /// It scans fields separted by horizontal tabs, rows are separted by newlines, and Sections are
    /// separated by formfeeds.
    /// </summary>
    class FieldScanner
    {
        /// <summary>
        /// Newline between rows
        /// </summary>
        private const int LineTerminator = '\n';

        /// <summary>
        /// End of a given field
        /// </summary>
        private const int FieldTerminator = '\t';

        /// <summary>
        /// Used for between sections
        /// </summary>
        private const int SectionTerminator = '\x0C';

        /// <summary>
        /// Larger than biggest field (i.e. Trashcan.Description)
        /// </summary>
        private const int reasonablyLargeFieldLength = 2000;

        private MobileDownloadFormat FileFormat;

        /// <summary>
        /// StreamReader to get data from Download File Stream
        /// </summary>
        private StreamReader textReader;

        /// <summary>
        /// Last character read from Character
        /// </summary>
        private int iChr;  // integer value of the current char

        /// <summary>
        /// Buffer to hold Fields in
        /// </summary>
        private char[] FieldBytes = new char[reasonablyLargeFieldLength];

        /// <summary>
        /// Constructor used for a string held in memory.
        /// </summary>
        /// <param name="str"></param>
        public FieldScanner(string str)
        {
            // The text is re-encoded as UTF-16 and read back with the same encoding, so every
            // character survives unchanged; FileFormat is only recorded and is not used by the
            // scanner itself.
            FileFormat = MobileDownloadFormat.UTF8;
            textReader = new StreamReader(new MemoryStream(Encoding.Unicode.GetBytes(str)), Encoding.Unicode);
            // The scanner always holds one character of lookahead in iChr, so each Fetch method
            // starts from the first character of its field rather than calling Read first.
            iChr = textReader.Read();
        }

        /// <summary>
        /// Constructor used for a stream in the given format
        /// </summary>
        /// <param name="streamReader"></param>
        /// <param name="FileFormat"></param>
        public FieldScanner(StreamReader streamReader, MobileDownloadFormat FileFormat)
        {
            this.FileFormat = FileFormat;
            textReader = streamReader;
            // Primes the one-character lookahead; a stream that is already at its end leaves iChr
            // at -1, so HasField is false.
            iChr = textReader.Read();
        }

        public bool HasField
        {
            get
            {
                // Any printable character starts a field. A tab, a form feed or another control
                // character also counts, so an empty field still reads as present until the end of
                // the row or of the stream.
                if (this.iChr >= 0x20) return true;
                if (this.iChr == -1) return false;
                if (this.iChr == LineTerminator) return false;
                return true;
            }
        }

        /// <summary>
        /// Empty fields come back as null rather than as an empty array, so callers can tell an
        /// absent value apart from stored bytes.
        /// </summary>
        public byte[] FetchNullableUtf8String()
        {
            string s = this.FetchField();
            if (String.IsNullOrEmpty(s))
                return null;
            return Encoding.UTF8.GetBytes(s);
        }

        public byte[] FetchBigNullableUtf8String()
        {
            string s = this.FetchBigString();
            if (String.IsNullOrEmpty(s))
                return null;
            return Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// This is the reverse of the nullable fetches: null gives back an empty string, never
        /// null.
        /// </summary>
        public static string GetStringFromNullableUtf8Bytes(byte[] utf8)
        {
            if (utf8 == null)
                return string.Empty;
            return Encoding.UTF8.GetString(utf8);
        }

        public string FetchBigString()
        {
            return this.FetchField(new StringBuilder());
        }

        /// <summary>
        /// The text accumulates in the caller's StringBuilder, so a field has no length limit and
        /// the shared FieldBytes buffer is left untouched. The stopping rules are the same as in
        /// FetchField.
        /// </summary>
        public string FetchField(StringBuilder sb)
        {
            int chr = this.iChr;
            while (true)
            {
                if (chr < 0x20)
                {
                    // Other control characters below 0x20 are kept as part of the field. Only tab,
                    // newline, form feed and end of stream end it.
                    if (chr == FieldTerminator || chr == LineTerminator || chr == SectionTerminator || chr == -1)
                        break;
                }

                sb.Append((char)chr);
                chr = textReader.Read();
            }

            // Only a tab is consumed. A newline or form feed is left in iChr, so the row or
            // section end can still be seen by HasField, BumpToNextLine or BumpToNextSection.
            if (chr == FieldTerminator)
                chr = textReader.Read();

            this.iChr = chr;
            if (sb.Length == 0)
                return String.Empty;
            return sb.ToString();
        }
        /// <summary>
        /// Advances past one field the same way FetchField does, but keeps none of its text.
        /// </summary>
        public void SkipField()
        {
            int chr = this.iChr;
            while (true)
            {
                if (chr < 0x20)
                {
                    if (chr == FieldTerminator || chr == LineTerminator || chr == SectionTerminator || chr == -1)
                        break;
                }

                chr = textReader.Read();
            }

            if (chr == FieldTerminator)
                chr = textReader.Read();

            this.iChr = chr;
        }
        /// <summary>
        /// Reads a string field.
        /// </summary>
        /// <returns></returns>
        public string FetchField()
        {
            int chr = this.iChr;
            int count = 0;
            int curFieldBytesLength = FieldBytes.Length;

            while (true)
            {
                if (chr < 0x20)
                {
                    if (chr == FieldTerminator || chr == LineTerminator || chr == SectionTerminator || chr == -1)
                        break;
                }

                // The buffer grows by 500 characters at a time and the larger buffer is kept for
                // later fields. A 2600-character field, for example, grows 2000 to 2500 to 3000.
                if (count == curFieldBytesLength)
                {
                    curFieldBytesLength += 500;
                    var tempFieldLength = new char[curFieldBytesLength];
                    FieldBytes.CopyTo(tempFieldLength, 0);
                    FieldBytes = tempFieldLength;
                }

                FieldBytes[count++] = (char)chr;
                chr = textReader.Read();
            }

            if (chr == FieldTerminator)
                chr = textReader.Read();

            this.iChr = chr;
            if (count == 0)
                return String.Empty;
            // A new string is built from the used part of the buffer only, so stale characters
            // left by earlier longer fields are never returned.
            return new String(FieldBytes, 0, count);
        }


        /// <summary>
        /// This is the total number of bytes buffered by every FetchNullableByteArray and
        /// FetchBigBufferedString call on this scanner so far, not the size of one field.
        /// </summary>
        public int TotalInNullableByteArrays
        {
            get
            {
                if (this.AllBytes == null)
                    return 0;
                return this.AllBytes.Length;
            }
        }

        /// <summary>
        /// A view onto a slice of the scanner's shared BufferedBytes. It holds only an offset and a
        /// length, so the bytes stay stored once in the shared buffer.
        /// </summary>
        public class NullableByteArray : IEnumerable<byte>
        {
            public override string ToString()
            {
                return string.Format("Length={0:n0} Position={1:n0}", this.Length, this.Position);
            }

            public BufferedBytes AllBytes { get; set; }

            /// <summary>
            /// Where in the AllBytes that this byte array starts
            /// </summary>
            public int Position { get; set; }

            /// <summary>
            /// Optimization hint: Indicates how many bytes we'll copy into an array in the ToArray extension method/function
            /// </summary>
            public int Length { get; set; }

            public NullableByteArray(BufferedBytes AllBytes, int Position, int Length)
            {
                this.AllBytes = AllBytes;
                this.Position = Position;
                this.Length = Length;
            }

            /// <summary>
            /// Appends the UTF-8 encoding of s to the end of the shared buffer and records where it
            /// starts. Length is in bytes, so "é" gives a Length of 2.
            /// </summary>
            protected NullableByteArray(BufferedBytes AllBytes, string s)
            {
                this.AllBytes = AllBytes;
                this.Position = AllBytes.Length;
                var r = Encoding.UTF8.GetBytes(s);
                foreach (var b in r)
                    AllBytes.Add(b);
                this.Length = AllBytes.Length - this.Position;
            }

            protected string GetString()
            {
                var r = this.ToArray();
                return Encoding.UTF8.GetString(r, 0, r.Length);
            }

            public IEnumerator<byte> GetEnumerator()
            {
                return this.AllBytes.GetBytes(this.Position, this.Length);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.AllBytes.GetBytes(this.Position, this.Length);
            }
        }

        /// <summary>
        /// A utf8 string can be bigger than the FieldBytes (assuming it grows too big).
        /// This means the string can not just be another byte array (like we typically do with datbytes)
        /// nor can it be a chain of byte array's.  We do it this way as a way to optimze how
        /// the bytes are copied.
        /// </summary>
        public class BigBufferedString : NullableByteArray
        {
            public BigBufferedString(BufferedBytes AllBytes, string s)
                : base(AllBytes, s)
            {
            }
            public override string ToString()
            {
                return GetString();
            }
        }
        /// <summary>
        /// An append-only byte store made of 1024-byte blocks. Full blocks are chained in a linked
        /// list, and the block still being filled is held in Bytes.
        /// </summary>
        public class BufferedBytes
        {
            const int MaxBytesPerBlock = 1024;

            byte[] Bytes = new byte[MaxBytesPerBlock];
            TempBlock first = null;
            TempBlock last = null;
            int _Length = 0;
            int NbrBytesInCurrentBlock = 0;

            public override string ToString()
            {
                return string.Format("Length={0:n0}", this.Length);
            }

            /// <summary>
            /// Total length of buffer
            /// </summary>
            public int Length
            {
                get
                {
                    return _Length;
                }
            }

            /// <summary>
            /// Add another byte to our array of bytes
            /// </summary>
            /// <param name="b"></param>
            public void Add(byte b)
            {
                // The length is counted before the byte is placed, so Length always equals the
                // number of bytes stored.
                _Length++;
                if (NbrBytesInCurrentBlock < MaxBytesPerBlock)
                {
                    Bytes[NbrBytesInCurrentBlock++] = b;
                    return;
                }
                // The full block moves into the chain and a fresh array takes its place, so no
                // byte already stored is ever copied again.
                var tb = new TempBlock { Bytes = Bytes, Next = null };
                if (last == null) first = last = tb;
                else
                {
                    last.Next = tb;
                    last = tb;
                }
                NbrBytesInCurrentBlock = 0;
                Bytes = new byte[MaxBytesPerBlock];
                Bytes[NbrBytesInCurrentBlock++] = b;
            }

            /// <summary>
            /// Return an enumerator of the bytes that we have
            /// </summary>
            /// <param name="Offset"></param>
            /// <param name="Length"></param>
            /// <returns></returns>
            public IEnumerator<byte> GetBytes(int Offset, int Length)
            {
                var tb = first;
                while (tb != null && Length > 0)
                {
                    // Whole blocks are skipped until Offset falls inside one. An Offset of 2100,
                    // for example, skips two blocks and starts at index 52 of the third.
                    if (Offset >= MaxBytesPerBlock)
                    {
                        Offset -= MaxBytesPerBlock;
                        tb = tb.Next;
                        continue;
                    }
                    yield return tb.Bytes[Offset++];
                    Length--;
                }
                // Whatever Length is left over after the chained blocks is read from the block
                // still being filled. A range past the stored bytes throws.
                while (Length > 0)
                {
                    if (Offset >= NbrBytesInCurrentBlock) throw new Exception();
                    yield return Bytes[Offset++];
                    Length--;
                }
            }

            class TempBlock
            {
                public TempBlock Next { get; set; }
                public byte[] Bytes { get; set; }
            }
        }
        /// <summary>
        /// Created on first use and shared by every byte-array fetch made by this scanner instance.
        /// </summary>
        BufferedBytes AllBytes = null;

        /// <summary>
        /// The field is read with no length limit and can be decoded through TokenBlob before its
        /// UTF-8 bytes are appended to the shared buffer.
        /// </summary>
        public BigBufferedString FetchBigBufferedString(bool DecodeSafeMobileString)
        {
            if (AllBytes == null)
                AllBytes = new BufferedBytes();

            //Fetch string using a StringBuilder.  Possible that this string might be some huge value.
            var RealUtf8String = FetchField(new StringBuilder());

            //Also is it to be decoded to normal?
            if (DecodeSafeMobileString)
                RealUtf8String = MobileDatabase.Upload.TokenBlob.DecodeSafeMobileString(RealUtf8String);

            return new BigBufferedString(AllBytes, RealUtf8String);
        }

        /// <summary>
        /// Read one byte at a time until we find a utf8 field terminator. Appends each byte to the AllBytes collection.
        /// Returns a pair of integer which stores the starting position and the length of the bytes.
        /// </summary>
        /// <returns></returns>
        public NullableByteArray FetchNullableByteArray()
        {
            if (AllBytes == null)
                AllBytes = new BufferedBytes();

            var chr = this.iChr;
            var length = 0;
            var position = AllBytes.Length;
            while (true)
            {
                if (chr < 0x20)
                {
                    if (chr == FieldTerminator || chr == LineTerminator || chr == SectionTerminator || chr == -1)
                        break;
                }
                // Each character is cast straight to a byte, so only the low 8 bits are stored.
                // Characters above 0xFF do not survive this cast.
                AllBytes.Add((byte)chr);
                length++;
                chr = textReader.Read();
            }

            if (chr == FieldTerminator)
                chr = textReader.Read();

            this.iChr = chr;
            // An empty field returns null and adds nothing to AllBytes.
            if (length == 0)
                return null;  //empty

            return new NullableByteArray(AllBytes, position, length);
        }

        /// <summary>
        /// Read an Int32 value.  If there is no value, then we get null back
        /// </summary>
        /// <returns></returns>
        public int? FetchNullableInt()
        {
            // if we see the first char is the TerminatorFieldCharacter, then we scan to the next char and return null
            if (this.iChr == FieldTerminator)
            {
                this.iChr = textReader.Read();
                return null;
            }

            // At the end of a row, a section or the stream, null is returned without consuming
            // anything, so the terminator is still there for the caller.
            if (this.iChr == LineTerminator || this.iChr == SectionTerminator || this.iChr == -1)
                return null;

            return this.FetchInt();
        }


        /// <summary>
        /// Read an Int32 value.
        /// </summary>
        /// <returns></returns>
        public int FetchInt()
        {
            int v = 0;
            bool isNeg = false;
            bool wasError = false;

            int chr = this.iChr;
            while (true)
            {
                if (chr < 0x20)
                {
                    if (chr == FieldTerminator || chr == LineTerminator || chr == SectionTerminator || chr == -1)
                        break;
                }

                char c = (char)chr;
                if (c >= '0' && c <= '9')
                {
                    // There is no overflow check. In the default unchecked context, digits beyond
                    // the int range wrap silently.
                    v = v * 10 + (c - '0');
                }
                else if (c == '-')
                {
                    // A minus sign anywhere in the field marks it negative, so "5-" reads as -5. A
                    // second minus makes the field invalid.
                    if (isNeg)
                        wasError = true;
                    isNeg = true;
                }
                else
                {
                    wasError = true;
                }

                chr = textReader.Read();
            }
            if (chr == FieldTerminator)
                chr = textReader.Read();

            this.iChr = chr;

            // Any bad character makes the whole field 0, and an empty field is also 0, so this
            // method cannot tell 0 from invalid or missing input.
            if (wasError) return 0;
            if (isNeg) return -v;
            return v;
        }
        
        /// <summary>
        /// Uses the same rules as FetchInt, with 64-bit accumulation.
        /// </summary>
        public long FetchLong()
        {
            long v = 0;
            bool isNeg = false;
            bool wasError = false;

            int chr = this.iChr;
            while (true)
            {
                if (chr < 0x20)
                {
                    if (chr == FieldTerminator || chr == LineTerminator || chr == SectionTerminator || chr == -1)
                        break;
                }

                char c = (char)chr;
                if (c >= '0' && c <= '9')
                {
                    v = v * 10 + (c - '0');
                }
                else if (c == '-')
                {
                    if (isNeg)
                        wasError = true;
                    isNeg = true;
                }
                else
                {
                    wasError = true;
                }

                chr = textReader.Read();
            }
            if (chr == FieldTerminator)
                chr = textReader.Read();

            this.iChr = chr;

            if (wasError) return 0;
            if (isNeg) return -v;
            return v;
        }

        /// <summary>
        /// Returns everything up to the next form feed, including any tabs and newlines, and
        /// consumes the form feed.
        /// </summary>
        public string FetchSection()
        {
            int chr = this.iChr;
            var sb = new StringBuilder();
            while (true)
            {
                if (chr < 0x20)
                {
                    if (chr == SectionTerminator || chr == -1)
                        break;
                }

                sb.Append((char)chr);
                chr = textReader.Read();
            }

            if (chr == SectionTerminator)
                chr = textReader.Read();

            this.iChr = chr;
            if (sb.Length == 0)
                return String.Empty;

            return sb.ToString();
        }

        public void BumpToNextSection()
        {
            int chr = this.iChr;
            while (true)
            {
                if (chr < 0x20)
                {
                    if (chr == SectionTerminator || chr == -1)
                        break;
                }

                chr = textReader.Read();
            }

            if (chr == SectionTerminator)
                chr = textReader.Read();

            this.iChr = chr;
        }

        /// <summary>
        /// Used only for debugging, counts the calls to BumpToNextLine
        /// </summary>
        public int NumberOfCallsToBumpToNextLine { get; set; }

        /// <summary>
        /// Skips the rest of the current row, including any unread fields. It stops before a form
        /// feed, so the section end is not lost.
        /// </summary>
        public void BumpToNextLine()
        {
            this.NumberOfCallsToBumpToNextLine++;

            int chr = this.iChr;
            while (true)
            {
                if (chr < 0x20)
                {
                    if (chr == LineTerminator || chr == SectionTerminator || chr == -1)
                        break;
                }

                chr = textReader.Read();
            }

            if (chr == LineTerminator)
                chr = textReader.Read();

            this.iChr = chr;
        }

        public bool? FetchNullableBool()
        {
            string s = this.FetchField();
            if (s == null || s.Length == 0)
                return null;
            // Only "0" means false. Any other non-empty text, such as "no" or "00", means true.
            if (s == "0")
                return false;
            return true;
        }
        public bool FetchBool()
        {
            int v = this.FetchInt();
            return v != 0;
        }
        /// <summary>
        /// Returns a decimal that has two decimal places
        /// </summary>
        /// <returns></returns>
        public decimal FetchAmount2()
        {
            // The field holds hundredths as an integer, so "1250" gives 12.50 and an invalid field
            // gives 0.00.
            int v = this.FetchInt();
            return ((decimal)v) / 100;
        }

        /// <summary>
        /// Returns a decimal that has two decimal places, or null if not found
        /// </summary>
        /// <returns></returns>
        public decimal? FetchNullableAmount2()
        {
            int? v = this.FetchNullableInt();
            if (v == null)
                return null;
            return ((decimal)(int)v) / 100;
        }

        /// <summary>
        /// Returns a decimal that has three decimal places. The name FetchDecimal here is vestigural
        /// </summary>
        /// <returns></returns>
        public decimal FetchDecimal3()
        {
            // Thousandths: "1250" gives 1.250.
            int v = this.FetchInt();
            return ((decimal)v) / 1000;
        }

        public decimal? FetchNullableAmount3()
        {
            int? v = this.FetchNullableInt();
            if (v == null)
                return null;
            return ((decimal)(int)v) / 1000;
        }

        public decimal FetchDecimal4()
        {
            // Ten-thousandths: "1250" gives 0.1250.
            int v = this.FetchInt();
            return ((decimal)v) / 10000;
        }

        public decimal? FetchNullableAmount4()
        {
            int? v = this.FetchNullableInt();
            if (v == null)
                return null;
            return ((decimal)(int)v) / 10000;
        }

        public string FetchNullableString()
        {
            string s = this.FetchField();
            if (String.IsNullOrEmpty(s))
                return null;
            return s;
        }

        /// <summary>
        /// Whoa.  When anything comes up "missing" then we return the minimum date value.
        /// </summary>
        /// <returns></returns>
        public DateTime FetchDate()
        {
            string s = this.FetchField();
            if (string.IsNullOrEmpty(s))
                return DateTime.MinValue;
            // Only an empty field maps to MinValue. Text that is not in yyyyMMdd format throws a
            // FormatException.
            return DateTime.ParseExact(s, "yyyyMMdd", null);
        }

        public sollevik.ShortDate? FetchNullableShortDate()
        {
            string s = this.FetchField();
            if (string.IsNullOrEmpty(s))
                return null;
            // The field holds the date as an integer. Non-numeric text throws rather than
            // returning null.
            return new sollevik.ShortDate(int.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
        }

        public sollevik.ShortDate FetchShortDate()
        {
            var sd = this.FetchNullableShortDate();
            if (sd == null)
                return sollevik.ShortDate.MinValue;
            return (sollevik.ShortDate)sd;
        }

        public DateTime FetchDateTime()
        {
            string s = this.FetchField();
            if (string.IsNullOrEmpty(s))
                return DateTime.MinValue;
            return DateTime.ParseExact(s, "yyyyMMdd:HHmmss", null);
        }

        public DateTime? FetchNullableDateTime()
        {
            string s = this.FetchField();
            if (string.IsNullOrEmpty(s))
                return null;
            return DateTime.ParseExact(s, "yyyyMMdd:HHmmss", null);
        }

        public DateTime FetchDateTimeWithTimezone()
        {
            string s = this.FetchField();
            if (string.IsNullOrEmpty(s))
                return DateTime.MinValue;
            // "O" is the round-trip format, so the offset or UTC marker in the text carries
            // through to the parsed value.
            return DateTime.ParseExact(s, "O", null, System.Globalization.DateTimeStyles.RoundtripKind);
        }

        public DateTime? FetchNullableDateTimeWithTimezone()
        {
            string s = this.FetchField();
            if (string.IsNullOrEmpty(s))
                return null;
            return DateTime.ParseExact(s, "O", null, System.Globalization.DateTimeStyles.RoundtripKind);
        }
    }
}
