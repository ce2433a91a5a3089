/*
 * Post-processes query result rows in place. It adds secondary orderings by a drill-down and fills
 * absent series and drill-down values. Fills are either fixed (zero or a configured value) or
 * derived from neighbouring rows by linear interpolation or by carrying the last value. Neighbours
 * are found by GetPreviusResult, GetNextResult and FindResult, which only accept rows whose
 * drill-downs match from a scope index onward. GetSeriesWithAbsent chooses which series a pass
 * touches and the type each filled value is converted to. JoinSubAggregations merges
 * sub-aggregation row sets into the matching result sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
	public static partial class ResultProcessing
	{
		/// <summary>
		/// Appends a ThenBy step to an already ordered sequence and returns the source unchanged
		/// when the drill-down has no sort option. The key is chosen in this order: the
		/// drill-down's Result text (non-timed, by translation), its Time (timed), its Value text
		/// (no order-by series), or the order-by series cell.
		/// </summary>
		private static IOrderedEnumerable<ResultRow> ApplySort(IOrderedEnumerable<ResultRow> source, DrillDownKey drillDownKey,
			ICollection<DrillDownKey> drillDowns, ObjectQueryParameters parameters)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (drillDowns == null)
				throw new ArgumentNullException("drillDowns");
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			QueryDrillDown drillDown =
				parameters.DrillDowns[drillDownKey];

			SortOptions? sortOptions = parameters.OrderBy.GetValueOrNull(drillDown);
			QuerySeries orderBySeries = parameters.OrderBySeries.GetValueOrDefault(drillDownKey);

			if (!sortOptions.HasValue)
				return source;

			// Position of this drill-down inside each row's DrillDowns, used by every key selector
			// below.
			int indexScope = drillDowns.IndexOf(drillDownKey);
			if (!drillDownKey.IsTimed && sortOptions.Value.ByTranslation)
			{
				return GetSortKeyFunc<string>(drillDownKey, parameters)(source, kr => (kr.DrillDowns[indexScope].Result() ?? string.Empty).ToString());
			}

			if (drillDownKey.IsTimed)
			{
				return GetSortKeyFunc<DateTime>(drillDownKey, parameters)(source, row => row.DrillDowns[indexScope].Time ?? Common.TypeUtils.DateTimeInterval.InfinityFrom);
			}

			if (orderBySeries == null)
			{
				return GetSortKeyFunc<string>(drillDownKey, parameters)(source, row => (row.DrillDowns[indexScope].Value ?? string.Empty).ToString());
			}

			// The series column is found by reference identity, so the order-by series must be the
			// same instance held in Serieses.
			int sortIndex = parameters.Serieses.IndexOf(rc => ReferenceEquals(rc, orderBySeries));

			// Only the first non-null cell decides the key type. The selectors cast directly, so
			// every non-null cell in that column must share that type. Nulls become
			// double.MinValue, int.MinValue or false, which sort lowest when ascending.
			ResultRow found =
				source.FirstOrDefault(row => row.Values[sortIndex].Result() != null);

			if (found != null)
			{
				object value =
					found.Values[sortIndex].Result();

				if (value is double)
				{
					return GetSortKeyFunc<double>(drillDownKey, parameters)(source,
						row => (double)(row.Values[sortIndex].Result() ?? double.MinValue));
				}

				if (value is int)
				{
					return GetSortKeyFunc<int>(drillDownKey, parameters)(source,
						row => (int)(row.Values[sortIndex].Result() ?? int.MinValue));
				}

				if (value is bool)
				{
					return GetSortKeyFunc<bool>(drillDownKey, parameters)(source,
						row => (bool)(row.Values[sortIndex].Result() ?? false));
				}

				if (value is DateTime)
				{
					return GetSortKeyFunc<DateTime>(drillDownKey, parameters)(source,
						row => (DateTime)(row.Values[sortIndex].Result() ?? Common.TypeUtils.DateTimeInterval.InfinityFrom));
				}
			}

			// Used when the column holds no non-null value or an unhandled type. The key is text,
			// so numbers order as strings: "10" sorts before "9".
			return
				GetSortKeyFunc<string>(drillDownKey, parameters)(source,
					row => (row.Values[sortIndex].Result() ?? string.Empty).ToString());
		}

		/// <summary>
		/// Builds a function that adds ThenBy or ThenByDescending to an ordered sequence. It
		/// rereads the drill-down's sort option and yields an identity function when there is none.
		/// </summary>
		private static Func<IOrderedEnumerable<ResultRow>, Func<ResultRow, T>, IOrderedEnumerable<ResultRow>> GetSortKeyFunc<T>(DrillDownKey drillDownKey, ObjectQueryParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			QueryDrillDown drillDown =
				parameters.DrillDowns[drillDownKey];

			SortOptions? sort = parameters.OrderBy.GetValueOrNull(drillDown);
			if (!sort.HasValue)
			{
				return (items, selector) => items;
			}

			return (items, selector) => sort.Value.IsAscending
				? items.ThenBy(selector)
				: items.ThenByDescending(selector);
		}

		/// <summary>
		/// Replaces each null or empty-string cell of a series set to Zero or FixedValue with a new
		/// cell holding the converted value. The new cell's other constructor arguments are null.
		/// If no series uses these fill types, rows are left untouched.
		/// </summary>
		internal static void ApplyFixedValues(KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> resultSet, ResultProcessingParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			List<Tuple<QuerySeries, int, MetadataType, bool>> seriesWithAbsent =
				GetSeriesWithAbsent(resultSet, parameters, item => item == EAbsentValuesFillType.FixedValue || item == EAbsentValuesFillType.Zero);
			
			if (seriesWithAbsent.Count == 0)
				return;

			foreach (ResultRow row in resultSet.Value)
			{
				foreach (Tuple<QuerySeries, int, MetadataType, bool> series in seriesWithAbsent)
				{
					int currentIndex = series.Item2;
					if(!IsNullOrEmptyString(row.Values[series.Item2].Result()))
						continue;

					MetadataType afterType = series.Item3;
					if (series.Item1.AbsentValuesFillType == EAbsentValuesFillType.Zero)
					{
						object value = Arithmetic.Zero(afterType);
						row.Values[currentIndex] = new ResultCell(value, null, null, null);
					}
					if (series.Item1.AbsentValuesFillType == EAbsentValuesFillType.FixedValue)
					{
						object value = Arithmetic.Typed(series.Item1.AbsentValuesFixedValue, afterType);
						row.Values[currentIndex] = new ResultCell(value, null, null, null);
					}
				}
			}
		}

		/// <summary>
		/// Only null and the empty string count as absent; a numeric zero or false is a present
		/// value.
		/// </summary>
		private static bool IsNullOrEmptyString(object value)
		{
			return value == null || value.Equals(string.Empty);
		}

		/// <summary>
		/// Fills absent cells of Line and LastValue series. Neighbours are searched only among rows
		/// whose drill-downs match from index 1 on, so the first drill-down is the axis being
		/// filled along.
		/// </summary>
		internal static void ApplyAbsentLines(KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> resultSet, ResultProcessingParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			List<Tuple<QuerySeries, int, MetadataType, bool>> seriesWithAbsent =
				GetSeriesWithAbsent(resultSet, parameters, item => item == EAbsentValuesFillType.Line || item == EAbsentValuesFillType.LastValue);

			if (seriesWithAbsent.Count == 0)
				return;

			// With the first drill-down sorted descending, earlier values lie further down the
			// list, so LastValue searches forward instead of backward.
			bool desc = false;
			if (resultSet.Key.Count > 0)
			{
				QueryDrillDown orderedDrilldown =
					parameters.Parameters.DrillDowns[resultSet.Key[0]];

				SortOptions? order =
					parameters.Parameters.OrderBy.GetValueOrNull(orderedDrilldown);

				desc = order.HasValue && order.Value.IsDescending;
			}

			// Rows are walked top to bottom. Interpolation writes whole gaps at once, so later
			// rows in a filled gap are then non-empty and skipped.
			for (int rowIndex = 0; rowIndex < resultSet.Value.Count; rowIndex++)
			{
				ResultRow row = resultSet.Value[rowIndex];

				foreach (Tuple<QuerySeries, int, MetadataType, bool> series in seriesWithAbsent)
				{
					if (!IsNullOrEmptyString(row.Values[series.Item2].Result()))
						continue;

					MetadataType afterType = series.Item3;
					int currentIndex = series.Item2;
					object updated =
						row.Values[currentIndex].Result();

					if (series.Item1.AbsentValuesFillType == EAbsentValuesFillType.Line)
					{
						// Null when no non-null value exists on both sides in the same scope; the
						// cell is then left as it was because continue skips the rewrite below.
						IList<ResultRow> linearRange = GetRangeForLine(rowIndex, currentIndex, 1, resultSet.Value);

						if (linearRange == null)
							continue;

						object lastValue = linearRange[0].Values[currentIndex].Result();
						object nextValue = linearRange[linearRange.Count - 1].Values[currentIndex].Result();

						int currentRangeIndex = linearRange.IndexOf(row);
						// Example: endpoints 10 and 40 over a four-row range (10, null, null, 40).
						// Step is 30 and dstep 10, so the middle rows get 20 and 30. Arithmetic
						// runs in double and is converted back to the series type.
						object step = Arithmetic.Substract(nextValue, lastValue, afterType);

						object stepped = lastValue;

						double dstep = Convert.ToDouble(step) / (linearRange.Count - 1);
						double dstepped = Convert.ToDouble(stepped);

						// Endpoints are never rewritten; only inner rows of the range get
						// interpolated cells.
						for (int itemIndex = 1; itemIndex < linearRange.Count - 1; itemIndex++)
						{
							dstepped += dstep;
							stepped = Arithmetic.Typed(dstepped, afterType);

							linearRange[itemIndex].Values[currentIndex] = new ResultCell(stepped, null, null, null);

							if (itemIndex == currentRangeIndex)
								updated = stepped;
						}
					}
					else if (series.Item1.AbsentValuesFillType == EAbsentValuesFillType.LastValue)
					{
						// Only rows with a non-null value are accepted. If none is found, updated
						// keeps the original absent value.
						int? previous = 
							desc
								? GetNextResult(rowIndex, currentIndex, 1, resultSet.Value, false) 
								: GetPreviusResult(resultSet.Value, rowIndex, currentIndex, 1, false);

						if (previous.HasValue)
						{
							updated = resultSet.Value[previous.Value].Values[currentIndex].Result();
						}
					}

					// The rewrite keeps only the value; the cell's other constructor arguments are
					// null.
					row.Values[currentIndex] = new ResultCell(updated, null, null, null);
				}
			}
		}

		/// <summary>
		/// Returns, for each series passing the filter, the series, its index in Serieses, its type
		/// after filling, and whether filling changes its type. Metadata is resolved against
		/// parameters.Project for any requested id.
		/// </summary>
		private static List<Tuple<QuerySeries, int, MetadataType, bool>> GetSeriesWithAbsent(KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> resultSet, ResultProcessingParameters parameters,
			Func<EAbsentValuesFillType, bool> filter)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (filter == null)
				throw new ArgumentNullException("filter");

			MetadataService metadataService = new MetadataService(id => parameters.Project);

			List<QueryDrillDown> drilldowns =
				resultSet.Key.Select(item => parameters.Parameters.DrillDowns[item]).ToList();

			
			List<Tuple<QuerySeries, int, MetadataType, bool>> series =
				parameters.Parameters.Serieses.Indexed()
					.Where(item => filter(item.Key.AbsentValuesFillType))
					.Select(item => new { item, metadata = metadataService.GetMetadata(parameters.Parameters.SourceId, item.Key.Source.ObjectId) })
					.Select(a => new { a, beforeType = QuerySeriesTypeBuilder.GetTypeBeforeAbsentValue(parameters.Parameters, drilldowns, a.item.Key, a.metadata) })
					.Select(a => new { a, type = QuerySeriesTypeBuilder.GetTypeAfterAbsentValue(parameters.Parameters, drilldowns, a.a.item.Key, a.a.metadata) })
					.Select(a => new { a, absentChangeType = a.a.beforeType != a.type })
					.Select(a => Tuple.Create(a.a.a.a.item.Key, a.a.a.a.item.Value, a.a.type, a.absentChangeType))
					.ToList();

			return series;
		}

		/// <summary>
		/// When the source cell has a Translation, its Value stays first and the new value goes in
		/// the second constructor slot. Otherwise the new value goes first with a null second slot.
		/// Original and SubAggregations carry over in both cases.
		/// </summary>
		private static ResultCell NewCell(object newValue, ResultCell sourceCell)
		{
			if (sourceCell == null)
				throw new ArgumentNullException("sourceCell");

			if (sourceCell.Translation != null)
			{
				return new ResultCell(sourceCell.Value, newValue, sourceCell.Original, sourceCell.SubAggregations);
			}

			return new ResultCell(newValue, null, sourceCell.Original, sourceCell.SubAggregations);
		}

		/// <summary>
		/// Compares drill-downs from startIndex on using the elements' Equals. With startIndex 1,
		/// rows differing only in the first drill-down count as equal.
		/// </summary>
		private static bool ResultEqual(int startIndex, ResultRow first, ResultRow second)
		{
			if (first == null) throw new ArgumentNullException("first");
			if (second == null) throw new ArgumentNullException("second");

			return first.DrillDowns.Skip(startIndex).SequenceEqual(second.DrillDowns.Skip(startIndex));
		}

		/// <summary>
		/// Returns the rows from the previous non-null value to the next one in the same scope,
		/// including every same-scope row between them. Rows of other scopes that are interleaved
		/// in the list are skipped.
		/// </summary>
		private static IList<ResultRow> GetRangeForLine(int curIdx, int valIdx, int scopeStart, IList<ResultRow> rows)
		{
			if (rows == null)
				throw new ArgumentNullException("rows");

			int? prevIdx = GetPreviusResult(rows, curIdx, valIdx, scopeStart);

			if (!prevIdx.HasValue)
				return null;

			int? nextIdx = GetNextResult(curIdx, valIdx, scopeStart, rows);

			if (!nextIdx.HasValue)
				return null;

			List<ResultRow> range =
				new List<ResultRow>
				{
					rows[prevIdx.Value]
				};

			// Each step moves to the next same-scope row regardless of its value (getNull true).
			// The walk stops once it reaches nextIdx, so the last element is the next non-null
			// row.
			while (prevIdx.HasValue && nextIdx.HasValue && prevIdx < nextIdx)
			{
				prevIdx = GetNextResult(prevIdx.Value, valIdx, scopeStart, rows, true);

				ResultRow item =
					rows[prevIdx.Value];

				range.Add(item);
			}

			return range;
		}

		/// <summary>
		/// Scans indices from rowIndex-1 down to 0; for rowIndex 3 the order is 2, 1, 0.
		/// </summary>
		private static int? GetPreviusResult(IList<ResultRow> rows, int rowIndex, int cellIndex, int scopeIndex, bool getNull = false)
		{
			if (rows == null)
				throw new ArgumentNullException("rows");

			ResultRow currentRow =
				rows[rowIndex];

			IEnumerable<int> range =
				Enumerable.Range(0, rowIndex).Reverse();

			return FindResult(rows, currentRow, range, cellIndex, scopeIndex, getNull);
		}

		/// <summary>
		/// Scans from curIdx+1 to the end; for five rows and curIdx 2 the order is 3, 4. The last
		/// row yields an empty range and null.
		/// </summary>
		private static int? GetNextResult(int curIdx, int cellIndex, int scopeIndex, IList<ResultRow> rows, bool getNull = false)
		{
			if (rows == null)
				throw new ArgumentNullException("rows");

			ResultRow currentRow =
				rows[curIdx];

			int next =
				curIdx + 1;

			IEnumerable<int> range =
				Enumerable.Range(next, rows.Count - next);

			return FindResult(rows, currentRow, range, cellIndex, scopeIndex, getNull);
		}

		/// <summary>
		/// Returns the first index, in the given order, whose row matches currentRow from
		/// scopeIndex on and has a non-null value at valueIdx. With getNull the value is not
		/// checked. Returns null when nothing matches.
		/// </summary>
		private static int? FindResult(IList<ResultRow> rows, ResultRow currentRow, IEnumerable<int> indexes, int valueIdx, int scopeIndex, bool getNull = false)
		{
			if (rows == null)
				throw new ArgumentNullException("rows");

			foreach (int index in indexes)
			{
				ResultRow next =
					rows[index];

				if (getNull || next.Values[valueIdx].Result() != null)
				{
					if (ResultEqual(scopeIndex, currentRow, next))
					{
						return index;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Drill-down counterpart of ApplyFixedValues: fills null or empty drill-down Values for
		/// Zero or FixedValue drill-downs. FixedValue uses the type of the fixed value itself,
		/// while Zero uses the dimension's metadata type.
		/// </summary>
		private static void FillEmptyDrillDowns(KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> rows, ObjectQueryParameters parameters, RecordDocument record)
		{

			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (record == null)
				throw new ArgumentNullException("record");

			DimensionMetadataCollection collection =
				MetadataService.GetRecord(record).Dimensions;

			List<Tuple<QueryDrillDown, int, MetadataType>> drillDowns =
				rows.Key
					.Indexed()
					.Select(pair => new { pair, drillDown = parameters.DrillDowns[pair.Key] })
					.Where(a => a.drillDown.AbsentValuesFillType == EAbsentValuesFillType.FixedValue || a.drillDown.AbsentValuesFillType == EAbsentValuesFillType.Zero)
					.Select(a => new { a, dimension = collection[a.drillDown.Key.DimensionId] })
					.Select(a => new { a, afterType = a.a.drillDown.AbsentValuesFillType == EAbsentValuesFillType.FixedValue ? GetFixedValueType(a.a.drillDown.AbsentValuesFixedValue) : a.dimension.Type })  
					.Select(a => Tuple.Create(a.a.a.drillDown, a.a.a.pair.Value, a.afterType))
					.ToList();
			
			if(!drillDowns.Any())
				return;

			foreach (ResultRow row in rows.Value)
			{
				foreach (Tuple<QueryDrillDown,int,MetadataType> drillDown in drillDowns)
				{
					if(!IsNullOrEmptyString(row.DrillDowns[drillDown.Item2].Value))
						continue;

					switch (drillDown.Item1.AbsentValuesFillType)
					{
						case EAbsentValuesFillType.Zero:
							object zero = Arithmetic.Zero(drillDown.Item3);
							row.DrillDowns[drillDown.Item2] = new ResultDrillDown(zero, null);
							break;
						case EAbsentValuesFillType.FixedValue:
							object fixedValue = Arithmetic.Typed(drillDown.Item1.AbsentValuesFixedValue, drillDown.Item3);
							row.DrillDowns[drillDown.Item2] = new ResultDrillDown(fixedValue, null);
							break;
					}
				}
			}

		}

		/// <summary>
		/// Picks source items in the order given by indexes; indexes [2, 0] yield source[2],
		/// source[0], and a repeated index repeats the item.
		/// </summary>
		private static ItemCollection<TItem> SelectByIndex<TItem>(IReadOnlyList<TItem> source, IReadOnlyCollection<int> indexes)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (indexes == null)
				throw new ArgumentNullException("indexes");

			return
				indexes.Select(idx => source[idx]).ToItemCollection();
		}

		/// <summary>
		/// Inverse of SelectByIndex: source[i] is written to result[indexes[i]], so source must
		/// hold at least as many items as indexes.
		/// </summary>
		private static void SetByIndex<TItem>(IList<TItem> result, IReadOnlyList<TItem> source, IReadOnlyList<int> indexes)
		{
			if (result == null)
				throw new ArgumentNullException("result");
			if (source == null)
				throw new ArgumentNullException("source");
			if (indexes == null)
				throw new ArgumentNullException("indexes");

			for (int i = 0; i < indexes.Count; i++)
			{
				int targetIndex = indexes[i];
				result[targetIndex] = source[i];
			}
		}

		/// <summary>
		/// Each sub-aggregation set is joined to the result set under the same key. A key with no
		/// match is ignored, unless it is empty and totals are given. In that case the totals are
		/// wrapped in a single row and joined there.
		/// </summary>
		public static void JoinSubAggregations(IDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> subAggregations, IDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> results, IList<ResultCell> totals = null)
		{
			if (results == null)
				throw new ArgumentNullException("results");

			if (subAggregations == null || subAggregations.Count == 0)
				return;


			foreach (KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> item in subAggregations)
			{
				ItemCollection<ResultRow> r;
				if (results.TryGetValue(item.Key, out r))
					JoinSubAggregations(item.Value, r);
				else
				{
					if (item.Key.Count == 0 && totals != null)
						JoinSubAggregations(item.Value, new[] { new ResultRow(null, totals, false) });
				}
			}
		}
	}
}
