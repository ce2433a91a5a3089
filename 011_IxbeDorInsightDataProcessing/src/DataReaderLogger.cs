/*
 * Collects the rows of a data reader as comma-and-tab separated text and passes the whole text to
 * a log callback on Dispose. The first Write emits a quoted header of column names, and later
 * calls add rows up to an optional limit. Dispose stops the timer and puts a row count and the
 * elapsed time in front of the text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace IxbeDor.Insight.DataProcessing
{
	public sealed class DataReaderLogger : IDisposable
	{
		public DataReaderLogger(Action<string> log, bool start = true, int? maxRows = null)
		{
			Stopwatch = new Stopwatch();
			Builder = new StringBuilder();
			// A null callback becomes a no-op, so Dispose can call Log without checking it.
			Log = log ?? (message => { });
			MaxRows = maxRows;

			if(start)
				Start();
		}

		private Stopwatch Stopwatch { get; }
		private StringBuilder Builder { get; }
		private Action<string> Log { get; }
		private int Rows { get; set; }
		private int? MaxRows { get; }

		public void Start()
		{
			Stopwatch.Start();
			Rows = 0;
		}
		public void Write(IDataRecord record)
		{
			if(Rows == 0)
				WriteHeader(record);

			// Rows past MaxRows are still counted for the summary but are not written.
			if(!MaxRows.HasValue || Rows < MaxRows.Value)
				Write(Enumerable.Range(0, record.FieldCount)
					.Select(index => !record.IsDBNull(index) ? record[index] : "<NULL>"));
			Rows++;
		}
		private void WriteHeader(IDataRecord record)
		{
			if(record == null)
				throw new ArgumentNullException("record");

			Write(Enumerable.Range(0, record.FieldCount)
				.Select(index => "\"" + record.GetName(index) + "\""));
		}
		private void Write<T>(IEnumerable<T> parts)
		{
			if(parts == null)
				throw new ArgumentNullException("parts");

			var value = string.Join(",\t", parts.Select(item =>
				Convert.ToString(item, CultureInfo.InvariantCulture)));
			Builder.AppendLine(value);
		}

		public void Dispose()
		{
			Stopwatch.Stop();

			var summary = string.Format(CultureInfo.InvariantCulture, "{0} Rows. Reading time: {1}", Rows, Stopwatch.Elapsed);

			Builder.Insert(0, summary + Environment.NewLine);
			// With more than 10 rows, the summary is also added after the last row.
			if(Rows > 10)
				Builder.Append(summary);

			Log(Builder.ToString());
		}
	}
}
