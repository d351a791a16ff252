using System;
using System.IO.Ports;

namespace DEXLib
{
    /// <summary>
    /// Convenience class for the interface to the serial port
    /// </summary>
    public class RS232 : ISerialPort
    {
        SerialPort Port;       // serial port
        string ComPortName;    // port name
        int BaudRate;          // speed
        bool isCancelled;

        public void Cancel()
        {
            isCancelled = true;
        }

        public RS232(string ComPortName, int BaudRate)      // constructor
        {
            this.ComPortName = ComPortName;
            this.BaudRate = BaudRate;
        }

        /* initialize port. This also opens the port */
        public void Initialize()
        {
            isCancelled = false;
            try
            { // Make sure we can open the port
                // Reinitializing closes any earlier handle first so that two handles are never
                // open on the same port.
                if (null != Port)
                { // If port is not null, that means we've opened the port already
                    // Close it so we don't have two handles open on the same port
                    Close();
                }
                Port = new SerialPort(ComPortName, BaudRate, Parity.None, 8, StopBits.One);
                Port.Handshake = Handshake.None;
                Port.Open();
                // Stale bytes from before opening are dropped so the exchange starts clean.
                Port.DiscardInBuffer();
                Port.DiscardOutBuffer();
            }
            catch
            {
                // After a failed open, Port is left null so that Close and flushReceiveBuffer do
                // nothing.
                Port = null;
                throw;
            }
        }
        public void Close()
        {
            if (null != Port)
            {
                Port.Close();
                Port = null;
            }
        }

        /// <summary>
        /// Writes one byte at a time so each byte can be traced right after it is sent. Requires
        /// Initialize to have been called.
        /// </summary>
        public void WriteBytes(byte[] bytes, Action<byte> logTrace)
        {
            Port.WriteTimeout = 250;

            foreach (var b in bytes)
            {
                byte[] arbyte = new byte[1] { b };
                Port.Write(arbyte, 0, 1);

                logTrace(b);
            }
        }

        /// <summary>
        /// Read one byte from the serial port.
        /// </summary>
        /// <param name="chr">The byte we received.</param>
        /// <param name="n_millisecs">The maximum number of milliseconds to try reading a byte.</param>
        /// <returns>DEX_SUCCEEDED if a byte was read, RS232_TIMEOUT if no byte was available in <paramref name="n_millisecs"/> milliseconds,
        /// CANCELLED if the read was cancelled, RS232_ERROR otherwise.</returns>
        public RS232Error ReadByte(out byte chr, int n_millisecs)
        {
            const int iterationTime = 250;

            // Long waits are split into 250 ms reads so that Cancel is noticed between slices. For
            // example, 1000 ms runs slices at 1000, 750, 500, 250 and 0, which is five slices and
            // up to 1250 ms in total.
            if (n_millisecs > iterationTime)
            {
                while (n_millisecs >= 0)
                {
                    var methodResult = ReadByte(out chr, iterationTime);
                    if (methodResult != RS232Error.RS232_TIMEOUT)
                        return methodResult;

                    n_millisecs -= iterationTime;
                }

                chr = 0;

                if (isCancelled)
                    return RS232Error.CANCELLED;

                return RS232Error.RS232_TIMEOUT;
            }

            try
            {
                // A timeout of zero or less is passed straight to the port.
                Port.ReadTimeout = n_millisecs;
                chr = (byte)Port.ReadByte();
                return RS232Error.DEX_SUCCEEDED;
            }
            catch (System.TimeoutException)
            {
                chr = 0;

                if (isCancelled)
                    return RS232Error.CANCELLED;

                return RS232Error.RS232_TIMEOUT;
            }
            catch
            {
                // Any other failure is reported as an error code instead of being thrown, unless a
                // cancel was requested.
                chr = 0;

                if (isCancelled)
                    return RS232Error.CANCELLED;

                return RS232Error.RS232_ERROR;
            }
        }

        /// <summary>
        /// Flush the receive buffer, drop everything that may still be in there due to error conditions.
        /// </summary>
        public void flushReceiveBuffer()
        {
            if (null != Port)
                Port.DiscardInBuffer();
        }

    }
}
