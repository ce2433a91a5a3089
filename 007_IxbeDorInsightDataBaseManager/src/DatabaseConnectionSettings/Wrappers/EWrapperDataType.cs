/*
 * How a value is classed: null, a basic type, or a wrapped object.
 */
namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;

public enum EWrapperDataType
{
	Null,
	BasicType,
	WrappedObject
}
