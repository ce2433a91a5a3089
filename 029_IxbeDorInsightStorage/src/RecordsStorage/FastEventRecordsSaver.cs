using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;

using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;

using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;

using System.Data;


namespace IxbeDor.Insight.Storage.RecordsStorage;

public class FastEventRecordsSaver : BaseEventRecordSaver, IRecordSaver, IDBItemsStorage
{
	private readonly IDBTable _eventRecord;
	private bool _customColumn;
	private List<ColumnDescription>? _columnList;

	public FastEventRecordsSaver(ConnectionInformation information, DBItemsSaver saver, IDBTable masterRecord, IDbConnection? connection, EEventSavingMode saveEventToRepository, string? tName = null,List<ColumnDescription>? columnList = null) :
		base(information, saver, connection)
	{
		_eventRecord = masterRecord;
		_columnList = columnList;
		string? mstName = string.IsNullOrEmpty(tName) ? masterRecord.DBName : tName;

		// For DontSave and OnDemand on MS SQL, rows go to the table name with the local temp prefix
		// added. Other database types keep the plain name.
		if (saveEventToRepository == EEventSavingMode.DontSave || saveEventToRepository == EEventSavingMode.OnDemand)
		{
			if (information.DatabaseType == EDatabaseType.MS_SQL_Server)
			{
				mstName = DBConstants.MsSqlLocalTempTablePrefix + mstName;
			}
		}

		_insertQuery = new FastInsert(mstName);
		if (columnList is not null)
		{
			foreach (ColumnDescription column in columnList)
			{
				_insertQuery.AddColumn(column.Name, column.Type);
			}
			_customColumn = true;
		}
		else
		{
			// Default layout is the record fields first, then __BatchId and __IsValidValue. GetRow
			// fills values in exactly this order.
			AddColumns(masterRecord.Fields);
			_insertQuery.AddColumn("__BatchId", DbType.Guid);
			_insertQuery.AddColumn("__IsValidValue", DbType.Boolean); 
		}
	}
	#region IRecordSaver Members

	/// <summary>
	/// data must hold at least as many values as there are fields or custom columns, and extra
	/// values are ignored. For example, 3 fields give a row of 5: data[0..2], batchId, false.
	/// </summary>
	protected object?[] GetRow(object[] data, Guid batchId)
	{
		var result = new object?[_insertQuery.Columns.Count];
		int currentItem = 0;
		if (!_customColumn)
		{
			AddValues(result, data, _eventRecord.Fields.ToList().Count, ref currentItem);
			result[currentItem++] = batchId;
			result[currentItem] = false;
		}
		else
		{
			AddValues(result, data, _columnList!.Count, ref currentItem);
		}
		return result;
	}

	private void AddValues(object?[] aDBValues, object[] aData, int aItems, ref int aCurrentColumn)
	{
		for (int index = 0; index < aItems; index++)
		{
			aDBValues[aCurrentColumn++] = aData[index];
		}
	}

	public void AddEvents(IEnumerable<object[]> events, Guid batchId)
	{
		foreach (var eventData in events)
		{
			AddEvent(eventData, batchId);
		}
	}

	public void AddEvent(object[] data, Guid batchId)
	{
		AddRowValue(GetRow(data, batchId));
	}
	#endregion
}
