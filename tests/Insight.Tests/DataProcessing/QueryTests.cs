/*
 * Integration and unit tests of the data reading layer, run against a MySQL test database. The
 * constructor creates the repository tables and a six-row Sales table, stores a Sales record
 * document, and builds a Project over that same connection. SumOfAmount and OfMetric build
 * ReaderParameters over the first quarter of 2026, and Read sends them to the metric or record
 * reader according to UseMetricReaders. Rows flattens a result into text for the assertions.
 * Further tests cover caching, R functions, translation tables, calendars, derived and percentile
 * metrics, SQL and object expressions, filters and in-memory functions.
 */
using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DataProcessing.R;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage.Repository;
using Xunit;
using RecordRollUpMethod = IxbeDor.Insight.DataDefs.Components.RecordRollUpMethod;

namespace Insight.Tests.DataProcessing
{
    public class QueryTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test works on its own database and project.
        /// </summary>
        private readonly TestDatabase _database = new TestDatabase();
        private readonly Project _project;
        /// <summary>
        /// Sales record id, used as both the series source and the scope drill-down source.
        /// </summary>
        private readonly ObjectId _sales;

        public QueryTests()
        {
            // A project of one stored record (Sales) and its event table, its documents in the
            // repository tables as the product keeps them.
            TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", "Repository.sql")), _database.ConnectionString);
            // North has 10, 5 and a NULL amount, South 7 and 3, and East 1; the sums are North 15,
            // South 10 and East 1 (total 26), and by month January 15, February 8 and March 3.
            TestDatabase.Execute("CREATE TABLE Sales (Time DATETIME, Region VARCHAR(20), Amount DOUBLE);" +
                "INSERT INTO Sales VALUES ('2026-01-05','North',10),('2026-01-20','North',5),('2026-02-03','South',7),('2026-02-10','East',1),('2026-03-01','South',3),('2026-03-05','North',NULL)", _database.ConnectionString);
            // Item ids equal the column names of the Sales table created above.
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

        public void Dispose() => _database.Dispose();

        /// <summary>
        /// Sum of Amount by the given drill-down, as the data service asks for a record series
        /// (record query) or an auto metric of a record field (metric query, no object id).
        /// </summary>
        private ReaderParameters SumOfAmount(bool recordQuery, ColumnDrillDown drillDown)
        {
            // With recordQuery the Sales id is passed as the object id; otherwise null is passed.
            // The interval from 1 January to 1 April 2026 covers all six rows.
            return new ReaderParameters(_project.SourceId, new CalendarOptions(1, DayOfWeek.Monday), recordQuery ? _sales : (ObjectId?)null)
            {
                Series = new[] { new ColumnAggregation(_sales, "Amount") { RollUpMethod = new RecordRollUpMethod(EStatementType.SUMFunctionForEvent) } }.ToList().AsReadOnly(),
                TimeInterval = DateTimeInterval.Create(new DateTime(2026, 1, 1), new DateTime(2026, 4, 1)),
                DrillDowns = new[] { drillDown }.ToDrillDownCollection().AsReadOnly(),
            };
        }

        private ResultTable Read(ReaderParameters parameters) => Read(parameters, out _);

        private ResultTable Read(ReaderParameters parameters, out int totalRows)
        {
            // Both readers take the same parameters and project; only the flag decides which one
            // runs.
            ObjectResultReader reader = parameters.UseMetricReaders
                ? new MetricResultReader(new ServiceContainer(), null) as ObjectResultReader
                : new RecordResultReader(new ServiceContainer(), null);
            return reader.GetValues(parameters, _project, out totalRows);
        }

        private static string Rows(ResultTable result) =>
            string.Join(";", result.Rows.Select(row => string.Join(",", row.DrillDowns.Select(d => d.ToString()).Concat(row.Values.Select(v => Convert.ToDouble(v.Value).ToString())))));

        [Fact]
        public void RecordQuerySumsTheEventsOfEachRegionWithTheirTotal()
        {
            var parameters = SumOfAmount(true, new ColumnScopeDrillDown("Region", _sales));
            // Totals mode is what fills TotalCells.
            parameters.CalculateTotalsMode = CalculateTotalsMode.Totals;

            var result = Read(parameters);

            // The total is 10+5+7+1+3 = 26; North's NULL adds nothing.
            Assert.Equal("East,1;North,15;South,10", Rows(result));
            Assert.Equal(26.0, Convert.ToDouble(result.TotalCells.Single().Value));
        }

        [Fact]
        public void MetricQuerySumsARecordFieldByMonth()
        {
            var result = Read(SumOfAmount(false, new ColumnTimeDrillDown(ETimeInterval.Month1)));

            // January is 10+5 = 15, February 7+1 = 8, and March 3 plus North's NULL = 3; the
            // second row starts on 1 February.
            Assert.Equal(new[] { 15.0, 8.0, 3.0 }, result.Rows.Select(row => Convert.ToDouble(row.Values[0].Value)));
            Assert.Equal(new DateTime(2026, 2, 1), result.Rows[1].DrillDowns[0].Time);
        }

        [Fact]
        public void TopAndBottomFiltersKeepTheEndsAndPutTheRestInOthers()
        {
            var top = SumOfAmount(false, new ColumnScopeDrillDown("Region", _sales));
            // Top 2 by the series keeps North (15) and South (10); East's 1 goes to OtherCells,
            // and the total still covers all three regions.
            top.DrillDownFilter = new IxbeDor.Insight.DataProcessing.DrillDownFilter(DrillDownFilterType.Top, 2, (ColumnScopeDrillDown)top.DrillDowns[0], top.Series[0]);
            top.CalculateTotalsMode = CalculateTotalsMode.Both;
            var bottom = SumOfAmount(false, new ColumnScopeDrillDown("Region", _sales));
            // Bottom 1 keeps only the smallest region, East.
            bottom.DrillDownFilter = new IxbeDor.Insight.DataProcessing.DrillDownFilter(DrillDownFilterType.Bottom, 1, (ColumnScopeDrillDown)bottom.DrillDowns[0], bottom.Series[0]);

            var topResult = Read(top);
            Assert.Equal("North,15;South,10", Rows(topResult));
            Assert.Equal(1.0, Convert.ToDouble(topResult.OtherCells.Single().Value));
            Assert.Equal(26.0, Convert.ToDouble(topResult.TotalCells.Single().Value));
            Assert.Equal("East,1", Rows(Read(bottom)));
        }

        [Fact]
        public void PagesOfSortedRowsAreReadWithTheRowCountOnTheFirstPage()
        {
            // The same paging must hold for both the record reader and the metric reader.
            foreach (var recordQuery in new[] { true, false })
            {
                ReaderParameters Page(int start, int size)
                {
                    var parameters = SumOfAmount(recordQuery, new ColumnScopeDrillDown("Region", _sales));
                    // Sorting by the series with SortOptions(false) gives the descending order
                    // shown by the assertions (15, 10, 1).
                    parameters.Sorting = ReadOnlyOrderedDictionary<ReaderColumn, SortOptions>.Create(new[] { new System.Collections.Generic.KeyValuePair<ReaderColumn, SortOptions>(parameters.Series[0], new SortOptions(false)) });
                    parameters.Paging = new PagingOptions(start, size);
                    // On MySQL only a row-count query counts the rows (QueryExtensions).
                    parameters.CalculateRowCountMode = CalculateRowCountMode.CustomQuery;
                    return parameters;
                }

                // The first page holds two rows and reports all 3 rows in total; the page starting
                // at offset 2 holds the last row.
                Assert.Equal("North,15;South,10", Rows(Read(Page(0, 2), out var total)));
                Assert.Equal(3, total);
                Assert.Equal("East,1", Rows(Read(Page(2, 2))));
            }
        }

        [Fact]
        public void PercentileRankFollowsTheValues()
        {
            var parameters = SumOfAmount(false, new ColumnScopeDrillDown("Region", _sales));
            parameters.Series[0].IsPercentileRank = true;

            // ((rank - 1) + count / 2) / total * 100 for 1, 15, 10 of three regions
            Assert.Equal(new[] { "East,17", "North,83", "South,50" }, Rows(Read(parameters)).Split(';').OrderBy(row => row));
        }

        // North: 10, 5 and a null; South: 7, 3; East: 1. First/last sort by Time, the weighted average weighs by Amount.
        [Theory]
        [InlineData(EStatementType.NumberFunctionForEvent, null, "East,1;North,2;South,2")]
        [InlineData(EStatementType.MinimumFunctionForEvent, null, "East,1;North,5;South,3")]
        [InlineData(EStatementType.MEANFunctionForEvent, null, "East,1;North,7.5;South,5")]
        [InlineData(EStatementType.MEANWeightedByFunctionForEvent, "Amount", "East,1;North,8.333;South,5.8")]
        [InlineData(EStatementType.DisplayRangeMinMaxFunctionForEvent, null, "East,1 - 1;North,5 - 10;South,3 - 7")]
        [InlineData(EStatementType.SpreadFunctionForEvent, null, "East,0;North,5;South,4")]
        [InlineData(EStatementType.FirstFunctionForEvent, "Time", "East,1;North,10;South,7")]
        [InlineData(EStatementType.LASTFunctionForEvent, "Time", "East,1;North,;South,3")]
        [InlineData(EStatementType.OneStandartDiviationFunctionForEvent, null, "East,;North,3.536;South,2.828")]
        public void EachRollUpAggregatesTheRowsOfARegion(EStatementType kind, string field, string expected)
        {
            var parameters = SumOfAmount(true, new ColumnScopeDrillDown("Region", _sales));
            parameters.Series[0].RollUpMethod = new RecordRollUpMethod(kind) { ReferencedField = field };

            // Doubles are rounded to 3 places, and other values such as range text print as they
            // are, so a null prints empty. Weighted by Amount, North is (10·10+5·5)/15 = 8.333;
            // the standard deviation of North's 10 and 5 is √12.5 = 3.536; East's single value has
            // none; North's last row by Time (5 March) has a NULL Amount.
            Assert.Equal(expected, string.Join(";", Read(parameters).Rows.Select(row => row.DrillDowns[0] + "," + (row.Values[0].Value is double d ? Math.Round(d, 3) : row.Values[0].Value))));
        }

        [Fact]
        public void TheReadersCacheServesARepeatedQueryUntilItsRecordChanges()
        {
            using (var cache = new ReadersCache())
            {
                // Counts how often the cache calls the read delegate instead of serving a stored
                // result.
                var reads = 0;
                ResultTable Get() => cache.GetValue(ReadersCache.CreateParameters(SumOfAmount(false, new ColumnTimeDrillDown(ETimeInterval.Month1))), _project, () => { reads++; return Read(SumOfAmount(false, new ColumnTimeDrillDown(ETimeInterval.Month1))); });

                var first = Get();
                // The second identical request is served from the cache, so the same object is
                // returned.
                Assert.Same(first, Get());
                // Clearing the project's entries for the Sales record forces the next request to
                // read again, so reads ends at 2.
                cache.Clear(_project.Id, new[] { _sales });
                Assert.NotSame(first, Get());
                Assert.Equal(2, reads);
            }
        }

        /// <summary>
        /// ISettingsManager backed by a dictionary; GetValueOrDefault returns null for a missing
        /// name, and the overload with lastValue ignores that argument.
        /// </summary>
        private sealed class Settings : Dictionary<string, string>, ISettingsManager
        {
            public string GetSetting(string name) => this.GetValueOrDefault(name);
            public string GetSetting(string name, string lastValue) => GetSetting(name);
            public bool IsAzure => false;
            public IEnumerable<string> FindKeys(Func<string, bool> predicate) => Keys.Where(predicate);
        }

        /// <summary>
        /// An R function over the rows of a table, run by Rscript (RScript.exe in Insight.RServerPath),
        /// which reads and writes the table through RODBC and a MariaDB ODBC DSN.
        /// </summary>
        [Fact]
        public void AnRFunctionWritesItsResultForEachRow()
        {
            // A fresh temporary folder serves as both the R server path and the file root for this
            // test.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // Rscript is copied under the name RScript.exe, the file name the summary says is run
            // from Insight.RServerPath.
            File.Copy("/usr/bin/Rscript", Path.Combine(folder, "RScript.exe"));
            // The DSN insight_r points at the local MariaDB server, and ODBCINI tells the ODBC
            // driver manager to read this file.
            File.WriteAllText(Path.Combine(folder, "odbc.ini"), "[insight_r]\nDriver=MariaDB Unicode\nServer=127.0.0.1\nPort=3306\nInitStmt=SET sql_mode=ANSI_QUOTES\n");
            Environment.SetEnvironmentVariable("ODBCINI", Path.Combine(folder, "odbc.ini"));
            _project.DeployConnection.SystemDataSourceName = "insight_r";
            // y starts out NULL in every row, and the function fills it from x: 1, 2.5 and NULL.
            TestDatabase.Execute("CREATE TABLE RData (__ID INT, x DOUBLE, y DOUBLE); INSERT INTO RData VALUES (1, 1, NULL), (2, 2.5, NULL), (3, NULL, NULL)", _database.ConnectionString);
            var function = new RFunction { Id = Guid.NewGuid(), Name = "Twice", Script = "OutputData <- InputData$x * 2" };
            function.DataArguments.Add(new DimensionItem { Id = "x", Type = ETypeKind.Float });
            Save(function);

            // The mapping writes the function's result to column y, matching rows by __ID and
            // passing column x as the function's data argument.
            RProvider.Create(new Settings { ["Insight.RServerPath"] = folder, ["Insight.DataService.FileRootDirectory"] = folder })
                .CalculateRFunctions(_project, new SqlTable("RData"), "__ID", new[] { new RFunctionMapping(ObjectId.RFunction(function), "y", MetadataType.NullableFloat, MetadataType.NullableFloat, new[] { "x" }, new object[0]) });

            // GROUP_CONCAT skips NULLs, so "2,5" is 1·2 and 2.5·2, while the third row's NULL x
            // yields no value.
            Assert.Equal("2,5", _database.Scalar("SELECT GROUP_CONCAT(y ORDER BY __ID) FROM RData"));
        }

        [Fact]
        public void ATranslationTableNamesTheRegionsOfARecordQuery()
        {
            TestDatabase.Execute("CREATE TABLE RegionNames (ItemId VARCHAR(20), Name VARCHAR(20)); INSERT INTO RegionNames VALUES ('North','Nord'),('South','Sued'),('East','Ost')", _database.ConnectionString);
            var table = new TranslationTable { Id = Guid.NewGuid(), Name = "RegionNames", DBName = "RegionNames" };
            table.Items.Add(new DimensionItem { Id = "Item Id", DBName = "ItemId", DisplayName = "Id", Type = ETypeKind.String });
            table.Items.Add(new DimensionItem { Id = "Name", DBName = "Name", DisplayName = "Name", Type = ETypeKind.String });
            Save(table);
            // The Region item of the stored record has to name the table for the translated
            // drill-down to use it.
            _project.Records[_sales].Items["Region"].TranslationTable = new DocumentReference<TranslationTable>(table);
            var parameters = SumOfAmount(true, new ColumnScopeDrillDown("Region", _sales) { Translation = TranslationOptions.TranslationTable(ObjectId.Create(table)) });

            // Labels read "Name (Id)", and the rows keep the order of the ids (East, North,
            // South).
            Assert.Equal("Ost (East),1;Nord (North),15;Sued (South),10", Rows(Read(parameters)));
        }

        [Fact]
        public void ACustomCalendarDropsTheDaysItDoesNotWork()
        {
            // The calendar works Monday to Friday and is closed on 20 January 2026; days with no
            // interval set are treated as not working.
            var calendar = new CalendarObject { Id = Guid.NewGuid(), Name = "Weekdays", Exceptions = { new CalendarException { Date = new DateTime(2026, 1, 20), Closed = true } } };
            foreach (var day in new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday })
                calendar.MainSchedule.DayOfWeekIntervals[day] = new TimeInterval();
            var parameters = SumOfAmount(false, new ColumnTimeDrillDown(ETimeInterval.Day1));
            parameters.CustomCalendar = calendar.ToCustomCalendar();

            // Sunday 1 March and the closed 20 January are left out.
            Assert.Equal(new[] { 10.0, 7, 1 }, Read(parameters).Rows.Select(row => Convert.ToDouble(row.Values[0].Value)));
        }

