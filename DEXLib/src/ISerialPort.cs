/*
 * Defines the result codes for serial reads and the port interface that returns them. Success is 0
 * and every other code is negative, with the protocol failure subcodes running from -2191 to
 * -2197.
 */
using System;

namespace DEXLib
{
    public enum RS232Error
    {
        DEX_SUCCEEDED = 0,
        RS232_TIMEOUT = -101,
        RS232_GOT_AN_ENQ = -107,
        RS232_ERROR = -200,  
        /// <summary>
        /// A read failing with this code or a lower one ends the exchange instead of being retried.
        /// </summary>
        PORT_ERROR_CRITICAL = RS232_ERROR,
        /// <summary>
        /// Under the PORT_ERROR_CRITICAL rule, this code and every code below it end the exchange,
        /// while timeouts (-101) and ENQ (-107) lie above it.
        /// </summary>
        CANCELLED = -201,
        RS232_PORT_NOT_FOUND = -203,
        RS232_PORT_IN_USE = -204,
        RS232_CANNOT_OPEN_PORT = -207,
        DEX_PROTOCOL_FAILURE = -219,
        SYSTEM_ERROR = -222,
        DEX_PROTOCOL_FAILURE_REPSONSE_HANDSHAKE_BAD_SIZE = -2191,
        DEX_PROTOCOL_FAILURE_RESPONSE_CODE_NOT_OKAY = -2192,
        DEX_PROTOCOL_FAILURE_INITIAL_HANDSHAKE_BAD_SIZE = -2193,
        DEX_PROTOCOL_FAILURE_UNKNOWN_REV_LEVEL = -2194,
        DEX_PROTOCOL_FAILURE_RECEIVE_OPREQ_WHEN_SEND_EXPECTED = -2195,
        DEX_PROTOCOL_FAILURE_SEND_OPREQ_WHEN_RECEIVE_EXPECTED = -2196,
        STORE_NOT_READY_OR_NOTHING_TO_SEND = -2197,
        NO_RESPONSE = -2001,
    }

    public interface ISerialPort
    {
        void Initialize();

        void Close();

        void Cancel();

        void WriteBytes(byte[] b, Action<byte> traceByte);

        /// <summary>
        /// The status comes back as the return value and the byte through chr.
        /// </summary>
        RS232Error ReadByte(out byte chr, int timeoutInMilliseconds);

        void flushReceiveBuffer();
    }
}
