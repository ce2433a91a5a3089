// Stand-in for Microsoft.Cci.MutableCodeModel.AssemblyReference (CCI MutableMetadataModel): a
// reference, held by an assembly being built, to another assembly.
namespace Microsoft.Cci.MutableCodeModel
{
	public sealed class AssemblyReference : IAssemblyReference
	{
		public AssemblyIdentity AssemblyIdentity { get; set; }

		public IAssembly ContainingAssembly { get; set; }

		public IMetadataHost Host { get; set; }
	}
}
