/*
 * Maps a record document onto its table and converts rows read from it into events.
 * CreateRecordTableDescriptor adds each item's DBName to the selection list in item order, stores
 * each item's position as its column index, and uses the item count as the date column index.
 * CreateEvents later reads each row by position, so Record.Items order must match the selection
 * list.
 */
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs.Process;

using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Process.Interfaces;

using IxbeDor.Insight.Common;

using IxbeDor.Insight.DataDefs.DocumentModels;




using IxbeDor.Insight.DBCore;


namespace IxbeDor.Insight.Storage.RecordsStorage;

public class RecordTableDescriptor : EntityTableDescriptor
{
	public readonly int DateColumnIdx;

	public readonly RecordDocument Record;

	protected RecordTableDescriptor(RecordDocument record, string tableName, int[] itemsColumnsIndexes, int dateColumnIdx, string[] selectionList) :
		base(tableName, itemsColumnsIndexes, selectionList)
	{
		Record = record;
		DateColumnIdx = dateColumnIdx;
	}

	public override int ColumnsCount
	{
		// Counts two columns beyond the item columns; CreateEvents reads only the item columns.
		get { return ItemsColumnsIndexes.Length + 2; }
	}


	/// <summary>
	/// Pairs each item's DBName with its zero-based position, so items A, B give (A, 0) and (B, 1).
	/// </summary>
	protected static List<Pair<string, int>> CreateItemsColumns(DimensionItemCollection items, int startColumnIdx, int layer, ConnectionInformation databaseName)
	{
		var result = new List<Pair<string, int>>();
		int i = 0;
		foreach (DimensionItem item in items)
		{
			var pair = new Pair<string, int>(item.DBName, i);
			result.Add(pair);
			i++;
		}
		return result;
	}

	public List<IEvent> CreateEvents(List<object[]> recordRows, IEventsDataProvider eventDataProvider)
	{
		var result = new List<IEvent>();
		foreach (var row in recordRows)
		{
			int columnIndex = 0;
			// columnIndex starts at 0 for each row, so every event takes the row's first
			// Items.Count values.
			var data = CreateData(Record.Items, row, ref columnIndex);
			result.Add(new Event(Record.Id, data));
		}
		return result;
	}

	private object?[] CreateData(DimensionItemCollection items, object[] tableRow, ref int columnIndex)
	{
		var result = new object?[items.Count];
		for (int i = 0; i < result.Length; i++)
		{
			result[i] = tableRow[columnIndex];
			columnIndex++;
		}

		return result;
	}

	/// <summary>
	/// Appends each name to selectionList in pair order as a side effect and returns the positions
	/// in that same order.
	/// </summary>
	private static int[] GetItemColumnsIndexes(List<Pair<string, int>> pairs, List<string> selectionList)
	{
		var result = new int[pairs.Count];
		for (int i = 0; i < pairs.Count; i++)
		{
			string columnName = pairs[i].First;
			AppendColumnName(columnName, selectionList);
			result[i] = pairs[i].Second;
		}

		return result;
	}

	private static void AppendColumnName(string name, List<string> selectionList)
	{
		selectionList.Add(name);
	}

	public static RecordTableDescriptor CreateRecordTableDescriptor(RecordDocument record, ConnectionInformation databaseName)
	{
		string tableName = record.DBName;

		var itemColumns = CreateItemsColumns(record.Items, 0, 0, databaseName);
		int endColumnIdx = itemColumns.Count;
		var selectionList = new List<string>();
		var itemsColumnsIndexes = GetItemColumnsIndexes(itemColumns, selectionList);

		return new RecordTableDescriptor(record, tableName, itemsColumnsIndexes, endColumnIdx, selectionList.ToArray());
	}
}
