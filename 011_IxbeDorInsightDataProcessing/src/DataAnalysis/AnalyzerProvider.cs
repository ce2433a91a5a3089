namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
	using System;
	using JetBrains.Annotations;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DataDefs;
	using IxbeDor.Insight.DataDefs.AuthenticationCore;

	/// <summary>
	/// Provides the instance of <see cref="StorageOptimizationAnalyzer"/>.
	/// </summary>
	public sealed class AnalyzerProvider
	{
		/// <summary>
		/// Guards ActiveTask, so that checking for a running analysis and replacing it happen as
		/// one step.
		/// </summary>
		private readonly object SyncRootActiveTask = new object();

		/// <summary>
		/// Gets the instance of <see cref="AnalyzerProvider"/>.
		/// </summary>
		/// <value>Instance of <see cref="AnalyzerProvider"/>.</value>
		public static AnalyzerProvider Instance { get; } = new AnalyzerProvider();

		private TaskEnvironment ActiveTask { get; set; }

		/// <summary>
		/// Starts analysis.
		/// </summary>
		/// <param name="config">Analyzer config.</param>
		/// <param name="userName">User name.</param>
		/// <param name="project">Instance of <see cref="Project"/>.</param>
		/// <param name="dimensions">Analyzed dimensions. In case of null, all dimensions will be analyzed.</param>
		/// <param name="filterObjects">Document Ids, that will be used to build filter on. In case of null or empty, filter will not be built.</param>
		/// <param name="analyzedObjects">Document Ids, that will be analyzed. In case of null or empty, all documents will be analyzed.</param>
		/// <param name="interval">The interval for time filtering.</param>
		/// <param name="log">Log writer.</param>
		/// <returns>Result advice on storage optimizations.</returns>
		public OptimizationAnalysisInfo StartAnalysis(AnalyzerConfig config, string userName, [ItemCanBeNull] Project project, [ItemCanBeNull] [ItemNotNull] IEnumerable<string> dimensions, [ItemCanBeNull] [ItemNotNull] IEnumerable<Guid> filterObjects, [ItemCanBeNull] [ItemNotNull] IEnumerable<Guid> analyzedObjects, [ItemCanBeNull] DateTimeRange? interval = null, [ItemCanBeNull] LogWriter log = null)
		{
			TaskEnvironment activeTask;
			lock (SyncRootActiveTask)
			{
				// A finished, failed or stopped task does not block a new start; only an analyzer
				// that still reports IsActive does.
				if (ActiveTask != null && ActiveTask.Analyzer.IsActive)
				{
					return new OptimizationAnalysisInfo
					{
						ErrorMessage = "Analysis is already in progress.",
					};
				}

				// This runs while the outer lock is held; the nested lock in StartNewTask is the
				// same monitor and can be re-entered by the same thread.
				StartNewTask(config, userName, project, dimensions, filterObjects, analyzedObjects, interval, log);
				activeTask = ActiveTask;
			}

			// Status is read outside the lock, so a very short analysis may already report itself
			// as finished here.
			return GetOptimizationAnalysisInfo(activeTask);
		}

		private void StartNewTask(AnalyzerConfig config, string userName, [ItemCanBeNull] Project project, [ItemCanBeNull] [ItemNotNull] IEnumerable<string> dimensions, [ItemCanBeNull] [ItemNotNull] IEnumerable<Guid> filterObjects, [ItemCanBeNull] [ItemNotNull] IEnumerable<Guid> analyzedObjects, [ItemCanBeNull] DateTimeRange? interval = null, [ItemCanBeNull] LogWriter log = null)
		{
			var analyzer = new StorageOptimizationAnalyzer(project, config);
			var cts = new CancellationTokenSource();
			// The task is created unstarted so that it is recorded in ActiveTask before it begins
			// running.
			var task = new Task(() => analyzer.StartAnalysis(dimensions, filterObjects, analyzedObjects, interval, cts.Token, log));
			lock (SyncRootActiveTask)
			{
				ActiveTask = new TaskEnvironment
				{
					Task = task,
					CancellationTokenSource = cts,
					Analyzer = analyzer,
					UserName = userName,
				};
			}

			// Starts on the default scheduler; the caller does not wait for the analysis.
			task.Start();
		}

		/// <summary>
		/// Stops analysis.
		/// </summary>
		/// <returns>Result advice on storage optimizations.</returns>
		public OptimizationAnalysisInfo StopAnalysis()
		{
			TaskEnvironment activeTask;
			lock (SyncRootActiveTask)
			{
				activeTask = ActiveTask;
			}

			if (activeTask == null)
			{
				return GetOptimizationAnalysisInfo(null);
			}

			// Cancellation only signals the token; the wait below blocks until the analyzer
			// observes it and returns.
			activeTask.CancellationTokenSource.Cancel();
			// Any exception from the analysis is rethrown to the caller of StopAnalysis.
			activeTask.Task.WaitAndUnwrapException();
			return GetOptimizationAnalysisInfo(activeTask);
		}

		/// <summary>
		/// Returns analysis status.
		/// </summary>
		/// <returns>Result advice on storage optimizations.</returns>
		public OptimizationAnalysisInfo GetAnalysisStatus()
		{
			TaskEnvironment activeTask;
			lock (SyncRootActiveTask)
			{
				activeTask = ActiveTask;
			}

			return GetOptimizationAnalysisInfo(activeTask);
		}

		private OptimizationAnalysisInfo GetOptimizationAnalysisInfo([CanBeNull] TaskEnvironment task)
		{
			// With no task yet started, this reports an inactive state with an empty result rather
			// than null.
			if (task?.Analyzer == null)
			{
				return new OptimizationAnalysisInfo
				{
					IsActive = false,
					ResultOptimizations = new Dictionary<string, SuggestedOptimizationObject>(),
				};
			}

			var statusInfo = task.Analyzer.GetStatusInfo();
			// Results are exposed only once the status is Finished; partial results from a running
			// or stopped analysis are never returned.
			var resultOptimizations = statusInfo.Status != OptimizationAnalyzerStatus.Finished
				? new Dictionary<string, SuggestedOptimizationObject>()
				: ConvertOptimization(statusInfo.Optimizations);

			var objectPlans = statusInfo.Status == OptimizationAnalyzerStatus.Finished ? statusInfo.ObjectPlans : Array.Empty<ObjectPlanOptimization>();

			return new OptimizationAnalysisInfo
			{
				IsActive = statusInfo.Status == OptimizationAnalyzerStatus.Started,
				ErrorMessage = statusInfo.ErrorMessage,
				ProgressPercent = statusInfo.AllCount == 0 ? 0 : 100 * statusInfo.AnalyzedCount / statusInfo.AllCount,
				ResultOptimizations = resultOptimizations,
				UserName = task.UserName,
				ObjectPlans = objectPlans,
			};
		}

		private IDictionary<string, SuggestedOptimizationObject> ConvertOptimization(IDictionary<string, SuggestedOptimization> optimizations)
		{
			if (optimizations == null)
			{
				throw new ArgumentNullException(nameof(optimizations));
			}

			// The dictionary is rebuilt with copied type arrays, so callers get a separate
			// DimensionTypes array each time.
			return optimizations.Select(item => Pair.Create(item.Key, new SuggestedOptimizationObject
			{
				IsNotNullable = item.Value.IsNotNullable,
				DictionarySize = item.Value.DictionarySize,
				DimensionTypes = item.Value.DimensionTypes.ToArray(),
				DistinctValuesSize = item.Value.DistinctValuesSize,
				DistinctValuesCount = item.Value.DistinctValuesCount,
				AverageFieldLength = item.Value.AverageFieldLength,
			})).ToDictionary();
		}

		private class TaskEnvironment
		{
			public Task Task { get; set; }

			public CancellationTokenSource CancellationTokenSource { get; set; }

			public StorageOptimizationAnalyzer Analyzer { get; set; }

			public string UserName { get; set; }
		}
	}
}
