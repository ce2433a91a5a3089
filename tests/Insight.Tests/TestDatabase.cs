using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using MySql.Data.MySqlClient;

namespace Insight.Tests
{
    /// <summary>
    /// A fresh MariaDB database for one test class, on the server .ci/start-db starts
    /// (127.0.0.1:3306, user insight); dropped when the test is done.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        public const string Server = "Server=127.0.0.1;Port=3306;Uid=insight;Pwd=insight;";

        public TestDatabase()
        {
            // As every host does at its start: settings come from the config file.
            GlobalServiceProvider.RegisterService<ISettingsManager>(new FileConfigurationSettingsManager());
            Name = "insight_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute("CREATE DATABASE `" + Name + "`");
            ConnectionString = Server + "Database=" + Name + ";";
        }

        public string Name { get; }

        public string ConnectionString { get; }

        /// <summary>
        /// How the product names a MySQL database reached through Connector/NET ("cn").
        /// </summary>
        public ConnectionInformation Connection => new ConnectionInformation("MySql 5", "cn", ConnectionString);

        public static void Execute(string sql, string connectionString = Server)
        {
            using (var connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new MySqlCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        public object Scalar(string sql)
        {
            using (var connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new MySqlCommand(sql, connection))
                    return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            // Idle pooled connections of this process would stay open on the server until the pool's idle timeout.
            MySqlConnection.ClearAllPools();
            Execute("DROP DATABASE IF EXISTS `" + Name + "`");
        }
    }
}
