/*
 * Permits removing a swimlane group only when its usage record holds no references; the reference
 * list is returned through the out parameter in both cases.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    internal class SwimlaneGroupRemovalRule : IDocumentRemovalRule
    {
        public bool CanSafelyRemoveDocument(Guid documentId, string category, DocumentReference documentUsages,
            IDocumentStorage storage, out List<DocumentReferenceItem> references)
        {
            references = documentUsages.References;
            return documentUsages.References.Count == 0;
        }
    }
}
