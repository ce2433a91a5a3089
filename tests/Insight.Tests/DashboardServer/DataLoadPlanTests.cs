using System;
using System.IO;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DashboardServer.WinApp;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.Storage.Repository;
using Xunit;

namespace Insight.Tests.DashboardServer
{
    public class DataLoadPlanTests : IDisposable
    {
        private readonly TestDatabase _admin = new TestDatabase(), _meta = new TestDatabase(), _data = new TestDatabase();

        public void Dispose()
        {
            _data.Dispose();
            _meta.Dispose();
            _admin.Dispose();
        }

        [Fact]
        public void APlanWithARecordStepAndAMetricStepWritesItsProcessingRows()
        {
            // The admin, project and data databases as the service creates them.
            foreach (var file in new[] { "Admin.sql", "Repository.sql" })
                TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", file)), _admin.ConnectionString);
            var admin = new InsightDirectDocumentStorage(_admin.Connection);
            ConnectionManager.CreateDBFromScript(_meta.Connection, _meta.Name, false, true);
            DBVersionUpdater.SimpleUpdateRepositoryBase(Guid.NewGuid(), _meta.Connection, new UpdaterContext(new AdministratorUser(), admin));
            ConnectionManager.CreateDBFromScript(_data.Connection, _data.Name, false, false);
            DBVersionUpdater.SimpleUpdateDeployBase(Guid.NewGuid(), _data.Connection, new UpdaterContext(new AdministratorUser(), admin, new DirectDocumentStorage(_meta.Connection)));
            TestDatabase.Execute("CREATE TABLE orders (amount DOUBLE, region VARCHAR(20), time DATETIME); INSERT INTO orders VALUES (10, 'North', '2026-01-02'), (5, 'South', '2026-01-03');"
                + "CREATE TABLE ORDERS (AMOUNT DOUBLE, REGION VARCHAR(20), TIME DATETIME, __BatchId CHAR(36), __IsValidValue TINYINT(1));"
                + "CREATE TABLE SALES (REGION VARCHAR(20), TIME DATETIME, VALUE DOUBLE, __BatchId CHAR(36), __IsValidValue TINYINT(1))", _data.ConnectionString);

            var user = new User { ID = Guid.NewGuid().ToString(), Name = "tester" };
            var project = new ProjectDefinition(Guid.NewGuid(), "Sales") { MetaConnection = _meta.Connection, DataConnection = _data.Connection };
            admin.SaveDocument(project, user);
            var storage = new DirectDocumentStorage(_meta.Connection, project);
            var dataSource = new DataSource("data", _data.Connection) { Id = Guid.NewGuid() };
            var table = new DataSourceTable { Id = Guid.NewGuid(), Name = "orders" };
            table.Fields.Add(new DataSourceField("amount", ETypeKind.Float));
            table.Fields.Add(new DataSourceField("region", ETypeKind.String));
            table.Fields.Add(new DataSourceField("time", ETypeKind.DateTime));
            var record = new RecordDocument { Id = Guid.NewGuid(), Name = "Orders", DBName = "ORDERS", SaveEventToRepository = EEventSavingMode.Save, TimeDimensionId = "Time" };
            var metric = new StandardMetric { Id = Guid.NewGuid(), Name = "Sales", DBName = "SALES", StorageSettings = new DocumentStorageSettings { SaveToMetricsMart = EEventSavingMode.Save }, ResultFormat = new InsightObjectReference<Format>(Guid.NewGuid(), "Number") };
            foreach (var holder in new IDBMappingDocument[] { record, metric })
            {
                var source = new DBMappingDataSource { SourceDocument = new DocumentReference<DataSourceTable>(table), DataSource = new DocumentReference<DataSource>(dataSource), Alias = "o" };
                foreach (var field in new[] { "amount", "region", "time" })
                {
                    var id = holder == metric && field == "amount" ? "Value" : char.ToUpper(field[0]) + field.Substring(1);
                    var item = holder == metric ? new MetricDimensionItem { MetricId = metric.Id } : new DimensionItem();
                    item.Id = id;
                    item.DisplayName = id;
                    item.DBName = id.ToUpper();
                    item.Type = table.Fields[field].Type.Value;
                    item.Purpose = id == "Time" ? DimensionPurpose.Time : id == "Value" ? DimensionPurpose.Value : DimensionPurpose.Dimension;
                    holder.Items.Add(item);
                    source.Links.Add(new MappingSourceLink(field, id));
                }
                holder.DBMapping.RootSources.Add(source);
            }
            var pool = new MetricPool { Id = Guid.NewGuid(), Name = "Sales", Template = metric };
            var plan = new ExecutionPlan { Id = Guid.NewGuid(), Name = "Nightly", Scheduling = new Scheduling() };
            var records = new EventExecutionStep { Name = "Load orders" };
            records.Events.Add(new ExecutionStepItem(record.Id, record.Name));
            var metrics = new MetricExecutionStep { Name = "Sales" };
            metrics.Metrics.Add(new ExecutionStepItem(pool.Id, pool.Name));
            plan.Steps.Add(records);
            plan.Steps.Add(metrics);
            foreach (var document in new IIdentifiable[] { dataSource, new SolutionConfiguration { Id = Guid.NewGuid(), DataSource = new DocumentReference<DataSource>(dataSource) }, table, record, pool, plan })
                storage.SaveDocument(document, user);

            // The task as the scheduler hands it to the engine's entry.
            var settings = new JobSettings(false, Guid.NewGuid()) { MasterConnectionString = _admin.Connection, StartDate = new DateTime(2026, 1, 1), EndDate = new DateTime(2026, 2, 1), DateIntervalIsDefined = true };
            settings.EventIds.Add(plan.Id);
            var run = Program.Run(new TaskItem(settings, plan.Name, DateTime.Now, project.Id) { ProjectName = project.Name });
            Assert.Equal(0, run);

            Assert.Equal("Load orders Success|Orders Success 2|Sales Success|Sales Success 2", _data.Scalar(
                "SELECT GROUP_CONCAT(CONCAT_WS(' ', Name, Status, Count) ORDER BY Date SEPARATOR '|') FROM ProcessingMetadata"));
            Assert.Equal(2L, _data.Scalar("SELECT COUNT(*) FROM SALES"));
        }
    }
}
