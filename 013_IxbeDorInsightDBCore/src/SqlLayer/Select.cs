/*
 * Models a SELECT query as lists of columns, joins, grouping, ordering and hints around a source
 * table or subquery, plus WHERE and HAVING expressions. It turns them into SQL text for the
 * database type named in the environment's connection info. GetSQL writes the clauses in standard
 * order, switching row-limit syntax by database (TOP, LIMIT, FETCH FIRST or an Oracle ROWNUM
 * wrapper), and temporarily sets the environment's query type to Select. GetParameters walks the
 * same parts to collect their parameters, and the Add helpers append to the public lists and
 * return the added item for further setup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Data;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Builds on SQLBaseQuery, whose visitor hooks are overridden here to dispatch to
    /// VisitSelectValue.
    /// </summary>
    public sealed class Select : SQLBaseQuery, ISQLQuery
    {
        #region Constants

        /// <summary>
        /// Sentinel for TopRecordsCount meaning no row count limit.
        /// </summary>
        public const int SELECT_ALL_RECORDS = -1;

        #endregion

        #region Fields

        private bool _distinct;
        /// <summary>
        /// Row offset. The MySQL LIMIT clause uses it, and a nonzero value also stops SQL Server
        /// TOP from being written.
        /// </summary>
        private int _startFromRecord;

        #endregion

        #region Internal Operations

        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
            visitor.VisitSelectValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
            return visitor.VisitSelectValue(this, context);
        }

        #endregion

        #region Public Members

        public readonly List<ISQLExpression> Columns = new List<ISQLExpression>();
        /// <summary>
        /// Starts as an empty expression, and the Where setter can replace it with another
        /// instance.
        /// </summary>
        private SQLMathExpression _where = new SQLMathExpression();
        public readonly SQLMathExpression Having = new SQLMathExpression();
        public readonly List<Join> JoinedTables = new List<Join>();
        public readonly List<ISQLExpression> GroupBy = new List<ISQLExpression>();
        public readonly List<OrderByItem> OrderItems = new List<OrderByItem>();
        public readonly List<EQueryHint> QueryHints = new List<EQueryHint>();

        private int _topRecordsCount = SELECT_ALL_RECORDS;
        /// <summary>
        /// Passed to the column renderer in GetSQL, whereas joins are always rendered with false.
        /// </summary>
        private bool _useAliases = true;
        #endregion


        #region Constructor(s)
        public Select()
        {
        }

        public Select(ISQLCodeContainer source)
        {
            Source = source;
        }

        /// <summary>
        /// Uses the other query as a subquery source rather than copying its parts.
        /// </summary>
        public Select(Select fromSelect)
            : this(fromSelect as ISQLCodeContainer)
        {

        }

        public Select(string fromTable)
        {
            Source = GetTable(fromTable);
        }

        public Select(string fromTable, params string[] columns)
            : this(fromTable)
        {
            if (columns != null)
            {
                // Each name becomes a column bound to the table that the fromTable constructor set
                // as Source.
                SQLTable fromTableSqlTable = (SQLTable)Source;
                foreach (string columnName in columns)
                {
                    Columns.Add(new SQLColumn(fromTableSqlTable, columnName));
                }
            }
        }

        public Select(string fromTable, params ISQLExpression[] columns)
            : this(fromTable)
        {
            if (columns != null)
            {
                Columns.AddRange(columns);
            }
        }

        public Select(ISQLCodeContainer source = null, IEnumerable<ISQLExpression> columns = null, IEnumerable<ISQLExpression> groupBy = null, IEnumerable<Join> joins = null, IEnumerable<ISQLOperand> where = null, IEnumerable<ISQLOperand> having = null, IEnumerable<OrderByItem> orderBy = null)
        {
            Source = source;

            if (columns != null)
            {
                Columns.AddRange(columns);
            }

            if (groupBy != null)
            {
                GroupBy.AddRange(groupBy);
            }

            if (joins != null)
            {
                JoinedTables.AddRange(joins);
            }

            // An array argument is wrapped as is, any other sequence is copied with ToArray, and
            // null yields an empty expression, so Where and Having are never null after this
            // constructor.
            Func<IEnumerable<ISQLOperand>, SQLMathExpression> sqlMathExpressionGenerator = items =>
            new SQLMathExpression(items as ISQLOperand[] ?? (items != null ? items.ToArray() : null));
            Where = sqlMathExpressionGenerator(where);
            // Replaces the instance created by the field initializer. A readonly field may be
            // assigned here because this is a constructor.
            Having = sqlMathExpressionGenerator(having);

            if (orderBy != null)
            {
                OrderItems.AddRange(orderBy);
            }
        }

        #endregion

        #region Public Members

        public bool UseAlias
        {
            get
            {
                return _useAliases;
            }
            set
            {
                _useAliases = value;
            }
        }

        public string GetSQL(QueryEnvironment environment)
        {

            // Throws InvalidQueryException before any text is built when no columns are present.
            Verify();
            EQueryType queryType = environment.QueryType;
            // The caller's query type is saved here and restored on both return paths, so the
            // environment reports Select only while this query's clauses are rendered.
            environment.QueryType = EQueryType.Select;

            SqlTextBuilder sqlQuery = new SqlTextBuilder(environment);

            sqlQuery.Text("SELECT");

            if (Distinct)
            {
                sqlQuery.Space().Text("DISTINCT");
            }

            // SQL Server gets TOP only when a limit is set and there is no offset. For example,
            // TopRecordsCount 10 with StartFromRecord 0 yields TOP followed by 10 in parentheses.
            if (TopRecordsCount != SELECT_ALL_RECORDS
                && StartFromRecord == 0
                && environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server)
            {
                sqlQuery.Space().Text("TOP").Space().OpenParenthesis().Text(TopRecordsCount).CloseParenthesis();
            }

            if (Columns.Any())
            {
                // Several columns start on a new line, one per line separated by commas. A single
                // column follows SELECT on the same line.
                if (Columns.Count > 1)
                {
                    sqlQuery.NewLine();
                }
                else
                {
                    sqlQuery.Space();
                }

                using ( sqlQuery.AddIndent())
                {
                    sqlQuery.Sql(Columns, "," + Environment.NewLine, UseAlias).NewLine();
                }
            }

            if (Source != null)
            {
                sqlQuery.Text("FROM").Space().SqlWithAlias(Source).NewLine();

                //Joined Tables
                if (JoinedTables.Any())
                {
                    using( sqlQuery.AddIndent())
                    {
                        sqlQuery.Sql(JoinedTables, Environment.NewLine, false).NewLine();
                    }
                }
            }
            else if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
            {
                // Oracle needs a FROM clause, so a query without a source selects from DUAL.
                sqlQuery.Text("FROM DUAL").NewLine();
            }

            // Where clause 

            if (SQLHelper.IsNotEmpty(Where))
            {
                sqlQuery.SqlSentence("WHERE ", Where);
            }

            //Grouping

            if (GroupBy.Any())
            {
                // Rollup syntax depends on the database: Oracle and SQL Server get GROUP BY
                // ROLLUP(a, b) and other databases get GROUP BY a, b WITH ROLLUP. Without
                // WithRollUp the list is written plainly.
                bool rollupSupported = (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle 
                    || environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server);
                string groupBySentence = "GROUP BY" + (WithRollUp && rollupSupported ? " ROLLUP(" : " ");
                string groupBySentenceEnding = WithRollUp ? (rollupSupported ? ")" : " WITH ROLLUP") : string.Empty;
                sqlQuery.SqlSentence(groupBySentence, GroupBy, ", ", groupBySentenceEnding);
            }

            // Having clause

            if (SQLHelper.IsNotEmpty(Having))
            {
                sqlQuery.SqlSentence("HAVING ", Having);
            }

            //Order By clause

            var orderComlumns = new List<OrderByItem>();
            foreach (var item in OrderItems)
            {
                // Order items whose DbType is Object are always kept. Others are kept only if
                // DBManager.CanOrderBy allows that type for this connection, and the rest are
                // dropped without error.
                if (item.DbType == DbType.Object
                || DBManager.CanOrderBy(environment.ConnectionInfo, item.DbType))
                {
                    orderComlumns.Add(item);
                }
            }

            if (orderComlumns.Any())
            {
                sqlQuery.SqlSentence("ORDER BY ", orderComlumns, ", ");
            }

            //first record number(if needed)
            if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
            {
                if (TopRecordsCount != SELECT_ALL_RECORDS)
                {
                    if (_startFromRecord != 0)
                    {
                        sqlQuery.Text("LIMIT {0}, {1}", _startFromRecord, TopRecordsCount);
                    }
                    else
                    {
                        sqlQuery.Text("LIMIT " + TopRecordsCount);
                    }
                }
                else
                {
                    if (_startFromRecord != 0)
                    {
                        sqlQuery.Text("LIMIT {0}, 18446744073709551615", _startFromRecord);
                    }
                }
                sqlQuery.NewLine();
            }

            //Oracle top record selection mechanism
            if (TopRecordsCount != SELECT_ALL_RECORDS)
            {
                // Oracle wraps the statement built so far in an outer query filtered by ROWNUM.
                // For example, a limit of 5 yields SELECT * FROM (inner) WHERE ROWNUM <= 5, and
                // this result skips the final Trim.
                if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
                {
                    environment.QueryType = queryType;
                    return
                    String.Format("SELECT * FROM ({0}{1}{0}){0}WHERE ROWNUM <= {2}", Environment.NewLine, sqlQuery, TopRecordsCount);
                }
                else if (environment.ConnectionInfo.DatabaseType == EDatabaseType.DB2)
                {
                    // DB2 appends FETCH FIRST n ROWS ONLY after any ORDER BY.
                    sqlQuery.Text("FETCH FIRST {0} ROWS ONLY", TopRecordsCount);
                    sqlQuery.NewLine();
                }
            }


            // Hints are written only for SQL Server, for example OPTION (HASH JOIN, FORCE ORDER)
            // for those two hints in list order.
            if (QueryHints.Count != 0
                && environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server)
            {
                sqlQuery.Text("OPTION ({0})", GetQueryHints());
                sqlQuery.NewLine();
            }

            environment.QueryType = queryType;

            // Trim removes the trailing newline left by the last clause.
            return sqlQuery.ToString().Trim();
        }

        public List<SQLParameter> GetParameters()
        {
            // Collects in clause order: columns, source, each join's source then condition, WHERE,
            // HAVING, then order items.
            List<SQLParameter> parameters = new List<SQLParameter>();
            foreach (ISQLExpression column in Columns)
            {
                parameters.AddRange(column.GetParameters());
            }

            ISQLExpression fromTableExpression = Source as ISQLExpression;
            if (fromTableExpression != null)
            {
                parameters.AddRange(fromTableExpression.GetParameters());
            }

            foreach (Join joinTable in JoinedTables)
            {
                ISQLExpression joinedTableExpression = joinTable.Source as ISQLExpression;
                if (joinedTableExpression != null)
                {
                    parameters.AddRange(joinedTableExpression.GetParameters());
                }

                if (joinTable.Condition != null)
                {
                    parameters.AddRange(joinTable.Condition.GetParameters());
                }
            }

            if (SQLHelper.IsNotEmpty(Where))
            {
                parameters.AddRange(Where.GetParameters());
            }

            if (SQLHelper.IsNotEmpty(Having))
            {
                parameters.AddRange(Having.GetParameters());
            }

            foreach (OrderByItem orderItem in OrderItems)
            {
                // Order items marked IsIndex contribute no parameters.
                if (!orderItem.IsIndex)
                    parameters.AddRange(orderItem.Expression.GetParameters());
            }

            return parameters;
        }

        public OrderByItem AddOrderByColumn(string columnName)
        {
            // From is the source as an SQLTable, or null when the source is a subquery or another
            // kind of container.
            OrderByItem orderItem = new OrderByItem(new SQLColumn(From, columnName));
            OrderItems.Add(orderItem);
            return orderItem;
        }

        public OrderByItem AddOrderByColumn(string columnName, EOrderByDirection direction)
        {
            OrderByItem orderItem = new OrderByItem(new SQLColumn(From, columnName), direction);
            OrderItems.Add(orderItem);
            return orderItem;
        }

        public OrderByItem AddOrderByColumn(string columnName, EOrderByDirection direction, DbType type)
        {
            // GetSQL later checks the DbType set here to decide whether the item is kept in ORDER
            // BY.
            OrderByItem orderItem = AddOrderByColumn(columnName, direction);
            orderItem.DbType = type;
            return orderItem;
        }

        public Join AddJoin(EJoinType type, SQLTable table, ISQLExpression condition)
        {

            Join join = new Join(type, table, condition);
            JoinedTables.Add(join);

            return join;
        }

        public Join AddJoin(EJoinType type, Select joinedQueryAsTable, ISQLExpression condition)
        {
            Join join = new Join(type, joinedQueryAsTable, condition);
            JoinedTables.Add(join);

            return join;
        }

        public Join AddJoin(EJoinType type, string tableName, ISQLExpression condition)
        {
            // Resolves the name through GetTable and joins that table like any other.
            return AddJoin(type, GetTable(tableName), condition);
        }

        public SQLColumn AddColumn(string columnName)
        {
            return AddColumn(new SQLColumn(From, columnName));
        }

        /// <summary>
        /// Generic so that the caller gets back the same expression with its own type for further
        /// setup.
        /// </summary>
        public T AddColumn<T>(T expresion) where T : ISQLExpression
        {
            Columns.Add(expresion);
            return expresion;
        }

        public IEnumerable<ISQLExpression> AddColumns(IEnumerable<ISQLExpression> expresions)
        {
            if (expresions == null)
                throw new ArgumentNullException("expresions");

            // The sequence is enumerated once into a list, so the returned items are exactly those
            // added, even for lazily produced input.
            var addedItems = expresions.ToList();
            Columns.AddRange(addedItems);

            return addedItems;
        }
        #endregion

        #region Private Methods

        private void Verify()
        {
            if ((Columns == null || Columns.Count == 0))
            {
                throw new InvalidQueryException("At least one column have to be specified for SELECT query");
            }
        }

        /// <summary>
        /// Maps each hint to its SQL Server OPTION text. An unlisted value throws
        /// ApplicationException.
        /// </summary>
        private static string GetHintRepresentation(EQueryHint hint)
        {
            switch (hint)
            {
                case EQueryHint.HASH_GROUP:
                    return "HASH GROUP";
                case EQueryHint.ORDER_GROUP:
                    return "ORDER GROUP";
                case EQueryHint.CONCAT_UNION:
                    return "CONCAT UNION";
                case EQueryHint.HASH_UNION:
                    return "HASH UNION";
                case EQueryHint.MERGE_UNION:
                    return "MERGE UNION";
                case EQueryHint.LOOP_JOIN:
                    return "LOOP JOIN";
                case EQueryHint.MERGE_JOIN:
                    return "MERGE JOIN";
                case EQueryHint.HASH_JOIN:
                    return "HASH JOIN";
                case EQueryHint.FAST_number_rows:
                    return "FAST number_rows";
                case EQueryHint.FORCE_ORDER:
                    return "FORCE ORDER";
                case EQueryHint.MAXDOP_number:
                    return "MAXDOP number";
                case EQueryHint.ROBUST_PLAN:
                    return "ROBUST PLAN";
                case EQueryHint.KEEP_PLAN:
                    return "KEEP PLAN";
                case EQueryHint.KEEPFIXED_PLAN:
                    return "KEEPFIXED PLAN";
                case EQueryHint.EXPAND_VIEWS:
                    return "EXPAND VIEWS";
                default:
                    throw new ApplicationException("Unsupported hint type: " + hint);
            }
        }

        private string GetQueryHints()
        {
            StringBuilder hints = new StringBuilder();

            // Joins the hints with commas, with none after the last.
            for (int i = 0; i < QueryHints.Count; i++)
            {
                hints.Append(GetHintRepresentation(QueryHints[i]));
                if (i != QueryHints.Count - 1)
                    hints.Append(", ");
            }
            return hints.ToString();
        }
        #endregion

        #region Public Properties
        public SQLMathExpression Where
        {
            get { return _where; }
            set { _where = value; }
        }
        public bool Distinct
        {
            get { return _distinct; }
            set { _distinct = value; }
        }
        public int TopRecordsCount
        {
            get { return _topRecordsCount; }
            set { _topRecordsCount = value; }
        }
        public int StartFromRecord
        {
            get { return _startFromRecord; }
            set { _startFromRecord = value; }
        }
        public ISQLCodeContainer Source
        {
            get;
            // Set only by the constructors and the From setter.
            private set;
        }
        public SQLTable From
        {
            // Returns null when Source is not an SQLTable, such as when it is a subquery.
            [DebuggerStepThrough]
            get { return this.Source as SQLTable; }
            set { Source = value; }
        }

        /// <summary>
        /// Read by GetSQL to choose ROLLUP or WITH ROLLUP syntax. It has no effect without GROUP BY
        /// columns.
        /// </summary>
        public bool WithRollUp { get; set; }

        #endregion
    }
}
