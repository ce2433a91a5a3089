// Stand-in for Microsoft.Cci.Immutable.RootUnitNamespaceReference (CCI MetadataHelper): the root
// namespace of a unit.
using System;

namespace Microsoft.Cci.Immutable
{
	public sealed class RootUnitNamespaceReference : IRootUnitNamespaceReference
	{
		public RootUnitNamespaceReference(IUnitReference unit)
		{
			Unit = unit ?? throw new ArgumentNullException(nameof(unit));
		}

		public IUnitReference Unit { get; }
	}
}
