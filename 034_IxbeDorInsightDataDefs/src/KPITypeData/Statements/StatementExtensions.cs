using System;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements
{
    /// <summary>
    /// Contains methods related to the extensions for the IStatement.
    /// </summary>
    public static class StatementExtensions
    {
        /// <summary>
        /// Determines whether [has condition] [the specified source].
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>
        ///   <c>true</c> if [has condition] [the specified source]; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">source</exception>
        public static bool HasCondition(this AggregationFunctionStatement source)
        {
            // Thrown explicitly because extension methods can be called on a null receiver.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // Both parts must hold: a condition statement left set while UseConditionalExpression
            // is false is ignored, and the flag alone without a statement is not enough.
            return source.UseConditionalExpression && source.ConditionalExpressionStatement != null;
        }
    }
}
