/*
 * Keeps date-time named formats in the DATETIMENAMEDFORMATS table. A named format is stored as one
 * row for each date-time format. Those rows share the named format's ID and differ in
 * DATETIMEFORMATID. Save and Delete both start with DeleteNamedFormats, which deletes rows by ID
 * and removes the matching entry from each DateTimeFormat's NamedFormats list returned by
 * DateTimeFormatRepository.ReadAll. Save then writes a new row for each format and adds a copy to
 * that format's list. InsertAllByFormatId and DeleteByFormatId work from the other side and
 * replace all rows of one date-time format.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    internal class DateTimeNamedFormatRepository : BaseInsightObjectRepository<DateTimeNamedFormat>
    {
        /// <summary>
        /// The logger instance for the class.
        /// </summary>
        // ReSharper disable once StaticFieldInGenericType
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DateTimeNamedFormatRepository));
        private const string DATE_TIME_NAMED_FORMATS_TABLE = "DATETIMENAMEDFORMATS";

        /// <summary>
        /// Order matters here. Create reads values and both insert paths write them in exactly this
        /// order. Deletes pick the ID column as index 0 and the DATETIMEFORMATID column as index 1.
        /// </summary>
        private static readonly string[] DATE_TIME_NAMED_FORMATS_TABLE_COLUMNS = new string[] { "ID", "DATETIMEFORMATID", "NAME", "FORMAT", "WITHTIME" };

        public override List<DateTimeNamedFormat> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return ReadAll(connectionInfo, transaction);
        }

        /// <summary>
        /// The parameter named user is the named format being stored.
        /// </summary>
        public override void Insert(ConnectionInformation connectionInfo, DateTimeNamedFormat user, IDbTransaction transaction)
        {
            Save(connectionInfo, user, transaction);
        }

        /// <summary>
        /// user and getOldDocument are not used, so an update is the same delete-and-reinsert as an
        /// insert.
        /// </summary>
        public override void Update(ConnectionInformation connectionInfo, DateTimeNamedFormat document,
            User user, Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            Save(connectionInfo, document, transaction);
        }

        private static void Save(ConnectionInformation connectionInfo, DateTimeNamedFormat document, IDbTransaction transaction)
        {
            // Every existing row with this ID is removed first, so Insert and Update can both call
            // Save on one document without duplicating rows.
            DeleteNamedFormats(connectionInfo, document.Id, transaction);

            // For example, with date-time formats A, B and C, three rows are inserted with the
            // same ID and DATETIMEFORMATIDs A, B and C. With no date-time formats, the old rows
            // are deleted and nothing is inserted.
            List<KeyValuePair<Guid, DateTimeFormat>> dateTimeFormats = GetDateTimeFormats(connectionInfo, transaction);
            foreach (var dateTimeFormat in dateTimeFormats)
            {
                // The document's own DateTimeFormatId is overwritten on each pass and ends up
                // holding the key of the last format.
                document.DateTimeFormatId = dateTimeFormat.Key;
                InsertNamedFormat(connectionInfo, document, transaction);
                
                // The list gets the result of DeepClone rather than document itself, because
                // document's DateTimeFormatId is reassigned on the next pass.
                dateTimeFormat.Value.NamedFormats.Add(document.DeepClone<DateTimeNamedFormat>());
            }
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            DeleteNamedFormats(connectionInfo, id , transaction);
        }
        /// <summary>
        /// Executes a select query returning all named formats.
        /// </summary>
        /// <param name="connectionInfo">The database connection information.</param>
        /// <param name="transaction">The transaction to run in.</param>
        /// <returns>All named formats.</returns>
        public static List<DateTimeNamedFormat> ReadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            var rslt = new List<DateTimeNamedFormat>();

            var query = new Select(DATE_TIME_NAMED_FORMATS_TABLE, DATE_TIME_NAMED_FORMATS_TABLE_COLUMNS);
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInfo, query, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var format = Create(reader);
                    rslt.Add(format);
                }
            }
            return rslt;
        }

        /// <summary>
        /// Groups the same rows ReadAll returns by DATETIMEFORMATID. A date-time format with no
        /// rows gets no key at all, so callers see a missing entry rather than an empty list.
        /// </summary>
        public static Dictionary<Guid, List<DateTimeNamedFormat>> ReadAllDateTimeNamedFormats(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            var dict = new Dictionary<Guid, List<DateTimeNamedFormat>>();

            var query = new Select(DATE_TIME_NAMED_FORMATS_TABLE, DATE_TIME_NAMED_FORMATS_TABLE_COLUMNS);
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInfo, query, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    var format = Create(reader);
                    if (!dict.ContainsKey(format.DateTimeFormatId))
                    {
                        dict.Add(format.DateTimeFormatId, new List<DateTimeNamedFormat>());
                    }

                    dict[format.DateTimeFormatId].Add(format);
                }
            }
            return dict;
        }

        private static List<KeyValuePair<Guid, DateTimeFormat>> GetDateTimeFormats(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            // Pairs each DateTimeFormat with its Id and keeps the order that
            // DateTimeFormatRepository.ReadAll returns.
            return DateTimeFormatRepository.ReadAll(connectionInfo, transaction)
                .Select(f => new KeyValuePair<Guid, DateTimeFormat>(f.Id, f))
                .ToList();
        }

        private static void DeleteNamedFormats(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            var delete = new Delete(DATE_TIME_NAMED_FORMATS_TABLE);
            // The match is on the ID column, so every row of this named format is deleted, one for
            // each date-time format.
            delete.Where = new SQLMathExpression(
                new SQLColumn(delete.From, DATE_TIME_NAMED_FORMATS_TABLE_COLUMNS[0]),
                SQLOperator.Equal,
                new SQLConstant(id));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, delete, transaction);

            var dateTimeFormats = GetDateTimeFormats(connectionInfo, transaction);
            foreach (var keyValuePair in dateTimeFormats)
            {
                // Only the first entry with this Id is removed from each list. Formats that hold
                // no such entry give null and are skipped.
                var namedFormat = keyValuePair.Value.NamedFormats
                    .FirstOrDefault(format => format.Id == id);
                if (namedFormat != null)
                {
                    keyValuePair.Value.NamedFormats.Remove(namedFormat);                    
                }
            }            
        }

        private static void InsertNamedFormat(ConnectionInformation connectionInfo,
            DateTimeNamedFormat format, IDbTransaction transaction)
        {                        
            var insert = new Insert(DATE_TIME_NAMED_FORMATS_TABLE, DATE_TIME_NAMED_FORMATS_TABLE_COLUMNS);
            insert.Values.Add(new SQLConstant(format.Id));
            insert.Values.Add(new SQLConstant(format.DateTimeFormatId));
            insert.Values.Add(new SQLConstant(format.Name));
            // A null Format is stored as an empty string, so reading the row back gives "" rather
            // than null.
            insert.Values.Add(new SQLConstant(format.Format ?? ""));
            insert.Values.Add(new SQLConstant(format.WithTime));

            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, insert, transaction);
        }

        /// <summary>
        /// Replaces all named formats of date-time format id. Rows with that DATETIMEFORMATID are
        /// deleted first. Each given format is then inserted with id as its DATETIMEFORMATID,
        /// whatever its own DateTimeFormatId holds. An empty sequence only clears the rows. Unlike
        /// Save, this does not touch any NamedFormats list.
        /// </summary>
        public static void InsertAllByFormatId(ConnectionInformation connectionInfo,
            IEnumerable<DateTimeNamedFormat> formats, Guid id, IDbTransaction transaction)
        {
            DeleteByFormatId(connectionInfo, id, transaction);
            foreach (var format in formats)
            {
                var insert = new Insert(DATE_TIME_NAMED_FORMATS_TABLE, DATE_TIME_NAMED_FORMATS_TABLE_COLUMNS);
                insert.Values.Add(new SQLConstant(format.Id));
                insert.Values.Add(new SQLConstant(id));
                insert.Values.Add(new SQLConstant(format.Name));
                insert.Values.Add(new SQLConstant(format.Format ?? ""));
                insert.Values.Add(new SQLConstant(format.WithTime));

                SQLQueryExecutor.ExecuteNonQuery(connectionInfo, insert, transaction);
            }
        }

        public static void DeleteByFormatId(ConnectionInformation connectionInfo,
            Guid id, IDbTransaction transaction)
        {
            var delete = new Delete(DATE_TIME_NAMED_FORMATS_TABLE);
            delete.Where = new SQLMathExpression(
                new SQLColumn(delete.From, DATE_TIME_NAMED_FORMATS_TABLE_COLUMNS[1]),
                SQLOperator.Equal,
                new SQLConstant(id));

            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, delete, transaction);
        }
        /// <summary>
        /// Creates a named format from the data in the reader.
        /// </summary>
        /// <param name="rdr">The reader positioned on a row.</param>
        /// <returns>The named format.</returns>
        private static DateTimeNamedFormat Create(ReaderWrapper rdr)
        {
            Guid fid = Guid.Empty;
            // Each GetNextColumnValue call reads the column after the previous one, counting from
            // the reset done by ReadAndResetColumnIndex. These five reads must stay in the
            // select's column order.
            rdr.GetNextColumnValue(ref fid);

            Guid eid = Guid.Empty;
            rdr.GetNextColumnValue(ref eid);

            string name = null;
            rdr.GetNextColumnValue(ref name);

            string format = null;
            rdr.GetNextColumnValue(ref format);

            bool withTime = false;
            rdr.GetNextColumnValue(ref withTime);

            // DateTimeFormatId is set after construction because the constructor takes only the
            // ID, name, format and time flag.
            var namedFormat = new DateTimeNamedFormat(fid, name, format, withTime)
            {
                DateTimeFormatId = eid
            };

            return namedFormat;
        }
    }
}
