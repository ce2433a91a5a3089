/*
 * Works out the time interval a report should cover, using a process-wide cache of each metric's
 * last available data date. GetInterval gathers the session's client time, first day of week and
 * optional financial-year start. It hands them to ComponentTimeCalculator along with a callback
 * that fetches a metric's last date on demand. That callback reaches the nested
 * MetricLastAvailableDateCache, which queries the metric's table for the maximum time value once
 * per project, connection, user and metric. It keeps the result until ClearCache evicts entries
 * for a project or for chosen metrics.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Queries;
using IxbeDor.Insight.Storage;
using log4net;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code
{
  /// <summary>
  /// Shared entry point through Instance; all callers share the one LastDates cache held here.
  /// </summary>
  public class ComponentTimeCalculatorCached
  {
    private static ComponentTimeCalculatorCached InstanceInternal;
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ComponentTimeCalculatorCached));
    /// <summary>
    /// Built per instance, so the singleton gives one cache per process; it logs through the
    /// class-wide log4net logger.
    /// </summary>
    private readonly ComponentTimeCalculatorCached.MetricLastAvailableDateCache LastDates = new ComponentTimeCalculatorCached.MetricLastAvailableDateCache(ComponentTimeCalculatorCached.Logger);
    private static object SyncInstance = new object();
    /// <summary>
    /// Double-checked locking: the outer null test skips the lock once created, and the inner test
    /// stops two threads that both passed the outer test from creating two instances.
    /// </summary>
    public static ComponentTimeCalculatorCached Instance {
      get {
        if (InstanceInternal == null)
        {
          lock (ComponentTimeCalculatorCached.SyncInstance)
          {
            if (InstanceInternal == null)
              InstanceInternal = new ComponentTimeCalculatorCached();
          }
        }
        return InstanceInternal;
      }
    }
    /// <summary>
    /// Checks its arguments, then delegates to the public overload, which takes the same values in
    /// a different order.
    /// </summary>
    internal IxbeDor.Insight.Common.TypeUtils.DateTimeInterval GetInterval(WcfDataService.Code.InsightService.SessionDocuments sessionDocuments, IxbeDor.Insight.DataProcessing.Project project, TimeSettings timeSettings)
    {
      if (sessionDocuments == null)
        throw new ArgumentNullException("session");
      if (project == null)
        throw new ArgumentNullException("project");
      if (timeSettings == null)
        throw new ArgumentNullException("timeSettings");
      return this.GetInterval(sessionDocuments, timeSettings, project);
    }
    /// <summary>
    /// Collects session-specific inputs and passes them to ComponentTimeCalculator.GetInterval,
    /// which does the interval arithmetic.
    /// </summary>
    public DateTimeInterval GetInterval(SessionDocuments sessionDocuments, TimeSettings timeSettings, Project project)
    {
      if (sessionDocuments == null)
        throw new ArgumentNullException("sessionDocuments");

      if (timeSettings == null)
        throw new ArgumentNullException("timeSettings");

      if (project == null)
        throw new ArgumentNullException("project");

      // Binds the session user and project so the calculator only needs to pass a metric id; each
      // call goes through the cache, so repeated lookups for one metric hit the database once.
      Func<ObjectId, DateTime?> getLastMetricDate = (metricId) => { return this.GetLastAvailableDate(metricId, sessionDocuments.Session.User, project); };
      DayOfWeek firstDayOfWeek = sessionDocuments.DateTimeFormat.FirstDayOfWeek;
      // Null tells the calculator to use calendar years; otherwise the user's financial-year start
      // is supplied.
      DateTime? financialYearStart = timeSettings.UseCalendarYear ? null : (DateTime?)sessionDocuments.Session.User.GetFinancialYearStart();
      return ComponentTimeCalculator.GetInterval(timeSettings, sessionDocuments.Session.ClientTime, getLastMetricDate, firstDayOfWeek, financialYearStart);
    }
    public DateTime? GetLastAvailableDate(ObjectId metricId, User user, Project project)
    {
      return (DateTime?)this.LastDates.GetLastAvailableDate(metricId, user, project);
    }
    /// <summary>
    /// With infos null every cached date for the project is dropped; with infos given only metric
    /// entries are evicted, and if none are metrics the set is empty and nothing is removed.
    /// </summary>
    public void ClearCache(Guid projectId, InfoContainer[] infos = null)
    {
      // Distinct and ToHashSet give Clear a fast membership test; a null infos array gives a null
      // set through the null-conditional operator.
      var metricId = infos?.Where(item => item.DocumentType == EExecuteObject.Metric).Select(item => item.ObjectId).Distinct().ToHashSet();
      this.LastDates.Clear(projectId, metricId);
    }
    public ComponentTimeCalculatorCached()
    {
    }
    /// <summary>
    /// Holds one lazily computed last date per key; entries are only removed by Clear or Dispose.
    /// </summary>
    private sealed class MetricLastAvailableDateCache : IDisposable
    {
      private static readonly TimeSpan ExpirationTime = new TimeSpan(0, 0, 0, 30, 0);
      private readonly ILog Logger;
      /// <summary>
      /// Lazy values make the database read run at most once per stored entry, even when several
      /// threads ask for the same key at once.
      /// </summary>
      private readonly ConcurrentDictionary<MetricLastAvailableDateCache.TimeIntervalKey, Lazy<DateTime?>> LastMetricDate;
      public MetricLastAvailableDateCache(ILog logger)
      {
        this.Logger = logger;
        this.LastMetricDate = new ConcurrentDictionary<MetricLastAvailableDateCache.TimeIntervalKey, Lazy<DateTime?>>();
        this.LogDebug("Initialized with ExpirationTime = {0}.", new object[] {
          (object) ExpirationTime
        });
      }
      /// <summary>
      /// Returns null without querying when the metric is not found, does not store data, or has no
      /// time dimension among its dimensions.
      /// </summary>
      public DateTime? GetLastAvailableDate(ObjectId metricId, User user, Project project)
      {
        if (user == null)
          throw new ArgumentNullException("user");
        if (project == null)
          throw new ArgumentNullException("project");
        Metric metric = project.Metrics.Find(metricId.Id, metricId.Name);
        ITimedDimensionHolder timedHolder = metric as ITimedDimensionHolder;
        // Timed holders keep their dimensions in Items; other metrics use Dimensions, and a
        // missing metric leaves this null, which the following test handles first.
        DimensionItemCollection dimensions = timedHolder != null ? timedHolder.Items : metric?.Dimensions;
        if (metric == null || !metric.StoreDataToDatabase || (string.IsNullOrEmpty(metric.TimeDimensionId) ||
            !((KeyedCollection<string, DimensionItem>)dimensions).Contains(metric.TimeDimensionId)))
          return new DateTime?();
        // The deploy connection depends on the user, so it is both part of the key and the
        // connection the query runs on.
        ConnectionInformation deployConnection = project.GetDeployConnection(user);
        // User filters change the query result, so each user gets a separate entry.
        MetricLastAvailableDateCache.TimeIntervalKey timeIntervalKey = new MetricLastAvailableDateCache.TimeIntervalKey(project.Id, deployConnection, user, ((DocumentBase)metric).Id);
        Lazy<DateTime?> LastModuleDate;
        // TryGetValue returns an existing entry without building a factory; otherwise GetOrAdd
        // keeps whichever Lazy was stored first, and Value runs the query only on first access. A
        // null result from a failed read is stored like any other value.
        return (this.LastMetricDate.TryGetValue(timeIntervalKey, out LastModuleDate) ? LastModuleDate : this.LastMetricDate.GetOrAdd(timeIntervalKey, (kye => new Lazy<DateTime?>((() => (this.ReadLastMetricData(metric, user, project, deployConnection))))))).Value;
      }
      /// <summary>
      /// Builds and runs a MAX query over the metric's time column, restricted by the user's
      /// filters, and returns the moment after the last stored period.
      /// </summary>
      private DateTime? ReadLastMetricData(Metric metric, User user, Project project, ConnectionInformation deployConnection)
      {
        if (metric == null)
          throw new ArgumentNullException("metric");
        if (user == null)
          throw new ArgumentNullException("user");
        if (project == null)
          throw new ArgumentNullException("project");
        if (deployConnection == null)
          throw new ArgumentNullException("deployConnection");
        this.LogInfo("Read last metric data  for {0} from db", new object[] { ((DocumentBase)metric).Name });
        var documents = project.Documents;
        var userFilters = user.UserProperties.GetUserFilters();
        // Queries the metric's own table, named by DBName.
        Select select = new Select(metric.DBName);

        ITimedDimensionHolder timedHolder = metric as ITimedDimensionHolder;
        DimensionItemCollection dimensions = timedHolder != null ? timedHolder.Items : metric.Dimensions;
        DimensionItem timeDimension = ((KeyedItemCollection<string, DimensionItem>) dimensions)[metric.TimeDimensionId];
        // Adds MAX(time column) as the only selected column, so the scalar result is the latest
        // stored time value.
        select.AddColumn<SQLFunction>(((ISQLExpression)select.From.GetColumn(timeDimension.DBName)).Max(false, new ISQLExpression[0]));
        // For each dimension that has a filter and user filter values, builds an IN condition on
        // its column typed for the database; the conditions are joined with AND. With two such
        // dimensions the result is condA AND condB; with none the array is empty.
        ISQLOperand[] filterConditions = metric.Dimensions
            .Select(dimension => new { dimension, filter = dimension.Filter})
            .Where(a => a.filter != null)
            .Select(a => new { a.dimension, filtersValues = userFilters.FindUserFilter(a.filter.Id, a.filter.Name) })
            .Where(a => a.filtersValues.Count > 0)
            .Select(a => new { a.dimension, a.filtersValues, col = select.NewColumn(a.dimension.DBName) })
            .Select(a => new { a.dimension, a.col, cond = FilterValue.In(a.filtersValues.Cast<object>().ToArray()) })
            .Select(a => a.cond.ToSqlOperands((ISQLExpression)a.col, (ETypeKind?)a.dimension.Type, deployConnection.DatabaseType, (IFormatProvider)null))
            .JoinMany<ISQLOperand>((ISQLOperand)SQLOperator.And).ToArray<ISQLOperand>();
        select.AddFilter(filterConditions, false);

        // Logs the generated SQL with the user name before it runs.
        new LogParameter() {UserName = user.Name}.PrintQuery((ISQLQuery) select, deployConnection, (string) null);
        try
        {
          object obj = IxbeDor.Insight.DatabaseManager.SQLQueryExecutor.ExecuteScalar(deployConnection, (ISQLQuery) select);
          // An empty table yields DBNull from MAX, which falls through to a null result.
          if (obj != null && !Convert.IsDBNull(obj))
          {
            ETimeInterval? metricGranulation = new ETimeInterval?();
            // Only standard and process metrics carry storage granulation; any other kind throws,
            // and the catch below turns that into a null result.
            switch (metric.Kind())
            {
              case MetricKind.Standard:
                metricGranulation = new ETimeInterval?((((StandardMetric) metric).StorageSettings.Granulation).InitialInterval);
                break;
              case MetricKind.Process:
                metricGranulation = new ETimeInterval?((((ProcessMetric) metric).StorageSettings.Granulation).InitialInterval);
                break;
              default:
                throw new ArgumentOutOfRangeException("metric.Kind()");
            }
            // Adding one granulation unit turns the last stored period's start into the end of
            // that period; a day-granular metric whose latest row is day D returns D plus one day.
            DateTime lastDate = Convert.ToDateTime(obj, CultureInfo.InvariantCulture);
            return new DateTime?(lastDate.AddInterval(metricGranulation.Value, 1));
          }
        }
        catch (Exception ex)
        {
          // Failures are logged, not thrown, so the caller sees null just as for a metric with no
          // data.
          this.LogError("Can't read last metric data", ex);
        }
        return new DateTime?();
      }
      /// <summary>
      /// A null metrics set removes every entry for the project.
      /// </summary>
      public void Clear(Guid projectId, HashSet<Guid> metrics = null)
      {
        // Keys are copied with ToList before removal so the dictionary is not changed while it is
        // being enumerated.
        foreach (MetricLastAvailableDateCache.TimeIntervalKey key in LastMetricDate.Where(item => item.Key.ProjectId == projectId && (metrics == null || metrics.Contains(item.Key.MetricId))).Select(item => item.Key).ToList())
        {
          Lazy<DateTime?> result;
          LastMetricDate.TryRemove(key, out result);
        }
      }
      /// <summary>
      /// Drops all entries of every project.
      /// </summary>
      public void Dispose()
      {
        this.LastMetricDate.Clear();
      }
      private void LogError(string message, Exception ex)
      {
        if (this.Logger == null)
          return;
        this.Logger.Error(string.Format("/*{0}*/", (object) message), ex);
      }
      private void LogInfo(string message, params object[] args)
      {
        if (this.Logger == null)
          return;
        this.Logger.InfoFormat(string.Format("/*{0}*/", (object) message), args);
      }
      private void LogDebug(string message, params object[] args)
      {
        if (this.Logger == null)
          return;
        this.Logger.DebugFormat(string.Format("/*{0}*/", (object) message), args);
      }
      /// <summary>
      /// Identifies one cached value by project, deploy connection, user ID and metric.
      /// </summary>
      private sealed class TimeIntervalKey : IEquatable<MetricLastAvailableDateCache.TimeIntervalKey>
      {
        public Guid MetricId { get; private set; }
        public Guid ProjectId { get; private set; }
        public ConnectionInformation DeployConnection { get; private set; }
        public string UserId { get; private set; }
        public TimeIntervalKey(Guid projectId, ConnectionInformation deployConnection, User user, Guid metricId)
        {
          if (deployConnection == null)
            throw new ArgumentNullException("deployConnection");
          if (user == null)
            throw new ArgumentNullException("user");
          this.ProjectId = projectId;
          this.DeployConnection = deployConnection;
          this.UserId = user.ID;
          this.MetricId = metricId;
        }
        /// <summary>
        /// Requires the exact key type, then defers to the typed comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
          return !object.ReferenceEquals(obj, null) && (obj.GetType() == typeof (MetricLastAvailableDateCache.TimeIntervalKey) && this.Equals((MetricLastAvailableDateCache.TimeIntervalKey) obj));
        }
        public bool Equals(MetricLastAvailableDateCache.TimeIntervalKey other)
        {
          // All four parts must match; the connection is compared with its own Equals, so two
          // distinct connection objects share an entry only if that Equals says so.
          return !object.ReferenceEquals((object) other, null) && ((object) this.DeployConnection).Equals((object) other.DeployConnection) && (this.ProjectId == other.ProjectId && this.UserId == other.UserId) && this.MetricId == other.MetricId;
        }
        public static bool operator ==(MetricLastAvailableDateCache.TimeIntervalKey left, MetricLastAvailableDateCache.TimeIntervalKey right)
        {
          return object.Equals((object) left, (object) right);
        }
        public static bool operator !=(MetricLastAvailableDateCache.TimeIntervalKey left, MetricLastAvailableDateCache.TimeIntervalKey right)
        {
          return !object.Equals((object) left, (object) right);
        }
        public override int GetHashCode()
        {
          // Combines hashes of all four parts, so keys that compare equal produce the same hash.
          return (((object) this.DeployConnection).GetHashCode() << 1 + this.UserId.GetHashCode() << 1) + this.MetricId.GetHashCode() + 1 + this.ProjectId.GetHashCode();
        }
      }
    }
  }
}
