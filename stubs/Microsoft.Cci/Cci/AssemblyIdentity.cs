// Stand-in for Microsoft.Cci.AssemblyIdentity (CCI MetadataModel): name, culture, version, public
// key token and location of an assembly.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Cci
{
	public sealed class AssemblyIdentity
	{
		public AssemblyIdentity(IName name, string culture, Version version, IEnumerable<byte> publicKeyToken, string location)
		{
			if (name == null) throw new ArgumentNullException(nameof(name));

			Name = name;
			Culture = culture ?? string.Empty;
			Version = version ?? new Version(0, 0, 0, 0);
			PublicKeyToken = (publicKeyToken ?? Enumerable.Empty<byte>()).ToArray();
			Location = location ?? string.Empty;
		}

		public AssemblyIdentity(AssemblyIdentity template, string location)
			: this(template.Name, template.Culture, template.Version, template.PublicKeyToken, location)
		{
		}

		public IName Name { get; }

		public string Culture { get; }

		public Version Version { get; }

		public IEnumerable<byte> PublicKeyToken { get; }

		public string Location { get; }

		public override bool Equals(object obj)
		{
			var other = obj as AssemblyIdentity;
			return other != null
				&& other.Name == Name
				&& string.Equals(other.Culture, Culture, StringComparison.OrdinalIgnoreCase)
				&& other.Version == Version
				&& other.PublicKeyToken.SequenceEqual(PublicKeyToken);
		}

		public override int GetHashCode()
		{
			return Name.UniqueKey ^ Version.GetHashCode();
		}

		public override string ToString()
		{
			return Name.Value + ", Version=" + Version;
		}
	}
}
