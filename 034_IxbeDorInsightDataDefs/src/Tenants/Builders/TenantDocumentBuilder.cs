/*
 * Storage hooks for Tenant documents. Before a save, they fill unset retry settings on the admin
 * connection from the storage's own connection. After a save and before a delete, they keep
 * MultiTenancyLogAppender in step with the tenant. They also add an IsActive attribute to the base
 * attribute list.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common.Logs;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.Tenants.Builders
{
    public class TenantDocumentBuilder : DocumentBuilderBase<Tenant>
    {
        protected override void InternalBeforeSave(Tenant document, IDocumentStorage storage, User user, StorageContext context)
        {
            // The base hook runs first, then the retry defaults are applied.
            base.InternalBeforeSave(document, storage, user, context);
            // A zero TriesCount means unset. For example, a tenant with 0 tries and storage with 3
            // gets 3 plus the storage's TimeBetweenTries, while any nonzero count keeps both of
            // the tenant's own values.
            if(document.AdminConnection.TriesCount == 0) {
                document.AdminConnection.TriesCount = storage.ConnectionInformation.TriesCount;
                document.AdminConnection.TimeBetweenTries = storage.ConnectionInformation.TimeBetweenTries;
            }
        }

        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(Tenant document, IDocumentStorage storage, StorageContext context)
        {
            return new DocumentReferenceInfo[0];
        }

        protected override void InternalAfterSave(Tenant document, IDocumentStorage storage, User user)
        {
            // After each save, this passes the tenant id and active flag to the appender.
            MultiTenancyLogAppender.Update(document.TenantId, document.IsActive);
        }

        public override void BeforeDelete(IDocumentStorage storage, System.Guid id, User user)
        {
            Tenant tenant;
            // The tenant is loaded before base deletion so its id can still be read. If the load
            // fails, unregistering is skipped, but base deletion still runs.
            if(storage.TryLoadDocument(id, out tenant))
            {
                MultiTenancyLogAppender.Unregister(tenant.TenantId);
            }
            base.BeforeDelete(storage, id, user);
        }

        protected override List<DocumentAttribute> InternalGetAttributes(Tenant tenant)
        {
            List<DocumentAttribute> tenantAttributes = base.InternalGetAttributes(tenant);
            // The value is stored as bool.ToString text, either "True" or "False".
            tenantAttributes.Add(new DocumentAttribute("IsActive", tenant.IsActive.ToString()));
            return tenantAttributes;
        }
    }
}
