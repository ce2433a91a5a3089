using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    /// <summary>
    /// How the rows of one mapped table are put into records: the mappers of its fields, the
    /// query positions of its key, and how it relates to and is joined to its parent table.
    /// </summary>
    public class TableIndexForRowMapper
    {
        private readonly List<ElementMapper> _fields = new List<ElementMapper>();
        private readonly List<int> _keyIndex = new List<int>();

        public TableIndexForRowMapper(ConnectionInformation connection, ERelationContentType relationType, EJoinType tableJoiningType,
            Guid tableId, DBMappingSourceBase table, DBMappingSourceBase parentTable)
        {
            Connection = connection;
            RelationType = relationType;
            TableJoiningType = tableJoiningType;
            TableId = tableId;
            Table = table;
            ParentTable = parentTable;
        }

        public ConnectionInformation Connection { get; }

        public ERelationContentType RelationType { get; }

        public EJoinType TableJoiningType { get; }

        public Guid TableId { get; }

        public DBMappingSourceBase Table { get; }

        public DBMappingSourceBase ParentTable { get; }

        public List<ElementMapper> Fields
        {
            get { return _fields; }
        }

        /// <summary>
        /// Query positions of the columns that identify a row of the table.
        /// </summary>
        public List<int> KeyIndex
        {
            get { return _keyIndex; }
        }

        /// <summary>
        /// A table with no key fields of its own: all its mapped columns together identify a row.
        /// </summary>
        public bool Virtual
        {
            get { return Table == null || Table.KeyFields.Count == 0; }
        }
    }
}
