/*
 * Builds the SQL select behind a process query. BuildCore creates a QueryBuilderContext over the
 * instance and step tables and joins the steps when the context has them. It then optionally adds
 * translation joins and applies either a single-instance filter or a chain of interval, custom,
 * selection, dimension, process and user filters. Finally it gathers property, attribute and
 * translation columns and packages them with the context's metadata into a ProcessQuery. The
 * context is shared mutable state: joins, columns, WHERE operands and translations pile up across
 * these calls, so the call order decides what later steps can see. The translation helpers chain
 * translation tables through their Name dimension and merge the candidates with COALESCE. The
 * interval helpers turn a DateTimeRange and a matching mode into an operand list that is ANDed
 * into the WHERE clause.
 */
namespace IxbeDor.Insight.DataProcessing.Processes
{
    // ---------------------------------------------------------------------------------------------

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.Components;
    using IxbeDor.Insight.DataDefs.Process;
    using IxbeDor.Insight.DataProcessing.Expressions;
    using IxbeDor.Insight.DBCore.SqlLayer;
    using IxbeDor.Insight.DataDefs.DocumentModels;

    // ---------------------------------------------------------------------------------------------

    internal sealed partial class ProcessQueryBuilder
    {
        // -----------------------------------------------------------------------------------------

        private static ITypedExpression<ISqlExpression> BuildProcessTransitionDrillDownExpression(
                QueryBuilderContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // For instance-level items the drill-down value is just the instances' Step column, so
            // no transition text is built.
            if (context.ItemKind == ProcessItemKind.Instances)
                return context.Instances.Step;

            // The previous step is turned into text and NULL is replaced by an empty string.
            // Without this, the first step of an instance, which has no previous step, would make
            // the whole concatenation NULL. With it, previous 3 and step 5 give "3-5", and a first
            // step 5 gives "-5".
            ISqlExpression leftNull = SqlExtensions.ToString(context.Steps.PreviousStep.Expression)
                                                   .IsNull(SqlExtensions.EmptyString);

            var separator = new SqlConstant('-'.ToString());

            SqlFunction right = SqlExtensions.ToString(context.Steps.Step.Expression);

            // The concatenation is wrapped and typed as a ProcessTransition drill-down, so callers
            // can group by it like any other typed expression.
            return new SqlMathExpression(leftNull.Concat(separator).Concat(right))
                       .Typed(DrillDownTypes.ProcessTransition);
        }

        // -----------------------------------------------------------------------------------------

