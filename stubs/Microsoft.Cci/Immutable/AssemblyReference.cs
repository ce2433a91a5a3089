// Stand-in for Microsoft.Cci.Immutable.AssemblyReference (CCI MetadataHelper): a reference to an
// assembly by identity.
using System;

namespace Microsoft.Cci.Immutable
{
	public sealed class AssemblyReference : IAssemblyReference
	{
		public AssemblyReference(IMetadataHost host, AssemblyIdentity assemblyIdentity, bool isRetargetable, bool containsForeignTypes)
		{
			Host = host;
			AssemblyIdentity = assemblyIdentity ?? throw new ArgumentNullException(nameof(assemblyIdentity));
			IsRetargetable = isRetargetable;
			ContainsForeignTypes = containsForeignTypes;
		}

		public IMetadataHost Host { get; }

		public AssemblyIdentity AssemblyIdentity { get; }

		public bool IsRetargetable { get; }

		public bool ContainsForeignTypes { get; }
	}
}
