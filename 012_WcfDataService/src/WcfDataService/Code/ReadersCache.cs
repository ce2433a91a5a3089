using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataService;
using log4net;
using DataProcessingSettings = IxbeDor.Insight.DataProcessing.DataProcessingSettings;

namespace WcfDataService.Code
{
    /// <summary>
    /// Implements a caching layer for readers 
    /// </summary>
    internal sealed partial class ReadersCache : IReadersCache, IDisposable
    {
        /// <summary>
        /// Runtime representation of a key of a cache entry.
        /// </summary>
        private sealed class CacheKey : IEquatable<CacheKey>
        {
            /// <summary>
            /// Kept as raw UTC ticks in a long so that Interlocked can read and write it
            /// atomically, even in a 32-bit process where a DateTimeOffset store could tear.
            /// </summary>
            private long lastAccessTime = DateTimeOffset.UtcNow.Ticks;

            /// <summary>
            /// Initializes a new instance of a <see cref="CacheKey"/> class.
            /// </summary>
            /// <param name="parameters">Parameters of a reader for a cache entry.</param>
            /// <exception cref="ArgumentNullException"><paramref name="parameters"/> is <see langword="null"/>.</exception>
            public CacheKey(ReaderParameters parameters)
            {
                if (parameters == null)
                    throw new ArgumentNullException("parameters");

                Parameters = parameters;
                // Keys never hold a null document set, so Overlaps simply returns false for a key
                // built without a project.
                Documents = ReadOnlyHashSet<Guid>.Empty;
            }

            /// <summary>
            /// Initializes a new instance of a <see cref="CacheKey"/> class.
            /// </summary>
            /// <param name="parameters">Parameters of a reader for a cache entry.</param>
            /// <param name="documents">List of documents that are involved into a cache entry.</param>
            /// <param name="index">Index of a cache entry.</param>
            /// <exception cref="ArgumentNullException"><paramref name="parameters"/> is <see langword="null"/>.</exception>
            public CacheKey(ReaderParameters parameters, IEnumerable<Guid> documents, ulong index)
                : this(parameters)
            {
                // The HashSet drops duplicate ids. Parameters are checked by the chained
                // constructor before this runs.
                Documents = new HashSet<Guid>(documents).AsReadOnly();
                Index = index;
            }

            /// <summary>
            /// Gets parameters of a reader for a cache entry.
            /// </summary>
            public ReaderParameters Parameters { get; private set; }

            /// <summary>
            /// Gets a set of identifiers of documents that are used into a cache entry.
            /// </summary>
            public ReadOnlyHashSet<Guid> Documents { get; private set; }

            /// <summary>
            /// Gets an identifier of a cache entry.
            /// </summary>
            public ulong Index { get; private set; }

            /// <summary>
            /// Gets a time of last access to a cache entry.
            /// </summary>
            public DateTimeOffset LastAccessTime
            {
                [DebuggerStepThrough]
                get
                {
                    var ticks = Interlocked.Read(ref lastAccessTime);

                    return new DateTimeOffset(ticks, TimeSpan.Zero);
                }
            }

            /// <summary>
            /// Sets a time of last access to a cache entry to a current time. 
            /// </summary>
            public void UpdateLastAccessTime()
            {
                var ticks = DateTimeOffset.UtcNow.Ticks;

                Interlocked.Exchange(ref lastAccessTime, ticks);
            }

            /// <summary>
            /// Determines whether this instance and another specified object have
            /// the same value.
            /// </summary>
            /// <param name="obj">The object to compare to this instance.</param>
            /// <returns><see langword="true"/> if the value of the <paramref name="obj"/>
            /// parameter is a <see cref="CacheKey"/> object whose <see cref="Parameters"/>
            /// has the same value as the <see cref="Parameters"/> property of this instance;
            /// otherwise, <see langword="false"/>.</returns>
            public override bool Equals(object obj)
            {
                return Equals(obj as CacheKey);
            }

            /// <summary>
            /// Returns the hash code for the <see cref="Parameters"/> property
            /// of this instance.
            /// </summary>
            /// <returns>A 32-bit signed integer hash code.</returns>
            public override int GetHashCode()
            {
                // Hash and equality both use only Parameters through the same comparer. Documents,
                // Index and the access time are left out, so updating the access time never moves
                // a key within the dictionary.
                return ReaderParameters.EqualityComparer.GetHashCode(Parameters);
            }

