/*
 * Builds the selector lambda that reads a dimension's value from a model row for aggregation. The
 * selector reads the model property named by the field metadata. When the dimension has purpose
 * Dimension and the optimization context has a transformation for its key, the property value goes
 * through that transformation's GetBack instead.
 */
using System;
using System.Linq.Expressions;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Aggregations;

namespace Ixbedor.Insight.Node.Services
{
    sealed class NodeServiceAggregationFactory<TModel> : AggregationFactory<TModel>
    {
        public NodeServiceAggregationFactory(
            ModelMetadata metadata,
            Optimizations.OptimizationContext optimizations,
            IxbeDor.Insight.Common.LogWriter log = null)
            : base(log)
        {
            if (metadata == null)
                throw new ArgumentNullException(nameof(metadata));
            if (optimizations == null)
                throw new ArgumentNullException(nameof(optimizations));

            Metadata = metadata;
            Optimizations = optimizations;
        }

        public ModelMetadata Metadata { get; private set; }
        public Optimizations.OptimizationContext Optimizations { get; private set; }

        protected override LambdaExpression BuildSelector(AggregationKey key, DimensionMetadata dimension)
        {
            if (dimension == null)
                throw new ArgumentNullException(nameof(dimension));

            FieldModelMetadata field = Metadata.Fields[dimension.Key];

            var param = Expression.Parameter(typeof(TModel));
            var property = Expression.Property(param, field.PropertyInfo);
            Expression selector;
            if (dimension.Kind == DimensionPurpose.Dimension && Optimizations.HasTransformation(dimension.Key))
            {
                var runtimeType = dimension.Type.GetRuntimeType();
                // Example: a dimension of runtime type R over a property of type P produces x =>
                // optimizations.GetTransformation<R, P>(key).GetBack(x.Property).
                var optimizationType = typeof(Optimizations.IValueTransformation<,>).MakeGenericType(runtimeType, field.PropertyInfo.PropertyType);

                var constant = Expression.Constant(Optimizations);
                var dimensionKey = Expression.Constant(dimension.Key);
                // Expression.Call with a method name and type arguments resolves GetTransformation
                // when the tree is built and throws InvalidOperationException if no matching
                // method exists. The optimization context itself is embedded in the tree as a
                // constant.
                var transformation = Expression.Call(
                    Expression.Call(constant, "GetTransformation", optimizationType.GenericTypeArguments, dimensionKey), "GetBack", null,
                    property);
                selector = transformation;
            }
            else
            {
                selector = property;
            }

            return Expression.Lambda(selector, param);
        }
    }
}
