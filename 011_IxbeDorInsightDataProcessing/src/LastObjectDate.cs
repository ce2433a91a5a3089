/*
 * Finds the latest time value stored for a document's data and moves it forward by one calculation
 * interval. Get loads the document through the project and stops with null when the user filters
 * are empty for its dimensions. Otherwise it builds a single-value MAX query over the time
 * dimension column, narrowed by any matching user filter values. It runs that query on the deploy
 * connection, shifts the raw value through AdjustToInterval and logs both values. BuildQuery is
 * private and is reached only through Get.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.Interfaces;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.SqlLayer;

    public static class LastObjectDate
    {
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "It looks like a analyzer bug")]
        public static DateTime? Get(Project project, ObjectId objectId, UserFilterValues filters, LogWriter log = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            log?.Print($"Read last metric data for {objectId} from database");

            var metric = DocumentAccessor.Get(project.CreateAccessor<IDimensionItemsHolder>(), objectId);
            // When the user filters are empty for the document's dimensions, the method returns
            // null before building or running any query.
            if (filters.HasEmptyUserFilters(metric.Dimensions()))
            {
                log?.Print("Found empty user filters. Last date do not calculated.");
                return default;
            }

            // The document must be storable because AdjustToInterval reads its calculation
            // interval.
            if (!(metric is IStorableDocument document))
            {
                throw new InvalidOperationException($"Specified document {objectId} is not an {nameof(IStorableDocument)}");
            }

            var query = BuildQuery(metric, filters, project.DeployConnection.DatabaseType, log);

            DateTime? result;

            using (var context = new ConnectionContext(project.DeployConnection, project.FilePathSettings, log))
            {
                var value = context.ExecuteScalar(query);
                // MAX over no matching rows gives NULL, so both null and DBNull become a null
                // result; any other value is cast to DateTime.
                result = value == null || Convert.IsDBNull(value) ? default : (DateTime?)value;
            }

            // A null raw result passes through unchanged.
            var res = AdjustToInterval(document, result);

            LogResult(log, result, res);
            return res;
        }

        public static DateTime? AdjustToInterval(IStorableDocument document, DateTime? value)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (value.HasValue)
            {
                var interval = document.CalculationInterval();
                // The result is moved forward by exactly one step of the document's calculation
                // interval.
                return value.Value.AddInterval(interval, 1);
            }

            return default;
        }

        /// <summary>
        /// Logs the raw and adjusted values together so the one-interval shift can be seen.
        /// </summary>
        public static void LogResult(LogWriter log, DateTime? value, DateTime? result)
        {
            log?.Print($"Last Object Date extracted value is {value}, adjusted value is {result}.");
        }

        private static SqlSelect BuildQuery(IDimensionItemsHolder document, UserFilterValues filters, EDatabaseType databaseType, LogWriter log = null)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            var table = new SqlTable(document.DBName);

            var dimensionHolder = document as ITimedDimensionHolder;
            // Timed holders supply their own Items collection, so the time dimension is looked up
            // there by TimeDimensionId; other documents use their own Items.
            var timeDimension = (dimensionHolder != null ? dimensionHolder.Items : document.Items)[document.TimeDimensionId];
            var column = new SqlColumn(table, timeDimension.DBName, DbType.Object, true);
            // Selecting only the maximum of the time column makes the query return a single
            // scalar.
            var select = column.Max();

            // A dimension adds a condition only when it has a filter, a user filter key is found
            // for that filter's id and name, and values exist for that key. Those values become an
            // IN expression on the dimension's column. Null or empty filters give no conditions.
            var where = filters == null || !filters.Any()
                ? Enumerable.Empty<ISqlOperand[]>()
                : document.Items.Select(dimension => (dimension, filter: dimension.Filter))
                    .Where(a => a.filter != null)
                    .Select(a => (a.dimension, key: filters.FindUserFilterKey(a.filter.Id, a.filter.Name)))
                    .Where(a => a.key != null)
                    .Select(a => (a.dimension, values: filters.FindUserFilter(a.key.Value))).Where(a => a.values != null)
                    .Select(a => (a.dimension, a.values, column: new SqlColumn(table, a.dimension.DBName, DbType.Object, true)))
                    .Select(a => (a.dimension, a.column, expr: FilterValue.In(a.values.Cast<object>().ToArray())))
                    .Select(a => a.expr.ToSqlOperands(a.column, a.dimension.Type, databaseType));

            // The conditions from all dimensions are combined with AND.
            var conditions = Sequence.JoinMany<ISqlOperand>(where, SqlExtensions.OpAnd);

            // Only the table, the MAX column and the conditions are supplied; joins and ordering
            // are passed as null.
            return new SqlSelect(
                table,
                new[] { select },
                (IEnumerable<ISqlExpression>)null,
                (IEnumerable<SqlJoin>)null,
                conditions,
                (IEnumerable<ISqlOperand>)null,
                (IEnumerable<SqlOrderBy>)null);
        }
    }
}
