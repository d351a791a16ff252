/*
 * Implements the same ConnectionBase contract as the managed Bluetooth class, but hands each
 * operation to a native library through P/Invoke, addressed by a 32-bit handle. The constructor
 * parses the target address, creates the native connection and throws if the handle comes back
 * zero. Every later call passes that handle, and Dispose finalizes it and then zeroes it. IsOpen,
 * IsActive and HasData ask the native side each time instead of reading the m_IsOpen and
 * m_IsActive fields. Further properties and API methods expose discoverability, the device name,
 * addresses and pairing keys.
 */
using System;
using System.Data;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using InTheHand.Net.Sockets;
using System.Net.NetworkInformation;

using AlveZo.Connection;

namespace AlveZo.Connection
{
    public class Connection_BluetoothSymbol : ConnectionBase
    {
        #region Variables
        #endregion
        #region CPP Interface

        /// <summary>
        /// Every entry point uses the Cdecl convention; integers and booleans are marshalled by
        /// value, and byte arrays are passed as buffers that the native side reads ([In]) or fills
        /// ([Out]).
        /// </summary>
        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void BT_Initilize();

        /// <summary>
        /// Fills message with up to length bytes of text describing the latest native failure.
        /// </summary>
        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool BT_GetLastError([Out] byte[] message, Int32 length);

        /// <summary>
        /// Returns the handle for a new native connection, or 0 when creation fails; address is the
        /// six-byte reversed form produced by GetBTAddress.
        /// </summary>
        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt32 BT_Create(bool isServer, [In] byte[] address);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool BT_Open(UInt32 pConnection);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void BT_Close(UInt32 pConnection);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void BT_Finilize(UInt32 pConnection);

        /// <summary>
        /// BT_Read and BT_Write take the full buffer length and return an Int32 count; innerRead
        /// passes the read count on, while innerWrite does not use the write result.
        /// </summary>
        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 BT_Read(UInt32 pConnection, [In,Out] byte[] pBuffer, Int32 length);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 BT_Write(UInt32 pConnection, [In] byte[] pBuffer, Int32 length);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool BT_GetHasData(UInt32 pConnection);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool BT_GetIsPending(UInt32 pConnection);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool BT_GetIsOpen(UInt32 pConnection);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool BT_GetIsActive(UInt32 pConnection);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool BT_Listen(UInt32 pConnection);

        /// <summary>
        /// Both address getters fill a caller-supplied six-byte buffer, and no length is passed
        /// with it.
        /// </summary>
        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void BT_GetLocalAddress(UInt32 pConnection, [Out] byte[] address);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void BT_GetRemoteAddress(UInt32 pConnection, [Out] byte[] address);




        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void BT_SetIsDiscoverable(UInt32 pConnection, bool canDiscover);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool BT_GetIsDiscoverable(UInt32 pConnection);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void BT_SetIsConnectable(UInt32 pConnection, bool canConnect);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool BT_GetIsConnectable(UInt32 pConnection);

        /// <summary>
        /// The pass key is sent together with its length, whereas BT_SetLinkKey and BT_GetLinkKey
        /// pass only the buffer, which LinkKey() sizes at 16 bytes.
        /// </summary>
        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void BT_SetPassKey(UInt32 pConnection, [In] byte[] pPassKey, Int32 length);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void BT_SetLinkKey(UInt32 pConnection, [In] byte[] linkKey);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern bool BT_GetLinkKeyPresent(UInt32 pConnection);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void BT_GetLinkKey(UInt32 pConnection, [Out] byte[] linkKey);

        /// <summary>
        /// The name functions exchange raw bytes plus a length; the managed properties do the text
        /// encoding and decoding.
        /// </summary>
        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void BT_GetLocalDeviceName(UInt32 pConnection, [Out] byte[] pName, Int32 length);

