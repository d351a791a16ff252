/*
 * Runs a DEX-style serial exchange that either sends an order string or receives a data stream
 * over an ISerialPort, with framing, CRC checks, alternating acks and retries. Each public entry
 * point goes through wrapper, which catches exceptions, echoes a progress letter and closes the
 * port, so an instance serves one exchange. Sending starts with an ENQ handshake in
 * dex_send_block, which then frames the text as CRC-checked blocks; dex_get_block reads and
 * acknowledges blocks into a BufferAccumulator. The initiate methods send a 17-byte handshake and
 * read an 18-byte response, and fall back to the wait_for methods when the other side is
 * initiating instead.
 */
using System;
using System.Text;

using System.Diagnostics;
using sollevik;
using System.Linq;

namespace DEXLib
{
	public class DexDataComm
	{
		/// <summary>
		/// Sent as the version field of every response block, and compared ordinally against the
		/// version in an incoming transmit handshake.
		/// </summary>
		private const string MyRevLevel = "R01L01";

		public const byte SOH = 1;
		public const byte STX = 2;
		public const byte ETX = 3;
		public const byte EOT = 4;
		public const byte ENQ = 5;
		public const byte ETB = 23;
		public const byte DLE = 16;
		public const byte SYN = 22;
		public const byte NAK = 21;
		public const byte XON = 17;
		public const byte XOFF = 19;
		public const byte CR = 13;
		public const byte LF = 10;
		public const byte ESCAPE = 27;
		public const byte BS = 8;
		public const byte CAN = 24;

		// because we receive the DLE character as part of a two-byte pair, we cannot simply throw it away. Otherwise, putting back the
		// DLE if it is the '0' or the '1' is rather difficult. We therefore include it in the returned value, And them out so as to make
		// the comparison easier. Note that, so long as we do that step, subsequent code will still treat these two-byte pairs exactly
		// as a single byte, which is what they are for all practical purposes.
		private const int DLE_SOH = DexDataComm.SOH | 256;              // from user-end device to store-end device
		private const int DLE_STX = DexDataComm.STX | 256;              // from store-end device to user-end device
		private const int DLE_ETX = DexDataComm.ETX | 256;              // last block to store-end device
		private const int DLE_ETB = DexDataComm.ETB | 256;              // previous blocks to store-end device
		/// <summary>
		/// 0x30 | 256 is 0x130 (304), so a DLE followed by '0' can never equal a plain data byte
		/// read by dex_getc_without_syn.
		/// </summary>
		private const int DLE_0 = 0x30 | 256;                           // block acknowledge zero from store-end device
		private const int DLE_1 = 0x31 | 256;                           // block acknowledge 1 from store-end device
		private const int DLE_WAIT = 0x3b | 256;                        // a wait request from the store-end device

		/// <summary>
		/// Second byte of the DLE ack pair; acks alternate between these two, starting from '0' for
		/// the ENQ.
		/// </summary>
		private const byte Ascii_0 = unchecked((byte)'0');
		private const byte Ascii_1 = unchecked((byte)'1');

		/// <summary>
		/// Exactly 10 characters, which fixes handshakes at 17 bytes and responses at 18 bytes.
		/// </summary>
		private readonly string DistributorDEXCommID;
		private DexLog DexLog;

		private ISerialPort port;

		/// <summary>
		/// Set by EnsureOneTimeUsage; once set, a second call to it throws.
		/// </summary>
		private bool IsUsedAlready;

		/// <summary>
		/// Throws before touching the port if the ID is null or not exactly 10 characters;
		/// otherwise initializes the port and resets the log state.
		/// </summary>
		public DexDataComm(string DistributorDEXCommID, DexLog DexLog, ISerialPort port)
		{
			if (DistributorDEXCommID == null || DistributorDEXCommID.Length != 10)
			{
				throw new Exception("Invalid MyCommID");
			}
			this.DistributorDEXCommID = DistributorDEXCommID;
			this.DexLog = DexLog;
			this.port = port;
			port.Initialize();
			DexLog.setNeitherSendingNorReceiving();
			DexLog.traceTimenow();
		}

		/// <summary>
		/// Clears port after closing, so later calls to Close or Cancel do nothing, including the
		/// second Close when one wrapped call runs inside another.
		/// </summary>
		public void Close()
		{
			if (port != null)
			{
				port.Close();
				port = null;
				DexLog.traceTimenow();
				DexLog.compressTraceBuffer();
			}
		}

