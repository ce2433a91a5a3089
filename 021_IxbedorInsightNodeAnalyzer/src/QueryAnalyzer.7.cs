/*
 * Computes the total number of stored objects that a set of queries would match. Queries are
 * grouped by project source and query type, and each group gets its own object storage handle. For
 * each group, the filtered non-time dimension ids and per-query dimension filters are passed to a
 * server-side count estimation, and the counts of all groups are added together. Both count
 * methods follow this path and differ only in the shape of the per-query filter payload; the
 * private helpers pick the document accessor and select which dimensions count as filters.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using Ixbedor.Insight.Node.Domain;
using IxbeDor.Insight.DataBaseManager;
using BusinessRules;
using BusinessRules.Collectors;
using DataShapeKind = BusinessRules.Collectors.DataShapeKind;

#endregion

namespace Ixbedor.Insight.Node.Analyzer
{
    /// <summary>
    /// Analyzes queries and gather information for query result. For example, total count of requested data, or codes of requested dimensions. 
    /// </summary>
    internal static class QueryAnalyzer
    {
        #region Count

        /// <summary>
        /// Gets total count of requested data by queries.
        /// </summary>
        /// <param name="queries">Queries.</param>
        /// <param name="objectType">Type of requested data.</param>
        /// <param name="repositoryEntryPoint">Work with storage.</param>
        /// <param name="dimensions">Required dimensions.</param>
        /// <returns>Total count of requested data.</returns>
        public static long GetCount(List<IQueryParameters> queries, ObjectType objectType,
            IRepositoryEntryPoint repositoryEntryPoint, DimensionMetadataCollection dimensions)
        {
            // Accumulates the counts of all groups, so the result is 0 when queries is empty.
            long totalCount = 0;
            // Queries that share a source id and type can read from the same object storage, so
            // one storage handle and one server request serve the whole group.
            var groupedByDocumentType = queries.GroupBy(query => new
            {
                query.Project.SourceId,
                query.Type
            }, query => query);
            foreach (var documentTypeQueryGroup in groupedByDocumentType)
            {
                var objectStoreInfo = DbmReadHelper.InitiateObjectStorage(documentTypeQueryGroup.Key.SourceId,
                    documentTypeQueryGroup.Key.Type, repositoryEntryPoint);
                // This call is made per group, so an unsupported objectType throws only when at
                // least one group exists.
                var objectAccessor = GetObjectDocumentAccessorByQueryType(objectType, repositoryEntryPoint);
                // The ids of all queries in the group are flattened into one sequence, so an id
                // used by two queries appears twice. The sequence is lazy and is evaluated when
                // the helper enumerates it.
                var dimensionsLinkedToProcesses = documentTypeQueryGroup.SelectMany(query => GetDimensionsLinkedToProcesses(query, dimensions));
                // Each query becomes a lazy sequence of its filtered dimension ids paired with a
                // constant 0. The filter values themselves are not sent in this variant.
                var enhancedQueries = from query in documentTypeQueryGroup
                    let queryDimensionValues = GetDimensionValueFilters(query, dimensions).Select(item => new {item.Key, Value = 0})
                    select new
                    {
                        query,
                        queryDimensionValues
                    };
                var count =
                    DbmReadHelper.RequestCountWithMultipleDimensionFiltersEstimationFromServer(objectStoreInfo,
                        dimensionsLinkedToProcesses, enhancedQueries.Select(item => item.queryDimensionValues),
                        objectAccessor.separateCountFilter);
                // The server returns one count per entry, and these are summed into the running
                // total.
                totalCount += count.Sum();
            }

            // Sum over all groups; 0 when there are no queries.
            return totalCount;
        }

        /// <summary>
        /// Gets total count of requested data by queries.
        /// </summary>
        /// <param name="queries">Queries.</param>
        /// <param name="objectType">Type of requested data.</param>
        /// <param name="repositoryEntryPoint">Work with storage.</param>
        /// <param name="dimensions">Required dimensions.</param>
        /// <returns>Total count of requested data.</returns>
        public static long GetCountOptimized(List<IQueryParameters> queries, ObjectType objectType,
            IRepositoryEntryPoint repositoryEntryPoint, DimensionMetadataCollection dimensions)
        {
            long totalCount = 0;
            var groupedByDocumentType = queries.GroupBy(query => new
            {
                query.Project.SourceId,
                query.Type
            }, query => query);
            foreach (var documentTypeQueryGroup in groupedByDocumentType)
            {
                var objectStoreInfo = DbmReadHelper.InitiateObjectStorage(documentTypeQueryGroup.Key.SourceId,
                    documentTypeQueryGroup.Key.Type, repositoryEntryPoint);
                var objectAccessor = GetObjectDocumentAccessorByQueryType(objectType, repositoryEntryPoint);
                var dimensionsLinkedToProcesses = documentTypeQueryGroup.SelectMany(query => GetDimensionsLinkedToProcesses(query, dimensions));
                // Unlike GetCount, this variant sends the actual filter values. Each dimension id
                // maps to an object whose Values array holds the single filter value. The
                // dictionary values are typed dynamic so the anonymous shape can be passed, and
                // ToList materializes the payload once before the request.
                var enhancedQueries = (from query in documentTypeQueryGroup
                    let queryDimensionValues = GetDimensionValueFilters(query, dimensions).Select(item =>
                        new
                        {
                            item.Key,
                            Value = new {Values = new[] {item.Value.Value}}
                        })
                    select new
                    {
                        query,
                        queryDimensionValues
                    }).Select(item => item.queryDimensionValues.ToDictionary(arg => arg.Key, arg => (dynamic) arg.Value))
                    .ToList();
                var count =
                    DbmReadHelper.RequestCountWithMultipleDimensionFiltersEstimationFromServer(objectStoreInfo,
                        dimensionsLinkedToProcesses, enhancedQueries, objectAccessor.separateCountFilter);
                totalCount += count.Sum();
            }

            // Sum over all groups; 0 when there are no queries.
            return totalCount;
        }

        #endregion

        

        /// <summary>
        /// Gets object document accessor(process, activity, instance document accessor).
        /// </summary>
        /// <param name="objectType">Type of object</param>
        /// <param name="pluginRepositoryUowCollection">Map term id to plugin repository unit of work.</param>
        /// <returns>Corresponded document accessor.</returns>
        /// <exception cref="ArgumentException">Conflict: object type value.</exception>
        private static BaseObjectDocumentAccessor GetObjectDocumentAccessorByQueryType(ObjectType objectType,
            IRepositoryEntryPoint pluginRepositoryUowCollection)
        {
            // Maps the object type to its document accessor. The count methods only read its
            // separateCountFilter.
            BaseObjectDocumentAccessor objectAccessor;
            if (objectType == ObjectType.Process)
            {
                objectAccessor = new ProcessDocumentAccessor(pluginRepositoryUowCollection);
            }
            else if (objectType == ObjectType.Activity)
            {
                objectAccessor = new ActivityDocumentAccessor(pluginRepositoryUowCollection);
            }
            else if (objectType == ObjectType.Instance)
            {
                objectAccessor = new InstanceDocumentAccessor(pluginRepositoryUowCollection);
            }
            else
            {
                // Any ObjectType other than Process, Activity or Instance is rejected here.
                throw new ArgumentException("Conflict: object type value.");
            }

            return objectAccessor;
        }

        /// <summary>
        /// Gets dimensions assigned to template and used by queries with process object type.
        /// </summary>
        /// <param name="query">Query.</param>
        /// <param name="dimensions">Required dimensions.</param>
        /// <returns>List of dimension ids.</returns>
        private static IEnumerable<string> GetDimensionsLinkedToProcesses(IQueryParameters query,
            DimensionMetadataCollection dimensions)
        {
            // Keeps a dimension only when its id is non-empty, the query filters on it as an
            // object dimension, it is not of Time kind, and the query does not also list it as a
            // time filter. A null TimeDimensionFilters counts as not listed. The ids come back in
            // the order of the dimension collection.
            return dimensions
                .Where(item => !string.IsNullOrEmpty(item.Id))
                .Where(item => query.ObjectDimensionFilters.ContainsKey(item.Id))
                .Where(item => item.Kind != DimensionPurpose.Time && ((query.TimeDimensionFilters?.ContainsKey(item.Id) ?? false) == false ))
                .Select(item => item.Id);
        }

        /// <summary>
        /// Applies the same selection as GetDimensionsLinkedToProcesses and maps each kept id to
        /// the query's object filter value for it. Because of this, the keys of this dictionary
        /// match the ids returned there for the same query. If two dimensions share an id,
        /// ToDictionary throws.
        /// </summary>
        private static Dictionary<string, FilterValue> GetDimensionValueFilters(IQueryParameters query, DimensionMetadataCollection dimensions)
        {
            return dimensions
                .Where(item => !string.IsNullOrEmpty(item.Id))
                .Where(item => query.ObjectDimensionFilters.ContainsKey(item.Id))
                .Where(item => item.Kind != DimensionPurpose.Time && ((query.TimeDimensionFilters?.ContainsKey(item.Id) ?? false) == false))
                .ToDictionary(item => item.Id, item => query.ObjectDimensionFilters[item.Id]);
        }
        
        /// <summary>
        /// Returns the number of decimal digits in the key count. For example, 7 keys give 1 and
        /// 123 keys give 3.
        /// </summary>
        private static int GetMaxKeyLength(List<string> keys)
        {
            if(keys == null || keys.Count == 0)
            {
                // A null or empty list does not get counted and returns 4 instead.
                return 4;
            }

            int length = 1;
            int tempNum = keys.Count;
            // Each division by 10 strips one digit. For 123 the loop runs twice (123 to 12 to 1),
            // so length ends at 3.
            while(tempNum / 10 != 0)
            {
                length++;
                tempNum /= 10;
            }

            return length;
        }
    }
}
