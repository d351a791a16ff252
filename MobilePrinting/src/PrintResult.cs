/*
 * Carries the outcome of one print request: the report name, a success flag and, on failure, a
 * message and optionally the exception that caused it. Every failure constructor writes the
 * message to the session log through the request's print info. ThrowIfPrintingFailed then lets a
 * caller turn a failure into a MessageException.
 */
using sollevik;

namespace MobilePrinting
{
    public class PrintResult
    {
        public readonly string Filename;
        /// <summary>
        /// Starts true, so only the failure constructors mark a result as failed.
        /// </summary>
        public readonly bool Result = true;
        public readonly string Message;
        private readonly System.Exception _innerException;

        internal PrintResult(PrintRequest request)
        {
            Filename = request.ReportName;
        }

        internal PrintResult(PrintRequest request, string failureMessage)
            : this(request)
        {
            Message = failureMessage;
            Result = false;
            request.PrintInfo.AddSessionLogEntry("Zebra print FAILED: " + failureMessage);
        }

        /// <summary>
        /// Chains through the message constructor, so exception failures are logged the same way,
        /// using the exception's message.
        /// </summary>
        internal PrintResult(PrintRequest request, System.Exception exception)
            : this(request, exception.Message)
        {
            _innerException = exception;
            Result = false;
        }

        /// <summary>
        /// On success it returns the same object so calls can be chained; the original exception is
        /// attached as the inner exception when there is one.
        /// </summary>
        public PrintResult ThrowIfPrintingFailed()
        {
            if (Result) return this;
            if (_innerException == null) throw new MessageException(Message);
            throw new MessageException(Message, _innerException);
        }
    }
}
