// Stand-in for Rebex.Net.NetworkSession (paid Rebex libraries): what Ftp and Sftp share.
using System;

namespace Rebex.Net
{
    public abstract class NetworkSession : IDisposable
    {
        /// <summary>
        /// Milliseconds a connection or reply may take before the operation fails.
        /// </summary>
        public int Timeout { get; set; } = 60000;

        public abstract void Dispose();
    }
}
