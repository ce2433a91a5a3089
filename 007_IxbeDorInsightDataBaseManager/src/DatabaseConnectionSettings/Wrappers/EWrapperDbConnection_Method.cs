/*
 * Connection operations a wrapper can request. The two BeginTransaction members tell calls without
 * an isolation level apart from calls with one.
 */
namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;

internal enum EWrapperDbConnection_Method
{
    BeginTransaction,
    BeginTransaction_IsolationLevel,
    Close,
    ChangeDatabase,
    CreateCommand,
    Open,
    ConnectionStringGet,
    ConnectionStringSet,
    ConnectionTimeoutGet,
    ConnectionTimeoutSet,
    Database,
    State,
    GetSchema,
}
