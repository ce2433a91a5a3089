/*
 * Replaces each ranked series value with its percentile rank among the values that share the same
 * parent drill-downs. Create builds one column description per series, and CreateCalculator
 * supplies a calculator for each column. That calculator collects and ranks the values of each row
 * group in AddValues. GetCell then looks up the rank, using the row's drill-downs minus the last
 * one as the group key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
	public sealed class RankCalculation : RankAndSubAggregationCalculation
	{
		private RankCalculation(IReadOnlyList<ColumnInfo> columns, LogWriter log = null) : base(columns, log) { }

		public static RankCalculation Create(ObjectQueryParameters parameters, Project project, LogWriter log = null)
		{
			if(parameters == null)
				throw new ArgumentNullException("parameters");
			if(project == null)
				throw new ArgumentNullException("project");

			var getDimensionMetadata = RankAndSubAggregationCalculation.GetDimensionMetadataFunction(
				parameters, project, QuerySeriesTypeBuilder.GetTypeBeforePercentileRank);

			return new RankCalculation(parameters.Serieses.Indexed().Select(series =>
				ColumnInfo.Create(series.Key, series.Value, getDimensionMetadata(series.Key))).ToReadOnlyList(), log);
		}
		protected override BaseSeriesCalculator CreateCalculator(ColumnInfo column, IEnumerable<IGrouping<ICollection<ResultDrillDown>, ResultRow>> rowGroups, LogWriter log)
		{
			return RankCalculator.CreateCalculator(column, rowGroups, log);
		}

		private sealed class RankCalculator : BaseSeriesCalculator
		{
			/// <summary>
			/// The second base argument is the negation of IsRank. When the calculator is fake, no
			/// values are collected and cells pass through unchanged.
			/// </summary>
			private RankCalculator(ColumnInfo column, LogWriter log = null) : base(column, !column.IsRank, log)
			{
				if(column == null)
					throw new ArgumentNullException("column");

				DimensionComparers = column.DimensionMetadatas.Select(dimension =>
					Pair.Create(dimension.Key, new DimensionComparer(dimension.Value.Type))).ToDictionary().AsReadOnly();
				// Uses a drill-down collection comparer so that the key built in GetCell matches
				// the key stored by AddValues.
				RankedValues = new Dictionary<ICollection<ResultDrillDown>, IReadOnlyDictionary<object, Tuple<int, int, int>>>(ResultDrillDownCollectionComparer);
			}

			private IReadOnlyDictionary<int, DimensionComparer> DimensionComparers { get; set; }
			private IDictionary<ICollection<ResultDrillDown>, IReadOnlyDictionary<object, Tuple<int, int, int>>> RankedValues { get; set; }

			public static RankCalculator CreateCalculator(ColumnInfo column, IEnumerable<IGrouping<ICollection<ResultDrillDown>, ResultRow>> rowGroups, LogWriter log)
			{
				var calculator = new RankCalculator(column, log);
				if(!calculator.IsFake)
					calculator.AddValues(rowGroups);

				return calculator;
			}

			public override void AddValues(IEnumerable<IGrouping<ICollection<ResultDrillDown>, ResultRow>> rowGroups)
			{
				foreach(var item in rowGroups
						.Select(row => new { row, values = row.Select(GetSeriesValue).ToReadOnlyList() })
						.Select(a => new { a, drilldowns = a.row.Key.AsCollection() })
						.Select(a => new { a, ranks = IsFake ? null : CalculateRanks(a.drilldowns.Count, a.a.values) })
						.Select(a => new { DrillDowns = a.a.drilldowns, RankedValues = a.ranks }))
					if(item.RankedValues != null)
						RankedValues.Append(item.DrillDowns, item.RankedValues);
			}
			private IReadOnlyDictionary<object, Tuple<int, int, int>> CalculateRanks(int drillDownCount, IReadOnlyCollection<object> values)
			{
				if(values == null)
					throw new ArgumentNullException("values");
				var ranks = 0;
				var result = new OrderedDictionary<object, Tuple<int, int, int>>();
				// Nulls are removed first, so they get no rank and do not count toward the total.
				values = values.Where(value => value != null).ToReadOnlyList();
				foreach(var group in values
						.GroupBy(value => value)
						.OrderBy(item => item.Key, DimensionComparers[drillDownCount]))
				{
					var size = group.Count();
					// Each distinct value stores the number of values ordered before it, its tie
					// count and the total.
					result.Add(group.Key, Tuple.Create(ranks, size, values.Count));
					ranks += size;
				}
				return result;
			}

			public override ResultCell GetCell(ResultRow row)
			{
				var cell = GetSeriesCell(row);
				if(!IsFake && cell.Value != null)
				{
					var drillDowns = row.DrillDowns.SkipLast(1).AsCollection();
					// Throws if no group was recorded for these drill-downs.
					var rank = RankedValues[drillDowns][cell.Value];
					// Midpoint percentile example: for values 5, 7, 7, 9 in comparer order, 7 maps
					// to (1, 2, 4) and gives 100 * (1 + 0.5 * 2) / 4 = 50, while 5 gives 12.5 and
					// 9 gives 87.5.
					var resultValue = rank.Item3 != 0 ? (100d * (rank.Item1 + 0.5d * rank.Item2)) / rank.Item3 : 0d;
					cell = cell.WithValue(resultValue, true);
				}
				return cell;
			}
			public override ResultCell GetTotalCell(ItemCollection<ResultCell> cells)
			{
				// Totals are not ranked and keep the plain series cell.
				return GetSeriesCell(cells);
			}
		}
	}
}
