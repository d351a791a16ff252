/*
 * Sends and receives datagrams through a UdpClient for ConnectionBase, in client or server mode,
 * and callers build instances with CreateClient or CreateServer. A client resolves its target in
 * the constructor and connects the socket in innerOpen. A server binds to the port and learns its
 * peer only from the first datagram innerRead receives. m_UdpClient and m_EndPoint are shared by
 * the open, read, write and close paths, and Close clears them under m_LockGeneral.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AlveZo.Connection
{
    public class Connection_UDP : ConnectionBase
    {
        #region .: Fields :.

        /// <summary>
        /// Created by innerOpen and set to null by Close; HasData, innerRead, innerWrite and
        /// innerPending use it without a null check, so they need an open connection.
        /// </summary>
        private UdpClient m_UdpClient = null;
        /// <summary>
        /// Client mode sets this in the constructor; server mode leaves it null until innerRead
        /// records a sender.
        /// </summary>
        private IPEndPoint m_EndPoint = null;
        private int m_Port = 515;
        
        #endregion

        #region .: Constructors :.

        protected Connection_UDP(bool isServer, String targetDevice, int port)
            : base(isServer)
        {
            this.m_Port = port;
            if (IsServerMode)
            {
            }
            else
            {
                IPAddress ipAddress = null;
                IPHostEntry hostEntry = null;
                // A literal address is used as is; when parsing throws, the catch treats the text
                // as a host name, resolves it through DNS and keeps the first address returned.
                try
                {
                    ipAddress = IPAddress.Parse(targetDevice);
                    m_EndPoint = new IPEndPoint(ipAddress, m_Port);
                }
                catch
                {
                    hostEntry = Dns.GetHostEntry(targetDevice);
                    if (hostEntry == null || hostEntry.AddressList == null || hostEntry.AddressList.Length == 0)
                    {
                        throw new Exception(String.Format("Could not find address associated with '{0}'.", targetDevice));
                    }
                    m_EndPoint = new IPEndPoint(hostEntry.AddressList[0], m_Port);
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
            }
            catch
            {
            }
        }

        public static Connection_UDP CreateClient(String targetDevice, int port)
        {
            return new Connection_UDP(false, targetDevice, port);
        }
        public static Connection_UDP CreateServer(int port)
        {
            return new Connection_UDP(true, "", port);
        }
        #endregion

        #region .: Properties :.

        protected override bool HasData
        {
            get
            {
                return m_UdpClient.Client.Available > 0;
            }
        }
        #endregion

        #region .: Methods :.
        protected override bool innerOpen()
        {
            if (IsServerMode)
            {
                // Server mode binds to m_Port on any local address and marks the connection open
                // but leaves m_IsActive unchanged, since no peer is known yet.
                m_UdpClient = new UdpClient(m_Port);
                m_IsOpen = true;
            }
            else
            {
                m_UdpClient = new UdpClient();
                // Connect on a UDP socket sends nothing; it fixes the default destination used by
                // the address-less Send in innerWrite.
                m_UdpClient.Connect(m_EndPoint);
                m_IsOpen = true;
                m_IsActive = m_IsOpen;
            }
            return m_IsOpen;
        }
        protected override void Close(bool isInternalCall)
        {
            // An internal call makes one attempt at the lock: if it is busy, msTimeout drops to
            // -100 and the loop ends without closing. An external call starts at int.MaxValue and
            // retries every 100 ms until the lock is taken, which would take about 21 million
            // retries to exhaust.
            int msTimeout = isInternalCall ? 0 : int.MaxValue;
            do
            {
                if (System.Threading.Monitor.TryEnter(m_LockGeneral))
                {
                    try
                    {
                        msTimeout = 0;
                        if (IsOpen)
                        {
                            // The state flags are cleared only when the connection was open, so a
                            // second Close does nothing.
                            CloseBase(isInternalCall);
                            try
                            {
                                if (m_UdpClient != null)
                                {
                                    m_UdpClient.Close();
                                }
                            }
                            catch
                            {
                            }
                            m_UdpClient = null;
                            m_IsOpen = false;
                            m_IsActive = false;
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(m_LockGeneral);
                    }
                }
                else
                {
                    msTimeout -= 100;
                    if (msTimeout > 0)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            while (msTimeout > 0);
        }
        protected override int innerRead(byte[] buffer)
        {
            IPEndPoint remoteEp = null;
            // Receive blocks until a datagram arrives and fills remoteEp with its sender.
            byte[] data = m_UdpClient.Receive(ref remoteEp);
            // Recording the sender makes later writes reply to whoever sent last. This is how
            // server mode learns its peer.
            if (IsServerMode)
            {
                m_EndPoint = remoteEp;
            }
            else
            {
                // In client mode the default destination moves from the resolved target to this
                // sender.
                m_UdpClient.Connect(remoteEp);
            }
            // Each Receive returns one whole datagram, so a longer one is cut short and the rest
            // is lost: 1500 bytes into a 1024-byte buffer returns 1024 and drops 476.
            int count = Math.Min(data.Length, buffer.Length);
            for(int i = 0; i < count; ++i)
            {
                buffer[i] = data[i];
            }
            return count;
        }
        protected override void innerWrite(byte[] buffer)
        {
            // Client mode sends on the connected socket. Server mode sends to the last sender,
            // which is known only after the first read.
            if (IsServerMode)
            {
                m_UdpClient.Send(buffer, buffer.Length, m_EndPoint);
            }
            else
            {
                m_UdpClient.Send(buffer, buffer.Length);
            }
        }
        protected override bool innerPending()
        {
            // Available counts bytes queued on the socket, so this is true as soon as any datagram
            // waits; HasData and innerListen use the same test.
            return m_UdpClient.Client.Available > 0;
        }
        protected override bool innerListen()
        {
            bool retVal = false;
            if (innerPending())
            {
                retVal = true;
            }
            return retVal;
        }
        protected override String ConfigSummary()
        {
            String retVal = "";
            retVal = String.Format("UDP {0}", (IsServerMode ? "(Server)" : "(Client)"));
            return retVal;
        }
        protected override String ConfigCompact()
        {
            String retVal = "";
            // In server mode the endpoint is unset until the first datagram arrives, so this reads "No Connection".
            if (m_EndPoint == null)
            {
                retVal = "No Connection";
            }
            else
            {
                // After reads this shows the last sender, not only the configured target.
                retVal = String.Format("{0}: {1}", m_EndPoint.Address.ToString(), m_EndPoint.Port);
            }
            return retVal;
        }
        protected override String ConfigDetail()
        {
            String retVal = "";
            // Server mode reports only the port. Client mode takes the address from m_EndPoint,
            // which innerRead may have replaced, but the port from m_Port. A connection in neither
            // mode gives an empty string.
            if (IsServerMode)
            {
                retVal += String.Format("UDP Server Settings\r\n   Port: {0}", m_Port);
            }
            else if (IsClientMode)
            {
                retVal += String.Format("UDP Client Settings\r\n   Target IP: {0}\r\n   Port: {1}", m_EndPoint.Address.ToString(), m_Port);
            }
            return retVal;
        }
        #endregion
    }
}
