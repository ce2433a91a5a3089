using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A project: its id and name, the connections of its meta (document) and data databases,
    /// its folders and distribution flags.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "ProjectDefinition")]
    public class ProjectDefinition : InsightObject
    {
        public ProjectDefinition()
        {
        }

        public ProjectDefinition(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public ProjectDefinition(Guid id, string name, DateTime lastChangedTime) : this(id, name)
        {
            LastChangedTime = lastChangedTime;
        }

        /// <summary>
        /// The project's id (the same as Id).
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public Guid ProjectId
        {
            get { return Id; }
            set { Id = value; }
        }

        /// <summary>
        /// Database holding the project's documents.
        /// </summary>
        [DataMember]
        public ConnectionInformation MetaConnection { get; set; }

        /// <summary>
        /// Database holding the project's data (deploy database).
        /// </summary>
        [DataMember]
        public ConnectionInformation DataConnection { get; set; }

        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public DateTime LastChangedTime { get; set; }

        [DataMember]
        public string ProjectRootDirectory { get; set; }

        [DataMember]
        public string FileParserRootDirectory { get; set; }

        [DataMember]
        public string ReportDirectory { get; set; }

        [DataMember]
        public bool DistributeAlerts { get; set; }

        [DataMember]
        public bool DistributeReports { get; set; }

        /// <summary>
        /// Longest table/column name the data database accepts.
        /// </summary>
        [DataMember]
        public int MaxDbNameLength { get; set; } = 30;

        /// <summary>
        /// Set when only flags changed, so the save does not touch LastChangedTime.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public bool IsSimpleChanges { get; set; }
    }
}
