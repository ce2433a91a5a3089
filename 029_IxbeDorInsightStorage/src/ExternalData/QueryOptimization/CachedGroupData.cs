/*
 * Keeps one shared result set of an accelerator's cache query and indexes it per registered record
 * group, so grouped reads are answered from memory. RegisterDefinition adds a CachedGroupEntry for
 * each record template whose group root matches one of the accelerator's usages, and works out its
 * key and value column positions from the accelerator's cached table layout. Execute then runs the
 * cache query once, replaces Rows and makes every entry rebuild its key lookup from them, so
 * registration has to come first. GetReader serves a key from an entry's lookup and, depending on
 * the update lifecycle, falls back to a one-key query.
 */
namespace IxbeDor.Insight.Storage.ExternalData.QueryOptimization
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
    using IxbeDor.Insight.DataDefs.QueryOptimizers;
    using IxbeDor.Insight.DataDefs.Query2;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalFields;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.SQLLayer;
    using IxbeDor.Insight.DataDefs.DocumentModels;

    using log4net;
    using System.Data.SqlTypes;
    using System.Data;

    #endregion

    internal class CachedGroupData
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CachedGroupData));

        /// <summary>
        /// The accelerator supplies the usages, cached table layouts, queries, qualifier statement
        /// and update lifecycle shared by all entries.
        /// </summary>
        private readonly DataCacheAccelerator _accelerator;

        /// <summary>
        /// Entries for every record and group this accelerator serves. Execute and GetReader under
        /// OnNewKey act on all of them, and Execute takes the first one as the source of connection
        /// and row mapper.
        /// </summary>
        private readonly List<CachedGroupEntry> _cacheEntries = new List<CachedGroupEntry>();

        private bool _allreadyExecute;

        /// <summary>
        /// Raw rows of the last successful Execute, read by each entry in Init. Each run replaces
        /// the list rather than appending to it.
        /// </summary>
        private List<object[]> _rows = new List<object[]>();

        public CachedGroupData(DataCacheAccelerator accelerator)
        {
            _accelerator = accelerator;
        }

        public DataCacheAccelerator Accelerator => _accelerator;

        public bool AllreadyExecute
        {
            get { return _allreadyExecute; }
            set { _allreadyExecute = value; }
        }

        /// <summary>
        /// Linear search by record id and template position. Returns null when that record and
        /// group pair was never registered.
        /// </summary>
        public CachedGroupEntry FindCahchedDefinition(Guid recordId, int groupIndex)
        {
            foreach (var definition in _cacheEntries)
            {
                if (definition.RecordId == recordId && definition.IndexOf == groupIndex)
                {
                    return definition;
                }
            }

            return null;
        }

        internal void RegisterDefinition(DataRowMapper mapper)
        {
            try
            {
                // Each usage whose id matches adds its own entry, so one mapper can get several
                // entries.
                foreach (var usage in _accelerator.UsedInEvents)
                {
                    if (usage.Id.Equals(mapper.DocumentId))
                    {
                        // Only the first template whose group root path equals the usage's path is
                        // taken.
                        var queryParts =
                            mapper.QueryTemplates.Find(parts => parts.Group.RootTablePath.Equals(usage.GroupRootPath));
                        // Only used when a matching template was found.
                        var indexOf = mapper.QueryTemplates.IndexOf(queryParts);
                        if (queryParts != null)
                        {
                            var keys = queryParts.Group.ExternalConstraintKeys;
                            _cacheEntries.Add(CreateDefinition(mapper, queryParts, keys, indexOf));
                            _logger.DebugFormat("Cached group found '{0}' for record {1}", queryParts.Group, mapper.DocumentName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged, not rethrown. Entries added before the failure stay
                // registered.
                _logger.ErrorFormat("Can't register cached entry for record {0}. Error:{1}", mapper.DocumentName, e);
            }
        }

        private CachedGroupEntry CreateDefinition(DataRowMapper dataRowMapper, QueryParts queryParts, IEnumerable<SelectListField> keys, int indexOf)
        {
            // Key columns come from the group's external constraint keys and value columns from
            // its select list, each resolved through its own indexer of the cached table.
            var keyIndexes = CreateFieldsIndexes(queryParts.Group, keys, tableInfo => tableInfo.GetKeysIndexer());
            var valueIndexes = CreateFieldsIndexes(
                queryParts.Group, queryParts.Group.SelectListFields, tableInfo => tableInfo.GetValuesIndexer());

            return new CachedGroupEntry(this, new TableIndexMap(keyIndexes.ToArray(), valueIndexes.ToArray()), dataRowMapper, queryParts, indexOf);
        }

        /// <summary>
        /// Start column of a table in the concatenated cached row: the sum of FieldsCount over all
        /// tables before it. With FieldsCount 3, 4 and 2, table 2 starts at column 7.
        /// </summary>
        private int GetTableOffset(int tableIdx)
        {
            int offset = 0;
            for (int i = 0; i < tableIdx; i++)
            {
                offset += _accelerator.CachedTableInfos[i].FieldsCount;
            }

            return offset;
        }

        /// <summary>
        /// Output has one entry per input field, in the same order. A null field, or one whose
        /// source table is not in the group, gets -1, so positions stay aligned with the field
        /// list.
        /// </summary>
        private List<int> CreateFieldsIndexes(TableGroup group, IEnumerable<SelectListField> fields, Converter<CachedTableInfo, FieldIndexer> fieldsContainer)
        {
            var indexes = new List<int>();
            foreach (var f in fields)
            {
                if (f == null)
                {
                    indexes.Add(-1);
                }
                else
                {
                    // The table's position in group.Tables is also used as its position in
                    // CachedTableInfos, so both lists must be in the same order.
                    int tableIdx = group.Tables.IndexOf(f.SourceBase);
                    if (tableIdx >= 0)
                    {
                        int tableOffset = GetTableOffset(tableIdx);
                        CachedTableInfo tableInfo = _accelerator.CachedTableInfos[tableIdx];
                        var index = fieldsContainer(tableInfo).GetFieldIndex(f, tableOffset);
                        indexes.Add(index);
                    }
                    else
                    {
                        indexes.Add(-1);
                    }
                }
            }

            return indexes;
        }

        /// <summary>
        /// Runs the accelerator's cache query once for all entries and makes each entry regroup the
        /// result.
        /// </summary>
        public void Execute(List<SQLParameter> sqlParameters)
        {
            _logger.DebugFormat("Executing cache for accelerator {0}, cache usage count {1}", _accelerator.Id, _cacheEntries.Count);
            try
            {
                // Without entries no query runs and Rows keeps its previous content.
                if (_cacheEntries.Count == 0)
                {
                    return;
                }

                // The qualifier parameters are built with the first entry's row mapper, and the
                // query runs on its connection for all entries.
                var mainEntry = _cacheEntries[0];
                ConnectionInformation con = mainEntry.GetCachedPart().Group.Connection;
                var qualifierParameters = mainEntry.RowMapper.Helper.GetQueryConditionBuilder(con, false).GetConditionParameters(_accelerator.QualifierStatement);
                // Qualifier parameters come first, then the caller's parameters.
                qualifierParameters.AddRange(sqlParameters);

                var cacheQuery = _accelerator.Queries.CacheQuery.Query;
                List<object[]> newRows = BaseExternalDataProvider.GetRawResults(con, cacheQuery, qualifierParameters);

                _logger.DebugFormat("Cache for accelerator {0}, cache usage count {1} executed. Record count = {2}", _accelerator.Id, _cacheEntries.Count, newRows.Count);
                // Rows is replaced only after the query returned, and each entry then regroups the
                // new rows.
                _rows = newRows;
                foreach (var definition in _cacheEntries)
                {
                    definition.Init();
                }
            }
            catch (Exception e)
            {
                // On failure the previous Rows and every entry's lookup are kept.
                _logger.ErrorFormat("Can't read data for accelerator {0}. Error:{1}", _accelerator.Id, e);
            }
        }

        /// <summary>
        /// Empties the shared rows and every entry's lookup. This clears the same list object that
        /// Rows returned.
        /// </summary>
        public void Clear()
        {
            _rows.Clear();
            foreach (var entry in _cacheEntries)
            {
                entry.Clear();
            }
        }

        /// <summary>
        /// Builds one parameter per parent group key, named by its query representation, and takes
        /// values from the key in order. When the key is shorter, the rest get DBNull: with three
        /// parent keys and a two-part key, the third parameter is DBNull. Length counts only the
        /// parts kept, so a key that lost a DateTime.MinValue part is shorter.
        /// </summary>
        public static List<SQLParameter> CreateContraintsParameters(CachedGroupEntry mainEntry, RowKey key)
        {
            var constraintsParameters = new List<SQLParameter>();
            QueryParts queryParts = mainEntry.GetCachedPart();
            int i = 0;
            foreach (var elementMapper in queryParts.Group.ParentGroupKeys)
            {
                var constraintQueryRepresentation = DataReadersManager.ConstructParametersRepresentation(mainEntry.RowMapper, elementMapper.Key);
                object value = DBNull.Value;
                if (i < key.Length)
                {
                    value = key[i++];
                }

                constraintsParameters.Add(new SQLParameter(constraintQueryRepresentation, value));
            }

            return constraintsParameters;
        }

        /// <summary>
        /// Replaces every occurrence of each parameter name with the database's single parameter
        /// symbol. Since all placeholders then look alike, only the order of the parameter list
        /// tells them apart, which is why GetDataForNewKey reorders the list first.
        /// </summary>
        public static string ReplaceQueryParameters(string query, IEnumerable<SQLParameter> parameters, ConnectionInformation connection)
        {
            var result = new StringBuilder(query);
            var parameterSymbol = DBManager.GetQueryTemplate(connection.DatabaseTypeName).ParameterSymbol;
            foreach (var p in parameters)
            {
                result.Replace(p.Name, parameterSymbol);
            }

            return result.ToString();
        }

        public List<object[]> Rows => _rows;

        /// <summary>
        /// If the key is not cached: NotExecute returns no rows. Otherwise the key is loaded
        /// from the database, and the rows are stored for every entry only when the lifecycle is
        /// OnNewKey.
        /// </summary>
        public IRowReader GetReader(object[] keys, CachedGroupEntry entry, CachedGroupData data)
        {
            // The keys are wrapped without filtered positions, and DateTime.MinValue parts are
            // dropped as in every RowKey.
            var key = new RowKey(keys);
            List<object[]> rows;
            if (entry.CachedRows.TryGetValue(key, out rows))
            {
                return new CachedRowReader(entry.TableIndexMap, rows);
            }
            else
            {
                if (data.Accelerator.UpdateLifecycle == EUpdateLifecycle.NotExecute)
                {
                    return new NullRowReader();
                }
                else
                {
                    // When the query fails this is an empty list, and under OnNewKey it is stored
                    // like any other result.
                    var additionalData = GetDataForNewKey(key, entry);
                    if (_accelerator.UpdateLifecycle == EUpdateLifecycle.OnNewKey)
                    {
                        // The same list instance is stored under the key in every entry, including
                        // the requesting one.
                        foreach (var cachedGroupEntry in _cacheEntries)
                        {
                            cachedGroupEntry.CachedRows[key] = additionalData;
                        }
                    }

                    return new CachedRowReader(entry.TableIndexMap, additionalData);
                }
            }
        }

        /// <summary>
        /// Loads the rows for one key with the accelerator's one-row query. Returns an empty list
        /// on any error.
        /// </summary>
        private List<object[]> GetDataForNewKey(RowKey key, CachedGroupEntry entry)
        {
            try
            {
                _logger.DebugFormat("Executing new key query for record {0}", entry.RowMapper.DocumentName);
                ConnectionInformation con = entry.GetCachedPart().Group.Connection;
                var qualifierParameters = entry.RowMapper.Helper.GetQueryConditionBuilder(con, false).GetConditionParameters(Accelerator.QualifierStatement);
                // The date parameters span the widest SqlDateTime range, so the one-key load is
                // not limited by date.
                qualifierParameters.Add(new SQLParameter("<FromDate>", SqlDateTime.MinValue, DbType.DateTime));
                qualifierParameters.Add(new SQLParameter("<ToDate>", SqlDateTime.MaxValue, DbType.DateTime));
                // Constraint parameters go after the qualifier and date parameters, and the whole
                // list is then reordered against the query text.
                qualifierParameters.AddRange(CreateContraintsParameters(entry, key));

                var query = Accelerator.Queries.OneRowLoadQuery.Query;
                var reqorderedParameters = QueryUtils.RearrangeParameters(new StringBuilder(query), qualifierParameters,
                    con);
                // The list is cleared and refilled so that the same object carries the reordered
                // parameters into both ReplaceQueryParameters and GetRawResults.
                qualifierParameters.Clear();
                qualifierParameters.AddRange(reqorderedParameters);

                var finalQuery = ReplaceQueryParameters(query, qualifierParameters, con);
                List<object[]> newRows = BaseExternalDataProvider.GetRawResults(con, finalQuery, qualifierParameters);
                _logger.DebugFormat("New key query for record {0} executed. Record count = {1}", entry.RowMapper.DocumentName, newRows.Count);
                return newRows;
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("Can't read data for new key for record {0}. Error:{1}", entry.RowMapper.DocumentName, e);
                return new List<object[]>();
            }
        }
    }
}
