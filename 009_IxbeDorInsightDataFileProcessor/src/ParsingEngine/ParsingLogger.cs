/*
 * Writes parse-job progress and error messages, either through log4net or by inserting rows
 * directly into the FileParserParsingLog and FileParserErrorLog tables, depending on the static
 * useLog4Net flag. Callers put the current job and job file ids on log4net's per-thread context
 * through Start, Finish or JobFileId. Each later message on that thread reads those ids back for
 * its JobId and JobFileId columns, using 0 when they are unset. In log4net mode, InitLogger
 * attaches two ADO.NET appenders to this class's logger. FileProcessorLogFilter then sends Error
 * and Fatal events to the error table and every other level to the parsing table.
 */
using System;
using System.Data;
using System.Text;
using log4net;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.WrappersForOracle;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace IxbeDor.Insight.DataFileProcessor.ParsingEngine
{
    /// <summary>
    /// Carries the exception behind a reader's ParsingError event; ParsingManager counts each such
    /// event as one error on the job file.
    /// </summary>
    public class ParsingErrorEventArgs
    {
        private readonly Exception _exception;

        public Exception Exception 
        { 
            get
            {
                return _exception;
            }
        }

        public ParsingErrorEventArgs(Exception exception)
        {
            _exception = exception;
        }
    }

    public class ParsingLogger
    {
        /// <summary>
        /// Chooses the logging path shared by every instance. When true, messages go to log4net and
        /// its appenders; when false, each message becomes an INSERT into a log table.
        /// </summary>
        private static bool useLog4Net;

        private DataAccessManager _dataAccessManager;

        /// <summary>
        /// Created on the first read of Log. The catch blocks use this field directly, so they
        /// report a write failure only if Log was read earlier.
        /// </summary>
        private static ILog _log;
        /// <summary>
        ///     Log
        /// </summary>
        private static ILog Log
        {
            get
            {
                if (_log == null)
                {
                    _log = LogManager.GetLogger(typeof(ParsingLogger));
                }
                return _log;
            }
        }

        /// <summary>
        /// Write-only. The id is stored on log4net's thread context, where LogError reads it for
        /// the JobFileId column, so other threads do not see it.
        /// </summary>
        public static int JobFileId
        {
            set
            {
                log4net.ThreadContext.Properties["JobFileId"] = value;
            }
        }

        public ParsingLogger(DataAccessManager dataAccessManager)
        {
            _dataAccessManager = dataAccessManager;
            // Runs on every construction; in log4net mode it reloads the XML configuration and
            // attaches the database appenders.
            InitLogger();
        }

        /// <summary>
        /// Appends the record, field, value and row details after the message, then writes the
        /// result at INFO level.
        /// </summary>
        public void Info(string message, RecordDS record, FieldDS field, ParsedRecord parsedRecord, string value)
        {
            var builder = new StringBuilder();
            builder.Append(message);
            AppendRecordFieldValue(builder, record, field, value, parsedRecord);
            LogInfo(builder.ToString());
        }

        /// <summary>
        /// Appends only the parts that are non-null, each after a leading " at". With only a field,
        /// for example, the text is " at field "X" column "C" type "T"".
        /// </summary>
        private static void AppendRecordFieldValue(StringBuilder builder, RecordDS record, FieldDS field, string value, ParsedRecord parsedRecord)
        {
            builder.Append(" at");
            if (record != null)
            {
                builder.AppendFormat(" record \"{0}\"", record.Name);
            }
            if (field != null)
            {
                builder.AppendFormat(" field \"{0}\" column \"{1}\" type \"{2}\"", field.Name, field.MappingColumn, field.DataType);
            }
            if (value != null)
            {
                builder.AppendFormat(" value \"{0}\"", value);
            }
            if (parsedRecord != null)
            {
                // Gives a single row or a range. RowIndex 5 with RowCount 1 gives " row 5";
                // RowIndex 5 with RowCount 3 gives " rows 5-7", because the last row is 5 + 3 - 1.
                builder.AppendFormat(" parsed \"{0}\" row{1}: \"{2}\"", parsedRecord.Record, parsedRecord.RowCount < 2 ? String.Format(" {0}", parsedRecord.RowIndex) : String.Format("s {0}-{1}", parsedRecord.RowIndex, parsedRecord.RowIndex + parsedRecord.RowCount - 1), parsedRecord.Text);
            }
        }

        /// <summary>
        /// In direct mode, builds an INSERT into FileParserParsingLog whose Id comes from
        /// auto-increment, and runs it on the data loader connection.
        /// </summary>
        private void LogInfo(string message)
        {
            if (useLog4Net)
            {
                Log.Info(message);
                return;
            }
            try
            {
                var insert = DataAccessManager.CreateAutoIncrementInsert("FileParserParsingLog", "Id");
                insert.AddColumnAndValue("Date", DbType.DateTime, DateTime.Now);
                // Falls back to 0 when Start(JobDS) has not run on this thread.
                insert.AddColumnAndValue("JobId", DbType.Int32, log4net.ThreadContext.Properties["JobId"] ?? 0);
                insert.AddColumnAndValue("Level", DbType.String, "INFO");
                // Cuts info messages to their first 2000 characters; LogError applies no such
                // limit.
                if (message != null && message.Length > 2000)
                {
                    message = message.Substring(0, 2000);
                }
                insert.AddColumnAndValue("Message", DbType.String, message);
                SqlQueryExecutor.ExecuteNonQuery(_dataAccessManager.GetDataLoaderConnection(), insert, null, null);
            }
            catch (Exception ex)
            {
                _log?.Error("Cannot write log.", ex);
            }
        }

        public void LogInfoFormat(string format, params object[] args)
        {
            LogInfo(String.Format(format, args));
        }

        /// <summary>
        /// Sends the message and optional exception either to log4net or to FileParserErrorLog. The
        /// Exception column is written only when ex is non-null.
        /// </summary>
        private void LogError(string message, Exception ex = null)
        {
            if (useLog4Net)
            {
                if (ex != null)
                {
                    Log.Error(message, ex);
                }
                else
                {
                    Log.Error(message);
                }
                return;
            }
            try
            {
                var insert = DataAccessManager.CreateAutoIncrementInsert("FileParserErrorLog", "LogId");
                // Both ids come from the thread context and become 0 when unset.
                insert.AddColumnAndValue("JobFileId", DbType.Int32, log4net.ThreadContext.Properties["JobFileId"] ?? 0);
                insert.AddColumnAndValue("JobId", DbType.Int32, log4net.ThreadContext.Properties["JobId"] ?? 0);
                insert.AddColumnAndValue("Date", DbType.DateTime, DateTime.Now);
                insert.AddColumnAndValue("Message", DbType.String, message);
                if (ex != null)
                {
                    // Stores the exception message and its stack trace, separated by a newline, in
                    // one column.
                    insert.AddColumnAndValue("Exception", DbType.String, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                SqlQueryExecutor.ExecuteNonQuery(_dataAccessManager.GetDataLoaderConnection(), insert, null, null);
            }
            catch(Exception exc)
            {
                _log?.Error("Cannot write log.", exc);
            }
        }

        /// <summary>
        /// Accepts any object as the error. Anything that is not an Exception is wrapped in one
        /// built from its ToString, so it still lands in the exception column.
        /// </summary>
        public void Error(object e, RecordDS record, FieldDS field, ParsedRecord parsedRecord, string value)
        {
            Exception ex = e as Exception;
            // For example, the string "bad" becomes new Exception("bad"); a null e leaves ex null.
            if (ex == null && e != null)
            {
                ex = new Exception(e.ToString());
            }
            var builder = new StringBuilder();
            builder.Append("Error");
            AppendRecordFieldValue(builder, record, field, value, parsedRecord);
            LogError(builder.ToString(), ex);
        }

        /// <summary>
        /// Formats the message with String.Format, so a format string with braces that do not match
        /// args throws here before anything is logged.
        /// </summary>
        public void Error(object e, string format, params object[] args)
        {
            Exception ex = e as Exception;
            if (ex == null && e != null)
                ex = new Exception(e.ToString());
            string message = String.Format(format, args);
            if (ex != null)
            {
                LogError(message, ex);
            }
            else
            {
                LogError(message);
            }
        }

        public void Error(string message, Exception ex)
        {
            LogError(message, ex);
        }

        public void Info(string message)
        {
            LogInfo(message);
        }

        public void Info(string format, params object[] args)
        {
            LogInfoFormat(format, args);
        }

        public void InfoFormat(string format, params object[] args)
        {
            LogInfoFormat(format, args);
        }

        /// <summary>
        /// Stores JobId on the thread context before logging, so the start message and every later
        /// message on this thread carry it.
        /// </summary>
        public void Start(JobDS job)
        {
            log4net.ThreadContext.Properties["JobId"] = job.JobId;
            // Reports 0 files when JobFileList is null.
            Info("Job \"{0}\" started, {1} file(s) to parse", job.Name, job.JobFileList == null ? 0 : job.JobFileList.Count);
        }

        public void Finish(JobDS job, ExecutionStatus status)
        {
            // The finish message still carries the job id; cleared to -1 after it.
            Info("Job \"{0}\" finished with status \"{1}\"", job.Name, status);
            log4net.ThreadContext.Properties["JobId"] = -1;
        }

        public void Start(JobFileDS jobFile)
        {
            log4net.ThreadContext.Properties["JobFileId"] = jobFile.JobFileId;
            Info("File \"{0}\" started", jobFile.FileName);
        }

        /// <summary>
        /// Formats the caller's text first, then prefixes it with the file name, for example "File
        /// "a.csv" stats: ...".
        /// </summary>
        public void Info(JobFileDS jobFile, string format, params object[] args)
        {
            Info("File \"{0}\" {1}", jobFile.FileName, String.Format(format, args));
        }

        public void Finish(JobFileDS jobFile)
        {
            // JobFileId is cleared before the finish message is written. The parsing table has no
            // JobFileId column, so the finish message loses nothing.
            log4net.ThreadContext.Properties["JobFileId"] = -1;
            // "row(s)" shows RecordCount and "record(s)" shows ParsedRecordCount.
            Info("File \"{0}\" finished with status \"{1}\" and {2} error(s), {3} row(s), {4} record(s)", jobFile.FileName, jobFile.Status, jobFile.ErrorCount, jobFile.RecordCount, jobFile.ParsedRecordCount);
        }

        /// <summary>
        /// Writes the failure at error level, then the usual finish line, which also clears
        /// JobFileId.
        /// </summary>
        public void ErrorFinish(Exception ex, JobFileDS jobFile)
        {
            Error(ex, "File \"{0}\" failed", jobFile.FileName);
            Finish(jobFile);
        }

        public void InitLogger(bool reset = false)
        {
            if (useLog4Net)
            {
                // Loads log4net settings from the application configuration before the database
                // appenders are added.
                log4net.Config.XmlConfigurator.Configure();
                // Any failure while building the appenders is ignored, so only the appenders from
                // the XML configuration stay active.
                try
                {
                    SetupErrorDatabaseLogger();
                    SetupDatabaseLogger();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds a log4net ADO.NET appender that inserts into FileParserErrorLog. The SQL comes
        /// from SqlInsert, so its syntax and parameter names follow the data loader connection.
        /// </summary>
        private void SetupErrorDatabaseLogger()
        {
            var appender = new AdoNetAppender();
            appender.AddFilter(new FileProcessorLogFilter(true));
            // A buffer size of 0 writes each event as it happens instead of in batches.
            appender.BufferSize = 0;
            appender.CommandType = System.Data.CommandType.Text;
            var cInfo = _dataAccessManager.GetDataLoaderConnection();
            var conn = ConnectionManager.GetDBConnection(cInfo);
            appender.ConnectionString = conn.ConnectionString;
            var oracleConnection = conn as WrappedOracleDBConnection;
            // For a wrapped Oracle connection, names the inner provider connection type, because
            // that type is the one log4net must create.
            appender.ConnectionType = oracleConnection != null ? oracleConnection.Connection.GetType().ToString() : conn.GetType().ToString();
            var env = new SqlQueryEnvironment(cInfo);
            SqlInsert query = new IxbeDor.Insight.DBCore.SqlLayer.SqlInsert("FileParserErrorLog", new string[] { "JobId", "JobFileId", "Date", "Message", "Exception" });
            // Puts LogId first among the columns and its auto-increment value first among the
            // values, so the columns and values stay in the same order.
            query.Columns.Insert(0, new IxbeDor.Insight.DBCore.SqlLayer.SqlAutoIncrementColumn(query.Table, "LogId", System.Data.DbType.Int32, true));
            query.Values.Add(new IxbeDor.Insight.DBCore.SqlLayer.SqlAutoIncrementValue(query.Table));
            IxbeDor.Insight.DBCore.SqlLayer.SqlParam param = new IxbeDor.Insight.DBCore.SqlLayer.SqlParam(System.Data.DbType.Int32);
            query.Values.Add(param);
            // Each SqlParam is added in the column order JobId, JobFileId, Date, Message,
            // Exception. Its generated name ties the appender parameter to the matching
            // placeholder.
            appender.AddParameter(new AdoNetAppenderParameter { DbType = DbType.Int32, Layout = new Layout2RawLayoutAdapter(new PatternLayout("%property{JobId}")), ParameterName = param.GetSql(env) });
            param = new IxbeDor.Insight.DBCore.SqlLayer.SqlParam(System.Data.DbType.Int32);
            query.Values.Add(param);
            appender.AddParameter(new AdoNetAppenderParameter { DbType = DbType.Int32, Layout = new Layout2RawLayoutAdapter(new PatternLayout("%property{JobFileId}")), ParameterName = param.GetSql(env) });
            param = new IxbeDor.Insight.DBCore.SqlLayer.SqlParam(System.Data.DbType.DateTime);
            query.Values.Add(param);
            appender.AddParameter(new AdoNetAppenderParameter { DbType = DbType.DateTime, Layout = new log4net.Layout.RawTimeStampLayout(), ParameterName = param.GetSql(env) });
            param = new IxbeDor.Insight.DBCore.SqlLayer.SqlParam(System.Data.DbType.String);
            query.Values.Add(param);
            // Message and exception text are bound with a size of 4000.
            appender.AddParameter(new AdoNetAppenderParameter { DbType = DbType.String, Layout = new Layout2RawLayoutAdapter(new PatternLayout("%message")), ParameterName = param.GetSql(env), Size = 4000 });
            param = new IxbeDor.Insight.DBCore.SqlLayer.SqlParam(System.Data.DbType.String);
            query.Values.Add(param);
            appender.AddParameter(new AdoNetAppenderParameter { DbType = DbType.String, Layout = new Layout2RawLayoutAdapter(new PatternLayout("%exception")), ParameterName = param.GetSql(env), Size = 4000 });
            // Takes the command text from the query only after every value has been added, so the
            // SQL contains all the placeholders.
            appender.CommandText = query.GetSql(env);
            ((IAppenderAttachable)Log.Logger).AddAppender(appender);
            // Applies the settings; this must come after the connection, command and parameters
            // are set.
            appender.ActivateOptions();
        }

        /// <summary>
        /// Same construction as the error appender, for FileParserParsingLog with the columns Id,
        /// Date, JobId, Message and Level. This table has no JobFileId column.
        /// </summary>
        private void SetupDatabaseLogger()
        {
            var appender = new AdoNetAppender();
            appender.AddFilter(new FileProcessorLogFilter(false));
            appender.BufferSize = 0;
            appender.CommandType = System.Data.CommandType.Text;
            var cInfo = _dataAccessManager.GetDataLoaderConnection();
            var conn = ConnectionManager.GetDBConnection(cInfo);
            appender.ConnectionString = conn.ConnectionString;
            var oracleConnection = conn as WrappedOracleDBConnection;
            appender.ConnectionType = oracleConnection != null ? oracleConnection.Connection.GetType().ToString() : conn.GetType().ToString();
            var env = new SqlQueryEnvironment(cInfo);
            SqlInsert query = new IxbeDor.Insight.DBCore.SqlLayer.SqlInsert("FileParserParsingLog", new string[] { "Date", "JobId", "Message", "Level" });
            query.Columns.Insert(0, new IxbeDor.Insight.DBCore.SqlLayer.SqlAutoIncrementColumn(query.Table, "Id", System.Data.DbType.Int32, true));
            query.Values.Add(new IxbeDor.Insight.DBCore.SqlLayer.SqlAutoIncrementValue(query.Table));
            IxbeDor.Insight.DBCore.SqlLayer.SqlParam param = new IxbeDor.Insight.DBCore.SqlLayer.SqlParam(System.Data.DbType.DateTime);
            query.Values.Add(param);
            appender.AddParameter(new AdoNetAppenderParameter { DbType = DbType.DateTime, Layout = new RawTimeStampLayout(), ParameterName = param.GetSql(env) });
            param = new IxbeDor.Insight.DBCore.SqlLayer.SqlParam(System.Data.DbType.Int32);
            query.Values.Add(param);
            appender.AddParameter(new AdoNetAppenderParameter { DbType = DbType.Int32, Layout = new Layout2RawLayoutAdapter(new PatternLayout("%property{JobId}")), ParameterName = param.GetSql(env) });
            param = new IxbeDor.Insight.DBCore.SqlLayer.SqlParam(System.Data.DbType.String);
            query.Values.Add(param);
            appender.AddParameter(new AdoNetAppenderParameter { DbType = DbType.String, Layout = new Layout2RawLayoutAdapter(new PatternLayout("%message")), ParameterName = param.GetSql(env), Size = 4000 });
            param = new IxbeDor.Insight.DBCore.SqlLayer.SqlParam(System.Data.DbType.String);
            query.Values.Add(param);
            // The level name, such as INFO, is bound with a size of 750.
            appender.AddParameter(new AdoNetAppenderParameter { DbType = DbType.String, Layout = new Layout2RawLayoutAdapter(new PatternLayout("%level")), ParameterName = param.GetSql(env), Size = 750 });
            appender.CommandText = query.GetSql(env);
            ((IAppenderAttachable)Log.Logger).AddAppender(appender);
            appender.ActivateOptions();
        }
    }

    /// <summary>
    /// Decides which database appender receives an event. With error true it accepts Error and
    /// Fatal; with false it accepts every other level.
    /// </summary>
    public class FileProcessorLogFilter : log4net.Filter.FilterSkeleton
    {
        private readonly bool _error;

        public FileProcessorLogFilter(bool error)
        {
            _error = error;
        }

        public override log4net.Filter.FilterDecision Decide(LoggingEvent loggingEvent)
        {
            // Rejects events from any logger other than ParsingLogger's own, so each appender
            // stores only this class's messages.
            if (loggingEvent.LoggerName != typeof(ParsingLogger).ToString())
            {
                return log4net.Filter.FilterDecision.Deny;
            }
            else
            {
                bool isError = (loggingEvent.Level == Level.Error) || (loggingEvent.Level == Level.Fatal);
                // For example, a Warn event is accepted by the filter built with false and
                // rejected by the one built with true.
                if ((_error && isError) || (!_error && !isError))
                {
                    return log4net.Filter.FilterDecision.Accept;
                }
                else
                {
                    return log4net.Filter.FilterDecision.Deny;
                }
            }
        }
    }
}
