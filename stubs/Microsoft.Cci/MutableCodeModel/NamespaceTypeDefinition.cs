// Stand-in for Microsoft.Cci.MutableCodeModel.NamespaceTypeDefinition (CCI MutableMetadataModel): a
// top-level type being built.
namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class NamespaceTypeDefinition : NamedTypeDefinition, INamespaceTypeDefinition
	{
		public IUnitNamespace ContainingUnitNamespace { get; set; }

		public bool IsPublic { get; set; }
	}
}
