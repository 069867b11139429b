/*
 * Provides one shared StatusReporter through Current that gathers text reports from registered
 * IStatusReporter objects into a single diagnostic string, and collects time-stamped developer
 * messages while DeveloperMessageActivated is set. Register, UnRegister and Report share one lock
 * on the reporter list, so a report never sees the list mid-change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.Common
{
	public class StatusReporter
	{
		public static StatusReporter Current { get; } = new StatusReporter();
		private List<IStatusReporter> RegisteredStatusReporter { get; } = new List<IStatusReporter>();

		private StatusReporter()
		{ }

		//------------------- Developer Messages -------------------------------

		public bool DeveloperMessageActivated { get; set; }
		private IDataCollection<string> _developerMessages = CollectionFactory.Create<string>();
		public IDataCollection<string> DeveloperMessages
		{
			get
			{
				return _developerMessages;
			}
		}

		public void Register(IStatusReporter statusReporter)
		{
			lock (((ICollection)RegisteredStatusReporter).SyncRoot)
			{
				// A reporter already in the list is ignored, so each one appears once in Report.
				if (!RegisteredStatusReporter.Contains(statusReporter))
				{
					RegisteredStatusReporter.Add(statusReporter);
				}
			}
		}
		public void UnRegister(IStatusReporter statusReporter)
		{
			lock (((ICollection)RegisteredStatusReporter).SyncRoot)
			{
				if (RegisteredStatusReporter.Contains(statusReporter))
				{
					RegisteredStatusReporter.Remove(statusReporter);
				}
			}
		}

		public string Report()
		{
			lock (((ICollection)RegisteredStatusReporter).SyncRoot)
			{
				// Each reporter contributes a separator line, its Name, then its Report text with
				// the closing separator appended directly; the header time is UTC on a 12-hour
				// clock, and the footer adds the application data file path.
				return string.Format("time stamp: {0:hh:mm:ss.fff}\r\n{1}", DateTime.UtcNow,
					string.Join("\r\n", RegisteredStatusReporter.Select(x => string.Format("--------------------------------------------------------------------------------\r\n{0}\r\n{1}" +
					"--------------------------------------------------------------------------------", x.Name, x.Report())))) +
					"\r\n--------------------------------------------------------------------------------\r\nApplication Environment:\r\n" +
					"Application Data Storage: " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
					"\\Valrolor\\Valve and Pump Configuration Software\\ApplicationDataStorage.dat\r\n" +
					"--------------------------------------------------------------------------------";
			}
		}
      
        public void AddDeveloperMessage(string message, params object[] args)
		{
			AddDeveloperMessage(DateTime.Now, message, args);
		}
		public void AddDeveloperMessage(DateTime timestamp, string message, params object[] args)
		{
			if (DeveloperMessageActivated)
			{
				lock (((ICollection)_developerMessages).SyncRoot)
				{
					// message is a composite format string for args, so a placeholder without a
					// matching argument throws FormatException; the prefix uses the given
					// timestamp, which is local time when called without one.
					_developerMessages.Add(string.Format("{0:HH:mm:ss.fff} ", timestamp) + string.Format(message, args));
				}
			}
		}

		public void ClearDeveloperMessage()
		{
			lock (((ICollection)_developerMessages).SyncRoot)
			{
				_developerMessages.Clear();
			}
		}
	}
}
