/*
 * Exception type for a certificate judged invalid. It offers the three usual constructors plus the
 * protected serialization constructor that [Serializable] exceptions use when crossing
 * serialization boundaries.
 */
using System;
using System.Runtime.Serialization;

namespace eSign.Core.Signatures
{
    [Serializable]
    public class InvalidCertificateException : Exception
    {
        public InvalidCertificateException()
        {
        }

        public InvalidCertificateException(string message) : base(message)
        {
        }

        public InvalidCertificateException(string message, Exception inner) : base(message, inner)
        {
        }

        protected InvalidCertificateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
