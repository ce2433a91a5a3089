using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    /// <summary>
    /// A scope (dimension) column of a metric settings table: the column of the dimension whose
    /// id is Path, with the field its value is read from.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ScopeSettingsColumn : EntityColumn
    {
        public ScopeSettingsColumn()
        {
        }

        public ScopeSettingsColumn(EntityTable parentTable, int columnIndex, string columnId, string columnName,
            ETypeKind? columnType, string fieldName, int length)
            : base(parentTable, columnIndex, columnName, columnType, columnName)
        {
            Path = columnId;
            FieldName = fieldName;
            Length = length;
        }

        /// <summary>
        /// Name of the field the scope value is taken from.
        /// </summary>
        [DataMember]
        public string FieldName { get; set; }
    }
}
