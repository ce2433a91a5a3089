using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Insight.Tests.CommLib;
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
            // Under Mono, a call through a WCF client leaves an ambient transaction on the calling
            // thread; MySql connections later opened on it would enlist in it.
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

        /// <summary>
        /// The node service's program (025/Host) started as README starts it, from a copy of its exe and config in a temp
        /// folder with CustomServicePort a free port; its assemblies are found in the test output (MONO_PATH), its saved
        /// plan (user settings) in that folder (XDG_DATA_HOME). Stopping sends Ctrl+C (SIGINT), on which it closes its
        /// host and exits.
        /// </summary>
        private sealed class NodeProgram : IDisposable
        {
            private const string Program = "Ixbedor.Insight.Node.Services.Host.exe";
            private readonly string _folder = Path.Combine(Path.GetTempPath(), "node-" + Guid.NewGuid().ToString("N"));
            private Process _process;
            private readonly StringBuilder _output = new StringBuilder();
            private readonly int _port;

            public NodeProgram(int port)
            {
                _port = port;
                Directory.CreateDirectory(_folder);
                File.Copy(Path.Combine(MonoService.Bin, Program), Path.Combine(_folder, Program));
                var config = XDocument.Load(Path.Combine(MonoService.Bin, Program + ".config"));
                config.Descendants("setting").Single(e => (string)e.Attribute("name") == "CustomServicePort").Element("value").Value = port.ToString();
                config.Save(Path.Combine(_folder, Program + ".config"));
                Start();
            }

            private void Start()
            {
                var start = new ProcessStartInfo("mono", Program) { UseShellExecute = false, WorkingDirectory = _folder, RedirectStandardOutput = true, RedirectStandardError = true };
                start.EnvironmentVariables["MONO_PATH"] = MonoService.Bin;
                start.EnvironmentVariables["XDG_DATA_HOME"] = _folder;
                _process = Process.Start(start);
                _process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
                _process.ErrorDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
            }

            /// <summary>What the program wrote (its endpoints, then its log4net console log).</summary>
            public string Output
            {
                get { lock (_output) return _output.ToString(); }
            }

            /// <summary>Waits until the program has written a line matching the pattern.</summary>
            public void WaitFor(string pattern)
            {
                for (var deadline = DateTime.Now.AddSeconds(60); !Regex.IsMatch(Output, pattern, RegexOptions.Multiline); Thread.Sleep(50))
                {
                    if (_process.HasExited || DateTime.Now > deadline)
                        throw new InvalidOperationException("The node did not write " + pattern + ":\n" + Output);
                }
            }

            /// <summary>
            /// Waits until the program has closed its side of the connections of the calls made so far (none of its
            /// sockets on the port is left established or in CLOSE_WAIT, /proc/net/tcp). Mono's net.tcp listener loses a
            /// connection that it takes from its queue while one of its channels is closing (AcceptTcpClient reads that
            /// channel's disposed socket: ObjectDisposedException); the lost client waits for the preamble's answer until
            /// the node collects the socket, and is then reset.
            /// </summary>
            public void WaitForClosedConnections()
            {
                var local = ":" + _port.ToString("X4");
                for (var deadline = DateTime.Now.AddSeconds(60); File.ReadAllLines("/proc/net/tcp").Skip(1).Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    .Any(socket => socket[1].EndsWith(local) && (socket[3] == "01" || socket[3] == "08")); Thread.Sleep(10))
                {
                    if (DateTime.Now > deadline)
                        throw new InvalidOperationException("The node keeps a connection on port " + _port + " open:\n" + Output);
                }
            }

            private void Stop()
            {
                Process.Start("kill", "-INT " + _process.Id).WaitForExit();
                if (!_process.WaitForExit(30000))
                    _process.Kill();
            }

            /// <summary>Stops the program and starts it again in the same folder.</summary>
            public void Restart()
            {
                Stop();
                lock (_output) _output.Clear();
                Start();
            }

            public void Dispose()
            {
                Stop();
                Directory.Delete(_folder, true);
            }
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
        public void ShouldUpdateTakesAPlanOnlyWhenItsRangeMeetsTheLoadedOrDeletedRange()
        {
            var plan = new ObjectPlan("sales", _project.SourceId, _sales) { DateRange = new DateTimeRange(new DateTime(2026, 1, 1), new DateTime(2026, 4, 1)) };
            var march = new DateTimeRange(new DateTime(2026, 3, 1), new DateTime(2026, 4, 1));
            var june = new DateTimeRange(new DateTime(2026, 6, 1), new DateTime(2026, 7, 1));

            Assert.True(plan.ShouldUpdate(new ObjectUpdate(_project.SourceId, _sales, march)));
            Assert.False(plan.ShouldUpdate(new ObjectUpdate(_project.SourceId, _sales, june)));
            // A load of March that also overwrites June still reaches the plan's quarter.
            Assert.True(plan.ShouldUpdate(new ObjectUpdate(_project.SourceId, _sales, march, june)));
        }

        private sealed class Counted
        {
            public int? Count { get; set; }
        }

        [Fact]
        public void AFilterComparingANullableIntColumnWithADoubleKeepsTheFraction()
        {
            var count = IxbeDor.Insight.DataProcessing.Expressions.ObjectExpression.DatabaseColumn(_project.SourceId, "Sales", "Count", MetadataType.NullableInt);
            var filter = IxbeDor.Insight.DataProcessing.Expressions.ObjectExpression.LessThan(count, IxbeDor.Insight.DataProcessing.Expressions.ObjectExpression.Constant(1.5));
            var lambda = LinqExpressionBuilder.BuildDerived(filter, typeof(Counted), (model, column) => System.Linq.Expressions.Expression.Property(model, nameof(Counted.Count)));

            Assert.Equal(true, lambda.Compile().DynamicInvoke(new Counted { Count = 1 }));
        }

        [Fact]
        public void InsertTranslationSeriesKeepsTheRowsWhenTheTranslationTableReturnsNoRows()
        {
            var parameters = new ObjectQueryParameters { ObjectId = _sales };
            parameters.DrillDowns.Add(new QueryDrillDown(new DrillDownKey("Region")));
            var result = new ResultTable(new[] { new ResultRow(new[] { new ResultDrillDown("North") }, new[] { new ResultCell(15.0, null), ResultCell.Empty }) });
            var regions = new ObjectQueryParameters { ObjectId = ObjectId.Record(Guid.NewGuid(), "Regions") };

            new ResultTablePartsJoiner(parameters).InsertTranslationSeries(result, new List<Tuple<ObjectQueryParameters, ResultTable, int>> { Tuple.Create(regions, new ResultTable(), 1) },
                new[] { new ResultSeriesMapping(0, 0), new ResultSeriesMapping(1, 0) });

            Assert.Equal(15.0, result.Rows.Single().Values[0].Value);
        }

        [Fact]
        public void StartedNodeTakesAPlanThroughTheClientsAndCalculateOnItSumsTheRowsOfEachRegionAlsoAfterARestart()
        {
            var port = AdapterManagementTests.FreePort();
            using (var node = new NodeProgram(port))
            {
                // Written once ServiceHost.Open has returned.
                node.WaitFor("^Node service listening: .*INodeData");
                var link = new NodeLink("node", "127.0.0.1", port);
                var control = new NodeControlClient(link);
                Assert.Equal(Environment.ProcessorCount, control.GetServerParameters().ProcessorCount);
                node.WaitForClosedConnections();
                control.SetPlan(CreatePlan(new NodeParameters("node", new ServerParameters(4, 1UL << 30))).Servers.Single());

                // The plan's containers load in the node's background task, the only one it has run so far (it started
                // without a saved plan); until that task completes, a query is answered "locked".
                node.WaitFor(@"NodeService - Task #\d+ completed\.");
                node.WaitForClosedConnections();
                Func<string> sums = () => string.Join(";", new NodeDataClient(link).Calculate(SumOfAmountByRegion()).Rows.Select(row => row.DrillDowns[0] + "," + Convert.ToDouble(row.Values[0].Value)));
                Assert.Equal("East,1;North,15;South,10", sums());

                // Started again, the node loads the plan it saved in its settings.
                node.Restart();
                node.WaitFor("^Node service listening: .*INodeData");
                node.WaitFor(@"NodeService - Task #\d+ completed\.");
                Assert.Equal("East,1;North,15;South,10", sums());
            }
        }

        [Fact]
        public void CalculateOnANodeKeepsOnlyTheRegionOfAnEqualFilter()
        {
            // The project keeps strings as ASCII on nodes, so the node stores Region encoded.
            _project.ConfigurationSettings.StoreStringsAsAsciiOnNodes = true;
            var port = AdapterManagementTests.FreePort();
            using (var node = new NodeProgram(port))
            {
                node.WaitFor("^Node service listening: .*INodeData");
                var link = new NodeLink("node", "127.0.0.1", port);
                new NodeControlClient(link).SetPlan(CreatePlan(new NodeParameters("node", new ServerParameters(4, 1UL << 30))).Servers.Single());
                node.WaitFor(@"NodeService - Task #\d+ completed\.");
                node.WaitForClosedConnections();

                var query = SumOfAmountByRegion();
                query.DimensionIdFilters.Add("Region", FilterValue.Equal("North"));
                var rows = new NodeDataClient(link).Calculate(query).Rows;
                Assert.Equal("North,15", string.Join(";", rows.Select(row => row.DrillDowns[0] + "," + Convert.ToDouble(row.Values[0].Value))));
            }
        }

        [Fact]
        public void CalculateOnANodeFindsNoRowForATextFilterThatMatchesNoRegion()
        {
            var port = AdapterManagementTests.FreePort();
            using (var node = new NodeProgram(port))
            {
                node.WaitFor("^Node service listening: .*INodeData");
                var link = new NodeLink("node", "127.0.0.1", port);
                new NodeControlClient(link).SetPlan(CreatePlan(new NodeParameters("node", new ServerParameters(4, 1UL << 30))).Servers.Single());
                node.WaitFor(@"NodeService - Task #\d+ completed\.");
                node.WaitForClosedConnections();

                var query = SumOfAmountByRegion();
                query.DimensionIdFilters.Add("Region", FilterValue.Includes("West"));
                Assert.Empty(new NodeDataClient(link).Calculate(query).Rows);
            }
        }
    }
}
