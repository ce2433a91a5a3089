/*
 * Describes a cache for one table group and derives its per-table key and value layout from the
 * record documents that use it. SetUsedInEvents drives the derivation. It allocates one
 * CachedTableInfo per table id in the group key and empties both name lists. Then, for each
 * used-in event, it loads the record document, maps it, and for every table group matching the key
 * files key fields and select-list fields under the table's position. KeyNames, ValueNames and
 * CachedTableInfos are not written to XML, so they stay empty lists or null until SetUsedInEvents
 * runs. DataCacheAcceleratorBuilder triggers that run when outer documents are inserted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalFields;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.QueryOptimizers;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
    [DataContract]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "DataCachingAccelerator",
        DocumentBuilder = typeof(DataCacheAcceleratorBuilder))]
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
    public class DataCacheAccelerator : DocumentBase
    {
        /// <summary>
        /// Its TableIds count sets the length of CachedTableInfos, so it must be set before
        /// SetUsedInEvents or ClearCachedTableInfo throws on the null key.
        /// </summary>
        private TableGroupKey _tableGroupKey;
        private List<UsedInEventInfo> _usedInEvents = new List<UsedInEventInfo>();
        private AcceleratorQueryMap _queries;
        private List<string> _keyNames = new List<string>();
        private List<string> _valueNames = new List<string>();
        private ECreateLifecycle _createLifecycle;
        private EUpdateLifecycle _updateLifecycle;
        private EExpireLifecycle _expireLifecycle;
        private BaseStatement _qualifierStatement;
        /// <summary>
        /// Sized by the group key's TableIds, but filled by position in a matching TableGroup's
        /// Tables list, so the two orders must line up.
        /// </summary>
        private CachedTableInfo[] _cachedTableInfos;

        /// <summary>
        /// Leaves the group key and the query map null until they are assigned through properties.
        /// </summary>
        public DataCacheAccelerator() { }

        public DataCacheAccelerator(TableGroupKey tableGroupKey)
        {
            _tableGroupKey = tableGroupKey;
            _queries = new AcceleratorQueryMap();
        }

        /// <summary>
        /// Each XmlElement pairs an element name with a concrete statement type, so the XML keeps
        /// the subtype; only MathExpression and CaseStatement are mapped.
        /// </summary>
        [DataMember]
        [CanBeNull]
        [XmlElement("Statement_MathExpression", Type = typeof (KPITypeData.Statements.MathExpression))]
        [XmlElement("Statement_CaseStatement", Type = typeof (KPITypeData.Statements.CaseStatement))]

        public BaseStatement QualifierStatement
        {
            get { return _qualifierStatement; }
            set { _qualifierStatement = value; }
        }


        [DataMember]
        public TableGroupKey TableGroupKey
        {
            get { return _tableGroupKey; }
            set { _tableGroupKey = value; }
        }

        [DataMember]
        public ECreateLifecycle CreateLifecycle
        {
            get { return _createLifecycle; }
            set { _createLifecycle = value; }
        }

        [XmlIgnore]
        [DataMember]
        public List<string> KeyNames
        {
            get { return _keyNames; }
            set { _keyNames = value; }
        }

        [XmlIgnore]
        [DataMember]
        public List<string> ValueNames
        {
            get { return _valueNames; }
            set { _valueNames = value; }
        }

        [DataMember]
        public EUpdateLifecycle UpdateLifecycle
        {
            get { return _updateLifecycle; }
            set { _updateLifecycle = value; }
        }

        [DataMember]
        public EExpireLifecycle ExpireLifecycle
        {
            get { return _expireLifecycle; }
            set { _expireLifecycle = value; }
        }

        [DataMember]
        public List<UsedInEventInfo> UsedInEvents
        {
            get { return _usedInEvents; }
            set { _usedInEvents = value; }
        }

        [DataMember]
        public AcceleratorQueryMap Queries
        {
            get { return _queries; }
            set { _queries = value; }
        }

       
        [XmlIgnore]
        public CachedTableInfo[] CachedTableInfos
        {
            get { return _cachedTableInfos; }
            set { _cachedTableInfos = value; }
        }

        /// <summary>
        /// Rebuilds all derived state from scratch. The clears must come first because
        /// AddUsedInEventInfo only appends, so a second call without them would duplicate names.
        /// With no used-in events the result is fresh empty infos and empty name lists.
        /// </summary>
        public void SetUsedInEvents(IDocumentStorage repository)
        {
            ClearCachedTableInfo();
            _valueNames.Clear();
            _keyNames.Clear();
            foreach (UsedInEventInfo info in _usedInEvents)
            {
                AddUsedInEventInfo(info, repository);
            }
        }

        private void ClearCachedTableInfo()
        {
            _cachedTableInfos = new CachedTableInfo[_tableGroupKey.TableIds.Count];
            for (int i = 0; i < _tableGroupKey.TableIds.Count; i++)
            {
                _cachedTableInfos[i] = new CachedTableInfo();
            }
        }

        /// <summary>
        /// Groups that do not match the key are skipped. Key fields are filed before value fields,
        /// so the names of one event follow the names of the previous one in each list.
        /// </summary>
        private void AddUsedInEventInfo(UsedInEventInfo info, IDocumentStorage repository)
        {
            var eventDoc = repository.LoadDocument<RecordDocument>(info.Id);
            var eventMapper = DataRowMapper.Create(eventDoc, repository);
            foreach (var group in eventMapper.TableGroups)
            {
                if (TableGroupKey.IsKeyOf(group))
                {
                    foreach (var extKey in group.ExternalConstraintKeys)
                    {
                        int index = GetIndexOf(group, extKey, _keyNames, eventMapper);
                        // GetIndexOf has already appended the name, so a failing field still
                        // leaves its name in the list when the exception is thrown.
                        if (index >= 0)
                            CachedTableInfos[index].AddKeyField(extKey);
                        else
                        {
                            throw new ApplicationException("Cant find table in group");
                        }
                    }
                    foreach (var field in group.SelectListFields)
                    {
                        int index = GetIndexOf(group, field, _valueNames, eventMapper);
                        if (index >= 0)
                            CachedTableInfos[index].AddValueField(field);
                        else
                        {
                            throw new ApplicationException("Cant find table in group");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a name for the field, appends it to the given list and returns the position of
        /// the field's source in the group's tables. For example, table DBName "Orders" with field
        /// DBName "Id" gives "Orders.Id". A derived field instead gets the condition text built for
        /// the group's connection. A field with neither gets an empty string.
        /// </summary>
        private int GetIndexOf(TableGroup tableGroup, SelectListField item, List<string> names,
            DataRowMapper mapper)
        {
            string sqlTable = item.Table.DBName;

            string result = string.Empty;
            if (item.Field != null)
            {
                result = string.Format("{0}.{1}", sqlTable, item.Field.DBName);    
            }else if ( item.DerrivedField!=null)
            {
                var query = mapper.Helper.GetQueryConditionBuilder(tableGroup.NamedConnectionInfo.Connection);
                result=query.GetCondition(item.DerrivedField);

            }
            
            names.Add(result);
            // IndexOf gives -1 when the source is not among the group's tables, which makes the
            // caller throw.
            return tableGroup.Tables.IndexOf(item.SourceBase);
        }
    }
}
