/*
 * Holds cached query groups built from data-cache accelerators and, when a group matches, hands
 * out readers over cached rows in place of live database readers. Configure runs first to build
 * the groups, and RegisterExternalMappers attaches row mappers to them. After that, CreateReader
 * checks the cache for each document and group index and falls back to the base reader when
 * nothing matches. Caches are filled at start-up, by lifecycle and event, or immediately for one
 * event, and they are emptied by expire lifecycle or by event. The fill and clear calls share one
 * lock and an executed flag on each group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.QueryOptimizers;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.Storage.ExternalData.QueryOptimization
{
    public class CachedReadersManager : DataReadersManager
    {
        /// <summary>
        /// Rebuilds the group list from scratch, so calling it again drops the earlier groups. Each
        /// accelerator gets SetUsedInEvents with the storage before it is wrapped; its UsedInEvents
        /// list is what later event matching reads.
        /// </summary>
        public void Configure(IEnumerable<DataCacheAccelerator> accelerators, IDocumentStorage storage)
        {
            _cachedGroups.Clear();
            foreach (DataCacheAccelerator accelerator in accelerators)
            {
                accelerator.SetUsedInEvents(storage);
                _cachedGroups.Add(new CachedGroupData(accelerator));
            }
        }

        /// <summary>
        /// Returns the first matching definition across groups in list order, or null when no group
        /// has one for this record and group index.
        /// </summary>
        public CachedGroupEntry FindCachedGroupEntry(Guid recordId, int groupIndex)
        {
            foreach (var entry in _cachedGroups)
            {
                var definition = entry.FindCahchedDefinition(recordId, groupIndex);
                if (definition != null)
                {
                    return definition;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the same search as FindCachedGroupEntry but returns the owning group instead of the
        /// definition.
        /// </summary>
        internal CachedGroupData FindCachedGroup(Guid recordId, int groupIndex)
        {
            foreach (var entry in _cachedGroups)
            {
                var definition = entry.FindCahchedDefinition(recordId, groupIndex);
                if (definition != null)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Every mapper is registered with every group, so each group receives the full mapper set.
        /// </summary>
        public void RegisterExternalMappers(IEnumerable<DataRowMapper> mappers)
        {
            foreach (var entry in _cachedGroups)
            {
                foreach (var mapper in mappers)
                {
                    entry.RegisterDefinition(mapper);
                }
            }
        }

        public override IRowReader CreateReader(ExternalDataReader mainReader, int groupIndex, IDbConnection connection, DataSource information)
        {
            var cachedData = FindCachedGroup(mainReader.Mapper.DocumentId, groupIndex);
            var cachedEntry = FindCachedGroupEntry(mainReader.Mapper.DocumentId, groupIndex);

            // Both lookups walk the same list with the same arguments, so a non-null entry means
            // cachedData is the group that owns it.
            if (cachedEntry != null)
            {
                var queryTemplate = mainReader.Mapper.QueryTemplates[groupIndex];
                // Constraint parameters come from the main reader and this group's query template;
                // only their values, in order, are passed to the cached reader as its lookup.
                var parameters = CreateContraintsParameters(mainReader, queryTemplate);
                var constrParams = new List<object>();
                foreach (var parameter in parameters)
                {
                    constrParams.Add(parameter.Value);
                }
                
                return cachedData.GetReader(constrParams.ToArray(), cachedEntry, cachedData);
            }
            // No cached definition exists for this document and group index, so the inherited
            // reader is used.
            return base.CreateReader(mainReader, groupIndex, connection, information);
        }

        /// <summary>
        /// Only groups created with the OnSystemStart lifecycle are filled here, across the widest SQL
        /// Server date range so no rows are left out by date.
        /// </summary>
        public void InitCaches()
        {
            foreach (var accelerator in _cachedGroups)
            {
                if (accelerator.Accelerator.CreateLifecycle == ECreateLifecycle.OnSystemStart)
                {
                    var queryParameters = new List<SQLParameter>();
                    queryParameters.Add(new SQLParameter("<FromDate>", System.Data.SqlTypes.SqlDateTime.MinValue, DbType.DateTime));
                    queryParameters.Add(new SQLParameter("<ToDate>", System.Data.SqlTypes.SqlDateTime.MaxValue, DbType.DateTime));
                    accelerator.Execute(queryParameters);
                }                
            }
        }

        private readonly List<CachedGroupData> _cachedGroups = new List<CachedGroupData>();
        private readonly object _lockObject = new object();

        public void ExecuteCaches(ECreateLifecycle lifecycle, List<Guid> events, List<SQLParameter> parameters)
        {
            lock(_lockObject) 
            {
                foreach (var accelerator in _cachedGroups)
                {
                    // A group runs only once per fill: the flag set below makes later calls skip
                    // it until ClearCache or ClearImmediately resets it.
                    if (accelerator.Accelerator.CreateLifecycle == lifecycle && isValidCache(accelerator, events) && !accelerator.AllreadyExecute)
                    {
                        accelerator.Execute(parameters);
                        accelerator.AllreadyExecute = true;
                    }
                }
            }
        }

        /// <summary>
        /// The same, with the parameters in the SqlLayer form the data-load steps build.
        /// </summary>
        public void ExecuteCaches(ECreateLifecycle lifecycle, List<Guid> events, List<IxbeDor.Insight.DBCore.SqlLayer.SqlParam> parameters)
        {
            ExecuteCaches(lifecycle, events, parameters.Select(item => new SQLParameter(item.Name, item.Value, item.Type)).ToList());
        }

        /// <summary>
        /// Ignores both lifecycle and the executed flag, so every group used in this event is
        /// executed again even if it is already filled.
        /// </summary>
        public void ExecuteImmediatelyCaches(Guid id, List<SQLParameter> parameters)
        {
            lock (_lockObject)
            {
                foreach (var accelerator in _cachedGroups)
                {
                    if (isValidCache(accelerator, new List<Guid>{ id }))
                    {
                        accelerator.Execute(parameters);
                        accelerator.AllreadyExecute = true;
                    }    
                }
            }
        }

        /// <summary>
        /// True when any event the accelerator is used in appears in the given list; an empty list,
        /// or an accelerator used in no events, gives false.
        /// </summary>
        private bool isValidCache(CachedGroupData data, List<Guid> events)
        {
            foreach (var usedInEvent in data.Accelerator.UsedInEvents)
            {
                if (events.Contains(usedInEvent.Id))
                    return true;
            }
            return false;
        }

        public void ClearCache(EExpireLifecycle lifecycle, List<Guid> events)
        {
            lock (_lockObject)
            {
                foreach (var accelerator in _cachedGroups)
                {
                    if(accelerator.Accelerator.ExpireLifecycle == lifecycle && isValidCache(accelerator, events))
                    {
                        // Clearing also resets the flag, so the next matching ExecuteCaches call
                        // refills the group.
                        accelerator.Clear();
                        accelerator.AllreadyExecute = false;
                    }
                }
                GC.Collect();
            }
        }

        /// <summary>
        /// Clears every group used in this event regardless of its expire lifecycle, and resets the
        /// group's flag.
        /// </summary>
        public void ClearImmediately(Guid id)
        {
            lock (_lockObject)
            {
                foreach (var accelerator in _cachedGroups)
                {
                    if (isValidCache(accelerator, new List<Guid>() {id}))
                    {
                        accelerator.Clear();
                        accelerator.AllreadyExecute = false;
                    }
                }
            }
        }
    }
}