            /// <summary>
            /// Determines whether this instance and another specified <see cref="CacheKey"/>
            /// object have the same value.
            /// </summary>
            /// <param name="other">The <see cref="CacheKey"/> to compare to this instance.</param>
            /// <returns><see langword="true"/> if the value of the <paramref name="other"/>
            /// parameter has the same value as the <see cref="Parameters"/> property of this instance;
            /// otherwise, <see langword="false"/>. If <paramref name="other"/> is
            /// <see langword="null"/>, the method returns <see langword="false"/>.</returns>
            public bool Equals(CacheKey other)
            {
                return other != null &&
                    ReaderParameters.EqualityComparer.Equals(Parameters, other.Parameters);
            }

            /// <summary>
            /// Determines whether two <see cref="CacheKey"/> objects have the same value.
            /// </summary>
            /// <param name="left">A <see cref="CacheKey"/> or <see langword="null"/>.</param>
            /// <param name="right">A <see cref="CacheKey"/> or <see langword="null"/>.</param>
            /// <returns><see langword="true"/> if the value of <paramref name="left"/> is the same
            /// as the value of <paramref name="right"/>; otherwise, <see langword="false"/>.</returns>
            public static bool operator ==(CacheKey left, CacheKey right)
            {
                // object.Equals handles null on either side before calling the virtual Equals,
                // which avoids recursing into this operator.
                return object.Equals(left, right);
            }

            /// <summary>
            /// Determines whether two <see cref="CacheKey"/> objects have different values.
            /// </summary>
            /// <param name="left">A <see cref="CacheKey"/> or <see langword="null"/>.</param>
            /// <param name="right">A <see cref="CacheKey"/> or <see langword="null"/>.</param>
            /// <returns><see langword="true"/> if the value of <paramref name="left"/> is different
            /// from the value of <paramref name="right"/>; otherwise, <see langword="false"/>.</returns>
            public static bool operator !=(CacheKey left, CacheKey right)
            {
                return !(left == right);
            }
        }

        /// <summary>
        /// Logger instance.
        /// </summary>
        /// <remarks>
        /// This value should be placed into a public interface because that interface
        /// will be substituted with a Castle-generated class during an execution and
        /// Castle won't login into that type's name.
        /// </remarks>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(IReadersCache));

        /// <summary>
        /// An int used as a 0/1 flag, because Interlocked.CompareExchange has no bool overload.
        /// </summary>
        private int IsTimerExecuting;

        private long NewCacheItemIndex;

        public ReadersCache()
        {
            Dictionary = new ConcurrentDictionary<CacheKey, Tuple<CacheKey, object>>();
            var timerPeriod = DataProcessingSettings.ReadersCacheTimerPeriod(DataProcessingSettings.Instance);
            // The dictionary is passed as the timer state, so it must be assigned before this
            // line. The first scheduled clear happens one period after construction.
            Timer = new Timer(TimerCallback, Dictionary, timerPeriod, timerPeriod);
            ExpirationTime = DataProcessingSettings.ReadersCacheExpirationPeriod(DataProcessingSettings.Instance);
            Log("ReadersCache initialized with TimerPeriod = {0} and ExpirationTime = {1}.", timerPeriod, ExpirationTime);
        }

        private ConcurrentDictionary<CacheKey, Tuple<CacheKey, object>> Dictionary { get; set; }

        /// <summary>
        /// Gets a timer instance that evicts obsolete entries from a cache.
        /// </summary>
        private Timer Timer { get; set; }

        /// <summary>
        /// Gets the expiration timeout for cache entries.
        /// </summary>
        private TimeSpan ExpirationTime { get; set; }

        private static void LogCore(object message = null, Exception exception = null, bool enableLogging = false)
        {
            // Info lines need log4net's info level and also either the per-reader flag or the
            // global reader-logging setting. Errors depend only on the error level.
            if (exception == null && Logger.IsInfoEnabled &&
                (enableLogging || DataProcessingSettings.IsReadersLoggingEnabled(DataProcessingSettings.Instance)))
            {
                Logger.Info("/* " + message + " */");
            }
            else if (exception != null && Logger.IsErrorEnabled)
            {
                Logger.Error("/* " + message + " */");
            }
        }

