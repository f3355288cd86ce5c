using Serilog.Core;
using Serilog.Events;
using System;

namespace eSign.Core
{
    /// <summary>
    /// Hands the program's log calls on to Serilog.
    /// </summary>
    public class SerilogWrapper : ILogger
    {
        private readonly Serilog.ILogger _logger;

        public SerilogWrapper(Serilog.ILogger logger)
        {
            _logger = logger;
        }

        public bool IsEnabled(LogLevel level) => _logger.IsEnabled((LogEventLevel)level);

        private void Write(LogEventLevel level, Exception exception, string messageTemplate, object[] args)
        {
            _logger.Write(level, exception, messageTemplate, args);
        }

        public void Debug(string messageTemplate, params object[] args) => Write(LogEventLevel.Debug, null, messageTemplate, args);
        public void Debug(Exception exception, string messageTemplate, params object[] args) => Write(LogEventLevel.Debug, exception, messageTemplate, args);
        public void Information(string messageTemplate, params object[] args) => Write(LogEventLevel.Information, null, messageTemplate, args);
        public void Information(Exception exception, string messageTemplate, params object[] args) => Write(LogEventLevel.Information, exception, messageTemplate, args);
        public void Warning(string messageTemplate, params object[] args) => Write(LogEventLevel.Warning, null, messageTemplate, args);
        public void Warning(Exception exception, string messageTemplate, params object[] args) => Write(LogEventLevel.Warning, exception, messageTemplate, args);
        public void Error(string messageTemplate, params object[] args) => Write(LogEventLevel.Error, null, messageTemplate, args);
        public void Error(Exception exception, string messageTemplate, params object[] args) => Write(LogEventLevel.Error, exception, messageTemplate, args);
        public void Fatal(string messageTemplate, params object[] args) => Write(LogEventLevel.Fatal, null, messageTemplate, args);
        public void Fatal(Exception exception, string messageTemplate, params object[] args) => Write(LogEventLevel.Fatal, exception, messageTemplate, args);
    }

    /// <summary>
    /// Writes each event to the console while <see cref="Log.WriteToConsole"/> is set.
    /// </summary>
    class ConsoleSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            if (Log.WriteToConsole)
                Console.WriteLine($"[{logEvent.Level}] {logEvent.RenderMessage()} {logEvent.Exception}");
        }
    }
}
