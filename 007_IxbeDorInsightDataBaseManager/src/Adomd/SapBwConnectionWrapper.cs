using System;
using System.Data;
using System.Data.Common;
using System.Net;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings;

namespace IxbeDor.Insight.DataBaseManager.Adomd
{
    /// <summary>
    /// Connection to a SAP BW XML for Analysis web service. Metadata is read with Discover
    /// requests through GetMsXmlAnalysis; the connection itself holds only the address
    /// ("Data Source"), catalog ("initial catalog") and login.
    /// </summary>
    public sealed class SapBwConnectionWrapper : IDbConnection, IMsXmlAnalysisSource
    {
        private readonly WSAutorization _autorization;
        private ConnectionState _state = ConnectionState.Closed;

        public SapBwConnectionWrapper(string connectionString, WSAutorization autorization)
        {
            ConnectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _autorization = autorization;
        }

        public string ConnectionString { get; set; }

        public int ConnectionTimeout => 0;

        public string Database => GetValue("initial catalog");

        public ConnectionState State => _state;

        /// <summary>
        /// An XMLA client for the service, with the connection's login (from the authorization,
        /// else from User ID and Password of the connection string); the caller disposes it.
        /// </summary>
        public MsXmlAnalysis GetMsXmlAnalysis()
        {
            var analysis = new MsXmlAnalysis { Url = GetValue("data source") };
            string login = _autorization != null && _autorization.AutorizationType == EAutorizationType.Login ? _autorization.Login : GetValue("user id");
            string password = _autorization != null && _autorization.AutorizationType == EAutorizationType.Login ? _autorization.Password : GetValue("password");
            if (!string.IsNullOrEmpty(login))
            {
                analysis.Credentials = new NetworkCredential(login, password);
                analysis.PreAuthenticate = true;
            }
            return analysis;
        }

        private string GetValue(string key)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            object value;
            return builder.TryGetValue(key, out value) ? Convert.ToString(value) : null;
        }

        public void Open()
        {
            _state = ConnectionState.Open;
        }

        public void Close()
        {
            _state = ConnectionState.Closed;
        }

        public void Dispose()
        {
            Close();
        }

        public void ChangeDatabase(string databaseName)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            builder["initial catalog"] = databaseName;
            ConnectionString = builder.ConnectionString;
        }

        /// <summary>
        /// The service has no transactions.
        /// </summary>
        public IDbTransaction BeginTransaction()
        {
            throw new NotSupportedException("SAP BW web service connections have no transactions.");
        }

        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            return BeginTransaction();
        }

        /// <summary>
        /// Data is read through XMLA requests (GetMsXmlAnalysis), not through SQL commands.
        /// </summary>
        public IDbCommand CreateCommand()
        {
            throw new NotSupportedException("SAP BW web service connections run no SQL commands.");
        }
    }
}
