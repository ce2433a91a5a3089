// Stand-in for Microsoft.Cci.MetadataReaderHost (CCI MetadataHelper/PeReader): name table, platform
// types and assembly loading. Assemblies are read through System.Reflection (see ReflectedAssembly).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Microsoft.Cci
{
	public abstract class MetadataReaderHost : IMetadataReaderHost, IDisposable
	{
		private readonly ConcurrentDictionary<AssemblyIdentity, IAssembly> assemblies = new ConcurrentDictionary<AssemblyIdentity, IAssembly>();

		protected MetadataReaderHost()
		{
			NameTable = new NameTable();
			InternFactory = new InternFactory();
			CoreAssemblySymbolicIdentity = UnitHelper.GetAssemblyIdentity(typeof(object).Assembly.GetName(), this);
			PlatformType = new PlatformType(this);
		}

		public INameTable NameTable { get; }

		public IInternFactory InternFactory { get; }

		public IPlatformType PlatformType { get; }

		public AssemblyIdentity CoreAssemblySymbolicIdentity { get; }

		/// <summary>
		/// Loads the assembly of the identity: one already loaded in the application domain with the
		/// same name (and location when the identity has one), else from the identity's location, else
		/// by name.
		/// </summary>
		public IAssembly LoadAssembly(AssemblyIdentity assemblyIdentity)
		{
			if (assemblyIdentity == null) throw new ArgumentNullException(nameof(assemblyIdentity));

			return assemblies.GetOrAdd(assemblyIdentity, identity => new ReflectedAssembly(this, FindAssembly(identity)));
		}

		internal static System.Reflection.Assembly FindAssembly(AssemblyIdentity identity)
		{
			var loaded = AppDomain.CurrentDomain.GetAssemblies()
				.Where(item => !item.IsDynamic && item.GetName().Name == identity.Name.Value)
				.ToList();
			var match = loaded.FirstOrDefault(item => !string.IsNullOrEmpty(identity.Location) && string.Equals(item.Location, identity.Location, StringComparison.OrdinalIgnoreCase))
				?? loaded.FirstOrDefault(item => item.GetName().Version == identity.Version)
				?? loaded.FirstOrDefault();
			if (match != null)
			{
				return match;
			}

			if (!string.IsNullOrEmpty(identity.Location))
			{
				return System.Reflection.Assembly.LoadFrom(identity.Location);
			}

			var name = new AssemblyName(identity.Name.Value) { Version = identity.Version, CultureName = identity.Culture };
			var token = identity.PublicKeyToken.ToArray();
			if (token.Length > 0)
			{
				name.SetPublicKeyToken(token);
			}

			return System.Reflection.Assembly.Load(name);
		}

		public virtual void Dispose()
		{
			assemblies.Clear();
		}
	}
}
