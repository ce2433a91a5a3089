/*
 * Builds a web-service field of structured type as a tree. The constructor walks a metadata list's
 * columns: each nested list becomes a complex field, built recursively, and each plain item
 * becomes a simple field. Columns of any other kind are skipped. Clone rebuilds the same tree from
 * the current member fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// Web-service field of a structured type: holds its member fields (simple or complex).
    /// </summary>
    [DataContract]
    [Serializable]
    public class DataSourceWSComplexField : DataSourceWSField, IFieldList
    {
        private List<DataSourceField> _fields = new List<DataSourceField>();

        public DataSourceWSComplexField()
        {
        }

        /// <summary>
        /// Takes the list's name, parameter type, type and path (shared, as DataSourceWSField does)
        /// and turns its columns into member fields.
        /// </summary>
        public DataSourceWSComplexField(DBCore.DBMetadata.WSDBItemsList list)
        {
            Id = list.Name;
            TypePath = list.TypePath;
            ParameterType = list.ParameterType;
            SetWSType(list.Type);
            TypeString = list.TypeString;
            foreach (DBCore.DBMetadata.DBItem column in list.Columns)
            {
                var item = column as DBCore.DBMetadata.WSDBItemsList;
                var wsItem = column as DBCore.DBMetadata.WSDBItem;
                // The list test comes first, so a column that passes both casts becomes a complex
                // field with its own members.
                if (item != null)
                {
                    AddField(new DataSourceWSComplexField(item));
                }
                else if (wsItem != null)
                {
                    AddField(new DataSourceWSField(wsItem));
                }
            }
        }

        [DataMember]
        [XmlElement("Field")]
        public List<DataSourceField> Fields
        {
            get { return _fields; }
            // A null assignment leaves an empty list, so AddField and Clone never meet a null
            // list.
            set { _fields = value ?? new List<DataSourceField>(); }
        }

        public void AddField(DataSourceField item)
        {
            _fields.Add(item);
        }

        /// <summary>
        /// As DataSourceWSField.Clone, with the member fields cloned too.
        /// </summary>
        public override DBCore.DBMetadata.IWSItem Clone()
        {
            // TypePath is copied into a new list, so changing the clone's path leaves this field's
            // path as it was.
            var clone = new DataSourceWSComplexField { ParameterType = ParameterType, ParameterIndex = ParameterIndex, Type = Type, TypeString = TypeString, TypePath = new List<DBCore.StructureType>(TypePath) };
            foreach (var field in _fields)
            {
                var wsField = field as DataSourceWSField;
                // Web-service members are cloned through the virtual Clone, so nested complex
                // fields copy their own members. Any other field object is shared with the
                // original.
                clone.AddField(wsField != null ? (DataSourceField)wsField.Clone() : field);
            }
            return clone;
        }
    }
}
