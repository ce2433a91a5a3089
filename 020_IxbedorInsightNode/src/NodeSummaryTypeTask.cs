/*
 * Answers a query whose series carry a summary type by splitting it into child queries and merging
 * their results. Create builds one child per drill-down level: the full drill-downs, each leading
 * prefix when subtotals are requested, and a no-drill-down totals query. Each child's series lose
 * their summary type, which moves into MetricIntervalOptions instead. ChildrenInfo keeps each
 * child's drill-downs and parameters in the same order as Children. CalculateAsync pairs child
 * tables with that list by index, so both must stay aligned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node;

internal sealed class NodeSummaryTypeTask : NodeMultiTask
{
	private NodeSummaryTypeTask(NodeCalculation calculation, ObjectQueryParameters parameters,
		IEnumerable<INodeTask> children, IEnumerable<ResultSeriesMapping> mappings,
		IList<KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>> childrenInfo)
		: base(calculation, parameters, children, mappings)
	{
		ChildrenInfo = childrenInfo;
	}

	/// <summary>
	/// Entry i describes child i: the drill-downs its rows belong to and the parameters it was
	/// created with.
	/// </summary>
	private IList<KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>> ChildrenInfo { get; set; }

	#region INodeTask

	/// <summary>
	/// Returns null when any child task cannot be created, so callers get no partially built
	/// summary task.
	/// </summary>
	public static INodeTask Create(NodeCalculation calculation, ObjectQueryParameters parameters)
	{
		var childTasksInfo = CreateChildTaskParameters(calculation, parameters).ToList();

		var children = childTasksInfo.Select(item => calculation.CreateTask(item.Value)).ToList();

		if (children.Any(child => child == null))
		{
			return null;
		}

		var mappings = ResultSeriesMapping.Create(parameters.Serieses.Count, 0);

		return new NodeSummaryTypeTask(calculation, parameters, children, mappings, childTasksInfo);
	}

	/// <summary>
	/// Because this is an iterator, the argument checks and the summary-type lookup run on first
	/// enumeration, here forced by ToList in Create. First throws when no series has a SummaryType.
	/// </summary>
	private static IEnumerable<KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>> CreateChildTaskParameters(
		NodeCalculation calculation, ObjectQueryParameters parameters)
	{
		if (calculation == null)
		{
			throw new ArgumentNullException("calculation");
		}

		if (parameters == null)
		{
			throw new ArgumentNullException("parameters");
		}

		var summaryType = parameters.Serieses.First(s => s.SummaryType.HasValue).SummaryType.Value;

		var frequency = summaryType.ToFrequency();
		var stInterval = frequency.ToTimeInterval();

		// Builds child parameters that will be summarized locally. ApplyUserDefinedIntrerval runs
		// before CalculateOverlappedInterval, so the widened interval is computed on the adjusted
		// clone.
		Func<ObjectQueryParameters> queryClone = () =>
			{
				var qp = new ObjectQueryParameters(parameters, true, series => new QuerySeries(series, true)
					{
						SummaryType = null,
					})
				{
					MetricIntervalOptions = parameters.MetricIntervalOptions.WithSummaryType(summaryType),
					CalculateSubTotals = false,
					CalculateTotalsMode = CalculateTotalsMode.None,
				};

				qp.ApplyUserDefinedIntrerval(calculation);

				qp.MetricIntervalOptions = qp.MetricIntervalOptions.WithUserDefinedInterval(
					qp.CalculateOverlappedInterval(stInterval));

				return qp;
			};

		// MinimumTimeInterval is nullable, and a lifted comparison with null is false. Drill-downs
		// without a time level therefore take the else branch and query at summary granularity
		// directly.
		if (parameters.DrillDowns.MinimumTimeInterval() < stInterval)
		{
			yield return new KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>(parameters.DrillDowns, queryClone());
		}
		else
		{
			var newQueryParameters = new ObjectQueryParameters(
				parameters, true, series => new QuerySeries(series, true)
				{
					SummaryType = null,
				})
			{
				MetricIntervalOptions = parameters.MetricIntervalOptions.WithSummaryType(summaryType),
				CalculateSubTotals = false,
				CalculateTotalsMode = parameters.DrillDowns.Any() ? parameters.CalculateTotalsMode : CalculateTotalsMode.Totals,
			};

			newQueryParameters.ApplyUserDefinedIntrerval(calculation);

			yield return new KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>(
				parameters.DrillDowns, newQueryParameters);
		}

		// Adds one child per proper prefix of the drill-downs. For three drill-downs that is the
		// first one, then the first two.
		if (parameters.CalculateSubTotals && parameters.DrillDowns.Count > 1)
		{
			var drilldowns = new List<QueryDrillDown>();

			for (var j = 0; j < parameters.DrillDowns.Count - 1; j++)
			{
				drilldowns.Add(parameters.DrillDowns[j]);

				if (drilldowns.MinimumTimeInterval() < stInterval)
				{
					var qp = queryClone();

					// The clone copied the full drill-down list, so it is replaced with the
					// current prefix and the interval is applied again for it.
					qp.DrillDowns!.Clear();

					foreach (var qdd in drilldowns)
					{
						qp.DrillDowns.Add(qdd);
					}

					qp.ApplyUserDefinedIntrerval(calculation);

					// The list is copied because the same list keeps growing on later iterations.
					yield return new KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>(drilldowns.ToList(), qp);
				}
				else
				{
					var newQueryParameters = new ObjectQueryParameters(
						parameters, true, series => new QuerySeries(series, true)
						{
							SummaryType = null,
						})
					{
						MetricIntervalOptions = parameters.MetricIntervalOptions.WithSummaryType(summaryType),
						CalculateSubTotals = false,
						CalculateTotalsMode = CalculateTotalsMode.None,
					};

					newQueryParameters.DrillDowns.Clear();

					foreach (var qdd in drilldowns)
					{
						newQueryParameters.DrillDowns.Add(qdd);
					}

					newQueryParameters.ApplyUserDefinedIntrerval(calculation);

					yield return new KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>(
						drilldowns.ToList(), newQueryParameters);
				}
			}

			drilldowns = null;
		}

		// Grand totals get their own child when Totals is requested, the interval has a right
		// bound and there are drill-downs. Without drill-downs the first child already computes
		// totals.
		if ((parameters.CalculateTotalsMode & CalculateTotalsMode.Totals) == CalculateTotalsMode.Totals && !parameters.TimeInterval.IsRightInfinity && parameters.DrillDowns.Count > 0)
		{
			var newQueryParameters = new ObjectQueryParameters(
				parameters, true, series => new QuerySeries(series, true)
				{
					SummaryType = null,
				})
			{
				MetricIntervalOptions = parameters.MetricIntervalOptions.WithSummaryType(summaryType),
				CalculateSubTotals = false,
			};

			newQueryParameters.DrillDowns.Clear();
			newQueryParameters.ApplyUserDefinedIntrerval(calculation);

			yield return new KeyValuePair<IList<QueryDrillDown>, ObjectQueryParameters>(
				new QueryDrillDown[0], newQueryParameters);
		}
	}

	#endregion

	/// <summary>
	/// ChildrenInfo is passed on unchanged because CalculateAsync reads it by the same index as the
	/// children.
	/// </summary>
	protected override INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update)
	{
		var nodeTaskUpdater = new NodeTaskUpdater(predicate, update);

		var newChildren = nodeTaskUpdater.UpdateTasks(Children);

		if (!nodeTaskUpdater.IsUpdated)
		{
			return this;
		}

		return new NodeSummaryTypeTask(Calculation, Parameters, newChildren, Mappings, ChildrenInfo);
	}

	protected override async Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = default)
	{
		// childrenTables[i] is the result of Children[i] and is matched with ChildrenInfo[i].
		var childrenTables = await CalculateChildren(Children, cancellationToken).ConfigureAwait(false);

		var result = new ResultTable();

		for (var i = 0; i < childrenTables.Length; i++)
		{
			var childParamsPair = ChildrenInfo[i];

			var drillDowns = childParamsPair.Key;
			var parameters = childParamsPair.Value;

			var minimumInterval = drillDowns.MinimumTimeInterval();

			// The child already returned values at summary granularity. This happens when it has
			// no time drill-down, or when its finest one is at least the summary interval.
			if (!minimumInterval.HasValue || minimumInterval.Value >= parameters.MetricIntervalOptions.SummaryType.Value.ToSummaryInterval())
			{
				// An empty drill-down list marks the totals child, whose total cells are copied as
				// they are.
				if (drillDowns.Count == 0)
				{
					foreach (var cell in childrenTables[i].TotalCells)
					{
						result.TotalCells.Add(cell);
					}

					continue;
				}

				// Only the first partial row set of the child is used.
				var values = childrenTables[i].PartialRows.First().Value;

				result.PartialRows.Add(parameters.DrillDowns.Select(i => i.Key).AsItemCollection(), values);
			}
			else
			{
				// The child returned data finer than the summary interval, so its rows are
				// aggregated here using both the outer and the child parameters.
				var summaryTypeCalc = new SummaryTypeCalculation(childrenTables[i], Parameters, drillDowns, parameters);

				var resultRows = summaryTypeCalc.CalculateSummaryType().AsItemCollection();

				// The expected value type comes from the first series' metric metadata. It is used
				// to bring the aggregated first-column values back to that type.
				var metadata = MetadataService.GetMetric(Calculation.GetProject(Parameters.SourceId).Metrics[Parameters.Serieses[0].Source.ObjectId]);
				var type = QuerySeriesTypeBuilder.GetTypeBeforeMovingAverage(Parameters, Parameters.DrillDowns, Parameters.Serieses[0], metadata);

				var rawType = TypedReader.GetTypeKindType(type.Kind, false);
				var resultType = type.IsNullable ? type.GetRuntimeType() : null;

				var firstValue = resultRows.Select(item => item.Values[0].Value).FirstOrDefault(item => item != null);

				if (firstValue != null)
				{
					// Conversion runs only when the first non-null value differs from the expected
					// type. When every value is null, nothing is converted.
					if (firstValue.GetType() != (resultType ?? rawType))
					{
						Func<object, object> convert = item => Convert.ChangeType(item, rawType, Constants.DefaultCulture);

						if (resultType != null)
						{
							// For a nullable target type the converter is wrapped so that null
							// input returns null instead of reaching Convert.ChangeType.
							var itemParameter = Expression.Parameter(typeof(object));
							var conversion = Expression.Label(typeof(object));

							convert = Expression.Lambda<Func<object, object>>(
								Expression.Block(
									Expression.IfThen(
										Expression.NotEqual(itemParameter, Expression.Constant(null, itemParameter.Type)),
										Expression.Return(conversion, Expression.Convert(
											Expression.Call(Expression.Constant(convert.Target),
											convert.Method,
											itemParameter),
											typeof(object)))),
									Expression.Label(conversion, Expression.Default(typeof(object)))
								),
								itemParameter
							).Compile();
						}

						foreach (var item in resultRows)
						{
							// Only the first value of each row is converted.
							item.Values[0] = new ResultCell(convert(item.Values[0].Value));
						}
					}
				}

				result.PartialRows.Add(drillDowns.Select(i => i.Key).AsItemCollection(), resultRows);
			}
		}

		// When totals are expected but no child produced rows, the total cells are wrapped in one
		// row with empty keys, so totals still appear as a row set.
		if ((Parameters.CalculateTotalsMode & CalculateTotalsMode.Totals) == CalculateTotalsMode.Totals || !Parameters.DrillDowns.Any())
		{
			if (result.PartialRows.Count == 0)
			{
				var total = new ResultRow(new ItemCollection<ResultDrillDown>(), result.TotalCells, fake: false);
				result.PartialRows.Add(new ItemCollection<DrillDownKey>(), new ItemCollection<ResultRow> {total});
			}
		}

		return result;
	}

	/// <summary>
	/// Labels the task with its object id, for example when tasks are listed or logged.
	/// </summary>
	public override string ToString()
	{
		return $"<Summary Type> {Parameters.ObjectId}";
	}
}
