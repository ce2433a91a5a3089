/*
 * Builds the SQL text of an arithmetic expression from an ordered list of operands and operators,
 * and gathers the parameters of its sub-expressions. GetSQL renders each item in list order, wraps
 * nested math expressions in parentheses and separates items with single spaces. Items can be
 * passed to the constructor or appended later, and every read walks the same shared list.
 */
using System.Text;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions
{
    public class SQLMathExpression : ISQLExpression, ISQLOperand, ISQLCodeContainer, ICloneable
    {
        public readonly List<ISQLOperand> Items = new List<ISQLOperand>();

        /// <summary>
        /// A null array leaves the list empty, while any null element is rejected before anything
        /// is added.
        /// </summary>
        public SQLMathExpression(params ISQLOperand[] operands)
        {
            if (operands != null)
            {
                if (Array.Exists(operands, item => item == null))
                {
                    throw new ArgumentException(string.Empty, "operands");
                }

                Items.AddRange(operands);
            }
        }

        public SQLMathExpression AddOperand(ISQLExpression expression)
        {
            Items.Add(expression);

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
            // True only when the operand is an SQLOperator of the given type, so any other operand
            // counts as a non-match.
            var compareSQLType = new Func<ISQLOperand, ESQLOperatorType, bool>((operand, type) =>
            {
                var sqlOperator = operand as SQLOperator;
                return sqlOperator != null && sqlOperator.Type == type;
            });

            var resultingSb = new StringBuilder();

            for (var i = 0; i < Items.Count; i++)
            {
                var item = Items[i];

                var itemRawSQL = item.GetSQL(environment);

                // A nested expression is parenthesised so that its grouping survives.
                if (item is SQLMathExpression)
                {
                    resultingSb.Append("(").Append(itemRawSQL).Append(")");
                }
                else
                {
                    resultingSb.Append(itemRawSQL);
                }

                // No space goes after the last item, after a LeftBracket operator or before a
                // RightBracket operator; items rendering "a", "+", "b" give "a + b".
                if (i != Items.Count - 1 
                    && !compareSQLType(item, ESQLOperatorType.LeftBracket)
                    && !compareSQLType(Items[i + 1], ESQLOperatorType.RightBracket))
                {
                    resultingSb.Append(" ");
                }
            }

            return resultingSb.ToString();
        }

        public List<SQLParameter> GetParameters()
        {
            var parameters = new List<SQLParameter>();

            foreach (var item in Items)
            {
                // Only items that implement ISQLExpression add parameters, kept in item order.
                var itemAsExpression = item as ISQLExpression;

                if (itemAsExpression != null)
                {
                    parameters.AddRange(itemAsExpression.GetParameters());
                }
            }

            return parameters;
        }

        public object Clone()
        {
            // The new list holds the same operand references, so the operands themselves are
            // shared with this instance.
            return new SQLMathExpression(Items.ToArray());
        }

        public string AliasNamePrefix
        {
            get
            {
                // The runtime type name is used, so a subclass yields its own name.
                return GetType().Name;
            }
        }
    }
}
