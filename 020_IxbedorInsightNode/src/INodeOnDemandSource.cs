/*
 * Lets callers build the extractor, accessor and aggregator without naming the generic type: an
 * extractor comes from a row mapping and root source, an accessor from that extractor, an
 * aggregator from that accessor.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
	/// <summary>
	/// Non-generic interface for <see cref="NodeOnDemandSource"/> and <see cref="NodeOnDemandSource.RowAggregator"/>.
	/// </summary>
	internal interface INodeOnDemandSource
	{
		NodeOnDemandRowAccessor CreateAccessor(NodeOnDemandRowExtractor extractor);

		NodeOnDemandSource.RowAggregator CreateAggregator(NodeOnDemandRowAccessor accessor);

		NodeOnDemandRowExtractor CreateExtractor(RowSetsMapping<string, string> rowMapping, DBMappingSourceBase rootSource);
	}
}
