/*
 * Pairs the typed SQL expression that forms a grouping's result with an optional weight
 * expression; the constructor rejects a null result, while Weight may remain null.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using IxbeDor.Insight.DBCore.SqlLayer;

    public sealed class GroupingResult
    {
        public GroupingResult(ITypedExpression<ISqlExpression> result, ITypedExpression<ISqlExpression> weight = null)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            Result = result;
            Weight = weight;
        }

        public ITypedExpression<ISqlExpression> Result { get; }

        public ITypedExpression<ISqlExpression> Weight { get; }
    }
}
