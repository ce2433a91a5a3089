/*
 * Reports what an OLAP metric depends on: first its cube and connection, then for each dimension
 * its translation table and filter when they are set. Dimension references use their own info
 * types that also carry the dimension, and null ones are skipped.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
	internal class OlapMetricDocumentBuilder : DocumentBuilderBase<OlapMetric>
	{
		protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(OlapMetric metric, IDocumentStorage storage)
		{
			yield return new DocumentReferenceInfo(metric.OlapCube);
			yield return new DocumentReferenceInfo(metric.OlapConnection);

			foreach (var dimension in metric.Dimensions)
			{
				// Both checks run for each dimension, so one dimension can yield two references.
				if (dimension.TranslationTable != null)
					yield return new DimensionTTReferenceInfo(dimension.TranslationTable, dimension);

				if (dimension.Filter != null)
					yield return new DimensionFilterReferenceInfo(dimension.Filter, dimension);
			}
		}
	}
}
