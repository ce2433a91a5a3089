// Part of the Microsoft.Cci stand-in: an assembly the host "read", backed by a loaded
// System.Reflection assembly (CCI reads the PE file itself).
using System;

namespace Microsoft.Cci
{
	internal sealed class ReflectedAssembly : IAssembly
	{
		public ReflectedAssembly(IMetadataHost host, System.Reflection.Assembly assembly)
		{
			Host = host ?? throw new ArgumentNullException(nameof(host));
			Assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
			AssemblyIdentity = new AssemblyIdentity(UnitHelper.GetAssemblyIdentity(assembly.GetName(), host), assembly.Location);
		}

		public IMetadataHost Host { get; }

		public System.Reflection.Assembly Assembly { get; }

		public AssemblyIdentity AssemblyIdentity { get; }
	}
}
