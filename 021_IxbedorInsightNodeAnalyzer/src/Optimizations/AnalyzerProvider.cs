/*
 * Runs at most one storage optimization analysis at a time for the whole process and reports on
 * it. A single shared provider keeps the current run in ActiveTask: the analyzer, the background
 * task that drives it, its cancellation source and the user who started it. StartAnalysis replaces
 * a run only once it is no longer active. StopAnalysis and GetAnalysisStatus read the same run
 * under the same lock. Every call answers with an OptimizationAnalysisInfo built from the
 * analyzer's own status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
    public class AnalyzerProvider
    {
        private readonly object SyncObject = new object();
        private static readonly object SyncStaticObject = new object();

        private static AnalyzerProvider _instance;

        /// <summary>
        /// Lazily creates the single provider. The second null check inside the lock keeps two
        /// threads that both saw null from creating two instances.
        /// </summary>
        public static AnalyzerProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncStaticObject)
                    {
                        if (_instance == null)
                            _instance = new AnalyzerProvider();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// The latest run, finished or not; read and replaced only under SyncObject, and still null
        /// before the first start.
        /// </summary>
        private TaskEnvironment ActiveTask { get; set; }


        public OptimizationAnalysisInfo StartAnalysis(AnalyzerConfig config, string userName, Project project, IEnumerable<string> dimensions,
            IEnumerable<Guid> filterObjects, IEnumerable<Guid> analyzedObjects, DateTimeRange? interval = null, LogWriter log = null)
        {
            TaskEnvironment task = null;
            lock (SyncObject)
            {
                // A run that has ended, whether finished, failed or cancelled, does not block a
                // new one and is simply replaced.
                if (ActiveTask != null && ActiveTask.Analyzer.IsActive)
                {
                    return new OptimizationAnalysisInfo
                    {
                        ErrorMessage = "Analysis is already in progress."
                    };
                }

                // The new run is started inside the lock, so a concurrent call either sees it
                // active or sees the old run.
                StartNewTask(config, userName, project, dimensions, filterObjects, analyzedObjects, interval, log);

                task = ActiveTask;
            }

            // Status is read outside the lock, so a slow analyzer status call does not block other
            // callers.
            return GetOptimizationAnalysisInfo(task);
        }

        private void StartNewTask(AnalyzerConfig config, string userName, Project project, IEnumerable<string> dimensions,
            IEnumerable<Guid> filterObjects, IEnumerable<Guid> analyzedObjects, DateTimeRange? interval = null, LogWriter log = null)
        {
            StorageOptimizationAnalyzer analyzer = new StorageOptimizationAnalyzer(project, config);
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;

            // The task is built unstarted, so ActiveTask already refers to it before any analysis
            // work begins.
            Task task = new Task(() => analyzer.StartAnalysis(dimensions, filterObjects, analyzedObjects, interval, cancellationToken, log));
            ActiveTask = new TaskEnvironment
            {
                Task = task,
                CancellationTokenSource = cancellationTokenSource,
                Analyzer = analyzer,
                UserName = userName,
            };
            task.Start();
        }

        public OptimizationAnalysisInfo StopAnalysis()
        {
            TaskEnvironment task = null;
            lock (SyncObject)
            {
                // Only the reference is taken under the lock; cancelling and waiting happen
                // outside it, so status calls keep answering while the run stops.
                task = ActiveTask;
            }
            
            task.CancellationTokenSource.Cancel();
            // Blocks until the analysis task has ended, so the info returned below shows its final
            // state.
            task.Task.WaitAndUnwrapException();

            return GetOptimizationAnalysisInfo(task);
        }

        public OptimizationAnalysisInfo GetAnalysisStatus()
        {
            TaskEnvironment task = null;
            lock (SyncObject)
            {
                task = ActiveTask;
            }

            return GetOptimizationAnalysisInfo(task);
        }

        private OptimizationAnalysisInfo GetOptimizationAnalysisInfo(TaskEnvironment task)
        {
            // No run yet, or a run without an analyzer, reports inactive with an empty result set.
            if (task == null || task.Analyzer == null)
            {
                return new OptimizationAnalysisInfo
                {
                    IsActive = false,
                    ResultOptimizations = new Dictionary<string, SuggestedOptimizationObject>(),
                };
            }

            var info = task.Analyzer.GetStatusInfo();
            // Optimizations and object plans are shown only when the analyzer finished; while
            // running or after an error, empty collections are returned instead.
            var optimizations = info.Status == OptimizationAnalyzerStatus.Finished
                ? ConvertOptimization(info.Optimizations)
                : new Dictionary<string, SuggestedOptimizationObject>();
            var objectPlans = info.Status == OptimizationAnalyzerStatus.Finished
                ? info.ObjectPlans
                : new ObjectPlanOptimization[0];

            return new OptimizationAnalysisInfo
            {
                IsActive = info.Status == OptimizationAnalyzerStatus.Started,
                ErrorMessage = info.ErrorMessage,
                ProgressPercent = info.AllCount == 0 ? 0 : (int)(100 * info.AnalyzedCount / info.AllCount),
                ResultOptimizations = optimizations,
                UserName = task.UserName,
                ObjectPlans = objectPlans,
            };
        }

        private IDictionary<string, SuggestedOptimizationObject> ConvertOptimization(IDictionary<string, SuggestedOptimization> optimizations)
        {
            // Copies each analyzer result into the reported object type under the same key,
            // turning its type codes into an array.
            return optimizations.Select(item => new KeyValuePair<string, SuggestedOptimizationObject>(item.Key, new SuggestedOptimizationObject
            {
                IsNotNullable = item.Value.IsNotNullable,
                DictionarySize = item.Value.DictionarySize,
                DimensionTypes = item.Value.DimensionTypes.ToArray(),
                DistinctValuesSize = item.Value.DistinctValuesSize,
                DistinctValuesCount = item.Value.DistinctValuesCount,
                AverageFieldLength = item.Value.AverageFieldLength
            })).ToDictionary();
        }


        /// <summary>
        /// Groups everything that belongs to one run, so it is swapped as a whole under the lock.
        /// </summary>
        private class TaskEnvironment
        {
            public Task Task { get; set; }
            public CancellationTokenSource CancellationTokenSource { get; set; }
            public StorageOptimizationAnalyzer Analyzer { get; set; }
            public string UserName { get; set; }
        }
    }
}
