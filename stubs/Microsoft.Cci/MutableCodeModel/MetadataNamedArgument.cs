// Stand-in for Microsoft.Cci.MutableCodeModel.MetadataNamedArgument (CCI MutableMetadataModel): a
// named (field or property) attribute argument.
namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class MetadataNamedArgument : IMetadataNamedArgument
	{
		public IName ArgumentName { get; set; }

		public IMetadataExpression ArgumentValue { get; set; }

		public bool IsField { get; set; }

		public ITypeReference Type { get; set; }
	}
}
