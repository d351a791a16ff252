/*
 * Records a DEX serial session into two buffers. TraceBuffer is a compact log made of tokens and
 * data bytes, and RawTraceBuffer holds every byte sent or received, with send and read markers.
 * Token enum values are stored as one byte each, after 0x80 is subtracted. Data bytes that land in
 * the token byte range are escaped with 0x80. traceByte writes a direction token whenever the
 * direction changes, then folds common sequences (PA1* to PA4*, a digit followed by '*', and DLE
 * pairs) into single tokens. nDataBytes limits how far those folds look back, and Echo receives
 * progress letters.
 */
using System;
using System.Text;

namespace DEXLib
{
    public struct ByteLogEntry
    {
        public int seq { get; set; }
        public byte? dataByte { get; set; }
        public string message { get; set; }
        public bool wasSent { get; set; }
    }

    public class DexLog
    {
        /// <summary>
        /// Serves both as the escape byte written before data bytes that look like tokens, and as
        /// the offset between DexLogToken values and the bytes stored for them.
        /// </summary>
        public const int DexLogEsc = 0x80;

        /// <summary>
        /// True for 0x80 to 191 inclusive; TraceBuffer stores tokens as bytes in this range, so
        /// data bytes here must be escaped.
        /// </summary>
        public static bool is8BitDexLogToken(int chr)
        {
            return (chr >= DexLogEsc && chr < 192);
        }
        /// <summary>
        /// For example, the token value 288, which traceByte uses for the digit '0' followed by
        /// '*', is stored as 288 - 128 = 160.
        /// </summary>
        public static byte from16BitDexLogToken(DexLogToken Token)
        {
            return (byte)(Token - DexLogEsc);
        }

        public static DexLogToken from8BitDexLogToken(int chr)
        {
            return (DexLogToken)(chr + DexLogEsc);
        }

        /// <summary>
        /// Counts plain data bytes appended since the last token. Each token write resets it to
        /// zero, so the folding checks in traceByte never look back into a token or an escape.
        /// </summary>
        private int nDataBytes = 0;
        /// <summary>
        /// The relative time of the previous traceMilli call, used to write the time difference
        /// since that call.
        /// </summary>
        private long prior_milli = 0;
        private long start_milli;
        /// <summary>
        /// Null means no direction is current, so the next traceByte writes a time stamp and a send
        /// or read marker even if the direction is unchanged.
        /// </summary>
        private bool? wasSending;

        /// <summary>
        /// Gets the tokenized trace log, we just keep appending into it
        /// </summary>
        public BufferAccumulator TraceBuffer { get; private set; }
        /// <summary>
        /// Gets all of the characters sent/received from the comm port byte by byte
        /// </summary>
        public BufferAccumulator RawTraceBuffer { get; private set; }

        public bool hasData()
        {
            return TraceBuffer.hasData();
        }

        public int getNumberOfDataBytes()
        {
            return nDataBytes;
        }

        /// <summary>
        /// Clearing the direction forces the next traceByte to start a new send or read section;
        /// setNeitherSendingNorReceiving below does the same.
        /// </summary>
        public void end_of_handshake()
        {
            wasSending = null;
        }

        public void setNeitherSendingNorReceiving()
        {
            wasSending = null;
        }

        public void traceError(string msg)
        {
            traceErrorOrNote(msg, DexLogToken.DexLogErrorMessage);
        }

        public void traceNote(string msg)
        {
            traceErrorOrNote(msg, DexLogToken.DexLogNote);
        }

        public void traceDexID(string msg)
        {
            traceErrorOrNote(msg, DexLogToken.DexLogDexID);
        }

        public DexEcho Echo { get; private set; }
        /// <summary>
        /// start_milli is assigned last, because ReadMilli subtracts start_milli, which is still 0
        /// at that point, so start_milli receives the raw tick count.
        /// </summary>
        public DexLog(DexEcho Echo)
        {
            this.Echo = Echo;
            nDataBytes = 0;
            prior_milli = 0;
            wasSending = null;
            TraceBuffer = new BufferAccumulator();
            RawTraceBuffer = new BufferAccumulator();
            start_milli = ReadMilli();
        }

        /// <summary>
        /// Writes the time token followed by six bytes: the year modulo 100, then month, day, hour,
        /// minute and second. prior_milli is not updated.
        /// </summary>
        public void traceTimenow()
        {
            DateTime time = DateTime.Now;
            TraceBuffer.addByte(from16BitDexLogToken(DexLogToken.DexLogTime6));
            TraceBuffer.addByte((byte)(time.Year % 100));
            TraceBuffer.addByte((byte)time.Month);
            TraceBuffer.addByte((byte)time.Day);
            TraceBuffer.addByte((byte)time.Hour);
            TraceBuffer.addByte((byte)time.Minute);
            TraceBuffer.addByte((byte)time.Second);
            nDataBytes = 0;
        }

