using System;
using System.Linq;

namespace Valrolor.Common.Logging
{
	/// <summary>
	/// This class holds all important information about a single log entry.
	/// </summary>
	public class LogEntry
	{
		public LogEntry(string assemblyName, string typeName, string message = null, Exception exception = null)
		{
			AssemblyName = assemblyName;
			TypeName = typeName;
			Message = message;
			ExceptionDetails = exception != null ? buildExceptionMessageString(exception) : null;
			// Logger.AddDetail and Logger.AddError overwrite this level.
			LogLevel = LogLevel.Default;
		}
		public LogEntry(Type type = null, string message = null, Exception exception = null)
		{
			// Takes the simple assembly name, the part of the full name before the first comma.
			AssemblyName = type?.Assembly.FullName.Split(',').First().Trim();
			// Removes the assembly name as a prefix: Valrolor.Common.Logging.Logger in assembly
			// Valrolor.Common becomes Logging.Logger. Replace removes every occurrence, not only
			// the leading one.
			TypeName = type?.FullName?.Replace(AssemblyName + ".", "");
			Message = message;
			ExceptionDetails = exception != null ? buildExceptionMessageString(exception) : null;
			LogLevel = LogLevel.Default;
        }
        
		/// <summary>
		/// Unique index of this log entry.
		/// </summary>
		public int Index { get; internal set; }
		/// <summary>
		/// UTC time stamp of this log entry.
		/// </summary>
		public DateTime TimeStamp { get; internal set; }
		/// <summary>
		/// Time stamp in string representation.
		/// </summary>
		public string TimeStampString { get { return string.Format("{0:dd.MM.yyyy HH:mm:ss.fffffff}", TimeStamp); } }
		/// <summary>
		/// Thread id of the thread that created this log entry will be written in this variable.
		/// </summary>
		public int ThreadId { get; internal set; }

		/// <summary>
		/// The name of the assembly that created this log entry.
		/// </summary>
		public string AssemblyName { get; private set; }
		/// <summary>
		/// Name of the type that created this log entry.
		/// </summary>
		public string TypeName { get; private set; }
		/// <summary>
		/// Message of this log entry.
		/// </summary>
		public string Message { get; private set; }
		/// <summary>
		/// In case the log entry is an exception entry, this string will hold information about it.
		/// </summary>
		public string ExceptionDetails { get; private set; }
		/// <summary>
		/// The log level of this log entry.
		/// </summary>
		public LogLevel LogLevel { get; internal set; }

		/// <summary>
		/// Pipe-separated line. Exception details follow the message without a separator and
		/// contain line breaks.
		/// </summary>
		public override string ToString()
		{
			return $"{TimeStampString}|{AssemblyName ?? "NULL"}|{TypeName ?? "NULL"}|{Message ?? "NULL"}{ExceptionDetails ?? ""}|{LogLevel}";
		}

		/// <summary>
		/// Recurses through inner exceptions, each marked "Inner". A null exception yields "NULL".
		/// </summary>
		private static string buildExceptionMessageString(Exception exception, bool isInnerException = false)
		{
			if (exception == null)
				return "NULL";
			return $"\r\n   {(isInnerException ? "Inner " : "")}Exception: {exception.GetType().Name}, Message: {exception.Message}\r\n" +
				$"{exception.StackTrace ?? "NULL"}" +
				(exception.InnerException != null ? buildExceptionMessageString(exception.InnerException, true) : "");
		}
	}
}
