/*
 * Adapts a System.IO.Ports SerialPort to the ConnectionBase contract, with every port setting
 * fixed at construction and exposed read-only. Server and client instances differ only in the mode
 * flag passed to the base class. A serial line has no accept step, so innerPending never reports
 * anything waiting and innerListen always succeeds. Before each write the port's write timeout is
 * resized to fit the payload and the baud rate. Close can wait for another thread that holds the
 * general lock, but only when it is called from outside.
 */
using System;
using System.IO.Ports;
using System.Threading;

using AlveZo.Connection;

namespace AlveZo.Connection
{
    public class Connection_Serial : ConnectionBase
    {
        #region Variables

        private SerialPort m_Connection;

        #endregion
        #region Port Properties

        public String PortName
        {
            get { return m_Connection.PortName; }
        }
        public Int32 PortBaud
        {
            get { return m_Connection.BaudRate; }
        }
        public Parity PortParity
        {
            get { return m_Connection.Parity; }
        }
        public Int32 PortDataBits
        {
            get { return m_Connection.DataBits; }
        }
        public StopBits PortStopBits
        {
            get { return m_Connection.StopBits; }
        }
        public Handshake PortHandshaking
        {
            get { return m_Connection.Handshake; }
        }

        #endregion
        #region Constructors And Destructors        

        protected Connection_Serial(
            Boolean isServer, 
            String portName,
            Int32 portBaud,
            Parity portParity, 
            Int32 portDataBits, 
            StopBits portStopBits,
            Handshake portHandshaking
            )
            : base(isServer)
        {
            // Create the serial port
            this.m_Connection = new SerialPort(portName, portBaud, portParity, portDataBits, portStopBits);
            this.m_Connection.Handshake = portHandshaking;
            // Starting timeout in milliseconds; innerWrite replaces it before every write.
            this.m_Connection.WriteTimeout = 500;
        }
        /// <summary>
        /// The port is disposed only on an explicit dispose; a failing base Dispose is swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                this.m_Connection.Dispose();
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

        public static Connection_Serial CreateClient(
            String portName,
            Int32 portBaud,
            Parity portParity,
            Int32 portDataBits,
            StopBits portStopBits,
            Handshake portHandshaking
            )
        {
            return new Connection_Serial(false, portName, portBaud, portParity, portDataBits, portStopBits, portHandshaking);
        }
        public static Connection_Serial CreateServer(
            String portName,
            Int32 portBaud,
            Parity portParity,
            Int32 portDataBits,
            StopBits portStopBits,
            Handshake portHandshaking
            )
        {
            return new Connection_Serial(true, portName, portBaud, portParity, portDataBits, portStopBits, portHandshaking);
        }

        #endregion
        #region Text Getter Methods

        protected override Boolean HasData
        {
            // Counts bytes the driver has already received that have not been read yet.
            get { return (this.m_Connection.BytesToRead > 0); }
        }

        #endregion
        #region Atomic Methods

        protected override Boolean innerOpen()
        {
            // Open throws if the port cannot be opened; otherwise both flags follow the port's
            // IsOpen.
            this.m_Connection.Open();
            this.m_IsOpen = this.m_Connection.IsOpen;
            this.m_IsActive = this.m_IsOpen;
            return this.m_IsOpen;
        }
        protected override void Close(Boolean isInternalCall)
        {
            // Internal calls get a single try at the lock. External calls retry every 100 ms and
            // lower the counter by 100 each time, so Int32.MaxValue allows about 21,474,836
            // retries, roughly 24.8 days. Taking the lock sets the counter to 0, which ends the
            // loop.
            Int32 SafteyCounter = (isInternalCall == true)?(0):(Int32.MaxValue);
            // If we're not already in the process of closing...
            do
            {
                if (Monitor.TryEnter(this.m_LockGeneral))
                {
                    SafteyCounter = 0;
                    try
                    {
                        try
                        {
                            if (this.IsOpen == true)
                            {
                                this.CloseBase(isInternalCall);
                                // CloseBase runs before the port is closed and disposed; an error
                                // in any of these steps skips the flag updates below and is
                                // swallowed.
                                this.m_Connection.Close();
                                this.m_Connection.Dispose();

                                this.m_IsOpen = false;
                                this.m_IsActive = false;
                            }
                        }
                        catch
                        { }
                    }
                    finally
                    {
                        // Release the monitor...
                        Monitor.Exit(this.m_LockGeneral);
                    }
                }
                else
                {
                    // Wait for the other thread to not be active...
                    SafteyCounter -= 100;
                    if (SafteyCounter > 0)
                    {
                        Thread.Sleep(100);
                    }
                }
            } while (SafteyCounter > 0);
        }
        protected override Int32 innerRead(Byte[] buffer)
        {
            return this.m_Connection.Read(buffer, 0, buffer.Length);
        }
        protected override void innerWrite(Byte[] buffer)
        {
            // Calculate New Timeout
            Int64 Timeout = (Int64)(1000L * buffer.Length) / (Int64)(this.m_Connection.BaudRate / 8);
            this.m_Connection.WriteTimeout = (Int32)(Math.Min(300000, Math.Max(500, 2 * Timeout)));
            // Write Data
            this.m_Connection.Write(buffer, 0, buffer.Length);
        }
        /// <summary>
        /// A serial port has no incoming connection to wait for, so nothing is ever pending.
        /// </summary>
        protected override Boolean innerPending()
        {
            return false;
        }
        /// <summary>
        /// For a serial port, listening succeeds at once.
        /// </summary>
        protected override Boolean innerListen()
        {
            return true;
        }

        #endregion
        #region Reporting Methods

        protected override String ConfigSummary()
        {
            String returnValue = "";

            returnValue = String.Format("Serial {0}",
                (this.IsServerMode == true) ? "(Server)" : "(Client)"
            );

            return returnValue;
        }
        protected override String ConfigCompact()
        {
            String returnValue = "";

            // Checks for a null port before formatting the port name and baud rate.
            if (this.m_Connection == null)
            {
                returnValue = "No Connection";
            }
            else
            {
                returnValue = String.Format("{0}: {1}", this.m_Connection.PortName, this.m_Connection.BaudRate);
            }
            return returnValue;
        }
        protected override String ConfigDetail()
        {
            String returnValue = "";

            String HandshakeString = "Unknown";
            // Maps the Handshake value to a label; a value outside these four cases stays
            // "Unknown".
            switch (this.m_Connection.Handshake)
            {
                case Handshake.None:
                    HandshakeString = "None";
                    break;
                case Handshake.RequestToSend:
                    HandshakeString = "Hardware";
                    break;
                case Handshake.XOnXOff:
                    HandshakeString = "Software";
                    break;
                case Handshake.RequestToSendXOnXOff:
                    HandshakeString = "Both";
                    break;
            }

            // The {6} placeholder puts the summary line first, ahead of the port settings.
            returnValue = String.Format("{6}\r\n   Comm Port: {0}\r\n   Baud Rate: {1}\r\n   Parity: {2}\r\n   Data Bits: {3}\r\n   Stop Bits: {4}\r\n   Handshake: {5}", this.m_Connection.PortName, this.m_Connection.BaudRate, this.m_Connection.Parity, this.m_Connection.DataBits, this.m_Connection.StopBits, HandshakeString, this.ConfigSummary());
            return returnValue;
        }

        #endregion
    }
}
