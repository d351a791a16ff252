/*
 * Turns a recorded DEX trace into readable text: the constructor rewinds the BufferAccumulator,
 * and DoDump reads it byte by byte, expanding single-byte log tokens into labels, timestamps and
 * protocol characters in a detail log. Bytes seen between start-block and end-block tokens are
 * also copied into current_block by outputChar. A keep-block token moves those bytes into a
 * summary and checks them for bytes above 127. The constructor then appends that summary to the
 * detail text, exposes the result as Detail and drops its buffers, so each instance decodes once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DEXLib {
	public class DexDump {

		#region Constants

		/// <summary>
		/// Capacity of current_block; bytes past 256 in one block still appear in the detail but
		/// are not stored.
		/// </summary>
		const int	sizeof_current_block			= 256;
		/// <summary>
		/// Byte value that GetPrintableCharacter shows as "Dle"; outputChar treats a stored one as
		/// a prefix to drop together with the byte after it.
		/// </summary>
		const int	dle_char						= 16;
		#endregion

		#region Variables

		/// <summary>
		/// Set when the trace ends in the middle of a token's payload; the constructor then adds a
		/// notice to both outputs.
		/// </summary>
		bool		isTruncated;
		byte[]		current_block;
		/// <summary>
		/// Count of valid bytes in current_block; reset by start-block and keep-block tokens.
		/// </summary>
		int			nBlockBytes;        /* block variables */
		/// <summary>
		/// start_block and end_block bound the capture window: bytes are stored only while the
		/// first is true and the second false.
		/// </summary>
		bool		start_block;
		bool		end_block;

		/// <summary>
		/// Holds kept block contents and the grouped garbled-data reports; it is appended to the
		/// detail at the end.
		/// </summary>
		private readonly StringBuilder summaryOfDexProtocol;
		private readonly StringBuilder detailOfDexProtocol;

		private readonly BufferAccumulator TraceBuffer;
        #endregion

        #region Properties
        /// <summary>
        /// Full decoded text, set once by the constructor.
        /// </summary>
        public string Detail { get; private set; }
		#endregion

		#region Utility Routines
		/// <summary>
		/// Maps a byte to a short label: 32 to 127 as itself, named control codes by name, other
		/// values 1 to 25 as a caret letter (6 gives "^f"), and anything else as a backslash and
		/// two hex digits (200 gives "\c8").
		/// </summary>
		public static string GetPrintableCharacter(byte chr) {
			if(chr >= 32 && chr <= 127) {
				return ((char)chr).ToString();
			}

			switch(chr) {
				case 8	:	return("Bs");
				case 24	:	return("Can");
				case 13	:	return("Cr");
				case 16	:	return("Dle");
				case 5	:	return("Enq");
				case 4	:	return("Eot");
				case 27	:	return("Esc");
				case 23	:	return("Etb");
				case 3	:	return("Etx");
				case 10	:	return("Lf");
				case 21	:	return("Nak");
				case 1	:	return("Soh");
				case 2	:	return("Stx");
				case 19	:	return("Xof");
				case 17	:	return("Xon");
				case 0	:	return("Nul");

				default	:	/* if the character is 01-25, show it as ^a */
						if(chr >= 1 && chr < 26) {
							return("^" + (char) ((chr-1)+(int)'a'));
						}

						/* if > 255, it's an id part, not a char */
						if(chr > 255) {
							return(String.Format(@"\{0:x4}", chr));
						}

						/* otherwise hex value */
						
						return(String.Format(@"\{0:x2}",chr));
			}
		}
		#endregion
		#region Bit-readers

		/// <summary>
		/// Returns false once the accumulator has no bytes left, which callers treat as truncation
		/// or the end of the trace.
		/// </summary>
		private  bool readByte(out byte nextByte) {
			return TraceBuffer.fetchNextByte(out nextByte);
		}

		/// <summary>
		/// Fills block[0..nbytes) in order and stops at the first missing byte, leaving earlier
		/// entries written; the array must be at least nbytes long.
		/// </summary>
		private bool readBlock(byte[] block, int nbytes) {
			for(int i=0; i<nbytes; ++i) {
				if(!readByte(out block[i])) {
					return false;
				}
			}

			return true;
		}
		#endregion

		#region Main Dump Method

		/// <summary>
		/// Writes one character to the detail and, inside an open block, to current_block. A stored
		/// DLE is removed instead of storing the next byte, so the pair DLE, '0' leaves neither in
		/// the block; values 22 and 0, and bytes past 256, are not stored.
		/// </summary>
		private void outputChar(int chr) {
			if(start_block && !end_block) {
				if((nBlockBytes > 0) && (current_block[nBlockBytes-1] == dle_char)) {
					nBlockBytes--;
				} else if(chr != 22 && nBlockBytes < sizeof_current_block && chr != 0) {
					current_block[nBlockBytes++] = (byte)chr;
				}
			}

			// The int is cast to byte, so only its low eight bits are labelled.
			detailOfDexProtocol.Append(GetPrintableCharacter((byte)chr));
		}

		/// <summary>
		/// True for 0 to 127; keep-block uses it to find garbled bytes.
		/// </summary>
		private static bool isascii(byte x) {
			return x <= 127;
		}

		public DexDump(BufferAccumulator TraceBuffer) {
			this.TraceBuffer = TraceBuffer;
			// Rewinding first makes decoding start at the beginning of the trace, whatever was
			// read before.
			TraceBuffer.fetchNextByteRewind();

			summaryOfDexProtocol = new StringBuilder();
			detailOfDexProtocol = new StringBuilder();

			current_block	= new byte [sizeof_current_block];
			nBlockBytes		= 0;
			start_block		= false;
			end_block		= false;
			isTruncated		= false;

			DoDump();

			if(isTruncated) {
				summaryOfDexProtocol.Append("\r\n\r\nTRACE DATA IS TRUNCATED");
				detailOfDexProtocol.Append("\r\n\r\nTRACE DATA IS TRUNCATED");
			}

			// Kept block data appears after the protocol history under its own heading, only when
			// some block was kept or errors were grouped.
			if(summaryOfDexProtocol.Length > 0) {
				detailOfDexProtocol.Append("\r\n--> Received DEX data:\r\n");
				detailOfDexProtocol.Append(summaryOfDexProtocol);
				detailOfDexProtocol.Append("\r\n");
			}

			Detail = detailOfDexProtocol.ToString();
			// Only Detail stays alive; the buffers are released once decoding is done.
			summaryOfDexProtocol	= null;
			detailOfDexProtocol		= null;
			current_block			= null;
		}

		/// <summary>
		/// DoDump - displays a history of the DEX activity.
		/// </summary>
		private void DoDump() {
			// Garbled-data reports collected from kept blocks; flushed into the summary at each
			// time stamp and at the end of the trace.
			var bad_chars = new List<string>();

			// True when the detail is at the start of a line, so entries that need their own line
			// add a line break only when needed.
			bool isStartOfLogEntry = true;

			// recent_ms_sent is the base from the last four-byte time; recent_ms_value is the
			// running total of elapsed times since then.
			long recent_ms_value=0, recent_ms_sent=0;


			while(readByte(out var nextByte)) {

				// 0x80 escapes the next byte so that values that would otherwise be tokens are
				// printed as data; a missing byte after it marks truncation.
				if(nextByte == '\x80') {
					if(!readByte(out var escapedByte)) {
						isTruncated = true;
						return;
					}
					outputChar(escapedByte);
					isStartOfLogEntry = false;
					continue;
				}

				// Plain bytes go straight to outputChar; only token bytes reach the switch below.
				if(!DexLog.is8BitDexLogToken(nextByte)) {
					outputChar(nextByte);
					isStartOfLogEntry = false;
					continue;
				}

				byte		nextbyte;
				// Scratch buffer for token payloads; six bytes is the largest read.
				var			readBytes		= new byte [16];
				DexLogToken	thisDexLogToken	= DexLog.from8BitDexLogToken(nextByte);

				switch(thisDexLogToken) {
				case DexLogToken.DexLogDle0	:
					// DLE pairs go through outputChar, so a block drops both bytes, as outputChar
					// removes the DLE when the second byte arrives.
					outputChar(dle_char); outputChar('0'); isStartOfLogEntry = false;
					break;
				case DexLogToken.DexLogDle1	:
					outputChar(dle_char); outputChar('1'); isStartOfLogEntry = false;
					break;
				case DexLogToken.DexLogDleSoh	:
					outputChar(dle_char); outputChar(1); isStartOfLogEntry = false;
					break;
				case DexLogToken.DexLogDleStx	:
					outputChar(dle_char); outputChar(2); isStartOfLogEntry = false;
					break;
				case DexLogToken.DexLogDleEtx	:
					outputChar(dle_char); outputChar(3); isStartOfLogEntry = false;
					break;
				case DexLogToken.DexLogStar0 :
				case DexLogToken.DexLogStar1 :
				case DexLogToken.DexLogStar2 :
				case DexLogToken.DexLogStar3 :
				case DexLogToken.DexLogStar4 :
				case DexLogToken.DexLogStar5 :
				case DexLogToken.DexLogStar6 :
				case DexLogToken.DexLogStar7 :
				case DexLogToken.DexLogStar8 :
				case DexLogToken.DexLogStar9 :
						// The digit is the token's distance from DexLogStar0, so a token three
						// past it prints "3*".
						outputChar('0' + ((int)thisDexLogToken - (int)DexLogToken.DexLogStar0));
						outputChar('*');
						isStartOfLogEntry = false;
					break;

				case DexLogToken.DexLogPA1Star :
				case DexLogToken.DexLogPA2Star :
				case DexLogToken.DexLogPA3Star :
				case DexLogToken.DexLogPA4Star :
						outputChar('P');
						outputChar('A');
						// Same scheme, with the digit starting at '1' for DexLogPA1Star.
						outputChar('1' + ((int)thisDexLogToken - (int)DexLogToken.DexLogPA1Star));
						outputChar('*');
						isStartOfLogEntry = false;
					break;

				case DexLogToken.DexLogMilli0	:
				case DexLogToken.DexLogMilli1	:
				case DexLogToken.DexLogMilli2	:
				case DexLogToken.DexLogMilli4	:
						// Milli0 carries no payload; the others read a one, two or four byte
						// little-endian count.
						long elapsed = 0;
						switch(thisDexLogToken) {
						case DexLogToken.DexLogMilli0	: elapsed = 0; break;
						case DexLogToken.DexLogMilli1	: 
							if(!readBlock(readBytes, 1)) {
								if(!isStartOfLogEntry) {
									detailOfDexProtocol.Append("\r\n");
								}
								isTruncated = true;
								return;
							}

							elapsed = readBytes[0];
							break;

						case DexLogToken.DexLogMilli2	:
							if(!readBlock(readBytes, 2)) {
								if(!isStartOfLogEntry) {
									detailOfDexProtocol.Append("\r\n");
								}
								isTruncated = true;
								return;
							}

							// Low byte first: 0x34, 0x12 gives 0x1234, which is 4660.
							elapsed = readBytes[0] | (readBytes[1]<<8);
							break;

						case DexLogToken.DexLogMilli4	:
							if(!readBlock(readBytes, 4)) {
								if(!isStartOfLogEntry) {
									detailOfDexProtocol.Append("\r\n");
								}
								isTruncated = true;
								return;
							}

							elapsed			= readBytes[0] | (readBytes[1]<<8) | (readBytes[2]<<16) | (readBytes[3]<<24);
							// A four-byte value sets a new base and the line after the switch adds
							// it back, so the printed offset is 0; later one- and two-byte values
							// add onto that total.
							recent_ms_sent	= elapsed;
							recent_ms_value	= 0;
							break;
						}

						recent_ms_value += elapsed;
						if(!isStartOfLogEntry) {
							detailOfDexProtocol.Append("\r\n");
						}

						// Prints the time since the last base, rounded down to tens: base 5000
						// then a one-byte 37 gives 37, shown as "ms 00030".
						detailOfDexProtocol.Append(String.Format("ms {0:00000} ", ((recent_ms_value-recent_ms_sent)/10)*10));
						isStartOfLogEntry = true;
					break;

				case DexLogToken.DexLogSend	:
						// A direction change closes any open capture, so bytes after Send or Recv
						// are not stored until the next start-block.
						start_block = false;
						detailOfDexProtocol.Append("Send: ");
						isStartOfLogEntry = false;
					break;

				case DexLogToken.DexLogRead	:
						start_block = false;
						detailOfDexProtocol.Append("Recv: ");
						isStartOfLogEntry = false;
					break;

				case DexLogToken.DexLogTime6	:
						if(!readBlock(readBytes, 6)) {
							if(!isStartOfLogEntry) {
								detailOfDexProtocol.Append("\r\n");
							}
							isTruncated = true;
							return;
						}

						// Six bytes: year offset from 2000, then month, day, hour, minute and
						// second, each printed with at least two digits.
						int year	= readBytes[0]+2000;
						int month	= readBytes[1];
						int day		= readBytes[2];
						int hour	= readBytes[3];
						int minute	= readBytes[4];
						int second	= readBytes[5];

						if(!isStartOfLogEntry) {
							detailOfDexProtocol.Append("\r\n");
						}

						// Garbled-data reports gathered since the previous time stamp are moved
						// into the summary here, grouping them under the session they came from.
						if(bad_chars.Any()) {
							summaryOfDexProtocol.Append("---> ERROR IN THE ABOVE DEX DATA\r\n");

							foreach(var s in bad_chars) {
								summaryOfDexProtocol.Append(s);
							}

							bad_chars.Clear();
						}

						detailOfDexProtocol.Append(String.Format("---> Time: {0:00}:{1:00}:{2:00} {3:00}:{4:00}:{5:00}\r\n", year, month, day, hour, minute, second));
						isStartOfLogEntry = true;
					break;

				case DexLogToken.DexLogUnknownColumn :
						if(!isStartOfLogEntry) {
							detailOfDexProtocol.Append("\r\n");
						}

						#region Read Count
						if(!readBlock(readBytes, 2)) {
							isTruncated = true;
							return;
						}

						// Little-endian two-byte vend count, followed by a zero-terminated column
						// name.
						int vendCount = readBytes[0] | (readBytes[1]<<8);
						detailOfDexProtocol.Append($"The machine reported {vendCount} vends in UNLISTED column ");
						#endregion Read Count
						while(true) {
							#region Read column name
							if(!readByte(out nextbyte)) {
								detailOfDexProtocol.Append("\r\n");
								isTruncated = true;
								return;
							}

							if(nextbyte == 0) {
								break;
							}

							// Bytes are shown as raw chars, without the labelling outputChar
							// applies.
							detailOfDexProtocol.Append((char)nextbyte);
						}
						#endregion Read column name

						detailOfDexProtocol.Append("\r\n");
						isStartOfLogEntry = true;
					break;

				case DexLogToken.DexLogErrorMessage	:
				case DexLogToken.DexLogNote			:
				case DexLogToken.DexLogDexID		:
						if(!isStartOfLogEntry) {
							detailOfDexProtocol.Append("\r\n");
						}

						// Notes get no prefix; the text follows directly.
						if(thisDexLogToken == DexLogToken.DexLogNote) {

						} else if(thisDexLogToken == DexLogToken.DexLogDexID) {
							detailOfDexProtocol.Append("Dex ID: ");
						} else {
							detailOfDexProtocol.Append("Error: ");
						}

						// Reads a zero-terminated string; running out of bytes first ends the line
						// and marks truncation.
						while(true) {
							#region Read String
							if(!readByte(out nextbyte)) {
								detailOfDexProtocol.Append("\r\n");
								isTruncated = true;
								return;
							}
							if(nextbyte == 0) {
								break;
							}

							detailOfDexProtocol.Append((char)nextbyte);
						}
						#endregion Read String

						detailOfDexProtocol.Append("\r\n");
						isStartOfLogEntry = true;
					break;

				case DexLogToken.DexLogError2 :
						if(!readBlock(readBytes, 2)) {
							if(!isStartOfLogEntry) {
								detailOfDexProtocol.Append("\r\n");
							}
							isTruncated = true;
							return;
						}

						// Two-byte little-endian code; codes other than the two named below print
						// through the enum's ToString.
						RS232Error	errcode	= (RS232Error)(readBytes[0] | (readBytes[1]<<8));
						string		msg;

						switch(errcode) {
						case RS232Error.RS232_GOT_AN_ENQ	: msg = "Error: Got an unexpected ENQ\r\n";		break;
						case RS232Error.RS232_TIMEOUT		: msg = "Error: Timeout (no response)\r\n";		break;

						default	:
							msg = $"Error: {errcode}\r\n";
							break;
						}

						if(!isStartOfLogEntry) {
							detailOfDexProtocol.Append("\r\n");
						}

						detailOfDexProtocol.Append(msg);
						isStartOfLogEntry = true;
					break;

				case DexLogToken.DexLogUnidentifiedMachine	:
						if(!isStartOfLogEntry) {
							detailOfDexProtocol.Append("\r\n");
						}

						detailOfDexProtocol.Append("Unknown machine type (no dex_id entry)\r\n");
						isStartOfLogEntry = true;
					break;

				case DexLogToken.DexLogMissingParserRules	:
						if(!isStartOfLogEntry) {
							detailOfDexProtocol.Append("\r\n");
						}

						detailOfDexProtocol.Append("Missing parser rules for this machine type\r\n");
						isStartOfLogEntry = true;
					break;

				case DexLogToken.DexLogAPColumnFixup	:
						if(!isStartOfLogEntry) {
							detailOfDexProtocol.Append("\r\n");
						}

						detailOfDexProtocol.Append("Fixed up AP-machine column id's\r\n");
						isStartOfLogEntry = true;
					break;

				case DexLogToken.DexLogTimeout	:
						if(!isStartOfLogEntry) {
							detailOfDexProtocol.Append("\r\n");
						}

						detailOfDexProtocol.Append("Timeout\r\n");
						isStartOfLogEntry = true;
					break;

				case DexLogToken.DexLogCancelled		:
						if(!isStartOfLogEntry) {
							detailOfDexProtocol.Append("\r\n");
						}

						detailOfDexProtocol.Append("Cancelled\r\n");
						isStartOfLogEntry = true;
					break;

				case DexLogToken.DexLogStartBlock		:
						// Opens a new capture, dropping whatever was collected but not kept.
						start_block = true;
						end_block = false;
						nBlockBytes = 0;
						detailOfDexProtocol.Append("((");
					break;

				case DexLogToken.DexLogEndBlock			:
						// Stops capture but keeps the bytes so a following keep-block can use
						// them.
						end_block = true;
						detailOfDexProtocol.Append("))");
					break;

				case DexLogToken.DexLogKeepBlock		:
					{
						for(int i=0; i<nBlockBytes; ++i) {
							// Kept bytes go to the summary as chars, including any garbled ones
							// reported below.
							summaryOfDexProtocol.Append((char)current_block[i]);
						}

						if(!isStartOfLogEntry) {
							detailOfDexProtocol.Append("\r\n");
						}

						// Each run of bytes above 127 becomes one report: up to six preceding
						// bytes as labels, then up to five hex values, with " ..." for a longer
						// run. The inner loop advances i past the run.
						for(int i=0; i<nBlockBytes; ++i) {
							if(!isascii(current_block[i])) {
								var err_str = new StringBuilder();
								err_str.Append("---> GARBLED Dex data after \"");

								// p starts up to six bytes back and skips negative indexes near
								// the block's start.
								for(var p=i-6; p<i; ++p) {
									if(p >= 0) {
										err_str.Append(GetPrintableCharacter(current_block[p]));
									}
								}

								err_str.Append("\" is (hex) \"");

								int count=0;

								for(; i<nBlockBytes && !isascii(current_block[i]); ++i) {
									if(count == 5) {
										err_str.Append(" ...");
									} else if(count < 5) {
										if(count > 0) {
											err_str.Append(" ");
										}

										err_str.Append(String.Format("{0:x2}", current_block[i]));
									}
									++count;
								}

								err_str.Append("\"\r\n");
								var sb = err_str.ToString();
								detailOfDexProtocol.Append(sb);

								// The same report also goes to bad_chars for the summary.
								bad_chars.Add(sb);
							}
						}
						// Resets capture so the next block starts empty.
						start_block = false;
						end_block = false;
						nBlockBytes = 0;
						detailOfDexProtocol.Append("Keep Block\r\n");
						isStartOfLogEntry = true;
					}
					break;

				case DexLogToken.DexLogDiscardBadCRC	:
						if(!isStartOfLogEntry) {
							detailOfDexProtocol.Append("\r\n");
						}

						detailOfDexProtocol.Append("Discard Block (BAD CRC)\r\n");
						isStartOfLogEntry = true;
					break;

				case DexLogToken.DexLogDiscardDuplicate	:
						if(!isStartOfLogEntry) {
							detailOfDexProtocol.Append("\r\n");
						}

						detailOfDexProtocol.Append("Discard Block (DUPLICATE)\r\n");
						isStartOfLogEntry = true;
					break;
				}
			}

			// Reports not flushed by a later time stamp are added to the summary at the end of the
			// trace.
			if(bad_chars.Any()) {
				summaryOfDexProtocol.Append("---> ERROR IN THE ABOVE DEX DATA\r\n");

				foreach(var s in bad_chars) {
					summaryOfDexProtocol.Append(s);
				}
			}
		}
		#endregion Main Dump Method
	}
}
