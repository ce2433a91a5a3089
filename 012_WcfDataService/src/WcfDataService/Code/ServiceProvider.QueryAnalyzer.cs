/*
 * Builds the input for a query analyzer from the service nodes, an optimization plan and a batch
 * of queries, keeping only what those queries touch. Usable nodes are picked first, then the
 * project ids and names in the queries are gathered. Object plans and dimensions are matched
 * against those projects and resolved to source ids through one memoized resolver. The queries are
 * then narrowed to projects that produced an object store. Any stage that leaves nothing returns
 * null instead of parameters, after a log line saying why.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code
{
public partial class ServiceProvider : IServiceProvider, IDisposable, IProgramType
{
    /// <summary>
    /// Callers must handle a null result as "nothing to analyze". The four required arguments throw
    /// ArgumentNullException when null.
    /// </summary>
    private static Ixbedor.Insight.Node.Analyzer.QueryAnalyzerParameters GetQueryAnalyzerParameters(
        IProjectResolver projectResolver, IReadOnlyList<NodeObject> serviceNodes,
        IQueryParameters[] queries, NodeOptimizationPlan optimizationObjects, LogWriter log = null)
    {
            if (projectResolver == null)
                throw new ArgumentNullException("projectResolver");
            if (serviceNodes == null)
                throw new ArgumentNullException("serviceNodes");
            if (queries == null)
                throw new ArgumentNullException("queries");
            if (optimizationObjects == null)
                throw new ArgumentNullException("optimizationObjects");

            // A node counts only if it is enabled and both ProcessorCount and AvailableMemory have
            // values, so disabled or partly described nodes are dropped without a log entry.
            // Memory is cast to ulong for ServerParameters.
            Ixbedor.Insight.Node.NodeParameters[] nodeParameters = serviceNodes
                .Where(item => !item.Disable && item.ProcessorCount.HasValue && item.AvailableMemory.HasValue)
                .Select(item => new { item, server = new Ixbedor.Insight.Node.ServerParameters(item.ProcessorCount.Value, (ulong)item.AvailableMemory.Value) })
                .Select(a => new Ixbedor.Insight.Node.NodeParameters(a.item.Name, a.server))
                .ToArray();

            // The fs format on the memory value is handled by the Base1000 provider passed as the
            // first argument, so each node prints as [key, size, processors].
            log.Print("Found Nodes: " + String.Join(", ", nodeParameters.Select(item => String.Format(FileSizeFormatProvider.Base1000, "[{0}, {1:fs}, {2}]",
                item.ServerKey, item.ServerParameters.AvailableMemory, item.ServerParameters.ProcessorCount))));
            if (!nodeParameters.Any())
            {
                log.Print("There are no nodes for analyze (each node should have an ProcessorCount and AvailableMemory initialized).");
                return null;
            }

            // Ids and names are both kept, and deduplicated, because an object plan below may
            // match a query by either its project id or its project name.
            HashSet<Guid> projectIdsInQueries = new HashSet<Guid>();
            HashSet<string> projectNamesInQueries = new HashSet<string>();
            foreach (IQueryParameters query in queries)
            {
                projectIdsInQueries.Add(query.SourceId.ProjectId);
                projectNamesInQueries.Add(query.SourceId.ProjectName);
            }
            log.Print("Project names in queries: " + String.Join(", ", projectNamesInQueries)); 
            log.Print("Project ids in queries: " + String.Join(", ", projectIdsInQueries));

            // Repeated calls would be made to resolver for same (id, name) tuples, so memoize it
            Func<Guid?, string, SourceId> getSourceId = Lambda.Memoize((Guid? projectId, string projectName) =>
            {
                // Label used only in log text. For example, name Sales with id g gives "Sales" g,
                // and a missing name leaves just the space and the id.
                string projectString = (String.IsNullOrEmpty(projectName) ? null : "\"" + projectName + "\"") + (projectId == null ? null : " " + projectId);
                // Database version or connection failures are logged and turned into null, so an
                // unreachable project drops its objects and dimensions rather than stopping the
                // whole analysis.
                try
                {
                    Project resolved = projectResolver.GetProject(projectId, projectName);
                    if (resolved != null)
                    {
                        log.Print("Project {0} resolved to -> {1}", projectString, resolved.SourceId);
                        return resolved.SourceId;
                    }

                    log.Print("Project \"{0}\" {1} does not resolved.", projectString, projectId);
                }
                catch (IxbeDor.Insight.DataBaseManager.DbVersionException ex)
                {
                    log.PrintException(ex, "Failed to get project {0} - version test failed.", projectString);
                }
                catch (IxbeDor.Insight.DBCore.IxbeDorDBException ex)
                {
                    log.PrintException(ex, "Failed to get project {0} - can not open project's connection.", projectString);
                }
                return null;
            });

            // If query does not contain Name/Id information, then it does not relate to object
            // All null Object'ss could be skipped.
            Func<ProjectDocumentReference, ObjectId?> getObjectId = document =>
            {
                // Mapping the exception to null lets the pipeline below filter such references out
                // with a null check.
                try { return ObjectId.Create(document); }
                catch (InvalidOperationException) { return null; }
            };

            // An object plan survives only if it has rows, has a document reference, matches the
            // queries by project id or name, resolves to a source id and yields an object id.
            // Missing nested row counts and date ranges become empty dictionaries, and
            // ToDictionary throws ArgumentException on a repeated table name or dimension id.
            var objectStores = optimizationObjects.ObjectPlans
                .Where(item => item.RowsCount > 0 && item.DocumentReference != null && (projectIdsInQueries.Contains(item.DocumentReference.ProjectId) || projectNamesInQueries.Contains(item.DocumentReference.ProjectName)))
                .Select(item => new { item, sourceId = getSourceId(item.DocumentReference.ProjectId, item.DocumentReference.ProjectName) })
                .Where(a => a.sourceId != null)
                .Select(a => new { a, objectId = getObjectId(a.item.DocumentReference) })
                .Where(a => a.objectId != null)
                .Select(a => new { a, rowCounts = (a.a.item.NestedRowCounts ?? Enumerable.Empty<NestedRowCount>()).ToDictionary(table => table.TableName, table => table.RowCount) })
                .Select(a => new { a, ranges = (a.a.a.item.DateRanges ?? Enumerable.Empty<DimensionDateRange>()).ToDictionary(range => range.DimensionId, range => new IxbeDor.Insight.DataProcessing.DateTimeRange(range.MinDate, range.MaxDate)) } )
                .Select(a => new Ixbedor.Insight.Node.Analyzer.ObjectStoreInfo(a.a.a.a.sourceId, a.a.a.objectId.Value, a.a.a.a.item.RowsCount, a.a.rowCounts, a.ranges))
                .ToList();

            if (!objectStores.Any())
            {
                log.Print("There are no analyzed objects.");
                return null;
            }

            // Dimensions are matched by project id only and resolved with a null name. For
            // non-dictionary dimensions the dictionary size is passed as 0.
            List<Ixbedor.Insight.Node.Analyzer.DimensionStoreInfo> dimensionStores = optimizationObjects.Dimensions
                .Where(item => projectIdsInQueries.Contains(item.ProjectId))
                .Select(item => new { item, sourceId = getSourceId(item.ProjectId, null) })
                .Where(a => a.sourceId != null)
                .Select(a => new Ixbedor.Insight.Node.Analyzer.DimensionStoreInfo(a.sourceId, 
                    a.item.DimensionId, a.item.IsNotNullable, a.item.Type,
                    a.item.IsDictionary ? a.item.DictionarySize : 0, a.item.DistinctValuesCount, 
                    a.item.DictionaryByteSize, a.item.AverageFieldLength))
                .ToList();

            // The source ids that actually produced object stores decide which queries are kept.
            // ContainsIdOrName matches a query against them by id or by name.
            var actualProjects = objectStores.Select(item => item.SourceId).ToHashSet();
            var actualQueries = queries.Where(query => DataProcessingExtensions.ContainsIdOrName(actualProjects, item => item.ProjectId, item => item.ProjectName, query.SourceId.ProjectId, query.SourceId.ProjectName))
                .ToList();
            log.Print("Found {0} actual queries.", actualQueries.Count);
            if (!actualQueries.Any())
            {
                log.Print("There are no actual queries for analyze (we can analyze queries only for projects: \"{0}\").", 
                    String.Join(", ", actualProjects.Select(item => "[" + item.ProjectName + "]")));
                return null;
            }

            // Each collection initializer calls Add on the collection the parameters object
            // already exposes, passing the whole array or list in one call.
            return new Ixbedor.Insight.Node.Analyzer.QueryAnalyzerParameters(projectResolver)
            {
                Nodes = {nodeParameters},
                Queries = {actualQueries},
                DimensionStores = {dimensionStores},
                ObjectStores = {objectStores},
                Log = log
            };
    }
}
}