        /// <summary>
        /// Every save uses a new user, and the storage must be the DirectDocumentStorage the
        /// constructor created.
        /// </summary>
        private void Save(IIdentifiable document) => ((DirectDocumentStorage)_project.Storage).SaveDocument(document, new User { ID = Guid.NewGuid().ToString(), Name = "tester" });

        /// <summary>
        /// A metric over the Sales record as the studio saves it: its value is a record field or
        /// derived field (with a transformation), read on demand (no storage settings).
        /// </summary>
        private StandardMetric SaveMetric(string value, string transformation = null, DerivedField derived = null)
        {
            // The metric's value dimension is Value, filled from whichever record field or derived
            // field the value link names.
            var metric = new StandardMetric { Id = Guid.NewGuid(), Name = "M" + value, ValueDimensionId = "Value", ResultFormat = new InsightObjectReference<Format>(Guid.NewGuid(), "N") };
            var source = new DBMappingSource<RecordDocument> { SourceDocument = _project.Records[_sales].AsReference(), Configuration = _project.SolutionConfiguration };
            if (derived != null)
                source.DerivedFields.Add(derived);
            // The links map record fields to metric dimensions: Time to Row Time, Region to
            // Region, and the given value to Value, with an optional transformation such as SUM.
            source.Links.Add(new MappingSourceLink("Time", "Row Time"));
            source.Links.Add(new MappingSourceLink("Region", "Region"));
            source.Links.Add(new MappingSourceLink(value, "Value") { Transformation = transformation });
            metric.DBMapping.RootSources.Add(source);
            // DBName drops the "Row " prefix, so Row Time is stored in a column named Time.
            foreach (var (id, type, purpose) in new[] { ("Row Time", ETypeKind.DateTime, DimensionPurpose.Time), ("Region", ETypeKind.String, DimensionPurpose.Dimension), ("Value", ETypeKind.Float, DimensionPurpose.Value) })
                metric.Dimensions.Add(new MetricDimensionItem { Id = id, DBName = id.Replace("Row ", ""), DisplayName = id, Type = type, Purpose = purpose });
            Save(metric);
            return metric;
        }