        private Tuple<ProcessQuery, QueryBuilderContext> BuildCore(ProcessItemKind itemKind,
                                                                   ProcessQueryTables tables = null,
                                                                   bool applyOrderBy = true)
        {
            // When the caller passes no tables, the defaults derived from Process are used.
            ProcessQueryTables queryTables = tables ?? ProcessQueryTables.Default(Process);
            // Every Apply* call below writes into this context, and the final select is assembled
            // only from what it holds.
            var context = new QueryBuilderContext(Project, Parameters, itemKind, queryTables);

            ///////////////////////////////////////////////////////////////////

            bool steps = context.HasSteps;

            // The inner join on instance id keeps only instances that have at least one step row
            // whenever steps take part in the query.
            if (steps)
            {
                var join = SqlJoin.Inner(context.Steps.Table, context.Instances.InstanceId.Expression,
                                         context.Steps.InstanceId.Expression, false);

                context.Joins.Add(join);
            }

            // The selected instance id comes from the steps table when it is joined, so each step
            // row carries its own instance id, and from the instances table otherwise.
            ProcessTable table = !steps
                                     ? (ProcessTable)context.Instances
                                     : context.Steps;

            // The returned column index is passed to ProcessQuery so readers can find the instance
            // id among the selected columns.
            ExpressionIndex instanceId = context.AddColumn(table.InstanceId);

            if (Parameters.ApplyTranslations)
            {
                // Translations attach to the steps table only for Steps items. For every other
                // kind they attach to the instances table, even when steps are joined.
                ProcessTable tableToApplyTranslation = context.ItemKind != ProcessItemKind.Steps
                                                           ? (ProcessTable)context.Instances
                                                           : context.Steps;

                ApplyTranslations(context, tableToApplyTranslation);

                // This check relies on ApplyTranslations having already registered any step
                // translation, so moving ApplyStepsView before it would add a second mapping for
                // the step key.
                if (!context.Translations.ContainsKey(ProcessMetadata.Step.Key))
                    // add custom step to step expression mapping view
                    ApplyStepsView(context, tableToApplyTranslation);
            }

            // When the selection names one instance, that equality is the only row filter; the
            // interval and all other filters are skipped entirely.
            if (!ApplyInstanceId(context))
            {
                ApplyInterval(context);
                ApplyFilters(context);
                ApplySelection(context);
                ApplyDimensionFilters(context);
                ApplyProcessFilters(context);
                ApplyUserFilters(context);
            }

            // Dimension drill-downs are appended to the requested properties so their columns are
            // selected too and appear in the property map.
            IEnumerable<string> dimensions = Parameters.DrillDowns
                                                       .Where(item => item.Key.Kind == DrillDownKind.Dimension)
                                                       .Select(item => item.Key.DimensionId);

            // Each key maps to the column index that GetPropertyExpression adds. Keys stay in
            // order: requested properties first, then drill-down dimension ids.
            OrderedDictionary<string, ExpressionIndex> properties = Parameters.Properties.Concat(dimensions)
                                                                              .ToOrderedDictionary(item => item,
                                                                                  item => GetPropertyExpression(
                                                                                      context, steps, item),
                                                                                  comparer: null);

            OrderedDictionary<string, ExpressionIndex> attributes =
                Parameters.Attributes.ToOrderedDictionary(item => item,
                                                          item => GetAttributeExpression(context, steps, item),
                                                          comparer: null);

            // Translation columns are added after the property and attribute columns, in the order
            // the translations were registered on the context.
            var translations = context.Translations.ToOrderedDictionary(item => item.Key,
                                                                        item => context.AddColumn(item.Value),
                                                                        comparer: null);

            // With applyOrderBy false the select gets a null ORDER BY, leaving row order to the
            // database.
            IEnumerable<SqlOrderBy> orderBy = applyOrderBy
                                                  ? GetOrderBy(context)
                                                  : null;

            // The FROM table is always the instances table; steps and translations enter only
            // through the accumulated joins.
            var query = new ProcessQuery(
                new SqlSelect(context.Instances.Table, context.Columns.Expressions(), joins: context.Joins,
                              where: context.Where.Items, orderBy: orderBy), context.Metadata, instanceId,
                properties, attributes, translations, context.Queries);

            // The context is returned alongside the query so callers can reuse its tables,
            // metadata and sub-queries.
            return Tuple.Create(query, context);
        }

        /// <summary>
        /// Only requested properties whose dimension defines a Translation are handled. The join
        /// yields one dimension per matching property in property order, so a property listed twice
        /// is translated twice.
        /// </summary>
        private static void ApplyTranslations(QueryBuilderContext context, ProcessTable table)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (table == null)
                throw new ArgumentNullException(nameof(table));

            foreach (DimensionMetadata dimension in context.Parameters.Properties
                                                           .Join(context.Metadata.Dimensions
                                                                        .Where(item => item.Translation != null),
                                                                 property => property, dimension => dimension.Key,
                                                                 (property, dimension) => dimension))
            {
                ApplyTranslation(context, dimension, table);
            }
        }

        /// <summary>
        /// Builds the translation table id for the dimension and reads that dimension's property
        /// column from the given table. The context is updated only when a translation expression
        /// came back together with its joins.
        /// </summary>
        private static ITypedExpression<ISqlExpression> ApplyTranslation(QueryBuilderContext context,
                                                                         DimensionMetadata dimension,
                                                                         ProcessTable table)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (dimension == null)
                throw new ArgumentNullException(nameof(dimension));

            if (dimension.Translation == null)
                throw new ArgumentException($"{TranslationAlias} == null", nameof(dimension));

            if (table == null)
                throw new ArgumentNullException(nameof(table));

            var tableId = ObjectId.TranslationTable(dimension.Translation.Id, dimension.Translation.Name);
            var joins = new List<SqlJoin>();
            // The indexer expects the table to expose a column for every translated dimension key.
            ITypedExpression<SqlColumn> value = table.Properties[dimension.Key];
            ITypedExpression<ISqlExpression> translation = GetTranslation(context, tableId, value, joins);

            // A null translation means user filters ruled out every row of the translation table,
            // so the context gets nothing and the raw column stays untranslated.
            if (translation != null)
                context.AddTranslation(dimension.Key, translation, joins);

