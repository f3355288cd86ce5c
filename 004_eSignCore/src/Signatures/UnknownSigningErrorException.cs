/*
 * Serializable exception type with the standard constructors, including the protected
 * serialization constructor used when the exception is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace eSign.Core.Signatures
{
    [Serializable]
    public class UnknownSigningErrorException : Exception
    {
        public UnknownSigningErrorException() { }
        public UnknownSigningErrorException(string message) : base(message) { }
        public UnknownSigningErrorException(string message, Exception inner) : base(message, inner) { }
        protected UnknownSigningErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
