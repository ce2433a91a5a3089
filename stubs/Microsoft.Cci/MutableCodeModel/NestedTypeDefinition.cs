// Stand-in for Microsoft.Cci.MutableCodeModel.NestedTypeDefinition (CCI MutableMetadataModel): a type
// being built inside another.
namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class NestedTypeDefinition : NamedTypeDefinition, INestedTypeDefinition
	{
		public ITypeDefinition ContainingTypeDefinition { get; set; }

		public TypeMemberVisibility Visibility { get; set; }
	}
}
