/*
 * Keeps received log entries in memory, optionally capped to the newest bufferSize entries. All
 * access locks the collection's SyncRoot. LogEntries hands out a copied list, so readers are
 * unaffected by later adds or clears.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Valrolor.Common.Logging
{
    public class MemoryLogHandler : ILogHandler
        {
            #region Private data

            private readonly Collection<LogEntry> _logEntries = new Collection<LogEntry>();
            private readonly int? _bufferSize;

            #endregion

            #region public members

            public MemoryLogHandler(int? bufferSize = null)
            {
                _bufferSize = bufferSize;
            }

            public ReadOnlyCollection<LogEntry> LogEntries
            {
                get { lock(((ICollection)_logEntries).SyncRoot) return new ReadOnlyCollection<LogEntry>(_logEntries.ToList()); }
            }

            public void Add(LogEntry logEntry)
            {
                if (logEntry != null)
                {
                    lock (((ICollection)_logEntries).SyncRoot)
                    {
                        _logEntries.Add(logEntry);

                        // A null, zero or negative bufferSize means unbounded. With a size of 3,
                        // the fourth entry raises Count to 4 and the oldest entry is removed,
                        // leaving 3.
                        if (_bufferSize.HasValue && _bufferSize > 0 && _logEntries.Count > _bufferSize) _logEntries.RemoveAt(0);
                    }                    
                }

            }

            public void Clear()
            {
                lock (((ICollection)_logEntries).SyncRoot)
                {
                    _logEntries.Clear();
                }
            }

            #endregion
        }
}
