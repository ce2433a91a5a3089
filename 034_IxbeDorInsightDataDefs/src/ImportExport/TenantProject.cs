/*
 * Pairs a tenant id with one project Guid.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
    [DataContract]
    public sealed class TenantProject
    {
        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public Guid ProjectId { get; set; }
    }
}
