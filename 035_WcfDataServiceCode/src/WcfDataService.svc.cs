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
using IxbeDor.Insight.DataProcessing.Queries;
using IxbeDor.Insight.DBCore;
using log4net;

namespace WcfDataService.Code
{
    using ColumnSource = System.Tuple<IxbeDor.Insight.DataProcessing.ColumnAggregation, IxbeDor.Insight.DataProcessing.ObjectId>;

    /// <summary>
    /// Caches reader results per parameter set; a timer drops entries not read within the
    /// expiration time, and Clear drops entries tied to changed project documents.
    /// </summary>
    internal sealed class ReadersCache : IReadersCache, IDisposable 
    {
        /// <summary>
        /// Key identity is the reader parameters only; the document set, index and access time ride
        /// along and do not affect equality or hashing.
        /// </summary>
        [DebuggerDisplay("{Parameters.ComponentName}")]
        private sealed class CacheKey : IEquatable<CacheKey> 
        {
            /// <summary>
            /// Stored as UTC ticks in a long so Interlocked can read and write it atomically from
            /// the timer and request threads.
            /// </summary>
            private long lastAccessTime = DateTimeOffset.UtcNow.Ticks;


            public CacheKey(ReaderParameters parameters)
            {
                if (parameters == null)
                {
                    throw new ArgumentNullException("parameters");
                }

                Parameters = parameters;
                Documents = ReadOnlyHashSet<Guid>.Empty;
            }

            /// <summary>
            /// Documents are copied into a set so Clear can test overlap with changed document ids.
            /// </summary>
            public CacheKey(ReaderParameters parameters, IEnumerable<Guid> documents, ulong index) : this(parameters) 
            {
                Documents = new HashSet<Guid>(documents).AsReadOnly();
                Index = index;
            }


            public ReaderParameters Parameters { get; private set; }

            public ReadOnlyHashSet<Guid> Documents { get; private set; }

            public ulong Index { get; private set; }

            public DateTimeOffset LastAccessTime 
            {
                [DebuggerStepThrough]
                get 
                {
                    // Interlocked.Read keeps the 64-bit read from tearing on 32-bit processes.
                    long lastAccessTimeValue = Interlocked.Read(ref lastAccessTime);

                    return new DateTimeOffset(lastAccessTimeValue, TimeSpan.Zero);
                }
            }


            public void UpdateLastAccessTime() 
            {
                long lastAccessTimeValue = DateTimeOffset.UtcNow.Ticks;

                Interlocked.Exchange(ref lastAccessTime, lastAccessTimeValue);
            }

            public override Boolean Equals(Object obj) 
            {
                return Equals(obj as CacheKey);
            }

            public override Int32 GetHashCode() 
            {
                // Must agree with Equals: both use ReaderParameters.EqualityComparer on Parameters
                // alone.
                return ReaderParameters.EqualityComparer.GetHashCode(Parameters);
            }

            public Boolean Equals(CacheKey other)
            {
                return (other != null) && ReaderParameters.EqualityComparer.Equals(Parameters, other.Parameters);
            }


            public static Boolean operator==(CacheKey left, CacheKey right) 
            {
                // Calls the static Object.Equals, which handles nulls and then the virtual Equals,
                // so this does not recurse into the operator.
                return Equals(left, right);
            }

            public static Boolean operator!=(CacheKey left, CacheKey right) 
            {
                return !(left == right);
            }
        }


        private static readonly ILog Logger = LogManager.GetLogger(typeof(IReadersCache));

        private static readonly TimeSpan TimerPeriod = Properties.Settings.Default.CacheTimerPeriod;

        private static readonly TimeSpan ExpirationTime = Properties.Settings.Default.CacheExpirationPeriod;

        /// <summary>
        /// Set to 1 while a sweep runs, so a timer tick that overlaps a slow sweep returns at once.
        /// </summary>
        private Int32 IsTimerExecuting;
        /// <summary>
        /// Gives each stored key a distinct, growing number that appears only in log lines.
        /// </summary>
        private Int64 NewCacheItemIndex;


