/*
 * Turns a batch's file masks into parsing jobs and runs them, or reruns one stored job. Both
 * static Parse overloads load the batch, build an instance and call Run. The batch overload passes
 * null, so Run first lists files per mask with GetFiles, makes one job per file and saves them
 * all; the job overload runs the given job as it is. Run then handles each job file in one of two
 * ways: from disk through ParsingManager, or by copying table data from an earlier job file in
 * ParseFromParsedFile. After that it stores file and job statuses, can zip and delete the source
 * files, and stops early on errors when the batch asks for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage.DataAccess;
using IxbeDor.Insight.Storage.ExternalData;
using IxbeDor.Insight.DataDefs.FileProcessor;


namespace IxbeDor.Insight.DataFileProcessor.ParsingEngine
{
    public class BatchManager
    {
        /// <summary>
        /// Returns the ids of the jobs that were run, or an empty array when the batch is skipped.
        /// All work is done before the call returns, because Run builds an array rather than
        /// yielding.
        /// </summary>
        public static IEnumerable<long> Parse(Guid batchId, DataAccessManager dataAccessManager, FileAccessManager fileAccessManager)
        {
            BatchManager batchManager = new BatchManager(batchId, new DirectDataAccessService(), dataAccessManager, fileAccessManager);
            return batchManager.Run(null);
        }

        /// <summary>
        /// Shared empty result that Run returns whenever a batch is skipped before any job is
        /// saved.
        /// </summary>
        private readonly long[] _emptyJobIdList = new long[] { };

        /// <summary>
        /// Reruns a stored job under its own batch's settings; the id list that Run returns is not
        /// passed on.
        /// </summary>
        public static void Parse(long jobId, DataAccessManager dataAccessManager, FileAccessManager fileAccessManager)
        {
            var job = dataAccessManager.SelectJob(jobId);

            BatchManager batchManager = new BatchManager(job.BatchId, new DirectDataAccessService(), dataAccessManager, fileAccessManager);
            batchManager.Run(job);
        }

        /// <summary>
        /// The batch is loaded once here, and its settings (masks, stop-on-error, postprocessing)
        /// govern the whole run. The provider is only handed on to CopyTableInformation.
        /// </summary>
        private BatchManager(Guid batchId, IConnectionTestProvider provider, DataAccessManager dataAccessManager, FileAccessManager fileAccessManager)
        {
            _provider = provider;
            _batch = dataAccessManager.SelectBatch(batchId);
            _dataAccessManager = dataAccessManager;
            _fileAccessManager = fileAccessManager;
            _parsingLogger = new ParsingLogger(dataAccessManager);
        }

        private readonly BatchDS _batch;

        private readonly IConnectionTestProvider _provider;
        private readonly DataAccessManager _dataAccessManager;
        private readonly ParsingLogger _parsingLogger;
        /// <summary>
        /// Resolves the mask through GetFileParserRealFileName, splits it into a directory and a
        /// file pattern, and lists the matching files of that directory only, oldest LastWriteTime
        /// first. For a resolved mask C:\in\sales*.csv, the files in C:\in that match sales*.csv
        /// are returned. A blank mask, a mask with no directory part or a missing directory gives
        /// an empty list.
        /// </summary>
        private readonly FileAccessManager _fileAccessManager; public static List<string> GetFiles(BatchFileDS batchFile, FileAccessManager fileAccessManager)
        {
            var fileNameMask = fileAccessManager.GetFileParserRealFileName(batchFile.FileMask);
            var files = new List<string>();
            if (string.IsNullOrWhiteSpace(fileNameMask))
                return files;

            var directoryPath = Path.GetDirectoryName(fileNameMask);
            fileNameMask = Path.GetFileName(fileNameMask);

            if (!Directory.Exists(directoryPath))
                return files;

            var dir = new DirectoryInfo(directoryPath);
            var allFiles = dir.GetFiles(fileNameMask);

            // The order matters because Run processes jobs in list order, so older files are
            // parsed first.
            files.AddRange(from f in allFiles.OrderBy(f => f.LastWriteTime) select f.FullName);
            return files;
        }
        /// <summary>
        /// Builds the job list or takes the given job, then runs each job's files in order. Returns
        /// the ids of every job that was finished, including jobs that ended with errors.
        /// </summary>
        private IEnumerable<long> Run(JobDS job)
        {
            List<JobDS> jobList = new List<JobDS>();

            if (job != null)
            {
                jobList.Add(job);
            }
            else
            {
                // Set when any mask matched no file; it only has an effect for batches that
                // require all files.
                bool isFileNotPresent = false;
                foreach (var batchFile in _batch.BatchFileList)
                {
                    var files = GetFiles(batchFile, _fileAccessManager);

                    int listJobs = 0;
                    foreach (var file in files)
                    {
                        if (!string.IsNullOrEmpty(file))
                        {
                            // Each matched file becomes its own job, so masks matching 3 and 2
                            // files give 5 jobs.
                            var fileJob = new JobDS(_batch);
                            fileJob.AddFile(new JobFileDS(batchFile, file));
                            listJobs++;
                            jobList.Add(fileJob);
                        }
                    }
                    if (listJobs <= 0)
                    {
                        isFileNotPresent = true;
                        _parsingLogger.InfoFormat("Batch \"{0}\" file with mask \"{1}\" skipped, no files matched", _batch.Name, batchFile.FileMask);
                    }
                }

                // With FilesExist.All, one empty mask skips the whole batch even if the other
                // masks matched files. For example, masks matching 2 files and 0 files produce no
                // jobs. Nothing has been saved at this point.
                if (_batch.FilesExistStatus == FilesExist.All && isFileNotPresent)
                {
                    _parsingLogger.InfoFormat("Batch \"{0}\" has been skipped because not all files are present", _batch.Name);

                    return _emptyJobIdList;
                }

                if (jobList.Count == 0)
                {
                    _parsingLogger.InfoFormat("Batch \"{0}\" has been skipped because there are no files", _batch.Name);
                    return _emptyJobIdList;
                }
                // All jobs are saved before any parsing starts, so each one stays stored even if
                // an early error stops the run.
                foreach (var jobDS in jobList)
                {
                    _dataAccessManager.SaveJob(jobDS);
                }
            }

            List<long> result = new List<long>();
            foreach (var currentJob in jobList)
            {
                _parsingLogger.Start(currentJob);

                // The job status stays Execution unless a file fails. After the file loop,
                // Execution is turned into Parsed, and Skipped files do not change it.
                var jobStatus = ExecutionStatus.Execution;
                _dataAccessManager.SetJobStatus(currentJob.JobId, jobStatus);

                foreach (var jobFile in currentJob.JobFileList)
                {
                    _parsingLogger.Start(jobFile);

                    try
                    {
                        // A job file is either parsed from disk or filled by copying data that was
                        // already loaded for another job file.
                        if (jobFile.FileSource == FileSource.Filesystem)
                        {
                            using (var parsingManager = new ParsingManager(_dataAccessManager.GetTemplate(jobFile.TemplateId),
                                                                           jobFile.FileName, jobFile, _batch.StopParsingOnError, _dataAccessManager,
                                                                           _fileAccessManager, false))
                            {
                                // The in-progress status is stored before parsing, so the database
                                // shows the file as running while Parse works.
                                jobFile.Status = ExecutionStatus.Execution;
                                _dataAccessManager.UpdateJobFileStats(jobFile, jobFile.JobFileId);
                                // When Parse returns false, the file is marked Skipped rather than
                                // failed.
                                jobFile.Status = parsingManager.Parse()

                                                     ? ExecutionStatus.Parsed
                                                     : ExecutionStatus.Skipped;

                                // Any counted error overrides Parsed or Skipped and also marks the
                                // whole job.
                                if (jobFile.ErrorCount > 0)
                                {
                                    jobStatus = jobFile.Status = ExecutionStatus.ParsedWithErrors;
                                }
                            }
                        }
                        else
                        {
                            // True only when a copy failed and the batch stops on errors.
                            if (ParseFromParsedFile(jobFile))
                                jobStatus = jobFile.Status = ExecutionStatus.ParsedWithErrors;
                        }

                        _parsingLogger.Finish(jobFile);
                    }
                    catch (Exception ex)
                    {
                        // Any exception marks both the file and the job as ParsedWithErrors; the
                        // file's stats are still stored below.
                        jobStatus = jobFile.Status = ExecutionStatus.ParsedWithErrors;
                        _parsingLogger.ErrorFinish(ex, jobFile);
                    }
                    // Runs on success and failure alike, storing the file's final status and
                    // counts.
                    _dataAccessManager.UpdateJobFileStats(jobFile, jobFile.JobFileId);

                    // With StopParsingOnError, the remaining files of this job are not parsed once
                    // any file has failed.
                    if (_batch.StopParsingOnError && jobStatus == ExecutionStatus.ParsedWithErrors)
                        break;
                }

                if (jobStatus == ExecutionStatus.Execution)
                    jobStatus = ExecutionStatus.Parsed;

                _dataAccessManager.SetJobStatus(currentJob.JobId, jobStatus);

                // Runs after the job status is stored, for every file in the job whatever its
                // status. This includes files left unparsed after an early stop.
                if (_batch.HasPostprocessing)
                {
                    foreach (var jobFile in currentJob.JobFileList)
                    {
                        bool archived = false;
                        try
                        {
                            if (!File.Exists(jobFile.FileName))
                                continue;

                            string archiveName = string.Format(@"{0:0000000000000}_{1}.zip", currentJob.JobId, Path.GetFileName(jobFile.FileName));
                            archiveName = Path.Combine(_batch.PostprocessingDirectory, archiveName);
                            if (File.Exists(archiveName))
                            {
                                _parsingLogger.Info("Archive \"{0}\" already exists and will be overwritten", archiveName);
                            }
                            // FileMode.Create replaces any existing archive of the same name.
                            using (var createStream = new FileStream(archiveName, FileMode.Create))
                            {
                                using (var archive = new ZipArchive(createStream, ZipArchiveMode.Create))
                                {
                                    // The entry holds only the file name, not its directory.
                                    archive.CreateEntryFromFile(jobFile.FileName, Path.GetFileName(jobFile.FileName));
                                }

                            }
                            archived = true;
                            _parsingLogger.Info("File has been copied to archive \"{0}\"", archiveName);
                        }
                        catch (Exception ex)
                        {
                            _parsingLogger.Error(ex, "Postprocessing error, file \"{0}\" is not zipped", jobFile.FileName);
                        }

                        // Deletion is attempted only when zipping succeeded. A missing file never
                        // reaches this point because of the continue above.
                        if (!archived)
                            continue;
                        try
                        {
                            File.Delete(jobFile.FileName);
                        }
                        catch (Exception ex)
                        {
                            _parsingLogger.Error(ex, "Postprocessing error, file \"{0}\" not removed", jobFile.FileName);
                        }           
                    }
                }
                
                _parsingLogger.Finish(currentJob, jobStatus);
                // The job id is recorded whether or not the job had errors.
                result.Add(currentJob.JobId);

                // The same rule at job level: once a job ends with errors, later jobs are not run,
                // though jobs already saved stay stored.
                if (jobStatus == ExecutionStatus.ParsedWithErrors && _batch.StopParsingOnError)
                    break;
            }

            return result.ToArray();
        }
        /// <summary>
        /// Finds a job file through its job: reads the job id for the file id, loads the whole job
        /// and picks the matching file. Returns null if the job has no file with that id.
        /// </summary>
        private JobFileDS GetJobFileById(int jobFileId)
        {
            var jobId = _dataAccessManager.GetJobId(jobFileId);
            var jobDs = _dataAccessManager.SelectJob(jobId);

            return jobDs.JobFileList.FirstOrDefault(jobFile => jobFile.JobFileId == jobFileId);
        }

        /// <summary>
        /// Copies data the source job file already loaded into this job's tables: first the
        /// template's own mapping table (header and footer), then each record's mapping table. A
        /// DataAccessException is logged; if the batch stops on errors, the copy ends there and
        /// returns true. Otherwise the next table is tried, and the result is false even though a
        /// table failed. Other exceptions reach the catch in Run.
        /// </summary>
        private bool ParseFromParsedFile(JobFileDS jobFile)
        {

            var sourceFile = GetJobFileById(jobFile.SourceFileId);
            _parsingLogger.InfoFormat("Copying data from the file \"{0}\" has been started", sourceFile.FileName);

            // The template comes from the source file, so the source's mapping tables decide what
            // is copied.
            var template = _dataAccessManager.GetTemplate(sourceFile.TemplateId);

            var mapingTable = template.MappingTable;

            // An empty mapping table name means the template has no header or footer table to
            // copy.
            if (!string.IsNullOrEmpty(mapingTable))
            {
                try
                {
                    _dataAccessManager.CopyTableInformation(mapingTable, jobFile.Job.JobId, sourceFile.Job.JobId, _provider);
                    _parsingLogger.Info("Header and footer fields has been loaded");
                }
                catch (DataAccessException exr)
                {
                    _parsingLogger.Info("Failed to load the header and footer");

                    _parsingLogger.Error(string.Format("Failed to load the header and footer {0}{1}", System.Environment.NewLine, exr.Message), exr);

                    if (_batch.StopParsingOnError)
                    {
                        _parsingLogger.InfoFormat("Copying data from file \"{0}\" has been crashed", sourceFile.FileName);
                        return true;
                    }
                }
            }
            foreach (var record in template.Records)
            {
                var port4RecordTabl = record.MappingTable;

                // Records without a mapping table are skipped.
                if (!string.IsNullOrEmpty(port4RecordTabl))
                {
                    try
                    {
                        _dataAccessManager.CopyTableInformation(port4RecordTabl, jobFile.Job.JobId, sourceFile.Job.JobId, _provider);
                        _parsingLogger.Info(string.Format("Record \"{0}\" fields has been loaded", record.Name));
                    }
                    catch (DataAccessException exr)
                    {
                        _parsingLogger.Info(string.Format("Failed to load Record \"{0}\"", record.Name));

                        _parsingLogger.Error(string.Format("Failed to load Record \"{0}\"{1}{2}", record.Name, System.Environment.NewLine, exr.Message), exr);

                        if (_batch.StopParsingOnError)
                        {
                            _parsingLogger.InfoFormat("Copying data from file \"{0}\" has been crashed", sourceFile.FileName);
                            return true;
                        }
                    }
                }
            }
            _parsingLogger.InfoFormat("Copying data from the file \"{0}\" has been comleted", sourceFile.FileName);

            return false;
        }
    }
}
