/*
 * Keeps reader results in memory, keyed by the parameters that produced them, so a repeated
 * request returns the stored object instead of running its factory again. Callers wrap
 * ReaderParameters or ProcessReaderParameters in an adapter through CreateParameters or the
 * extension methods. They then go through GetValue, TryGetValue or TryAdd, and the adapter decides
 * whether the project allows caching and which documents an entry depends on. Entries are removed
 * in three ways: by project and document changes through Clear, by a predicate on the parameters,
 * or by a background timer. The timer drops entries idle longer than the expiration period and
 * empties the whole cache when process memory stays above the configured limit.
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
using IxbeDor.Insight.DataProcessing.Processes;
using log4net;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Top boss for managing a readers cache.
  /// </summary>
  public sealed class ReadersCache : IReadersCache, IDisposable
  {
    #region Private members

    private static readonly ILog Logger = LogManager.GetLogger(typeof(IReadersCache));

    /// <summary>
    /// Set to 1 while a timer callback runs and back to 0 in its finally block, so a tick that
    /// fires during a slow pass returns at once instead of running a second pass in parallel.
    /// </summary>
    private int IsTimerExecuting;
    /// <summary>
    /// Source of per-entry numbers; Interlocked.Increment starts them at 1, so an index of 0 marks
    /// a key built only for lookup.
    /// </summary>
    private long NewCacheItemIndex;

    #region Private types

    /// <summary>
    /// Equality and hash depend only on Parameters and ignore Index. Two keys for the same
    /// parameters therefore find the same entry, and GetValue can compare indexes to tell whether
    /// its own new key was stored or an older one already was.
    /// </summary>
    private sealed class CacheKey : IEquatable<CacheKey>
    {
      public CacheKey(IReadersCacheParameters parameters)
      {
        if (parameters == null) throw new ArgumentNullException(nameof(parameters));

        Parameters = parameters;
      }

      public CacheKey(IReadersCacheParameters parameters, ulong index) : this(parameters) { Index = index; }

      public IReadersCacheParameters Parameters { get; }
      public ulong Index { get; }

      public override bool Equals(object obj) { return Equals(obj as CacheKey); }
      public override int GetHashCode() { return Parameters.GetHashCode(); }

      public bool Equals(CacheKey other) { return other != null && Parameters.Equals(other.Parameters); }

      #region Operators 
      public static bool operator ==(CacheKey left, CacheKey right) { return Equals(left, right); }
      public static bool operator !=(CacheKey left, CacheKey right) { return !(left == right); }
      #endregion
    }

    private sealed class CacheValue
    {
      /// <summary>
      /// Kept as raw ticks instead of a DateTimeOffset so Interlocked can read and write the 64-bit
      /// value atomically while request threads and the timer touch it at once.
      /// </summary>
      private long lastAccessTime = DateTimeOffset.UtcNow.Ticks;

      public CacheValue(CacheKey key, IEnumerable<ObjectId> documents, object value)
      {
        if (key == null) throw new ArgumentNullException(nameof(key));
        if (documents == null) throw new ArgumentNullException(nameof(documents));

        Key = key;
        // Copied into a set so that Clear can test overlap with a changed-documents list without
        // rescanning a sequence.
        Documents = new HashSet<ObjectId>(documents).AsReadOnly();
        Value = value;
      }

      public CacheKey Key { get; }
      public ReadOnlyHashSet<ObjectId> Documents { get; }
      public object Value { get; }

      public DateTimeOffset LastAccessTime { [DebuggerStepThrough] get { return new DateTimeOffset(Interlocked.Read(ref lastAccessTime), TimeSpan.Zero); } }

      public void UpdateLastAccessTime()
      {
        var newTicks = DateTimeOffset.UtcNow.Ticks;
        Interlocked.Exchange(ref lastAccessTime, newTicks);
      }
    }

    /// <summary>
    /// Wraps one parameter object and compares it through the supplied comparer, or the default one
    /// when null is passed. Equals needs the other side to be the same closed generic type, so a
    /// ReaderParameters adapter never equals a ProcessReaderParameters adapter, even if their
    /// contents look alike.
    /// </summary>
    private abstract class ReadersCacheParameters<T> : IReadersCacheParameters
    {
      #region Construction

      protected ReadersCacheParameters(T parameters, IEqualityComparer<T> comparer)
      {
        if (parameters == null) throw new ArgumentNullException(nameof(parameters));

        Parameters = parameters;
        EqualityComparer = comparer ?? EqualityComparer<T>.Default;
        // The hash is computed on first use and then reused, since every dictionary lookup asks
        // for it.
        HashCode = Lazy.Create(() => EqualityComparer.GetHashCode(Parameters), true);
      }

      #endregion

      #region Props

      protected T Parameters { get; }
      private IEqualityComparer<T> EqualityComparer { get; }
      private Lazy<int> HashCode { get; }

      #endregion

      #region Overrided members

      public abstract SourceId SourceId { get; }
      public abstract String ComponentName { get; }
      public abstract Boolean IsLoggingEnabled { get; }

      public override bool Equals(Object obj) { return Equals(obj as IReadersCacheParameters); }
      public override int GetHashCode() { return HashCode.Value; }

      #endregion

      #region Implemented members

      public abstract Boolean IsCachingAllowed(Project project);
      public abstract IEnumerable<ObjectId> GetDocuments(Project project);

      public abstract String ToLogString(Project project = null);

      public bool Equals(IReadersCacheParameters other)
      {
        if (!(other is ReadersCacheParameters<T> target))
          return false;

        return EqualityComparer.Equals(Parameters, target.Parameters);
      }

      #region Operators 
      public static bool operator ==(ReadersCacheParameters<T> left, ReadersCacheParameters<T> right) { return Equals(left, right); }
      public static bool operator !=(ReadersCacheParameters<T> left, ReadersCacheParameters<T> right) { return !(left == right); }
      #endregion

      #endregion
    }

    private sealed class ReaderParametersCacheAdapter : ReadersCacheParameters<ReaderParameters>
    {
      public ReaderParametersCacheAdapter(ReaderParameters parameters) : base(parameters, ReaderParameters.EqualityComparer)
      { }

      /// <summary>
      /// Pairs each result metric that is not a translation table, and each metric of every metric
      /// group, with the leaf documents it reads. Derived metrics are expanded recursively through
      /// the KPI operands of their statement. Example: if A is derived from B and C, and C from D,
      /// then A yields (A, B) and (A, D). Leaves are de-duplicated per metric only, not across
      /// metrics.
      /// </summary>
      private static IEnumerable<Tuple<ColumnAggregation, ObjectId>> ColumnSources(ReaderParameters parameters, Project project)
      {
        if (parameters == null) throw new ArgumentNullException(nameof(parameters));
        if (project == null) throw new ArgumentNullException(nameof(project));

        return parameters.Results.Where(metric => !metric.IsTranslationTable())
          .Concat(parameters.MetricGroups.SelectMany(metricGroup => metricGroup.Metrics, (metricGroup, metric) => metric))
          .SelectMany(metric =>
          {
            IEnumerable<ObjectId> ResolveDependencies(ObjectId id)
            {
              if (!project.Metrics.TryGet(id, out DerivedMetric derived)) return Sequence.Single(id);

              var kpiOperands = new AnotherKpiCollectorVisitor();
              kpiOperands.Visit(derived.Statement);

              return kpiOperands.Operands.SelectMany(item => ResolveDependencies(ObjectId.Create(item.Metric)), (item, child) => child);
            }

            return ResolveDependencies(metric.ObjectId).Distinct();
          }, (item, child) => Tuple.Create(item, child));
      }

      #region Overrided members

      public override SourceId SourceId { get { return Parameters.SourceId; } }
      public override String ComponentName { get { return Parameters.ComponentName; } }
      public override Boolean IsLoggingEnabled { get { return Parameters.IsLoggingEnabled; } }

      #endregion

      #region Implemented members

      /// <summary>
      /// Caching is refused when the parameters ask for no caching. Otherwise it is allowed only if
      /// every leaf source is a metric or record that is internal to the project's deploy
      /// connection and not editable. A leaf found in neither collection blocks caching, while a
      /// reader with no sources at all passes, because All is true on an empty sequence.
      /// </summary>
      public override bool IsCachingAllowed(Project project)
      {
        if (project == null) throw new ArgumentNullException(nameof(project));
        if (Parameters.DoNotCache) return false;

        var connection = project.DeployConnection;

        bool IsMetricEditableOrInternal(ObjectId id)
        {
          if (project.Metrics.TryGet(id, out Metric metric)) return metric.IsInternal(connection) && !metric.IsEditable();
          if (project.Records.TryGet(id, out RecordDocument record)) return record.IsInternal(connection) && !record.IsEditable();
          return false;
        }
        var columns = ColumnSources(Parameters, project);

        return columns.All(item => IsMetricEditableOrInternal(item.Item2));
      }

      public override IEnumerable<ObjectId> GetDocuments(Project project) { return Parameters.GetAllDocuments(project); }

      public override String ToLogString(Project project = null) { return Parameters.ToLogString(project); }

      #endregion
    }

    private sealed class ProcessReaderParametersCacheAdapter : ReadersCacheParameters<ProcessReaderParameters>
    {
      public ProcessReaderParametersCacheAdapter(ProcessReaderParameters parameters) : base(parameters, ProcessReaderParameters.EqualityComparer)
      { }

      #region Overrided members

      public override SourceId SourceId { get { return Parameters.SourceId; } }
      public override String ComponentName { get { return Parameters.ComponentName; } }
      public override Boolean IsLoggingEnabled { get { return Parameters.IsLoggingEnabled; } }

      #endregion

      #region Implemented members

      /// <summary>
      /// Process readers only honour the no-cache flag; their sources are not inspected.
      /// </summary>
      public override bool IsCachingAllowed(Project project) { return !Parameters.DoNotCache; }

      public override IEnumerable<ObjectId> GetDocuments(Project project) { return Parameters.GetAllDocuments(project); }

      public override String ToLogString(Project project = null) { return Parameters.ToLogString(project); }

      #endregion
    }
    #endregion

    #endregion

    #region Construction

    public ReadersCache()
    {
      Dictionary = new ConcurrentDictionary<CacheKey, CacheValue>();

      // All three settings are read once here, so later changes to the settings do not reach an
      // existing instance.
      ExpirationTime = DataProcessingSettings.ReadersCacheExpirationPeriod(DataProcessingSettings.Instance);
      MaxUsedMemory = DataProcessingSettings.ReadersCacheMaxUsedMemory(DataProcessingSettings.Instance);
      var timerPeriod = DataProcessingSettings.ReadersCacheTimerPeriod(DataProcessingSettings.Instance);

      // The dictionary is passed as the timer state, and the callback casts it back; the first
      // tick comes after one full period.
      Timer = new Timer(TimerCallback, Dictionary, timerPeriod, timerPeriod);

      // A limit of 0 turns off the memory check in TimerCallback, and the log shows it as
      // disabled.
      var maxUsedMemory = MaxUsedMemory > 0 ? FileSizeFormatProvider.Base1000.Format(MaxUsedMemory, null) : "<Disabled>";
      LogForced($"ReadersCache initialized with TimerPeriod = {timerPeriod}, {nameof(ExpirationTime)} = {ExpirationTime} and {nameof(MaxUsedMemory)} = {maxUsedMemory}.");
    }

    #endregion

    #region Props

    private ConcurrentDictionary<CacheKey, CacheValue> Dictionary { get; }

    private TimeSpan ExpirationTime { get; }
    private UInt64 MaxUsedMemory { get; }
    private Timer Timer { get; }
    #endregion

    #region Private members: Logging

    /// <summary>
    /// Info messages need Info level and either the global readers-logging setting or the caller's
    /// enableLogging flag. Error messages need only Error level. Either kind goes to the supplied
    /// LogWriter when there is one, otherwise to log4net.
    /// </summary>
    private static void LogCore(Object message = null, Exception exception = null, Boolean enableLogging = false, LogWriter log = null)
    {
      if (exception == null && Logger.IsInfoEnabled && (DataProcessingSettings.IsReadersLoggingEnabled(DataProcessingSettings.Instance) || enableLogging))
      {
        var entry = $"/* ReadersCache: {message} */";
        if (log != null) log.Print(entry);
        else Logger.Info(entry);
      }
      else if (exception != null && Logger.IsErrorEnabled)
      {
        var entry = $"/* ReadersCache: {message} */";
        if (log != null) log.PrintException(exception, entry);
        else Logger.Error(entry, exception);
      }
    }

    private static void Log(String message, LogWriter log = null) { LogChecked(false, message, log); }
    /// <summary>
    /// Forced messages skip the readers-logging setting but still need Info level to be enabled.
    /// </summary>
    private static void LogForced(String message, LogWriter log = null) { LogChecked(true, message, log); }
    private static void LogChecked(Boolean enableLogging, String message, LogWriter log = null) { LogCore(message: message, enableLogging: enableLogging, log: log); }
    private static void LogError(Exception exception, String message = null, LogWriter log = null) { LogCore(message: message, exception: exception, log: log); }

    #endregion

    private void TimerCallback(Object state)
    {
      if (state == null) throw new ArgumentNullException(nameof(state));
      if (Interlocked.CompareExchange(ref IsTimerExecuting, 1, 0) != 0) return; // Skip execution

      var cache = (ConcurrentDictionary<CacheKey, CacheValue>)state;

      try
      {
        // Removes entries idle for at least ExpirationTime. Example: with a 10 minute period, an
        // entry last read at 12:00 is removed by any tick from 12:10 onward.
        ClearCache(cache, item => item.LastAccessTime <= DateTimeOffset.UtcNow - ExpirationTime, "Scheduled");

        if (MaxUsedMemory > 0)
        {
          // A cheap reading without collection comes first; a full collection is forced only when
          // that reading is over the limit. The cache is emptied only if memory is still too high
          // after the collection. Example: with a 1 GB limit, 1.2 GB before and 0.9 GB after,
          // nothing is cleared.
          var usedMemoryBefore = (UInt64)GC.GetTotalMemory(false);
          if (usedMemoryBefore > MaxUsedMemory)
          {
            var usedMemoryAfter = (UInt64)GC.GetTotalMemory(true);
            // ReSharper disable once InvertIf
            if (usedMemoryAfter > MaxUsedMemory)
            {
              var message = string.Format(FileSizeFormatProvider.Base1000, "Clearing cache because memory limit exceed. Limit is {0:fs}, used ({1:fs} -> {2:fs}).", MaxUsedMemory, usedMemoryBefore, usedMemoryAfter);
              LogForced(message);
              cache.Clear();
            }
          }
        }
      }
      catch (Exception e)
      {
        // The error is logged, not rethrown: on the timer thread that would end the process.
        LogError(e, "Error in scheduled clearing a cache.");
      }
      finally { Interlocked.Exchange(ref IsTimerExecuting, 0); }
    }

    private CacheKey CreateCacheKey(IReadersCacheParameters parameters) { return new CacheKey(parameters); }
    /// <summary>
    /// Each call takes a new, unique index, even when the key is never stored.
    /// </summary>
    private CacheKey CreateCacheKeyWithIndex(IReadersCacheParameters parameters) { return new CacheKey(parameters, (UInt64)Interlocked.Increment(ref NewCacheItemIndex)); }

    private CacheValue CreateCacheValue(CacheKey key, Project project, object value)
    {
      if (key == null) throw new ArgumentNullException(nameof(key));

      // The document list is taken when the value is created, so later Clear calls match against
      // the documents the reader depended on at that time.
      var documents = key.Parameters.GetDocuments(project);
      return new CacheValue(key, documents, value);
    }
    /// <summary>
    /// Removes entries whose value matches the predicate. The start message is logged lazily, so a
    /// pass that removes nothing writes no log lines. A failed TryRemove, which happens when
    /// another thread removed the entry first, is only logged.
    /// </summary>
    private static void ClearCache(ConcurrentDictionary<CacheKey, CacheValue> dictionary, Func<CacheValue, Boolean> predicate, String reason, LogWriter log = null)
    {
      if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));
      if (predicate == null) throw new ArgumentNullException(nameof(predicate));

      var isStarted = false;
      foreach (var item in dictionary.Values.Where(predicate))
      {
        if (!isStarted)
        {
          Log($"Start clearing a cache: {reason}.", log);
          isStarted = true;
        }

        LogChecked(item.Key.Parameters.IsLoggingEnabled, $"Remove item {item.Key.Index} ({item.Key.Parameters.ComponentName}) from a cache.");
        if (!dictionary.TryRemove(item.Key, out CacheValue _)) LogChecked(item.Key.Parameters.IsLoggingEnabled, $"Item {item.Key.Index} ({item.Key.Parameters.ComponentName}) does not removed from a cache.");
      }

      if (isStarted) Log($"End clearing a cache: {reason}.", log);
    }

    /// <summary>
    /// Works like ClearCache but filters on keys, and it logs start and end even when nothing
    /// matches.
    /// </summary>
    private void Clear(Func<CacheKey, Boolean> predicate, String reason = null, LogWriter log = null)
    {
      if (predicate == null) throw new ArgumentNullException(nameof(predicate));

      Log($"Start clearing a cache: {reason}.");

      foreach (var item in Dictionary.Keys.Where(predicate))
      {
        LogChecked(item.Parameters.IsLoggingEnabled, $"Remove item {item.Index} ({item.Parameters.ComponentName}) from a cache.");
        if (!Dictionary.TryRemove(item, out CacheValue _)) LogChecked(item.Parameters.IsLoggingEnabled, $"Item {item.Index} ({item.Parameters.ComponentName}) does not removed from a cache.");
      }

      Log($"End clearing a cache: {reason}.");
    }

    #region Implemented members

    /// <summary>
    /// When caching is not allowed, the factory runs on every call and only its duration is logged.
    /// Otherwise a key with a fresh index goes into GetOrAdd. If the stored entry carries a
    /// different index, an existing value was reused and its access time is refreshed. If not, this
    /// call's value was just added.
    /// </summary>
    public T GetValue<T>(IReadersCacheParameters parameters, Project project, Func<T> factory, LogWriter log = null)
    {
      if (parameters == null) throw new ArgumentNullException(nameof(parameters));
      if (project == null) throw new ArgumentNullException(nameof(project));
      if (factory == null) throw new ArgumentNullException(nameof(factory));

      if (!parameters.IsCachingAllowed(project))
      {
        var stopwatch = Stopwatch.StartNew();
        var result = factory();
        stopwatch.Stop();

        LogChecked(parameters.IsLoggingEnabled, $"{"Item returned w/o caching"}:\t\"{parameters.ComponentName}\"\t{stopwatch.Elapsed}.", log);

        return result;
      }

      var key = CreateCacheKeyWithIndex(parameters);

      var watch = Stopwatch.StartNew();
      // The ConcurrentDictionary value factory can run more than once when threads race on the
      // same key, but only one result is stored and returned to all of them. The document list is
      // gathered inside the same factory.
      var value = Dictionary.GetOrAdd(key, item => CreateCacheValue(item, project, factory()));
      watch.Stop();

      if (value.Key.Index != key.Index)
      {
        var logString = parameters.ToLogString(project);
        LogChecked(parameters.IsLoggingEnabled, $"Item <{value.Key.Index}> retrieved from a cache at {watch.Elapsed}:{Environment.NewLine}{logString}.", log);
        value.UpdateLastAccessTime();
      }
      else
        LogChecked(parameters.IsLoggingEnabled, $"Item <{key.Index}> added to a cache:\t\"{parameters.ComponentName}\"\t{watch.Elapsed}.", log);

      // The cast throws InvalidCastException when the same parameters were stored earlier with a
      // value of another type.
      return (T)value.Value;
    }

    public bool TryGetValue<T>(IReadersCacheParameters parameters, out T value, LogWriter log = null)
    {
      if (parameters == null) throw new ArgumentNullException(nameof(parameters));

      // A key without an index is enough here, since lookup equality ignores Index; the logs show
      // the stored entry's index instead.
      var key = CreateCacheKey(parameters);

      if (Dictionary.TryGetValue(key, out CacheValue item))
      {
        var logString = item.Key.Parameters.ToLogString();
        LogChecked(parameters.IsLoggingEnabled, $"Item <{item.Key.Index}> retrieved from a cache:{Environment.NewLine}{logString}.", log);

        value = (T)item.Value;
        // Only a hit refreshes the access time, which keeps the entry from the timer's expiration
        // pass.
        item.UpdateLastAccessTime();
        return true;
      }

      {
        var logString = parameters.ToLogString();
        LogChecked(parameters.IsLoggingEnabled, $"Item for \"{parameters.ComponentName}\" is not found in a cache: {logString}.", log);

        value = default;
        return false;
      }
    }

    public bool TryAdd<T>(IReadersCacheParameters parameters, Project project, T value, LogWriter log = null)
    {
      if (parameters == null) throw new ArgumentNullException(nameof(parameters));
      if (project == null) throw new ArgumentNullException(nameof(project));

      // Returns false without storing when caching is not allowed, and also when an entry with
      // equal parameters is already present. An existing entry is never replaced.
      if (parameters.IsCachingAllowed(project))
      {
        var key = CreateCacheKeyWithIndex(parameters);
        var cacheValue = CreateCacheValue(key, project, value);

        var isAdded = Dictionary.TryAdd(key, cacheValue);
        var message = isAdded ? $"Item <{key.Index}> added to a cache:\t\"{parameters.ComponentName}\"." : $"Item <{key.Index}> (\"{parameters.ComponentName}\") does not added to a cache, because it's already present.";
        LogChecked(parameters.IsLoggingEnabled, message, log);

        return isAdded;
      }

      return false;
    }

    public void Clear(Guid projectId, IEnumerable<ObjectId> documents = null, LogWriter log = null)
    {
      // When the list has no items, all of the project's entries are removed; otherwise only
      // entries whose document set shares at least one id with it. Example: three changed
      // documents give the reason "Project … changed (3 document(s))".
      var documentsList = Sequence.ToReadOnlyList(documents);
      var all = !documentsList.Any();

      var reason = $"Project {projectId} changed ({(all ? "All" : documentsList.Count.ToString())} document(s))";
      ClearCache(Dictionary, item => item.Key.Parameters.SourceId.ProjectId == projectId && (all || item.Documents.Overlaps(documentsList)), reason, log);
    }

    public void Clear<TKey>(Func<TKey, Boolean> predicate, LogWriter log = null)
    {
      // TKey is tested against the adapter objects held in the keys, so only entries whose
      // parameters are of that type reach the caller's predicate.
      Clear(item => item.Parameters is TKey key && predicate(key), "By predicate", log);
    }

    public void Dispose()
    {
      // The timer is stopped first, and then the entries are dropped.
      Timer.Dispose();
      Dictionary.Clear();
    }

    #endregion

    public static IReadersCacheParameters CreateParameters(ReaderParameters parameters) { return new ReaderParametersCacheAdapter(parameters); }
    public static IReadersCacheParameters CreateParameters(ProcessReaderParameters parameters) { return new ProcessReaderParametersCacheAdapter(parameters); }
  }

  /// <summary>
  /// Convenience overloads that wrap raw parameter objects in their cache adapters before calling
  /// the interface methods.
  /// </summary>
  public static class ReadersCacheExtensions
  {
    public static IReadersCacheParameters AsReadersCacheParameters(this ReaderParameters parameters) { return ReadersCache.CreateParameters(parameters); }
    public static IReadersCacheParameters AsReadersCacheParameters(this ProcessReaderParameters parameters) { return ReadersCache.CreateParameters(parameters); }

    public static T GetValue<T>(this IReadersCache cache, ReaderParameters parameters, Project project, Func<T> factory, LogWriter log = null)
    {
      // Only the cache is checked here; a null parameters object is rejected by the adapter
      // constructor.
      if (cache == null) throw new ArgumentNullException(nameof(cache));

      var readerParameters = parameters.AsReadersCacheParameters();
      return cache.GetValue(readerParameters, project, factory, log);
    }

    public static T GetValue<T>(this IReadersCache cache, ProcessReaderParameters parameters, Project project, Func<T> factory, LogWriter log = null)
    {
      if (cache == null) throw new ArgumentNullException(nameof(cache));

      var readerParameters = parameters.AsReadersCacheParameters();
      return cache.GetValue(readerParameters, project, factory, log);
    }

    /// <summary>
    /// These overloads check the parameters instead of the cache.
    /// </summary>
    public static Boolean TryGetValue<T>(this IReadersCache cache, ReaderParameters parameters, out T value, LogWriter log = null)
    {
      if (parameters == null) throw new ArgumentNullException(nameof(parameters));

      var readerParameters = parameters.AsReadersCacheParameters();
      return cache.TryGetValue(readerParameters, out value, log);
    }

    public static Boolean TryAdd<T>(this IReadersCache cache, ReaderParameters parameters, Project project, T value, LogWriter log = null)
    {
      if (parameters == null) throw new ArgumentNullException(nameof(parameters));

      var readerParameters = parameters.AsReadersCacheParameters();
      return cache.TryAdd(readerParameters, project, value, log);
    }

    /// <summary>
    /// Returns a cache that never stores anything: GetValue always runs the factory, lookups always
    /// miss, adds always fail and clears do nothing.
    /// </summary>
    public static IReadersCache Empty() { return new EmptyReadersCache(); }
    private sealed class EmptyReadersCache : IReadersCache
    {
      #region Implemented members

      public T GetValue<T>(IReadersCacheParameters parameters, Project project, Func<T> factory, LogWriter log = null)
      {
        if (factory == null) throw new ArgumentNullException(nameof(factory));

        return factory();
      }

      public bool TryGetValue<T>(IReadersCacheParameters parameters, out T value, LogWriter log = null)
      {
        value = default;
        return false;
      }

      public bool TryAdd<T>(IReadersCacheParameters parameters, Project project, T value, LogWriter log = null) { return false; }

      public void Clear(Guid projectId, IEnumerable<ObjectId> documents = null, LogWriter log = null)
      {
        // Nop.
      }

      public void Clear<TKey>(Func<TKey, Boolean> predicate, LogWriter log = null)
      {
        // Nop.
      }

      #endregion
    }
  }
}
