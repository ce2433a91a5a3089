// Stand-in for Microsoft.Cci.PeReader (CCI PeReader): only its DefaultHost, the host 024 opens.
namespace Microsoft.Cci
{
	public sealed class PeReader
	{
		private PeReader()
		{
		}

		public class DefaultHost : MetadataReaderHost
		{
		}
	}
}
