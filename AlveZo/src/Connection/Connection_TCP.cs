#region Using Directives
    using System;
    using System.Net;
    using System.Net.Sockets;
#endregion

namespace AlveZo.Connection
{
    /// <summary>
    /// TCP/IP connection object.
    /// </summary>
    /// <remarks>
    /// Used for connecting to printers using TCP/IP.
    /// </remarks>
    public class Connection_TCP : ConnectionBase
    {
        #region Connection_TCP: Private Instance Data
            /// <summary>
            /// Created only in server mode by innerOpen and kept across a reconnect, so a server
            /// can accept again without rebinding the port.
            /// </summary>
            private System.Net.Sockets.TcpListener m_TcpListener;
            private System.Net.Sockets.TcpClient m_TcpClient;
            private System.Net.Sockets.NetworkStream m_NetworkStream;
            private IPEndPoint m_EndPoint;
            /// <summary>
            /// Field starts at 515; the constructor overwrites it with the passed port unless
            /// the caller passes 0, which keeps this default.
            /// </summary>
            private int m_Port = 515;
        #endregion
        #region Connection_TCP: Public Instance Properties
            /// <summary>
            /// The remote end of the connection.
            /// </summary>
            /// <remarks>
            /// The remote end is the remote device or computer connected to this 
            /// system.  This can be thought of as the opposite end from the 
            /// system the code is running on.
            /// </remarks>
            /// <value>
            /// A string representing the remote device or system connected to
            /// this connection.
            /// </value>
            public string RemoteEnd
            {
                get 
                { 
                    // In server mode the client exists only after innerListen accepts a
                    // connection; before that, and after Close, this reports "-none-".
                    if( m_TcpClient != null )
                        return m_TcpClient.Client.RemoteEndPoint.ToString(); 
                    return "-none-"; 
                }
            }

        #endregion

        #region Connection_TCP: Protected Instance Constructor
        #region Connection_TCP Constructors
            /// <summary>
            /// Creates the connection object in server or client mode.
            /// </summary>
            /// <remarks>
            /// Use <see cref="CreateClient"/> or <see cref="CreateServer"/> to create instances.
            /// </remarks>
            /// <param name="isServer">
            /// <para>
            /// Identifies if this is server (<i>a.k.a.</i> listener) or client mode.</para>
            /// <para><u>Values:</u></para>
            /// <para><c><b>true</b></c> Server mode.</para>
            /// <para><c><b>false</b></c> Client mode.</para></param>
            /// <param name="targetDevice">Passed to the parent/ancestor class.</param>
            /// <param name="port">
            /// <para>TPP/IP port to use:</para>
            /// <para><u>Values:</u></para>
            /// <para><c><b> > 0</b></c> TCP/IP port to use.</para>
            /// <para><c><b> = 0</b></c> Use default port value.</para></param>
            protected Connection_TCP( bool isServer, string targetDevice, int port )
            : base( isServer )
            {
                // The port is stored even in server mode, because innerOpen binds the listener to
                // it later.
                if( port != 0 )
                    m_Port = port;
                // Server mode has no target to resolve; the listener binds to any local address
                // when opened.
                if( IsServerMode )
                    return;

                IPHostEntry hostEntry;

                // A literal address is tried first so that a plain dotted address never needs a
                // DNS lookup.
                try
                {
                    IPAddress ipAddress = IPAddress.Parse( targetDevice );
                    m_EndPoint = new IPEndPoint( ipAddress, m_Port );
                }
                catch
                {
                    // Only reached when the text is not a literal address; a lookup failure
                    // propagates out of the constructor.
                    hostEntry = Dns.GetHostEntry( targetDevice );
                    if( hostEntry == null || hostEntry.AddressList == null || hostEntry.AddressList.Length == 0 )
                        throw new Exception( string.Format( "Could not find address associated with '{0}'.", targetDevice ) );

                    // Only the first resolved address is used; the others are never tried if the
                    // connect fails.
                    m_EndPoint = new IPEndPoint( hostEntry.AddressList[ 0 ], m_Port );
                }
            }

        #endregion

        #endregion
        #region Connection_TCP: Public Instance Methods

            /// <summary>
            /// Calls the base class Dispose, ignoring all exceptions.
            /// </summary>
            /// <param name="disposing">
            /// Determines if the object is being disposed or finalized.
            /// </param>
            protected override void Dispose( bool disposing )
            {
                // Exceptions from the base dispose are swallowed so that disposing a half-closed
                // connection never throws.
                try
                {
                    base.Dispose( disposing );
                }
                catch
                {
                }
            }
        #endregion

