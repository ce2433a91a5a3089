/*
 * Provides timed logging for subclasses: when the log writer is enabled, the constructor fetches a
 * named stopwatch from it and creates a local one. Otherwise both stay null, and Start, Stop and
 * Dispose only run the hooks. Dispose stops timing with disposing set, then calls OnDisposed,
 * where subclasses print.
 */
using System;
using System.Diagnostics;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	///     Provides a base of logging with an optional global <see cref="Stopwatch" />.
	/// </summary>
	public abstract class StopwatchLogging : IDisposable
	{
		protected StopwatchLogging(LogWriter log, string timerName = null)
		{
			Log       = log ?? throw new ArgumentNullException(nameof(log));
			TimerName = timerName ?? string.Empty;

			if (Log.IsEnabled())
			{
				GlobalStopwatch = Log.GetTimer(TimerName);
				LocalStopwatch  = new();
			}
		}

		public LogWriter Log { get;}

		public string TimerName { get; }

		protected Stopwatch GlobalStopwatch { get; }

		protected Stopwatch LocalStopwatch { get; }

		protected virtual void OnStarted()
		{
		}

		protected virtual void OnStopped(bool disposing)
		{
		}

		protected virtual void OnDisposed()
		{
		}

		public void Start()
		{
			GlobalStopwatch?.Start();
			LocalStopwatch?.Start();
			OnStarted();
		}

		public void Stop()
		{
			Stop(false);
		}

		private void Stop(bool disposing)
		{
			// Stops the local stopwatch before the global one, the reverse of the order in Start.
			LocalStopwatch?.Stop();
			GlobalStopwatch?.Stop();
			OnStopped(disposing);
		}

		protected static string AddSpaceOrEmpty(string text)
		{
			return string.IsNullOrEmpty(text) ? string.Empty : text + " ";
		}

		public void Dispose()
		{
			Stop(true);
			OnDisposed();
		}
	}
}
