using System;

namespace eSign.Core.Signatures
{
    /// <summary>
    /// Raised when the time-stamp authority answers but rejects the request, which points at a
    /// wrong TSA setting.
    /// </summary>
    public class TSAConfigException : Exception
    {
        public TSAConfigException(string message, Exception inner) : base(message, inner) { }
    }
}
