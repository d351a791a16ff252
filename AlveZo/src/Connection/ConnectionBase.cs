using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Collections.Generic;

namespace AlveZo.Connection
{
    /// <summary>
    /// Provides the base class that can be used to implement a Connection class that runs background thread
    /// to assist in communications.
    /// </summary>
    /// <remarks>
    /// This class is abstract and intended to be inherited by other classes.  It contains common code 
    /// required to manage a background thread, and manage internal memory buffers.  It also
    /// supports some of the message notions used by our proprietary hardware.
    /// 
    /// ConnectionBase's can be either 'Client Mode' or 'Server Mode'; however not all inheriting
    /// classes will support both modes.
    /// 
    /// Client Mode - in this mode the ConnectionBase.Open() function opens a resource like a
    /// Serial Port, File, or a network connection synchronously.  It is up to the implementor to
    /// make these actions run fast.
    /// 
    /// Server Mode - in this mode the ConnectionBase.Open() funciton opens a connection in listen
    /// mode, allowing an incoming connection asynchronously.  Sets you up for 0 delay after
    /// a client connects.
    /// </remarks>
    public abstract class ConnectionBase : IDisposable
    {
        #region Private Members

        /// <summary>
        /// This background thread is where most of the magic happens.  Communications take
        /// place in the background here.
        /// </summary>
        private Thread m_WorkerThread = null;

        /// <summary>
        /// Some events like Open might run in their own thread for some types of connections,
        /// so we need this flag to indicate that the ThreadCommunicationBackend function
        /// is still active.
        /// </summary>
        private bool m_WorkerThreadActive = false;

        /// <summary>
        /// A reader/writer combo used to push data into m_mStreamRecv
        /// </summary>
        private BinaryReader m_bReaderRecv;

        /// <summary>
        /// A reader/writer combo used to push data into m_mStreamRecv
        /// </summary>
        private BinaryWriter m_bWriterRecv;

        /// <summary>
        /// Use this flag to indicate if this ConnectionBase is intended to be used as a
        /// client, or if it is intended to be a server that offers a socket connection.
        /// </summary>
        private bool m_IsServerMode = false;      

        #endregion


        #region Protected Members

        /// <summary>
        /// Lock for general operations that guarantee contribution to the integrity of the connection.
        /// Variables that are locked by this lock:
        /// 
        ///     * m_ IsOpen and IsActive variables
        ///       
        ///     * Close and Open functions.  Haven't encountered any deadlocks with this.
        ///     
        ///     * Prevents a read and a write func from happening at the same time in certain classes.
        /// 
        /// </summary>
        protected object m_LockGeneral = new object();

        /// <summary>
        /// We use this variable to indicate if the ConnectionThread function
        /// is expected to be around.  During a reconnect for example, it will
        /// still be around.  Don't manage this flag elsewhere.
        /// </summary>
        protected bool m_Reconnecting = false;

        /// <summary>
        /// True if the connection is open.  This flag is use to prevent certain calls that would
        /// cause an exception if this object was not open.
        /// </summary>
        protected bool m_IsOpen = false;

        /// <summary>
        /// True if the connection is ready for communication.  This flag will not be true if 
        /// something prevents the connection from going active.  
        /// This var is slightly different than IsOpen, it can
        /// be open, but not active.
        /// </summary>
        protected bool m_IsActive = false;

        /// <summary>
        /// True if the the connection is being closed, this is used to prevent the background thread from doing
        /// things it might have been working on when the close was issued.
        /// </summary>
        protected bool m_IsClosing = false;

        #endregion


        #region Private Data Handling

        /// <summary>
        /// Lock for data read buffers
        /// </summary>
        private object m_DataLockRecv = new object();
        /// <summary>
        /// Lock for Data Write buffers
        /// </summary>
        private object m_DataLockSend = new object();
        
        /// <summary>
        /// Used to buffer recieved data from a connection.  Can be as far back as one full message.
        /// </summary>
        private MemoryStream m_mStreamRecv = new MemoryStream();

        /// <summary>
        /// Used to store outgoing data.  Data stream is 'first in first out'
        /// </summary>
        private List<byte[]> m_DataStorageSend = new List<byte[]>();

        #endregion


        #region Protected Abstract Properties

        /// <summary>
        /// True if there is data available to be read by the worker thread.
        /// </summary>
        protected abstract bool HasData
        {
            // Polled on every worker pass. False skips reading and lets the loop idle.
            get;
        }

