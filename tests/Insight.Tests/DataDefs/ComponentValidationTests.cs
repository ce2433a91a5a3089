/*
 * Builds, in a new repository database, a data source, a solution configuration pointing at it,
 * and a translation table that holds only a Region item. It then validates a grid whose series use
 * Region and Country. With the third argument true, Validate is expected to drop the series whose
 * field is missing from the table, keep the Region series and name the deleted one in its
 * messages.
 */
using System;
using System.IO;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Validation;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.Storage.Repository;
using Xunit;

namespace Insight.Tests.DataDefs
{
    public class ComponentValidationTests : IDisposable
    {
        /// <summary>
        /// This is a new database per test instance, and Dispose drops it.
        /// </summary>
        private readonly TestDatabase _database = new TestDatabase();

        public void Dispose() => _database.Dispose();

        [Fact]
        public void ASeriesWhoseFieldIsGoneFromItsTranslationTableIsRemoved()
        {
            // Creates the repository tables from the schema script found next to the test
            // assembly, before any document is saved.
            TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", "Repository.sql")), _database.ConnectionString);
            var storage = new DirectDocumentStorage(_database.Connection);
            var user = new User { ID = Guid.NewGuid().ToString(), Name = "tester" };
            // A project publishes its tables to the data source of its configuration.
            var dataSource = new DataSource { Id = Guid.NewGuid(), Name = "Data", Connection = _database.Connection };
            storage.SaveDocument(dataSource, user);
            // The configuration refers to the data source through a document reference, which is
            // why the data source is saved first.
            storage.SaveDocument(new SolutionConfiguration(true) { DataSource = new DocumentReference<DataSource>(dataSource) }, user);
            var table = new TranslationTable { Id = Guid.NewGuid(), Name = "Regions" };
            // Only Region is in the table, so Country is the field the validator should find
            // missing.
            table.Items.Add(new DimensionItem { Id = "Region", Type = ETypeKind.String });
            storage.SaveDocument(table, user);

            var grid = new Component { Id = Guid.NewGuid(), Name = "Grid", Appearances = new BaseComponentAppearance[] { new GridAppearance() } };
            foreach (var field in new[] { "Region", "Country" })
            {
                // Each series refers to the table by Id and name, not by holding the table object.
                var series = new TTSeries { TranslationTable = new DocumentReference<TranslationTable>(table.Id, table.Name), TTAttributeName = field };
                series.Appearance.Caption = field;
                grid.DataDefinition.Series.Add(series);
            }

            // The grid is changed in place: the asserts below read its Series collection, not a
            // returned copy.
            var messages = ComponentValidator.Validate(grid, storage, true);

            Assert.Equal("Region", ((TTSeries)Assert.Single(grid.DataDefinition.Series)).TTAttributeName);
            Assert.Contains("Deleted series 'Country'", messages);
        }
    }
}
