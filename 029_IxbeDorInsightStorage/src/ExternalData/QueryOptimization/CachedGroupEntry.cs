/*
 * Holds one record group's view of its owner's shared cache rows, grouped in a dictionary under
 * RowKey values built from the key columns of its TableIndexMap. The owner calls Init after each
 * cache query to drop the old grouping and rebuild it from the owner's Rows. The owner's GetReader
 * looks keys up in CachedRows and may add rows for new keys to it directly.
 */
namespace IxbeDor.Insight.Storage.ExternalData.QueryOptimization
{
    #region

    using log4net;

    using System;
    using System.Collections.Generic;

    using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

    #endregion

    public class CachedGroupEntry
    {
        #region Static Fields

        private static readonly ILog logger = LogManager.GetLogger(typeof(CachedGroupEntry));



        #endregion

        #region Fields

        /// <summary>
        /// Owner whose Rows Init regroups.
        /// </summary>
        private readonly CachedGroupData _owner;

        public readonly DataRowMapper RowMapper;

        public readonly QueryParts QueryPart;

        /// <summary>
        /// Position of the group's template in the mapper's QueryTemplates; together with RecordId
        /// it identifies this entry.
        /// </summary>
        private readonly int _indexOf;

        /// <summary>
        /// Maps each key to the rows registered under it, in registration order.
        /// </summary>
        private readonly Dictionary<RowKey, List<object[]>> _cachedRows = new Dictionary<RowKey, List<object[]>>();

        #endregion

        internal CachedGroupEntry(CachedGroupData cachedGroupData, TableIndexMap tableIndexMap, DataRowMapper mapper, QueryParts queryPart, int indexOf)
        {
            this.RowMapper = mapper;
            this.QueryPart = queryPart;
            this._indexOf = indexOf;
            _tableIndexMap = tableIndexMap;
            this._owner = cachedGroupData;
        }

        #region Public Properties

        public QueryParts GetCachedPart()
        {
            return this.QueryPart;
        }

        public int IndexOf
        {
            get { return this._indexOf; }
        }

        internal TableIndexMap TableIndexMap
        {
            get { return this._tableIndexMap; }
        }

        private readonly TableIndexMap _tableIndexMap;

        public Dictionary<RowKey, List<object[]>> CachedRows
        {
            get { return this._cachedRows; }
        }

        public Guid RecordId
        {
            get { return this.RowMapper.DocumentId; }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Must run after the owner's Rows is set. Rows added to CachedRows for new keys are
        /// discarded here.
        /// </summary>
        public void Init()
        {
            this._cachedRows.Clear();
            this.RegisterRows(this._owner.Rows);
        }

        public void RegisterRows(List<object[]> rows)
        {
            try
            {
                foreach (var row in rows)
                {
                    // Key built from the row values at the map's key column positions.
                    var key = new RowKey(_tableIndexMap, row);
                    List<object[]> rowsByKey;
                    if (!_cachedRows.TryGetValue(key, out rowsByKey))
                    {
                        rowsByKey = new List<object[]>();
                        this._cachedRows.Add(key, rowsByKey);
                    }

                    rowsByKey.Add(row);
                }

                logger.DebugFormat("{0} keys added for record '{1}', group '{2}'", this._cachedRows.Count, this.RowMapper.DocumentName, this.GetCachedPart().Group.ToString());
            }
            catch (Exception e)
            {
                // Errors are logged, not rethrown. Keys added before the failure stay in the
                // lookup.
                logger.ErrorFormat("Can't register rows in cache entry for record {0}, group {1}. Error : {2}", this.RowMapper.DocumentName,
                    this.GetCachedPart().Group.ToString(), e);
            }
        }

        #endregion

        public void Clear()
        {
            _cachedRows.Clear();
        }
    }
}
