/*
 * Thrown by SignatureHelpers.VerifyCertAndAsk in two cases: it wraps an error raised by the
 * verifier, or it reports an Unknown or unlisted status that the user declined to accept.
 */
using System;
using System.Runtime.Serialization;

namespace eSign.Server
{
    /// <summary>
    /// Kiểm tra Chứng thư số thất bại
    /// </summary>
    [Serializable]
    public class CertificateVerificationFailedException : Exception
    {
        public CertificateVerificationFailedException()
        {
        }

        public CertificateVerificationFailedException(string message) : base(message)
        {
        }

        public CertificateVerificationFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds an instance from serialized data and adds no fields of its own.
        /// </summary>
        protected CertificateVerificationFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
