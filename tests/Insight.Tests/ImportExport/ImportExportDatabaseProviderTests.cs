/*
 * Exports MariaDB tables to XML files with ImportExportDatabaseProvider and checks what the files
 * and a second database receive. Each test uses its own temporary databases and a random folder
 * under the temp path, removed at its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.ImportExport.Toolkit.SerializerEngine;
using WcfDataService.Code.ImportExport;
using Xunit;

namespace Insight.Tests.ImportExport
{
    public class ImportExportDatabaseProviderTests
    {
        [Fact]
        public void ATableExportedToXmlIsImportedBackWithItsRows()
        {
            var directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            using (var source = new TestDatabase())
            using (var target = new TestDatabase())
            {
                TestDatabase.Execute("CREATE TABLE sales (id INT NOT NULL, region VARCHAR(20), amount DOUBLE, sold DATETIME)", source.ConnectionString);
                // Row 2 leaves region and sold NULL, so the round trip also covers missing values.
                TestDatabase.Execute("INSERT INTO sales VALUES (1, 'North', 10.5, '2024-01-02 03:04:05'), (2, NULL, 7, NULL)", source.ConnectionString);

                // As 012's project export and import call it.
                var tables = new HashSet<string> { "sales" };
                // The importer gets the same table set as the exporter, plus its converter's own
                // copy.
                new ImportExportDatabaseProvider().ExportDatabase(source.Connection, directory, tables, new DataImportExportConverter(new HashSet<Guid>()));
                var result = new ProjectImportResult();
                new ImportExportDatabaseProvider().ImportDatabase(target.Connection, directory, tables, new DataImportExportConverter(tables, new HashSet<Guid>()), true, result, false, null);

                // An empty message list means the import recorded no row or table problem.
                Assert.Empty(result.Messages);
                Assert.Equal(2L, Convert.ToInt64(target.Scalar("SELECT COUNT(*) FROM sales")));
                // Every column is compared, including the datetime text, so a shifted or
                // reformatted value would not count.
                Assert.Equal(1L, Convert.ToInt64(target.Scalar("SELECT COUNT(*) FROM sales WHERE id = 1 AND region = 'North' AND amount = 10.5 AND sold = '2024-01-02 03:04:05'")));
                Assert.Equal(1L, Convert.ToInt64(target.Scalar("SELECT COUNT(*) FROM sales WHERE id = 2 AND region IS NULL AND sold IS NULL")));
            }
            Directory.Delete(directory, true);
        }

        [Fact]
        public void AnExportedDateTimeKeepsItsFractionalSeconds()
        {
            var directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            using (var source = new TestDatabase())
            {
                TestDatabase.Execute("CREATE TABLE events (id INT NOT NULL, happened DATETIME(6))", source.ConnectionString);
                // Row 1 has microseconds and row 2 none, covering both forms in one export.
                TestDatabase.Execute("INSERT INTO events VALUES (1, '2024-01-02 03:04:05.123456'), (2, '2024-01-02 03:04:05')", source.ConnectionString);

                new ImportExportDatabaseProvider().ExportDatabase(source.Connection, directory, new HashSet<string> { "events" }, new DataImportExportConverter(new HashSet<Guid>()));

                // The whole-second value keeps the invariant text it always had.
                var text = File.ReadAllText(Path.Combine(directory, "events.xml"));
                // The text is month/day/year; the six fractional digits appear only when the
                // stored value has them.
                Assert.Contains(">01/02/2024 03:04:05.123456<", text);
                Assert.Contains(">01/02/2024 03:04:05<", text);
            }
            Directory.Delete(directory, true);
        }
    }
}
