/*
 * Thrown by SignatureHelpers.VerifyCertAndAsk when the certificate status is Revoked and the user
 * declines to keep signing. Error reports it under the type name "CertificateRevoked".
 */
using System;
using System.Runtime.Serialization;

namespace eSign.Server
{
    /// <summary>
    /// Chứng thư số bị thu hồi
    /// </summary>
    [Serializable]
    public class CertificateRevokedException : Exception
    {
        public CertificateRevokedException()
        {
        }

        public CertificateRevokedException(string message) : base(message)
        {
        }

        public CertificateRevokedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds an instance from serialized data and adds no fields of its own.
        /// </summary>
        protected CertificateRevokedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
