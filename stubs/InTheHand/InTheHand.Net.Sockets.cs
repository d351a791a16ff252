// Stand-in for the 32feet.NET types InTheHand.Net.Sockets.BluetoothClient and BluetoothListener: only the members
// AlveZo calls. An RFCOMM link is a TCP connection on 127.0.0.1 at the port named by the low 16 bits of the
// device address (see InTheHand.Net.cs); a listener takes its port from the local radio's address (BluetoothRadio).
using System;
using System.Net;
using System.Net.Sockets;

using InTheHand.Net.Bluetooth;

namespace InTheHand.Net.Sockets
{
    public class BluetoothClient : IDisposable
    {
        private TcpClient m_Client;

        public BluetoothClient()
        {
            this.m_Client = new TcpClient();
        }
        internal BluetoothClient(TcpClient acceptedClient)
        {
            this.m_Client = acceptedClient;
        }

        public Boolean Connected
        {
            get { return this.m_Client.Connected; }
        }

        public void Connect(BluetoothEndPoint remoteEP)
        {
            this.m_Client.Connect(IPAddress.Loopback, remoteEP.Address.Port);
        }
        public NetworkStream GetStream()
        {
            return this.m_Client.GetStream();
        }
        public void Close()
        {
            this.m_Client.Close();
        }
        public void Dispose()
        {
            this.m_Client.Dispose();
        }
    }

    public class BluetoothListener
    {
        private TcpListener m_Listener;

        public BluetoothListener(Guid service)
        {
            BluetoothRadio radio = BluetoothRadio.PrimaryRadio;
            if (radio == null)
            {
                throw new PlatformNotSupportedException("No supported Bluetooth protocol stack found.");
            }
            this.m_Listener = new TcpListener(IPAddress.Loopback, radio.LocalAddress.Port);
        }

        public void Start()
        {
            this.m_Listener.Start();
        }
        public void Stop()
        {
            this.m_Listener.Stop();
        }
        public Boolean Pending()
        {
            return this.m_Listener.Pending();
        }
        public BluetoothClient AcceptBluetoothClient()
        {
            return new BluetoothClient(this.m_Listener.AcceptTcpClient());
        }
    }
}
