/*
 * Builder for parsing template documents that reports no references, so a parsing template is
 * never listed as depending on other documents.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;

namespace  IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
	internal class ParsingTemplateBuilder : DocumentBuilderBase<ParsingTemplateDS>
	{
		protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(ParsingTemplateDS document, IDocumentStorage storage, StorageContext context)
		{
			return Enumerable.Empty<DocumentReferenceInfo>();
		}
	}
}
