/*
 * Persists tooltip formats across two tables. TOOLTIPFORMATS holds one row per format with its ID,
 * NAME and ISLABELFORMAT. TOOLTIPTYPEFORMATS holds one row per component type, with that type's
 * format text stored as encoded bytes and keyed by the same ID. Loading runs a single inner join
 * ordered by ID and groups consecutive rows into TooltipFormat objects, filling each one's
 * FormatItems dictionary. Insert writes the parent row and then the type rows, Update rewrites the
 * parent row and then deletes and re-inserts all of its type rows, and Delete removes both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using log4net;
using IxbeDor.Insight.DatabaseManager;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
	/// <summary>
	/// This is Proof of concept for insert, delete, update and select command related to a single object using Repository pattern
	/// </summary>
	internal class TooltipFormatRepository : BaseInsightObjectRepository<TooltipFormat>
	{
		#region Private Member Data

		private static readonly ILog _logger = LogManager.GetLogger(typeof(TooltipFormatRepository));

		/// <summary>
		/// The order matters: Create reads ID, NAME and ISLABELFORMAT in this sequence, and index 0
		/// is the key used in the join, the ordering and every WHERE clause.
		/// </summary>
		private static readonly string[] TOOLTIP_FORMATS_TABLE_COLUMNS = new string[]
		   {
			   "ID",
			  "NAME",
				"ISLABELFORMAT"
		   };

		/// <summary>
		/// Index 0 links each row to its parent ID. GetSelect adds only TYPE and FORMAT, so after
		/// the parent columns the reader sees those two in that order.
		/// </summary>
		private static readonly string[] TOOLTIP_TYPE_FORMATS_TABLE_COLUMNS = new string[]
		   {
			   "ID",
			  "TYPE",
				"FORMAT"
		   };

		#endregion

		private const string TOOLTIP_FORMATS_TABLE = "TOOLTIPFORMATS";
		private const string TOOLTIP_TYPE_FORMATS_TABLE = "TOOLTIPTYPEFORMATS";

		public override List<TooltipFormat> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
		{
			return ReadAll(connectionInfo, transaction);
		}

		public override void Insert(ConnectionInformation connectionInfo, TooltipFormat user, IDbTransaction transaction)
		{
			InsertFormat(connectionInfo, user, transaction);
			InsertTypeFormats(connectionInfo, user, transaction);
		}

		public override void Update(
			ConnectionInformation connectionInfo,
			TooltipFormat document,
			User user,
			Func<InsightObject> getOldDocument,
			IDbTransaction transaction)
		{
			// The type rows are replaced wholesale rather than compared, so any key removed from
			// FormatItems also disappears from the table.
			UpdateFormat(connectionInfo, document, transaction);
			DeleteTypeFormats(connectionInfo, document.Id, transaction);
			InsertTypeFormats(connectionInfo, document, transaction);
		}

		public override void Delete(
			ConnectionInformation connectionInfo,
			Guid id,
			IDbTransaction transaction)
		{
			DeleteFormat(connectionInfo, id, transaction);
			DeleteTypeFormats(connectionInfo, id, transaction);
		}

		#region Private Member Methods

		private static List<TooltipFormat> ReadAll(ConnectionInformation connection, IDbTransaction transaction)
		{
			//build the return object and populate the return object with tooltip formats
			List<TooltipFormat> tooltipFormats = new List<TooltipFormat>();

			var select = GetSelect();
			using (var rdr = SQLQueryExecutor.ExecuteReader(connection, select, transaction))
			{
				// This holds the format currently being filled. Because rows arrive sorted by ID,
				// all the rows for one format are adjacent.
				TooltipFormat tooltipFormat = null;
				while (rdr.ReadAndResetColumnIndex())
				{
					TooltipFormat newFormatOrAttributes;
					//create the format and if fails move to next format
					try
					{
						//create new format
						newFormatOrAttributes = Create(rdr);
					}
					catch (Exception x)
					{
						_logger.WarnFormat("Couldn't read format. Reason: {0}", x);
						// When the parent columns cannot be read, the whole row is skipped,
						// including its type entry.
						continue;
					}

					// For example, rows (A,Hover), (A,Label) and (B,Hover) yield two formats: A is
					// created on the first row and reused on the second, where the freshly created
					// object is dropped, and B is created on the third.
					if (tooltipFormat == null || tooltipFormat.Id != newFormatOrAttributes.Id)
					{
						tooltipFormat = newFormatOrAttributes;
						tooltipFormats.Add(tooltipFormat);
					}

					// Then add the formats to the format  and if fails skip the format Item
					try
					{
						// A bad type or format value loses only that one entry; the format itself
						// is kept in the list.
						CreateFormat(rdr, tooltipFormat);
					}
					catch (Exception x)
					{
						_logger.WarnFormat("Couldn't read tooltip format. Reason: {0}", x);
					}
				}
			}

			//return populated return object
			return tooltipFormats;
		}

		private static Select GetSelect()
		{
			var select = new Select(TOOLTIP_FORMATS_TABLE, TOOLTIP_FORMATS_TABLE_COLUMNS);

			var tooltipFormatTable = select.From;
			var tooltipTypeFormatTable = new SQLTable(TOOLTIP_TYPE_FORMATS_TABLE, null);
			select.AddColumn(new SQLColumn(tooltipTypeFormatTable, TOOLTIP_TYPE_FORMATS_TABLE_COLUMNS[1]));
			select.AddColumn(new SQLColumn(tooltipTypeFormatTable, TOOLTIP_TYPE_FORMATS_TABLE_COLUMNS[2]));

			// Because this is an inner join, a format with no type rows returns no rows and is
			// therefore not loaded.
			select.AddJoin(
				EJoinType.Inner,
				tooltipTypeFormatTable,
				new SQLMathExpression(
					new SQLColumn(tooltipFormatTable, TOOLTIP_FORMATS_TABLE_COLUMNS[0]), SQLOperator.Equal,
					new SQLColumn(tooltipTypeFormatTable, TOOLTIP_TYPE_FORMATS_TABLE_COLUMNS[0])));

			// Ordering by ID is what lets ReadAll group rows by comparing each row's ID with the
			// previous one.
			select.OrderItems.Add(
				new OrderByItem(new SQLColumn(tooltipFormatTable, TOOLTIP_FORMATS_TABLE_COLUMNS[0])));

			return select;
		}

		private static void InsertTypeFormats(ConnectionInformation connection, TooltipFormat format, IDbTransaction transaction)
		{
			// FormatItems is cast to the concrete Dictionary, and each entry becomes one row.
			foreach (var formatItem in (Dictionary<EComponentType, string>)format.FormatItems)
			{
				var insert = new Insert(TOOLTIP_TYPE_FORMATS_TABLE, TOOLTIP_TYPE_FORMATS_TABLE_COLUMNS);
				insert.Values.Add(new SQLConstant(format.Id));
				insert.Values.Add(new SQLConstant(formatItem.Key.ToString()));
				// Null or empty text is stored as a database NULL; any other text is stored as
				// bytes in TypeConversion.Encoding, the same encoding CreateFormat decodes with.
				insert.Values.Add(new SQLParameter(DbType.Binary, string.IsNullOrEmpty(formatItem.Value)
                    ? (object)DBNull.Value
                    : TypeConversion.Encoding.GetBytes(formatItem.Value)));

				SQLQueryExecutor.ExecuteNonQuery(connection, insert, transaction);
			}
		}

		private static void UpdateFormat(ConnectionInformation connection, TooltipFormat format, IDbTransaction transaction)
		{
			var update = new Update(TOOLTIP_FORMATS_TABLE);
			update.AddColumn(TOOLTIP_FORMATS_TABLE_COLUMNS[1], new SQLConstant(format.Name));
			update.AddColumn(TOOLTIP_FORMATS_TABLE_COLUMNS[2], new SQLConstant(format.IsLabelFormat));
			update.Where = new SQLMathExpression(
				new SQLColumn(update.Table, TOOLTIP_FORMATS_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(format.Id));

			SQLQueryExecutor.ExecuteNonQuery(connection, update, transaction);
		}

		private static void InsertFormat(ConnectionInformation connection, TooltipFormat format, IDbTransaction transaction)
		{
			var insert = new Insert(TOOLTIP_FORMATS_TABLE, TOOLTIP_FORMATS_TABLE_COLUMNS);
			insert.Values.Add(new SQLConstant(format.Id));
			insert.Values.Add(new SQLConstant(format.Name));
			insert.Values.Add(new SQLConstant(format.IsLabelFormat));
			SQLQueryExecutor.ExecuteNonQuery(connection, insert, transaction);
		}

		private static void DeleteTypeFormats(ConnectionInformation connection, Guid id, IDbTransaction transaction)
		{
			var delete = new Delete(TOOLTIP_TYPE_FORMATS_TABLE);
			delete.Where = new SQLMathExpression(
				new SQLColumn(delete.From, TOOLTIP_TYPE_FORMATS_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(id));
			SQLQueryExecutor.ExecuteNonQuery(connection, delete, transaction);
		}

		private static void DeleteFormat(ConnectionInformation connection, Guid id, IDbTransaction transaction)
		{
			var delete = new Delete(TOOLTIP_FORMATS_TABLE);
			delete.Where = new SQLMathExpression(
				new SQLColumn(delete.From, TOOLTIP_FORMATS_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(id));
			SQLQueryExecutor.ExecuteNonQuery(connection, delete, transaction);
		}

		private static void CreateFormat(ReaderWrapper rdr, TooltipFormat format)
		{
			string type = null;
			var colRead = rdr.GetNextColumnValue(ref type);
			// If the TYPE column cannot be read, the method returns without adding an entry.
			if (colRead == false)
				return;

			byte[] formatValue = null;
			string value = string.Empty;
			// When no value is returned for FORMAT, the entry gets an empty string. The type text
			// is then parsed by enum name, which matches the ToString used when inserting; an
			// unknown name throws, and ReadAll catches and logs it.
			if (rdr.GetNextColumnValue(ref formatValue))
				value = TypeConversion.Encoding.GetString(formatValue);

			((Dictionary<EComponentType, string>)format.FormatItems)[(EComponentType)Enum.Parse(typeof(EComponentType), type)] = value;

		}

		private static TooltipFormat Create(ReaderWrapper rdr)
		{
			// These three reads move the reader's column index past the parent columns, so
			// CreateFormat continues at TYPE on the same row.
			var id = Guid.Empty;
			rdr.GetNextColumnValue(ref id);

			string name = null;
			rdr.GetNextColumnValue(ref name);

			bool isLabel = false;
			rdr.GetNextColumnValue(ref isLabel);

			return new TooltipFormat(id, name, isLabel);

		}

		#endregion
	}
}
