using System;
using System.Data;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    /// <summary>
    /// A column of an engine storage table: its name, database and insight types, size, key and
    /// index flags, and the path of the document item it stores. Constructors without a column
    /// index append the column to the table; those with one leave adding to the caller.
    /// </summary>
    [DataContract]
    [Serializable]
    public class EntityColumn
    {
        public EntityColumn()
        {
        }

        public EntityColumn(EntityTable parentTable, string columnName, ETypeKind? columnType)
            : this(parentTable, columnName, columnType, columnName)
        {
        }

        public EntityColumn(EntityTable parentTable, string columnName, ETypeKind? columnType, string caption)
        {
            Init(parentTable, parentTable == null ? 0 : parentTable.EntityColumns.Count, columnName, caption);
            SetType(columnType);
            if (parentTable != null)
            {
                parentTable.EntityColumns.Add(this);
            }
        }

        public EntityColumn(EntityTable parentTable, string columnName, DbType dbType, string caption)
        {
            Init(parentTable, parentTable == null ? 0 : parentTable.EntityColumns.Count, columnName, caption);
            SetType(dbType);
            if (parentTable != null)
            {
                parentTable.EntityColumns.Add(this);
            }
        }

        public EntityColumn(EntityTable parentTable, int columnIndex, string columnName, ETypeKind? columnType, string caption)
        {
            Init(parentTable, columnIndex, columnName, caption);
            SetType(columnType);
        }

        public EntityColumn(EntityTable parentTable, int columnIndex, string columnName, DbType dbType, string caption)
        {
            Init(parentTable, columnIndex, columnName, caption);
            SetType(dbType);
        }

        private void Init(EntityTable parentTable, int columnIndex, string columnName, string caption)
        {
            ParentTable = parentTable;
            ColumnIndex = columnIndex;
            ColumnName = columnName;
            Caption = caption;
        }

        private void SetType(ETypeKind? columnType)
        {
            ColumnType = columnType;
            DbType = columnType.HasValue ? TypeConversion.ConvertToDbType(columnType.Value) : DbType.Object;
        }

        private void SetType(DbType dbType)
        {
            DbType = dbType;
            ColumnType = TypeConversion.GetColumnTypeKind(dbType);
        }

        [XmlIgnore, IgnoreDataMember]
        public EntityTable ParentTable { get; set; }

        [DataMember]
        public int ColumnIndex { get; set; }

        [DataMember]
        public string ColumnName { get; set; }

        /// <summary>
        /// Name shown for the column.
        /// </summary>
        [DataMember]
        public string Caption { get; set; }

        /// <summary>
        /// Insight type of the column; null when the database type has none.
        /// </summary>
        [DataMember]
        public ETypeKind? ColumnType { get; set; }

        [DataMember]
        public DbType DbType { get; set; }

        [DataMember]
        public int Length { get; set; }

        /// <summary>
        /// Name of the user-defined database type (e.g. geometry) of a UDT column.
        /// </summary>
        [DataMember]
        public string UdtType { get; set; }

        [DataMember]
        public string SpecialType { get; set; }

        /// <summary>
        /// Id of the document item the column stores.
        /// </summary>
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public bool IsKeyField { get; set; }

        [DataMember]
        public bool IsIndexedField { get; set; }

        [DataMember]
        public bool IsClusterIndex { get; set; }

        /// <summary>
        /// Name of the index the column belongs to; columns sharing a name share one index.
        /// </summary>
        [DataMember]
        public string IndexName { get; set; }

        public override string ToString()
        {
            return ColumnName;
        }
    }
}
