/*
 * Measures how long a using block or other scope takes: a TimeMeasurement starts its stopwatch
 * when created, registers itself in the shared TimeMeasurementLog, and on Dispose stores the
 * elapsed time and raises PropertyChanged for Message so listeners see the final text.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Valrolor.Common
{
	public class TimeMeasurement : NotifyPropertyChangedItem, IDisposable
	{
		private Stopwatch Stopwatch { get; } = Stopwatch.StartNew();
		public DateTime StartTimeUtc { get; } = DateTime.UtcNow;

		public TimeMeasurement(string description)
		{
			Description = description;
			TimeMeasurementLog.Add(this);
        }

		public string Description { get; }
		/// <summary>
		/// Stays zero until Dispose runs.
		/// </summary>
		public TimeSpan ElapsedTime { get; private set; }

		public string Message
		{
			get
			{
				return $"[{StartTimeUtc.ToLocalTime()}]:{ElapsedTime}\t({Description})";
			}
		}

		#region IDisposable Support

		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing)
		{
			// Only the first Dispose records the time; later calls change nothing.
			if (!disposedValue)
			{
				if (disposing)
				{
					Stopwatch.Stop();
					ElapsedTime = Stopwatch.Elapsed;
					OnPropertyChanged(nameof(Message));
				}
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}

	public static class TimeMeasurementLog
	{
		private static IDataCollection<TimeMeasurement> _measurements;
		public static IDataCollection<TimeMeasurement> Measurements
		{
			get
			{
				// The collection is created on first access through CollectionFactory.Current.
				return _measurements ?? (_measurements = CollectionFactory.Current.Create<TimeMeasurement>());
			}
		}
		internal static void Add(TimeMeasurement measurement)
		{
			if (measurement != null)
			{
				lock (((ICollection)Measurements).SyncRoot)
				{
					// A measurement is added only once.
					if (!Measurements.Contains(measurement))
					{
						Measurements.Add(measurement);
					}
				}
			}
		}
		public static void Clear()
		{
			lock (((ICollection)Measurements).SyncRoot)
			{
				Measurements.Clear();
			}
		}
	}
}
