using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataProcessing
{
	[SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
	public static class ResultExtensions
	{
		/// <summary>
		/// Returns the interval for the specified drilldown (if temporal).
		/// </summary>
		/// <param name="drillDown">The cell <see cref="ResultDrillDown" />.</param>
		/// <param name="timeCondition">The time condition of the query.</param>
		/// <param name="calendar">The calendar to use.</param>
		/// <returns>A <see cref="DateTimeInterval" /> value representing the drilldown interval.</returns>
		public static DateTimeInterval Interval(this ResultDrillDown drillDown, DateTimeInterval timeCondition, CalendarOptions calendar)
		{
			if(drillDown == null)
				throw new ArgumentNullException("drillDown");
			if(timeCondition == null)
				throw new ArgumentNullException("timeCondition");
			// Only timed drilldowns have an interval; a timed drilldown with a null time maps to
			// an infinite interval.
			if(!drillDown.IsTimed)
				throw new InvalidOperationException("!drillDown.IsTimed");
			if(drillDown.Time == null)
				return DateTimeInterval.Infinity();

			var     frequency = drillDown.Frequency.Value;
			var     start     = drillDown.Time.Value;

			// if time interval start is same as drilldown time then we are
			// at the left boundary, we need to find the interval start
			if(start == timeCondition.From)
				start = start.IntervalStart(frequency, calendar);

			// The bucket is one frequency step long, e.g. a monthly drilldown at the 1st gives a
			// span up to the 1st of the next month.
			var     end       = start.AddInterval(frequency, 1);
			var     interval  = new DateTimeInterval(start, end);

			// return interval only if exact opened intervals do not intersect
			// otherwise truncate interval to time interval
			if(!ExactIntersects(interval, timeCondition)) return interval;
			else                                          return interval.Intersect(timeCondition);
		}

		/// <summary>
		/// Returns the interval for the specified drilldown (if temporal).
		/// </summary>
		/// <param name="drillDown">The cell <see cref="ResultDrillDown" />.</param>
		/// <param name="readerParameters">The <see cref="ReaderParameters" />.</param>
		/// <returns>A <see cref="DateTimeInterval" /> value representing the drilldown interval.</returns>
		public static DateTimeInterval Interval(this ResultDrillDown drillDown, ReaderParameters readerParameters)
		{
			if(readerParameters == null)
				throw new ArgumentNullException("readerParameters");

			return Interval(drillDown, readerParameters.TimeInterval, readerParameters.Calendar);
		}

		/// <summary>
		/// Returns the interval for the specified drilldown (if temporal).
		/// </summary>
		/// <param name="drillDown">The cell <see cref="ResultDrillDown" />.</param>
		/// <param name="parameters">The <see cref="ObjectQueryParameters" />.</param>
		/// <returns>A <see cref="DateTimeInterval" /> value representing the drilldown interval.</returns>
		/// <remarks>You need to make sure the <paramref name="drillDown" /> originated from the CustomIntervalQuery or
		/// GraphQueryObject collections.</remarks>
		public static DateTimeInterval Interval(this ResultDrillDown drillDown, ObjectQueryParameters parameters)
		{
			if(parameters == null)
				throw new ArgumentNullException("parameters");

			DateTimeInterval intervalBasedCondition = parameters.TimeInterval.ToInterval();
			return Interval(drillDown, intervalBasedCondition, parameters.Calendar);
		}

		/// <summary>
		/// Determines wether two <see cref="DateTimeInterval"/> intersects with right opened ('to' value included) boundaries.
		/// </summary>
		/// <param name="first">Interval to check.</param>
		/// <param name="second">Interval to check.</param>
		/// <returns>true if exactly opened intervals intersects; otherwise, false.</returns>
		public static bool ExactIntersects(DateTimeInterval first, DateTimeInterval second)
		{
			bool Check(DateTimeInterval f, DateTimeInterval s)
			{
				// Overlap test with the end of f inside s; run both ways so either interval may be
				// the inner one.
				return f.From < s.To && s.From < f.To && f.To <= s.To;
			}

			// Two null or invalid intervals count as intersecting; one invalid against one valid
			// does not.
			if(first.IsNullOrInvalid())
				return second.IsNullOrInvalid();

			if(second.IsNullOrInvalid())
				return false;

			return Check(first, second) || Check(second, first);
		}

		/// <summary>
		/// Returns translated or original value.
		/// </summary>
		/// <param name="value">The result value.</param>
		/// <returns>Translated or original <see cref="IResultValue.Value"/>.</returns>
		public static object Result(this IResultValue value)
		{
			if(value == null)
				throw new ArgumentNullException("value");

			// Translation wins over Value whenever it is not null, including an empty string.
			return value.Translation ?? value.Value;
		}

		/// <inheritdoc />
		/// <summary>
		/// Returns a <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
		/// </returns>
		internal static string ToString(IResultValue value)
		{
			if(value == null)
				throw new ArgumentNullException("value");

			// Translated values print as "translation (value)" using the invariant culture so logs
			// read the same on every locale.
			object realvalue = value.Value ?? "<Null>";
			if(value.Translation == null)
				return Convert.ToString(realvalue, CultureInfo.InvariantCulture);
			else
				return string.Format(CultureInfo.InvariantCulture, "{1} ({0})", realvalue, value.Translation);
		}

		private static DateTimeInterval IntervalInternal(this ResultRow row, ReaderParameters parameters)
		{
			if(row        == null) throw new ArgumentNullException("row");
			if(parameters == null) throw new ArgumentNullException("parameters");

			// Starting at Year1, the largest frequency, lets any real frequency replace the candidate on the first
			// timed drilldown.
			const ETimeInterval largestTimeInterval = ETimeInterval.Year1;

			var         candidateInterval = null as DateTimeInterval;
			var         candidateFrequency  = largestTimeInterval;

			// first temporal has higher priority
			for(var i = row.DrillDowns.Count - 1; i >= 0; i--)
			{
				var         drilldown = row.DrillDowns[i];
				if(!drilldown.IsTimed) continue;

				var smallest = drilldown.Frequency.Value;
				// Only the finest frequency is kept, so the row interval is the narrowest timed
				// bucket; null when no drilldown is timed.
				if(smallest > candidateFrequency) continue;

				candidateFrequency = smallest;
				candidateInterval = drilldown.Interval(parameters);
			}

			return candidateInterval;
		}

		/// <summary>
		/// Calculates original interval for series aggregation of given query results.
		/// </summary>
		/// <param name="row">The <see cref="ResultRow"/>.</param>
		/// <param name="table">The <see cref="ResultTable"/>.</param>
		/// <param name="parameters">The <see cref="ReaderParameters"/>.</param>
		/// <param name="columnIndex">The index of the query Series.</param>
		public static DateTimeInterval OriginalInterval(this ResultRow row, ResultTable table, ReaderParameters parameters, int columnIndex)
		{
			DateTimeInterval current  = row.IntervalInternal(parameters);
			var      series   = parameters.Series[columnIndex];

			// A row interval is shifted back by the series history shift, e.g. a shift of 1 moves
			// the span one period earlier.
			if(current != null)
				return current.AddInterval( -(series.HistoryIntervalShift));

			// Rows without a timed drilldown fall back to the column's stored interval, then to
			// the query interval.
			return table.ColumnIntervals.GetValueOrDefault(columnIndex, parameters.TimeInterval);
		}

		public static void LogResults(this LogWriter log, ResultTable result, int? maxRows = null, string header = null, params object[] args)
		{
			if(result == null) throw new ArgumentNullException("result");

			// A null log is accepted and does nothing, but the result is still required.
			if(log == null) return;
			if(!String.IsNullOrEmpty(header))
				log.Print(header, args);

			var resultString = ToLogString(result, maxRows);
			log.Print(resultString);
		}

		public static string ToLogString(this ResultTable result, int? maxRows = null)
		{
			if(result == null) throw new ArgumentNullException("result");

			var     builder    = new StringBuilder();
			int?    totalCount = ResultProcessing.CalculateTotalRowsCount(result);
			string  foundRows  = string.Format("Found {0} results:", totalCount);
			builder.AppendLine(foundRows);

			foreach(var partialRows in result.PartialRows)
			{
				builder.AppendFormat("[{0}]", string.Join(", ", partialRows.Key))
				       .AppendLine();
				LogAppend(builder, partialRows.Value, maxRows);
			}

			if(result.Rows.Any())
			{
				// The rows label is printed only when partial groups precede it, to keep the
				// sections apart.
				if(result.PartialRows.Any())
					builder.AppendLine("[<Rows>]");
				LogAppend(builder, result.Rows, maxRows);
			}

			if(result.OtherCells.Any())
			{
				builder.Append("<Other>");
				LogAppend(builder, result.OtherCells);
			}

			if(result.TotalCells.Any())
			{
				builder.Append("<Totals>");
				LogAppend(builder, result.TotalCells);
			}

			return builder.ToString();
		}

		private static void LogAppend(StringBuilder builder, IReadOnlyCollection<ResultRow> results, int? maxRows = null)
		{
			if(builder == null) throw new ArgumentNullException("builder");
			if(results == null) throw new ArgumentNullException("results");

			LogMaxResultsCount(builder, results, maxRows);
			foreach(var result in results.NullableTake(maxRows))
			{
				if(result.DrillDowns.Count == 0)
					builder.Append("<Empty>");
				else
					builder.Append(string.Join(",\t", result.DrillDowns));
				LogAppend(builder, result.Values);
				builder.AppendLine();
			}
		}

		private static void LogAppend(StringBuilder builder, IReadOnlyCollection<ResultCell> results, int? maxRows = null)
		{
			if(builder == null) throw new ArgumentNullException("builder");
			if(results == null) throw new ArgumentNullException("results");

			LogMaxResultsCount(builder, results, maxRows);
			var items  = results.NullableTake(maxRows).Select(item => item.Result());
			var values = string.Join("\t", items);
			builder.Append("\t>>\t")
			       .Append(values);
		}

		private static void LogMaxResultsCount<T>(StringBuilder builder, IReadOnlyCollection<T> items, int? maxRows)
		{
			if(builder == null) throw new ArgumentNullException("builder");
			if(items   == null) throw new ArgumentNullException("items");

			// Lifted comparison: a null maxRows makes it false, so no truncation notice is written
			// when there is no limit.
			if(items.Count > maxRows)
			{
				builder.AppendFormat("First {0} results (total count {1})", maxRows, items.Count)
				       .AppendLine();
			}
		}

		private static IEnumerable<TSource> NullableTake<TSource>(this IEnumerable<TSource> source, int? count)
		{
			if(source == null) throw new ArgumentNullException("source");

			// A null count means no limit; Take is used only when a value is given.
			if(!count.HasValue) return source;
			return source.Take(count.Value);
		}
	}
}
