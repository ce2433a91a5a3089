/*
 * Runs a forward, fixed-step simulation of one process and returns per-step metrics, or reads the
 * current per-step throughput figures without simulating. The constructor resolves reader
 * parameters for the referenced process and builds its graph. Simulate computes the time windows
 * and creates per-step state from throughputs, transition probabilities, manual adjustments and
 * seeding instances, in that order. It then advances time tick by tick, saves every instance
 * built, and reads metrics over the same open connection. SimulationParameters is shared state:
 * GetSimulationParameters must assign it before the fill and initialize methods run, because they
 * all read it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.Process;
using IxbeDor.Insight.DataProcessing;                                           
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.StateEngine.ProcessScheduler;
using WcfDataService.Code.InsightService;
using DataDefs = IxbeDor.Insight.DataDefs;

namespace WcfDataService.Code.ProcessSimulation
{
    internal class ProcessSimulationEngine
    {
        /// <summary>
        /// Builds the configuration with a DateRange chart type and an unbounded interval, so the
        /// parameter builder does not narrow the time range. The process used afterwards is looked
        /// up by the ObjectId the builder resolved into Parameters, not taken from the reference
        /// argument.
        /// </summary>
        internal ProcessSimulationEngine(Project project, SessionDocuments sessionDocuments, DocumentReference<DataDefs.Process.Process> process)
        {
            var configuration = new DataDefs.DataService.RequestConfigurations.ProcessConfiguration
            {
                Process = process,
                ComponentDefinition = new DataDefs.Components.BaseDataDefinition
                {
                    TimeSettings = new DataDefs.Components.TimeSettings
                    {
                        ChartDateType = DataDefs.Components.EChartDateType.DateRange,
                        Interval = DateTimeInterval.Infinity()
                    }
                }
            };

            var paramBuilder = new ReaderParametersBuilder(sessionDocuments, project, sessionDocuments.Session.User.UserProperties, true);
            Parameters = paramBuilder.GetProcessReaderParameters(configuration);
            ProcessReader.ModifyParameters(Parameters);

            Project = project;
            Process = project.Processes[Parameters.ObjectId];
            ProcessGraph = ProcessGraph.Create(Process);

            Log = paramBuilder.Log;
        }

        private Project Project { get; set; }

        private DataDefs.Process.Process Process { get; set; }

        private ProcessGraph ProcessGraph { get; set; }

        private ProcessReaderParameters Parameters { get; set; }

        /// <summary>
        /// Stays null until Simulate or GetSimulationData assigns it; every helper below that reads
        /// it depends on that assignment.
        /// </summary>
        private ProcessSimulationParameters SimulationParameters { get; set; }

        private LogWriter Log { get; set; }

        /// <summary>
        /// Keeps a fixed order of phases: parameters, initialization, the tick loop, saving, then
        /// the metrics read. Each phase is timed separately, and the timings are logged only when
        /// the whole run succeeds.
        /// </summary>
        public DataDefs.DataService.Process.ProcessSimulationData Simulate(DataDefs.DataService.ProcessSimulationConfiguration configuration)
        {
            using (Log.StartStopwatch("Process simulation."))
            {
                Stopwatch paramsStopWatch = Stopwatch.StartNew();

                var reader = new ProcessSimulationReader(Project, Log);

                SimulationParameters = GetSimulationParameters(reader, configuration, true);

                Log.Print("/* Simulation parameters:{0}{1} */", Environment.NewLine, SimulationParameters.ToLogString());

                Log.Print("/* Process parameters:{0}{1} */", Environment.NewLine, Parameters.ToLogString(Project));

                Dictionary<int, ProcessStepSimulationData> processSimulationData;
                // The returned list starts with the seeding instances; RunSimulation appends every
                // instance that start steps create, so afterwards it holds everything to be saved.
                var allInstanecs = InitializeSimulation(reader, out processSimulationData);
                paramsStopWatch.Stop();

                Stopwatch simulationStopWatch = Stopwatch.StartNew();
                RunSimulation(processSimulationData, allInstanecs);
                simulationStopWatch.Stop();

                // A single connection serves the save, the metrics read and the dropping of
                // temporary tables, because the metrics read takes saveResult and may depend on
                // what the save produced on that connection.
                using (var conn = ConnectionManager.GetDBConnection(Parameters.SourceId.DeployInformation()))
                {
                    ConnectionManager.OpenConnection(conn, Parameters.SourceId.DeployInformation());

                    var savingStopwatch = Stopwatch.StartNew();
                    var saver = new ProcessSimulationSaver(Process, Parameters.SourceId.DeployInformation(), Log);
                    // The saver receives the inverse of SaveIntoDb. When SaveIntoDb is false, the
                    // temporary tables described by saveResult are dropped below, and only after
                    // the metrics have been read.
                    var saveResult = saver.Save(allInstanecs, !configuration.SaveIntoDb, SimulationParameters.ApplyTolerance, conn);

                    savingStopwatch.Stop();

                    Stopwatch resultsStopWatch = Stopwatch.StartNew();

                    var result = new DataDefs.DataService.Process.ProcessSimulationData();
                    result.SimulationTime = SimulationParameters.SimulationInterval.From;
                    result.MetricItems = reader.ReadSimulationMetrics(Parameters, SimulationParameters, saveResult, conn);

                    resultsStopWatch.Stop();

                    if (!configuration.SaveIntoDb)
                        saver.DropTemporaryTables(saveResult, conn);

                    Log.PrintOperationTime(paramsStopWatch, "Initialize simulation parameters.");

                    Log.PrintOperationTime(simulationStopWatch, "Simulation.");
                    Log.PrintOperationTime(savingStopwatch, "Saving results.");

                    Log.PrintOperationTime(resultsStopWatch, "Calculating results.");

                    return result;
                }
            }
        }


        /// <summary>
        /// Order matters here. The throughput and probability fills are the only steps that create
        /// per-step entries. Manual adjustments and seeding therefore reach only steps that already
        /// have an entry; anything aimed at other steps is ignored. Exceptions are logged and
        /// rethrown with their original stack.
        /// </summary>
        private List<ProcessInstanceBuilder> InitializeSimulation(ProcessSimulationReader reader, out Dictionary<int, ProcessStepSimulationData> processSimulationData)
        {
            processSimulationData = new Dictionary<int, ProcessStepSimulationData>();
            try
            {
                FillThroughputItems(processSimulationData, reader);
                FillTranslationProabilities(processSimulationData, reader);
                InitializeManualAdjustments(processSimulationData);

                return InitializeSeedingValues(processSimulationData, reader);
            }
            catch (Exception ex)
            {
                Log.PrintException(ex, "Error while run simulation.");
                throw;
            }
        }

        /// <summary>
        /// Worked example with currentTime 10:37:25 on day D: startTime is 10:38:00 and the hour
        /// start is 10:00. With ForwardSimulationPeriod 2, endTime is 10:38 on D+2, or 00:00 on D+3
        /// when RoundToMidnight is set. HistoryInterval ends at 10:00 on D, and CurrentInterval
        /// covers 09:37:25 to 10:37:25.
        /// </summary>
        private ProcessSimulationParameters GetSimulationParameters(ProcessSimulationReader reader, DataDefs.DataService.ProcessSimulationConfiguration configuration, bool simulate)
        {
            const int eventStepSeconds = 60;

            // The reader's last modification time takes priority, so all windows are anchored to
            // the data rather than the clock whenever that time is present.
            var currentTime = reader.GetLastModificationTime(Parameters) ?? DateTime.Now;

            var startTime = GetSimulationStartTime(currentTime, eventStepSeconds);

            // This is the hour start of startTime, not of currentTime. The two differ when the
            // start rolls over, as with 10:59:30 giving a start of 11:00:00 and an hour start of
            // 11:00.
            var currentIntervalStart = TimeIntervalUtils.HourStart(startTime);
            var endTime = startTime.AddDays(Process.ForwardSimulationPeriod);
            // Truncates to midnight and adds a day, so any end time moves to the following
            // midnight. An end time already exactly at midnight still moves a full day forward.
            if (Process.RoundToMidnight)
                endTime = endTime.Subtract(endTime.TimeOfDay).AddDays(1);

            var parameters = new ProcessSimulationParameters
            {
                HistoryInterval = new DateTimeInterval(currentIntervalStart.AddDays(-Process.HistorySimulationPeriod), currentIntervalStart),
                SimulationInterval = new DateTimeInterval(startTime, endTime),
                CurrentInterval = new DateTimeInterval(currentTime.AddHours(-1), currentTime),

                ApplyTolerance = configuration.ApplyTolerance,
                EventStepSeconds = eventStepSeconds,
                MetricBreakdown = ETimeInterval.Hour1,
                NotComplitedInterval = configuration.NotComplitedInterval,
                StepAdjustments = configuration.StepsConfigurations ?? new Dictionary<int, ProcessSimulationStepConfiguration>(),
                Simulate = simulate
            };

            // The start of the metric history is aligned to an hour boundary under the project
            // calendar, matching MetricBreakdown, while its end is the exact currentTime.
            parameters.HistoryMetricInterval = new DateTimeInterval(
                currentTime.AddDays(-Process.HistoryMetricPeriod).IntervalStart(parameters.MetricBreakdown, Parameters.Calendar), currentTime);

            return parameters;
        }

        /// <summary>
        /// Floors currentTime to a multiple of eventStepSeconds within its hour, then adds one
        /// step, so the result always lies after currentTime. For 10:37:25: 2245 seconds gives
        /// sequence 37, so 10:37:00 plus 60 is 10:38:00. An exact 10:37:00 also gives 10:38:00.
        /// </summary>
        private DateTime GetSimulationStartTime(DateTime currentTime, int eventStepSeconds)
        {
            var truncated = TimeIntervalUtils.HourStart(currentTime);

            var secondsFromHourStart = currentTime.Minute*60 + currentTime.Second;

            var sequenceNumber = secondsFromHourStart/eventStepSeconds;

            return truncated.AddSeconds(sequenceNumber*eventStepSeconds).AddSeconds(eventStepSeconds);
        }

        /// <summary>
        /// The simulation interval's end is exclusive. When a tick crosses into a new hour, every
        /// step's fractional accumulator is reset and time snaps to the hour start. With 60-second
        /// steps the snap changes nothing; it only corrects drift for step sizes that do not divide
        /// 3600.
        /// </summary>
        private void RunSimulation(Dictionary<int, ProcessStepSimulationData> processSimulationData, List<ProcessInstanceBuilder> allInstanecs)
        {
            var eventTime = SimulationParameters.SimulationInterval.From;
            while (eventTime < SimulationParameters.SimulationInterval.To)
            {
                ProcessEvents(eventTime, processSimulationData, allInstanecs);

                var hour = eventTime.Hour;

                eventTime = eventTime.AddSeconds(SimulationParameters.EventStepSeconds);

                if (hour != eventTime.Hour)
                {
                    processSimulationData.ForEach(data => data.Value.StartNewHour());

                    eventTime = TimeIntervalUtils.HourStart(eventTime);
                }
            }
        }

        /// <summary>
        /// Works in two phases. Instances routed onward are collected in nextSteps and enqueued
        /// only after every step has handled this tick, so each instance advances at most one step
        /// per tick regardless of dictionary order.
        /// </summary>
        private void ProcessEvents(DateTime eventTime, Dictionary<int, ProcessStepSimulationData> processSimulationData, List<ProcessInstanceBuilder> allInstanecs)
        {
            var nextSteps = new Dictionary<int, List<ProcessInstanceBuilder>>();
            foreach (var pair in processSimulationData)
            {
                var value = pair.Value;
                var eventTimeCopy = eventTime;
                value.ProcessEvent(eventTimeCopy,
                    () =>
                    {
                        // Instances created by start steps are also added to the shared list, so
                        // they are saved even if they never leave their first step.
                        var builder = new ProcessInstanceBuilder(ProcessGraph);
                        allInstanecs.Add(builder);
                        return builder;
                    },
                    nextSteps, SimulationParameters.EventStepSeconds);
            }
            foreach (var pair in nextSteps)
            {
                // Routes to a step that has no entry are dropped here. Those instances stay in
                // allInstanecs with the steps recorded so far.
                var step = processSimulationData.GetValueOrDefault(pair.Key);
                
                if (step != null)
                    pair.Value.ForEach(step.SeedingInstances.Enqueue);
            }
        }

        /// <summary>
        /// Throughputs for step numbers absent from the graph are skipped. A later item with the
        /// same step and throughput key overwrites an earlier one.
        /// </summary>
        private void FillThroughputItems(Dictionary<int, ProcessStepSimulationData> processSimulationData, ProcessSimulationReader reader)
        {
            var throughputItems = reader.GetThroughputs(Parameters, SimulationParameters);

            foreach (var throughput in throughputItems)
            {
                var step = ProcessGraph.Steps.GetItemOrDefault(throughput.Step);
                if (step == null)
                    continue;

                var processStepSimulationData = processSimulationData.GetOrAdd(throughput.Step,
                    () => new ProcessStepSimulationData(step));

                processStepSimulationData.ThroughputItems[throughput.StepThroughputKey] = throughput;
            }
        }

        private void FillTranslationProabilities(Dictionary<int, ProcessStepSimulationData> processSimulationData, ProcessSimulationReader reader)
        {
            // A single Random is shared by all selectors, so their draws form one sequence.
            var globalRandom = new Random();
            var probabilities = reader.GetTransitionProbabilities(Parameters, SimulationParameters);
            // Probabilities are grouped by source step; a group whose source is null has no step
            // to attach to and is skipped.
            foreach (var groupsByFrom in probabilities.GroupBy(item => item.StepFrom))
            {
                if (groupsByFrom.Key == null)
                    continue;

                var step = ProcessGraph.Steps.GetItemOrDefault(groupsByFrom.Key.Value);
                if (step == null)
                    continue;

                var processStepSimulationData = processSimulationData.GetOrAdd(groupsByFrom.Key.Value,
                    () => new ProcessStepSimulationData(step));

                processStepSimulationData.NextStepSelector = new SimulationStepSelector(globalRandom, groupsByFrom);
            }
        }

        private void InitializeManualAdjustments(Dictionary<int, ProcessStepSimulationData> processSimulationData)
        {
            foreach (var pair in SimulationParameters.StepAdjustments)
            {
                var data = processSimulationData.GetValueOrDefault(pair.Key);
                if (data == null)
                    continue;

                data.ManualConfiguration = pair.Value;
            }
        }

        /// <summary>
        /// Each seeding item becomes an instance holding its first recorded step at Created and,
        /// when there are several, its last at Changed. Item.Step, Created, Changed and a non-empty
        /// Steps are read with Value and an index and must be present. Every instance is returned
        /// for saving, even one that is not queued.
        /// </summary>
        private List<ProcessInstanceBuilder> InitializeSeedingValues(Dictionary<int, ProcessStepSimulationData> processSimulationData, ProcessSimulationReader reader)
        {
            var result = new List<ProcessInstanceBuilder>();

            var items = reader.GetSeedingValues(Parameters, SimulationParameters);

            foreach (var item in items)
            {
                var step = ProcessGraph.Steps.GetItemOrDefault(item.Step.Value);
                if (step == null)
                    continue;

                var instance = new ProcessInstanceBuilder(ProcessGraph, item.InstanceId);
                instance.AddStep(item.Steps[0].Step.Value, item.Created.Value);
                if (item.Steps.Count > 1)
                    instance.AddStep(item.Steps[item.Steps.Count - 1].Step.Value, item.Changed.Value);

                result.Add(instance);

                // The item's current step, if it has a selector, picks the next step at random.
                // The instance waits in that step's queue, so its first simulated move is there.
                var stepData = processSimulationData.GetValueOrDefault(step.Number);
                if (stepData != null && stepData.NextStepSelector != null)
                {
                    var nextStepNumber = stepData.NextStepSelector.GetNextStep();
                    var nextSteps = processSimulationData.GetValueOrDefault(nextStepNumber);
                    if (nextSteps != null)
                        nextSteps.SeedingInstances.Enqueue(instance);
                }
            }

            return result;
        }

        /// <summary>
        /// Reports without simulating. For every graph step it gives the mean and deviation for the
        /// current day-of-week and hour key, plus the current instance count; steps lacking either
        /// keep default values.
        /// </summary>
        private DataDefs.DataService.Process.ProcessSimulationData GetSimulationData(DataDefs.DataService.ProcessSimulationConfiguration configuration)
        {
            using (Log.StartStopwatch("Get simulation data."))
            {
                var reader = new ProcessSimulationReader(Project, Log);
                SimulationParameters = GetSimulationParameters(reader, configuration, false);

                var result = new DataDefs.DataService.Process.ProcessSimulationData
                {
                    SimulationTime = SimulationParameters.SimulationInterval.From
                };

                Log.Print("/* Simulation parameters:{0}{1} */", Environment.NewLine, SimulationParameters.ToLogString());

                Log.Print("/* Process parameters:{0}{1} */", Environment.NewLine, Parameters.ToLogString(Project));

                try
                {
                    Dictionary<int, ProcessStepSimulationData> processSimulationData = new Dictionary<int, ProcessStepSimulationData>();
                    FillThroughputItems(processSimulationData, reader);

                    // ToDictionary throws if the reader returns two rows for the same step.
                    var steps =
                        reader.GetCurrentThroughputs(Parameters, SimulationParameters)
                            .ToDictionary(item => item.Step);

                    var currentTime = SimulationParameters.GetCurrentDateTime();
                    var currentKey = new ProcessStepThroughputKey(currentTime.DayOfWeek, currentTime.Hour);
                    foreach (var step in ProcessGraph.Steps)
                    {
                        var stepResult = new DataDefs.DataService.Process.ProcessSimulationStepData
                        {
                            Step = step.Number
                        };

                        ProcessStepSimulationData data;
                        ProcessStepThroughput throughput;
                        
                        if (processSimulationData.TryGetValue(step.Number, out data) && data.ThroughputItems.TryGetValue(currentKey, out throughput))
                        {
                            stepResult.MeanValue = throughput.Mean;
                            stepResult.Deviation = throughput.Deviation;
                        }

                        ProcessStepInstances currentValue;
                        if (steps.TryGetValue(step.Number, out currentValue))
                        {
                            stepResult.CurrentValue = currentValue.Count;
                        }

                        result.StepsData[step.Number] = stepResult;
                    }

                    // Uses the metrics overload without a save result or connection, since nothing
                    // was saved.
                    result.MetricItems = reader.ReadSimulationMetrics(Parameters, SimulationParameters);

                    return result;
                }
                catch (Exception ex)
                {
                    Log.PrintException(ex, "Error while get parameters.");
                    throw;
                }
            }
        }

        /// <summary>
        /// Each call builds a fresh engine, so no simulation state carries over between requests.
        /// </summary>
        public static DataDefs.DataService.Process.ProcessSimulationData Run(SessionDocuments sessionDocuments, Project project, DataDefs.DataService.ProcessSimulationConfiguration configuration)
        {
            var engine = new ProcessSimulationEngine(project, sessionDocuments, configuration.Process);
            return engine.Simulate(configuration);
        }

        public static DataDefs.DataService.Process.ProcessSimulationData GetProcessSimulationData(SessionDocuments sessionDocuments, Project project, DataDefs.DataService.ProcessSimulationConfiguration configuration)
        {
            var engine = new ProcessSimulationEngine(project, sessionDocuments, configuration.Process);
            return engine.GetSimulationData(configuration);
        }
    }
}
