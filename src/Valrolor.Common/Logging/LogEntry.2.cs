/*
 * Holds one log record: source assembly and type names, a message, flattened exception text and a
 * level. Index, timestamp and thread id are left for Logger.Add to stamp. ToString renders the
 * whole record as one pipe-separated line.
 */
using System;
using System.Linq;

namespace Valrolor.Common.Logging
{
    public class LogEntry
        {
            public LogEntry(string assemblyName, string typeName, string message = null, System.Exception exception = null)
            {
                this.AssemblyName = assemblyName;
                this.TypeName = typeName;
                this.Message = message;
                this.ExceptionDetails = exception != null ? buildExceptionMessageString(exception, false) : null;
                this.LogLevel = LogLevel.Default;
            }

            public LogEntry(Type type = null, string message = null, System.Exception exception = null)
            {
                // Takes the first comma-separated part of the assembly's full name, so
                // "Valrolor.Common, Version=..." gives Valrolor.Common.
                this.AssemblyName = type != null ? type.Assembly.FullName.Split(',').First().Trim() : null;
                // Removes every occurrence of the assembly name plus a dot, so
                // Valrolor.Common.Logging.Logger becomes Logging.Logger.
                this.TypeName = type != null ? type.FullName.Replace(this.AssemblyName + ".", "") : null;
                this.Message = message;
                this.ExceptionDetails = exception != null ? buildExceptionMessageString(exception, false) : null;
                this.LogLevel = LogLevel.Default;
            }

            public int Index { get; internal set; }

            public DateTime TimeStamp { get; internal set; }

            public string TimeStampString
            {
                // Seven fractional digits show the full tick resolution of DateTime.
                get { return String.Format("{0:dd.MM.yyyy HH:mm:ss.fffffff}", this.TimeStamp); }
            }

            public int ThreadId { get; internal set; }

            public string AssemblyName { get; private set; }

            public string TypeName { get; private set; }

            public string Message { get; private set; }

            public string ExceptionDetails { get; private set; }

            public LogLevel LogLevel { get; internal set; }

            public override string ToString()
            {
                // Message and ExceptionDetails share one field with no separator, because the
                // details begin with a line break. Null names and a null message print as NULL.
                return string.Format("{0}|{1}|{2}|{3}{4}|{5}",
                                     this.TimeStampString,
                                     this.AssemblyName ?? "NULL",
                                     this.TypeName ?? "NULL",
                                     this.Message ?? "NULL",
                                     this.ExceptionDetails ?? "",
                                     this.LogLevel);
            }

            /// <summary>
            /// Recurses through InnerException. Each level starts on a new indented line with the
            /// type name, message and stack trace, and inner levels are labelled Inner.
            /// </summary>
            private static string buildExceptionMessageString(System.Exception exception, bool isInnerException = false)
            {
                if (exception == null) return "NULL";
                else return string.Format("\r\n   {0}Exception: {1}, Message: {2}\r\n{3}{4}",
                                          isInnerException ? "Inner " : "",
                                          exception.GetType().Name,
                                          exception.Message,
                                          exception.StackTrace ?? "NULL",
                                          exception.InnerException != null ? buildExceptionMessageString(exception.InnerException, true) : "");
            }
        }}
