using System.Collections;
using System.Collections.ObjectModel;

namespace Valrolor.Common.Logging
{
    /// <summary>
    /// Logs log entries into memory.
    /// </summary>
    public class MemoryLogHandler : ILogHandler
    {
        /// <summary>
        /// Null or a value of zero or less means no limit. Otherwise the oldest entry is dropped
        /// once the count exceeds it.
        /// </summary>
        private readonly int? _bufferSize;
        private readonly Collection<LogEntry> _logEntries = new Collection<LogEntry>();

        public MemoryLogHandler(int? bufferSize = null)
        {
            _bufferSize = bufferSize;
        }

        /// <summary>
        /// Gets read-only thread-safe access to the log entries.
        /// </summary>
        public ReadOnlyCollection<LogEntry> LogEntries
        {
            get
            {
                // Copies the entries under the same lock Add uses, so callers can enumerate the
                // snapshot while other threads keep logging.
                lock (((ICollection)_logEntries).SyncRoot)
                {
                    return new ReadOnlyCollection<LogEntry>(_logEntries.ToList());
                }
            }
        }

        /// <summary>
        /// Adds a log entry to the log handler.
        /// </summary>
        /// <param name="logEntry">The log entry to add to the log handler.</param>
        public void Add(LogEntry logEntry)
        {
            // Null entries are ignored rather than stored.
            if (logEntry != null)
            {
                lock (((ICollection)_logEntries).SyncRoot)
                {
                    _logEntries.Add(logEntry);

                    // Only one entry is removed per Add, so the count stays at the limit. For
                    // example, with a limit of 3 the fourth Add drops the first entry.
                    if (_bufferSize.HasValue && _bufferSize > 0 && _logEntries.Count > _bufferSize)
                    {
                        _logEntries.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Clear the in-memory collection of log entries.
        /// </summary>
        public void Clear()
        {
            lock (((ICollection)_logEntries).SyncRoot)
            {
                _logEntries.Clear();
            }
        }
    }
}
