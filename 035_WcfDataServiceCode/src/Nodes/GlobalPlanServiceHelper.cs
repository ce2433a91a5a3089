/*
 * Collects the distinct dimensions (id, display name, type) available to global plans. The public
 * entry chooses a path by analysis type: the collection path walks the session's plans and
 * resolves each plan dimension against the plan's loaded document, while every other type reads
 * dimension items straight from stored "Record" and "MetricPool" documents. Both paths narrow by a
 * shared id filter where an empty list accepts everything.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System;
using System.Collections.Generic;
using System.Linq;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code.Nodes
{
    internal static class GlobalPlanServiceHelper
    {
        public static List<GlobalPlanProjectDimension> GlobalPlanProjectDimensions(this ServiceProvider provider, ComponentToken token, ManifestAnalizingType type, Guid[] filterdObjects)
        {
            // Only Collection takes the plan-based path; any other value falls through to the
            // document-based one.
            if (type == ManifestAnalizingType.Collection) 
                return GlobalPlanProjectDimensionsByManifest(provider, token, filterdObjects);
            return GlobalPlanProjectDimensionsByProject(provider, token, filterdObjects);
        }

        private static List<GlobalPlanProjectDimension> GlobalPlanProjectDimensionsByProject(this ServiceProvider provider, ComponentToken token, IEnumerable<Guid> filterdObjects)
        {
            // The filter is applied to each holder's document id.
            var filter = CreateFilter(filterdObjects);
            var documentStorage = provider.DocumentProvider.GetRepository(token);
            var repos = documentStorage.GetDimensionItemsHolder("Record", "MetricPool").Where(holder=> filter(holder.Id));
            return repos.SelectMany(holder=>holder.Items).Select(dim => new GlobalPlanProjectDimension() { DimensionId = dim.Id, DimensionName = dim.DisplayName, Type = dim.Type}).Distinct().ToList();
        }

        private static IEnumerable<IDimensionItemsHolder> GetDimensionItemsHolder(this IDocumentStorage documentStorage, params string[] categories)
        {
            // Every document in the given categories must implement IDimensionItemsHolder, or the
            // Cast throws once the sequence is enumerated; only holders flagged
            // StoreDataToDatabase are kept.
            return documentStorage.GetAllDocuments(categories).Cast<IDimensionItemsHolder>().Where(holder=>holder.StoreDataToDatabase);
        }


        private static List<GlobalPlanProjectDimension> GlobalPlanProjectDimensionsByManifest(this ServiceProvider provider, ComponentToken token, IEnumerable<Guid> filterdObjects)
        {
            var loginService = provider.LoginService;
            var documentStorage = provider.DocumentProvider.GetRepository(token);

            var plans = loginService.GetAllObjects<NodeObjectPlan>(token.SessionId);
            var globalPlans = loginService.GetAllObjects<NodeObject>(token.SessionId);
            // Ids of enabled nodes are materialized once so each plan's Intersect reuses the same
            // list.
            var enabledNodes = globalPlans.Where(node => !node.Disable).Select(node => node.Id).ToList();
            var filter = CreateFilter(filterdObjects);
            // The null check on DocumentReference must run before the ProjectId and DocumentId
            // clauses, which dereference it.
            return (from plan in plans
                where plan.DocumentReference != null
                where !plan.Disable
                where plan.DocumentReference.ProjectId == token.ProjectId
                where plan.Nodes.Intersect(enabledNodes).Any()
                where filter(plan.DocumentReference.DocumentId)
                from dimension in plan.DimensionItems
                select CreatePlanDimension(documentStorage, plan, dimension)
                into dimension
                where dimension != null
                select dimension).Distinct().ToList();
        }

        /// <summary>
        /// Returns null when the plan's document cannot be loaded, and the caller drops it. A
        /// MetricPool takes its dimensions from its template Metric; an unmatched id keeps the id
        /// as its name and a null Type.
        /// </summary>
        private static GlobalPlanProjectDimension CreatePlanDimension(IDocumentStorage documentStorage, NodeObjectPlan plan, DimensionFilterValues dimension)
        {
            DocumentBase doc;
            // The document is loaded once per dimension, so a plan with three dimensions loads it
            // three times.
            if (!documentStorage.TryLoadDocument(plan.DocumentReference.DocumentId, plan.DocumentReference.DocumentName, out doc))
                return null;
            var items = (doc is MetricPool)
                ? ((Metric)((MetricPool)doc).Template).Dimensions
                : ((IDimensionItemsHolder)doc).Items;
            var dim = items.FirstOrDefault(item => item.Id == dimension.DimensionId);
            return new GlobalPlanProjectDimension()
            {
                DimensionId = dimension.DimensionId,
                DimensionName = dim != null ? dim.DisplayName : dimension.DimensionId,
                Type = dim?.Type
            };
        }


        /// <summary>
        /// The values go into a HashSet, so duplicates collapse. With an empty list and emptyIsAll,
        /// every item passes; with a list such as {a, b}, only a and b pass; with emptyIsAll false,
        /// an empty list passes nothing.
        /// </summary>
        private static Func<T, bool> CreateFilter<T>(IEnumerable<T> enumerable, bool emptyIsAll = true)
        {
            var filterObjects = new HashSet<T>(enumerable);
            return filterObjects.Count == 0 && emptyIsAll
                ? (Func<T, bool>) (item => true)
                : filterObjects.Contains;
        }
    }
}
