/*
 * Tests two external reads: rows read from a database table through a record's mapping, and a web
 * service call whose argument gets a value on a nested structure. xUnit builds a new instance for
 * each test, so each test gets its own database, which Dispose drops. The first test creates a
 * table, a data source, a record mapping with a derived field, and an in-memory document storage
 * served through a transparent proxy. It then runs the query generator, the mapper builder and the
 * data provider in that order and collects each event's data. The second test describes a web
 * service field by a type path and checks what the client received, even though extraction throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.DBMetadata;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.ExternalData;
using Xunit;

namespace Insight.Tests.Storage
{
    public class ExternalDataReaderTests : IDisposable
    {
        private readonly TestDatabase _database = new TestDatabase();

        public void Dispose() => _database.Dispose();

        /// <summary>
        /// A document storage holding a few documents in memory (load, get all, singleton).
        /// </summary>
        internal class MemoryStorage : RealProxy
        {
            /// <summary>
            /// The documents are kept in the order given, and each lookup takes the first one whose
            /// type matches.
            /// </summary>
            private readonly List<IIdentifiable> _documents;

            public MemoryStorage(params IIdentifiable[] documents) : base(typeof(IDocumentStorage)) { _documents = documents.ToList(); }

            /// <summary>
            /// Handles every call made on the IDocumentStorage proxy. For a generic method the
            /// generic argument picks the document type; otherwise any IIdentifiable matches. The
            /// matching documents are then used according to the method name.
            /// </summary>
            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var method = (MethodInfo)call.MethodBase;
                // For example, GetAllDocuments<DataSourceTable> gives type DataSourceTable, so
                // found holds only the table.
                var type = method.IsGenericMethod ? method.GetGenericArguments()[0] : typeof(IIdentifiable);
                var found = _documents.Where(type.IsInstanceOfType).ToList();
                object result;
                if (method.Name == "GetAllDocuments")
                {
                    // The array is built with the return type's element type, because an
                    // IIdentifiable[] could not be returned where a DataSourceTable[] is expected.
                    var array = Array.CreateInstance(method.ReturnType.GetElementType(), found.Count);
                    Array.Copy(found.ToArray(), array, found.Count);
                    result = array;
                }
                else if (method.Name == "LoadOrCreateDocument")
                    result = found.FirstOrDefault() ?? Activator.CreateInstance(type);
                else if (method.Name == "LoadDocument")
                    result = found.First(d => d.Id == ((call.Args[0] as IDocumentReference)?.Id ?? (Guid)call.Args[0]));
                else
                    throw new NotSupportedException(method.Name);
                // The arguments go back unchanged, so no out parameter is filled.
                return new ReturnMessage(result, call.Args, call.ArgCount, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void TheDataLoadReadsTheTableRowsThroughTheRecordMapping()
        {
            // Two rows, so the test expects two results.
            TestDatabase.Execute("CREATE TABLE orders (amount DOUBLE, region VARCHAR(20)); INSERT INTO orders VALUES (10, 'North'), (5, 'South')", _database.ConnectionString);
            var dataSource = new DataSource("ds", _database.Connection) { Id = Guid.NewGuid() };
            var table = new DataSourceTable { Id = Guid.NewGuid(), Name = "orders" };
            table.Fields.Add(new DataSourceField("amount", ETypeKind.Float));
            table.Fields.Add(new DataSourceField("region", ETypeKind.String));
            var record = new RecordDocument { Id = Guid.NewGuid(), Name = "Orders" };
            record.Items.Add(new DimensionItem { Id = "Amount", Type = ETypeKind.Float, DBName = "AMOUNT" });
            record.Items.Add(new DimensionItem { Id = "Region", Type = ETypeKind.String, DBName = "REGION" });
            // Double has no table column behind it; it is fed by the link from the derived field
            // "double" below.
            record.Items.Add(new DimensionItem { Id = "Double", Type = ETypeKind.Float, DBName = "DOUBLEAMOUNT" });
            var source = new DBMappingSource<DataSourceTable> { SourceDocument = new DocumentReference<DataSourceTable>(table), DeploySource = dataSource, Alias = "o" };
            source.Links.Add(new MappingSourceLink("amount", "Amount"));
            source.Links.Add(new MappingSourceLink("region", "Region"));
            // A derived field's constant is written into the select list, not bound.
            var twice = new MathExpression();
            twice.ExpressionElements.Add(new FieldOperand("amount", ETypeKind.Float) { TableAlias = "o" });
            twice.ExpressionElements.Add(new Operator(EOperatorType.Multiplication));
            twice.ExpressionElements.Add(new Constant("2", ETypeKind.Float));
            // The derived field is amount times 2, with the field qualified by the source alias
            // "o".
            source.DerivedFields.Add(new DerivedField(twice, ETypeKind.Float, "double") { InternalCalculation = true });
            source.Links.Add(new MappingSourceLink("double", "Double"));
            record.DBMapping.RootSources.Add(source);
            // The transparent proxy routes every IDocumentStorage call to MemoryStorage.Invoke.
            var storage = (IDocumentStorage)new MemoryStorage(dataSource, table, record,
                new SolutionConfiguration { Id = Guid.NewGuid(), DataSource = new DocumentReference<DataSource>(dataSource) }).GetTransparentProxy();

            // As the data load's record executor does it.
            var rowMapper = QueryGenerator.GenerateRecordQueries(record, storage, dataSource.Connection, false);
            var mappers = new RowDataMappersBuilder(storage).GetOrGenerateMapper(new[] { record });
            mappers.SetRowMapperDefinition(rowMapper);
            var query = new ExternalQueryDefinition(rowMapper, mappers.GetMapperByIdealId(record.Id), false) { Mappers = mappers };
            // The date parameters span the whole DateTime range, so no row is left out by dates.
            query.Parameters.Add(new ParameterContainer("<FromDate>", DateTime.MinValue, ETypeKind.DateTime));
            query.Parameters.Add(new ParameterContainer("<ToDate>", DateTime.MaxValue, ETypeKind.DateTime));
            var rows = new List<object[]>();
            // Each raised event carries one row's values, and these are gathered in rows.
            new BaseExternalDataProvider(new DataReadersManager()).Execute(query, args => rows.Add(args.RealEvent.Data), false, new ExecutionContainer());

            // The row values follow the record items: index 0 is Amount, 1 is Region, 2 is Double.
            // North gives 10 and 10*2=20, so "North 10 20". Sorting keeps the check independent of
            // the order the rows come back in.
            Assert.Equal(new[] { "North 10 20", "South 5 10" }, rows.Select(r => $"{r[1]} {r[0]} {r[2]}").OrderBy(s => s));
        }

        public class WSQuery { public WSRegion Region { get; set; } }

        public class WSRegion { public string Code { get; set; } }

        /// <summary>
        /// A web service client stand-in that keeps the argument of its call.
        /// </summary>
        public class WSClient
        {
            /// <summary>
            /// Static, so the value is still there after the extractor's own client instance is
            /// gone.
            /// </summary>
            public static WSQuery Received;

            /// <summary>
            /// Returning null gives the extractor an empty reply.
            /// </summary>
            public string Find(WSQuery query) { Received = query; return null; }
        }

        [Fact]
        public void AWebServiceCallCarriesAValueSetOnANestedStructure()
        {
            // The type path WSSchema gives a member of a structure inside the parameter structure.
            var field = new DataSourceWSField { Name = "WSQuery.query.Region.Code(In)", TypePath = new List<StructureType>
            {
                new StructureType(typeof(WSQuery).FullName, EStructureType.Class), new StructureType("Region", EStructureType.Property),
                new StructureType(typeof(WSRegion).FullName, EStructureType.Class), new StructureType("Code", EStructureType.Property),
            } };
            field.SetWSType(typeof(string));
            var method = new DataSourceWSMethod { Id = Guid.NewGuid(), Name = "Find" };
            method.Fields.Add(field);
            // The data source names WSClient by its full type name, looked up in the assembly
            // passed to Extract.
            var info = new DataSource("ws", new ConnectionInformation("WS", "WS", "http://localhost/ws")) { TypeName = typeof(WSClient).FullName, TriesCount = 1 };
            var source = new DBMappingDataSource { SourceDocument = new DocumentReference<DataSourceTable>(method) };
            // The parameter is keyed by the field's name and carries the value "N1" for
            // Region.Code.
            var parameters = new List<ParameterContainer> { new ParameterContainer(field.Name, "N1", ETypeKind.String) };

            // The reply is not parsed here (there is no generated extractor), so the extraction fails after the call.
            string call;
            Assert.ThrowsAny<Exception>(() => WSDataExtractor.Extract(typeof(WSClient).Assembly, info, source, null, parameters, out call));
            // The null-conditional chain makes a missing call fail as an unequal value rather than
            // a NullReferenceException.
            Assert.Equal("N1", WSClient.Received?.Region?.Code);
        }
    }
}
