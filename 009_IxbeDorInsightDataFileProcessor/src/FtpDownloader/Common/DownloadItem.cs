/*
 * Describes one remote file to download: the owning task, the file name and size, and the Uri the
 * task builds for that file.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common
{
    [DebuggerDisplay("{_task.Title}: {File} -> {_task.LocalFolder}")]
    public sealed class DownloadItem
    {
        public DownloadItem(DownloadTask task, string file, long size)
        {
            Task = task;
            File = file;
            FileSize = size;
            // The Uri is computed once here, from the task's settings at the moment the item is
            // created.
            Uri = task.CreateUri(File);
        }

        public DownloadTask Task { get; private set; }
        
        public string File { get; private set; }
        
        public long FileSize { get; private set; }
        
        public Uri Uri { get; private set; }

        public override string ToString() => $"[{Task.Title}]: \"{Uri}\"";
    }
}
