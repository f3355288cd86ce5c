using System;

namespace eSign.Core.Signatures
{
    /// <summary>
    /// Raised when the time-stamp authority cannot be reached or does not answer the request.
    /// </summary>
    public class TimeStampRequestException : Exception
    {
        public TimeStampRequestException(string message, Exception inner) : base(message, inner) { }
    }
}
