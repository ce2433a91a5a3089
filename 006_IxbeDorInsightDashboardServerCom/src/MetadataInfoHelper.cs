/*
 * Records each load run as a row in the ProcessingMetadata table on one data connection.
 * InsertMetadataInf(batchId, ...) writes a Started row under a freshly generated RowId.
 * UpdateMetadataInfSuccess or UpdateMetadataInfError later rewrite status and timing columns on
 * that row, matching it by RowId. Both write paths shorten flagged string values to the
 * connection's maximum string length. They log a warning instead of throwing when the database
 * call fails, so callers never learn that a metadata row was not written or updated.
 */
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager;

namespace IxbeDor.Insight.DashboardServer.Common
{
    public class MetadataInfoHelper
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MetadataInfoHelper));

        public ConnectionInformation DataConnection { get; }

        public MetadataInfoHelper(ConnectionInformation dataConnection)
        {
            DataConnection = dataConnection;
        }

        /// <summary>
        /// Inserts the opening Started row for a run and returns its new RowId, which later
        /// success or error updates must pass back as the key.
        /// </summary>
        public Guid InsertMetadataInf(Guid batchId, TimeSpan processingTime, InfoContainer container)
        {
           
            // The timestamp is stored on the container itself, so the caller sees the same local
            // time that goes into the Date column.
            container.DatLoadTime = DateTime.Now;

            // The key is generated here rather than by the database, so it can be returned without
            // reading the row back.
            var id = Guid.NewGuid();
            // Name is the only entry built with the extra true argument. TryTruncate shortens a
            // value only when its IsTruncated flag is set and its type is String.
            var list = new List<ColumnValue>
         {
             new ColumnValue(DbType.Guid, id, "RowId"),
            new ColumnValue(DbType.Guid, batchId, "BatchId"),
             new ColumnValue(DbType.String, EDataLoadStatus.Started.ToString(), "Status"),
             new ColumnValue(DbType.DateTime, container.DatLoadTime, "Date"),
             new ColumnValue(DbType.String, container.ObjectType, "ObjectType"),
             new ColumnValue(DbType.String, container.Name, "Name", true),
             new ColumnValue(DbType.DateTime, container.From, "From"),
             new ColumnValue(DbType.DateTime, container.To, "To"),
             new ColumnValue(DbType.Int32, container.ResultCount, "Count"),
             new ColumnValue(DbType.String, processingTime.ToString(), "ExecutionTime"),
             new ColumnValue(DbType.DateTime, container.MinRecordTime(), "ResultFrom"),
             new ColumnValue(DbType.DateTime, container.MaxRecordTime(), "ResultTo"),
             new ColumnValue(DbType.Int32, container.OverwriteCount, "RowDeleted"),
             new ColumnValue(DbType.DateTime, container.StartOverwriteDate, "DeleteFrom"),
             new ColumnValue(DbType.DateTime, container.EndOverwriteDate, "DeleteTo"),
             new ColumnValue(DbType.Boolean, container.RecordInTheFuture, "IncludeRightBorder")
         };

            // With no error on the container, the Error column is written as null.
            string errorMessage = null;
            if (container.Error != null)
            {
                errorMessage = container.Error.Message;
            }

            // The Error column is typed AnsiStringFixedLength, which TryTruncate never shortens
            // because it only handles DbType.String.
            list.Add(new ColumnValue(DbType.AnsiStringFixedLength, errorMessage, "Error"));

            InsertMetadataInf(list);
            return id;

        }


        /// <summary>
        /// Returns the value unchanged unless it is a flagged String longer than the limit. For
        /// example, with a limit of 255, a flagged 300-character string comes back as its first 255
        /// characters, while numbers, dates and null pass through untouched.
        /// </summary>
        private static object TryTruncate(ColumnValue value, int maxStrLength)
        {
            var val = value.Value;
            if (value.IsTruncated && value.Type == DbType.String)
            {
                if (val is string item && item.Length > maxStrLength)
                {
                    val = ((string)val).Substring(0, maxStrLength);
                }
            }
            return val;
        }

        public void InsertMetadataInf(List<ColumnValue> values)
        {
            try
            {
                var query = new SqlInsert("ProcessingMetadata");

                // The limit is looked up once per query and applied to every column of it.
                var maxStrLength = ConnectionManager.GetMaxStringLength(DataConnection);
                foreach (var val in values)
                {
                    // The column name and its value are added in the same iteration, so the column
                    // list and the value list stay in matching order.
                    query.AddColumn(val.Name);
                    var truncatedValue = TryTruncate(val, maxStrLength);
                    query.AddValue(val.Type, truncatedValue);
                }
                SqlQueryExecutor.ExecuteNonQuery(DataConnection, query);
            }
            catch (Exception e)
            {
                // Any failure, including the limit lookup, ends here, and no row is written.
                _logger.Warn("Can`t insert row to ProcessingMetadata table", e);
            }
        }

        /// <summary>
        /// Each entry becomes a SET assignment, and key becomes a single equality test in the WHERE
        /// clause. If no row has that key, nothing is changed.
        /// </summary>
        public void UpdateMetadataInf(List<ColumnValue> values, ColumnValue key)
        {
            try
            {
                var query = new SqlUpdate("ProcessingMetadata");

                var maxStrLength = ConnectionManager.GetMaxStringLength(DataConnection);
                foreach (var columnValue in values)
                {
                    var val = TryTruncate(columnValue, maxStrLength);
                    query.AddColumn(columnValue.Name, new SqlParam(columnValue.Type, val));
                }
                // The column is declared as DbType.Object, while the compared parameter carries
                // the key's own DbType.
                query.Where.Items.Add(new SqlColumn(query.Table, key.Name, DbType.Object, true), SqlOperator.Equal, new SqlParam(key.Type, key.Value));

                SqlQueryExecutor.ExecuteNonQuery(DataConnection, query);
            }
            catch (Exception e)
            {
                _logger.Warn("Can`t update row to ProcessingMetadata table", e);
            }
        }

        /// <summary>
        /// Error receives e.ToString(), which includes the exception type and stack trace, while
        /// ErrorMessage receives only e.Message. A null e throws here, because the list is built
        /// outside UpdateMetadataInf's try block.
        /// </summary>
        public void UpdateMetadataInfError(Guid rowId, TimeSpan span, Exception e)
        {
            var list = new List<ColumnValue>
            {
                new ColumnValue(DbType.String, EDataLoadStatus.Failed.ToString(), "Status"),
                new ColumnValue(DbType.AnsiStringFixedLength, e.ToString(), "Error"),
                new ColumnValue(DbType.AnsiStringFixedLength, e.Message, "ErrorMessage"),
                new ColumnValue(DbType.String, span.ToString(), "ExecutionTime")
            };
            UpdateMetadataInf(list, new ColumnValue(DbType.Guid, rowId, "RowId"));
        }
        /// <summary>
        /// Only the overwrite columns, Status and ExecutionTime are rewritten. Count, ResultFrom
        /// and ResultTo keep the values written by the insert.
        /// </summary>
        public void UpdateMetadataInfSuccess(InfoContainer container, Guid rowId, TimeSpan span)
        {
            var list = new List<ColumnValue>
            {
                new ColumnValue(DbType.Int32, container.OverwriteCount, "RowDeleted"),
                new ColumnValue(DbType.String, EDataLoadStatus.Success.ToString(), "Status"),
                new ColumnValue(DbType.DateTime, container.StartOverwriteDate, "DeleteFrom"),
                new ColumnValue(DbType.DateTime, container.EndOverwriteDate, "DeleteTo"),
                new ColumnValue(DbType.Boolean, container.RecordInTheFuture, "IncludeRightBorder"),
                new ColumnValue(DbType.String, span.ToString(), "ExecutionTime")
            };

            UpdateMetadataInf(list, new ColumnValue(DbType.Guid, rowId, "RowId"));
        }
    }
}
