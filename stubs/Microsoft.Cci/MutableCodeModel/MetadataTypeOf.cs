// Stand-in for Microsoft.Cci.MutableCodeModel.MetadataTypeOf (CCI MutableMetadataModel): a typeof(...)
// attribute argument.
namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class MetadataTypeOf : IMetadataTypeOf
	{
		public ITypeReference Type { get; set; }

		public ITypeReference TypeToGet { get; set; }
	}
}
