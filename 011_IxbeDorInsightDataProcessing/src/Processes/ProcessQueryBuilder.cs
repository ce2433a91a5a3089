/*
 * Builds the grouped SQL selects behind the swimlane path, swimlane transition, process chart and
 * full-path results. Each public builder starts from BuildCore, which supplies a query and a
 * context, and chooses which instance or step columns serve as path, interval bounds and step
 * keys. All but the full-path builder collect these in TimeStatisticsParameters and pass them to
 * BuildTimeStatisticsQuery. That method either aggregates the source directly or wraps a
 * database-specific percentile subquery. It then finds each result column by its alias, so callers
 * get positions rather than fixed column orders. The full-path builder skips time statistics and
 * groups instance rows by drill-down, translation and path with a row count.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal sealed partial class ProcessQueryBuilder
    {
        /// <summary>
        /// Column aliases given to the output columns of the time-statistics selects;
        /// BuildTimeStatisticsQuery looks up each result position by these names, so renaming one
        /// changes which index it returns.
        /// </summary>
        private const string DrillDownAlias = "DrillDown";
        private const string TranslationAlias = "Translation";
        private const string PathAlias = "Path";
        private const string TransitionNumberAlias = "TransitionNumber";
        private const string FromStepAlias = "FromStep";
        private const string ToStepAlias = "ToStep";
        private const string TimeAlias = "Time";
        private const string CountAllAlias = "CountAll";
        private const string CountAlias = "Count";
        private const string RowNumberAlias = "RowNumber";
        private const string PercentileIndex50Alias = "PercentileIndex50";
        private const string PercentileIndex75Alias = "PercentileIndex75";
        private const string PercentileIndex90Alias = "PercentileIndex90";

        #region Aliases

        private const string OrdinalAlias = "Ordinal";
        private const string MinAlias = "Min";
        private const string MaxAlias = "Max";
        private const string AverageAlias = "Average";
        private const string StdDevAlias = "StdDev";
        private const string MedianAlias = "Median";
        private const string Percentile75Alias = "Percentile75";
        private const string Percentile90Alias = "Percentile90";

        #endregion

        /// <summary>
        /// Interpolates a percentile from rows ranked by rowNumber at a fractional index. The
        /// result is the time at row TRUNC(index) plus the fraction times the gap to the time at
        /// the next row. Example: index 2.5, times 10 at row 2 and 20 at row 3 give 10 + 0.5 * (20
        /// - 10) = 15. Each part is an aggregate, so the expression can sit in a grouped select.
        /// </summary>
        private static ITypedExpression<ISqlExpression> GetPercentile(ITypedExpression<ISqlExpression> time, ITypedExpression<ISqlExpression> rowNumber, ITypedExpression<ISqlExpression> index)
        {
            if (time == null)
                throw new ArgumentNullException(nameof(time));
            if (rowNumber == null)
                throw new ArgumentNullException(nameof(rowNumber));
            if (index == null)
                throw new ArgumentNullException(nameof(index));

            var truncIndex = new SqlFunction("TRUNC", new ISqlExpression[] { index.Expression, SqlExtensions.Zero });
            var plusOne = SqlExtensions.Math(truncIndex, SqlExtensions.OpAdd, SqlExtensions.One);
            var equalTruncIndex = SqlExtensions.Math(rowNumber.Expression, SqlExtensions.OpEqual, truncIndex);
            var equalPlusOne = SqlExtensions.Math(rowNumber.Expression, SqlExtensions.OpEqual, plusOne);
            // MAX reads the fractional part as an aggregate value for the group.
            var fractional = SqlExtensions.Max(SqlExtensions.Math(index.Expression, SqlExtensions.OpSubtract, truncIndex), false);
            // Rows other than the truncated index add NULL, so the sum is NULL when no row has
            // that number, and the whole result is then NULL.
            var timeEqualTruncIndex = SqlExtensions.Sum(SqlExtensions.IfThenElse(equalTruncIndex, time.Expression, SqlExtensions.Null), false);
            // Non-matching rows add zero here, so without a next row this term is 0 rather than
            // NULL.
            var timeEqualPlusOne = SqlExtensions.Sum(SqlExtensions.IfThenElse(equalPlusOne, time.Expression, SqlExtensions.Zero), false);
            return SqlExtensions.Math(timeEqualTruncIndex, SqlExtensions.OpAdd, fractional, SqlExtensions.OpMultiply, SqlExtensions.OpLeftBracket, timeEqualPlusOne, SqlExtensions.OpSubtract, timeEqualTruncIndex, SqlExtensions.OpRightBracket)
                .Typed(MetadataType.NullableFloat);
        }

        /// <summary>
        /// Statistics cover each instance's whole lifetime, from its creation time to its last
        /// change, grouped by its full or collapsed path.
        /// </summary>
        public SwimlaneQuery BuildSwimlanePathQuery()
        {
            var (query, context) = BuildCore(ProcessItemKind.Instances, null, true);
            var parameters = new TimeStatisticsParameters(context)
            {
                CollapsePath = Parameters.CollapsePaths
            };
            // With CollapsePaths set, this filter must be empty, because BuildTimeStatisticsQuery
            // rejects collapsing combined with excluded steps.
            parameters.ExcludeSteps.Add(Parameters.ExcludeStepsFilter);
            parameters.SourceQuery = query;
            parameters.DrillDown = GetTrellisDrillDownExpression(context);
            parameters.Path = Parameters.CollapsePaths ? context.Instances.CollapsedPath : context.Instances.FullPath;
            parameters.IntervalStart = context.Instances.Created;
            parameters.IntervalEnd = context.Instances.Changed;
            parameters.TimeStatistics.Add(ExpandTimeStatistics(Parameters.SwimlaneTimeStatistics));
            var queryParameters = BuildTimeStatisticsQuery(parameters);
            return new SwimlaneQuery(queryParameters.Select, queryParameters.PathIndex, queryParameters.CountAllIndex, queryParameters.DrillDownIndex, queryParameters.TranslationIndex, queryParameters.StatisticIndexes, null);
        }

        public SwimlaneTransitionQuery BuildSwimlaneTransitionQuery()
        {
            var (query, context) = BuildCore(ProcessItemKind.InstancesWithSteps, null, true);
            var instanceId = context.Instances.InstanceId;
            var ordinal = context.Steps.Ordinal;
            ITypedExpression<ISqlExpression> transitionNumber;
            // The step ordinal is used directly as the transition number only when no steps are
            // removed or merged, or for an unknown database type; otherwise the numbering is
            // recomputed per instance.
            if (!Parameters.CollapsePaths && !Parameters.ExcludeStepsFilter.Any() || context.DatabaseType == EDatabaseType.Unknown_Database)
            {
                transitionNumber = ordinal;
            }
            else
            {
                // Steps are numbered in ascending ordinal order and the instance id is passed as
                // the second argument, so numbering is gap-free after steps are removed or merged.
                var rowNumber = new SqlOrderBy(ordinal.Expression, SqlOrderByDirection.Ascending);
                transitionNumber = SqlExtensions.RowNumber(rowNumber, instanceId.Expression).Typed(MetadataType.Int);
            }
            var parameters = new TimeStatisticsParameters(context)
            {
                CollapsePath = Parameters.CollapsePaths
            };
            parameters.ExcludeSteps.Add(Parameters.ExcludeStepsFilter);
            parameters.SourceQuery = query;
            parameters.DrillDown = GetTrellisDrillDownExpression(context);
            parameters.Path = Parameters.CollapsePaths ? context.Instances.CollapsedPath : context.Instances.FullPath;
            parameters.TransitionNumber = transitionNumber;
            // Each transition spans from the previous step's time to this step's change time.
            parameters.IntervalStart = context.Steps.PreviousTime;
            parameters.IntervalEnd = context.Steps.Changed;
            parameters.TimeStatistics.Add(ExpandTimeStatistics(Parameters.TransitionTimeStatistics));
            var queryParameters = BuildTimeStatisticsQuery(parameters);
            return new SwimlaneTransitionQuery(queryParameters.Select, queryParameters.PathIndex, queryParameters.TransitionIndex, queryParameters.CountAllIndex, queryParameters.DrillDownIndex, queryParameters.TranslationIndex, queryParameters.StatisticIndexes, null);
        }

        /// <summary>
        /// Groups transitions by their from-step and to-step pair instead of by path, so no path or
        /// transition number is set.
        /// </summary>
        public ProcessChartQuery BuildProcessChartQuery()
        {
            var (query, context) = BuildCore(ProcessItemKind.InstancesWithSteps, null, true);
            var parameters = new TimeStatisticsParameters(context)
            {
                CollapsePath = Parameters.CollapsePaths
            };
            parameters.ExcludeSteps.Add(Parameters.ExcludeStepsFilter);
            parameters.SourceQuery = query;
            parameters.DrillDown = GetTrellisDrillDownExpression(context);
            parameters.IntervalStart = context.Steps.PreviousTime;
            parameters.IntervalEnd = context.Steps.Changed;
            parameters.FromStep = context.Steps.PreviousStep;
            parameters.ToStep = context.Steps.Step;
            parameters.TimeStatistics.Add(ExpandTimeStatistics(Parameters.TransitionTimeStatistics));
            var queryParameters = BuildTimeStatisticsQuery(parameters);
            return new ProcessChartQuery(queryParameters.Select, queryParameters.FromStepIndex, queryParameters.ToStepIndex, queryParameters.CountAllIndex, queryParameters.DrillDownIndex, queryParameters.TranslationIndex, queryParameters.StatisticIndexes, null);
        }

        /// <summary>
        /// Builds its own grouped count instead of using time statistics, and reuses only the
        /// source, joins and filters of the core query, not its select items.
        /// </summary>
        public ProcessFullPathQuery BuildProcessFullPathQuery()
        {
            var (query, context) = BuildCore(ProcessItemKind.Instances, null, true);
            var drillDown = GetTrellisDrillDownExpression(context);
            var drillDownColumn = drillDown?.Expression as SqlColumn;
            // A translation column is added only when the drill-down is a plain column with a
            // translation registered under that column's name.
            var translation = drillDownColumn != null ? query.Translations.GetValueOrDefault(drillDownColumn.Name, null) : null;
            var path = context.Instances.FullPath;
            var countAll = SqlExtensions.CountAll().Typed(MetadataType.Int);
            var selectItems = new ITypedExpression<ISqlExpression>[] { drillDown, translation, path, countAll }.Where(item => item != null);
            var groupByItems = new ITypedExpression<ISqlExpression>[] { drillDown, translation, path }.Where(item => item != null);

            var sqlSelectBuilder = new SqlSelectBuilder
            {
                Source = query.Query.Source
            };
            sqlSelectBuilder.Items.Add(selectItems);
            sqlSelectBuilder.GroupBy.Add(groupByItems);
            sqlSelectBuilder.Joins.Add(query.Query.JoinedTables);
            sqlSelectBuilder.Where.Add(query.Query.Where.Items);

            var select = sqlSelectBuilder.ToSqlSelect();
            // Indexes are sorted by position and read in select-item order, skipping the null
            // drill-down and translation items. With no drill-down, for example, indexes[0] is the
            // path and indexes[1] the row count.
            var indexes = sqlSelectBuilder.CreateIndexes().OrderBy(item => item.Index).ToList();
            var resultsCounter = 0;
            var drillDownIndex = drillDown != null ? indexes[resultsCounter++] : null;
            var translationIndex = translation != null ? indexes[resultsCounter++] : null;
            var pathIndex = indexes[resultsCounter++];
            var countAllIndex = indexes[resultsCounter];
            return new ProcessFullPathQuery(select, pathIndex, countAllIndex, drillDownIndex, translationIndex, query.Queries);
        }

        /// <summary>
        /// Picks the direct or percentile-subquery form, then maps each output column to its
        /// position by alias. Every requested statistic is paired with the index of its own aliased
        /// column.
        /// </summary>
        private static TimeStatisticsQuery BuildTimeStatisticsQuery(TimeStatisticsParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            // Collapsing paths and excluding steps together is refused, so callers must choose one
            // of the two.
            if (parameters.CollapsePath && parameters.ExcludeSteps.Any())
                throw new InvalidOperationException("parameters.CollapsePath && parameters.ExcludeSteps.Any(), Can not calculate with step filters and path collapsing");

            var subQuery = !parameters.IsNeedSubquery ? BuildSingleQuery(parameters) : BuildMultipleQuery(parameters);
            var queryParameters = new TimeStatisticsQuery
            {
                Select = subQuery.Source,
                DrillDownIndex = subQuery.GetIndex(DrillDownAlias),
                TranslationIndex = subQuery.GetIndex(TranslationAlias),
                PathIndex = subQuery.GetIndex(PathAlias),
                TransitionIndex = subQuery.GetIndex(TransitionNumberAlias),
                FromStepIndex = subQuery.GetIndex(FromStepAlias),
                ToStepIndex = subQuery.GetIndex(ToStepAlias),
                CountAllIndex = subQuery.GetIndex(CountAllAlias)
            };
            queryParameters.StatisticIndexes.Add(parameters.TimeStatistics.Select(item => Pair.Create(item, subQuery.GetIndex(GetStatisticColumnAlias(item)))));
            return queryParameters;
        }

        /// <summary>
        /// Aggregates the source rows in one grouped select, using the key columns plus the Time
        /// column the source builder exposes.
        /// </summary>
        private static ProcessQueryBuilder.SubQuery BuildSingleQuery(TimeStatisticsParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            var columnAliases = KeyColumnAliases.Append(TimeAlias).ToHashSet();
            var builder = GetSourceBuilder(parameters, columnAliases);

            var keys = GetColumns(builder, KeyColumnAliases).ToList();
            var statisticColumns = GetTimeStatisticColumns(parameters.TimeStatistics, column => GetColumn(builder, column));
            var countAll = WithAliasPrefix(SqlExtensions.CountAll().Typed(MetadataType.Int), CountAllAlias);
            var selectItems = keys.Concat(statisticColumns).Append(countAll).Where(item => item != null).ToList();
            var groupByItems = keys;
            // The source builder comes with its own item list, which is replaced by the grouped
            // keys, statistics and row count. Grouping uses the same key columns as the select.
            builder.Items.Clear();
            builder.Items.Add(selectItems);
            builder.GroupBy.Add(groupByItems);
            return ProcessQueryBuilder.SubQuery.Create(builder);
        }

        /// <summary>
        /// The database context builds a subquery, and its key, statistic and count columns are
        /// aggregated by an outer select grouped by the keys. The count precedes the statistics
        /// here, which is harmless because indexes are resolved by alias.
        /// </summary>
        private static ProcessQueryBuilder.SubQuery BuildMultipleQuery(TimeStatisticsParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            var subQuery = parameters.DataBaseContext.BuildPercentileIndexQuery(parameters);
            var statisticColumns = GetTimeStatisticColumns(parameters.TimeStatistics, subQuery.GetColumn);
            var countAll = WithAliasPrefix(SqlExtensions.CountAll().Typed(MetadataType.Int), CountAllAlias);
            var keys = subQuery.GetColumns(KeyColumnAliases).ToList();
            var selectItems = keys.Append(countAll).Concat(statisticColumns).Where(item => item != null);
            var groupByItems = keys;
            var builder = new SqlSelectBuilder
            {
                Source = subQuery.Source
            };
            builder.Items.Add(selectItems);
            builder.GroupBy.Add(groupByItems);
            return ProcessQueryBuilder.SubQuery.Create(builder);
        }

        /// <summary>
        /// Removes every excluded step from a path string by nesting one SQL REPLACE per distinct
        /// step. For steps a and b this gives REPLACE(REPLACE(path, a, ''), b, ''). A null path
        /// yields null, but a null step list throws.
        /// </summary>
        private static ITypedExpression<ISqlExpression> FilterPath(ITypedExpression<ISqlExpression> path, IEnumerable<int> excludeSteps)
        {
            if (path == null)
            {
                return null;
            }
            if (excludeSteps == null)
            {
                throw new ArgumentNullException(nameof(excludeSteps));
            }
            ISqlExpression expression = path.Expression;
            // Distinct keeps duplicate step numbers from adding repeated REPLACE calls.
            var stepItems = excludeSteps.Distinct().Select(step => ProcessExtensions.ToPathStepItem(step));
            foreach (string stepItem in stepItems)
            {
                expression = new SqlFunction("REPLACE", new ISqlExpression[]
                {
                    expression,
                    new SqlConstant(stepItem),
                    new SqlConstant(string.Empty)
                });
            }
            return expression.Typed(MetadataType.String);
        }

        /// <summary>
        /// Returns null when no trellis drill-down key is set, and the builders then leave out the
        /// drill-down and translation columns.
        /// </summary>
        private ITypedExpression<ISqlExpression> GetTrellisDrillDownExpression(QueryBuilderContext context)
        {
            if (!Parameters.TrellisChartDrillDownKey.HasValue)
            {
                return null;
            }
            return BuildDrillDownExpression(context, Parameters.TrellisChartDrillDownKey.Value);
        }

        /// <summary>
        /// Widens the requested statistics to whole sets. An empty request stays empty. Any
        /// non-empty request yields every simple statistic, plus every percentile statistic if at
        /// least one percentile was asked for, so asking only for the minimum still computes all
        /// simple statistics.
        /// </summary>
        private static IEnumerable<TimeStatisticsKind> ExpandTimeStatistics(IEnumerable<TimeStatisticsKind> timeStatistics)
        {
            if (timeStatistics == null)
            {
                throw new ArgumentNullException("timeStatistics");
            }

            // The input is materialized once because it is tested twice below.
            var timeStatisticsCollection = timeStatistics.AsCollection();
            if (!timeStatisticsCollection.Any())
            {
                return timeStatisticsCollection;
            }

            return timeStatisticsCollection.Any(item => PercentileTimeStatistics.Contains(item))
                ? SimpleTimeStatistics.Concat(PercentileTimeStatistics)
                : SimpleTimeStatistics;
        }

        private static SqlSelectBuilder GetSourceBuilder(TimeStatisticsParameters parameters, ISet<string> columnAliases)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // The filtered source builder from the database context is used only when transitions
            // are numbered and the path is collapsed or steps are excluded. Every other case uses
            // the base builder.
            return (parameters.CollapsePath || parameters.ExcludeSteps.Any()) && parameters.TransitionNumber != null
                ? parameters.DataBaseContext.GetSourceBuilderFiltered(parameters, columnAliases)
                : GetSourceBuilderBase(parameters, columnAliases);
        }
    }
}
