namespace IxbeDor.Insight.Storage.RecordsStorage;

/// <summary>
/// A table read as rows: its name, the columns selected from it and where each item's value stands
/// in a row.
/// </summary>
public class EntityTableDescriptor
{
	public readonly string TableName;

	public readonly int[] ItemsColumnsIndexes;

	public readonly string[] SelectionList;

	protected EntityTableDescriptor(string tableName, int[] itemsColumnsIndexes, string[] selectionList)
	{
		TableName = tableName;
		ItemsColumnsIndexes = itemsColumnsIndexes;
		SelectionList = selectionList;
	}

	public virtual int ColumnsCount
	{
		get { return SelectionList.Length; }
	}

	/// <summary>
	/// An empty row with room for every column.
	/// </summary>
	public object[] CreateRowTemplate()
	{
		return new object[ColumnsCount];
	}
}
