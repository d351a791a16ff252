/*
 * Collects ByteLogEntry records in an in-memory byte buffer in a compact binary form, appends that
 * buffer to a file whenever it would overflow, and later replays the file as entries.
 * AddByteLogEntry sizes each entry with CountBytes, then MaybeResizeBuffer grows or flushes the
 * buffer, then BufferEntry serialises the entry at position. GetLogEntries appends whatever is
 * still buffered, decodes the file record by record and then deletes it. The two converter structs
 * overlay an integer on its bytes, so values are split into and rebuilt from bytes in the
 * machine's native byte order. The record layout written by BufferEntry and the one read by
 * GetLogEntries must stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DEXLib
{
  /// <summary>
  /// Buffers byte log entries in memory and writes them to a log file, from which they can be read back.
  /// </summary>
  public class DEXBlockLog
  {
    /// <summary>
    /// Bit flags stored as the first byte of every record; they tell the reader which field widths
    /// and optional fields follow.
    /// </summary>
    [Flags]
    enum dlEncoding: ushort
    {
      /// <summary>
      /// Set when both the sequence number and the message length fit in a short, so each is stored
      /// in 2 bytes instead of 4.
      /// </summary>
      ShortLengths = 1,
      /// <summary>
      /// Set when the entry carries a data byte; without this flag the data byte is left out of the
      /// record.
      /// </summary>
      HasDataByte = 2,
      DataWasSent = 4,
    }

    private const int defaultBufferSize = 2048;
    private const int allocationBlockSize = 2048;
    /// <summary>
    /// The buffer grows in allocationBlockSize steps only while the needed end stays below the
    /// larger of this value and the current size. So a 2048-byte buffer can grow once, to 4096, and
    /// after that any overflow flushes instead.
    /// </summary>
    private const int maxBufferSize = 4092;

    /// <summary>
    /// Index of the next free byte in buffer, which is also the number of bytes not yet written to
    /// the file.
    /// </summary>
    private int position = 0;
    private string logFile;
    private long numberOfEntriesSeen = 0;
    /// <summary>
    /// Running average of serialised entry sizes in bytes. It is reset to zero, together with
    /// numberOfEntriesSeen, after the file has been read back.
    /// </summary>
    private long cmaSizeOfEntries = 0;

    private byte[] buffer = new byte[defaultBufferSize];
    /// <summary>
    /// Reused converter instances shared by the writing and reading paths, so each use overwrites
    /// the previous value.
    /// </summary>
    private Int16Converter shortConverter = new Int16Converter();
    private Int32Converter intConverter = new Int32Converter();

    public DEXBlockLog (string LogfileName)
    {
      logFile = LogfileName;
    }

    /// <summary>
    /// Add a log entry to the end of the current log.
    /// </summary>
    /// <param name="entry">The entry to add</param>
    public void AddByteLogEntry (ByteLogEntry entry)
    {
      // Sizing must come before MaybeResizeBuffer so there is room for the whole record before
      // BufferEntry writes it.
      int byteCount = CountBytes (entry);

      // Cumulative moving average with integer division: sizes 9 then 13 give (9 + 0*0)/1 = 9 and
      // then (13 + 1*9)/2 = 11.
      cmaSizeOfEntries = (byteCount + numberOfEntriesSeen * cmaSizeOfEntries) / (numberOfEntriesSeen + 1);
      numberOfEntriesSeen++;

      MaybeResizeBuffer (byteCount);

      BufferEntry (entry);
    }

    /// <summary>
    /// This is an iterator, so nothing here runs, not even the flush, until enumeration starts. The
    /// file is deleted and the counters reset only after the last record has been yielded, so
    /// stopping the enumeration early leaves the file in place.
    /// </summary>
    public IEnumerable<ByteLogEntry> GetLogEntries ()
    {
      if (position != 0)
        FlushBufferToFile ();

      if (File.Exists (logFile))
      {
        using (FileStream stream = new FileStream (logFile, FileMode.Open))
        {
          byte[] messageBytes = new byte[0];

          while (stream.Position < stream.Length)
          {
            int seq;
            byte? dataByte = null;
            string message = null;
            bool wasSent;
            int messageLength;

            // Fields are read in the order BufferEntry writes them: flags, sequence number,
            // optional data byte, message length, then message bytes.
            dlEncoding encoding = (dlEncoding) stream.ReadByte ();

            bool useShortLengths = (encoding & dlEncoding.ShortLengths) != 00;
            wasSent = (encoding & dlEncoding.DataWasSent) != 0;

            if (useShortLengths)
            {
              // Clear zeroes the overlaid value before its bytes are refilled from the stream.
              shortConverter.Clear ();
              shortConverter.Byte1 = (byte) stream.ReadByte ();
              shortConverter.Byte2 = (byte) stream.ReadByte ();

              seq = shortConverter.Value;
            }
            else
            {
              intConverter.Clear ();
              intConverter.Byte1 = (byte) stream.ReadByte ();
              intConverter.Byte2 = (byte) stream.ReadByte ();
              intConverter.Byte3 = (byte) stream.ReadByte ();
              intConverter.Byte4 = (byte) stream.ReadByte ();

              seq = intConverter.Value;
            }

            if ((encoding & dlEncoding.HasDataByte) != 0)
              dataByte = (byte) stream.ReadByte ();
            else
              dataByte = null;

            if (useShortLengths)
            {
              shortConverter.Clear ();
              shortConverter.Byte1 = (byte) stream.ReadByte ();
              shortConverter.Byte2 = (byte) stream.ReadByte ();

              messageLength = shortConverter.Value;
            }
            else
            {
              intConverter.Clear ();
              intConverter.Byte1 = (byte) stream.ReadByte ();
              intConverter.Byte2 = (byte) stream.ReadByte ();
              intConverter.Byte3 = (byte) stream.ReadByte ();
              intConverter.Byte4 = (byte) stream.ReadByte ();

              messageLength = intConverter.Value;
            }

            // The message array is reused across records and replaced only when a record needs at
            // least as many bytes as it holds.
            if (messageBytes.Length <= messageLength)
              messageBytes = new byte[messageLength];

            stream.Read (messageBytes, 0, messageLength);
            // Decodes only messageLength bytes, because the reused array may be longer than this
            // record's message.
            message = Encoding.Default.GetString (messageBytes, 0, messageLength);

            yield return new ByteLogEntry
            {
              seq = seq,
              dataByte = dataByte,
              message = message,
              wasSent = wasSent,
            };
          }
        }

        File.Delete (logFile);

        numberOfEntriesSeen = 0;
        cmaSizeOfEntries = 0;
      }
    }

    /// <summary>
    /// Determine the number of bytes needed to store this entry when saving to disk
    /// </summary>
    /// <param name="entry">The entry to count</param>
    /// <returns>The byte count</returns>
    private int CountBytes(ByteLogEntry entry)
    {
      // Mirrors the layout written by BufferEntry. For seq 10, message "ABC" and a data byte the
      // count is 1 + 3 + 4 + 1 = 9; with seq 40000 it becomes 1 + 3 + 8 + 1 = 13.
      int EncodingByte = 1;
      // Counts characters at one byte each, matching BufferEntry, which narrows each character to
      // a single byte.
      int messageLength = String.IsNullOrEmpty (entry.message) ? 0 : entry.message.Length;
      int defaultLengths = 8; // seqNum and message count, each 4 bytes
      int dataByte = 1;

      if (entry.seq <= Int16.MaxValue && messageLength <= Int16.MaxValue)
        defaultLengths /= 2; // seqNum and message count, each 2 bytes

      if (!entry.dataByte.HasValue)
        dataByte = 0;

      return EncodingByte + messageLength + defaultLengths + dataByte;
    }

    /// <summary>
    /// Check to see whether the given buffer can accomodate the specified number of bytes. (bytesNeeded)
    /// </summary>
    /// <param name="bytesNeeded">The number of bytes needed</param>
    private void MaybeResizeBuffer(int bytesNeeded)
    {
      // Strict comparison keeps at least one byte spare past the record; for example, position 100
      // needing 9 bytes in a 2048 buffer returns at once.
      if (position + bytesNeeded < buffer.Length)
        return;

      // Growth case: a 2048 buffer at position 2040 needing 20 bytes gives 2060 < 4092, so the
      // buffer becomes 4096 and the first position+1 bytes are copied across.
      if (position + bytesNeeded < Math.Max(buffer.Length, maxBufferSize))
      {
        byte[] newBuffer = new byte[buffer.Length + allocationBlockSize];
        Buffer.BlockCopy (buffer, 0, newBuffer, 0, position+1);
        buffer = newBuffer;
      }
      else
      {
        // Otherwise the buffered bytes go to the file and the buffer starts over. If one record is
        // still too big for it, a buffer one byte larger than the record replaces it.
        FlushBufferToFile();
        position = 0;
        if (bytesNeeded >= buffer.Length)
          buffer = new byte[bytesNeeded + 1];
      }
    }

    /// <summary>
    /// Serialises the entry at position and advances position past it; the caller must already have
    /// made room through MaybeResizeBuffer.
    /// </summary>
    private void BufferEntry (ByteLogEntry entry)
    {
      dlEncoding encoding = 0;
      int messageLength = String.IsNullOrEmpty (entry.message) ? 0 : entry.message.Length;

      int i;

      // Same test as CountBytes, so the bytes written match the count that was reserved.
      if (entry.seq <= Int16.MaxValue && messageLength <= Int16.MaxValue)
        // We can use 2 bytes to store the count and sequence number instead of 4
        encoding |= dlEncoding.ShortLengths;

      if (entry.dataByte != null)
        encoding |= dlEncoding.HasDataByte;

      if (entry.wasSent)
        encoding |= dlEncoding.DataWasSent;

      // The flags fit in one byte because only the low three bits are ever set.
      buffer [position++] = (byte)encoding;

      bool useShortLengths = (encoding & dlEncoding.ShortLengths) != 00;
      if (useShortLengths)
      {
        shortConverter.Value = (short) entry.seq;
        buffer [position++] = shortConverter.Byte1;
        buffer [position++] = shortConverter.Byte2;
      }
      else
      {
        intConverter.Value = entry.seq;
        buffer [position++] = intConverter.Byte1;
        buffer [position++] = intConverter.Byte2;
        buffer [position++] = intConverter.Byte3;
        buffer [position++] = intConverter.Byte4;
      }

      if ((encoding & dlEncoding.HasDataByte) != 0)
        buffer [position++] = entry.dataByte.Value;

      if (useShortLengths)
      {
        shortConverter.Value = (short) messageLength;
        buffer [position++] = shortConverter.Byte1;
        buffer [position++] = shortConverter.Byte2;
      }
      else
      {
        intConverter.Value = messageLength;
        buffer [position++] = intConverter.Byte1;
        buffer [position++] = intConverter.Byte2;
        buffer [position++] = intConverter.Byte3;
        buffer [position++] = intConverter.Byte4;
      }

      for (i = 0; i < messageLength; i++)
        buffer [position++] = (byte)entry.message [i];
    }

    /// <summary>
    /// Write the contents of the buffer to file
    /// </summary>
    private void FlushBufferToFile()
    {
      // Append mode creates the file if it is missing and adds after any records already there.
      using (var stream = new FileStream (logFile, FileMode.Append))
        stream.Write (buffer, 0, position);

      position = 0;
    }
  }

  /// <summary>
  /// Overlays an int and its four bytes at the same offsets, so writing Value exposes its bytes and
  /// writing the bytes rebuilds Value; Byte1 is the byte at the lowest address.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout (System.Runtime.InteropServices.LayoutKind.Explicit)]
  struct Int32Converter
  {
    [System.Runtime.InteropServices.FieldOffset (0)]
    public int Value;
    [System.Runtime.InteropServices.FieldOffset (0)]
    public byte Byte1;
    [System.Runtime.InteropServices.FieldOffset (1)]
    public byte Byte2;
    [System.Runtime.InteropServices.FieldOffset (2)]
    public byte Byte3;
    [System.Runtime.InteropServices.FieldOffset (3)]
    public byte Byte4;

    public Int32Converter(int value): this()
    {
      Value = value;
    }

    /// <summary>
    /// Zeroes all four bytes, and with them Value.
    /// </summary>
    public void Clear()
    {
      Byte1 = Byte2 = Byte3 = Byte4 = 0;
    }

    public static implicit operator int (Int32Converter value)
    {
      return value.Value;
    }

    public static implicit operator Int32Converter (int value)
    {
      return new Int32Converter (value);
    }
  }

  /// <summary>
  /// Two-byte counterpart of Int32Converter, used for the short form of sequence numbers and
  /// message lengths.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
  struct Int16Converter
  {
    [System.Runtime.InteropServices.FieldOffset(0)]
    public short Value;
    [System.Runtime.InteropServices.FieldOffset(0)]
    public byte Byte1;
    [System.Runtime.InteropServices.FieldOffset(1)]
    public byte Byte2;

    public Int16Converter (short value): this()
    {
      Value = value;
    }

    public void Clear()
    {
      Byte1 = Byte2 = 0;
    }

    public static implicit operator short (Int16Converter value)
    {
      return value.Value;
    }

    public static implicit operator Int16Converter (short value)
    {
      return new Int16Converter (value);
    }
  }
}
