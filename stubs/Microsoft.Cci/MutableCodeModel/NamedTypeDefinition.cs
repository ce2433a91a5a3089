// Stand-in for Microsoft.Cci.MutableCodeModel.NamedTypeDefinition (CCI MutableMetadataModel): the
// common part of a type being built: name, flags, attributes, base classes and members.
using System.Collections.Generic;

namespace Microsoft.Cci.MutableCodeModel
{
	public abstract class NamedTypeDefinition : INamedTypeDefinition
	{
		protected NamedTypeDefinition()
		{
			Attributes = new List<ICustomAttribute>();
			BaseClasses = new List<ITypeReference>();
			Fields = new List<IFieldDefinition>();
			Properties = new List<IPropertyDefinition>();
			Methods = new List<IMethodDefinition>();
			NestedTypes = new List<INestedTypeDefinition>();
		}

		public IName Name { get; set; }

		public bool IsClass { get; set; }

		public bool IsStatic { get; set; }

		public bool IsSealed { get; set; }

		public bool IsAbstract { get; set; }

		public bool IsValueType { get; set; }

		public IInternFactory InternFactory { get; set; }

		public List<ICustomAttribute> Attributes { get; set; }

		public List<ITypeReference> BaseClasses { get; set; }

		public List<IFieldDefinition> Fields { get; set; }

		public List<IPropertyDefinition> Properties { get; set; }

		public List<IMethodDefinition> Methods { get; set; }

		public List<INestedTypeDefinition> NestedTypes { get; set; }

		IEnumerable<IMethodDefinition> ITypeDefinition.Methods => Methods;

		IEnumerable<INestedTypeDefinition> INamedTypeDefinition.NestedTypes => NestedTypes;

		public override string ToString()
		{
			return Name?.Value ?? base.ToString();
		}
	}
}
