/*
 * Times a block and prints comment lines carrying an optional prolog and the local stopwatch's
 * elapsed time. Write prints an intermediate line, and Dispose prints the epilogue followed by
 * "Completed".
 */
using System.Diagnostics;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	///     Provides a log with a <see cref="Stopwatch" />.
	/// </summary>
	public sealed class TimerLogging : StopwatchLogging
	{
		public TimerLogging(LogWriter log, string prolog = null, string epilogue = null, string timerName = null)
			: base(log, timerName)
		{
			Prolog   = prolog ?? string.Empty;
			Epilogue = epilogue;
		}

		public string Prolog { get; }

		private string epilogue;

		public string Epilogue
		{
			get { return epilogue ?? string.Empty; }
			set { epilogue = value; }
		}

		public void Write(string value)
		{
			Print(value);
		}

		private void Print(string value)
		{
			if (LocalStopwatch == null)
			{
				return;
			}

			Log.Print($@"/* {AddSpaceOrEmpty(Prolog)}{AddSpaceOrEmpty(value)}Duration: {LocalStopwatch.Elapsed} */");
		}

		protected override void OnDisposed()
		{
			var value = AddSpaceOrEmpty(Epilogue) + @"Completed";
			Print(value);
		}
	}
}
