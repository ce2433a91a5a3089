/*
 * Builds the WHERE conditions of the process instance query from the shared QueryBuilderContext:
 * custom filter expressions, path, sub-path, step and transition selection, dimension id and
 * property filters, nested process filters and user filters. Each Apply method reads the context
 * and adds its operands to context.Where with AndAdd. The path-based filters share
 * GetExcludeStepsFromPathExpression, which picks the collapsed or full path column and blanks out
 * excluded steps before matching. Translated dimensions take a translation already stored in
 * context.Translations and call ApplyTranslation only when none is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing.Expressions;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal sealed partial class ProcessQueryBuilder
    {
        private static ObjectExpression? GetCustomFiltersExpression(QueryBuilderContext context, ProcessReaderParameters parameters)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            // The instance filters and the swimlane group filters are combined with AND below.
            var instanceExpression = parameters.GetInstanceFiltersExpression(context.Project, null);

            var groupsExpression = parameters.GetSwimlaneGroupsFilterExpression(context.Project);

            var expression = ObjectExpression.AndAll(instanceExpression, groupsExpression);

            // When the combined filter folds to a constant, no SQL is needed: false becomes the
            // False expression and true becomes null, meaning no filter. If both parts are null,
            // neither case matches and null is returned.
            switch (expression?.GetBooleanValue(context.ExpressionCalculatorParameters))
            {
                case false:
                    return ObjectExpression.False;

                case true:
                    return null;
            }

            return expression;
        }

        private static ISqlOperand[] BuildExpression(QueryBuilderContext context, ObjectExpression expression)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            // A null expression yields no operands instead of an error.
            if (expression == null) return Array.Empty<ISqlOperand>();

            var builderParameters = new ObjectExpressionQueryBuilder.Parameters
            {
                Project = context.Project,
                QueryParameters = context.Parameters,
                Locale = context.Parameters.Locale,
            };

            builderParameters.ParameterValues.Add(context.Parameters.ParameterValues);

            builderParameters.InstancesTable = context.Instances;

            // Returns null for a dimension without a translation. Otherwise it returns the stored
            // translated expression for the dimension's key, or builds one with ApplyTranslation.
            builderParameters.TranslateProperty = (key) =>
            {
                var dimension = context.Instances.Metadata.Dimensions[key];

                if (dimension.Translation == null)
                {
                    return null;
                }

                return context.Translations.GetValueOrDefault(dimension.Key) ?? ApplyTranslation(context, dimension, context.Instances);
            };

            var builder = new ObjectExpressionQueryBuilder(builderParameters);

            return builder.Build(expression);
        }

        private static void ApplySelection(QueryBuilderContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));

            // Selections from every parameter set are added to the same Where, so an instance must
            // satisfy all of them.
            foreach (var parameters in context.AllParameters)
            {
                ApplySelection(context, parameters);
            }
        }

        private static void ApplySelection(QueryBuilderContext context, ProcessReaderParameters parameters)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var instances = context.Instances;

            var selection = parameters.SelectionFilter;

            // Paths are matched with IN as strings against the path expression, after the exclude
            // and collapse settings are applied, so the selected paths must use the same settings
            // to match.
            if (selection.Paths.Any())
            {
                var expression = GetExcludeStepsFromPathExpression(instances, parameters.ExcludeStepsFilter, parameters.CollapsePaths);

                var operand = SqlOperator.GetIn(expression, selection.Paths.Select(item => item.ToString()), context.DatabaseType, false);

                context.Where.AndAdd(operand);
            }

            if (selection.SubPath.Any())
            {
                // The sub-path is matched as a substring of the path, using the same step
                // exclusion and collapsing as the full-path match above.
                var operand = GetSubPathFilter(context.Instances, selection.SubPath, parameters.ExcludeStepsFilter, parameters.CollapsePaths);

                context.Where.AndAdd(operand);
            }

            if (selection.Step.HasValue)
            {
                var value = new SqlConstant(selection.Step.Value);

                context.Where.AndAdd(instances.Step.Expression, SqlOperator.Equal, value);
            }

            if (selection.Transition.IsEmpty == false)
            {
                var operands = GetSelectedTransitionFilter(context, selection.Transition);

                context.Where.AndAdd(operands);
            }
        }

        private static void ApplyDimensionFilters(QueryBuilderContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));

            // Merges the filters of all parameter sets by dimension key. For example, sets
            // filtering dimension "A" with [1] and [2] give "A" mapped to [1, 2]. The flag picks
            // value filters over id filters.
            IReadOnlyDictionary<string, IEnumerable<FilterValue>> GetDimensionValues(bool values) =>
                context.AllParameters
                    .SelectMany(parameters => values ? parameters.DimensionValueFilters : parameters.DimensionIdFilters)
                    .GroupBy(item => item.Key, item => item.Value.AsEnumerable())
                    .Select(items => Pair.Create(items.Key, items.Aggregate((left, right) => left.Concat(right))))
                    .ToDictionary();

            // Id filters are applied to the raw columns with translation off. Value filters follow
            // with translation on, so they compare against translated text where a dimension has
            // one.
            var dimensionValues = GetDimensionValues(false);

            var dimensionOperands = GetFilterValues(context, dimensionValues, false);

            context.Where.AndAdd(dimensionOperands);

            var dimensionPropertyValues = GetDimensionValues(true);

            var dimensionPropertyOperands = GetFilterValues(context, dimensionPropertyValues, true);

            context.Where.AndAdd(dimensionPropertyOperands);
        }

        /// <summary>
        /// Adds filter for dimension properties to SQL query.
        /// </summary>
        private static ISqlOperand[] GetFilterValues<TCollection>(QueryBuilderContext context,
            IReadOnlyDictionary<string, TCollection> values, bool translate) where TCollection : IEnumerable<FilterValue>
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (values == null) throw new ArgumentNullException(nameof(values));

            var table = context.Instances;

            // The join drops keys that are not in context.Dimensions, and the where clause skips
            // dimensions with no column in the instances table. A translated operand replaces the
            // column only when translate is set and the dimension has a translation. Every reduced
            // filter becomes operands, and all of them are joined with AND.
            return (from condition in values
                    join dimension in context.Dimensions on condition.Key equals dimension.Key
                    let property = table.Properties.GetValueOrDefault(dimension.Key)
                    where property != null
                    let operand = translate && dimension.Translation != null
                        ? context.Translations.GetValueOrDefault(dimension.Key) ?? ApplyTranslation(context, dimension, table)
                        : null
                    from filter in condition.Value.Reduce()
                    select FilterValueExtensions.ToSqlOperands<ISqlExpression>(filter, operand ?? property, context.DatabaseType, null)
                ).JoinMany(SqlOperator.And).ToArray();
        }

        private static void ApplyProcessFilters(QueryBuilderContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));

            // Each process filter gets its own complete query from a new ProcessQueryBuilder.
            // BuildFilter then ties that query to the outer instance properties and dimensions,
            // and the result is ANDed into Where.
            var filterProcesses = GetProcessFilters(context.Parameters, false);

            foreach (var parameters in filterProcesses)
            {
                var builder = new ProcessQueryBuilder(context.Project, parameters);

                var query = builder.Build(parameters.ItemKind);

                var valueBuilder = new ProcessValueQueryBuilder(context.Project, parameters);

                var value = valueBuilder.BuildFilter(query.Query, query.Properties, context.Instances.Properties, context.Instances.Metadata.Dimensions);

                context.Where.AndAdd(value);
            }
        }

        private static void ApplyUserFilters(QueryBuilderContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));

            var table = context.Instances;

            // Each user filter is mapped to its dimension's column through the dimension key, then
            // turned into SQL for the current database type.
            var userOperands = context.AllUserFilters.GetSqlOperands(context.Dimensions, item => table.Properties[item.Key].Expression,
                context.DatabaseType);

            context.Where.AndAdd(userOperands);
        }

        private static ISqlExpression GetExcludeStepsFromPathExpression(ProcessInstancesTable instances, IEnumerable<int>? excludeSteps, bool collapsePaths)
        {
            if (instances == null) throw new ArgumentNullException(nameof(instances));

            // Collapsed paths are used when requested, otherwise the full path.
            ISqlExpression expression = collapsePaths ? instances.CollapsedPath.Expression : instances.FullPath.Expression;

            // Every excluded step's path item is replaced by an empty string, one step after
            // another. A null or empty list leaves the expression unchanged.
            return (excludeSteps ?? Enumerable.Empty<int>()).Aggregate(expression, (acc, item) => acc.Replace(
                new SqlConstant(item.ToPathStepItem()),
                SqlExtensions.EmptyString));
        }

        private static ISqlOperand[] GetSubPathFilter(ProcessInstancesTable instances, IEnumerable<int>? subPath, IEnumerable<int>? excludeSteps, bool collapsePaths)
        {
            var expression = GetExcludeStepsFromPathExpression(instances, excludeSteps, collapsePaths);

            var pathSequence = subPath.ToSequenceString();

            // The leading and trailing "%" make LIKE match the step sequence anywhere in the path.
            var pattern = new SqlConstant("%" + pathSequence + "%");

            return SqlOperator.GetLike(expression, pattern);
        }

        private static ISqlOperand[] GetStepsInFilter(QueryBuilderContext context, ICollection<int> steps, bool negative = false)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            // An empty collection is rejected with the same exception as null.
            if (steps == null || steps.Count == 0) throw new ArgumentNullException(nameof(steps));

            // Each step becomes a LIKE test on the collapsed path, ignoring the exclude and
            // collapse settings of the selection. When negative is true, the test is negated.
            var operands =
                from step in steps
                let pattern = "%" + step.ToPathStepItem() + "%"
                select pattern into a
                select SqlExtensions.CreateLike(context.Instances.CollapsedPath.Expression, a, negative: negative);

            // The tests are joined with AND. For steps {3, 7}, a positive filter requires both
            // steps to appear in the path, and a negative one requires neither to appear.
            return operands.JoinMany(SqlExtensions.OpAnd).ToArray();
        }
    }
}
