/*
 * Turns an exception into a small error record, a short type name plus the message, that Result
 * stores as its Error value.
 */
using System;


namespace eSign.Server
{
    /// <summary>
    /// Lỗi
    /// </summary>
    internal class Error
    {
        public Error(Exception exception)
        {
            if (exception != null)
            {
                var ex = exception;
                // Unwraps nested AggregateException layers, so the type and message come from the
                // innermost exception that is not an aggregate.
                while (ex is AggregateException)
                {
                    ex = ex.InnerException;
                }
                // A DelegateException carries the original exception's full type name, so that
                // name is reported instead of DelegateException's own.
                var typeName = ex is DelegateException ? (ex as DelegateException).Type : ex.GetType().Name;

                Type = GetErrorType(typeName);
                Message = ex.Message;
            }
        }

        public string Type { get; set; }
        public string Message { get; set; }

        string GetErrorType(string exceptionName)
        {
            if (string.IsNullOrEmpty(exceptionName))
                return exceptionName;

            // Example: "eSign.Server.NoCertificateException" loses its namespace and then its
            // suffix, giving "NoCertificate". A name without the suffix is returned unchanged.
            var dotPos = exceptionName.LastIndexOf('.');
            if (dotPos >= 0)
                exceptionName = exceptionName.Substring(dotPos + 1);

            if (exceptionName.EndsWith("Exception"))
                return exceptionName.Substring(0, exceptionName.Length - "Exception".Length);

            return exceptionName;
        }
    }
}
