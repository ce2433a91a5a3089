/*
 * Declares two interfaces: one exposes connection settings such as retry count, delay between
 * tries, query timeout and provider name, and the other tests a connection and returns a string
 * result.
 */
using System.Data.Common;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore;

public interface IConnectionProvider
{
    int TriesCount { get;  }
    int TimeBetweenTries { get; }
    int QueryTimeout { get; }
    string ProviderName { get; }
    bool UseProxy { get; }
    ConnectionInformation ConnectionInfo { get; }
    string DatabaseTypeName { get; }
}

public interface IConnectionTestProvider
{
    string TestConnection(ConnectionInformation connectionInfo, bool debug = false);
}
