/*
 * Computes time intervals for components and caches each metric's last available date per project,
 * deploy connection, user id, user filter values and metric. GetInterval hands
 * ComponentTimeCalculator a callback that reads this cache, and a miss queries the data processing
 * service through WebServiceProvider. Entries stay until ClearCache removes those of a project,
 * either all of them or only those for the metric ids found in the given infos. The calculator is
 * a lazily created process-wide instance, and its cache maps keys to Lazy values so that a query
 * for one key is tied to a single stored entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using log4net;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage;

using WcfDataService.Code.InsightService;

namespace WcfDataService.Code
{
	/// <summary>
	/// Class that performs time calculation for components, caches results.
	/// </summary>
	public class ComponentTimeCalculatorCached
	{
		/// <summary>
		/// Class that stores cache of last available dates for different connections (depends on metric).
		/// </summary>
		private sealed class MetricLastAvailableDateCache : IDisposable
		{
			/// <summary>
			/// Class to store cache keys.
			/// </summary>
			private sealed class TimeIntervalKey : IEquatable<TimeIntervalKey>
			{
				/// <summary>
				/// Both checks matter because Equals and GetHashCode dereference DeployConnection
				/// and UserId; only the user's ID is kept, so different User objects with the same
				/// ID share entries.
				/// </summary>
				public TimeIntervalKey(Guid projectId, ConnectionInformation deployConnection, User user,
					UserFilterValues userFilters, ObjectId metricId)
				{
					if (deployConnection == null)
					{
						throw new ArgumentNullException("deployConnection");
					}

					if (user == null)
					{
						throw new ArgumentNullException("user");
					}

					this.ProjectId = projectId;
					this.DeployConnection = deployConnection;
					this.UserId = user.ID;
					this.UserFilters = userFilters;
					this.MetricId = metricId;
				}

				public ObjectId MetricId { get; }

				public Guid ProjectId { get; }

				public ConnectionInformation DeployConnection { get; }

				public string UserId { get; }

				public UserFilterValues UserFilters { get; }

				public override bool Equals(object obj) => this.Equals(obj as TimeIntervalKey);

				public bool Equals(TimeIntervalKey other)
				{
					// All five parts must match; the filters are compared with
					// UserFilterValues.EqualityComparer, so equal filter values from different
					// instances give the same key.
					return !ReferenceEquals(other, null)
						&& this.DeployConnection.Equals(other.DeployConnection)
						&& this.ProjectId == other.ProjectId
						&& this.UserId == other.UserId
						&& this.MetricId == other.MetricId
						&& UserFilterValues.EqualityComparer.Equals(this.UserFilters, other.UserFilters);
				}

				public static bool operator ==(TimeIntervalKey left, TimeIntervalKey right) => Equals(left, right);

				public static bool operator !=(TimeIntervalKey left, TimeIntervalKey right) => !Equals(left, right);

				public override int GetHashCode()
				{
					unchecked
					{
						// Each part's hash is rotated by a different amount before the XOR, so two
						// parts with the same hash h do not cancel to zero as h ^ h would.
						return Comparers.RotateRight(this.DeployConnection.GetHashCode(), 1) ^ Comparers.RotateRight(this.UserId.GetHashCode(), 2)
							^ Comparers.RotateRight(this.MetricId.GetHashCode(), 3) ^ Comparers.RotateRight(this.ProjectId.GetHashCode(), 4)
							^ Comparers.RotateRight(UserFilterValues.EqualityComparer.GetHashCode(this.UserFilters), 5);
					}
				}
			}

			private static readonly TimeSpan ExpirationTime = new TimeSpan(0, 0, 0, 30, 0);

			public MetricLastAvailableDateCache()
			{
				this.LastMetricDate = new ConcurrentDictionary<TimeIntervalKey, Lazy<DateTime?>>();
				this.LogDebug("Initialized with ExpirationTime = {0}.", ComponentTimeCalculatorCached.MetricLastAvailableDateCache.ExpirationTime);
			}

			private ConcurrentDictionary<TimeIntervalKey, Lazy<DateTime?>> LastMetricDate { get; }

			public DateTime? GetLastAvailableDate(ObjectId metricId, User user, IxbeDor.Insight.DataProcessing.Project project, LogWriter log = null)
			{
				if (user == null)
				{
					throw new ArgumentNullException("user");
				}

				if (project == null)
				{
					throw new ArgumentNullException("project");
				}

				// A metric that cannot be found yields null and nothing is cached.
				IxbeDor.Insight.DataDefs.DocumentModels.Metric metric = project.Metrics.Find(metricId.Id, metricId.Name);

				if (metric == null)
				{
					return null;
				}

				ITimedDimensionHolder timedHolder = metric as ITimedDimensionHolder;
				// Timed dimension holders supply their own item collection for the time dimension
				// check; other metrics use their Dimensions.
				DimensionItemCollection items = timedHolder != null ? timedHolder.Items : metric.Dimensions;

				// Without stored data or a valid time dimension there is nothing to query, so null
				// is returned without caching.
				if (!metric.StoreDataToDatabase || string.IsNullOrEmpty(metric.TimeDimensionId) || !items.Contains(metric.TimeDimensionId))
				{
					return null;
				}

				// The user's filters become part of the key, so two users, or one user after a
				// filter change, get separate cached dates.
				UserFilterValues filters = user.UserProperties.GetUserFilters();

				TimeIntervalKey key = new TimeIntervalKey(project.Id, project.DeployConnection, user, filters, metricId);
				Lazy<DateTime?> cached;

				// Looking up first avoids building the factory closure when the entry already
				// exists.
				if (!this.LastMetricDate.TryGetValue(key, out cached))
				{
					// Under a race GetOrAdd may build more than one Lazy, but only the stored one
					// is returned, and the service query runs only when its Value is read.
					return this.LastMetricDate.GetOrAdd(key, _ => Lazy.Create(() =>
					{
						log.StartTimer("DataProcessing");
						DateTime? result = WebServiceProvider.Instance.DataProcessingService.GetLastDate(project, metricId, filters, log);
						log.StopTimer("DataProcessing");
						return result;
					})).Value;
				}

				return cached.Value;
			}

			public void Clear(Guid projectId, HashSet<Guid> metrics = null)
			{
				// Keys are copied into a list before removal; null metrics clears every entry of
				// the project, while an empty set clears none.
				var keys = this.LastMetricDate.Where(item => item.Key.ProjectId == projectId && (metrics == null || metrics.Contains(item.Key.MetricId.Id))).Select(item => item.Key).ToList();
				foreach (var key in keys)
				{
					// TryRemove tolerates a key that another thread has already removed.
					this.LastMetricDate.TryRemove(key, out _);
				}
			}

			public void Dispose()
			{
				this.LastMetricDate.Clear();
			}

			private void LogDebug(string message, params object[] args)
			{
				ComponentTimeCalculatorCached.Logger?.DebugFormat($"/*{message}*/", args);
			}
		}

		private static ILog Logger { get; } = LogManager.GetLogger(typeof(ComponentTimeCalculatorCached));

		/// <summary>
		/// Lazy&lt;T&gt; built from a factory is thread-safe by default, so concurrent first calls
		/// to Instance share one calculator.
		/// </summary>
		private static Lazy<ComponentTimeCalculatorCached> InstanceInternal { get; }
			= new Lazy<ComponentTimeCalculatorCached>(() => new ComponentTimeCalculatorCached());

		public static ComponentTimeCalculatorCached Instance => ComponentTimeCalculatorCached.InstanceInternal.Value;

		private MetricLastAvailableDateCache LastDates { get; } = new MetricLastAvailableDateCache();

		public DateTimeInterval GetInterval(SessionDocuments sessionDocuments, IxbeDor.Insight.DataProcessing.Project project,
			TimeSettings timeSettings, CustomCalendar customCalendar = null, LogWriter log = null)
		{
			if (sessionDocuments == null)
			{
				throw new ArgumentNullException("sessionDocuments");
			}

			if (timeSettings == null)
			{
				throw new ArgumentNullException("timeSettings");
			}

			if (project == null)
			{
				throw new ArgumentNullException("project");
			}

			CalendarOptions calendar = timeSettings.GetCalendar(sessionDocuments);

			// The session's client time is the reference point, and the callback resolves last
			// dates through the cache for the session user.
			return ComponentTimeCalculator.GetInterval(timeSettings, sessionDocuments.Session.ClientTime, metricId =>
				GetLastAvailableDate(metricId, sessionDocuments.Session.User, project, log),
				calendar, customCalendar);
		}

		public DateTime? GetLastAvailableDate(ObjectId metricId, User user, IxbeDor.Insight.DataProcessing.Project project, LogWriter log = null)
		{
			return this.LastDates.GetLastAvailableDate(metricId, user, project, log);
		}

		public void ClearCache(Guid projectId, InfoContainer[] infos = null)
		{
			// For example, infos null gives metrics null and clears the whole project; infos
			// holding no Metric entries give an empty set and clear nothing.
			HashSet<Guid> metrics = infos?.Where(item => item.DocumentType == EExecuteObject.Metric).Select(item => item.ObjectId).Distinct().ToHashSet();
			this.LastDates.Clear(projectId, metrics);
		}
	}
}
