/*
 * Stores alert owner service records in one table: it reads all rows, deletes by id, and saves by
 * trying an update and inserting when nothing matched. LoadAll selects columns in the order of the
 * column array, and Create reads them back by position, so the array and Create must stay aligned.
 * Insert and Update both go through SaveToRepository, which writes every column of the row.
 * Recipient e-mails are stored as one ';'-joined string and split back into the list on read.
 */
using System;
using System.Collections.Generic;
using System.Data;

using IxbeDor.Insight.Common;

using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

using IxbeDor.Insight.DatabaseManager;

using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;

using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage;

internal class AlertOwnerServiceRecordRepository : BaseInsightObjectRepository<AlertOwnerServiceRecord>
{
	private static readonly ILog _logger = LogManager.GetLogger(typeof(AlertOwnerServiceRecordRepository));

	/// <summary>
	/// Separator used both to join recipients on save and to split them on load, so changing it
	/// would split rows that are already stored in the wrong places.
	/// </summary>
	private const char Delimeter = ';';

	private const string ALERT_OWNER_SERVICE_TABLE = "ALERTOWNERSERVICE";
	private const string ALERT_OWNER_SERVICE_ID_COLUMN = "ID";
	private const string ALERT_OWNER_SERVICE_NAME_COLUMN = "ALERTNAME";
	private const string ALERT_OWNER_SERVICE_SCOPE_VALUE_COLUMN = "SCOPEVALUE";
	private const string ALERT_OWNER_SERVICE_INTERVAL_START_COLUMN = "INTERVALSTART";
	private const string ALERT_OWNER_SERVICE_INTERVAL_END_COLUMN = "INTERVALEND";
	private const string ALERT_OWNER_SERVICE_SEVERITY_COLUMN = "SEVERITY";
	private const string ALERT_OWNER_SERVICE_IS_ESCALATED_COLUMN = "ISESCALATED";
	private const string ALERT_OWNER_SERVICE_RECIPIENTS_COLUMN = "RECIPIENTS";

	//
	//NOTE: The sequence of the columns defined in this array 
	//  must be the same as the Create static method demends to be.
	//
	private static readonly string[] ALERT_OWNER_SERVICE_TABLE_COLUMNS = { ALERT_OWNER_SERVICE_ID_COLUMN, ALERT_OWNER_SERVICE_NAME_COLUMN, ALERT_OWNER_SERVICE_SCOPE_VALUE_COLUMN, ALERT_OWNER_SERVICE_INTERVAL_START_COLUMN, ALERT_OWNER_SERVICE_INTERVAL_END_COLUMN, ALERT_OWNER_SERVICE_SEVERITY_COLUMN, ALERT_OWNER_SERVICE_IS_ESCALATED_COLUMN, ALERT_OWNER_SERVICE_RECIPIENTS_COLUMN };

	/// <summary>
	/// No filter is applied, so every row becomes a record; an empty table gives an empty list.
	/// </summary>
	public override List<AlertOwnerServiceRecord> LoadAll(ConnectionInformation connectionInfo, IDbTransaction? transaction)
	{
		var selectQuery = new Select(ALERT_OWNER_SERVICE_TABLE, ALERT_OWNER_SERVICE_TABLE_COLUMNS);
		var allAlertMessages = new List<AlertOwnerServiceRecord>();

		using (var rdr = SQLQueryExecutor.ExecuteReader(connectionInfo, selectQuery, transaction))
		{
			while (rdr.ReadAndResetColumnIndex())
			{
				allAlertMessages.Add(Create(rdr));
			}
		}

		return allAlertMessages;
	}

	/// <summary>
	/// Because this shares the update-then-insert path, inserting a record whose Id already has a
	/// row overwrites that row instead of adding a second one.
	/// </summary>
	public override void Insert(ConnectionInformation connectionInfo, AlertOwnerServiceRecord user, IDbTransaction? transaction)
	{
		SaveToRepository(connectionInfo, user, isNew: true, transaction);
	}

	/// <summary>
	/// Takes the same path as Insert, so updating a record whose Id has no row creates the row.
	/// </summary>
	public override void Update(ConnectionInformation connectionInfo, AlertOwnerServiceRecord document, User? user, Func<InsightObject> getOldDocument, IDbTransaction? transaction)
	{
		SaveToRepository(connectionInfo, document, isNew: false, transaction);
	}

