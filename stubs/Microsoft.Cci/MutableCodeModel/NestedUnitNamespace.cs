// Stand-in for Microsoft.Cci.MutableCodeModel.NestedUnitNamespace (CCI MutableMetadataModel): a named
// namespace of an assembly being built.
namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class NestedUnitNamespace : IUnitNamespace, INestedUnitNamespaceReference
	{
		public IName Name { get; set; }

		public IUnitNamespaceReference ContainingUnitNamespace { get; set; }
	}
}
