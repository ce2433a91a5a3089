/*
 * Enumerator operations over a parameter collection that a wrapper can request.
 */
namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;

internal enum EWrapperParametersCollectionEnumerator_Method
{
	MoveNext,
	Reset,
	CurrentGet
}
