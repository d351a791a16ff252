/*
 * A disposable byte channel for DEX, initialized with a port name, that sends bytes after a delay
 * and reads bytes with a timeout.
 */
using System;

namespace DEXLib
{
    public interface IDEXCommunication : IDisposable
    {
        void Initialize(string portName);
        void SendBytes(int millisecondDelay, params byte[] bytesToSend);
        bool ReadByte(int millisecondTimeout, out byte read);

        void LogMessage(string message);
        void ClearBuffers();
    }
}
