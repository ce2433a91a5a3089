using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalFields;
using IxbeDor.Insight.DataDefs.Records.TypeDefinition;
using IxbeDor.Insight.DBCore;
using System.Text;

namespace IxbeDor.Insight.DataDefs.QueryOptimizers
{
    /// <summary>
    /// Represents the information for cached 
    /// </summary>
    public class CachedTableInfo
    {
        #region Private
        // Represents fields list uses to join with other tables.
        List<SelectListField> _keyFields = new List<SelectListField>();
        // Represents fields list uese to return put data into the record
        List<SelectListField> _valueFields = new List<SelectListField>();
        #endregion

        #region Properties
        /// <summary>
        /// Represents fields list uses to join with other tables.
        /// </summary>
        public List<SelectListField> KeyFields
        {
            // The setter replaces the list, and indexers created before that still refer to the
            // old list.
            get { return _keyFields; }
            set { _keyFields = value; }
        }
        
        /// <summary>
        /// Represents fields list uese to return put data into the record
        /// </summary>
        public List<SelectListField> ValueFields
        {
            get { return _valueFields; }
            set { _valueFields = value; }
        }
        #endregion

        #region Public
        /// <summary>
        /// Returns fields indexer which is used to get fields index in the joined table is used where building readers.
        /// </summary>
        public FieldIndexer GetKeysIndexer()
        {
            // Key columns come first in the cached row, so they start at offset 0.
            return new FieldIndexer(_keyFields, 0);
        }

        /// <summary>
        /// Returns fields indexer which is used to get fields index in the joined table is used where building readers.
        /// </summary>
        public FieldIndexer GetValuesIndexer()
        {
            // Value columns follow the keys. With 2 key fields, the first value field is at inner
            // index 2.
            return new FieldIndexer(_valueFields, _keyFields.Count);
        }
        
        /// <summary>
        /// Returns the total number of columns of the cahce.
        /// </summary>
        public int FieldsCount
        {
            get
            {
                return _keyFields.Count + _valueFields.Count;
            }
        }

        /// <summary>
        /// Adds a new key field.
        /// </summary>
        public void AddKeyField(params SelectListField[] keyField)
        {
            // Duplicates are found by field Id. A key field with a null Field throws here.
            foreach (var field in keyField)
            {
                // Don't find by name Index.*** because properties are case insensitive
                var findField = KeyFields.Find(listField => listField.Field.Id.Equals(field.Field.Id));
                // add key field if not exist
                if (findField == null)
                    _keyFields.Add(field);
            }
        }

        /// <summary>
        /// Adds a value field
        /// </summary>
        public bool AddValueField(params SelectListField[] valueField)
        {
            // Adds every field that is not already present and returns true if any field was added.
            var added = false;
            foreach (var field in valueField)
            {
                if (field.Field == null)
                    continue;
                var findField = _valueFields.Find(listField => listField.Field.Id.Equals(field.Field.Id));
                if (findField == null)
                {
                    _valueFields.Add(field);
                    added = true;
                }
            }
            return added;
        }

        /// <summary>
        /// Clears cache.
        /// </summary>
        public void Clear()
        {
            _keyFields.Clear();
            _valueFields.Clear();
        }
        #endregion
    }

    /// <summary>
    /// The class which is used to get different kinds of fields and its index.
    /// </summary>
    public class FieldIndexer
    {
        private readonly List<SelectListField> _fields;
        private readonly int _innerOffest;

        internal FieldIndexer(List<SelectListField> fields, int innerOffset)
        {
            _fields = fields;
            _innerOffest = innerOffset;
        }

        public int GetFieldIndex(SelectListField field, int tableOffset)
        {
            for (var i = 0; i < _fields.Count; i++)
            {
                var listField = _fields[i];
                // Entries are matched on Key, but only when the searched field has a Field.
                // Derived-only fields always return -1.
                if (field.Field != null && listField.Key.Equals(field.Key))
                    return tableOffset + _innerOffest + i;
            }
            return -1;
        }

    }

