using System;
using System.Collections.Generic;
using System.Text;

namespace IxbeDor.Insight.DBCore.SQLLayer
{    
    public sealed class SQLList : List<ISQLExpression>, ISQLExpression
    {
        #region ISqlLayerVisitable Members

        [System.Diagnostics.DebuggerNonUserCode()]

        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            // Both visitor overloads reject null up front so the failure names the argument
            // instead of surfacing inside the visit.
            if (visitor == null)
                throw new ArgumentNullException("visitor");            
            visitor.VisitListValue(this);
        }

        /// <summary>
        /// Generic version of AcceptVisitor.
        /// </summary>
        /// <typeparam name="TContext">Type of the context.</typeparam>
        /// <param name="visitor">Instance of SqlLayerVisitor&lt;TContext&gt;.</param>
        /// <param name="context">Current context.</param>
        /// <returns>Context.</returns>
        [System.Diagnostics.DebuggerNonUserCode()]

        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");            
            return visitor.VisitListValue(this, context);
        }
        #endregion        

        #region Constructors
        
        /// <summary>
        /// Initializes a new instance of the SQLList class.
        /// </summary>
        /// <param name="operands">List of ISQLExpressions.</param>
        public SQLList(params ISQLExpression[] operands)
        {
            AddRange(operands);
        }

        /// <summary>
        /// Initializes a new instance of the SQLList class.
        /// </summary>
        public SQLList(List<string> values)
        {
            // Each string becomes a SQLConstant, so values are rendered as constants rather than
            // parsed as expressions; a null list throws before anything is added.
            AddRange(values.ConvertAll<ISQLExpression>(item => new SQLConstant(item)));
        }

        /// <summary>
        /// Initializes a new instance of the SQLList class.
        /// </summary>
        /// <param name="operands">List of ISQLExpressions.</param>
        public SQLList(IEnumerable<ISQLExpression> operands)
        {
            AddRange(operands);
        }
        #endregion

        #region Static methods

        /// <summary>
        /// Returns list of expressions in the form: (expr1, expr2, ..., exprN)
        /// </summary>        
        public static string GetSQL(SQLList sqlList, ConnectionInformation connectionInformation)
        {            
            // The environment is built with false as its second argument; callers needing other
            // environment settings should use the instance GetSQL.
            return sqlList.GetSQL(new QueryEnvironment(connectionInformation, false));
        }

        #endregion

        #region ISQLExpression Members

        public string GetSQL(QueryEnvironment environment)
        {
            StringBuilder output = new StringBuilder();

            // Appending "(" at the left side
            output.Append("(");

            // Appending argument list
            SQLHelper.PrintList(output, this, environment, ", ", ")");

            // Returning the result
            return output.ToString();
        }

        #endregion

        #region ISQLCodeContainer Members

        /// <summary>
        /// Parameters are gathered from every item in the list, in list order.
        /// </summary>
        public List<SQLParameter> GetParameters()
        {            
            // Getting SQL parameters from all internal objects
            return SQLHelper.GetParameters(this);            
        }
        #endregion

        #region ISQLOperand Members

        /// <summary>
        /// The getter always yields the runtime type name, "SQLList", and the setter ignores any
        /// value, so assigning a prefix has no effect.
        /// </summary>
        public string AliasNamePrefix { get { return GetType().Name; } set { } }

        #endregion
    }
}
