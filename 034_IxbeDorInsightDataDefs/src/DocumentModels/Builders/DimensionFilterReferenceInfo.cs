/*
 * Records a weak link from a dimension to a filter document. The entry is labelled with the
 * dimension's id as its document part, and it can drop the link by clearing that dimension's
 * filter.
 */
using System;

using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    class DimensionFilterReferenceInfo : DocumentReferenceInfo
    {
        /// <summary>
        /// The dimension is kept so that CleanReference can null the filter on the same item this
        /// entry was built for.
        /// </summary>
        private readonly DimensionItem _dimension;

        public DimensionFilterReferenceInfo([NotNull] InsightObjectReference<Filter> reference, [NotNull] DimensionItem dimension) : base(reference)
        {
            if (dimension == null) throw new ArgumentNullException("dimension");

            _dimension = dimension;
            DocumentPart = dimension.Id;
            PartType = EPartType.Dimension;
            Comment = string.Format("Filter for dimension.");
        }

        public override bool IsWeak
        {
            get { return true; }
        }

        public override void CleanReference()
        {
            _dimension.Filter = null;
        }
    }
}
