/*
 * Computes moving-average results by splitting one query into child queries whose series have the
 * moving average removed and whose interval options carry the averaging period instead. Create
 * builds the child parameter sets, turns each into a child task, and keeps the sets so each
 * child's result can later be paired by index with the drill-downs it stands for. CalculateAsync
 * runs the children, then either passes a child's rows through or averages them with
 * MovingAverageCalculation, gathering partial rows and totals into one ResultTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
	internal sealed class NodeMovingAverageTask : NodeMultiTask
	{
		private NodeMovingAverageTask(NodeCalculation calculation, ObjectQueryParameters parameters, IEnumerable<INodeTask> children, IEnumerable<ResultSeriesMapping> mappings, IList<KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>> childrenInfo) : base(calculation, parameters, children, mappings)
		{
			ChildrenInfo = childrenInfo;
		}

		public static NodeMovingAverageTask Create(NodeCalculation calculation, ObjectQueryParameters parameters)
		{
			// ToList runs the lazy iterator once, so its argument checks happen here and the same
			// pairs back both the tasks and ChildrenInfo, in the same order.
			var pairList = CreateChildTaskParameters(calculation, parameters).ToList();

			var taskList = pairList.Select(item => calculation.CreateTask(item.Value)).ToList();
			// If any child task cannot be created, null is returned instead of a task with missing
			// children.
			if (taskList.Any(child => child == null))
			{
				return null;
			}

			var mappings = ResultSeriesMapping.Create(parameters.Serieses.Count, 0);
			return new NodeMovingAverageTask(calculation, parameters, taskList, mappings, pairList);
		}

		private IList<KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>> ChildrenInfo { get; set; }

		private static IEnumerable<KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>> CreateChildTaskParameters(NodeCalculation calculation, ObjectQueryParameters parameters)
		{
			if (calculation == null)
			{
				throw new ArgumentNullException(nameof(calculation));
			}
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			// Requires at least one series with a moving average, otherwise First throws; only the
			// first such period is used for every child.
			var maPeriod = parameters.Serieses.Where(item => item.MovingAverage.HasValue).Select(item => item.MovingAverage.Value).First();
			var maInterval = maPeriod.Frequency.ToTimeInterval();
			// An existing timed drill-down at the averaging frequency is reused; otherwise a new
			// one is made so children return rows at that granularity.
			var dd = parameters.DrillDowns.FirstOrDefault(item => item.Key.IsTimed && item.Key.Frequency == maInterval);
			if (dd == null)
			{
				dd = new QueryDrillDown(new DrillDownKey(maInterval));
			}
			var movingAverageDrillDown = dd;

			// Subtotals and totals are switched off in each child because this task assembles them
			// itself from the extra children.
			var clearParameters = new ObjectQueryParameters(parameters, true, series => new QuerySeries(series, true)
				{MovingAverage = null})
			{
				MetricIntervalOptions = parameters.MetricIntervalOptions.WithMovingAverage(maPeriod),
				CalculateSubTotals = false, CalculateTotalsMode = CalculateTotalsMode.None
			};
			clearParameters.ApplyUserDefinedIntrerval(calculation);
			// The user-defined interval is applied before the averaging drill-down is added.
			AddIntervalWithCheck(clearParameters.DrillDowns, movingAverageDrillDown);

			yield return new KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>(parameters.DrillDowns, clearParameters);

			// For N drill-downs this yields N-1 prefix queries; with drill-downs A, B, C the
			// children cover [A] and [A, B].
			if (parameters.CalculateSubTotals && parameters.DrillDowns.Count > 1)
			{
				var drillDowns = new List<QueryDrillDown>();

				for (var i = 0; i < parameters.DrillDowns.Count - 1; ++i)
				{
					drillDowns.Add(parameters.DrillDowns[i]);
					var updatedParameters = new ObjectQueryParameters(parameters, true, series => new QuerySeries(series, true)
					{
						MovingAverage = null
					})
					{
						MetricIntervalOptions = parameters.MetricIntervalOptions.WithMovingAverage(maPeriod),
						CalculateSubTotals = false, CalculateTotalsMode = CalculateTotalsMode.None
					};

					updatedParameters.DrillDowns.Clear();
					foreach (var d in drillDowns)
					{
						updatedParameters.DrillDowns.Add(d);
					}
					updatedParameters.ApplyUserDefinedIntrerval(calculation);
					AddIntervalWithCheck(updatedParameters.DrillDowns, movingAverageDrillDown);

					// ToList takes a snapshot, because drillDowns keeps growing in later
					// iterations.
					yield return new KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>(drillDowns.ToList(), updatedParameters);
				}
			}

			if (parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals))
			{
				// The totals child is skipped when the time interval is right-infinite or there
				// are no drill-downs; its key list is empty.
				if (!parameters.TimeInterval.IsRightInfinity && parameters.DrillDowns.Count > 0)
				{
					var updatedParameters = new ObjectQueryParameters(parameters, true, series => new QuerySeries(series, true)
					{
						MovingAverage = null
					})
					{
						MetricIntervalOptions = parameters.MetricIntervalOptions.WithMovingAverage(maPeriod),
						CalculateSubTotals = false, CalculateTotalsMode = CalculateTotalsMode.None
					};

					updatedParameters.DrillDowns.Clear();
					updatedParameters.ApplyUserDefinedIntrerval(calculation);
					AddIntervalWithCheck(updatedParameters.DrillDowns, movingAverageDrillDown);

					yield return new KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>(new QueryDrillDown[] { }, updatedParameters);
				}
			}
		}

		private static void AddIntervalWithCheck(QueryDrillDownCollection drillDownCollection, QueryDrillDown drillDown)
		{
			if (drillDownCollection == null)
			{
				throw new ArgumentNullException(nameof(drillDownCollection));
			}

			if (drillDown == null)
			{
				throw new ArgumentNullException(nameof(drillDown));
			}

			// Adds the drill-down only if its key is absent and either there is no timed
			// drill-down or the smallest existing interval is greater than the averaging
			// frequency.
			if (drillDownCollection.All(item => item.Key != drillDown.Key))
			{
				var minimumInterval = drillDownCollection.MinimumTimeInterval();
				if (!minimumInterval.HasValue || minimumInterval > drillDown.Key.Frequency)
				{
					drillDownCollection.Add(drillDown);
				}
			}
		}

		protected override INodeTask UpdateChildren(Func<INodeTask, bool> predicate = null, Func<INodeTask, INodeTask> update = null)
		{
			var updater = new NodeTaskUpdater(predicate, update);
			var updateChildren = updater.UpdateTasks(Children);

			// The same instance is returned when nothing changed; when rebuilt, ChildrenInfo is
			// reused as is, so index pairing depends on the updated list keeping the children's
			// order.
			if (!updater.IsUpdated)
			{
				return this;
			}

			return new NodeMovingAverageTask(Calculation, Parameters, updateChildren, Mappings, ChildrenInfo);
		}

		protected override async Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			var results = await CalculateChildren(Children, cancellationToken).ConfigureAwait(false);

			var resultTable = new ResultTable();
			for (var index = 0; index < results.Length; index++)
			{
				var result = results[index];
				// ChildrenInfo[index] describes results[index], since both follow the order in
				// which Create built them.
				var childrenInfo = ChildrenInfo[index];
				var drillDowns = childrenInfo.Key;
				var parameters = childrenInfo.Value;

				var maxDD = drillDowns.MinimumTimeInterval();
				var maxInterval = parameters.MetricIntervalOptions.MovingAverage.Value.Frequency.ToTimeInterval();

				// When the child's smallest drill-down interval is below the averaging interval,
				// its first partial row set is copied under its own drill-down keys without
				// averaging.
				if (maxDD.HasValue && maxDD < maxInterval)
				{
					var existRow = result.PartialRows.First().Value;
					resultTable.PartialRows.Add(parameters.DrillDowns.Select(i => i.Key).AsItemCollection(), existRow);
				}
				else
				{
					var calculation = new MovingAverageCalculation(result, Parameters, drillDowns, parameters);
					var partialRows = calculation.CalculateMovingAverage().AsItemCollection();

					if (drillDowns.Count > 0)
					{
						resultTable.PartialRows.Add(drillDowns.Select(i => i.Key).AsItemCollection(), partialRows);
					}

					// A child with no drill-downs is the totals query; the cells of its last
					// averaged row become the table's total cells.
					if (drillDowns.Count == 0 && partialRows.Any())
					{
						foreach (var resultCell in partialRows.Last().Values)
						{
							resultTable.TotalCells.Add(resultCell);
						}
					}
				}
			}

			// When totals are requested but no partial rows exist, a row with empty keys holding
			// the total cells is added.
			if (Parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals) && resultTable.PartialRows.Count == 0)
			{
				var dummyRow = new ResultRow(new ItemCollection<ResultDrillDown>(), resultTable.TotalCells);
				resultTable.PartialRows.Add(new ItemCollection<DrillDownKey>(), new ItemCollection<ResultRow>{ dummyRow });
			}
			return resultTable;
		}

		public override string ToString()
		{
			// Shows the moving average of the first series only.
			var firstSerie = Parameters.Serieses.First();

			return "<Moving Average> " + firstSerie.MovingAverage;
		}
	}
}