        /// <summary>
        /// No object id is passed, and the series is the metric itself over the same first quarter
        /// of 2026.
        /// </summary>
        private ReaderParameters OfMetric(Metric metric, ColumnDrillDown drillDown) => new ReaderParameters(_project.SourceId, new CalendarOptions(1, DayOfWeek.Monday), null)
        {
            Series = new[] { new ColumnAggregation(ObjectId.Create(metric)) }.ToList().AsReadOnly(),
            TimeInterval = DateTimeInterval.Create(new DateTime(2026, 1, 1), new DateTime(2026, 4, 1)),
            DrillDowns = new[] { drillDown }.ToDrillDownCollection().AsReadOnly(),
        };

        [Fact]
        public void ACalculatedMetricDoublesTheMetricItNames()
        {
            var metric = SaveMetric("Amount", "SUM");
            var operand = new AnotherKPIOperand { Id = Guid.NewGuid(), Metric = new DocumentReference<Metric>(metric), KPIResultType = ETypeKind.Float };
            var derived = new DerivedMetric { Id = Guid.NewGuid(), Name = "Doubled", ResultFormat = metric.ResultFormat, Statement = new MathExpression(new BaseExpressionElement[] { operand, Operator.Multiply, new Constant("2", ETypeKind.Float) }) };
            // The operand's dimensions tell the derived metric which of the named metric's
            // dimensions it reads.
            derived.AllDimensionsInfo.Add(new DerivedMetricDimensionInfo { OperandId = operand.Id, Dimensions = { "Row Time", "Value" } });
            Save(derived);

            // The monthly sums 15, 8 and 3 are doubled to 30, 16 and 6.
            Assert.Equal(new[] { 30.0, 16, 6 }, Read(OfMetric(derived, new ColumnTimeDrillDown(ETimeInterval.Month1))).Rows.Select(row => Convert.ToDouble(row.Values[0].Value)));
        }

