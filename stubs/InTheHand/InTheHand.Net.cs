// Stand-in for the 32feet.NET types InTheHand.Net.BluetoothAddress and InTheHand.Net.BluetoothEndPoint: only the
// members AlveZo calls. No Bluetooth device is reached here: the low 16 bits of a device address are a TCP port
// on 127.0.0.1, so the address "00:00:00:00:23:8C" names 127.0.0.1:9100 (0x238C), where a stand-in printer listens.
using System;
using System.Text;

namespace InTheHand.Net
{
    /// <summary>
    /// A six-byte Bluetooth device address, held least significant byte first as 32feet takes it: byte 0 is the last
    /// part of the text form "AA:BB:CC:DD:EE:FF".
    /// </summary>
    public class BluetoothAddress
    {
        private byte[] m_Address = new byte[6];

        public BluetoothAddress(byte[] address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            if (address.Length != 6 && address.Length != 8)
            {
                throw new ArgumentException("A Bluetooth address is six bytes long.", "address");
            }
            Array.Copy(address, this.m_Address, 6);
        }

        /// <summary>
        /// The loopback TCP port this address names: its two low bytes.
        /// </summary>
        internal Int32 Port
        {
            get { return this.m_Address[0] | (this.m_Address[1] << 8); }
        }

        /// <summary>
        /// Reads the text form "AA:BB:CC:DD:EE:FF".
        /// </summary>
        internal static BluetoothAddress Parse(String text)
        {
            String[] parts = text.Trim().Split(':');
            if (parts.Length != 6)
            {
                throw new FormatException("A Bluetooth address is written AA:BB:CC:DD:EE:FF.");
            }
            byte[] address = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                address[5 - i] = Byte.Parse(parts[i], System.Globalization.NumberStyles.HexNumber);
            }
            return new BluetoothAddress(address);
        }

        /// <summary>
        /// "N" (or none): twelve hex digits; "C": the parts separated by colons.
        /// </summary>
        public String ToString(String format)
        {
            String separator;
            if (String.IsNullOrEmpty(format) || format == "N")
            {
                separator = "";
            }
            else if (format == "C")
            {
                separator = ":";
            }
            else
            {
                throw new FormatException("Invalid format specified: " + format);
            }

            StringBuilder text = new StringBuilder();
            for (int i = 5; i >= 0; i--)
            {
                text.Append(this.m_Address[i].ToString("X2"));
                if (i > 0)
                {
                    text.Append(separator);
                }
            }
            return text.ToString();
        }
    }

    /// <summary>
    /// A device address and service. The service chooses nothing here: one port serves each address.
    /// </summary>
    public class BluetoothEndPoint
    {
        private BluetoothAddress m_Address;

        public BluetoothEndPoint(BluetoothAddress address, Guid service)
        {
            this.m_Address = address;
        }

        public BluetoothAddress Address
        {
            get { return this.m_Address; }
        }
    }
}
