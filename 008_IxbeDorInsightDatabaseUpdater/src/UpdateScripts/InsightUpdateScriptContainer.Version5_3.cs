/*
 * Runs the database migrations for the 5.3 release range. Each public method is tagged with one or
 * more from/to version pairs and works through the caller's connection and transaction. The
 * scripts add tables and columns and move authentication and user-mapping settings out of SETTINGS
 * and MAPPINGRULES. They also reset the built-in studio user's password hash, rewrite theme font
 * references, seed high-availability properties and copy calendar, format and filter names into
 * each project's database. GetRule and GetBoolSettings are private readers used only by
 * UpdateUserMappings.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataProcessing;
using System.Globalization;
using IxbeDor.Insight.DatabaseUpdater.Core;
using System.Text;
using System.Data;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Security;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
	public partial class InsightUpdateScriptContainer : BaseScriptsContainer
	{
		#region [Update scripts]

		/// <summary>
		/// Creates AUTHENTICATIONS and inserts two rows, first View and then Studio. View takes the
		/// integer enum index stored under the AuthenticationType setting. Insight is used when
		/// that setting is missing or not numeric.
		/// </summary>
		[SQLUpdateScript("5.3.0.243", "5.3.0.714")]
		public void AddMultiAuthentications(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
		{
			var createTable = new SqlCreateTable("AUTHENTICATIONS", true, new SqlColumn[] { });
			createTable.AddColumn("APPLICATION", DbType.String);
			createTable.AddColumn("AUTHENTICATIONTYPE", DbType.String);

			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, createTable, aTransaction);

			var settingsSelect = new SqlSelect("SETTINGS", new[] { "VALUE" });
			var nameParam = new SqlParam("AuthenticationType");
			settingsSelect.Where = new SqlMathExpression(new ISqlOperand[]
            {
				new SqlColumn(settingsSelect.From, "SETTINGNAME", true),
				SqlOperator.Equal,
				nameParam,
			});

			var val = SqlQueryExecutor.ExecuteScalar(aConnectionInformation, settingsSelect);

			EAuthenticationType type = EAuthenticationType.Insight;

			if (val != null)
			{
				// A non-numeric value such as "abc" fails TryParse and leaves the type as Insight.
				if(int.TryParse(val.ToString(), out var authenticationIndex))
				{
					// Enum.ToObject does not check that the number is a defined member. An
					// undefined index such as 99 is stored, and its ToString gives the text "99".
					type = (EAuthenticationType)Enum.ToObject(typeof(EAuthenticationType), authenticationIndex);
				}
			}

			var insert = new SqlInsert("AUTHENTICATIONS");
			var application = new SqlParam("View");
			var authentication = new SqlParam(type.ToString());

			insert.AddColumnAndValue("APPLICATION", application); 
			insert.AddColumnAndValue("AUTHENTICATIONTYPE", authentication);

			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, insert, aTransaction);

			// The same select is run again with a new parameter value, so this second query reads
			// the UseStudioUsersForDesigner setting.
			nameParam.Value = "UseStudioUsersForDesigner";
			var useStudioSettingsAsDesigner = SqlQueryExecutor.ExecuteScalar(aConnectionInformation, settingsSelect);

			// The Studio row keeps the View authentication type unless the setting equals "true"
			// in any letter case. In that case Studio is forced to Insight.
			application.Value = "Studio";
			if (useStudioSettingsAsDesigner != null && String.Equals("true", useStudioSettingsAsDesigner.ToString(), StringComparison.InvariantCultureIgnoreCase))
			{
				authentication.Value = EAuthenticationType.Insight.ToString();				
			}

			// The same insert object runs a second time and relies on the changed parameter
			// values, so it writes the Studio row.
			SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, insert, aTransaction);

		}

		/// <summary>
		/// Adds DOCUMENTID to PROJECTDBCONNECTIONS and fills it from the existing CONNECTIONID.
		/// </summary>
		[SQLUpdateScript("5.3.0.714", "5.3.0.716")]
		public void AddColumnToDBConnectionTable(ConnectionInformation info, IDbTransaction transaction)
		{
			var alter = new SqlAlterTable("PROJECTDBCONNECTIONS", SqlColumnOperation.Add);
			alter.AddColumn("DOCUMENTID", DbType.Guid);
			SqlQueryExecutor.ExecuteNonQuery(info, alter, transaction);

			var update = new SqlUpdate("PROJECTDBCONNECTIONS");
			// With no Where clause, every existing row gets its own CONNECTIONID copied into
			// DOCUMENTID.
			update.AddColumn("DOCUMENTID", new SqlColumn(update.Table, "CONNECTIONID", true));

			SqlQueryExecutor.ExecuteNonQuery(info, update, transaction);
		}

		/// <summary>
		/// Builds one user-mapping object from three boolean settings and from the old MAPPINGRULES
		/// rows. It stores the object as a serialized document, then drops the old table.
		/// </summary>
		[SQLUpdateScript("5.3.0.716", "5.3.0.742")]
		public void UpdateUserMappings(ConnectionInformation info, IDbTransaction transaction)
		{

			// When MAPPINGRULES is absent, all three rules stay null and no drop is attempted.
			var isMappingResult = ConnectionManager.IsTableExist(info, "MAPPINGRULES", transaction);

			var userMappingInsight = new UserMapping()
			{
				DenyUndefinedUsers = GetBoolSettings(info, transaction, "DenyUndefinedUser"),
				UseUserNameAsUserId = GetBoolSettings(info, transaction, "UseUserNameAsUserId"),
				UseEmailAsUserName = GetBoolSettings(info, transaction, "UseEmailAsUserName"),
				UserIdRule = isMappingResult ? GetRule(info, transaction, "ID") : null,
				UserNameRule = isMappingResult ? GetRule(info, transaction, "DisplayName") : null,
				UserEmailRule = isMappingResult ? GetRule(info, transaction, "EMail") : null
			};
						
			var abstractMappingObject = new UserMappingsObject();
			abstractMappingObject["Studio"] = userMappingInsight;
			// View gets a deep clone rather than the same instance, so the two entries do not
			// share one object.
			abstractMappingObject["View"] = userMappingInsight.DeepClone();

			var descriptor = new DocumentDescriptor(abstractMappingObject.Id, "User mappings",
				abstractMappingObject.Name, true);
			// The mapping object is serialized and wrapped in a document container, then handed to
			// postfix within the same transaction.
			var container = new DocumentContainer(descriptor, TypeConversion.Serialize(abstractMappingObject, true));

			this.postfix(info, transaction, new List<XMLContainer> { new XMLContainer(container) });

			// The drop runs only after the document has been passed on, so any earlier failure
			// inside the transaction leaves the rules table in place.
			if(isMappingResult)
			{
				var drop = new SqlDropTable("MAPPINGRULES");
				SqlQueryExecutor.ExecuteNonQuery(info, drop, transaction);
			}
		}

		[SQLUpdateScript("5.3.0.742", "5.3.0.896")]
		[SQLUpdateScript("5.3.0.830", "5.3.0.896")]
		[SQLUpdateScript("5.3.0.894", "5.3.0.896")]
		[SQLUpdateScript("5.3.0.895", "5.3.0.896")]
		public void EmptyScriptFromInsightXmlUpdateScript(ConnectionInformation info, IDbTransaction transaction)
		{
		}

		/// <summary>
		/// Returns a rule built from the first MAPPINGRULES row whose KEY matches, or null when no
		/// row matches. An empty SOURCEID makes a session-property rule, and any other SOURCEID
		/// makes a query rule.
		/// </summary>
		private MappingRule GetRule(ConnectionInformation info, IDbTransaction transaction, string key)
		{
			SqlSelect select = new SqlSelect("MAPPINGRULES", new[] { "SOURCEID", "VALUE" });
			select.Where = new SqlMathExpression(new ISqlOperand[]
			{
				new SqlColumn(select.From, "KEY", true),
				SqlOperator.Equal,
				new SqlConstant(key)
			});

			using (var reader = SqlQueryExecutor.ExecuteReader(info, select, transaction))
			{
				// Only the first matching row is used; any later rows with the same key are
				// ignored.
				if (reader.Read())
				{
					var srcId = Guid.Empty;
					reader.GetNextColumnValue(ref srcId);

					byte[] valueBytes = null;
					String expression = String.Empty;

					// When VALUE cannot be read, the expression stays an empty string rather than
					// null.
					if (reader.GetNextColumnValue(ref valueBytes))
					{
						expression = TypeConversion.Encoding.GetString(valueBytes);
					}

					var userRule = new MappingRule()
					{
						SourceId = srcId
					};

					// An empty SOURCEID stores the text as a session property name. Otherwise the
					// text becomes a query with a null first argument.
					if (srcId == Guid.Empty)
					{
						userRule.SessionProperty = expression;
						userRule.RuleType = EMappingRuleType.SessionProperty;
					}
					else
					{
						userRule.AddQuery(null, expression);
						userRule.RuleType = EMappingRuleType.Query;
					}

					return userRule;
				}
			}

			return null;
		}

		/// <summary>
		/// Reads one SETTINGS value and parses it as a boolean, falling back to defaultValue.
		/// </summary>
		private bool GetBoolSettings(ConnectionInformation info, IDbTransaction transaction, string key, bool defaultValue = false)
		{
			var settingsSelect = new SqlSelect("SETTINGS", new[] { "VALUE" });
			settingsSelect.Where = new SqlMathExpression(new ISqlOperand[]
			{
				new SqlColumn(settingsSelect.From, "SETTINGNAME", true),
				SqlOperator.Equal,
				new SqlConstant(key)
			});

			var anWarning = SqlQueryExecutor.ExecuteScalar(info, settingsSelect);
			// Null, DBNull or text that bool.TryParse rejects gives the default. "True" in any
			// case parses, but "1" does not and yields false.
			if (anWarning == null || anWarning == DBNull.Value || !bool.TryParse(anWarning.ToString(), out var res))
			{
				res = defaultValue;
			}

			return res;
		}

		/// <summary>
		/// Adds USERTYPE to INSIGHTUSERS and marks the default studio user as Admin in two matching
		/// cases.
		/// </summary>
		[SQLUpdateScript("5.3.0.896", "5.3.0.1112")]
		public void AddColumnToUserTable(ConnectionInformation info, IDbTransaction transaction)
		{
			var alter = new SqlAlterTable("INSIGHTUSERS", SqlColumnOperation.Add);
			alter.AddColumn("USERTYPE", DbType.Int32);
			SqlQueryExecutor.ExecuteNonQuery(info, alter, transaction);



			// The configured Insight.Password is used when it is non-empty; otherwise the literal
			// below applies.
			var password = GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("Insight.Password");
			string passwordToUse = "password";//default password
			if(!string.IsNullOrEmpty(password))
			{
				passwordToUse = password;
			}

			// Matches the studio user only when its stored hash is the version-1 hash of the
			// chosen password salted with the user id. Users whose hash does not match keep
			// USERTYPE unset.
			var update = new SqlUpdate("INSIGHTUSERS");
			update.AddColumn("USERTYPE", new SqlConstant((int)EUserType.Admin));
			var defaultStudioUser = AdministratorUser.DefaultStudioUserId;
			update.Where = new SqlMathExpression(new ISqlOperand[]
			{
				new SqlColumn(update.Table, "USERID", true),
				SqlOperator.Equal,
				new SqlConstant(defaultStudioUser),
				SqlOperator.And,
				new SqlColumn(update.Table, "PASSWORD", true),
				SqlOperator.Equal,
				new SqlConstant(CryptoManager.GetHash(passwordToUse, defaultStudioUser.ToString(), 1))
			});
			SqlQueryExecutor.ExecuteNonQuery(info, update, transaction);

			var salt = defaultStudioUser.ToString();//user id is salt

			// Covers a studio user still holding the version-0 unsalted hash of "password". The
			// user is rehashed to version 1 with the id as salt and marked Admin.
			var updateBuildinUser = new SqlUpdate("INSIGHTUSERS");
			updateBuildinUser.AddColumn("PASSWORD", new SqlConstant(CryptoManager.GetHash("password", salt, 1)));
			updateBuildinUser.AddColumn("USERTYPE", new SqlConstant((int)EUserType.Admin));
			updateBuildinUser.Where = new SqlMathExpression(new ISqlOperand[]
			{
				new SqlColumn(updateBuildinUser.Table, "USERID", true),
				SqlOperator.Equal,
				new SqlConstant(defaultStudioUser),
				SqlOperator.And,
				new SqlColumn(updateBuildinUser.Table, "PASSWORD", true),
				SqlOperator.Equal,
				new SqlConstant(CryptoManager.GetHash("password", (string)null, 0))
			});
			SqlQueryExecutor.ExecuteNonQuery(info, updateBuildinUser, transaction);
		}

		[SQLUpdateScript("5.3.0.1112", "5.3.0.1113")]
		public void AddColumnToDBConnectionTable2(ConnectionInformation info, IDbTransaction transaction)
		{
			var alter = new SqlAlterTable("PROJECTDBCONNECTIONS", SqlColumnOperation.Add);
			// Adds ISMULTIPLE as a boolean column with a default value of false.
			alter.AddColumn("ISMULTIPLE", DbType.Boolean, true, defaultValue: false);
			SqlQueryExecutor.ExecuteNonQuery(info, alter, transaction);
		}

		/// <summary>
		/// Replaces the embedded-resource Century Gothic font path in every dashboard theme with
		/// the plain font family name.
		/// </summary>
		[SQLUpdateScript("5.3.0.1113", "5.3.0.1114")]
		public void RemoveCenturyGothic(ConnectionInformation info, IDbTransaction transaction)
		{
			// All themes are read and buffered first, and the updates run only after the reader is
			// disposed. This way no update runs while the reader is open.
			Dictionary<Guid, string> repalceGuidToRezult = new Dictionary<Guid, string>();

			var selectThemes = new SqlSelect("DASHBOARDTHEMES", new [] { "ID", "DATA" });
			using (var reader = SqlQueryExecutor.ExecuteReader(info, selectThemes, transaction))
			{
				while(reader.Read())
				{
					Guid id = Guid.Empty;
					reader.GetNextColumnValue(ref id);

					byte[] valueBytes = null;
					reader.GetNextColumnValue(ref valueBytes);

					string expression = TypeConversion.Encoding.GetString(valueBytes);
					expression = expression.Replace("/IxbeDor.Insight.SLResources;component/fonts/GOTHIC.TTF#Century Gothic", "Century Gothic");

					repalceGuidToRezult.Add(id, expression);
				}
			}

			// Every theme is written back, including themes whose text did not contain the font
			// path.
			foreach (var kvp in repalceGuidToRezult)
			{
				var updateThemes = new SqlUpdate("DASHBOARDTHEMES");
				updateThemes.AddColumn("DATA", new SqlParam(DbType.Binary, TypeConversion.Encoding.GetBytes(kvp.Value)));

				updateThemes.Where = new SqlMathExpression(new ISqlOperand[]
				{
					new SqlColumn(updateThemes.Table, "ID", true),
					SqlOperator.Equal,
					new SqlConstant(kvp.Key)
				});
				SqlQueryExecutor.ExecuteNonQuery(info, updateThemes, transaction);
			}

		}

		[SQLUpdateScript("5.3.0.1114", "5.3.0.2006")]
		public void AddLastDateTimeColumnToSessionTable(ConnectionInformation info, IDbTransaction transaction)
		{
			// Adds LASTUPDATETIME to SESSIONS with no data backfill.
			var alter = new SqlAlterTable("SESSIONS", SqlColumnOperation.Add);
			alter.AddColumn("LASTUPDATETIME", DbType.DateTime);

			SqlQueryExecutor.ExecuteNonQuery(info, alter, transaction);
		}

		[SQLUpdateScript("5.3.0.2006", "5.3.0.2323")]
		public void AddHaValuesToDatabaseInformations(ConnectionInformation info, IDbTransaction transaction)
		{
			// Seeds four high-availability properties through PropertyManager, then inserts
			// HighAvailabilityEnabled as "false" into SETTINGS.
			PropertyManager.SetProperty("HALock", "1", info, transaction);
			PropertyManager.SetProperty("HAMainSchedulerHost", "__EMPTY__", info, transaction);
			PropertyManager.SetProperty("HAMainSchedulerCurrentTime", "1", info, transaction);
			PropertyManager.SetProperty("HAMainSchedulerPort", "1", info, transaction);

			var setting = new SqlInsert("SETTINGS", "SETTINGNAME", "VALUE");
			setting.Values.Add(new SqlConstant("HighAvailabilityEnabled"));
			setting.Values.Add(new SqlConstant("false"));

			SqlQueryExecutor.ExecuteNonQuery(info, setting, transaction);
		}
		/// <summary>
		/// Gathers Id, Category and Name for calendar documents, formats and filters from the main
		/// database. It then creates a helper table in every project database and bulk-inserts
		/// these rows there.
		/// </summary>
		[SQLUpdateScript("5.3.0.2255", "5.3.0.2324")]
		[SQLUpdateScript("5.3.0.2323", "5.3.0.2324")]
		public void SetAdminConnectionInformationForProject(ConnectionInformation info, IDbTransaction transaction)
		{
			var createTable = new SqlCreateTable("__UpdateDocumentRefDocIdName", true, new SqlColumn[] { });
			createTable.AddColumn("Id", DbType.String);
			createTable.AddColumn("Category", DbType.String);
			createTable.AddColumn("Name", DbType.String);

			// The bulk insert takes its columns from the table definition, so every row array must
			// follow the order Id, Category, Name.
			var fastInsert = new SqlFastInsert(createTable.Table);
			fastInsert.AddColumns(createTable.Columns);

			var selectCalendar = new SqlSelect("TBLDOCUMENT", new[] { "DOCUMENTID", "DOCUMENTCATEGORY", "DOCUMENTNAME" });
			selectCalendar.Where = new SqlMathExpression(new ISqlOperand[]
			{
				new SqlColumn(selectCalendar.From, "DOCUMENTCATEGORY", true),
				SqlOperator.Equal,
				new SqlConstant("Calendar")
			});
			using (var reader = SqlQueryExecutor.ExecuteReader(info, selectCalendar))
			{
				while (reader.Read())
				{
					fastInsert.Rows.Add(new object[]
					{
						reader.GetValue(0).ToString(),
						reader.GetString(1),
						reader.GetString(2),
					});
				}
			}
			// Formats and filters have no category column of their own, so the literals "Format"
			// and "Filter" are written as their category.
			using (var reader = SqlQueryExecutor.ExecuteReader(info, new SqlSelect("FORMATS", new string[] { "ID", "NAME" })))
			{
				while(reader.Read())
				{
					fastInsert.Rows.Add(new object[]
					{
						reader.GetValue(0).ToString(),
						"Format",
						reader.GetString(1)
					});
				}
			}
			using (var reader = SqlQueryExecutor.ExecuteReader(info, new SqlSelect("FILTERS", new string[] { "ID", "NAME" })))
			{
				while (reader.Read())
				{
					fastInsert.Rows.Add(new object[]
					{
						reader.GetValue(0).ToString(),
						"Filter",
						reader.GetString(1)
					});
				}
			}

			// Each project uses its own connection, unrelated to the caller's transaction.
			var projects = GetProjectConnections(info, transaction);
			foreach (var projectKVP in projects)
			{
				var metaConnectionInfo = projectKVP.Value;

				using (var con = ConnectionManager.GetDBConnection(metaConnectionInfo))
				{
					try
					{
						// Retry opens a new transaction on the project connection, and the commit
						// inside the callback makes each project's changes final on their own.
						SqlQueryExecutor.Retry(metaConnectionInfo, newTransaction =>
						{
							SqlQueryExecutor.ExecuteNonQuery(metaConnectionInfo, createTable, newTransaction);
							SqlQueryExecutor.ExecuteNonQuery(metaConnectionInfo, fastInsert, newTransaction);
							
							newTransaction.Commit();
						}, con);
					}
					catch (Exception ex)
					{
						// A failing project is logged and skipped, so the loop continues and the
						// outer migration is not aborted.
						_logger.Error(String.Format("Can't set Geo database settings for '{0}' project", projectKVP.Key), ex);
					}
				}
			}

			return;
		}
        #endregion
	}
}
