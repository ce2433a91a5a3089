/*
 * Executes with an IRScriptBuilder argument and an optional LogWriter.
 */
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.R
{
	internal interface IRScriptExecutor
	{
		void Execute(IRScriptBuilder builder, LogWriter log = null);
	}
}