        public void compressTraceBuffer()
        {

        }

        /// <summary>
        /// Replaces only the tokenized buffer; RawTraceBuffer, the direction and the timing state
        /// are kept.
        /// </summary>
        public void ClearTraceBuffer()
        {
            TraceBuffer = new BufferAccumulator();
        }

        private long ReadMilli()
        {
            return Environment.TickCount - start_milli;
        }

        /// <summary>
        /// The gap since the last call picks the encoding. Zero gives one token. 1 to 255 gives a
        /// token plus one byte. 256 to 65535 gives a token plus two bytes, low byte first, so 300
        /// ms is written as 0x2C then 0x01. Anything larger, or a time that went backwards, gives
        /// the absolute current time in four bytes, low byte first.
        /// </summary>
        public void traceMilli()
        {
            long curr_milli = ReadMilli();
            long mills = curr_milli - prior_milli;
            if (mills == 0)
            {
                TraceBuffer.addByte(from16BitDexLogToken(DexLogToken.DexLogMilli0));
            }
            else if (curr_milli > prior_milli && mills <= 255)
            {
                TraceBuffer.addByte(from16BitDexLogToken(DexLogToken.DexLogMilli1));
                TraceBuffer.addByte((byte)mills);
            }
            else if (curr_milli > prior_milli && mills <= 65535)
            {
                TraceBuffer.addByte(from16BitDexLogToken(DexLogToken.DexLogMilli2));
                TraceBuffer.addByte((byte)mills);
                TraceBuffer.addByte((byte)(mills >> 8));
            }
            else
            {
                TraceBuffer.addByte(from16BitDexLogToken(DexLogToken.DexLogMilli4));
                TraceBuffer.addByte((byte)(curr_milli));
                TraceBuffer.addByte((byte)(curr_milli >> 8));
                TraceBuffer.addByte((byte)(curr_milli >> 16));
                TraceBuffer.addByte((byte)(curr_milli >> 24));
            }

            prior_milli = curr_milli;
            nDataBytes = 0;
        }

        /// <summary>
        /// Timeout and cancellation become single tokens. Any other code echoes 'e' and is written
        /// as a token followed by two bytes, low byte first.
        /// </summary>
        public void traceError(RS232Error errcode)
        {
            traceMilli();
            if (errcode == RS232Error.RS232_TIMEOUT)
            {
                TraceBuffer.addByte(from16BitDexLogToken(DexLogToken.DexLogTimeout));
            }
            else if (errcode == RS232Error.CANCELLED)
            {
                TraceBuffer.addByte(from16BitDexLogToken(DexLogToken.DexLogCancelled));
            }
            else
            {
                Echo.echoProgressCharacter('e');
                TraceBuffer.addByte(from16BitDexLogToken(DexLogToken.DexLogError2));
                TraceBuffer.addByte((byte)errcode);
                TraceBuffer.addByte((byte)((int)errcode >> 8));
            }
            wasSending = null;
            nDataBytes = 0;
        }

        public void traceError(Exception ex)
        {
            // Cancellation is not logged at all; every other exception is logged as an error
            // message through its Message text.
            if (ex is DEXCancellationException) return;

            traceErrorOrNote(ex.Message, DexLogToken.DexLogErrorMessage);

        }


        /// <summary>
        /// Writes a time stamp, the token, the count as two bytes (low byte first), then the id as
        /// a null-terminated string.
        /// </summary>
        public void traceUnknownColumn(string id, int nsold)
        {
            traceMilli();
            TraceBuffer.addByte(from16BitDexLogToken(DexLogToken.DexLogUnknownColumn));
            TraceBuffer.addByte((byte)nsold);
            TraceBuffer.addByte((byte)(nsold >> 8));
            TraceBuffer.addStringPlusNull(id);
            wasSending = null;
            nDataBytes = 0;
        }

        /// <summary>
        /// Notes get no time stamp, and only error messages echo 'e'. Each character keeps only its
        /// low 8 bits, and a 0 byte ends the string.
        /// </summary>
        public void traceErrorOrNote(string msg, DexLogToken Token)
        {
            if (Token != DexLogToken.DexLogNote) traceMilli();
            if (Token == DexLogToken.DexLogErrorMessage) Echo.echoProgressCharacter('e');
            TraceBuffer.addByte(from16BitDexLogToken(Token));
            foreach (char b in msg)
            {
                TraceBuffer.addByte((byte)b);
            }
            TraceBuffer.addByte(0);
            wasSending = null;
            nDataBytes = 0;
        }

