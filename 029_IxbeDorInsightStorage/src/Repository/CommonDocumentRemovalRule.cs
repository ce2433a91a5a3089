/*
 * Decides whether a document may be removed: it may when nothing references it, or when every
 * referencing document is in the "View" category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.Storage.Repository
{
    class CommonDocumentRemovalRule : IDocumentRemovalRule
    {
        public bool CanSafelyRemoveDocument(Guid documentId, string category, DocumentReference documentUsages, IDocumentStorage storage, out List<DocumentReferenceItem> references)
        {
            if (documentUsages.References.Count > 0)
            {
                // Callers get the reference list back whenever any exist, even when removal is
                // refused; with none, the out value is null.
                references = documentUsages.References;
                return documentUsages.References.All(r => r.UsedInDocumentCategory == "View");
            }
            references = null;
            return true;
        }
    }
}
