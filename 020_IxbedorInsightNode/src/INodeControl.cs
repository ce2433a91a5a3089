using System.ServiceModel;

namespace Ixbedor.Insight.Node
{
	/// <summary>
	/// Interface for node commands.
	/// </summary>
	[ServiceContract(Namespace = NodeModel.Namespace)]
	public interface INodeControl
	{
		/// <summary>
		/// Handles OnDemand Message of type <see cref="NodeCommand.SetPlan"/>.
		/// </summary>
		[OperationContract(
			Action = NodeModel.Namespace + ":set-plan",
			ReplyAction = NodeModel.Namespace + ":set-plan-response")]
		[FaultContract(typeof(NodeExceptionDetail), Namespace = NodeModel.Namespace)]
		void SetPlan(ServerPlan serverPlan, bool force = false);

		/// <summary>
		/// Handles OnDemand Message of type <see cref="NodeCommand.UpdateData"/>.
		/// </summary>
		[OperationContract(
			Action = NodeModel.Namespace + ":update-data",
			ReplyAction = NodeModel.Namespace + ":update-data-response")]
		[FaultContract(typeof(NodeExceptionDetail), Namespace = NodeModel.Namespace)]
		void UpdateData(ObjectUpdate[] updates);

		/// <summary>
		/// Gets Server Parameters
		/// </summary>
		[OperationContract(
			Action = NodeModel.Namespace + ":get-server-parameters",
			ReplyAction = NodeModel.Namespace + ":get-server-parameters-response")]
		[FaultContract(typeof(NodeExceptionDetail), Namespace = NodeModel.Namespace)]
		ServerParameters GetServerParameters();
	}
}
