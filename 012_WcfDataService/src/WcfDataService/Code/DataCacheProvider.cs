/*
 * Builds and stores queries for data caching accelerator documents, resolves an accelerator's
 * table name, and lists table groups that can be cached. Each operation loads record documents
 * from the given storage and builds a DataRowMapper from each record's base connection.
 * GenerateQuery uses the first record that uses the accelerator and clones the query template for
 * its table group. It replaces the template's select and where parts, adds external constraints
 * for the finalization query, and writes the result text into the document. The single shared
 * instance holds no state of its own.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.QueryOptimizers;
using log4net;

namespace WcfDataService.Code
{
    /// <summary>
    /// Provides data caching accelerator management.
    /// </summary>
    public class DataCacheProvider
    {
        #region Data Members

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SchedulerProvider));
        private static DataCacheProvider _instance;
        private static readonly object SyncStaticObject = new object();

        #endregion


        #region Public Methods and Operators

        private DataCacheProvider()
        {
        }

        /// <summary>
        /// Double-checked locking: the unlocked check skips the lock once the instance exists, and
        /// the second check inside the lock stops two first callers from both creating one.
        /// </summary>
        internal static DataCacheProvider Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                lock (SyncStaticObject)
                {
                    if (_instance == null)
                    {
                        _instance = new DataCacheProvider();
                    }
                }

                return _instance;
            }
        }

        public void RegenerateAllQueries(DataCacheAccelerator document, IDocumentStorage storage)
        {
            // Every ECacheQuery kind is visited, but custom queries are skipped so their text is
            // kept.
            foreach (ECacheQuery queryKind in Enum.GetValues(typeof(ECacheQuery)))
            {
                if (!document.Queries.GetQuery(queryKind).IsCustom)
                {
                    GenerateQuery(document, queryKind, storage);
                }
            }
        }

        public void GenerateQuery(DataCacheAccelerator document, ECacheQuery queryKind, IDocumentStorage storage)
        {
            // An accelerator that no record uses gets an empty query text instead of a generated
            // one.
            if (document.UsedInEvents.Count == 0)
            {
                document.Queries.GetQuery(queryKind).Query = string.Empty;
                return;
            }

            // Only the first using record is loaded, and its mapping and base connection define
            // the query.
            var usedInRecord = document.UsedInEvents[0];
            var record = storage.LoadDocument<RecordDocument>(usedInRecord.Id);
            var dataMapper = DataRowMapper.Create(record, storage, record.DBMapping.GetBaseConnection().Connection, null);            
            var tableGroup = dataMapper.FindTableGroup(document.TableGroupKey);
            var dataMapperGroup = tableGroup;

            // The template is chosen by matching its group root table to the table group's root
            // path. The fill steps below edit the cloned parts.
            QueryParts queryParts = dataMapper.QueryTemplates.Find(parts => parts.Group.RootTable.Equals(dataMapperGroup.RootTablePath)).Clone();

            var helper = dataMapper.Helper;

            FillQuerySelectPart(document, helper, queryParts, tableGroup);
            FillQueryWherePart(document, helper, queryParts);
            // Only the CacheFinalization query gets the external constraints.
            if (queryKind == ECacheQuery.CacheFinalization)
            {
                helper.AppendExternalConstraints(queryParts);
            }

            var query = helper.GetResultQuery(queryParts, null, record.DBMapping);
            document.Queries.GetQuery(queryKind).Query = query;
        }
        

        /// <summary>
        /// Returns the display name of the first table group, across all records with a base
        /// connection, whose key equals the accelerator's key. When none matches, it returns an
        /// error text as the name instead of throwing.
        /// </summary>
        public string InitTableName(DataCacheAccelerator accelerator, IDocumentStorage storage)
        {
            foreach (RecordDocument record in storage.GetAllDocuments<RecordDocument>())
            {
                if (record.DBMapping.GetBaseConnection() == null)
                {
                    continue;
                }

                DataRowMapper dataMapper = DataRowMapper.Create(record, storage, record.DBMapping.GetBaseConnection().Connection, null);

                foreach (TableGroup item in dataMapper.TableGroups)
                {
                    if (new TableGroupKey(item) == accelerator.TableGroupKey)
                    {
                        return item.ToString();
                    }
                }
            }

            return "Error: Can`t find table";
        }

        private void FillQuerySelectPart(DataCacheAccelerator document, DataRowMapperHelper externalDataDefinition, QueryParts queryParts, TableGroup tableGroup)
        {
            DbStructureHelper.FillQuerySelectPart(document.CachedTableInfos, externalDataDefinition, queryParts, tableGroup);
        }

        /// <summary>
        /// Clearing the length first makes the qualifier's condition replace the template's where
        /// text instead of being appended to it.
        /// </summary>
        private void FillQueryWherePart(DataCacheAccelerator document, DataRowMapperHelper externalDataDefinition, QueryParts queryParts)
        {
            var conditionBuilder = externalDataDefinition.GetQueryConditionBuilder(queryParts.Group.Connection, false);
            var whereCondition = conditionBuilder.GetCondition(document.QualifierStatement);
            queryParts.WherePart.Length = 0;
            queryParts.WherePart.Append(whereCondition);
        }


        /// <summary>
        /// Creates an accelerator over the given tables with a new id, a name made unique within
        /// the storage, and an empty qualifier. Nothing here writes it to storage.
        /// </summary>
        public DataCacheAccelerator CreateDataCacheAccelerator(List<Guid> tableIds, IDocumentStorage storage)
        {
            var accelerator = new DataCacheAccelerator(new TableGroupKey(tableIds))
            {
                Id = Guid.NewGuid(),
                Name = RepositoryDocumentHelper.GetUniqueName(storage, "DataCachingAccelerator", "Data Caching Accelerator"),
                QualifierStatement = new MathExpression(),
            };

            return accelerator;
        }

        /// <summary>
        /// Collects keys for external table groups whose connection is not a web service. The
        /// connection name is added to the key text, so the same table reached through different
        /// connections gives separate entries.
        /// </summary>
        public List<TableGroupKey> GetCachableTables(IDocumentStorage repository)
        {
            var result = new List<TableGroupKey>();
            foreach (RecordDocument record in repository.GetAllDocuments<RecordDocument>())
            {
                try
                {
                    if (record.DBMapping.GetBaseConnection() == null)
                    {
                        continue;
                    }

                    DataRowMapper dataMapper = DataRowMapper.Create(record, repository, record.DBMapping.GetBaseConnection().Connection, null);

                    foreach (TableGroup group in dataMapper.TableGroups)
                    {
                        if (!group.IsExternalGroup)
                        {
                            continue;
                        }

                        if (group.NamedConnectionInfo.IsWS)
                        {
                            continue;
                        }

                        string uniqueKey = $"{group} ({group.NamedConnectionInfo.Name})";
                        result.Add(new TableGroupKey(group, uniqueKey));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Can`t analize Record " + record.Name, ex);
                }
            }
            return result;
        }

        #endregion
    }
}
