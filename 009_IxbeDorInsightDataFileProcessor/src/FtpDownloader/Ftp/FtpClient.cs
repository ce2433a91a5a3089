/*
 * Protocol-neutral downloader abstraction and its factory. Create picks the SFTP or FTP
 * implementation from the task's server type, connects and logs in, then moves into the task's
 * remote folder one segment at a time, so the returned client is ready for GetList and Download.
 * Cancellation is delegated to the ICancellable passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common;
using IxbeDor.Insight.DataDefs.FileProcessor;
using Rebex.Net;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader.Ftp
{
    /// <summary>
    /// One remote file entry as returned by GetList: name, size and modification time.
    /// </summary>
    public struct FtpListItem
    {
        public readonly string Name;
        public readonly long Size;
        public readonly DateTime Modified;

        public FtpListItem(string name, long size, DateTime modified) => (Name, Size, Modified) = (name, size, modified);
    }

    public abstract class FtpClient : ICancellable, IDisposable
    {
        public delegate void DownloadProgressCallback(string localPath, string remotePath, long bytesTransferred);

        /// <summary>
        /// Optional callback; implementations forward the library's transfer-progress events here
        /// with the local path, the remote path and the bytes transferred so far.
        /// </summary>
        public DownloadProgressCallback OnDownloadProgress;

        protected readonly DownloadTask Task;
        protected readonly ICancellable Cancellable;
        
        protected abstract void SetupConnection();

        protected abstract void ChangeDirectory(string directory);

        public abstract void Dispose();

        public abstract IEnumerable<FtpListItem> GetList();

        public abstract long Download(string name, Stream output);

        #region Shared

        private static readonly char[] DirectorySeparators = {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar};

        protected FtpClient(DownloadTask task, ICancellable cancellable)
        {
            Task = task;
            this.Cancellable = cancellable;
        }

        protected void SetCurrentDirectory()
        {
            if (string.IsNullOrWhiteSpace(Task.RemoteFolder))
                return;

            // Both slash kinds separate segments and empty pieces are dropped, so "/in//daily/"
            // changes into "in" and then "daily", starting from the login directory.
            var folders = Task.RemoteFolder.Split(DirectorySeparators, StringSplitOptions.RemoveEmptyEntries);
            foreach (var folder in folders)
            {
                // Checked before each change, so a cancelled task stops between directory steps.
                this.ThrowIfCancelled();
                ChangeDirectory(folder);
            }
        }

        #endregion

        #region ICancellable

        public bool IsCancelled => this.Cancellable.IsCancelled;
        public WaitHandle CancelWaitHandle => this.Cancellable.CancelWaitHandle;

        #endregion

        #region Factory

        public static FtpClient Create(DownloadTask task, ICancellable cancellable, DataAccessManager dataAccessManager)
        {
            // Every server type other than SFtp uses the FTP/FTPS client.
            FtpClient client = task.ServerType == ServerType.SFtp
                ? (FtpClient)new RebexSFtpClient(task, cancellable, dataAccessManager)
                : new RebexFtpClient(task, cancellable, dataAccessManager);
            
            // Directories can only be changed after connecting and logging in; an exception from
            // either step propagates and no client is returned.
            client.SetupConnection();
            client.SetCurrentDirectory();

            return client;
        }

        #endregion
    }
}
