/*
 * A filter references one connection through SourceId. The builder reports it as a document
 * reference, registers it with the resolver and remaps it to the target connection id.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal class FilterDocumentBuilder : BaseInsightObjectBuilder<Filter>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(Filter document, IDocumentStorage storage, StorageContext context)
        {
            // Yields a reference even when SourceId is Guid.Empty.
            yield return new DocumentReferenceInfo(new DocumentReference<Connection>(document.SourceId)){Comment = "Connection for filter"};
        }

        public override void FillReferences(Filter filter, ReferenceResolver referenceResolver)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }
            if (referenceResolver == null)
            {
                throw new ArgumentNullException("referenceResolver");
            }

            base.FillReferences(filter, referenceResolver);
            referenceResolver.AddReference<Connection>(filter.SourceId);
        }

        public override void UpdateReferences(Filter filter, ReferenceResolver referenceResolver)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }
            if (referenceResolver == null)
            {
                throw new ArgumentNullException("referenceResolver");
            }

            base.UpdateReferences(filter, referenceResolver);
            // Runs after the base step has remapped the filter's own Id.
            filter.SourceId = referenceResolver.GetReferenceId<Connection>(filter.SourceId);
        }
    }
}
