/*
 * Holds the namespace URN shared by node service contracts and their actions.
 */
namespace Ixbedor.Insight.Node
{
	public static class NodeModel
	{
		public const string Namespace = "urn:ixbedor:insight:data-processing";
	}
}
