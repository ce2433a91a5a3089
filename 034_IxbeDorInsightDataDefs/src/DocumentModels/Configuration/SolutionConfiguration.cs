using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Configuration
{
    /// <summary>
    /// The project's deploy configuration: the data source documents are published to, and the
    /// project, engine and scheduler settings.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "SolutionConfigDocument", DocumentBuilder = typeof(Builders.SolutionConfigurationBuilder))]
    public class SolutionConfiguration : DocumentBase
    {
        public SolutionConfiguration()
        {
        }

        /// <summary>
        /// The storage creates the project's one configuration with this on first use (as ProjectSettings).
        /// </summary>
        public SolutionConfiguration(bool isNew)
        {
            if (isNew)
            {
                Id = Guid.NewGuid();
                OwnerId = AdministratorUser.DefaultStudioUserId.ToString("B");
                Name = "SolutionConfiguration";
            }
        }

        [DataMember, XmlElement("dataSource")]
        public DocumentReference<DataSource> DataSource { get; set; }

        [DataMember]
        public ConfigurationSettings Configuration { get; set; } = new ConfigurationSettings();

        [DataMember]
        public StateEngineServiceSettings Engine { get; set; } = new StateEngineServiceSettings();

        [DataMember]
        public SchedulerConfiguration Scheduler { get; set; } = new SchedulerConfiguration();
    }
}
