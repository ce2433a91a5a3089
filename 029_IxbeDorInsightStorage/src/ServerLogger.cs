/*
 * Writes, reads and prunes log entries kept in the ServerLog database table, with log4net as the
 * fallback when a database write fails. The AddToLog overloads wrap their arguments in a LogItem
 * and funnel into one insert path that never throws. ReadLog turns filter values into an
 * AND-joined WHERE clause and maps each row back to a LogItem. ClearLog deletes old rows from
 * ServerLog and two other tables and records its own failure through AddToLog. GetAdditionString
 * turns an object into XML text.
 */
namespace IxbeDor.Insight.Storage
{
    using System;
    using System.Collections.Generic;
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

        /// <summary>
        /// Both convenience overloads end in the LogItem version, so its null-connection and error
        /// handling apply to them too.
        /// </summary>
        public static void AddToLog(EMessageLevel level, string shortDescription, Guid pid, ConnectionInformation information)
        {
            AddToLog(new LogItem(level, shortDescription), pid, information);
        }

        public static void AddToLog(EMessageLevel level, string shortDescription, Exception exception, Guid pid, ConnectionInformation information)
        {
            AddToLog(new LogItem(level, shortDescription, exception), pid, information);
        }

        /// <summary>
        /// Stamps the item with pid and inserts it. With null connection information nothing is
        /// written and no error is raised. Any exception is caught and sent to log4net, so callers
        /// never see a logging failure.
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
                // The auto-increment Id column goes first, with its matching auto-increment value
                // first among the values, so the values added below line up with the seven named
                // columns in order.
                insert.Columns.Insert(0, new AutoIncrementSQLColumn(insert.Table, "Id"));
                insert.Values.Add(new AutoIncrementValue(insert.Table));

                insert.AddValue(DbType.Guid, item.Pid );
                insert.AddValue(DbType.DateTime, item.Time);
                insert.AddValue(DbType.String, item.Level);
                insert.AddValue(new SQLParameter(DbType.String, item.ShortDescription));
                insert.AddValue(new SQLParameter(DbType.String, item.Description));
                insert.AddValue(DbType.String, item.AdditionInformationType);
                insert.AddValue(new SQLParameter(DbType.String, item.AdditionInformation));
                // Query logging is switched off only for this insert, and the previous setting is
                // restored in finally even when execution throws.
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
        /// The ServerLog entries the filter selects (all with a null filter), oldest first.
        /// </summary>
        public static List<LogItem> ReadLog(LogItemsFilter filter, ConnectionInformation information)
        {
            // Column order fixes the reader indexes below.
            var select = new Select("ServerLog", "Pid", "Date", "Level", "ShortDescription", "Description", "InformationType", "Information");
            // Each condition is a column, operator and parameter triple. A null filter or null
            // filter fields add nothing, and both date bounds are inclusive.
            var conditions = new List<ISQLOperand[]>();
            if (filter != null && filter.Pid != null)
                conditions.Add(new ISQLOperand[] { new SQLColumn(select.From, "Pid"), SQLOperator.Equal, new SQLParameter(DbType.Guid, filter.Pid.Value) });
            if (filter != null && filter.From != null)
                conditions.Add(new ISQLOperand[] { new SQLColumn(select.From, "Date"), SQLOperator.GreaterOrEqual, new SQLParameter(DbType.DateTime, filter.From.Value) });
            if (filter != null && filter.To != null)
                conditions.Add(new ISQLOperand[] { new SQLColumn(select.From, "Date"), SQLOperator.LessOrEqual, new SQLParameter(DbType.DateTime, filter.To.Value) });
            foreach (var condition in conditions)
            {
                // And is added only between conditions, so Pid plus From yields Pid = value AND
                // Date >= value with no leading And.
                if (select.Where.Items.Count > 0)
                    select.Where.AddOperands(SQLOperator.And);
                select.Where.AddOperands(condition);
            }
            // Id is auto-increment, so ordering by it follows insertion order.
            select.AddOrderByColumn("Id");

            var items = new List<LogItem>();
            // Unlike AddToLog, ReadLog does not catch errors here; they reach the caller.
            using (ReaderWrapper reader = SQLQueryExecutor.ExecuteReader(information, select))
            {
                IDataReader dataReader = reader.DataReader;
                while (dataReader.Read())
                {
                    // Level and InformationType are stored as text (the enum name) and parsed back.
                    items.Add(new LogItem
                    {
                        Pid = dataReader.IsDBNull(0) ? Guid.Empty : new Guid(dataReader.GetValue(0).ToString()),
                        Time = dataReader.GetDateTime(1),
                        Level = (EMessageLevel)Enum.Parse(typeof(EMessageLevel), dataReader.GetValue(2).ToString()),
                        ShortDescription = dataReader.IsDBNull(3) ? null : dataReader.GetString(3),
                        Description = dataReader.IsDBNull(4) ? null : dataReader.GetString(4),
                        AdditionInformationType = dataReader.IsDBNull(5) ? EAdditionInfoType.None : (EAdditionInfoType)Enum.Parse(typeof(EAdditionInfoType), dataReader.GetValue(5).ToString()),
                        AdditionInformation = dataReader.IsDBNull(6) ? null : dataReader.GetString(6)
                    });
                }
            }
            return items;
        }

        public static string GetAdditionString(Type type, object obj)
        {
            // The object is serialized as the given type, which must be one XmlSerializer can
            // handle, and the resulting bytes are decoded as UTF-8.
            var xmlSerializer = new XmlSerializer(type);
            var stream = new MemoryStream();
            xmlSerializer.Serialize(stream, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// Deletes rows dated at or before the local time now minus indays days. For example,
        /// indays 7 at noon removes everything up to noon seven days earlier. Zero or negative
        /// values are treated as 1.
        /// </summary>
        public static void ClearLog(int indays, ConnectionInformation information)
        {
            try
            {
                if (indays <= 0)
                {
                    indays = 1;
                }

                // The three deletes run in sequence; if one fails, the later ones are skipped and
                // the error is logged.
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

                // Tasks rows are aged by StartTime, not by Date.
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
                // The error is written into ServerLog itself; if that insert also fails, AddToLog
                // passes it to log4net instead.
                AddToLog(EMessageLevel.Error, "Can`t delete old log records.", ex, Guid.Empty, information);
            }
        }
    }
}
