/*
 * Runs one stored download task. It loads the task and its server record, resolves the server's
 * keyring path, lists the remote files, keeps those matching the task's masks and skips files
 * already recorded as downloaded unless re-download is requested. Each chosen file goes to a temp
 * file and is decrypted with GPG when the task has a pass phrase. It is then unzipped into the
 * output folder or copied there whole. Progress updates reach the right log row through a static
 * map from temp path to log record id. Cancellation surfaces as OperationCanceledException and is
 * logged in Run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Ftp;
using log4net;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader
{
    /// <summary>
    /// Downloads data and converts it, if required, using a GPG utility
    /// </summary>
    public class TaskRunner
    {
        private readonly DataAccessManager _dataAccessManager;
        private readonly string _gpgPath;
        private readonly string _gpgHome;
        private readonly FileStorageManager _fileStorageManager;
        /// <summary>
        /// Read from the loader settings on every access and used as the buffer length for the
        /// final file copy.
        /// </summary>
        private int WriteBufferLength => _dataAccessManager.DataLoaderSettings.FtpDownloaderService.WriteBufferLength;

        /// <summary>
        /// Creates an instance of the TaskRunner and initializes it
        /// </summary>
        public TaskRunner(DataAccessManager dataAccessManager)
        {
            _dataAccessManager = dataAccessManager;
            // The GPG executable path and home folder are read once, when the runner is built, and
            // handed to every GpgClient it creates.
            _gpgPath = GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("Insight.DataFileProcessor.GPGPath");
            _gpgHome = GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("Insight.DataFileProcessor.GPGHome");
            // Resolves keyring references stored on server records into usable paths inside the
            // FTPSecretKey storage container.
            _fileStorageManager= new FileStorageManager(_dataAccessManager.GetFilePathSettings(),EStorageContainerType.FTPSecretKey);
        }

        /// <summary>
        /// Runs the specified download task.
        /// </summary>
        public void Run(Guid taskId)
        {
            TaskDS ftpTask =
                _dataAccessManager.Get<TaskDS>(taskId);
            // The server is attached before DownloadTask is built, so the task and the FTP client
            // see the server settings.
            ftpTask.Server = _dataAccessManager.Get<ServerDS>(ftpTask.ServerId);

            // Only a non-empty keyring reference is resolved, and the resolved path replaces the
            // stored value on the loaded server object.
            if(!string.IsNullOrEmpty(ftpTask.Server.SecretKeyringPath))
                ftpTask.Server.SecretKeyringPath=_fileStorageManager.GetPathForConnectionString(ftpTask.Server.SecretKeyringPath);

            DownloadTask task = new DownloadTask(ftpTask);

            try
            {
                // Only cancellation is handled here; any other exception from Download propagates
                // out of Run.
                Download(task, ftpTask);
            }
            catch (OperationCanceledException)
            {
                Log(TaskLogEventType.Cancelled, task);
            }

        }

        /// <summary>
        /// Guards LogRecordId, which is static and therefore shared by every TaskRunner instance.
        /// </summary>
        private static readonly object Lock = new object();
        private static readonly ILog _log = LogManager.GetLogger(typeof(TaskRunner));

        #region Download

        /// <summary>
        /// Extensions treated as ordinary files rather than archives. A downloaded file whose
        /// extension ends with none of these is tried as a zip first.
        /// </summary>
        private static readonly string[] Documents =
        {
            "docx", "docm", "dotm", "dotx",
            "xlsx", "xlsm", "xltm", "xltx", "xlsb", "xlam",
            "pptx", "pptm", "potm", "potx", "ppam", "ppsx", "ppsm", "sldx", "sldm", "thmx",
            "txt", "gpg"
        };

        /// <summary>
        /// Maps a temp download path to the log record created for that download, so progress
        /// callbacks can update that same row.
        /// </summary>
        private static readonly Dictionary<string, int> LogRecordId = new Dictionary<string, int>();

        private void Download(DownloadTask task, TaskDS ftpTask)
        {
            FtpClient ftp = FtpClient.Create(task, new Cancellation(), _dataAccessManager);
            ftp.ThrowIfCancelled();

            Log(TaskLogEventType.Started, task, task.Title);

            IEnumerable<FtpListItem> items = ftp.GetList();
            // A file is processed only if at least one mask matches its name; with an empty mask
            // array nothing is downloaded.
            string[] masks = task.GetMasks();

            string folder = GetOutputFolder(_dataAccessManager, task.LocalFolder);
            if (!Directory.Exists(folder))
            {
                ftp.ThrowIfCancelled();

                Log(TaskLogEventType.Information, task, $"Creating directory \"{folder}\"");
                Directory.CreateDirectory(folder);
            }

            foreach (FtpListItem item in items)
            {

                if (!masks.Any(m => FileMask.IsMatches(m, item.Name)))
                    continue;
                DownloadItem queueItem = new DownloadItem(task, item.Name, item.Size);
                // A default DateTime means no earlier download matches this URI, size and modified
                // time. Any other value is the last download date.
                var LastDownloadDate =
                    _dataAccessManager.HasBeenDownloaded(queueItem.Uri.ToString(), item.Size, item.Modified);
                if (LastDownloadDate != default(DateTime) && !ftpTask.DownloadAgain)
                {
                    Log(TaskLogEventType.Information, queueItem, $"this file has already been downloaded ({LastDownloadDate:o})", item.Modified.ToString("o"));
                    continue;
                }

                string download = Path.GetTempFileName();
                // decrypted starts as the raw download, so the later steps read the download
                // directly when no pass phrase is set; cleanup deletes it separately only once it
                // points to its own temp file.
                string decrypted = download;
                try
                {
                    ftp.ThrowIfCancelled();

                    string details = $"expected file size: {queueItem.FileSize} bytes" +
                                     $"\ndownload to \"{download}\"";
                    int logRecordId = Log(TaskLogEventType.Information, queueItem, "Started download", details);
                    // The id is registered before the transfer starts, so the first progress
                    // callback can already find its row; it is removed right after the transfer.
                    lock (Lock)
                        LogRecordId[download] = logRecordId;
                    Stopwatch downloadStopwatch = Stopwatch.StartNew();
                    ftp.OnDownloadProgress = OnDownloadProgress;
                    long downloaded;
                    using (FileStream output = new FileStream(download, FileMode.Create))
                    {
                        downloaded = ftp.Download(queueItem.File, output);
                    }

                    ftp.OnDownloadProgress = null;
                    lock (Lock)
                        LogRecordId.Remove(download);
                    downloadStopwatch.Stop();

                    Stopwatch convertStopwatch = Stopwatch.StartNew();
                    // A non-empty pass phrase triggers decryption into a second temp file, and the
                    // log row's details are extended with that path.
                    if (!string.IsNullOrEmpty(queueItem.Task.PassPhrase))
                    {
                        ftp.ThrowIfCancelled();

                        decrypted = Path.GetTempFileName();
                        details += $"\ndecrypt to {decrypted}";
                        Log(logRecordId, TaskLogEventType.Information, "Decrypting", details);
                        GpgClient gpg = GpgClient.Create(_dataAccessManager.DataLoaderSettings.FtpDownloaderService, _gpgPath, _gpgHome);
                        gpg.Decrypt(download, decrypted, queueItem.Task.PassPhrase,queueItem.Task.SecretKeyringPath, ftp);
                    }

                    string ext = Path.GetExtension(queueItem.File).ToLower();
                    // Example: "data.ZIP" gives ".zip", which matches no document extension, so it
                    // is tried as an archive; "report.xlsx" is copied as is. A name without an
                    // extension also counts as a zip candidate.
                    bool zip = Documents.All(e => !ext.EndsWith(e));

                    if (zip)
                    {
                        try
                        {
                            using (FileStream archive = File.OpenRead(decrypted))
                            using (ZipArchive z = new ZipArchive(archive, ZipArchiveMode.Read))
                            {
                                foreach (ZipArchiveEntry entry in z.Entries)
                                {
                                    // Only the entry's file name is kept, with invalid characters
                                    // replaced. Entries from different archive folders are
                                    // flattened into one folder, and a later entry overwrites an
                                    // earlier one with the same name.
                                    string name = Path.Combine(folder, GetSystemAlowedName(Path.GetFileName(entry.FullName)));
                                    Log(TaskLogEventType.Information, queueItem, $"Unzipping{(File.Exists(name) ? " & overwriting" : "")} \"{name}\"");
                                    string directoryName = Path.GetDirectoryName(name);
                                    try
                                    {
                                        if (!Directory.Exists(directoryName))
                                        {
                                            Directory.CreateDirectory(directoryName);
                                        }

                                        entry.ExtractToFile(name, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure on one entry is logged, and extraction moves
                                        // on to the next entry.
                                        Log(queueItem, ex);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // not a zip file after all
                            zip = false;
                        }
                    }

                    if (!zip)
                    {
                        ftp.ThrowIfCancelled();

                        // The target uses the remote file's name without the character replacement
                        // applied to archive entries.
                        string outputPath = Path.Combine(folder, Path.GetFileName(queueItem.File));
                        Log(logRecordId, TaskLogEventType.Information, $"{(File.Exists(outputPath) ? "Overwriting" : "Copying to")} \"{outputPath}\"", null);
                        using (FileStream output = new FileStream(decrypted, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            output.CopyTo(outputPath, ftp, WriteBufferLength);
                        }
                    }

                    convertStopwatch.Stop();
                    // Completes the row opened by "Started download", adding timings and the
                    // remote modified time in round-trip format.
                    Log(logRecordId, TaskLogEventType.Completed, $"downloaded {downloaded} bytes in {downloadStopwatch.Elapsed}" + $", processed in {convertStopwatch.Elapsed}", item.Modified.ToString("o"));
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so it stops the whole loop and reaches Run; any
                    // other failure is logged and the loop continues with the next file.
                    throw;
                }
                catch (Exception ex)
                {
                    Log(queueItem, ex);
                }
                finally
                {
                    // Temp files are removed whether the file succeeded or not, and the progress
                    // handler is cleared again in case an exception skipped the earlier reset.
                    Cleanup(queueItem, download);
                    if (decrypted != download)
                        Cleanup(queueItem, decrypted);
                    ftp.OnDownloadProgress = null;
                }
            }

            // Reached only when the loop ends without cancellation.
            Log(TaskLogEventType.Completed, task, task.Title);
        }

        private string GetOutputFolder(DataAccessManager dataAccessManager, string folder)
        {
            FileAccessManager fileAccessManager = new FileAccessManager(dataAccessManager.GetFilePathSettings());
            return fileAccessManager.GetDownloadFolder(folder);

        }

        /// <summary>
        /// Deletion failures are logged rather than thrown, so cleanup in the finally block does
        /// not replace the original outcome.
        /// </summary>
        private void Cleanup(DownloadItem item, string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                Log(item, ex);
            }
        }

        private void OnDownloadProgress(string localPath, string remotePath, long bytesTransferred)
        {
            int logRecordId;
            lock (Lock)
            {
                // Zero or negative counts, and paths with no registered record (for example after
                // the transfer finished), are ignored.
                if (bytesTransferred <= 0 || !LogRecordId.ContainsKey(localPath))
                    return;
                logRecordId = LogRecordId[localPath];
            }

            // The database update happens outside the lock, so a slow write does not block other
            // users of LogRecordId.
            LogDownloadProgress(logRecordId, bytesTransferred);
        }

        private void LogDownloadProgress(int logRecordId, long bytesTransferred)
        {
            _dataAccessManager.UpdateTaskLog(logRecordId, TaskLogEventType.Information, $"{bytesTransferred} bytes downloaded", null);
        }

        private void Log(int logRecordId, TaskLogEventType status, string message, string details)
        {
            _dataAccessManager.UpdateTaskLog(logRecordId, status, message, details);
        }

        /// <summary>
        /// Writes a database task log row when src is a DownloadItem (whose Task is used) or a
        /// DownloadTask. It always writes a log4net line. For an exception msg, the message is the
        /// exception's Message and the details default to its full text. The return value is the
        /// saved row's id, or -1 when there is no task or the save failed.
        /// </summary>
        public int Log(TaskLogEventType eventType, object src, object msg = null, string format = null, params object[] args)
        {
            DownloadItem item = src as DownloadItem;
            DownloadTask task = item != null ? item.Task : src as DownloadTask;

            string message;
            Exception ex = null;
            if (format != null)
                format = string.Format(format, args);
            if (msg is Exception merged)
            {
                ex = merged;
                message = ex.Message;
                if (format == null)
                    format = ex.ToString();
            }
            else
            {
                message = msg == null ? null : msg.ToString();
            }
            int logRecordId = -1;



            if (task != null)
            {
                TaskLog entry = new TaskLog()
                {
                    Task = new TaskDS()
                    {
                        Id = task.TaskId
                    },
                    TargetFolder = task.LocalFolder,
                    EventType = eventType,
                    Message = message,
                    Details = format,
                    Created = DateTime.Now
                };
                if (item != null)
                {
                    entry.SourceFile = item.Uri;
                    entry.SourceSize = item.FileSize;
                }
                try
                {
                    // A database failure is only reported to log4net; logRecordId stays -1, and
                    // callers pass that to later updates.
                    logRecordId = _dataAccessManager.SaveTaskLog(entry, task.Host);
                }
                catch (Exception logEx)
                {
                    _log.Error("Failed to log to db", logEx);
                }
            }

            try
            {
                StringBuilder log = new StringBuilder();
                if (task != null)
                {
                    // Example line: 3f2c… "Nightly feed" [Started] "in/a.zip": Started download
                    // (details), with the task id first and the title in quotes.
                    log.AppendFormat("{1} \"{0}\" [{2}]", task.Title, task.TaskId, eventType);
                }
                else if (src != null)
                {
                    log.AppendFormat("Source \"{0}\"", src);
                }

                if (item != null)
                {
                    log.AppendFormat(" \"{0}\"", item.File);
                }

                // With an exception the short message is left out, because log4net writes the
                // exception itself.
                if (ex == null && !string.IsNullOrWhiteSpace(message))
                {
                    log.AppendFormat(": {0}", message);
                }

                if (format != null)
                {
                    log.AppendFormat(" ({0})", format);
                }

                message = log.ToString();

                if (ex != null)
                    _log.Error(message, ex);
                else if (eventType == TaskLogEventType.Error)
                    _log.Error(message);
                else
                    _log.Info(message);

            }
            catch (Exception logGenerEx)
            {
                _log.Error("Can`t construct log message", logGenerEx);
            }

            return logRecordId;
        }

        private void Log(DownloadItem item, Exception exception)
        {
            Log(TaskLogEventType.Error, item, exception);
        }

        /// <summary>
        /// Replaces every character invalid in file names with '_', except the two path separators.
        /// It is applied to the result of GetFileName, so separators are already gone. Example on
        /// Windows: "a:b?.csv" becomes "a_b_.csv".
        /// </summary>
        private string GetSystemAlowedName(string name)
        {
            return System.IO.Path.GetInvalidFileNameChars().Where(c => c != '\\' && c != '/').Aggregate(name, (current, c) => current.Replace(c.ToString(), "_"));
        }

        #endregion
    }
}
