using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.IO.Ports;
using System.Threading;

namespace Zebra.Communication
{
	//This subclass of CommResponse handles the SerialPort class and hooks up 
	//the printer to the PC via a serial cable connection.
	internal class SerialComm : CommResponse, ICommunication
	{
		#region public enum conventions enumeration
		/// <summary>
		/// Values are in milliseconds. The intercharacter timeout applies once the first byte of a
		/// reply has arrived.
		/// </summary>
		internal enum SerialConstants : int
		{
            DefaultConnectTimeout =             5000,
			DefaultReadTimeout =				5000,
            DefaultReadIntercharacterTimeout =   500,
            DefaultWriteTimeout =               5000
		};
		#endregion

        #region Baud variables
        //Create a list of Baud Rates to be used in the CheckEntries which provides
        //a functional in-active form for SetCommBaudRate.
        static string[] BaudRate = new string [] {  "115200", 
                                                    "57600",
                                                    "38400",
                                                    "19200",
                                                    "9600",
                                                    "4800",
                                                    "2400",
                                                    "1200" };

        /// <summary>
        /// Filled in the constructor. CheckPort only tests it for null, so any port name that is
        /// not null passes.
        /// </summary>
        string[] PortNames = new string[] { };

        #endregion

		#region Public Properties  
		// Returns whether we are connected or not
		public bool IsConnected { get { return bConnected; } }

		// The system connection timeout, which is used to determine how long to wait 
		// for the computer to receive confirmation that it is connected.
		public int ConnectTimeout
		{
			get { return _iConnectTimeout; }
			set { _iConnectTimeout = value; }
		}

		// The system read time out.  Makes a difference in how long we'll wait for 
		// data to come back before thinking it timed out.
		public int ReceiveTimeout
		{
			get { return _iReadTimeout; }
			set
			{
				_iReadTimeout = value;
				if (_sp != null)
				{ try { _sp.ReadTimeout = _iReadTimeout; } catch { } }
			}
		}

		// The system write time out.  It is applied to the serial port and also
		// caps how long a Close waits for the last bytes to go out.
		public int SendTimeout
		{
			get { return _iWriteTimeout; }
			set
			{
				_iWriteTimeout = value;
				if (_sp != null)
				{ try { _sp.WriteTimeout = _iWriteTimeout; } catch { } }
			}
		}
		#endregion

        #region fields
	    //To make sure things don't seem to work when they don't, we wait on a
		//Close until all the bytes that we expect to have written have been written.
		private int m_bytesSent = 0;
	    private DateTime m_lastSendTime = DateTime.Now;
	    // Private variables for Serial
	    private int _iConnectTimeout = (int)SerialConstants.DefaultConnectTimeout;
	    private int _iReadTimeout = (int)SerialConstants.DefaultReadTimeout;
	    private int _iReadIntercharacterTimeout = (int)SerialConstants.DefaultReadIntercharacterTimeout;
	    private int _iWriteTimeout = (int)SerialConstants.DefaultWriteTimeout;

	    /// <summary>
	    /// Static, so every SerialComm instance shares one port. Creating another instance replaces
	    /// it for all the others, which affects Bluetooth, USB and serial alike.
	    /// </summary>
	    public static SerialPort _sp;
	    private Stream _stream;  // Hook stream to serial port
	    private Encoding encoding;  // default encoding we use
	    private bool bConnected = false;
		#endregion

        #region constructor
		/// <summary>
		/// Code page 1252 is used to convert strings both when sending and when receiving. Any
		/// failure to set up the port is swallowed, which leaves _sp as whatever the last
		/// assignment made it.
		/// </summary>
		internal SerialComm()
		{
			//Determine the default encoding / code page of this system (comm class).
			encoding = Encoding.GetEncoding(1252);
			try
			{
				_sp = new SerialPort();
				_sp.ReadTimeout = _iReadTimeout;
				_sp.WriteTimeout = _iWriteTimeout;

                // Using obsolete approach because this was being used in LinkOS code, so I don't
                // want to break anyone's code that might be using this method
                Ports.GetSerialPortNames(ref PortNames);
			}

			catch { }
		}
        #endregion

