/*
 * Schema and data migrations for the Insight database, covering versions 5.3 to 5.5. Each public
 * method is tagged with a source and target version pair and receives the connection information
 * plus an open transaction. Most steps build a SQL object model (alter, insert, select, update,
 * delete, create, drop, truncate) and hand it to SqlQueryExecutor together with that same
 * transaction. Most version pairs chain, each target matching a later method's source, and a
 * step's work often depends on the schema that earlier steps left behind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Implementation;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using Microsoft.SqlServer.Types;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
	public partial class InsightUpdateScriptContainer : BaseScriptsContainer
	{
		/// <summary>
		/// Two attributes register this one method for two separate version steps, one on the 5.3
		/// line and one on the 5.4 line.
		/// </summary>
		[ SQLUpdateScriptAttribute("5.3.0.2324", "5.3.0.2325") ]
		[ SQLUpdateScriptAttribute("5.4.0.48", "5.4.0.49") ]
		public void MoveIsAdminRoleFromUserToUserRole(ConnectionInformation info, IDbTransaction transaction)
		{
			// Builds an INSERT of a single "Administrator" role row with ISADMIN true and the
			// given id; the 19 column names and the 19 values pair up by position, so any change
			// to one list must keep the other in the same order.
			SqlInsert GetInsight(Guid id)
			{
				string []columns = new string[]
				                   {
					                   "ISADMIN", "ROLEID", "NAME", "SOURCEID", "QUERY", "PRIORITY", "DEFAULTPROJECTID", "DEFAULTDASHBOARDID",
					                   "DEFAULTVIEWNAME", "DEFAULTTHEMEID", "DEFAULTPHONEDASHBOARDID", "DEFAULTPHONEVIEWNAME",
					                   "DEFAULTPADDASHBOARDID", "DEFAULTPADVIEWNAME", "DEFAULTTABLETTHEMEID",
					                   "DEFAULTPHONETHEMEID", "CURRENCYSYMBOL", "DEFAULTPHONEPROJECTID", "DEFAULTPADPROJECTID"
				                   };

				return new SqlInsert("ROLES", columns)
				       {
					       Values =
					       {
						       new SqlConstant(true), new SqlConstant(id), new SqlConstant("Administrator"), new SqlConstant(DBNull.Value),
						       new SqlParam(DbType.Binary, DBNull.Value), new SqlConstant(0), new SqlConstant(DBNull.Value),
						       new SqlConstant(Guid.Empty), new SqlConstant(string.Empty), new SqlConstant(DBNull.Value), new SqlConstant(Guid.Empty),
						       new SqlConstant(string.Empty), new SqlConstant(Guid.Empty), new SqlConstant(string.Empty),
						       new SqlConstant(DBNull.Value), new SqlConstant(DBNull.Value), new SqlConstant("$"), new SqlConstant(DBNull.Value),
						       new SqlConstant(DBNull.Value),
					       }
				       };
			}

			// ISADMIN must exist on ROLES before the insert below writes true into it.
			SqlAlterTable command = new SqlAlterTable("ROLES", SqlColumnOperation.Add);

			command.AddColumn("ISADMIN", DbType.Boolean);
			SqlQueryExecutor.ExecuteNonQuery(info, command, transaction);

			// The same id is used for the new role row and for every user-role link created below.
			Guid id = Guid.NewGuid();

			SqlQueryExecutor.ExecuteNonQuery(info, GetInsight(id), transaction);

			// This SELECT feeds an INSERT ... SELECT that gives each INSIGHTUSERS row with ISADMIN
			// true a (USERID, new role id) row; with no admin users the role is still created but
			// gets no links.
			SqlSelect sqlSelect = new SqlSelect("INSIGHTUSERS");
			sqlSelect.AddColumn("USERID");
			sqlSelect.AddColumn(new SqlConstant(id));
			sqlSelect.Where = new SqlMathExpression(new SqlColumn(sqlSelect.From, "ISADMIN"), SqlOperator.Equal, new SqlConstant(true));

			SqlInsert insert = new SqlInsert("INSIGHTUSERROLES", sqlSelect, new string[]{ "USERID", "ROLEID" });
			SqlQueryExecutor.ExecuteNonQuery(info, insert, transaction);

			// The column is dropped only after the copy, because the select above reads it.
			SqlAlterTable table = new SqlAlterTable("INSIGHTUSERS", SqlColumnOperation.Drop);
			table.AddColumn("ISADMIN");

			SqlQueryExecutor.ExecuteNonQuery(info, table, transaction);
		}

		/// <summary>
		/// Empty body: this step does no database work for its version pair.
		/// </summary>
		[ SQLUpdateScriptAttribute("5.3.0.2325", "5.4.0.49") ]
		public void ChangeVersion54(ConnectionInformation info, IDbTransaction transaction)
		{}

		/// <summary>
		/// Empty body: this step does no database work for its version pair.
		/// </summary>
		[ SQLUpdateScriptAttribute("5.3.0.2319", "5.4.0.49") ]
		public void RemoveLaterChangeVersion(ConnectionInformation info, IDbTransaction transaction)
		{}

		[ SQLUpdateScriptAttribute("5.4.0.49", "5.4.0.70") ]
		public void ChangeInsightLog(ConnectionInformation info, IDbTransaction transaction)
		{
			// Both new columns are added in a single ALTER statement.
			SqlAlterTable sqlAlterTable = new SqlAlterTable("INSIGHTLOG", SqlColumnOperation.Add);

			sqlAlterTable.AddColumn("IsSuccess", DbType.Boolean);
			sqlAlterTable.AddColumn("SourceIP", DbType.String);

			SqlQueryExecutor.ExecuteNonQuery(info, sqlAlterTable, transaction);
		}

		[ SQLUpdateScriptAttribute("5.4.0.70", "5.4.0.878") ]
		public void RemoveProcessSimulationRromTooltipFormat(ConnectionInformation info, IDbTransaction transaction)
		{
			// Removes only the rows whose TYPE equals "ProcessSimulation"; all other tooltip
			// formats stay.
			SqlDelete delete = new SqlDelete("TOOLTIPTYPEFORMATS");
			delete.Where = new SqlMathExpression(new SqlColumn(delete.From, "TYPE"), SqlOperator.Equal, new SqlConstant("ProcessSimulation"));

			SqlQueryExecutor.ExecuteNonQuery(info, delete, transaction);
		}

		[ SQLUpdateScriptAttribute("5.4.0.878", "5.4.0.1405") ]
		public void AddEnforcePasswordPolicyColumnToInsightUserTable(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			SqlAlterTable lAlterTable = new SqlAlterTable("INSIGHTUSERS", SqlColumnOperation.Add);
			lAlterTable.AddColumn("ENFORCEPASSWORDPOLICY", DbType.Boolean, false, true);

			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, lAlterTable, aTransaction);
		}

		[ SQLUpdateScriptAttribute("5.4.0.1524", "5.4.0.1530") ]
		public void AddUserPropertiesToMetricAlertTable(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			SqlAlterTable lAlterTable = new SqlAlterTable("METRICALERTMESSAGES", SqlColumnOperation.Add);
			lAlterTable.AddColumn("USERPROPERTIES", DbType.Binary, true);

			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, lAlterTable, aTransaction);
		}

		[ SQLUpdateScriptAttribute("5.4.0.1530", "5.4.0.1862") ]
		public void RemoveNullValuesFromDateTimeFormatLocale(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			// Sets LOCALE to an empty string only on rows where it is NULL; rows that already hold
			// a value are left as they are.
			SqlUpdate command = new SqlUpdate("DATETIMEFORMATS");

			command.Columns.Add(new KeyValuePair<SqlColumn, ISqlExpression>(new SqlColumn(command.Table, "LOCALE"), new SqlConstant(DbType.String, "")));

			command.Where = new SqlMathExpression(new SqlColumn(command.Table, "LOCALE"), SqlOperator.IsNull);

			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, command, aTransaction);
		}

		[ SQLUpdateScriptAttribute("5.4.0.1862", "5.4.0.1914") ]
		public void UpdateProfilerSessionTable(ConnectionInformation connection, IDbTransaction transaction)
		{
			// The work below uses Oracle catalog views and Oracle syntax, so every other database
			// type returns here unchanged.
			if(connection.DatabaseType != EDatabaseType.Oracle)
			{
				return;
			}

			// The owner limits the ALL_TAB_COLUMNS lookup to this schema, because that view lists
			// the columns of every owner the user can see.
			string tablePrefix = ConnectionManager.GetOwnerFromConnection(connection);

			SqlSelect select = new SqlSelect("ALL_TAB_COLUMNS", "COLUMN_NAME", "NULLABLE");

			select.Where.Items.Add(new SqlColumn(select.From, "TABLE_NAME"), SqlOperator.Equal, new SqlConstant("ProfilerSessions"),
			                       SqlOperator.And, new SqlColumn(select.From, "OWNER"), SqlOperator.Equal, new SqlConstant(tablePrefix));

			// The ALTER statements are collected here and run only after the reader is disposed,
			// so no DDL is issued while the reader is still open.
			List<string> columns = new List<string>();

			using(ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(connection, select, transaction))
			{
				while (reader.Read())
				{
					// Only columns whose NULLABLE value is "N" are changed. For example, a NOT
					// NULL "User" column yields ALTER TABLE "ProfilerSessions" MODIFY("User"
					// NULL), while a column that is already nullable is skipped, since Oracle
					// rejects a MODIFY to NULL on such a column.
					string isNullable = reader.GetString(1);

					if(isNullable == "N")
					{
						string columnName = reader.GetString(0);

						if(columnName == "Name" || columnName == "Description" || columnName == "User")
						{
							string sql = string.Format("ALTER TABLE \"ProfilerSessions\" MODIFY(\"{0}\" NULL)", columnName);

							columns.Add(sql);
						}
					}
				}
			}

			// Raw SQL strings go through the direct executor on the transaction's own connection
			// and transaction.
			columns.ForEach(table => SqlDirectQueryExecutor.ExecuteNonQuery(connection, table, transaction.Connection, transaction));
		}

		[ SQLUpdateScriptAttribute("5.4.0.1914", "5.5.0.300") ]
		public void TruncateTables(ConnectionInformation connection, IDbTransaction transaction)
		{
			// Both profiler tables are emptied, and all stored profiler queries and sessions are
			// discarded.
			SqlTruncateTable command = new SqlTruncateTable("ProfilerQueries");
			SqlQueryExecutor.ExecuteNonQuery(connection, command, transaction);

			SqlTruncateTable command2 = new SqlTruncateTable("ProfilerSessions");
			SqlQueryExecutor.ExecuteNonQuery(connection, command2, transaction);
		}

		[ SQLUpdateScriptAttribute("5.5.0.300", "5.5.0.441") ]
		public void RemoveDublicateStyles(ConnectionInformation info, IDbTransaction transaction)
		{
			// Themes are keyed by ID; Dictionary.Add throws if two rows share the same ID.
			Dictionary<Guid, XMLContainer> themes = new Dictionary<Guid, XMLContainer>();

			//Get all themes
			SqlSelect select = new SqlSelect("DASHBOARDTHEMES", "ID", "DATA");

			using(ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(info, select, transaction))
			{
				while(reader.Read())
				{
					Guid id = Guid.Empty;
					// Values are read in select order, ID first and then DATA.
					reader.GetNextColumnValue(ref id);

					byte[] xml = null;
					reader.GetNextColumnValue(ref xml);

					themes.Add(id, new XMLContainer(new DocumentContainer(new DocumentDescriptor(id, "DashboardTheme"), xml)));
				}
			}

			// All theme documents are processed together in memory; the containers whose XML was
			// altered are flagged through IsChangeXml.
			InsightXmlUpdateScript.RemoveDublicateStylesInternal(themes.Values.ToList(), false);

			// Only the themes that were changed are written back; untouched rows get no UPDATE.
			foreach(KeyValuePair<Guid, XMLContainer> pair in themes.Where(t => t.Value.IsChangeXml))
			{
				SqlUpdate sqlUpdate = new SqlUpdate("DASHBOARDTHEMES");

				// The changed data is decoded and re-encoded with TypeConversion.Encoding, then
				// stored as a binary parameter.
				sqlUpdate.AddColumn("DATA",
				                    new SqlParam(DbType.Binary,
				                                 TypeConversion.Encoding.GetBytes(TypeConversion.Encoding.GetString(pair.Value.Container.Data))));

				sqlUpdate.Where = new SqlMathExpression(new SqlColumn(sqlUpdate.Table, "ID"), SqlOperator.Equal, new SqlConstant(pair.Key));

				SqlQueryExecutor.ExecuteNonQuery(info, sqlUpdate, transaction);
			}
		}

		[ SQLUpdateScriptAttribute("5.5.0.441", "5.5.0.442") ]
		public void AddNamedUsersTable(ConnectionInformation info, IDbTransaction transaction)
		{
			// Creates REJECTEDUSERS with a single NAME column.
			SqlCreateTable query = new SqlCreateTable("REJECTEDUSERS", false);
			query.AddColumn("NAME", DbType.String, false);

			SqlQueryExecutor.ExecuteNonQuery(info, query, transaction);
		}

		/// <summary>
		/// The attribute is written here without its Attribute suffix; C# resolves it to the same
		/// attribute used above.
		/// </summary>
		[ SQLUpdateScript("5.5.0.442", "5.5.0.602") ]
		public void WriteCalendarIdByNamesToProjectsMetaDb(ConnectionInformation info, IDbTransaction transaction)
		{
			// Passes the key "__CalendarIdByNames" and the document type "Calendar" on to
			// AdminDataAccessUtils, which does all the work.
			AdminDataAccessUtils.WriteDocumentsIdNames(info, transaction, "__CalendarIdByNames", "Calendar");
		}

		[ SQLUpdateScript("5.5.0.602", "5.5.0.650") ]
		public void AddIdColumnToNamedUsersTable(ConnectionInformation info, IDbTransaction transaction)
		{
			// REJECTEDUSERS is dropped together with its rows, and NAMEDUSERS is created in its
			// place; no rows are copied from the old table to the new one.
			SqlQueryExecutor.ExecuteNonQuery(info, new SqlDropTable("REJECTEDUSERS"), transaction);

			SqlCreateTable query = new SqlCreateTable("NAMEDUSERS", false);
			query.AddColumn("ID", DbType.String, false);
			query.AddColumn("NAME", DbType.String, true);
			query.AddColumn("ISREJECTED", DbType.Boolean, false);
			query.AddColumn("LASTLOGINTIME", DbType.DateTime, false);

			SqlQueryExecutor.ExecuteNonQuery(info, query, transaction);
		}
	}
}
