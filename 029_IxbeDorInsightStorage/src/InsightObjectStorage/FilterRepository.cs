/*
 * Stores filters in the FILTERS table. Each filter's list of AdminQuery objects is written to the
 * VALUE column as XML text turned into bytes. Insert and Update both serialize through
 * GetQueryObject and write a Guid.Empty source ID as NULL. Update and Delete match rows on the ID
 * column. ReadAll reverses the conversion, turning stored bytes back into queries. It also accepts
 * values that are not serialized XML by wrapping the whole text in one AdminQuery. A row that
 * fails to read is logged and skipped, and the rest of the load goes on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    internal class FilterRepository : BaseInsightObjectRepository<Filter>
    {
        /// <summary>
        /// The logger instance for the class.
        /// </summary>
        // ReSharper disable once StaticFieldInGenericType
        private static readonly ILog _logger = LogManager.GetLogger(typeof(FilterRepository));
        private const string FILTERS_DB_TABLE = "FILTERS";

        /// <summary>
        /// Positions matter here. Index 0 is the key for Update and Delete, indexes 1 to 3 are the
        /// columns Update sets, and ReadAll reads the columns in this order.
        /// </summary>
        private static readonly string[] FILTERS_DB_TABLE_COLUMNS = new string[] { "ID", "NAME", "SOURCEID", "VALUE" };

        public override List<Filter> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return ReadAll(connectionInfo, transaction);
        }

        /// <summary>
        /// The parameter named user is the filter being inserted.
        /// </summary>
        public override void Insert(ConnectionInformation connectionInfo, Filter user, IDbTransaction transaction)
        {
            var byteArray = GetQueryObject(user);

            var insert = new Insert(FILTERS_DB_TABLE, FILTERS_DB_TABLE_COLUMNS);
            insert.Values.Add(new SQLConstant(user.Id));
            insert.Values.Add(new SQLConstant(user.Name));
            // Guid.Empty stands for no source and is stored as NULL.
            insert.Values.Add(user.SourceId != Guid.Empty ? new SQLConstant(user.SourceId) : new SQLConstant(DBNull.Value));
            // The serialized queries are passed as a binary parameter, not as a constant.
            insert.Values.Add(new SQLParameter(DbType.Binary, byteArray));

            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, insert, transaction);
        }

        /// <summary>
        /// Serializes the filter's Queries list with XmlSerializer into a StringWriter, then turns
        /// the text into bytes with TypeConversion.Encoding. ReadAll uses the same encoding to turn
        /// the bytes back into text.
        /// </summary>
        private static object GetQueryObject(Filter user)
        {
            var serializer = new XmlSerializer(typeof(List<AdminQuery>));

            var stringWriter = new StringWriter();            
            serializer.Serialize(stringWriter, user.Queries);

            var xml = stringWriter.ToString();

            return Common.TypeUtils.TypeConversion.Encoding.GetBytes(xml);
        }

        /// <summary>
        /// user and getOldDocument are not used, and every column except ID is overwritten with the
        /// document's current values.
        /// </summary>
        public override void Update(ConnectionInformation connectionInfo, Filter document,
            User user, Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            var byteArray = GetQueryObject(document);

            var update = new Update(FILTERS_DB_TABLE);

            update.AddColumn(FILTERS_DB_TABLE_COLUMNS[1], new SQLConstant(document.Name));
            update.AddColumn(FILTERS_DB_TABLE_COLUMNS[2], document.SourceId != Guid.Empty ? new SQLConstant(document.SourceId) : new SQLConstant(DBNull.Value));
            update.AddColumn(FILTERS_DB_TABLE_COLUMNS[3], new SQLParameter(DbType.Binary, byteArray));

            update.Where = new SQLMathExpression(
                new SQLColumn(update.Table, FILTERS_DB_TABLE_COLUMNS[0]),
                SQLOperator.Equal,
                new SQLConstant(document.Id));

            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, update, transaction);
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            var delete = new Delete(FILTERS_DB_TABLE);
            delete.Where = new SQLMathExpression(
                new SQLColumn(delete.From, FILTERS_DB_TABLE_COLUMNS[0]),
                SQLOperator.Equal,
                new SQLConstant(id));

            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, delete, transaction);
        }
        /// <summary>
        /// Executes a select query returning all filters.
        /// </summary>
        /// <param name="connection">The database connection information.</param>
        /// <param name="transaction">The transaction to run in.</param>
        /// <returns>All filters that could be read.</returns>
        private static List<Filter> ReadAll(ConnectionInformation connection, IDbTransaction transaction)
        {
            var filters = new List<Filter>();
            var query = new Select(FILTERS_DB_TABLE, FILTERS_DB_TABLE_COLUMNS);
            using (var reader = SQLQueryExecutor.ExecuteReader(connection, query, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    // Each row is read inside its own try, so an error in one row drops only that
                    // filter and the later rows are still read.
                    try
                    {
                        Guid id = Guid.Empty;
                        reader.GetNextColumnValue(ref id);
                        string name = null;
                        reader.GetNextColumnValue(ref name);
                        Guid sourceId = Guid.Empty;
                        reader.GetNextColumnValue(ref sourceId);

                        var filter = new Filter(id, name, sourceId);

                        byte[] queryValue = null;
                        // The queries are filled only when GetNextColumnValue returns true for the
                        // VALUE column.
                        if (reader.GetNextColumnValue(ref queryValue))
                        {
                            var xml = Common.TypeUtils.TypeConversion.Encoding.GetString(queryValue);
                            // Text that starts with an XML declaration, as the XmlSerializer
                            // output from GetQueryObject does, is deserialized as a
                            // List<AdminQuery>.
                            if (xml.StartsWith("<?xml"))
                            {
                                var serializer = new XmlSerializer(typeof(List<AdminQuery>));
                                var stringReader = new StringReader(xml);
                                filter.Queries = (List<AdminQuery>) serializer.Deserialize(stringReader);
                            }
                            else
                            {
                                // Any other text becomes a single AdminQuery whose first two
                                // arguments are null and whose third is the whole text.
                                filter.Queries.Add(new AdminQuery(null, null, xml));       
                            }                                                     
                        }

                        filters.Add(filter);
                    }
                    catch (Exception ex)
                    {
                        // The exception is formatted into the warning as a whole, so its details
                        // are kept in the log.
                        _logger.WarnFormat("Couldn't read filter. Reason: {0}", ex);
                    }
                }
            }
            return filters;
        }
    }
}
