// Stand-in for the 32feet.NET types InTheHand.Net.Bluetooth.BluetoothService and BluetoothRadio: only the members
// AlveZo calls. There is no radio here: the local radio's address is read from the environment variable
// BLUETOOTH_LOCAL_ADDRESS ("AA:BB:CC:DD:EE:FF", its low 16 bits the loopback port a BluetoothListener takes);
// without it there is no primary radio, as on a machine without Bluetooth.
using System;

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        /// <summary>
        /// The Serial Port Profile service class (UUID 0x1101).
        /// </summary>
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    public class BluetoothRadio
    {
        private BluetoothAddress m_LocalAddress;

        private BluetoothRadio(BluetoothAddress localAddress)
        {
            this.m_LocalAddress = localAddress;
        }

        /// <summary>
        /// The local radio, or null when BLUETOOTH_LOCAL_ADDRESS is not set.
        /// </summary>
        public static BluetoothRadio PrimaryRadio
        {
            get
            {
                String address = Environment.GetEnvironmentVariable("BLUETOOTH_LOCAL_ADDRESS");
                if (String.IsNullOrEmpty(address))
                {
                    return null;
                }
                return new BluetoothRadio(BluetoothAddress.Parse(address));
            }
        }

        public String Name
        {
            get { return Environment.MachineName; }
        }
        public BluetoothAddress LocalAddress
        {
            get { return this.m_LocalAddress; }
        }
    }
}
