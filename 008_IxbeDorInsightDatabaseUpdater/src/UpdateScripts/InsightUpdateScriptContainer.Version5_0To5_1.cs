/*
 * Applies a chain of update steps to an Insight main database. Each public method carries an
 * SQLUpdateScript from/to version pair and receives the main database's connection information and
 * an open transaction. Most steps build SqlLayer query objects and run them through
 * SqlQueryExecutor to change tables or rows. Two steps read values from the main database, then
 * open each project database returned by GetProjectConnections. They rewrite that project's
 * ConfigurationSettings XML document in a separate retried transaction, committed per project.
 * GetConfigurationSettings supplies that document, or a new one with an empty root. Several steps
 * have empty bodies and only carry a version pair.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Helpers;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

using log4net;

using System.Linq;
using System.Xml.Linq;

using SqlColumn = IxbeDor.Insight.DBCore.SqlLayer.SqlColumn;
using SqlInsert = IxbeDor.Insight.DBCore.SqlLayer.SqlInsert;
using SqlTable = IxbeDor.Insight.DBCore.SqlLayer.SqlTable;
using System.Text;
using IxbeDor.Insight.DataDefs;

#endregion

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
	public partial class InsightUpdateScriptContainer : BaseScriptsContainer
	{
		/// <summary>
		/// Removes the two password settings, then inserts a Studio access right row for every role
		/// in ROLES.
		/// </summary>
		[SQLUpdateScript("5.0.106490", "5.0.106519")]
		public void SetStudioRight(ConnectionInformation information, IDbTransaction transaction)
		{
			var deleteTransaction = new SqlDelete("SETTINGS");
			// The condition is a flat sequence of operands and operators: SETTINGNAME = first name
			// OR SETTINGNAME = second name.
			deleteTransaction.Where = new SqlMathExpression(deleteTransaction.From.CreateColumn("SETTINGNAME"), SqlOperator.Equal, new SqlConstant("AdminPassword"), SqlOperator.Or, deleteTransaction.From.CreateColumn("SETTINGNAME"), SqlOperator.Equal, new SqlConstant("EnvAdminPassword"));

			SqlQueryExecutor.ExecuteNonQuery(information, deleteTransaction, transaction);


			var select = new SqlSelect("ROLES", "ROLEID");

			// Role ids are all read into memory first, so the reader is disposed before any insert
			// runs on the transaction.
			var Ids = new List<Guid>();

			using (var reader = SqlQueryExecutor.ExecuteReader(information, select))
			{
				while (reader.Read())
				{
					Ids.Add(reader.GetGuid(0));
				}
			}

			foreach (var id in Ids)
			{
				var sqlInsert = new SqlInsert("ROLEACCESSRIGHTS");
				sqlInsert.AddColumnAndValue("ROLEID", new SqlConstant(id));
				sqlInsert.AddColumnAndValue("COMPONENTID", new SqlConstant("Studio"));
				// Convert.ToInt32(true) yields 1, stored as an Int32 value.
				sqlInsert.AddColumnAndValue("RIGHT", 
					new SqlConstant(DbType.Int32, Convert.ToInt32(true)));

				SqlQueryExecutor.ExecuteNonQuery(information, sqlInsert, transaction);
			}
		}


		[SQLUpdateScript("5.0.106519", "5.0.107282")]
		public void ChangeLastAuthorIdType(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			// Alters the existing LASTAUTHORID column to a string type of length 255.
			var sqlAlterQuery = new SqlAlterTable("TBLDOCUMENT", SqlColumnOperation.Alter);

			var stringColumn = sqlAlterQuery.AddColumn("LASTAUTHORID", DbType.String);
			stringColumn.Length = 255;

			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlAlterQuery, aTransaction);
		}

		[SQLUpdateScript("5.0.107282", "5.0.108133")]
		public void ChangeDatabaseTypeInProjectConnection(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			var sqlSelect = new SqlSelect("PROJECTDBCONNECTIONS", "DBTYPE");
			// The rename block runs once per row read, but each update matches every row of the
			// table, not just the current one. After the first pass, later passes find no old
			// values left. An empty table runs no update at all.
			using (var reader = SqlQueryExecutor.ExecuteReader(aConnectionInformation, sqlSelect))
			{
				while (reader.ReadAndResetColumnIndex())
				{
					try
					{
						var sqlTable = new SqlTable("PROJECTDBCONNECTIONS");

						// Both parameters are bound into sqlUpdate once; only their Value changes
						// between executions, so one statement performs all three renames. For
						// example, the first run sets DBTYPE from 'Access2007' to 'Access'.
						var strAccess2007ForReplace = new SqlParam();
						var strAccessForReplace = new SqlParam();

						var sqlUpdate = new SqlUpdate(sqlTable,
						                              new[] { new KeyValuePair<SqlColumn, ISqlExpression>(sqlTable.CreateColumn("DBTYPE"), strAccessForReplace) },
						                              null,
						                              new ISqlOperand[] { sqlTable.CreateColumn("DBTYPE"), SqlOperator.Equal, strAccess2007ForReplace });

						strAccess2007ForReplace.Value = "Access2007";
						strAccessForReplace.Value = "Access";

						SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlUpdate, aTransaction);

						strAccess2007ForReplace.Value = "MySql4";
						strAccessForReplace.Value = "MySql";

						SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlUpdate, aTransaction);

						strAccess2007ForReplace.Value = "Excel2007";
						strAccessForReplace.Value = "Excel";

						SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlUpdate, aTransaction);
					}
					catch (Exception exception)
					{
						// An exception skips the remaining renames for this row only; the loop
						// goes on with the next row.
						_logger.Warn("Can`t change database type for connection", exception);
					}
				}
			}
		}

		[SQLUpdateScript("5.0.108133", "5.0.108463")]
		public void ChangeSettingTableColumn(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			var sqlQuery = new SqlAlterTable("SETTINGS", SqlColumnOperation.Alter);
			sqlQuery.AddColumn("VALUE", DbType.AnsiString, true);
			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlQuery, aTransaction);
		}

		[SQLUpdateScript("5.0.108463", "5.0.108973")]
		public void MoveProjectLanguagesToProjectConfigurationSettings(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			// In the first phase, rows are read and paired with project connections. In the second
			// phase, after the reader is closed, each project database is written.
			var projectLanguages = new List<KeyValuePair<LocaleCollection, ConnectionInformation>>();
			var projectConnections = GetProjectConnections(aConnectionInformation, aTransaction);
			var sqlSelect = new SqlSelect("PROJECTS", "PROJECTID", "LANGUAGES");
			using (var reader = SqlQueryExecutor.ExecuteReader(aConnectionInformation, sqlSelect))
			{
				while (reader.ReadAndResetColumnIndex())
				{
					try
					{
						var projectID = Guid.Empty;
						var languages = string.Empty;
						reader.GetNextColumnValue(ref projectID);
						reader.GetNextColumnValue(ref languages);
						// Entries are split on ';', with empty entries dropped, and lowercased.
						// For example, "EN-US;;de-DE" becomes en-us and de-de. A null or empty
						// value gives an empty collection, which the next step fills with en-us.
						var projectLanguagesCollection =
							new LocaleCollection(((languages ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)).Select(l => l.ToLower()));
						if (projectLanguagesCollection.Count == 0)
						{
							projectLanguagesCollection.Add("en-us");
						}
						// A project with an empty id or no connection entry is skipped. Any
						// exception while reading a row is swallowed, and that project is skipped
						// too.
						var projectConnection = projectConnections.GetValueOrDefault(projectID, null);
						if (projectID != Guid.Empty && projectConnection != null)
						{
							projectLanguages.Add(new KeyValuePair<LocaleCollection, ConnectionInformation>(projectLanguagesCollection, projectConnection));
						}
					}
					catch (Exception)
					{
					}
				}
			}

			foreach (var projectLanguage in projectLanguages)
			{
				var projectConnection = projectLanguage.Value;
				if (ConnectionManager.IsDatabaseExists(projectConnection))
				{
					try
					{
						using (var conn = ConnectionManager.GetDBConnection(projectConnection))
						{
							// Retry runs the lambda with a transaction on conn. The commit happens
							// inside the lambda, and only when the XML has a root element.
							SqlQueryExecutor.Retry(projectConnection, (transaction) =>
							{
								using (var repository = new DBRepositoryWraper(projectConnection, transaction))
								{
									var settingsXmlContainer = GetConfigurationSettings(repository);
									var xmlConfiguration = XDocument.Parse(settingsXmlContainer.XML);
									// With no root element nothing is saved or committed, yet the
									// success message below is still logged.
									if (xmlConfiguration.Root != null)
									{
										var languagesElement = XmlUpdateScript.GetOrCreateElement(xmlConfiguration.Root, "SupportedLanguages");
										// RemoveAll clears existing children and attributes, so
										// the stored language list is replaced rather than merged.
										languagesElement.RemoveAll();
										foreach (string language in projectLanguage.Key)
										{
											languagesElement.Add(new XElement("string", language));
										}
										settingsXmlContainer.SetXML(xmlConfiguration.ToString());
										repository.SaveDocument(settingsXmlContainer.Container);
										transaction.Commit();
									}
									// The Key here is the LocaleCollection, so the message formats
									// the language collection rather than a project identifier.
									_logger.InfoFormat("Languages has been successfully moved to the project {0}.", projectLanguage.Key);
								}
							}, conn);	
						}	
					}
					catch (Exception exception)
					{
						_logger.Error(string.Format("Can't move project languages to the project {0}", projectLanguage.Key), exception);						
					}
				}
				else
				{
					_logger.Error(string.Format("Cann't move languages to the project {0} - data base is not exist", projectLanguage.Key));					
				}				
			}
			// The LANGUAGES column is dropped after the loop regardless of per-project failures.
			// Languages of projects that failed or had no database are then gone from the main
			// database.
			var sqlAlterQuery = new SqlAlterTable("PROJECTS", SqlColumnOperation.Drop);
			sqlAlterQuery.AddColumn("LANGUAGES");
			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlAlterQuery, aTransaction);
		}


		[SQLUpdateScript("5.0.108973", "5.0.109248")]
		public void InsightScript1(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			// Имя таблицы
			var tableName = "ProjectIndex";

			// Alters DocumentPart in ProjectIndex to a string column of length 2000.
			var alterTableQuery = new SqlAlterTable(tableName, SqlColumnOperation.Alter);

			var column = alterTableQuery.AddColumn("DocumentPart", DbType.String);

			column.Length = 2000;

			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, alterTableQuery, aTransaction);
		}

		[SQLUpdateScript("5.0.109248", "5.0.109250")]
		public void AddApplicationTypeToTheInsightLog(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			// Имя таблицы
			var tableName = "INSIGHTLOG";

			// Adds a nullable ApplicationType string column to INSIGHTLOG.
			var alterTableQuery = new SqlAlterTable(tableName, SqlColumnOperation.Add);

			alterTableQuery.AddColumn("ApplicationType", DbType.String, canBeNull: true);

			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, alterTableQuery, aTransaction);
		}

		/// <summary>
		/// Empty body: running this step only applies its version pair.
		/// </summary>
		[SQLUpdateScript("5.1.108974", "5.1.108000")]
		public void Script48(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
		}

		[SQLUpdateScript("5.0.109250", "5.1.108000")]
		public void Script47(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			// The columns must be added before the update below can fill them.
			var sqlAlterQuery = new SqlAlterTable("ROLES", SqlColumnOperation.Add);
			sqlAlterQuery.AddColumn("DEFAULTPHONEPROJECTID", DbType.Guid, canBeNull: true);
			sqlAlterQuery.AddColumn("DEFAULTPADPROJECTID", DbType.Guid, canBeNull: true);

			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlAlterQuery, aTransaction);

			// The update has no condition, so every role row gets DEFAULTPROJECTID copied into
			// both new columns.
			var sqlUpdateQuery = new SqlUpdate("ROLES");
			sqlUpdateQuery.AddColumn("DEFAULTPHONEPROJECTID", sqlUpdateQuery.Table.CreateColumn("DEFAULTPROJECTID"));
			sqlUpdateQuery.AddColumn("DEFAULTPADPROJECTID", sqlUpdateQuery.Table.CreateColumn("DEFAULTPROJECTID"));

			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlUpdateQuery, aTransaction);
		}

		[SQLUpdateScript("5.1.108000", "5.1.109487")]
		public void MoveEmptyDimensionToProjectConfigurationSettings(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			// Reads the VALUE of at most one SETTINGS row named EmptyDimensionName.
			var sqlSelectEmptyDimension = new SqlSelect("SETTINGS", "VALUE");
			sqlSelectEmptyDimension.TopRecordsCount = 1;
			sqlSelectEmptyDimension.Where.Items.Add(sqlSelectEmptyDimension.From.CreateColumn("SETTINGNAME"),
				SqlOperator.Equal,
				new SqlConstant("EmptyDimensionName"));

			object emptyDimension = SqlQueryExecutor.ExecuteScalar(aConnectionInformation, sqlSelectEmptyDimension);
			// ExecuteScalar gives null when no row matches and DBNull when the value is NULL; in
			// both cases no project is touched. The setting is copied to projects but is not
			// deleted from the main database.
			if (emptyDimension != DBNull.Value && emptyDimension != null)
			{
				string emptyDim = emptyDimension.ToString();
				var projectConnections = GetProjectConnections(aConnectionInformation, aTransaction);
				// Key is the project id that GetProjectConnections maps to each project's
				// connection.
				foreach (var projectLanguage in projectConnections)
				{
					var projectConnection = projectLanguage.Value;
					if (ConnectionManager.IsDatabaseExists(projectConnection))
					{
						try
						{
							using (var conn = ConnectionManager.GetDBConnection(projectConnection))
							{
								SqlQueryExecutor.Retry(projectConnection, (transaction) =>
								{
									using (var repository = new DBRepositoryWraper(projectConnection, transaction))
									{
										var settingsXmlContainer = GetConfigurationSettings(repository);
										var xmlConfiguration = XDocument.Parse(settingsXmlContainer.XML);
										if (xmlConfiguration.Root != null)
										{
											var dimEl = XmlUpdateScript.GetOrCreateElement(xmlConfiguration.Root, "EmptyDimensionName");
											// Setting Value replaces the element's existing
											// content with the dimension text.
											dimEl.Value = emptyDim;
											settingsXmlContainer.SetXML(xmlConfiguration.ToString());
											repository.SaveDocument(settingsXmlContainer.Container);
											transaction.Commit();
										}
										_logger.InfoFormat("Empty dimension has been successfully moved to the project {0}.", projectLanguage.Key);
									}
								}, conn);
							}
						}
						catch (Exception exception)
						{
							_logger.Error(string.Format("Can't move empty dimension to the project {0}", projectLanguage.Key), exception);
						}
					}
					else
					{
						_logger.Error(string.Format("Can't move empty dimension to the project {0} - data base is not exist", projectLanguage.Key));
					}
				}
			}
		}

		private XMLContainer GetConfigurationSettings(DBRepositoryWraper repository)
		{
			// Takes the first container named Company.ConfigurationSettings. When none exists, it
			// builds a new one with a fresh Guid and an empty ConfigurationSettings root. Nothing
			// is stored here; callers persist it with SaveDocument.
			var container = repository.GetContainers(new[] { "Company.ConfigurationSettings" }).FirstOrDefault();
			if (container == null)
			{
				var dataBytes = Encoding.UTF8.GetBytes("<ConfigurationSettings xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>");
				container = new DocumentContainer(new DocumentDescriptor(Guid.NewGuid(), "Company.ConfigurationSettings", "ConfigurationSettings", true), dataBytes);
			}
			return new XMLContainer(container);
		}

		[SQLUpdateScript("5.1.109487", "5.1.109500")]
		public void AddSessionToDB(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			// Creates SESSIONS with a non-nullable Guid ID and nullable USERID, LOGINTIME and DATA
			// columns.
			var sqlSessionCreateQuery = new SqlCreateTable("SESSIONS");
			sqlSessionCreateQuery.AddColumn("ID", DbType.Guid, nullable: false);
			sqlSessionCreateQuery.AddColumn("USERID", DbType.String, nullable: true);
			sqlSessionCreateQuery.AddColumn("LOGINTIME", DbType.DateTime, nullable: true);
			sqlSessionCreateQuery.AddColumn("DATA", DbType.Binary, nullable: true);

			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlSessionCreateQuery, aTransaction);
		}

		/// <summary>
		/// Empty body, as in the next two steps: these steps only carry their version pairs.
		/// </summary>
		[SQLUpdateScript("5.1.109500", "5.1.110240")]
		public void CreateDefaultMapAggregation(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
		}

		[SQLUpdateScript("5.1.110240", "5.1.110319")]
		public void CreateQueryProfilerTables(ConnectionInformation connectionInformation, IDbTransaction transaction)
		{
		}

		[SQLUpdateScript("5.1.110319", "5.1.110437")]
		public void FixQueryProfilerTables(ConnectionInformation connectionInformation, IDbTransaction transaction)
		{
		}

		[SQLUpdateScript("5.1.110437", "5.1.110463")]
		public void FixQueryProfilerTables2(ConnectionInformation connectionInformation, IDbTransaction transaction)
		{
		}

		[SQLUpdateScript("5.1.110463", "5.1.110464")]
		public void FixQueryProfilerTables3(ConnectionInformation connectionInformation, IDbTransaction transaction)
		{
			// Each drop runs inside the update transaction passed to this step.
			Action<string> DropTable = (tableName) =>
			{
				SqlDropTable dropTable = new SqlDropTable(tableName);
				SqlQueryExecutor.ExecuteNonQuery(connectionInformation, dropTable, transaction);
			};

			// ProfilerQueries is dropped before ProfilerSessions.
			DropTable("ProfilerQueries");
			DropTable("ProfilerSessions");
		}
	}
}
