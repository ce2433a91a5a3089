// Stand-in for Rebex.Legacy.SftpTransferProgressEventArgs and its handler (paid Rebex.Sftp): bytes
// moved so far by a running transfer.
using System;

namespace Rebex.Legacy
{
    public delegate void SftpTransferProgressEventHandler(object sender, SftpTransferProgressEventArgs e);

    public class SftpTransferProgressEventArgs : EventArgs
    {
        public SftpTransferProgressEventArgs(string localPath, string remotePath, long bytesTransferred)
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
