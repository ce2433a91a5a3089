namespace IxbeDor.Insight.DBCore.SQLLayer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This class represents a constructed SQL CASE statement.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Derivations of this class should honor the emptyness of the <see cref="Cases"/> parameter.
    /// </para>
    /// </remarks>
    public sealed class SQLCase : ISQLExpression
    {
        private readonly ISQLExpression _columnExpression;
        private ISQLExpression _elseExpression;
        /// <summary>
        /// Each pair holds a WHEN expression as its key and a THEN expression as its value; the
        /// order of the list is the order of the WHEN clauses.
        /// </summary>
        private readonly List<KeyValuePair<ISQLExpression, ISQLExpression>> _caseExpressions = new List<KeyValuePair<ISQLExpression, ISQLExpression>>();
        private string _aliasNamePrefix = "Case";

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLCase"/> class.
        /// </summary>
        public SQLCase()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLCase"/> class.
        /// </summary>
        /// <param name="columnExpression">
        /// The expression which is evaluated by the case.
        /// </param>
        /// <param name="elseExpression">
        /// The expression returned if none of the <paramref name="caseExpressions"/> evaluates to <c>true</c>.
        /// </param>
        /// <param name="caseExpressions">
        /// The expressions evaluated for matches.
        /// </param>
        public SQLCase(ISQLExpression columnExpression, ISQLExpression elseExpression, params KeyValuePair<ISQLExpression, ISQLExpression>[] caseExpressions)
        {
            this._columnExpression = columnExpression;
            this._elseExpression = elseExpression;
            // AddRange throws ArgumentNullException when caseExpressions is null, unlike the other
            // constructors, which skip null.
            this._caseExpressions.AddRange(caseExpressions);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLCase"/> class.
        /// </summary>
        /// <param name="else">
        /// The expression returned if none of the <paramref name="case"/> expressions evaluates to <c>true</c>.
        /// </param>
        /// <param name="case">
        /// The expressions evaluated for matches.
        /// </param>
        public SQLCase(ISQLExpression @else, params KeyValuePair<ISQLExpression, ISQLExpression>[] @case)
        {
            this._elseExpression = @else;
            if (@case != null)
            {
                this._caseExpressions.AddRange(@case);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLCase"/> class.
        /// </summary>
        /// <param name="cases">
        /// The key is the SQLExpression of a case value, and the value the SQL expression of the result.
        /// </param>
        public SQLCase(IEnumerable<KeyValuePair<ISQLExpression, ISQLExpression>> cases)
        {
            if (cases != null)
            {
                this._caseExpressions.AddRange(cases);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLCase"/> class.
        /// </summary>
        /// <param name="case">
        /// The key is the string representation of a case value, and the value the SQL expression of the result.
        /// </param>
        /// <param name="else">
        /// The expression returned if none of the <paramref name="case"/> expressions evaluates to <c>true</c>.
        /// </param>
        public SQLCase(KeyValuePair<ISQLExpression, ISQLExpression> @case, ISQLExpression @else = null)
        {
            this._elseExpression = @else;
            // Exactly one WHEN is added, so this form always renders on a single line.
            this._caseExpressions.Add(@case);
        }

        /// <summary>
        /// Gets the input of the case construct, or <c>null</c> if no input is specified.
        /// </summary>
        /// <value>
        /// The input of the case.
        /// </value>
        public ISQLExpression Input
        {
            get
            {
                return this._columnExpression;
            }
        }

        /// <summary>
        /// Gets the expressions which are checked for a match in the case construct.
        /// </summary>
        /// <value>
        /// The cases.
        /// </value>
        public List<KeyValuePair<ISQLExpression, ISQLExpression>> Cases
        {
            get
            {
                return this._caseExpressions;
            }
        }

        /// <summary>
        /// Gets or sets the expression which is returned when none of the <see cref="Cases"/> items is a match, or <c>null</c> if no else block is specified.
        /// </summary>
        /// <value>
        /// The else expression.
        /// </value>
        public ISQLExpression Else
        {
            get
            {
                return this._elseExpression;
            }

            set
            {
                this._elseExpression = value;
            }
        }

#pragma warning disable 1591
        public string GetSQL(QueryEnvironment environment)
        {
            var sql = new SqlTextBuilder(environment);

            sql.Text("CASE");

            // With an Input this becomes a simple CASE that compares the input against each WHEN
            // key. Without one, each key must be a condition of its own.
            if (this.Input != null)
            {
                sql.Space();
                sql.Sql(this.Input);
            }

            // A single WHEN keeps the whole CASE on one line. Zero or several WHENs put each
            // clause on its own indented line.
            var isSingleWhenCase = this.Cases.Count == 1;

            using (sql.AddIndent(!isSingleWhenCase))
            {
                foreach (var when in this.Cases)
                {
                    sql.SpaceOrNewLine(isSingleWhenCase).Text("WHEN").Space().Sql(when.Key).Space().Text("THEN").Space().Sql(when.Value);
                }

                // Without an else expression no ELSE clause is written, so SQL yields NULL when no
                // WHEN matches.
                if (this.Else != null)
                {
                    sql.SpaceOrNewLine(isSingleWhenCase).Text("ELSE").Space().Sql(this.Else);
                }
            }

            sql.SpaceOrNewLine(isSingleWhenCase).Text("END");

            return sql.ToString();
        }
#pragma warning restore 1591

        /// <inheritdoc/>
        public string AliasNamePrefix
        {
            get
            {
                return this._aliasNamePrefix;
            }

            set
            {
                this._aliasNamePrefix = value;
            }
        }

#pragma warning disable 1591
        public List<SQLParameter> GetParameters()
        {
            // Parameters are collected in the order the expressions appear in the SQL: input, each
            // WHEN and THEN pair, then ELSE.
            var parameters = new List<SQLParameter>();
            if (this._columnExpression != null)
            {
                parameters.AddRange(this._columnExpression.GetParameters());
            }

            foreach (var when in this._caseExpressions)
            {
                if (when.Key != null)
                {
                    parameters.AddRange(when.Key.GetParameters());
                }

                if (when.Value != null)
                {
                    parameters.AddRange(when.Value.GetParameters());
                }
            }

            if (this._elseExpression != null)
            {
                parameters.AddRange(this._elseExpression.GetParameters());
            }

            return parameters;
        }
#pragma warning restore 1591

#pragma warning disable 1591
        [System.Diagnostics.DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            visitor.VisitCaseValue(this);
        }
#pragma warning restore 1591

#pragma warning disable 1591
        [System.Diagnostics.DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }

            return visitor.VisitCaseValue(this, context);
        }
#pragma warning restore 1591
    }
}
