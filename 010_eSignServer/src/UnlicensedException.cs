/*
 * Exception type with the usual four constructors; Error reports it to clients under the type name
 * "Unlicensed".
 */
using System;
using System.Runtime.Serialization;

namespace eSign.Server
{
    /// <summary>
    /// Server chưa được kích hoạt
    /// </summary>
    [Serializable]
    public class UnlicensedException : Exception
    {
        public UnlicensedException()
        {
        }

        public UnlicensedException(string message) : base(message)
        {
        }

        public UnlicensedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds an instance from serialized data and adds no fields of its own.
        /// </summary>
        protected UnlicensedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
