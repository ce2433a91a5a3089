using System;
using System.Collections.Generic;

using IxbeDor.Insight.Common.TypeUtils;

using IxbeDor.Insight.DataDefs.DocumentModels;

using IxbeDor.Insight.DBCore;

using System.Data;


namespace IxbeDor.Insight.Storage.RecordsStorage;

public abstract class BaseEventRecordSaver : BaseDBItemsSaver
{
	protected BaseEventRecordSaver(ConnectionInformation information, DBItemsSaver saver, IDbConnection connection) : base(information, connection, saver)
	{
	}

	/// <summary>
	/// Adds one insert column per field, in enumeration order. Each item's Type must be set,
	/// because reading Value on a null Type throws.
	/// </summary>
	protected void AddColumns(IEnumerable<IDBField> aItems)
	{
		foreach (var item in aItems)
		{
			string columnName = item.DBName;
			_insertQuery.AddColumn(columnName, GetColumnDbType(item));
		}
	}

	/// <summary>
	/// The column type of a field: its type kind's database type.
	/// </summary>
	protected virtual DbType GetColumnDbType(IDBField item)
	{
		return TypeConversion.ConvertToDbType(item.Type!.Value);
	}

	/// <summary>
	/// Adds the rows of one level of a list; each element is one row. parentId and parentIndexes
	/// tell where the level stands in a nested list.
	/// </summary>
	protected virtual void AddRowValue(object[] aElementsInList, Guid parentId, Stack<long> aParentIndexes)
	{
		foreach (object row in aElementsInList)
		{
			AddRowValue((object[])row);
		}
	}
}
