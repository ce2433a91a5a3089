/*
 * Where a translation comes from: a translation table, swimlane groups, an instance filter or
 * OLAP.
 */
namespace IxbeDor.Insight.DataProcessing
{
	public enum TranslationSource
	{
		TranslationTable,
		SwimlaneGroups,
		InstanceFilter,
		Olap
	}
}
