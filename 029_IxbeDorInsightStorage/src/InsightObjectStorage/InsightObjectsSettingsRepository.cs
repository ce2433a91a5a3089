/*
 * Stores named string settings as rows of the SETTINGS table and exposes them as a single settings
 * document. LoadAll reads every row into a dictionary and wraps it in one InsightObjectsSettings.
 * Insert and Update both go through Save, which writes only the names the document reports as
 * inserted or updated and resets each name's state after its statement runs. The static helpers
 * build the select, insert and update statements and run them through SQLQueryExecutor inside the
 * caller's transaction. Delete always throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
	internal class InsightObjectsSettingsRepository : BaseInsightObjectRepository<InsightObjectsSettings>
	{
		#region Private members

		private static readonly ILog _logger = LogManager.GetLogger(typeof(InsightObjectsSettingsRepository));
		/// <summary>
		/// The order is relied on: ReadAllSettings reads the name and then the value by position,
		/// and UpdateSettings uses index 0 as the key column and index 1 as the value column.
		/// </summary>
		private static readonly string[] SETTINGS_DB_TABLE_COLUMNS = new string[] { "SETTINGNAME", "VALUE" };

		#endregion

		#region BaseInsightObjectRepository

		/// <summary>
		/// The result always holds exactly one document with every row of the table; an empty table
		/// gives one document built from an empty dictionary.
		/// </summary>
		public override List<InsightObjectsSettings> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
		{
			// now we are choosing the simple approach of creating one document, but we may read partial settings document and let doc handle windowing and paging.
			return new List<InsightObjectsSettings>()
			{
				new InsightObjectsSettings(ReadAllSettings(connectionInfo, transaction))
			};
		}

		/// <summary>
		/// Insert and Update share Save, so the document's per-item state, not which of the two is
		/// called, decides whether each row is inserted or updated.
		/// </summary>
		public override void Insert(ConnectionInformation connectionInfo, InsightObjectsSettings document, IDbTransaction transaction)
		{
			Save(
				connectionInfo,
				document,
				transaction);
		}
		public override void Update(
			ConnectionInformation connectionInfo,
			InsightObjectsSettings document,
			User user,
			Func<InsightObject> getOldDocument,
			IDbTransaction transaction)
		{
			Save(
				connectionInfo,
				document,
				transaction);
		}

	    private void Save(ConnectionInformation connectionInfo, InsightObjectsSettings document, IDbTransaction transaction)
	    {
            // loop through each insert or updated item.
	        // if in the inserted or updated items collection, insert it or update it
	        var allSettings = document.GetAllSettings();
            foreach (var item in document.GetInsertedItemsName())
            {
                string value;
                // A name marked as inserted but absent from GetAllSettings is skipped, and
                // ResetState is not called for it.
                if (allSettings.TryGetValue(item, out value))
                {
                    InsertSettings(connectionInfo,
                        item,
                        value,
                        transaction);
                    // Each name is reset right after its own statement, so if a later statement
                    // throws, the names already written are reset and the rest keep their marks.
                    document.ResetState(item);
                }
            }
            // The update pass runs after the insert pass, so a name reported in both lists is
            // first inserted and then updated.
            foreach (var item in document.GetUpdatedItemsName())
            {
                string value;
                if (allSettings.TryGetValue(item, out value))
                {
                    UpdateSettings(
                        connectionInfo,
                        item,
                        value,
                        transaction);
                    document.ResetState(item);
                }
            }
        }

	    public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region Public Member Methods

		public static IDictionary<string, string> ReadAllSettings(ConnectionInformation connectionInfo, IDbTransaction transaction)
		{
			IDictionary<string, string> settings = new Dictionary<string, string>();

			var select = new Select("SETTINGS", SETTINGS_DB_TABLE_COLUMNS);
			using (var rdr = SQLQueryExecutor.ExecuteReader(connectionInfo, select, transaction))
			{
				// The column index resets on each row, so the two reads below take SETTINGNAME and
				// then VALUE.
				while (rdr.ReadAndResetColumnIndex())
				{
					string key = null;
					rdr.GetNextColumnValue(ref key);

					string value = null;
					rdr.GetNextColumnValue(ref value);

					// Assigning through the indexer instead of calling Add means a repeated
					// SETTINGNAME keeps the last row read rather than throwing.
					settings[key] = value;
				}
			}
			return settings;
		}

		public static void InsertSettings(ConnectionInformation connectionInfo, string name, string value, IDbTransaction transaction)
		{
			var insert = new Insert("SETTINGS", "SETTINGNAME", "VALUE");
			insert.Values.Add(new SQLConstant(name));
			insert.Values.Add(new SQLConstant(value));

			SQLQueryExecutor.ExecuteNonQuery(connectionInfo, insert, transaction);
		}

		public static void UpdateSettings(ConnectionInformation connectionInfo, string name, string value, IDbTransaction transaction)
		{
			var update = new Update("SETTINGS");
			update.AddColumn(SETTINGS_DB_TABLE_COLUMNS[1], new SQLConstant(value));
			// This changes every row whose SETTINGNAME equals name; if none matches, nothing is
			// written and no row is created.
			update.Where = new SQLMathExpression(
				new SQLColumn(update.Table, SETTINGS_DB_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(name)
			);

			SQLQueryExecutor.ExecuteNonQuery(connectionInfo, update, transaction);
		}

		#endregion

	}
}
