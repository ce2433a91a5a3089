/*
 * Reads and writes the FORMATS table. Every statement takes the caller's connection and
 * transaction, so several changes can share one transaction. LoadAll builds a Format from each
 * readable row and skips the rows that fail. Insert writes all four columns. Update rewrites the
 * name, the format string and the interval flag, and Delete removes a row; both find the row by
 * its ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    /// <summary>
    /// Stores formats in FORMATS, one row per format: the format string and whether it formats
    /// intervals.
    /// </summary>
    internal class FormatRepository : BaseInsightObjectRepository<Format>
    {
        // ReSharper disable once StaticFieldInGenericType
        private static readonly ILog _logger = LogManager.GetLogger(typeof(FormatRepository));
        private const string FORMATS_DB_TABLE = "FORMATS";

        /// <summary>
        /// The order of these columns is shared: the select reads them in this order, the insert
        /// fills them in this order, and indices 0-3 in Update and Delete refer to it.
        /// </summary>
        private static readonly string[] FORMATS_DB_TABLE_COLUMNS = { "ID", "NAME", "FORMAT", "INTERVALFORMAT" };

        public override List<Format> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            var formats = new List<Format>();
            var query = new Select(FORMATS_DB_TABLE, FORMATS_DB_TABLE_COLUMNS);
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInfo, query, transaction))
            {
                // Resetting the column index lets GetNextColumnValue read from the first column of
                // each row, so the reads below must follow the order of FORMATS_DB_TABLE_COLUMNS.
                while (reader.ReadAndResetColumnIndex())
                {
                    // A row that cannot be read is logged and skipped.
                    try
                    {
                        Guid id = Guid.Empty;
                        reader.GetNextColumnValue(ref id);
                        string name = null;
                        reader.GetNextColumnValue(ref name);
                        string format = string.Empty;
                        reader.GetNextColumnValue(ref format);
                        bool intervalFormat = false;
                        reader.GetNextColumnValue(ref intervalFormat);
                        formats.Add(new Format { Id = id, Name = name, StringFormat = format, IntervalFormat = intervalFormat });
                    }
                    catch (Exception ex)
                    {
                        _logger.WarnFormat("Couldn't read format. Reason: {0}", ex);
                    }
                }
            }
            return formats;
        }

        public override void Insert(ConnectionInformation connectionInfo, Format document, IDbTransaction transaction)
        {
            var insert = new Insert(FORMATS_DB_TABLE, FORMATS_DB_TABLE_COLUMNS);
            // The id and the interval flag go in as constants; the name and the format string go
            // in as string parameters.
            insert.Values.Add(new SQLConstant(document.Id));
            insert.Values.Add(new SQLParameter(DbType.String, document.Name));
            insert.Values.Add(new SQLParameter(DbType.String, document.StringFormat));
            insert.Values.Add(new SQLConstant(document.IntervalFormat));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, insert, transaction);
        }

        public override void Update(ConnectionInformation connectionInfo, Format document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            var update = new Update(FORMATS_DB_TABLE);
            // Every column but ID is rewritten, whether it changed or not.
            update.AddColumn(FORMATS_DB_TABLE_COLUMNS[1], new SQLParameter(DbType.String, document.Name));
            update.AddColumn(FORMATS_DB_TABLE_COLUMNS[2], new SQLParameter(DbType.String, document.StringFormat));
            update.AddColumn(FORMATS_DB_TABLE_COLUMNS[3], new SQLConstant(document.IntervalFormat));
            // When no row has this ID, no row is changed and no error is raised here.
            update.Where = new SQLMathExpression(new SQLColumn(update.Table, FORMATS_DB_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(document.Id));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, update, transaction);
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            var delete = new Delete(FORMATS_DB_TABLE);
            // Deletes the single row with this ID; an unknown ID deletes nothing.
            delete.Where = new SQLMathExpression(new SQLColumn(delete.From, FORMATS_DB_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(id));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, delete, transaction);
        }
    }
}
