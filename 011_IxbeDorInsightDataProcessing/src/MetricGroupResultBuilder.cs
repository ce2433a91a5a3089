using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// Collects report rows keyed by drill-down results, plus one totals row, then lays every row
	/// out against the full column list in Build.
	/// </summary>
	public sealed class MetricGroupResultBuilder
	{
		private readonly Dictionary<string, RowDesciption> Rows = new Dictionary<string, RowDesciption>();
		private readonly Func<IList<ResultDrillDown>, string> RowKey = delegate (IList<ResultDrillDown> drillDowns) // Couldn't use a method group here. It will create new instance of delegate everywhere where method is used.
		{
			// Because of issues with round-off caused by alignment of time intervals we need to use result as key instead of actual date-time value
			// in order to compare multi-select drill downs between metric groups and the dimensional metrics.  Also fixes scaling issues for time-of-day
			// and day-of-week date ranges.
			List<string> results = drillDowns.Select((item) => Convert.ToString(item.Result()) ?? string.Empty).ToList();

			return results.All(string.IsNullOrEmpty) ? string.Empty : string.Concat(results.Select((item) => item.Length + ":" + item));
		};

		public MetricGroupResultBuilder(ReaderParameters parameters)
		{
			if (parameters == null) throw new ArgumentNullException("parameters");

			Parameters = parameters;
			Totals = new RowDesciption(Parameters);
		}

		public ReaderParameters Parameters { get; }
		private RowDesciption Totals { get; }
		private void AddResult(IList<ColumnAggregation> columns, ResultRow result)
		{
			if (columns == null) throw new ArgumentNullException("columns");
			if (result == null) throw new ArgumentNullException("result");
			// Columns and values are matched by position, so the counts must agree.
			if (columns.Count != result.Values.Count) throw new ArgumentException("The number of rows does not match the number of results.");

			// An empty key means the row has no drill-down values; each column's value then
			// becomes its own row keyed and labelled by the column title.
			string key = RowKey(result.DrillDowns);

			if (!string.IsNullOrEmpty(key))
			{
				RowDesciption description = GetRowDescription(result, key);

				for (int i = 0; i < result.Values.Count; i++)
				{
					ColumnAggregation column = columns[i];

					// Translation-table columns get no cell here; GetRow later fills them with
					// ResultCell.Empty.
					if (column.IsTranslationTable()) continue;

					description.Results[column] = result.Values[i];
				}
			}
			else
				for (int i = 0; i < columns.Count; i++)
				{
					ColumnAggregation column = columns[i];

					if (column.IsTranslationTable()) continue;

					key = column.Title;

					RowDesciption description = Rows.GetValueOrDefault(key);

					if (description == null)
					{
						description = new RowDesciption(Parameters, new[] { new ResultDrillDown(key, null) });
						Rows[key] = description;
					}

					description.Results[column] = result.Values[i];
				}
		}

		private void AddResult(ColumnAggregation column, ResultRow result)
		{
			if (column == null) throw new ArgumentNullException("column");
			if (result == null) throw new ArgumentNullException("result");

			// Each transposed row carries one drill-down (the metric title) and one value, so the
			// first cell is the whole result for this column.
			RowDesciption totals = GetRowDescription(result);
			ResultCell totalCell = result.Values.FirstOrDefault();

			if (totalCell != null) totals.Results[column] = totalCell;
		}

		private RowDesciption GetRowDescription(ResultRow result, string key = null)
		{
			if (result == null) throw new ArgumentNullException("result");

			key = key ?? RowKey(result.DrillDowns);

			RowDesciption description = Rows.GetValueOrDefault(key);

			// The first result seen for a key fixes that row's drill-downs; later results with the
			// same key only add cells.
			if (description == null) Rows[key] = description = new RowDesciption(Parameters, result.DrillDowns);

			return description;
		}

		private static ResultTable Transpose(ResultTable result, MetricGroupColumn metricGroupColumn)
		{
			if (result == null) throw new ArgumentNullException("result");
			if (metricGroupColumn == null) throw new ArgumentNullException("metricGroupColumn");

			// There are cases in which drilling down on the users table returns
			// no result -- in this case the result comes back completely empty, even the column header.

			if (result.Rows.Count == 0) return new ResultTable(null, null);

			// All drill-downs are in the row key and columns are a distinct list -- transpose result rows.
			List<ResultRow> rows = new List<ResultRow>();
			// Single throws unless the group query returned exactly one row; each of its values
			// belongs to one metric of the group.
			ItemCollection<ResultCell> results = result.Rows.Single().Values;

			// No rows from the drill down equates to no data.
			if (results.Count == 0) return new ResultTable(null, null);

			// Values pair with metrics by position, so value i becomes the row titled by metric i.
			if (results.Count != metricGroupColumn.Metrics.Count)
			{
				throw new ArgumentException("The number of columns does not match the number of results.");
			}

			for (int i = 0; i < results.Count; i++)
			{
				ResultDrillDown drillDown = new ResultDrillDown(metricGroupColumn.Metrics[i].Title, null);
				ResultRow row = new ResultRow(new[] { drillDown }, new[] { results[i] }); ;

				rows.Add(row);
			}

			return new ResultTable(rows);
		}

		private void AddTotal(ColumnAggregation column, ResultCell totalCell)
		{
			if (column == null) throw new ArgumentNullException("column");

			if (totalCell != null) Totals.Results[column] = totalCell;
		}

		public ResultTable Build(IList<ColumnAggregation> columns, ResultTable metrics, IDictionary<MetricGroupColumn, ResultTable> groups, Project project)
		{
			if (columns == null) throw new ArgumentNullException("columns");
			if (metrics == null) throw new ArgumentNullException("metrics");
			if (groups == null) throw new ArgumentNullException("groups");

			// Start with our MetricGroup columns, which were sent as dimensional grouping placeholders in the MetricGroup.
			// The response for them is identical to the top row(s) of the response for sending those columns as a normal transform.
			foreach (KeyValuePair<MetricGroupColumn, ResultTable> item in from item in groups
																		 select Pair.Create(item.Key, Transpose(item.Value, item.Key)))
			{
				foreach (ResultRow result in item.Value.Rows)
				{
					AddResult(item.Key, result);
				}

				// SingleOrDefault throws if a group table has more than one total cell; an empty
				// table gives null, which AddTotal skips.
				AddTotal(item.Key, item.Value.TotalCells.SingleOrDefault());
			}

			// Dimensional columns only supply values for MetricGroup columns.
			List<ColumnAggregation> otherColumns = columns.Where((c) => !c.IsMetricGroup).ToList();

			// Now add our assorted rows for regular dimensional columns (which look almost the same as the MetricGroup columns, but link to data instead of making dynamic aggregates)
			foreach (ResultRow result in metrics.Rows)
			{
				AddResult(otherColumns, result);
			}

			// Totals are weird.  They have WHERE/GROUP BY clauses, but lack SELECT.
			for (int i = 0; i < metrics.TotalCells.Count; i++)
			{
				// Assumes the total cells are in the same order as otherColumns and no more
				// numerous.
				AddTotal(otherColumns[i], metrics.TotalCells[i]);
			}

			// We've built several quasi-tables, stitch these together into a somewhat cohesive whole.
			IEnumerable<ResultRow> rows = Rows.Select((r) => r.Value.GetRow(columns));
			ResultRow totals = Totals.GetRow(columns);

			ItemCollection<ResultCell> cells = totals.Values;
			ResultTable table = new ResultTable(rows, cells, null);
			// Never less than the rows actually built; a larger count from the dimensional query
			// is kept for paging.
			table.TotalRowCount = (!metrics.TotalRowCount.HasValue) ? table.Rows.Count : Math.Max(metrics.TotalRowCount.Value, table.Rows.Count);

			return table;
		}

		/// <summary>
		/// This inserts "Null" results for MetricGroup columns which actually reference other dimensions and therefore need no data.
		/// At this point pages are processed by columns rather than single values, so we don't care how they're split -- that's up to the caller.
		/// </summary>
		/// <remarks>MODIFIES RESULT PARAMETER!</remarks>
		public void InsertFakeMgResults(IList<ColumnAggregation> columns, ResultTable result)
		{
			// Null input is ignored rather than rejected, unlike Build.
			if (columns == null || result == null) return;
			// Indexes come in ascending column order, so each insert lands at its final position
			// once earlier fake cells are in place; e.g. fakes at 1 and 3 turn [a,b] into
			// [a,_,b,_].
			List<int> fakeIndexes = columns.Indexed().Where((column) => column.Key.Fake && column.Key.IsMetricGroup).Select((item) => item.Value).ToList();
			// One shared cell instance is inserted at every fake position in every row and in the
			// totals.
			ResultCell emptyCell = new ResultCell();

			void InsertCells(IList<ResultCell> values)
			{
				foreach (int index in fakeIndexes)
				{
					values.Insert(index, emptyCell);
				}
			}

			foreach (ResultRow row in result.Rows)
			{
				InsertCells(row.Values);
			}

			InsertCells(result.TotalCells);
		}

		private sealed class RowDesciption
		{
			public RowDesciption(ReaderParameters parameters, IList<ResultDrillDown> drillDowns = null)
			{
				if (parameters == null) throw new ArgumentNullException("parameters");

				Results = new Dictionary<ColumnAggregation, ResultCell>();
				DrillDowns = drillDowns.ToReadOnlyList();

				ResultDrillDown @interval = DrillDowns.FirstOrDefault((item) => item.IsTimed);

				// Called for the side effect of caching the interval while the parameters are at
				// hand.
				if (@interval != null) @interval.Interval(parameters); // this caches the interval for the generator.  Otherwise it's in the wrong time zone.
				else Common.TypeUtils.DateTimeInterval.Infinity();
			}

			public IDictionary<ColumnAggregation, ResultCell> Results { get; private set; }
			public System.Collections.ObjectModel.ReadOnlyCollection<ResultDrillDown> DrillDowns { get; private set; }

			public ResultRow GetRow(IEnumerable<ColumnAggregation> fullSet)
			{
				if (fullSet == null) throw new ArgumentNullException("fullSet");

				// Columns with no stored cell get ResultCell.Empty so every row has the same width
				// as fullSet.
				IEnumerable<ResultCell> cells = fullSet.Select((item) => Results.GetValueOrDefault(item, ResultCell.Empty));
				ResultRow row = new ResultRow(DrillDowns, cells, false);

				return row;
			}
		}
	}
}
