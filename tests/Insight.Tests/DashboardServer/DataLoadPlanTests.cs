/*
 * Builds a project across three throwaway MySQL databases (admin or master, metadata, and data),
 * runs the data-load executable under mono as a separate process on a task file, and checks what
 * it wrote to the data database. Each test calls CreateProject first, which fills the fields that
 * Parse, Metrics and Run read. Run stores a plan of the given steps, serializes the task, starts
 * the program, and fails the test on a non-zero exit code, showing the program's standard error.
 * Results are read back from ProcessingMetadata, the SALES table and ServerLog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ApplicationProperties.Settings;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.Storage.Repository;
using Xunit;

namespace Insight.Tests.DashboardServer
{
    /// <summary>
    /// The data-load program (005) run as the scheduler runs it: <c>mono IxbeDor.Insight.DashboardServer.exe
    /// -task file</c>, the task in its wire form as SchedulerConsole (041) sends it (the project by name only)
    /// and the scheduler completes it (the master database).
    /// </summary>
    public class DataLoadPlanTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own three databases;
        /// Dispose releases them in reverse order.
        /// </summary>
        private readonly TestDatabase _admin = new TestDatabase(), _meta = new TestDatabase(), _data = new TestDatabase();
        /// <summary>
        /// The folder name comes from a GUID in the N format (32 hex digits, no dashes), so each
        /// instance gets its own folder. It becomes the file parser's root and holds orders.csv and
        /// task.json.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dataload-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _data.Dispose();
            _meta.Dispose();
            _admin.Dispose();
            // Deleting recursively also removes the CSV and task files written into the folder.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Recorded as the user saving every document, in both the admin storage and the project
        /// storage.
        /// </summary>
        private readonly User _user = new User { ID = Guid.NewGuid().ToString(), Name = "tester" };
        /// <summary>
        /// Sent as the task's SessionId; the first test looks for the engine's log row under it as
        /// Pid.
        /// </summary>
        private readonly Guid _sessionId = Guid.NewGuid();
        /// <summary>
        /// These four fields are set by CreateProject and stay null until it runs; Parse, Metrics
        /// and the tests read them.
        /// </summary>
        private DirectDocumentStorage _storage;
        private BatchDS _batch;
        private RecordDocument _record;
        private MetricPool _pool;

        /// <summary>
        /// The admin, project and data databases as the service creates them, and the project "Sales" in them:
        /// a file-parser batch (orders.csv into the staging table orders), the record Orders and the metric pool Sales over it.
        /// </summary>
        private void CreateProject()
        {
            // Admin.sql runs before Repository.sql, both read from Schema/MySql under the test's
            // base directory, to set up the admin database.
            foreach (var file in new[] { "Admin.sql", "Repository.sql" })
                TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", file)), _admin.ConnectionString);
            var admin = new InsightDirectDocumentStorage(_admin.Connection);
            // The metadata database is created and updated first because the data database's
            // update at 319 is given a storage over it.
            ConnectionManager.CreateDBFromScript(_meta.Connection, _meta.Name, false, true);
            DBVersionUpdater.SimpleUpdateRepositoryBase(Guid.NewGuid(), _meta.Connection, new UpdaterContext(new AdministratorUser(), admin));
            ConnectionManager.CreateDBFromScript(_data.Connection, _data.Name, false, false);
            DBVersionUpdater.SimpleUpdateDeployBase(Guid.NewGuid(), _data.Connection, new UpdaterContext(new AdministratorUser(), admin, new DirectDocumentStorage(_meta.Connection)));
            // Column names follow the items' DBName values built below: the record's Amount,
            // Region and Time become AMOUNT, REGION and TIME, and the metrics' Value, Region and
            // Time become VALUE, REGION and TIME.
            TestDatabase.Execute("CREATE TABLE ORDERS (AMOUNT DOUBLE, REGION VARCHAR(20), TIME DATETIME, __BatchId CHAR(36), __IsValidValue TINYINT(1));"
                + "CREATE TABLE SALES (REGION VARCHAR(20), TIME DATETIME, VALUE DOUBLE, __BatchId CHAR(36), __IsValidValue TINYINT(1))", _data.ConnectionString);
            Directory.CreateDirectory(_folder);
            // Two rows under a header: North 10 on 2026-01-02 and South 5.5 on 2026-01-03, both
            // inside the January 2026 interval the tasks use.
            File.WriteAllText(Path.Combine(_folder, "orders.csv"), "region,amount,time\nNorth,10,2026-01-02\nSouth,5.5,2026-01-03\n");

            // The project is saved as Sales, while the tasks name it in lowercase as sales.
            var project = new ProjectDefinition(Guid.NewGuid(), "Sales") { MetaConnection = _meta.Connection, DataConnection = _data.Connection, FileParserRootDirectory = _folder };
            admin.SaveDocument(project, _user);
            // Every project document from here on is saved through this storage, which is scoped
            // to the project and sits over the metadata database.
            _storage = new DirectDocumentStorage(_meta.Connection, project);
            var dataSource = new DataSource("data", _data.Connection) { Id = Guid.NewGuid() };
            var solution = new SolutionConfiguration { Id = Guid.NewGuid(), DataSource = new DocumentReference<DataSource>(dataSource) };
            // Points the parser's staging connection at the data database's source, so parsed rows
            // land in the data database.
            solution.Configuration.ParsingManager.StagingConnectionGuid = dataSource.Id;
            // The file parser's template and batch: the CSV into the staging table orders of the data database.
            var template = new ParsingTemplateDS { Id = Guid.NewGuid(), Name = "orders" };
            var csvRecord = template.AddRecord("orders");
            csvRecord.DelimiterComma = true; csvRecord.FirstRowIsRecordHeader = true; csvRecord.MappingTable = "orders";
            csvRecord.AddField(new FieldDS("region", DataType.String) { MappingColumn = "region" });
            csvRecord.AddField(new FieldDS("amount", DataType.Number) { MappingColumn = "amount" });
            csvRecord.AddField(new FieldDS("time", DataType.Date) { MappingColumn = "time", DateFormat = "yyyy-MM-dd" });
            // The batch ties the file mask orders.csv to the template by its id.
            _batch = new BatchDS { Id = Guid.NewGuid(), Name = "orders", BatchFileList = new List<BatchFileDS> { new BatchFileDS { FileMask = "orders.csv", TemplateId = template.Id } } };
            // These field types are copied into each item's Type at 358.
            var table = new DataSourceTable { Id = Guid.NewGuid(), Name = "orders" };
            table.Fields.Add(new DataSourceField("amount", ETypeKind.Float));
            table.Fields.Add(new DataSourceField("region", ETypeKind.String));
            table.Fields.Add(new DataSourceField("time", ETypeKind.DateTime));
            // A metric pool as stored: its value field names the metric the pool generated for it
            // (listed in GeneratedMetrics), whose value link sums amount.
            _record = new RecordDocument { Id = Guid.NewGuid(), Name = "Orders", DBName = "ORDERS", SaveEventToRepository = EEventSavingMode.Save, TimeDimensionId = "Time" };
            var metric = new StandardMetric { Id = Guid.NewGuid(), Name = "Sales", DBName = "SALES", StorageSettings = new DocumentStorageSettings { SaveToMetricsMart = EEventSavingMode.Save }, ResultFormat = new InsightObjectReference<Format>(Guid.NewGuid(), "Number") };
            // The generated metric shares the template metric's storage settings and format, and
            // both write to SALES.
            var generated = new StandardMetric { Id = Guid.NewGuid(), Name = "Value", DBName = "SALES", StorageSettings = metric.StorageSettings, ResultFormat = metric.ResultFormat };
            // Each of the three documents gets the same three items and a root source over the
            // orders table with alias o.
            foreach (var holder in new IDBMappingDocument[] { _record, metric, generated })
            {
                var source = new DBMappingDataSource { SourceDocument = new DocumentReference<DataSourceTable>(table), DataSource = new DocumentReference<DataSource>(dataSource), Alias = "o" };
                foreach (var field in new[] { "amount", "region", "time" })
                {
                    // Worked through: for the record, amount, region and time give Amount, Region
                    // and Time; for both metrics, amount gives Value instead, so their items are
                    // Value, Region and Time.
                    var id = holder != _record && field == "amount" ? "Value" : char.ToUpper(field[0]) + field.Substring(1);
                    // Metric items are MetricDimensionItem values pointing at the generated
                    // metric's id.
                    var item = holder != _record ? new MetricDimensionItem { MetricId = generated.Id } : new DimensionItem();
                    item.Id = id;
                    item.DisplayName = id;
                    item.DBName = id.ToUpper();
                    item.Type = table.Fields[field].Type.Value;
                    // Time and Value get their own purposes and the rest are plain dimensions, so
                    // the record's Amount is a dimension.
                    item.Purpose = id == "Time" ? DimensionPurpose.Time : id == "Value" ? DimensionPurpose.Value : DimensionPurpose.Dimension;
                    holder.Items.Add(item);
                    // Only the Value link sums its field; the other links have no transformation.
                    source.Links.Add(new MappingSourceLink(field, id) { Transformation = id == "Value" ? "SUM" : null });
                }
                holder.DBMapping.RootSources.Add(source);
            }
            _pool = new MetricPool { Id = Guid.NewGuid(), Name = "Sales", Template = metric, GeneratedMetrics = new[] { new DocumentReference<StandardMetric>(generated) } };
            // Links the generated metric back to its pool.
            generated.ParentId = _pool.Id;
            // The template metric is not saved on its own; it is stored only as the pool's
            // Template.
            foreach (var document in new IIdentifiable[] { dataSource, solution, template, _batch, table, _record, generated, _pool })
                _storage.SaveDocument(document, _user);
        }

        private RunFileParserJobStep Parse()
        {
            var parse = new RunFileParserJobStep { Name = "Parse orders" };
            // The step refers to the batch by both id and name.
            parse.Batches.Add(Tuple.Create(_batch.Id, _batch.Name));
            return parse;
        }

        private MetricExecutionStep Metrics()
        {
            var metrics = new MetricExecutionStep { Name = "Sales" };
            metrics.Metrics.Add(new ExecutionStepItem(_pool.Id, _pool.Name));
            return metrics;
        }

        /// <summary>
        /// Stores the plan Nightly of these steps and runs the program on the task as SchedulerConsole sends it (project name,
        /// all plans or the plan by name, January 2026) and the scheduler hands it on (its master database), in the file the
        /// program is started with.
        /// </summary>
        private void Run(bool namingThePlan, params ExecutionStep[] steps)
        {
            // Each call stores a new plan named Nightly with a new id.
            var plan = new ExecutionPlan { Id = Guid.NewGuid(), Name = "Nightly", Scheduling = new Scheduling() };
            plan.Steps.AddRange(steps);
            _storage.SaveDocument(plan, _user);
            // With namingThePlan false, ProcessAllEvents is true and EventNames is empty; with it
            // true, only Nightly is named.
            var settings = new JobSettings { ProjectName = "sales", SessionId = _sessionId, ProcessAllEvents = !namingThePlan,
                EventNames = namingThePlan ? new List<string> { "Nightly" } : new List<string>(), MasterConnectionString = _admin.Connection,
                StartDate = new DateTime(2026, 1, 1), EndDate = new DateTime(2026, 2, 1), DateIntervalIsDefined = true };
            var taskFile = Path.Combine(_folder, "task.json");
            // The project name and session id are set on the task item as well as inside its
            // settings.
            File.WriteAllText(taskFile, CommunicationUtils.GetResponce(new TaskItem(settings) { ProjectName = settings.ProjectName, SessionId = settings.SessionId }));
            // The paths are quoted so spaces in them do not split the arguments.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(MonoService.Bin, "IxbeDor.Insight.DashboardServer.exe") + "\" -task \"" + taskFile + "\"")
                { UseShellExecute = false, RedirectStandardError = true, WorkingDirectory = MonoService.Bin };
            using (var program = Process.Start(start))
            {
                // Standard error is read to the end before WaitForExit, so the program cannot
                // block on a full pipe while the test waits for it to exit.
                var log = program.StandardError.ReadToEnd();
                program.WaitForExit();
                Assert.True(program.ExitCode == 0, "exit code " + program.ExitCode + "\n" + log);
            }
        }

        private string Metadata(string columns)
        {
            // The columns text goes straight into the SQL. CONCAT_WS skips NULLs, so a row with no
            // Count gives just its name and status, and rows are joined by a bar in Date order.
            return (string)_data.Scalar("SELECT GROUP_CONCAT(CONCAT_WS(' ', " + columns + ") ORDER BY Date SEPARATOR '|') FROM ProcessingMetadata");
        }

        private string Sales()
        {
            // One region and value pair per row, ordered by region; a row with a NULL part gives
            // NULL and is left out by GROUP_CONCAT.
            return (string)_data.Scalar("SELECT GROUP_CONCAT(CONCAT(REGION, ' ', VALUE) ORDER BY REGION SEPARATOR '|') FROM SALES");
        }

        [Fact]
        public void TheProgramParsesACsvAndLoadsItsRecordAndMetricWithTheirValuesForATaskNamingTheProject()
        {
            CreateProject();
            var records = new EventExecutionStep { Name = "Load orders" };
            records.Events.Add(new ExecutionStepItem(_record.Id, _record.Name));
            Run(false, Parse(), records, Metrics());

            // Two parse entries, then the record step, the record Orders with 2 rows, the metric
            // step, and the pool Sales with 2 rows.
            Assert.Equal("Parse orders Success|Parse orders Success|Load orders Success|Orders Success 2|Sales Success|Sales Success 2", Metadata("Name, Status, Count"));
            // Value sums amount per region: North 10 and South 5.5.
            Assert.Equal("North 10|South 5.5", Sales());
            // The engine's log in the data database under the task's id, with the task's statistics in Information.
            Assert.Equal(1L, _data.Scalar("SELECT COUNT(*) FROM ServerLog WHERE Information LIKE '%EngineStatistics%' AND Pid = '" + _sessionId + "'"));
        }

        [Fact]
        public void APlanLoadingNoRecordLoadsItsMetricForTheTasksInterval()
        {
            CreateProject();
            // The plan has no record step, yet the pool still loads from the parsed staging rows.
            Run(true, Parse(), Metrics());

            Assert.Equal("North 10|South 5.5", Sales());
            // From and To must equal the task's StartDate and EndDate.
            Assert.Equal("Sales 2026-01-01 00:00:00.000 2026-02-01 00:00:00.000", _data.Scalar(
                "SELECT CONCAT_WS(' ', Name, `From`, `To`) FROM ProcessingMetadata WHERE Name = 'Sales' AND Count = 2"));
        }

        [Fact]
        public void SchedulerConsoleNamingTheRecordAndThePoolWithAnIntervalLoadsTheRecordAndThePoolForTheInterval()
        {
            CreateProject();
            // The staging table as the file parser leaves it.
            TestDatabase.Execute("CREATE TABLE orders (region VARCHAR(20), amount DOUBLE, time DATETIME); INSERT INTO orders VALUES ('North', 10, '2026-01-02'), ('South', 5.5, '2026-01-03')", _data.ConnectionString);
            var port = CommLib.AdapterManagementTests.FreePort();
            var program = Path.Combine(MonoService.Bin, "IxbeDor.Insight.DashboardServer.exe");
            // The scheduler is started on a free port, and the console sends it the interval, True
            // and the names Orders and Sales; Item1 is the exit code and Item2 the output.
            using (var scheduler = Scheduler.SchedulerTests.Start(port, program, _admin.ConnectionString))
            {
                var run = Scheduler.SchedulerTests.Console(port, program, _admin.ConnectionString, "\"2026-01-01 00:00:00\" \"2026-02-01 00:00:00\" True Orders Sales");
                Assert.True(run.Item1 == 0, run.Item2 + scheduler.Output);
            }

            Assert.Equal("Orders 2", _data.Scalar("SELECT CONCAT_WS(' ', Name, Count) FROM ProcessingMetadata WHERE Name = 'Orders'"));
            Assert.Equal("Sales 2026-01-01 00:00:00.000 2026-02-01 00:00:00.000", _data.Scalar(
                "SELECT CONCAT_WS(' ', Name, `From`, `To`) FROM ProcessingMetadata WHERE Name = 'Sales' AND Count = 2"));
        }

        [Fact]
        public void ARecordLoadFailingOnAThreadInAPlanCancellingOnFailureFailsTheStep()
        {
            // Run is not used here because it asserts exit code 0, and this program run is
            // expected to fail.
            CreateProject();
            // Loads on two threads; the staging table orders is missing, so the record's load fails on its thread.
            var solution = _storage.LoadOrCreateDocument<SolutionConfiguration>();
            solution.Configuration.EDataLoadThreadsMode = EDataLoadThreadsMode.FixedThreadCount;
            solution.Configuration.MaxAdapterThreadsCount = 2;
            _storage.SaveDocument(solution, _user);
            var records = new EventExecutionStep { Name = "Load orders" };
            records.Events.Add(new ExecutionStepItem(_record.Id, _record.Name));
            // The plan cancels on any failing step, and its only step is the record load.
            var plan = new ExecutionPlan { Id = Guid.NewGuid(), Name = "Nightly", Scheduling = new Scheduling { CancelExecutionIfAnyStepFails = true } };
            plan.Steps.Add(records);
            _storage.SaveDocument(plan, _user);
            var settings = new JobSettings { ProjectName = "sales", SessionId = _sessionId, EventNames = new List<string> { "Nightly" }, MasterConnectionString = _admin.Connection,
                StartDate = new DateTime(2026, 1, 1), EndDate = new DateTime(2026, 2, 1), DateIntervalIsDefined = true };
            var taskFile = Path.Combine(_folder, "task.json");
            File.WriteAllText(taskFile, CommunicationUtils.GetResponce(new TaskItem(settings) { ProjectName = settings.ProjectName, SessionId = settings.SessionId }));
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(MonoService.Bin, "IxbeDor.Insight.DashboardServer.exe") + "\" -task \"" + taskFile + "\"")
                { UseShellExecute = false, RedirectStandardError = true, WorkingDirectory = MonoService.Bin };
            string log;
            using (var program = Process.Start(start))
            {
                log = program.StandardError.ReadToEnd();
                program.WaitForExit();
            }

            // The message shows the metadata and the program's log when the statuses differ.
            Assert.True(Metadata("Name, Status") == "Load orders Failed|Orders Failed", Metadata("Name, Status") + "\n" + log);
        }

        [Fact]
        public void ADeleteStepDeletesTheTasksPeriodAndIsDone()
        {
            CreateProject();
            // North on 2026-01-02 is inside the task's interval; South on 2025-12-30 falls before
            // it.
            TestDatabase.Execute("INSERT INTO SALES (REGION, TIME, VALUE) VALUES ('North', '2026-01-02', 10), ('South', '2025-12-30', 5.5)", _data.ConnectionString);
            var delete = new DataDeleteStep("Delete sales") { DeleteMode = DataDeleteMode.DeleteForPeriod };
            // The pool is referenced by its id with the category MetricPool.
            delete.Documents.Add(new DocumentReferenceCategory { Id = _pool.Id, Name = _pool.Name, DocumentCategory = "MetricPool" });
            Run(true, delete);

            // After the delete, only South 5.5 remains from outside the period.
            Assert.Equal("Delete sales Success|Sales Success", Metadata("Name, Status"));
            Assert.Equal("South 5.5", Sales());
        }

        [Fact]
        public void AMetricLoadFailingWithItsIndexesSwitchedOffSwitchesThemBackOn()
        {
            CreateProject();
            // SALES on MyISAM, whose keys DISABLE KEYS switches off; the staging table orders is missing, so the load fails.
            TestDatabase.Execute("ALTER TABLE SALES ENGINE=MyISAM, ADD INDEX REGION_IX (REGION)", _data.ConnectionString);
            var metrics = Metrics();
            // RebuildAll is what switches SALES's indexes off during the load.
            metrics.RebuildIndexesMode = ERebuildIndexesMode.RebuildAll;
            Run(true, metrics);

            Assert.Contains("Sales Failed", Metadata("Name, Status"));
            // An empty COMMENT means REGION_IX is enabled again; MySQL marks a MyISAM key switched
            // off by DISABLE KEYS as disabled in this column.
            Assert.Equal("", _data.Scalar("SELECT COMMENT FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND INDEX_NAME = 'REGION_IX'"));
        }

        [Fact]
        public void ARecordOfASingleConnectionSourceFailingOnlyWhenAllConnectionsFailIsMarkedSuccessful()
        {
            CreateProject();
            // The single data source saved by CreateProject.
            var dataSource = _storage.GetAllDocuments<DataSource>()[0];
            dataSource.FailureCondition = EConnectionFailure.All;
            _storage.SaveDocument(dataSource, _user);
            var records = new EventExecutionStep { Name = "Load orders" };
            records.Events.Add(new ExecutionStepItem(_record.Id, _record.Name));
            Run(true, Parse(), records);

            // The statuses and counts match those of the first test's record load.
            Assert.Equal("Parse orders Success|Parse orders Success|Load orders Success|Orders Success 2", Metadata("Name, Status, Count"));
        }
    }
}