	public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction? transaction)
	{
		var query = new Delete(ALERT_OWNER_SERVICE_TABLE);
		// Matches only the row whose ID equals id; the affected-row count is discarded, so an id
		// with no row passes silently here.
		query.Where.AddOperands(new SQLColumn(query.From, ALERT_OWNER_SERVICE_ID_COLUMN), SQLOperator.Equal, new SQLConstant(id));
		SQLQueryExecutor.ExecuteNonQuery(connectionInfo, query, transaction);
	}

	/// <summary>
	/// Updates every column except ID where ID equals record.Id, and inserts the full row only when
	/// that update changed zero rows. Both statements run on the same transaction argument.
	/// </summary>
	public void SaveToRepository(ConnectionInformation connectionInfo, AlertOwnerServiceRecord record, bool isNew, IDbTransaction? transaction)
	{
		var query = new Update(ALERT_OWNER_SERVICE_TABLE);

		query.AddColumn(ALERT_OWNER_SERVICE_NAME_COLUMN, new SQLConstant(record.AlertMessageName));
		query.AddColumn(ALERT_OWNER_SERVICE_SCOPE_VALUE_COLUMN, new SQLConstant(record.Scope));
		// A null bound is written as DBNull so the column holds SQL NULL; Create sets the property
		// back only when its read reports a value.
		query.AddColumn(ALERT_OWNER_SERVICE_INTERVAL_START_COLUMN, record.IntervalStart.HasValue ? new SQLConstant(record.IntervalStart) : new SQLConstant(DBNull.Value));
		query.AddColumn(ALERT_OWNER_SERVICE_INTERVAL_END_COLUMN, record.IntervalEnd.HasValue ? new SQLConstant(record.IntervalEnd) : new SQLConstant(DBNull.Value));
		// Severity is persisted as its integer enum value.
		query.AddColumn(ALERT_OWNER_SERVICE_SEVERITY_COLUMN, new SQLConstant((int)record.Severity));
		query.AddColumn(ALERT_OWNER_SERVICE_IS_ESCALATED_COLUMN, new SQLConstant(record.IsEscalated));
		// Joins the e-mail list into one string, so ["a", "b"] becomes "a;b" and an empty list
		// becomes "".
		query.AddColumn(ALERT_OWNER_SERVICE_RECIPIENTS_COLUMN, new SQLConstant(string.Join(Delimeter.ToString(), record.EMails)));

		query.Where = new SQLMathExpression(new SQLColumn(query.Table, ALERT_OWNER_SERVICE_ID_COLUMN), SQLOperator.Equal, new SQLConstant(record.Id));

		// Zero affected rows means no row has this Id yet, so the insert below writes the whole
		// row; it must carry the same values as the update above.
		if (SQLQueryExecutor.ExecuteNonQuery(connectionInfo, query, transaction) == 0)
		{
			var insertQuery = new Insert(ALERT_OWNER_SERVICE_TABLE);
			insertQuery.AddColumnAndValue(ALERT_OWNER_SERVICE_ID_COLUMN, new SQLConstant(record.Id));
			insertQuery.AddColumnAndValue(ALERT_OWNER_SERVICE_NAME_COLUMN, new SQLConstant(record.AlertMessageName));
			insertQuery.AddColumnAndValue(ALERT_OWNER_SERVICE_SCOPE_VALUE_COLUMN, new SQLConstant(record.Scope));
			insertQuery.AddColumnAndValue(ALERT_OWNER_SERVICE_INTERVAL_START_COLUMN, record.IntervalStart.HasValue ? new SQLConstant(record.IntervalStart) : new SQLConstant(DBNull.Value));
			insertQuery.AddColumnAndValue(ALERT_OWNER_SERVICE_INTERVAL_END_COLUMN, record.IntervalEnd.HasValue ? new SQLConstant(record.IntervalEnd) : new SQLConstant(DBNull.Value));
			insertQuery.AddColumnAndValue(ALERT_OWNER_SERVICE_SEVERITY_COLUMN, new SQLConstant((int)record.Severity));
			insertQuery.AddColumnAndValue(ALERT_OWNER_SERVICE_IS_ESCALATED_COLUMN, new SQLConstant(record.IsEscalated));
			insertQuery.AddColumnAndValue(ALERT_OWNER_SERVICE_RECIPIENTS_COLUMN, new SQLConstant(string.Join(Delimeter.ToString(), record.EMails)));
			SQLQueryExecutor.ExecuteNonQuery(connectionInfo, insertQuery, transaction);
		}
	}

	/// <summary>
	/// Fills a record from the current row by taking columns one after another; each
	/// GetNextColumnValue call consumes the next column, so these reads must follow the order of
	/// ALERT_OWNER_SERVICE_TABLE_COLUMNS.
	/// </summary>
	private static AlertOwnerServiceRecord Create(ReaderWrapper rdr)
	{
		var alertOwner = new AlertOwnerServiceRecord();

		var id = Guid.Empty;
		rdr.GetNextColumnValue(ref id);
		alertOwner.Id = id;

		var alertMessageName = string.Empty;
		rdr.GetNextColumnValue(ref alertMessageName);
		alertOwner.AlertMessageName = alertMessageName;

		var scope = string.Empty;
		rdr.GetNextColumnValue(ref scope);
		alertOwner.Scope = scope!;

		// MinValue only seeds the ref argument; IntervalStart is assigned only when the read
		// returns true, otherwise it keeps the record's default.
		var intervalStart = DateTime.MinValue;
		if (rdr.GetNextColumnValue(ref intervalStart))
			alertOwner.IntervalStart = intervalStart;

		var intervalEnd = DateTime.MinValue;
		if (rdr.GetNextColumnValue(ref intervalEnd))
			alertOwner.IntervalEnd = intervalEnd;

		var severity = EAlertSeverityType.Critical;
		rdr.GetNextColumnValue(ref severity);
		alertOwner.Severity = severity;

		var isEscalated = false;
		rdr.GetNextColumnValue(ref isEscalated);
		alertOwner.IsEscalated = isEscalated;

		var recipients = string.Empty;
		if (rdr.GetNextColumnValue(ref recipients))
		{
			// Each piece is trimmed and blanks are skipped, so "a; ;b;" yields ["a", "b"].
			foreach (string recipient in recipients.Split(Delimeter))
			{
				string val = recipient.Trim();
				if (val != string.Empty)
					alertOwner.EMails.Add(val);
			}
		}

		return alertOwner;
	}
}
