/*
 * Builds SQL select trees that compute process metrics from process instance and step tables: the
 * instance count, the ratio of filtered to unfiltered counts, the time between two steps, and the
 * age or length of the queue at a step. Both entry points wrap the metric, drill-downs and filters
 * in QueryParameters, and BuildQuery then dispatches on the type of the metric definition. Each
 * builder creates a QueryContext, which builds the filtered instance select with its columns
 * cleared. The builder then adds value columns, joins and drill-down group-bys, and returns a
 * MetricQuery carrying the select, the result expression, time, drill-downs, dimensions and
 * sub-queries. Queue results are also wrapped in an outer select that caps the value at
 * Int32.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// Provides means to create queries for process metrics
	/// </summary>
	internal sealed class ProcessMetricQueryBuilder
	{
		/// <summary>
		/// 86400 as a double constant, so that whole days in the queue-age expression become
		/// seconds in floating point: 2 days gives 172800.
		/// </summary>
		private static readonly SqlConstant SecondsInDay = new SqlConstant(DbType.Double, 24 * 60 * 60);
		/// <summary>
		/// Used by ProtectFromResultOverflow both as the threshold and as the replacement value.
		/// </summary>
		private static readonly SqlConstant MaxIntValue = new SqlConstant(Int32.MaxValue);

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessMetricQueryBuilder"/> class.
		/// </summary>
		public ProcessMetricQueryBuilder(Project project)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));
			Project = project;
		}

		/// <summary>
		/// Handed to every QueryContext, which uses it for the source id, the metric's filter
		/// options and the instance query builder.
		/// </summary>
		private Project Project { get; }


		/// <summary>
		/// Casts key.Metric to ProcessMetric, so any other metric type fails with
		/// InvalidCastException; unlike BuildSelect, it passes on the key's filters, which
		/// QueryContext turns into dimension-id filters.
		/// </summary>
		internal MetricQuery BuildQuery(MetricResultKey key, ReaderParameters parameters)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			var queryParameters = new QueryParameters((ProcessMetric)key.Metric, key.DrillDowns, key.Filters);
			return BuildQuery(queryParameters, (ICollection<ColumnDrillDown>)queryParameters.DrillDowns, parameters);
		}

		/// <summary>
		/// Builds the same query without drill-down filters and returns only its select, dropping
		/// the result expression, time and drill-down mapping.
		/// </summary>
		public SqlSelect BuildSelect(ProcessMetric metric, ICollection<ColumnDrillDown> drillDowns, ReaderParameters parameters)
		{
			if (metric == null)
				throw new ArgumentNullException(nameof(metric));
			if (drillDowns == null)
				throw new ArgumentNullException(nameof(drillDowns));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			var queryParameters = new QueryParameters(metric, drillDowns);
			return BuildQuery(queryParameters, drillDowns, parameters).Select;
		}

		/// <summary>
		/// Any definition type other than count, ratio, timing or queue throws ArgumentException.
		/// </summary>
		private MetricQuery BuildQuery(QueryParameters queryParameters, ICollection<ColumnDrillDown> drillDowns, ReaderParameters parameters)
		{
			if (queryParameters == null)
				throw new ArgumentNullException(nameof(queryParameters));
			if (drillDowns == null)
				throw new ArgumentNullException(nameof(drillDowns));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			var definition = queryParameters.Metric.Definition;
			if (definition is ProcessCountDefinition)
				return BuildNumberOfInstances(queryParameters, drillDowns, parameters);
			if (definition is ProcessRatioDefinition)
				return BuildRatio(queryParameters, drillDowns, parameters);
			if (definition is ProcessTimingDefinition timingDefinition)
				return BuildTimeBetweenSteps(timingDefinition, queryParameters, drillDowns, parameters);
			if (definition is ProcessQueueDefinition queueDefinition)
				return BuildQueueForStep(queueDefinition, queryParameters, drillDowns, parameters);
			throw new ArgumentException($"Aggregation type of the metric.Definition: {definition.GetType()} is not supported", nameof(definition));
		}

		private MetricQuery BuildTimeBetweenSteps(ProcessTimingDefinition definition, QueryParameters queryParameters, ICollection<ColumnDrillDown> drillDownValues, ReaderParameters parameters)
		{
			if (definition == null)
				throw new ArgumentNullException(nameof(definition));
			if (queryParameters == null)
				throw new ArgumentNullException(nameof(queryParameters));
			if (drillDownValues == null)
				throw new ArgumentNullException(nameof(drillDownValues));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			// The definition's steps are the default; a selection filter on this process can
			// replace them below.
			int fromStep = definition.FromStep;
			int toStep = definition.ToStep;
			var objectId = queryParameters.Metric.Process.ObjectId();
			var selectionStepFilter = parameters.ProcessFilters.FirstOrDefault(item => item.ObjectId == objectId);
			// A selection sub-path with more than one step overrides the pair with its first and
			// last step: [3, 5, 7] measures from 3 to 7. A null SelectionFilter or a one-step path
			// keeps the definition's steps.
			if (selectionStepFilter != null)
				if (selectionStepFilter.SelectionFilter?.SubPath.Count > 1)
				{
					fromStep = selectionStepFilter.SelectionFilter.SubPath.First();
					toStep = selectionStepFilter.SelectionFilter.SubPath.Last();
				}
			// The fourth element, the arrival time at the to-step, is not used here.
			var (steps, instance, value, _) = BetweenStepsSubSelect(queryParameters, parameters, fromStep, toStep);
			// The sub-select comes back with group-bys only, so the instance id and the grouped
			// minimum duration are added as columns before the outer query refers to them through
			// aliases.
			steps.AddColumn(instance.Expression);
			steps.AddColumn(value.Expression);
			var queryContext = new QueryContext(Project, parameters, queryParameters);

			var select = queryContext.Select;
			// Inner join, so only instances that reached the to-step after the from-step
			// contribute; the aggregate below runs over all their sub-select rows within each
			// drill-down group.
			select.AddJoin(SqlJoinType.Inner, steps, SqlExtensions.Math(instance.Alias(steps).Expression, SqlExtensions.OpEqual, queryContext.Instance.InstanceId.Expression));
			var timev = value.Alias(steps);
			ITypedExpression<ISqlExpression> result;
			switch (definition.Aggregation)
			{
				case AggregationType.Average:
					// The average is taken over the duration cast to float, so it is not truncated
					// to whole seconds; minimum and maximum stay integer seconds.
					result = SqlExtensions.Average(timev.AsType(MetadataType.NullableFloat)).Typed(MetadataType.NullableFloat);
					break;
				case AggregationType.Minimum:
					result = SqlExtensions.Min(timev.Expression).Typed(MetadataType.NullableInt);
					break;
				case AggregationType.Maximum:
					result = SqlExtensions.Max(timev.Expression).Typed(MetadataType.NullableInt);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(definition), definition.Aggregation, "Unsupported type of aggregation for ProcessMetric TimeBetweenSteps");
			}

			select.AddColumn(result.Expression);
			var drillowns = GetDrillDowns(queryContext, drillDownValues, parameters);

			ApplyDrillDowns(select, drillowns);

			// No weight expression; time and dimensions come from this context's instance table.
			return new MetricQuery(select, result, null, queryContext.Time, drillowns, queryContext.Dimensions, queryContext.Queries);
		}

		/// <summary>
		/// Returns a grouped select plus expressions for the instance id, the shortest duration in
		/// seconds and the arrival time at the to-step. The caller must add the columns it needs.
		/// </summary>
		private Tuple<SqlSelect, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>>
			BetweenStepsSubSelect(QueryParameters queryParameters, ReaderParameters parameters, int from, int to)
		{
			if (queryParameters == null)
				throw new ArgumentNullException(nameof(queryParameters));
			var queryContext = new QueryContext(Project, parameters, queryParameters);

			// Two step-table objects form the two sides of the self-join: from-step rows and
			// to-step rows.
			var stepsFirst = queryContext.GetProcessStep();
			var stepsSecond = queryContext.GetProcessStep();

			var join = new SqlSelect(stepsFirst.Table);
			var fromStep = new SqlConstant(from);
			var toStep = new SqlConstant(to);
			var onexpr = JoinForBetweenSteps(stepsFirst, stepsSecond, fromStep, toStep);
			join.AddJoin(SqlJoinType.Inner, stepsSecond.Table, onexpr);

			// Grouped by instance, step and change time below, this yields, for each from-step
			// entry, the seconds to the nearest later to-step entry. A from-step at 10:00 with
			// to-steps at 10:05 and 10:30 gives 300.
			var value = SqlExtensions.Min(SqlExtensions.DateDiff(ETimeInterval.Second1, stepsFirst.Changed.Expression, stepsSecond.Changed.Expression)).Typed(MetadataType.NullableInt);

			join.AddColumn(stepsFirst.InstanceId.Expression);
			join.AddColumn(stepsFirst.Changed.Expression);
			join.AddColumn(value.Expression);

			join.GroupBy.Add(stepsFirst.InstanceId.Expression);
			join.GroupBy.Add(stepsFirst.Step.Expression);
			join.GroupBy.Add(stepsFirst.Changed.Expression);

			// The outer select groups the inner rows by instance and arrival time (change time
			// plus duration), so several from-step entries leading to the same to-step entry
			// collapse. Entries at 10:00 and 10:10 before a to-step at 10:30 give 1800 and 1200,
			// and the minimum keeps 1200.
			var select = new SqlSelect(join);

			var instance = stepsFirst.InstanceId.Alias(join);
			var computedValue = value.Alias(join);
			var time = stepsFirst.Changed.Alias(join);
			ITypedExpression<ISqlExpression> calculatedTime = new SqlFunction("ADD_SECONDS", time.Expression, computedValue.Expression).Typed(computedValue.Type);
			select.GroupBy.Add(instance.Expression);
			select.GroupBy.Add(calculatedTime.Expression);
			return Tuple.Create(select, instance, computedValue.Transform(item => SqlExtensions.Min(item), null), calculatedTime);
		}

		/// <summary>
		/// Pairs rows of the same instance where the first is at the from-step, the second at the
		/// to-step, and the first changed strictly earlier; equal timestamps do not match.
		/// </summary>
		private static SqlMathExpression JoinForBetweenSteps(ProcessStepsTable stepsFirst, ProcessStepsTable stepsSecond, SqlConstant fromStep, SqlConstant toStep)
		{
			return SqlExtensions.Math(stepsFirst.InstanceId.Expression, SqlOperator.Equal, stepsSecond.InstanceId.Expression,
				SqlOperator.And, stepsFirst.Step.Expression, SqlOperator.Equal, fromStep,
				SqlOperator.And, stepsSecond.Step.Expression, SqlOperator.Equal, toStep,
				SqlOperator.And, stepsFirst.Changed.Expression, SqlOperator.Less, stepsSecond.Changed.Expression);
		}

		/// <summary>
		/// Counts rows of the instance select per drill-down group. With applyFilters false, the
		/// metric's own FilterOptions instance filter is dropped, while user, common and final
		/// filters still apply.
		/// </summary>
		private MetricQuery BuildNumberOfInstances(QueryParameters queryParameters, ICollection<ColumnDrillDown> drillDownValues, ReaderParameters parameters, bool applyFilters = true)
		{
			if (queryParameters == null)
				throw new ArgumentNullException(nameof(queryParameters));
			if (drillDownValues == null)
				throw new ArgumentNullException(nameof(drillDownValues));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			var queryContext = new QueryContext(Project, parameters, queryParameters, applyFilters);
			var select = queryContext.Select;
			var value = SqlExtensions.Count(SqlConstant.Star);
			select.AddColumn(value);
			var drillDowns = GetDrillDowns(queryContext, drillDownValues, parameters);
			ApplyDrillDowns(select, drillDowns);
			var computeResult = value.Typed(MetadataType.NullableInt);
			return new MetricQuery(select, computeResult, null, queryContext.Time, drillDowns, queryContext.Dimensions, queryContext.Queries);
		}


		/// <summary>
		/// Divides the filtered count by the unfiltered count of the same drill-down group: 30 of
		/// 120 instances gives 0.25.
		/// </summary>
		private MetricQuery BuildRatio(QueryParameters queryParameters, ICollection<ColumnDrillDown> drillDownValues, ReaderParameters parameters)
		{
			if (queryParameters == null)
				throw new ArgumentNullException(nameof(queryParameters));
			if (drillDownValues == null)
				throw new ArgumentNullException(nameof(drillDownValues));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			// Both sub-queries get the same drill-downs, so their keys match for the lookup in
			// total.DrillDowns below.
			var selected = BuildNumberOfInstances(queryParameters, drillDownValues, parameters);
			var total = BuildNumberOfInstances(queryParameters, drillDownValues, parameters, false);

			var ratioSelect = new SqlSelect(selected.Select);

			// Builds the join condition by AND-combining one equality per drill-down between the
			// two sub-queries, starting from an empty expression.
			var joinf = selected.DrillDowns
				.Select(left => new { left, right = total.DrillDowns[left.Key] })
				.Select(a => QueryExtensions.MakeEquals(a.left.Value.Alias(selected.Select).Expression, a.right.Alias(total.Select).Expression, false))
				.Aggregate(new SqlMathExpression(), (exp, op) => exp.AndAdd(op));
			// Selected is the FROM and total is inner-joined, so a group without any filtered
			// instance produces no row rather than a zero ratio.
			ratioSelect.AddJoin(SqlJoinType.Inner, total.Select, joinf);

			// Drill-downs and dimensions are re-aliased to the selected sub-query, because the
			// ratio select reads from it.
			var dds = selected.DrillDowns.Alias(selected.Select).ToDrillDownDictionary();
			var dims = selected.Dimensions.Alias(selected.Select).ToDictionary();

			// The numerator is cast to float so the division does not truncate to an integer.
			var correctedResult = SqlExtensions.Math(selected.Result.Alias(selected.Select).AsType(MetadataType.NullableFloat), SqlExtensions.OpDivide, total.Result.Expression.Reference(total.Select));
			ratioSelect.AddColumn(correctedResult);
			ratioSelect.AddColumns(dds.Values.Expressions());
			var result = correctedResult.Typed(MetadataType.NullableFloat);
			var time = selected.Time.Alias(selected.Select);

			return new MetricQuery(ratioSelect, result, null, time, dds, dims, selected.Queries);
		}

		/// <summary>
		/// Each drill-down expression is both selected and grouped by, so aggregates in the select
		/// are computed per drill-down combination.
		/// </summary>
		private static void ApplyDrillDowns(SqlSelect select, IEnumerable<KeyValuePair<ColumnDrillDown, ITypedExpression<ISqlExpression>>> drilldowns)
		{
			if (select == null)
				throw new ArgumentNullException(nameof(select));
			if (drilldowns == null)
				throw new ArgumentNullException(nameof(drilldowns));
			foreach (var dd in drilldowns)
			{
				select.Columns.Add(dd.Value.Expression);
				select.GroupBy.Add(dd.Value.Expression);
			}
		}

		private MetricQuery BuildQueueForStep(ProcessQueueDefinition definition, QueryParameters queryParameters, ICollection<ColumnDrillDown> drillDownValues, ReaderParameters parameters)
		{
			if (definition == null)
				throw new ArgumentNullException(nameof(definition));
			if (queryParameters == null)
				throw new ArgumentNullException(nameof(queryParameters));
			if (drillDownValues == null)
				throw new ArgumentNullException(nameof(drillDownValues));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			// Uses the timed drill-down with the lowest Frequency value, if any; it decides
			// whether the queue is measured per period or as one snapshot.
			var timeDrillDown = drillDownValues.Where(item => item.Key.IsTimed)
				.OrderBy(item => item.Key.Frequency).FirstOrDefault();
			// this func calculates queue value
			Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> buildValue;
			// The chosen function receives the step entry time, the reference time and the
			// instance id. Age averages the waiting seconds and ignores the instance; Length
			// counts distinct instances and ignores the times.
			switch (definition.Measure)
			{
				case ProcessQueueMeasure.Age:
					buildValue = (stepFrom, time, instance) => GetQueueLengthExperssion(stepFrom.Expression, time.Expression);
					break;
				case ProcessQueueMeasure.Length:
					buildValue = (stepFrom, time, instance) => SqlExtensions.Count(instance.Expression, true).Typed(MetadataType.NullableInt);
					break;
				default:
					string message = $"Measure {definition.Measure} is not supported for process metrics of type Queue";
					throw new ArgumentOutOfRangeException(nameof(definition.Measure), definition.Measure, message);
			}

			// Without a timed drill-down, the queue is evaluated once, at the end of the requested
			// time interval.
			MetricQuery result = timeDrillDown != null ?
				BuildQueueForStepGeneral(definition, queryParameters, drillDownValues, timeDrillDown, buildValue, parameters) :
				BuildQueueForStepWithoutTimeDrillDown(definition, queryParameters, drillDownValues, buildValue, parameters);

			// we have to protect the query from the result to be more than int max value, otherwise we get an exception because we cast the column 'result' to the int value
			return ProtectFromResultOverflow(result);
		}

		/// <summary>
		/// For each row, computes the seconds between entering the step and the reference time, and
		/// averages them as an integer. If DATEDIFF_IN_DAYS gives a positive n, the result is n
		/// times 86400 plus the signed seconds from stepFrom shifted by n days to time. For
		/// example, with n = 2 and the shifted time 7200 seconds after the reference, the result is
		/// 172800 - 7200 = 165600.
		/// </summary>
		private static ITypedExpression<SqlFunction> GetQueueLengthExperssion(ISqlExpression stepFrom, ISqlExpression time)
		{
			if (stepFrom == null)
				throw new ArgumentNullException(nameof(stepFrom));
			if (time == null)
				throw new ArgumentNullException(nameof(time));
			var days = new SqlFunction("DATEDIFF_IN_DAYS", stepFrom, time);
			var condExpr = SqlExtensions.Math(days, SqlExtensions.OpGreaterThan, SqlExtensions.Zero);
			//if there more than one day then we calculate (n-1)day in seconds + 1st day in seconds (because the interval between the time and the date of the step must be trimmed for the fist day)
			var thenaexpr = SqlExtensions.Math(days, SqlExtensions.OpMultiply, SecondsInDay, SqlExtensions.OpAdd, SqlExtensions.DateDiff(ETimeInterval.Second1, SqlExtensions.DateAdd(stepFrom, ETimeInterval.Day1, days), time));
			var elseexpr = SqlExtensions.DateDiff(ETimeInterval.Second1, stepFrom, time);
			return SqlExtensions.Average(SqlExtensions.IfThenElse(condExpr, thenaexpr, elseexpr)).Typed(MetadataType.NullableInt);
		}

		/// <summary>
		/// Joins the step rows that describe waiting at the queue step with one row per period from
		/// the period query, and aggregates the waiting rows per period and drill-down.
		/// </summary>
		private MetricQuery BuildQueueForStepGeneral(ProcessQueueDefinition definition, QueryParameters queryParameters, ICollection<ColumnDrillDown> drillDownValues, ColumnDrillDown timeDrillDown, Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> buildValue, ReaderParameters parameters)
		{
			if (definition == null)
				throw new ArgumentNullException(nameof(definition));
			if (queryParameters == null)
				throw new ArgumentNullException(nameof(queryParameters));
			if (drillDownValues == null)
				throw new ArgumentNullException(nameof(drillDownValues));
			if (timeDrillDown == null)
				throw new ArgumentNullException(nameof(timeDrillDown));
			if (buildValue == null)
				throw new ArgumentNullException(nameof(buildValue));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			// build the main query
			var queryContext = new QueryContext(Project, parameters, queryParameters);

			var select = queryContext.Select;
			var pr = queryContext.GetProcessStep();
			// Step rows are inner-joined to instances by instance id.
			select.JoinedTables.Add(queryContext.JoinForSteps(pr));
			var step = new SqlConstant(definition.Step);

			var isCurrentState = GetIsCurrentStateForQueue(definition, queryContext, pr);
			// Keeps rows that left the queue step (previous step equals it), plus the row that is
			// the instance's current entry into that step.
			select.Where.AndAdd(SqlExtensions.Math(pr.PreviousStep.Expression, SqlOperator.Equal, step, SqlExtensions.OpOr, isCurrentState));

			// this call will produce a query that will return a list of times, that is used to define the periods
			var timeval = DateTimeValuesQuery.Build(new[] { timeDrillDown }, parameters.Calendar, parameters.TimeInterval);
			// For MySQL 5 connections, the period query also gets a condition on rownum.
			if (parameters.ConnectionInformation.DatabaseType == EDatabaseType.MySql5)
				timeval.Query.Where.AndAdd(new SqlDirectExpression("rownum"), SqlExtensions.OpNotEqual, SqlExtensions.MinusOne);
			// The period column of the generated time query; it becomes both the time drill-down
			// value and the basis of each period's end.
			var rowespecial = timeval.DrillDowns[timeDrillDown].Expression;

			// this query selects all the times that are not grouped
			var unGrouped = new SqlSelect(timeval.Query);

			var time = rowespecial.Reference(timeval.Query);
			// The end of each period is its start plus one unit of the drill-down frequency; queue
			// state is measured at this moment.
			ITypedExpression<ISqlExpression> endtime = TypedExpression.Typed<ISqlExpression>(SqlExtensions.DateAdd(time, timeDrillDown.Key.Frequency, 1), MetadataType.NullableDateTime);
			// 1 for the instance's current entry into the queue step, 0 for rows that have already
			// left it.
			var expr = new SqlCase(SqlExtensions.Zero, Pair.Create<ISqlExpression, ISqlExpression>(isCurrentState, SqlExtensions.One));
			select.AddColumn(pr.PreviousTime.Expression);
			select.AddColumn(pr.Changed.Expression);
			select.AddColumn(pr.InstanceId.Expression);
			select.AddColumn(expr);
			var prlocaltime = pr.PreviousTime.Alias(select);
			var timelocaltime = pr.Changed.Alias(select);
			var playedlocal = pr.InstanceId.Alias(select);
			var curstepquery = expr.Reference(select);
			// Entry time into the queue: PreviousTime for rows that left the step, and Changed for
			// the current-state row, since there Changed is the time the step was entered.
			var exprcase = new SqlCase(prlocaltime.Expression, Pair.Create<ISqlExpression, ISqlExpression>(SqlExtensions.Math(curstepquery, SqlExtensions.OpEqual, SqlExtensions.One), timelocaltime.Expression));

			// The value is built on the sub-query aliases, so it is evaluated in the outer,
			// period-level select.
			var value = buildValue(exprcase.Typed(MetadataType.NullableDateTime), endtime, playedlocal);
			unGrouped.AddColumn(value.Expression);

			// this operator links instances with the times from the unGrouped query
			// it checks for two things: 1. the step that is currently entered started in this period and, 2. the step that is currently exiting finished during this period
			var jexpr = SqlExtensions.Math(curstepquery, SqlExtensions.OpEqual, SqlExtensions.Zero, SqlExtensions.OpAnd, SqlExtensions.Math(prlocaltime.Expression, SqlOperator.Less, endtime.Expression, SqlOperator.And, endtime.Expression, SqlOperator.LessOrEqual, timelocaltime.Expression), SqlExtensions.OpOr,
				curstepquery, SqlExtensions.OpEqual, SqlExtensions.One, SqlExtensions.OpAnd, timelocaltime.Expression, SqlOperator.LessOrEqual, endtime.Expression);
			// Inner join, so a period with no matching rows produces no output row. For example,
			// with a one-day frequency, an item that entered the previous afternoon and left after
			// the period end counts, while one that left before the end does not.
			unGrouped.AddJoin(SqlJoinType.Inner, select, jexpr);

			// prepare drill downs for the query
			var drillDowns = GetDrillDowns(queryContext, drillDownValues, parameters)
				.Select(item =>
				{
					ITypedExpression<ISqlExpression> selectDrillDownColumn;
					// Non-time drill-downs are added as columns of the inner select and referenced
					// from the outer one. The time drill-down maps to the generated period column
					// rather than to the instance time dimension.
					if (item.Key != timeDrillDown)
					{
						var parentDrillDownClrmnAlias = select.AddColumn(item.Value.Expression); // drillDown columns will be used in two selects
						selectDrillDownColumn = parentDrillDownClrmnAlias.Reference(select).Typed(item.Value.Type);
					}
					else
						selectDrillDownColumn = time.Typed(MetadataType.NullableDateTime);
					return new { item, alias = selectDrillDownColumn };
				})
				.Select(a => Pair.Create(a.item.Key, a.@alias))
				.ToDrillDownDictionary()
				.AsReadOnly();

			ApplyDrillDowns(unGrouped, drillDowns);

			// The period end is returned as the query's time.
			return new MetricQuery(unGrouped, value, null, endtime, drillDowns, queryContext.Dimensions, queryContext.Queries);
		}

		/// <summary>
		/// True only for the step row that is the instance's current state at the queue step: the
		/// instance is at that step, the row is at that step, and their ordinals are equal.
		/// </summary>
		private static SqlMathExpression GetIsCurrentStateForQueue(ProcessQueueDefinition definition,
			QueryContext context, ProcessStepsTable processStep)
		{
			var step = new SqlConstant(definition.Step);
			return SqlExtensions.Math(context.Instance.Step.Expression, SqlExtensions.OpEqual, step,
				SqlExtensions.OpAnd, processStep.Step.Expression, SqlExtensions.OpEqual, step,
				SqlExtensions.OpAnd, processStep.Ordinal.Expression, SqlExtensions.OpEqual, context.Instance.Ordinal.Expression);
		}

		/// <summary>
		/// Measures the queue at one moment, the end of the requested interval, in a single
		/// aggregate over the instance select.
		/// </summary>
		private MetricQuery BuildQueueForStepWithoutTimeDrillDown(ProcessQueueDefinition definition, QueryParameters queryParameters, ICollection<ColumnDrillDown> drillDownValues, Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> buildValue, ReaderParameters parameters = null)
		{
			var queryContext = new QueryContext(Project, parameters, queryParameters);
			var step = new SqlConstant(definition.Step);
			var pr = queryContext.GetProcessStep();
			// When parameters are null, the reference moment falls back to the end of an infinite
			// interval.
			var maxTime = TypedExpression.Typed(new SqlConstant((parameters?.TimeInterval ?? DateTimeInterval.Infinity()).To), MetadataType.NullableDateTime); //maxTime = infinity or forever maximum global time, if there is no global filter
			var prltime = pr.PreviousTime.Expression;
			var chltime = pr.Changed.Expression;
			var played = pr.InstanceId;
			var curState = GetIsCurrentStateForQueue(definition, queryContext, pr);
			// Entry time is PreviousTime for rows that left the step, and Changed for the
			// instance's current-state row.
			var condExpr = new SqlCase(prltime, Pair.Create<ISqlExpression, ISqlExpression>(curState,
				chltime));
			var value = buildValue(condExpr.Typed(MetadataType.NullableDateTime), maxTime, played);

			var select = queryContext.Select;
			select.AddColumn(value.Expression);

			var linksJoin = SqlExtensions.Math(pr.InstanceId.Expression, SqlOperator.Equal, queryContext.Instance.InstanceId.Expression);
			// Joins every step row of each instance, and the WHERE below keeps the relevant ones.
			select.AddJoin(SqlJoinType.Inner, pr.Table, linksJoin);

			// Keeps rows that left the queue step and were still waiting at maxTime (entered
			// before it, left at or after it), plus current-state rows entered before maxTime. No
			// interval filter is applied for queue metrics, so earlier history is not cut off.
			var where = SqlExtensions.Math(pr.PreviousStep.Expression, SqlExtensions.OpEqual, step, SqlExtensions.OpAnd, prltime, SqlExtensions.OpLessThan, maxTime.Expression //past history filter
				, SqlExtensions.OpAnd, chltime, SqlExtensions.OpGreaterThanOrEqual, maxTime.Expression //present state filter
				, SqlExtensions.OpOr, queryContext.Instance.Step.Expression, SqlExtensions.OpEqual, step, SqlExtensions.OpAnd, pr.Step.Expression, SqlExtensions.OpEqual, step //actual state filter
					, SqlExtensions.OpAnd, pr.Ordinal.Expression, SqlExtensions.OpEqual, queryContext.Instance.Ordinal.Expression
					, SqlExtensions.OpAnd, chltime, SqlExtensions.OpLessThan, maxTime.Expression); //all filters are implemented by this OR condition (history &| present &| actual)
			select.Where.AndAdd(where);

			var dds = GetDrillDowns(queryContext, drillDownValues, parameters);

			ApplyDrillDowns(select, dds);

			return new MetricQuery(select, value, null, queryContext.Time, dds, queryContext.Dimensions, queryContext.Queries);
		}

		//the metric query result column needs to be adjusted so that if it overflows the maximum Int value,
		//the value is set to the maximum Int value, otherwise it fails to cast to Int32
		private MetricQuery ProtectFromResultOverflow(MetricQuery metricQuery)
		{
			if (metricQuery == null)
				throw new ArgumentNullException(nameof(metricQuery));
			// The original query becomes the FROM of a new select, so the clamped value can be
			// computed on its aliased result column.
			var originalSelect = metricQuery.Select;
			var result = metricQuery.Result;
			Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> protectedValueFunc = column =>
			{
				var resultColumnReference = column.Expression.Reference(originalSelect);
				// Values of Int32.MaxValue and above become Int32.MaxValue and all others pass through
				// unchanged. A NULL fails the comparison and so stays NULL.
				return SqlExtensions.IfThenElse(SqlExtensions.Math(resultColumnReference, SqlExtensions.OpGreaterThanOrEqual, MaxIntValue), MaxIntValue, resultColumnReference).Typed(column.Type);
			};
			var valueColumn = result.Expression;
			var protectedValue = protectedValueFunc(result);
			// Re-projects every column of the original select by reference, replacing only the
			// result column with the clamped expression: 3000000000 becomes 2147483647, and 120
			// stays 120.
			var newColumns = originalSelect.Columns.Select(
				column => column == valueColumn ? protectedValue.Expression : (ISqlExpression)column.Reference(originalSelect));
			var select = new SqlSelect(originalSelect, newColumns);

			// Weight, time, drill-downs and dimensions are re-aliased to the original select,
			// because the new select reads them from it.
			var protectedWeight = metricQuery.Weight?.Alias(originalSelect);
			var protectedTime = metricQuery.Time?.Alias(originalSelect);
			var protectedDrilldowns = metricQuery.DrillDowns.Alias(originalSelect);
			var protectedDimentions = metricQuery.Dimensions.Alias(originalSelect);

			return new MetricQuery(select, protectedValue, protectedWeight, protectedTime, protectedDrilldowns, protectedDimentions, metricQuery.Queries, metricQuery.External);
		}

		/// <summary>
		/// Maps each drill-down to the expression it groups by. A dimension id missing from the
		/// context's dictionary throws KeyNotFoundException.
		/// </summary>
		private static DrillDownReadOnlyDictionary<ITypedExpression<ISqlExpression>> GetDrillDowns(QueryContext context, ICollection<ColumnDrillDown> drillDownCollection, ReaderParameters parameters = null)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (drillDownCollection == null)
				throw new ArgumentNullException(nameof(drillDownCollection));
			// Without parameters, the default calendar options are used for time bucketing.
			var calendar = parameters?.Calendar ?? default(CalendarOptions);

			Func<DrillDownKey, ITypedExpression<ISqlExpression>> getExpr = key =>
			{
				switch (key.Kind)
				{
					case DrillDownKind.Dimension:
						return context.Dimensions[key.DimensionId];
					case DrillDownKind.DateTime:
						// A time drill-down without a frequency, or a context without a time
						// dimension, maps to null.
						if (key.Frequency == ETimeInterval.Default || context.Time == null)
							return null;
						// Buckets the metric's time dimension at the drill-down frequency using
						// the calendar.
						return context.Time.Expression.Measure(key.Frequency, calendar).Typed(MetadataType.NullableDateTime);
					case DrillDownKind.SwimlaneGroup:
					case DrillDownKind.ProcessFilterDefinition:
					case DrillDownKind.ProcessStep:
					case DrillDownKind.ProcessTransition:
						return SqlShadowCopy.ShadowCopy(SqlExtensions.Null).Typed(key.GetMetadataType()); // Dummy column for backward compatibility of KPI results 
					default:
						throw new ArgumentOutOfRangeException();
				}
			};
			// The result is keyed by the drill-down itself and keeps the order of the input
			// collection.
			return drillDownCollection.ToDrillDownDictionary(item => item, item => getExpr(item.Key)).AsReadOnly();
		}

		/// <summary>
		/// Holds the per-query state shared by one builder call: the filtered instance select, the
		/// instance table over its FROM, dimension columns and the time column. Construction order
		/// matters because later members read earlier ones.
		/// </summary>
		private sealed class QueryContext
		{
			public QueryContext(Project project, ReaderParameters parameters, QueryParameters queryParameters, bool applyFilterOptions = true)
			{
				if (project == null)
					throw new ArgumentNullException(nameof(project));
				if (parameters == null)
					throw new ArgumentNullException(nameof(parameters));
				if (queryParameters == null)
					throw new ArgumentNullException(nameof(queryParameters));
				Parameters = parameters;
				QueryParameters = queryParameters;
				Process = QueryParameters.Metric.Process.Document;
				QueryTables = ProcessQueryTables.Default(Process);

				// Built before Instance, Dimensions and Time, because those are derived from this
				// select's FROM.
				ProcessQuery = BuildSelect(parameters, project, queryParameters, applyFilterOptions);

				var metadata = MetadataService.GetProcess(Process);
				Instance = new ProcessInstancesTable(Select.From, metadata);
				// One column of the instance table per metadata dimension, keyed by dimension id.
				Dimensions = Instance.Metadata.Dimensions.ToDictionary(item => item.Key, item => Instance.Table.CreateColumn(item).AsSimple());

				// Throws KeyNotFoundException if the metric's time dimension is not among the
				// process dimensions.
				Time = Dimensions[((DataDefs.DocumentModels.Metric)QueryParameters.Metric).TimeDimensionId];

				// Runs after Time is assigned. The call inside BuildSelect happens while Time is
				// still null and adds no condition, so this is where the interval filter is
				// actually added.
				ApplyTimeFilter(ProcessQuery.Query, Parameters.TimeInterval);
			}

			public ITypedExpression<ISqlExpression> Time { get; }
			public IReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> Dimensions { get; }
			public SqlSelect Select => ProcessQuery.Query;
			public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries => ProcessQuery.Queries;
			private QueryParameters QueryParameters { get; }
			private ReaderParameters Parameters { get; }
			public ProcessInstancesTable Instance { get; }
			private IxbeDor.Insight.DataDefs.Process.Process Process { get; }
			private ProcessQueryTables QueryTables { get; }

			private ProcessQuery ProcessQuery { get; }

			/// <summary>
			/// Joins a steps table to the instance table on instance id; inner join by default.
			/// </summary>
			public SqlJoin JoinForSteps(ProcessStepsTable stepColumns, SqlJoinType joinType = SqlJoinType.Inner)
			{
				if (stepColumns == null)
					throw new ArgumentNullException(nameof(stepColumns));
				return new SqlJoin(joinType, stepColumns.Table, SqlExtensions.Math(Instance.InstanceId.Expression, SqlExtensions.OpEqual, stepColumns.InstanceId.Expression));
			}

			/// <summary>
			/// Each call builds a separate steps-table object. BetweenStepsSubSelect calls it twice
			/// for the two sides of its self-join.
			/// </summary>
			public ProcessStepsTable GetProcessStep()
			{
				var metadata = MetadataService.GetProcess(Process);
				return new ProcessStepsTable(QueryTables.CreateStepsTable(), metadata);
			}

			/// <summary>
			/// Collects all filters into process reader parameters and builds the instance query
			/// through ProcessQueryBuilder. The user filters are grouped per dimension key, and
			/// dimension filters come from the query parameters.
			/// </summary>
			private ProcessQuery BuildSelect(ReaderParameters parameters, Project project, QueryParameters queryParameters, bool applyFilterOptions = true)
			{
				if (parameters == null)
					throw new ArgumentNullException(nameof(parameters));
				if (project == null)
					throw new ArgumentNullException(nameof(project));
				if (queryParameters == null)
					throw new ArgumentNullException(nameof(queryParameters));
				var dimensions = queryParameters.Metric.Dimensions();
				var filters = parameters.UserFilters.GetFilterValues(dimensions, parameters.ConnectionInformation.DatabaseType)
					.ToMultiDictionary(item => item.Key.Key, item => item.Value);
				var slFilters = queryParameters.Filters.Where(item => item.Key.IsDimension)
					.ToDictionary(item => item.Key.DimensionId, item => item.Value);

				var readerParameters = new ProcessReaderParameters(project.SourceId, queryParameters.Metric.Process.ObjectId(), ProcessItemKind.InstancesWithSteps,
					parameters.Calendar) { ApplyTranslations = false };
				readerParameters.DimensionIdFilters.Add(parameters.CommonFilters);
				readerParameters.DimensionIdFilters.Add(filters);
				readerParameters.DimensionIdFilters.Add(slFilters);
				readerParameters.DimensionValueFilters.Add(parameters.FinalFilters);
				// Passing false for applyFilterOptions drops only the metric's own instance
				// filter, which is how BuildRatio gets its denominator.
				readerParameters.InstanceFilter = applyFilterOptions ? queryParameters.Metric.FilterOptions.ToExpression(project, queryParameters.Metric.Process.ObjectId()) : null;
				var processParameters = readerParameters;
				var queryBuilder = new ProcessQueryBuilder(project, processParameters);
				var metricQuery = queryBuilder.Build(ProcessItemKind.Instances, QueryTables);
				// The columns are cleared so each metric builder adds only its own, while FROM,
				// joins and WHERE stay.
				metricQuery.Query.Columns.Clear();

				ApplyTimeFilter(metricQuery.Query, Parameters.TimeInterval);

				return metricQuery;
			}

			/// <summary>
			/// Adds the interval filter on the time dimension only for an actual interval and a
			/// known time column. Queue metrics are excluded because their builders compare step
			/// times against the interval end themselves.
			/// </summary>
			private void ApplyTimeFilter(SqlSelect select, DateTimeInterval interval)
			{
				if (select == null)
					throw new ArgumentNullException(nameof(select));
				if (interval == null)
					throw new ArgumentNullException(nameof(interval));
				// for the queue metric the interval filter is not applied here
				if (interval.IsActual && Time != null &&
					!(QueryParameters.Metric.Definition is ProcessQueueDefinition))
				{
					var filterExpressions = SqlExtensions.CreateFilter(interval, Time.Expression);
					select.Where.AndAdd(filterExpressions);
				}
			}
		}

		/// <summary>
		/// Immutable inputs for one query. Filters default to an empty read-only dictionary, so
		/// BuildSelect can enumerate them without a null check.
		/// </summary>
		private sealed class QueryParameters
		{
			public QueryParameters(ProcessMetric metric, IEnumerable<ColumnDrillDown> drillDowns, IReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> filters = null)
			{
				if (metric == null)
					throw new ArgumentNullException(nameof(metric));
				Metric = metric;
				// Drill-downs are converted to a read-only drill-down collection, which BuildQuery
				// then passes on as an ICollection.
				DrillDowns = DrillDownCollections.ToDrillDownCollection(drillDowns).AsReadOnly();
				Filters = filters ?? Sequence.EmptyReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>>();
			}

			public ProcessMetric Metric { get; }
			public DrillDownReadOnlyCollection DrillDowns { get; }
			public IReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> Filters { get; }
		}
	}
}
