using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Interface to teach the user controls to provide parameters for data load.
    /// </summary>
    public interface IParametersControl
    {
        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <returns></returns>
        List<ParameterContainer> GetParameters();
    }
}
