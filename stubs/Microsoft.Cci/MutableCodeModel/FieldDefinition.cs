// Stand-in for Microsoft.Cci.MutableCodeModel.FieldDefinition (CCI MutableMetadataModel): a field
// being built (a compile-time constant when IsCompileTimeConstant).
namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class FieldDefinition : IFieldDefinition
	{
		public IName Name { get; set; }

		public ITypeReference Type { get; set; }

		public bool IsReadOnly { get; set; }

		public bool IsStatic { get; set; }

		public bool IsCompileTimeConstant { get; set; }

		public IMetadataConstant CompileTimeValue { get; set; }

		public TypeMemberVisibility Visibility { get; set; }

		public IInternFactory InternFactory { get; set; }

		public ITypeDefinition ContainingTypeDefinition { get; set; }

		public override string ToString()
		{
			return Name?.Value ?? base.ToString();
		}
	}
}
