/*
 * Lists the states an optimization analyzer run can report: started, finished, canceled or failed.
 */
namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
	public enum OptimizationAnalyzerStatus
	{
		Started,
		Finished,
		Canceled,
		Failed
	}
}
