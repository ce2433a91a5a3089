using System;
using System.IO;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.ImportExport.Toolkit;
using IxbeDor.Insight.ImportExport.Toolkit.SerializerEngine;
using Xunit;

namespace Insight.Tests.ImportExport
{
    public class TableSerializerTests
    {
        [Fact]
        public void ATableExportedToXmlIsImportedBackWithItsRows()
        {
            var directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            using (var source = new TestDatabase())
            using (var target = new TestDatabase())
            {
                TestDatabase.Execute("CREATE TABLE sales (id INT NOT NULL, region VARCHAR(20), amount DOUBLE, sold DATETIME)", source.ConnectionString);
                TestDatabase.Execute("INSERT INTO sales VALUES (1, 'North', 10.5, '2024-01-02 03:04:05'), (2, NULL, 7, NULL)", source.ConnectionString);

                var from = source.Connection;
                new TableSerializer(new DatabaseStructure(from), new EmptyProcessingCallBack())
                    .ExportTable(directory, "sales", new DBTableReaderWriter(from), new AllTableRowsConverter(null));

                var to = target.Connection;
                using (var connection = ConnectionManager.GetDBConnection(to))
                {
                    ConnectionManager.OpenConnection(connection, to);
                    using (var transaction = connection.BeginTransaction())
                    {
                        new TableSerializer(new DatabaseStructure(to), new EmptyProcessingCallBack())
                            .ImportTable(transaction, Path.Combine(directory, "sales.xml"), "sales", new AllTableRowsConverter(null), new DBTableReaderWriter(to), new EmptyProcessingCallBack());
                        transaction.Commit();
                    }
                }

                Assert.Equal(2L, Convert.ToInt64(target.Scalar("SELECT COUNT(*) FROM sales")));
                Assert.Equal(1L, Convert.ToInt64(target.Scalar("SELECT COUNT(*) FROM sales WHERE id = 1 AND region = 'North' AND amount = 10.5 AND sold = '2024-01-02 03:04:05'")));
                Assert.Equal(1L, Convert.ToInt64(target.Scalar("SELECT COUNT(*) FROM sales WHERE id = 2 AND region IS NULL AND sold IS NULL")));
            }
            Directory.Delete(directory, true);
        }
    }
}
