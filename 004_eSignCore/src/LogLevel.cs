/*
 * Log severities, listed in rising order from Verbose to Fatal.
 */
namespace eSign.Core
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }
}
