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
	private readonly bool _generateValueForIdColumn;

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

	/// <summary>
	/// Rows go into tableName with exactly the given columns, no record document. Each row's
	/// values fill the columns in order; a "__BatchId" column takes the batch id, and with
	/// generateValueForIdColumn the first column (the id) takes a new Guid (when a row holds fewer
	/// values than there are columns; a full row is taken as it is).
	/// </summary>
	public FastEventRecordsSaver(ConnectionInformation information, DBItemsSaver saver, IDbConnection? connection, List<IxbeDor.Insight.DBCore.SqlLayer.SqlColumn> columns, string tableName, bool generateValueForIdColumn) :
		base(information, saver, connection)
	{
		_eventRecord = null!;
		_columnList = columns.Select(column => new ColumnDescription(column.Name, column.Type)).ToList();
		_generateValueForIdColumn = generateValueForIdColumn;
		_insertQuery = new FastInsert(tableName);
		foreach (ColumnDescription column in _columnList)
		{
			_insertQuery.AddColumn(column.Name, column.Type);
		}
		_customColumn = true;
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
		else if (data.Length < _columnList!.Count)
		{
			int dataIndex = 0;
			for (int index = 0; index < _columnList!.Count; index++)
			{
				if (index == 0 && _generateValueForIdColumn)
					result[index] = Guid.NewGuid();
				else if (_columnList[index].Name == "__BatchId")
					result[index] = batchId;
				else
					result[index] = data[dataIndex++];
			}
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
