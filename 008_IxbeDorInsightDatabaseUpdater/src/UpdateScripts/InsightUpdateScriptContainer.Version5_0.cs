/*
 * Update steps for the 5.0 schema series, each tagged with a source and target version; each
 * step's target is the next step's source, from 5.0.0 up to 5.0.106490. The first two steps read
 * data from the central database and find each project's own database by joining PROJECTS to
 * PROJECTDBCONNECTIONS. They write the data into each project database in a retried transaction
 * per project, and remove the central copy only if no project failed. Later steps rename the
 * default role, create and extend a ProjectIndex table, drop a table and adjust the authentication
 * setting, and add an ISADMIN flag with a fallback administrator account. The row readers skip,
 * without logging, any row that throws while its columns are read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Helpers;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DataProcessing;
using log4net;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
	public partial class InsightUpdateScriptContainer : BaseScriptsContainer
	{
		/// <summary>
		/// Reads the title colours once, then saves the same colour list into every project
		/// database in the connection map. Each project gets its own connection and a transaction
		/// run through SqlQueryExecutor.Retry, and any exception is caught per project, so one
		/// failing project does not stop the others.
		/// </summary>
		[SQLUpdateScript("5.0.0", "5.0.100609") ]
		public void MoveTitleColorsToProjectDb(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			var projectNameToConnections = GetProjectNameToConnections(aConnectionInformation, aTransaction);
			var titleColorList = GetTitleColors(aConnectionInformation);
			var allColorsMoved = true;
            
			foreach (var project in projectNameToConnections)
			{
				var connectionInformation = project.Value;
				// A project whose database does not exist counts as a failure, which keeps the
				// central table in place.
				if (ConnectionManager.IsDatabaseExists(connectionInformation))
				{
					try
					{
						using (var connection = ConnectionManager.GetDBConnection(connectionInformation))
						{
							SqlQueryExecutor.Retry(connectionInformation, 
								transaction =>
								{
									using (var repository = new DBRepositoryWraper(connectionInformation, transaction))
									{
										var titleColors = new TitleColorList(true, null);
										titleColors.Colors = titleColorList.Colors;
										repository.SaveDocument(titleColors);
										// The commit happens inside the retried delegate, before
										// the success message, so the message is only logged once
										// the save has been committed.
										transaction.Commit();
										_logger.InfoFormat("Title colors has been successfully moved to the project {0}.", project.Key);
									}
								}, 
								connection,
								IsolationLevel.Unspecified);
						}
					}
					catch(Exception e)
					{
						allColorsMoved = false;
						_logger.Error($"Can't move title colors to the project {project.Key}", e);
					}
				}
				else
				{
					allColorsMoved = false;
					_logger.Error($"Can't move title colors to the project {project.Key} - data base is not exist");
				}
			}

			
			// The central TITLECOLORS table is dropped only when every project received its colours,
			// so colours for projects that failed or were skipped are kept.
			if (allColorsMoved)
				SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, new SqlDropTable("TITLECOLORS"), aTransaction);
		}
        
		/// <summary>
		/// Loops over the driver groups grouped by project name, not over the projects, so a
		/// project that owns no groups is never opened. A project name found in DRIVERGROUPS but
		/// missing from the connection map counts as a failure.
		/// </summary>
		[SQLUpdateScript("5.0.100609", "5.0.100610")]
		public void MoveDriverGroupsToProjectDb(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			var projectNameToConnections = GetProjectNameToConnections(aConnectionInformation, aTransaction);
			var projectGroupsMap = GetDriverGroups(aConnectionInformation);
			var allGroupsMoved = true;
            
			foreach (var projectGroups in projectGroupsMap)
			{
				// Returns null when the name has no entry, for example when the project has no row
				// in PROJECTDBCONNECTIONS; that case is logged as a missing database.
				var connectionInformation = projectNameToConnections.GetValueOrDefault(projectGroups.Key);
				if (connectionInformation != null && ConnectionManager.IsDatabaseExists(connectionInformation))
				{
					try
					{
						using (var connection = ConnectionManager.GetDBConnection(connectionInformation))
						{
							SqlQueryExecutor.Retry(connectionInformation, 
								transaction =>
								{
									using (var repository = new DBRepositoryWraper(connectionInformation, transaction))
									{
										// All groups of one project are saved in one transaction,
										// so they are committed together or not at all.
										projectGroups.Value.ForEach(group =>
										{
											repository.SaveDocument(group);
										});
										transaction.Commit();
										_logger.InfoFormat("{0} driver groups has been successfully moved to the project {1}.", projectGroups.Value.Count, projectGroups.Key);
									}
								}, 
								connection,
								IsolationLevel.Unspecified);
						}
					}
					catch (Exception e)
					{
						allGroupsMoved = false;
						_logger.Error($"Can't move driver groups to the project {projectGroups.Key}", e);
					}
				}
				else
				{
					allGroupsMoved = false;
					_logger.Error($"Can't move driver groups to the project {projectGroups.Key} - data base is not exist");
				}
			}
            
			// The PROJECTNAME column is dropped only when every project's groups were moved,
			// so the project link for groups that were not moved is kept.
			if (allGroupsMoved)
				SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, new SqlAlterTable("DRIVERGROUPS", SqlColumnOperation.Drop, "PROJECTNAME"), aTransaction);
		}

		/// <summary>
		/// Builds a map from project name to its groups. For example, rows (A, P1, true), (B, P1,
		/// false) and (C, null, false) give { P1: [A, B] }, because rows without a project name are
		/// left out.
		/// </summary>
		private Dictionary<string, List<DriverGroup>> GetDriverGroups(ConnectionInformation aConnectionInformation)
		{
			var result = new Dictionary<string, List<DriverGroup>>();
			var select = new SqlSelect("DRIVERGROUPS", "NAME", "PROJECTNAME", "ISLOCAL");
			using (var reader = SqlQueryExecutor.ExecuteReader(aConnectionInformation, select))
			{
				// Values are read in the order the columns are listed in the select above, so the
				// reads below must keep NAME, PROJECTNAME, ISLOCAL in that order.
				while (reader.ReadAndResetColumnIndex())
				{
					try
					{
						string name = null;
						reader.GetNextColumnValue(ref name);
						string projectName = null;
						reader.GetNextColumnValue(ref projectName);
						bool isLocal = false;
						reader.GetNextColumnValue(ref isLocal);
						if (!string.IsNullOrEmpty(projectName))
						{
							var driverGroups = result.GetOrAdd(projectName, () => new List<DriverGroup>());
							driverGroups.Add(new DriverGroup(true) { Name = name, IsLocal = isLocal });
						}
					}
					catch (Exception)
					{
						// A row that throws is skipped without logging and is not added to any
						// project's list.
						continue;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Collects every TITLECOLORS row into one list, with no filtering of empty titles or
		/// colours; the columns are read in the order TITLE, COLOR.
		/// </summary>
		private TitleColorList GetTitleColors(ConnectionInformation aConnectionInformation)
		{
			var result = new TitleColorList (true, null);
			var select = new SqlSelect("TITLECOLORS", "TITLE", "COLOR");
			using (var reader = SqlQueryExecutor.ExecuteReader(aConnectionInformation, select))
			{
				while (reader.ReadAndResetColumnIndex())
				{
					try
					{
						string title = null;
						reader.GetNextColumnValue(ref title);
						string color = null;
						reader.GetNextColumnValue(ref color);
						result.Colors.Add(new TitleColor { Color = color, Title = title });
					}
					catch (Exception)
					{
						continue;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Maps each project name to its connection by looking up the project id from PROJECTS in
		/// the map from GetProjectConnections. Projects with an empty id or no connection row are
		/// left out, and when two projects share a name the later row replaces the earlier one.
		/// </summary>
		public Dictionary<string, ConnectionInformation> GetProjectNameToConnections(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			var result = new Dictionary<string, ConnectionInformation>();
			var projectConnections = GetProjectConnections(aConnectionInformation, aTransaction);
			
			var select = new SqlSelect("PROJECTS", "PROJECTID", "NAME");
			using (var reader = SqlQueryExecutor.ExecuteReader(aConnectionInformation, select))
			{
				while (reader.ReadAndResetColumnIndex())
				{
					try
					{
						var projectId = Guid.Empty;
						var projectName = string.Empty;
						reader.GetNextColumnValue(ref projectId);
						reader.GetNextColumnValue(ref projectName);
						var connectionInformation = projectConnections.GetValueOrDefault(projectId);
						if (projectId != Guid.Empty && connectionInformation != null)
						{
							result[projectName] = connectionInformation;
						}
					}
					catch (Exception)
					{
						continue;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Maps project ids to connection details from PROJECTDBCONNECTIONS. The stored connection
		/// string is passed through CryptoManager.Decrypt before use. The values are read as
		/// string, type, provider, while the constructor takes type, provider, string.
		/// </summary>
		private static Dictionary<Guid, ConnectionInformation> GetProjectConnections(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			var result = new Dictionary<Guid, ConnectionInformation>();
			Func<ReaderWrapper, ConnectionInformation> getConnectionInformation = rdr =>
			{
				string connectionString = null;
				rdr.GetNextColumnValue(ref connectionString);
				string type = null;
				rdr.GetNextColumnValue(ref type);
				string provider = null;
				rdr.GetNextColumnValue(ref provider);
				return new ConnectionInformation(type, provider, CryptoManager.Decrypt(connectionString));
			};
            
			var sqlSelect = new SqlSelect("PROJECTDBCONNECTIONS", "PROJECTID", "CONNECTIONSTRING", "DBTYPE", "DBPROVIDER");
			using (var reader = SqlQueryExecutor.ExecuteReader(aConnectionInformation, sqlSelect))
			{
				while (reader.ReadAndResetColumnIndex())
				{
					try
					{
						var projectId = Guid.Empty;
						reader.GetNextColumnValue(ref projectId);
						// The delegate reads the next three columns, so it must run right after
						// the project id has been read.
						var connectionInformation = getConnectionInformation(reader);
						if (projectId != Guid.Empty && connectionInformation != null)
						{
							// A repeated project id replaces the earlier entry, so the last row
							// read wins.
							result[projectId] = connectionInformation;
						}
					}
					catch (Exception)
					{
						// A row whose decryption or reading throws is skipped, so that project
						// gets no connection and is later treated as failed or left out.
						continue;
					}
				}
			}
			
			return result;
		}

		/// <summary>
		/// Sets NAME to "Default role" on the row whose ROLEID equals Role.DEFAULT_ROLE_ID; if no
		/// such row exists, nothing changes.
		/// </summary>
		[SQLUpdateScript("5.0.100610", "5.0.106206")]
		public void RenameNoAuthRole(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			var sqlSelect = new SqlUpdate("ROLES");
			sqlSelect.Where.Items.Add(new ISqlOperand[]
			{
				new SqlColumn(sqlSelect.Table, "ROLEID"),
				SqlOperator.Equal,
				new SqlConstant(Role.DEFAULT_ROLE_ID)
			});
			sqlSelect.AddColumn("NAME", new SqlConstant("Default role"));
			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlSelect, aTransaction);
		}
		
		/// <summary>
		/// Creates ProjectIndex with both name columns limited to 255 characters, while
		/// DocumentPart has no length set. The statement is run without aTransaction.
		/// </summary>
		[SQLUpdateScript("5.0.106206", "5.0.106261")]
		public void CreateTableForQuickSearch(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			var sqlSelect = new SqlCreateTable("ProjectIndex");
			sqlSelect.AddColumn("ProjectId", DbType.Guid);
			sqlSelect.AddColumn("ProjectName", DbType.String).Length = 255;
			sqlSelect.AddColumn("DocumentId", DbType.Guid);
			sqlSelect.AddColumn("DocumentName", DbType.String).Length = 255;
			sqlSelect.AddColumn("DocumentPart", DbType.String);
			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlSelect);
		}
		
		[SQLUpdateScript("5.0.106261", "5.0.106362")]
		public void DeleteInsightUserStudioTable(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			// The table is dropped within the update transaction, before the setting is checked.
			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, new SqlDropTable("INSIGHTUSERSTUDIOPROJECTS"), aTransaction);

			var sqlSelect = new SqlSelect("SETTINGS", "VALUE");
			sqlSelect.Where = new SqlMathExpression
			(
				new SqlColumn(sqlSelect.From, "SETTINGNAME"),
				SqlOperator.Equal,
				new SqlConstant("AuthenticationType")
			);
			// Reads the AuthenticationType setting as a single scalar value.
			var value = SqlQueryExecutor.ExecuteScalar(aConnectionInformation, sqlSelect);
			// A missing row or a NULL value leaves the setting unchanged.
			if (value != null && value != DBNull.Value && value != null)
			{
				int authValue;
				// The setting is stored as text. Only the values 7 and 8 are changed, each lowered
				// by one: "8" becomes "7" and "7" becomes "6". A non-numeric value is left as it
				// is.
				if (Int32.TryParse(value.ToString(), out authValue)
				    && (authValue == 7 || authValue == 8))
				{
					var sqlUpdate = new SqlUpdate("SETTINGS");
					sqlUpdate.Where = new SqlMathExpression
					(
						new SqlColumn(sqlSelect.From, "SETTINGNAME"),
						SqlOperator.Equal,
						new SqlConstant("AuthenticationType")
					);
					sqlUpdate.AddColumn("VALUE", new SqlConstant((authValue-1).ToString()));
					SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, sqlUpdate);
				}
			}
		}
		
		/// <summary>
		/// Adds a DocumentCategory text column of length 255 to the ProjectIndex table created two
		/// steps earlier, without using the update transaction.
		/// </summary>
		[SQLUpdateScript("5.0.106362", "5.0.106363")]
		public void TempScript(ConnectionInformation information, IDbTransaction transaction)
		{
			var createTable = new SqlAlterTable("ProjectIndex", SqlColumnOperation.Add);
			createTable.AddColumn("DocumentCategory", DbType.String).Length = 255;
			SqlQueryExecutor.ExecuteNonQuery(information, createTable);
		}
		
		/// <summary>
		/// Adds the ISADMIN column, then marks the default administrator as admin, matched by the
		/// default studio user id or by the login "Administrator". If neither matches any row, a
		/// new administrator row is inserted.
		/// </summary>
		[SQLUpdateScript("5.0.106363", "5.0.106490")]
		public void CreateAdminUser(ConnectionInformation information, IDbTransaction transaction)
		{
			var addAdminUserColumn = new SqlAlterTable("INSIGHTUSERS", SqlColumnOperation.Add);
			addAdminUserColumn.AddColumn("ISADMIN", DbType.Boolean, true);
			// The column must exist before the update below can set it, so the ALTER runs first.
			SqlQueryExecutor.ExecuteNonQuery(information, addAdminUserColumn);
			
			var updateAdminField = new SqlUpdate("INSIGHTUSERS");
			updateAdminField.AddColumn("ISADMIN", new SqlConstant(true));
			var id = AdministratorUser.DefaultStudioUserId;
			updateAdminField.Where = new SqlMathExpression
				(new SqlColumn(updateAdminField.Table, "USERID"), SqlOperator.Equal, new SqlConstant(id)
				, SqlOperator.Or
				, new SqlColumn(updateAdminField.Table, "LOGIN"), SqlOperator.Equal, new SqlConstant("Administrator"));
			var updatedRow = SqlQueryExecutor.ExecuteNonQuery(information, updateAdminField, transaction);
			// Zero means no user has the default id or the Administrator login, so the account is
			// created.
			if (updatedRow == 0)
			{
				var createAdminUserSql = new SqlInsert("INSIGHTUSERS");
				createAdminUserSql.AddColumnAndValue("USERID", new SqlConstant(id));
				createAdminUserSql.AddColumnAndValue("LOGIN", new SqlConstant("Administrator"));
				createAdminUserSql.AddColumnAndValue("NAME", new SqlConstant("Administrator"));
                
				var settings = GlobalServiceProvider.GetService<ISettingsManager>();
				// Uses the configured Insight.Password setting when it is not empty; otherwise a
				// built-in default password is used.
				var password = settings.GetSetting("Insight.Password");
				var newPassword = "password";
				if (!string.IsNullOrEmpty(password))
					newPassword = password;
				// The password is stored as a hash computed from the password together with the
				// text of the user id, never as plain text.
				createAdminUserSql.AddColumnAndValue("PASSWORD", new SqlConstant(CryptoManager.GetHash(newPassword, id.ToString(), 1)));
				createAdminUserSql.AddColumnAndValue("EMAIL", new SqlConstant(String.Empty));
				createAdminUserSql.AddColumnAndValue("ISADMIN", new SqlConstant(true));
				// The change time is written as the local time of the machine running the update.
				createAdminUserSql.AddColumnAndValue("LASTCHANGEDTIME", new SqlConstant(DateTime.Now));
				SqlQueryExecutor.ExecuteNonQuery(information, createAdminUserSql, transaction);
			}
		}
	}
}