        #region private methods
        /// <summary>
        /// Estimates the time still needed to send at 6 bytes per ms and sleeps for what remains.
        /// For example, 6000 bytes sent 400 ms ago means sleeping 600 ms. The wait is capped at
        /// four times WriteTimeout, so 20000 ms with the defaults.
        /// </summary>
        private void CloseDelay()
	    {
		    //Pause before closing if we've not waited long enough for all the
		    //bytes to have been sent.  Big risk here that we'll block for a long time 
		    //when the serial port's never been written to before this close.

		    //Assume 6 bytes / ms and compare that to how long it's been since the
		    //last byte was sent.

		    int iMaxWait = m_bytesSent / 6;
		    int iWaitedAlready = (int)((DateTime.Now.Ticks - m_lastSendTime.Ticks) / TimeSpan.TicksPerMillisecond);
		    if (iMaxWait > iWaitedAlready)
		    {
			    iMaxWait = iMaxWait - iWaitedAlready;

			    //This is an artificially imposed cap on the max sleeping amount.
			    iMaxWait = iMaxWait > ((_sp.WriteTimeout * 4)) ? (_sp.WriteTimeout * 4) : iMaxWait;

			    //If there's any time left over to wait, wait on it.
			    if (iMaxWait > 0)
			    {
                    Thread.Sleep(iMaxWait);
			    }
		    }
	    }

		#endregion

		#region public methods
		// Close connection and release the system resource used for connection
		public void Close()
		{ 
			// bConnected is cleared before the port closes, so a failed close still reports the
			// connection as closed.
			ReponseCloseMessages();
			bConnected = false;
			if (_sp != null) 
			{
				try 
				{
					Thread.Sleep(100);  //Pre sleep in case it got more quickly than the driver can handle it sometimes
					CloseDelay();
					_sp.Close(); 
				} 
				catch { } 
			}
		}

		public bool GetMyConnectionInfo(ref string sAddr, ref string sHostName)
		{
			return false;
		}

		// Returns boolean flag on whether the baud rate is valid or not.
		bool CheckBaud(string s)
		{
			// A null baud rate is valid because Bluetooth and USB pass null and keep the port's
			// current rate.
			if (null == s) { return true; }
			if (null == BaudRate || null == s) { return false; }

			try
			{
				int i = Array.IndexOf(BaudRate, s);

				// Only the exact strings in BaudRate are accepted; for example "9600" passes and "
				// 9600" does not.
				if (i >= 0 && i < BaudRate.Length) { return true; }
			}
			catch { return false; }
			return false;
		}

		// Checks the baud rate received and determines if its valid or not
		bool CheckBaudRate(string s)
		{
            if (false == CheckBaud(s))
			{
				ResponseAddNewLine("Baud rate (" + s + ") is invalid.", false);
				ResponseAddNewLine("Please enter a valid Baud rate.", false);
				return false;
			}
			return true;
		}

		// Return boolean value on whether the port name is valid or not.
		bool CheckPort(string s)
		{
            if ((null == PortNames) || (null == s))
            {
                return false;
            }
            return true;
		}

        bool CheckPortName(string s)
		{
            if (false == CheckPort(s))
			{
				ResponseAddNewLine("Port (" + s + ") is invalid.", false);
				ResponseAddNewLine("Please enter a valid port name.", false);
				return false;
			}
      
			return true;
		}

		// Checks all the entries to see if they are valid or not.
		public bool CheckEntries(string sPortName, string sBaudRate)
		{
			bool bSuccess = true;

			if (!CheckPortName(sPortName)) { bSuccess = false; }
			if (!CheckBaudRate(sBaudRate)) { bSuccess = false; }
			return bSuccess;
		}

		// Checks the params for correctness and whether they are suitable
		// for making a connection.
		public bool CheckConnectionParams(string sPortName, string sBaudRate, string sFileName, bool bCheckFileName)
		{
			ResponseInit();
			ResponseAddNewLine("Checking connection parameters", true);
			ResponseUpdate();

			// Call the CheckEntries to see if they pass the basic validity
            if (!CheckEntries(sPortName, sBaudRate) ||
				(bCheckFileName && !CheckFileParam(sFileName)))
			{
				ResponseFlagError();
				ResponseUpdate();
				return false;
			}

			ResponseUpdate();
			return true;
		}


		// Checks the params for correctness and whether they are suitable
		// for making a connection.
		public bool CheckConnectionParams(string sPortName, string sBaudRate, string sFileName)
		{
			return CheckConnectionParams(sPortName, sBaudRate, sFileName, true);
		}