        [DllImport("BluetoothSymbolWM.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void BT_SetLocalDeviceName(UInt32 pConnection, [In] byte[] pName, Int32 length);

        #endregion
        #region Bluetooth Specific

        /// <summary>
        /// Reads and writes the native discoverable setting directly, with nothing cached on the
        /// managed side.
        /// </summary>
        public bool IsDiscoverable
        {
            get
            {
                return BT_GetIsDiscoverable(m_CPP_Bluetooth_Pointer);
            }
            set
            {
                BT_SetIsDiscoverable(m_CPP_Bluetooth_Pointer, value);
            }
        }
        /// <summary>
        /// Same pass-through pattern as IsDiscoverable, applied to the native connectable setting.
        /// </summary>
        public bool IsConnectable
        {
            get
            {
                return BT_GetIsConnectable(m_CPP_Bluetooth_Pointer);
            }
            set
            {
                BT_SetIsConnectable(m_CPP_Bluetooth_Pointer, value);
            }
        }
        public String LocalDeviceName
        {
            get
            {
                // Reads into a fixed 256-byte buffer and decodes up to the first NUL byte.
                byte[] name = new byte[256];
                BT_GetLocalDeviceName(m_CPP_Bluetooth_Pointer, name, name.Length);
                // If the buffer holds no NUL at all, all 256 bytes are decoded.
                int nameLength = Array.IndexOf(name, (byte)0);
                if (nameLength < 0)
                {
                    nameLength = name.Length;
                }
                return Encoding.Default.GetString(name, 0, nameLength);
            }
            set
            {
                // No terminating NUL is added; the native side receives the exact byte count of
                // value in the system default code page.
                BT_SetLocalDeviceName(m_CPP_Bluetooth_Pointer, Encoding.Default.GetBytes(value), Encoding.Default.GetByteCount(value));
            }
        }
        public String LocalAddress
        {
            get
            {
                byte[] address = new byte[6];
                BT_GetLocalAddress(m_CPP_Bluetooth_Pointer, address);
                // Prints the buffer in the order the native side filled it, byte 0 first, whereas
                // HexAddress prints its input from byte 5 down to byte 0.
                return String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", address[0], address[1], address[2], address[3], address[4], address[5]);
            }
        }
        public String RemoteAddress
        {
            get
            {
                byte[] address = new byte[6];
                BT_GetRemoteAddress(m_CPP_Bluetooth_Pointer, address);
                return String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", address[0], address[1], address[2], address[3], address[4], address[5]);
            }
        }
        #endregion
        #region Constructors and Destructors
        #endregion
        #region Variables

        /// <summary>
        /// Zero means there is no native connection: the constructor throws when creation returns
        /// 0, and Dispose sets the field back to 0 after finalizing.
        /// </summary>
        UInt32 m_CPP_Bluetooth_Pointer = 0;

        /// <summary>
        /// Target address in the reversed byte order that GetBTAddress produces; HexAddress
        /// restores the text order for display.
        /// </summary>
        byte[] m_btEndPoint = new byte[6];
        /// <summary>
        /// Local adapter address, read once at the end of the constructor and shown by the
        /// server-mode ConfigDetail.
        /// </summary>
        byte[] m_AdaptorAddress = new byte[6];
        #endregion
        #region Constructors And Destructors

        protected Connection_BluetoothSymbol(Boolean isServer, String targetDevice)
            : base(isServer)
        {
            // Server mode ignores targetDevice and parses a fixed address string instead; client
            // mode parses the caller's text, which throws ArgumentException when a part is not
            // valid hex.
            if (this.IsServerMode == true)
            {
                this.m_btEndPoint = this.GetBTAddress("00:00:00:00:00:00");
                m_CPP_Bluetooth_Pointer = BT_Create(isServer, m_btEndPoint);
            }
            else
            {
                this.m_btEndPoint = this.GetBTAddress(targetDevice);
                m_CPP_Bluetooth_Pointer = BT_Create(isServer, m_btEndPoint);
            }

            // When it can be read, the native error text is appended to the message; errors while
            // reading it are swallowed so the exception below is still thrown.
            if (m_CPP_Bluetooth_Pointer == 0)
            {
                string message = "Failed to create Connection_BluetoothSymbol object:\n";
                try
                {
                    byte[] strLastError = new byte[256];
                    BT_GetLastError(strLastError, strLastError.Length);
                    // The whole 256-byte buffer is decoded, so any trailing NUL bytes remain in
                    // the message.
                    message += Encoding.Default.GetString(strLastError, 0, strLastError.Length);
                }
                catch
                { }
                throw new Exception(message);
            }

            BT_GetLocalAddress(m_CPP_Bluetooth_Pointer, m_AdaptorAddress);
        }
        /// <summary>
        /// Closes first if the link is still open, then always releases the native connection and
        /// clears the handle; errors from Close and from the base Dispose are swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (this.IsOpen == true)
                {
                    this.Close();
                }
            }
            catch
            { }

            BT_Finilize(m_CPP_Bluetooth_Pointer);
            m_CPP_Bluetooth_Pointer = 0;
            try
            {
                base.Dispose(disposing);
            }
            catch
            { }
        }

