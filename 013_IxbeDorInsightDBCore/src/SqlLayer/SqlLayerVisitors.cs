/*
 * Dispatches visitors to SQL-layer nodes and defines, for each node type, which child nodes are
 * passed to an accept callback and in what order. Every Visit method checks its callbacks and goes
 * through four helpers. Required passes a child as is, and Optional skips a null child.
 * OptionalMath also skips a math expression that SqlHelper.IsEmpty reports as empty. All walks a
 * collection and treats a null collection as empty. Children that are composite (insert rows, CASE
 * branches, UPDATE assignments) go to a separate callback, which VisitInsertingRow, VisitWhen and
 * VisitSet then expand into single nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    internal static class SqlLayerVisitors
    {
        /// <summary>
        /// Null-checked entry point. Inside it, value.AcceptVisitor binds to the interface's own
        /// method, because instance members win over extension methods, so this does not call
        /// itself.
        /// </summary>
        internal static void AcceptVisitor(this ISqlLayerVisitable value, SqlLayerVisitor visitor)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            value.AcceptVisitor(visitor);
        }

        /// <summary>
        /// Same as above, but threads a context value through the visit and returns whatever the
        /// node's visit returns.
        /// </summary>
        internal static TContext AcceptVisitor<TContext>(
            this ISqlLayerVisitable value,
            SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return value.AcceptVisitor(visitor, context);
        }

        /// <summary>
        /// Passes the value even when it is null, so the callback must cope with null. VisitJoin,
        /// for example, passes a null Source straight on.
        /// </summary>
        private static void Required<T>(T value, Action<T> accept)
        {
            accept(value);
        }

        /// <summary>
        /// The class constraint allows the null test. A null child is skipped instead of being
        /// passed to accept.
        /// </summary>
        private static void Optional<T>(T value, Action<T> accept)
            where T : class
        {
            if (value != null)
            {
                Required(value, accept);
            }
        }

        /// <summary>
        /// Skips a Where or Having that is null or empty, so an empty condition never reaches the
        /// visitor.
        /// </summary>
        private static void OptionalMath(SqlMathExpression value, Action<SqlMathExpression> accept)
        {
            if (value != null && !SqlHelper.IsEmpty(value))
            {
                Required(value, accept);
            }
        }

        /// <summary>
        /// Only the collection itself is null-checked; null items inside it are still passed one by
        /// one.
        /// </summary>
        private static void All<T>(IEnumerable<T> values, Action<T> accept)
        {
            if (values != null)
            {
                foreach (T item in values)
                {
                    Required(item, accept);
                }
            }
        }

        /// <summary>
        /// The table is visited before the columns. Create index and create table below keep the
        /// same order.
        /// </summary>
        public static void VisitAlterTable(SqlAlterTable value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Optional(value.Table, accept);
            All(value.Columns, accept);
        }

        public static void VisitCreateIndex(SqlCreateIndex value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Optional(value.Table, accept);
            All(value.Columns, accept);
        }

        public static void VisitCreateTable(SqlCreateTable value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Optional(value.Table, accept);
            All(value.Columns, accept);
        }

        /// <summary>
        /// The From source is visited before the Where condition.
        /// </summary>
        public static void VisitDelete(SqlDelete value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Optional(value.From, accept);
            OptionalMath(value.Where, accept);
        }

        public static void VisitDropIndex(SqlDropIndex value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Optional(value.Table, accept);
        }

        public static void VisitDropTable(SqlDropTable value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Optional(value.Table, accept);
        }

        /// <summary>
        /// Source is always passed, and Condition only when present.
        /// </summary>
        public static void VisitJoin(SqlJoin value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Required(value.Source, accept);
            Optional(value.Condition, accept);
        }

        /// <summary>
        /// Only one row source is visited. A From query wins. Without one, literal Rows are used if
        /// any exist, and Values are used only when Rows is empty. For example, an insert with both
        /// From and Rows visits the query and never the rows.
        /// </summary>
        public static void VisitInsert(SqlInsert value,
            Action<ISqlLayerVisitable> accept, Action<IReadOnlyList<ISqlExpression>> acceptRow)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            if (acceptRow == null)
            {
                throw new ArgumentNullException(nameof(acceptRow));
            }

            // Table and column list are visited before the row source, whichever source is chosen.
            Required(value.Table, accept);
            All(value.Columns, accept);

            if (value.From != null)
            {
                Required(value.From, accept);
            }
            else if (value.Rows.Any())
            {
                All(value.Rows, acceptRow);
            }
            else
            {
                All(value.Values, accept);
            }
        }

        /// <summary>
        /// Expands one row that VisitInsert handed to acceptRow, passing each of its expressions to
        /// accept.
        /// </summary>
        public static void VisitInsertingRow(IReadOnlyList<ISqlExpression> value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            All(value, accept);
        }

        /// <summary>
        /// Only the ordering expression is a child, and it is skipped when null.
        /// </summary>
        public static void VisitOrderBy(SqlOrderBy value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Optional(value.Expression, accept);
        }

        /// <summary>
        /// For renames of columns and indexes, only the table is visited. The old and new names are
        /// not nodes here.
        /// </summary>
        public static void VisitRenameColumn(SqlRenameColumn value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Optional(value.Table, accept);
        }

        public static void VisitRenameIndex(SqlRenameIndex value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Optional(value.Table, accept);
        }

        /// <summary>
        /// Destination is skipped when it is the very object held in Source, so one instance used
        /// for both is visited once.
        /// </summary>
        public static void VisitRenameTable(SqlRenameTable value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Required(value.Source, accept);

            if (!ReferenceEquals(value.Destination, value.Source))
            {
                Required(value.Destination, accept);
            }
        }

        /// <summary>
        /// Visit order follows SQL clause order: source, columns, joins, where, group by, having
        /// and order by.
        /// </summary>
        public static void VisitSelect(SqlSelect value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Optional(value.Source, accept);
            All(value.Columns, accept);
            All(value.JoinedTables, accept);
            OptionalMath(value.Where, accept);
            All(value.GroupBy, accept);
            OptionalMath(value.Having, accept);
            All(value.OrderItems, accept);
        }

        /// <summary>
        /// An absent Input is skipped. Each when/then pair goes to acceptWhen, which VisitWhen
        /// expands, and Else comes last.
        /// </summary>
        public static void VisitCase(SqlCase value, Action<ISqlLayerVisitable> accept, Action<KeyValuePair<ISqlExpression, ISqlExpression>> acceptWhen)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            if (acceptWhen == null)
            {
                throw new ArgumentNullException(nameof(acceptWhen));
            }

            Optional(value.Input, accept);
            All(value.Cases, acceptWhen);
            Optional(value.Else, accept);
        }

        /// <summary>
        /// KeyValuePair is a struct, so only accept is checked. The condition and the result are
        /// both passed even if null.
        /// </summary>
        public static void VisitWhen(KeyValuePair<ISqlExpression, ISqlExpression> value, Action<ISqlLayerVisitable> accept)
        {
            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Required(value.Key, accept);
            Required(value.Value, accept);
        }

        /// <summary>
        /// The only child of a column is its default value; the column's table is not visited from
        /// here.
        /// </summary>
        public static void VisitColumn(SqlColumn value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Optional(value.DefaultValue, accept);
        }

        public static void VisitExists(SqlExists value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Required(value.Select, accept);
        }

        /// <summary>
        /// SqlList is enumerated directly, and each item is passed to accept.
        /// </summary>
        public static void VisitList(SqlList value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            All(value, accept);
        }

        public static void VisitMathExpression(SqlMathExpression value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            All(value.Items, accept);
        }

        /// <summary>
        /// Arguments come first, then the PartitionBy and OrderBy lists. Null lists count as empty.
        /// </summary>
        public static void VisitFunction(SqlFunction value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            All(value.Arguments, accept);

            All(value.PartitionBy, accept);
            All(value.OrderBy, accept);
        }

        /// <summary>
        /// The owner, when present, is visited before the referenced expression.
        /// </summary>
        public static void VisitReference(SqlReference value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Optional(value.Owner, accept);
            Required(value.Expression, accept);
        }

        /// <summary>
        /// The batch is enumerated directly, so its queries are visited in order.
        /// </summary>
        public static void VisitQueryBatch(SqlQueryBatch value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            All(value, accept);
        }

        public static void VisitTruncateTable(SqlTruncateTable value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Required(value.Table, accept);
        }

        public static void VisitUnion(SqlUnion value, Action<ISqlLayerVisitable> accept)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            All(value.Queries, accept);
        }

        /// <summary>
        /// Table first, then each column/value assignment through acceptSet (expanded by VisitSet),
        /// then Where.
        /// </summary>
        public static void VisitUpdate(SqlUpdate value,
            Action<ISqlLayerVisitable> accept, Action<KeyValuePair<SqlColumn, ISqlExpression>> acceptSet)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            if (acceptSet == null)
            {
                throw new ArgumentNullException(nameof(acceptSet));
            }

            Required(value.Table, accept);
            All(value.Columns, acceptSet);
            OptionalMath(value.Where, accept);
        }

        /// <summary>
        /// Both sides of the assignment are passed even if null, since a struct pair cannot be
        /// null.
        /// </summary>
        public static void VisitSet(KeyValuePair<SqlColumn, ISqlExpression> value, Action<ISqlLayerVisitable> accept)
        {
            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Required(value.Key, accept);
            Required(value.Value, accept);
        }

        /// <summary>
        /// Only accept is checked here. Only the first measure is visited; with no measures,
        /// FirstOrDefault gives null, and Required still passes it on.
        /// </summary>
        public static void VisitOlapSelect(OlapSelect value, Action<ISqlLayerVisitable> accept)
        {
            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Required(value.Cube, accept);
            Required(value.Measures.FirstOrDefault(), accept);
            All(value.DrillDowns, accept);
            All(value.Filters, accept);
        }

        /// <summary>
        /// Same shape as the OLAP select: cube, first measure only, drill-downs, then filters.
        /// </summary>
        public static void VisitSapBwSelect(SapBwSelect value, Action<ISqlLayerVisitable> accept)
        {
            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Required(value.Cube, accept);
            Required(value.Measures.FirstOrDefault(), accept);
            All(value.DrillDowns, accept);
            All(value.Filters, accept);
        }
    }
}
