/*
 * Parameters for a multi-tenant import, one derived type for each kind: project, solution or
 * admin. The KnownType attributes let a DataContractSerializer send them through a member declared
 * as the base.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
    [KnownType(typeof(MultiTenantProjectImportParameters))]
    [KnownType(typeof(MultiTenantSolutionImportParameters))]
    [KnownType(typeof(MultiTenantAdminImportParameters))]
    [DataContract]
    [JsonIncludeType]
    public class MultiTenantImportParameters
    {
    }

    /// <summary>
    /// Each TenantProject names a tenant together with one of its projects, so one request can
    /// cover several tenants.
    /// </summary>
    [DataContract]
    public class MultiTenantProjectImportParameters : MultiTenantImportParameters
    {
        [DataMember]
        public TenantProject[] Projects { get; set; }

        [DataMember]
        public ImportProjectOptions Options { get; set; }
    }

    [DataContract]
    public class MultiTenantSolutionImportParameters : MultiTenantImportParameters
    {
        [DataMember]
        public TenantProject[] Projects { get; set; }

        /// <summary>
        /// A path string that goes with the projects being imported.
        /// </summary>
        [DataMember]
        public string ImportDataPath { get; set; }
    }

    /// <summary>
    /// One set of admin data is paired with several tenant ids.
    /// </summary>
    [DataContract]
    public class MultiTenantAdminImportParameters : MultiTenantImportParameters
    {
        [DataMember]
        public string[] TenantIds { get; set; }

        [DataMember]
        public AdminImportData Data { get; set; }
    }
}
