/*
 * Exception type for a certificate that cannot be found. It offers the three usual constructors
 * plus the protected serialization constructor that [Serializable] exceptions use when crossing
 * serialization boundaries.
 */
using System;
using System.Runtime.Serialization;

namespace eSign.Core.Signatures
{
    [Serializable]
    public class CertificateNotFoundException : Exception
    {
        public CertificateNotFoundException()
        {
        }

        public CertificateNotFoundException(string message) : base(message)
        {
        }

        public CertificateNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected CertificateNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
