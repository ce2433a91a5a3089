/*
 * Holds the rows of one object plan and creates the result builder that fits a query's object
 * type. Construction builds a NodeServiceAggregationFactory and then warms up the shared dimension
 * and time comparers and, for metric objects, one aggregation per metric. Calculate picks a
 * builder through CreateBuilder and runs it, returning null when no builder applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Aggregations;

namespace Ixbedor.Insight.Node.Services
{
    sealed class MetricsMartObjectContainer<TModel> : ObjectContainer<TModel>, IMetricsMartObjectContainer
        where TModel : class
    {
        public MetricsMartObjectContainer(ObjectPlan plan, LogWriter log = null)
            : base(plan, log)
        {
            // The factory must exist before PreGenerateCode, because PreGenerateAggregates asks it
            // for aggregations.
            AggregationFactory = new NodeServiceAggregationFactory<TModel>(Metadata, Rows.Optimizations, Log);
            PreGenerateCode();
        }

        private AggregationFactory<TModel> AggregationFactory { get; set; }

        public IResultBuilder CreateBuilder(
            ModelContainers containers,
            ObjectQueryParameters parameters,
            LogWriter log = null
        )
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // A query without an ObjectId gets no builder, and Calculate then returns null.
            if (!parameters.ObjectId.HasValue)
                return null;

            switch (parameters.ObjectId.Value.ObjectType)
            {
                case ObjectType.Record:
                    return new RecordResultBuilder<TModel>(
                        containers,
                        parameters,
                        Rows,
                        AggregationFactory,
                        log);

                case ObjectType.Metric:

                    // This matches the check in the process builder's constructor, so that builder
                    // is only created when its check for process drill-downs will pass.
                    var hasProcessDrillDowns = parameters.DrillDowns.Any(drillDown => drillDown.Key.IsProcess);
                    if (hasProcessDrillDowns)
                    {
                        return new MetricResultBuilderProcessDrillDown<TModel>(
                            containers,
                            parameters,
                            Rows,
                            AggregationFactory,
                            log);
                    }
                    return new MetricResultBuilderSimple<TModel>(
                        containers,
                        parameters,
                        Rows,
                        AggregationFactory,
                        log);

                case ObjectType.TranslationTable:
                    // The translation-table builder takes no aggregation factory.
                    return new TranslationTableResultBuilder<TModel>(
                        containers,
                        parameters,
                        Rows,
                        log);

                default:
                    return null;
            }
        }

        private void PreGenerateCode()
        {
            PreGenerateResultBuilderComparers();
            
            PreGenerateAggregates();
        }

        /// <summary>
        /// The comparers are built through static methods on the generic builder types closed over
        /// TModel, so no builder instance is needed. Time comparers are added only for MetricPool
        /// and Metric objects.
        /// </summary>
        private void PreGenerateResultBuilderComparers()
        {
            // build dimension comparers
            ResultBuilder<TModel, TModel>.PreBuildDimensionComparers(Plan.IndexingDepth);

            // time series and metrics also use time comparers
            switch (Metadata.ObjectId.ObjectType)
            {
                case ObjectType.MetricPool:
                case ObjectType.Metric:
                    MetricResultBuilder<TModel, TModel>.PreBuildTimeComparers();
                    break;
            }
        }

        private void PreGenerateAggregates()
        {
            // Only Metric objects add series, one per metric in the metadata, and for any other
            // type the loop below does nothing.
            var series = new List<QuerySeries>();

            switch (Metadata.ObjectId.ObjectType)
            {
                case ObjectType.Metric:
                    foreach (var metric in Metadata.Metrics)
                    {
                        var serie = new QuerySeries(metric.ObjectId);
                        series.Add(serie);
                    }
                    break;
            }

            foreach (var serie in series)
            {
                var key = IxbeDor.Insight.DataProcessing.Aggregations.AggregationFactory.GetAggregationKey(serie, Metadata.Metadata);
                // The returned aggregation is discarded, so the call matters only for what the
                // factory does when asked for this key.
                AggregationFactory.GetAggregation(key);
            }
        }

        public ResultTable Calculate(
            ModelContainers containers,
            ObjectQueryParameters parameters,
            LogWriter log = null,
            CancellationToken cancellationToken = default(CancellationToken)
        )
        {
            IResultBuilder resultBuilder = CreateBuilder(containers, parameters, log);

            if (resultBuilder == null)
                return null;

            return resultBuilder.Calculate(cancellationToken);
        }

    } //class
} //namespace