        #endregion


        #region Internal Abstract Functions

        /// <summary>
        /// Inheritor is expected to return immediately synchronously.
        /// </summary>
        protected abstract bool innerOpen();

        /// <summary>
        /// Inheritor is expected to return immediately synchronously.  inheriting
        /// function is expected to check IsClosing property to ensure that the 
        /// Close funciton wasn't called in the middle of the close. If that is
        /// the case, we spin until the internal close helper runs out.
        /// </summary>
        /// <param name="isInternalCall">
        /// For some close is called due to an error condition in the worker thread. we
        /// need to be careful not to spin wait if close was called internally, or we will 
        /// wait until the end of the thread ( forever ).
        /// </param>
        protected abstract void Close(bool isInternalCall);

        /// <summary>
        /// Inheritor is expected to return immediately synchronously.
        /// </summary>
        /// <returns>Returns the numbers of bytes read</returns>
        protected abstract int innerRead(byte[] buffer);

        /// <summary>
        /// Inheritor is expected to return immediately synchronously.
        /// </summary>
        protected abstract void innerWrite(byte[] buffer);

        /// <summary>
        /// Calls internal abstract function has pending; serves as a way for the background to
        /// determine if a connection is being waited on.  For some classes this function always returns
        /// true.
        /// </summary>
        /// <returns>True if there is a connection being waited on, or if the class doesn't have the notion of waiting</returns>
        protected abstract bool innerPending();

        /// <summary>
        /// Inheritor is expected to return immediately synchronously.
        /// </summary>
        protected abstract bool innerListen();

        /// <summary>
        /// Part of the ToString override, spits out a single line summary of
        /// a particular connection.
        /// </summary>
        protected abstract string ConfigSummary();

        /// <summary>
        /// Part of the ToString override, spits out a single line detail line
        /// of a connection configuration.
        /// </summary>
        protected abstract string ConfigCompact();

        /// <summary>
        /// Part of the ToString override, spits out a single line detail line
        /// of a connection configuration.
        /// </summary>
        protected abstract string ConfigDetail();
        #endregion
    

        #region Public Properties
        
        /// <summary>
        /// True if the connection is open.  IsOpen will remain true until the user calls close, or
        /// an internal call to close happens due to a lost connection.  
        /// 
        /// This property will remain open while/if the connection auto-reconenct functionality is
        /// on.  
        /// </summary>
        public virtual bool IsOpen
        {
            // Also true during a reconnect, so writes keep being queued.
            get { return m_IsOpen | m_Reconnecting; }
        }

        /// <summary>
        /// True if the connection is ready for communication.
        /// </summary>
        public virtual bool IsActive
        {
            get { return m_IsActive; }
        }

        /// <summary>
        /// True if the the connection is being closed, this is used to prevent the background thread from doing
        /// things it might have been working on when the close was issued.
        /// </summary>
        protected virtual bool IsClosing
        {
            get { return m_IsClosing; }
        }

        /// <summary>
        /// How many bytes of data are available to Read
        /// </summary>
        public long BytesAvailable
        {
            get 
            {
                long index;
                lock (m_DataLockRecv)
                {
                    // Position, not Length, is the buffered byte count.
                    index = m_mStreamRecv.Position;
                }
                return index;
            }
        }

        /// <summary>
        /// Returns true if this ConnectionBase object is being used as a server,
        /// and it is expected that a client will connect TO us.
        /// </summary>
        /// <remarks>
        /// Please look at the 'Server Mode' documentation for the
        /// specific classes to examine exactly what we do in this case.
        /// </remarks>
        public bool IsServerMode
        {
            get { return m_IsServerMode; }
        }

        /// <summary>
        /// Returns true if the connection was created to connect to an endpoint
        /// such as a serial port, or a terminal server.
        /// </summary>
        public bool IsClientMode
        {
            get { return !m_IsServerMode;  }
        }
        #endregion


        #region Constructors
        /// <summary>
        /// Construct a ConnectionBase Object
        /// </summary> 
        protected ConnectionBase(bool isServer):base()
        {
            this.m_IsServerMode = isServer;

            // Reader and writer share one MemoryStream and therefore one position. Position marks
            // the end of buffered data: the worker appends there, and every read seeks to 0 and
            // then leaves Position at the end of what remains.
            m_bReaderRecv = new BinaryReader(m_mStreamRecv);
            m_bWriterRecv = new BinaryWriter(m_mStreamRecv);
        }

