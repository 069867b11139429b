/*
 * Static hub that stamps each LogEntry and passes it synchronously to every registered
 * ILogHandler. Registration, unregistration and dispatch all lock the handler list's SyncRoot. As
 * a result, Index values follow dispatch order and the list never changes during a loop. AddDetail
 * and AddError only set the level before delegating to Add.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Valrolor.Common.Logging
{
    /// <summary>
    /// A very simple synchronous logger
    /// </summary>
    public static class Logger
        {
            #region Properties
            
            private static readonly List<ILogHandler> LogHandler = new List<ILogHandler>();


            #endregion

            #region Methods
            private static int _index = 0;

            /// <summary>
            /// Registeres a logger
            /// </summary>
            public static void RegisterLogHandler(ILogHandler logHandler)
            {
                // Null handlers and already registered handlers are ignored, so each handler
                // receives an entry at most once.
                lock (((ICollection)LogHandler).SyncRoot) if (logHandler != null && !LogHandler.Contains(logHandler)) LogHandler.Add(logHandler);
            }

            /// <summary>
            /// Unregisteres a logger that has been registered with 'RegisterLogHandler'
            /// </summary>
            public static void UnregisterLogHandler(ILogHandler logHandler)
            {
                lock (((ICollection)LogHandler).SyncRoot) if (logHandler != null && LogHandler.Contains(logHandler)) LogHandler.Remove(logHandler);
            }

            /// <summary>
            /// Unregisteres all loggers
            /// </summary>
            public static void UnregisterAllLogHandler()
            {
                lock (((ICollection)LogHandler).SyncRoot) LogHandler.Clear();            
            }

            public static void Add(LogEntry logEntry)
            {
                if (logEntry != null)
                {
                    lock (((ICollection)LogHandler).SyncRoot)
                    {
                        logEntry.TimeStamp = DateTime.UtcNow;
                        // Counts dispatched entries from 0. Logging the same object twice
                        // overwrites its Index, TimeStamp and ThreadId.
                        logEntry.Index = _index++;
                        logEntry.ThreadId = Thread.CurrentThread.ManagedThreadId;
                        // Handlers run on the caller's thread while the lock is held. A handler
                        // that throws stops the handlers after it, and the exception reaches the
                        // caller.
                        LogHandler.ForEach(x => x.Add(logEntry));
                    }
                }
            }

            public static void AddDetail(LogEntry logEntry)
            {
                if (logEntry != null)
                {
                    logEntry.LogLevel = LogLevel.Detail;
                    Logger.Add(logEntry);
                }     
            }
            public static void AddError(LogEntry logEntry)
            {
                if (logEntry != null)
                {
                    logEntry.LogLevel = LogLevel.Error;
                    Logger.Add(logEntry);
                }
            }

        #endregion
        }
}