        private static void Log(string message, params object[] args)
        {
            LogChecked(false, message, args);
        }

        private static void LogChecked(bool enableLogging, string message, params object[] args)
        {
            // string.Format runs only when args are given, so a message with braces and no args is
            // logged as it stands and cannot throw a FormatException.
            var actualMessage = args == null || args.Length == 0 ? message : string.Format(message, args);

            LogCore(actualMessage, enableLogging: enableLogging);
        }

        private static void LogError(Exception exception, string message = null)
        {
            LogCore(message, exception);
        }

        /// <summary>
        /// A timer callback to clear stale items from a cache.
        /// </summary>
        /// <param name="state">A dictionary of entries.</param>
        /// <exception cref="ArgumentNullException"><paramref name="state"/> is <see langword="null"/>.</exception>
        private void TimerCallback(object state)
        {
            if (state == null)
                throw new ArgumentNullException("state");

            var entries = (ConcurrentDictionary<CacheKey, Tuple<CacheKey, object>>)state;
            // UtcNow is read on every test. An entry goes once it has been idle for at least
            // ExpirationTime: with 10 minutes and a last access at 12:00, a run at 12:10 or later
            // removes it.
            Func<CacheKey, bool> predicate = item => item.LastAccessTime <= (DateTimeOffset.UtcNow - ExpirationTime);

            // Skips this tick while an earlier run is still clearing, so a clear that takes longer
            // than the period never overlaps itself. The flag goes back to 0 in finally, even
            // after an error.
            if (Interlocked.CompareExchange(ref IsTimerExecuting, 1, 0) != 0)
                return;

            try
            {
                ClearCache(entries, predicate, "Scheduled");
            }
            catch (Exception exception)
            {
                // The error is logged, not rethrown: on the timer thread that would end the process.
                LogError(exception, "Error in scheduled clearing a cache.");
            }
            finally
            {
                Interlocked.Exchange(ref IsTimerExecuting, 0);
            }
        }

        private CacheKey CreateCacheKey(ReaderParameters key, Project project = null)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            if (project != null)
            {
                var documents = key.GetAllDocuments(project).Select(item => item.Id).ToList();
                // Interlocked.Increment starts at 1, so index 0 only ever marks a key created
                // without a project.
                var newIndex = Interlocked.Increment(ref NewCacheItemIndex);

                return new CacheKey(key, documents, (ulong)newIndex);
            }

            return new CacheKey(key);
        }

        /// <summary>
        /// Removes all items satisfied a <paramref name="predicate"/> from a <paramref name="dictionary"/>.
        /// </summary>
        /// <param name="dictionary">A dictionary.</param>
        /// <param name="predicate">A predicate.</param>
        /// <param name="reason">A description provided into a log.</param>
        private static void ClearCache(ConcurrentDictionary<CacheKey, Tuple<CacheKey, object>> dictionary, Func<CacheKey, bool> predicate, string reason, params object[] args)
        {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            if (predicate == null)
                throw new ArgumentNullException("predicate");

            var headersWritten = false;

            // Keys returns a snapshot, so removing entries while looping is allowed. Entries added
            // after the snapshot wait for the next clear.
            foreach (var item in dictionary.Keys.Where(predicate))
            {
                // The start line is written only when at least one key matches, so scheduled runs
                // that remove nothing leave no log output.
                if (!headersWritten)
                    Log("Start clearing a cache: " + reason + ".", args);

                headersWritten = true;

                LogChecked(item.Parameters.IsLoggingEnabled, "Remove item {0} ({1}) from a cache.", item.Index, item.Parameters.ComponentName);

                Tuple<CacheKey, object> removedItem;

                // TryRemove fails when another clear, such as the timer against a project change,
                // removed the key first. This is logged and not treated as an error.
                if (!dictionary.TryRemove(item, out removedItem))
                {
                    LogChecked(item.Parameters.IsLoggingEnabled, "Item {0} ({1}) does not removed from a cache.", item.Index, item.Parameters.ComponentName);
                }
            }

            if (headersWritten)
                Log("End clearing a cache: " + reason + ".", args);
        }

