/*
 * A serializable record of one tenant's admin import: its tenant, its error messages and whether
 * it completed.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.DataService;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
	[DataContract]
	public sealed class AdminImportResult
	{
        public AdminImportResult()
        {
        }

        /// <summary>
        /// Each object built this way gets a fresh Id.
        /// </summary>
        public AdminImportResult(ComponentToken token, string tenantId)
        {
            Id = Guid.NewGuid();
            TenantId = tenantId;
            Token = token;
            TenantId = tenantId;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public string[] Errors { get; set; }

        [DataMember]
        public bool IsComplited { get; set; }

        /// <summary>
        /// The token stays in memory only and is left out of DataContract, XML and JSON output.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        [JsonIgnore]
        public ComponentToken Token { get; set; }
    }
}
