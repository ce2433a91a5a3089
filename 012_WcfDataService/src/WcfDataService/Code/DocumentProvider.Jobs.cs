using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataFileProcessor.Common;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader;
using IxbeDor.Insight.DataFileProcessor.ParsingEngine;
using IxbeDor.Insight.DataFileProcessor.ParsingEntities;

namespace WcfDataService.Code
{
    /// <summary>
    /// File processor jobs, batches, tasks and parsing templates of a project: the forms with a
    /// DataAccessManager work on it, the forms without one on the FileProcessorManager's managers
    /// of the running call; the forms with only a data connection on the open project that has it.
    /// </summary>
    public partial class DocumentProvider
    {
        /// <summary>
        /// A data access manager of the open project whose data database is the connection.
        /// </summary>
        private DataAccessManager GetDataAccessManager(ConnectionInformation dataConnection)
        {
            var holder = _holders.Values.FirstOrDefault(h => ReferenceEquals(h.Project.DataConnection, dataConnection))
                ?? _holders.Values.FirstOrDefault(h => h.Project.DataConnection != null
                    && h.Project.DataConnection.ConnectionString == dataConnection.ConnectionString);
            if (holder == null)
            {
                throw new Exception("No open project has this data connection.");
            }
            return new DataAccessManager(dataConnection, holder.Work, holder.Project, false);
        }

        /// <summary>
        /// Saves the job (and its files) as a new job of the data database; answers its new id.
        /// jobId is the id the client held for it (0 for a job not saved yet).
        /// </summary>
        public long SaveJob(ConnectionInformation dataConnection, JobDS job, long jobId)
        {
            DataAccessManager.SaveJob(dataConnection, job);
            return job.JobId;
        }

        public JobDS SelectJob(ConnectionInformation dataConnection, long jobId)
        {
            return GetDataAccessManager(dataConnection).SelectJob(dataConnection, jobId);
        }

        public void DeleteJob(ConnectionInformation dataConnection, long jobId, bool isDeleteLoadedData)
        {
            var context = GetDataAccessManager(dataConnection);
            DeleteJob(context, dataConnection, jobId, isDeleteLoadedData, isDeleteLoadedData ? context.GetStagingConnection() : null);
        }

        public void DeleteJob(DataAccessManager context, ConnectionInformation dataConnection, long jobId, bool isDeleteLoadedData, ConnectionInformation loadedDbConnection)
        {
            context.DeleteJob(dataConnection, jobId, isDeleteLoadedData, loadedDbConnection);
        }

        public void SetJobStatus(ConnectionInformation dataConnection, long jobId, ExecutionStatus status)
        {
            DataAccessManager.SetJobStatus(dataConnection, jobId, status);
        }

        /// <summary>
        /// A new job of the batch with one file for each file its file masks match now.
        /// </summary>
        public JobDS GetJobForBatch(BatchDS batch)
        {
            var job = new JobDS(batch);
            foreach (var batchFile in batch.BatchFileList)
            {
                foreach (var file in BatchManager.GetFiles(batchFile, FileProcessorManager.FileAccessManager))
                {
                    job.AddFile(new JobFileDS(batchFile, file));
                }
            }
            return job;
        }

        /// <summary>
        /// Runs the batch: a job for each matched file; answers the ids of the jobs run.
        /// </summary>
        public IEnumerable<long> RunBatch(Guid batchId)
        {
            return BatchManager.Parse(batchId, FileProcessorManager.DataAccessManager, FileProcessorManager.FileAccessManager);
        }

        /// <summary>
        /// Runs the saved job again.
        /// </summary>
        public void RunJob(DataAccessManager context, FileAccessManager fileAccessManager, long jobId)
        {
            BatchManager.Parse(jobId, context, fileAccessManager);
        }

        public void RunTask(Guid taskId)
        {
            new TaskRunner(FileProcessorManager.DataAccessManager).Run(taskId);
        }

        public MultiSortingList<JobDetails> GetJobList(ExecutionStatus[] statuses, DateTime? executedFrom, DateTime? executedTo)
        {
            return GetJobList(FileProcessorManager.DataAccessManager, statuses, executedFrom, executedTo);
        }

        public MultiSortingList<JobDetails> GetJobList(DataAccessManager context, ExecutionStatus[] statuses, DateTime? executedFrom, DateTime? executedTo)
        {
            return context.GetJobList(statuses, executedFrom, executedTo);
        }

        public JobLogDS GetJobLog(long jobId, long fromId, long fromErrorId)
        {
            return GetJobLog(FileProcessorManager.DataAccessManager, jobId, fromId, fromErrorId);
        }

