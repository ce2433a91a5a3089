namespace IxbeDor.Insight.Storage
{
    using System;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;

    using IxbeDor.Insight.DataDefs.Adapter;
    using IxbeDor.Insight.DatabaseManager;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.SQLLayer;

    using log4net;

    public class ServerLogger
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ServerLogger));

        public static void AddToLog(EMessageLevel level, string shortDescription, Guid pid, ConnectionInformation information)
        {
            AddToLog(new LogItem(level, shortDescription), pid, information);
        }

        public static void AddToLog(EMessageLevel level, string shortDescription, Exception exception, Guid pid, ConnectionInformation information)
        {
            AddToLog(new LogItem(level, shortDescription, exception), pid, information);
        }

        /// <summary>
        /// Writes one entry to the ServerLog table. A null connection silently drops the entry, and
        /// any failure goes to log4net instead of the caller.
        /// </summary>
        public static void AddToLog(LogItem item, Guid pid, ConnectionInformation information)
        {
            try
            {
                if (information == null)
                {
                    return;
                }
                item.Pid = pid;
                var insert = new Insert(
                    "ServerLog", 
                    new[] { "Pid", "Date", "Level", "ShortDescription", "Description", "InformationType", "Information"});
                // Id is put first as an auto-increment column, so the values below must follow the
                // column order of the name array.
                insert.Columns.Insert(0, new AutoIncrementSQLColumn(insert.Table, "Id"));
                insert.Values.Add(new AutoIncrementValue(insert.Table));

                insert.AddValue(DbType.Guid, item.Pid );
                insert.AddValue(DbType.DateTime, item.Time);
                insert.AddValue(DbType.String, item.Level);
                insert.AddValue(new SQLParameter(DbType.String, item.ShortDescription));
                insert.AddValue(new SQLParameter(DbType.String, item.Description));
                insert.AddValue(DbType.String, item.AdditionInformationType);
                insert.AddValue(new SQLParameter(DbType.String, item.AdditionInformation));
                // Query logging is switched off during the insert and restored in finally. This
                // keeps the insert itself from being logged, and an exception cannot leave logging
                // disabled.
                var log = SQLQueryExecutor.LogQuery;
                try
                {
                    SQLQueryExecutor.LogQuery = false;
                    SQLQueryExecutor.ExecuteNonQuery(information, insert);
                }
                finally
                {
                    SQLQueryExecutor.LogQuery = log;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Cannot write log item.", ex);
            }
        }

        /// <summary>
        /// Serialises obj as XML of the given type and returns it as a UTF-8 string for the
        /// Information column.
        /// </summary>
        public static string GetAdditionString(Type type, object obj)
        {
            var xmlSerializer = new XmlSerializer(type);
            var stream = new MemoryStream();
            xmlSerializer.Serialize(stream, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// Deletes server log, processing metadata and task rows at least indays old. For example,
        /// indays 7 removes rows dated up to now minus seven days.
        /// </summary>
        public static void ClearLog(int indays, ConnectionInformation information)
        {
            try
            {
                // Zero or negative values are treated as 1 day, so a bad setting cannot wipe
                // everything up to now.
                if (indays <= 0)
                {
                    indays = 1;
                }

                var deleteCommand = new Delete("ServerLog");
                deleteCommand.Where.AddOperands(
                    new SQLColumn(deleteCommand.From, "Date"),
                    SQLOperator.LessOrEqual,
                    new SQLParameter(DbType.DateTime, DateTime.Now.AddDays(-indays))
                );

                SQLQueryExecutor.ExecuteNonQuery(information, deleteCommand);

                var processingMetadata = new Delete("ProcessingMetadata");
                processingMetadata.Where.AddOperands(
                    new SQLColumn(processingMetadata.From, "Date"),
                    SQLOperator.LessOrEqual,
                    new SQLParameter(DbType.DateTime, DateTime.Now.AddDays(-indays))
                );
                SQLQueryExecutor.ExecuteNonQuery(information, processingMetadata);

                var tasks = new Delete("Tasks");
                tasks.Where.AddOperands(
                    new SQLColumn(tasks.From, "StartTime"),
                    SQLOperator.LessOrEqual,
                    new SQLParameter(DbType.DateTime, DateTime.Now.AddDays(-indays))
                );

                SQLQueryExecutor.ExecuteNonQuery(information, tasks);
            }
            catch (Exception ex)
            {
                // If one delete fails, the later tables are not purged in this call.
                AddToLog(EMessageLevel.Error, "Can`t delete old log records.", ex, Guid.Empty, information);
            }
        }
    }
}
