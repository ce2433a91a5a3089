/*
 * Exposes a node's data operations in blocking and task-based forms: query calculation, the four
 * process views and the last-date lookup. Each method captures its arguments in a lambda and
 * passes it to a base-class helper. That helper opens a fresh channel, invokes the operation of
 * the same name and then closes the channel. Only INodeDataAsync is declared here, and the
 * blocking methods satisfy the INodeData contract that this interface inherits.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Client {
  /// <summary>
  /// The debugger steps over these forwarding wrappers instead of into them.
  /// </summary>
  [DebuggerStepThrough]
  public sealed class NodeDataClient : NodeClientBase<INodeDataAsync>,
                                       INodeDataAsync {
    /// <summary>
    /// The endpoint configuration name comes from settings and the address from the node's data
    /// mask; a null node throws ArgumentNullException.
    /// </summary>
    public NodeDataClient(NodeLink node)
      : this(Properties.Settings.Default.NodeDataConfiguration, node.GetNodeDataAddress()) {
    }

    public NodeDataClient(string endpointConfigurationName, string remoteAddress)
      : base(endpointConfigurationName, remoteAddress) {
    }

    /// <summary>
    /// The result comes straight back from the channel; an exception from the service call
    /// propagates after the base helper has closed or aborted the channel.
    /// </summary>
    public ResultTable Calculate(ObjectQueryParameters parameters, CalculationOptions options = null) {
      return PerformAction(channel => channel.Calculate(parameters, options));
    }

    public TrellisSwimlaneChartData CalculateSwimlane(ProcessReaderParameters parameters, CalculationOptions options = null) {
      return PerformAction(channel => channel.CalculateSwimlane(parameters, options));
    }

    public TrellisProcessChartData CalculateProcessChart(ProcessReaderParameters parameters, CalculationOptions options = null) {
      return PerformAction(channel => channel.CalculateProcessChart(parameters, options));
    }

    public ComponentData CalculateProcessGrid(ProcessReaderParameters parameters, CalculationOptions options = null) {
      return PerformAction(channel => channel.CalculateProcessGrid(parameters, options));
    }

    public ProcessFilterValues CalculateProcessFilters(ProcessReaderParameters parameters, CalculationOptions options = null) {
      return PerformAction(channel => channel.CalculateProcessFilters(parameters, options));
    }

    /// <summary>
    /// The lambda captures the arguments and forwards them unchanged; options stays null when it is
    /// left out.
    /// </summary>
    public DateTime? GetLastDate(SourceId sourceId, ObjectId objectId, UserFilterValues filters, CalculationOptions options = null) {
      return PerformAction(channel => channel.GetLastDate(sourceId, objectId, filters, options));
    }

    /// <summary>
    /// This returns the helper's task without awaiting it here, and the channel is released when
    /// that task finishes.
    /// </summary>
    public Task<ResultTable> CalculateAsync(ObjectQueryParameters parameters, CalculationOptions options = null) {
      return PerformActionAsync(channel => channel.CalculateAsync(parameters, options));
    }

    public Task<TrellisSwimlaneChartData> CalculateSwimlaneAsync(ProcessReaderParameters parameters, CalculationOptions options = null) {
      return PerformActionAsync(channel => channel.CalculateSwimlaneAsync(parameters, options));
    }

    public Task<TrellisProcessChartData> CalculateProcessChartAsync(ProcessReaderParameters parameters, CalculationOptions options = null) {
      return PerformActionAsync(channel => channel.CalculateProcessChartAsync(parameters, options));
    }

    public Task<ComponentData> CalculateProcessGridAsync(ProcessReaderParameters parameters, CalculationOptions options = null) {
      return PerformActionAsync(channel => channel.CalculateProcessGridAsync(parameters, options));
    }

    public Task<ProcessFilterValues> CalculateProcessFiltersAsync(ProcessReaderParameters parameters, CalculationOptions options = null) {
      return PerformActionAsync(channel => channel.CalculateProcessFiltersAsync(parameters, options));
    }

    public Task<DateTime?> GetLastDateAsync(SourceId sourceId, ObjectId objectId, UserFilterValues filters,
                                    CalculationOptions options = null) {
      return PerformActionAsync(channel => channel.GetLastDateAsync(sourceId, objectId, filters, options));
    }
  }
}