        #endregion
        #region Create Methods

        /// <summary>
        /// The constructor is protected, so these factories are the way to get an instance; the
        /// server variant passes an empty target because server mode never reads it.
        /// </summary>
        public static Connection_BluetoothSymbol CreateClient(String targetDevice)
        {
            return new Connection_BluetoothSymbol(false, targetDevice);
        }
        public static Connection_BluetoothSymbol CreateServer()
        {
            return new Connection_BluetoothSymbol(true, "");
        }

        #endregion
        #region Text Getter Methods

        /// <summary>
        /// Asks the native side on every read, so the m_IsOpen field is not what callers of IsOpen
        /// see.
        /// </summary>
        public override Boolean IsOpen
        {
            get
            {
                return BT_GetIsOpen(m_CPP_Bluetooth_Pointer);
            }
        }

        public override Boolean IsActive
        {
            get
            {
                return BT_GetIsActive(m_CPP_Bluetooth_Pointer);
            }
        }

        /// <summary>
        /// True when the native link is not open or when the base class's closing flag is set.
        /// </summary>
        protected override Boolean IsClosing
        {
            get { return (!this.IsOpen) || m_IsClosing; }
        }
        protected override Boolean HasData
        {
            get { return BT_GetHasData(m_CPP_Bluetooth_Pointer); }
        }

        #endregion
        #region Atomic Methods

