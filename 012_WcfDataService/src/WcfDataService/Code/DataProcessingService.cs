/*
 * Answers data requests against a Project: record or metric queries, geometry layers, last object
 * dates, process swimlane, chart and grid data, and R model scripts and generation. Public methods
 * check their arguments, open a log scope through BeginLog and hand the work to reader or
 * calculation classes. Process requests go through GetProcessValues, which wraps a static core
 * function and turns a null result into an empty one. One R provider is built lazily per instance
 * and is also offered to an IServiceContainer when the service provider supplies one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.SpatialTypes;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DataProcessing.R;
using ConnectionInformation = IxbeDor.Insight.DBCore.ConnectionInformation;

namespace WcfDataService.Code
{
	internal sealed partial class DataProcessingService
	{
		public LogWriter Log { get; } = LogWriter.Create(DataProcessingModel.LoggerType);

		public DataProcessingService(IServiceProvider services)
		{
			Services = services;

			var container = Services?.GetService<IServiceContainer>();
			// The callback reads the RProvider property only when the service is resolved, so
			// registering it before RProviderLazy is assigned below is fine, and resolvers get the
			// same lazily built instance this class uses.
			container?.AddService(typeof(RProvider), (serviceContainer, serviceType) => RProvider);

			// The settings manager is looked up only on first use of the provider, so constructing
			// the service does not need ISettingsManager to be registered yet.
			RProviderLazy = Lazy.Create(() => RProvider.Create(Services.GetRequiredService<ISettingsManager>()));
		}

		public IServiceProvider Services { get; }

		private RProvider RProvider => RProviderLazy.Value;

		private Lazy<RProvider> RProviderLazy { get; }

		/// <summary>
		/// Opens a log scope named like "DataProcessingService::GetValues". The parameter text sits
		/// behind a Lazy and is shared by SetParameters and Begin, so it is built at most once and
		/// only if the log asks for it. Callers must dispose the returned value to close the scope.
		/// </summary>
		private DisposableValue BeginLog(
			LogWriter log,
			Func<string> parameters,
			[CallerMemberName] string methodName = null,
			Func<string, string> formatMethodName = null)
		{
			var callerMethodName = FormatCallerMethodName(methodName, formatMethodName);
			var parametersValue = Lazy.Create(parameters);
			log.SetParameters(parametersValue);
			return log.Begin(callerMethodName, parametersValue);
		}

		/// <summary>
		/// Runs a process calculation inside a log scope named after the public caller, because
		/// CallerMemberName fills in, for example, "GetSwimlaneValues". The generic fallback name
		/// is used only when null is passed explicitly. Callers never get null back.
		/// </summary>
		private T GetProcessValues<T>(
			ProcessReaderParameters parameters,
			Project project,
			Func<ProcessReaderParameters, Project, LogWriter, T> values,
			LogWriter log = null,
			[CallerMemberName] string caller = null)
			where T : class, new()
		{
			if (values == null)
				throw new ArgumentNullException(nameof(values));

			using (BeginLog(
				log,
				() => parameters.ToLogString(project),
				caller ?? $"{nameof(GetProcessValues)}<{typeof(T)}>"))
			{
				var result = values(parameters, project, log);
				if (result == null)
					result = new T();

				return result;
			}
		}

		private static TrellisSwimlaneChartData GetSwimlaneValuesCore(ProcessReaderParameters parameters, Project project, LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			// When the chart is calculated in the database, the project is passed straight
			// through. Otherwise instances with their steps are read into memory and combined with
			// the process definition found by ObjectId.
			if (parameters.IsCalculateProcessChartInDatabase())
			{
				return ProcessChartCalculation.CalculateSwimlane(parameters, project, log);
			}

			var reader = new ProcessReader(project, log);
			var values = ReadInstancesWithSteps(reader, parameters);
			var process = project.Processes[parameters.ObjectId];

			return ProcessChartCalculation.CalculateSwimlane(parameters, process, values, log);
		}

		private static TrellisProcessChartData GetProcessChartValuesCore(ProcessReaderParameters parameters, Project project, LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			return ProcessChartCalculation.CalculateProcessChart(parameters, project, log);
		}

		private static ComponentData GetProcessGridValuesCore(ProcessReaderParameters parameters, Project project, LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			var reader = new ProcessReader(project, log);
			var values = reader.GetItems(parameters);

			// The total count is wrapped in a Lazy, so it is read only if the grid calculation
			// asks for it.
			return ProcessChartCalculation.CalculateProcessGrid(parameters, values, Lazy.Create(() => values.TotalCount), log);
		}

		private static IList<ProcessInstanceItem> ReadInstancesWithSteps(ProcessReader reader, ProcessReaderParameters parameters)
		{
			if (reader == null)
				throw new ArgumentNullException(nameof(reader));

			// ToList runs the enumeration inside the stopwatch scope, so the measured time
			// includes reading the rows and not just creating the sequence.
			using (reader.Log.StartStopwatch(nameof(ReadInstancesWithSteps)))
			{
				return reader.GetInstancesWithSteps(parameters).ToList();
			}
		}

		private static string FormatCallerMethodName(
			[CallerMemberName] string methodName = null,
			Func<string, string> format = null)
		{
			// If format is null or returns null, the raw method name is used. For example,
			// "GetLastDate" with no format gives "DataProcessingService::GetLastDate".
			return
				string.Format(format: "{0}::{1}",
					args: new object[] {nameof(DataProcessingService), format?.Invoke(methodName) ?? methodName});
		}

		public DateTime? GetLastDate(Project project, ObjectId objectId, UserFilterValues filters, LogWriter log = null)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			using (BeginLog(
				log,
				() => new LogBuilder()
					.Required("Project", project.SourceId)
					.Required("Connection", project.DeployConnection)
					.Value("ObjectId", objectId)
					.MultiDictionary<UserFilterKey, ItemHashSet<string>, string>("User Filters", filters)
					.ToString()))
			{
				return LastObjectDate.Get(project, objectId, filters, log);
			}
		}

		/// <summary>
		/// Query values for the given reader parameters from a project.
		/// </summary>
		/// <param name="parameters">query parameters</param>
		/// <param name="project">source project</param>
		/// <returns>query results</returns>
		public ResultTable GetValues(ReaderParameters parameters, Project project, LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			if (project == null)
				throw new ArgumentNullException(nameof(project));

			using (BeginLog(
				log,
				() => parameters.ToLogString(project)))
			{
				// Metric readers and record readers share the ObjectResultReader base, so the rest
				// of the method does not depend on which one was chosen.
				var resultReader = parameters.UseMetricReaders
					? new MetricResultReader(Services, log) as ObjectResultReader
					: new RecordResultReader(Services, log);

				var result = resultReader.GetValues(parameters, project, out var totalRowCount);
				// A negative count from the reader, such as -1, is stored as null so that an
				// unknown total is not shown as a number.
				result.TotalRowCount = totalRowCount > -1 ? totalRowCount : (int?) null;

				log.LogResults(result);
				return result;
			}
		}

		public GeometryLayer GetGeoShapeValues(ReaderParameters parameters, Project project, LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			// Geometry is only produced by the metric reader, so record-based parameters are
			// rejected with an ArgumentException.
			if (!parameters.UseMetricReaders)
				throw new ArgumentException($"!{nameof(parameters.UseMetricReaders)}", nameof(parameters));

			using (BeginLog(
				log,
				() => parameters.ToLogString(project)))
			{
				return new MetricResultReader(Services, log).GetGeoShapeValues(parameters, project);
			}
		}

		public TrellisSwimlaneChartData GetSwimlaneValues(
			ProcessReaderParameters parameters,
			Project project,
			LogWriter log = null)
		{
			return GetProcessValues(parameters, project, GetSwimlaneValuesCore, log);
		}

		public TrellisProcessChartData GetProcessChartValues(
			ProcessReaderParameters parameters,
			Project project,
			LogWriter log = null)
		{
			// Both calculations are built first to decide whether any extra queries are needed. If
			// there are no bottlenecks and no metric, only the plain chart data is computed.
			var bottleneckCalculation = new ProcessBottlenecksCalculation(parameters, project, hasTotal: true);
			var metricCalculation = new MetricByProcessChartCalculation(parameters, project, hasTotal: true);

			if (!bottleneckCalculation.HasBottlenecks && !metricCalculation.HasMetric)
				return GetChartData();

			// Without verbose logging the four pieces run concurrently, and a non-critical failure
			// is logged against the component and yields null. With verbose logging they run one
			// after another on this thread, and exceptions propagate.
			if (!log.IsVerboseEnabled())
				return GetResultOrDefault(GetProcessChartValuesAsync(), log, parameters.ComponentName);

			var chartValues = GetChartData();

			var bottleneckResults = CalculateBottlenecks();
			var stepMetricResults = CalculateStepMetrics();
			var transitionMetricResults = CalculateTransitionMetrics();

			return ApplyResults(chartValues, bottleneckResults, stepMetricResults, transitionMetricResults);

			TrellisProcessChartData GetChartData()
			{
				return GetProcessValues(parameters, project, GetProcessChartValuesCore, log);
			}

			ResultTable CalculateBottlenecks()
			{
				// HasSeries is checked separately from HasBottlenecks, so ApplyResults may receive
				// a null bottleneck table even when bottlenecks are applied.
				if (!bottleneckCalculation.HasSeries)
					return null;

				log.Print("/* Calculate Bottlenecks */");
				var readerParameters = bottleneckCalculation.CreateReaderParameters();
				return GetValues(readerParameters, project, log);
			}

			ResultTable CalculateStepMetrics()
			{
				if (!metricCalculation.HasMetric)
					return null;

				log.Print("/* Calculate metric by process step */");
				var readerParameters = metricCalculation.CreateProcessStepReaderParameters();
				return GetValues(readerParameters, project, log);
			}

			ResultTable CalculateTransitionMetrics()
			{
				if (!metricCalculation.HasMetric)
					return null;

				log.Print("/* Calculate metric by process transition */");
				var readerParameters = metricCalculation.CreateProcessTransitionReaderParameters();
				return GetValues(readerParameters, project, log);
			}

			async Task<TrellisProcessChartData> GetProcessChartValuesAsync()
			{
				// All four tasks start before the first await, so the chart and the up to three
				// queries overlap. ConfigureAwait(false) lets the continuations resume without the
				// captured context.
				var chartData = Task.Run(() => GetChartData())
					.ConfigureAwait(false);
				var bottleneckValues = Task.Run(() => CalculateBottlenecks())
					.ConfigureAwait(false);
				var stepMetricValues = Task.Run(() => CalculateStepMetrics())
					.ConfigureAwait(false);
				var transitionMetricValues = Task.Run(() => CalculateTransitionMetrics())
					.ConfigureAwait(false);

				return ApplyResults(
					await chartData, await bottleneckValues, await stepMetricValues, await transitionMetricValues);
			}

			TrellisProcessChartData ApplyResults(
				TrellisProcessChartData data,
				ResultTable bottlenecks,
				ResultTable stepMetricValues,
				ResultTable transitionMetricValues)
			{
				// Apply bottlenecks
				if (bottleneckCalculation.HasBottlenecks)
				{
					// Bottlenecks are applied before metric results, so the metric step works on
					// the chart that already carries them.
					data = bottleneckCalculation.ApplyBottlenecks(data, bottlenecks, log);
				}

				// Apply metric results
				if (metricCalculation.HasMetric && stepMetricValues != null && transitionMetricValues != null)
				{
					data = metricCalculation.ApplyMetricResults(data, stepMetricValues, transitionMetricValues, log);
				}

				return data;
			}
		}

		/// <summary>
		/// Blocks until the task finishes. Critical exceptions are not caught and propagate. Any
		/// other exception is logged with the component, and the given default, null for reference
		/// types unless supplied, is returned.
		/// </summary>
		private static T GetResultOrDefault<T>(Task<T> task, LogWriter log, object component = null, T @default = default)
		{
			try
			{
				return task.GetResultAndUnwrapException();
			}
			catch (Exception e) when (!CriticalExceptions.IsCriticalException(e))
			{
				log.PrintComponentException(e, component);
			}

			return @default;
		}

		public ComponentData GetProcessGridValues(
			ProcessReaderParameters parameters,
			Project project,
			LogWriter log = null)
		{
			return GetProcessValues(parameters, project, GetProcessGridValuesCore, log);
		}

		public string GetRModelScript(Project project, Guid modelId, DateTimeRange dateTimeRange)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			var rModelDocument = project.RModels[modelId, null];
			return RProvider.BuildRModelScript(project, rModelDocument, dateTimeRange);
		}

		public void GenerateRModel(Project project, IDocumentStorage storage, Guid modelId, DateTimeRange dateTimeRange, User user)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			if (user == null)
				throw new ArgumentNullException(nameof(user));

			// One timestamp is used both for the generation call and for LastGenerationTime, so
			// the stored time matches what the provider received. The document is saved only after
			// generation returns.
			var now = DateTime.Now;

			var rModelDocument = project.RModels[modelId, null];
			// Generation logs to this service's own Log and not to a caller-supplied writer.
			RProvider.GenerateRModel(project, rModelDocument, dateTimeRange, now, user.Name, this.Log);

			rModelDocument.LastGenerationTime = now;
			storage.SaveDocument(rModelDocument, user);
		}
	}
}
