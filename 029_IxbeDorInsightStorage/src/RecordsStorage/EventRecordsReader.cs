/*
 * Loads the rows of a record document's table, optionally only those dated on or after a given
 * time, and turns them into events. ReadEventByDate builds a table descriptor from the record and
 * runs a select over the descriptor's selection list. It copies each row into a template array
 * from the descriptor, then hands the rows back to the descriptor, which builds events with this
 * reader as their data provider.
 */
using System;
using System.Collections.Generic;
using System.Data;

using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Process;

using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Process.Interfaces;

using IxbeDor.Insight.DataDefs.DocumentModels;

using IxbeDor.Insight.DatabaseManager;

using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;



namespace IxbeDor.Insight.Storage.RecordsStorage;

public class EventRecordsReader : IEventsDataProvider
{
	private readonly ConnectionInformation _information;

	public IDocumentStorage Solution;

	public EventRecordsReader(ConnectionInformation information, IDocumentStorage solution)
	{
		Solution = solution;
		_information = information;
	}

	public ConnectionInformation ConnectionInformation
	{
		get { return _information; }
	}

	public List<IEvent> ReadEventByDate(RecordDocument record, DateTime from)
	{
		var td = RecordTableDescriptor.CreateRecordTableDescriptor(record, _information);
		List<object[]> rows;
		using (var reader = ExecuteSqlEventsReaderFromDate(td, from))
		{
			rows = GetRows(td, reader);
		}

		return td.CreateEvents(rows, this);
	}

	private ReaderWrapper ExecuteSqlEventsReaderFromDate(RecordTableDescriptor descriptor, DateTime from)
	{
		var select = new Select(descriptor.TableName, descriptor.SelectionList);

		// Without a time dimension no Where clause is added, so every row is returned and from has
		// no effect.
		if (!string.IsNullOrWhiteSpace(descriptor.Record.TimeDimensionId))
		{
			var di = descriptor.Record.Items[descriptor.Record.TimeDimensionId];

			select.Where = new SQLMathExpression(
				new SQLColumn(select.From, di.DBName),
				SQLOperator.GreaterOrEqual,
				new SQLParameter(DbType.DateTime, from));
		}

		return SQLQueryExecutor.ExecuteReaderWithCloseConnection(ConnectionInformation, select);
	}

	private static List<object[]> GetRows(EntityTableDescriptor tableDescriptor, ReaderWrapper reader)
	{
		try
		{
			var rows = new List<object[]>();
			while (reader.DataReader.Read())
			{
				var row = tableDescriptor.CreateRowTemplate();
				// GetValues copies as many values as the smaller of the template length and the
				// row's field count.
				reader.DataReader.GetValues(row);
				rows.Add(row);
			}

			return rows;
		}
		catch (Exception ex)
		{
			// Any read failure is rethrown as ApplicationException with the original as the inner
			// exception.
			throw new ApplicationException("Can't get data rows", ex);
		}
	}
}
