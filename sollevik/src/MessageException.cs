/*
 * An exception type that adds nothing to Exception beyond forwarding a message.
 */
using System;

namespace sollevik
{
    public class MessageException : Exception
    {
        public MessageException(string Message)
            : base(Message)
        {
        }

        /// <summary>
        /// ex becomes InnerException, keeping the underlying cause.
        /// </summary>
        public MessageException(string Message, Exception ex)
            : base(Message, ex)
        {
        }
    }
}