        #endregion


        #region Destructors and IDisposable
        //Implement IDisposable.
        //Do not make this method virtual.
        //A derived class should not be able to override this method.

        /// <summary>
        /// Destructor
        /// </summary>
        ~ConnectionBase()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        /// <summary>
        /// IDisposable.  This isn't called in .NET Compact.  Won't work, not supported in CF.
        /// this exists for interopability though
        /// </summary>
        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources
            Dispose(true);

            // Tell the garbage collection that it doesn't have to call the Finalize destructor.  Win.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// IDisposable Suppresses finalization.  
        /// </summary>
        /// <param name="disposing">True if called manually.</param>        
        protected virtual void Dispose(bool disposing)
        {
        }


        #endregion


        #region Public Functions

        /// <summary>
        /// Clears the read data buffer, this is useful if you are running in asynchronous mode
        /// and doing non-thread safe UI updates.  This can cause problems because data can arrive that your
        /// parser isn't expecting, and your UI will lock up.
        /// </summary>
        public void ClearReadBuffer()
        {
            lock (m_DataLockRecv)
            {
                // Both Position and Length must return to 0, since Position is taken as the count
                // of buffered bytes.
                m_mStreamRecv.Seek(0, SeekOrigin.Begin);
                m_mStreamRecv.SetLength(0);
            }
        }

        /// <summary>
        /// Clears the write data buffer, this is useful if you are running in asynchronous mode
        /// and doing non-thread safe UI updates.  This can cause problems because data can arrive that your
        /// parser isn't expecting, and your UI will lock up.
        /// </summary>
        public void ClearWriteBuffer()
        {
            lock (m_DataLockSend)
            {
                m_DataStorageSend.Clear();
            }
        }

        /// <returns>A string containing all of the data in receive buffer, or the entire buffer.</returns>
        public string Read()
        {
            // Encoding.Default is the device's ANSI code page.
            return Read(Encoding.Default);
        }

        /// <summary>
        /// Used to retrieve an entire specific message up to endSequence, or timeout.
        /// 
        /// NOTE: This Read call will block until we see a message
        /// </summary>
        /// <param name="endSequence">A sequence of characters that denote the end of a message</param>
        /// <param name="msecTimeout">The number of milliseconds we should wait for the end message.
        /// If Zero, the function does not block, however it also is not guaranteed to return
        /// the ENTIRE response.  This should not be used prior to the UI window being displayed, 
        /// because it would cause the user to wait... Also '-' maps to infinity</param>
        /// <returns>A string containing all of the data in receive buffer to a point.</returns>
        public string Read(string endSequence, long msecTimeout)
        {
            return Read(Encoding.Default, endSequence, msecTimeout);
        }