        [Fact]
        public void AMetricOfThe90thPercentileTakesTheRankedRowOfEachRegion()
        {
            var percentile = new SpecialAggregationFunctionOperand("Percentile", new[] { "Percent", "Value" });
            // The Percent argument is 90, and the Value argument is the Amount field of the Sales
            // table.
            percentile.ArgumentsStatements[0] = new MathExpression(new Constant("90", ETypeKind.Float));
            percentile.ArgumentsStatements[1] = new MathExpression(new FieldOperand("Amount") { TableAlias = "Sales" });
            var metric = SaveMetric("P90", derived: new DerivedField(new MathExpression(percentile), ETypeKind.Float, "P90"));

            // Row ROUND(90% of the count): North null, 5, 10 → 10; South 3, 7 → 7.
            Assert.Equal("East,1;North,10;South,7", Rows(Read(OfMetric(metric, new ColumnScopeDrillDown("Region", ObjectId.Create(metric))))));
        }

        [Fact]
        public void SubAggregationsSummarizeTheRowsOfAMetricQuery()
        {
            var parameters = SumOfAmount(false, new ColumnScopeDrillDown("Region", _sales));
            // The sub-aggregations summarize the per-region sums 1, 15 and 10: the range is 1 to
            // 15 and the maximum is 15.
            parameters.Series[0].SubAggregations = new[] { AggregationKind.Range, AggregationKind.Max }.ToHashSet().AsReadOnly();
            parameters.CalculateTotalsMode = CalculateTotalsMode.Totals;

            var total = Read(parameters).TotalCells.Single().SubAggregations;
            Assert.Equal("1.00000 - 15.00000", total[AggregationKind.Range]);
            Assert.Equal(15.0, Convert.ToDouble(total[AggregationKind.Max]));
        }

