/*
 * Thrown by SignatureHelpers.VerifyCertAndAsk when the certificate status is Expired and the user
 * declines to keep signing. Error reports it under the type name "CertificateExpired".
 */
using System;
using System.Runtime.Serialization;

namespace eSign.Server
{
    /// <summary>
    /// Chứng thư số hết hạn
    /// </summary>
    [Serializable]
    public class CertificateExpiredException : Exception
    {
        public CertificateExpiredException()
        {
        }

        public CertificateExpiredException(string message) : base(message)
        {
        }

        public CertificateExpiredException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds an instance from serialized data and adds no fields of its own.
        /// </summary>
        protected CertificateExpiredException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
