/*
 * Records, for a multi-tenant import, one state entry per tenant under a new Id and a state type.
 * Each entry holds a result Id, a tenant id and that tenant's token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DataService;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
    [DataContract]
    public sealed class MultiTenantImportResultState
    {
        public MultiTenantImportResultState()
        {
        }

        /// <summary>
        /// A null token is rejected. The tenant states are copied into a new list, and a null
        /// sequence throws from ToList.
        /// </summary>
        public MultiTenantImportResultState(ComponentToken token, IEnumerable<ImportResultState> tenantStates, MultiTenantImportStateType type)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            Id = Guid.NewGuid();
            TenantStates = tenantStates.ToList();
            Type = type;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public MultiTenantImportStateType Type { get; set; }

        [DataMember]
        public List<ImportResultState> TenantStates { get; set; } = new List<ImportResultState>();
    }

    [DataContract]
    public sealed class ImportResultState
    {
        public ImportResultState()
        {
        }

        /// <summary>
        /// A tenant id is required here; a null token is allowed.
        /// </summary>
        public ImportResultState(Guid resultId, string tenantId, ComponentToken token)
        {
            if (tenantId == null)
            {
                throw new ArgumentNullException(nameof(tenantId));
            }

            ResultId = resultId;
            TenantId = tenantId;
            Token = token;
        }

        [DataMember]
        public Guid ResultId { get; set; }

        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public ComponentToken Token { get; set; }
    }
}
