/*
 * Pairs a SQL expression with a numbered MDX measure name, such as [Measures].[Translation_0].
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class OlapTranslation
    {
        /// <summary>
        /// Shared by all instances and advanced only after the null check passes, so a rejected
        /// expression uses up no number.
        /// </summary>
        static int Id;

        public OlapTranslation(ISQLExpression expression, IEnumerable<string> properties)
        {
            if (expression == null)
            {
                throw new ArgumentException("expression");
            }

            this.MemberName = $"[Measures].[Translation_{Id++}]";
            this.Expression = expression;
        }

        #region Properties

        public string MemberName { get; }

        public ISQLExpression Expression { get; }

        #endregion
    }
}
