using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace eSign.Server
{
    /// <summary>
    /// Exception được gửi từ client lên service
    /// </summary>
    [Serializable]
    public class DelegateException : Exception
    {
        private string stackTrace;
        private string diagnosticDetail = null;

        /// <summary>
        /// Reads back the three values written by GetObjectData; the key names must match exactly
        /// or deserialization throws.
        /// </summary>
        protected DelegateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.Type = (string)info.GetValue("Type", typeof(string));
            this.stackTrace = (string)info.GetValue("StackTrace", typeof(string));
            this.diagnosticDetail = (string)info.GetValue("DiagnosticDetail", typeof(string));
        }

        /// <summary>
        /// Keeps only the message, type name, stack trace and ToString text of the wrapped
        /// exception, so the original does not have to be serializable itself.
        /// </summary>
        public DelegateException(Exception ex) : base(ex.Message)
        {
            this.stackTrace = ex.StackTrace;
            // Stores the full type name; Error later keeps only the part after the last dot, which
            // becomes the reported error type.
            this.Type = ex.GetType().FullName;
            this.diagnosticDetail = ex.ToString();
        }

        public string Type { get; private set; }

        /// <summary>
        /// Returns the wrapped exception's trace, because this instance's own trace would only
        /// point at where it was rethrown.
        /// </summary>
        public override string StackTrace
        {
            get
            {
                return this.stackTrace;
            }
        }

        public override string ToString()
        {
            // Falls back to the base text when there is no detail, for example when the wrapped
            // exception's ToString returned null.
            return this.diagnosticDetail ?? base.ToString();
        }

        /// <summary>
        /// Implements the <see cref="M:System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo,System.Runtime.Serialization.StreamingContext)" /> method. Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> object with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> object to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization. </param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info" /> parameter is <see langword="null" />. </exception>
        /// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission. </exception>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException("info");

            info.AddValue("Type", Type);
            info.AddValue("StackTrace", StackTrace);
            info.AddValue("DiagnosticDetail", diagnosticDetail);

            // The base call must still run so the message and the other standard fields are
            // serialized as well.
            base.GetObjectData(info, context);
        }
    }
}
