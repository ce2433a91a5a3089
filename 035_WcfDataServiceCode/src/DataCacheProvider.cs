/*
 * Builds and stores the SQL text for each cache query kind of a data cache accelerator document,
 * and lists or names the external table groups it can cache. A single instance is created on first
 * use of Instance. RegenerateAllQueries calls GenerateQuery for every non-custom query kind.
 * GenerateQuery loads the first record that uses the accelerator, maps it to a data definition,
 * takes the matching table group and query template, fills the template's select and where parts,
 * and writes the finished query back into the document. InitTableName and GetCachableTables both
 * scan the table groups of every stored record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.QueryOptimizers;
using IxbeDor.Insight.DataDefs.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.Common;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs;

namespace WcfDataService.Code
{
    public class DataCacheProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SchedulerProvider));
        private static readonly object SyncStaticObject = new object();
        private static  DataCacheProvider _instance;

        private DataCacheProvider()
        {
        }

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each creating one.
        /// </summary>
        internal static DataCacheProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncStaticObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new DataCacheProvider();
                        }
                    }
                }
                return _instance;
            }
        }
        
        /// <summary>
        /// Queries flagged IsCustom are left as they are; each other kind in ECacheQuery is rebuilt
        /// and overwritten by GenerateQuery.
        /// </summary>
        public void RegenerateAllQueries(DataCacheAccelerator document, IDocumentStorage storage)
        {
            foreach(ECacheQuery cacheQuery in Enum.GetValues(typeof(ECacheQuery)))
            {
                if(!document.Queries.GetQuery(cacheQuery).IsCustom)
                {
                    GenerateQuery(document, cacheQuery, storage);
                }
            }
        }
                
        public void GenerateQuery(DataCacheAccelerator document, ECacheQuery queryKind, IDocumentStorage storage)
        {
            // With no using events there is no record to derive a query from, so the stored query
            // is set to an empty string instead.
            if(document.UsedInEvents.Count == 0)
            {
                document.Queries.GetQuery(queryKind).Query = string.Empty;
                return;
            }

            // Only the first using event is consulted; any later events in UsedInEvents do not
            // affect the query.
            var eventInfo = document.UsedInEvents[0];
            var selectEvent = storage.LoadDocument<RecordDocument>(eventInfo.Id);

  
            var externalDataDefinition = DataRowMapper.Create(selectEvent, storage);

            var tableGroup = externalDataDefinition.FindTableGroup(document.TableGroupKey);

            var target = tableGroup;
            // Find returns the first template whose group's root table equals the table group's
            // root table path, or null when none matches.
            var queryTemplate = externalDataDefinition.QueryTemplates.Find(parts => parts.Group.RootTable.Equals(target.RootTablePath));

            // The select and where fill steps below write into the object returned by Clone, not
            // into the entry held in QueryTemplates.
            var queryParts = queryTemplate.Clone();

            var helper = externalDataDefinition.Helper;

            FillQuerySelectPart(document, helper, queryParts, tableGroup);

            FillQueryWherePart(document, helper,  queryParts); 

            // Only the CountWithConstraints kind gets the external constraints appended; every
            // other kind carries just the qualifier condition.
            if(queryKind == ECacheQuery.CountWithConstraints)
            {
                helper.AppendExternalConstraints(queryParts);
            }
            var query = helper.GetResultQuery(queryParts, null, selectEvent.DBMapping); 

            document.Queries.GetQuery(queryKind).Query = query;
        }

        /// <summary>
        /// Returns the text of the first group, across all stored records, whose key equals the
        /// accelerator's key. Unlike GetCachableTables, an exception from DataRowMapper.Create is
        /// not caught here.
        /// </summary>
        public string InitTableName(DataCacheAccelerator accelerator, IDocumentStorage storage)
        {
            var selectEvents = storage.GetAllDocuments<RecordDocument>();
            foreach (RecordDocument selectEvent in selectEvents)
            {
                var externalDataDefinition = DataRowMapper.Create(selectEvent, storage);
                    foreach (var group in externalDataDefinition.TableGroups)
                    {
                        var key = new TableGroupKey(group);
                        if(key == accelerator.TableGroupKey)
                        {
                            return group.ToString();
                        }
                    }
                
            }

            return "Error: Can`t find table";
        }

        private void FillQuerySelectPart(DataCacheAccelerator document, DataRowMapperHelper externalDataDefinition, QueryParts queryParts, TableGroup tableGroup)
        {
            DbStructureHelper.FillQuerySelectPart(document.CachedTableInfos, externalDataDefinition, queryParts, tableGroup);
        }

        private void FillQueryWherePart(DataCacheAccelerator document, DataRowMapperHelper externalDataDefinition, QueryParts queryParts)
        {
            var condition = externalDataDefinition.GetQueryConditionBuilder(queryParts.Group.NamedConnectionInfo.Connection)
                .GetCondition(document.QualifierStatement);

            // Clearing the builder first makes the qualifier condition replace any where text from
            // the template instead of being appended to it.
            queryParts.WherePart.Length = 0;
            queryParts.WherePart.Append(condition);
        }

        public DataCacheAccelerator CreateDataCacheAccelerator(List<Guid> tableIds, IDocumentStorage storage)
        {
            // The key comes from the given table ids, the id is new, and the name is made unique
            // within the storage.
            var accelerator = new DataCacheAccelerator(new TableGroupKey(tableIds));
            accelerator.Id = Guid.NewGuid();
            accelerator.Name = RepositoryDocumentHelper.GetUniqueName(storage, "DataCachingAccelerator", "Data Caching Accelerator");
            accelerator.QualifierStatement = new MathExpression();

            return accelerator;
        }

        public List<TableGroupKey> GetCachableTables(IDocumentStorage repository)
        {
            var result = new List<TableGroupKey>();

            var selectEvents = repository.GetAllDocuments<RecordDocument>();
            foreach (RecordDocument selectEvent in selectEvents)
            {
                try
                {
                    var externalDataDefinition = DataRowMapper.Create(selectEvent, repository);

                    foreach (var group in externalDataDefinition.TableGroups)
                    {
                        // Only external groups whose connection is not a web service are offered.
                        // For example, group "Orders" on connection "Main" gets the caption
                        // "Orders (Main)".
                        if (group.IsExternalGroup && !group.NamedConnectionInfo.IsWS)
                        {
                            var caption = string.Format("{0} ({1})", group, group.NamedConnectionInfo.Name);
                            result.Add(new TableGroupKey(group, caption));
                        }
                    }
                }
                catch(Exception e)
                {
                    // A record that fails to map is logged and skipped, so the other records are
                    // still scanned. Groups are not deduplicated, so a group found in several
                    // records is added once per record.
                    Logger.Error("Can`t analize Record " + selectEvent.Name, e);
                }
            }

            return result;
        }
    }
   
}
