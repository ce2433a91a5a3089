// Stand-in for Microsoft.Cci.UnitHelper (CCI MetadataHelper): assembly identities of loaded
// assemblies and type look-up by full name.
using System;
using System.Reflection;

namespace Microsoft.Cci
{
	public static class UnitHelper
	{
		public static AssemblyIdentity GetAssemblyIdentity(AssemblyName assemblyName, IMetadataHost host)
		{
			if (assemblyName == null) throw new ArgumentNullException(nameof(assemblyName));
			if (host == null) throw new ArgumentNullException(nameof(host));

			return new AssemblyIdentity(host.NameTable.GetNameFor(assemblyName.Name), assemblyName.CultureName,
				assemblyName.Version, assemblyName.GetPublicKeyToken(), string.Empty);
		}

		/// <summary>
		/// The type of the given full name (nested types after '+' or '.') and generic parameter
		/// count in the assembly; null when it has none.
		/// </summary>
		public static INamedTypeDefinition FindType(INameTable nameTable, IAssembly assembly, string typeName, int genericParameterCount)
		{
			if (assembly == null) throw new ArgumentNullException(nameof(assembly));
			if (typeName == null) throw new ArgumentNullException(nameof(typeName));

			var reflected = assembly as ReflectedAssembly;
			if (reflected == null)
			{
				return null;
			}

			var name = genericParameterCount > 0 ? typeName + "`" + genericParameterCount : typeName;
			var type = reflected.Assembly.GetType(name, false);
			return type == null ? null : ReflectedTypeDefinition.Create(reflected.Host, type);
		}
	}
}
