// Stand-in for Microsoft.Cci.MutableCodeModel.RootUnitNamespace (CCI MutableMetadataModel): the root
// namespace of an assembly being built.
namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class RootUnitNamespace : IUnitNamespace, IRootUnitNamespaceReference
	{
		public IUnitReference Unit { get; set; }
	}
}
