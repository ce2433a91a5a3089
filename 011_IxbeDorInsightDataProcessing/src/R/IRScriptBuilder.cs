/*
 * Builds an RScript from builder parameters and creates an executor, optionally with a connection
 * context.
 */
namespace IxbeDor.Insight.DataProcessing.R
{
	internal interface IRScriptBuilder
	{
		RScriptParameters Parameters { get; }

		RScript Build(RScriptBuilderParameters parameters);

		IRScriptExecutor CreateExecutor(IConnectionContext connectionContext = null);
	}
}
