/*
 * Declares task-returning versions of the node data operations, each with its own SOAP action and
 * reply-action URI in one shared namespace. Calculate runs a general object query and returns a
 * result table. Four process operations take the same process reader parameters and differ only in
 * the shape of their result: swimlane data, process chart data, grid data or filter values. A
 * last-date lookup for a source and object completes the set.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Client {
  [ServiceContract(
    Namespace = "urn:ixbedor:insight:data-processing"
  )]
  public interface INodeDataAsync : INodeData {
    /// <summary>
    /// Leaving out options passes null, and that null is sent in the message.
    /// </summary>
    [OperationContract(
      Action = "urn:ixbedor:insight:data-processing:calculate",
      ReplyAction = "urn:ixbedor:insight:data-processing:calculate-response"
    )]
    Task<ResultTable> CalculateAsync(ObjectQueryParameters parameters, CalculationOptions options = null);

    [OperationContract(
      Action = "urn:ixbedor:insight:data-processing:calculate-process-swimlane",
      ReplyAction = "urn:ixbedor:insight:data-processing:calculate-process-swimlane-response"
    )]
    Task<TrellisSwimlaneChartData> CalculateSwimlaneAsync(ProcessReaderParameters parameters,
                                                          CalculationOptions options = null);

    [OperationContract(
      Action = "urn:ixbedor:insight:data-processing:calculate-process-chart",
      ReplyAction = "urn:ixbedor:insight:data-processing:calculate-process-chart-response"
    )]
    Task<TrellisProcessChartData> CalculateProcessChartAsync(ProcessReaderParameters parameters,
                                                             CalculationOptions options = null);

    [OperationContract(
      Action = "urn:ixbedor:insight:data-processing:calculate-process-grid",
      ReplyAction = "urn:ixbedor:insight:data-processing:calculate-process-grid-response"
    )]
    Task<ComponentData> CalculateProcessGridAsync(ProcessReaderParameters parameters,
                                                  CalculationOptions options = null);

    [OperationContract(
      Action = "urn:ixbedor:insight:data-processing:calculate-process-filters",
      ReplyAction = "urn:ixbedor:insight:data-processing:calculate-process-filters-response"
    )]
    Task<ProcessFilterValues> CalculateProcessFiltersAsync(ProcessReaderParameters parameters,
                                                           CalculationOptions options = null);

    /// <summary>
    /// The nullable result lets a reply carry no date at all, so callers have to handle null as
    /// well as a value.
    /// </summary>
    [OperationContract(
      Action = "urn:ixbedor:insight:data-processing:get-last-date",
      ReplyAction = "urn:ixbedor:insight:data-processing:get-last-date-response"
    )]
    Task<DateTime?> GetLastDateAsync(SourceId sourceid, ObjectId objectId, UserFilterValues filters,
                             CalculationOptions options = null);
  }
}
