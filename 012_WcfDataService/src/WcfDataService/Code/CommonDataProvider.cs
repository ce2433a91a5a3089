/*
 * Serves component data requests (record dimensions, process charts, swimlanes, grids, aging
 * charts, time and period drivers, maps) by resolving a session and project and handing the
 * request to a calculation provider. The token-based instance methods all funnel through
 * GetDataCore, which turns non-critical failures into an empty result whose statistics carry the
 * error. Process requests first load the documents their filters refer to. The static overloads
 * take a stored project and component instead, fill the request from the component and reach the
 * same private getters. Those getters reach the providers through the WebServiceProvider.Instance
 * singleton and record a test case with timing when one is saved.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using TypeUtils = IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataService.Code.TestProject;
using IxbeDor.Insight.InsightDataBaseManager;
using log4net;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code
{
    /// <summary>
    /// Owns one DataProvider, ProcessProvider and GeoProvider built over the same
    /// WebServiceProvider. The static methods use the instance held by WebServiceProvider.Instance,
    /// so that instance's providers do the work for every static path.
    /// </summary>
    internal class CommonDataProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CommonDataProvider));

        /// <summary>
        /// ServiceProvider is assigned before the three providers are built because they are
        /// constructed from that property; reversing the order would hand them null.
        /// </summary>
        public CommonDataProvider(WebServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
            DataProvider = new DataProvider(ServiceProvider);
            ProcessProvider = new ProcessProvider(ServiceProvider);
            GeoProvider = new GeoProvider(ServiceProvider);
        }

        public WebServiceProvider ServiceProvider { get; }

        public DataProvider DataProvider { get; }

        public ProcessProvider ProcessProvider { get; }

        public GeoProvider GeoProvider { get; }

        /// <summary>
        /// Builds a record request for one dimension of a record over an unbounded time range, so
        /// the values cover all dates, then runs it like any other component request.
        /// </summary>
        internal ComponentData GetComponentData(ComponentToken token, RecordDimensionConfiguration configuration)
        {
            var componentDefinition = new BaseDataDefinition
            {
                TimeSettings = new TimeSettings
                {
                    Interval = TypeUtils.DateTimeInterval.Infinity(),
                    ChartDateType = EChartDateType.InfinityDate
                },
                DisplayAllRecordsOnLatestLevel = false,
            };
            // A fresh component id is generated per call, so this request never matches an
            // existing component's id.
            var request = new DataRequestConfiguration
            {
                ComponentDefinition = componentDefinition,
                ComponentId = Guid.NewGuid(),
                ComponentType = EComponentType.Record,
                PageSize = 0
            };

            // The dimension is found by matching DimensionId against the record's item ids, and it
            // decides which kind of series is built.
            var dimension = configuration.Record.Items.FirstOrDefault(item => item.Id == configuration.DimensionId);

            // With a translation table, values are drilled down by the dimension and labelled from
            // the table's "Name" attribute. Without one, a record series reads the field at the
            // DimensionId path and record display is turned off.
            if (dimension.TranslationTable != null)
            {
                componentDefinition.DrillDowns = new List<BaseDrillDown>
                {
                    new DimensionDrillDown
                    {
                        ChartDimensionId = "Dimension1",
                        DimensionId = configuration.DimensionId,
                    },
                };
                componentDefinition.Series.Add(new TTSeries
                {
                    SeriesId = Guid.NewGuid(),
                    TTAttributeName = "Name",
                    TranslationTable = dimension.TranslationTable,
                });
            }
            else
            {
                componentDefinition.Series.Add(new RecordSeries
                {
                    FieldPath = configuration.DimensionId,
                    SeriesId = Guid.NewGuid(),
                    Record = new DocumentReference<RecordDocument>(configuration.Record),
                });

                request.DisplayRecords = false;
            }

            // Either branch adds exactly one series, so the request ends up with one filter keyed
            // by that series' id.
            request.SeriesFilters = componentDefinition.Series.Select(s => new SeriesFilter(s.SeriesId)).ToList();

            // The lambda captures the request built above; GetDataCore supplies the session
            // documents and project when it calls it.
            return GetDataCore(token, request.ComponentId, "component data",
                (sessionDocuments, project) => GetData(sessionDocuments, project, request),
                request.IsLoggingEnabled(),
                data => data?.CalculationStatistics);
        }

        /// <summary>
        /// Uses the caller's request unchanged, so its ComponentId and logging flag drive the log
        /// lines and the error handling.
        /// </summary>
        internal ComponentData GetComponentData(ComponentToken token, DataRequestConfiguration dataRequestConfiguration)
        {
            return GetDataCore(token, dataRequestConfiguration.ComponentId, "component data",
                (sessionDocuments, project) => GetData(sessionDocuments, project, dataRequestConfiguration),
                dataRequestConfiguration.IsLoggingEnabled(),
                data => data?.CalculationStatistics);
        }

        /// <summary>
        /// Loads the documents referenced by the advanced expression, swimlane groups and process filters.
        /// It should be used before any call of "process" services class methods.
        /// </summary>
        private void FillProcessConfigurationReferences(ComponentToken token, ProcessConfiguration configuration)
        {
            // The expression is walked to collect every document reference in it, and each
            // reference is loaded by id and name with no type restriction.
            if (configuration.FilterOptions.AdvancedExpression != null)
            {
                var advancedReferences = DocumentReferenceStatementVisitor.AcceptStatement(configuration.FilterOptions.AdvancedExpression, "", "")
                    .Select(r => r.Reference);
                foreach (var reference in advancedReferences)
                {
                    DocumentBase document;
                    // The return value of TryLoadDocument is not checked; whatever the out
                    // parameter holds is stored on the reference.
                    ServiceProvider.DocumentProvider.TryLoadDocument(token, reference.Id, reference.Name, new string[0], out document);
                    reference.Document = document;
                }
            }

            if (configuration.FilterOptions.SwimlaneGroups != null)
            {
                foreach (var swimlaneGroup in configuration.FilterOptions.SwimlaneGroups)
                {
                    DocumentBase document;
                    // Only documents of type "SwimlaneGroup" are asked for. The cast goes through
                    // object, so a non-null document of another type would throw here.
                    ServiceProvider.DocumentProvider.TryLoadDocument(token, swimlaneGroup.Id, swimlaneGroup.Name, new[] { "SwimlaneGroup" }, out document);
                    swimlaneGroup.Document = (SwimlaneGroup)(object)document;
                }
            }

            if (configuration.FilterOptions.ProcessFilters != null)
            {
                foreach (var filter in configuration.FilterOptions.ProcessFilters)
                {
                    DocumentBase document;
                    // Filters are loaded the same way as swimlane groups, restricted to
                    // "ProcessFilterDefinition" documents.
                    ServiceProvider.DocumentProvider.TryLoadDocument(token, filter.Id, filter.Name,
                        new[] { "ProcessFilterDefinition" }, out document);
                    filter.Document = (ProcessFilterDefinition)(object)document;
                }
            }
        }

        internal SwimlaneChartData GetSwimlaneData(ComponentToken token, ProcessConfiguration configuration)
        {
            // References are loaded before GetDataCore and outside its try blocks, so a failed
            // load or cast here reaches the caller as an exception, not as empty data.
            FillProcessConfigurationReferences(token, configuration);
            return GetDataCore(token, configuration.ComponentId, "swimlane data",
                (sessionDocuments, project) => GetSwimlaneData(sessionDocuments, project, configuration),
                configuration.IsLoggingEnabled(),
                data => data?.CalculationStatistics);
        }

        internal TrellisSwimlaneChartData GetTrellisSwimlaneData(ComponentToken token, ProcessConfiguration configuration)
        {
            FillProcessConfigurationReferences(token, configuration);
            return GetDataCore(token, configuration.ComponentId, "trellis swimlane data",
                (sessionDocuments, project) => GetTrellisSwimlaneData(sessionDocuments, project, configuration),
                configuration.IsLoggingEnabled(),
                data => data?.CalculationStatistics);
        }

        internal ProcessChartData GetProcessChartData(ComponentToken token, ProcessConfiguration configuration)
        {
            FillProcessConfigurationReferences(token, configuration);
            return GetDataCore(token, configuration.ComponentId, "process chart data",
                (sessionDocuments, project) => GetProcessChartData(sessionDocuments, project, configuration),
                configuration.IsLoggingEnabled(),
                data => data?.CalculationStatistics);
        }

        internal TrellisProcessChartData GetTrellisProcessChartData(ComponentToken token, ProcessConfiguration configuration)
        {
            FillProcessConfigurationReferences(token, configuration);
            return GetDataCore(token, configuration.ComponentId, "trellis process chart data",
                (sessionDocuments, project) => GetTrellisProcessChartData(sessionDocuments, project, configuration),
                configuration.IsLoggingEnabled(),
                data => data?.CalculationStatistics);
        }

        internal ComponentData GetProcessGridData(ComponentToken token, ProcessConfiguration configuration)
        {
            FillProcessConfigurationReferences(token, configuration);
            return GetDataCore(token, configuration.ComponentId, "process grid data",
                (sessionDocuments, project) => GetProcessGridData(sessionDocuments, project, configuration),
                configuration.IsLoggingEnabled(),
                data => data?.CalculationStatistics);
        }

        internal ComponentData GetProcessAgingChartData(ComponentToken token, ProcessConfiguration configuration)
        {
            FillProcessConfigurationReferences(token, configuration);
            return GetDataCore(token, configuration.ComponentId, "process aging chart data",
                (sessionDocuments, project) => GetProcessAgingChartData(sessionDocuments, project, configuration),
                configuration.IsLoggingEnabled(),
                data => data?.CalculationStatistics);
        }

        /// <summary>
        /// No references are loaded and no test case is recorded; the time data provider is called
        /// directly inside GetDataCore.
        /// </summary>
        internal ComponentData GetTimeDriverData(ComponentToken token, DataRequestConfiguration configuration)
        {
            return GetDataCore(token, configuration.ComponentId, "time driver data",
                (sessionDocuments, project) => DataProvider.TimeDataProvider.GetTimeDriverData(sessionDocuments, project, configuration),
                configuration.IsLoggingEnabled(),
                data => data?.CalculationStatistics);
        }

        /// <summary>
        /// No component id is logged and buffered logging is off. UseCalendarYear counts as false
        /// when MainTimeSettings is null.
        /// </summary>
        internal ComponentData GetPeriodDriverData(ComponentToken token, PeriodDriverRequestConfigurations configuration)
        {
            return GetDataCore(token, null, "period driver data",
                (sessionDocuments, project) => DataProvider.TimeDataProvider.GetPeriodDriverData(sessionDocuments, project, configuration.Items,
                    configuration.MainTimeSettings != null && configuration.MainTimeSettings.UseCalendarYear),
                false,
                data => data?.CalculationStatistics);
        }

        /// <summary>
        /// The interval the time settings stand for now, for the token's user and project.
        /// </summary>
        internal TypeUtils.DateTimeInterval GetDateTimeInterval(ComponentToken token, TimeSettings settings)
        {
            // Not wrapped in GetDataCore, so a session or project lookup failure reaches the
            // caller as an exception.
            var sessionDocuments = ServiceProvider.LoginService.GetSessionDocuments(token.SessionId);
            var project = ServiceProvider.GetProject(token.ProjectId, token.SessionId);
            return ComponentTimeCalculatorCached.Instance.GetInterval(sessionDocuments, project, settings, null, null);
        }

        internal MapData GetMapData(ComponentToken token, MapParameter mapParameter)
        {
            // When the shape request has no series, or its first series has no metric, the shape
            // configuration is dropped before calculation. The count test runs first, so Series[0]
            // is read only when it exists.
            if (mapParameter.ShapeRequestConfiguration.ComponentDefinition.Series.Count == 0 ||
                ((MetricSeries)(object)mapParameter.ShapeRequestConfiguration.ComponentDefinition.Series[0]).Metric == null)
            {
                mapParameter.ShapeRequestConfiguration = null;
            }

            return GetDataCore(token, mapParameter.ComponentId, "map data",
                    (sessionDocuments, project) => GetMapData(sessionDocuments, project, mapParameter),
                    mapParameter.IsLoggingEnabled(),
                    data => data?.CalculationStatistics);
        }

        /// <summary>
        /// Runs in two phases: resolving the session and project, then calling the getter. Each
        /// phase rethrows critical exceptions and otherwise returns a new TData, which is why TData
        /// needs a parameterless constructor. The statistics selector picks the
        /// CalculationStatistics object on that empty result where an error can be recorded.
        /// </summary>
        private TData GetDataCore<TData>(ComponentToken token, Guid? componentId, string dataType, Func<SessionDocuments, Project, TData> getter,
            bool isLoggingEnabled = false, Func<TData, CalculationStatistics> statistics = null) where TData : new()
        {
            // Checked before either try block, so a null getter always surfaces as
            // ArgumentNullException.
            if (getter == null)
            {
                throw new ArgumentNullException(nameof(getter));
            }

            SessionDocuments sessionDocuments;
            Project project;
            try
            {
                Logger.DebugFormat("Getting {0}... Component token: {1}; component id: {2}.", dataType, token, componentId);
                sessionDocuments = ServiceProvider.LoginService.GetSessionDocuments(token.SessionId);
                project = ServiceProvider.GetProject(token.ProjectId, token.SessionId);
            }
            catch (UnknownSessionException ex)
            {
                Logger.Error("Could not get data.", ex);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not get data.", ex);
                // For other lookup failures, critical exceptions are rethrown and the rest give an
                // empty result.
                if (CriticalExceptions.IsCriticalException(ex))
                {
                    throw;
                }

                // When the selector yields statistics for the empty result, IsErrorOccurred is set
                // so the caller can tell it from a real empty answer. If the selector is null or
                // returns null, the empty result carries no flag.
                var data1 = new TData();
                var statistics1 = statistics?.Invoke(data1);
                if (statistics1 != null)
                {
                    statistics1.IsErrorOccurred = true;
                }

                return data1;
            }

            try
            {
                return getter(sessionDocuments, project);
            }
            catch (Exception ex)
            {
                // Failures in the calculation itself go through a LogWriter rather than the class
                // logger; whether it buffers follows the request's logging flag.
                var writer = LogWriter.Create(DataProcessingModel.LoggerType, true).WithBuffer(isLoggingEnabled);
                writer.PrintComponentException(ex, componentId, true);
                if (CriticalExceptions.IsCriticalException(ex))
                {
                    throw;
                }

                var emptyData = new TData();
                var emptyStatistics = statistics?.Invoke(emptyData);
                if (emptyStatistics != null)
                {
                    // The writer is applied to the empty result's statistics, so the failure
                    // travels back in the response instead of as an exception.
                    writer.ApplyTo(emptyStatistics);
                }

                return emptyData;
            }
        }

        /// <summary>
        /// Resolves the session's documents through the singleton's login service and then takes
        /// the SessionDocuments path.
        /// </summary>
        internal static ComponentData GetData(Session session, ProjectStorageHolder project, DataRequestConfiguration request, Component component, LoginDataMap customUserProperties = null)
        {
            var sessionDocuments = WebServiceProvider.Instance.LoginService.GetSessionDocuments(session);
            return GetData(sessionDocuments, project, request, component, customUserProperties);
        }

        internal static ComponentData GetData(SessionDocuments sessionDocuments, ProjectStorageHolder projectHolder, DataRequestConfiguration request, Component component, LoginDataMap customUserProperties = null)
        {
            // FillPropertiesFromComponent changes the caller's request object in place before the
            // project is built from the holder.
            request.FillPropertiesFromComponent(component);
            var project = WebServiceProvider.CreateProject(projectHolder);
            return GetData(sessionDocuments, project, request, customUserProperties);
        }

        internal static SwimlaneChartData GetSwimlaneData(SessionDocuments sessionDocuments, ProjectStorageHolder projectHolder, ProcessComponent component, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            configuration.FillPropertiesFromComponent(component);
            var project = WebServiceProvider.CreateProject(projectHolder);
            return GetSwimlaneData(sessionDocuments, project, configuration, userProperties);
        }

        internal static ProcessChartData GetProcessChartData(SessionDocuments sessionDocuments, ProjectStorageHolder projectHolder, ProcessComponent component, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            configuration.FillPropertiesFromComponent(component);
            var project = WebServiceProvider.CreateProject(projectHolder);
            return GetProcessChartData(sessionDocuments, project, configuration, userProperties);
        }

        /// <summary>
        /// Despite its name, the first parameter is a Session; it is turned into SessionDocuments
        /// before delegating.
        /// </summary>
        internal static ComponentData GetProcessGridData(Session sessionDocuments, ProjectStorageHolder project, ProcessComponent component, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            var container = WebServiceProvider.Instance.LoginService.GetSessionDocuments(sessionDocuments);
            return GetProcessGridData(container, project, component, configuration, userProperties);
        }

        internal static ComponentData GetProcessGridData(SessionDocuments sessionDocuments, ProjectStorageHolder projectHolder, ProcessComponent component, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            configuration.FillPropertiesFromComponent(component);
            var project = WebServiceProvider.CreateProject(projectHolder);

            // A token is built from the session and project ids so that the instance's reference
            // loader can run. Unlike the swimlane and chart overloads above, this one loads the
            // referenced documents itself.
            var componentToken = new ComponentToken(sessionDocuments.Session.Id, projectHolder.Project.ProjectId);
            WebServiceProvider.Instance.CommonDataProvider.FillProcessConfigurationReferences(componentToken, configuration);
            return GetProcessGridData(sessionDocuments, project, configuration, userProperties);
        }

        /// <summary>
        /// Shared by the token path and the static path. The test case is started before the
        /// calculation and given its response after, so a throwing calculation leaves it without a
        /// response.
        /// </summary>
        private static ComponentData GetData(SessionDocuments sessionDocuments, Project project, DataRequestConfiguration request, LoginDataMap customUserProperties = null)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // sessionDocuments may be null here; BeginCall then receives a null session.
            var testCaseCall = BeginCall(sessionDocuments?.Session, project, TestCaseSource.RecordGetData, request, customUserProperties);
            var data = WebServiceProvider.Instance.CommonDataProvider.DataProvider.GetData(sessionDocuments, project, request, customUserProperties);
            testCaseCall.SetResponse(data);
            return data;
        }

        private static SwimlaneChartData GetSwimlaneData(SessionDocuments sessionDocuments,
            Project project, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Same pattern as GetData: record the request, calculate through the singleton's
            // ProcessProvider, then attach the timed response.
            var testCaseCall = BeginCall(sessionDocuments?.Session, project, TestCaseSource.ProcessSwimlane, configuration, userProperties);
            var data = WebServiceProvider.Instance.CommonDataProvider.ProcessProvider.CalculateSwimlane(sessionDocuments, project, configuration, userProperties);
            testCaseCall.SetResponse(data);
            return data;
        }

        private static TrellisSwimlaneChartData GetTrellisSwimlaneData(SessionDocuments sessionDocuments,
            Project project, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            var testCaseCall = BeginCall(sessionDocuments?.Session, project, TestCaseSource.ProcessTrellisSwimlane, configuration, userProperties);
            var data = WebServiceProvider.Instance.CommonDataProvider.ProcessProvider.CalculateTrellisSwimlane(sessionDocuments, project, configuration, userProperties);
            testCaseCall.SetResponse(data);
            return data;
        }

        private static ProcessChartData GetProcessChartData(SessionDocuments sessionDocuments,
            Project project, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            var testCaseCall = BeginCall(sessionDocuments?.Session, project, TestCaseSource.ProcessChart, configuration, userProperties);
            var data = WebServiceProvider.Instance.CommonDataProvider.ProcessProvider.CalculateProcessChart(sessionDocuments, project, configuration, userProperties);
            testCaseCall.SetResponse(data);
            return data;
        }

        private static TrellisProcessChartData GetTrellisProcessChartData(SessionDocuments sessionDocuments,
            Project project, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            var testCaseCall = BeginCall(sessionDocuments?.Session, project, TestCaseSource.ProcessTrellisChart, configuration, userProperties);
            var data = WebServiceProvider.Instance.CommonDataProvider.ProcessProvider.CalculateTrellisProcessChart(sessionDocuments, project, configuration, userProperties);
            testCaseCall.SetResponse(data);
            return data;
        }

        private static ComponentData GetProcessGridData(SessionDocuments sessionDocuments,
            Project project, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            var testCaseCall = BeginCall(sessionDocuments?.Session, project, TestCaseSource.ProcessGrid, configuration, userProperties);
            var data = WebServiceProvider.Instance.CommonDataProvider.ProcessProvider.CalculateProcessGrid(sessionDocuments, project, configuration, userProperties);
            testCaseCall.SetResponse(data);
            return data;
        }

        /// <summary>
        /// No test case is recorded: TestCaseSource has no aging chart and a test run replays none.
        /// </summary>
        private static ComponentData GetProcessAgingChartData(SessionDocuments sessionDocuments,
            Project project, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Returns the provider's result directly, with no TestCaseCall wrapped around it.
            return WebServiceProvider.Instance.CommonDataProvider.ProcessProvider.GetAgingChartData(sessionDocuments, project, configuration, userProperties);
        }

        private static MapData GetMapData(SessionDocuments sessionDocuments,
            Project project, MapParameter parameter, LoginDataMap customUserProperties = null)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            // The map parameter may already have had its shape configuration cleared by the
            // token-based GetMapData.
            var testCaseCall = BeginCall(sessionDocuments?.Session, project, TestCaseSource.MapGetMapData, parameter, customUserProperties);
            var data = WebServiceProvider.Instance.CommonDataProvider.GeoProvider.GetMap(sessionDocuments, project, parameter, customUserProperties);
            testCaseCall.SetResponse(data);
            return data;
        }

        /// <summary>
        /// Saves the request as a test case and starts timing. When SaveTestCase returns null, a
        /// default TestCaseCall is returned whose TestCase and Stopwatch are both null, and
        /// SetResponse on it does nothing.
        /// </summary>
        private static TestCaseCall BeginCall(Session session, Project project, TestCaseSource source,
            IDataProcessingRequest request, LoginDataMap customUserProperties)
        {
            var testCase = TestProjectService.SaveTestCase(session, project, source, request, customUserProperties, null);
            if (testCase == null)
            {
                return default(TestCaseCall);
            }

            return new TestCaseCall(testCase);
        }

        /// <summary>
        /// Being a struct, its default value is usable, so callers can always call SetResponse
        /// without checking whether a test case was saved.
        /// </summary>
        private struct TestCaseCall
        {
            public TestCaseCall(TestCase testCase)
            {
                TestCase = testCase ?? throw new ArgumentNullException(nameof(testCase));
                // The stopwatch starts after the test case is saved, so the recorded time covers
                // the calculation, not the saving.
                Stopwatch = Stopwatch.StartNew();
            }

            private TestCase TestCase { get; }

            private Stopwatch Stopwatch { get; }

            /// <summary>
            /// Does nothing when the response is null or when no test case was saved. Otherwise it
            /// stops the timer, writes the elapsed time into the response's TotalCalculationTime
            /// and stores the response on the test case. For example, a calculation taking 1.2 s is
            /// recorded with TotalCalculationTime of 1.2 s.
            /// </summary>
            public void SetResponse(IDataProcessingResponse response)
            {
                if (response != null && TestCase != null && Stopwatch != null)
                {
                    Stopwatch.Stop();
                    response.CalculationStatistics.TotalCalculationTime = Stopwatch.Elapsed;
                    TestCase.Response = response;
                }
            }
        }
    }
}