		public void Cancel()
		{
			if (port != null)
			{
				port.Cancel();
			}
		}

		/// <summary>
		/// Throws on the second call, so only the first operation that calls it can proceed.
		/// </summary>
		private void EnsureOneTimeUsage()
		{
			if (IsUsedAlready)
			{
				throw new Exception("This object can be used to transmit or receive only once - make a new one each time");
			}
			IsUsedAlready = true;
		}

		/// <summary>
		/// Each written byte is traced to the log as sent.
		/// </summary>
		private void WriteBytes(params byte[] chrs)
		{
			port.WriteBytes(chrs, chr => DexLog.traceByte(chr, isSending: true));
		}

		private void dex_putc(byte chr)
		{
			WriteBytes(new byte[] { chr });
		}

		/// <summary>
		/// Sends only the first nbytes, so callers can pass a larger work buffer.
		/// </summary>
		private void dex_putbuff(byte[] lbuff, int nbytes)
		{
			WriteBytes(lbuff.Take(nbytes).ToArray());
		}

		/// <summary>
		/// On success the byte is traced as received; on any failure the error code is traced
		/// instead and returned unchanged.
		/// </summary>
		private RS232Error dex_getc(out byte chr, int n_millisecs)
		{
			RS232Error cc = port.ReadByte(out chr, n_millisecs);
			if (cc == RS232Error.DEX_SUCCEEDED)
			{
				DexLog.traceByte(chr, isSending: false);
			}
			else
			{
				DexLog.traceError(cc);
			}
			return cc;
		}

		/// <summary>
		/// Returns the next meaningful character with SYN and DLE SYN pairs skipped; a DLE followed
		/// by anything else comes back as that byte with bit 256 set. chr is written from the raw
		/// read even when the read fails.
		/// </summary>
		private RS232Error dex_getc_without_syn(out int chr, int millisecs, bool allow_ENQ)
		{
			int n_syns_accum = 0;

			for ( ; ; )
			{
				byte chr00;
				byte chr00_again;

				RS232Error cc = dex_getc(out chr00, millisecs);
				chr = chr00;
				if (cc != RS232Error.DEX_SUCCEEDED)
				{
					return cc;
				}

				// With allow_ENQ false a single ENQ is skipped, and a second one before any SYN
				// returns RS232_GOT_AN_ENQ; a SYN resets the count.
				if (chr == ENQ)
				{
					if (!allow_ENQ)
					{
						if (++n_syns_accum != 2)
						{
							continue;
						}
					}
					return RS232Error.RS232_GOT_AN_ENQ;
				}

				if (chr == SYN)
				{
					n_syns_accum = 0;
				}
				else if (chr != DLE)
				{
					break;
				}
				else
				{
					// The byte after a DLE gets a fixed 500 ms timeout, independent of the
					// caller's timeout.
					RS232Error cc2 = dex_getc(out chr00_again, 500);
					if (cc2 != RS232Error.DEX_SUCCEEDED)
					{
						return cc2;
					}

					if (chr00_again != SYN)
					{
						chr = chr00_again | 256;
						break;
					}

					n_syns_accum = 0;
				}
			}

			return RS232Error.DEX_SUCCEEDED;
		}