        /// <returns>A string containing all all the bytes in the read buffer, using dataEncoding to convert to string</returns>
        /// <param name="dataEncoding">The data encoding used to determine how to decode the incoming data to a string.</param>
        public string Read(Encoding dataEncoding)
        {
            // Zero timeout: returns whatever is buffered right now, without waiting.
            return Read(dataEncoding, "", 0);
        }

        
        /// <summary>
        /// Used to retrieve an entire specific message, or up to timeout. 
        /// 
        /// NOTE: This Read call will block until we see a message
        /// </summary>
        /// <param name="endSequence">A sequence of characters that denote the end of a message</param>
        /// <param name="msecTimeout">The number of milliseconds we should wait for the end message.
        /// If Zero, the function does not block, however it also is not guaranteed to return
        /// the ENTIRE response.  This should not be used prior to the UI window being displayed, 
        /// because it would cause the user to wait... Also '-' maps to infinity</param>
        /// <param name="dataEncoding">The data encoding used to determine how to decode the incoming data to a string.</param> 
        /// <returns>A string containing all of the data in receive buffer up to a point</returns>
        public string Read(Encoding dataEncoding, string endSequence, long msecTimeout)
        {
            string retval = "";
            if (!IsOpen)
            {
                return retval;
            }
            if (IsClosing)
            {
                return retval;
            }
            int index;
            byte[] vals;
            bool fullMessageReceived;
            bool infiniteLoop;
            DateTime getextStartTime;
            char[] outchars;
            int j;
            int i ;
            

            // A zero timeout returns everything buffered now, or "" when empty, and empties the
            // buffer. endSequence is not used.
            if (msecTimeout == 0) // No timeout was specified
            {

                lock (m_DataLockRecv)
                {
                    index = (int) m_mStreamRecv.Position;
                    if (index == 0) // No data available
                    {
                        return "";
                    }

                    // We only want to lock while reading.
                    vals = new byte[index];
                    m_mStreamRecv.Seek(0, SeekOrigin.Begin);
                    vals = m_bReaderRecv.ReadBytes(index);
                    m_mStreamRecv.Seek(0, SeekOrigin.Begin);
                    m_mStreamRecv.SetLength(0);
                }

                if (dataEncoding != null)
                {
                    outchars = new char[dataEncoding.GetCharCount(vals,0,index)];
                    dataEncoding.GetDecoder().GetChars(vals, 0, index, outchars, 0, true);
                                        
                }
                else
                {
                    // Without an encoding, each byte becomes the char with the same value, 0 to
                    // 255.
                    outchars = new char[index];
                    for (i = 0; i < index; i++)
                    {
                        outchars[i] = (char)vals[i];
                    }
                }
                retval = new string(outchars);
            }
            else // Timeout was specified, wait for endsequence, or timeout
            {
                fullMessageReceived = false;
                infiniteLoop = msecTimeout < 0;
                getextStartTime = DateTime.Now;
                // Example: -5000 gives infiniteLoop true and a 5000 ms limit.
                msecTimeout = Math.Abs(msecTimeout);
                while (!fullMessageReceived && (DateTime.Now - getextStartTime).TotalMilliseconds < msecTimeout)
                {
                    // Nothing buffered yet, so poll every 100 ms while the timer keeps running.
                    if (m_mStreamRecv.Length == 0)
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    lock (m_DataLockRecv)
                    {
                        index = (int)m_mStreamRecv.Length;
                        vals = new byte[index];
                        m_mStreamRecv.Seek(0, SeekOrigin.Begin);
                        vals = m_bReaderRecv.ReadBytes(index);
                        m_mStreamRecv.Seek(0, SeekOrigin.Begin);
                        m_mStreamRecv.SetLength(0);
                    }

                    if (dataEncoding != null)
                    {
                        outchars = new char[dataEncoding.GetCharCount(vals, 0, index)];
                        dataEncoding.GetDecoder().GetChars(vals, 0, index, outchars, 0, true);
                    }
                    else
                    {
                        outchars = new char[index];
                        for (j = 0; j < index; j++)
                        {
                            outchars[j] = (char)vals[j];
                        }
                    }

                    retval += new string(outchars);

                    // An empty endSequence matches at index 0, so the loop ends after the first
                    // non-empty chunk.
                    fullMessageReceived = retval.IndexOf(endSequence) != -1;
                    // A positive timeout restarts after each chunk, so it limits the silence
                    // between chunks, not the total time. A negative one is taken as its magnitude
                    // and never restarted, so it limits the total wait.
                    if (!infiniteLoop)
                        getextStartTime = DateTime.Now;
                }
            }
            return retval;
        }

        /// <summary>
        /// Reads the specified number of bytes from the buffer
        /// </summary>
        /// <param name="buffer">array to be added to the collection.</param>
        /// <param name="offset">The zero-based byte offset in array at which to begin reading bytes from stream.</param>
        /// <param name="length">The maximum number of bytes to read.</param>
        /// <returns> The total number of bytes read into the buffer. This might be less than the number of bytes requested if that number of bytes are not currently available, or zero (0) if the end of the stream has been reached. </returns>
        public int Read(byte[] buffer, int offset, int length)
        {
            int recvCount;
            int totalCount = 0;

            if (!IsOpen)
            {
                return totalCount;
            }
            if (IsClosing)
            {
                return totalCount;
            }
            
            lock (m_DataLockRecv)
            {
                recvCount = (int)m_mStreamRecv.Position;
                if (recvCount == 0)
                {
                    return 0;
                }

                // Go back to beginning
                m_mStreamRecv.Seek(0, SeekOrigin.Begin);

                // Read in user's buffer
                totalCount = m_bReaderRecv.Read(buffer, offset, Math.Min(length, recvCount));

                // Example: with 10 bytes buffered and length 4, 4 bytes are copied out and the
                // other 6 are read. The stream is then emptied and the 6 are written back, leaving
                // Position at 6.
                if (totalCount == recvCount)
                {
                    // Clear the buffer
                    m_mStreamRecv.Seek(0, SeekOrigin.Begin);
                    m_mStreamRecv.SetLength(0);
                }
                else
                {
                    // Some data still left to be had, leave it in the buffer

                    // Store data locally so we can reuse it
                    byte[] ret = m_bReaderRecv.ReadBytes(recvCount - totalCount);

                    // Go back to beginning
                    m_mStreamRecv.Seek(0, SeekOrigin.Begin);

                    // Wipe out existing data
                    m_mStreamRecv.SetLength(0);

                    // Save our data
                    m_bWriterRecv.Write(ret, 0, ret.Length);
                }
            }
            return totalCount;
        }
        
