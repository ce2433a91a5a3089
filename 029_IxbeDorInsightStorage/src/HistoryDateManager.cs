/*
 * Reads and writes the HistoryDate table, which holds one row per object and connection with a
 * date. Connection names are stored encrypted through CryptoManager and decrypted on load, and a
 * row with a null connection loads as "Default". LoadData groups rows by ObjectId into HistoryItem
 * objects whose Times list pairs each connection with its date. Saving deletes the object's rows
 * and then inserts new ones: SaveHistoryDate does this for one item, SaveHistory for many with one
 * DeleteHistory and one batched insert. The delete and the insert run as separate executions, with
 * no shared transaction in this code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DatabaseManager;

namespace IxbeDor.Insight.Storage
{
	public class HistoryDateManager
	{
		private readonly ConnectionInformation _information;

		public HistoryDateManager(ConnectionInformation information)
		{
			_information = information;
		}

		public List<HistoryItem> LoadData()
		{
			return LoadData(null);
		}

		public List<HistoryItem> LoadData(HistoryItemsFilter filter)
		{
			Select select = new Select("HistoryDate", "ObjectId", "ObjectName", "HistoryDate", "Connection");
			// Both bounds are inclusive; without a filter or a date filter every row is read.
			if(filter != null && filter.DateFilter != null)
			{
				select.Where.AddOperands(new SQLColumn(select.From, "HistoryDate"), SQLOperator.GreaterOrEqual,
				                         new SQLParameter(DbType.DateTime, filter.DateFilter.FromDate), SQLOperator.And,
				                         new SQLColumn(select.From, "HistoryDate"), SQLOperator.LessOrEqual,
				                         new SQLParameter(DbType.DateTime, filter.DateFilter.ToDate));
			}
			select.AddOrderByColumn("ObjectId");
			var historyItems = new Dictionary<Guid, HistoryItem>();
			using(ReaderWrapper reader = SQLQueryExecutor.ExecuteReader(_information, select))
			{
				IDataReader dataReader = reader.DataReader;
				while(dataReader.Read())
				{
					// The value is converted to text and parsed, so this works whether the
					// provider returns a Guid or a string.
					var key = new Guid(dataReader.GetValue(0).ToString());
					// Rows with a null HistoryDate are skipped and add nothing to the result.
					if(dataReader.IsDBNull(2))
						continue;
					var name = dataReader.GetString(1);
					var lastChangeDate = dataReader.GetDateTime(2);
					string connection = !dataReader.IsDBNull(3) ? CryptoManager.Decrypt(dataReader.GetString(3)) : "Default";
					if(!historyItems.ContainsKey(key))
					{
						// The item takes the date of the first row read for that object; later
						// rows only add entries to Times.
						historyItems.Add(key, new HistoryItem(lastChangeDate, key, name));
					}
					historyItems[key].Times.Add(new Pair<string, DateTime>(connection, lastChangeDate));
				}

				return historyItems.Values.ToList();
			}
		}

		public void SaveHistoryDate(HistoryItem item)
		{
			// The old rows are deleted before the insert, so every time in item.Times is written
			// again.
			Delete(item);
			var fastInsert = new FastInsert("HistoryDate", false);
			fastInsert.AddColumn("ObjectId", DbType.Guid);
			fastInsert.AddColumn("ObjectName", DbType.String);
			fastInsert.AddColumn("HistoryDate", DbType.DateTime);
			fastInsert.AddColumn("Connection", DbType.String);
			foreach(var time in item.Times)
			{
				fastInsert.AddRow(item.Id, item.Name, time.Second, CryptoManager.Crypt(time.First));
			}

			SQLQueryExecutor.ExecuteNonQuery(_information, fastInsert);
		}

		public void Delete(HistoryItem item)
		{
			var delete = new Delete("HistoryDate");
			delete.Where.AddOperands(new SQLColumn(delete.From, "ObjectId"), SQLOperator.Equal, new SQLConstant(item.Id));
			// With exactly one time, only rows with that connection (compared in encrypted form)
			// or a null connection are deleted, so rows for other connections stay. With none or
			// several, every row of the object is deleted.
			if(item.Times.Count == 1)
			{
				var sqlMathExpression = new SQLMathExpression();
				delete.Where.AddOperands(SQLOperator.And, sqlMathExpression);
				sqlMathExpression.AddOperands(new SQLColumn(delete.From, "Connection"), SQLOperator.Equal,
				                              new SQLConstant(CryptoManager.Crypt(item.Times[0].First)));
				sqlMathExpression.AddOperands(SQLOperator.Or);
				sqlMathExpression.AddOperands(new SQLColumn(delete.From, "Connection"), SQLOperator.IsNull);
			}
			SQLQueryExecutor.ExecuteNonQuery(_information, delete);
		}

		public void SaveHistory(List<HistoryItem> historyItems)
		{
			// One IN delete covers all the ids; then every item's times go into a single insert.
			DeleteHistory(historyItems.Select(item => item.Id).ToList());
			var fastInsert = new FastInsert("HistoryDate", false);
			fastInsert.AddColumn("ObjectId", DbType.Guid);
			fastInsert.AddColumn("ObjectName", DbType.String);
			fastInsert.AddColumn("HistoryDate", DbType.DateTime);
			fastInsert.AddColumn("Connection", DbType.String);
			foreach(var historyItem in historyItems)
			{
				foreach(var time in historyItem.Times)
				{
					fastInsert.AddRow(historyItem.Id, historyItem.Name, time.Second, CryptoManager.Crypt(time.First));
				}
			}
			SQLQueryExecutor.ExecuteNonQuery(_information, fastInsert);
		}

		public void DeleteHistory(List<Guid> itemGuids)
		{
			// Returning early keeps an empty IN list out of the query.
			if(itemGuids.Count == 0)
				return;
			var delete = new Delete("HistoryDate");
			delete.Where.AddOperands(new SQLColumn(delete.From, "ObjectId"), SQLOperator.In, new SQLList(itemGuids.Select(gu => new SQLConstant(gu))));
			SQLQueryExecutor.ExecuteNonQuery(_information, delete);
		}
	}
}
