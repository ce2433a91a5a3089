/*
 * Extension check that treats a missing statement, or a math expression with no elements, as
 * empty.
 */
namespace IxbeDor.Insight.DataDefs.KPITypeData.Helper
{
    using IxbeDor.Insight.Common.Annotations;
    using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
    using IxbeDor.Insight.DataDefs.KPITypeData.Statements;

    public static class StatementHelper
    {
        /// <summary>
        /// Indicates that statement is empty.
        /// </summary>
        /// <param name="statement">Statement to check.</param>
        /// <returns>Is statement empty.</returns>
        public static bool IsEmpty([CanBeNull] this BaseStatement statement)
        {
            if (statement == null)
            {
                return true;
            }
            // Any other kind of statement counts as non-empty, whatever it holds.
            if (statement is MathExpression)
            {
                return ((MathExpression)statement).ExpressionElements.Count == 0;
            }
            return false;
        }
    }
}
