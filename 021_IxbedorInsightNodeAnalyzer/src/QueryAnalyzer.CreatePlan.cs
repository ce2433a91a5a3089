/*
 * Builds a global execution plan that spreads query work across nodes, with one object plan per
 * pair of source and queried object. CreatePlan checks its inputs and indexes the dimension and
 * object stores by source. It then expands the queries and groups them by source and object id.
 * For each group it loads the object's document, scores the dimensions the queries touch, and
 * hands the results to CreateObjectPlan along with a NameGenerator shared by every group. Plans
 * that fail PlanValidation are logged and dropped, and the rest are paired with a GetPlanMemory
 * estimate, grouped per node by GroupByNodes and wrapped as ServerPlan entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Analyzer
{
    internal static partial class QueryAnalyzer
    {
        /// <summary>
        /// For each object group, required dimensions are the distinct drill-down dimension ids
        /// whose summed weight is positive. Time dimensions are the distinct per-query
        /// TimeDimensionId values from MatchParameters that also appear in the document's
        /// Dimensions metadata, and they are collected only when the document is an
        /// ITimedDimensionHolder. These lists, the weighted dimension ids, the object store entry
        /// and the project's StoreStringsAsAsciiOnNodes setting all go to CreateObjectPlan.
        /// </summary>
        public static GlobalPlan CreatePlan(QueryAnalyzerParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (!parameters.Nodes.Any())
            {
                // With no nodes there is nowhere to place work, so the reason is logged and an
                // empty plan is returned instead of throwing.
                parameters.Log.Print("There are no nodes.");
                return new GlobalPlan();
            }

            if (!parameters.ObjectStores.Any())
            {
                // Every object group without a matching object store entry is dropped later, so an
                // empty list could yield no object plans, and returning here skips expanding the
                // queries.
                parameters.Log.Print("There are no Object store informations.");
                return new GlobalPlan();
            }

            // Keyed by the pair (SourceId, Key), and ToDictionary throws ArgumentException if two
            // stores share that pair. The map is passed to GetPlanMemory for every plan.
            var dimensionsStore = parameters.DimensionStores.ToDictionary(item => Tuple.Create(item.SourceId, item.Key));
            // Keyed by the pair (SourceId, ObjectId). Entries whose ObjectId has no value are left
            // out, and a repeated pair makes ToDictionary throw.
            var objectStoreInfos = parameters.ObjectStores.Select(d => new {item = d, objectId = (ObjectId?)d.ObjectId})
                .Where(d => d.objectId.HasValue).Select(d => new {d, key = Tuple.Create(d.item.SourceId, d.objectId.Value)})
                .ToDictionary(d => d.key, d => d.d.item);
            // Lets the validation filter below report rejected plans through the parameters' log.
            Action<string> log = message => parameters.Log.Print(message);
            // Returns the dimensions the object's document already defines. The weighting below
            // scores these 0, so on their own they never count as required or weighted.
            Func<ObjectId, IDimensionItemsHolder, IEnumerable<string>> getPredefinedDimensions = (objectId, document) =>
            {
                if (document == null)
                {
                    return EmptyRequiredDimensions;
                }
                switch (objectId.ObjectType)
                {
                    case ObjectType.MetricPool:
                        // A metric pool contributes only its time dimension, or nothing when
                        // TimeDimensionId is null or empty.
                        return string.IsNullOrEmpty(document.TimeDimensionId) ? EmptyRequiredDimensions : Sequence.Single(document.TimeDimensionId);
                    case ObjectType.Process:
                        // The cast throws InvalidCastException if the document for a process
                        // object id is not a Process.
                        var processDocument = (Process)document;
                        return processDocument.GetProcessKeys().Concat(ProcessRequiredDimensions);
                    default:
                        return EmptyRequiredDimensions;
                }
            };
            // A single instance is passed to every CreateObjectPlan call, so name generation
            // shares state across all object plans built here.
            var namer = new NameGenerator();
            // Queries without an object id, RModel queries and metric queries with more than two
            // drill-downs are skipped, and groups with no object store entry are dropped. Each
            // dimension use scores 3 for a drill-down, 2 for a filter, 1 for a named series field,
            // or 0 if predefined. Scores are summed per dimension over the group and sorted
            // descending, so a dimension drilled in two queries and filtered in one scores
            // 3+3+2=8. Because scores are never negative, TakeWhile counts exactly the
            // positive-weight prefix.
            var serversPlan = GroupByNodes(ExpandQueries(parameters.ProjectResolver, parameters.Queries)
                .Where(query => query.ObjectId.HasValue
                                && !(query.ObjectId.Value.ObjectType == ObjectType.Metric && query.DrillDowns.Count > 2)
                                && query.ObjectId.Value.ObjectType != ObjectType.RModel)
                .Select(query => new { query, objectId = query.ObjectId })
                .Where(d => d.objectId != null)
                .GroupBy(d => new { d.query.SourceId, ObjectId = d.objectId.Value },
                    d => d.query)
                .Select(queries => new { queries, project = parameters.ProjectResolver.GetProject(queries.Key.SourceId) })
                .Select(queries => new { queries, objectId = queries.queries.Key.ObjectId })
                .Select(queries => new { queries, accessor = queries.queries.project.GetAccessor(queries.objectId.ObjectType) })
                .Select(queries => new { queries, document = (IDimensionItemsHolder)DocumentAccessor.Get(queries.accessor, queries.queries.objectId) })
                .Select(queries => new
                    {
                        queries,
                        objectInfo = objectStoreInfos.GetValueOrDefault(Tuple.Create(
                            queries.queries.queries.queries.queries.Key.SourceId,
                            queries.queries.queries.objectId))
                    })
                .Where(queries => queries.objectInfo != null)
                .Select(queries => new
                    {
                        queries,
                        predefinedDimensions = getPredefinedDimensions(queries.queries.queries.queries.objectId, queries.queries.document)
                    })
                .Select(queries => new {queries, dimensionsMetadata = queries.queries.queries.document.Dimensions()})
                .Select(queries => new
                            {
                                queries,
                                queriesList = queries.queries.queries.queries.queries.queries.queries.queries.ToList()
                            })
                .Select(queries => new
                            {
                                queries,
                                weights = (from query in queries.queriesList
                                           let drilldowns = query.DrillDowns.Where(drilldown => drilldown.Key.IsDimension).Select(drilldown => new
                                               {
                                                   drilldown.Key.DimensionId,
                                                   Weight = queries.queries.queries.predefinedDimensions.Contains(drilldown.Key.DimensionId) ? 0 : 3
                                               })
                                           let filters = query.DimensionIdFilters.Select(filter => new
                                               {
                                                   DimensionId = filter.Key,
                                                   Weight = queries.queries.queries.predefinedDimensions.Contains(filter.Key) ? 0 : 2
                                               })
                                           let fields = query.Serieses.Where(field => field.Source.HasName).Select(field => new
                                               {
                                                   DimensionId = field.Source.Name,
                                                   Weight = queries.queries.queries.predefinedDimensions.Contains(field.Source.Name) ? 0 : 1
                                               })
                                           from item in drilldowns.Concat(filters).Concat(fields)
                                           group item.Weight by item.DimensionId into weights
                                           let weight = weights.Sum()
                                           orderby weight descending
                                           select new { DimensionId = weights.Key, Weight = weight }).ToList()
                            })
                .Select(queries => new
                {
                    queries,
                    requiredDimensionIds = queries.queries.queriesList.SelectMany(query =>
                        query.DrillDowns.Select(drilldown => drilldown.Key.DimensionIdOrNull())
                            .Where(dimensionId => queries.weights.Any(weight => weight.DimensionId == dimensionId && weight.Weight > 0)))
                        .Distinct().ToList()
                })
                .Select(queries => new
                {
                    queries,
                    timedDocument = queries.queries.queries.queries.queries.queries.queries.document as ITimedDimensionHolder
                })
                .Select(queries => new
                {
                    queries,
                    timeDimensionIds = (from query in queries.queries.queries.queries.queriesList
                                        let dimensionId = MatchParameters<string>(query, p => p.TimeDimensionId, null, null)
                                        where dimensionId != null && queries.timedDocument != null
                                        let metadata = queries.queries.queries.queries.queries.dimensionsMetadata.FirstOrDefault(item => item.Key == dimensionId)
                                        where metadata != null
                                        select dimensionId).Distinct().ToList()
                })
                .Select(queries => new
                {
                    queries,
                    hasTimeDimension = queries.timeDimensionIds.Count > 0
                })
                .Select(queries => new
                {
                    queries,
                    weightedCount = queries.queries.queries.queries.queries.weights.TakeWhile(item => item.Weight > 0).Count()
                })
                .Select(queries => new
                {
                    queries,
                    storeStringsAsAscii = queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.project.ConfigurationSettings.StoreStringsAsAsciiOnNodes
                })
                .Select(queries => new
                {
                    queries,
                    objectPlan = CreateObjectPlan(
                        queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.objectInfo,
                        queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.objectId,
                        queries.queries.queries.queries.queries.queries.queries.queries.queriesList,
                        queries.queries.queries.queries.queries.queries.queries.weights
                            .Take(queries.queries.weightedCount)
                            .Select(weight => weight.DimensionId)
                            .ToList(),
                        queries.queries.queries.queries.queries.queries.requiredDimensionIds,
                        queries.queries.queries.queries.timeDimensionIds,
                        queries.storeStringsAsAscii,
                        namer)
                })
                .Select(queries => new { queries, errors = PlanValidation.Validate(queries.objectPlan) })
                .Where(queries =>
                {
                    // A plan with no validation errors moves on to the memory estimate.
                    if (queries.errors.Count == 0)
                    {
                        return true;
                    }
                    // All errors of a rejected plan are logged as one message, one error per line,
                    // and only that plan is left out rather than failing the whole call.
                    log(string.Join(Environment.NewLine, queries.errors));
                    return false;
                })
                .Select(queries => new
                {
                    queries,
                    memory = GetPlanMemory(queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.document, queries.queries.objectPlan, dimensionsStore, queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.queries.objectInfo, parameters.Log)
                })
                .Select(queries => Tuple.Create(queries.queries.queries.objectPlan, queries.memory)),
                parameters.Nodes, parameters.Log)
                .Select(item => new ServerPlan(item.Key, item));
            // Each ServerPlan wraps one node group from GroupByNodes, keyed by that group's Key,
            // and all of them are added to a fresh plan.
            var plan = new GlobalPlan();
            plan.Servers.Add(serversPlan);
            return plan;
        }
    }
}
