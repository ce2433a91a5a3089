/*
 * Kinds of request a wrapper can issue against a wrapped object.
 */
namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;

public enum EWrapperCommand
{
	CreateConnection,
	Dispose,
	Method,
	SetProperty
}
