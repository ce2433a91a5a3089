/*
 * Declares a container that, beyond the shared object-container operations, computes a result
 * table from query parameters.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
namespace Ixbedor.Insight.Node.Services {
	internal interface IMetricsMartObjectContainer : IObjectContainer {
		ResultTable Calculate(ModelContainers containers, ObjectQueryParameters parameters, LogWriter log = null, System.Threading.CancellationToken cancellationToken = default);
	}
}
