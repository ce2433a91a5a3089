// Stand-in for Microsoft.Cci.MutableCodeModel.MetadataConstant (CCI MutableMetadataModel): a constant
// value in metadata (attribute argument, field constant).
namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class MetadataConstant : IMetadataConstant
	{
		public ITypeReference Type { get; set; }

		public object Value { get; set; }
	}
}
