using System;
using System.Configuration;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore.SqlLayer;
using Xunit;

namespace Insight.Tests.BridgeService
{
    /// <summary>
    /// The bridge service (031) under mono-service; a connection with UseProxy is made in its
    /// process (007 DBWrapper/RemoteObjectsWrapper). Client and service read the port from the
    /// same setting, BridgeServicePort, each in its own config.
    /// </summary>
    public class BridgeServiceTests : IDisposable
    {
        private readonly TestDatabase _database = new TestDatabase();

        public void Dispose() => _database.Dispose();

        [Fact]
        public void AProxiedConnectionIsMadeInTheBridgeAndReadsTheDatabase()
        {
            var port = ConfigurationManager.AppSettings["BridgeServicePort"];
            TestDatabase.Execute("CREATE TABLE orders (Customer VARCHAR(50)); INSERT INTO orders VALUES ('O''Brien')", _database.ConnectionString);
            var info = _database.Connection;
            info.UseProxy = true;

            using (new MonoService("Ixbedor.Insight.BridgeService.exe", int.Parse(port), "BridgeServicePort", port))
            using (var connection = ConnectionManager.GetDBConnection(info))
            {
                Assert.Equal("WrapperDbConnection", connection.GetType().Name);
                using (var reader = info.ExecuteReader(new SqlSelect("orders", "Customer")))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("O'Brien", reader.GetValue(0));
                }
            }
        }
    }
}
