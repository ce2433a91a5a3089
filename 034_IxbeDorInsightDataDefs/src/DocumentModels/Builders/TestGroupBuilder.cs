/*
 * Reports each test case of a test group as a reference from that group. A group with no test
 * cases gets an empty array. Otherwise the result is a lazy projection over the group's current
 * list, so it is evaluated only when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public sealed class TestGroupBuilder : DocumentBuilderBase<TestGroup>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(TestGroup document, IDocumentStorage storage, StorageContext context)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (!document.TestCases.Any())
            {
                return Array.Empty<DocumentReferenceInfo>();
            }

            return document.TestCases.Select(item => new DocumentReferenceInfo(item));
        }
    }
}
