// Stand-in for Microsoft.Cci.MutableCodeModel.ParameterDefinition (CCI MutableMetadataModel): a
// parameter of a method being built.
namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class ParameterDefinition : IParameterDefinition
	{
		public IName Name { get; set; }

		public ITypeReference Type { get; set; }

		public ushort Index { get; set; }

		public ISignature ContainingSignature { get; set; }
	}
}
