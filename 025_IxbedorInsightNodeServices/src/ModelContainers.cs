/*
 * Holds the object containers for one server plan, each with its own reader-writer lock, and sends
 * loads, updates, row edits and calculations to them. The static Create either reuses a
 * version-checked model assembly or builds a new one. It then finds the plan-tagged types in that
 * assembly and creates a generic container for each. Load, Update and EditRows change containers
 * under write locks; the calculation methods go through CallContainer. CallContainer takes a read
 * lock without waiting, so a query against a container that is being changed fails at once instead
 * of blocking. A (source, object) lookup decides which containers an incoming change reaches.
 */
namespace Ixbedor.Insight.Node.Services
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Runtime;
	using System.Threading.Tasks;

	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DataProcessing;
	using IxbeDor.Insight.DataProcessing.Processes;
	using IxbeDor.Insight.DataDefs.Components.Process;
	using IxbeDor.Insight.DataDefs.DataService;

	using Ixbedor.Insight.Node.Model;

	internal sealed class ModelContainers : IDisposable
	{
		/// <summary>
		/// Caps how many result rows go into the log strings written by Calculate and
		/// CalculateProcessGrid.
		/// </summary>
		private const Int32 MaxLoggedResults = 10;


		static ModelContainers()
		{
			// Read once per process. VerifyAssembly compares cached assembly bytes against this
			// version, and GenerateAssembly stamps it into newly built assemblies.
			AssemblyVersion = BAMConfiguration.GetVersion();
		}

		private ModelContainers(ServerPlan serverPlan, IEnumerable<IObjectContainer> containers,
			ProjectContainer projects = null, LogWriter log = null)
		{
			if (serverPlan == null)
			{
				throw new ArgumentNullException(nameof(serverPlan));
			}
			if (containers == null)
			{
				throw new ArgumentNullException(nameof(containers));
			}

			Log = log;
			ServerPlan = serverPlan;
			// Keyed by plan key, so two containers with the same key make ToDictionary throw. When
			// the caller passes the lazy query from Create, this is the point where the containers
			// are actually instantiated.
			Containers = containers.ToDictionary(item => item.Plan.Key).AsReadOnly();
			Projects = projects ?? new ProjectContainer();

			// Each container gets its own lock, so changing one container does not block reads on
			// another.
			Locks = Containers
				.Values
				.ToDictionary(item => item, item => new ReaderWriterLockSlim())
				.AsReadOnly();

			// Maps (source, object) to every plan that depends on it. A metric pool plan is also
			// reachable through each metric object in its metadata, so an update to a metric
			// reaches the metric pool container as well as the metric's own plan.
			Plans = Containers
				.Values
				.Select(container => new
				{
					container,
					objects = container.Plan.ObjectId.ObjectType == ObjectType.MetricPool
						? container.Metadata.Metrics.Select(item => item.ObjectId)
						: Enumerable.Empty<ObjectId>()
				})
				.SelectMany(items => items.objects.Concat(Sequence.Single(items.container.Plan.ObjectId)), (b, objectId) => new { b, objectId })
				.GroupBy(b => Tuple.Create(b.b.container.Plan.SourceId, b.objectId), b => b.b.container.Plan)
				.ToDictionary(item => item.Key, item => (IList<ObjectPlan>)item.ToList())
				.AsReadOnly();

			// Built from the same projects and server plan; GetContainerInfo uses it to turn query
			// parameters into a plan.
			PlanFinder = PlanFinder.Create(Projects, serverPlan);
		}

		private static Version AssemblyVersion
		{
			get;
		}

		private LogWriter Log
		{
			get;
		}

		public ServerPlan ServerPlan
		{
			get;
		}

		public PlanFinder PlanFinder
		{
			get;
		}

		private ReadOnlyDictionary<String, IObjectContainer> Containers
		{
			get;
		}

		private ReadOnlyDictionary<IObjectContainer, ReaderWriterLockSlim> Locks
		{
			get;
		}

		private ReadOnlyDictionary<Tuple<SourceId, ObjectId>, IList<ObjectPlan>> Plans
		{
			get;
		}

		public ProjectContainer Projects
		{
			get;
		}

		public IList<ObjectPlan> GetPlans(SourceId sourceId, ObjectId objectId)
		{
			var key = Tuple.Create(sourceId, objectId);
			// Falls back to an empty list when nothing depends on the pair, so Update and EditRows
			// simply skip objects that no container knows about.
			return Plans.GetValueOrDefault(key) ?? Sequence.EmptyReadOnlyList<ObjectPlan>();
		}

		#region Static methods

		/// <summary>
		/// Returns null when the bytes cannot be read as an assembly or carry a different version
		/// than AssemblyVersion, which makes Create rebuild. Null input comes back as null.
		/// </summary>
		private static Byte[] VerifyAssembly(Byte[] assemblyBytes, LogWriter log = null)
		{
			if (assemblyBytes != null)
			{
				try
				{
					if (Assembly.ReflectionOnlyLoad(assemblyBytes).GetName().Version != AssemblyVersion)
					{
						return null;
					}
				}
				catch (BadImageFormatException exception)
				{
					log.PrintException(exception, "VerifyAssembly Failed");
					return null;
				}
				catch (FileLoadException exception)
				{
					log.PrintException(exception, "VerifyAssembly Failed");
					return null;
				}
			}

			return assemblyBytes;
		}

		private static Byte[] GenerateAssembly(ServerPlan serverPlan, ProjectContainer projects, LogWriter log = null)
		{
			if (serverPlan == null)
			{
				throw new ArgumentNullException(nameof(serverPlan));
			}

			using (var stream = new MemoryStream())
			{
				using (log.StartStopwatch("Building assembly for {0}", (object)serverPlan.ServerKey))
				{
					// Writes the compiled model into the memory stream. The bit-optimization
					// switch comes from application settings.
					Ixbedor.Insight.Node.ModelBuilder.Builder.Build(serverPlan, serverPlan.ServerKey, stream, projects, AssemblyVersion,
						Properties.Settings.Default.UseBitOptimization);
				}

				return stream.ToArray();
			}
		}

		public static ModelContainers Create(ServerPlan serverPlan, IEnumerable<IObjectContainer> containers,
			ProjectContainer projects = null, LogWriter log = null)
		{
			return new ModelContainers(serverPlan, containers, projects, log);
		}

		/// <summary>
		/// The bytes actually used come back through the ref parameter, so the caller can pass them
		/// in again next time and skip the build. Returns null when the server plan has no object
		/// plans.
		/// </summary>
		public static ModelContainers Create(ServerPlan serverPlan, ref Byte[] assemblyBytes, LogWriter log = null)
		{
			if (serverPlan == null)
			{
				throw new ArgumentNullException(nameof(serverPlan));
			}

			if (!serverPlan.Plans.Any())
			{
				return null;
			}

			var projects = new ProjectContainer();
			try
			{
				// Cached bytes that pass verification are reused as they are; otherwise a fresh
				// assembly is built.
				assemblyBytes = VerifyAssembly(assemblyBytes, log) ?? GenerateAssembly(serverPlan, projects, log);

				if (!String.IsNullOrEmpty(Properties.Settings.Default.SaveModelDllPath))
				{
					// The random name keeps successive dumps in the same folder from overwriting
					// each other.
					var random = Path.GetRandomFileName();
					using (var fileStream = new FileStream(
						Path.Combine(Properties.Settings.Default.SaveModelDllPath, "NodeModel-" + random + ".dll"),
						FileMode.Create, FileAccess.Write))
					using (var stream = new BinaryWriter(fileStream))
							stream.Write(assemblyBytes);
				}
				// Returns null only so that logging can run inside the Select chain below.
				Func<String, Object> print = message => { log.Print(message); return null; };
				// Keeps top-level exported types that carry ObjectPlanAttribute and joins them to
				// the server plans by key. A type without a matching plan, or a plan without a
				// type, produces no container. The query is lazy and first runs inside the
				// constructor.
				var containers = Assembly.Load(assemblyBytes)
					.GetExportedTypes()
					.Where(type => !type.IsNested)
					.Select(type => new { type, attribute = type.GetCustomAttribute<ObjectPlanAttribute>() })
					.Where(b => b.attribute != null)
					.Join(serverPlan.Plans, b => b.attribute.Key, plan => plan.Key, (b, plan) => new { b, plan })
					.Select(b => new { b, metadata = ModelMetadata.Instance(b.b.type) })
					.Select(b => new { b, d = print(b.metadata.ToLogString()) })
					.Select(b => new { b, containerType = GetObjectContainerType(b.b.b.plan, b.b.b.b.type) })
					.Select(b => (IObjectContainer)Activator.CreateInstance(b.containerType, b.b.b.b.plan, log));

				return new ModelContainers(serverPlan, containers, projects, log);
			}
			catch
			{
				// No ModelContainers instance took ownership of the projects, so they are released
				// here before the exception is rethrown.
				projects.Dispose();
				throw;
			}
		}

		private static Type GetObjectContainerType(ObjectPlan plan, Type modelType)
		{
			if (plan == null)
			{
				throw new ArgumentNullException(nameof(plan));
			}
			if (modelType == null)
			{
				throw new ArgumentNullException(nameof(modelType));
			}

			switch (plan.ObjectId.ObjectType)
			{
				case ObjectType.Record:
				case ObjectType.Metric:
				case ObjectType.MetricPool:
				case ObjectType.TranslationTable:
					// For example, a Metric plan whose model type is T gets
					// MetricsMartObjectContainer<T>.
					return typeof(MetricsMartObjectContainer<>).MakeGenericType(modelType);

				case ObjectType.Process:
					// Process models must name their step model type through this attribute, which
					// supplies the second generic argument.
					var attribute = ModelMetadata.GetRequiredAttribute<ProcessStepModelTypeAttribute>(modelType);
					return typeof(Processes.ProcessObjectContainer<,>).MakeGenericType(modelType, attribute.Value);

				default:
					throw new InvalidOperationException($"Can not create a container for unsupported ObjectType: {plan.ObjectId.ObjectType}.");
			}
		}

		#endregion

		#region Instance methods

		private void PreLoadProjects(CancellationToken cancellationToken = default(CancellationToken))
		{
			// Each source is loaded into the document cache only once, however many plans share
			// it. On cancellation the method stops between sources without raising an error.
			foreach (var sourceId in ServerPlan.Plans.Select(item => item.SourceId).Distinct())
			{
				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}

				using (Log.StartStopwatch("Loading project {0}", sourceId))
				{
					((IxbeDor.Insight.DataDefs.IDocumentStorage)Projects[sourceId].Storage).LoadAllDocumentIntoCache(false);
				}
			}
		}

		public Boolean GetContainerInfo(ObjectQueryParameters parameters, out String planKey, out ModelMetadata metadata)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			var plan = PlanFinder.FindPlan(parameters);
			if (plan != null)
			{
				planKey = plan.ObjectPlanKey;
				// The plan key from the finder is used directly to look up the container.
				var container = Containers.GetValue(planKey);
				metadata = container.Metadata;
				return true;
			}

			planKey = String.Empty;
			metadata = null;
			return false;
		}

		/// <summary>
		/// Loads the projects first and then each container in turn. Cancellation leaves quietly.
		/// Out-of-memory errors are logged and rethrown.
		/// </summary>
		public void Load(CancellationToken cancellationToken = default(CancellationToken))
		{
			if (cancellationToken.IsCancellationRequested)
			{
				return;
			}

			try
			{
				using (Log.MemoryUsage("Total"))
				{
					using (Log.MemoryUsage(nameof(PreLoadProjects)))
					{
						PreLoadProjects(cancellationToken);
					}

					if (cancellationToken.IsCancellationRequested)
					{
						return;
					}

					foreach (var container in Containers.Values)
					{
						if (cancellationToken.IsCancellationRequested)
						{
							return;
						}

						Log.Print("> Start loading container \"{0}\"", container.Plan.Key);

						// The write lock makes concurrent CallContainer calls fail fast while this
						// container is only partly loaded.
						using (Locks[container].LockWrite(Log, "Load container \"{0}\"", container.Plan.Key))
						{
							using (Log.MemoryUsage("Container \"{0}\"", container.Plan.Key))
							{
								using (Log.StartStopwatch("< Load container \"{0}\"", (object)container.Plan.Key))
								{
									container.Load(cancellationToken);
								}
							}
						}
					}
				}

				// Runs only after every container has loaded; an early return on cancellation
				// skips it.
				CollectMemory();
			}
			catch (OutOfMemoryException exception)
			{
				Log.PrintException(exception);
				throw;
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Updates are fanned out to every dependent plan, filtered, then merged per container.
		/// Each container gets one combined update per object, and the containers are updated in parallel.
		/// </summary>
		public void Update(ObjectUpdate[] updates, CancellationToken cancellationToken = default(CancellationToken))
		{
			// Each update is sent to every plan that depends on it and filtered by ShouldUpdate.
			// The results are grouped by container, and updates for the same (source, object) are
			// then folded into one with Merge. Example: two updates for metric M with load ranges
			// Jan 1–5 and Jan 3–10 become a single load of Jan 1–10 in each container that depends
			// on M.
			var groups = updates
				.SelectMany(update => GetPlans(update.SourceId, update.ObjectId), (update, plan) => new { update, plan })
				.Where(b => NodeExtensions.ShouldUpdate(b.plan, b.update))
				.GroupBy(b => Containers[b.plan.Key], b => b.update)
				.Select(group => new
				{
					Container = group.Key,
					Updates = group
						.GroupBy(update => Tuple.Create(update.SourceId, update.ObjectId))
						.Select(same => same.Aggregate(Merge))
						.ToList()
				});

			// Cancelling stops new container iterations from starting. The resulting
			// OperationCanceledException is swallowed below.
			var parallelOptions = new ParallelOptions { CancellationToken = cancellationToken };
			try
			{
				Parallel.ForEach(groups, parallelOptions, item =>
				{
					// Different containers are updated in parallel. Within one container, the
					// merged updates run one after another under its write lock.
					using (Locks[item.Container].LockWrite(Log, "Update container \"{0}\"", (object)item.Container.Plan.Key))
					using (Log.StartStopwatch("Update container \"{0}\"", (object)item.Container.Plan.Key))
					{
						foreach (var update in item.Updates)
						{
							item.Container.Update(update, cancellationToken);
						}
					}
				});

				CollectMemory();
			}
			catch (OutOfMemoryException exception)
			{
				Log.PrintException(exception);
				throw;
			}
			catch (OperationCanceledException)
			{
			}
		}

		public void EditRows(SourceId sourceId, EditRows edit, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (edit == null)
			{
				throw new ArgumentNullException(nameof(edit));
			}

			// Materialized before the parallel loop. Each dependent container is edited under its
			// own write lock.
			var containers = GetPlans(sourceId, edit.DocumentId).Select(plan => Containers[plan.Key]).ToList();
			var parallelOptions = new ParallelOptions { CancellationToken = cancellationToken };
			try
			{
				Parallel.ForEach(containers, parallelOptions, container =>
				{
					using (Locks[container].LockWrite(Log, "Edit rows in container \"{0}\"", (object)container.Plan.Key))
					using (Log.StartStopwatch("Edit rows in container \"{0}\"", (object)container.Plan.Key))
					{
						container.EditRows(edit, cancellationToken);
					}
				});

				CollectMemory();
			}
			catch (OutOfMemoryException exception)
			{
				Log.PrintException(exception);
				throw;
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Wraps CallContainer so that every calculation is timed and its result is logged. Without
		/// a formatter, the result is logged through Convert.ToString.
		/// </summary>
		private TResult Calculate<TContainer, TResult>(String planKey, Func<TContainer, TResult> calculate,
			Func<TResult, String> formatter = null, LogWriter log = null)
			where TContainer : class, IObjectContainer
		{
			return CallContainer<TContainer, TResult>(planKey, container =>
			{
				log.Print("> Calculate container \"{0}\"", container.Plan.Key);
				var stopwatch = Stopwatch.StartNew();
				var result = calculate(container);
				stopwatch.Stop();
				var format = formatter != null ? formatter(result) : Convert.ToString(result);
				// Placeholder {2} is the formatted result and {1} is the elapsed time.
				log.Print("< End calculate container \"{0}\" [{2}] ({1})", container.Plan.Key, stopwatch.Elapsed, format);
				return result;
			}, log);
		}

		public ResultTable Calculate(String planKey, ObjectQueryParameters parameters, LogWriter log = null,
			CancellationToken cancellationToken = default(CancellationToken))
		{
			return Calculate<IMetricsMartObjectContainer, ResultTable>(
				planKey,
				container => container.Calculate(this, parameters, log, cancellationToken),
				result => result.ToLogString(MaxLoggedResults),
				log);
		}

		public TrellisSwimlaneChartData CalculateSwimlane(String planKey, ProcessReaderParameters parameters, LogWriter log = null,
			CancellationToken cancellationToken = default(CancellationToken))
		{
			return Calculate<IProcessObjectContainer, TrellisSwimlaneChartData>(
				planKey,
				container => container.CalculateSwimlane(this, parameters, log, cancellationToken),
				result => ProcessResultFormatter.ToLogString(result),
				log);
		}

		public TrellisProcessChartData CalculateProcessChart(String planKey, ProcessReaderParameters parameters, LogWriter log = null,
			CancellationToken cancellationToken = default(CancellationToken))
		{
			return Calculate<IProcessObjectContainer, TrellisProcessChartData>(
				planKey,
				container => container.CalculateProcessChart(this, parameters, log, cancellationToken),
				result => ProcessResultFormatter.ToLogString(result),
				log);
		}

		public ComponentData CalculateProcessGrid(String planKey, ProcessReaderParameters parameters, LogWriter log = null,
			CancellationToken cancellationToken = default(CancellationToken))
		{
			return Calculate<IProcessObjectContainer, ComponentData>(
				planKey,
				container => container.CalculateProcessGrid(this, parameters, log, cancellationToken),
				result => ProcessResultFormatter.ToLogString(result, MaxLoggedResults),
				log);
		}

		public DateTime? GetLastDate(String planKey, SourceId sourceId, ObjectId objectId, UserFilterValues filters,
			LogWriter log = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Calculate<IObjectContainer, DateTime?>(
				planKey,
				container => container.GetLastDate(this, filters, log, cancellationToken),
				result => result.ToString(),
				log);
		}

		public ProcessFilterValues CalculateProcessFilters(String planKey, ProcessReaderParameters parameters, LogWriter log = null,
			CancellationToken cancellationToken = default(CancellationToken))
		{
			return Calculate<IProcessObjectContainer, ProcessFilterValues>(
				planKey,
				container => container.CalculateProcessFilters(this, parameters, log, cancellationToken),
				result => result.ToLogString(),
				log);
		}

		/// <summary>
		/// The type check runs before any lock is taken, so asking for the wrong container type
		/// throws without touching the lock. Several readers can run at once.
		/// </summary>
		public TResult CallContainer<TContainer, TResult>(String planKey, Func<TContainer, TResult> callback,
			LogWriter log = null, TResult defaultResult = default(TResult)) where TContainer : class, IObjectContainer
		{
			if (String.IsNullOrEmpty(planKey))
			{
				throw new ArgumentNullException(nameof(planKey));
			}

			var container = Containers.GetValue(planKey);
			var locker = Locks.GetValue(container);

			var specificContainer = container as TContainer;
			if (specificContainer == null)
			{
				throw new InvalidOperationException($"Wrong type of the container ({typeof(TContainer)}) for plan \"{planKey}\".");
			}

			// A zero timeout means the call never waits. If a load, update or edit holds the write
			// lock, the call throws NodeException at once, after logging the lock state.
			if (!locker.TryEnterReadLock(0))
			{
				var message = $"ObjectPlan \"{planKey}\" is locked.";
				log.Print($"{message} Lock info: {locker.ToLogString()}");
				throw new NodeException(message);
			}

			try
			{
				return callback(specificContainer);
			}
			finally
			{
				locker.ExitReadLock();
			}
		}

		private static ObjectUpdate Merge(ObjectUpdate first, ObjectUpdate second)
		{
			// Only updates for the same source and object can be merged; the grouping in Update
			// guarantees this.
			if (first.SourceId != second.SourceId || first.ObjectId != second.ObjectId)
			{
				throw new InvalidOperationException("first.SourceId != second.SourceId || first.ObjectId != second.ObjectId");
			}

			var load 	= Merge( first.LoadRange,	first.IncludeRightDate,		second.LoadRange,	second.IncludeRightDate );
			// ObjectUpdate carries a single IncludeRightDate flag, so the delete ranges are merged
			// using the same flags as the load ranges. The merged flag is true if either merge
			// includes its right end.
			var delete 	= Merge( first.DeleteRange, first.IncludeRightDate,		second.DeleteRange,	second.IncludeRightDate );
			
			return new ObjectUpdate( first.SourceId, first.ObjectId, load.Item1, delete.Item1, load.Item2 || delete.Item2 );
		}

		/// <summary>
		/// Returns the span covering both ranges, or null with false if either range is missing.
		/// Example: [1, 5] with its right end included and [3, 10] with it excluded give [1, 10].
		/// The right end 10 came from the second range, which excludes it, so the flag is false. If
		/// both ranges ended at 10 and either included it, the flag would be true.
		/// </summary>
		private static Tuple<DateTimeRange?, Boolean> Merge(DateTimeRange? first, Boolean includeFirstRight, DateTimeRange? second, Boolean includeSecondRight)
		{
			if (!first.HasValue || !second.HasValue)
			{
				return Tuple.Create( (DateTimeRange?)null, false );
			}

			var left 	= Comparers.Min( first.Value.Left, second.Value.Left );
			var right 	= Comparers.Max( first.Value.Right, second.Value.Right );
			var includsRight = right.HasValue && ( ( includeFirstRight && right == first.Value.Right ) || ( includeSecondRight && right == second.Value.Right ) );
			
			return Tuple.Create( (DateTimeRange?)new DateTimeRange( left, right ), includsRight );
		}

		private static void CollectMemory()
		{
			// Applies only to the next blocking full collection, after which the runtime resets
			// the setting to its default.
			GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;

			GC.Collect();
			// Waiting for finalizers and collecting again lets objects that were released by
			// finalizers be reclaimed within the same pass.
			for (var i = 0; i < 5; i++)
			{
				GC.WaitForPendingFinalizers();
				GC.Collect();
			}
		}

		public void Dispose()
		{
			// Disposes the per-container locks and the project container that this instance owns.
			Locks.Values.DisposeAll();
			Projects.Dispose();
		}

		#endregion
	}
}
