using System.ServiceModel;

namespace Ixbedor.Insight.Node
{
	/// <summary>
	/// Interface for connection to master.
	/// </summary>
	[ServiceContract(Namespace = NodeModel.Namespace)]
	public interface IMasterNode
	{
		/// <summary>
		/// Connects to a master node.
		/// </summary>
		[OperationContract(
			Action = NodeModel.Namespace + ":connect",
			ReplyAction = NodeModel.Namespace + ":connect-response")]
		[FaultContract(typeof(NodeExceptionDetail), Namespace = NodeModel.Namespace)]
		void Connect(string key);
	}
}
