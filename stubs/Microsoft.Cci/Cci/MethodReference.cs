// Stand-in for Microsoft.Cci.MethodReference (CCI MetadataHelper): a reference to a method by
// containing type, calling convention, return type, name and parameter types.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Cci
{
	public class MethodReference : IMethodReference
	{
		public MethodReference(IMetadataHost host, ITypeReference containingType, CallingConvention callingConvention,
			ITypeReference returnType, IName name, ushort genericParameterCount, params ITypeReference[] parameterTypes)
		{
			ContainingType = containingType;
			CallingConvention = callingConvention;
			Type = returnType;
			Name = name;
			GenericParameterCount = genericParameterCount;
			ParameterTypes = (parameterTypes ?? new ITypeReference[0]).ToList();
		}

		public ITypeReference ContainingType { get; }

		public CallingConvention CallingConvention { get; }

		public ITypeReference Type { get; }

		public IName Name { get; }

		public ushort GenericParameterCount { get; }

		public IReadOnlyList<ITypeReference> ParameterTypes { get; }

		public IMethodDefinition ResolvedMethod => null;
	}
}
