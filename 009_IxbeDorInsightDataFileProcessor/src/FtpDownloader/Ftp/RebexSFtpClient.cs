/*
 * SFTP implementation over Rebex's Sftp session that mirrors the FTP client. It connects and logs
 * in with no TLS or transfer-type step, forwards progress events, lists only files, and maps the
 * base class's download, event and abort hooks onto the session.
 */
using System.Collections.Generic;
using Rebex.IO;
using Rebex.Legacy;
using Rebex.Net;
using System;
using System.IO;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader.Ftp
{
    internal sealed class RebexSFtpClient : FtpClient<Sftp, SftpException>
    {
        /// <summary>
        /// Only the general timeout is set, falling back to 30000 without settings; no passive-mode
        /// or abort-timeout settings are applied here.
        /// </summary>
        public RebexSFtpClient(DownloadTask task, ICancellable cancellable, DataAccessManager dataAccessManager) : base(new Sftp() { Timeout = (dataAccessManager != null && dataAccessManager.DataLoaderSettings != null) ? dataAccessManager.DataLoaderSettings.FtpDownloaderService.FtpClientTimeout : 30000 }, task, cancellable, dataAccessManager)
        {
            Client.TransferProgress += OnSftpTransferProgress;
        }
        
        private void OnSftpTransferProgress(object sender, SftpTransferProgressEventArgs e)
        {
            OnDownloadProgress?.Invoke(e.LocalPath, e.RemotePath, e.BytesTransferred);
        }

        public override IEnumerable<FtpListItem> GetList()
        {
            var items = Client.GetList();
            var result = new List<FtpListItem>(items.Count);
            foreach (var item in items)
            {
                if (item.IsFile)
                    result.Add(new FtpListItem(item.Name, item.Size, item.Modified));
            }

            return result;
        }

        protected override void SetupConnection()
        {
            Client.Connect(Task.Host, Task.Port);
            // Checked between connect and login, so cancellation stops before credentials are
            // sent.
            this.ThrowIfCancelled();
            Client.Login(Task.UserName, Task.Password);
        }

        protected override void ChangeDirectory(string directory)
        {
            Client.ChangeDirectory(directory);
        }

        protected override IAsyncResult BeginDownload(string fileName, Stream output)
        {
            return Client.BeginGetFile(fileName, output, null, null);
        }

        protected override long EndDownload(IAsyncResult asyncResult)
        {
            return Client.EndGetFile(asyncResult);
        }

        protected override Delegate AddHandler(Action<string> action)
        {
            // Returns the wrapped delegate, so the same instance can be removed later.
            SftpCommandSentEventHandler handler = (sender, e) => action(e.Command);
            Client.CommandSent += handler;
            return handler;
        }

        protected override void RemoveHandler(Delegate handler)
        {
            Client.CommandSent -= (SftpCommandSentEventHandler) handler;
        }

        protected override void Abort()
        {
            // Stops the running transfer with AbortTransfer when DoAsync sees cancellation.
            Client.AbortTransfer();
        }

        protected override bool IsAborted(SftpException ex)
        {
            // Identifies an SFTP exception caused by that abort.
            return ex.Status == SftpExceptionStatus.OperationAborted;
        }
    }
}
