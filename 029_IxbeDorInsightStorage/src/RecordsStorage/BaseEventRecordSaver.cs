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
			_insertQuery.AddColumn(columnName, TypeConversion.ConvertToDbType(item.Type!.Value));
		}
	}
}
