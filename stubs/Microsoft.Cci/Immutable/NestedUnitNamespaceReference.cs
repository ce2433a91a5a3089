// Stand-in for Microsoft.Cci.Immutable.NestedUnitNamespaceReference (CCI MetadataHelper): a named
// namespace inside another (the name may be dotted).
using System;

namespace Microsoft.Cci.Immutable
{
	public sealed class NestedUnitNamespaceReference : INestedUnitNamespaceReference
	{
		public NestedUnitNamespaceReference(IUnitNamespaceReference containingUnitNamespace, IName name)
		{
			ContainingUnitNamespace = containingUnitNamespace ?? throw new ArgumentNullException(nameof(containingUnitNamespace));
			Name = name ?? throw new ArgumentNullException(nameof(name));
		}

		public IUnitNamespaceReference ContainingUnitNamespace { get; }

		public IName Name { get; }
	}
}
