/*
 * Removal check for processes. Removal is allowed when the process is unused, or when every use
 * comes from a View or ExecutionPlan document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    internal class ProcessRemovalRule : IDocumentRemovalRule
    {
        public bool CanSafelyRemoveDocument(Guid documentId, string category, DocumentReference documentUsages, IDocumentStorage storage, out List<DocumentReferenceItem> references)
        {
            if (documentUsages.References.Count > 0)
            {
                // Every usage is handed back, including the allowed ones; with no usages the out
                // list is null.
                references = documentUsages.References;
                return documentUsages.References.All(r => r.UsedInDocumentCategory == "View" || r.UsedInDocumentCategory == "ExecutionPlan");
            }

            references = null;
            return true;
        }
    }
}
