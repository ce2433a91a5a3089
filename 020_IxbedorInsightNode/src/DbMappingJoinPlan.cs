/*
 * Builds a join plan for a DB-mapping document. It first gathers every source's time and data
 * filters, plus predicates built from the query's custom intervals or record interval, and hands
 * them to StatementDivider, which splits them into parts keyed by source alias. It then walks each
 * root source's sources in order, passes each source and its filter part to the caller's callback
 * to get query parameters, and records the alias, join condition and join type. Metric-pool
 * sources also record their time dimension id against the parameters the callback returned.
 * Setters are private, and the lists and dictionaries are handed out read-only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace Ixbedor.Insight.Node
{
    [SuppressMessage("ReSharper", "StaticMemberInGenericType", Justification = "Ok")]
    internal sealed class DbMappingJoinPlan
    {
        /// <summary>
        /// One step of a join chain. The alias must be non-empty; the join condition is stored
        /// without a null check.
        /// </summary>
        public sealed class JoinItem
        {
            public JoinItem(string alias, BaseStatement joinCondition, EJoinType joinType)
            {
                if (string.IsNullOrEmpty(alias))
                    throw new ArgumentNullException("alias");

                Alias = alias;
                JoinCondition = joinCondition;
                JoinType = joinType;
            }

            public string Alias { get; private set; }
            public BaseStatement JoinCondition { get; private set; }
            public EJoinType JoinType { get; private set; }
        }

        /// <summary>
        /// Holds one inner list per root source, in document order. Each inner list follows the
        /// order that Sources(true) yields.
        /// </summary>
        public ReadOnlyCollection<ReadOnlyCollection<JoinItem>> Items { get; private set; }

        public StatementDivider.FilterPartsCollection MappingFilters { get; private set; }

        /// <summary>
        /// Keyed by AliasOrName across all root sources, so aliases must be unique over the whole
        /// mapping.
        /// </summary>
        public ReadOnlyDictionary<string, ObjectQueryParameters> Parameters { get; private set; }

        /// <summary>
        /// Keyed by the parameters instance returned by the callback, not by alias.
        /// </summary>
        public ReadOnlyDictionary<ObjectQueryParameters, string> TimeFields { get; private set; }

        public IDBMappingDocument Document { get; private set; }

        public static DbMappingJoinPlan Create(
                IDBMappingDocument document,
                Project project,
                ObjectQueryParameters parameters,
                Func<DBMappingSourceBase, StatementDivider.FilterPart, ObjectQueryParameters> procesSource, bool useDbMappingTimeFilter = true)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            if (project == null)
                throw new ArgumentNullException("project");
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            if (procesSource == null)
                throw new ArgumentNullException("procesSource");

            // The filters must be divided before the loop so that each source can be handed its
            // own slice.
            var mappingFilters = ExtractMappingFilters(document, project, parameters, useDbMappingTimeFilter);
            var items = new List<ReadOnlyCollection<JoinItem>>();
            var timeFields = new Dictionary<ObjectQueryParameters, string>();
            var bySourceData = new Dictionary<string, ObjectQueryParameters>();

            foreach (var rootSource in document.DBMapping.RootSources)
            {
                var itemList = new List<JoinItem>();
                foreach (var source in rootSource.Sources(true))
                {
                    // The lookup key is a one-element alias array. A source with no filter part
                    // gets null, so the callback has to accept a null filter.
                    var sourceFilter = mappingFilters.GetItemOrDefault(new[] { source.AliasOrName }, null);
                    var sourceQuery = procesSource(source, sourceFilter);

                    var metricPool = source.SourceDocument.Document as MetricPool;
                    if (metricPool != null)
                        timeFields[sourceQuery] = ((Metric)metricPool.Template).TimeDimensionId;

                    // Add throws on a repeated alias, which stops the plan from being built.
                    bySourceData.Add(source.AliasOrName, sourceQuery);
                    itemList.Add(new JoinItem(source.AliasOrName, source.JoinCondition, (EJoinType)source.JoiningType));
                }

                items.Add(itemList.AsReadOnly());
            }

            return new DbMappingJoinPlan
            {
                Document = document,
                TimeFields = timeFields.AsReadOnly(),
                MappingFilters = mappingFilters ?? new StatementDivider.FilterPartsCollection(null),
                Items = items.ToReadOnlyList(),
                Parameters = bySourceData.AsReadOnly()
            };
        }

        private static StatementDivider.FilterPartsCollection ExtractMappingFilters(
            IDBMappingDocument document,
            Project project,
            ObjectQueryParameters parameters,
            bool useTimeFilter)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            if (project == null)
                throw new ArgumentNullException("project");
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            // Metric-pool queries derive their interval through CalculateInterval. Other queries
            // use the requested TimeInterval as is.
            var interval = parameters.IsMetricPoolQuery()
                ? parameters.CalculateInterval(null)
                : parameters.TimeInterval;

            var divider = new StatementDivider(document, project, interval.ToInterval(), parameters.Parameters);
            var predicate = new List<BaseStatement>();

            // Predicates from every source go into a single list. The divider is what later
            // assigns each one back to a source.
            foreach (var source in document.DBMapping.RootSources.SelectMany(root => root.Sources(true)))
            {
                // When the mapping's own time filters are skipped, a record query gets a
                // replacement filter from the block further down.
                if (useTimeFilter && source.TimeFilter != null)
                    predicate.Add(source.TimeFilter);

                if (source.DataFilter != null)
                    predicate.Add(source.DataFilter);
            }

            // For non-record queries, only the first root source's link to the document time
            // dimension is used for custom intervals.
            if (!parameters.IsRecordQuery())
            {
                var customIntervals = parameters.CalculateCustomIntervals();
                var rootSource = document.DBMapping.RootSources[0];
                var mappingTimeField = rootSource.FindLink(document.TimeDimensionId);
                if (mappingTimeField != null && customIntervals.Any())
                {
                    var timeDimension = GetField(document, mappingTimeField, rootSource);

                    // Each interval's elements are joined with Or. For intervals A and B the
                    // result is t >= A.left And t < A.right Or t >= B.left And t < B.right, with
                    // infinite sides left out.
                    var filter =
                        new MathExpression(customIntervals
                            .Select(range => new { range, filter = IntervalFilter(range, timeDimension) })
                            .Select(a => a.filter.ExpressionElements)
                            .JoinMany<BaseExpressionElement>(Operator.Or));

                    predicate.Add(filter);
                }
            }

            // Applies only when the mapping time filters were suppressed, the query is a record
            // query, and the interval is not fully infinite.
            if (!useTimeFilter && parameters.IsRecordQuery() && !interval.IsInfinity)
            {
                var timeFilterId = parameters.TimeDimensionId.Or(document.TimeDimensionId);
                if (!string.IsNullOrEmpty(timeFilterId))
                {
                    // Each root source that links the chosen dimension gets its own interval
                    // predicate; root sources without the link are skipped.
                    foreach (var rootSource in document.DBMapping.RootSources)
                    {
                        var link = rootSource.FindLink(timeFilterId);
                        if (link != null)
                        {
                            var timeDimension = GetField(document, link, rootSource);
                            var filter = IntervalFilter(interval, timeDimension);
                            predicate.Add(filter);
                        }
                    }
                }
            }

            return divider.Divide(predicate);
        }

        /// <summary>
        /// A derived link resolves to its transformation expression. Otherwise it resolves to a
        /// field operand qualified with the mapping source's alias, with the type defaulting to
        /// DateTime when the field has none.
        /// </summary>
        private static BaseExpressionElement GetField(IDBMappingDocument document, MappingLink link, DBMappingSourceBase rootSource)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            if (link == null)
                throw new ArgumentNullException("link");
            if (rootSource == null)
                throw new ArgumentNullException("rootSource");

            BaseExpressionElement timeDimension;
            if (link.IsDerived(rootSource))
            {
                var timeDimensionDerivedField = link.DerivedField(rootSource);
                timeDimension = timeDimensionDerivedField.TransformationExpression;
            }
            else
            {
                var field = link.Field(rootSource);
                var mappingSource = link.MappingSource(document);
                timeDimension = new FieldOperand(field.Id, field.Type ?? ETypeKind.DateTime) { TableAlias = mappingSource.AliasOrName };
            }

            return timeDimension;
        }

        /// <summary>
        /// Builds a half-open range, so for bounds L and R the result is t &gt;= L And t &lt; R.
        /// Infinite sides are omitted, and if both are infinite the expression has no elements.
        /// </summary>
        private static MathExpression IntervalFilter(DateTimeRange interval, BaseExpressionElement timeField)
        {
            if (timeField == null)
                throw new ArgumentNullException("timeField");

            var range = Enumerable.Empty<IEnumerable<BaseExpressionElement>>();

            if (!interval.IsLeftInfinity)
            {
                var left = GetDateConstant(interval.Left.Value);
                range = range.Append(new[] { timeField, Operator.GreaterOrEqual, left });
            }

            if (!interval.IsRightInfinity)
            {
                var right = GetDateConstant(interval.Right.Value);
                range = range.Append(new[] { timeField, Operator.LessThan, right });
            }

            return new MathExpression(range.JoinMany<BaseExpressionElement>(Operator.And));
        }

        private static Constant GetDateConstant(DateTime value)
        {
            // The value is written as text using the shared default culture and tagged as
            // DateTime, so whatever consumes it must parse it with the same culture.
            return new Constant(value.ToString(Constants.DefaultCulture), ETypeKind.DateTime);
        }
    }
}
