/*
 * Builds selector lambdas that read a dimension's value out of an ItemCollection<object> row for
 * aggregation. An aggregated column can be served by a weight lambda supplied from outside, looked
 * up by dimension key. Otherwise the selector calls a ValueGetter taken from the accessor's
 * extractor and converts the object it returns to the source column type. If that type differs
 * from the dimension type, the value is converted again to the dimension type.
 */
namespace Ixbedor.Insight.Node
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataProcessing;
    using IxbeDor.Insight.DataProcessing.Aggregations;

    public sealed class NodeOnDemandAggregationFactory : AggregationFactory<ItemCollection<object>>
    {
        /// <summary>
        /// Resolved once and reused by every selector: the ValueGetter.Get overload that takes an
        /// ItemCollection&lt;object&gt;.
        /// </summary>
        private static readonly MethodInfo GetMethod =
            typeof(NodeOnDemandRowExtractor.ValueGetter).GetMethod("Get", new[] {typeof(ItemCollection<object>)});

        public NodeOnDemandAggregationFactory(NodeOnDemandRowAccessor accessor, Func<string, LambdaExpression> aggregatedWeight, LogWriter log = null)
            : base(log)
        {
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            this.Accessor = accessor;
            this.AggregatedWeight = aggregatedWeight;
        }

        private NodeOnDemandRowAccessor Accessor { get; }

        private Func<string, LambdaExpression> AggregatedWeight { get; }

        protected override LambdaExpression BuildSelector(AggregationKey key, DimensionMetadata dimension)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (dimension == null)
            {
                throw new ArgumentNullException(nameof(dimension));
            }

            // A column is treated as aggregated when the key's value is not this dimension.
            bool aggregatedColumn = key.Value != dimension;

            if (aggregatedColumn)
            {
                // When this returns null, the code falls back to an extractor-based getter.
                LambdaExpression selector = this.AggregatedWeight(dimension.Key);

                if (selector != null)
                {
                    return selector;
                }
            }

            NodeOnDemandRowExtractor.ColumnKey keyAtAggregatedColumn = NodeOnDemandRowExtractor.ColumnKey.From(key, aggregatedColumn);
            // A non-aggregated column needs an exact ColumnKey match. An aggregated one takes the
            // first getter whose dimension id equals key.Field.Key, and First throws if there is
            // none.
            NodeOnDemandRowExtractor.ValueGetter extractor =
                !aggregatedColumn
                    ? this.Accessor.Extractor.GetterByKey[keyAtAggregatedColumn]
                    : this.Accessor.Extractor.GetterByKey.First(item => item.Key.DimensionId == key.Field.Key).Value;

            MetadataType columnType = this.Accessor.DbMapping.SourceFieldType(dimension.Key) ?? dimension.Type;

            // The extractor is embedded as a constant, and the object returned by Get is cast to
            // the runtime type of the stored column.
            Expression getterExpression = Expression.Convert(
                Expression.Call(Expression.Constant(extractor), GetMethod, ItemCollectionAccessor.Parameter),
                columnType.GetRuntimeType());

            if (columnType != dimension.Type)
            {
                // For example, a column stored under one type but exposed under another dimension
                // type is cast to the stored type first, then converted to the dimension type.
                getterExpression = InMemoryFunctions.ExpressionConvert(getterExpression, dimension.Type.GetRuntimeType());
            }

            return Expression.Lambda(getterExpression, ItemCollectionAccessor.Parameter);
        }
    }
}
