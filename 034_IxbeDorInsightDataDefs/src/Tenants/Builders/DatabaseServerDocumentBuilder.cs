/*
 * Storage hooks for DatabaseServer documents. They report no references to other documents, and
 * before each save they call RestoreConnectionString on the server's connection.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.Tenants.Builders
{
    public class DatabaseServerDocumentBuilder : DocumentBuilderBase<DatabaseServer>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(DatabaseServer document, IDocumentStorage storage, StorageContext context)
        {
            return new DocumentReferenceInfo[0];
        }

        protected override void InternalBeforeSave(DatabaseServer document, IDocumentStorage storage, User user, StorageContext context)
        {
            document.Connection.RestoreConnectionString();
        }
    }
}
