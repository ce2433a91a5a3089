/*
 * Wraps another data reader so that each member call is bracketed by Start and Stop on one Logging
 * instance, and each successful Read copies the current row into an in-memory text table. Logging
 * takes the header from the first row's field names and types. It keeps up to MaxRows formatted
 * rows while still counting all rows. On Dispose it prints one comment block with the row count,
 * the reading time and the aligned table, so callers must dispose the wrapper to get that output.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	///     Provides a log of the outputs of a <see cref="IDataReader" />.
	/// </summary>
	internal sealed class LoggingDataReader : IDataReader
	{
		/// <summary>
		/// Holds the row table and counters for one wrapper. The base constructor leaves its
		/// stopwatches null when the log is disabled.
		/// </summary>
		private sealed class Logging : StopwatchLogging
		{
			public Logging(LogWriter log, int? maxRows = null, string timerName = null)
				: base(log, timerName)
			{
				MaxRows       = maxRows;
				TableLogging  = new();
				RowCount      = 0;
			}

			/// <summary>
			/// Null means no limit. With 0 the header is still recorded but no rows are stored, so
			/// the summary reads "(0 logged)" once any row is read.
			/// </summary>
			public int? MaxRows { get; }

			private TableLogging TableLogging { get; }

			/// <summary>
			/// Counts every row read, including those past MaxRows, so the summary can compare it
			/// with the number of logged rows.
			/// </summary>
			private int RowCount { get; set; }

			public void Write(IDataRecord record)
			{
				if (record == null)
				{
					throw new ArgumentNullException(nameof(record));
				}

				var fieldCount = record.FieldCount;

				// The header comes from the first row read. RowCount is never reset, so rows from
				// later result sets go under the same header.
				if (RowCount == 0)
				{
					AddHeader(record, fieldCount);
				}

				// Once the header is started, TableLogging.Count excludes it. With MaxRows = 2 and
				// five rows read, rows 1–2 are stored and rows 3–5 only raise RowCount to 5.
				if (MaxRows == null || TableLogging.Count < MaxRows.Value)
				{
					var recordValues = new object[fieldCount];
					record.GetValues(recordValues);
					AddValues(recordValues);
				}

				RowCount++;
			}

			private void AddHeader(IDataRecord record, int fieldCount)
			{
				if (record == null)
				{
					throw new ArgumentNullException(nameof(record));
				}

				if (fieldCount < 0)
				{
					throw new ArgumentOutOfRangeException(nameof(fieldCount), fieldCount, $@"{nameof(fieldCount)} < 0");
				}

				if (TableLogging == null)
				{
					throw new InvalidOperationException($@"{nameof(TableLogging)} == null");
				}

				var names      = new string[fieldCount];
				var alignments = new int[fieldCount];

				for (var index = 0; index < fieldCount; index++)
				{
					names[index] = record.GetName(index);
					var type = record.GetFieldType(index);
					alignments[index] = GetTextAlignment(type);
				}

				// The lambda ignores the header text and looks the alignment up by column index.
				TableLogging.Start(names, (index, _) => alignments[index]);
			}

			private void AddValues(object[] values)
			{
				if (values == null)
				{
					throw new ArgumentNullException(nameof(values));
				}

				if (TableLogging == null)
				{
					throw new InvalidOperationException($@"{nameof(TableLogging)} == null");
				}

				var texts = new string[values.Length];

				for (var index = 0; index < values.Length; index++)
				{
					var value = values[index];
					var formatted  = FormatValue(value);
					texts[index] = formatted;
				}

				TableLogging.Add(texts);
			}

			private const string NullText         = @"<NULL>";
			private const int    MaxStringLength = 50;

			/// <summary>
			/// Strings are quoted with CR and LF shown as escapes and cut after 50 encoded
			/// characters. Byte arrays show only their length and DBNull becomes &lt;NULL&gt;.
			/// Everything else uses invariant-culture conversion, which gives an empty string for a
			/// plain null.
			/// </summary>
			private static string FormatValue(object value)
			{
				switch (value)
				{
					case string text:
					{
						var encodedText = new StringBuilder(text)
						                  .Replace(Environment.NewLine, @"\r\n")
						                  .Replace("\r", @"\r")
						                  .Replace("\n", @"\n")
						                  .ToString();

						// Example: a 60-character string without line breaks prints its first 50
						// characters, an ellipsis and "[Length = 60]". The reported length is that
						// of the original text, not the escaped one.
						if (encodedText.Length > MaxStringLength)
						{
							return $@"""{encodedText.Substring(0, MaxStringLength)}…"" [Length = {text.Length}]";
						}

						return $@"""{encodedText}""";
					}

					case byte[] bytes:
						return $@"byte[{bytes.Length}]";
				}

				if (Convert.IsDBNull(value))
				{
					return NullText;
				}

				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}

			/// <summary>
			/// The values mirror TableLogging's public constants, so the int casts below are what
			/// TableLogging.Start expects.
			/// </summary>
			private enum TextAlignment
			{
				Left   = TableLogging.AlignmentLeft,
				Center = TableLogging.AlignmentCenter,
				Right  = TableLogging.AlignmentRight
			}

			/// <summary>
			/// Centers DBNull, Boolean and DateTime and right-aligns numeric type codes, including
			/// enums, which report their underlying numeric code. Everything else is left-aligned,
			/// such as strings, chars, Guids and byte arrays.
			/// </summary>
			private static int GetTextAlignment(Type type)
			{
				if (type == null)
				{
					throw new ArgumentNullException(nameof(type));
				}

				var typeCode = Type.GetTypeCode(type);

				switch (typeCode)
				{
					case TypeCode.DBNull:
					case TypeCode.Boolean:
					case TypeCode.DateTime:
						return (int) TextAlignment.Center;

					case TypeCode.Byte:
					case TypeCode.SByte:
					case TypeCode.Int16:
					case TypeCode.UInt16:
					case TypeCode.Int32:
					case TypeCode.UInt32:
					case TypeCode.Int64:
					case TypeCode.UInt64:
					case TypeCode.Single:
					case TypeCode.Double:
					case TypeCode.Decimal:
						return (int) TextAlignment.Right;
				}

				return (int) TextAlignment.Left;
			}

			protected override void OnDisposed()
			{
				// The base class creates LocalStopwatch only when the log is enabled, so this
				// early return also keeps the Elapsed read below off a null stopwatch.
				if (!Log.IsEnabled())
				{
					return;
				}

				var rowCount = RowCount;
				var count    = TableLogging?.Count ?? 0;
				var builder1 = new StringBuilder();
				builder1.Append($@"{rowCount} Rows");

				// Example: five rows read with MaxRows 2 gives "5 Rows (only first 2 logged).
				// Reading time: …".
				if (rowCount > count)
				{
					if (count > 0)
					{
						builder1.Append($@" (only first {count} logged)");
					}
					else
					{
						builder1.Append($@" (0 logged)");
					}
				}

				builder1.Append('.');
				builder1.Append($@" Reading time: {LocalStopwatch.Elapsed}");
				var total = builder1.ToString();

				var rows = new StringBuilder();
				rows.Append($@"/* {total}");

				if (count > 0)
				{
					rows.AppendLine();
					TableLogging?.Write(rows);

					// With more than ten logged rows, the summary line is repeated after the table
					// so it appears at both ends of a long block.
					if (count > 10)
					{
						rows.AppendLine().Append(total);
					}
				}

				rows.Append(@" */");

				Log.Print(rows.ToString());
			}
		}

		public LoggingDataReader(IDataReader reader, LogWriter log, int? maxRows = null, string timerName = null)
		{
			DataReader = reader ?? throw new ArgumentNullException(nameof(reader));
			// A null log makes the StopwatchLogging constructor throw ArgumentNullException.
			Log        = new (log, maxRows, timerName);
		}

		internal IDataReader DataReader { get; }

		private Logging Log { get; }

		/// <summary>
		/// Each member below calls Log.Start before and Log.Stop after the inner call, so time
		/// spent in the wrapped reader adds to the stopwatches.
		/// </summary>
		int IDataReader.Depth
		{
			get
			{
				Log.Start();
				var value = DataReader.Depth;
				Log.Stop();

				return value;
			}
		}

		bool IDataReader.IsClosed
		{
			get
			{
				Log.Start();
				bool value = DataReader.IsClosed;
				Log.Stop();

				return value;
			}
		}

		int IDataReader.RecordsAffected
		{
			get
			{
				Log.Start();
				int value = DataReader.RecordsAffected;
				Log.Stop();

				return value;
			}
		}

		/// <summary>
		/// Close is timed like the other members but does not end the logging; the summary is
		/// printed only from Dispose.
		/// </summary>
		void IDataReader.Close()
		{
			Log.Start();
			DataReader.Close();
			Log.Stop();
		}

		DataTable IDataReader.GetSchemaTable()
		{
			Log.Start();
			var value = DataReader.GetSchemaTable();
			Log.Stop();

			return value;
		}

		bool IDataReader.NextResult()
		{
			Log.Start();
			var value = DataReader.NextResult();
			Log.Stop();

			return value;
		}

		bool IDataReader.Read()
		{
			Log.Start();
			var value = DataReader.Read();
			Log.Stop();

			if (value)
			{
				// Passing this wrapper, not the inner reader, routes the field reads done for
				// logging through the timed members. Those reads therefore add to the measured
				// reading time.
				Log.Write(this);
			}

			return value;
		}

		object IDataRecord.this[string name]
		{
			get
			{
				Log.Start();
				var value = ((IDataRecord) DataReader)[name];
				Log.Stop();

				return value;
			}
		}

		object IDataRecord.this[int i]
		{
			get
			{
				Log.Start();
				object value = ((IDataRecord) DataReader)[i];
				Log.Stop();

				return value;
			}
		}

		int IDataRecord.FieldCount
		{
			get
			{
				Log.Start();
				int value = DataReader.FieldCount;
				Log.Stop();

				return value;
			}
		}

		string IDataRecord.GetName(int i)
		{
			Log.Start();
			var value = DataReader.GetName(i);
			Log.Stop();

			return value;
		}

		int IDataRecord.GetOrdinal(string name)
		{
			Log.Start();
			int value = DataReader.GetOrdinal(name);
			Log.Stop();

			return value;
		}

		string IDataRecord.GetDataTypeName(int i)
		{
			Log.Start();
			var value = DataReader.GetDataTypeName(i);
			Log.Stop();

			return value;
		}

		Type IDataRecord.GetFieldType(int i)
		{
			Log.Start();
			var value = DataReader.GetFieldType(i);
			Log.Stop();

			return value;
		}

		bool IDataRecord.IsDBNull(int i)
		{
			Log.Start();
			bool value = DataReader.IsDBNull(i);
			Log.Stop();

			return value;
		}

		object IDataRecord.GetValue(int i)
		{
			Log.Start();
			var value = DataReader.GetValue(i);
			Log.Stop();

			return value;
		}

		int IDataRecord.GetValues(object[] values)
		{
			Log.Start();
			int value = DataReader.GetValues(values);
			Log.Stop();

			return value;
		}

		bool IDataRecord.GetBoolean(int i)
		{
			Log.Start();
			var value = DataReader.GetBoolean(i);
			Log.Stop();

			return value;
		}

		byte IDataRecord.GetByte(int i)
		{
			Log.Start();
			var value = DataReader.GetByte(i);
			Log.Stop();

			return value;
		}

		long IDataRecord.GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			Log.Start();
			long value = DataReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
			Log.Stop();

			return value;
		}

		char IDataRecord.GetChar(int i)
		{
			Log.Start();
			var value = DataReader.GetChar(i);
			Log.Stop();

			return value;
		}

		long IDataRecord.GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			Log.Start();
			long value = DataReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
			Log.Stop();

			return value;
		}

		Guid IDataRecord.GetGuid(int i)
		{
			Log.Start();
			var value = DataReader.GetGuid(i);
			Log.Stop();

			return value;
		}

		short IDataRecord.GetInt16(int i)
		{
			Log.Start();
			var value = DataReader.GetInt16(i);
			Log.Stop();

			return value;
		}

		int IDataRecord.GetInt32(int i)
		{
			Log.Start();
			var value = DataReader.GetInt32(i);
			Log.Stop();

			return value;
		}

		long IDataRecord.GetInt64(int i)
		{
			Log.Start();
			var value = DataReader.GetInt64(i);
			Log.Stop();

			return value;
		}

		float IDataRecord.GetFloat(int i)
		{
			Log.Start();
			var value = DataReader.GetFloat(i);
			Log.Stop();

			return value;
		}

		double IDataRecord.GetDouble(int i)
		{
			Log.Start();
			var value = DataReader.GetDouble(i);
			Log.Stop();

			return value;
		}

		string IDataRecord.GetString(int i)
		{
			Log.Start();
			var value = DataReader.GetString(i);
			Log.Stop();

			return value;
		}

		decimal IDataRecord.GetDecimal(int i)
		{
			Log.Start();
			var value = DataReader.GetDecimal(i);
			Log.Stop();

			return value;
		}

		DateTime IDataRecord.GetDateTime(int i)
		{
			Log.Start();
			var value = DataReader.GetDateTime(i);
			Log.Stop();

			return value;
		}

		IDataReader IDataRecord.GetData(int i)
		{
			Log.Start();
			var value = DataReader.GetData(i);
			Log.Stop();

			// The nested reader gets its own wrapper with the same log, row limit and timer name.
			// It keeps a separate table and prints its own summary when disposed.
			return new LoggingDataReader(value, Log.Log, Log.MaxRows, Log.TimerName);
		}

		public void Dispose()
		{
			// The inner reader is disposed before Log. Log.Dispose then stops the stopwatches and
			// calls OnDisposed, which prints the summary.
			DataReader.Dispose();
			Log.Dispose();
		}
	}
}
