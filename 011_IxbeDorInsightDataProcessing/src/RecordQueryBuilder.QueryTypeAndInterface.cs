/*
 * Declares the query-kind enum and the IBaseQuery contract for RecordQueryBuilder's queries. A
 * query exposes a shared QueryContext, the SqlSelect being built and a Level. It offers methods
 * that yield typed SQL expressions for dimensions, translations and results, and Wrap, which
 * returns another IBaseQuery.
 */
using System;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class RecordQueryBuilder
    {
        internal enum EQueryType
        {
            /// <summary>
            /// It is assigned default, so this is the zero value that an unset EQueryType holds.
            /// </summary>
            Intrernal = default,
            OnDemandPagging,
            OnDemandBase,
            Custom,
        }

        internal interface IBaseQuery
        {
            RecordQueryBuilder.QueryContext Context { get; }

            SqlSelect Select { get; }

            Level Level { get; }

            ITypedExpression<ISqlExpression> Dimension(string dimensionId);

            ITypedExpression<ISqlExpression> Dimension(DimensionItem item);

            /// <summary>
            /// translationFieldId is optional and defaults to null.
            /// </summary>
            ITypedExpression<ISqlExpression> Translation(string dimensionId, Guid translationId, string translationFieldId = null);

            ITypedExpression<ISqlExpression> Translation(Series series);

            ITypedExpression<ISqlExpression> Result(Series series);

            ITypedExpression<ISqlExpression> Result(DimensionItem item);

            IBaseQuery Wrap();
        }
    }
}
