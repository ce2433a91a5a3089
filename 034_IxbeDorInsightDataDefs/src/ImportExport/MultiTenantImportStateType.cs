/*
 * Lists the states of a multi-tenant import; each member is serialized by name through the data
 * contract.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
	[DataContract]
	public enum MultiTenantImportStateType
	{
		[EnumMember] Solution,
		[EnumMember] Project,
		[EnumMember] Admin,

        // Names the service (012/035) reads
        [EnumMember]
        WaitingStart
	}
}
