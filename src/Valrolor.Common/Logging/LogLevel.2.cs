/*
 * Severity set on a LogEntry; it stays Default unless Logger.AddDetail or Logger.AddError changes
 * it.
 */
namespace Valrolor.Common.Logging
{
    public enum LogLevel
        {
            Default = 0,
            Detail = 1,
            Error = 2,
        }
}
