using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// A record (event) document: its fields and the mapping that reads them from the sources.
    /// </summary>
    [XmlRoot("Record")]
    [DataContract(IsReference = true)]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "Record", DocumentBuilder = typeof(RecordBuilder))]
    public class RecordDocument : LightRecordDocument, IDBMappingDocument, IIdentifiable, IDocumentMarker
    {
        private DBMapping _dbMapping = new DBMapping();

        [DataMember]
        [NotNull]
        public DBMapping DBMapping
        {
            get { return _dbMapping; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                _dbMapping = value;
            }
        }

        /// <summary>
        /// Read straight from the sources with one insert-select query instead of row by row.
        /// </summary>
        [XmlAttribute, DataMember]
        public bool IsDirectQuery { get; set; }

        [XmlIgnore]
        public bool IsInsertSelectQuery
        {
            get { return IsDirectQuery; }
        }

        /// <summary>
        /// On overwrite only events with the same record time are replaced.
        /// </summary>
        [XmlAttribute, DataMember]
        public bool OverwriteByRecordTimeOnly { get; set; }

        [XmlAttribute, DataMember]
        public bool RebuildIndexes { get; set; }

        [XmlAttribute, DataMember]
        [DefaultValue(true)]
        public bool UseClusteredIndex { get; set; } = true;
    }
}
