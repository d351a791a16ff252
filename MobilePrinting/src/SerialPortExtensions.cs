/*
 * Extension methods for serial-port printer I/O. OpenPort opens a port with a write timeout and
 * never leaves a half-opened port behind. The WriteWithRetry overloads write raw bytes, or bytes
 * decoded from a hex string, and retry after timeouts. GetUtf8Response reads a reply byte by byte
 * up to a terminator character. SafeCloseAndDispose ends a port's use without letting close errors
 * escape.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using sollevik;

namespace MobilePrinting
{
    internal static class SerialPortExtensions // extension methods need to be in a static class in .NET 2.0
    {
        internal static SerialPort OpenPort(this string portName, int baudRate)
        {
            SerialPort port = null;
            try
            {
                // Writes that block longer than 5000 ms raise TimeoutException, which
                // WriteWithRetry relies on.
                port = new SerialPort(portName) { BaudRate = baudRate, WriteTimeout = 5000 };
                port.Open();
                return port;
            }
            catch
            {
                // Also handles a port the constructor never created, since SafeCloseAndDispose
                // accepts null.
                port.SafeCloseAndDispose();
                throw;
            }
        }

        /// <summary>
        /// Each byte read may wait up to 3000 ms before timing out. Each byte becomes one
        /// character, and the terminator is included in the returned text.
        /// </summary>
        internal static string GetUtf8Response(this SerialPort port, char responseTerminator)
        {
            port.ReadTimeout = 3000;
            var sb = new StringBuilder();
            int i;
            do
            {
                i = port.ReadByte();
                sb.Append((char)i);
            } while (i != responseTerminator);
            return sb.ToString();
        }

        internal static void WriteWithRetry(this SerialPort port, string data)
        {
            // The string is hex text, and it is decoded to bytes before writing.
            var bytes = Hex.GetBytesFromHexString(data);
            WriteWithRetry(port, bytes, 0, bytes.Length);
        }

        internal static void WriteWithRetry(this SerialPort port, byte[] data, int offset, int nToWriteNow)
        {
            WriteWithRetry(port, data, offset, nToWriteNow, () => { });
        }

        // WriteWithRetry assumes the data buffer represents binary data and does not perform 2-byte Unicode normalization
        internal static void WriteWithRetry(this SerialPort port, byte[] data, int offset, int nToWriteNow, Action throwIfCancelled)
        {
            var success = false;
            var retries = 0;
            // The cancel check runs before every attempt. Each timeout sleeps 10 ms times the
            // retry count (10, 20 … 110 ms). The 12th timeout is rethrown, after at most 660 ms of
            // total waiting; other exceptions are never retried.
            while (!success)
            {
                throwIfCancelled();

                try
                {
                    port.BaseStream.Write(data, offset, nToWriteNow);
                    success = true;
                }
                catch (TimeoutException)
                {
                    if (retries > 10) throw;
                    retries++;
                    System.Threading.Thread.Sleep(10 * retries);
                }
            }
        }

        internal static void SafeCloseAndDispose(this SerialPort port)
        {
            try
            {
                if (port != null && port.IsOpen)
                    port.Close();
            }
            catch // Suppress close error (port may already be closed or never have been opened)
            {
            }
            finally
            {
                // Runs even when Close throws, so the port is always disposed when it is not null.
                if (port != null) port.Dispose();
            }
        }
    }
}