        public ReadersCache() 
        {
            Dictionary = new ConcurrentDictionary<CacheKey, Tuple<CacheKey, Object>>();

            // The dictionary is passed as timer state, so the callback reads it from the state
            // argument.
            Timer = new Timer(TimerCallback, Dictionary, TimerPeriod, TimerPeriod);

            Log(@"Initialized with TimerPeriod = {0} and ExpirationTime = {1}.", TimerPeriod, ExpirationTime);
        }


        private ConcurrentDictionary<CacheKey, Tuple<CacheKey, Object>> Dictionary { get; set; }

        private Timer Timer { get; set; }


        private static void LogCore(Object message = null, Exception exception = null, Boolean enableLogging = false) 
        {
            // Info lines are written only when reader logging is enabled globally or for this key;
            // error lines ignore those switches.
            if (exception == null && Logger.IsInfoEnabled && (Properties.Settings.Default.IsReadersLoggingEnabled || enableLogging)) 
            {
                Logger.Info("/* " + message + " */");

                return;
            }

            if (exception != null && Logger.IsErrorEnabled) 
            {
                Logger.Error("/* " + message + " */");
            }
        }

        private static void Log(String message, params Object[] args)
        {
            LogChecked(message, false, args);
        }

        private static void LogChecked(String message, Boolean enableLogging, params Object[] args)
        {
            String formattedMessage = args != null && args.Length > 0 ? String.Format(message, args) : message;

            LogCore(formattedMessage, null, enableLogging);
        }

        private static void LogError(Exception exception, String message = null)
        {
            LogCore(message, exception);
        }


