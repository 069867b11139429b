namespace Valrolor.Common.Logging
{
    /// <summary>
    /// Interface for log handler.
    /// </summary>
    public interface ILogHandler
    {
        /// <summary>
        /// MemoryLogHandler ignores null entries and may drop older ones.
        /// </summary>
        void Add(LogEntry logEntry);
    }
}
