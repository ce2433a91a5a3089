/*
 * Provides extension entry points that check for null and then dispatch a node to a visitor. It
 * also provides one Visit method per node kind, which hands each child of the node to a callback
 * in a fixed order. Missing children are handled through small helpers: Required passes a child
 * through even if it is null, Optional skips null, OptionalMath also skips empty math expressions,
 * and All walks a collection. Compound children such as insert rows, CASE branches and SET pairs
 * go to a separate callback, so the caller can descend into them with VisitInsertingRow, VisitWhen
 * or VisitSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    internal static class SqlLayerVisitors {
        /// <summary>
        /// Only the node is checked for null here; the visitor is passed on unchecked.
        /// </summary>
        internal static void AcceptVisitor(this ISqlLayerVisitable value, SqlLayerVisitor visitor) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            value.AcceptVisitor(visitor);
        }

        internal static TContext AcceptVisitor<TContext>(this ISqlLayerVisitable value, SqlLayerVisitor<TContext> visitor, TContext context) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));

            return value.AcceptVisitor<TContext>(visitor, context);
        }

        /// <summary>
        /// No null check: a null child still reaches accept.
        /// </summary>
        private static void Required<T>(T value, Action<T> accept) {
            accept(value);
        }

        private static void Optional<T>(T value, Action<T> accept) where T : class {
            if ( value != null )
                Required(value, accept);
        }

        /// <summary>
        /// Also skips an expression that SQLHelper.IsEmpty reports as empty, so an empty WHERE or
        /// HAVING is never visited.
        /// </summary>
        private static void OptionalMath(SQLMathExpression value, Action<SQLMathExpression> accept) {
            if ( value != null && !SQLHelper.IsEmpty(value) )
                Required(value, accept);
        }

        /// <summary>
        /// A null collection is skipped, but null items inside it are still passed to accept
        /// through Required.
        /// </summary>
        private static void All<T>(IEnumerable<T> values, Action<T> accept) {
            if ( values != null )
                foreach ( var item in values )
                    Required(item, accept);
        }

        /// <summary>
        /// The table comes first, then each column in list order.
        /// </summary>
        public static void VisitAlterTable(AlterTable value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Optional(value.Table, accept);
            All(value.Columns, accept);
        }

        public static void VisitCreateIndex(CreateIndex value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Optional(value.Table, accept);
            All(value.Columns, accept);
        }

        public static void VisitCreateTable(CreateTable value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Optional(value.Table, accept);
            All(value.Columns, accept);
        }

        public static void VisitDelete(Delete value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            // From is visited if present; Where is visited only when it is non-null and non-empty.
            Optional(value.From, accept);
            OptionalMath(value.Where, accept);
        }

        public static void VisitDropIndex(DropIndex value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Optional(value.Table, accept);
        }

        public static void VisitDropTable(DropTable value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Optional(value.Table, accept);
        }

        public static void VisitJoin(Join value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            // Source is passed even if null, while a null Condition is skipped.
            Required(value.Source, accept);
            Optional(value.Condition, accept);
        }

        /// <summary>
        /// Only one source of inserted values is visited. A From query wins, then Rows if it has
        /// any, otherwise Values. For example, an insert with both From and Rows visits only From.
        /// Each row goes to acceptRow as a whole list.
        /// </summary>
        public static void VisitInsert(Insert value, Action<ISqlLayerVisitable> accept, Action<IReadOnlyList<ISQLExpression>> acceptRow) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            if ( acceptRow == null )
                throw new ArgumentNullException(nameof(acceptRow));
            Required(value.Table, accept);
            All(value.Columns, accept);
            if ( value.From != null )
                Required(value.From, accept);
            else if ( value.Rows.Any() )
                All(value.Rows, acceptRow);
            else
                All(value.Values, accept);
        }

        /// <summary>
        /// Visits the expressions of one inserted row in column order.
        /// </summary>
        public static void VisitInsertingRow(IReadOnlyList<ISQLExpression> value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            All(value, accept);
        }

        public static void VisitOrderByItem(OrderByItem value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Optional(value.Expression, accept);
        }

        public static void VisitRenameColumn(RenameColumn value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Optional(value.Table, accept);
        }

        public static void VisitRenameIndex(RenameIndex value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Optional(value.Table, accept);
        }

        public static void VisitRenameTable(RenameTable value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            // If Destination is the same instance as Source, it is not visited a second time.
            Required(value.Source, accept);
            if ( !ReferenceEquals(value.Destination, value.Source) )
                Required(value.Destination, accept);
        }

        /// <summary>
        /// Children are visited in the order source, columns, joins, WHERE, GROUP BY, HAVING, ORDER
        /// BY; WHERE and HAVING are skipped when empty.
        /// </summary>
        public static void VisitSelect(Select value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Optional(value.Source, accept);
            All(value.Columns, accept);
            All(value.JoinedTables, accept);
            OptionalMath(value.Where, accept);
            All(value.GroupBy, accept);
            OptionalMath(value.Having, accept);
            All(value.OrderItems, accept);
        }

        /// <summary>
        /// Visits Input, then each branch pair through acceptWhen, then Else; a null Input or Else
        /// is skipped.
        /// </summary>
        public static void VisitCase(SQLCase value, Action<ISqlLayerVisitable> accept, Action<KeyValuePair<ISQLExpression, ISQLExpression>> acceptWhen) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            if ( acceptWhen == null )
                throw new ArgumentNullException(nameof(acceptWhen));
            Optional(value.Input, accept);
            All(value.Cases, acceptWhen);
            Optional(value.Else, accept);
        }

        /// <summary>
        /// A KeyValuePair is a struct, so only accept is checked. Key and Value are both passed on,
        /// even if null.
        /// </summary>
        public static void VisitWhen(KeyValuePair<ISQLExpression, ISQLExpression> value, Action<ISqlLayerVisitable> accept) {
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Required(value.Key, accept);
            Required(value.Value, accept);
        }

        public static void VisitColumn(SQLColumn value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            // The default value is the only child of a column; a column without one visits
            // nothing.
            Optional(value.DefaultValue, accept);
        }

        public static void VisitExists(SqlExists value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Required(value.Select, accept);
        }

        /// <summary>
        /// The list itself is enumerated as the collection of children.
        /// </summary>
        public static void VisitList(SQLList value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            All(value, accept);
        }

        public static void VisitMathExpression(SQLMathExpression value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));

            All(value.Items, accept);
        }

        /// <summary>
        /// Visits the arguments, then the partition-by items, then the order-by items; null
        /// collections are skipped.
        /// </summary>
        public static void VisitFunction(SQLFunction value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            All(value.Arguments, accept);
            All(value.PartitionBy, accept);
            All(value.OrderBy, accept);
        }

        /// <summary>
        /// The parent is optional, while the referenced object is always passed on.
        /// </summary>
        public static void VisitAlias(SQLObjectWithAlias value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Optional(value.Parent, accept);
            Required(value.ReferencedObject, accept);
        }

        public static void VisitQueryBatch(SQLQueryBatch value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            All(value, accept);
        }

        public static void VisitTruncateTable(TruncateTable value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            // Unlike DropTable, the table here is passed even when null.
            Required(value.Table, accept);
        }

        public static void VisitUnion(Union value, Action<ISqlLayerVisitable> accept) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            All(value.Queries, accept);
        }

        /// <summary>
        /// Visits the table, then each column/value pair through acceptSet, then a non-empty Where.
        /// </summary>
        public static void VisitUpdate(Update value, Action<ISqlLayerVisitable> accept, Action<KeyValuePair<SQLColumn, ISQLExpression>> acceptSet) {
            if ( value == null )
                throw new ArgumentNullException(nameof(value));
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            if ( acceptSet == null )
                throw new ArgumentNullException(nameof(acceptSet));
            Required(value.Table, accept);
            All(value.Columns, acceptSet);
            OptionalMath(value.Where, accept);
        }

        /// <summary>
        /// Visits the column first and then its assigned expression.
        /// </summary>
        public static void VisitSet(KeyValuePair<SQLColumn, ISQLExpression> value, Action<ISqlLayerVisitable> accept) {
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Required(value.Key, accept);
            Required(value.Value, accept);
        }

        /// <summary>
        /// Visits From and Measure, then each drill-down and each filter in list order.
        /// </summary>
        public static void VisitOlapSelect(OlapSelect value, Action<ISqlLayerVisitable> accept) {
            if ( accept == null )
                throw new ArgumentNullException(nameof(accept));
            Required(value.From, accept);
            Required(value.Measure, accept);
            All(value.DrillDowns, accept);
            All(value.Filters, accept);
        }
    }
}