		/// <summary>
		/// Writes lbuff, then reads replies until the DLE ack matching dle_chr arrives. A timeout
		/// or NAK resends, up to n_tries times. An ENQ or a critical port error returns at once.
		/// </summary>
		private RS232Error dex_send_raw(byte[] lbuff, int bufflen, byte dle_chr, int n_tries, bool allow_ENQ)
		{
			int[] millisecs;
			// Timeouts per attempt; the ENQ case waits longer on the first try only.
			if (allow_ENQ)
			{
				// first byte we send, we wait for awhile b/c we might need to flush out the big initial prompt
				millisecs = new int[]
				{
					2000, 1000, 1000, 1000, 1000
				};
			}
			else
			{
				millisecs = new int[]
				{
					3000, 3000, 2000, 2000, 2000
				};
			}
			for (int m = 0; m < n_tries; m++)
			{
				// Discards stale input so an old ack cannot be taken as the reply to this send.
				port.flushReceiveBuffer();
				dex_putbuff(lbuff, bufflen);
				for ( ; ; )
				{
					int chr;
					// Cycles through the five timeouts: with six tries and allow_ENQ false the
					// waits are 3000, 3000, 2000, 2000, 2000, then 3000 again.
					int n_millisecs = millisecs[m % 5];
					RS232Error cc = dex_getc_without_syn(out chr, n_millisecs, allow_ENQ);
					if (cc != RS232Error.DEX_SUCCEEDED)
					{
						if (cc == RS232Error.RS232_GOT_AN_ENQ)
						{
							return cc;
						}
						if (cc == RS232Error.RS232_TIMEOUT)
						{
							break;
						}
						// Non-critical errors other than a timeout keep reading within the same
						// attempt without resending.
						if (cc <= RS232Error.PORT_ERROR_CRITICAL)
						{
							return cc;
						}
						continue;
					}
					// An ack with the wrong digit, a zero byte or any other character is ignored,
					// and reading continues.
					if (chr != 0)
					{
						if (chr == DLE_0 && dle_chr == Ascii_0)
						{
							return RS232Error.DEX_SUCCEEDED;
						}
						if (chr == DLE_1 && dle_chr == Ascii_1)
						{
							return RS232Error.DEX_SUCCEEDED;
						}
						// After a wait request, one more byte is read with its result and value
						// discarded, an ENQ is written, and reading continues for the ack.
						if (chr == DLE_WAIT)
						{
							byte bchr;
							port.ReadByte(out bchr, 300);
							WriteBytes(ENQ); // just to soak up any remaining non-ack message
						}
						else if (chr == NAK)
						{
							break;
						}
					}
				}
			}

			// Lets callers tell an unanswered opening ENQ from a data block that was never
			// acknowledged.
			if (lbuff.Length == 1 && lbuff[0] == ENQ)
			{
				return RS232Error.NO_RESPONSE;
			}
			return RS232Error.RS232_ERROR;
		}

		/// <summary>
		/// An ENQ acknowledged with DLE '0' must come first; the text then goes out in frames of at
		/// most 240 characters, each acked with the next alternating digit, and EOT ends the
		/// exchange. Only the low 8 bits of each character are sent.
		/// </summary>
		private RS232Error dex_send_block(string block, byte start_chr, int n_tries, bool allow_ENQ)
		{
			byte[] temp = new byte[] { ENQ };
			RS232Error cc = dex_send_raw(temp, 1, Ascii_0, n_tries, allow_ENQ);
			if (cc != RS232Error.DEX_SUCCEEDED)
			{
				return cc;
			}

			// The ENQ used '0', so the first data frame expects '1'.
			byte dle_chr = unchecked((byte)'1');
			int blockSize = block.Length;

			byte block_type = ETB;
			int index;
			for (index = 0; index < blockSize; )
			{
				int n_to_send;
				// For 500 characters the frames carry 240 (ETB, ack '1'), 240 (ETB, ack '0') and
				// 20 (ETX, ack '1'); empty text sends EOT right after the ENQ ack.
				if (index + 240 <= blockSize)
				{
					n_to_send = 240;
				}
				else
				{
					n_to_send = blockSize - index;
				}

				// A full frame is DLE, start byte, 240 data bytes, DLE, type and two CRC bytes,
				// 246 in all, which fits in 260.
				byte[] rgbBlock = new byte[260];
				int vptr = 0;
				rgbBlock[vptr++] = DexDataComm.DLE;
				rgbBlock[vptr++] = start_chr;

				for (int i = 0; i < n_to_send; i++)
				{
					rgbBlock[vptr++] = unchecked((byte)block[index + i]);
				}

				index += n_to_send;
				if (index == blockSize)
				{
					block_type = ETX;
				}

				// The type byte is placed right after the data only so the CRC can cover data plus
				// type; the next line overwrites it with the DLE.
				rgbBlock[vptr] = block_type;

				// The CRC starts at offset 2, skipping the DLE and start byte, and covers
				// n_to_send data bytes plus the type byte.
				sollevik.Crc16Fast crc16 = sollevik.Crc16Fast.GetCrc16(rgbBlock, 2, n_to_send + 1);

				rgbBlock[vptr++] = DexDataComm.DLE;
				rgbBlock[vptr++] = block_type;
				rgbBlock[vptr++] = crc16.LowByte;
				rgbBlock[vptr++] = crc16.HighByte;

				cc = dex_send_raw(rgbBlock, vptr, dle_chr, 6, false);
				if (cc != RS232Error.DEX_SUCCEEDED)
				{
					return cc;
				}

				dle_chr = (dle_chr == Ascii_0) ? Ascii_1 : Ascii_0;
			}

			dex_putc(DexDataComm.EOT);

			DexLog.setNeitherSendingNorReceiving();
			return RS232Error.DEX_SUCCEEDED;
		}

