// Stand-in for Fleck: a small working replacement of only the members eSign uses; not the library's code.
using System;

namespace Fleck
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }

    public static class FleckLog
    {
        public static LogLevel Level = LogLevel.Info;

        public static Action<LogLevel, string, Exception> LogAction = (level, message, ex) =>
            Console.WriteLine("{0} [{1}] {2} {3}", DateTime.Now, level, message, ex);

        internal static void Write(LogLevel level, string message, Exception ex)
        {
            if (level >= Level && LogAction != null)
                LogAction(level, message, ex);
        }
    }
}
