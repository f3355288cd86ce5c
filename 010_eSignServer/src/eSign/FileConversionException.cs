/*
 * Exception type in the eSign namespace with the usual four constructors; Error reports it under
 * the type name "FileConversion".
 */
using System;
using System.Runtime.Serialization;

namespace eSign
{
    /// <summary>
    /// Lỗi khi xử lý tệp tin 
    /// </summary>
    [Serializable]
    public class FileConversionException : Exception
    {
        public FileConversionException()
        {
        }

        public FileConversionException(string message) : base(message)
        {
        }

        public FileConversionException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds an instance from serialized data and adds no fields of its own.
        /// </summary>
        protected FileConversionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
