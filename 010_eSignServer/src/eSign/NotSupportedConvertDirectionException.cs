/*
 * Exception type in the eSign namespace with the usual four constructors; Error strips the suffix
 * and reports it as "NotSupportedConvertDirection".
 */
using System;
using System.Runtime.Serialization;

namespace eSign
{
    /// <summary>
    /// Lỗi khi chuyển đổi tệp tin không hỗ trợ 
    /// </summary>
    [Serializable]
    public class NotSupportedConvertDirectionException : Exception
    {
        public NotSupportedConvertDirectionException()
        {
        }

        public NotSupportedConvertDirectionException(string message) : base(message)
        {
        }

        public NotSupportedConvertDirectionException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds an instance from serialized data and adds no fields of its own.
        /// </summary>
        protected NotSupportedConvertDirectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
