/*
 * Builds and runs a node task that computes a derived metric from the values of the metrics its
 * formula references. Create collects the formula's operands and groups those that query the same
 * metric over the same dimension set. It derives child query parameters for each group, merges
 * them into child tasks, and records which child result series feeds which operand index. It then
 * compiles the formula into a delegate that reads operand values by that index. At run time
 * CalculateAsync computes the children, joins their results, and collapses each row's cell list
 * into one cell holding the formula's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore;

namespace Ixbedor.Insight.Node
{
	internal sealed class NodeDerivedMetricTask : NodeMultiTask
	{
		/// <summary>
		/// Lets operands share one child query: two keys are equal when they reference the same
		/// metric Id and the same set of dimension names, whatever the order or duplicates in the
		/// input.
		/// </summary>
		private sealed class OperandMetricKey : IEquatable<OperandMetricKey>
		{
			private static readonly IEqualityComparer<ISet<string>> DimensionsComparer = Comparers.Set<string>();

			public Metric Metric { get; }
			public ReadOnlyHashSet<string> Dimensions { get; }

			public OperandMetricKey(Metric metric, IEnumerable<string> dimensions)
			{
				if (metric == null) throw new ArgumentNullException(nameof(metric));
				if (dimensions == null) throw new ArgumentNullException(nameof(dimensions));

				Metric = metric;
				// Copying into a set collapses duplicate names and makes order irrelevant to both
				// equality and the hash.
				Dimensions = dimensions.ToHashSet().AsReadOnly();
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as OperandMetricKey);
			}

			public override int GetHashCode()
			{
				// XOR of the metric Id hash and the order-independent set hash; this is consistent
				// with Equals, which compares the same two parts.
				return Metric.Id.GetHashCode() ^ DimensionsComparer.GetHashCode(Dimensions);
			}

			public bool Equals(OperandMetricKey other)
			{
				return other != null
					&& Metric.Id == other.Metric.Id
					&& DimensionsComparer.Equals(Dimensions, other.Dimensions);
			}

			public static bool operator ==(OperandMetricKey left, OperandMetricKey right)
			{
				// object.Equals handles null on either side before it calls the virtual Equals.
				return object.Equals(left, right);
			}

			public static bool operator !=(OperandMetricKey left, OperandMetricKey right)
			{
				return !(left == right);
			}
		}

		private NodeDerivedMetricTask(NodeCalculation calculation, ObjectQueryParameters parameters, IEnumerable<INodeTask> children, IEnumerable<ResultSeriesMapping> mappings, Func<IList<ResultCell>, object> calculate)
			: base(calculation, parameters, children, mappings)
		{
			if (calculate == null) throw new ArgumentNullException(nameof(calculate));

			CalculateDerived = calculate;
		}

		/// <summary>
		/// Takes the joined operand cells of one row and returns the derived value.
		/// </summary>
		private Func<IList<ResultCell>, object> CalculateDerived { get; }

		/// <summary>
		/// Throws when the parameters don't address a metric, and the cast below throws when that
		/// metric isn't a derived one.
		/// </summary>
		public static NodeDerivedMetricTask Create(NodeCalculation calculation, ObjectQueryParameters parameters)
		{
			if (calculation == null) throw new ArgumentNullException(nameof(calculation));
			if (parameters == null) throw new ArgumentNullException(nameof(parameters));
			if (parameters.ObjectId == null) throw new ArgumentException("parameters.ObjectId == null", nameof(parameters));
			if (parameters.ObjectId.Value.ObjectType != ObjectType.Metric) throw new ArgumentException($"ObjectQueryParameters::ObjectId = {parameters.ObjectId}, not {ObjectType.Metric}.", nameof(parameters));

			var project = calculation.GetProject(parameters.SourceId);
			var metric = (DerivedMetric)project.Metrics[parameters.ObjectId.Value];
			var statement = new AnotherKpiCollectorVisitor();
			statement.Visit(metric.Statement);

			var metricDimensions = metric.Dimensions();

			// No task is built when user filters are empty for the metric's dimensions or when the
			// statement has a direct expression; the caller receives null.
			if (parameters.UserFilters.HasEmptyUserFilters(metricDimensions) || metric.Statement.HasDirectExperssion())
			{
				return null;
			}

			// Flattens the parent's user filter values for the metric's dimensions into a lookup
			// keyed by dimension name; each group later keeps only the entries for its own
			// dimensions.
			var parentUsersFilters = parameters.UserFilters
				.GetFilterValues(metricDimensions, EDatabaseType.Unknown_Database, null)
				.ToMultiDictionary(item => item.Key.Key, item => item.Value);

			// Only the first requested series shapes the children, and First throws if there is
			// none.
			var series = parameters.Serieses.First();

			// Each operand is paired with its referenced metric and with the dimensions the
			// derived metric declares for it, limited to those the referenced metric has. Operands
			// with equal keys form one group with one child parameter set. For example, two
			// operands both reading metric M by {Region} share a group, while M by {Region, Year}
			// gets its own.
			var operandChildren = statement.Operands
				.Select(operand => new { operand, metric = project.Metrics[operand.Metric] })
				.Select(a => new { a.operand, a.metric, info = metric.AllDimensionsInfo[a.operand.Id] })
				.Select(a => new { a.operand, a.metric, a.info, dimensions = a.metric.Dimensions().Where(dimension => a.info.Dimensions.Contains(dimension.Key)).Select(dimension => dimension.Key) })
				.Select(a => new { a.operand, a.metric, a.info, a.dimensions, key = new OperandMetricKey(a.metric, a.dimensions) })
				.GroupBy(a => a.key, a => a.operand)
				.Select(group => new
				{
					operands = group.AsEnumerable(),
					parameters = new
					{
						key = group.Key,
						parameters = CreateChildrenParameters(project, parameters, series, group.Key, parentUsersFilters)
					}
				});

			var operands = new List<INodeTask>();
			var serieses = new SortedDictionary<int, ResultSeriesMapping>();
			var operandIds = new Dictionary<Guid, int>();

			// Maps each group's child parameters back to the operands they serve; the numbering
			// loop below looks operands up through this.
			var queryParameters = operandChildren.ToDictionary(item => item.parameters.parameters, item => item.operands);

			// Each batch is materialized once because it is enumerated both to join its parameters
			// and to number its series.
			var operandNodes = from groups in SeriesByContainerGrouper.GroupDerivedParameters(project, queryParameters.Keys)
							   let collection = groups as ICollection<ObjectQueryParameters> ?? groups.ToList()
							   select new { groups, collection };

			// Each batch becomes one query whose series are the batch members' series in order, so
			// a single child task returns them all.
			var children = from @group in operandNodes
						   let child = JoinParameters(@group.groups.Key, @group.collection)
						   select new { @group, child };

			var childTasks = from groupByCalcolation in children
							 select new
							 {
								 task = calculation.CreateTask(groupByCalcolation.child),
								 queryParameters = groupByCalcolation.@group.collection
							 };

			// Operand indexes run across all child tasks in order. Example: child 0 with two
			// series and child 1 with one series give index 0 and 1 to child 0's series 0 and 1,
			// and index 2 to child 1's series 0.
			var operandIndex = -1;

			foreach (var childTask in childTasks.Indexed())
			{
				// A child that can't be created makes the whole derived task unavailable.
				if (childTask.Key.task == null)
				{
					return null;
				}

				operands.Add(childTask.Key.task);

				var queryParametersWithIndex = childTask.Key.queryParameters.Select((item, index) => new { index = index, parameters = item });
				foreach (var parameter in queryParametersWithIndex)
				{
					var currentOperandIndex = ++operandIndex;
					var commonTaskOperands = queryParameters[parameter.parameters];
					serieses.Add(currentOperandIndex, new ResultSeriesMapping(childTask.Value, parameter.index));
					// Every operand in the group gets the same index, so operands sharing a key
					// read the same cell.
					operandIds.AddRange(commonTaskOperands.Select(x => Pair.Create(x.Id, currentOperandIndex)));
				}
			}

			// Per-operand child parameters let the calculator work out each operand's
			// post-aggregation type.
			var operandParameters = operandChildren.SelectMany(item => item.operands, (item, operand) => Pair.Create(operand.Id, item.parameters.parameters)).ToDictionary();
			var calculator = CreateCalculator(project, parameters.Locale, metric, operandIds, parameters, operandParameters);

			// SortedDictionary yields values ordered by operand index, so a mapping's position in
			// the list equals the index the calculator reads.
			return new NodeDerivedMetricTask(calculation, parameters, operands, serieses.Values.ToList(), calculator);
		}

		/// <summary>
		/// Settings come from the key parameters, while series are concatenated from every member
		/// in order; Create's series numbering relies on that order.
		/// </summary>
		private static ObjectQueryParameters JoinParameters(ObjectQueryParameters keyParameters, ICollection<ObjectQueryParameters> parameters)
		{
			if (keyParameters == null) throw new ArgumentNullException(nameof(keyParameters));
			if (parameters == null) throw new ArgumentNullException(nameof(parameters));

			var serieses = parameters.SelectMany(parameter => parameter.Serieses, (parameter, series) => series);

			var result = new ObjectQueryParameters(keyParameters)
			{
				ObjectId = keyParameters.ObjectId
			};
			result.DrillDowns.Add(keyParameters.DrillDowns);
			result.AllSerieses.Add(serieses);
			result.TimeInterval = keyParameters.TimeInterval;
			result.DimensionIdFilters.Add(keyParameters.DimensionIdFilters);
			result.ProcessFilters.Add(keyParameters.ProcessFilters);
			result.ProcessFilterValues.Add(keyParameters.ProcessFilterValues);
			result.FinalFilters.Add(keyParameters.FinalFilters);
			result.UserFilters.Add(keyParameters.UserFilters);
			result.CalculateSubTotals = keyParameters.CalculateSubTotals;
			result.CalculateTotalsMode = keyParameters.CalculateTotalsMode;
			return result;
		}

		private static ObjectQueryParameters CreateChildrenParameters(Project project, ObjectQueryParameters parameters, QuerySeries series, OperandMetricKey key, IDictionary<string, IList<FilterValue>> metricFilters)
		{
			if (project == null) throw new ArgumentNullException(nameof(project));
			if (parameters == null) throw new ArgumentNullException(nameof(parameters));
			if (series == null) throw new ArgumentNullException(nameof(series));
			if (key == null) throw new ArgumentNullException(nameof(key));
			if (metricFilters == null) throw new ArgumentNullException(nameof(metricFilters));

			var metric = key.Metric;
			var metricId = ObjectId.Metric(metric);
			ObjectId processId;
			// Standard metrics are queried through their parent metric pool and process on-demand
			// metrics through themselves; any other kind can't be an operand and throws.
			switch (metric.Kind())
			{
				case MetricKind.StandardOnDemand:
				case MetricKind.StandardSaved:
					processId = ObjectId.MetricPool(project.MetricPools[metric.ParentId]);
					break;
				case MetricKind.ProcessOnDemand:
					processId = metricId;
					break;
				default:
					throw new ArgumentException($"Metrics type {metric.Kind()} is not supported in derived expressions.", nameof(key));
			}

			var basisReferenceDrilldown = parameters.DrillDowns.FirstOrDefault();
			// && binds tighter than ||, so children compute totals when the parent asks for totals
			// or when the first drilldown is a dimension the operand metric lacks. Example: the
			// parent drills down by Region and M has no Region, so M's child returns Totals.
			var childrenDrilldownMode = parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals)
										|| basisReferenceDrilldown != null
										&& basisReferenceDrilldown.Key.IsDimension
										&& !metric.Dimensions.Contains(basisReferenceDrilldown.Key.DimensionId) ? CalculateTotalsMode.Totals : CalculateTotalsMode.None;

			// Keeps only the user filter values for the group's dimensions.
			var childrenFilters = metricFilters.Where(item => key.Dimensions.Contains(item.Key));

			var newMetricProcessDimencions = key.Metric.Dimensions().Where(item => key.Dimensions.Contains(item.Key)).ToList();

			// Decides which parent drilldowns the child keeps. Date-time drilldowns are always
			// kept, dimension drilldowns only within the group's set, and process drilldowns only
			// when the group's dimensions link to that process. Every other kind is dropped.
			Func<DrillDownKey, bool> drillDownFilter = drillDownKey =>
				{
					switch (drillDownKey.Kind)
					{
						case DrillDownKind.DateTime:
							return true;
						case DrillDownKind.Dimension:
							return key.Dimensions.Contains(drillDownKey.DimensionId);
						case DrillDownKind.SwimlaneGroup:
						case DrillDownKind.ProcessFilterDefinition:
						case DrillDownKind.ProcessStep:
						case DrillDownKind.ProcessTransition:
							return newMetricProcessDimencions.IsLinkedToProcess(drillDownKey.ProcessId);
						default:
							return false;
					}
				};

			// The name joins the metric name and the group's dimensions, e.g. "Sales by [Region,
			// Year]"; history, moving average and summary type come from the parent series.
			var newSeries = new QuerySeries(metricId, metric.Name + " by [" + string.Join(", ", key.Dimensions) + "]")
			{
				History = series.History,
				MovingAverage = series.MovingAverage,
				SummaryType = series.SummaryType
			};

			// Series filters follow the same rule as drilldowns: dimension filters must be in the
			// group, and process filters must be linked to its dimensions.
			newSeries.Filters.Add(series.Filters
				.Where(filter => (filter.Key.IsDimension == false || key.Dimensions.Contains(filter.Key.DimensionId))
								 && (filter.Key.IsProcess == false || newMetricProcessDimencions.IsLinkedToProcess(filter.Key.ProcessId))));

			var result = new ObjectQueryParameters(parameters)
			{
				ObjectId = processId
			};
			// The series interval, when set, overrides the query's own interval.
			result.TimeInterval = series.Interval ?? parameters.TimeInterval;
			result.DrillDowns.Add(parameters.DrillDowns.Where(drilldown => drillDownFilter(drilldown.Key)));
			result.AllSerieses.Add(newSeries);
			result.DrillDownFilter = parameters.DrillDownFilter;
			result.CalculateSubTotals = parameters.CalculateSubTotals;
			// OR keeps the parent's flags and adds Totals when the check above requires it.
			result.CalculateTotalsMode = parameters.CalculateTotalsMode | childrenDrilldownMode;
			result.DimensionIdFilters.Add(parameters.DimensionIdFilters);
			result.DimensionIdFilters.Add(childrenFilters);
			result.ProcessFilters.Add(parameters.ProcessFilters);
			result.ProcessFilterValues.Add(parameters.GetProcessFilterValues(newSeries, project));
			// Copies the parent's user filter values for each group dimension that has a filter; a
			// dimension without a filter, or without values, contributes nothing.
			result.UserFilters.Add(
				from dimensionKey in key.Dimensions
				let dimension = key.Metric.Dimensions[dimensionKey]
				where dimension.Filter != null
				let filterKey = new UserFilterKey(dimension.Filter.Id, dimension.Filter.Name)
				let filterValues = parameters.UserFilters.GetValueOrDefault(filterKey)
				where filterValues != null
				select Pair.Create(filterKey, filterValues));
			return result;
		}

		/// <summary>
		/// The delegate's single parameter is the row's cell list, and each operand becomes an
		/// indexed read from it at the position given by mapping.
		/// </summary>
		private static Func<IList<ResultCell>, object> CreateCalculator(Project project, string locale, DerivedMetric metric, IDictionary<Guid, int> mapping, ObjectQueryParameters parameters, IDictionary<Guid, ObjectQueryParameters> operandsParameters)
		{
			if (project == null) throw new ArgumentNullException(nameof(project));
			if (metric == null) throw new ArgumentNullException(nameof(metric));
			if (mapping == null) throw new ArgumentNullException(nameof(mapping));
			if (operandsParameters == null) throw new ArgumentNullException(nameof(operandsParameters));

			var listType = typeof(IList<ResultCell>);
			var metricsValues = Expression.Parameter(listType, "metricsValues");
			var indexProp = listType.GetProperty("Item");

			Func<AnotherKPIOperand, Expression> getValue = metricOperand =>
			{
				var metricObject = MetadataService.GetMetric(metricOperand.Metric.Document);
				// The post-aggregation type is forced nullable so a missing operand value can pass
				// through the formula as null.
				var type = QuerySeriesTypeBuilder.GetTypeAfterAggregation(operandsParameters[metricOperand.Id], parameters.DrillDowns, parameters.Serieses[0], metricObject).WithIsNullable(true);

				var operandIndex = mapping[metricOperand.Id];

				var runtimeType = type.GetRuntimeType();
				var rawType = metricObject.Value.Type.GetRuntimeType();
				// A value type is wrapped in Nullable so that unboxing a null cell value yields
				// null rather than throwing.
				if (rawType.IsValueType && Nullable.GetUnderlyingType(rawType) == null)
				{
					rawType = typeof(Nullable<>).MakeGenericType(rawType);
				}
				// Reads cell[operandIndex].Value, unboxes it to the metric's nullable raw value type and
				// converts it to the nullable aggregated type, so an aggregation that changes the
				// type (for example a count) reaches the formula in its post-aggregation type.
				return Expression.Convert(Expression.Unbox(Expression.Property(Expression.MakeIndex(metricsValues, indexProp, new[] { Expression.Constant(operandIndex, typeof(int)) }), nameof(ResultCell.Value)), rawType), runtimeType);
			};

			try
			{
				var preparedStatement = DerivedStatementPreparer.Prepare(metric.Statement);

				return Expression
					.Lambda<Func<IList<ResultCell>, object>>(
						Expression.Convert(
							StatementExpressionVisitor.VisitDerivedMetric(project, locale, preparedStatement, getValue, default(CalendarOptions), parameters.Parameters),
							typeof(object)),
						metricsValues)
					.Compile();
			}
			catch (Exception e)
			{
				// Any failure while preparing, translating or compiling the statement is rethrown
				// with the statement text and the metric's name and DB name attached.
				throw new AggregateException($"Can't create calculator for statement [{metric.Statement}] of derived metric {metric.Name}({((Metric)metric).DBName})", e);
			}
		}

		/// <summary>
		/// Returns this same instance when no child changed; otherwise it reuses the mappings and
		/// formula, which refer to children by position.
		/// </summary>
		protected override INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update)
		{
			var taskUpdater = new NodeTaskUpdater(predicate, update);
			var tasks = taskUpdater.UpdateTasks(Children);
			if (!taskUpdater.IsUpdated)
			{
				return this;
			}

			return new NodeDerivedMetricTask(Calculation, Parameters, tasks, Mappings, CalculateDerived);
		}

		protected override async Task<ResultTable> CalculateAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
		{
			var childrenResults = await CalculateChildren(Children, cancellationToken).ConfigureAwait(false);
			var result = JoinChildren(Parameters, Children, childrenResults, Mappings);

			// Replaces a non-empty cell list with one cell holding the formula result; an empty
			// list is left as is, so a row with no operand values stays empty.
			Action<IList<ResultCell>> replace = cells =>
				{
					if (cells.Any())
					{
						var value = CalculateDerived(cells);
						cells.Clear();
						cells.Add(new ResultCell(value, null));
					}
				};

			foreach (var row in result.GetRows())
			{
				replace(row.Values);
			}

			// Others and Totals cells are replaced only when their flags request them.
			if (Parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Others))
			{
				replace(result.OtherCells);
			}

			if (Parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals))
			{
				replace(result.TotalCells);
			}

			return result;
		}

		public override string ToString()
		{
			return "<Derived> " + Parameters.ObjectId;
		}
	}
}