		/// <summary>
		/// Reads frames that start with DLE SOH or DLE STX into ba, checks each CRC and acks good
		/// frames with alternating DLE digits, and returns success only on an EOT that follows a
		/// DLE ETX frame. is_stx tells whether the last frame started with STX.
		/// </summary>
		private RS232Error dex_get_block(BufferAccumulator ba, out bool is_stx, bool isUserData, bool alreadySawEnq)
		{
			int n_receive_errors = 0;
			// Copy of the last accepted frame, used to spot a repeat sent because our ack was not
			// seen.
			byte[] bufferPriorBlock = new byte[601];
			int priorBlockSize = 0;

			is_stx = false;
			byte chr_ack = Ascii_0;
			bool gotDLE_ETX = false;
			int numberOfOutOfOrderCRCErrors = 0;
			Crc16Fast crcLast = new Crc16Fast();
			Crc16Fast crcCalc = new Crc16Fast();

			// The caller already consumed the ENQ, so it is acked here and the first frame expects
			// '1'.
			if (alreadySawEnq)
			{
				WriteBytes(DexDataComm.DLE, chr_ack);
				chr_ack = Ascii_1;
			}
			for ( ; ; )
			{
				int chr;

				RS232Error cc = dex_getc_without_syn(out chr, 2000, true);
				// An ENQ restarts the ack sequence: reply DLE '0', and the next frame gets '1'.
				if (cc == RS232Error.RS232_GOT_AN_ENQ)
				{
					WriteBytes(DexDataComm.DLE, Ascii_0);
					chr_ack = Ascii_1;
					continue;
				}
				if (cc != RS232Error.DEX_SUCCEEDED)
				{
					if (cc <= RS232Error.PORT_ERROR_CRITICAL)
					{
						return cc;
					}

					// Timeouts and critical errors end the call; other errors are counted and
					// skipped.
					if (cc != RS232Error.RS232_TIMEOUT)
					{
						n_receive_errors++;
						continue;
					}
					return cc;
				}

				// An EOT before any DLE ETX frame is ignored.
				if (chr == EOT)
				{
					if (!gotDLE_ETX)
					{
						continue;
					}
					DexLog.setNeitherSendingNorReceiving();
					return RS232Error.DEX_SUCCEEDED;
				}

				if (chr == DLE_SOH)
				{
					// A new SOH after a finished message within this call discards what was
					// gathered so far.
					if (gotDLE_ETX)
					{
						ba.eraseAllBytes();
					}
					gotDLE_ETX = false;
					is_stx = false;
				}
				else if (chr == DLE_STX)
				{
					gotDLE_ETX = false;
					is_stx = true;
				}
				else
				{
					// Bytes outside a frame are discarded until a DLE SOH or DLE STX arrives.
					continue;
				}

				int numberOutOfBounds = 0;

				int nfb = 0;
				byte[] lbuff = new byte[601];

				if (isUserData)
				{
					DexLog.traceToken(DexLogToken.DexLogStartBlock);
				}

				for ( ; ; )
				{
					cc = dex_getc_without_syn(out chr, 3000, false);
					if (cc != RS232Error.DEX_SUCCEEDED)
					{
						if (cc == RS232Error.RS232_GOT_AN_ENQ)
						{
							return cc;
						}

						if (cc <= RS232Error.PORT_ERROR_CRITICAL)
						{
							return cc;
						}

						if (cc != RS232Error.RS232_TIMEOUT)
						{
							continue;
						}

						// Once some data has arrived, a timeout keeps waiting for the rest of the
						// frame.
						if (nfb != 0)
						{
							continue;
						}

						return cc;
					}

					if (chr == DLE_ETX)
					{
						gotDLE_ETX = true;
						break;
					}
					if (chr == DLE_ETB)
					{
						break;
					}
					// Stops storing at 599 bytes so one slot remains for the type byte appended
					// below; further bytes are counted and dropped.
					if (nfb + 1 < 601)
					{
						lbuff[nfb++] = unchecked((byte)chr);
					}
					else
					{
						numberOutOfBounds++;
					}
				}
				if (isUserData)
				{
					DexLog.traceToken(DexLogToken.DexLogEndBlock);
				}

				Crc16Fast crcThis = new Crc16Fast();
				Crc16Fast wireCrc = new Crc16Fast();

				byte calcCRC_lowbyte;
				// A missing CRC byte answers NAK and returns to waiting for a frame start.
				cc = dex_getc(out calcCRC_lowbyte, 1000);
				if (cc != RS232Error.DEX_SUCCEEDED)
				{
					nfb = 0;
					n_receive_errors++;
					dex_putc(NAK);
					continue;
				}
				byte calcCRC_highbyte;
				cc = dex_getc(out calcCRC_highbyte, 1000);
				if (cc != RS232Error.DEX_SUCCEEDED)
				{
					nfb = 0;
					n_receive_errors++;
					dex_putc(NAK);
					continue;
				}
				// The wire sends the low byte first, while this constructor takes the high byte
				// first.
				wireCrc = new Crc16Fast(calcCRC_highbyte, calcCRC_lowbyte);

				DexLog.traceMilli();

				// chr still holds DLE ETX or DLE ETB; its low byte is appended so the CRC covers
				// data plus type, as the sender computed it. If the frame filled the buffer,
				// crcThis keeps its newly constructed value.
				if (nfb + 1 < 601)
				{
					lbuff[nfb] = unchecked((byte)chr);
					crcThis = Crc16Fast.GetCrc16(lbuff, 0, nfb + 1);
				}

				// After any receive error in this call, a frame equal in size and content to the
				// last accepted one is acked and dropped rather than added again.
				if (n_receive_errors > 0 && priorBlockSize == nfb && IsSameBlock(bufferPriorBlock, lbuff, nfb))
				{
					// the store hasn't seen the chr_ack - maybe they're trying to trick us
					if (isUserData)
					{
						DexLog.traceToken(DexLogToken.DexLogDiscardDuplicate);
					}

					WriteBytes(DLE, chr_ack);
					chr_ack = (chr_ack == Ascii_0) ? Ascii_1 : Ascii_0;
					continue;
				}

				// A bad CRC gets a NAK, but the same wrong pair repeated is let through: first bad
				// frame sets the count to 1, an identical one raises it to 2, and a third
				// identical one is accepted. A different bad pair restarts at 1.
				if (wireCrc.crc != crcThis.crc)
				{
					if (numberOfOutOfOrderCRCErrors > 0 && crcLast.crc == wireCrc.crc && crcCalc.crc == crcThis.crc)
					{
						if (numberOfOutOfOrderCRCErrors >= 2)
						{
							// the sender keeps restarting the same partial frame, so accept it as it is.
							// We might as well try to work around the problem. Maybe we'll get lucky.
						}
						else
						{
							++numberOfOutOfOrderCRCErrors;
							n_receive_errors++;
							if (isUserData)
							{
								DexLog.traceToken(DexLogToken.DexLogDiscardBadCRC);
							}
							dex_putc(NAK);
							crcCalc = crcThis;
							crcLast = wireCrc;
							continue;
						}
					}
					else
					{
						numberOfOutOfOrderCRCErrors = 1;
						n_receive_errors++;
						if (isUserData)
						{
							DexLog.traceToken(DexLogToken.DexLogDiscardBadCRC);
						}
						dex_putc(NAK);
						crcCalc = crcThis;
						crcLast = wireCrc;
						continue;
					}
				}
				else
				{
					// A good CRC clears the repeat count.
					numberOfOutOfOrderCRCErrors = 0;
				}

				// Saves the frame for duplicate detection before handing it to ba.
				for (int index = 0; index < nfb; index++)
				{
					bufferPriorBlock[index] = lbuff[index];
				}
				priorBlockSize = nfb;
				ba.add(lbuff, nfb);
				nfb = 0;
				if (isUserData)
				{
					DexLog.traceMilli();
					DexLog.traceToken(DexLogToken.DexLogKeepBlock);
				}

				// now send our acknowledge (of course if the message was bad, we wouldn't be here)

				WriteBytes(DLE, chr_ack);
				chr_ack = (chr_ack == Ascii_0) ? Ascii_1 : Ascii_0;

				crcCalc = new Crc16Fast();       // nulls out the values so as to detect when first two bytes of a serial stream have no chance of being part of a normal block
				crcLast = new Crc16Fast();       // nulls out the values so as to detect when first two bytes of a serial stream have no chance of being part of a normal block
			}
		}