        /// <summary>
        ///  Writes data string.  Calls Write(string,Encoding)
        /// </summary>
        /// <param name="data">The value to write, eg "Communications are fun!"</param>
        public void Write(string data)
        {
            Write(data, Encoding.Default);
        }

        /// <summary>
        /// Write data out as a string, Encoding determines the encoding used.
        /// </summary>
        /// <param name="data"> The value to write, eg "Communications are fun!</param>
        /// <param name="dataEncoding">The data encoding used to determine how to encode the outgoing string to data</param>
        public void Write(string data, Encoding dataEncoding)
        {
            byte[] aBytes = dataEncoding.GetBytes(data);
            Write(aBytes, 0, aBytes.Length);
        }

        /// <summary>
        ///  Writes data buffer.  Calls Write(byte[],int,int) with offset of 0, and count of the entre byte[]
        /// </summary>
        /// <param name="buffer">Byte buffer of written</param>
        public void Write(byte[] buffer)
        {
            Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes the specified count of bytes to the output buffer
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
        /// <param name="offset">The byte offset in buffer at which to begin copying bytes.</param>
        /// <param name="length">The number of bytes to write.</param>
        public void Write(byte[] buffer, int offset, int length)
        {
            byte[] aData;
            // A null buffer queues an empty array.
            if (buffer == null)
            {
                aData = new byte[0];
            }
            else
            {
                // Copies at most what remains after offset. A buffer of 10 with offset 4 and
                // length 100 copies 6 bytes. The copy keeps later changes to the caller's array
                // out of the queue.
                aData = new byte[Math.Min(buffer.Length - offset, length)];    
            }
            

            // When closed or closing, the data is dropped without an error.
            if (!IsOpen)
            {
                return;
            }
            if (IsClosing)
            {
                return;
            }

            // Copy Data from buffer into local
            for (int i = 0; i < aData.Length; i++)
            {
                aData[i] = buffer[i + offset];
            }
                        
            lock (m_DataLockSend)
            {
                m_DataStorageSend.Add(aData);
            }
        }

        ///<summary>
        /// Waits for a reply from the PD Printer
        ///</summary>
        /// <param name="msecTimeout">Number of milliseconds Timeout</param>
        /// <returns> PrintResponse enumerated value </returns>
        public PrinterResponse WaitResponse(int msecTimeout)
        {
            string responseMessage ="";
            byte[] bufferRead = new byte[1];
            DateTime startTime= DateTime.Now;

            if (!IsOpen)
            {
                return PrinterResponse.Unknown;
            }
            if (IsClosing)
            {
                return PrinterResponse.Unknown;
            }

            // The timeout counts from the start of the call and is not restarted by arriving
            // bytes.
            while ((DateTime.Now - startTime).TotalMilliseconds < msecTimeout)
            {
                // Bytes are taken one at a time from the shared receive buffer. Anything read
                // here, frame or not, is gone for later Read calls. With no byte available, poll
                // every 200 ms.
                if (Read(bufferRead, 0, 1) == 0)
                {
                    Thread.Sleep(200);
                    continue;                    
                }
                
                // A sliding window of the last five characters, with the oldest dropped first.
                if (responseMessage.Length == 5)
                {
                    responseMessage = responseMessage.Substring(1) + (char)bufferRead[0];
                }
                else
                {
                    responseMessage += (char) bufferRead[0];
                }

                // Start Rough Sync
                if (responseMessage.IndexOf("{") != -1)
                {
                    responseMessage = responseMessage.Substring(responseMessage.IndexOf("{"));
                }

                if (responseMessage.Length >= 5)
                {
                    // A reply is exactly five characters, from '{' to '}'. The second character
                    // selects the response, and any other letter returns Unknown at once instead
                    // of waiting on.
                    if (responseMessage.Length == 5 && responseMessage.StartsWith("{") && responseMessage.EndsWith("}"))
                    {
                        PrinterResponse printResp = PrinterResponse.Unknown;
                        switch (responseMessage.Substring(0, 2))
                        {
                            case "{A":
                                printResp = PrinterResponse.ACK;
                                break;
                            case "{N":
                                printResp = PrinterResponse.NAK;
                                break;
                            case "{W":
                                printResp = PrinterResponse.WRITING;
                                break;
                            case "{R":
                                printResp = PrinterResponse.RESUME;
                                break;
                            case "{D":
                                printResp = PrinterResponse.DONE;
                                break;
                        }
                        return printResp;
                    }
                }
            }

            return PrinterResponse.Unknown;
        }


        /// <summary>
        /// Opens the connection and starts the background communication thread.
        /// </summary>
        /// <returns>true if opened asynchronously.  Any error values or disconnected
        /// value will be passed to the backend thread for 'auto-reconnect', if 
        /// that feature is enabled.  
        ///     
        /// An inheriting class should return false if the connection could not be opened,
        /// AND auto reconnect is not enabled.</returns>
        public bool Open()
        {
            // Stays true when already open, so a second Open returns true without calling
            // innerOpen.
            bool didOpenWork = true;

            lock (m_LockGeneral)
            {

                // Clear Buffers
                if (!m_IsOpen)
                {
                    didOpenWork = innerOpen();
                    // innerOpen must set m_IsOpen itself on success. Its return value alone does
                    // not start the worker.
                    if (m_IsOpen) // This flag is set by inherited innerOprn Function **only when a successful connection is made**
                    {
                        // Some system configurations want this to happen in it's own thread, other want it to be synchronous, we don't have a set convention for this, except to warn users that bad things could happen due to this.
                        if (m_WorkerThread == null)
                        {
                            m_WorkerThread = new Thread(new ThreadStart(ThreadCommunicationBackend));
                            m_WorkerThread.IsBackground = true;
                            m_WorkerThread.Name = "Communications";

                            // Register before Start. The static worker looks up its instance by
                            // its own managed thread id on its first line, and would not find it
                            // if it ran first.
                            lock (m_ThisLookup)
                            {
                                m_ThisLookup[m_WorkerThread.ManagedThreadId] = this;
                            }
                            m_Reconnecting = false;
                            m_IsClosing = false;
                            m_WorkerThread.Start();
                        }
                        // On a reconnect the worker already exists, so only this reset applies.
                        m_Reconnecting = false;
                    }
                }
            }
            return didOpenWork;
        }

        /// <summary>
        /// This function waits for a ConnectionBase object to finish transmitting all of it's send buffer.
        /// </summary>
        /// <param name="timeout_msec"></param>
        /// <returns></returns>
        public bool WaitForEmptyBuffer(int timeout_msec)
        {
            DateTime endTime = DateTime.Now + new TimeSpan(0, 0, 0, 0, timeout_msec);
            // Returns true at once when not active, even if items are still queued.
            if (!IsActive)
            {
                return true;
            }
            // Checked every 100 ms; a timeout of 1000 gives about ten checks.
            while (DateTime.Now < endTime)
            {
                lock (m_DataLockSend)
                {
                    if (m_DataStorageSend.Count == 0)
                    {
                        return true;
                    }
                }
                                
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// Closes the port, intended to be used by external users.  Sets IsClosing property to true,
        /// and blocks all future communication.  
        /// </summary>
        public void Close()
        {
            this.Close(false);
        }

        /// <summary>
        /// Reports diagnostic information about a connection for debug purposes.
        /// </summary>
        /// <returns>The diagnostic string</returns>
        public override string ToString()
        {
            return ToString("L");
        }
        

        /// <summary>
        /// Reports diagnostic information about a connection for debug purposes.
        /// </summary>        
        /// <param name="format">
        /// 
        /// L - Long; retreives configured connection settings with CRLF after each value
        /// C - Compact; retreives configured connection settings in a very short format.
        /// S - Summary; retreives a single line summary of the connection.
        /// 
        /// </param>       
        /// <returns>ret value</returns>
        public string ToString(string format)
        {
            string retValue = "";
            if (format == "L")
            {
                retValue = ConfigDetail();                
            }
            else if (format == "C")
            {
                retValue = ConfigCompact();
            }
            else if (format == "S")
            {
                retValue = ConfigSummary();                
            }
            else
            {
                // Any other format, including null, throws.
                throw new ArgumentOutOfRangeException("ToString parameter must be 'L' or 'S'");
            }

            return retValue;
        }
        #endregion


        #region Protected Functions

        /// <summary>
        /// Closes this object down on behalf of Close
        /// </summary>
        protected void CloseBase(bool isInternalCall)
        {
            m_IsClosing = true;

            if (!isInternalCall)
            {
                //StartWaiting
                while (m_WorkerThread != null && m_WorkerThreadActive)
                {
                    Thread.Sleep(100);
                }
                m_WorkerThread = null;
            }
            else
            {
                // Internal calls run on the worker thread, so this drops its own lookup entry. The
                // entry is only read when the thread starts.
                lock (m_ThisLookup)
                {
                    m_ThisLookup.Remove(Thread.CurrentThread.ManagedThreadId);
                }
            }

            // During a reconnect both buffers are kept, so pending sends and unread data survive.
            if (!m_Reconnecting)
            {
                ClearReadBuffer();
                ClearWriteBuffer();
            }

        }


        /// <summary>
        /// ThreadCommunicationBackend is the main comms function used during and active
        /// connection to move data into and out of the application.  This function runs
        /// asynchronously in the background.
        /// 
        /// This function only runs if Open was called.
        /// </summary>
        protected static void ThreadCommunicationBackend() // WorkerThreadComms
        {
            // Fails if Open did not register this thread first.
            ConnectionBase cbaseObject;
            lock (m_ThisLookup)
            {
                cbaseObject = m_ThisLookup[Thread.CurrentThread.ManagedThreadId];
            }
            int recvByteCount;

            bool first = true;
            bool idleYield = false;
            bool needReconnect = false;

            byte[] outgoingData = new byte[65536];
            byte[] dataData = null;


            cbaseObject.m_WorkerThreadActive = true;
            cbaseObject.m_Reconnecting = false;


            // A call to close inside it's own thread causes all kinds of problems for us, we get around
            // this by setting the IsClosed flag = true, and doing the rest in code that triggers after
            // the loop has exited.
            cbaseObject.m_IsClosing = false;
            try
            {

                // It appears the Windows Mobile.NET CF IsClosed state is not threadsafe.  Odd.
                if (!cbaseObject.m_IsOpen)
                {
                    // The worker started without an open link, so it is marked closing and the
                    // outer loop runs only its first pass.
                    cbaseObject.m_IsActive = false;
                    cbaseObject.m_IsClosing = true;
                }

                // first makes the body run at least once, even when m_IsClosing was already set
                // above.
                while (first || !cbaseObject.IsClosing)
                {
                    first = false;
                    if (cbaseObject.IsServerMode)
                    {
                        if (cbaseObject.m_IsActive)
                        {
                            cbaseObject.m_IsActive = false;
                        }

                        if (!cbaseObject.innerListen())
                        {
                            Thread.Sleep(100);
                            continue;
                        }
                    }

                    cbaseObject.m_IsActive = true;

                    while (cbaseObject.IsActive)
                    {

                        /// Yield for a bit
                        if (idleYield && !needReconnect)
                        {
                            Thread.Sleep(100);
                        }
                        // Only a write or a read clears idleYield. Any pass that moved no data is
                        // followed by a 100 ms sleep; a pending reconnect skips the sleep.
                        idleYield = true;

                        /// Handle bad circumstances
                        if (needReconnect)
                        {
                            // TryEnter keeps the worker from blocking on m_LockGeneral held by
                            // another thread. While the lock is busy, the loop leaves if closing
                            // and otherwise retries on the next pass.
                            if (!Monitor.TryEnter(cbaseObject.m_LockGeneral))
                            {
                                if (cbaseObject.IsClosing)
                                {
                                    break;
                                }
                                continue;
                            }
                            try
                            {
                                needReconnect = false;
                                // With m_Reconnecting set, IsOpen stays true, so callers keep
                                // queueing writes. CloseBase also skips clearing the buffers, so
                                // queued and unread data survive the reconnect.
                                cbaseObject.m_Reconnecting = true;
                                // Must be the internal form. The external form waits for this same
                                // thread to finish and would never return.
                                cbaseObject.Close(true);
                                Thread.Sleep(500);
                                // Open locks m_LockGeneral, which this thread already holds.
                                // Monitor locks are reentrant, so this does not block.
                                // m_WorkerThread is still set, so no second worker is started.
                                cbaseObject.Open();
                                // CloseBase set m_IsClosing; it is cleared so the loops keep
                                // running on the reopened link.
                                cbaseObject.m_IsClosing = false;

                                // In server mode the queued writes are dropped. Clearing
                                // m_IsActive ends the inner loop, so the outer loop calls
                                // innerListen again.
                                if (cbaseObject.IsServerMode)
                                {
                                    cbaseObject.m_IsActive = false;
                                    cbaseObject.ClearWriteBuffer();
                                    continue;
                                }
                            }
                            catch (Exception penavelE)
                            {
                                // The outer catch swallows this exception, so a failed reconnect
                                // ends the worker and runs the final cleanup below.
                                throw new SystemException("Reconnect failed: " + penavelE.Message);
                            }
                            finally
                            {
                                Monitor.Exit(cbaseObject.m_LockGeneral);
                            }
                        }

                        lock (cbaseObject.m_DataLockSend)
                        {
                            dataData = null;
                            if (cbaseObject.m_DataStorageSend.Count > 0)
                            {
                                dataData = cbaseObject.m_DataStorageSend[0];
                            }
                        }

                        // Write out any data that might be in the buffer now
                        if (dataData != null)
                        {
                            try
                            {
                                // Cleared so the next pass skips the sleep and queued items go out
                                // back to back.
                                idleYield = false;
                                cbaseObject.innerWrite(dataData);
                                lock (cbaseObject.m_DataLockSend)
                                {
                                    // Remove the head only if it is still the array just sent.
                                    // ClearWriteBuffer may run during innerWrite, and comparing
                                    // references keeps a newer item from being dropped unsent.
                                    if (cbaseObject.m_DataStorageSend.Count > 0 && cbaseObject.m_DataStorageSend[0] == dataData)
                                    {
                                        cbaseObject.m_DataStorageSend.RemoveAt(0);
                                    }
                                }
                            }
                            catch
                            {
                                // The failed item stays at the head of the queue, so it is sent
                                // again after the reconnect, unless server mode clears the queue
                                // first.
                                needReconnect = true;
                                continue;
                            }
                        }

                        // Only exit once all pending data has been written
                        if (cbaseObject.IsClosing && cbaseObject.m_DataStorageSend.Count == 0)
                        {
                            break;
                        }

                        // Is there anything worth reading yet.
                        if (!cbaseObject.HasData)
                        {
                            // In server mode, an idle link whose innerPending() is true is cycled
                            // through the reconnect path.
                            if (cbaseObject.IsServerMode && cbaseObject.innerPending())
                            {
                                needReconnect = true;
                                continue;
                            }

                            continue;
                        }

                        // Read in available data.  Final one gets what was remaining
                        lock (cbaseObject.m_DataLockRecv)
                        {
                            // innerRead must not return more than outgoingData.Length, 65536
                            // bytes. The bytes are appended at the stream position, which marks
                            // the end of buffered data.
                            recvByteCount = cbaseObject.innerRead(outgoingData);
                            cbaseObject.m_bWriterRecv.Write(outgoingData, 0, recvByteCount);
                            idleYield = false;
                        }
                    }
                }

            }
            catch
            {
            }

            try
            {
                // Cleared first so CloseBase empties both buffers. Unread received data is
                // discarded when the worker ends.
                cbaseObject.m_Reconnecting = false;
                cbaseObject.Close(true);
                cbaseObject.m_IsActive = false;
                cbaseObject.m_IsOpen = false;
                cbaseObject.m_IsClosing = false;
            }
            finally
            {
                cbaseObject.m_WorkerThreadActive = false;
                // Clearing m_WorkerThread lets a later Open start a new worker. Setting
                // m_WorkerThreadActive false releases a Close waiting in CloseBase.
                cbaseObject.m_WorkerThread = null;
                cbaseObject.ClearWriteBuffer();                    
            }
        }


        /// <summary>
        /// Maps a worker's managed thread id to its instance, because the static thread entry point
        /// takes no arguments.
        /// </summary>
        private static Dictionary<int, ConnectionBase> m_ThisLookup = new Dictionary<int,ConnectionBase>();        

        #endregion
        
        public enum PrinterResponse
        {
            Unknown,
            ACK,
            NAK,
            WRITING,
            RESUME,
            DONE
        };
    }
}
