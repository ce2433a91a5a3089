using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// Mapping document; DBMapping must not be null.
    /// </summary>
    public interface IDBMappingDocument : IDimensionItemsHolder
    {
        [DataMember]
        [NotNull]
        DBMapping DBMapping { get; set; }

        /// <summary>
        /// Getter only; XmlSerializer cannot set this property while deserializing.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        bool IsInsertSelectQuery { get; }

        [DataMember]
        [XmlAttribute]
        bool IsDirectQuery { get; set; }

        /// <summary>
        /// How the document's rows are saved (not at all, appended, overwritten, on demand).
        /// </summary>
        EEventSavingMode SaveEventToRepository { get; }

        /// <summary>
        /// Whether the indexes of the document's table are rebuilt around a load.
        /// </summary>
        bool RebuildIndexes { get; }
    }
}
