/*
 * Stores an order record and a two-step order process in a fresh test database, then checks what
 * the process chart, swimlane, queue metric and swimlane-group filter produce for it.
 * SaveOrdersProject creates the database, the repository tables, the record and process tables and
 * their stored documents, and returns a Project whose metadata and data both use that one
 * connection. Each test then either inserts process instance rows directly or builds reader
 * parameters, and asserts on the result. The class implements IDisposable, so each test's
 * TestDatabase is disposed once that test finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.Storage.ExternalData;
using IxbeDor.Insight.Storage.Repository;
using Xunit;
using Process = IxbeDor.Insight.DataDefs.Process.Process;

namespace Insight.Tests.DataProcessing
{
    public class ProcessChartTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own database,
        /// which Dispose releases.
        /// </summary>
        private readonly TestDatabase _database = new TestDatabase();

        public void Dispose() => _database.Dispose();

        /// <summary>
        /// Id, DBName and DisplayName all take the same id, so every column name equals its item
        /// id; the INSERT statements in the chart test rely on this (CaseId, CurrentStep and so
        /// on).
        /// </summary>
        private static DimensionItem Item(string id, ETypeKind type) => new DimensionItem { Id = id, DBName = id, DisplayName = id, Type = type };

        // The order record and two-step process of StateEngine/ProcessManagerTests, stored in a
        // project with the document that more makes for the process, if any.
        private Project SaveOrdersProject(out Process process, Func<Process, IIdentifiable> more = null)
        {
            GlobalServiceProvider.RegisterService<IDataAccessService>(new DirectDataAccessService());
            // The database must exist before the repository script runs against it and before
            // documents are saved.
            ConnectionManager.CreateDBFromScript(_database.Connection, _database.Name, false, false);
            // Repository.sql is read from the test output folder and creates the tables
            // DirectDocumentStorage keeps documents in.
            TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", "Repository.sql")), _database.ConnectionString);
            var record = new RecordDocument { Id = Guid.NewGuid(), Name = "OrderEvents", DBName = "order_events", TimeDimensionId = "Time", SaveEventToRepository = EEventSavingMode.Save };
            foreach (var (id, type) in new[] { ("CaseId", ETypeKind.String), ("Event", ETypeKind.String), ("Time", ETypeKind.DateTime) })
                record.Items.Add(Item(id, type));
            // The chart test inserts into orders and orders_steps, which are this DBName and
            // StepDBName.
            process = new Process { Id = Guid.NewGuid(), Name = "Orders", DBName = "orders", StepDBName = "orders_steps", DBNameSim = "orders_sim", StepDBNameSim = "orders_steps_sim" };
            foreach (var (id, type) in new[] { ("LastModificationTime", ETypeKind.DateTime), ("CreationTime", ETypeKind.DateTime), ("Violator", ETypeKind.Bool),
                ("IsFinished", ETypeKind.Bool), ("CurrentStep", ETypeKind.Int), ("CaseId", ETypeKind.String) })
                process.Items.Add(Item(id, type));
            // Step 1 ("created") is the start step and step 2 ("shipped") the finish step; each
            // step takes the record events whose Event field equals its title.
            foreach (var (number, value) in new[] { (1, "created"), (2, "shipped") })
            {
                var step = new ProcessStep { Number = number, Title = value, Record = new DocumentReference<RecordDocument>(record), FieldId = "Event", FieldValue = value, IsStartStep = number == 1, IsFinishStep = number == 2 };
                step.VariableMapping.Add(new VariableMapping("CaseId", "CaseId", ELinkDirection.Both));
                process.Steps.Add(step);
            }
            // 1 -> 2 is the only transition, so every path goes either to step 1 alone or on from
            // 1 to 2.
            process.Transitions.Add(new ProcessStepTransition { SourceNumber = 1, SinkNumber = 2 });
            var storage = new DirectDocumentStorage(_database.Connection);
            var user = new User { ID = Guid.NewGuid().ToString(), Name = "tester" };
            // The solution configuration's data source points at the test connection, and the
            // project reads its data through it.
            storage.SaveDocument(new SolutionConfiguration { Id = Guid.NewGuid(), DataSource = new DocumentReference<DataSource>(new DataSource("Data", _database.Connection) { Id = Guid.NewGuid() }) }, user);
            foreach (IIdentifiable document in new IIdentifiable[] { record, process })
            {
                // For each of the two documents, its builder's updates first create or alter the
                // document's tables, and only then is the document stored.
                TableUpdaterUtil.UpdateTables(null, DocumentHandler.GetDocumentBuilder(document).CreateUpdates(document, null, _database.Connection, null, new CheckDocumentAdditionParameters()).Updates, _database.Connection, new AdministratorUser());
                storage.SaveDocument(document, user);
            }
            // The callback receives the saved process so the extra document can reference it;
            // tests also use it to capture that document in a local.
            if (more != null)
                storage.SaveDocument(more(process), user);
            return new Project(new ProjectDefinition(Guid.NewGuid(), "Shop") { MetaConnection = _database.Connection, DataConnection = _database.Connection }, storage);
        }

        [Fact]
        public void TheProcessChartAndSwimlaneShowTheInstancesTheEventsBuilt()
        {
            var project = SaveOrdersProject(out var process);
            // The instances 028's ProcessManager builds from the events A created (8:00), B created (9:00), A shipped (10:00).
            const string a = "'aaaaaaaa-0000-0000-0000-000000000000'", b = "'bbbbbbbb-0000-0000-0000-000000000000'";
            // Instance A is finished at step 2 with path <1><2>; B stays at step 1 with path <1>.
            // The steps table holds A created at 8:00, A shipped at 10:00 (previous step 1) and B
            // created at 9:00.
            TestDatabase.Execute("INSERT INTO orders (__ProcessInstanceId, __Ordinal, __IsReopened, __FullPath, __CollapsedPath, LastModificationTime, CreationTime, Violator, IsFinished, CurrentStep, CaseId) VALUES " +
                "(" + a + ", 1, 0, '<1><2>', '<1><2>', '2024-01-01 10:00', '2024-01-01 08:00', 0, 1, 2, 'A'), (" + b + ", 0, 0, '<1>', '<1>', '2024-01-01 09:00', '2024-01-01 09:00', 0, 0, 1, 'B');" +
                "INSERT INTO orders_steps (__ProcessInstanceId, __StepName, __KeyField, __PreviousStep, __Ordinal, __PreviousTime, LastModificationTime, CreationTime, Violator, IsFinished, CurrentStep, CaseId) VALUES " +
                "(" + a + ", 'created', '', NULL, 0, NULL, '2024-01-01 08:00', '2024-01-01 08:00', 0, 0, 1, 'A'), " +
                "(" + a + ", 'shipped', '', 1, 1, '2024-01-01 08:00', '2024-01-01 10:00', '2024-01-01 08:00', 0, 1, 2, 'A'), " +
                "(" + b + ", 'created', '', NULL, 0, NULL, '2024-01-01 09:00', '2024-01-01 09:00', 0, 0, 1, 'B')", _database.ConnectionString);

            // The one-day interval of 1 January 2024 covers all three step times.
            var parameters = new ProcessReaderParameters(project.SourceId, ObjectId.Process(process), ProcessItemKind.Instances) { TimeInterval = new DateTimeRange(new DateTime(2024, 1, 1), new DateTime(2024, 1, 2)) };
            var chart = ProcessChartCalculation.CalculateProcessChart(parameters, project);
            var lane = ProcessChartCalculation.CalculateSwimlane(parameters, project).TrellisData.Single().Value;

            // Each instance counts at its current step (B at 1, A at 2); A took 1 -> 2, both entered at 1.
            var result = chart.TrellisData.Single().Value;
            // Index:count per step: step 1 holds B and step 2 holds A, so each has 1 instance.
            Assert.Equal("1:1;2:1", string.Join(";", result.StepsData.Select(s => s.Index + ":" + s.InstancesCount)));
            // Each transition is from:to:count; the entry into step 1 has an empty From, so it
            // sorts first, with count 2 (A and B); 1 -> 2 has count 1 (A).
            Assert.Equal(":1:2;1:2:1", string.Join(";", result.Transitions.OrderBy(t => t.From).Select(t => t.From + ":" + t.To + ":" + t.Count)));
            // The swimlane: 2 instances on two paths, B's (entered 1) and A's (entered 1, then 2).
            Assert.Equal(2, lane.InstancesCount);
            // Paths are sorted as strings; each transition prints as previous>step, with entry
            // transitions showing an empty previous step: "1:>1" is B's path and "1:>1,1>2" is
            // A's.
            Assert.Equal(new[] { "1:>1", "1:>1,1>2" }, lane.ProcessPaths.Select(p => p.InstancesCount + ":" + string.Join(",", p.Transitions.Select(t => t.PreviousStep + ">" + t.Step))).OrderBy(p => p));
        }

        [Fact]
        public void TheQueueDurationOfAStepNoInstanceWaitsAtHasNoValue()
        {
            // The order record and its two-step process as above, with no instances yet.
            ProcessMetric metric = null;
            // The queue metric measures the age of instances waiting at step 2; since no instance
            // rows exist, its value must be null.
            var project = SaveOrdersProject(out _, process => metric = new ProcessMetric { Id = Guid.NewGuid(), Name = "Waiting", ResultFormat = new InsightObjectReference<Format>(Guid.NewGuid(), "N"), Process = new DocumentReference<Process>(process), Definition = new ProcessQueueDefinition { Step = 2, Measure = ProcessQueueMeasure.Age }, TimeDimensionId = "LastModificationTime" });
            var parameters = new ReaderParameters(project.SourceId, new CalendarOptions(1, DayOfWeek.Monday), null)
            {
                Series = new[] { new ColumnAggregation(ObjectId.Create(metric)) }.ToList().AsReadOnly(),
                TimeInterval = DateTimeInterval.Create(new DateTime(2024, 1, 1), new DateTime(2024, 1, 2)),
            };

            // An empty interval still yields one row, and the assertion requires that row's value
            // to be null rather than zero.
            Assert.Null(new MetricResultReader(new ServiceContainer(), null).GetValues(parameters, project, out _).Rows.Single().Values[0].Value);
        }

        [Fact]
        public void ANotEqualSwimlaneGroupFilterLeavesTheGroupOut()
        {
            SwimlaneGroup express = null;
            // The group is captured through the callback so the filter below can name its id.
            var project = SaveOrdersProject(out var process, p => express = new SwimlaneGroup { Id = Guid.NewGuid(), Name = "Express", Process = new DocumentReference<Process>(p) });
            var parameters = new ReaderParameters(project.SourceId, new CalendarOptions(1, DayOfWeek.Monday), null)
            {
                CustomIdFilters = new Dictionary<DrillDownKey, IReadOnlyList<FilterValue>> { [DrillDownKey.SwimlaneGroup(ObjectId.Process(process))] = new[] { FilterValue.NotEqual(express.Id) } }.AsReadOnly(),
            };

            // A NotEqual filter value must turn into a NotExpression around the group's condition.
            Assert.IsType<NotExpression>(parameters.GetSwimlaneGroupsFilterExpressions(project).Single().Value);
        }
    }
}
