/*
 * Allows a DatabaseServer document to be deleted only when it has no recorded usages and its id is
 * not the fixed default-server id. The usage list is passed back through references in both cases.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.Tenants.Builders
{
    class DatabaseServerDocumentRemovalRule : IDocumentRemovalRule
    {
        public bool CanSafelyRemoveDocument(Guid documentId, string category, DocumentReference documentUsages, IDocumentStorage storage, out List<DocumentReferenceItem> references)
        {
            references = documentUsages.References;
            return documentId != new Guid("{0bc5b476-7399-b40b-d8c8-c3023b526a09}") && documentUsages.References.Count == 0; //Default DatabaseServer can't be deleted
        }
    }
}
