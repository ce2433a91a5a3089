/*
 * Holds an ordered list of SQL operands and renders them as one SQL fragment, separated by spaces,
 * for use in places such as a query's WHERE or HAVING clause. Operands enter through the
 * constructor or the Add methods. GetSQL walks them in order through SqlTextBuilder, and
 * GetParameters gathers parameters from those operands that are themselves expressions. Clone
 * builds a new instance over the same operand objects.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;


namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class SQLMathExpression : ISQLExpression, ICloneable
    {
        #region Internal Operations
        [DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
            visitor.VisitMathExpressionValue(this);
        }

        [DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
            return visitor.VisitMathExpressionValue(this, context);
        }
        #endregion
        #region Public Members

        /// <summary>
        /// Operands in render order. The list is public and mutable, so callers may edit it
        /// directly as well as through the Add methods.
        /// </summary>
        public readonly List<ISQLOperand> Items = new List<ISQLOperand>();

        #endregion

        #region Private fields

        /// <summary>
        /// Every instance starts with "Expr", and Clone does not carry a changed value over to the
        /// copy.
        /// </summary>
        private string _aliasNamePrefix = "Expr";
        #endregion

        #region Constructor(s)

        public SQLMathExpression(params ISQLOperand[] operands)
        {
            if (operands != null)
            {
                // A null entry is rejected before any operand is added, so a failed call leaves
                // Items empty. A null array itself is accepted and also leaves Items empty.
                if (Array.Exists(operands, item => item == null))
                {
                    throw new ArgumentException("", "operands");
                }
                Items.AddRange(operands);
            }
        }
        #endregion

        #region Public Members

        public SQLMathExpression AddOperand(ISQLExpression expression)
        {
            // The cast throws InvalidCastException when the expression does not also implement
            // ISQLOperand.
            Items.Add((ISQLOperand)expression);
            return this;
        }

        public SQLMathExpression AddOperandIfNotEmpty(ISQLOperand expression)
        {
            // Adds only when the list already holds at least one operand, so on an empty
            // expression this call does nothing and returns the same instance.
            if (Items.Count > 0)
            {
                Items.Add(expression);
            }
            return this;
        }

        public void AddOperands(params ISQLOperand[] operands)
        {
            Items.AddRange(operands);
        }

        public SQLMathExpression AddOperand(ISQLOperand expression)
        {
            Items.Add(expression);
            return this;
        }

        public string GetSQL(QueryEnvironment environment)
        {

            Func<ISQLOperand, ESQLOperatorType, bool> operandCheck =
                
                (operand, type) =>
                {
                    SQLOperator sqlOperator = operand as SQLOperator;
                    return sqlOperator != null && (sqlOperator.Type == type);

                };

            SqlTextBuilder query = new SqlTextBuilder(environment);

            for (int i = 0; i < Items.Count; i++)
            {
                ISQLOperand item = Items[i];

                // When there are several items, a nested expression is rendered on its own lines
                // without added parentheses. A lone item, or any other operand, is written inline.
                if (item is SQLMathExpression && Items.Count > 1)
                {
                    query.SqlIndented(item, parenthesis: false, newLines: true, indent: false);
                }
                else
                {
                    query.SqlIndented(item, newLines: false);
                }
                    
                // A space separates neighbours except after a left-bracket operator or before a
                // right-bracket operator, so a bracketed group sits tight against its brackets.
                if (i != Items.Count - 1 && !operandCheck(item, ESQLOperatorType.LeftBracket)
                    && !operandCheck(Items[i + 1], ESQLOperatorType.RightBracket))
                    query.Space();
            }

            return query.ToString();
        }

        public List<SQLParameter> GetParameters()
        {
            var parameters = new List<SQLParameter>();
            foreach (var expression in Items)
            {
                // Operands that are not ISQLExpression, such as plain operators, contribute no
                // parameters. The rest keep their operand order.
                ISQLExpression sqlExpression = expression as ISQLExpression;
                if (sqlExpression != null)
                {
                    parameters.AddRange(sqlExpression.GetParameters());
                }
            }
            return parameters;
        }

        public object Clone()
        {
            // Copies the list but not the operands, so the clone shares every operand object with
            // this instance.
            return new SQLMathExpression(Items.ToArray());
        }
        #endregion

        public string AliasNamePrefix
        {
            get { return _aliasNamePrefix; }
            set { _aliasNamePrefix = value; }
        }
    }
}
