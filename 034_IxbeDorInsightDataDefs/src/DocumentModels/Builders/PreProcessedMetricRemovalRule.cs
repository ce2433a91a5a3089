/*
 * Allows deleting a pre-processed metric when it has no usages (references set to null) or when
 * every usage comes from a View or ExecutionPlan document; all usages are returned, and a single
 * usage of another category blocks removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    class PreProcessedMetricRemovalRule : IDocumentRemovalRule
    {
        public bool CanSafelyRemoveDocument(Guid documentId, string category, DocumentReference documentUsages, IDocumentStorage storage, out List<DocumentReferenceItem> references)
        {
            if (documentUsages.References.Count > 0)
            {
                references = documentUsages.References;
                return documentUsages.References.All(r => r.UsedInDocumentCategory == "View" || r.UsedInDocumentCategory == "ExecutionPlan");
            }
            references = null;
            return true;
        }
    }
}
