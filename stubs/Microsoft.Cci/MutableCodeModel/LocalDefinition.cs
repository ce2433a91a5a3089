// Stand-in for Microsoft.Cci.MutableCodeModel.LocalDefinition (CCI MutableMetadataModel): a local
// variable of a method body being built.
namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class LocalDefinition : ILocalDefinition
	{
		public ITypeReference Type { get; set; }

		public IMethodDefinition MethodDefinition { get; set; }
	}
}
