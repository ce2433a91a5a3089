/*
 * Declares task-returning versions of the node control operations, so callers can set a server
 * plan, push object updates or read server parameters without blocking.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace Ixbedor.Insight.Node.Client {
  [ServiceContract(
    Namespace = "urn:ixbedor:insight:data-processing"
  )]
  public interface INodeControlAsync : INodeControl {
    /// <summary>
    /// When the caller leaves out force, the compiler passes false at the call site, and that value
    /// is what goes over the wire.
    /// </summary>
    [OperationContract(
      Action = "urn:ixbedor:insight:data-processing:set-plan",
      ReplyAction = "urn:ixbedor:insight:data-processing:set-plan-response"
    )]
    Task SetPlanAsync(ServerPlan serverPlan, bool force = false);

    [OperationContract(
      Action = "urn:ixbedor:insight:data-processing:update-data",
      ReplyAction = "urn:ixbedor:insight:data-processing:update-data-response"
    )]
    Task UpdateDataAsync(ObjectUpdate[] updates);

    [OperationContract(
      Action = "urn:ixbedor:insight:data-processing:get-server-parameters",
      ReplyAction = "urn:ixbedor:insight:data-processing:get-server-parameters-response"
    )]
    Task<ServerParameters> GetServerParametersAsync();
  }
}
