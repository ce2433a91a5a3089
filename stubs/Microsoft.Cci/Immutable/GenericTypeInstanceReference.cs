// Stand-in for Microsoft.Cci.Immutable.GenericTypeInstanceReference (CCI MetadataHelper): a generic
// type closed over type arguments.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Cci.Immutable
{
	public sealed class GenericTypeInstanceReference : IGenericTypeInstanceReference
	{
		public GenericTypeInstanceReference(ITypeReference genericType, IEnumerable<ITypeReference> genericArguments, IInternFactory internFactory)
		{
			GenericType = genericType ?? throw new ArgumentNullException(nameof(genericType));
			GenericArguments = (genericArguments ?? throw new ArgumentNullException(nameof(genericArguments))).ToList();
			InternFactory = internFactory;
		}

		public ITypeReference GenericType { get; }

		public IEnumerable<ITypeReference> GenericArguments { get; }

		public IInternFactory InternFactory { get; }

		public bool IsValueType => GenericType.IsValueType;

		public override string ToString()
		{
			return TypeHelper.GetTypeName(this);
		}
	}
}
