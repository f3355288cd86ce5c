/*
 * Exception type with the usual four constructors; when it is passed through Result.FromException,
 * Error strips the suffix, so clients see the type name "BadRequest".
 */
using System;
using System.Runtime.Serialization;

namespace eSign.Server
{
    /// <summary>
    /// Lỗi bad request
    /// </summary>
    [Serializable]
    public class BadRequestException : Exception
    {
        public BadRequestException()
        {
        }

        public BadRequestException(string message) : base(message)
        {
        }

        public BadRequestException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds an instance from serialized data and adds no fields of its own.
        /// </summary>
        protected BadRequestException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
