/*
 * Allows removing a process filter definition only when its usage record lists no references, and
 * returns that same reference list through the out parameter either way.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    internal class ProcessFilterDefinitionRemovalRule : IDocumentRemovalRule

    {
        public bool CanSafelyRemoveDocument(Guid documentId, string category, DocumentReference documentUsages,
            IDocumentStorage storage, out List<DocumentReferenceItem> references)
        {
            references = documentUsages.References;
            return documentUsages.References.Count == 0;
        }
    }
}
