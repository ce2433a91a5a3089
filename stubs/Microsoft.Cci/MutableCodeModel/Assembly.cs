// Stand-in for Microsoft.Cci.MutableCodeModel.Assembly (CCI MutableMetadataModel): an assembly being
// built: name, module name, version, kind, its types (AllTypes, <Module> first) and references.
using System;
using System.Collections.Generic;

namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class Assembly : IAssembly
	{
		public Assembly()
		{
			AllTypes = new List<INamedTypeDefinition>();
			AssemblyReferences = new List<IAssemblyReference>();
			UnitNamespaceRoot = new RootUnitNamespace { Unit = this };
			Version = new Version(0, 0, 0, 0);
			Kind = ModuleKind.DynamicallyLinkedLibrary;
		}

		public IName Name { get; set; }

		public IName ModuleName { get; set; }

		public Version Version { get; set; }

		public string Culture { get; set; }

		public ModuleKind Kind { get; set; }

		public List<INamedTypeDefinition> AllTypes { get; set; }

		public List<IAssemblyReference> AssemblyReferences { get; set; }

		public RootUnitNamespace UnitNamespaceRoot { get; set; }

		public AssemblyIdentity AssemblyIdentity => new AssemblyIdentity(Name, Culture, Version, null, string.Empty);
	}
}
