/*
 * Thrown by BulkSignProgram.Sign when a file's MIME type maps to DT_DATA or to no signable kind.
 * It is recorded as that file's outcome, and the batch goes on.
 */
using System;
using System.Runtime.Serialization;

namespace eSign.Server
{
    /// <summary>
    /// Loại file không được hỗ trợ ký
    /// </summary>
    [Serializable]
    public class DataTypeNotSupportedException : Exception
    {
        public DataTypeNotSupportedException()
        {
        }

        public DataTypeNotSupportedException(string message) : base(message)
        {
        }

        public DataTypeNotSupportedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds an instance from serialized data and adds no fields of its own.
        /// </summary>
        protected DataTypeNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
