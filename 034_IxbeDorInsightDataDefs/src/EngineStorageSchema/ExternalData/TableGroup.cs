using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalFields;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    /// <summary>
    /// The mapping sources read by one query on one data source: the root table first, then the
    /// tables joined to it on the same source, with the fields the query selects. A group on
    /// another source than its parent table's is an external group, joined in code by its
    /// constraint keys.
    /// </summary>
    public class TableGroup
    {
        private readonly DataSource _namedConnectionInfo;
        private readonly List<DBMappingSourceBase> _tables = new List<DBMappingSourceBase>();
        private readonly List<SelectListField> _selectListFields = new List<SelectListField>();
        private readonly List<SelectListField> _externalConstraintKeys = new List<SelectListField>();
        private readonly List<ElementMapper> _parentGroupKeys = new List<ElementMapper>();

        public TableGroup(DataSource namedConnectionInfo)
        {
            _namedConnectionInfo = namedConnectionInfo;
        }

        /// <summary>
        /// The data source the group's query runs on.
        /// </summary>
        public DataSource NamedConnectionInfo
        {
            get { return _namedConnectionInfo; }
        }

        public ConnectionInformation Connection
        {
            get { return _namedConnectionInfo == null ? null : _namedConnectionInfo.Connection; }
        }

        public List<DBMappingSourceBase> Tables
        {
            get { return _tables; }
        }

        public DBMappingSourceBase RootTable
        {
            get { return _tables.Count == 0 ? null : _tables[0]; }
        }

        /// <summary>
        /// Alias of the root table; identifies the group among the queries of a mapping.
        /// </summary>
        public string RootTablePath
        {
            get { return RootTable == null ? null : RootTable.AliasOrName; }
        }

        /// <summary>
        /// The table of the parent group this group is joined to; null for the first group.
        /// </summary>
        public DBMappingSourceBase ParentTable { get; set; }

        public bool IsExternalGroup
        {
            get { return ParentTable != null; }
        }

        public List<SelectListField> SelectListFields
        {
            get { return _selectListFields; }
        }

        public int SelectListFieldsCount
        {
            get { return _selectListFields.Count; }
        }

        /// <summary>
        /// Fields of this group the join condition to the parent group reads.
        /// </summary>
        public List<SelectListField> ExternalConstraintKeys
        {
            get { return _externalConstraintKeys; }
        }

        /// <summary>
        /// Mappers of the parent group's fields the join condition reads; their values become the
        /// parameters of this group's query.
        /// </summary>
        public List<ElementMapper> ParentGroupKeys
        {
            get { return _parentGroupKeys; }
        }

        public bool HasTable(string aliasOrName)
        {
            return _tables.Any(table => table.AliasOrName == aliasOrName);
        }

        public void RegisterSelectField(SelectListField field)
        {
            _selectListFields.Add(field);
        }

        public void RegisterExternalKey(SelectListField field)
        {
            if (!_externalConstraintKeys.Contains(field))
            {
                _externalConstraintKeys.Add(field);
            }
        }

        public void RegisterParentGroupField(ElementMapper mapper)
        {
            if (!_parentGroupKeys.Contains(mapper))
            {
                _parentGroupKeys.Add(mapper);
            }
        }

        /// <summary>
        /// Positions in the select list of the fields of the given kind.
        /// </summary>
        public IEnumerable<int> GetSelectFieldsIndexes(ESelectListFieldType fieldType)
        {
            for (int i = 0; i < _selectListFields.Count; i++)
            {
                if (_selectListFields[i].FieldType == fieldType)
                {
                    yield return i;
                }
            }
        }

        public static TableGroup FindGroupByKey(IEnumerable<TableGroup> groups, TableGroupKey key)
        {
            return groups.FirstOrDefault(group => key.IsKeyOf(group));
        }

        public override string ToString()
        {
            return string.Join(", ", _tables.Select(table => table.AliasOrName));
        }
    }
}
