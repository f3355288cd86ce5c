using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;

namespace eSign.Core
{
    /// <summary>
    /// Supplies one process-wide Serilog logger, built on first access to Logger and reused for all
    /// later calls.
    /// </summary>
    public static class Log
    {
        static ILogger s_logger;
        public static bool WriteToConsole { get; set; }
        public static ILogger Logger
        {
            get
            {
                if (s_logger == null)
                {
                    // Writes to a log file that rolls daily, with the date appended after "app-",
                    // and also to ConsoleSink. shared: true lets several processes append to the
                    // same file. The overall minimum is Information, so Debug and Verbose events
                    // are dropped even though the file sink accepts Verbose.
                    s_logger = new SerilogWrapper(new LoggerConfiguration()
                        .MinimumLevel.Information()
                        .WriteTo.File(
                            System.IO.Path.Combine(Helper.GetLogsPath(), "app-.log"),
                            LogEventLevel.Verbose,
                            "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                            shared: true,
                            rollingInterval: RollingInterval.Day)
                        .WriteTo.Sink(new ConsoleSink())
                        .CreateLogger());
                }
                return s_logger;
            }
        }
    }
}
