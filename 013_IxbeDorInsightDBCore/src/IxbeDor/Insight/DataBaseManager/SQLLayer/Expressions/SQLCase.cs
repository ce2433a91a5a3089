/*
 * Builds a SQL CASE expression from an optional compared expression, a list of WHEN/THEN pairs and
 * an optional ELSE. Each part renders through its own GetSQL, and parameters are collected in the
 * same order as the text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;

namespace IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions
{
    public class SQLCase : ISQLExpression
    {
        private readonly ISQLExpression _columnExpression;
        private readonly ISQLExpression _elseExpression;

        /// <summary>
        /// The key is the WHEN condition or value and the value is the THEN result; pairs are
        /// emitted in list order.
        /// </summary>
        private readonly List<KeyValuePair<ISQLExpression, ISQLExpression>> _caseExpressions = new List<KeyValuePair<ISQLExpression, ISQLExpression>>();

        #region Constructors

        /// <summary>
        /// Simple form: the column expression is written right after CASE, and each key is a value
        /// compared with it.
        /// </summary>
        public SQLCase(ISQLExpression columnExpression, ISQLExpression elseExpression, params KeyValuePair<ISQLExpression, ISQLExpression>[] caseExpressions)
        {
            _columnExpression = columnExpression;
            _elseExpression = elseExpression;
            _caseExpressions.AddRange(caseExpressions);
        }

        /// <summary>
        /// Searched form, with no compared expression; a null array adds no branches.
        /// </summary>
        public SQLCase(ISQLExpression @else, params KeyValuePair<ISQLExpression, ISQLExpression>[] @case)
        {
            _elseExpression = @else;

            if (@case != null)
            {
                _caseExpressions.AddRange(@case);
            }
        }

        /// <summary>
        /// Branches only, with no ELSE; a null sequence adds nothing.
        /// </summary>
        public SQLCase(IEnumerable<KeyValuePair<ISQLExpression, ISQLExpression>> cases)
        {
            if (cases != null)
            {
                _caseExpressions.AddRange(cases);
            }
        }

        public SQLCase(KeyValuePair<ISQLExpression, ISQLExpression> @case, ISQLExpression @else = null)
        {
            _elseExpression = @else;
            _caseExpressions.Add(@case);
        }

        #endregion

        #region ISQLCodeContainer Members

        public string GetSQL(QueryEnvironment environment)
        {
            StringBuilder sql = new StringBuilder("CASE");

            if (_columnExpression != null)
            {
                sql.Append(" ");
                sql.Append(_columnExpression.GetSQL(environment));
            }

            // A single branch stays on one line and several branches go on separate lines. For
            // example, one pair gives "CASE WHEN a THEN b ELSE c END". Two pairs give CASE, a
            // newline, "WHEN a THEN b", a newline, then "WHEN c THEN d ELSE e END".
            string delim = _caseExpressions.Count > 1 ? Environment.NewLine : " ";

            foreach (KeyValuePair<ISQLExpression, ISQLExpression> keyValuePair in _caseExpressions)
            {
                // The format arguments are reordered so the delimiter comes before WHEN.
                sql.AppendFormat("{2}WHEN {0} THEN {1}", keyValuePair.Key.GetSQL(environment), keyValuePair.Value.GetSQL(environment), delim);
            }

            if (_elseExpression != null)
            {
                sql.AppendFormat(" ELSE {0}", _elseExpression.GetSQL(environment));
            }

            sql.Append(" END");

            return sql.ToString();
        }

        /// <summary>
        /// This is the runtime type name, so a subclass gets its own alias prefix from
        /// AliasManager.
        /// </summary>
        public string AliasNamePrefix
        {
            get { return GetType().Name; }
        }

        public List<SQLParameter> GetParameters()
        {
            // Parameters of the column expression, the branches and the ELSE are collected in
            // the order they appear in the SQL.
            List<SQLParameter> parameters = new List<SQLParameter>();
            if (_columnExpression != null)
            {
                parameters.AddRange(_columnExpression.GetParameters());
            }
            foreach (KeyValuePair<ISQLExpression, ISQLExpression> keyValuePair in _caseExpressions)
            {
                parameters.AddRange(keyValuePair.Key.GetParameters());
                parameters.AddRange(keyValuePair.Value.GetParameters());
            }
            if (_elseExpression != null)
            {
                parameters.AddRange(_elseExpression.GetParameters());
            }
            return parameters;
        }

        #endregion
    }
}
