using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using Newtonsoft.Json;
using IxbeDor.Insight.DBCore;

namespace WcfDataService
{
    /// <summary>
    /// Contains active customer session information.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ActiveSession
    {
        /// <summary>
        /// The user session id.
        /// </summary>
        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// The login name.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// The user roles.
        /// </summary>
        [DataMember]
        public string[] Roles { get; set; }

        /// <summary>
        /// The application type.
        /// </summary>
        [DataMember]
        public EApplicationType ApplicationType { get; set; }

        /// <summary>
        /// The login time.
        /// </summary>
        [DataMember]
        public DateTime LoginTime { get; set; }
    }

    /// <summary>
    /// The project administrative data.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ProjectDetails
    {
        /// <summary>
        /// The project definition
        /// </summary>
        [DataMember]
        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.None)]
        public ProjectDefinition Definition { get; set; }

        /// <summary>
        /// The default data database information.
        /// </summary>
        [DataMember]
        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.None)]
        public DocumentReference<DataSource> DataDBReference { get; set; }

        /// <summary>
        /// The default data database size.
        /// </summary>
        [DataMember]
        public int? DataDBSize { get; set; }

        /// <summary>
        /// The project last accessed time.
        /// </summary>
        [DataMember]
        public DateTime? LastAccessedTime { get; set; }

        /// <summary>
        /// The project data databases information.
        /// </summary>
        [DataMember]
        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.None)]
        public DataSourceInfo[] DataSources { get; set; }
    }

  
    /// <summary>
    /// Name, id and connection information for one of a project's data databases.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DataSourceInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// As with the other properties marked this way, collection items in this property are
        /// written to JSON without type names.
        /// </summary>
        [DataMember]
        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.None)]
        public ConnectionInformation ConnectionInformation { get; set; }
    }

    /// <summary>
    /// Administrative data.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AdminDashboardData
    {
        /// <summary>
        /// Contains customer active sessions.
        /// </summary>
        [DataMember]
        public ActiveSession[] Sessions { get; set; }

        /// <summary>
        /// Contains projects information.
        /// </summary>
        [DataMember]
        public ProjectDetails[] Projects { get; set; }

        /// <summary>
        /// The administrative database size.
        /// </summary>
        [DataMember]
        public int? AdminDBSize { get; set; }
    }
}
