/*
 * Applies a batch of row edits to the database table behind one project record. Edit logs the
 * request, then BuildQueries turns each row into a parameterized UPDATE. Each UPDATE's WHERE
 * clause ANDs any user filter operands with equality tests on the row's key fields. Execute runs
 * all statements in one transaction and commits after the last one succeeds. Only the Update
 * action is accepted, and any other action throws before a connection is opened. CreateEditRows is
 * a static helper that builds the EditRows input from EditRecordData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer; 

namespace IxbeDor.Insight.DataProcessing
{ 
    public sealed class DocumentEditor
    {
        /// <summary>
        /// Parameter names are this prefix plus the field's 1-based position, so the second key
        /// becomes "Key2" and the third value "Value3". The separate prefixes let key and value
        /// parameters share one UPDATE without name clashes.
        /// </summary>
        private const string KeyPrefix = "Key";
        private const string ValuePrefix = "Value"; 
         
 
        public DocumentEditor(Project project, ConnectionInformation connection, LogWriter log)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            this.Project = project;
            this.Connection = connection;
            this.Log = log;
        }

        private Project Project { get; }

        private ConnectionInformation Connection { get; }

        private LogWriter Log { get; }

        /// <summary>
        /// Query building runs inside the stopwatch scope, so its time counts toward "Executing
        /// Updates". Any exception is printed and rethrown unchanged, and Log.End runs on success
        /// and failure alike.
        /// </summary>
        public void Edit(EditRows data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            Log.Start(nameof(DocumentEditor) + "::" + nameof(this.Edit));
            LogEditRecord(data);

            try
            {
                using (Log.StartStopwatch("Executing Updates"))
                {
                    var queries = this.BuildQueries(data);
                    this.Execute(queries);
                }
            }
            catch (Exception exception)
            {
                Log.PrintException(exception);
                throw;
            }
            finally
            {
                Log.End(nameof(DocumentEditor) + "::" + nameof(this.Edit));
            }
        }

        private void LogEditRecord(EditRows data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            if (!this.Log.IsInfoEnabled()) return;

            var log = new StringBuilder();
            log.AppendLine("/* " + nameof(EditRows) + ":");
            log.AppendFormat("Connection: {0}", this.Connection).AppendLine();
            log.AppendFormat("DocumentId: {0}, ", data.DocumentId);

            // A missing record is written as "Not Found!" instead of throwing; the lookup in
            // BuildQueries is what decides whether the edit can proceed.
            var record = this.Project.Records.Find(data.DocumentId.Id, data.DocumentId.Name);
            if (record != null)
            {
                log.AppendFormat("Name = {0}, DbName = {1}", record.Name, record.DBName);
            }
            else
            {
                log.Append("Not Found!");
            }

            log.AppendLine();

            int count = 0;

            foreach (var item in data.Rows)
            {
                var keys = item.Keys.Select(keyField => string.Format(CultureInfo.InvariantCulture, "[{0}] = {1}", keyField.Key, LogWriter.AsString(keyField.Value)));
                log.AppendFormat(CultureInfo.InvariantCulture, "{0}: ({1}) <Keys: {2}> => ", count + 1, item.Action, string.Join(", ", keys)).AppendLine();
                count++;

                // Pads the value names to the longest one. For example, if the longest name has 8
                // characters, the format becomes "   [{0,8}] = {1}" and shorter names are
                // right-aligned in 8 columns. Max throws when a row has no values.
                var maxFieldKeyWidth = item.Values.Max(field => field.Key.Length);
                var format = "   [{0," + maxFieldKeyWidth + "}] = {1}";
                var values = item.Values.Select(field => string.Format(CultureInfo.InvariantCulture, format, field.Key, LogWriter.AsString(field.Value)));
                log.Append(string.Join(Environment.NewLine, values));
                log.AppendLine();
            }

            log.Append("*/");
            this.Log.Print(log.ToString());
        }

        /// <summary>
        /// Produces one SqlInsert per row. Columns and parameters come from the same list, so their
        /// order matches position by position.
        /// </summary>
        private IEnumerable<SqlInsert> BuildInsertQueries(RecordObjectMetadata record, SqlTable table, IEnumerable<EditRow> rows)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            if (table == null) throw new ArgumentNullException(nameof(table));
            if (rows == null) throw new ArgumentNullException(nameof(rows));

            return rows
                .Select(row => new { row, values = GetColumnsAndParameters(record, table, row.Values, ValuePrefix).ToList() })
                .Select(
                    a =>
                    {
                        var insert = new SqlInsert(table);
                        insert.Columns.Add(a.values.Select(item => item.Item1));
                        insert.Values.Add(a.values.Select(item => (ISqlExpression)item.Item2));
                        return insert;
                    });
        }

        private IEnumerable<SqlUpdate> BuildUpdateQueries(RecordObjectMetadata record, SqlTable table, IEnumerable<ISqlOperand[]> filters, IEnumerable<EditRow> rows)
        {
            if (filters == null) throw new ArgumentNullException(nameof(filters));
            if (rows == null) throw new ArgumentNullException(nameof(rows));

            return rows
                .Select(row => new { row, keys = GetColumnsAndParameters(record, table, row.Keys, KeyPrefix).Select(item => new ISqlOperand[] { item.Item1, SqlExtensions.OpEqual, item.Item2 }) })
                .Select(a => new { a, values = GetColumnsAndParameters(record, table, a.row.Values, ValuePrefix).Select(item => Pair.Create(item.Item1, (ISqlExpression)item.Item2)) })
                .Select(b => new SqlUpdate(table, b.values, null, Sequence.JoinMany(filters.Concat(b.a.keys), SqlExtensions.OpAnd)));
        }

        /// <summary>
        /// Builds the WHERE clause the same way as the update builder, but materializes it to an
        /// array before creating each SqlDelete.
        /// </summary>
        private IEnumerable<SqlDelete> BuildDeleteQueries(RecordObjectMetadata record, SqlTable table, IEnumerable<ISqlOperand[]> filters, IEnumerable<EditRow> rows)
        {
            if (filters == null) throw new ArgumentNullException(nameof(filters));
            if (rows == null) throw new ArgumentNullException(nameof(rows));

            return rows.Select(row => new { row, keys = GetColumnsAndParameters(record, table, row.Keys, KeyPrefix).Select(item => new ISqlOperand[] { item.Item1, SqlExtensions.OpEqual, item.Item2 }) })
                .Select(a => new { a, where = Sequence.JoinMany(filters.Concat(a.keys), SqlExtensions.OpAnd).ToArray() })
                .Select(b => new SqlDelete(table, b.where));
        }

        /// <summary>
        /// Numbers the fields from 1 and finds each field's dimension by field name, then creates
        /// the matching table column. A non-null value is converted to the dimension's type kind,
        /// while null stays null. Example: fields Region="N" and Qty=5 with prefix "Value" give
        /// (Region column, Value1="N") and (Qty column, Value2=5 after conversion).
        /// </summary>
        private static IEnumerable<Tuple<SqlColumn, SqlParam>> GetColumnsAndParameters(
            ObjectMetadata metadata,
            SqlTable table,
            IReadOnlyCollection<KeyValuePair<string, object>> fields,
            string prefix)
        {
            if (metadata == null) throw new ArgumentNullException(nameof(metadata));
            if (table == null) throw new ArgumentNullException(nameof(table));
            if (fields == null) throw new ArgumentNullException(nameof(fields));

            return fields.Zip(Enumerable.Range(1, fields.Count), (item, index) => new { Index = index, item.Key, item.Value })
                .Select(field => new { field, dimension = metadata.Dimensions[field.Key] })
                .Select(a => new { a, column = QueryExtensions.CreateColumn(table, a.dimension) })
                .Select(b => new { b, value = b.a.field.Value != null ? ValueConverter.ConvertValue(b.a.field.Value, b.a.dimension.Type.Kind, null) : null })
                .Select(c => new { c, parameter = new SqlParam(prefix + c.b.a.field.Index, c.value) })
                .Select(d => Tuple.Create(d.c.b.column.Expression, d.parameter));
        }

        private IEnumerable<ISqlQuery> BuildQueries(EditRows data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var project = this.Project;
            // The record is resolved through the project by document id, and its DbName becomes
            // the target table.
            var record = MetadataService.GetRecord(project.Records[data.DocumentId]);
            var table = new SqlTable(record.DbName, null);
            var filters = new List<ISqlOperand[]>();
            // User filters are turned into SQL operands for the deploy connection's database type.
            // They are stored as one operand group, which each statement then prepends to its key
            // tests.
            if (data.UserFilters.Any())
            {
                var expression = data.UserFilters
                    .GetSqlOperands(record.Dimensions, dimension => QueryExtensions.CreateColumn(table, dimension).Expression, this.Project.DeployConnection.DatabaseType);
                filters.Add(expression.ToArray());
            }

            // This loop runs eagerly, so an unsupported action throws here while BuildQueries is
            // still running. The returned updates themselves are built lazily while Execute
            // enumerates them.
            var editRows = new List<EditRow>(data.Rows.Count);
            foreach (var row in data.Rows)
            {
                switch (row.Action)
                {
                    case EditRowAction.Update:
                        editRows.Add(row);
                        break;
                    default:
                        throw new InvalidOperationException(string.Format("Action {0} for edit row is not supported.", row.Action));
                }
            }

            return this.BuildUpdateQueries(record, table, filters, editRows);
        }

        private void Execute(IEnumerable<ISqlQuery> queries)
        {
            if (queries == null) throw new ArgumentNullException(nameof(queries));

            // The execution context is disposed once Retry returns or throws.
            using (var source = QueryExecution.CreateContext(this.Connection, this.Project.FilePathSettings, Log))
            {
                QueryExecution.Retry(
                    source,
                    transaction =>
                    {
                        // Despite its name, the flag turns true after the first query. The first
                        // statement is logged with its full SQL text, and later ones only with
                        // their parameters, which keeps the log short.
                        var first = false;
                        foreach (var query in queries)
                        {
                            if (!first)
                            {
                                Log.PrintQuery(query, this.Connection);
                                first = true;
                            }
                            else
                            {
                                Log.PrintQueryParameters(query, this.Connection);
                            }

                            // The value returned by ExecuteNonQuery is written to the log after
                            // each statement.
                            var value = QueryExecution.ExecuteNonQuery(transaction, query);
                            Log.Print("/* Result: {0} */", value);
                        }

                        // The commit comes only after every statement has run, so an exception
                        // part way through leaves nothing committed. Because queries is lazy, each
                        // attempt enumerates it again and rebuilds the statements.
                        QueryExecution.Commit(transaction);
                    },
                    true); 
            }

        }
         


        /// <summary>
        /// Copies each source row's action, keys and values into a new EditRow. The document id
        /// comes from data.Document.ObjectId(), and userFilters passes through as given, including
        /// null.
        /// </summary>
        public static EditRows CreateEditRows(EditRecordData data, ReadOnlyUserFilterValues userFilters = null)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var editRows = data.Rows
                .Select(item => new EditRow(item.Action, item.Keys, item.Values));
            return new EditRows(data.Document.ObjectId(), userFilters, editRows);
        }
    }
}
