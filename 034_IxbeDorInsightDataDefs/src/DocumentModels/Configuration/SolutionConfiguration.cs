using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Configuration
{
    /// <summary>
    /// The project's deploy configuration: the data source documents are published to, and the
    /// project, engine and scheduler settings.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "SolutionConfigDocument")]
    public class SolutionConfiguration : DocumentBase
    {
        [DataMember]
        public DocumentReference<DataSource> DataSource { get; set; }

        [DataMember]
        public ConfigurationSettings Configuration { get; set; } = new ConfigurationSettings();

        [DataMember]
        public StateEngineServiceSettings Engine { get; set; } = new StateEngineServiceSettings();

        [DataMember]
        public SchedulerConfiguration Scheduler { get; set; } = new SchedulerConfiguration();
    }
}
