/*
 * Holds a settable deploy data source together with a solution configuration.
 */
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public interface IDeploySourceHolder
    {
        DataSource DeploySource { get; set; }

        SolutionConfiguration Configuration { get; set; }
    }
}
