// Stand-in for Rebex.Legacy.FtpTransferProgressEventArgs and its handler (paid Rebex.Ftp): bytes
// moved so far by a running transfer.
using System;

namespace Rebex.Legacy
{
    public delegate void FtpTransferProgressEventHandler(object sender, FtpTransferProgressEventArgs e);

    public class FtpTransferProgressEventArgs : EventArgs
    {
        public FtpTransferProgressEventArgs(string localPath, string remotePath, long bytesTransferred)
        {
            LocalPath = localPath;
            RemotePath = remotePath;
            BytesTransferred = bytesTransferred;
        }

        /// <summary>
        /// The local file, when the transfer writes to a file stream; null otherwise.
        /// </summary>
        public string LocalPath { get; }

        public string RemotePath { get; }

        public long BytesTransferred { get; }
    }
}
