/*
 * Builds pieces of SQL for process queries from a shared QueryBuilderContext: filters on step
 * transitions, ORDER BY lists, and a step-title translation join. It also merges date ranges by
 * matching kind and holds static tables for time statistics. Transition filters either become a
 * LIKE on the instance path or an EXISTS subquery over a steps table that is tied back to the
 * current instance row. Ordering reads translations from the context by dimension id. The
 * step-title translation is added to the context only when step data is requested or sorted on.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal sealed partial class ProcessQueryBuilder
    {
        /// <summary>
        /// Turns a selected transition into filter operands. Only codes 2, 8, 9 and 10 are handled,
        /// and any other code throws. Codes 9 and 10 match the instance FullPath with LIKE. Codes 2
        /// and 8 build step conditions that are wrapped in EXISTS.
        /// </summary>
        private static ISqlOperand[] GetSelectedTransitionFilter(QueryBuilderContext context, TransitionSelection value) {
            if (context == null)
                throw new ArgumentNullException("context");
            // Maps a step number to SQL constants for the keys of that node's successors in the
            // graph.
            Func<int, IEnumerable<SqlConstant>> GetFromTransitions = number
                => context
                    .Graph[number]
                    .Next
                    .Select(node => new SqlConstant(node.Key));
            // Maps a step number to SQL constants for the keys of that node's predecessors in the
            // graph.
            Func<int, IEnumerable<SqlConstant>> GetToTransitions = number
                => context
                    .Graph[number]
                    .Previous
                    .Select(node => new SqlConstant(node.Key));
            ISqlOperand[] previousProcessStep = null;
            ISqlOperand[] processStep = null;
            ISqlOperand[] instanceId = null;
            var stepsTable = context.CreateStepsContext();
            int code = value.GetCode();
            switch (code) {
                case 2:
                    previousProcessStep = new ISqlOperand[3] {
                        stepsTable.PreviousStep.Expression,
                        SqlOperator.Equal,
                        new SqlConstant(value.FromValue())
                    };
                    // The NOT IN list holds the successors of the from-step in the graph, so only
                    // rows that leave the from-step to a step outside the graph's successors
                    // qualify.
                    SqlConstant[] nextSteps = GetFromTransitions(value.FromValue()).ToArray();
                    // With no successors, processStep stays null, which avoids building an empty
                    // NOT IN list.
                    processStep = nextSteps.Any() ? SqlOperator.GetNotIn(stepsTable.Step.Expression, nextSteps, context.DatabaseType)
                                              : null;
                    break;
                case 8:
                    // Matches rows that enter the to-step from no step (a NULL previous step) or
                    // from a step that is not a graph predecessor.
                    List<SqlConstant> previousSteps = GetToTransitions(value.ToValue()).ToList();
                    // The brackets keep the OR grouped once the condition is joined with AND to
                    // the other conditions. If there are no predecessors, no previous-step
                    // condition is added.
                    previousProcessStep = !previousSteps.Any()
                        ? null
                        : new List<ISqlOperand>() {
                            SqlExtensions.OpLeftBracket,
                            stepsTable.PreviousStep.Expression,
                            SqlOperator.IsNull,
                            SqlOperator.Or,
                            SqlOperator.GetNotIn(stepsTable.PreviousStep.Expression, previousSteps, context.DatabaseType),
                            SqlExtensions.OpRightBracket
                        }.ToArray();
                    processStep = new ISqlOperand[3] {
                        stepsTable.Step.Expression,
                        SqlOperator.Equal,
                        new SqlConstant(value.ToValue())
                    };
                    break;
                case 9:
                    // A trailing '%' gives a prefix match, so FullPath must begin with the
                    // to-step's path item.
                    string pattern = value.ToValue().ToPathStepItem() + '%';
                    instanceId = SqlExtensions.CreateLike(context.Instances.FullPath.Expression, pattern, '\0');
                    break;
                case 10:
                    // Leading and trailing '%' match the from-step item followed directly by the
                    // to-step item anywhere in FullPath.
                    string transitionPattern = ('%' + value.FromValue().ToPathStepItem() + value.ToValue().ToPathStepItem()) + '%';
                    instanceId = SqlExtensions.CreateLike(context.Instances.FullPath.Expression, transitionPattern, '\0');
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Invalid code generated! Value is \"{0}\", code is {1}.", value, code));
            }

            // Path-based filters apply to the instances table directly and need no EXISTS
            // subquery.
            if (instanceId != null)
                return instanceId;
            // Tying the steps row's InstanceId to the outer instance row makes the EXISTS test per
            // instance.
            var items = SqlExtensions.Math(new ISqlOperand[] { stepsTable.InstanceId.Expression, SqlOperator.Equal, context.Instances.InstanceId.Expression })
                .AndAdd(processStep)
                .AndAdd(previousProcessStep)
                .Items;
            return new ISqlOperand[] { stepsTable.Table.BuildExists(items, context.Project.SourceId.DeployDatabaseType) };
        }

        /// <summary>
        /// Produces ORDER BY entries lazily from the sort options. The time expression, when given,
        /// replaces the table's Changed column for timed keys.
        /// </summary>
        private static IEnumerable<SqlOrderBy> GetOrderBy(QueryBuilderContext context, ISqlExpression time = null) {
            if (context == null)
                throw new ArgumentNullException("context");
            // Steps are sorted on the steps table. Every other item kind is sorted on the
            // instances table.
            ProcessTable table = context.ItemKind == ProcessItemKind.Steps ? (ProcessTable)context.Steps : context.Instances;
            Func<DrillDownKey, SortOptions, IEnumerable<ISqlExpression>> sorts = (key, sort) => {
                ISqlExpression pointer;
                // Timed keys are sorted by the start of the interval that the value falls in, at
                // the key's frequency and under the parameters' calendar.
                if (key.IsTimed) {
                    pointer = time ?? table.Changed.Expression;
                    return new ISqlExpression[] { SqlExtensions.IntervalStart(pointer, key.Frequency, context.Parameters.Calendar) };
                }
                var column = table.Properties[key.DimensionId];
                // A translated sort orders by the translated text first, then by the raw column as
                // a tie-breaker.
                if (sort.ByTranslation && context.Translations.TryGetValue(key.DimensionId, out ITypedExpression<ISqlExpression> expression)) {
                    return new ISqlExpression[] { expression.Expression, column.Expression };
                }
                return new SqlColumn[] { column.Expression };
            };
            // The result selector gives every expression from one sort key that key's direction.
            // For example, a descending translated sort yields two descending entries.
            IEnumerable<SqlOrderBy> orderBy = from item in context.Parameters.SortOptions.SelectMany(item => sorts(item.Key, item.Value), (item, field) => new SqlOrderBy(field, item.Value.Direction()))
                                                 select item;
            // Instance id and step ordinal come first, so rows stay grouped per instance in step
            // order. User sorts only break ties after these keys.
            if (context.ItemKind == ProcessItemKind.InstancesWithSteps) {
                orderBy = new SqlOrderBy[] {
                    new SqlOrderBy(context.Steps.InstanceId.Expression, SqlOrderByDirection.Ascending),
                    new SqlOrderBy(context.Steps.Ordinal.Expression, SqlOrderByDirection.Ascending)
                }.Concat(orderBy);
            }
            return orderBy;
        }

        /// <summary>
        /// Reduces many range filters to at most one range per matching kind by intersecting the
        /// bounds of each kind. Because this is an iterator, the null check runs only on the first
        /// MoveNext, not at the call.
        /// </summary>
        internal static IEnumerable<Tuple<EIntervalMatching, DateTimeRange>> MergeIntervals(IEnumerable<Tuple<EIntervalMatching, DateTimeRange>> intervals) {
            if (intervals == null)
                throw new ArgumentNullException("intervals");
            DateTime? startedLeft = default;
            DateTime? startedRight = default;
            DateTime? finishedLeft = default;
            DateTime? finishedRight = default;
            DateTime? coveredLeft = default;
            DateTime? coveredRight = default;
            DateTime? intersectedLeft = default;
            DateTime? intersectedRight = default;
            // Takes the smaller value and ignores nulls: (null, 09:00) gives 09:00, (08:00, 09:00)
            // gives 08:00, and (08:00, null) gives 08:00.
            Func<DateTime?, DateTime?, DateTime?> minOrOther = (first, second) => first.HasValue && !(first > second) ? first : second;
            // Takes the larger value and ignores nulls, which narrows left bounds.
            Func<DateTime?, DateTime?, DateTime?> maxOrOther = (first, second) => first.HasValue && !(first < second) ? first : second;
            // An inverted or empty range collapses to a point: (10:00, 09:00) becomes (10:00,
            // 10:00). Open-ended ranges pass through unchanged.
            Func<DateTime?, DateTime?, DateTimeRange> createCheckedInterval = (left, right) => !left.HasValue || !right.HasValue || !(left.Value >= right) ? new DateTimeRange(left, right) : new DateTimeRange(left, left);
            foreach (var item in intervals) {
                var (matching, dateTimeRange) = item;
                DateTime? left = dateTimeRange.Left;
                DateTime? right = dateTimeRange.Right;
                // Matching values not listed here are skipped, since the switch has no default.
                switch (matching) {
                    // The right bound of a Default filter goes into startedRight. The block
                    // after the loop decides whether it moves to the covered range.
                    case EIntervalMatching.Default:
                        coveredLeft = maxOrOther(coveredLeft, left);
                        startedRight = minOrOther(startedRight, right);
                        continue;
                    case EIntervalMatching.Intersected:
                        intersectedLeft = maxOrOther(intersectedLeft, left);
                        intersectedRight = minOrOther(intersectedRight, right);
                        continue;
                    case EIntervalMatching.Started:
                        startedLeft = maxOrOther(startedLeft, left);
                        startedRight = minOrOther(startedRight, right);
                        continue;
                    case EIntervalMatching.Finished:
                        finishedLeft = maxOrOther(finishedLeft, left);
                        finishedRight = minOrOther(finishedRight, right);
                        continue;
                    // Included tightens the left bound of Started and the right bound of Finished.
                    case EIntervalMatching.Included:
                        startedLeft = maxOrOther(startedLeft, left);
                        finishedRight = minOrOther(finishedRight, right);
                        continue;
                }
            }

            // Example: one Default range [09:00, 17:00] sets coveredLeft to 09:00 and startedRight
            // to 17:00. Because 09:00 < 17:00, the right bound moves to covered, giving Default
            // (09:00, 17:00) and no Started entry. With [18:00, 17:00], the right bound stays,
            // giving Default (18:00, null) and Started (null, 17:00).
            if (coveredLeft.HasValue) {
                DateTime? currentLeft = coveredLeft;
                DateTime? currentRight = startedRight;
                // Both bounds must be set. A null on either side leaves startedRight where it is.
                if ((currentLeft.HasValue & currentRight.HasValue ? currentLeft.GetValueOrDefault() < currentRight.GetValueOrDefault() : false)) {
                    coveredRight = startedRight;
                    startedRight = new DateTime?();
                }
            }
            // Each kind is yielded at most once, and only when at least one of its bounds is set.
            // The order is Default, Started, Finished, Intersected.
            if (coveredLeft.HasValue)
                yield return Tuple.Create(EIntervalMatching.Default, createCheckedInterval(coveredLeft, coveredRight));
            if (startedLeft.HasValue || startedRight.HasValue)
                yield return Tuple.Create(EIntervalMatching.Started, createCheckedInterval(startedLeft, startedRight));
            if (finishedLeft.HasValue || finishedRight.HasValue)
                yield return Tuple.Create(EIntervalMatching.Finished, createCheckedInterval(finishedLeft, finishedRight));
            if (intersectedLeft.HasValue || intersectedRight.HasValue)
                yield return Tuple.Create(EIntervalMatching.Intersected, createCheckedInterval(intersectedLeft, intersectedRight));
        }

        private sealed partial class CommonContext : IDataBaseContext {
            /// <summary>
            /// Stores only the database type that the context reports.
            /// </summary>
            public CommonContext(EDatabaseType databaseType) {
                DatabaseType = databaseType;
            }
        }

        /// <summary>
        /// Registers a translated Step expression with its join so that queries can show or sort by
        /// step titles instead of step numbers.
        /// </summary>
        private static void ApplyStepsView(QueryBuilderContext context, ProcessTable table) {
            if (context == null)
                throw new ArgumentNullException("context");
            if (table == null)
                throw new ArgumentNullException("table");

            // The join is added only if step data is requested or a sort uses the step key.
            // Otherwise the method returns early.
            var allowSteps = context.Parameters.Properties.Step || context.Parameters.SortOptions.ContainsKey(new DrillDownKey(ProcessMetadata.Step.Key));
            if (!allowSteps) return;

            // Pairs each graph step number with its localized title or event text.
            var translation = context
                .Graph
                .Steps
                .Select(item => new { item, title = context.Localize(item.TitleOrEvent)})
                .Select(a => Pair.Create(a.item.Number, a.title));

            // Builds a lookup query with an integer key and a nullable string value.
            var query = TranslationViewQuery.Create(context.Metadata.ObjectId, translation, MetadataType.Int, MetadataType.NullableString);
            // A left join keeps step rows that have no matching title row.
            var join = SqlJoin.Left(query.Query, query.Value.Expression, table.Step.Expression, false);
            var expression = query.GetTranslatedValue();
            context.AddTranslation(ProcessMetadata.Step.Key, expression, new[] { join });
        }

        private static readonly SqlDirectExpression AssignOp = new SqlDirectExpression(":=");

        /// <summary>
        /// MySQL's null-safe equality, which is true when both sides are NULL.
        /// </summary>
        private static readonly ISqlExpression MySqlNullSafeEqual = new SqlDirectExpression("<=>");

        /// <summary>
        /// Simple kinds wrap an aggregate of the time expression as a nullable float and ignore the
        /// row-number and index arguments. Percentile kinds pass all three arguments to
        /// GetPercentile.
        /// </summary>
        private static readonly ReadOnlyDictionary<TimeStatisticsKind, Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>>> StatisticFunctions =
            new Dictionary<TimeStatisticsKind, Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>>>() {
                { TimeStatisticsKind.Min, (time, rowNumber, index) => TypedExpression.Typed(SqlExtensions.Min(time.Expression, false), MetadataType.NullableFloat) },
                { TimeStatisticsKind.Max, (time, rowNumber, index) => TypedExpression.Typed(SqlExtensions.Max(time.Expression, false), MetadataType.NullableFloat) },
                { TimeStatisticsKind.Average, (time, rowNumber, index) => TypedExpression.Typed(SqlExtensions.Average(time.Expression, false), MetadataType.NullableFloat) },
                { TimeStatisticsKind.StdDev, (time, rowNumber, index) => TypedExpression.Typed(SqlExtensions.StdDev(time.Expression, false), MetadataType.NullableFloat) },
                { TimeStatisticsKind.Median, (time, rowNumber, index) => GetPercentile(time, rowNumber, index) },
                { TimeStatisticsKind.Percentile75, (time, rowNumber, index) => GetPercentile(time, rowNumber, index) },
                { TimeStatisticsKind.Percentile90, (time, rowNumber, index) => GetPercentile(time, rowNumber, index) }
            }.AsReadOnly();

        /// <summary>
        /// The fraction for each percentile kind: the median is 0.5. The keys are the same as in
        /// PercentileTimeStatistics.
        /// </summary>
        private static readonly ReadOnlyDictionary<TimeStatisticsKind, double> PercentileValues =
            new Dictionary<TimeStatisticsKind, double>() {
                { TimeStatisticsKind.Median, 0.5 },
                { TimeStatisticsKind.Percentile75, 0.75 },
                { TimeStatisticsKind.Percentile90, 0.9 }
            }.AsReadOnly();

        /// <summary>
        /// Together with PercentileTimeStatistics, this splits the seven keys of StatisticFunctions
        /// into two sets that do not overlap.
        /// </summary>
        private static ReadOnlyHashSet<TimeStatisticsKind> SimpleTimeStatistics { get; } =
            new HashSet<TimeStatisticsKind>() {
                TimeStatisticsKind.Min,
                TimeStatisticsKind.Max,
                TimeStatisticsKind.Average,
                TimeStatisticsKind.StdDev
            }.AsReadOnly();

        private static ReadOnlyHashSet<TimeStatisticsKind> PercentileTimeStatistics { get; } =
            new HashSet<TimeStatisticsKind>() {
                TimeStatisticsKind.Median,
                TimeStatisticsKind.Percentile75,
                TimeStatisticsKind.Percentile90
            }.AsReadOnly();

        private static ReadOnlyHashSet<string> KeyColumnAliases { get; } =
            new ReadOnlyHashSet<string>(new string[] { "DrillDown", "Translation", "Path", "TransitionNumber", "FromStep", "ToStep" });

        /// <summary>
        /// A Guid-typed SQL constant that holds the swimlane group's OtherGroupId.
        /// </summary>
        private static ISqlExpression OtherSwimlaneGroupId { get; } =
            new SqlConstant(DbType.Guid, DataDefs.Components.Process.SwimlaneGroup.OtherGroupId);
    }
}
