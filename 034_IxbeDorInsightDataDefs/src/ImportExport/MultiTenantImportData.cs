/*
 * Base type for the data of a multi-tenant import. The KnownType attributes let a
 * DataContractSerializer carry each of the four derived types through a member declared as this
 * base.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
    [KnownType(typeof(MultiTenantProjectImportData))]
    [KnownType(typeof(MultiTenantAdminImportData))]
    [KnownType(typeof(MultiTenantSolutionImportData))]
    [KnownType(typeof(MultiTenantImportCorruption))]
    [DataContract]
    [JsonIncludeType]
    public class MultiTenantImportData
    {
    }

    [DataContract]
    public class MultiTenantProjectImportData : MultiTenantImportData
    {
        [DataMember]
        public ProjectImportData ProjectImportData { get; set; }
    }

    [DataContract]
    public class MultiTenantAdminImportData : MultiTenantImportData
    {
        [DataMember]
        public AdminImportData AdminImportData { get; set; }
    }

    /// <summary>
    /// This type and MultiTenantImportCorruption have no members, so the derived type itself is the
    /// whole payload.
    /// </summary>
    [DataContract]
    public class MultiTenantSolutionImportData : MultiTenantImportData
    {
        
    }

    [DataContract]
    public class MultiTenantImportCorruption : MultiTenantImportData
    {
        
    }
}
