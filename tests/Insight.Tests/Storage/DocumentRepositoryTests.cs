/*
 * Exercises the document repository against a fresh test database loaded with the MySQL
 * Repository.sql schema. The tests cover saving, listing, loading and deleting through
 * DirectDocumentStorage, merging between two databases with MergeProvider, and saving alert
 * messages to an admin database built from Admin.sql and Repository.sql. Most reads go through a
 * new storage instance, so they do not come from the instance that saved. Two tests reach the
 * internal types ChangesNode and DocumentCache by reflection, so their type names, method names
 * and parameter lists must match those types exactly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Storage.Repository;
using IxbeDor.Insight.Storage.RepositoryMerge;
using Xunit;

namespace Insight.Tests.Storage
{
    public class DocumentRepositoryTests : IDisposable
    {
        private readonly TestDatabase _database = new TestDatabase();

        /// <summary>
        /// xUnit builds a new instance of the class for each test, and with it a new TestDatabase,
        /// so each test starts from empty repository tables.
        /// </summary>
        public DocumentRepositoryTests()
        {
            // The repository's tables, as the product ships them.
            var script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", "Repository.sql"));
            TestDatabase.Execute(script, _database.ConnectionString);
        }

        public void Dispose() => _database.Dispose();

        [Fact]
        public void ADocumentIsSavedListedLoadedAndDeleted()
        {
            var storage = new DirectDocumentStorage(_database.Connection);
            var user = new User { ID = Guid.NewGuid().ToString(), Name = "tester" };
            var parameter = new Parameter(Guid.NewGuid(), "Region") { Type = "text", ValueType = IxbeDor.Insight.Common.ETypeKind.String, DefaultValue = "North" };

            storage.SaveDocument(parameter, user);

            var loaded = new DirectDocumentStorage(_database.Connection).LoadDocument<Parameter>(parameter.Id);
            Assert.Equal("Region", loaded.Name);
            Assert.Equal("text", loaded.Type);
            Assert.Equal("North", loaded.DefaultValue);
            // Exactly one Parameter is listed, which relies on the fresh database holding none
            // before the save.
            Assert.Single(storage.GetAllDocuments<Parameter>());

            storage.Delete(parameter.Id, user);
            // After Delete, a new storage instance must report that no document with that Id and
            // the type name Parameter exists.
            Assert.False(new DirectDocumentStorage(_database.Connection).IsDocumentExists(parameter.Id, "Parameter"));
        }

        [Fact]
        public void AMergeWithoutASelectionLeavesAProtectedDocumentAsItIs()
        {
            var user = new User { ID = Guid.NewGuid().ToString(), Name = "tester" };
            var id = Guid.NewGuid();
            // The target holds North and the source holds South for the same Id, so the final
            // DefaultValue shows which side was kept.
            new DirectDocumentStorage(_database.Connection).SaveDocument(new Parameter(id, "Region") { Type = "text", ValueType = IxbeDor.Insight.Common.ETypeKind.String, DefaultValue = "North" }, user);
            using (var source = new TestDatabase())
            {
                TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", "Repository.sql")), source.ConnectionString);
                new DirectDocumentStorage(source.Connection).SaveDocument(new Parameter(id, "Region") { Type = "text", ValueType = IxbeDor.Insight.Common.ETypeKind.String, DefaultValue = "South" }, user);

                // No selection copies every item of the copied categories, but never a protected one.
                new MergeProvider(_database.Connection, source.Connection, null, new[] { id }).Execute();
            }

            // North remaining means that the merge, run with a null selection and the Id passed as
            // the fourth argument, left the target's copy as it was.
            Assert.Equal("North", new DirectDocumentStorage(_database.Connection).LoadDocument<Parameter>(id).DefaultValue);
        }

        [Fact]
        public void AMergeOfASelectedDocumentCopiesIt()
        {
            var user = new User { ID = Guid.NewGuid().ToString(), Name = "tester" };
            var id = Guid.NewGuid();
            new DirectDocumentStorage(_database.Connection).SaveDocument(new Parameter(id, "Region") { Type = "text", ValueType = IxbeDor.Insight.Common.ETypeKind.String, DefaultValue = "North" }, user);
            using (var source = new TestDatabase())
            {
                TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", "Repository.sql")), source.ConnectionString);
                new DirectDocumentStorage(source.Connection).SaveDocument(new Parameter(id, "Region") { Type = "text", ValueType = IxbeDor.Insight.Common.ETypeKind.String, DefaultValue = "South" }, user);

                // A selection reads the source's references (a right join on TBLDOCUMENT) to find what the selected item uses.
                new MergeProvider(_database.Connection, source.Connection, new[] { id }, null).Execute();
            }

            // South means the selected Id was copied over the target's North.
            Assert.Equal("South", new DirectDocumentStorage(_database.Connection).LoadDocument<Parameter>(id).DefaultValue);
        }

        [Fact]
        public void ABatchThatFailsLeavesTheStoredDocumentsAsTheyWere()
        {
            var storage = new DirectDocumentStorage(_database.Connection);
            var user = new User { ID = Guid.NewGuid().ToString(), Name = "tester" };
            var parameter = new Parameter(Guid.NewGuid(), "Region") { Type = "text", ValueType = IxbeDor.Insight.Common.ETypeKind.String, DefaultValue = "North" };
            storage.SaveDocument(parameter, user);

            // The second document's name is longer than the repository's name column, so its save fails.
            var changed = new Parameter(parameter.Id, "Region") { Type = "text", ValueType = IxbeDor.Insight.Common.ETypeKind.String, DefaultValue = "South" };
            var tooLong = new Parameter(Guid.NewGuid(), new string('x', 300)) { Type = "text", ValueType = IxbeDor.Insight.Common.ETypeKind.String, DefaultValue = "East" };
            // The batch holds the changed copy of the stored document first and the failing one
            // second; reading North afterwards shows that the first save did not persist once the
            // batch failed.
            Assert.ThrowsAny<Exception>(() => storage.SaveDocuments(new[] { changed, tooLong }, user));

            Assert.Equal("North", storage.LoadDocument<Parameter>(parameter.Id).DefaultValue);
        }

        [Fact]
        public void AProcessAlertMessageIsSavedAndLoadedFromTheAdminDatabase()
        {
            using (var admin = new TestDatabase())
            {
                // The admin database gets both schema scripts, run in the order listed, before any
                // message is saved.
                foreach (var file in new[] { "Admin.sql", "Repository.sql" })
                    TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", file)), admin.ConnectionString);
                var message = new ProcessAlertMessage { Id = Guid.NewGuid(), Name = "late order", AlertId = Guid.NewGuid(), ProcessId = Guid.NewGuid(), ProcessInstanceId = Guid.NewGuid() };

                new InsightDirectDocumentStorage(admin.Connection).SaveDocument(message, new AdministratorUser());

                var loaded = new InsightDirectDocumentStorage(admin.Connection).LoadDocument<ProcessAlertMessage>(message.Id);
                // Comparing both process Ids after a reload through a new storage shows that these
                // fields round-trip.
                Assert.Equal(message.ProcessId, loaded.ProcessId);
                Assert.Equal(message.ProcessInstanceId, loaded.ProcessInstanceId);
            }
        }

        [Fact]
        public void ARecordAlertMessageIsSavedToTheAdminDatabase()
        {
            using (var admin = new TestDatabase())
            {
                foreach (var file in new[] { "Admin.sql", "Repository.sql" })
                    TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", file)), admin.ConnectionString);
                var message = new RecordAlertMessage { Id = Guid.NewGuid(), Name = "big order", AlertId = Guid.NewGuid(), RecordTime = new DateTime(2024, 1, 1, 8, 0, 0) };

                new InsightDirectDocumentStorage(admin.Connection).SaveDocument(message, new AdministratorUser());

                // RECORDTIME is read with plain SQL, so the check is on the stored column itself
                // rather than on a reloaded document.
                Assert.Equal(new DateTime(2024, 1, 1, 8, 0, 0), admin.Scalar("SELECT RECORDTIME FROM RECORDALERTMESSAGES WHERE ALERTMESSAGEID = '" + message.Id + "'"));
            }
        }

        [Fact]
        public void LoadingADocumentThatIsNotThereFails()
        {
            var storage = new DirectDocumentStorage(_database.Connection);
            // A random Guid matches no stored document; ThrowsAny accepts RepositoryIOException or
            // any type derived from it.
            Assert.ThrowsAny<RepositoryIOException>(() => storage.LoadDocument<Parameter>(Guid.NewGuid()));
        }

        [Fact]
        public void ADescriptorIsSavedForADocumentSoFarOnlyReferenced()
        {
            var storage = new DirectDocumentStorage(_database.Connection);
            var user = new User { ID = Guid.NewGuid().ToString(), Name = "tester" };
            var sourceId = Guid.NewGuid();
            // The report stores only a reference to sourceId; no document with that Id has been
            // saved yet.
            storage.SaveDocument(new TestDocument("report") { DataSource = new DocumentReference<TestDocument>(sourceId, "source") }, user);

            // The referenced document's descriptor comes after the document that uses it.
            storage.SaveDocument(new DocumentDescriptor(sourceId, "TestDocument", "source", true), user);

            // LoadDescriptors by type name must include sourceId, so a descriptor saved after its
            // first reference is kept and listed.
            Assert.Contains(storage.LoadDescriptors("TestDocument"), d => d.Id == sourceId);
        }

        [Fact]
        public void ARenamedDimensionIsRenamedInTheFiltersOfASeriesWithATypedCaption()
        {
            var record = new RecordDocument { Id = Guid.NewGuid(), Name = "Orders" };
            var series = new RecordSeries { Record = new DocumentReference<RecordDocument>(record), FieldPath = "Region" };
            // The caption is set to text that differs from the field, Sales area; the assertions
            // check only FieldPath and the filter's DimensionId.
            series.Appearance.Caption = "Sales area";
            series.DimensionFilter.DimensionValues.Add(new DimensionFilterValues("Region"));
            var component = new Component();
            component.DataDefinition.Series.Add(series);
            var view = new ViewComponent { Id = Guid.NewGuid(), Name = "Sales" };
            view.Children.Add(component);

            // As DimensionIdAlter applies it to a view using the renamed record (the node is internal).
            var nodeType = typeof(DirectDocumentStorage).Assembly.GetType("IxbeDor.Insight.Storage.Repository.ChangesNode");
            // The node is built from the view and false. ApplyChanges gets Region, then Zone, and
            // a set holding series.Record, so this series uses a record in the set; the asserts
            // then expect Zone in both places.
            nodeType.GetMethod("ApplyChanges").Invoke(Activator.CreateInstance(nodeType, view, false), new object[] { "Region", "Zone", new HashSet<DocumentReferenceBase> { series.Record } });

            Assert.Equal("Zone", series.FieldPath);
            Assert.Equal("Zone", Assert.Single(series.DimensionFilter.DimensionValues).DimensionId);
        }

        [Fact]
        public void ADocumentOfAnExcludedCategoryIsCachedWithoutAContainer()
        {
            var parameter = new Parameter(Guid.NewGuid(), "Region");
            // The excluded set holds the category of Parameter, taken from
            // DocumentHandler.GetAccessInfo, so the parameter below falls inside it.
            var excluded = new HashSet<string> { DocumentHandler.GetAccessInfo(typeof(Parameter)).Category };

            // As LoadOrCreateDocument caches a singleton document (the cache is internal).
            var cacheType = typeof(DirectDocumentStorage).Assembly.GetType("IxbeDor.Insight.Storage.Repository.DocumentCache");
            // The Set overload is chosen by its exact parameter types; it is called with a null
            // container and two false flags.
            var set = cacheType.GetMethod("Set", new[] { typeof(IIdentifiable), typeof(DocumentContainer), typeof(bool), typeof(bool) });
            var entry = set.Invoke(Activator.CreateInstance(cacheType, excluded), new object[] { parameter, null, false, false });

            // The returned entry's Exclude property is read by reflection and must be true for a
            // document of an excluded category.
            Assert.True((bool)entry.GetType().GetProperty("Exclude").GetValue(entry));
        }
    }
}
