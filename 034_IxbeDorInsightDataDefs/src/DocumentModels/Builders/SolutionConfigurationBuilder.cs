using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    /// <summary>
    /// A solution configuration refers to the data source its documents are published to; the
    /// storage resolves it on load (DBMappingDocumentBuilder and the data load read its document).
    /// </summary>
    public class SolutionConfigurationBuilder : DocumentBuilderBase<SolutionConfiguration>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(SolutionConfiguration document, IDocumentStorage storage)
        {
            if (document.DataSource != null)
            {
                yield return new DocumentReferenceInfo(document.DataSource);
            }
        }
    }
}
