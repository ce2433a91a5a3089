// Stand-in for Microsoft.Cci.Immutable.SpecializedMethodReference (CCI MetadataHelper): a method of a
// generic type definition called on one instance of that type (e.g. Nullable<int>.get_Value).
using System;

namespace Microsoft.Cci.Immutable
{
	public sealed class SpecializedMethodReference : ISpecializedMethodReference
	{
		public SpecializedMethodReference(ITypeReference containingType, IMethodReference unspecializedVersion, IInternFactory internFactory)
		{
			ContainingType = containingType ?? throw new ArgumentNullException(nameof(containingType));
			UnspecializedVersion = unspecializedVersion;
			InternFactory = internFactory;
		}

		public ITypeReference ContainingType { get; }

		public IMethodReference UnspecializedVersion { get; }

		public IInternFactory InternFactory { get; }

		public IName Name => UnspecializedVersion?.Name;

		public ITypeReference Type => UnspecializedVersion?.Type;

		public IMethodDefinition ResolvedMethod => null;
	}
}