        /// <summary>
        /// Resetting nDataBytes keeps the folding checks in traceByte from treating this token byte
        /// as data.
        /// </summary>
        public void traceToken(DexLogToken token)
        {
            TraceBuffer.addByte(from16BitDexLogToken(token));
            nDataBytes = 0;
        }

        /// <summary>
        /// On a change of direction, this writes a time stamp and a send or read token, and starts
        /// a new raw section: a 0 byte, then "S:" or "R:".
        /// </summary>
        public void traceByte(byte chr, bool isSending)
        {
            if (isSending != wasSending || wasSending == null)
            {
                traceMilli();
                wasSending = isSending;
                if (isSending)
                {
                    Echo.echoProgressCharacter('s');
                    traceToken(DexLogToken.DexLogSend);
                    RawTraceBuffer.addByte(0);
                    RawTraceBuffer.add(Encoding.ASCII.GetBytes("S:"), 2);
                }
                else
                {
                    Echo.echoProgressCharacter('r');
                    traceToken(DexLogToken.DexLogRead);
                    RawTraceBuffer.addByte(0);
                    RawTraceBuffer.add(Encoding.ASCII.GetBytes("R:"), 2);
                }
            }
            // The byte is written after the 0x80 escape, and the count is reset so that an escaped
            // byte never takes part in a fold.
            if (is8BitDexLogToken(chr))
            {
                TraceBuffer.addByte(DexLogEsc);
                TraceBuffer.addByte(chr);
                RawTraceBuffer.addByte(chr);
                nDataBytes = 0;
                return;
            }

            // The raw buffer receives every byte unchanged, before any folding in TraceBuffer.
            RawTraceBuffer.addByte(chr);
            // Needs three prior data bytes 'P', 'A' and a digit. For example, P A 2 followed by
            // '*' erases the three bytes and writes a single PA2Star token. Other digits fall
            // through to the digit-star fold below, so PA5* is stored as P, A and the token for
            // 5*.
            if (nDataBytes >= 3 && chr == '*' && TraceBuffer.getLastByte(2) == 'P' && TraceBuffer.getLastByte(1) == 'A')
            {
                switch ((char)TraceBuffer.getLastByte(0))
                {
                    case '1':
                        TraceBuffer.eraseLastBytes(3);
                        traceToken(DexLogToken.DexLogPA1Star);
                        return;


                    case '2':
                        TraceBuffer.eraseLastBytes(3);
                        traceToken(DexLogToken.DexLogPA2Star);
                        return;


                    case '3':
                        TraceBuffer.eraseLastBytes(3);
                        traceToken(DexLogToken.DexLogPA3Star);
                        return;


                    case '4':
                        TraceBuffer.eraseLastBytes(3);
                        traceToken(DexLogToken.DexLogPA4Star);
                        return;
                }
            }


            // A digit followed by '*' becomes token 288 plus the digit: '7' gives 295, stored as
            // the byte 167.
            if (nDataBytes >= 1 && chr == '*')
            {
                int lastbyte = TraceBuffer.getLastByte(0);
                if (lastbyte >= '0' && lastbyte <= '9')
                {
                    TraceBuffer.eraseLastByte();
                    traceToken((DexLogToken)(288 + lastbyte - '0'));
                    return;
                }
            }


            // When the previous data byte is DLE (0x10) and the new byte is '0', '1', SOH, STX or
            // ETX, the pair is replaced with one token. Any other byte after DLE is added as
            // ordinary data.
            if (nDataBytes >= 1 && TraceBuffer.getLastByte(0) == 0x10)
                if (chr == '0')
                {
                    TraceBuffer.eraseLastByte();
                    traceToken(DexLogToken.DexLogDle0);
                    return;


                }
                else if (chr == '1')
                {
                    TraceBuffer.eraseLastByte();
                    traceToken(DexLogToken.DexLogDle1);
                    return;


                }
                else if (chr == 1)
                {
                    TraceBuffer.eraseLastByte();
                    traceToken(DexLogToken.DexLogDleSoh);
                    return;


                }
                else if (chr == 3)
                {
                    TraceBuffer.eraseLastByte();
                    traceToken(DexLogToken.DexLogDleEtx);
                    return;


                }
                else if (chr == 2)
                {
                    TraceBuffer.eraseLastByte();
                    traceToken(DexLogToken.DexLogDleStx);
                    return;


                }

            // An ordinary byte is added as data and counted, so later bytes can fold it into a
            // token.
            TraceBuffer.addByte(chr);
            nDataBytes++;
        }
    }
}
