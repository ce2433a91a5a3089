// Stand-in for Microsoft.Cci.MutableCodeModel.VectorTypeReference (CCI MutableMetadataModel): a
// single-dimension, zero-based array type.
namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class VectorTypeReference : IArrayTypeReference
	{
		public ITypeReference ElementType { get; set; }

		public IInternFactory InternFactory { get; set; }

		public bool IsValueType => false;

		public override string ToString()
		{
			return TypeHelper.GetTypeName(this);
		}
	}
}
