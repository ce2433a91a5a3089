/*
 * Builds an UPDATE statement from a target table, an ordered list of column/expression pairs for
 * SET, and an optional WHERE expression. GetSQL first validates, then marks the environment as an
 * update and writes one SET line per pair. GetParameters collects parameters from the assigned
 * values and then from WHERE, following the same order as the text. Visitors are dispatched to
 * VisitUpdateValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class Update : SQLBaseQuery, ISQLQuery
    {
        public readonly SQLTable Table;
        private SQLMathExpression _where = new SQLMathExpression(new ISQLOperand[] { });

        public Update(string table) {
            // Going through GetTable registers the table in the base query's table list; a null
            // name gives an unregistered table.
            Table = GetTable(table);
        }

        public Update(SQLTable table, IEnumerable<KeyValuePair<SQLColumn, ISQLExpression>> values,
            IEnumerable<ISQLOperand> where = null) {
            if ( table == null )
                throw new ArgumentNullException(nameof(table));

            Table = table;
            // Null values give an empty list, so GetSQL throws until a column is added.
            Columns = values != null ? values.ToList() : new List<KeyValuePair<SQLColumn, ISQLExpression>>();
            var items = @where?.ToArray();
            // A null or empty where leaves Where null, whereas the other constructor keeps the
            // empty SQLMathExpression from the field initializer.
            Where = items != null && items.Any() ? new SQLMathExpression(items) : null;
        }

        public readonly List<KeyValuePair<SQLColumn, ISQLExpression>> Columns = new List<KeyValuePair<SQLColumn, ISQLExpression>>();

        public string GetSQL(QueryEnvironment environment) {
            Verify();
            // This changes the caller's environment object, not a copy.
            environment.QueryType = EQueryType.Update;
            var sb = new StringBuilder();
            sb.AppendLine($"UPDATE {Table.GetSQL(environment)}");
            sb.AppendLine("SET");
            for ( var i = 0; i < Columns.Count; ++i )
                sb.AppendLine($"\t{( Columns[i].Key.GetSQL(environment) )} = {( Columns[i].Value.GetSQL(environment) )}{( i != Columns.Count - 1 ? "," : "" )}");
            if ( SQLHelper.IsNotEmpty(Where) )
                sb.AppendLine($"WHERE {Where.GetSQL(environment)}");
            return sb.ToString();
        }

        public List<SQLParameter> GetParameters() {
            var result = new List<SQLParameter>();
            foreach ( var col in Columns )
                result.AddRange(col.Value.GetParameters());
            if ( SQLHelper.IsNotEmpty(Where) )
                result.AddRange(Where.GetParameters());
            return result;
        }

        public SQLColumn AddColumn(string columnName, ISQLExpression expression) {
            var column = new SQLColumn(Table, columnName);
            Columns.Add(new KeyValuePair<SQLColumn, ISQLExpression>(column, expression));
            return column;
        }

        public void AddColumn(SQLColumn column, ISQLExpression expression) {
            Columns.Add(new KeyValuePair<SQLColumn, ISQLExpression>(column, expression));
        }

        public SQLColumn AddColumn(string columnName, System.Data.DbType type, Object value) {
            // The raw value is wrapped as a constant of the given DbType.
            return AddColumn(columnName, new SQLConstant(type, value));
        }

        private void Verify() {
            if ( Table == null )
                throw new InvalidQueryException("FROM table is not specified in SQL query");
            // An UPDATE with no SET pairs throws InvalidQueryException before any text is built.
            if ( Columns == null || Columns.Count == 0 )
                throw new InvalidQueryException("At least one column have to be specified for UPDATE query");
        }

        public SQLMathExpression Where {
            get {return _where;}
            set {_where = value;}
        }

        protected override void AcceptVisitor(SqlLayerVisitor visitor) {
            if ( visitor == null )
                throw new ArgumentNullException(nameof(visitor));
            visitor.VisitUpdateValue(this);
        }

        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context) {
            if ( visitor == null )
                throw new ArgumentNullException(nameof(visitor));
            return visitor.VisitUpdateValue(this, context);
        }
    }
}
