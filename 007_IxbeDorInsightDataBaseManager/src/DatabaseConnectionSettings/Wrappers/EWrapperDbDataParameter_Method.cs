/*
 * Parameter operations a wrapper can request, with a Get and a Set member per property except
 * IsNullable, which has one.
 */
namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;

internal enum EWrapperDbDataParameter_Method
{
    DbTypeGet,
    DbTypeSet,
    DirectionGet,
    DirectionSet,
    IsNullable,
    ParameterNameGet,
    ParameterNameSet,
    SourceColumnGet,
    SourceColumnSet,
    SourceVersionGet,
    SourceVersionSet,
    ValueGet,
    ValueSet,
    PrecisionGet,
    PrecisionSet,
    ScaleGet,
    ScaleSet,
    SizeGet,
    SizeSet,
}
