/*
 * Gives callers both blocking and task-based access to a node's control operations. Each method
 * forwards to the operation of the same name on a new channel through the base-class helpers, so
 * no channel is shared between calls.
 */
using System.Diagnostics;
using System.Threading.Tasks;

namespace Ixbedor.Insight.Node.Client {
  [DebuggerStepThrough]
  public sealed class NodeControlClient : NodeClientBase<INodeControlAsync>,
                                          INodeControl, INodeControlAsync {
    /// <summary>
    /// A null node makes GetNodeControlAddress throw ArgumentNullException, so no client is built.
    /// </summary>
    public NodeControlClient(NodeLink node)
      : this(Properties.Settings.Default.NodeControlConfiguration, node.GetNodeControlAddress()) {
    }

    public NodeControlClient(string endpointConfigurationName, string remoteAddress)
      : base(endpointConfigurationName, remoteAddress) {
    }

    public void SetPlan(ServerPlan serverPlan, bool force = false) {
      PerformAction(channel => channel.SetPlan(serverPlan, force));
    }

    public void UpdateData(ObjectUpdate[] updates) {
      PerformAction(channel => channel.UpdateData(updates));
    }

    public ServerParameters GetServerParameters() {
      return PerformAction(channel => channel.GetServerParameters());
    }
    
    /// <summary>
    /// The returned task completes only after the channel used for the call has been closed or
    /// aborted.
    /// </summary>
    public Task SetPlanAsync(ServerPlan serverPlan, bool force = false) {
      return PerformActionAsync(channel => channel.SetPlanAsync(serverPlan, force));
    }

    public Task UpdateDataAsync(ObjectUpdate[] updates) {
      return PerformActionAsync(channel => channel.UpdateDataAsync(updates));
    }

    public Task<ServerParameters> GetServerParametersAsync() {
      return PerformActionAsync(channel => channel.GetServerParametersAsync());
    }
  }
}
