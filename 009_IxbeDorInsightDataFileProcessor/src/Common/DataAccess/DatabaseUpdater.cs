/*
 * Creates the file parser's five tables and their indexes inside a transaction the caller
 * supplies, and on Oracle runs per-table setup SQL taken from the provider settings.
 * UpdateDeployDb checks each table by name and, only when it is absent, builds a SqlCreateTable,
 * executes it, then executes that table's indexes, so a second run leaves existing tables
 * untouched. CheckOracleSequences walks the same five table names and returns at once for other
 * database types. The two methods share only the connection and transaction passed in, and both
 * repeat the table names as literals, so those names must stay in step.
 */
using System;
using System.Data;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataFileProcessor.Common.DataAccess
{
  public class DatabaseUpdater
  {
    /// <summary>
    /// Every statement runs on the given transaction and nothing here commits or rolls back, so the
    /// caller decides what happens to tables already created if a later statement fails.
    /// </summary>
    public static void UpdateDeployDb( ConnectionInformation connectionInformation, IDbTransaction transaction )
    {
      // Indexes are created only inside the same branch as their table, so a column or index added
      // to any block later never reaches a database where that table already exists.
      if ( !connectionInformation.IsTableExist( "FileParserJobs", transaction ) )
      {
        SqlCreateTable createJobs = new SqlCreateTable("FileParserJobs");
        // The auto-increment key is added through Columns.Add rather than AddColumn; its values
        // are what the JobId columns of the parsing log, error log and job files tables hold,
        // though no foreign key ties them together.
        createJobs.Columns.Add(new SqlAutoIncrementColumn(createJobs.Table, "JobId", DbType.Int32, false));
        createJobs.AddColumn("BatchId", DbType.Guid, false);
        createJobs.AddColumn("ExecutionTime", DbType.DateTime);
        createJobs.AddColumn("Status", DbType.Int16, false, 0);
        createJobs.AddColumn("Duration", DbType.Int32);
        connectionInformation.ExecuteNonQuery(createJobs, transaction);

        // The index statements come after the table is created because they refer to
        // createJobs.TableName; JobId gets the clustered index, while Status, ExecutionTime and
        // BatchId get plain ones.
        connectionInformation.ExecuteNonQuery(new SqlCreateIndex("IDX_FileParserJobsJobId", createJobs.TableName, "JobId") { IsClustered = true }, transaction);
        connectionInformation.ExecuteNonQuery(new SqlCreateIndex("IDX_FileParserJobsStatus", createJobs.TableName, "Status"), transaction);
        connectionInformation.ExecuteNonQuery(new SqlCreateIndex("IDX_FPJobsExecutionTime", createJobs.TableName, "ExecutionTime"), transaction);
        connectionInformation.ExecuteNonQuery(new SqlCreateIndex("IDX_FileParserJobsBatchId", createJobs.TableName, "BatchId"), transaction);
         
      }
      if ( !connectionInformation.IsTableExist( "FileParserParsingLog", transaction ) )
      {
        SqlCreateTable createLog = new SqlCreateTable("FileParserParsingLog");
        // Unlike the jobs table, this table and the error log get no clustered index, and only
        // JobId is indexed here.
        createLog.Columns.Add(new SqlAutoIncrementColumn(createLog.Table, "Id", DbType.Int32, false));
        createLog.AddColumn("Date", DbType.DateTime, false);
        createLog.AddColumn("JobId", DbType.Int32, false);
        createLog.AddColumn("Level", DbType.String, false).Length = 50;
        createLog.AddColumn("Message", DbType.String).Length = 2000;
        connectionInformation.ExecuteNonQuery(createLog, transaction);
        connectionInformation.ExecuteNonQuery(new SqlCreateIndex("IDX_FileParserParsingLogJobId", createLog.TableName, "JobId"), transaction);
         
      }
      if ( !connectionInformation.IsTableExist( "FileParserErrorLog", transaction ) )
      {
        SqlCreateTable createError = new SqlCreateTable("FileParserErrorLog");
        createError.Columns.Add(new SqlAutoIncrementColumn(createError.Table, "LogId", DbType.Int32, false));
        createError.AddColumn("JobFileId", DbType.Int32, false);
        createError.AddColumn("JobId", DbType.Int32, false);
        createError.AddColumn("Date", DbType.DateTime, false);
        createError.AddColumn("Message", DbType.String).Length = 2000;
        createError.AddColumn("Exception", DbType.String).Length = 0;
        connectionInformation.ExecuteNonQuery(createError, transaction);
        connectionInformation.ExecuteNonQuery(new SqlCreateIndex("IDX_FileParserErrorLogJobId", createError.TableName, "JobId"), transaction);
        // The error log is created before FileParserJobFiles, which works because no constraint
        // ties JobFileId to that table.
        connectionInformation.ExecuteNonQuery(new SqlCreateIndex("IDX_FPErrorLogJobFileId", createError.TableName, "JobFileId"), transaction);
      }
      if ( !connectionInformation.IsTableExist( "FileParserJobFiles", transaction ) )
      {
        SqlCreateTable createJobFiles = new SqlCreateTable("FileParserJobFiles");
        createJobFiles.Columns.Add(new SqlAutoIncrementColumn(createJobFiles.Table, "JobFileId", DbType.Int32, false));
        createJobFiles.AddColumn("JobId", DbType.Int32, false);
        createJobFiles.AddColumn("FileSource", DbType.Int16, false, 0);
        createJobFiles.AddColumn("FileName", DbType.String).Length = 255;
        createJobFiles.AddColumn("TemplateId", DbType.Guid);
        createJobFiles.AddColumn("Status", DbType.Int16, false, 0);
        createJobFiles.AddColumn("SourceFileId", DbType.Int32);
        createJobFiles.AddColumn("FileSize", DbType.Int64);
        createJobFiles.AddColumn("RowCount", DbType.Int32);
        createJobFiles.AddColumn("RecordCount", DbType.Int32);
        createJobFiles.AddColumn("ParsedRecordCount", DbType.Int32);
        createJobFiles.AddColumn("ErrorCount", DbType.Int32);
        connectionInformation.ExecuteNonQuery(createJobFiles, transaction);

        // As in the jobs table, the auto-increment key carries the clustered index and JobId gets
        // a secondary one.
        connectionInformation.ExecuteNonQuery(new SqlCreateIndex("IDX_FPJobFilesJobFileId", createJobFiles.TableName, "JobFileId") { IsClustered = true }, transaction);
        connectionInformation.ExecuteNonQuery(new SqlCreateIndex("IDX_FileParserJobFilesJobId", createJobFiles.TableName, "JobId"), transaction);
         
      }
      if ( !connectionInformation.IsTableExist( "FileParserTaskLog", transaction ) )
      {
        SqlCreateTable createTaskLog = new SqlCreateTable("FileParserTaskLog");
        createTaskLog.Columns.Add(new SqlAutoIncrementColumn(createTaskLog.Table, "LogId", DbType.Int32, false));
        createTaskLog.AddColumn("TaskId", DbType.Guid, false);
        createTaskLog.AddColumn("SourceFile", DbType.String).Length = 255;
        createTaskLog.AddColumn("SourceSize", DbType.Int64);
        createTaskLog.AddColumn("TargetFolder", DbType.String).Length = 260;
        createTaskLog.AddColumn("EventType", DbType.Int16);
        createTaskLog.AddColumn("EventTypeText", DbType.String).Length = 20;
        createTaskLog.AddColumn("Message", DbType.String).Length = 255;
        createTaskLog.AddColumn("Details", DbType.String);
        createTaskLog.AddColumn("Created", DbType.DateTime);
        connectionInformation.ExecuteNonQuery(createTaskLog, transaction);

        connectionInformation.ExecuteNonQuery(new SqlCreateIndex("IDX_FileParserTaskLogsLogId", createTaskLog.TableName, "LogId") { IsClustered = true }, transaction);
        // Composite index over TaskId, SourceFile, SourceSize and EventType in that order, so it
        // serves lookups that filter on a leading run of those columns, such as TaskId plus
        // SourceFile.
        connectionInformation.ExecuteNonQuery(new SqlCreateIndex("IDX_FPTaskLogsCheckFile", createTaskLog.TableName, "TaskId", "SourceFile", "SourceSize", "EventType"), transaction);
        connectionInformation.ExecuteNonQuery(new SqlCreateIndex("IDX_FPTaskLogsEventType", createTaskLog.TableName, "EventType"), transaction);
        connectionInformation.ExecuteNonQuery(new SqlCreateIndex("IDX_FileParserTaskLogsCreated", createTaskLog.TableName, "Created"), transaction);
         
      }
    }

    /// <summary>
    /// Runs the provider-generated SQL for each of the five tables, whether or not those tables
    /// already exist.
    /// </summary>
    public static void CheckOracleSequences(ConnectionInformation connectionInformation, IDbTransaction transaction)
    {
      if ( connectionInformation.DatabaseType != EDatabaseType.Oracle )
      {
        return;
      }

      // The provider settings are looked up by the connection's database type name, and this one
      // settings object produces the SQL for all five tables.
      DBCore.DatabaseConnectionSettings.BaseSqlSettings settings = DBManager.Settings[connectionInformation.DatabaseTypeName];
      // BeforeCreateTable returns SQL text that runs as a direct query; if executing it throws,
      // the tables after it in this list are never reached.
      string jobFilesSqlCode = settings.BeforeCreateTable("FileParserJobs", connectionInformation);
      connectionInformation.ExecuteNonQuery(new SqlDirectQuery(jobFilesSqlCode, connectionInformation), transaction);

      string logSqlCode = settings.BeforeCreateTable("FileParserParsingLog", connectionInformation);
      connectionInformation.ExecuteNonQuery(new SqlDirectQuery(logSqlCode, connectionInformation), transaction);

      string errSqlCode = settings.BeforeCreateTable("FileParserErrorLog", connectionInformation);
      connectionInformation.ExecuteNonQuery(new SqlDirectQuery(errSqlCode, connectionInformation), transaction);

      // The table names come in the same order as in UpdateDeployDb, and a table added there needs
      // its own pair of lines here.
      string jobFileAfterSqlCode = settings.BeforeCreateTable("FileParserJobFiles", connectionInformation);
      connectionInformation.ExecuteNonQuery(new SqlDirectQuery(jobFileAfterSqlCode, connectionInformation), transaction);

      string taskLogSqlCode = settings.BeforeCreateTable("FileParserTaskLog", connectionInformation);
      connectionInformation.ExecuteNonQuery(new SqlDirectQuery(taskLogSqlCode, connectionInformation), transaction);
    }
  }
}
