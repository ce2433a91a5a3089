/*
 * Decides whether a document may be removed by looking only at where it is used. Uses from
 * TestCase and View documents are ignored, and any other use blocks removal and is handed back
 * through the out list.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataDefs.Components.Builders
{
    internal sealed class ViewComponentRemovalRule : IDocumentRemovalRule
    {
        public bool CanSafelyRemoveDocument(Guid documentId, string category, DocumentReference documentUsages, IDocumentStorage storage, out List<DocumentReferenceItem> references)
        {
            if (documentUsages == null)
                throw new ArgumentNullException(nameof(documentUsages));

            // A null References list leaves the out list null, which the return treats like an
            // empty one and allows removal.
            references = documentUsages.References?.FindAll(item =>
                item.UsedInDocumentCategory != "TestCase" && item.UsedInDocumentCategory != "View");

            return references == null || !references.Any();
        }
    }
}
