/*
 * Checks how the process manager turns rows of an event record into process instances and their
 * step rows in a test database. The constructor builds a record with case, event and time fields
 * and a two-step process whose steps match on the Event field and map CaseId both ways. It then
 * has each document's builder create its tables. Each test inserts rows straight into the record
 * table and calculates over a one-day interval. The direct data access service is registered
 * globally before any table is made, and the database is dropped on Dispose.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.StateEngine.ProcessScheduler;
using IxbeDor.Insight.Storage.ExternalData;
using Xunit;
using Process = IxbeDor.Insight.DataDefs.Process.Process;

namespace Insight.Tests.StateEngine
{
    public class ProcessManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own empty database.
        /// </summary>
        private readonly TestDatabase _database = new TestDatabase();
        private readonly Process _process;

        public ProcessManagerTests()
        {
            // An order record and a two-step process over it, their tables made as publishing makes them.
            GlobalServiceProvider.RegisterService<IDataAccessService>(new DirectDataAccessService());
            // The engine's own schema is created before the record and process tables are added to
            // it.
            ConnectionManager.CreateDBFromScript(_database.Connection, _database.Name, false, false);
            // order_events is the table the tests insert into; TimeDimensionId points at the Time
            // item.
            var record = new RecordDocument { Id = Guid.NewGuid(), Name = "OrderEvents", DBName = "order_events", TimeDimensionId = "Time", SaveEventToRepository = EEventSavingMode.Save };
            record.Items.Add(Item("CaseId", ETypeKind.String));
            record.Items.Add(Item("Event", ETypeKind.String));
            record.Items.Add(Item("Time", ETypeKind.DateTime));
            // Instances land in orders and step rows in orders_steps, the two tables the tests
            // query.
            _process = new Process { Id = Guid.NewGuid(), Name = "Orders", DBName = "orders", StepDBName = "orders_steps", DBNameSim = "orders_sim", StepDBNameSim = "orders_steps_sim" };
            // The properties every process document carries, and its own.
            foreach (var (id, type) in new[] { ("LastModificationTime", ETypeKind.DateTime), ("CreationTime", ETypeKind.DateTime), ("Violator", ETypeKind.Bool),
                ("IsFinished", ETypeKind.Bool), ("CurrentStep", ETypeKind.Int), ("CaseId", ETypeKind.String) })
                _process.Items.Add(Item(id, type));
            // Step 1 is the only start step; Step marks step 2 as the finish step.
            _process.Steps.Add(Step(1, "created", record, start: true));
            _process.Steps.Add(Step(2, "shipped", record, start: false));
            // The single allowed transition, from created to shipped.
            _process.Transitions.Add(new ProcessStepTransition { SourceNumber = 1, SinkNumber = 2 });
            // Each document's builder produces table updates, which are applied as administrator.
            // The record comes first in the array.
            foreach (IIdentifiable document in new IIdentifiable[] { record, _process })
                TableUpdaterUtil.UpdateTables(null, DocumentHandler.GetDocumentBuilder(document).CreateUpdates(document, null, _database.Connection, null, new CheckDocumentAdditionParameters()).Updates, _database.Connection, new AdministratorUser());
        }

        /// <summary>
        /// Id, DBName and DisplayName share one string, so column names equal item ids. The raw SQL
        /// in the tests relies on this.
        /// </summary>
        private static DimensionItem Item(string id, ETypeKind type) => new DimensionItem { Id = id, DBName = id, DisplayName = id, Type = type };

        private static ProcessStep Step(int number, string value, RecordDocument record, bool start)
        {
            // A step matches record rows whose Event value equals value; IsFinishStep is always
            // the opposite of start.
            var step = new ProcessStep { Number = number, Title = value, Record = new DocumentReference<RecordDocument>(record), FieldId = "Event", FieldValue = value, IsStartStep = start, IsFinishStep = !start };
            // Links the record's CaseId and the process's CaseId in both directions, so events of
            // one case join one instance.
            step.VariableMapping.Add(new VariableMapping("CaseId", "CaseId", ELinkDirection.Both));
            return step;
        }

        public void Dispose() => _database.Dispose();

        private ProcessLoadResult Calculate(DateTimeInterval interval)
        {
            // Each call opens its own connection and disposes it after the calculation.
            using (var connection = ConnectionManager.GetDBConnection(_database.Connection))
            {
                connection.Open();
                return new ProcessManager(connection, _process, _database.Connection, DateTimeOffset.Now).CalculateProcess(interval, false);
            }
        }

        [Fact]
        public void EventsOfADayBuildProcessInstances()
        {
            // Case A is created then shipped, B is only created, and C is only shipped.
            TestDatabase.Execute("INSERT INTO order_events (CaseId, Event, Time, __IsValidValue) VALUES " +
                "('A', 'created', '2024-01-01 08:00', 1), ('B', 'created', '2024-01-01 09:00', 1), ('A', 'shipped', '2024-01-01 10:00', 1), ('C', 'shipped', '2024-01-01 11:00', 1)", _database.ConnectionString);

            var result = Calculate(new DateTimeInterval(new DateTime(2024, 1, 1), new DateTime(2024, 1, 2)));

            // Trace: A's two events and B's creation succeed (3). C's shipment has no instance
            // that a start step created, so it fails (1). Only A and B start instances (2).
            Assert.Equal(3, result.SuccessfulSteps);
            Assert.Equal(1, result.FailedSteps);
            Assert.Equal(2, result.CreatedInstances);
            // A reached the finish step, so IsFinished is 1; B is still at step 1, so 0. C has no
            // row.
            Assert.Equal("A:1|B:0", _database.Scalar("SELECT GROUP_CONCAT(CaseId, ':', IsFinished ORDER BY CaseId SEPARATOR '|') FROM orders"));
            // One step row per successful event: A twice, B once.
            Assert.Equal(3L, _database.Scalar("SELECT COUNT(*) FROM orders_steps"));
        }

        [Fact]
        public void AManagerCalculatingTheSameDayAgainKeepsOneStepPerEvent()
        {
            TestDatabase.Execute("INSERT INTO order_events (CaseId, Event, Time, __IsValidValue) VALUES ('A', 'created', '2024-01-01 08:00', 1)", _database.ConnectionString);
            var day = new DateTimeInterval(new DateTime(2024, 1, 1), new DateTime(2024, 1, 2));

            using (var connection = ConnectionManager.GetDBConnection(_database.Connection))
            {
                connection.Open();
                // The same manager and connection are used for both runs over the same day.
                var manager = new ProcessManager(connection, _process, _database.Connection, DateTimeOffset.Now);
                manager.CalculateProcess(day, false);
                manager.CalculateProcess(day, false);
            }

            // The second run adds neither another instance nor another step for the already
            // processed event.
            Assert.Equal(1L, _database.Scalar("SELECT COUNT(*) FROM orders"));
            Assert.Equal(1L, _database.Scalar("SELECT COUNT(*) FROM orders_steps"));
        }
    }
}