        #region Connection_TCP: Public Class Methods
        /// <summary>
        /// Creates a new client side TCP connection.
        /// </summary>
        /// <remarks>
        /// Creates the object, but does not try to make the connection.
        /// </remarks>
        /// <param name="targetDevice">
        /// <para>Passed to the parent/ancestor class.<br/>
        /// Should be set to the IP address or the domain name to connect with.</para>
        /// <para>Default value: <c><b>IP address: 127.0.0.1</b></c>
        /// <br/><i>(Shorthand for 'this system')</i></para></param>
        /// <param name="port">
        /// <para>TPP/IP port to use:</para>
        /// <para><u>Values:</u></para>
        /// <para><c><b> > 0</b></c> TCP/IP port to use.</para>
        /// <para><c><b> = 0</b></c> Use default port value.</para>
        /// <para>Default value: <c><b>Port: 515</b></c></para></param>
        /// <returns>
        /// <para>The new Connection_TCP object.</para>
        /// </returns>
        public static Connection_TCP CreateClient( string targetDevice, int port )
        {
            // Only builds the endpoint; no socket exists until innerOpen runs.
            return new Connection_TCP( false, targetDevice, port );
        }
       /// <summary>
        /// Creates a new server side TCP connection.
        /// </summary>
        /// <remarks>
        /// Creates the object, but does not listen for connections.
        /// </remarks>
        /// <param name="port">
        /// <para>TPP/IP port to use:</para>
        /// <para><u>Values:</u></para>
        /// <para><c><b> > 0</b></c> TCP/IP port to use.</para>
        /// <para><c><b> = 0</b></c> Use default port value.</para>
        /// <para>Default value: <c><b>Port: 515</b></c></para></param>
        /// <returns>
        /// <para>The new Connection_TCP object.</para>
        /// </returns>
        public static Connection_TCP CreateServer( int port )
        {
            // The empty target is never parsed, because the constructor returns early in server
            // mode.
            return new Connection_TCP( true, "", port );
        }
        #endregion

        #region Connection_TCP: Protected Instance Properties
            /// <summary>
            /// Indicates if there is pending received data.
            /// </summary>
            /// <value>
            /// Returns a boolean value.
            /// </value>
            protected override bool HasData{ get { return m_NetworkStream.DataAvailable; } }
        #endregion

