/*
 * Keeps reader results cached only when they are safe to reuse, and lets callers use a cache that
 * stores nothing. The ReadersCache part drops items whose last access is older than the expiration
 * time. The extensions add a no-op cache, a GetValue overload whose factory takes no key, and
 * Clear helpers that filter by object ids or by parameter type. IsCachingAllowed uses
 * ColumnSources to resolve every column down to its base metrics and records.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using log4net;

namespace WcfDataService.Code
{
    using ColumnSource = System.Tuple<IxbeDor.Insight.DataProcessing.ColumnAggregation, IxbeDor.Insight.DataProcessing.ObjectId>;

    internal sealed partial class ReadersCache : IReadersCache, IDisposable 
    {


        /// <summary>
        /// Read from the data-processing settings once, when the type is first used.
        /// </summary>
        private static readonly TimeSpan TimerPeriod = DataProcessingSettings.ReadersCacheTimerPeriod(DataProcessingSettings.Instance);


        /// <summary>
        /// An item is expired when its last access is older than ExpirationTime before now. The
        /// result is lazy, so the cutoff is taken from the clock when the sequence is enumerated.
        /// Except also drops duplicate keys.
        /// </summary>
        private IEnumerable<CacheKey> ExceptExpiredItems(IEnumerable<CacheKey> items) 
        {
            if (items == null) 
            {
                throw new ArgumentNullException("items");
            }

            IEnumerable<CacheKey> expiredItems = items.Where(item => item.LastAccessTime < (DateTimeOffset.UtcNow - ExpirationTime));

            return items.Except(expiredItems);
        }

        #region IDisposable

        #endregion
    }


    internal static class ReadersCacheExtensions 
    {
        /// <summary>
        /// Never keeps anything: GetValue runs the factory on every call, TryAdd reports failure,
        /// TryGetValue always misses, and both Clear overloads do nothing.
        /// </summary>
        private sealed class EmptyReadersCache : IReadersCache 
        {
            #region Public Methods and Operators

            public void Clear(Guid projectId, params Guid[] documents)
            {
            }

            public void Clear(Func<ReaderParameters, bool> predicate)
            {
            }

            public T GetValue<T>(ReaderParameters key, Project project, Func<ReaderParameters, T> factory)
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                if (factory == null)
                {
                    throw new ArgumentNullException("factory");
                }

                return factory(key);
            }

            public Boolean TryAdd<T>(ReaderParameters key, Project project, T value)
            {
                return false;
            }

            public Boolean TryGetValue<T>(ReaderParameters key, out T value)
            {
                value = default(T);

                return false;
            }

            #endregion
        }

        /// <summary>
        /// Wraps the keyless factory in a local function that ignores the key, so it fits the
        /// cache's key-taking GetValue.
        /// </summary>
        public static T GetValue<T>(this IReadersCache cache, ReaderParameters key, Project project, Func<T> factory) 
        {
            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }


            if (factory == null) 
            {
                throw new ArgumentNullException("factory");
            }


            T Factory(ReaderParameters item) 
            {
                return factory();
            }

            return cache.GetValue(key, project, Factory);
        }

        /// <summary>
        /// Returns a new non-caching instance on each call.
        /// </summary>
        public static IReadersCache Empty() 
        {
            return new EmptyReadersCache();
        }

        /// <summary>
        /// Removes the project's items that read any of the given objects (by their document ids).
        /// </summary>
        public static void Clear(this IReadersCache cache, Guid projectId, IEnumerable<ObjectId> objects)
        {
            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }

            // The ids are copied into an array to match the params overload. A null objects
            // sequence makes Select throw ArgumentNullException.
            cache.Clear(projectId, objects.Select(item => item.Id).ToArray());
        }

        /// <summary>
        /// Removes the items whose parameters are a T the predicate selects.
        /// </summary>
        public static void Clear<T>(this IReadersCache cache, Func<T, bool> predicate)
        {
            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }

            // Parameters of any other type fail the type test and are kept, so predicate only ever
            // sees T values.
            cache.Clear(parameters => parameters is T item && predicate(item));
        }

        /// <summary>
        /// Caching needs DoNotCache unset, and every source object must be a metric or record that
        /// is internal to the deploy connection and not editable. An id found in neither collection
        /// blocks caching. With no sources, All returns true.
        /// </summary>
        public static Boolean IsCachingAllowed(this ReaderParameters key, Project project) 
        {
            if (key == null) 
            {
                throw new ArgumentNullException("key");
            }

            if (project == null) 
            {
                throw new ArgumentNullException("project");
            }


            if (key.DoNotCache) 
            {
                return false;
            }


            ConnectionInformation connection = project.DeployConnection;


            Func<ObjectId, Boolean> allowed = id => {
                Metric metric;
                RecordDocument record;

                if (project.Metrics.TryGet(id, out metric)) 
                {
                    Boolean addMetric = metric.IsInternal(connection) && !metric.IsEditable();

                    return addMetric;
                }

                if (project.Records.TryGet(id, out record)) 
                {
                    Boolean addRecord = record.IsInternal(connection) && !record.IsEditable();

                    return addRecord;
                }
                
                return false;
            };

            return key.ColumnSources(project).All(item => allowed(item.Item2));
        }

        /// <summary>
        /// Pairs each column with each distinct base object it reads. Non-translation-table results
        /// come first, then group metrics. Example: A derives from B and C, and C from B and D.
        /// children(A) gives B, B, D, and Distinct leaves (A,B), (A,D).
        /// </summary>
        public static IEnumerable<ColumnSource> ColumnSources(this ReaderParameters parameters, Project project) 
        {
            if (parameters == null) 
            {
                throw new ArgumentNullException("parameters");
            }

            if (project == null) 
            {
                throw new ArgumentNullException("project");
            }


            // f is the recursive call: a derived metric expands into the children of every metric
            // its statement references, while any other id stands for itself.
            Func<ObjectId, IEnumerable<ObjectId>> children = Lambda.Y<ObjectId, IEnumerable<ObjectId>>(f =>
                id => {
                DerivedMetric derivedMetric;

                if (project.Metrics.TryGet(id, out derivedMetric)) 
                {
                    var visitor = new AnotherKpiCollectorVisitor();

                    visitor.Visit(derivedMetric.Statement);

                    IEnumerable<AnotherKPIOperand> operands = visitor.Operands;

                    Func<AnotherKPIOperand, IEnumerable<ObjectId>> selector = item => f(ObjectId.Create(item.Metric));

                    return operands.SelectMany(selector, (item, child) => child);
                }

                return new[] {
                    id
                };
            });


            var groupMetrics = from metricGroup in parameters.MetricGroups
                            from metric in metricGroup.Metrics
                            select metric;

            var resultMetrics = from metric in parameters.Results
                            where !metric.IsTranslationTable()
                            select metric;

            return resultMetrics.Concat(groupMetrics).SelectMany(item => children(item.ObjectId).Distinct(), (item, child) => Tuple.Create(item, child));
        }
    }
}
