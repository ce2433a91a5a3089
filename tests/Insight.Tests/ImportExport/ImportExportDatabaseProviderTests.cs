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
                TestDatabase.Execute("INSERT INTO sales VALUES (1, 'North', 10.5, '2024-01-02 03:04:05'), (2, NULL, 7, NULL)", source.ConnectionString);

                // As 012's project export and import call it.
                var tables = new HashSet<string> { "sales" };
                new ImportExportDatabaseProvider().ExportDatabase(source.Connection, directory, tables, new DataImportExportConverter(new HashSet<Guid>()));
                var result = new ProjectImportResult();
                new ImportExportDatabaseProvider().ImportDatabase(target.Connection, directory, tables, new DataImportExportConverter(tables, new HashSet<Guid>()), true, result, false, null);

                Assert.Empty(result.Messages);
                Assert.Equal(2L, Convert.ToInt64(target.Scalar("SELECT COUNT(*) FROM sales")));
                Assert.Equal(1L, Convert.ToInt64(target.Scalar("SELECT COUNT(*) FROM sales WHERE id = 1 AND region = 'North' AND amount = 10.5 AND sold = '2024-01-02 03:04:05'")));
                Assert.Equal(1L, Convert.ToInt64(target.Scalar("SELECT COUNT(*) FROM sales WHERE id = 2 AND region IS NULL AND sold IS NULL")));
            }
            Directory.Delete(directory, true);
        }
    }
}
