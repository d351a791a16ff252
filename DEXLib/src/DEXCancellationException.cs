/*
 * Exception that DEX transfers raise when cancelled, carrying a fixed message.
 */
using System;

namespace DEXLib
{
    public class DEXCancellationException : Exception
    {
        public DEXCancellationException()
            : base("DEX Cancelled")
        {
        }
    }
}
