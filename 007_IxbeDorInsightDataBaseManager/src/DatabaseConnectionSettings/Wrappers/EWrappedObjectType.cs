/*
 * Kinds of object a wrapper can stand for, from connections to enumerators.
 */
namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;

public enum EWrappedObjectType
{
	ClientSideObject,
	Connection,
	Command,
	Transaction,
	DataParameter,
	DataReader,
	DataParameterCollection,
	CollectionEnumerator
}
