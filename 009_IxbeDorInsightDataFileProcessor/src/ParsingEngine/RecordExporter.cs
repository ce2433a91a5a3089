/*
 * Writes parsed records into database tables, one table for each distinct mapping table. The first
 * record of each kind creates a Table helper, which creates or extends the target table, sets up
 * its indexes and lays out an insert row. Each row holds the job id, the record id, an optional
 * parent id and the mapped fields. Rows are buffered and written in batches, either when a batch
 * fills or when Flush is called. A failed batch is retried row by row. Field text is converted by
 * Parse, which turns null tokens, empty input and parse failures into DBNull. Parse and truncation
 * messages are capped by counters shared across all tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage.ExternalData;

namespace IxbeDor.Insight.DataFileProcessor.ParsingEngine
{
    public sealed class RecordExporter
    {
        #region private

        /// <summary>
        /// After trimming, non-string values that match any of these tokens case-insensitively are
        /// stored as DBNull without being reported as errors.
        /// </summary>
        private static readonly string[] Nulls = {"null", "nil", "n/a", "#n/a", "-", "...", "?", "???"};
        /// <summary>
        /// A non-string value containing none of these characters is reported as an error without
        /// any parse attempt.
        /// </summary>
        private static readonly char[] Digits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

        private readonly JobFileDS _jobFile;
        private readonly ConnectionInformation _connection;
        private readonly bool _stopOnError;

        /// <summary>
        /// Caps the parse-error and truncation messages separately. Both counters are shared by
        /// every table of this exporter.
        /// </summary>
        private const int MaxLogCount = 100;
        private int InfoCount = 0;
        private int ErrorCount = 0;

        private readonly ParsingLogger _parsingLogger;
        private readonly DataAccessManager _dataAccessManager;

        private string PKName
        {
            get
            {
                return _dataAccessManager.DataLoaderSettings.ParsingEngine.ExportPrimaryKeyName;
            }
        }

        private string JobIdName
        {
            get
            {
                return _dataAccessManager.DataLoaderSettings.ParsingEngine.ExportJobIdColumnName;
            }
        }

        private string RecordIdName
        {
            get
            {
                return _dataAccessManager.DataLoaderSettings.ParsingEngine.ExportRecordIdColumnName;
            }
        }

        private string ParentIdName
        {
            get
            {
                return _dataAccessManager.DataLoaderSettings.ParsingEngine.ExportParentIdColumnName;
            }
        }

        private int StdColumnLength
        {
            get
            {
                return _dataAccessManager.DataLoaderSettings.ParsingEngine.ExportStringLength;
            }
        }

        private int ExportBatchSize
        {
            get
            {
                return _dataAccessManager.DataLoaderSettings.ParsingEngine.ExportBatchSize;
            }
        }
              
        /// <summary>
        /// Holds the tables in the order they were first seen. Flush follows this order, and parent
        /// lookups only find tables created earlier.
        /// </summary>
        private readonly List<Table> _tables = new List<Table>() ;

        #endregion

        #region constructor

        public RecordExporter(ConnectionInformation connectionInformation, JobFileDS jobFile, bool stopOnError, ParsingLogger parsingLogger, DataAccessManager dataAccessManager)
        {
            this._connection = connectionInformation;
            this._jobFile = jobFile;
            this._stopOnError = stopOnError;
            this._parsingLogger = parsingLogger;
            this._dataAccessManager = dataAccessManager;
        }

        #endregion

        #region public

        public void Export(ParsingTemplateDS template, RecordDS record, ParsedRecord parsedRecord)
        {
            // Tables are keyed by mapping table, not by record, so two record types that map to
            // the same table share one Table and its first-record setup.
            var table = _tables.Find(t=>t.Record.MappingTable==record.MappingTable);

            if (table == null)
            {
                // A parent record with a blank mapping table is treated as having no parent.
                var parentRecord = template.GetRecord(record.HierarchyBelongsToRecord);

                if ((parentRecord != null) && string.IsNullOrWhiteSpace(parentRecord.MappingTable))
                    parentRecord = null;

                // The parent link is resolved only when the child table is created. If the
                // parent's table does not exist yet, the child stays unlinked for the rest of the
                // export.
                var parent = (parentRecord == null) ? null : _tables.Find(t => t.Record.MappingTable == parentRecord.MappingTable);

                // The parent-id column is decided by the first record of this table alone: it is
                // included if there is a linked parent or if that record has ParentId of 0 or
                // more.
                table = new Table(this._connection, record, this._jobFile, parent, parsedRecord.ParentId >= 0, this._stopOnError, this, _parsingLogger);
                _tables.Add(table);
            }
            table.Add(parsedRecord);
        }

        public void Flush()
        {
            foreach (var table in _tables)
                table.Flush();
        }

        #endregion

        #region Table

        /// <summary>
        /// Owns one target table: its schema setup, the insert column layout, the pending row
        /// buffer and the id counters that child tables read.
        /// </summary>
        private sealed class Table
        {
            #region Public members

            public readonly Table Parent;
            public readonly RecordDS Record;

            public Table(ConnectionInformation connection, RecordDS record, JobFileDS jobFile, Table parent, bool parentId,
                bool stopOnError, RecordExporter recordExporter, ParsingLogger parsingLogger)
            {
                this.Record = record;
                this.Parent = parent;

                this._connection = connection;
                this._jobFile = jobFile;
                this._stopOnError = stopOnError;
                this._recordExporter = recordExporter;
                this._tableParsingLogger = parsingLogger;

                // Lists the system columns this table should have. Entries that cannot be added to
                // an existing table are removed, so the insert layout below skips them.
                var columnsOrder = new List<string>
                {
                    recordExporter.JobIdName,
                    recordExporter.RecordIdName
                };

                if ((parent != null) || parentId)
                    columnsOrder.Add(recordExporter.ParentIdName);

                var service = new DirectDataAccessService();
                List<DataSourceField> schema;
                var tableName = Record.MappingTable;
                // The name is null when the record has no primary key. Otherwise it is the key's
                // mapping column, or the configured default name when that column is blank.
                var primaryKeyName = (Record.PrimaryKey == null) ? default : (string.IsNullOrWhiteSpace(Record.PrimaryKey.MappingColumn)) ? recordExporter.PKName : Record.PrimaryKey.MappingColumn;
                var status = ConnectionManager.IsTableExist(_connection, tableName);

                if (status)
                {
                    // On an existing table this runs before any columns are added.
                    CreateIndex(tableName, primaryKeyName);

                    schema = service.GetTableFields(_connection, record.MappingTable);

                    // The loop iterates over a copy, because the catch block can remove entries
                    // from columnsOrder.
                    foreach (var columnName in columnsOrder.ToArray())
                    {
                        var exists = schema.Any(i => i.DBName == columnName);

                        if (!exists)
                        {
                            var alter = new SqlAlterTable(Record.MappingTable, SqlColumnOperation.Add);

                            alter.Columns.Add((columnName == recordExporter.PKName) ? GetAutoPrimaryKey(alter.Table) : GetColumn(alter.Table, columnName, DbType.Int32, false));

                            try
                            {
                                SqlQueryExecutor.ExecuteNonQuery(_connection, alter);
                            }
                            catch (Exception ex)
                            {
                                // An error message containing "exists" or that Oracle code means
                                // the column is present, so it stays in the layout. Any other
                                // failure drops it. Both cases are logged.
                                if ((ex.Message.IndexOf("exists", StringComparison.InvariantCultureIgnoreCase) < 0) &&
                                    (ex.Message.IndexOf("ORA-01430", StringComparison.InvariantCultureIgnoreCase) < 0))
                                {
                                    columnsOrder.Remove(columnName);
                                }
                                _tableParsingLogger.Error(ex, "Failed to add a column \"{0}\" to table \"{1}\"", columnName, Record.MappingTable);
                            }
                        }
                    }

                    // Mapped fields missing from the table are added as nullable columns. Failures
                    // are only logged, so inserts into that column fail later.
                    foreach (var field in Record.Fields)
                    {
                        if (field.IsMapped)
                        {
                            var exists = schema.Any(i => i.DBName == field.MappingColumn);

                            if (!exists)
                            {
                                var alter = new SqlAlterTable(Record.MappingTable, SqlColumnOperation.Add);

                                alter.Columns.Add(GetColumn(alter.Table, field.MappingColumn, GetDbType(field.DataType),
                                    true, field.Length));

                                try
                                {
                                    SqlQueryExecutor.ExecuteNonQuery(_connection, alter);
                                }
                                catch (Exception ex)
                                {
                                    _tableParsingLogger.Error(ex, "Failed to add a column \"{0}\" to table \"{1}\"", field.MappingColumn, Record.MappingTable);
                                }
                            }
                        }
                    }
                }
                else
                {
                    var create = new SqlCreateTable(tableName, false);

                    // An auto-increment key is created only when the key resolves to the
                    // configured default name.
                    if (primaryKeyName == recordExporter.PKName)
                    {
                        create.Columns.Add(GetAutoPrimaryKey(create.Table));
                        columnsOrder.Add(recordExporter.PKName);
                    }

                    create.Columns.Add(GetColumn(create.Table, recordExporter.JobIdName, DbType.Int32, false));
                    create.Columns.Add(GetColumn(create.Table, recordExporter.RecordIdName, DbType.Int32, false));

                    if ((parent != null) || parentId)
                        create.Columns.Add(GetColumn(create.Table, recordExporter.ParentIdName, DbType.Int32, false));

                    foreach (var field in Record.Fields)
                    {
                        if (field.IsMapped)
                            create.Columns.Add(GetColumn(create.Table, field.MappingColumn, GetDbType(field.DataType),
                                true, field.Length));
                    }

                    // Unlike column additions, a failed CREATE is not caught, so the exception
                    // propagates out of the constructor and out of Export.
                    SqlQueryExecutor.ExecuteNonQuery(_connection, create);

                    if (primaryKeyName != default)
                        CreateIndex(tableName, primaryKeyName, true);
                }

                // The schema is read again so that the length of every string column, including
                // any just created, can be recorded for truncation in Add.
                schema = service.GetTableFields(_connection, record.MappingTable);

                foreach (var field in schema)
                {
                    switch (field.Type)
                    {
                        case ETypeKind.String:
                        case ETypeKind.TextChar:

                            if (field.Length > 0)
                                _length[field.DBName] = field.Length;

                            break;
                    }
                }

                this._insert = new SqlFastInsert(Record.MappingTable, false);
                this._parsed = new List<ParsedRecord>();

                // Only on Sybase is the auto-increment key put in the insert layout, and only for
                // a table created here with that key.
                if ((connection.DatabaseType == EDatabaseType.SyBase) && columnsOrder.Contains(recordExporter.PKName))
                    _insert.AddColumn(GetAutoPrimaryKey(_insert.Table));

                if (columnsOrder.Contains(recordExporter.JobIdName))
                {
                    // Each system column's position is the column count at the moment it is added.
                    // It stays -1 when the column is absent.
                    this._indexJobId = _insert.Columns.Count;
                    _insert.AddColumn(recordExporter.JobIdName, DbType.Int32, null);
                }

                if (columnsOrder.Contains(recordExporter.RecordIdName))
                {
                    this._indexRecordId = _insert.Columns.Count;
                    _insert.AddColumn(recordExporter.RecordIdName, DbType.Int32, null);
                }

                if (columnsOrder.Contains(recordExporter.ParentIdName))
                {
                    this._indexParentId = _insert.Columns.Count;
                    _insert.AddColumn(recordExporter.ParentIdName, DbType.Int32, null);
                }

                // Maps each field's position in Record.Fields to its insert column, or -1 when the
                // field is unmapped.
                this._index = new int[Record.Fields.Count];

                for (var i = 0; i < Record.Fields.Count; i++)
                {
                    var field = Record.Fields[i];
                    if (!field.IsMapped)
                    {
                        _index[i] = -1;
                    }
                    else
                    {
                        _index[i] = _insert.Columns.Count;
                        _insert.AddColumn(field.MappingColumn, GetDbType(field.DataType), null);
                    }
                }
            }

            /// <summary>
            /// Drops any old IDX_ index on an existing table, then creates a unique clustered INDX_
            /// index on the job id and the given column. For an existing table this happens only
            /// when INDX_ is not already there. Errors at either step are only logged.
            /// </summary>
            private void CreateIndex(string tableName, string columnName, bool forNewTable = false)
            {
                var indexName = string.Format("IDX_{0}", tableName);

                try
                {
                    if (!forNewTable)
                    {
                        if (ConnectionManager.IsIndexExists(_connection, tableName, indexName))
                        {
                            var drop = new SqlDropIndex(indexName, tableName);

                            SqlQueryExecutor.ExecuteNonQuery(_connection, drop);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _tableParsingLogger.Error(ex, "Failed to drop index t\"{0}\" on table \"{1}\"", indexName, tableName);
                }

                indexName = string.Format("INDX_{0}", tableName);

                try
                {
                    // A new table never has the index yet, so the existence query is skipped.
                    var create = (forNewTable) || (!ConnectionManager.IsIndexExists(_connection, tableName, indexName));

                    // When no key column is given, no index is created.
                    if (create && (!string.IsNullOrEmpty(columnName)))
                    {
                        var query = new SqlCreateIndex(indexName, tableName, new[] { _recordExporter.JobIdName, columnName })
                        {
                            IsClustered = true,
                            IsUnique = true
                        };

                        SqlQueryExecutor.ExecuteNonQuery(_connection, query);
                    }
                }
                catch (Exception ex)
                {
                    _tableParsingLogger.Error(ex, "Failed to add an index t\"{0}\" to table \"{1}\"", indexName, tableName);
                }
            }

            public void Add(ParsedRecord parsedRecord)
            {
                // Unset slots, such as an auto-increment key at position 0, stay null.
                var values = new object[_insert.Columns.Count];

                // -1 is written when there is no job file.
                if (_indexJobId >= 0)
                    values[_indexJobId] = (_jobFile == null) ? -1L : _jobFile.JobId;

                // Records without their own id get a running number for each table, starting at 1.
                // The id written is also what child tables take as their parent id.
                if (_indexRecordId >= 0)
                    values[_indexRecordId] = _lastRecordId = (parsedRecord.RecordId >= 0) ? parsedRecord.RecordId : ++_lastId;

                // The parsed record's own parent id is used when present; otherwise a linked
                // parent's last written id, or null if the parent has written none yet.
                if (_indexParentId >= 0)
                    values[_indexParentId] = (parsedRecord.ParentId >= 0) ? (object)parsedRecord.ParentId : ((Parent != null) && (Parent._lastRecordId != null)) ? Parent._lastRecordId : DBNull.Value;

                for (var i = 0; i < Record.Fields.Count; i++)
                {
                    var index = _index[i];

                    if (index >= 0)
                    {
                        var field = Record.Fields[i];

                        // When Values is missing or shorter than the field list, the field is
                        // written as DBNull.
                        var value = (parsedRecord.Values != null) && (parsedRecord.Values.Length > i) 
                            ? _recordExporter.Parse(Record, field, parsedRecord.Values[i], parsedRecord, _jobFile) 
                            : values[index] = DBNull.Value;

                        values[index] = value;

                        if (field.DataType == DataType.String)
                        {
                            var actual = values[index];
                            var length = default(int);

                            if (actual is string)
                            {
                                // The limit comes from the column length read from the schema.
                                // When the column has none, the configured default string length
                                // applies.
                                if(!this._length.TryGetValue(field.MappingColumn, out length))
                                    length = _recordExporter.StdColumnLength;

                                var stringValue = actual as string;

                                // For example, a 300-character value in a column of length 255 is
                                // cut to its first 255 characters.
                                if (stringValue.Length > length)
                                {
                                    if (_recordExporter.InfoCount++ < RecordExporter.MaxLogCount)
                                        _tableParsingLogger.Info(string.Format("Field will be truncated to {0} characters", length), Record, field, parsedRecord, stringValue);

                                    values[index] = stringValue.Substring(0, length);
                                }
                            }
                        }
                    }
                }

                _insert.AddRow(values);
                _parsed.Add(parsedRecord);

                // The row is written as soon as the buffered count reaches the batch size.
                // Remaining rows are written by an explicit Flush.
                if (_insert.RowsCount >= _recordExporter.ExportBatchSize)
                    Flush();
            }

            /// <summary>
            /// Tries the whole buffer as one insert. If that fails, every row is resent on its own
            /// in the same order, so _parsed[i] matches backup[i] for logging.
            /// </summary>
            public void Flush()
            {
                try
                {
                    SqlQueryExecutor.ExecuteNonQuery(_connection, _insert);
                }
                catch (Exception ex)
                {
                    _tableParsingLogger.Error(ex, "Error writing block of parsed records to DB, will try to write all {0} separately", _insert.Rows.Count);

                    // The rows are kept aside before the insert is emptied, so that each row can
                    // be re-added one at a time.
                    var backup = _insert.Rows;

                    _insert.SetRange(new List<object[]>());

                    for (var i = 0; i < backup.Count; i++)
                    {
                        try
                        {
                            _insert.AddRow(backup[i]);

                            SqlQueryExecutor.ExecuteNonQuery(_connection, _insert);
                        }
                        catch (Exception rowException)
                        {
                            // The row is logged as lost. With stopOnError set, the exception ends
                            // the flush immediately and the rest of the rows are not attempted.
                            _tableParsingLogger.Error(rowException, Record, null, _parsed[i], "Record lost");

                            if (_stopOnError)
                                throw;
                        }
                        _insert.ClearAllValues();
                    }
                }
                // On success, or after every row has been retried, the buffer and the
                // parsed-record list are emptied for the next batch.
                _insert.ClearAllValues();
                _parsed.Clear();
            }
            #endregion

            #region Private members

            /// <summary>
            /// Maps string columns to their lengths, taken from the schema during construction.
            /// </summary>
            private readonly Dictionary<string, int> _length = new Dictionary<string, int>();

            private readonly SqlFastInsert _insert;
            private readonly List<ParsedRecord> _parsed;
            private readonly int[] _index;

            private readonly int
                _indexJobId = -1,
                _indexRecordId = -1,
                _indexParentId = -1;

            /// <summary>
            /// Running counter for records that have no id of their own. It starts at 0, so the
            /// first generated id is 1.
            /// </summary>
            private int _lastId;
            /// <summary>
            /// Holds the last record id written, or null before the first row. Child tables read it
            /// as their parent id.
            /// </summary>
            private object _lastRecordId;

            private readonly JobFileDS _jobFile;
            private readonly ConnectionInformation _connection;
            private readonly bool _stopOnError;
            private readonly ParsingLogger _tableParsingLogger;
            private readonly RecordExporter _recordExporter;

            private SqlColumn GetColumn(SqlTable table, string name, DbType type, bool canBeNull, int length = 0)
            {
                var column = new SqlColumn(table, name, type, canBeNull);

                // String columns are never narrower than the configured default. A field length of
                // 20 with a default of 255 becomes 255.
                if (type == DbType.String)
                    column.Length = Math.Max(length, _recordExporter.StdColumnLength);

                return column;
            }

            private SqlAutoIncrementColumn GetAutoPrimaryKey(SqlTable table)
            {
                return new SqlAutoIncrementColumn(table, _recordExporter.PKName, DbType.Int32, false);
            }

            /// <summary>
            /// Date maps to DateTime and Number to Decimal. Any other type is stored as String.
            /// </summary>
            private static DbType GetDbType(DataType type)
            {
                switch (type)
                {
                    case DataType.Date:
                        return DbType.DateTime;
                    case DataType.Number:
                        return DbType.Decimal;
                }
                return DbType.String;
            }
            #endregion
        }

        #endregion

        #region parse value

        /// <summary>
        /// Converts one field's text for storage. The checks run in this order: null, string type,
        /// blank, null token, no digits, then a type-specific parse. Every failure returns DBNull
        /// after counting an error.
        /// </summary>
        public object Parse(RecordDS record, FieldDS field, string value, ParsedRecord parsedRecord, JobFileDS jobFile, bool useDateFormat = true)
        {
            var ex = default(object);

            if (value == null)
                return DBNull.Value;

            // String fields are returned as they are, untrimmed, even when blank or equal to a
            // null token.
            if (field.DataType == DataType.String)
                return value;

            if (string.IsNullOrWhiteSpace(value))
                return DBNull.Value;

            value = value.Trim();

            if (Nulls.Any(n => n.Equals(value, StringComparison.InvariantCultureIgnoreCase)))
                return DBNull.Value;

            if (value.IndexOfAny(Digits) < 0)
            {
                ex = "No digits detected in the source string!";
            }
            else
            {
                try
                {
                    switch (field.DataType)
                    {
                        case DataType.Number:
                            {
                                // Without a record, the number is parsed with the current culture
                                // and no format overrides.
                                if(record==null)
                                    return double.Parse(value, NumberStyles.Any);

                                // Works on a copy, because InvariantInfo is read-only. The
                                // record's negative-number style and separators are applied to the
                                // copy.
                                var info = (NumberFormatInfo)NumberFormatInfo.InvariantInfo.Clone();

                                if(record.NegativeNumbersFormat==NegativeNumbersFormat.Brackets)
                                    info.NumberNegativePattern = info.CurrencyNegativePattern = 3;
                                else if (record.NegativeNumbersFormat == NegativeNumbersFormat.TrailingMinus)
                                    info.NumberNegativePattern = info.CurrencyNegativePattern = 0;
                                else
                                    info.NumberNegativePattern = info.CurrencyNegativePattern = 1;

                                if (record.DecimalSeparator != null)
                                    info.NumberDecimalSeparator = info.PercentDecimalSeparator = info.PercentGroupSeparator = info.CurrencyDecimalSeparator = record.DecimalSeparator;

                                if (record.ThousandsSeparator != null)
                                    info.NumberGroupSeparator = info.CurrencyGroupSeparator = record.ThousandsSeparator;

                                // For example, with "," as the decimal separator and "." as the
                                // thousands separator, "1.234,5" parses to 1234.5.
                                return double.Parse(value, NumberStyles.Any, info);
                            }

                        case DataType.Date:
                            // The invariant culture is used when the caller turns off the field's
                            // date format.
                            if(!useDateFormat)
                                return DateTime.Parse(value, CultureInfo.InvariantCulture);

                            // With no date format set, the current culture is used. Otherwise the
                            // text must match the format exactly.
                            return string.IsNullOrWhiteSpace(field.DateFormat) ?
                                DateTime.Parse(value) :
                                DateTime.ParseExact(value, field.DateFormat, CultureInfo.InvariantCulture);

                    }
                }
                catch (Exception x)
                {
                    ex = x;
                }
            }
            // Any other data type falls through the switch to this point with no exception set,
            // and is counted like a failure.
            if (this.ErrorCount++ < MaxLogCount)
                this._parsingLogger.Error(ex, record, field, parsedRecord, value);

            // The job's error count goes up for every failure, even after logging has stopped at
            // the cap.
            if (jobFile != null)
                jobFile.ErrorCount++;

            return DBNull.Value;
        }
        #endregion
    }
}
