/*
 * Accumulates the bytes of one print job in a fixed 32000-byte buffer and records segments that
 * point at outside data to be placed at given offsets. PrintByteDataCount is the write cursor:
 * every AddByteData overload appends at it and advances it, and every AddSegment stores its
 * current value, so bytes and segments interleave in call order. An append that would not fit in
 * the remaining space is dropped whole rather than truncated.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Zebra.Printing
{
    /// <summary>
    /// Describes data kept outside the buffer. Source is a string, byte array or stream, and
    /// AtPrintByteDataOffset is the position in the buffer where that data belongs.
    /// </summary>
    class PrintDataSegment
    {
        public int AtPrintByteDataOffset;
        public object Source;
        public int SourceOffset;
        public int Count;
    }

    class PrintData
    {
        // Printers can only handle 32K print packages.
        const int MaxDataBufferSize = 32000;
        internal int PrintByteDataCount;
        internal System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(1252);
        internal List<PrintDataSegment> PrintDataSegments = new List<PrintDataSegment>();
        internal byte[] PrintByteData = new byte[MaxDataBufferSize];
        byte[] CrLf = { 13, 10 };

        public PrintData() // Constructor
        {
        }

        public PrintData(System.Text.Encoding enc) // Constructor
        {
            this.encoding = enc;
        }

        internal void AddSegment(string source)
        {
            PrintDataSegment PrintSegment = new PrintDataSegment();
            PrintSegment.AtPrintByteDataOffset = this.PrintByteDataCount;
            PrintSegment.Source = source;
            PrintSegment.SourceOffset = 0;
            // Count is the string's character count, not its encoded byte count.
            PrintSegment.Count = source.Length;
            this.PrintDataSegments.Add(PrintSegment);
        }

        internal void AddSegment(byte[] source, int sourceOffset, int count)
        {
            PrintDataSegment PrintSegment = new PrintDataSegment();
            PrintSegment.AtPrintByteDataOffset = this.PrintByteDataCount;
            PrintSegment.Source = source;
            PrintSegment.SourceOffset = sourceOffset;
            PrintSegment.Count = count;
            this.PrintDataSegments.Add(PrintSegment);
        }

        internal void AddSegment(System.IO.Stream source, int sourceOffset, int count)
        {
            PrintDataSegment PrintSegment = new PrintDataSegment();
            PrintSegment.AtPrintByteDataOffset = this.PrintByteDataCount;
            PrintSegment.Source = source;
            PrintSegment.SourceOffset = sourceOffset;
            PrintSegment.Count = count;
            this.PrintDataSegments.Add(PrintSegment);
        }

        /// <summary>
        /// Resets the cursor and the segment list. Old bytes stay in the array until later appends
        /// overwrite them.
        /// </summary>
        internal void Clear()
        {
            this.PrintDataSegments.Clear();
            this.PrintByteDataCount = 0;
        }

        internal void AddByteData(System.IO.Stream source, int sourceIndex, int len)
        {
            if (len > (this.PrintByteData.Length - this.PrintByteDataCount))
            {
                return;
            }

            // The read starts sourceIndex bytes past the current position, and the original
            // position is restored afterwards, so the caller sees the stream position unchanged.
            long pos = source.Position;
            source.Position = pos + sourceIndex;
            int read = 0;
            int n;
            // Loops because Read may return fewer bytes than requested. It stops at len or at the
            // end of the stream, and the cursor moves only by the bytes actually read.
            while (read < len && (n = source.Read(this.PrintByteData, this.PrintByteDataCount + read, len - read)) > 0)
            {
                read += n;
            }
            this.PrintByteDataCount += read;
            source.Position = pos;
        }

        internal void AddByteData(byte[] source, int sourceIndex, int len)
        {
            // Any exception, such as one from invalid indices, is caught, and the cursor is left
            // unchanged.
            try
            {
                if (len > (this.PrintByteData.Length - this.PrintByteDataCount))
                {
                    return;
                }
                Array.Copy(source, sourceIndex, this.PrintByteData, this.PrintByteDataCount, len);
                this.PrintByteDataCount += len;
            }
            catch
            {
            }
        }

        internal void AddByteData(string source)
        {
            try
            {
                // The check uses the encoded byte count.
                if (this.encoding.GetByteCount(source) > (this.PrintByteData.Length - this.PrintByteDataCount))
                {
                    return;
                }
                // Advances by the number of bytes written. For example, "PRINT\r\n" adds 7.
                this.PrintByteDataCount += this.encoding.GetBytes(source, 0, source.Length, this.PrintByteData, this.PrintByteDataCount);
            }
            catch
            {
            }
        }

        internal void AddCrLfToByteData()
        {
            // Appends bytes 13 and 10, which are carriage return and line feed.
            this.AddByteData(this.CrLf, 0, this.CrLf.Length);
        }
    }


    /// <summary>
    /// Holds one preformatted command line. Command starts as an empty string and returns whatever
    /// was last assigned.
    /// </summary>
    class CpclCommandString
    {

        public string Command
        {
            get
            {
                return _Command;
            }
            set
            {
                _Command = value;
            }
        }

        private String _Command = "";
    }


}
