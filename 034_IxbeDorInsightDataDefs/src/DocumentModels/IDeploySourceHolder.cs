using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// Holds the data source used for deploy.
    /// </summary>
    public interface IDeploySourceHolder
    {
        DataSource DeploySource { get; set; }
    }
}
