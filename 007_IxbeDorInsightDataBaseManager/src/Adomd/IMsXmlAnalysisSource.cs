/*
 * Supplies an XMLA SOAP client for Discover and Execute calls.
 */
namespace IxbeDor.Insight.DataBaseManager.Adomd
{
	public interface IMsXmlAnalysisSource
	{
		MsXmlAnalysis GetMsXmlAnalysis();
	}
}