		public bool CheckConnectionParams(string sPortName, string sBaudRate)
		{
			return CheckConnectionParams(sPortName, sBaudRate, null, false);
		}


		// Connect to the printer using the port name and port parameter specified.
		//		Serial: sPortName = Printer's COM port , sBaudRate = Printer's Baud Rate
		//		Usb: sPortName = Printer's USB port, sBaudRate is ignored
		//		Bluetooth: sPortName = Printer's COM port, sBaudRate is ignored
		//
		//		In either of the Usb or Bluetooth cases, the first parameter is the printers
		//		COM port, which will be communicating over, We will NOT be calling SetCommBaudRate
		//		for either of these, it's ignored because it has almost no meaning for USB and Bluetooth.
		public bool Connect(string sPortName, string sBaudRate)
		{
			// The byte count used by CloseDelay is reset on every connect attempt, even when
			// already connected.
			m_bytesSent = 0;
			m_lastSendTime = DateTime.Now;

			ResponseConnectInit();

			if (bConnected)
			{
				return true; // avoid unknown exceptions when trapping these closes.
			}
            try {
				ResponseAddNewLine("Connecting... ", true);
				_sp.PortName = sPortName;
                if (sBaudRate != null)
                {
                    _sp.BaudRate = Convert.ToInt32(sBaudRate);
                }
		
				// The handshake is set both before and after Open, so RTS flow control is in force
				// once the port is open.
				_sp.Handshake = Handshake.RequestToSend;
				_sp.Open();
				_sp.Handshake = Handshake.RequestToSend;
				//Raise DTR (Data-terminal-ready) line.
				_sp.DtrEnable = true;

				_stream = _sp.BaseStream;
				bConnected = true;

				return true;
			}
			catch
			{
				bConnected = false; // no connection
				ResponseFlagError();
                ResponseAddNewLine("Unable to connect.", false);
                ResponseAddNewLine("Make sure printer is on.", false);
                ResponseAddNewLine("Check communications settings.", false);
                ResponseUpdate();
                return false;
			}
		}
	

		// Sends the specified data to the printer with the length(len) specified.
		public bool Send(byte[] byStr, int offset, int len)
		{
			if (!bConnected) { return false; }

			ResponseSendingMessage();

			// Before sending check whether the port is ready to send a character.
			// i.e. Clear To Send (CTS).
			if (false == _sp.CtsHolding) 
			{
				System.Threading.Thread.Sleep(200); // give it a sec
				if (false == _sp.CtsHolding) { ResponseSendError(); return false; }
			}

			//Retry fairly aggressively on the send.
			for (int i = 3; i >= 0; i--)
			{
				try
				{
					_stream.Write(byStr, offset, len);
					//Since the code on the far end of the serial is polling, we'd like to sleep here
					//long enough for the bytes to go out.  Based on a throughput of 1 byte taking
					//1/3 ms, it would take 34ms to write 100 bytes.

					//Should be able to wait on whether the bytes have all been transmitted, but 
					//the .Flush() makes this code block.
			        m_bytesSent += len;
			        m_lastSendTime = DateTime.Now;
			        // Sleeps about 1 ms for every 3 bytes, so 300 bytes take 100 ms, letting the
			        // printer's polling side keep up.
			        Thread.Sleep(len / 3);
					return true;
				}
				catch  { }
			}
			ResponseSendError();
			return false;
		}
		
        // Sends the specified data to the printer with the length(len) specified.
        public bool Send(byte[] byStr, int len)
        {
            return Send(byStr, 0, len);
        }
        
        // Sends the specified data to the printer, given as a string 
        public bool Send(string str)
		{
			if (!bConnected) { return false; }

			try
			{
				byte[] byStr = encoding.GetBytes(str);
				int nLen = byStr.Length;
				return Send(byStr, nLen);
			}
			catch { return false; }
		}

		public bool Send(Stream stream, int offset, int count)
		{
			if (!bConnected) {return false;}
			// An offset past the end of the stream counts as success with nothing sent.
			if (offset > stream.Length) {return true;}

			try 
			{
				// The buffer holds count bytes, limited to what lies from the offset to the end of
				// the stream, filled from the offset in the stream. Only the bytes read are sent.
				int length = Math.Min(count, (int)stream.Length - offset);
				byte[] byStr = new byte[length];
				stream.Position = offset;
				int read = stream.Read(byStr, 0, length);
				return Send(byStr, read);
			}
			catch {return false;}
		}

