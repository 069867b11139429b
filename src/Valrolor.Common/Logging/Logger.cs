using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Valrolor.Common.Logging
{
	/// <summary>
	/// This class handles the distribution of log entries to the registered log handler.
	/// </summary>
	public static class Logger
	{
		/// <summary>
		/// Handlers receive entries in registration order.
		/// </summary>
		private static readonly List<ILogHandler> LogHandler = new List<ILogHandler>();
		private static int _index = 0;

        /// <summary>
		/// Registers a log handler to the logger.
		/// </summary>
		/// <param name="logHandler">Log handler</param>
        public static void RegisterLogHandler(ILogHandler logHandler)
		{
			lock (((ICollection)LogHandler).SyncRoot)
			{
				// Null and already registered handlers are ignored.
				if (logHandler != null && !LogHandler.Contains(logHandler))
				{
					LogHandler.Add(logHandler);
				}
			}
		}
        
        /// <summary>
		/// Unregisters a log handler from the logger.
		/// </summary>
		/// <param name="logHandler">Log handler</param>
        public static void UnregisterLogHandler(ILogHandler logHandler)
		{
			lock (((ICollection)LogHandler).SyncRoot)
			{
				if (logHandler != null && LogHandler.Contains(logHandler))
				{
					LogHandler.Remove(logHandler);
				}
			}
		}
        
        /// <summary>
		/// Removes all registered log handler from the logger.
		/// </summary>
        public static void UnregisterAllLogHandler()
		{
			lock (((ICollection)LogHandler).SyncRoot)
			{
				LogHandler.Clear();
			}
		}

		/// <summary>
		/// Sends a log entry to all registered log handler.
		/// </summary>
		/// <param name="logEntry">The log entry which shall be handled.</param>
        public static void Add(LogEntry logEntry)
		{
			// Null entries are ignored. Time stamp, index and thread id are set under the lock, so
			// indexes match the order in which handlers receive entries. Handlers run under that
			// lock, so a slow handler delays every logging thread.
			if (logEntry != null)
			{
				lock (((ICollection)LogHandler).SyncRoot)
				{
					logEntry.TimeStamp = DateTime.UtcNow;
					// Indexes count from 0 per process and are shared by all handlers.
					logEntry.Index = _index++;
					logEntry.ThreadId = Thread.CurrentThread.ManagedThreadId;
					LogHandler.ForEach(x => x.Add(logEntry));
				}
			}
		}
        
        /// <summary>
        /// Marks the log entry as detail entry and sends it to all registered log handler
        /// </summary>
        /// <param name="logEntry">The detail log entry which shall be handled.</param>
		public static void AddDetail(LogEntry logEntry)
		{
			if (logEntry != null)
			{
				// Changes the level on the passed entry itself, overwriting the level set by its
				// constructor.
				logEntry.LogLevel = LogLevel.Detail;
				Add(logEntry);
			}
		}
        
        /// <summary>
        /// Marks the log entry as error entry and sends it to all registered log handler
        /// </summary>
        /// <param name="logEntry">The error log entry which shall be handled.</param>
		public static void AddError(LogEntry logEntry)
		{
			if (logEntry != null)
			{
				logEntry.LogLevel = LogLevel.Error;
				Add(logEntry);
			}
		}
	}
}
