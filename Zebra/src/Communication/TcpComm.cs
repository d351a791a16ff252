/*
 * Talks to a printer over a TCP connection, using CommResponse for step-by-step feedback. A caller
 * validates the address, the port and optionally a file with CheckConnectionParams, then opens the
 * link with Connect. It then writes strings, byte arrays, streams or whole files, reads replies,
 * and finally calls Close. All transfers go through the one stream Connect creates, and every send
 * or receive reports false or 0 until Connect has succeeded. Text is converted with Windows-1252
 * both ways. Receive ends a reply on a terminator chosen by Comm.ReceiveType, on a length limit,
 * or after a period of silence.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;


namespace Zebra.Communication
{
    internal class TcpComm : CommResponse, ICommunication
    {
            /// <summary>
            /// Set by Connect. ns is the stream every Send and Receive overload reads or writes.
            /// </summary>
            private TcpClient _tcpClient;
            private NetworkStream ns;
            /// <summary>
            /// True only after a successful Connect, and false again after Close or a failed
            /// Connect. While it is false, every Send and Receive returns false or 0.
            /// </summary>
            internal bool bConnected;
            private Encoding encoding;

            
            public Boolean IsConnected
            {
                get
                {
                    return bConnected;
                }
            }

            private int _iConnectTimeout = 30000;
            public int iConnectTimeout
            {
                get
                {
                    return _iConnectTimeout;
    }

                set
                {
                    _iConnectTimeout = value;
                }
            }



            /// <summary>
            /// Milliseconds Receive waits for the first byte of a reply; the value is also copied
            /// to the stream's ReadTimeout.
            /// </summary>
            private int _iReadTimeout = 30000;
            /// <summary>
            /// Once the first byte of a reply has arrived, Receive treats this many milliseconds of
            /// silence as the end of the reply.
            /// </summary>
            private int _iReadIntercharacterTimeout = 1000;
            public int ReceiveTimeout
            {
                get
                {
                    return _iReadTimeout;
                }

                set
                {
                    _iReadTimeout = value;
                    // Before connecting the value is only stored; Connect applies it to the
                    // new stream.
                    if (ns != null)
                    {
                        try { ns.ReadTimeout = _iReadTimeout; }
                        catch { }
                    }
                }
            }

            private int _iWriteTimeout = 30000;
            public int SendTimeout
            {
                get
                {
                    return _iWriteTimeout;
                }

                set
                {
                    // Like ReceiveTimeout, the value is applied to an open stream at once and
                    // otherwise at the next Connect. An error from the stream is ignored.
                    _iWriteTimeout = value;
                    if (ns != null)
                    {
                        try { ns.WriteTimeout = _iWriteTimeout; }
                        catch { }
                    }
                }

            }

            internal TcpComm()
            {
                //Strings are sent and received using the Windows-1252 code page.
                encoding = Encoding.GetEncoding(1252);
            }


            public void Close()
            {
                // The stream is closed before the client that owns it. ReponseCloseMessages then
                // adds Done or the error line once for this connection.
                if (ns != null)
                    ns.Close();

                if (_tcpClient != null)
                    _tcpClient.Close();

                ReponseCloseMessages();
                bConnected = false;
            }


            //GetMyConnectionInfo
            //Gets the host name and the first IPv4 address of the local host.
            //Returns false if that address is the loopback address.
            public bool GetMyConnectionInfo(ref string sAddr, ref string sHostName)
            {
                
                try
                {
                    // The host name is assigned before the lookup, so it is filled in even when
                    // the lookup later fails or no usable address is found.
                    sHostName = Dns.GetHostName();
                    IPHostEntry localhost = new IPHostEntry();
                    localhost = Dns.GetHostEntry(sHostName);

                    string s = "";

                    foreach (IPAddress item in localhost.AddressList)
                    {
                        // IPv6 entries are skipped and the first IPv4 entry decides the result, so
                        // a loopback entry listed before a network address yields false.
                        if (item.AddressFamily == AddressFamily.InterNetwork)
                        {
                            s = item.ToString();
                            if (s.CompareTo(IPAddress.Parse("127.0.0.1").ToString()) == 0)
                            {
                                return false;
                            }
                            else
                            {
                                sAddr = s;
                                return true;
                            }
                        }
                    }
                }
                catch
                {
                    return false;
                }

                return false;
            }


            //CheckIp
            //Function that checks for a valid IP address entry.
            private bool CheckIp(string s){
                
                if (s == null)
                    return false;

                if (s.Length == 0)
                    return false;

                try
                {
                    IPAddress a;
                    a = IPAddress.Parse(s);

                    if (a.ToString().CompareTo(IPAddress.Parse("0.0.0.0").ToString()) == 0)
                        return false;

                    return true;

                }
                catch
                {
                    return false;
                }

                
            }


            //CheckIpAddress
            //Function that checks for a valid IP address entry and reports an invalid one.
            private bool CheckIpAddress(string s)
            {
                if (!CheckIp(s))
                {
                    ResponseAddNewLine("IP address (" +  s + ") is invalid.", false);
                    ResponseAddNewLine("Please enter a valid IP address.", false);
                    return false;
                }
                else 
                    return true;
            }

            //CheckPort
            //Function that checks for a valid port entry.
            private bool CheckPort(string s)
            {
                int iTcpPort = 0;

                try
                {
                    // Convert.ToInt32 returns 0 for null, which fails the range test. Non-numeric
                    // or out-of-Int32 text throws, and the catch turns that into false. Valid
                    // ports run from 1 to 65535, so 0 and 65536 both fail.
                    iTcpPort = Convert.ToInt32(s);
                    if ((iTcpPort > 0) && (iTcpPort <= 65535))
                        return true;
                    else
                        return false;
                }
                catch
                {
                    return false;
                }
            }

            private bool CheckIpPort(string s)
            {
                if (!CheckPort(s))
                {
                    ResponseAddNewLine("Port number (" + s + ") is invalid.", false);
                    ResponseAddNewLine("Port number should be between 1 and " + 65535, false);
                    return false;
                }
                else
                    return true;
            }

            private bool CheckEntries(string sIpAddress, string sTcpPort)
            {
                bool bOk = true;

                // Both checks run even when the first fails, so a bad address and a bad port are
                // reported together.
                if (!CheckIpAddress(sIpAddress))
                    bOk = false;

                if (!CheckIpPort (sTcpPort))
                    bOk = false;


                if (bOk)
                    return true;
                else
                    return false;

            }

        internal bool CheckConnectionParams (string sIpAddress, 
             string sTcpPort, string sFileName, bool bCheckFileName)

        {
            bool r;
            // Clears and numbers the feedback only the first time it is called on this instance;
            // later checks keep adding to the same list.
            ResponseInit();

            ResponseAddNewLine("Checking connection parameters", true);

           r = CheckEntries(sIpAddress, sTcpPort);

          // The file is checked only when asked for, and only after the address and port have
          // passed.
          if (bCheckFileName && r)
           r = CheckFileParam(sFileName);
			               
            if (!r)
            {
                ResponseFlagError();
                ResponseUpdate();
                return false; 
            }
            else
            {
                string sAddr = "", sHostName = "";

                ResponseAddNewLine("Checking network availability", true);
                // A missing or loopback-only local address stops here, before any connection is
                // tried.
                if (GetMyConnectionInfo(ref sAddr, ref sHostName))
                {
                    ResponseAddNewLine("Net connection OK. My IP: " + sAddr, true);
              }
                else
                {
                    ResponseFlagError();
                    ResponseAddNewLine("No network connection!", false);
                    ResponseAddNewLine("Please check network settings.", false);
                    ResponseUpdate();
                    return false;
                }
            }

            ResponseUpdate();
            return true;
        
        }

        internal bool CheckConnectionParams (string sIpAddress, 
             string sTcpPort, string sFileName)

        {
        // Overload that always checks the file.
        return CheckConnectionParams (  sIpAddress,
                                        sTcpPort, 
                                        sFileName, true);
        }


        internal bool CheckConnectionParams (string sIpAddress, 
             string sTcpPort)

        {
            // Overload for commands that send no file: the file check is skipped, so the null name
            // is never read.
            return CheckConnectionParams (sIpAddress, sTcpPort, null, false);
        }







        // TCP Conenct
        public bool Connect( string sIpAddress, string sPort)
        {
            // The per-connection flags are reset first, so a later Close reports on this attempt
            // only. The connecting line is written even when already connected.
            ResponseConnectInit();
            ResponseAddNewLine("Connecting to " + sIpAddress + ", port " + sPort, true);
            ResponseUpdate();

            // An existing connection is kept and reported as success; the address and port passed
            // this time are not used.
            if (bConnected)
                return true;

            try
            {
                // The TcpClient constructor resolves the host and connects before returning. A
                // non-numeric port, an unreachable printer and a refused connection all end in the
                // catch.
                _tcpClient = new TcpClient(sIpAddress, Convert.ToInt32(sPort));
                ns = _tcpClient.GetStream();
                // The stored timeouts go onto the new stream. A failure to set one is ignored, so
                // the connection still counts as made.
                try { ns.ReadTimeout = _iReadTimeout; }
                catch { }
                try { ns.WriteTimeout = _iWriteTimeout; }
                catch { }
                bConnected = true;

                return true;
            }
            catch
            {
                ResponseFlagError();
                ResponseAddNewLine("Unable to connect. Make sure printer is on.", false);
                ResponseAddNewLine("Check IP adress and port.", false);
                ResponseUpdate();
                bConnected = false;
                return false;
            }
        }

        public bool Send(System.Net.Sockets.NetworkStream s,Byte[] byStr ,int len)
        {
            if (!bConnected)
                return false;

            // Shows Sending... only once per connection, however many writes follow.
            ResponseSendingMessage();

            try
            {
                ns.Write(byStr,0,len);
                return true;
            }
            catch
            {
                // The failure is remembered so that Close reports an error instead of Done.
                ResponseSendError();
                return false;
            }
        }

        public bool Send(byte[] byStr, int offset, int len)
        {
            if (!bConnected)
                return false;

            ResponseSendingMessage();

            try
            {
                ns.Write(byStr, offset, len);
                return true;
            }
            catch
            {
                ResponseSendError();
                return false;
            }
        }


        public bool Send(byte[] byStr, int len)
        {
            // Sends the first len bytes of the array.
            return Send (byStr, 0, len);
        }


        public bool Send(string str)
        {
            if (bConnected) 
            { 
                try 
                { 
                    // Code page 1252 uses one byte per character, so len equals the character
                    // count.
                    Byte[] byStr = encoding.GetBytes (str); 
                    int len = byStr.Length; 
					return Send (byStr, len);
                } 
                catch
                {
                    return false;
                }
            }
            else 
                return false; 
        }

        public bool Send(System.IO.Stream stream, int offset, int count)
        {
            if (bConnected)
            {
                // An offset past the end sends nothing and still reports success. An offset equal
                // to the length sends an empty write.
                if (offset > stream.Length)
                {
                    return true;
                }

                try
                {
                    // Up to count bytes are read starting at offset in the stream.
                    int len = (int)Math.Min(count, stream.Length - offset);
                    // Example: a 10-byte stream with offset 4 and count 100 gives len 6. Read may
                    // return fewer bytes, and only the bytes it returned are sent. Setting
                    // Position throws on a stream that cannot seek, which gives false.
                    byte[] byStr = new byte[len];
                    stream.Position = offset;
                    len = stream.Read(byStr, 0, len);
                    return Send(byStr, len);
                }
                catch
                {
                    return false;
                }
            }
            else
                return false;

        }



        //Sends a file to the printer	
        public bool SendFile(string sFileName)
        {
            if (!bConnected)
                return false;

            // The header line shows only the file name and, like Sending..., appears once per
            // connection.
            ResponseSendingMessage("Sending " + ExtractFileName(sFileName));

            FileStream fs;
            BinaryReader br;
            long totalCount = 0;
            long sent = 0;
            byte[] _byteData = new byte[1024];
            int iRec = 0;

            //Open the file in binary format
            try
            {
                // FileShare.ReadWrite lets the file be read while another process has it open for
                // writing.
                fs = new FileStream(sFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                br = new BinaryReader(fs);
            }
            catch
            {
                ResponseFlagError();
                ResponseAddNewLine("Error opening file.", false); 
                ResponseUpdate();
                return false;
            }

            //Find the length of the file to send
            totalCount = fs.Length;

     

            // Sends in 1024-byte chunks until the bytes sent reach the length found at open, so a
            // 2500-byte file goes as 1024, 1024 and 452. An empty file still runs the loop once
            // and sends a zero-length write.
            do
            {
                try
                {
                    iRec = br.Read(_byteData, 0, _byteData.Length);
                }
                catch
                {
                    ResponseFlagError();
                    ResponseAddNewLine("Error reading file.", false); 
                    ResponseUpdate();
                    fs.Close();
                    br.Close();
                    return false;
                }

                // A failed write closes the file; Send has already recorded the error.
                if (!Send(_byteData, iRec))
                {                
                    fs.Close();
                    br.Close();
                    return false;

                }

                sent += iRec;
            }
             while (sent < totalCount);



            if (fs != null)
                fs.Close();
            
            if (br != null)
                br.Close();

            return true;

        }


        // Receive a requested response from the printer.  A request of ~HS should receive a single
        // response of a comma deliminted string of printer status values.
        public int Receive(ref byte[] byStr, Comm.ReceiveType receiveType, int iMaxReceiveLength)
        {

            if (!bConnected)
                return 0;

            ResponseRecevingMessage();

            // byStr must hold at least iMaxReceiveLength bytes. count never passes that limit,
            // because the loop returns as soon as the limit is reached.
            int count = 0;

            try
            {
                bool bStillToReceive = true; 
                //to support CrLfTerminated
                // CR  = 13, 
                // LF  = 10

                bool bStartReceivingLf = false; 
                bool bOneCrLfReceived = false;

                //to support DoubleQuoteDelimited
                int DoubleQuoteReceived = 0;

                //During the data receive Timeout 
                int iReceiveTimeout;
                // Polls every 100 ms, and iLoopTimeoutCount adds 100 per idle poll. With the 30000
                // ms default the first byte is awaited for about 300 polls; after it, 10 idle
                // polls end the reply.
                int iSleep = 100;
                int iLoopTimeoutCount = 0;

                Boolean bSpaceReceived = false;

                //Change Timeout when first character is receive   
                iReceiveTimeout = _iReadTimeout; 


                while (bStillToReceive)
                {                      

                        // Reads only bytes that are already buffered, so the stream's ReadTimeout
                        // never blocks here; the waiting is done by the sleep branch below.
                        if (ns.DataAvailable)
                        {
                            while(ns.DataAvailable)
                            {
                            //This is first character
                            if (count == 0)
                            {
                                //change timeout to read remain data or one terminated record
                                iReceiveTimeout = _iReadIntercharacterTimeout; 
                            }
                            // Every byte resets the wait count, so each pause starts from zero
                            // toward the 1000 ms timeout.
                            iLoopTimeoutCount = 0;

                            byStr[count] = (byte)ns.ReadByte();

                            // DoubleQuoteDelimited ends at the second quote; for "OK", the closing
                            // quote brings the count to 2.
                            if (receiveType == Comm.ReceiveType.DoubleQuoteDelimited && byStr[count] == '\"')
                            {
                                DoubleQuoteReceived += 1;
                            }
                            else if (receiveType == Comm.ReceiveType.SpaceTerminated && byStr[count] == ' ')
                            { //Check space terminator
                                bSpaceReceived = true;
                            }
                            else if (receiveType == Comm.ReceiveType.CrLfTerminated)
                            {                                               
                                // CrLfTerminated waits for LF followed at once by CR. Trace of A
                                // CR LF B CR LF: the first CR is ignored, LF arms the check, and B
                                // clears it. The second CR is ignored and the final LF arms the
                                // check again, so the reply stays open until a CR comes next or
                                // the silence limit passes.
                                if (bStartReceivingLf == false)
                                { //<LF> follow by <CR>
                                    if (byStr[count] == '\n')
                                    {
                                        bStartReceivingLf = true;
                                        bOneCrLfReceived = false;
                                    }
                                }
                                else if (bOneCrLfReceived == false)
                                {
                                    if (byStr[count] == '\r')
                                        bOneCrLfReceived = true;
                                    
                                    else
                                        bStartReceivingLf = false;
                                }
                            }

                            count += 1;

                            // The reply ends at a space, at LF CR, at the second quote, or when
                            // count reaches iMaxReceiveLength. Types with no terminator, such as
                            // FixedLength and variableLength, end only on the length limit or on
                            // silence.
                            if ((bSpaceReceived == true)
                                || ((bStartReceivingLf == true) && (bOneCrLfReceived == true))
                                || (DoubleQuoteReceived == 2)
                                || (count >= iMaxReceiveLength))
                            {    //Overflow or more one CrLfTerminated 
                                //Packet end, exit 
                                return count;
                                    }
                                   
                            }
                        } //End data avalaiable
                        else //Timeout if no data
                        {
                            // A timeout returns whatever was collected, which is 0 when nothing
                            // arrived before the first-byte limit.
                            if (iLoopTimeoutCount >= iReceiveTimeout)
                            {
                                return count;
                            }
                            else
                            {
                                iLoopTimeoutCount += iSleep;
                                System.Threading.Thread.Sleep(iSleep);
                            }
                        }
                    } 

                    return 0;

            } //End try
            catch
            {
                // On a read error, a fixed-length receive keeps its partial data, and so does a
                // variable-length one that has some bytes. Any other case records a receive error
                // for Close and returns 0.
                if ((receiveType == Comm.ReceiveType.FixedLength)
                    || ((receiveType == Comm.ReceiveType.variableLength) && (count > 0)))
                {
                    return count;
                }
                else
                {
                    ResponseReceiveError();
                    return 0;
                }
            }
        }
        


        // Receive a requested response from the printer.  
        public int Receive(ref string s, Comm.ReceiveType receiveType, int iMaxReceiveLength)
        {
            if (!bConnected)
                return 0;

            ResponseRecevingMessage();

            if (receiveType == Zebra.Communication.Comm.ReceiveType.DoubleQuoteDelimited)
            {
                // A quoted reply gets at least 1024 bytes of room, so a small limit cannot end it
                // before the closing quote.
                if (iMaxReceiveLength < 1024)
                    iMaxReceiveLength = 1024;
            }

            // The buffer is exactly the limit, which meets the size rule of the byte overload.
            byte[] byStr = new byte[iMaxReceiveLength];
            int iBytesReceived = Receive(ref byStr, receiveType, iMaxReceiveLength);

            if (iBytesReceived > 0)
            {
                // Decoded with the same code page used for sending. s is left as it was when
                // nothing arrives.
                s = encoding.GetString(byStr, 0, iBytesReceived);
                return iBytesReceived;
            }

            return 0;
        }

        public int SendAndReceive(string sSend, ref string sReceive, Comm.ReceiveType receiveType, int iMaxReceiveLength)
        {

        
            try
            {
                // Receive runs only after the whole string was written; a failed send gives 0
                // without reading.
                if (Send(sSend))
                {
                    return Receive(ref sReceive, receiveType, iMaxReceiveLength);
                }
                else
                    return 0;


            }
            catch
            {
                return 0;
            }

        }


        public int SendAndReceive(Byte[] bySend, int bySendLength, ref byte[] byReceive, Comm.ReceiveType receiveType, int iMaxReceiveLength)
        {    try
            {
                // Byte version: the first bySendLength bytes are sent, then the reply is read into
                // byReceive.
                if (Send(bySend, bySendLength))
                {
                    return Receive(ref byReceive, receiveType, iMaxReceiveLength);
                }
                else
                    return 0;
            }
            catch
            {
                return 0;
            }
        }



    }
}
