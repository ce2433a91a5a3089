// Stand-in for Microsoft.Cci.MutableCodeModel.PropertyDefinition (CCI MutableMetadataModel): a
// property being built with its accessors.
using System.Collections.Generic;

namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class PropertyDefinition : IPropertyDefinition
	{
		public PropertyDefinition()
		{
			Parameters = new List<IParameterDefinition>();
			Accessors = new List<IMethodReference>();
			Attributes = new List<ICustomAttribute>();
		}

		public IName Name { get; set; }

		public ITypeReference Type { get; set; }

		public List<IParameterDefinition> Parameters { get; set; }

		public TypeMemberVisibility Visibility { get; set; }

		public IMethodReference Getter { get; set; }

		public IMethodReference Setter { get; set; }

		public List<IMethodReference> Accessors { get; set; }

		public ITypeDefinition ContainingTypeDefinition { get; set; }

		public List<ICustomAttribute> Attributes { get; set; }
	}
}
