/*
 * Operations on a parameter collection that a wrapper can request. Lookups by value and by name
 * get separate members, e.g. IndexOfValue versus IndexOfParameterName.
 */
namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;

internal enum EWrapperDataParameterCollection_Method
{
	GetEnumerator,
	Count,
	Add,
	ContainsValue,
	ContainsParameterName,
	Clear,
	IndexOfValue,
	IndexOfParameterName,
	Insert,
	Remove,
	RemoveAtIndex,
	RemoveAtParameterName,
	IListIndexGet,
	IListIndexSet,
	IListParameterNameGet,
	IListParameterNameSet,
	IsReadOnly,
	IsFixedSize
}
