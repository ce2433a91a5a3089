/*
 * Groups the studio's configuration sections into one data contract, so that a
 * DataContractSerializer writes and reads every DataMember property together.
 */
using System.Runtime.Serialization;

using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Configuration
{
    [DataContract]
	public class StudioSettings
	{
        [DataMember]
        public ConfigurationSettings ConfigurationSettings { get; set; }

        [DataMember]
        public SchedulerConfiguration SchedulerConfiguration { get; set; }

        [DataMember]
        public StateEngineServiceSettings StateEngineServiceSettings { get; set; }

        [DataMember]
        public DocumentReferenceBase DataDbSource { get; set; }

        [DataMember]
        public ProjectSettings ProjectSettings { get; set; }
    }
}
