/*
 * Extends the shared object container with process calculations. Each method takes the model
 * containers and process reader parameters and produces one view of the process: swimlane chart
 * data, process chart data, grid component data, or the values offered to process filters. Logging
 * and cancellation are optional on every call.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataProcessing.Processes;
namespace Ixbedor.Insight.Node.Services {
	internal interface IProcessObjectContainer : IObjectContainer {
		TrellisSwimlaneChartData CalculateSwimlane(ModelContainers containers, ProcessReaderParameters parameters, LogWriter log = null, System.Threading.CancellationToken cancellationToken = default);
		TrellisProcessChartData CalculateProcessChart(ModelContainers containers, ProcessReaderParameters parameters, LogWriter log = null, System.Threading.CancellationToken cancellationToken = default);
		ComponentData CalculateProcessGrid(ModelContainers containers, ProcessReaderParameters parameters, LogWriter log = null, System.Threading.CancellationToken cancellationToken = default);
		ProcessFilterValues CalculateProcessFilters(ModelContainers containers, ProcessReaderParameters parameters, LogWriter log = null, System.Threading.CancellationToken cancellationToken = default);
	}
}
