/*
 * Wraps a Bluetooth serial-port-profile link, built on the InTheHand.Net types, as a
 * ConnectionBase that can act as either side of the link. Client mode parses a colon-separated
 * address string into an endpoint at construction and connects to it in innerOpen. Server mode
 * starts a listener in innerOpen and only gets a stream once innerListen accepts a pending client.
 * Both modes then share one NetworkStream that innerRead, innerWrite and HasData use, so a stream
 * must exist before those are called. Close tears down the stream and client under the base
 * class's general lock.
 */
using System;
using System.Data;
using System.Threading;

using InTheHand.Net;
using InTheHand.Net.Sockets;
using InTheHand.Net.Bluetooth;
using System.Net.Sockets;

using AlveZo.Connection;

namespace AlveZo.Connection
{
    public class Connection_Bluetooth32Feet : ConnectionBase
    {
        #region Variables

        /// <summary>
        /// Server mode only; it is built in the constructor, started by innerOpen, and hands out
        /// the client that innerListen accepts.
        /// </summary>
        private BluetoothListener m_BluetoothListener = null;
        /// <summary>
        /// In client mode this is the outgoing connection; in server mode innerOpen creates one,
        /// which innerListen then replaces with the accepted client.
        /// </summary>
        private BluetoothClient m_BluetoothClient = null;
        private NetworkStream m_NetworkStream = null;

        /// <summary>
        /// Set only in client mode, so ConfigCompact treats a null value as having no target.
        /// </summary>
        private BluetoothEndPoint m_btEndPoint = null;

        #endregion
        #region Constructors And Destructors        

        /// <summary>
        /// Server mode only builds a listener for btService; client mode turns targetDevice into an
        /// address and pairs it with the same service to form the endpoint that innerOpen connects
        /// to.
        /// </summary>
        protected Connection_Bluetooth32Feet(Boolean isServer, String targetDevice, Guid btService)
            : base(isServer)
        {
            if (this.IsServerMode == true)
            {
                this.m_BluetoothListener = new BluetoothListener(btService);
            }
            else
            {
                // GetBTAddress returns null unless the text has exactly six colon-separated parts.
                BluetoothAddress btAddress = new BluetoothAddress(this.GetBTAddress(targetDevice));
                this.m_btEndPoint = new BluetoothEndPoint(btAddress, btService);
            }
        }
        /// <summary>
        /// Failures from the listener Stop and from the base Dispose are swallowed, so one failing
        /// step does not cut the rest of the cleanup short; the stream itself is only closed by
        /// Close.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The client is disposed and the listener is stopped here.
            if (disposing == true && this.m_BluetoothClient != null)
            {
                this.m_BluetoothClient.Dispose();
            }
            if (disposing == true && this.m_BluetoothListener != null)
            {
                try
                {
                    this.m_BluetoothListener.Stop();
                }
                catch
                { }
            }
            try
            {
                base.Dispose(disposing);
            }
            catch
            { }
        }

        #endregion
        #region Create Methods

        public static Connection_Bluetooth32Feet CreateClient(String targetDevice)
        {
            // The constructor is protected, so these factories are the way to get an instance, and
            // both fix the service to the serial-port profile.
            return new Connection_Bluetooth32Feet(false, targetDevice, BluetoothService.SerialPort);
        }
        public static Connection_Bluetooth32Feet CreateServer()
        {
            // Server mode never reads the target device, so an empty string is passed.
            return new Connection_Bluetooth32Feet(true, "", BluetoothService.SerialPort);
        }

        #endregion
        #region Text Getter Methods

        /// <summary>
        /// Reads DataAvailable straight from the shared stream, which exists only after a client
        /// connect or an accepted listen and is set to null again by Close.
        /// </summary>
        protected override Boolean HasData
        {
            get { return this.m_NetworkStream.DataAvailable; }
        }

        #endregion
        #region Atomic Methods

        protected override Boolean innerOpen()
        {
            if (this.IsServerMode == true)
            {
                // On a reconnect the listener is already running, so it is not started again;
                // m_IsOpen is set true either way, while m_IsActive is not touched here.
                if (this.m_Reconnecting == false)
                {
                    this.m_BluetoothClient = new BluetoothClient();
                    this.m_BluetoothListener.Start();
                }
                this.m_IsOpen = true;
            }
            else
            {
                this.m_BluetoothClient = new BluetoothClient();
                // Connect does not return until the link is made, or it throws; the stream is
                // taken only after that, and both flags follow the client's Connected state.
                this.m_BluetoothClient.Connect(this.m_btEndPoint);
                this.m_NetworkStream = this.m_BluetoothClient.GetStream();

                this.m_IsOpen = this.m_BluetoothClient.Connected;
                this.m_IsActive = this.m_IsOpen;
            }
            return this.m_IsOpen;
        }

