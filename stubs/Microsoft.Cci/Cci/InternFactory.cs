// Stand-in for Microsoft.Cci.InternFactory (CCI MetadataHelper): the writer here needs no interned
// keys, so the factory only travels with the objects as in CCI.
namespace Microsoft.Cci
{
	public sealed class InternFactory : IInternFactory
	{
	}
}
