using System;

namespace eSign.Core
{
    /// <summary>
    /// The program's logger: message templates with optional arguments, with or without an exception.
    /// </summary>
    public interface ILogger
    {
        bool IsEnabled(LogLevel level);
        void Debug(string messageTemplate, params object[] args);
        void Debug(Exception exception, string messageTemplate, params object[] args);
        void Information(string messageTemplate, params object[] args);
        void Information(Exception exception, string messageTemplate, params object[] args);
        void Warning(string messageTemplate, params object[] args);
        void Warning(Exception exception, string messageTemplate, params object[] args);
        void Error(string messageTemplate, params object[] args);
        void Error(Exception exception, string messageTemplate, params object[] args);
        void Fatal(string messageTemplate, params object[] args);
        void Fatal(Exception exception, string messageTemplate, params object[] args);
    }
}
