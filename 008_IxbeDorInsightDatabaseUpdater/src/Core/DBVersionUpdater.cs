/*
 * Brings a database up to the installer's version by running a chain of update steps. Each step is
 * a method marked with SQLUpdateScriptAttribute, found by reflection on a script container and on
 * the types named by its ExtendedScript attributes. The static Simple* entry points pick a
 * container and call Update, which builds the updater, rejects repository and deploy databases
 * older than 4.3, reports progress and runs UpdateDB. UpdateDB runs each step in its own
 * transaction together with the DatabaseInformation version bump, so a later run starts from the
 * last committed step. RunInSingleThread wraps an action in a TblLock transaction so that
 * concurrent callers wait for each other.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
	public class DBVersionUpdater
	{
		/// <summary>
		/// Holds the step methods and, for XML steps, the prefix and postfix hooks; when it is null
		/// the constructor registers no steps.
		/// </summary>
		private readonly IScriptContainer _aScriptsContainer;
		private readonly ConnectionInformation _connectionInformation;

		/// <summary>
		/// Shared by the container and every extended script type, so a source version may appear
		/// only once across all of them.
		/// </summary>
		private readonly Dictionary<string, DBVersionDescriptor> _supportedVersions
			= new Dictionary<string, DBVersionDescriptor>();

		private readonly List<string> _knownDestinationVersions = new List<string>();

		/// <summary>
		/// Public methods found by the exact names prefix and postfix on the container; null when
		/// the container has no such method.
		/// </summary>
		private readonly MethodInfo _prefix;
		private readonly MethodInfo _postfix;

		private DBVersionUpdater(IScriptContainer aScriptsContainer, ConnectionInformation aConnectionInformation)
		{
			_aScriptsContainer = aScriptsContainer;
			_connectionInformation = aConnectionInformation;
			if (aScriptsContainer != null)
			{
				Type type = aScriptsContainer.GetType();
				var extendedScripts = type.GetCustomAttributes(typeof(ExtendedScript), false);
				foreach (ExtendedScript script in extendedScripts)
				{
					// Each extended type is built with (ConnectionInformation, container Context),
					// so it needs a public constructor of that shape.
					var instance = Activator.CreateInstance(script.Type, new object[]
					{
						aConnectionInformation, aScriptsContainer.Context
					});
					AddScriptsForType(script.Type, instance);
				}

				// Extended types are registered before the container's own methods; a duplicate
				// source version throws wherever it occurs.
				AddScriptsForType(type, aScriptsContainer);
				_prefix = type.GetMethod("prefix");
				_postfix = type.GetMethod("postfix");
			}
		}

		private void AddScriptsForType(Type type, object instance)
		{
			foreach (MethodInfo method in type.GetMethods())
			{
				var attributes = method.GetCustomAttributes(typeof(SQLUpdateScriptAttribute), true);
				foreach (SQLUpdateScriptAttribute attribute in attributes)
				{
					if (_supportedVersions.ContainsKey(attribute.SourceVersion))
					{
						throw new DBUpdaterException(string.Format(
							"Invalid update script container. There are more that 1 scripts for version '{0}'",
							attribute.SourceVersion));
					}

					AddVersionToKnownList(attribute.SourceVersion);
					AddVersionToKnownList(attribute.DestinationVersion);
					// Unlike the step attribute, XmlUpdate and SkipIfNoData are read without
					// inherited attributes.
					var xmlAttributes = method.GetCustomAttributes(typeof(XmlUpdate), false);
					var skipAttributes = method.GetCustomAttributes(typeof(SkipIfNoData), false);

					var descriptor = new DBVersionDescriptor(attribute.SourceVersion, attribute.DestinationVersion,
						method, instance);
					if (xmlAttributes.Length != 0)
					{
						if (xmlAttributes[0] is XmlUpdate xmlUpdate)
						{
							// XML steps get their input from prefix and hand their result to
							// postfix instead of receiving the connection.
							descriptor.IsXML = true;
							descriptor.Categories = xmlUpdate.DocumentCategories;
						}
					}

					if (skipAttributes.Length != 0)
					{
						if (skipAttributes[0] is SkipIfNoData skipIfNoData)
						{
							descriptor.SkipIfNoData = true;
						}
					}

					_supportedVersions.Add(attribute.SourceVersion, descriptor);
				}
			}
		}

		private static readonly ILog _logger = LogManager.GetLogger(typeof(DBVersionUpdater));

		private static void CheckAbilityUpdate(DBVersionUpdater updater)
		{
			var currentVersion = updater.GetCurrentVersion();
			// A version of "0" skips the check; any other value must parse as a Version, or
			// GetVersion logs the error and rethrows.
			if (!currentVersion.Equals("0"))
			{
				var c = updater.GetVersion(currentVersion);
				if ((updater._aScriptsContainer.DBType == EDBType.RepositoryDb ||
				     updater._aScriptsContainer.DBType == EDBType.DeployDb) &&
				    c < new Version("4.3"))
				{
					throw new DBUpdaterException($"Incorrect Database version '{currentVersion}'. " +
					                             "Please update the project by Insight Installation Manager.");
				}
			}
		}

		public static bool SimpleUpdateDeployBase(Guid projectId, ConnectionInformation information,
			UpdaterContext context,
			Action processFinish = null, IProcessingCallBack callBack = null)
		{
			// processFinish runs only when Update returns normally.
			var result = Update(new DeployUpdateScriptContainer(projectId, context),
				information, callBack);
			processFinish?.Invoke();
			return result;
		}

		public static bool SimpleUpdateRepositoryBase(Guid projectId, ConnectionInformation information,
			UpdaterContext context,
			Action processFinish = null, IProcessingCallBack callBack = null)
		{
			var result = Update(new RepositoryUpdateScriptContainer(projectId, context),
				information, callBack);
			processFinish?.Invoke();
			return result;
		}

		public static bool SimpleUpdateInsightBase(ConnectionInformation information,
			IProcessingCallBack callBack = null)
		{
			_logger.Info($"Begin update insight base. Connection={information}");
			var updateResult = Update(new InsightUpdateScriptContainer(new UpdaterContext(new AdministratorUser(),
				null, null)), information, callBack);
			// The bookmark snapshot update runs after the step chain, even when no step was
			// needed.
			BookmarkSnapshotUpdater.Update(new XmlUpdateScript(), information);
			_logger.Info($"End update insight base. Connection={information}");
			return updateResult;
		}

		public static bool SimpleUpdateMultiTenantBase(ConnectionInformation information,
			IProcessingCallBack callBack = null)
		{
			return Update(new MultiTenantUpdateScriptContainer(new UpdaterContext(new AdministratorUser(), null, null)),
				information, callBack);
		}

		public static bool Update(IScriptContainer container, ConnectionInformation aConnectionInformation,
			IProcessingCallBack callBack)
		{
			// A null callback is replaced by EmptyProcessingCallBack, so later calls need no null
			// checks.
			callBack ??= new EmptyProcessingCallBack();
			var updater = new DBVersionUpdater(container, aConnectionInformation);
			CheckAbilityUpdate(updater);
			// The progress maximum is the step count; UpdateDB sets the indicator to i + 1 as each
			// step starts, e.g. 1, 2 and 3 of 3.
			callBack.SetOverallMaxIndicatorValue(updater.UpdateStepsCount);
			callBack.SetTitle(string.Format("Updating '{0}' database from '{1}' to '{2}' version.",
				GetDbName(container.DBType),
				updater.GetCurrentVersion(),
				DBVersion.GetVersionByType(container.DBType)));
			callBack.SetCurrentOverallIndicatorValue(0);

			// Returns false when the current version has no outgoing step, known or not; in that
			// case the known-version check in UpdateDB is never reached.
			if (updater.UpdateStepsCount > 0)
			{
				updater.UpdateDB(callBack);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Display name used in the title; a type without an entry gets an empty string.
		/// </summary>
		private static object GetDbName(EDBType dBType)
		{
			var src = new Dictionary<EDBType, string>()
			{
				{
					EDBType.InsightDb, "Admin"
				},
				{
					EDBType.RepositoryDb, "Project"
				},
				{
					EDBType.DeployDb, "Project data"
				},
			};

			return src.TryGetValue(dBType, out var res) ? res : "";
		}

		/// <summary>
		/// Recomputed from the current version every time it is read.
		/// </summary>
		public int UpdateStepsCount => GetUpdateSequence(GetCurrentVersion()).Count;

		private string GetCurrentVersion()
		{
			return DBVersion.GetCurrentVersion(_connectionInformation);
		}

		internal void UpdateDB(IProcessingCallBack aProcessingCallBack)
		{
			var currentVersion = GetCurrentVersion();
			// Unlike AdminExportUpdater, this check exempts no version.
			if (!_knownDestinationVersions.Contains(currentVersion))
			{
				throw new DBUpdaterException(string.Format(
					"DBVersion '{0}' is not supported by installer. Installer version of repository is probably newer than version of installer",
					currentVersion));
			}

			var updates = GetUpdateSequence(currentVersion);
			if (updates.Count > 0)
			{
				// The original timeout is restored in finally, whether the loop completes or
				// throws.
				var timeout = _connectionInformation.QueryTimeout;
				try
				{
					// Raises the query timeout to at least the long-operation setting, with 30000
					// passed as the fallback; a larger configured timeout is kept.
					var longOperationTimeout =
						SettingsManager.Instance.GetIntSettings(Constants.LongOperationsQueryTimeoutKey, 30000);
					_connectionInformation.QueryTimeout =
						Math.Max(_connectionInformation.QueryTimeout, longOperationTimeout);

					aProcessingCallBack.IsPercent = false;
					for (var i = 0; i < updates.Count; i++)
					{
						var descriptor = updates[i];
						aProcessingCallBack.SetOverallStatusMessage(
							string.Format("Updating database from version '{0}' to version '{1}'",
								descriptor.SourceVersion,
								descriptor.DestinationVersion));
						aProcessingCallBack.SetCurrentOverallIndicatorValue(i + 1);
						// Each step gets a fresh connection and its own transaction through Retry.
						using (var connection = ConnectionManager.GetDBConnection(_connectionInformation))
						{
							SqlQueryExecutor.Retry(_connectionInformation,
								transaction =>
								{
									if (descriptor.IsXML)
									{
										var documents = (List<XMLContainer>)
											_prefix.Invoke(_aScriptsContainer,
												new object[] { _connectionInformation, transaction, descriptor });
										// With SkipIfNoData and no documents from prefix, the
										// script and postfix are skipped, but the version record
										// still advances.
										if (!descriptor.SkipIfNoData || documents.Count != 0)
										{
											var result = descriptor.UpdateScript
												.Invoke(descriptor.Instance,
													new object[] { documents });
											_postfix.Invoke(_aScriptsContainer,
												new object[] { _connectionInformation, transaction, result });
										}
									}
									else
									{
										descriptor.UpdateScript
											.Invoke(descriptor.Instance,
												new object[] { _connectionInformation, transaction });
									}

									// The version bump shares the step's transaction, so the
									// step's transactional changes and its new version are
									// committed together; a failed step leaves the record at the
									// previous version.
									UpdateVersionRecord(transaction, descriptor.DestinationVersion);
									transaction?.Commit();
									_logger.Info(
										$"Successfully updated from '{descriptor.SourceVersion}' to '{descriptor.DestinationVersion}'");
								}, connection);
						}
					}
				}
				catch (Exception ex)
				{
					// Logged and rethrown; steps committed before the failure stay applied.
					_logger.Error("Update failed", ex);
					throw;
				}
				finally
				{
					_connectionInformation.QueryTimeout = timeout;
				}
			}
		}

		protected void AddVersionToKnownList(string aVersion)
		{
			if (!_knownDestinationVersions.Contains(aVersion))
			{
				_knownDestinationVersions.Add(aVersion);
			}
		}

		private void UpdateVersionRecord(IDbTransaction aTransaction, string aNewVersion)
		{
			// Writes the new version into the Value column of the DatabaseInformation row whose
			// Name is DBVersion.
			var query = new SqlUpdate("DatabaseInformation");
			query.AddColumn("Value", new SqlConstant(aNewVersion));
			query.Where = new SqlMathExpression(
				query.Table.CreateColumn("Name"), SqlOperator.Equal, new SqlConstant("DBVersion"));
			SqlQueryExecutor.ExecuteNonQuery(_connectionInformation, query, aTransaction);
		}

		/// <summary>
		/// Walks links from source to destination until no step starts at the version reached; e.g.
		/// steps 4.3-&gt;4.4 and 4.4-&gt;4.5 give both from 4.3 and none from 4.5.
		/// </summary>
		protected List<DBVersionDescriptor> GetUpdateSequence(string aStartVersion)
		{
			var cur = aStartVersion;
			var res = new List<DBVersionDescriptor>();
			while (_supportedVersions.TryGetValue(cur, out var nextUpdate))
			{
				res.Add(nextUpdate);
				cur = nextUpdate.DestinationVersion;
			}

			return res;
		}

		public static void RunInSingleThread(ConnectionInformation connectionInformation,
			Action a, string host)
		{
			// TblLock is created on first use and reused after that.
			var query = new SqlCreateTable("TblLock", false)
			{
				CreateIfNotExists = true
			};
			query.Columns.AddRange(new[]
			{
				new SqlColumn(query.Table, "Lock", System.Data.DbType.Int32, true),
				new SqlColumn(query.Table, "LockHost", System.Data.DbType.String, true)
				{
					Length = 50
				},

				new SqlColumn(query.Table, "LockDate", System.Data.DbType.DateTime, true)
			});

			SqlQueryExecutor.ExecuteNonQuery(connectionInformation, query);
			// This row is inserted outside the transaction, so the UPDATE below has a row to write
			// and hold.
			var insert = GetInsert(host);
			SqlQueryExecutor.ExecuteNonQuery(connectionInformation, insert);
			using (var connection = ConnectionManager.GetDBConnection(connectionInformation))
			{
				SqlQueryExecutor.Retry(connectionInformation, transaction =>
				{
					_logger.Debug("Lock table");
					// This UPDATE has no WHERE clause and writes every TblLock row inside the
					// transaction. Those rows stay write-locked until commit, so a second caller's
					// UPDATE waits here until this action finishes.
					var update = GetUpdate(host);
					SqlQueryExecutor.ExecuteNonQuery(connectionInformation, update, transaction);
					_logger.Debug("Begin update");
					a();
					_logger.Debug("End update");
					// The DELETE also has no WHERE clause and clears every row before the commit
					// releases the lock.
					var delete = new SqlDelete("TblLock");
					SqlQueryExecutor.ExecuteNonQuery(connectionInformation, delete, transaction);
					transaction?.Commit();
					_logger.Debug("Release lock");
				}, connection);
			}
		}

		/// <summary>
		/// The lock row records the calling host and the database's current time from QueryUtils.
		/// </summary>
		private static SqlInsert GetInsert(string host)
		{
			var query = new SqlInsert("TblLock");
			query.AddColumnAndValue("Lock", System.Data.DbType.Int32, 1);
			query.AddColumnAndValue("LockHost", System.Data.DbType.String, host);
			query.AddColumnAndValue("LockDate", QueryUtils.GetCurrentTimeFunction());
			return query;
		}

		private static SqlUpdate GetUpdate(string host)
		{
			var query = new SqlUpdate("TblLock");
			query.AddColumn("Lock", System.Data.DbType.Int32, 1);
			query.AddColumn("LockHost", System.Data.DbType.String, host);
			query.AddColumn("LockDate", QueryUtils.GetCurrentTimeFunction());
			return query;
		}

		/// <summary>
		/// Logs a version that cannot be parsed, then rethrows the parse exception.
		/// </summary>
		private Version GetVersion(string version)
		{
			try
			{
				return new Version(version);
			}
			catch (Exception e)
			{
				_logger.Error($"Can't parse database version '{version}'", e);
				throw;
			}
		}
	}
}