        /// <summary>
        /// TryEnter makes a concurrent Close return at once instead of waiting, so only one thread
        /// runs the teardown; CloseBase runs first, then the stream and the client are closed in
        /// separate try blocks so a failure in one does not skip the other.
        /// </summary>
        protected override void Close(Boolean isInternalCall)
        {
            // If we're not already in the process of closing...
            if (Monitor.TryEnter(this.m_LockGeneral))
            {
                try
                {
                    if (this.IsOpen == true)
                    {
                        // Close BluetoothEndPoint
                        this.CloseBase(isInternalCall);
                        try
                        {
                            if (this.m_NetworkStream != null) { this.m_NetworkStream.Close(); }
                        }
                        catch
                        { }
                        try
                        {
                            if (this.m_BluetoothClient != null) { this.m_BluetoothClient.Close(); }
                        }
                        catch
                        { }
                        
                        // With the stream cleared, HasData, innerRead and innerWrite need a new
                        // open or accept before they are used again.
                        this.m_NetworkStream = null;
                        this.m_IsOpen = false;
                        this.m_IsActive = false;
                    }
                }
                catch
                { }
                finally
                {
                    // Release the monitor...
                    Monitor.Exit(this.m_LockGeneral);
                }
            }
        }
        protected override Int32 innerRead(Byte[] buffer)
        {
            return this.m_NetworkStream.Read(buffer, 0, buffer.Length);
        }
        protected override void innerWrite(Byte[] buffer)
        {
            this.m_NetworkStream.Write(buffer, 0, buffer.Length);
            this.m_NetworkStream.Flush();
            this.m_NetworkStream.Write(buffer, 0, 0);
        }

        protected override Boolean innerPending()
        {
            return this.m_BluetoothListener.Pending();
        }
        /// <summary>
        /// Accepts only when a client is pending, so false means nobody has connected yet and the
        /// call can be polled again; on success the accepted client replaces m_BluetoothClient and
        /// its stream becomes the shared stream.
        /// </summary>
        protected override Boolean innerListen()
        {
            Boolean returnValue = false;
            if (this.innerPending() == true)
            {
                this.m_BluetoothClient = this.m_BluetoothListener.AcceptBluetoothClient();
                this.m_NetworkStream = this.m_BluetoothClient.GetStream();
                returnValue = true;
            }
            return returnValue;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Keeps only the text before the first space, so "01:02:03:04:05:06 Name" is reduced to
        /// the address part, and then parses each colon-separated part as hex.
        /// </summary>
        private byte[] GetBTAddress(String textVersion)
        {
            byte[] btAddress = null;

            // Toss out everything after a space  (Text Version Only)
            if (textVersion.IndexOf(' ') != -1)
            {
                textVersion = textVersion.Substring(0, textVersion.IndexOf(' '));
            }

            // Convert the BT MAC Address from a string to byte[]
            String[] btAddressParts = textVersion.Split(":".ToCharArray());
            if (btAddressParts.Length == 6)
            {
                btAddress = new byte[6];
                for (int i = 0; i < btAddressParts.Length; i++)
                {
                    // Bytes are stored in reverse order: "01:02:03:04:05:06" becomes {06, 05, 04,
                    // 03, 02, 01}.
                    btAddress[5 - i] = (byte)Int16.Parse(btAddressParts[i], System.Globalization.NumberStyles.HexNumber);
                }
            }

            return btAddress;
        }

        #endregion
        #region Reporting Methods

        protected override String ConfigSummary()
        {
            String returnValue = "";

            returnValue = String.Format("Bluetooth {0}", 
                (this.IsServerMode == true) ? "(Server)" : "(Client)"
            );

            return returnValue;
        }
        protected override String ConfigCompact()
        {
            String returnValue = "";

            if (this.m_btEndPoint == null)
            {
                returnValue = "No Connection";
            }
            else
            {
                // Reached only in client mode; the address uses BluetoothAddress's "C" format, and
                // the service is always reported as SPP.
                returnValue = String.Format("{0}: {1}", this.m_btEndPoint.Address.ToString("C"), "SPP");
            }

            return returnValue;
        }
        protected override String ConfigDetail()
        {
            String returnValue = "";

            if (this.IsServerMode == true)
            {
                // Each radio field falls back to "No BT Device" when there is no primary radio, so
                // the report can still be built without an adapter.
                returnValue = String.Format("Bluetooth Server Settings\r\n   Local Name: {0}\r\n   Local MAC: {1}\r\n   Service: {2}",
                    (BluetoothRadio.PrimaryRadio == null) ? "No BT Device" : BluetoothRadio.PrimaryRadio.Name,
                    (BluetoothRadio.PrimaryRadio == null) ? "No BT Device" : BluetoothRadio.PrimaryRadio.LocalAddress.ToString("C"), 
                    "Serial Port"
                );
            }
            else if (this.IsClientMode == true)
            {
                returnValue = returnValue + String.Format("Bluetooth Client Settings\r\n   Local Name: {0}\r\n   Local MAC: {1}\r\n   Target MAC: {2}\r\n   Service: {3}",
                    (BluetoothRadio.PrimaryRadio == null) ? "No BT Device" : BluetoothRadio.PrimaryRadio.Name,
                    (BluetoothRadio.PrimaryRadio == null) ? "No BT Device" : BluetoothRadio.PrimaryRadio.LocalAddress.ToString("C"),
                    this.m_btEndPoint.Address.ToString("C"), 
                    "Serial Port"
                );
            }
            return returnValue;
        }

        #endregion
    }
}
