/*
 * Turns a ResultTable into display rows of CellData, using ReaderParameters to map each value
 * column to its series and each drill-down to a scope cell. GetRows passes every table row through
 * GetRow. When the parameters ask for sub-aggregations, it also adds one extra row per
 * AggregationKind found in the cells' SubAggregations. Those extra rows wait on a stack while the
 * drill-down goes deeper and are released when it climbs back, so a group's aggregate rows follow
 * its child rows. GetSubAggregations applies the same building to the table's total cells alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataProcessing
{
	public sealed class DataRowsBuilder : IDataRowBuilder
	{
		public DataRowsBuilder(ReaderParameters parameters)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}
			this.Parameters = parameters;
		}

		private ReaderParameters Parameters { get; }

		public List<RowData> GetRows(ResultTable table)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			return this.GetRowsInternal(table).ToList<RowData>();
		}

		public RowData GetRow(ResultRow row, ResultTable table)
		{
			if (row == null)
			{
				throw new ArgumentNullException("row");
			}
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			// The position of each value selects its column in Parameters.Series, so Series needs
			// at least as many entries as the row has values.
			List<CellData> scopeCells = (from item in row.DrillDowns
			select this.GetDrillDownCell(item)).ToList<CellData>();
			List<CellData> cells = row.Values.Select((value, index) => this.GetValueCell(value, row, table, index)).ToList<CellData>();
			return new RowData
			{
				ScopeCells = scopeCells,
				Cells = cells
			};
		}

		public List<RowData> GetSubAggregations(ResultTable table)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			// Wraps the total cells in a ResultRow with a null drill-down argument so GetRow can
			// build the main row that serves as the template for the aggregate cells.
			ResultRow row = new ResultRow(null, table.TotalCells, false);
			RowData mainRow = this.GetRow(row, table);
			if (!this.Parameters.HasSubAggregations())
			{
				return new List<RowData>();
			}
			return DataRowsBuilder.GetSubAggergations(row, table, mainRow).ToList<RowData>();
		}

		/// <summary>
		/// This is an iterator, so its argument check only runs on first enumeration; GetRows
		/// forces that at once with ToList.
		/// </summary>
		private IEnumerable<RowData> GetRowsInternal(ResultTable table)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			bool hasSubAggregations = this.Parameters.HasSubAggregations();
			// Each stack entry holds the aggregate rows of one row; last is the previous row's
			// drill-down depth, null before the first row.
			Stack<List<RowData>> stack = new Stack<List<RowData>>();
			int? last = null;
			foreach (ResultRow row in table.Rows)
			{
				// One pending group is released per level climbed. Example with two drill-down
				// levels and rows A(1), A/x(2), A/y(2), B(1), B/z(2): A's aggregates are pushed at
				// A and popped when B arrives (2 - 1 = 1 pop), before B is yielded. B's aggregates
				// are pushed and then flushed at the end.
				if (this.IsSubAggregationWriteable(row, hasSubAggregations, last) && Sequence.Any<List<RowData>>(stack))
				{
					int count = last.GetValueOrDefault() - row.DrillDowns.Count;
					for (int i = 0; i < count; i++)
					{
						List<RowData> items = stack.Pop();
						foreach (RowData item in items)
						{
							yield return item;
						}
					}
				}
				RowData mainRow = this.GetRow(row, table);
				yield return mainRow;
				if (this.IsSubAggregationReady(row, hasSubAggregations, last))
				{
					List<RowData> subAggergations = DataRowsBuilder.GetSubAggergations(row, table, mainRow);
					stack.Push(subAggergations);
				}
				last = new int?(row.DrillDowns.Count);
			}
			while (stack.Count > 0)
			{
				List<RowData> pendingRows = stack.Pop();
				foreach (RowData pendingRow in pendingRows)
				{
					yield return pendingRow;
				}
			}
		}

		/// <summary>
		/// True when the previous row was deeper than this one; with no previous row it returns
		/// true, but the pop count then comes out negative and nothing is popped.
		/// </summary>
		private bool IsSubAggregationWriteable(ResultRow item, bool hasSubAggregations, int? last)
		{
			if (!hasSubAggregations)
			{
				return false;
			}
			if (last != null)
			{
				return last.GetValueOrDefault() > item.DrillDowns.Count;
			}
			return true;
		}

		/// <summary>
		/// Example with two parameter drill-downs: a depth-1 row after a depth-2 row is ready, a
		/// depth-2 row never is, and a depth-1 row right after another depth-1 row is not.
		/// </summary>
		private bool IsSubAggregationReady(ResultRow item, bool hasSubAggregations, int? last)
		{
			if (!hasSubAggregations)
			{
				return false;
			}
			int count = item.DrillDowns.Count;
			return !(last.GetValueOrDefault() == count & last != null) && item.DrillDowns.Count != this.Parameters.DrillDowns.Count;
		}

		private static List<RowData> GetSubAggergations(ResultRow row, ResultTable table, RowData mainRow)
		{
			if (row == null)
			{
				throw new ArgumentNullException("row");
			}
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			if (mainRow == null)
			{
				throw new ArgumentNullException("mainRow");
			}
			// Sorting by AggregationKind fixes the order of the produced rows; each array slot
			// lines up with a column of the main row.
			SortedDictionary<AggregationKind, CellData[]> cellsByKind = new SortedDictionary<AggregationKind, CellData[]>();
			for (int i = 0; i < row.Values.Count; i++)
			{
				ResultCell value = row.Values[i];
				CellData main = mainRow.Cells[i];
				foreach (KeyValuePair<AggregationKind, object> subAggregation in value.SubAggregations)
				{
					CellData subAggergationCell = DataRowsBuilder.GetSubAggergationCell(main, subAggregation.Value);
					DataRowsBuilder.AddSubAggregationCell(cellsByKind, subAggregation.Key, subAggergationCell, i, mainRow.Cells.Count);
				}
			}
			// Aggregate rows repeat the main row's scope cells plus one blank cell, so they carry
			// one more scope cell than the row they summarize.
			List<CellData> scopes = mainRow.ScopeCells.Append(new CellData()).ToList<CellData>();
			// A column lacking a kind leaves a null slot that becomes a fake cell. For example, if
			// column 0 has Sum and Average and column 1 only Sum, the Average row gets a fake cell
			// in column 1.
			return cellsByKind
				.Select(pair => (pair: pair, items: pair.Value.Select((item, index) => item ?? DataRowsBuilder.CreateFakeCell(mainRow.Cells[index])).ToList<CellData>()))
				.Select(a => (entry: a, mode: DataRowsBuilder.AggregationMode(a.pair.Key)))
				.Select(a => new RowData
				{
					ScopeCells = scopes,
					Cells = a.entry.items,
					AggregationMode = a.mode
				}).ToList<RowData>();
		}

		private static void AddSubAggregationCell(SortedDictionary<AggregationKind, CellData[]> dictionary, AggregationKind kind, CellData value, int index, int cellCount)
		{
			CellData[] cells;
			if (!dictionary.TryGetValue(kind, out cells))
			{
				cells = new CellData[cellCount];
				dictionary[kind] = cells;
			}
			cells[index] = value;
		}

		/// <summary>
		/// Only the value is new; fakeness, interval and metric id come from the column's main
		/// cell, and the formatted value serves as both Id and Value.
		/// </summary>
		private static CellData GetSubAggergationCell(CellData main, object value)
		{
			if (main == null)
			{
				throw new ArgumentNullException("main");
			}
			string formattedValue = ValueFormatAssistant.FormatValueByDefault(value);
			return new CellData
			{
				RawResult = value,
				Id = formattedValue,
				Value = formattedValue,
				Fake = main.Fake,
				Interval = main.Interval,
				MetricId = main.MetricId
			};
		}

		/// <summary>
		/// A kind with no matching mode throws, which aborts the whole aggregate list.
		/// </summary>
		private static ESubAggregationMode AggregationMode(AggregationKind kind)
		{
			switch (kind)
			{
			case AggregationKind.Average:
				return ESubAggregationMode.Average;
			case AggregationKind.StdDev:
				return ESubAggregationMode.StdDev;
			case AggregationKind.Count:
				return ESubAggregationMode.Count;
			case AggregationKind.Sum:
				return ESubAggregationMode.Sum;
			case AggregationKind.Min:
				return ESubAggregationMode.Min;
			case AggregationKind.Max:
				return ESubAggregationMode.Max;
			case AggregationKind.Spread:
				return ESubAggregationMode.Spread;
			default:
				throw new ArgumentOutOfRangeException("kind");
			}
		}

		private CellData GetValueCell(ResultCell value, ResultRow row, ResultTable table, int columnIndex)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			ColumnAggregation columnAggregation = this.Parameters.Series[columnIndex];
			Guid objectId = columnAggregation.ObjectId.Id;
			// A metric-group column on a one-level "Metric Name" drill-down takes the id of the
			// member whose Title equals the row's drill-down value, keeping the group's id when
			// none matches.
			if (columnAggregation.IsMetricGroup && row.DrillDowns.Count == 1 && this.Parameters.DrillDowns[0].Name == "Metric Name")
			{
				MetricGroupColumn metricGroupColumn = (MetricGroupColumn)columnAggregation;
				string metricName = (string)row.DrillDowns[0].Value;
				ColumnAggregation columnAggregation2 = (from item in metricGroupColumn.Metrics
				where item.Title == metricName
				select item).FirstOrDefault<ColumnAggregation>();
				objectId = ((columnAggregation2 != null) ? columnAggregation2.ObjectId.Id : objectId);
			}
			return new CellData
			{
				RawResult = value.Value,
				RawValue = value.Translation,
				Id = DataRowsBuilder.FormatValue(value.Value),
				Value = DataRowsBuilder.FormatValue(value.Result()),
				Fake = columnAggregation.Fake,
				Interval = row.OriginalInterval(table, this.Parameters, columnIndex),
				MetricId = objectId
			};
		}

		private CellData GetDrillDownCell(ResultDrillDown drillDown)
		{
			if (drillDown == null)
			{
				throw new ArgumentNullException("drillDown");
			}
			CellData cellData;
			// Plain drill-downs also get their formatted value as DrillId; timed ones use their
			// interval's string form, a null second argument and no DrillId.
			if (!drillDown.IsTimed)
			{
				cellData = new CellData(DataRowsBuilder.FormatValue(drillDown.Value), DataRowsBuilder.FormatValue(drillDown.Result()), drillDown.Value);
				cellData.DrillId = DataRowsBuilder.FormatValue(drillDown.Value);
			}
			else
			{
				cellData = new CellData(drillDown.Interval(this.Parameters).ToString(), null, drillDown.Interval(this.Parameters));
			}
			cellData.RawValue = drillDown.Translation;
			return cellData;
		}

		private static string FormatValue(object value)
		{
			return ValueFormatAssistant.FormatValueByDefault(value);
		}

		/// <summary>
		/// Placeholder that keeps the metric id and interval of its column but is marked fake.
		/// </summary>
		private static CellData CreateFakeCell(CellData source)
		{
			return new CellData
			{
				MetricId = source.MetricId,
				Fake = true,
				Interval = source.Interval
			};
		}
	}
}
