/*
 * Builds the SQL pieces that tie record queries to process data. CreateProcessDimensionLinks
 * matches a process's step variable mappings against the given property and dimension expressions
 * and groups them into ProcessDimensionLinks. ApplyJoin then uses those links to append a join on
 * the process source and, when drilldown values are filtered, a null-aware drilldown filter.
 * GetProcessDimensions and GetProcessFilterKeys start from a MetricResultKey: they pick the
 * dimensions tied to the processes in play and create one ProcessFilterKey per referenced process.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Process;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal static class ProcessValueOperations
    {
        /// <summary>
        /// Compares the key lists of steps, so that steps mapping the same property ids give a
        /// single link group in CreateProcessDimensionLinks.
        /// </summary>
        private static IEqualityComparer<IReadOnlyList<string>> DimensionNamesComparer { get; } = Comparers.Set<string>();

        public static ProcessDimensionLinks CreateProcessDimensionLinks<TProperty, TDimension>(this DataDefs.Process.Process process,
            IReadOnlyDictionary<string, TProperty> properties, IReadOnlyDictionary<string, TDimension> dimensions, DimensionMetadataCollection metadata)
            where TProperty : ITypedExpression<ISqlExpression>
            where TDimension : ITypedExpression<ISqlExpression>
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));
            if (properties == null)
                throw new ArgumentNullException(nameof(properties));
            if (dimensions == null)
                throw new ArgumentNullException(nameof(dimensions));
            if (metadata == null)
                throw new ArgumentNullException(nameof(metadata));

            ObjectId processId = process.ObjectId();
            // Maps a process property id, which is the dimension's reference name for this
            // process, to the dimension's expression; dimensions without metadata or without a
            // named reference to this process are dropped.
            var rights = dimensions.Select(expression => new { expression, dimension = metadata.GetItemOrDefault(expression.Key) })
                .Where(a => a.dimension != null).Select(a => new { a, reference = a.dimension.ProcessProperties.GetItemOrDefault(processId) })
                .Where(a => a.reference.HasName).Select(a => Pair.Create(a.reference.Name, a.a.expression.Value))
                .ToDictionary();
            // Each step yields the property ids it maps from record to process that have both a
            // property expression and a dimension expression. Steps with none are skipped,
            // duplicate key lists are kept once, and each remaining list becomes one group of
            // property-to-dimension links. E.g. steps mapping {p1, p2}, {p2} and {p1, p2} give two
            // groups.
            return new ProcessDimensionLinks(process.Steps.Select(step => new { step, keys = step.VariableMapping
                    .Where(mapping => (mapping.Direction & ELinkDirection.FromRecordToProcess) == ELinkDirection.FromRecordToProcess && properties.ContainsKey(mapping.ProcessPropertyId)
                        && rights.ContainsKey(mapping.ProcessPropertyId)).Select(mapping => mapping.ProcessPropertyId).ToList() })
                .Where(a => a.keys.Any()).Select(a => (IReadOnlyList<string>)a.keys).Distinct(DimensionNamesComparer).Select(keys => new { keys, links = keys
                    .Select(key => new { key, expression = properties[key] }).Select(a => new { a, right = rights[a.key] })
                    .Select(a => new ProcessDimensionLink(a.a.expression, a.right)) }).Select(a => a.links.ToList().AsReadOnlyList()).ToList().AsReadOnlyList());
        }

        private static IEnumerable<string> GetProcessDimensions(ReaderParameters parameters, IEnumerable<DrillDownKey> drilldowns, IEnumerable<DimensionMetadata> dimensions)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            if (drilldowns == null)
                throw new ArgumentNullException(nameof(drilldowns));
            if (dimensions == null)
                throw new ArgumentNullException(nameof(dimensions));

            // Processes in use come from the reader parameters plus every process drilldown; the
            // union is put into a set once, so each dimension's check below is a set lookup.
            IEnumerable<ObjectId> processIds = parameters.GetProcesses(false, true, true, true, true, true);
            IEnumerable<ObjectId> drilldownIds = drilldowns.Where(drilldown => drilldown.IsProcess).Select(drilldown => drilldown.ProcessId);
            var allProcesses = processIds.Union(drilldownIds).ToHashSet();
            // Lazily returns the keys of dimensions whose process properties point to at least one
            // of those processes.
            return dimensions.Where(dimension => dimension.ProcessProperties.Any(item => allProcesses.Contains(item.ObjectId))).Select(dimension => dimension.Key);
        }

        public static IEnumerable<string> GetProcessDimensions(this MetricResultKey key, ReaderParameters parameters)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            IEnumerable<DrillDownKey> drilldowns = key.DrillDowns.Select(item => item.Key);
            // Only dimensions that are both described in the key's object metadata and listed in
            // key.Dimensions are considered; parameters is null-checked by the private overload.
            IEnumerable<DimensionMetadata> dimensions = key.ObjectMetadata.Dimensions.Where(item => key.Dimensions.Contains(item.Key));
            return GetProcessDimensions(parameters, drilldowns, dimensions);
        }

        internal static IEnumerable<ProcessFilterKey> GetProcessFilterKeys(this MetricResultKey key, ReaderParameters parameters)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            // Each process dimension contributes every process its properties reference, and
            // Distinct leaves one ProcessFilterKey per process, all sharing the key's filters and
            // process filters. E.g. one dimension linked to processes P and Q and another linked
            // to Q alone give keys for P and Q.
            return key.GetProcessDimensions(parameters).Select(item => new { item, dimension = key.ObjectMetadata.Dimensions[item] })
                .SelectMany(a => a.dimension.ProcessProperties, (a, metadata) => metadata.ObjectId).Distinct()
                .Select(item => ProcessFilterKey.Create(item, key.Filters, key.ProcessFilters));
        }

        public static bool ApplyJoin<TDrilldown>(SqlSelect select, ISqlCode source, ITypedExpression<ISqlExpression> instanceId,
            IReadOnlyDictionary<DrillDownKey, TDrilldown> drilldowns, ProcessDimensionLinks links, bool hasDrilldowns,
            IReadOnlyCollection<DrillDownKey> filteredDrilldowns, bool applyProcessDrilldownFiltersToDrilldownValues)
            where TDrilldown : ITypedExpression<ISqlExpression>
        {
            if (select == null)
                throw new ArgumentNullException(nameof(select));

            // Without drilldowns and without drilldown-value filtering, nothing is joined here and
            // false is returned.
            if (hasDrilldowns || applyProcessDrilldownFiltersToDrilldownValues)
            {
                SqlJoin join = BuildJoin(source, links, applyProcessDrilldownFiltersToDrilldownValues);
                select.AppendJoin(join);

                // The filter can be empty, for example when filteredDrilldowns excludes every
                // drilldown, and AddFilter is skipped then.
                ISqlOperand[] filter = BuildJoinFilter(instanceId, drilldowns, links, filteredDrilldowns, applyProcessDrilldownFiltersToDrilldownValues);
                if (filter.Any())
                    select.AddFilter(filter);
                return true;
            }

            return false;
        }

        private static SqlJoin BuildJoin(ISqlCode source, ProcessDimensionLinks links, bool applyProcessDrilldownFiltersToDrilldownValues)
        {
            if (links == null)
                throw new ArgumentNullException(nameof(links));

            // All link equalities are combined into one join condition.
            SqlMathExpression expression = links.BuildEqualExpression().ToArray().Math();
            // A left join keeps records that have no matching process row, so BuildJoinFilter can
            // admit them through its IS NULL branch; otherwise an inner join drops them.
            return applyProcessDrilldownFiltersToDrilldownValues ? SqlJoin.Left(source, expression) : SqlJoin.Inner(source, expression);
        }

        private static ISqlOperand[] BuildJoinFilter<TDrilldown>(ITypedExpression<ISqlExpression> instanceId, IReadOnlyDictionary<DrillDownKey, TDrilldown> drilldowns,
            ProcessDimensionLinks links, IReadOnlyCollection<DrillDownKey> filteredDrilldowns, bool applyProcessDrilldownFiltersToDrilldownValues)
            where TDrilldown : ITypedExpression<ISqlExpression>
        {
            if (drilldowns == null)
                throw new ArgumentNullException(nameof(drilldowns));

            if (!applyProcessDrilldownFiltersToDrilldownValues)
                return SqlExtensions.EmptyOperands;

            // A null filteredDrilldowns means every drilldown is filtered. Each chosen drilldown
            // expression must be non-null, and these conditions are chained with AND.
            List<ISqlOperand> drilldownFilters = drilldowns.Where(item => filteredDrilldowns == null || filteredDrilldowns.Contains(item.Key))
                .Select(item => new ISqlOperand[] { item.Value.Expression, SqlExtensions.OpIsNotNull }).JoinMany(SqlExtensions.OpAnd).ToList();
            if (drilldownFilters.Any())
            {
                // Rows that found no process match are recognised by a null instance id or, when
                // there is no instance id, by the link property expressions being null.
                IEnumerable<ISqlOperand> nulls = instanceId == null
                    ? links.BuildExpression(item => new ISqlOperand[] { item.Property.Expression, SqlExtensions.OpIsNull })
                    : new ISqlOperand[] { instanceId.Expression, SqlExtensions.OpIsNull };
                var items = new List<ISqlOperand>(nulls);
                if (items.Any())
                    items.Add(SqlExtensions.OpOr);

                items.AddRange(drilldownFilters);
                return items.Count <= drilldownFilters.Count ? items.ToArray() : new ISqlOperand[] { items.ToArray().Math().AsSqlOperand() };
            }

            return SqlExtensions.EmptyOperands;
        }
    }
}
