/*
 * Command operations a wrapper can request. Read-write properties get separate Get and Set
 * members, while Parameters has only one member.
 */
namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;

internal enum EWrapperDbCommand_Method
{
    Prepare,
    Cancel,
    CreateParameter,
    ExecuteNonQuery,
    ExecuteReader,
    ExecuteReader_CommandBehavior,
    ExecuteScalar,
    ConnectionGet,
    ConnectionSet,
    TransactionGet,
    TransactionSet,
    CommandTextGet,
    CommandTextSet,
    CommandTimeoutGet,
    CommandTimeoutSet,
    CommandTypeGet,
    CommandTypeSet,
    Parameters,
    UpdatedRowSourceGet,
    UpdatedRowSourceSet,
}