		public bool SendFile(string sFileName)
		{
            FileStream fileStream;
            BinaryReader binaryReader;
            long lFileLen = 0;
            long lTotalBytesRead = 0;

			if (!bConnected) { return false; }

			// First open the file to be sent
			byte[] byFileData = new byte[1024];
			int iRead = 0;

            try
            {
				// FileShare.ReadWrite lets the file be opened while another process is writing to
				// it.
				fileStream = new FileStream(
					sFileName,
					FileMode.Open,
					FileAccess.Read,
					FileShare.ReadWrite);
				binaryReader = new BinaryReader(fileStream);
			}
			catch { return false; }

			// The loop below runs until the byte count reaches this length. A zero-length file
			// still makes one pass, sending an empty buffer.
			lFileLen = fileStream.Length;

			ResponseSendingMessage("Sending " + ExtractFileName(sFileName));
			do
			{
				try { iRead = binaryReader.Read(byFileData, 0, byFileData.Length); }
				catch
				{
					ResponseFlagError();
					ResponseAddNewLine("Error reading file.", false);
					ResponseUpdate();
					
					fileStream.Close();
					binaryReader.Close();
					return false;
				}

				if (false == Send(byFileData, iRead))
				{
					fileStream.Close();
					binaryReader.Close();
                    ResponseAddNewLine("Error sending file.", false);
					return false;
				}
				lTotalBytesRead += iRead;
			} while (lTotalBytesRead < lFileLen);
			if (fileStream != null) fileStream.Close();
			if (binaryReader != null) binaryReader.Close();
			return true;
		}

		// Receive a predetermined length of data / up to a certain length
		// It includes the code for receiving data with timeout mechanism.
		// Only received or timed out data can get out of this function.
		public int Receive(ref byte[] byStr, Comm.ReceiveType receiveType, int iMaxReceiveLength)
		{
			if (!bConnected) { return 0; }

			ResponseRecevingMessage();
			int iTotalRead = 0;

		    try
			{
				bool bKeepListening = true;
				int iQuoteCounter = 0;
                // Read timeout is polled in 100 ms steps. The wait counts only the sleeps and goes
                // back to zero whenever a byte arrives; after the first byte the 500 ms intercharacter
                // timeout applies.
                int iIncrement = 100;   // Number of msec to wait before checking if
                                        // data is ready to be read again
                int iWaittime = 0;      // Keeps track of how much we've told the task we've slept
                                        // instead of actually keeping track ourselves
                int iReadTimeout = _iReadTimeout;  // Timeout value can change depending on whether
                                        // we've received the first character or not
				bool bFoundFirstOfTermSequence = false;  
                bool bFoundSecondOfTermSequence = false;
				bool bFoundSingleCharTerm = false;

				while (bKeepListening)
				{
					int iBytesAvailable = _sp.BytesToRead;
					if (iBytesAvailable > 0)
					{   // protect against really long timeouts when the data is coming back
                        // as long as characters are still coming back, we should keep listening.
						while (iBytesAvailable > 0)
						{
							if (iTotalRead == 0) 
							{ 
								iReadTimeout = _iReadIntercharacterTimeout;
							}
                            iWaittime = 0;  // reset our idea how long we've waited
                                            // because a character has just arrived

							// byStr must hold at least iMaxReceiveLength bytes, because the length
							// check only runs after each byte is stored.
							byStr[iTotalRead] = (byte)_sp.ReadByte();
							if (iBytesAvailable > 0) iBytesAvailable--;

                            if (receiveType == Comm.ReceiveType.DoubleQuoteDelimited)
							{
								//we're only going to handle ASCII double-quote mode.
								//When receiving binary as a string, it's already handled.
								if(byStr[iTotalRead] == '\x0022')
								{ iQuoteCounter++; }
                            } else if (receiveType == Comm.ReceiveType.SpaceTerminated)
							{
								if(byStr[iTotalRead] == '\x0020') // space character
								{
                                    bFoundSingleCharTerm = true;
                                }
							}
							else if (receiveType == Comm.ReceiveType.CrLfTerminated)
							{
								//Two-step Start of CRLF termination
								//first look for LF, then CR, stop if found
								if (false == bFoundFirstOfTermSequence)
								{
									if (byStr[iTotalRead] == 0x0A)
									{
                                        bFoundFirstOfTermSequence = true;
                                        bFoundSecondOfTermSequence = false;
									}
								}
								else
								{
									// If we didn't already have a CR 
									if (false == bFoundSecondOfTermSequence)
									{
										if (byStr[iTotalRead] == 0x0D)
										{ bFoundSecondOfTermSequence = true; }
										else
										{
                                            bFoundFirstOfTermSequence = false;  // received an incomplete CRLF, we're not trying to check again
										}
									}
								}
							}
							iTotalRead++;

							// Keep read till the requested len is encountered
							// or the number of quotes is 2
                            if (bFoundSingleCharTerm || (bFoundFirstOfTermSequence && bFoundSecondOfTermSequence)
								|| (iQuoteCounter == 2) || (iTotalRead >= iMaxReceiveLength))
							{
								return iTotalRead;
							}
						} // end while
					}
					else
					{
						// We weren't able to see any data.  Have we waited too long yet?
						if (iWaittime >= iReadTimeout) { return iTotalRead; }

                        // We need to sleep before we check for more data
						iWaittime += iIncrement;
						System.Threading.Thread.Sleep(iIncrement);

						// We haven't waited so long that we are about to time out.
						// Go around the loop again and try to read in more data.
					} // end if (iBytesToRead > 0)
				} // end while (bKeepLitening)

				return 0;
			}
			catch 
			{
				//For fixed length reads, and for variable length reads that already got
				//some data, return what was received so far.
				if (receiveType == Comm.ReceiveType.FixedLength ||
					(receiveType == Comm.ReceiveType.variableLength && iTotalRead > 0))
				{	return iTotalRead;	}

                ResponseReceiveError(); 
                return 0; 
            }
		} 