        /// <summary>
        /// Removes all items satisfied a <paramref name="predicate"/> from a cache.
        /// </summary>
        /// <param name="predicate">A predicate.</param>
        /// <param name="reason">A description provided into a log.</param>
        private void Clear(Func<CacheKey, bool> predicate, string reason = null)
        {
            if (predicate == null)
                throw new ArgumentNullException("predicate");

            // Unlike ClearCache, this overload writes its start and end lines even when nothing
            // matches.
            Log("Start clearing a cache: " + reason + ".");

            foreach (var item in Dictionary.Keys.Where(predicate))
            {
                LogChecked(item.Parameters.IsLoggingEnabled, "Remove item {0} ({1}) from a cache.", item.Index, item.Parameters.ComponentName);

                Tuple<CacheKey, object> removedItem;

                if (!Dictionary.TryRemove(item, out removedItem))
                {
                    LogChecked(item.Parameters.IsLoggingEnabled, "Item {0} ({1}) does not removed from a cache.", item.Index, item.Parameters.ComponentName);
                }
            }

            Log("End clearing a cache: " + reason + ".");
        }

        /// <summary>
        /// Gets an item from a cache if it's already presented, or puts it into a cache via
        /// a given <paramref name="factory"/> method.
        /// </summary>
        /// <param name="key">A key of an item.</param>
        /// <param name="project">A project, containing documents involved into a cache entry.</param>
        /// <param name="factory">A method to invoke when there is no an item with a given 
        /// <paramref name="key"/> in a cache.</param>
        /// <returns>A value, stored into a cache under a given <paramref name="key"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> is <see langword="null"/>
        /// -or-
        /// <paramref name="project"/> is <see langword="null"/>
        /// -or-
        /// <paramref name="factory"/> is <see langword="null"/>.</exception>
        public T GetValue<T>(ReaderParameters key, Project project, Func<ReaderParameters, T> factory)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            if (project == null)
                throw new ArgumentNullException("project");

            if (factory == null)
                throw new ArgumentNullException("factory");

            Func<T> action = () =>
                {
                    var watch = Stopwatch.StartNew();
                    var readerResult = factory(key);
                    watch.Stop();

                    LogChecked(key.IsLoggingEnabled, "Item returned w/o caching:\t\"{0}\"\t{1}.", key.ComponentName, watch.Elapsed);

                    return readerResult;
                };

            // When caching is not allowed, the factory runs on every call and nothing is stored.
            if (!key.IsCachingAllowed(project))
            {
                return action();
            }

            // A new index is drawn even on a cache hit, so indexes in the log can have gaps. The
            // idle clock starts here, before the factory runs, so a slow factory uses up part of
            // the expiry time.
            var cacheKey = CreateCacheKey(key, project);
            var lookupWatch = Stopwatch.StartNew();
            // GetOrAdd keeps the first key stored for equal parameters, so Item1 is the new
            // cacheKey only when this call added the entry. The factory may still run for a caller
            // whose result is then discarded when another thread adds the same parameters first.
            var value = Dictionary.GetOrAdd(cacheKey, item => Tuple.Create(cacheKey, (object)factory(item.Parameters)));
            lookupWatch.Stop();

            // A hit is recognised by reference: equal keys compare only by Parameters, so Equals
            // cannot tell the stored key from the new one.
            if (!ReferenceEquals(value.Item1, cacheKey))
            {
                var parameters = key.ToLogString(project);
                LogChecked(key.IsLoggingEnabled, "Item <{0}> retrieved from a cache at {1}:{3}{2}.", value.Item1.Index, lookupWatch.Elapsed, parameters, Environment.NewLine);
                value.Item1.UpdateLastAccessTime();
            }
            else
            {
                LogChecked(key.IsLoggingEnabled, "Item <{0}> added to a cache:\t\"{1}\"\t{2}.", cacheKey.Index, key.ComponentName, lookupWatch.Elapsed);
            }