        private void TimerCallback(Object state) 
        {
            if (state == null) 
            {
                throw new ArgumentNullException("state");
            }

            // The CompareExchange admits one sweep at a time; a tick that finds a sweep running
            // skips it rather than waiting.
            if (Interlocked.CompareExchange(ref IsTimerExecuting, 1, 0) != 0) 
            {
                return;
            }

            try
            {
                Log(@"Start clearing a cache.");

                var dictionary = (ConcurrentDictionary<CacheKey, Tuple<CacheKey, Object>>)state;

                // Lazily evaluated over a snapshot of keys; removing entries inside the loop does
                // not disturb the enumeration.
                IEnumerable<CacheKey> itemsToRemove = dictionary.Keys.Where(item => item.LastAccessTime <= (DateTimeOffset.UtcNow - ExpirationTime));

                foreach (CacheKey item in itemsToRemove) 
                {
                    LogChecked(@"Removing item {0} ({1}) from a cache.", item.Parameters.IsLoggingEnabled, item.Index, item.Parameters.ComponentName);

                    Tuple<CacheKey, Object> discard;

                    // TryRemove can fail when Clear has already removed the same key, which is
                    // harmless.
                    if (dictionary.TryRemove(item, out discard)) 
                    {
                        LogChecked(@"Removed item {0} ({1}) from a cache.", item.Parameters.IsLoggingEnabled, item.Index, item.Parameters.ComponentName);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError(ex, @"Error in clearing a cache.");

                throw;
            }
            finally 
            {
                // Reset happens in finally, so a sweep that throws does not block later sweeps.
                Interlocked.Exchange(ref IsTimerExecuting, 0);

                Log(@"End clearing a cache.");
            }
        }

        private static IEnumerable<CacheKey> ExceptExpiredItems(IEnumerable<CacheKey> items) 
        {
            if (items == null) 
            {
                throw new ArgumentNullException("items");
            }

            // Uses a strict "<" where the timer sweep uses "<=", so an item exactly at the
            // boundary is kept here.
            IEnumerable<CacheKey> expiredItems = items.Where(item => item.LastAccessTime < (DateTimeOffset.UtcNow - ExpirationTime));

            return items.Except(expiredItems);
        }


        private CacheKey CreateCacheKey(ReaderParameters key, Project project = null) 
        {
            if (key == null) 
            {
                throw new ArgumentNullException("key");
            }

            // Without a project the key has no documents and index 0; that is enough for a lookup
            // because equality ignores both.
            if (project != null) 
            {
                IEnumerable<Guid> documents = ReaderParametersBuilder.GetAllDocuments(project, key).Cast<IIdentifiable>().Select(item => item.Id);

                Int64 increment = Interlocked.Increment(ref NewCacheItemIndex);
                // The counter starts at 0, so the first stored key has index 1.
                UInt64 index = (UInt64)increment;
                
                return new CacheKey(key, documents, index);
            }

            return new CacheKey(key);
        }


        public T GetValue<T>(ReaderParameters key, Project project, Func<ReaderParameters, T> factory) 
        {
            if (key == null) 
            {
                throw new ArgumentNullException("key");
            }
            
            if(project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (factory == null) 
            {
                throw new ArgumentNullException("factory");
            }


            // Runs the factory directly, timing it, for keys that may not be cached.
            Func<T> settings = () => 
            {
                var stopwatch = Stopwatch.StartNew();

                T result = factory(key);

                stopwatch.Stop();

                LogChecked(@"Item returned w/o caching:	""{0}""	{1}.", key.IsLoggingEnabled, key.ComponentName, stopwatch.Elapsed);

                return result;
            };

            if (!key.IsCachingAllowed(project)) 
            {
                return settings();
            }


            CacheKey newKey = CreateCacheKey(key, project);

            var sv = Stopwatch.StartNew();

            // The factory runs inside GetOrAdd, so two threads can both build a value for the same
            // key; only one stored tuple is returned to both. The value is stored as Object and
            // cast back to T on return.
            Tuple<CacheKey, Object> item = Dictionary.GetOrAdd(newKey, _ => Tuple.Create(newKey, (Object)factory(_.Parameters)));

            sv.Stop();

            // Reference equality with newKey tells a hit from a fresh add, because a freshly added
            // tuple holds the key built on this call.
            if (!ReferenceEquals(item.Item1, newKey)) 
            {
                String skey = key.ToLogString(project);

                LogChecked(@"Item <{0}> retrieved from a cache at {1}:{3}{2}.", key.IsLoggingEnabled, item.Item1.Index, sv.Elapsed, skey, Environment.NewLine);

                // Only hits refresh the access time; a new key already carries the time it was
                // created.
                item.Item1.UpdateLastAccessTime();
            }
            else 
            {
                LogChecked(@"Item <{0}> added to a cache:	""{1}""	{2}.", key.IsLoggingEnabled, newKey.Index, key.ComponentName, sv.Elapsed);
            }

            return (T)item.Item2;
        }

        public Boolean TryGetValue<T>(ReaderParameters key, out T value) 
        {
            if (key == null) 
            {
                throw new ArgumentNullException("key");
            }
            
            
            Tuple<CacheKey, Object> item;

            // A lookup key without a project is enough, because matching uses Parameters alone.
            CacheKey newKey = CreateCacheKey(key);

            if (Dictionary.TryGetValue(newKey, out item)) 
            {
                String skey = key.ToLogString(null);

                LogChecked(@"Item <{0}> retrieved from a cache:{2}{1}.", key.IsLoggingEnabled, item.Item1.Index, skey, Environment.NewLine);

                value = (T)item.Item2;

                // A hit refreshes the access time so the timer sweep keeps the entry alive.
                item.Item1.UpdateLastAccessTime();

                return true;
            }
            
            {
                String skey = key.ToLogString(null);

                LogChecked(@"Item for ""{0}"" is not found in a cache: {1}.", key.IsLoggingEnabled, key.ComponentName, skey);
            }

            value = default(T);
            
            return false;
        }

        public Boolean TryAdd<T>(ReaderParameters key, Project project, T value) 
        {
            if (key == null) 
            {
                throw new ArgumentNullException("key");
            }

            if (project == null) 
            {
                throw new ArgumentNullException("project");
            }

            // Values that include editable or external metrics are never stored; the method
            // returns false for them.
            Boolean ifAllowed = key.IsCachingAllowed(project);

            if (ifAllowed) 
            {
                CacheKey newKey = CreateCacheKey(key, project);

                if (newKey != null) 
                {
                    Boolean added = Dictionary.TryAdd(newKey, Tuple.Create(newKey, (Object)value));

                    if (added)
                    {
                        LogChecked(@"Item <{0}> added to a cache:	""{1}"".", key.IsLoggingEnabled, newKey.Index, key.ComponentName);
                    }
                    else 
                    {
                        LogChecked(@"Item <{0}> (""{1}"") does not added to a cache, because it's already present.", key.IsLoggingEnabled, newKey.Index, key.ComponentName);
                    }
                    
                    return added;
                }
            }

            return false;
        }

        public void Clear(Guid projectId, params Guid[] documents) 
        {
            Log(@"Start clearing a cache for project {0}.", projectId);

            // A null or empty documents list clears every entry of the project; otherwise only
            // entries whose documents overlap the list are removed.
            IEnumerable<CacheKey> keys = Dictionary.Keys.Where(item => item.Parameters.ProjectId == projectId && (documents == null || !documents.Any() || item.Documents.Overlaps(documents)));

            foreach (CacheKey key in keys) 
            {
                LogChecked(@"Remove item {0} ({1}) from a cache.", key.Parameters.IsLoggingEnabled, key.Index, key.Parameters.ComponentName);

                Tuple<CacheKey, Object> discard;

                if (!Dictionary.TryRemove(key, out discard)) 
                {
                    LogChecked(@"Item {0} ({1}) does not removed from a cache.", key.Parameters.IsLoggingEnabled, key.Index, key.Parameters.ComponentName);
                }
            }

            Log(@"End clearing a cache for project {0}.", projectId);
        }



        #region IDisposable

        public void Dispose() 
        {
            // The timer is disposed before clearing, although a callback already running may still
            // finish.
            Timer.Dispose();

            Dictionary.Clear();
        }

        #endregion
    }


    internal static class ReadersCacheExtensions 
    {
        /// <summary>
        /// Null-object cache: it never stores anything and always runs the factory.
        /// </summary>
        private sealed class EmptyReadersCache : IReadersCache 
        {
            #region Public Methods and Operators

            public void Clear(Guid projectId, params Guid[] documents)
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


            // Adapts a parameterless factory to the Func<ReaderParameters, T> form the interface
            // expects.
            T Factory(ReaderParameters item) 
            {
                return factory();
            }

            return cache.GetValue(key, project, Factory);
        }

        public static IReadersCache Empty() 
        {
            return new EmptyReadersCache();
        }

        /// <summary>
        /// Caching is allowed only if every underlying source is an internal, non-editable metric
        /// or record; any unknown id forbids it.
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


            // Ids that are neither project metrics nor records count as not allowed.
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

            // All over an empty sequence is true, so parameters with no column sources can be
            // cached.
            return key.ColumnSources(project).All(item => allowed(item.Item2));
        }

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


            // Recursively expands derived metrics into the metrics their statements reference; a
            // non-derived id yields itself. A derived metric that refers back to itself would
            // recurse without end.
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


            var sources1 = from metricGroup in parameters.MetricGroups
                            from metric in metricGroup.Metrics
                            select metric;

            var sources2 = from metric in parameters.Results
                            where !metric.IsTranslationTable()
                            select metric;

            // Results come before metric-group metrics; duplicate leaf ids are removed per source
            // item, not across items.
            return sources2.Concat(sources1).SelectMany(item => children(item.ObjectId).Distinct(), (item, child) => Tuple.Create(item, child));
        }
    }
}
