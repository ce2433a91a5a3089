/*
 * Walks a graph of records, metrics, translation tables and processes and folds one result per
 * document. It follows the mapping sources of on-demand records and metrics and the operands of
 * derived metrics. Visit and TryVisit choose a handler by the value's runtime type, and each
 * handler runs through VisitCore, which caches one result per key in Visited. Child lists go
 * through VisitAll, which caches each child and combines the results with the subclass's
 * Aggregate. Every virtual hook returns DefaultResult unless overridden, so a subclass chooses
 * which documents contribute.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
    using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
    using IxbeDor.Insight.DataDefs.Process;

    public abstract class OnDemandSourcesVisitor<TResult>
    {
        /// <summary>
        /// Keyed by GetKey, and never cleared, so a key visited again on the same visitor instance
        /// returns its first result.
        /// </summary>
        private IDictionary<object, TResult> Visited { get; }

        /// <summary>
        /// Returned for unhandled values and by every default hook, and held in Visited while an
        /// item is still being visited.
        /// </summary>
        protected TResult DefaultResult { get; }

        protected OnDemandSourcesVisitor(TResult defaultResult = default(TResult))
        {
            Visited       = new Dictionary<object, TResult>();
            DefaultResult = defaultResult;
        }

        private static Exception CreateUnexpectedDocumentException(string propertyName, object propertyValue, Guid documentId, string documentName)
        {
            return new InvalidOperationException($"Unexpected {propertyName} = \"{propertyValue}\" in document \"{documentName}\" ({documentId}).");
        }

        /// <summary>
        /// Combines a fixed set of results with the same Aggregate used for child lists.
        /// </summary>
        protected TResult AggregateAll(params TResult[] results)
        {
            var values = results.AsEnumerable();

            return Aggregate(values);
        }

        protected TResult Visit<T>(T value)
        {
            // A null value, or one of an unhandled type, makes TryVisit return false, giving
            // DefaultResult.
            return TryVisit(value, out TResult result) ? result : DefaultResult;
        }

        protected virtual bool TryVisit<T>(T value, out TResult result)
        {
            // Cases are tested in order, so a value matching more than one type goes to the first.
            // Each handler enters the cache through VisitCore.
            switch (value)
            {
                case RecordDocument record:
                    result = VisitRecord(record);
                    return true;

                case Metric metric:
                    result = VisitMetric(metric);
                    return true;

                case TranslationTable translationTable:
                    result = VisitTranslationTable(translationTable);
                    return true;

                case Process process:
                    result = VisitProcess(process);
                    return true;
            }
            
            // Unlike Visit, the out value here is default(TResult), not DefaultResult; callers
            // decide by the return value.
            result = default(TResult);
            return false;
        }

        protected abstract TResult Aggregate(IEnumerable<TResult> results);

        protected virtual TResult VisitDefault(object value)
        {
            return DefaultResult;
        }

        protected virtual object GetKey<T>(T item)
        {
            // Items that implement IIdentifiable are keyed by their Id, so distinct objects with
            // the same Id share one cache entry. If Id is null, or the item is not IIdentifiable,
            // the object itself is the key.
            return (item as IIdentifiable)?.Id ?? (object)item;
        }
        #region Methods: Visit Core

        protected TResult VisitAll<T>(IEnumerable<T> values, Func<T, TResult> visit)
        {
            if (values == null) { throw new ArgumentNullException(nameof(values)); }
            if (visit == null)  { throw new ArgumentNullException(nameof(visit)); }

            // Select is lazy, so items are visited only as Aggregate enumerates them. An Aggregate
            // that stops early leaves the remaining items unvisited and uncached.
            var results = values.Select(item => VisitCore(item, visit));

            return Aggregate(results);
        }

        protected TResult VisitCore<T>(T value, Func<T, TResult> visit)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }
            if (visit == null) { throw new ArgumentNullException(nameof(visit)); }

            var key = GetKey(value);

            // A key is seeded with DefaultResult before visit runs. A cycle back to an item still
            // being visited therefore hits the cache instead of recursing again.
            if (!Visited.TryGetValue(key, out var result))
            {
                // If visit throws, the key keeps DefaultResult, and later requests for it return
                // that value instead of retrying.
                Visited[key]    = DefaultResult;
                result          = visit(value);
                Visited[key]    = result;
            }

            return result;
        }

        #endregion
        #region Methods: Records

        protected TResult VisitRecord(RecordDocument value)
        {
            return VisitCore(value, item => VisitRecordCore(item));
        }

        private TResult VisitRecordCore(RecordDocument value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            // DontSave, Save and Overwrite records go to hooks that return DefaultResult by
            // default; only OnDemand records follow their mapping sources. Any other value throws
            // InvalidOperationException naming the record.
            switch (value.SaveEventToRepository)
            {
                case EEventSavingMode .DontSave:
                    return VisitDontSaveRecordCore(value);

                case EEventSavingMode .Save:
                case EEventSavingMode .Overwrite:
                    return VisitSaveAndOverwriteRecordCore(value);

                case EEventSavingMode .OnDemand:
                    return VisitOnDemandRecordCore(value);

                default:
                    throw CreateUnexpectedDocumentException(nameof(value.SaveEventToRepository), value.SaveEventToRepository, value.Id, value.Name);
            }
        }

        protected virtual TResult VisitOnDemandRecordCore(RecordDocument value)
        {
            return VisitMapping(value);
        }

        protected virtual TResult VisitDontSaveRecordCore(RecordDocument value) => VisitDefault(value);

        protected virtual TResult VisitSaveAndOverwriteRecordCore(RecordDocument value) => VisitDefault(value);

        #endregion
        #region Methods: Metrics

        protected TResult VisitMetric(Metric value)
        {
            return VisitCore(value, item => VisitMetricCore(item));
        }

        private TResult VisitMetricCore(Metric value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            var kind = value.Kind();

            // Kind() must agree with the runtime class. The cast in each case throws
            // InvalidCastException if, for example, Kind() returns Derived for a metric that is
            // not a DerivedMetric. An unlisted kind throws InvalidOperationException.
            switch (kind)
            {
                case MetricKind.StandardOnDemand:
                    return VisitStandardOnDemandMetricCore((StandardMetric) (Metric) value);

                case MetricKind.StandardSaved:
                    return VisitStandardSavedMetricCore((StandardMetric) (Metric) value);

                case MetricKind.Derived:
                    return VisitDerivedMetricCore((DerivedMetric) (Metric) value);

                case MetricKind.Olap:
                    return VisitOlapMetricCore((OlapMetric) (Metric) value);

                case MetricKind.ProcessOnDemand:
                    return VisitProcesOnDemandMetricCore((ProcessMetric) (Metric) value);

                default:
                    throw CreateUnexpectedDocumentException(nameof(MetricExtensions.Kind), kind, value.Id, value.Name);
            }
        }

        protected virtual TResult VisitStandardOnDemandMetricCore(StandardMetric value)
        {
            return VisitMapping(value);
        }

        protected virtual TResult VisitStandardSavedMetricCore(StandardMetric value) => VisitDefault(value);

        protected virtual TResult VisitProcesOnDemandMetricCore(ProcessMetric value)
        {
            return VisitMapping(value);
        }

        protected virtual TResult VisitOlapMetricCore(OlapMetric value) => VisitDefault(value);

        protected virtual TResult VisitDerivedMetricCore(DerivedMetric value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            // @NOTE: OnDemand metrics within derived metrics need to be visited, too.
            var kpiVisitor = new AnotherKpiCollectorVisitor();

            kpiVisitor.Visit(value.Statement);

            // Each operand's Metric.Document is walked as a metric. The projection stays lazy
            // until the Aggregate inside VisitAll enumerates it.
            var kpis = kpiVisitor.Operands.Select(item => item.Metric.Document);

            // Operands go through VisitMetricCore directly and are cached under their own keys by
            // VisitAll. A derived metric that refers to itself, directly or indirectly, gets
            // DefaultResult for the inner reference, because the cache is seeded before a visit.
            return VisitAll(kpis, item => VisitMetricCore(item));
        }

        #endregion
        #region Methods: TranslationTables

        protected TResult VisitTranslationTable(TranslationTable value)
        {
            return VisitCore(value, item => VisitTranslationTableCore(item));
        }

        protected virtual TResult VisitTranslationTableCore(TranslationTable value) => VisitDefault(value);

        #endregion
        #region Methods: Processes

        protected TResult VisitProcess(Process value)
        {
            return VisitCore(value, item => VisitProcessCore(item));
        }

        protected virtual TResult VisitProcessCore(Process value) => VisitDefault(value);

        #endregion
        #region Methods: Mapping

        private TResult VisitMapping(IDBMappingDocument value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            var sources = value.MappingSources();

            // Each source is cached under its own key through VisitAll, so a source shared by
            // several documents is visited once.
            return VisitAll(sources, item => VisitMappingSource(item));
        }

        private TResult VisitMappingSource(DBMappingSourceBase value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            // Data sources end at VisitDataSourceCore; every other source kind is resolved to the
            // document it points at.
            switch (value)
            {
                case DBMappingDataSource dataSource:
                    return VisitDataSourceCore(dataSource);
            }

            var document = value.SourceDocument?.Document;

            // A referenced record, metric, translation table or process re-enters the walk through
            // TryVisit and its cache, so sources chain across documents. A missing document, or
            // one of another type, goes to VisitUnknownMappingSourceCore.
            return document != null && TryVisit(document, out TResult result) ? result : VisitUnknownMappingSourceCore(value);
        }

        protected virtual TResult VisitDataSourceCore(DBMappingDataSource value) => VisitDefault(value);

        protected virtual TResult VisitUnknownMappingSourceCore(DBMappingSourceBase value) => VisitDefault(value);

        #endregion
    }
}