        /// <summary>
        /// On a first open, a server asks the native side to listen and copies its open state, but
        /// m_IsOpen is then forced true, so a server open always returns true; on a reconnect only
        /// that last step runs.
        /// </summary>
        protected override Boolean innerOpen()
        {
            if (this.IsServerMode == true)
            {
                if (this.m_Reconnecting == false)
                {
                    BT_Listen(m_CPP_Bluetooth_Pointer);
                    m_IsOpen = BT_GetIsOpen(m_CPP_Bluetooth_Pointer);
                    m_IsActive = m_IsOpen;
                }
                m_IsOpen = true;
            }
            else
            {
                // The return value of BT_Open is not used; success is judged by the native open
                // state read right after it.
                BT_Open(m_CPP_Bluetooth_Pointer);
                m_IsOpen = BT_GetIsOpen(m_CPP_Bluetooth_Pointer);
                m_IsActive = m_IsOpen;
            }
            return m_IsOpen;
        }
        /// <summary>
        /// Same single-teardown rule as the other connections: a Close that cannot take the lock
        /// returns at once, and the open check here goes to the native side.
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
                        this.CloseBase(isInternalCall);
                        try
                        {
                            // Errors from the native close are swallowed so the managed flags are
                            // still cleared.
                            BT_Close(m_CPP_Bluetooth_Pointer);
                        }
                        catch
                        { }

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
            return BT_Read(m_CPP_Bluetooth_Pointer, buffer, buffer.Length);
        }
        protected override void innerWrite(Byte[] buffer)
        {
            BT_Write(m_CPP_Bluetooth_Pointer, buffer, buffer.Length);
        }
        protected override Boolean innerPending()
        {
            return BT_GetIsPending(m_CPP_Bluetooth_Pointer);
        }
        /// <summary>
        /// There is no pending check here; whether a client was accepted is whatever the native
        /// listen call reports.
        /// </summary>
        protected override Boolean innerListen()
        {
            return BT_Listen(m_CPP_Bluetooth_Pointer);
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Starts from six zero bytes, so text without exactly six colon-separated parts returns
        /// those bytes without any error, while a part that is not valid hex, or a null string,
        /// becomes an ArgumentException.
        /// </summary>
        private byte[] GetBTAddress(String textVersion)
        {
            byte[] btAddress = new byte[6];
            try
            {
                // Toss out everything after a space  (Text Version Only)
                if (textVersion.IndexOf(' ') != -1)
                {
                    // Text after the first space is dropped, so "0A:0B:0C:0D:0E:0F Printer" keeps
                    // only the address.
                    textVersion = textVersion.Substring(0, textVersion.IndexOf(' '));
                }

                // Convert the BT MAC Address from a string to byte[]
                String[] btAddressParts = textVersion.Split(":".ToCharArray());
                if (btAddressParts.Length == 6)
                {
                    for (int i = 0; i < btAddressParts.Length; i++)
                    {
                        // Stored reversed: "0A:0B:0C:0D:0E:0F" gives {0F, 0E, 0D, 0C, 0B, 0A}.
                        btAddress[5 - i] = (byte)Int16.Parse(btAddressParts[i], System.Globalization.NumberStyles.HexNumber);
                    }
                }
            }
            catch
            {
                throw new ArgumentException("BT Address must be in the form 00:00:00:00:00:00");
            }

            return btAddress;
        }

        #endregion
        #region Reporting Methods

        protected override String ConfigSummary()
        {
            String returnValue = "";

            returnValue = (this.IsServerMode == true) ? "Bluetooth (Server)" : "Bluetooth (Client)";
            return returnValue;
        }
        protected override String ConfigCompact()
        {
            String returnValue = "";

            // The reversed stored address is printed back in its original text order, followed by
            // SPP.
            returnValue = String.Format("{0} SPP", this.HexAddress(m_btEndPoint));

            return returnValue;
        }
        protected override String ConfigDetail()
        {
            String returnValue = "";
            if (this.IsServerMode == true)
            {
                returnValue += this.ConfigSummary() + "\n";
                returnValue += "Bluetooth Server Settings\n";
                returnValue += "   Local Address: " + this.HexAddress(m_AdaptorAddress) + "\n";
                returnValue += "   Service: Serial Port\n";
                returnValue += "   Target Address: " + this.HexAddress(m_btEndPoint) + "\n";
            }
            else if (this.IsClientMode == true)
            {
                returnValue += this.ConfigSummary() + "\n";
                returnValue += "Bluetooth Client Settings\n";
                returnValue += "   Target Address: " + this.HexAddress(m_btEndPoint) + "\n";
            }

            return returnValue;
        }
        /// <summary>
        /// Needs at least six bytes and prints byte 5 down to byte 0, so {0F, 0E, 0D, 0C, 0B, 0A}
        /// reads "0A:0B:0C:0D:0E:0F", undoing the order that GetBTAddress stores.
        /// </summary>
        protected String HexAddress(byte[] address)
        {
            String returnValue = "";
            returnValue = String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", address[5], address[4], address[3], address[2], address[1], address[0]);
            return returnValue;
        }

        #endregion
        #region API

        /// <summary>
        /// Each char is cast to a byte, which keeps only its low 8 bits; "1234" becomes {0x31,
        /// 0x32, 0x33, 0x34}.
        /// </summary>
        public void PassKey(String passKey)
        {
            byte[] pk = new byte[passKey.Length];
            for (int i = 0; i < passKey.Length; ++i)
            {
                pk[i] = (byte)passKey[i];
            }
            this.PassKey(pk);
        }
        public void PassKey(byte[] passKey)
        {
            BT_SetPassKey(m_CPP_Bluetooth_Pointer, passKey, passKey.Length);
        }
        public bool LinkKeyPresent()
        {
            return BT_GetLinkKeyPresent(m_CPP_Bluetooth_Pointer);
        }
        public void LinkKey(byte[] linkKey)
        {
            BT_SetLinkKey(m_CPP_Bluetooth_Pointer, linkKey);
        }
        /// <summary>
        /// Returns a new 16-byte buffer filled by the native side; LinkKeyPresent is a separate
        /// native query.
        /// </summary>
        public byte[] LinkKey()
        {
            byte[] linkKey = new byte[16];
            BT_GetLinkKey(m_CPP_Bluetooth_Pointer, linkKey);

            return linkKey;
        }

        #endregion
    }
}