    /// <summary>
    /// Helper class which is used to get different kinds of information about the structure of tables and its relations.
    /// </summary>
    public static class DbStructureHelper
    {
        /// <summary>
        /// Collects ElementList items from the second level down. Direct ElementList children of
        /// tableTree are walked but not added themselves.
        /// </summary>
        public static void GetAllAssociations(IElementList tableTree, ICollection<ElementList> associations)
        {
            foreach (var internalItem in tableTree.Elements)
            {
                if (internalItem is ElementList)
                {
                    var dataItem = (ElementList)internalItem;
                    foreach (var iitem in dataItem.Elements)
                    {
                        if (iitem is ElementList)
                        {
                            associations.Add((ElementList)iitem);
                            foreach (var child in ((ElementList)iitem).Elements)
                            {
                                if (child is ElementList)
                                    associations.Add((ElementList)child);
                            }
                            GetAllAssociations((IElementList)iitem, associations);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a mapping for every record in storage, so the cost grows with the number of
        /// records. One record can appear once for each matching table group.
        /// </summary>
        public static UsedInEventInfo[] GetEventsInfoUsedTableGroup(TableGroupKey tableGroupKey, IDocumentStorage repository)
        {
            var result = new List<UsedInEventInfo>();
            var records = repository.GetAllDocuments<RecordDocument>();
            foreach (var record in records)
            {
                var mapping = DataRowMapper.Create(record, repository);
                foreach (var tableGroup in mapping.TableGroups)
                {
                    if (tableGroupKey.IsKeyOf(tableGroup))
                    {
                        var elementInfo = new UsedInEventInfo(record.Id, record.Name, tableGroup.RootTablePath) { Document = record };
                        result.Add(elementInfo);
                    }

                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns the first matching table group across all records, or null if none matches.
        /// </summary>
        public static TableGroup GetTableGroup(DataCacheAccelerator accelerator, IDocumentStorage storage)
        {

            var records = storage.GetAllDocuments<RecordDocument>();

            foreach (var record in records)
            {
                var mapping = DataRowMapper.Create(record, storage);
                foreach (var tableGroup in mapping.TableGroups)
                {
                    if (accelerator.TableGroupKey.IsKeyOf(tableGroup))
                    {
                        return tableGroup;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Fills query select part with select list bases on cached tables information.
        /// </summary>
        public static void FillQuerySelectPart(IList<CachedTableInfo> tablesInfos, DataRowMapperHelper mapping, QueryParts queryParts, TableGroup tableGroup)
        {
            // Clears any select list already built before the fields are written again.
            queryParts.SelectPart.Length = 0;
            for (var index = 0; index < tablesInfos.Count; index++)
            {
                var cachedTable = tablesInfos[index];
                // tablesInfos and tableGroup.Tables are paired by position, so they must line up
                // and Tables must have at least as many entries.
                var cachedTableBase = tableGroup.Tables[index];
                var dataSource = queryParts.Group.NamedConnectionInfo.Connection;

                foreach (var keyField in cachedTable.KeyFields)
                {
                    AddFieldToQuery(queryParts.SelectPart, keyField, mapping, dataSource, cachedTableBase, "Key field: ");
                }


                foreach (var keyField in cachedTable.ValueFields)
                {
                    AddFieldToQuery(queryParts.SelectPart, keyField, mapping, dataSource, cachedTableBase, "Value field: ");
                }

            }
        }


        public static void AddFieldToQuery(StringBuilder builder, SelectListField keyField, DataRowMapperHelper externalDataDefinition, ConnectionInformation information, DBMappingSourceBase table, string comment)
        {
            // A derived field takes priority over a plain field. An entry with neither adds
            // nothing.
            if (keyField.DerrivedField != null)
            {
                externalDataDefinition.AddDerivedFieldRepresentation(information, builder, keyField.DerrivedField,
                    comment, keyField.DerrivedField.ValueType, false);
            }
            else if (keyField.Field != null)
            {
                externalDataDefinition.AddFieldRepresentation(information, builder,
                    (IDBTable)table.SourceDocument.Document, keyField.Field.DBName,
                    comment + keyField.Field.DBName, keyField.SourceBase, false);
            }
        }

    }
}
