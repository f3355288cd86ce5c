/*
 * Thrown by SignatureHelpers.VerifyCertAndAsk when no certificate was chosen; in a bulk run this
 * ends Sign before any file is touched.
 */
using System;
using System.Runtime.Serialization;

namespace eSign.Server
{
    /// <summary>
    /// Không có Chứng thư số
    /// </summary>
    [Serializable]
    public class NoCertificateException : Exception
    {
        public NoCertificateException()
        {
        }

        public NoCertificateException(string message) : base(message)
        {
        }

        public NoCertificateException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds an instance from serialized data and adds no fields of its own.
        /// </summary>
        protected NoCertificateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
