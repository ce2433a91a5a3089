/*
 * FTP and FTPS implementation over Rebex's Ftp session. The constructor sets the timeouts and
 * passive mode. SetupConnection connects (over TLS when the task enables SSL), logs in and picks
 * the transfer type. The remaining overrides map the base class's listing, download, event and
 * abort hooks directly onto the session. Certificate rejection reasons found during the TLS
 * handshake are written to the task log.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common;
using IxbeDor.Insight.DataDefs.FileProcessor;
using Rebex.Net;
using System;
using Rebex.IO;
using System.IO;
using Rebex.Legacy;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader.Ftp
{
    internal sealed class RebexFtpClient : FtpClient<Rebex.Net.Ftp,FtpException>
    {
        /// <summary>
        /// Both timeouts fall back to 30000 when no manager or loader settings are supplied;
        /// passive mode comes from the task.
        /// </summary>
        public RebexFtpClient(DownloadTask task, ICancellable cancellable, DataAccessManager dataAccessManager) : base(new Rebex.Net.Ftp()
        {
            AbortTimeout = (dataAccessManager != null && dataAccessManager.DataLoaderSettings != null) ? dataAccessManager.DataLoaderSettings.FtpDownloaderService.FtpClientAbortTimeout : 30000,
            Timeout = (dataAccessManager != null && dataAccessManager.DataLoaderSettings != null) ? dataAccessManager.DataLoaderSettings.FtpDownloaderService.FtpClientTimeout : 30000,
            Passive = task.PassiveMode,
        }, task, cancellable, dataAccessManager)
        {
            // Library progress events are forwarded to OnDownloadProgress for the lifetime of the
            // session.
            Client.TransferProgress += OnFtpTransferProgress;
        }
        
        public override IEnumerable<FtpListItem> GetList()
        {
            var items = Client.GetList();
            var result = new List<FtpListItem>(items.Count);
            foreach (var item in items)
            {
                // Entries that aren't files, such as directories, are left out of the result.
                if (item.IsFile)
                    result.Add(new FtpListItem(item.Name, item.Size, item.Modified));
            }

            return result;
        }

        private void OnFtpTransferProgress(object sender, FtpTransferProgressEventArgs e)
        {
            OnDownloadProgress?.Invoke(e.LocalPath, e.RemotePath, e.BytesTransferred);
        }

        protected override void SetupConnection()
        {
            if (Task.EnableSsl)
            {
                // A new verifier for each connection collects the reasons a certificate was
                // rejected.
                var verifier = new CertificateVerifier();
                var parameters = new TlsParameters()
                {
                    CommonName = Task.Host, 
                    CertificateVerifier = verifier, 
                };
                // Explicit starts in plain text and upgrades to TLS; any other SslType uses
                // implicit TLS from the start.
                var security = Task.SslType == SslType.Explicit ? FtpSecurity.Explicit : FtpSecurity.Implicit;

                try
                {
                    Client.Connect(Task.Host, Task.Port, parameters, security);
                }
                finally
                {
                    // Runs whether or not Connect threw, so rejection reasons are logged before a
                    // connection exception propagates; without a DataAccessManager they are not
                    // logged.
                    if (verifier.Errors.Any() && this.DataAccessManager != null)
                    {
                        var taskRunner = new TaskRunner(this.DataAccessManager);
                        foreach (var error in verifier.Errors)
                        {
                            taskRunner.Log(TaskLogEventType.Error, this.Task, error);
                        }                    
                    }
                }
            }
            else
            {
                Client.Connect(Task.Host, Task.Port);
            }

            // Checked between connect and login, so a task cancelled during connect stops before
            // credentials are sent.
            this.ThrowIfCancelled();
            Client.Login(Task.UserName, Task.Password);
            // Ascii selects ASCII mode; every other transfer type uses binary.
            Client.TransferType = Task.TransferType == TransferType.Ascii
                ? FtpTransferType.Ascii : FtpTransferType.Binary;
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
           // Wraps the protocol-neutral action in the library's delegate type and returns that
           // same instance, so RemoveHandler can unsubscribe it.
           FtpCommandSentEventHandler handler = (sender, e) => action(e.Command);
            Client.CommandSent += handler;
            return handler;
        }

        protected override void RemoveHandler(Delegate handler)
        {
            Client.CommandSent -= (FtpCommandSentEventHandler) handler;
        }

        protected override void Abort()
        {
            // DoAsync calls this when cancellation wins the wait, to interrupt the running
            // transfer.
            Client.Abort();
        }

        protected override bool IsAborted(FtpException ex)
        {
            // Identifies an FTP exception caused by the abort.
            return ex.Status == FtpExceptionStatus.OperationAborted;
        }
    }
}
