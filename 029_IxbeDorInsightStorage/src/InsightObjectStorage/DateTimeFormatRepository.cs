/*
 * Stores date/time formats in two tables: one main row per format, and child rows of
 * interval/frequency formats keyed by the format's id. Named formats are handed to
 * DateTimeNamedFormatRepository. Insert and Update write the main row first, then AfterSave
 * rewrites the child rows. Reading runs a single left-joined select ordered by id and folds
 * adjacent rows that share an id into one DateTimeFormat, attaching named formats that were loaded
 * beforehand. Every statement runs on the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    internal class DateTimeFormatRepository : BaseInsightObjectRepository<DateTimeFormat>
    {
        private const string DATE_TIME_FORMATS_TABLE = "DATETIMEFORMATS";
        private const string DATE_TIME_CUSTOM_FORMATS_TABLE = "DATETIMECUSTOMFORMATS";

        private static readonly ILog _logger = LogManager.GetLogger(typeof (DateTimeFormatRepository));

        /// <summary>
        /// Column order matters. GetUpdate addresses these columns by index 0 to 3, GetInsert
        /// supplies values in this order, and Create reads them from the select in this same order.
        /// </summary>
        private static readonly string[] DATE_TIME_FORMATS_TABLE_COLUMNS =
           {
               "ID",
               "NAME",
               "FIRSTDAYOFWEEK",               
               "LOCALE"
           };

        /// <summary>
        /// Index 0 holds the owning format's id, not a separate row id. GetSelect appends indexes 1
        /// to 4 after the main columns, and CreateCustomFormat reads them in that order.
        /// </summary>
        private static readonly string[] DATE_TIME_CUSTOM_FORMATS_TABLE_COLUMNS =
           {
               "ID",               
               "INTERVAL",
               "FREQUENCY",
               "LONGFORMAT",
               "SHORTFORMAT"
           };

        public override List<DateTimeFormat> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return ReadAll(connectionInfo, transaction);
        }

        public override void Insert(ConnectionInformation connectionInfo, DateTimeFormat user, IDbTransaction transaction)
        {
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, GetInsert(user), transaction);
            // The getter returning null tells AfterSave there is no previous version, so no custom
            // rows are deleted before the new ones are inserted.
            AfterSave(connectionInfo, user, () => null, transaction);
        }

        public override void Update(ConnectionInformation connectionInfo, DateTimeFormat document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, GetUpdate(document), transaction);
            AfterSave(connectionInfo, document, getOldDocument, transaction);
        }

        private void AfterSave(ConnectionInformation connectionInfo, DateTimeFormat format, Func<InsightObject> getOldDocument,
                              IDbTransaction transaction)
        {
            // Custom rows are removed by the old document's id before the current list is written.
            // On update this replaces the child rows instead of adding to them.
            var oldDateFormat = (DateTimeFormat) getOldDocument();
            if (oldDateFormat != null)
                DeleteCustomFormats(connectionInfo, oldDateFormat.Id, transaction);

            // Inserts one row per entry in format.Formats. An empty list inserts nothing.
            InsertCustomFormats(connectionInfo, format, transaction);

            DateTimeNamedFormatRepository.InsertAllByFormatId(connectionInfo, format.NamedFormats, format.Id, transaction);
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            // Removes the main row, then the named formats and custom rows that carry the same id,
            // all inside the caller's transaction.
            DeleteFormat(connectionInfo, id, transaction);

            DateTimeNamedFormatRepository.DeleteByFormatId(connectionInfo, id, transaction);
            DeleteCustomFormats(connectionInfo, id, transaction);
        }

        internal static List<DateTimeFormat> ReadAll(ConnectionInformation connection, IDbTransaction transaction)
        {
            var items = new List<DateTimeFormat>();

            Dictionary<Guid, List<DateTimeNamedFormat>> namedFormatDictionary;
            // If named formats can't be read, the failure is logged and an empty dictionary is
            // used instead. Formats still load, just with no named formats attached.
            try
            {
                namedFormatDictionary = DateTimeNamedFormatRepository.ReadAllDateTimeNamedFormats(connection, transaction);
            }
            catch (Exception e)
            {
                _logger.WarnFormat("Couldn't read date time named formats. Reason: {0}", e);
                namedFormatDictionary = new Dictionary<Guid, List<DateTimeNamedFormat>>();
            }

            // Each result row is a main row joined with at most one custom row. A format with
            // three custom formats gives three rows sharing its id; a format with none gives one
            // row whose custom columns are empty.
            using (ReaderWrapper rdr = SQLQueryExecutor.ExecuteReader(connection, GetSelect(), transaction))
            {
                DateTimeFormat dateTimeFormat = null;

                while (rdr.ReadAndResetColumnIndex())
                {
                    DateTimeFormat tmp;
                    try
                    {
                        // If the main columns of a row fail to parse, the whole row is skipped,
                        // including its custom columns.
                        tmp = Create(rdr);
                    }
                    catch (Exception e)
                    {
                        _logger.WarnFormat("Couldn't read format. Reason: {0}", e);
                        continue;
                    }

                    // Grouping depends on GetSelect ordering by id, so that rows of one format are
                    // adjacent. For example, rows with ids A, A, B produce two objects, and the
                    // second A row only adds its custom format to the first.
                    if (dateTimeFormat == null || dateTimeFormat.Id != tmp.Id)
                    {
                        dateTimeFormat = tmp;
                        if (namedFormatDictionary.ContainsKey(dateTimeFormat.Id))
                        {
                            dateTimeFormat.NamedFormats = namedFormatDictionary[dateTimeFormat.Id];
                        }
                        items.Add(dateTimeFormat);
                    }

                    try
                    {
                        // The reader continues from the column after LOCALE because Create has
                        // already advanced the column index. ReadAndResetColumnIndex restarts the
                        // index for each row.
                        DateTimeIntervalFrequencyFormat customFormat = CreateCustomFormat(rdr);
                        if (customFormat != null)
                            dateTimeFormat.Formats.Add(customFormat);
                    }
                    catch (Exception e)
                    {
                        _logger.WarnFormat("Couldn't read format. Reason: {0}", e);
                    }

                }
            }

            return items;
        }

        /// <summary>
        /// The id is used only in the WHERE clause and never changed. FirstDayOfWeek is stored as
        /// its enum name, for example "Monday", which Create turns back into the enum with
        /// Enum.Parse.
        /// </summary>
        private static ISQLQuery GetUpdate(DateTimeFormat format)
        {
            var update = new Update(DATE_TIME_FORMATS_TABLE);

            update.AddColumn(DATE_TIME_FORMATS_TABLE_COLUMNS[1], new SQLConstant(format.Name));
            update.AddColumn(DATE_TIME_FORMATS_TABLE_COLUMNS[2], new SQLConstant(format.FirstDayOfWeek.ToString()));            
            update.AddColumn(DATE_TIME_FORMATS_TABLE_COLUMNS[3], new SQLConstant(format.Locale));            

            update.Where = new SQLMathExpression(new SQLColumn(update.Table, DATE_TIME_FORMATS_TABLE_COLUMNS[0]),
                                                 SQLOperator.Equal,
                                                 new SQLConstant(format.Id));

            return update;
        }

        private static ISQLQuery GetInsert(DateTimeFormat format)
        {
            // Values must follow the column order of DATE_TIME_FORMATS_TABLE_COLUMNS: id, name,
            // first day of week, locale.
            var insert = new Insert(DATE_TIME_FORMATS_TABLE, DATE_TIME_FORMATS_TABLE_COLUMNS)
            {
                Values = { new SQLConstant(format.Id), new SQLConstant(format.Name), new SQLConstant(format.FirstDayOfWeek.ToString()), new SQLConstant(format.Locale)
                }
            };

            return insert;
        }

        /// <summary>
        /// Removes every custom row whose id column equals the given format id.
        /// </summary>
        private static void DeleteCustomFormats(ConnectionInformation connection, Guid id, IDbTransaction transaction)
        {
            var delete = new Delete(DATE_TIME_CUSTOM_FORMATS_TABLE);
            delete.Where = new SQLMathExpression(new SQLColumn(delete.From, DATE_TIME_CUSTOM_FORMATS_TABLE_COLUMNS[0]),
                                                SQLOperator.Equal,
                                                new SQLConstant(id));
            SQLQueryExecutor.ExecuteNonQuery(connection, delete, transaction);
        }

        private static void InsertCustomFormats(ConnectionInformation connection, DateTimeFormat format, IDbTransaction transaction)
        {
            foreach (DateTimeIntervalFrequencyFormat customFormat in format.Formats)
            {
                var insert = new Insert(DATE_TIME_CUSTOM_FORMATS_TABLE, DATE_TIME_CUSTOM_FORMATS_TABLE_COLUMNS);
                insert.Values.Add(new SQLConstant(format.Id));                
                // Interval and frequency are stored as enum names, which CreateCustomFormat parses
                // back by name.
                insert.Values.Add(new SQLConstant(customFormat.Interval.ToString()));
                insert.Values.Add(new SQLConstant(customFormat.Frequency.ToString()));
                // A null or empty long or short format is written as an empty string.
                insert.Values.Add(new SQLConstant(string.IsNullOrEmpty(customFormat.LongFormat) ? "" : customFormat.LongFormat));
                insert.Values.Add(new SQLConstant(string.IsNullOrEmpty(customFormat.ShortFormat) ? "" : customFormat.ShortFormat));
                SQLQueryExecutor.ExecuteNonQuery(connection, insert, transaction);
            }
        }

        private static void DeleteFormat(ConnectionInformation connection, Guid id, IDbTransaction transaction)
        {
            var delete = new Delete(DATE_TIME_FORMATS_TABLE);
            delete.Where = new SQLMathExpression(new SQLColumn(delete.From, DATE_TIME_FORMATS_TABLE_COLUMNS[0]),
                                                SQLOperator.Equal,
                                                new SQLConstant(id));
            SQLQueryExecutor.ExecuteNonQuery(connection, delete, transaction);
        }

        /// <summary>
        /// Selects the four main columns, then the four custom columns. The left join keeps formats
        /// that have no custom rows. Ordering by the main id is what lets ReadAll group adjacent
        /// rows.
        /// </summary>
        private static Select GetSelect()
        {
            var select = new Select(DATE_TIME_FORMATS_TABLE, DATE_TIME_FORMATS_TABLE_COLUMNS);
            SQLTable from = select.From;
            var table = new SQLTable(DATE_TIME_CUSTOM_FORMATS_TABLE, null);
            select.AddColumn(new SQLColumn(table, DATE_TIME_CUSTOM_FORMATS_TABLE_COLUMNS[1]));
            select.AddColumn(new SQLColumn(table, DATE_TIME_CUSTOM_FORMATS_TABLE_COLUMNS[2]));
            select.AddColumn(new SQLColumn(table, DATE_TIME_CUSTOM_FORMATS_TABLE_COLUMNS[3]));
            select.AddColumn(new SQLColumn(table, DATE_TIME_CUSTOM_FORMATS_TABLE_COLUMNS[4]));
            select.AddJoin(EJoinType.Left, table,
                           new SQLMathExpression(new SQLColumn(from, DATE_TIME_FORMATS_TABLE_COLUMNS[0]),
                                                 SQLOperator.Equal,
                                                 new SQLColumn(table, DATE_TIME_CUSTOM_FORMATS_TABLE_COLUMNS[0])));
            select.OrderItems.Add(new OrderByItem(new SQLColumn(from, DATE_TIME_FORMATS_TABLE_COLUMNS[0])));
            return select;
        }

        /// <summary>
        /// Reads the four main columns in order. Enum.Parse throws on an unknown day name, and
        /// ToLower throws if locale is null. ReadAll catches both and skips the row.
        /// </summary>
        private static DateTimeFormat Create(ReaderWrapper rdr)
        {
            var id = Guid.Empty;
            rdr.GetNextColumnValue(ref id);
            string name = null;
            rdr.GetNextColumnValue(ref name);
            string fstOfWeek = null;
            rdr.GetNextColumnValue(ref fstOfWeek);
            string locale = null;
            rdr.GetNextColumnValue(ref locale);
            // The locale is lower-cased on load, so "en-US" becomes "en-us".
            return new DateTimeFormat(id, name, (DayOfWeek)Enum.Parse(typeof(DayOfWeek), fstOfWeek), locale.ToLower());
        }

        /// <summary>
        /// Returns null when the first custom column yields no value, which is what a format row
        /// without custom formats produces. Unknown interval or frequency names throw; ReadAll logs
        /// this and keeps the format without that entry.
        /// </summary>
        private static DateTimeIntervalFrequencyFormat CreateCustomFormat(ReaderWrapper rdr)
        {
            string interval = null;
            if (!rdr.GetNextColumnValue(ref interval)) return null;

            string frequency = null;
            rdr.GetNextColumnValue(ref frequency);
            // The defaults are empty strings, so a column that yields no value leaves the long or
            // short format empty.
            string longFormat = string.Empty;
            rdr.GetNextColumnValue(ref longFormat);
            string shortFormat = string.Empty;
            rdr.GetNextColumnValue(ref shortFormat);
            return new DateTimeIntervalFrequencyFormat((EIntervalType)Enum.Parse(typeof(EIntervalType), interval),
                                                       (EFrequencyFormat)Enum.Parse(typeof(EFrequencyFormat), frequency),
                                                       longFormat,
                                                       shortFormat);
        }
    }
}
