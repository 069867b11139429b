/*
 * Collects named status sources for one component and renders them as text: property getters and
 * thread getters are evaluated only when GetReportString runs, and message buffers keep the newest
 * lines up to a fixed size. Properties are replaced by name, threads are simply appended, and
 * re-adding a buffer name starts it empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Valrolor.Common
{
	public class StatusReporterStatus
	{
		private List<KeyValuePair<string, Func<object>>> Properties { get; } = new List<KeyValuePair<string, Func<object>>>();
		private List<KeyValuePair<string, Func<Thread>>> Threads { get; } = new List<KeyValuePair<string, Func<Thread>>>();
		/// <summary>
		/// Per buffer: the maximum line count, whether lines get a UTC time prefix, and the lines,
		/// oldest first.
		/// </summary>
		private Dictionary<string, Tuple<int, bool, List<string>>> MessageBuffers { get; } = new Dictionary<string, Tuple<int, bool, List<string>>>();

		public void Add(string threadName, Func<Thread> thread)
		{
			Threads.Add(new KeyValuePair<string, Func<Thread>>(threadName, thread));
		}
		public void Add(string propertyName, Func<object> property)
		{
			Properties.Where(x => x.Key == propertyName).ToList().ForEach(x => Properties.Remove(x));
			Properties.Add(new KeyValuePair<string, Func<object>>(propertyName, property));
		}
        
        public void AddMessageBuffer(string bufferName, int maxBufferSize, bool showTimeStamp = false)
		{
			if (MessageBuffers.ContainsKey(bufferName))
				MessageBuffers.Remove(bufferName);
			MessageBuffers.Add(bufferName, new Tuple<int, bool, List<string>>(maxBufferSize, showTimeStamp, new List<string>()));
		}
		public void AddMessage(string bufferName, string message, params object[] args)
		{
			if (MessageBuffers.ContainsKey(bufferName))
			{
				lock (((ICollection)MessageBuffers[bufferName].Item3).SyncRoot)
				{
					MessageBuffers[bufferName].Item3.Add((MessageBuffers[bufferName].Item2 ? $"[{DateTime.UtcNow:hh:mm:ss.fff}] " : "") + string.Format(message, args));
					// Keeps the buffer at its limit by dropping the oldest line: with a maximum of
					// 3, the fourth message removes the first. Messages for an unknown buffer name
					// are dropped.
					if (MessageBuffers[bufferName].Item3.Count > MessageBuffers[bufferName].Item1)
						MessageBuffers[bufferName].Item3.RemoveAt(0);
				}
			}
		}
		public void AddMessage(string bufferName, Exception exception, string message, params object[] args)
		{
			var text = string.Format(message, args) + "\r\n" +
				"  Message: {0}\r\n" +
				"  Stack Trace:\r\n" +
				"{1}\r\n";
			// The assembled text is passed as the argument of "{0}", so braces in the exception
			// message are not read as placeholders.
			AddMessage(bufferName, "{0}", string.Format(text, exception?.Message ?? "NULL", exception?.StackTrace ?? ""));
		}

		public string GetReportString()
		{
			var result = "";
			try
			{
				Properties.ForEach(x => result += $"{x.Key}: {getPropertyStringValue(x.Value())}\r\n");
				Threads.ForEach(x => result += $"{x.Key}: {(x.Value()?.IsAlive ?? false ? "active" : "not active")}\r\n");
				MessageBuffers.Keys.ToList().ForEach(x =>
					{
						result += $"Message Buffer {x}:\r\n";
						lock (((ICollection)MessageBuffers[x].Item3).SyncRoot)
							MessageBuffers[x].Item3.ForEach(y => result += $"  {y}\r\n");
					});
			}
			catch (Exception exception)
			{
				// If any getter throws, the text gathered so far is kept and the exception is
				// appended after it.
				result += $"\r\n\r\n### Exception during status reporting ###\r\n" +
					$"Message: {exception.Message}\r\n" +
					$"Stach Trace:\r\n{exception.StackTrace}\r\n";
			}
			return result;
		}
		private string getPropertyStringValue(object value)
		{
			if (value == null)
				return "NULL";
			// A TimeSpan of 1 h 2 min 3.5 s prints as 01:02:03.500; DateTime values use a 12-hour
			// clock.
			if (value is TimeSpan)
				return ((TimeSpan)value).ToString(@"hh\:mm\:ss\.fff");
			if (value is DateTime)
				return $"{value:hh:mm:ss.fff}";
			return value.ToString();
		}
	}
}
