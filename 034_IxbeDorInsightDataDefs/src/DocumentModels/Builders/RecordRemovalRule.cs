/*
 * Lets a record be removed when nothing refers to it, or when every reference comes from a
 * document in the View or ExecutionPlan category.
 */
using IxbeDor.Insight.Common.RepositoryInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    class RecordRemovalRule : IDocumentRemovalRule
    {
        public bool CanSafelyRemoveDocument(Guid documentId, string category, DocumentReference documentUsages, IDocumentStorage storage, out List<DocumentReferenceItem> references)
        {
            if (documentUsages.References.Count > 0)
            {
                references = documentUsages.References;
                return documentUsages.References.All(r => r.UsedInDocumentCategory == "View" || r.UsedInDocumentCategory == "ExecutionPlan");
            }
            // With no references, the out list is null rather than empty.
            references = null;
            return true;
        }
    }
}