        #region Connection_TCP: Protected Instance Methods
            /// <summary>
            /// Physically creates the TCP connection.
            /// </summary>
            /// <returns>
            /// <para>Return value is a boolean.  True if successful, false if not.</para>
            /// </returns>
            protected override bool innerOpen()
            {
            	if( IsServerMode )
                {
                    // During a reconnect the listener from the previous open is reused; creating a
                    // second one on the same port would fail to bind.
                    if( !m_Reconnecting )
                    {
                        m_TcpListener = new TcpListener( IPAddress.Any, m_Port );
                        m_TcpListener.Start();
                    }
                    // Server mode counts as open once listening; m_IsActive stays unset until a
                    // client is accepted.
                    m_IsOpen = true;
                }
                else
                {
                    m_TcpClient = new TcpClient();
                    // Blocks until connected or throws; the exception reaches the caller rather
                    // than producing a false return.
                    m_TcpClient.Connect( m_EndPoint );               
                    m_NetworkStream = m_TcpClient.GetStream();
                    // Open means the stream exists and can be read; active mirrors that for a
                    // client.
                    m_IsOpen = m_NetworkStream != null && m_NetworkStream.CanRead;
                    m_IsActive = m_IsOpen;
                }
                return m_IsOpen;
            }
            /// <summary>
            /// Closes the network stream.
            /// </summary>
            /// <param name="isInternalCall">Internal use</param>
            protected override void Close( bool isInternalCall )
            {
            	// An internal call makes one attempt at the lock; an external call keeps retrying
            	// in 100 ms steps, with a budget of roughly Int32.MaxValue ms.
            	int loops = ( isInternalCall ? 0 : Int32.MaxValue );
            	do
                {
                    // TryEnter rather than Enter, so a close from inside code that may already be
                    // contended never deadlocks.
                    if( System.Threading.Monitor.TryEnter( this.m_LockGeneral ) )
                    {
                        try
                        {
                            // Once the lock is held this pass is final, whatever happens inside.
                            loops = 0;
                            if( this.IsOpen )
                            {
                                // The base class is closed before the sockets so its state changes
                                // before the streams disappear.
                                CloseBase(isInternalCall);
                                // Each resource is closed in its own try so a failure on one still
                                // lets the others close.
                                try
                                {
                                    if( this.m_NetworkStream != null )
                                        this.m_NetworkStream.Close();
                                }
                                catch { }
                                try
                                {
                                	if( this.m_TcpClient != null )
                                		this.m_TcpClient.Close();
                                }
                                catch { }
                                try
                                {
                                	// The listener survives a reconnect, matching innerOpen, which
                                	// skips creating it.
                                	if( !this.m_Reconnecting && this.m_TcpListener != null )
                                        this.m_TcpListener.Stop();
                                }
                                catch { }
                                this.m_NetworkStream = null;
                            	this.m_TcpClient = null;
                            	if( !m_Reconnecting )
                                    this.m_TcpListener = null;
                                this.m_IsOpen = false;
                                this.m_IsActive = false;
                            }
                        }
                        catch {}
                        finally
                        {
                            System.Threading.Monitor.Exit( this.m_LockGeneral );
                        }
                    }
                    else
                    {
                        // Each failed lock attempt spends 100 ms of the budget; an internal call
                        // starts at 0 and exits after one try.
                        loops -= 100;
                        if( loops > 0 )
                            System.Threading.Thread.Sleep( 100 );
                    }
                } while( loops > 0 );
            }
            /// <summary>
            /// Requests and transparently blocks while waiting for a specified amount 
            /// of data. 
            /// </summary>
            /// <remarks>
            /// Blocks while waiting for enough data to fill the passed buffer.
            /// </remarks>
            /// <param name="buffer">
            /// Number of bytes requested is equal to the length of the passed buffer.
            /// </param>
            /// <returns>
            /// <para>Number of bytes put in the buffer.</para>
            /// </returns>
            protected override int innerRead(byte[] buffer)
            {
                // Returns after one Read, which may supply fewer bytes than the buffer holds; 0
                // means the remote end closed.
                return m_NetworkStream.Read( buffer, 0, buffer.Length );
            }
            /// <summary>
            /// Writes the specified buffer to the connection.
            /// </summary>
            /// <param name="buffer">The buffer.</param>
            protected override void innerWrite(byte[] buffer)
            {
                //write the data
                m_NetworkStream.Write( buffer, 0, buffer.Length );
                //ensure it is sent immediately
                m_NetworkStream.Flush();
                // This zero-length write sends no data.
                m_NetworkStream.Write( buffer, 0, 0 );
            }
            /// <summary>
            /// This call is from the listener, checks to see
            /// if a connection is waiting to be accepted
            /// </summary>
            /// <returns>true if connection pending, 
            /// false otherwise</returns>
            protected override bool innerPending()
            {
                // Throws if called before innerOpen in server mode, since the listener is null
                // until then.
                return m_TcpListener.Pending();
            }
            /// <summary>
            /// This call is from thelistener, if there is a connection
            /// waiting to be accepted, this method is used to accept
            /// the connection
            /// </summary>
            /// <returns>true if a connection was accepted, 
            /// false otherwise</returns>
            protected override bool innerListen()
            {
                bool ret = false;
                // The pending check keeps AcceptTcpClient from blocking when no client is waiting.
                if( innerPending() )
                {
                    // Replaces any earlier client without closing it.
                    m_TcpClient = m_TcpListener.AcceptTcpClient();
                    m_NetworkStream = m_TcpClient.GetStream();
                    ret = true;
                }
                return ret;
            }
            /// <summary>
            /// Returns a string with a brief summary of this
            /// connection.
            /// </summary>
            /// <returns>A string containing the summary</returns>
            protected override string ConfigSummary()
            {
                string str = "";
                str = string.Format ("TCP {0}", ( IsServerMode ? "(Server)" : "(Client)")  );
                return str;
            }
            /// <summary>
            /// Returns a compact string with the connection
            /// parameters on one line.
            /// </summary>
            /// <returns>A string containing the compact data</returns>
            protected override string ConfigCompact()
            {
                string str = "";
               	// In server mode the endpoint is never set, so this reports "No Connection".
               	if( m_EndPoint == null )
                    str =  "No Connection";
                else
                	str = string.Format ("{0}: {1}", m_EndPoint.Address.ToString (), m_EndPoint.Port);

                return str;
            }

            /// <summary>
            /// Returns multi-line string with the current
            /// state and configuration of the connection.
            /// </summary>
            /// <returns>A string containing the details</returns>
            protected override string ConfigDetail()
            {
                string str = "";
               	// A client-mode detail reads m_EndPoint, which the client constructor always sets.
               	if( IsServerMode )
                    str += string.Format ("TCP Server Settings\r\n   Port: {0}", m_Port);
                else if( IsClientMode )
                    str += string.Format ("TCP Client Settings\r\n   Target IP: {0}"+
                                          "\r\n   Port: {1}", m_EndPoint.Address.ToString(), m_EndPoint.Port);
                return str;
            }
        #endregion
    }
}