		/// <summary>
		/// Compares only the first thisBlockSize bytes; callers check the sizes match first.
		/// </summary>
		private bool IsSameBlock(byte[] priorBlock, byte[] thisBlock, int thisBlockSize)
		{
			for (int i = 0; i < thisBlockSize; i++)
			{
				if (priorBlock[i] != thisBlock[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Builds two-digit code + ID + version, e.g. code 5 gives "05" followed by the ID and
		/// "R01L01", 18 characters sent as an SOH block.
		/// </summary>
		private RS232Error dex_give_response(int response_code)
		{
			string block = response_code.ToString("00") + DistributorDEXCommID + DexDataComm.MyRevLevel;

			return dex_send_block(block, SOH, 6, false);
		}

		/// <summary>
		/// Turns any exception into SYSTEM_ERROR, echoes 'C' for cancelled, 'K' for success or 'F'
		/// otherwise, then closes the port whatever the outcome.
		/// </summary>
		public RS232Error wrapper(Func<RS232Error> fn)
		{
			RS232Error retCode = RS232Error.SYSTEM_ERROR;
			try
			{
				retCode = fn();
			}
			catch (Exception e)
			{
				retCode = RS232Error.SYSTEM_ERROR;
				DexLog.traceError(e);
			}
			DexLog.Echo.echoProgressCharacter(retCode == RS232Error.CANCELLED ? 'C' : (retCode == RS232Error.DEX_SUCCEEDED ? 'K' : 'F'));
			Close();
			return retCode;
		}

		public RS232Error dex_initiate_transmit(string order)
		{
			return wrapper(() => dex_initiate_transmit_core(order));
		}

		/// <summary>
		/// Sends the send handshake, reads the 18-byte reply, and sends the order as STX blocks
		/// only on response code "00".
		/// </summary>
		private RS232Error dex_initiate_transmit_core(string order)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			// ID plus "S" plus the version, 17 characters, with 30 tries and ENQ detection for the
			// opening ENQ.
			RS232Error cc = dex_send_block(new StringBuilder().Append(DistributorDEXCommID).Append("SR01L01").ToString(), SOH, 30, allow_ENQ: true);
			stopwatch.Stop();
			// If the opening ENQ is never acked, this side switches to waiting for the other end
			// to request the order, for 10 tries.
			if (cc == RS232Error.NO_RESPONSE)
			{
				cc = wait_for_someone_to_initiate_a_receive(order, 10);
				if (cc == RS232Error.DEX_SUCCEEDED)
				{
					return cc;
				}
				return RS232Error.NO_RESPONSE;
			}
			// An ENQ means the other end is initiating too, so this side answers it as the
			// receiver.
			if (cc == RS232Error.RS232_GOT_AN_ENQ)
			{
				return wait_for_someone_to_initiate_a_receive(order, 100);
			}
			if (cc != 0)
			{
				return cc;
			}

			BufferAccumulator wireBytes = new BufferAccumulator();

			cc = dex_get_block(wireBytes, out bool alreadysawstx, isUserData: false, alreadySawEnq: false);
			if (cc != 0)
			{
				return cc;
			}
			// A reply is two-digit code + 10-character ID + 6-character version.
			if (wireBytes.countNumberOfBytes != 18)
			{
				return RS232Error.DEX_PROTOCOL_FAILURE_REPSONSE_HANDSHAKE_BAD_SIZE;
			}
			string dataReturned = wireBytes.GetString();
			string responseCode = dataReturned.Substring(0, 2);
			if (responseCode == "00")
			{
				DexLog.Echo.echoProgressCharacter('L');
				cc = dex_send_block(order, STX, 6, allow_ENQ: false);
				if (cc != 0)
				{
					return cc;
				}
				return RS232Error.DEX_SUCCEEDED;
			}
			if (responseCode == "04")
			{
				return RS232Error.STORE_NOT_READY_OR_NOTHING_TO_SEND;
			}
			return RS232Error.DEX_PROTOCOL_FAILURE_RESPONSE_CODE_NOT_OKAY;
		}

		public RS232Error dex_initiate_receive(BufferAccumulator dexStream)
		{
			return wrapper(() => dex_initiate_receive_core(dexStream));
		}

		private RS232Error dex_initiate_receive_core(BufferAccumulator dexStream)
		{
			// Receive handshake: ID plus "R" plus the version; the reply codes are handled as in
			// the transmit path.
			RS232Error cc = dex_send_block(new StringBuilder().Append(DistributorDEXCommID).Append("RR01L01").ToString(), SOH, 30, allow_ENQ: true);
			if (cc != RS232Error.DEX_SUCCEEDED)
			{
				if (cc == RS232Error.NO_RESPONSE)
				{
					cc = wait_for_someone_to_initiate_a_transmit_core(dexStream, alreadySawEnq: false, 10);
					if (cc == RS232Error.DEX_SUCCEEDED)
					{
						return cc;
					}
					return RS232Error.NO_RESPONSE;
				}

				// Keeps retrying as the receiving side as long as each attempt ends on a fresh
				// ENQ.
				for ( ; cc == RS232Error.RS232_GOT_AN_ENQ; )
				{
					cc = wait_for_someone_to_initiate_a_transmit_core(dexStream, alreadySawEnq: true, 100);
				}
				return cc;
			}

			DexLog.Echo.echoProgressCharacter('L');

			BufferAccumulator wireBytes = new BufferAccumulator();

			cc = dex_get_block(wireBytes, out bool alreadysawstx, isUserData: false, alreadySawEnq: false);
			if (cc != RS232Error.DEX_SUCCEEDED)
			{
				for ( ; cc == RS232Error.RS232_GOT_AN_ENQ; )
				{
					cc = wait_for_someone_to_initiate_a_transmit_core(dexStream, alreadySawEnq: true,100);
				}
				return cc;
			}
			if (wireBytes.countNumberOfBytes != 18)
			{
				return RS232Error.DEX_PROTOCOL_FAILURE_REPSONSE_HANDSHAKE_BAD_SIZE;
			}
			string dataReturned = wireBytes.GetString();
			string responseCode = dataReturned.Substring(0, 2);
			string serviceReceiverId = dataReturned.Substring(2, 10);
			string dex_version = dataReturned.Substring(12, 6);
			if (responseCode != "00")
			{
				if (responseCode == "04")
				{
					return RS232Error.STORE_NOT_READY_OR_NOTHING_TO_SEND;
				}
				return RS232Error.DEX_PROTOCOL_FAILURE_RESPONSE_CODE_NOT_OKAY;
			}

			bool new_alreadySawSTX;
			// User data is read straight into the caller's dexStream.
			cc = dex_get_block(dexStream, out new_alreadySawSTX, isUserData: true, alreadySawEnq: false);
			if (cc != RS232Error.DEX_SUCCEEDED)
			{
				for ( ; cc == RS232Error.RS232_GOT_AN_ENQ; )
				{
					cc = wait_for_someone_to_initiate_a_transmit_core(dexStream, alreadySawEnq: true,100);
				}
				return cc;
			}
			return RS232Error.DEX_SUCCEEDED;
		}

		public RS232Error wait_for_someone_to_initiate_a_transmit(BufferAccumulator dexStream, int n_tries)
		{
			return wrapper(() => wait_for_someone_to_initiate_a_transmit_core(dexStream, false, n_tries));
		}

		/// <summary>
		/// Waits for a send handshake, checks its size, version and flag, answers with a response
		/// code, then reads the data into dexStream.
		/// </summary>
		private RS232Error wait_for_someone_to_initiate_a_transmit_core(BufferAccumulator dexStream, bool alreadySawEnq, int n_tries)
		{
			BufferAccumulator wireBytes = new BufferAccumulator();

			RS232Error cc = RS232Error.NO_RESPONSE;
			int n;
			// Retries until a handshake read succeeds on a frame that did not start with STX.
			for (n = 0; n < n_tries; n++)
			{
				cc = dex_get_block(wireBytes, out bool alreadyseenstx, isUserData: false, alreadySawEnq);
				if (!alreadyseenstx && cc == RS232Error.DEX_SUCCEEDED)
				{
					break;
				}
			}

			if (cc != 0)
			{
				return cc;
			}

			bool already_sawstx;
			do
			{
				// A wrong size is answered with code "05" before failing.
				if (wireBytes.countNumberOfBytes != 17)
				{
					cc = dex_give_response(5);
					if (cc != 0)
					{
						return cc;
					}

					return RS232Error.DEX_PROTOCOL_FAILURE_INITIAL_HANDSHAKE_BAD_SIZE;
				}

				DexLog.Echo.echoProgressCharacter('L');

				string dataReceived = wireBytes.GetString();
				string serviceUserID = dataReceived.Substring(0, 10);
				char referenceFlag = dataReceived[10];
				string dex_version = dataReceived.Substring(11, 6);
				// Ordinal comparison: "R01L00" sorts below "R01L01" and gets code "02"; "R02L01"
				// passes.
				int ic = string.CompareOrdinal(dex_version, MyRevLevel);
				if (ic < 0)
				{
					cc = dex_give_response(2);
					if (cc != 0)
					{
						return cc;
					}

					return RS232Error.DEX_PROTOCOL_FAILURE_UNKNOWN_REV_LEVEL;
				}

				// A receive request here fails with no response sent.
				if (referenceFlag != 'S')
				{
					return RS232Error.DEX_PROTOCOL_FAILURE_RECEIVE_OPREQ_WHEN_SEND_EXPECTED;
				}

				cc = dex_give_response(0);
				if (cc != 0)
				{
					return cc;
				}

				// If this read did not end on an STX frame, including a failed read that saw none,
				// the loop answers "00" again and repeats.
				cc = dex_get_block(dexStream, out already_sawstx, isUserData: true, alreadySawEnq: false);
			}
			while (!already_sawstx);

			if (cc != 0)
			{
				// On failure, partially received data is discarded so the caller never sees it.
				dexStream.eraseAllBytes();
				return cc;
			}

			return RS232Error.DEX_SUCCEEDED;
		}

		public RS232Error wait_for_someone_to_initiate_a_receive(string order, int n_tries)
		{
			return wrapper(() => wait_for_someone_to_initiate_a_receive_core(order, n_tries));
		}

		/// <summary>
		/// Waits for a receive handshake with flag 'R', answers "00" and sends the order as STX
		/// blocks; any other flag is answered "05". No version check is made here.
		/// </summary>
		private RS232Error wait_for_someone_to_initiate_a_receive_core(string order, int n_tries)
		{
			BufferAccumulator wireBytes = new BufferAccumulator();

			RS232Error cc = RS232Error.NO_RESPONSE;
			int n;
			for (n = 0; n < n_tries; n++)
			{
				cc = dex_get_block(wireBytes, out bool alreadyseenstx, isUserData: false, alreadySawEnq: false);
				if (cc == RS232Error.DEX_SUCCEEDED)
				{
					break;
				}
			}

			if (cc != 0)
			{
				return cc;
			}

			// Same 17-byte layout as the transmit handshake: ID, flag and version.
			if (wireBytes.countNumberOfBytes != 17)
			{
				cc = dex_give_response(5);
				if (cc != 0)
				{
					return cc;
				}

				return RS232Error.DEX_PROTOCOL_FAILURE_INITIAL_HANDSHAKE_BAD_SIZE;
			}

			DexLog.Echo.echoProgressCharacter('L');

			string dataReceived = wireBytes.GetString();
			string serviceUserID = dataReceived.Substring(0, 10);
			char referenceFlag = dataReceived[10];

			if (referenceFlag == 'R')
			{
				cc = dex_give_response(0);
				if (cc != 0)
				{
					return cc;
				}

				cc = dex_send_block(order, STX, 6, allow_ENQ: false);
				if (cc != 0)
				{
					return cc;
				}

				return RS232Error.DEX_SUCCEEDED;
			}

			cc = dex_give_response(5);
			if (cc != 0)
			{
				return cc;
			}

			return RS232Error.DEX_PROTOCOL_FAILURE_SEND_OPREQ_WHEN_RECEIVE_EXPECTED;
		}
	}
}
