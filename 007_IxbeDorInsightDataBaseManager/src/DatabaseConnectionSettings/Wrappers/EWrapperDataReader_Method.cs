/*
 * Data reader operations a wrapper can request, covering typed field getters, row navigation and
 * reader state.
 */
namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;

internal enum EWrapperDataReader_Method
{
    GetName,
    GetDataTypeName,
    GetFieldType,
    GetValue,
    GetValues,
    GetOrdinal,
    GetBoolean,
    GetByte,
    GetBytes,
    GetChar,
    GetChars,
    GetGuid,
    GetInt16,
    GetInt32,
    GetInt64,
    GetFloat,
    GetDouble,
    GetString,
    GetDecimal,
    GetDateTime,
    GetData,
    IsDBNull,
    FieldCount,
    /// <summary>
    /// ThisByIndex and ThisByName name the two indexer forms, one by ordinal and one by column
    /// name.
    /// </summary>
    ThisByIndex,
    ThisByName,
    Close,
    NextResult,
    Read,
    Depth,
    IsClosed,
    RecordsAffected,
    GetSchemaTable,
}