        [Fact]
        public void AMetricQueryTakesTheMedianOfEachRegion()
        {
            var parameters = SumOfAmount(false, new ColumnScopeDrillDown("Region", _sales));
            parameters.Series[0].RollUpMethod = new RecordRollUpMethod(EStatementType.MedianFunctionForEvent);

            // North's null row counts and sorts first: null, 5, 10.
            Assert.Equal("East,1;North,5;South,5", Rows(Read(parameters)));
        }

        [Fact]
        public void ReplaceChangesTheSearchedTextInsideTheSource()
        {
            // Replace builds SQL that replaces every "-" in the source text with " and ".
            var replace = new SqlConstant("North-East").Replace(new SqlConstant("-"), new SqlConstant(" and "));

            Assert.Equal("North and East", _database.Scalar("SELECT " + replace.GetSql(new SqlQueryEnvironment(_database.Connection))));
        }

        [Fact]
        public void AnOpenRangeIntersectedWithAFiniteOneKeepsTheFiniteBounds()
        {
            var quarter = new DateTimeRange(new DateTime(2026, 1, 1), new DateTime(2026, 4, 1));

            // The infinite range intersected with the quarter gives the quarter; a range with no
            // start keeps the quarter's start and its own end of 1 February.
            Assert.Equal(quarter, DateTimeRange.Infinity * quarter);
            Assert.Equal(new DateTimeRange(new DateTime(2026, 1, 1), new DateTime(2026, 2, 1)), new DateTimeRange(null, new DateTime(2026, 2, 1)) * quarter);
        }

