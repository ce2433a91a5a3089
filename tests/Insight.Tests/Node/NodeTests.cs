using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Storage.Repository;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Node.Analyzer;
using Ixbedor.Insight.Node.Client;
using Ixbedor.Insight.Node.Services;
using Xunit;
using RecordRollUpMethod = IxbeDor.Insight.DataDefs.Components.RecordRollUpMethod;

namespace Insight.Tests.Node
{
    public class NodeTests : IDisposable, IProjectResolver
    {
        private readonly TestDatabase _database = new TestDatabase();
        private readonly Project _project;
        private readonly ObjectId _sales;

        public NodeTests()
        {
            // The project of DataProcessing's QueryTests: one stored record (Sales) of five events.
            TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", "Repository.sql")), _database.ConnectionString);
            TestDatabase.Execute("CREATE TABLE Sales (Time DATETIME, Region VARCHAR(20), Amount DOUBLE, __IsValidValue BIT DEFAULT 1);" +
                "INSERT INTO Sales (Time, Region, Amount) VALUES ('2026-01-05','North',10),('2026-01-20','North',5),('2026-02-03','South',7),('2026-02-10','East',1),('2026-03-01','South',3)", _database.ConnectionString);
            var record = new RecordDocument { Id = Guid.NewGuid(), Name = "Sales", DBName = "Sales", TimeDimensionId = "Time", SaveEventToRepository = EEventSavingMode.Save };
            record.Items.Add(new DimensionItem { Id = "Time", DBName = "Time", DisplayName = "Time", Type = ETypeKind.DateTime });
            record.Items.Add(new DimensionItem { Id = "Region", DBName = "Region", DisplayName = "Region", Type = ETypeKind.String });
            record.Items.Add(new DimensionItem { Id = "Amount", DBName = "Amount", DisplayName = "Amount", Type = ETypeKind.Float });
            var storage = new DirectDocumentStorage(_database.Connection);
            var user = new User { ID = Guid.NewGuid().ToString(), Name = "tester" };
            var dataSource = new DataSource("Data", _database.Connection) { Id = Guid.NewGuid() };
            storage.SaveDocument(new SolutionConfiguration { Id = Guid.NewGuid(), DataSource = new DocumentReference<DataSource>(dataSource) }, user);
            storage.SaveDocument(record, user);
            _project = new Project(new ProjectDefinition(Guid.NewGuid(), "Shop") { MetaConnection = _database.Connection, DataConnection = _database.Connection }, storage);
            _sales = ObjectId.Record(record);
        }

        public void Dispose()
        {
            _database.Dispose();
            // Under Mono, opening a ServiceHost and calling it leave an ambient transaction on the
            // calling thread; MySql connections later opened on it would enlist in it.
            System.Transactions.Transaction.Current = null;
        }

        Project IProjectResolver.GetProject(Guid? projectId, string projectName) => projectId == _project.Id ? _project : null;

        /// <summary>The data service's record query: sum of Amount by Region in the first quarter.</summary>
        private ObjectQueryParameters SumOfAmountByRegion()
        {
            return new ReaderParameters(_project.SourceId, new CalendarOptions(1, DayOfWeek.Monday), _sales)
            {
                Series = new[] { new ColumnAggregation(_sales, "Amount") { RollUpMethod = new RecordRollUpMethod(EStatementType.SUMFunctionForEvent) } }.ToList().AsReadOnly(),
                TimeInterval = DateTimeInterval.Create(new DateTime(2026, 1, 1), new DateTime(2026, 4, 1)),
                DrillDowns = new[] { new ColumnScopeDrillDown("Region", _sales) }.ToDrillDownCollection().AsReadOnly(),
            }.AsQueryParameters(_project);
        }

        /// <summary>The global plan the data service makes for the query over the given nodes.</summary>
        private GlobalPlan CreatePlan(params NodeParameters[] nodes)
        {
            var parameters = new QueryAnalyzerParameters(this)
            {
                Queries = { SumOfAmountByRegion() },
                ObjectStores = { new ObjectStoreInfo(_project.SourceId, _sales, 5, null, new Dictionary<string, DateTimeRange> { ["Time"] = new DateTimeRange(new DateTime(2026, 1, 5), new DateTime(2026, 3, 1)) }) },
            };
            parameters.Nodes.Add(nodes);
            return NodeAnalyzer.CreatePlan(parameters);
        }

        /// <summary>NodeService opened as the node service's start opens it, on a free port of 127.0.0.1.</summary>
        private static ServiceHost StartNode(NodeService service, out int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var host = new ServiceHost(service);
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
            var listenUri = new Uri($"net.tcp://127.0.0.1:{port}/");
            host.AddServiceEndpoint(typeof(INodeControl), binding, $"net.tcp://127.0.0.1:{port}/NodeControl", listenUri);
            host.AddServiceEndpoint(typeof(INodeData), binding, $"net.tcp://127.0.0.1:{port}/NodeData", listenUri);
            host.Open();
            return host;
        }

        [Fact]
        public void CreatePlanPlacesTheQueriedRecordOnANodeWithRoomForIt()
        {
            var plan = CreatePlan(new NodeParameters("small", new ServerParameters(1, 1)), new NodeParameters("large", new ServerParameters(4, 1UL << 30)));

            var server = plan.Servers.Single();
            Assert.Equal("large", server.ServerKey);
            Assert.Equal(_sales, server.Plans.Single().ObjectId);
            Assert.Contains("Region", server.Plans.Single().Dimensions.Select(dimension => dimension.Key));
        }

        [Fact]
        public void StartedNodeAnswersServerParametersAndTakesAPlanThroughTheClients()
        {
            using (var service = new NodeService())
            {
                var host = StartNode(service, out var port);
                var control = new NodeControlClient(new NodeLink("node", "127.0.0.1", port));
                Assert.Equal(Environment.ProcessorCount, control.GetServerParameters().ProcessorCount);
                control.SetPlan(CreatePlan(new NodeParameters("node", new ServerParameters(4, 1UL << 30))).Servers.Single());
                host.Close();
            }
        }

        [Fact]
        public void CalculateOnThePlanSumsTheRowsOfEachRegion()
        {
            using (var service = new NodeService())
            {
                var host = StartNode(service, out var port);
                var node = new NodeLink("node", "127.0.0.1", port);
                new NodeControlClient(node).SetPlan(CreatePlan(new NodeParameters("node", new ServerParameters(4, 1UL << 30))).Servers.Single());

                // The plan's containers load in the background; until then the node answers "locked".
                ResultTable result = null;
                for (var attempt = 0; result == null; attempt++)
                {
                    try { result = new NodeDataClient(node).Calculate(SumOfAmountByRegion()); }
                    catch (FaultException<NodeExceptionDetail>) when (attempt < 100) { System.Threading.Thread.Sleep(100); }
                }

                Assert.Equal("East,1;North,15;South,10", string.Join(";", result.Rows.Select(row => row.DrillDowns[0] + "," + Convert.ToDouble(row.Values[0].Value))));
                host.Close();
            }
        }
    }
}
