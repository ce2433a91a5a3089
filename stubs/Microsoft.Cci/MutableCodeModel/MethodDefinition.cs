// Stand-in for Microsoft.Cci.MutableCodeModel.MethodDefinition (CCI MutableMetadataModel): a method
// being built: signature, flags, attributes and IL body.
using System.Collections.Generic;

namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class MethodDefinition : IMethodDefinition
	{
		public MethodDefinition()
		{
			Parameters = new List<IParameterDefinition>();
			Attributes = new List<ICustomAttribute>();
		}

		public IName Name { get; set; }

		public ITypeReference Type { get; set; }

		public CallingConvention CallingConvention { get; set; }

		public List<IParameterDefinition> Parameters { get; set; }

		public List<ICustomAttribute> Attributes { get; set; }

		public IMethodBody Body { get; set; }

		public bool IsStatic { get; set; }

		public bool IsVirtual { get; set; }

		public bool IsNewSlot { get; set; }

		public bool IsSealed { get; set; }

		public bool IsAbstract { get; set; }

		public bool IsSpecialName { get; set; }

		public bool IsRuntimeSpecial { get; set; }

		public bool IsHiddenBySignature { get; set; }

		public bool IsCil { get; set; }

		public bool IsAggressivelyInlined { get; set; }

		public TypeMemberVisibility Visibility { get; set; }

		public IInternFactory InternFactory { get; set; }

		public ITypeDefinition ContainingTypeDefinition { get; set; }

		public ITypeReference ContainingType => ContainingTypeDefinition;

		public IMethodDefinition ResolvedMethod => this;

		IEnumerable<IParameterDefinition> IMethodDefinition.Parameters => Parameters;

		public override string ToString()
		{
			return Name?.Value ?? base.ToString();
		}
	}
}
