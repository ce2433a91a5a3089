// Stand-in for Microsoft.Cci.PeWriter (CCI PeWriter): writes a mutable assembly as a PE image. The
// image is built and written by Mono.Cecil (CecilModuleWriter).
using System;
using System.IO;

namespace Microsoft.Cci
{
	public static class PeWriter
	{
		public static void WritePeToStream(IModule module, IMetadataHost host, Stream stream)
		{
			if (module == null) throw new ArgumentNullException(nameof(module));
			if (host == null) throw new ArgumentNullException(nameof(host));
			if (stream == null) throw new ArgumentNullException(nameof(stream));

			var assembly = module as MutableCodeModel.Assembly;
			if (assembly == null)
			{
				throw new NotSupportedException("Only a Microsoft.Cci.MutableCodeModel.Assembly can be written.");
			}

			new CecilModuleWriter(assembly).Write(stream);
		}
	}
}
