/*
 * Declares one operation that deploys an array of translation tables as dimensions.
 */
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Interfaces
{
	public interface IDeploymentManager
	{
		void DeployDimensions(TranslationTable[] dimensions);
	}
}
