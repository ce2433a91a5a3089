/*
 * Decides whether a test case may be removed. References from test groups and views are ignored.
 * Any other reference blocks removal and is returned as the list of blocking references. If
 * References is null, the out list is null and removal is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    internal sealed class TestCaseRemovalRule : IDocumentRemovalRule
    {
        public bool CanSafelyRemoveDocument(Guid documentId, string category, DocumentReference documentUsages, IDocumentStorage storage, out List<DocumentReferenceItem> references)
        {
            if (documentUsages == null)
            {
                throw new ArgumentNullException(nameof(documentUsages));
            }

            references =
                documentUsages.References?.FindAll(item =>
                    item.UsedInDocumentCategory != "TestGroup" &&
                    item.UsedInDocumentCategory != "View");
            return references == null || !references.Any();
        }
    }
}
