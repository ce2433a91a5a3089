/*
 * Defines a serializable tenant record with a string id, a display name, the connection to its
 * administrator database and an active flag.
 */
namespace Ixbedor.Insight.DocumentServiceClient.ServiceExt
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class TenantInfo
    {
        /// <summary>
        /// The tenant id is a string, unlike the Guid used for ProjectDescription.ProjectId.
        /// </summary>
        private string _tenantId;
        private string _tenantName;
        private ConnInfo _administratorDb;

        [DataMember]
        public string TenantId
        {
            get
            {
                return _tenantId;
            }
            set
            {
                _tenantId = value;
            }
        }

        [DataMember]
        public string TenantName
        {
            get
            {
                return _tenantName;
            }
            set
            {
                _tenantName = value;
            }
        }

        /// <summary>
        /// Reuses ConnInfo, so it carries the same database type, provider and connection string
        /// fields; it is null unless assigned.
        /// </summary>
        [DataMember]
        public ConnInfo AdministratorDb
        {
            get
            {
                return _administratorDb;
            }
            set
            {
                _administratorDb = value;
            }
        }

        /// <summary>
        /// Whether the tenant may be used (Tenant.IsActive).
        /// </summary>
        [DataMember]
        public bool IsActive { get; set; }
    }
}
