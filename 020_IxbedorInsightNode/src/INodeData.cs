using System;

using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

using System.ServiceModel;

namespace Ixbedor.Insight.Node
{
	/// <summary>
	/// Interface for client-server requests.
	/// </summary>
	[ServiceContract(Namespace = NodeModel.Namespace)]
	public interface INodeData
	{
		/// <summary>
		/// Handles OnDemand Message of type <see cref="NodeCommand.Calculate"/>.
		/// </summary>
		[OperationContract(
			Action = NodeModel.Namespace + ":calculate",
			ReplyAction = NodeModel.Namespace + ":calculate-response")]
		[FaultContract(typeof(NodeExceptionDetail), Namespace = NodeModel.Namespace)]
		ResultTable Calculate(ObjectQueryParameters parameters, CalculationOptions options = null);

		/// <summary>
		/// Handles OnDemand Message of type <see cref="NodeCommand.CalculateProcessSwimlane"/>.
		/// </summary>
		[OperationContract(
			Action = NodeModel.Namespace + ":calculate-process-swimlane",
			ReplyAction = NodeModel.Namespace + ":calculate-process-swimlane-response")]
		[FaultContract(typeof(NodeExceptionDetail), Namespace = NodeModel.Namespace)]
		TrellisSwimlaneChartData CalculateSwimlane(ProcessReaderParameters parameters, CalculationOptions options = null);

		/// <summary>
		/// Handles OnDemand Message of type <see cref="NodeCommand.CalculateProcessChart"/>.
		/// </summary>
		[OperationContract(
			Action = NodeModel.Namespace + ":calculate-process-chart",
			ReplyAction = NodeModel.Namespace + ":calculate-process-chart-response")]
		[FaultContract(typeof(NodeExceptionDetail), Namespace = NodeModel.Namespace)]
		TrellisProcessChartData CalculateProcessChart(ProcessReaderParameters parameters, CalculationOptions options = null);

		/// <summary>
		/// Handles OnDemand Message of type <see cref="NodeCommand.CalculateProcessGrid"/>.
		/// </summary>
		[OperationContract(
			Action = NodeModel.Namespace + ":calculate-process-grid",
			ReplyAction = NodeModel.Namespace + ":calculate-process-grid-response")]
		[FaultContract(typeof(NodeExceptionDetail), Namespace = NodeModel.Namespace)]
		ComponentData CalculateProcessGrid(ProcessReaderParameters parameters, CalculationOptions options = null);

		/// <summary>
		/// Handles OnDemand Message of type <see cref="NodeCommand.CalculateProcessFilters"/>.
		/// </summary>
		[OperationContract(
			Action = NodeModel.Namespace + ":calculate-process-filters",
			ReplyAction = NodeModel.Namespace + ":calculate-process-filters-response")]
		[FaultContract(typeof(NodeExceptionDetail), Namespace = NodeModel.Namespace)]
		ProcessFilterValues CalculateProcessFilters(ProcessReaderParameters parameters, CalculationOptions options = null);

		/// <summary>
		/// Handles OnDemand Message of type <see cref="NodeCommand.GetLastDate"/>.
		/// </summary>
		[OperationContract(
			Action = NodeModel.Namespace + ":get-last-date",
			ReplyAction = NodeModel.Namespace + ":get-last-date-response")]
		[FaultContract(typeof(NodeExceptionDetail), Namespace = NodeModel.Namespace)]
		DateTime? GetLastDate(
			SourceId sourceid,
			ObjectId objectId,
			UserFilterValues filters,
			CalculationOptions options = null);
	}
}