        [Fact]
        public void TheTextOfASumTimesAValueShowsTheSumGrouped()
        {
            // The sum is an operand of a multiplication, so its text has to be bracketed.
            var expression = ObjectExpression.Multiply(ObjectExpression.Add(ObjectExpression.Constant(1), ObjectExpression.Constant(2)), ObjectExpression.Constant(3));

            Assert.Equal("(1 + 2) * 3", expression.ToExpressionString());
        }

        [Fact]
        public void AnExpressionKindCrossesTheDataContractSerializer()
        {
            var serializer = new DataContractSerializer(typeof(ObjectExpressionKind));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, ObjectExpressionKind.Multiply);
                // The stream is rewound so the serializer reads back what it just wrote.
                stream.Position = 0;

                Assert.Equal(ObjectExpressionKind.Multiply, serializer.ReadObject(stream));
            }
        }

        [Fact]
        public void ReplacingTheParametersOfAFilterKeepsThoseOfTheDerivedFieldItNames()
        {
            // The Limit parameter has a Float value type and a default of 5.
            var limit = new IxbeDor.Insight.DataDefs.CalculationParameters.Parameter(Guid.NewGuid(), "Limit") { Type = "Float", ValueType = ETypeKind.Float, DefaultValue = 5.0 };
            Save(limit);
            var operand = new CustomQueryParameterOperand(new CustomQueryParameter(IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ECustomQueryParameter.Parameter, new DocumentReference<IxbeDor.Insight.DataDefs.CalculationParameters.Parameter>(limit), "<Limit>"));
            // The derived field is saved as the constant 0; its expression is replaced only in
            // memory afterwards.
            var derived = new DerivedField(new MathExpression(new Constant("0", ETypeKind.Float)), ETypeKind.Float, "Limit");
            var metric = SaveMetric("Limit", derived: derived);
            // The metric as the query builders hold it: its derived field reads the parameter.
            derived.TransformationExpression = new MathExpression(operand);

            // The filter names the derived field Limit, whose expression now reads the parameter.
            new QueryParameters(metric, _project).ReplaceParameters(new MathExpression(new FieldOperand("Limit") { TableAlias = "Sales" }));

            // A later query over the same metric still finds the derived field's parameter.
            Assert.Single(new QueryParameters(metric, _project).Parameters);
        }

        [Fact]
        public void ABracketedSumTimesANegatedValueIsConverted()
        {
            // The tokens are ( 1 + 2 ) * - 3; the minus directly after the multiplication is a
            // unary negation of 3.
            var formula = new MathExpression(new BaseExpressionElement[] { new Operator(EOperatorType.LeftBracket), new Constant("1", ETypeKind.Int), Operator.Add, new Constant("2", ETypeKind.Int),
                new Operator(EOperatorType.RightBracket), Operator.Multiply, Operator.Sub, new Constant("3", ETypeKind.Int) });

            Assert.Equal("(1 + 2) * -3", formula.AsObjectExpression().ToExpressionString());
        }

        [Fact]
        public void TruncInMemoryCutsTheDigitsPastTheGivenPlace()
        {
            var trunc = InMemoryFunctions.CreateFunction("TRUNC", System.Linq.Expressions.Expression.Constant(2.567), System.Linq.Expressions.Expression.Constant(2));

            // TRUNC to 2 places cuts 2.567 to 2.56 rather than rounding it to 2.57.
            Assert.Equal(2.56, System.Linq.Expressions.Expression.Lambda<Func<double?>>(trunc).Compile()());
        }

        [Fact]
        public void AnEqualFilterTellsLetterCaseApartAsEqualIgnoreCaseDoesNot()
        {
            Assert.False(FilterValue.Equal("North").IsSatisfy("north"));
            Assert.True(FilterValue.NotEqual("North").IsSatisfy("north"));
            Assert.True(FilterValue.EqualIgnoreCase("North").IsSatisfy("north"));
        }

        [Fact]
        public void ReducingAnEqualAndAnInFilterKeepsOnlyTheValueBothAllow()
        {
            // Equal North and In (North, South) both allow only North, so the reduced filter is a
            // single WhereIn of North.
            var reduced = new[] { FilterValue.Equal("North"), FilterValue.In(new object[] { "North", "South" }) }.Reduce().Single();

            Assert.Equal(EFilterType.WhereIn, reduced.FilterType);
            Assert.Equal(new object[] { "North" }, reduced.Values);
        }

        [Fact]
        public void AFinancialYearShiftedByElevenMonthsStartsInDecember()
        {
            var start = InMemoryFunctions.CreateFunction("FINANCIAL_YEAR_START", System.Linq.Expressions.Expression.Constant(new DateTime(2026, 12, 15)), System.Linq.Expressions.Expression.Constant(11));

            // With an eleven-month shift, the year containing 15 December 2026 starts on 1
            // December 2026.
            Assert.Equal(new DateTime(2026, 12, 1), System.Linq.Expressions.Expression.Lambda<Func<DateTime?>>(start).Compile()());
        }

        [Fact]
        public void MonthsCompletedWithEveryRegionSortTheRowWithoutARegionFirst()
        {
            // The extra January row has no region and an amount of 2.
            TestDatabase.Execute("INSERT INTO Sales VALUES ('2026-01-07',NULL,2)", _database.ConnectionString);
            var parameters = SumOfAmount(false, new ColumnTimeDrillDown(ETimeInterval.Month1));
            parameters.DrillDowns = new ColumnDrillDown[] { new ColumnTimeDrillDown(ETimeInterval.Month1), new ColumnScopeDrillDown("Region", _sales) }.ToDrillDownCollection().AsReadOnly();
            // Both drill-downs, month first and then region, are sorted with SortOptions(true).
            parameters.Sorting = ReadOnlyOrderedDictionary<ReaderColumn, SortOptions>.Create(parameters.DrillDowns.Select(drillDown => new KeyValuePair<ReaderColumn, SortOptions>(drillDown, new SortOptions(true))));
            parameters.ShowAllTimeIntervals = EShowAllTimeIntervals.Internal;

            // January has a row without a region; the other regions are added to it empty.
            Assert.Equal(new object[] { null, "East", "North", "South" }, Read(parameters).Rows.Take(4).Select(row => row.DrillDowns[1].Value));
        }

        [Fact]
        public void ACalculatedMetricReadsTheMetricItNamesUnderThatMetricsUserFilter()
        {
            // The named metric filters Region by Regions, and the derived metric filters its
            // Region by Areas.
            var regions = new InsightObjectReference<Filter>(Guid.NewGuid(), "Regions");
            var areas = new InsightObjectReference<Filter>(Guid.NewGuid(), "Areas");
            var metric = SaveMetric("Amount", "SUM");
            metric.Dimensions["Region"].Filter = regions;
            Save(metric);
            var operand = new AnotherKPIOperand { Id = Guid.NewGuid(), Metric = new DocumentReference<Metric>(metric), KPIResultType = ETypeKind.Float };
            var derived = new DerivedMetric { Id = Guid.NewGuid(), Name = "Doubled", ResultFormat = metric.ResultFormat, Statement = new MathExpression(new BaseExpressionElement[] { operand, Operator.Multiply, new Constant("2", ETypeKind.Float) }) };
            derived.Dimensions.Add(new MetricDimensionItem { Id = "Region", DBName = "Region", DisplayName = "Region", Type = ETypeKind.String, Purpose = DimensionPurpose.Dimension, Filter = areas });
            derived.AllDimensionsInfo.Add(new DerivedMetricDimensionInfo { OperandId = operand.Id, Dimensions = { "Row Time", "Region", "Value" } });
            Save(derived);
            var parameters = OfMetric(derived, new ColumnTimeDrillDown(ETimeInterval.Month1));
            // The user sees North under both filters; the metric is read under its own (Regions).
            parameters.UserFilters = ReadOnlyUserFilterValues.Create(new[] { regions, areas }.Select(filter => new KeyValuePair<UserFilterKey, string[]>(new UserFilterKey(filter.Id, filter.Name), new[] { "North" })));

            // In January, North sums to 10+5 = 15 under the Regions filter, and doubled this is
            // 30.
            Assert.Equal(30.0, Convert.ToDouble(Read(parameters).Rows[0].Values[0].Value));
        }
    }
}
