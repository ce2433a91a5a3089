/*
 * Decides whether a document can be removed given its category and usages, and returns related
 * references through an out list.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public interface IDocumentRemovalRule
    {
        bool CanSafelyRemoveDocument(Guid documentId, string category, DocumentReference documentUsages,
            IDocumentStorage storage, out List<DocumentReferenceItem> references);
    }
}
