/*
 * Times a block of work and writes labelled elapsed-time messages to a callback, ending with a
 * Completed message on Dispose. A default or Empty instance has no callback, and every method then
 * does nothing.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing
{
	public struct StopwatchLogger : IDisposable
	{
		static StopwatchLogger()
		{
			Empty = new StopwatchLogger();
		}
		public StopwatchLogger(Action<string> log, string prolog = null, bool start = true)
		{
			if(log == null)
				throw new ArgumentNullException("log");

			Stopwatch = new Stopwatch();
			Log = log;
			Prolog = prolog ?? string.Empty;
			Epilogue = null;

			if(start)
				Start();
		}

		public static StopwatchLogger Empty { get; }

		private Stopwatch Stopwatch { get; }
		private Action<string> Log { get; }
		private string Prolog { get; }
		public string Epilogue { get; }

		public void Start()
		{
			if(Log != null)
				Stopwatch.Start();
		}
		public void Stop()
		{
			if(Log != null)
				Stopwatch.Stop();
		}
		public void Write(string value)
		{
			if(Log != null)
			{
				// The timer is paused while the message is built and logged, so logging time is
				// left out of later readings.
				Stop();
				Print(value);
				Start();
			}
		}

		private void Print(string value)
		{
			if(Log != null)
			{
				// For example, prolog "Load" and value "rows" give "Load rows Timing: " followed
				// by the elapsed TimeSpan.
				var message = (!string.IsNullOrEmpty(Prolog) ? Prolog + " " : null) +
					(!string.IsNullOrEmpty(value) ? value + " " : null) + "Timing: " + Stopwatch.Elapsed;
				Log(message);
			}
		}

		public void Dispose()
		{
			if(Log != null)
			{
				Stop();
				Print((string.IsNullOrEmpty(Epilogue) ? string.Empty : Epilogue + " ") + "Completed");
			}
		}
	}
}