		// Receives specified length of data and returns it as a string
		public int Receive(ref string s, Comm.ReceiveType receiveType, int iMaxReceiveLength)
		{
			if (!bConnected) { return 0;}

			ResponseRecevingMessage();

			// In double-quote mode the buffer is at least 1024 bytes, so a small or zero maximum
			// still leaves room for the quoted reply.
			if (receiveType == Comm.ReceiveType.DoubleQuoteDelimited && iMaxReceiveLength < 1024)
				iMaxReceiveLength = 1024; // protect against None or invalid max for "
 
			byte[] byStr = new byte[iMaxReceiveLength];
			int iTotalRead = 0;
				
			//If it's a very slow printer, we need to 
			//rework on wiatting on Receive longer.
			iTotalRead = Receive(ref byStr,  receiveType,  iMaxReceiveLength);  
			if (iTotalRead > 0) 
			{
				// s is replaced only when bytes arrive; on a timeout the caller's old value stays
				// in place.
				s = encoding.GetString(byStr,0, iTotalRead);
			}
			return iTotalRead;
		}

		// Combines Send and Receive
		public int SendAndReceive(string sSend, ref string sReceive, Comm.ReceiveType receiveType, int iMaxReceiveLength)
		{
			try 
			{
				//Instead of waiting on SendAndReceive vs. doing it separately if Send && Receive, 
				//Clear the port at this point.  If someone's doing send and reveive or gettings
				//two FixedLength chunks back to back, they may have gotten a glitch where a 5
				//long thing got trimmed to a 4 length thing and had a status character left over.
				_sp.DiscardInBuffer(); // clear out the in buffer
				if (Send(sSend))
				{
					return Receive(ref sReceive, receiveType, iMaxReceiveLength);
				}
				else { return 0; }
			}
			catch 
            { 
                return 0; 
            }
 		}

		// Combines Strings as bytes and Receive
		public int SendAndReceive(byte[] bySend, int bySendLength, 
			ref byte[] byReceive, Comm.ReceiveType receiveType, 
			int iMaxReceiveLength)
		{
			// The byte form does not empty the input buffer first, so leftover bytes can be read
			// as the start of the reply.
			try 
			{ 
				if (Send(bySend, bySendLength))
				{
					return Receive(ref byReceive, receiveType, iMaxReceiveLength);
				}
				else { return 0; }
			}
            catch
			{
				return 0;
			}
		}
		#endregion
	}
}