            // Callers must use the same T for equal parameters, otherwise the cast throws
            // InvalidCastException.
            return (T)value.Item2;
        }

        /// <summary>
        /// Tries to retrieve a value from a cache.
        /// </summary>
        /// <param name="key">A key of an item.</param>
        /// <param name="value">A value, retrieved from a cache.</param>
        /// <returns><see langword="true"/> when a value is retrieved successfully;
        /// <see langword="false"/> when a value not found for a given <paramref name="key"/> in a cache.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> is <see langword="null"/>.</exception>
        public bool TryGetValue<T>(ReaderParameters key, out T value)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            // A lookup key has no documents and index 0. It still finds the stored entry because
            // equality ignores both.
            var cacheKey = CreateCacheKey(key);

            Tuple<CacheKey, object> entry;

            if (Dictionary.TryGetValue(cacheKey, out entry))
            {
                var parameters = key.ToLogString();

                LogChecked(key.IsLoggingEnabled, "Item <{0}> retrieved from a cache:{2}{1}.", entry.Item1.Index, parameters, Environment.NewLine);

                value = (T)entry.Item2;

                // Reading a hit counts as access and pushes back its expiry.
                entry.Item1.UpdateLastAccessTime();

                return true;
            }

            var notFoundParameters = key.ToLogString();
            LogChecked(key.IsLoggingEnabled, "Item for \"{0}\" is not found in a cache: {1}.", key.ComponentName, notFoundParameters);

            value = default(T);

            return false;
        }

        /// <summary>
        /// Tries to write a value into a cache.
        /// </summary>
        /// <param name="key">A key of an item.</param>
        /// <param name="project">A project, containing documents involved into a cache entry.</param>
        /// <param name="value">A value to put into a cache.</param>
        /// <returns><see langword="true"/> when a value is added to a cache successfully;
        /// <see langword="false"/> when a value can not be added for a given key (if value is already present into a cache).</returns>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> is <see langword="null"/>
        /// -or-
        /// <paramref name="project"/> is <see langword="null"/>.</exception>
        public bool TryAdd<T>(ReaderParameters key, Project project, T value)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            if (project == null)
                throw new ArgumentNullException("project");

            // Returns false both when caching is not allowed and when equal parameters are already
            // stored. In the second case the existing value is kept.
            if (key.IsCachingAllowed(project))
            {
                var cacheKey = CreateCacheKey(key, project);

                if (cacheKey != null)
                {
                    var result = Dictionary.TryAdd(cacheKey, Tuple.Create<CacheKey, object>(cacheKey, value));

                    if (result)
                    {
                        LogChecked(key.IsLoggingEnabled, "Item <{0}> added to a cache:\t\"{1}\".", cacheKey.Index, key.ComponentName);
                    }
                    else
                    {
                        LogChecked(key.IsLoggingEnabled, "Item <{0}> (\"{1}\") does not added to a cache, because it's already present.", cacheKey.Index, key.ComponentName);
                    }

                    return result;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes all items having the given <paramref name="projectId"/> and
        /// referencing to documents specified by identifiers in a 
        /// <paramref name="documents"/> list. If the list is <see langword="null"/>
        /// or empty, all items having the given <paramref name="projectId"/> are removed. 
        /// </summary>
        /// <param name="projectId">A project identifier.</param>
        /// <param name="documents">A list of identifiers of documents.</param>
        public void Clear(Guid projectId, params Guid[] documents)
        {
            // Null or empty documents select every entry of the project. Otherwise an entry goes
            // when its document set shares at least one id with the list. Entries {A,B} and {C}
            // with documents [B] lose only the first.
            var all = documents == null || !(documents.Any());
            Func<CacheKey, bool> predicate = item => item.Parameters.SourceId.ProjectId == projectId &&
                (all || item.Documents.Overlaps(documents));
            // Produces for example "Project <id> changed (All document(s))" or "(3 document(s))",
            // counting the ids as passed, duplicates included.
            string reason = string.Format("Project {0} changed ({1} document(s))", projectId, all ? "All" : documents.Length.ToString());

            ClearCache(Dictionary, predicate, reason);
        }

        /// <summary>
        /// Removes all items from a cache that are found by a given <paramref name="predicate"/>.
        /// </summary>
        /// <param name="predicate">A predicate that selects items to remove.</param>
        public void Clear(Func<ReaderParameters, bool> predicate)
        {
            Clear(item => predicate(item.Parameters), "By predicate");
        }

        public void Dispose()
        {
            // The timer is stopped first so that no new scheduled clear starts against the
            // dictionary being emptied. A callback that is already running can still finish.
            Timer.Dispose();
            Dictionary.Clear();
        }
    }
}