            return translation;
        }

        private static ITypedExpression<ISqlExpression> GetTranslation(QueryBuilderContext context,
                                                                       ObjectId tableId,
                                                                       ITypedExpression<ISqlExpression> value,
                                                                       ICollection<SqlJoin> joins)
        {
            // Collects candidate expressions, deepest chained translation first and the raw value
            // last, and merges them with COALESCE. The first non-null candidate wins, so a value
            // with no translation row falls back to its own text.
            var translations = GetTranslationCore(context, tableId, value, joins);

            if (translations == null)
                return null;

            // The result type is derived from all candidate types, so it can represent whichever
            // branch COALESCE returns.
            MetadataType type = MetadataType.ResultOf(translations.Types());

            return SqlExtensions.Coalesce(translations.Expressions()).Typed(type);
        }

        [SuppressMessage("Major Code Smell", "S1066:Collapsible \"if\" statements should be merged",
                         Justification = "Reviewed. Suppression is OK here.")]
        private static IReadOnlyCollection<ITypedExpression<ISqlExpression>> GetTranslationCore(
                QueryBuilderContext context,
                ObjectId tableId,
                ITypedExpression<ISqlExpression> value,
                ICollection<SqlJoin> joins,
                ICollection<Guid> stack = null)
        {
            // The stack holds the ids of translation tables on the current recursion path. It is
            // created on the first nested call and shared down the chain to stop cycles.
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (value == null)
                throw new ArgumentNullException(nameof(value));

            if (joins == null)
                throw new ArgumentNullException(nameof(joins));

            Project project = context.Project;
            TranslationTable translationTable = project.TranslationTables[tableId];
            DimensionMetadataCollection dimensions = translationTable.Dimensions();

            // Returning here before any join is added means an empty user filter on this table's
            // dimensions leaves the joins list unchanged.
            if (context.AllUserFilters.HasEmptyUserFilters(dimensions))
                return null;

            var query = new TranslationTableQuery(translationTable, context.Parameters.Locale);

            // User filters on the translation table's own dimensions become WHERE operands against
            // that table's columns, using the database type for SQL syntax.
            ISqlOperand[] where = context.AllUserFilters.GetSqlOperands(dimensions, d => query[d.Key].Expression,
                                                                        context.DatabaseType).ToArray();

            ITypedExpression<ISqlExpression> translationValue;

            // With filters, a sub-select of just the value and translation columns is built, and
            // positions 0 and 1 address those two columns through aliases.
            if (where.Any())
            {
                var filteredSource = new SqlSelect(query.Source,
                                                   new ISqlExpression[]
                                                       {
                                                           query.Value.Expression,
                                                           query.Translation.Expression
                                                       }, where: where);

                ExpressionIndex filteredValue = query.Value.Alias(filteredSource, 0);
                translationValue = query.Translation.Alias(filteredSource, 1);

                // A LEFT join keeps rows with no matching translation; their translation is NULL,
                // so COALESCE falls through to the next candidate.
                SqlJoin join = SqlJoin.Left(filteredSource, value.Expression, filteredValue.Expression,
                                            project.ConfigurationSettings.AllowNullsInDimensionValues);

                joins.Add(join);
            }
            else
            {
                translationValue = query.Translation;

                SqlJoin join = SqlJoin.Left(query.Source, value.Expression, query.Value.Expression,
                                            project.ConfigurationSettings.AllowNullsInDimensionValues);

                joins.Add(join);
            }

            var translations = new List<ITypedExpression<ISqlExpression>>();
            // The indexer expects every translation table to have a dimension keyed "Name".
            DimensionMetadata nameDimension = dimensions["Name"];

            TranslationTable nameTranslation = nameDimension.Translation != null
                                                   ? project.TranslationTables[nameDimension.Translation]
                                                   : null;

            // If the Name column is itself translated by another table, the translated text is
            // passed back in as the value to translate, and the extra joins go into the same list.
            // The id comparison skips a table that translates its own names.
            if (nameTranslation != null && (nameTranslation.Id != translationTable.Id))
            {
                // The check uses the next table's id, but the current table is what gets pushed.
                // In a chain A→B→A, A is pushed before B is visited, so B sees A in the stack and
                // does not recurse.
                if ((stack == null) || !stack.Contains(nameTranslation.Id))
                {
                    if (stack == null)
                        stack = new HashSet<Guid>();

                    stack.Add(translationTable.Id);

                    IReadOnlyCollection<ITypedExpression<ISqlExpression>> nameTranslations =
                        GetTranslationCore(context, ObjectId.TranslationTable(nameTranslation), translationValue,
                                           joins, stack);

                    // Removing the id after the call keeps the stack limited to the current path.
                    stack.Remove(translationTable.Id);

                    // The nested list already ends with this level's translation text as its raw
                    // fallback, so this level's own translation is not added again below.
                    if (nameTranslations != null)
                        translations.AddRange(nameTranslations);
                }
            }

            // Without a chained result, this table's translation is the only preferred candidate.
            if (!translations.Any())
                translations.Add(translationValue);

            // The raw value is cast to a nullable string but keeps its original type made
            // nullable, and it goes last as the final COALESCE fallback.
            ITypedExpression<ISqlExpression> custom =
                value.AsType(MetadataType.NullableString).Typed(value.Type.WithIsNullable(true));

            translations.Add(custom);

            return translations;
        }

        /// <summary>
        /// Returns true only when the selection filter carries an instance id. The caller uses that
        /// to skip every other row filter.
        /// </summary>
        private static bool ApplyInstanceId(QueryBuilderContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            ProcessSelectionFilter filter = context.Parameters.SelectionFilter;

            if (filter.InstanceId != null)
            {
                ProcessInstancesTable instances = context.Instances;
                var value = new SqlConstant(filter.InstanceId.Value);

                context.Where.AndAdd(instances.InstanceId.Expression, SqlExtensions.OpEqual, value);

                return true;
            }

            return false;
        }

        /// <summary>
        /// A null bound throws, so callers must reach this only for range sides the value code
        /// reports as present.
        /// </summary>
        private static SqlConstant GetExpression(DateTime? value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            return new SqlConstant(value.Value);
        }

        /// <summary>
        /// isFinished picks the branch: true narrows by changed date, false leaves the left bound
        /// unused, null also admits rows whose IsFinished column equals zero. With both bounds L
        /// and R and a null isFinished, the result is created &lt; R AND (changed &gt;= L OR
        /// IsFinished = 0).
        /// </summary>
        private static ISqlOperand[] GetDefaultIntervalFilter(ISqlExpression created, ISqlExpression changed,
                                                              ISqlExpression finished, DateTimeRange range,
                                                              bool? isFinished)
        {
            if (created == null)
                throw new ArgumentNullException(nameof(created));

            if (changed == null)
                throw new ArgumentNullException(nameof(changed));

            if (finished == null)
                throw new ArgumentNullException(nameof(finished));

            switch (range.GetValueCode())
            {
                case DateTimeRange.ValueCode.NoValue:
                    // An empty operand list adds nothing to the WHERE clause.
                    return SqlExtensions.EmptyExpressions;

                case DateTimeRange.ValueCode.HasOnlyLeft:
                {
                    // With only a left bound and isFinished null, an instance passes if it changed
                    // on or after L or its IsFinished column is zero. The brackets keep the OR
                    // from leaking into neighbouring AND terms.
                    return isFinished switch
                    {
                        true => new ISqlOperand[]
                                    {
                                        changed, SqlExtensions.OpGreaterThanOrEqual, GetExpression(range.Left)
                                    },

                        false => SqlExtensions.EmptyExpressions,

                        _ => new ISqlOperand[]
                                 {
                                     SqlExtensions.OpLeftBracket,
                                     changed,
                                     SqlExtensions.OpGreaterThanOrEqual,
                                     GetExpression(range.Left),
                                     SqlExtensions.OpOr,
                                     finished,
                                     SqlExtensions.OpEqual,
                                     SqlExtensions.Zero,
                                     SqlExtensions.OpRightBracket
                                 },
                    };
                }

                case DateTimeRange.ValueCode.HasOnlyRight: // non-finished and finished
                    return new ISqlOperand[] { created, SqlExtensions.OpLessThan, GetExpression(range.Right) };

                // Every other value code reads both Left and Right, so GetExpression throws if
                // either is null.
                default:
                {
                    switch (isFinished)
                    {
                        case true:
                            return new ISqlOperand[]
                                       {
                                           created, SqlExtensions.OpLessThan, GetExpression(range.Right),
                                           SqlExtensions.OpAnd,
                                           changed, SqlExtensions.OpGreaterThanOrEqual, GetExpression(range.Left)
                                       };

                        // With isFinished false only the creation bound applies.
                        case false:
                            return new ISqlOperand[]
                                       {
                                           created, SqlExtensions.OpLessThan, GetExpression(range.Right)
                                       };

                        default:
                            return new ISqlOperand[]
                                       {
                                           created, SqlExtensions.OpLessThan, GetExpression(range.Right),
                                           SqlExtensions.OpAnd,
                                           SqlExtensions.OpLeftBracket,
                                           changed, SqlExtensions.OpGreaterThanOrEqual, GetExpression(range.Left),
                                           SqlExtensions.OpOr,
                                           finished, SqlExtensions.OpEqual, SqlExtensions.Zero,
                                           SqlExtensions.OpRightBracket
                                       };
                    }
                }
            }
        }

        /// <summary>
        /// Both bounds are half-open, [L, R). An instance matches if its created or its changed
        /// value falls inside the range.
        /// </summary>
        private static ISqlOperand[] GetIntersectedIntervalFilter(ISqlExpression created, ISqlExpression changed,
                                                                  DateTimeRange range)
        {
            if (created == null)
                throw new ArgumentNullException(nameof(created));

            if (changed == null)
                throw new ArgumentNullException(nameof(changed));

            switch (range.GetValueCode())
            {
                case DateTimeRange.ValueCode.NoValue:
                    return SqlExtensions.EmptyExpressions;

                case DateTimeRange.ValueCode.HasOnlyLeft: // non-finished and finished
                    return new ISqlOperand[] { changed, SqlExtensions.OpGreaterThanOrEqual, GetExpression(range.Left) };

                case DateTimeRange.ValueCode.HasOnlyRight: // non-finished and finished
                    return new ISqlOperand[] { created, SqlExtensions.OpLessThan, GetExpression(range.Right) };

                default:
                {
                    // The constants are built once and reused in both bracketed comparisons.
                    SqlConstant left = GetExpression(range.Left);
                    SqlConstant right = GetExpression(range.Right);

                    return new ISqlOperand[]
                               {
                                   SqlExtensions.OpLeftBracket,
                                   created, SqlExtensions.OpGreaterThanOrEqual, left, SqlExtensions.OpAnd,
                                   created, SqlExtensions.OpLessThan, right, SqlExtensions.OpOr,
                                   changed, SqlExtensions.OpGreaterThanOrEqual, left, SqlExtensions.OpAnd,
                                   changed, SqlExtensions.OpLessThan, right,
                                   SqlExtensions.OpRightBracket
                               };
                }
            }
        }

        /// <summary>
        /// An instance matches only if both its created and changed values lie within [L, R); with
        /// one bound, only that side is checked.
        /// </summary>
        private static ISqlOperand[] GetIncludedIntervalFilter(ISqlExpression created, ISqlExpression changed,
                                                               DateTimeRange range)
        {
            if (created == null)
                throw new ArgumentNullException(nameof(created));

            if (changed == null)
                throw new ArgumentNullException(nameof(changed));

            switch (range.GetValueCode())
            {
                case DateTimeRange.ValueCode.NoValue:
                    return SqlExtensions.EmptyExpressions;

                case DateTimeRange.ValueCode.HasOnlyLeft: // non-finished and finished
                    return new ISqlOperand[] { created, SqlExtensions.OpGreaterThanOrEqual, GetExpression(range.Left) };

                case DateTimeRange.ValueCode.HasOnlyRight: // non-finished and finished
                    return new ISqlOperand[] { changed, SqlExtensions.OpLessThan, GetExpression(range.Right) };

                default:
                    return new ISqlOperand[]
                               {
                                   created, SqlExtensions.OpGreaterThanOrEqual, GetExpression(range.Left),
                                   SqlExtensions.OpAnd,
                                   changed, SqlExtensions.OpLessThan, GetExpression(range.Right)
                               };
            }
        }

        /// <summary>
        /// Duplicate (matching, range) pairs across all parameter sets are removed, and
        /// MergeIntervals then combines the rest. Each resulting group is ANDed separately, so
        /// every group narrows the result further.
        /// </summary>
        private static void ApplyInterval(QueryBuilderContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            foreach (var group in MergeIntervals(context.AllParameters
                                                        .Select(item => Tuple.Create(item.IntervalMatching,
                                                                                     item.TimeInterval))
                                                        .Distinct()))
            {
                ApplyInterval(context, group.Item1, group.Item2);
            }
        }

        private static void ApplyInterval(QueryBuilderContext context, EIntervalMatching matching, DateTimeRange range,
                                          bool? isFinished = null)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // The filter always targets the instances table's date columns, even when steps are
            // joined.
            ISqlOperand[] operands = GetIntervalFilter(context.Instances, matching, range, isFinished);

            context.Where.AndAdd(operands);
        }

        public static ISqlOperand[] GetIntervalFilter(ProcessInstancesTable table, EIntervalMatching matching,
                                                      DateTimeRange range, bool? isFinished = null)
        {
            if (table == null)
                throw new ArgumentNullException(nameof(table));

            // An infinite range produces no operands, so it never restricts rows.
            if (range.IsInfinity)
                return Array.Empty<ISqlOperand>();

            switch (matching)
            {
                case EIntervalMatching.Default:
                    return GetDefaultIntervalFilter(table.Created.Expression, table.Changed.Expression,
                                                    table.IsFinished.Expression, range, isFinished);

                case EIntervalMatching.Intersected:
                    return GetIntersectedIntervalFilter(table.Created.Expression, table.Changed.Expression, range);

                // Started and Finished filter a single column, created or changed, using that
                // column's own range helper.
                case EIntervalMatching.Started:
                    return table.Created.Expression.GetIntervalFilter(range);

                case EIntervalMatching.Finished:
                    return table.Changed.Expression.GetIntervalFilter(range);

                case EIntervalMatching.Included:
                    return GetIncludedIntervalFilter(table.Created.Expression, table.Changed.Expression, range);

                default:
                    // Any matching mode without a case here fails at query-build time instead of
                    // silently yielding an unfiltered query.
                    throw new InvalidOperationException($"Unsupported IntervalMatching = {matching}.");
            }
        }

        private static void ApplyFilters(QueryBuilderContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // Each parameter set adds its own filters, and all of them are ANDed together.
            foreach (ProcessReaderParameters item in context.AllParameters)
            {
                ApplyFilters(context, item);
            }
        }

        [SuppressMessage("Critical Bug", "S2301:Method arguments should be checked for nullity",
                         Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("Critical Bug", "S3671:Exceptions should not be explicitly constructed")]
        private static void ApplyFilters(QueryBuilderContext context, ProcessReaderParameters parameters)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // Step exclusions are applied in one of two ways depending on the query shape. For
            // plain Instances items they only reach the sub-path filter below.
            if (parameters.ExcludeStepsFilter.Any())
            {
                if (context.HasSteps)
                {
                    // Distinct, sorted step numbers give the same NOT IN list for the same set,
                    // whatever order or duplicates the input has.
                    IOrderedEnumerable<int> items =
                        parameters.ExcludeStepsFilter.Distinct().OrderBy(item => item);

                    ISqlOperand[] notIn = SqlOperator.GetNotIn(context.Steps.Step.Expression, items,
                                                               context.DatabaseType);

                    context.Where.AndAdd(notIn);
                }
                else if (context.ItemKind == ProcessItemKind.InstancesWithSteps)
                {
                    // Without joined steps, instances with steps are filtered through
                    // GetStepsInFilter called with true.
                    ISqlOperand[] filter = GetStepsInFilter(context, parameters.ExcludeStepsFilter, true);

                    context.Where.AndAdd(filter);
                }
            }

            if (parameters.StepsPatternFilter.Any())
            {
                // The pattern match receives the exclusions and CollapsePaths so paths are
                // compared after the same step removal.
                ISqlOperand[] subPath = GetSubPathFilter(context.Instances, parameters.StepsPatternFilter,
                                                         parameters.ExcludeStepsFilter, parameters.CollapsePaths);

                context.Where.AndAdd(subPath);
            }

            // Reference equality identifies the primary parameter set. Secondary sets always add
            // their custom filters, while the primary one adds them only when its drill-down
            // filters are not applied to the drill-down values.
            if ((parameters != context.Parameters) || !parameters.ApplyProcessDrilldownFiltersToDrilldownValues)
            {
                ObjectExpression where = GetCustomFiltersExpression(context, parameters);
                ISqlOperand[] operands = BuildExpression(context, where);

                context.Where.AndAdd(operands);
            }
        }
    }

    // ---------------------------------------------------------------------------------------------
}
