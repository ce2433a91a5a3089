/*
 * Stores and reads serialized R model bytes in a database table, one row per model id. The
 * constructor builds four reusable queries once, and each is filtered or keyed by a parameter
 * named "Id" (the insert also uses the other six named parameters). Each public call then passes
 * fresh parameters with the same names and real values, and opens its own deploy connection.
 * Saving deletes and then inserts inside a retried transaction, so the id is left with only the
 * newly inserted row. Loading returns the Data column as bytes, and the date lookup returns the
 * GenerationTime column.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Data;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal sealed class RModelDataDbSerializer: IRModelDataSerializer
    {
        public RModelDataDbSerializer()
        {
            var table = new RModelsTable();

            // This parameter has no value. It only names the "Id" placeholder in the shared
            // condition, and every query call later passes a parameter with the same name that
            // carries the value.
            var modelIdParameter = CreateModelIdParameter();
            // One condition array serves both selects and the delete, so all three match rows
            // whose Id column equals the "Id" parameter.
            var modelIdCondition = new ISqlOperand[]
            {
                table.Id.Expression,
                SqlExtensions.OpEqual,
                modelIdParameter
            };

            DataSelectQuery = new SqlSelect(table.Table, new[] { table.Data.Expression }, where: modelIdCondition);

            GenerationTimeSelectQuery = new SqlSelect(table.Table, new[] { table.GenerationTime.Expression }, where: modelIdCondition);

            DeleteQuery = new SqlDelete(table.Table, modelIdCondition);

            // With a table, GetInsertQueryInfo returns the seven columns and value-less parameters
            // that form the single VALUES row. InsertModel later supplies parameters with the same
            // names in the same order.
            var (columns, parameters) = GetInsertQueryInfo(table);
            var insert = new SqlInsert(table.Table, columns);
            insert.Values.Add(parameters);
            InsertQuery = insert;
        }

        private ISqlQuery DataSelectQuery { get; }
        private ISqlQuery GenerationTimeSelectQuery { get; }
        private ISqlQuery DeleteQuery { get; }
        private ISqlQuery InsertQuery { get; }

        /// <summary>
        /// Returns an empty array rather than null when the scalar result is null or database null,
        /// so callers can test Length == 0 to detect a missing model.
        /// </summary>
        public byte[] LoadModel(Project project, ObjectId modelId, LogWriter? log = null)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            var modelIdParameter = CreateModelIdParameter(modelId);

            using var connection = QueryExecution.CreateDeployConnectionContext(project, log);

            var result = QueryExecution.ExecuteScalar(connection, DataSelectQuery, new[] { modelIdParameter });
            return result != null && !Convert.IsDBNull(result) ? (byte[])result : Array.Empty<byte>();
        }

        public void SaveModel(Project project, ObjectId modelId, byte[] modelData, DateTimeRange dateTimeRange, DateTime generationTime, string userName, LogWriter? log = null)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            using var connection = QueryExecution.CreateDeployConnectionContext(project, log);

            // The delete runs before the insert so the id keeps only the new row. Both statements
            // use the transaction passed to the callback, and Commit is called only after both
            // have returned.
            QueryExecution.Retry(connection, transaction =>
            {
                DeleteModel(transaction, modelId);
                InsertModel(transaction, modelId, modelData, dateTimeRange, generationTime, userName);
                QueryExecution.Commit(transaction);
            });
        }

        private void InsertModel(IConnectionContext connection, ObjectId modelId, byte[] modelData, DateTimeRange dateTimeRange, DateTime generationTime, string userName)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            // Passing null for the table gives an empty column list, which is discarded here. Only
            // the parameters matter, and they carry the same names as the insert's placeholders.
            var (_, pameters) = GetInsertQueryInfo(null, modelId, modelData, dateTimeRange, generationTime, userName);

            QueryExecution.ExecuteNonQuery(connection, InsertQuery, pameters);
        }

        private void DeleteModel(IConnectionContext connection, ObjectId modelId)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            var modelIdParameter = CreateModelIdParameter(modelId);

            QueryExecution.ExecuteNonQuery(connection, DeleteQuery, new[] { modelIdParameter });
        }

        /// <summary>
        /// Returns null both for database null and for a null scalar, because unboxing a null
        /// object to DateTime? gives null.
        /// </summary>
        public DateTime? GetModelGenerationDate(Project project, ObjectId modelId, LogWriter? log = null)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            var modelIdParameter = CreateModelIdParameter(modelId);

            using var connection = QueryExecution.CreateDeployConnectionContext(project, log);

            var result = QueryExecution.ExecuteScalar(connection, GenerationTimeSelectQuery, new[] { modelIdParameter });
            return Convert.IsDBNull(result) ? null : (DateTime?)result;
        }

        /// <summary>
        /// With no argument the value is null, which is the form the constructor's placeholder
        /// uses. The database type comes from the static RModelsTable.IdColumnType, a nullable
        /// Guid.
        /// </summary>
        private SqlParam CreateModelIdParameter(ObjectId? modelId = null) =>
            new SqlParam("Id", modelId?.Id, RModelsTable.IdColumnType.Kind.ToDbType());

        /// <summary>
        /// Serves two callers. With a table it returns the seven columns in insert order; with null
        /// it returns no columns and creates a throwaway RModelsTable only to read column types.
        /// Parameter names equal the column names, and any null argument becomes a null parameter
        /// value. dateTimeRange.Left and Right fill FromDate and ToDate.
        /// </summary>
        private static (SqlColumn[] Columns, IReadOnlyCollection<SqlParam> Pameters) GetInsertQueryInfo(RModelsTable? table, ObjectId? modelId = null, byte[]? modelData = null, DateTimeRange? dateTimeRange = null, DateTime? generationTime = null, string? userName = null)
        {
            SqlParam CreateColumnParameter(ITypedExpression<SqlColumn> column, string parameterName, object value) =>
                new SqlParam(parameterName, value, TypedExpression.GetDbType(column));

            var columns = table != null ? TypedExpression.Expressions(table.Id, table.Name, table.Data, table.FromDate, table.ToDate, table.GenerationTime, table.GenerationUser) : Array.Empty<SqlColumn>();

            var t = table ?? new RModelsTable();

            // This order must match the column list above, because the insert pairs columns and
            // parameters by position.
            var pameters = new SqlParam[]
            {
                CreateColumnParameter(t.Id, "Id", modelId?.Id),
                CreateColumnParameter(t.Name, "Name", modelId?.Name),
                CreateColumnParameter(t.Data, "Data", modelData),
                CreateColumnParameter(t.FromDate, "FromDate", dateTimeRange?.Left),
                CreateColumnParameter(t.ToDate, "ToDate", dateTimeRange?.Right),
                CreateColumnParameter(t.GenerationTime, "GenerationTime", generationTime),
                CreateColumnParameter(t.GenerationUser, "GenerationUser", userName)
            };

            return (columns, pameters);
        }
    }
}