        /// <summary>
        /// The job's status (Pending until it runs) and the parsing log and error entries after fromId / fromErrorId
        /// (log entries first); LastLogId / LastErrorId are the ids to ask from next time.
        /// </summary>
        public JobLogDS GetJobLog(DataAccessManager context, long jobId, long fromId, long fromErrorId)
        {
            long lastLogId;
            long lastErrorId;
            var messages = context.GetJobLog(jobId, out lastLogId, fromId);
            messages.AddRange(context.GetJobErrors(jobId, int.MaxValue, out lastErrorId, fromErrorId));
            var job = context.GetJobList(null, null, null).FirstOrDefault(details => details.JobId == jobId);
            return new JobLogDS(jobId)
            {
                Messages = messages,
                Status = job != null ? job.Status : ExecutionStatus.Pending,
                LastLogId = lastLogId,
                LastErrorId = lastErrorId
            };
        }

        /// <summary>
        /// The first count errors of the job, one a line.
        /// </summary>
        public string GetJobErrors(long jobId, int count)
        {
            long lastId;
            return String.Join(Environment.NewLine,
                FileProcessorManager.DataAccessManager.GetJobErrors(jobId, count, out lastId).Select(item => item.Message));
        }

        public ParsedJobFile[] GetParsedFileList(Guid batchId)
        {
            return FileProcessorManager.DataAccessManager.GetParsedFileList(batchId);
        }

        /// <summary>
        /// The preview of the template's sample file.
        /// </summary>
        public PreviewTemplateDS PreviewTemplateFile(DataAccessManager context, FileAccessManager fileAccessManager, ParsingTemplateDS templateDs)
        {
            return PreviewManager.CreateForSampleFile(templateDs, context, fileAccessManager).Preview;
        }

        /// <summary>
        /// Stores the uploaded file as a template sample file of the project; answers its name and length.
        /// </summary>
        public RemoteFileInfo UploadTemplateFile(RemoteFileInfo fileInfo)
        {
            var path = FileProcessorManager.FileAccessManager.GetTemplateFileName(Path.GetFileName(fileInfo.FileName));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path))
            {
                fileInfo.FileByteStream.CopyTo(file);
            }
            return new RemoteFileInfo
            {
                Token = fileInfo.Token,
                FileName = Path.GetFileName(path),
                Length = new FileInfo(path).Length
            };
        }

        /// <summary>
        /// Deletes the sample file of the template.
        /// </summary>
        public void RemoveTemplateFile(Guid templateId)
        {
            var template = FileProcessorManager.DataAccessManager.GetTemplate(templateId);
            if (template == null || String.IsNullOrEmpty(template.SampleFileToParse))
            {
                return;
            }
            var path = FileProcessorManager.FileAccessManager.GetTemplateFileName(template.SampleFileToParse);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The lines of the template's sample file from currentLine on (as many as the template
        /// editor's preview shows).
        /// </summary>
        public string LoadTextFromPosition(int currentLine, ParsingTemplateDS templateDs)
        {
            var path = FileProcessorManager.FileAccessManager.GetTemplateFileName(templateDs.SampleFileToParse);
            var settings = FileProcessorManager.DataAccessManager.DataLoaderSettings;
            var count = settings != null ? settings.TemplateEditor.PreviewStringCount : 100;
            return String.Join(Environment.NewLine, File.ReadLines(path).Skip(Math.Max(0, currentLine)).Take(count));
        }

        public ParsedRecord ParseTemplateRecord(RecordDS record, string input)
        {
            return RecordParser.Parse(record, input, 0, true);
        }

        public IEnumerable<ItemInfo> GetDirectoryItems(ComponentToken token, string directory, bool includeFiles)
        {
            return GetDirectoryItems(token, directory, includeFiles, null, EStorageContainerType.FileProcessorBatchFile);
        }

        /// <summary>
        /// Folders (and with includeFiles the files, of the extensions when given) in the
        /// directory of the container.
        /// </summary>
        public IEnumerable<ItemInfo> GetDirectoryItems(ComponentToken token, string directory, bool includeFiles, string[] ext, EStorageContainerType container)
        {
            IFilePathSettings settings = ((dynamic)_provider).GetFilePathSettings(token);
            var items = new FileStorageManager(settings, container).GetDirectoryItem(directory, settings.AllowFullPath);
            return items.Where(item => item.ItemType == (int)ENIOSMasterDetailDataNodeTypes.Directory
                || includeFiles && (ext == null || ext.Length == 0
                    || ext.Any(e => String.Equals(e.TrimStart('.', '*'), item.Ext, StringComparison.OrdinalIgnoreCase)))).ToList();
        }
    }
}
