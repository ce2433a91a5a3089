/*
 * Transaction operations a wrapper can request: commit, roll back and two reads.
 */
namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;

internal enum EWrapperDbTransaction_Method
{
    Commit,
    Rollback,
    Connection,
    IsolationLevel,
}
