using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;

using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs;
using log4net;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
	
	public class MultiTenantXmlUpdateScript {
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MultiTenantXmlUpdateScript));
		/// <summary>
		/// Every XML step except MoveTenantIdIntoName dereferences this field, so those steps need
		/// the two-argument constructor; the parameterless one leaves it null.
		/// </summary>
		private readonly IxbeDor.Insight.DBCore.ConnectionInformation _multiTenantConnectionInfo;
		private readonly IxbeDor.Insight.DatabaseUpdater.Core.UpdaterContext _context;
		private static readonly System.Xml.Linq.XNamespace _xsi = "http://www.w3.org/2001/XMLSchema-instance";
		private static readonly System.Xml.Linq.XName _xsiType = _xsi + "type";

		
	 
		public MultiTenantXmlUpdateScript() {
		}
		
		/// <summary> Method for dependency injection </summary>
		public MultiTenantXmlUpdateScript(IxbeDor.Insight.DBCore.ConnectionInformation multiTenantConnectionInfo, IxbeDor.Insight.DatabaseUpdater.Core.UpdaterContext context) {
			_multiTenantConnectionInfo = multiTenantConnectionInfo;
			_context = context;
		}
		
		/// <summary>
		/// Puts the failing container's document Id and Name into the message, so a bad document
		/// can be found in the log.
		/// </summary>
		private void LogErrorForContainer(IxbeDor.Insight.DatabaseUpdater.Core.XMLContainer container, System.Exception exception) {
			_logger.Error(string.Format("Error occured at updating component with Id='{0}', Name='{1}'", container.Container.Id, container.Container.Name), exception);
		}
		
		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("6.0.0.0","6.0.0.995")]
		[IxbeDor.Insight.DatabaseUpdater.Core.XMLUpdateScript("6.0.0.0","6.0.0.995")]
		[IxbeDor.Insight.DatabaseUpdater.Core.XmlUpdate("DatabaseServer")]
		public System.Collections.Generic.List<IxbeDor.Insight.DatabaseUpdater.Core.XMLContainer> AddDefaultDatabaseServer(System.Collections.Generic.List<IxbeDor.Insight.DatabaseUpdater.Core.XMLContainer> containers) {
			// For a PostgreSQL target the list is returned untouched, so no default server
			// document is added.
			if (_multiTenantConnectionInfo.ConnectionInfo.Clone().DatabaseType == DBCore.EDatabaseType.PostgreSQL) {
				return containers;
			}

			// Must stay equal to defServerId in InitConnectionStringForDefaultDatabaseServer,
			// which looks the document up by this id.
			Guid defId = new Guid("{0bc5b476-7399-b40b-d8c8-c3023b526a09}");
			Guid defServerFolderId = new Guid("3ee503ce-e31e-4d04-9b90-4a632d616bc4");

			// The document is added only when no container already has defId, so calling this
			// again is harmless. AddDefaultDatabaseServer2 relies on that.
			if (!containers.Any(c => c.Container.Id == defId)) {
				DocumentDescriptor defaultDatabaseServerDescriptor = new DocumentDescriptor(defId, "DatabaseServer", "Default", true);
				defaultDatabaseServerDescriptor.ParentId = defServerFolderId;
				// The ConnectionString literal must match the one
				// InitConnectionStringForDefaultDatabaseServer passes to First, or that step will
				// not find the Connection element.
				var body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><DatabaseServer xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
				                                  " <Connection DatabaseName = \"MS SQL Server\" ProviderName = \"sql\" " +
				                                  "UseIntegratedRSupport = \"false\"        " +
				                                  "UseProxy=\"false\" " +
				                                  "ConnectionString=\"5z0j+Yw/INQktFT9jAUKII5gCPbo4YV8yXyx9D8+BOCjl/ZpWLYeG3g13bTHMpXdi6VfUqM+Sw/eUhYoFUcacQ==\">" +
				                                  "  <UseSchema>false</UseSchema>" +
				                                  "  <TriesCount>1</TriesCount>" +
				                                  "  <TimeBetweenTries>0</TimeBetweenTries>" +
				                                  " </Connection></DatabaseServer>");
				DocumentContainer dbServerDocContainer = new DocumentContainer(defaultDatabaseServerDescriptor, body);
				containers.Add(new XMLContainer(dbServerDocContainer));
			}

			return containers;
		}
		
		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("6.0.0.1225","6.0.0.1242")]
		[IxbeDor.Insight.DatabaseUpdater.Core.XMLUpdateScript("6.0.0.1225","6.0.0.1242")]
		[IxbeDor.Insight.DatabaseUpdater.Core.XmlUpdate("DatabaseServer")]
		public System.Collections.Generic.List<IxbeDor.Insight.DatabaseUpdater.Core.XMLContainer> AddDefaultDatabaseServer2(System.Collections.Generic.List<IxbeDor.Insight.DatabaseUpdater.Core.XMLContainer> containers) {
			// Runs the same add for a later range, covering databases that skipped the first one;
			// existing documents and PostgreSQL targets pass through unchanged.
			return AddDefaultDatabaseServer(containers);
		}
		
		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("6.0.0.1242","6.0.0.1320")]
		[IxbeDor.Insight.DatabaseUpdater.Core.XMLUpdateScript("6.0.0.1242","6.0.0.1320")]
		[IxbeDor.Insight.DatabaseUpdater.Core.XmlUpdate("DatabaseServer")]
		public System.Collections.Generic.List<IxbeDor.Insight.DatabaseUpdater.Core.XMLContainer> InitConnectionStringForDefaultDatabaseServer(System.Collections.Generic.List<IxbeDor.Insight.DatabaseUpdater.Core.XMLContainer> containers) {
			Guid defServerId = new Guid("{0bc5b476-7399-b40b-d8c8-c3023b526a09}");
			
			// Each run takes a fresh Clone() of the injected connection info before overwriting
			// its ConnectionString.
			Action<XElementWrap> updateAction = doc => {
				var connectionInfo = _multiTenantConnectionInfo.ConnectionInfo.Clone();
				var connectionParams = DataBaseManager.ConnectionManager.ParseConnectionString(connectionInfo);

				// Blanking Database leaves only server-level settings in the rebuilt string. For
				// example, parameters Server=db1, Database=tenants become Server=db1 with an empty
				// Database before ConstructConnectionString joins them.
				connectionParams["Database"] = string.Empty;

				// For PostgreSQL the credentials are blanked as well, so the stored string carries
				// neither user nor password.
				if (connectionInfo.DatabaseType == DBCore.EDatabaseType.PostgreSQL) {
					connectionParams["User"] = string.Empty;
					connectionParams["Password"] = string.Empty;
				}

				connectionInfo.ConnectionString = DBCore.DBManager.ConstructConnectionString(connectionInfo, connectionParams);
				// The element is chosen by the exact ConnectionString value written in
				// AddDefaultDatabaseServer. The encrypted result, the database type name and the
				// provider name then replace its attributes.
				var connection = doc.First("Connection", "ConnectionString", "5z0j+Yw/INQktFT9jAUKII5gCPbo4YV8yXyx9D8+BOCjl/ZpWLYeG3g13bTHMpXdi6VfUqM+Sw/eUhYoFUcacQ==");
				connection.UpdateAttr("ConnectionString",connectionInfo.CryptedConnectionString);
				connection.UpdateAttr("DatabaseName",_multiTenantConnectionInfo.DatabaseTypeName);
				connection.UpdateAttr("ProviderName",_multiTenantConnectionInfo.ProviderName);
			};
			
			// Only containers whose Id equals the default server id go to Update; the whole list,
			// with all other containers as they were, is returned.
			var defaultDatabaseServerContainers = containers.Where(d => d.Container.Id == defServerId).ToList();
			XElementWrap.Update(defaultDatabaseServerContainers, updateAction);
			
			return containers;
		}
		
		[IxbeDor.Insight.DatabaseUpdater.Core.XMLUpdateScript("6.0.0.1900","6.1.0.412")]
		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("6.0.0.1900","6.1.0.412")]
		[IxbeDor.Insight.DatabaseUpdater.Core.XmlUpdate("Tenant")]
		public System.Collections.Generic.List<IxbeDor.Insight.DatabaseUpdater.Core.XMLContainer> MoveTenantIdIntoName(System.Collections.Generic.List<IxbeDor.Insight.DatabaseUpdater.Core.XMLContainer> containers) {
			return XElementWrap.Update(containers, wrap => {
				var tenantIdName = wrap.First("TenantId");
				// Documents without a TenantId element are skipped. That element is removed below,
				// so an already converted document is left alone on a second run.
				if (tenantIdName.IsEmpty)
					return;

				var newId = tenantIdName.GetValue(null);
				wrap.GetContainer().Container.Descriptor.Name = newId;
                
				var oldName = wrap.First("Name").GetValue(null);
				tenantIdName.Remove();
				wrap.First("Name").Update(newId);
				
				wrap.AddChild(new System.Xml.Linq.XElement("CustomerName",oldName));
			});
		}
			
			
	}	
	
	/// <summary>
	/// Binds MultiTenantXmlUpdateScript's steps to this container, so XML and SQL steps of both
	/// classes share one version chain.
	/// </summary>
	[IxbeDor.Insight.DatabaseUpdater.Core.ExtendedScript(typeof(MultiTenantXmlUpdateScript))]
	public class MultiTenantUpdateScriptContainer : BaseScriptsContainer {
		private static readonly System.Xml.Linq.XNamespace _xsi = "http://www.w3.org/2001/XMLSchema-instance";
		private static readonly System.Xml.Linq.XName _xsiType = _xsi + "type";
		
		/// <summary>
		/// Scripts in this container are bound to the MultiTenantDb database type. The attribute adds
		/// the XML and SQL steps of MultiTenantXmlUpdateScript to them.
		/// </summary>
		public MultiTenantUpdateScriptContainer(IxbeDor.Insight.DatabaseUpdater.Core.UpdaterContext updaterContext) : base(IxbeDor.Insight.DBCore.EDBType.MultiTenantDb, updaterContext) {
		}
		
		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("5.0.0","6.0.0.0")]
		public void EmptyScript(IxbeDor.Insight.DBCore.ConnectionInformation aConnectionInformation, System.Data.IDbTransaction aTransaction) {
		}
		
		/// <summary>
		/// Delegates to the same table creation the InsightUpdateScriptContainer uses.
		/// </summary>
		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("6.0.0.995","6.0.0.1121")]
		public void CreateSchedulersTable(IxbeDor.Insight.DBCore.ConnectionInformation information, System.Data.IDbTransaction transaction) {
			InsightUpdateScriptContainer.CreateSchedulersTable(information,transaction);
		}

		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("6.0.0.1121","6.0.0.1193")]
		public void UpdateSchedulersTable(IxbeDor.Insight.DBCore.ConnectionInformation information, System.Data.IDbTransaction transaction) {
			InsightUpdateScriptContainer.UpdateSchedulerstable(information,transaction);
		}	
		
		/// <summary>
		/// Creates SessionsForTenant with SessionId and TenantId columns;
		/// CreateIndexToSessionsTables later indexes it by SessionId.
		/// </summary>
		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("6.0.0.1193","6.0.0.1225")]
		public void CreateSessionForTenantTable(IxbeDor.Insight.DBCore.ConnectionInformation information, System.Data.IDbTransaction transaction) {
			IxbeDor.Insight.DBCore.SqlLayer.SqlCreateTable aTable = new IxbeDor.Insight.DBCore.SqlLayer.SqlCreateTable("SessionsForTenant", true);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column0 = aTable.AddColumn("SessionId", System.Data.DbType.Guid);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column1 = aTable.AddColumn("TenantId", System.Data.DbType.String);
			IxbeDor.Insight.DataBaseManager.SqlQueryExecutor.ExecuteNonQuery(information, aTable, transaction, null);
        }	
		
		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("6.0.0.1320","6.0.0.1510")]
		public void AddHaValuesToDatabaseInformations(IxbeDor.Insight.DBCore.ConnectionInformation info, System.Data.IDbTransaction transaction) {
			// All four properties are written within the step's transaction, in the order shown.
			IxbeDor.Insight.DataBaseManager.PropertyManager.SetProperty("HALock", "1", info, transaction);
			IxbeDor.Insight.DataBaseManager.PropertyManager.SetProperty("HAMainSchedulerHost", "__EMPTY__", info, transaction);
			IxbeDor.Insight.DataBaseManager.PropertyManager.SetProperty("HAMainSchedulerCurrentTime", "1", info, transaction);
			IxbeDor.Insight.DataBaseManager.PropertyManager.SetProperty("HAMainSchedulerPort", "1", info, transaction);
		}
		
		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("6.0.0.1510","6.0.0.1632")]
		public void AddInsightLogTable(IxbeDor.Insight.DBCore.ConnectionInformation info, System.Data.IDbTransaction transaction) {
			// Datetime and Event are passed false as their last argument, unlike the other string
			// columns; the string columns are all sized 750.
			IxbeDor.Insight.DBCore.SqlLayer.SqlCreateTable aTable = new IxbeDor.Insight.DBCore.SqlLayer.SqlCreateTable("INSIGHTLOG", false);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column0 = aTable.AddColumn("Datetime", System.Data.DbType.DateTime, false);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column1 = aTable.AddColumn("User", System.Data.DbType.String, 750, true);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column2 = aTable.AddColumn("ProjectId", System.Data.DbType.String, 750, true);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column3 = aTable.AddColumn("Event", System.Data.DbType.String, 750, false);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column4 = aTable.AddColumn("Value", System.Data.DbType.String, 750, true);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column5 = aTable.AddColumn("ApplicationType", System.Data.DbType.String, 750, true);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column6 = aTable.AddColumn("IsSuccess", System.Data.DbType.Boolean);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column7 = aTable.AddColumn("SourceIP", System.Data.DbType.String, 750, true);
			IxbeDor.Insight.DataBaseManager.SqlQueryExecutor.ExecuteNonQuery(info, aTable, transaction, null);
        }
		
		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("6.0.0.1632","6.0.0.1668")]
		public void AddFilesTable(IxbeDor.Insight.DBCore.ConnectionInformation aConnectionInformation, System.Data.IDbTransaction aTransaction) {
			IxbeDor.Insight.DBCore.SqlLayer.SqlCreateTable aTable = new IxbeDor.Insight.DBCore.SqlLayer.SqlCreateTable("TEMPFILES", true);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column0 = aTable.AddColumn("ID", System.Data.DbType.Guid);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column1 = aTable.AddColumn("DATA", System.Data.DbType.Binary);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column2 = aTable.AddColumn("DATE", System.Data.DbType.DateTime);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column3 = aTable.AddColumn("CONTENTTYPE", System.Data.DbType.AnsiString);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column4 = aTable.AddColumn("FILENAME", System.Data.DbType.AnsiString);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column5 = aTable.AddColumn("FILEEXT", System.Data.DbType.AnsiString);
			IxbeDor.Insight.DataBaseManager.SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, aTable, aTransaction, null);
        }
		
		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("6.0.0.1668","6.0.0.1900")]
		public void AddServersTable(IxbeDor.Insight.DBCore.ConnectionInformation aConnectionInformation, System.Data.IDbTransaction aTransaction) {
			// Holds a SERVER name and a LASTUPDATE time per row.
			IxbeDor.Insight.DBCore.SqlLayer.SqlCreateTable aTable = new IxbeDor.Insight.DBCore.SqlLayer.SqlCreateTable("SERVERS", true);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column0 = aTable.AddColumn("SERVER", System.Data.DbType.AnsiString);
			IxbeDor.Insight.DBCore.SqlLayer.SqlColumn column1 = aTable.AddColumn("LASTUPDATE", System.Data.DbType.DateTime);
			IxbeDor.Insight.DataBaseManager.SqlQueryExecutor.ExecuteNonQuery(aConnectionInformation, aTable, aTransaction, null);
		}
		
		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("6.1.0.412","6.1.0.1299")]
		public static void AlterTempFilesTable(IxbeDor.Insight.DBCore.ConnectionInformation information, System.Data.IDbTransaction transaction) {
            InsightUpdateScriptContainer.AlterTempFilesTable(information, transaction);
        }
		
		[IxbeDor.Insight.DatabaseUpdater.Core.SQLUpdateScript("6.1.0.1299","6.2.0.995")]
		public void CreateIndexToSessionsTables(IxbeDor.Insight.DBCore.ConnectionInformation info, System.Data.IDbTransaction transaction) {
			// Existing index names are read once, before either check. Each index is created only
			// when missing, so a rerun does not try to create one twice.
			var indexCollection = IxbeDor.Insight.DataBaseManager.ConnectionManager.GetAllIndexName(info, transaction);
			
			if (!indexCollection.IsIndexExists("SESSIONS", "I_Sessions")) {
				var createIndex = new IxbeDor.Insight.DBCore.SqlLayer.SqlCreateIndex("I_Sessions", "SESSIONS", "ID");
				IxbeDor.Insight.DataBaseManager.SqlQueryExecutor.ExecuteNonQuery(info, createIndex, transaction, null);
			}
			
			// The SessionsForTenant table comes from CreateSessionForTenantTable, an earlier step
			// in the chain.
			if (!indexCollection.IsIndexExists("SessionsForTenant", "I_SessionsForTenant")) {
				var createIndex = new IxbeDor.Insight.DBCore.SqlLayer.SqlCreateIndex("I_SessionsForTenant", "SessionsForTenant", "SessionId");
				IxbeDor.Insight.DataBaseManager.SqlQueryExecutor.ExecuteNonQuery(info, createIndex, transaction, null);
			}
		}
	}
}
