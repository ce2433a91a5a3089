using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.ApplicationProperties.Settings
{
    /// <summary>
    /// Settings of the data file parsing of a solution.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ParsingManagerSettings
    {
        /// <summary>
        /// Id of the data source parsed files are loaded into (staging); empty until one is set.
        /// </summary>
        [DataMember]
        public Guid StagingConnectionGuid { get; set; }
    }
}
