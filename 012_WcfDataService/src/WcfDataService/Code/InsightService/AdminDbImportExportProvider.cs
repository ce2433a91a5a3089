/*
 * Moves administrative documents between a database and a portable XML export, and imports them
 * back. An export loads the chosen documents (or a fixed set of types) from the session's storage,
 * adds the documents they reference and serializes the result to bytes. An import converts and
 * deserializes those bytes, chooses which objects to write (everything, only new ones, or
 * per-document choices), and saves them in dependency order inside one retried transaction.
 * Multi-tenant imports run the same path for each tenant on a thread-pool thread and record a
 * result per tenant in caches that callers poll by id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Security;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DataService.Code.ImportExport;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage.Repository;
using log4net;
using Connection = IxbeDor.Insight.DataDefs.AuthenticationCore.Connection;
using DateTimeFormat = IxbeDor.Insight.DataDefs.AuthenticationCore.DateTimeFormat;
using Format = IxbeDor.Insight.DataDefs.AuthenticationCore.Format;

namespace WcfDataService.Code.InsightService
{
	public class AdminDbImportExportProvider
	{
		private static readonly ILog _logger = LogManager.GetLogger( typeof( AdminDbImportExportProvider ) );
		private readonly IxbeDor.Insight.DataService.Code.InsightService.InsightServiceProvider _serviceProvider;
		protected readonly WebServiceProvider _webServiceProvider;
		/// <summary>
		/// Categories whose imported documents are checked against stored documents of the same
		/// name before saving; ImportDataInternal builds a name lookup only for these categories.
		/// </summary>
		private static readonly ReadOnlyHashSet<string> UniqueNameDocumentCategories = new ReadOnlyHashSet<string>( new[] { "Connection", "Format", "FontFamily" } );
		/// <summary>
		/// When set, the private ImportData uses this storage instead of creating one per import,
		/// and does not dispose it afterwards.
		/// </summary>
		public InsightDirectDocumentStorage _documentStorageForAutoTestsOnly;

		internal AdminDbImportExportProvider( IxbeDor.Insight.DataService.Code.InsightService.InsightServiceProvider serviceProvider, WebServiceProvider webServiceProvider )
		{
			_serviceProvider = serviceProvider;
			_webServiceProvider = webServiceProvider;
		}

		/// <summary>
		/// Turns a flat descriptor list into a selection tree with one category per distinct
		/// Category, in order of first appearance, each holding its documents' Id and Name. A null
		/// list gives an empty selection.
		/// </summary>
		public SelectedAdminData SaveSelections( List<DocumentDescriptor> documents )
		{
			try
			{
				_logger.DebugFormat( "Save selection data..." );

				SelectedAdminData selectedData = new SelectedAdminData();
				if ( documents != null )
				{
					var docByCat = documents.GroupBy( document => document.Category );
					foreach ( var catGrouping in docByCat )
					{
						SelectedAdminCategory category = new SelectedAdminCategory(
							false,
							catGrouping.Key );
						foreach ( var doc in catGrouping )
						{
							SelectedAdminDocument docSel = new SelectedAdminDocument( doc.Id, doc.Name );
							category.SelectedDocuments.Add( docSel );
						}

						selectedData.SelectedCategories.Add( category );
					}
				}

				return selectedData;
			}
			catch ( Exception ex )
			{
				_logger.Error( "Could not save selected documents.", ex );
				throw;
			}
		}

		/// <summary>
		/// The export is built by the provider held by the WebServiceProvider singleton, then
		/// written out as XML bytes by SerializeInsightExportData.
		/// </summary>
		public byte[] ExportAdminData( Guid sessionId, List<DocumentDescriptor> documents = null, bool clearDataSources = false, string tenantId = null )
		{
			AdminExportData data = WebServiceProvider.Instance.LoginService.AdminDbImportExportProvider.ExportAdminDataInternal( sessionId, documents, clearDataSources, tenantId );
			return SerializeInsightExportData( data );
		}

		/// <summary>
		/// Loads the session with a check, resolves the tenant and reads from that tenant's
		/// storage. A null document list exports the full set from
		/// GetInsightAuthenticationExportObjects; otherwise only the listed documents are exported.
		/// </summary>
		private AdminExportData ExportAdminDataInternal( Guid sessionId, List<DocumentDescriptor> documents, bool clearDataSources, string tenantId = null )
		{
			try
			{
				_logger.DebugFormat( "Exporting data..." );

				var session = _serviceProvider.GetSession( sessionId, true );
				string tenant = GetTenantId( session, tenantId );
				var cache = _serviceProvider.GetStorage( sessionId, tenant );

				var authData = new AdminExportData();
				// The version string stamped into every export; User falls back to the user ID
				// when the name is empty.
				authData.Version = "6.2.0.261";
				authData.Date = DateTime.Now;
				authData.User = string.IsNullOrEmpty( session.User.Name ) ? session.User.ID : session.User.Name;

				// The same resolver collects references from every exported object, so
				// AddReferencesToExport can attach all referenced documents at the end.
				var resolver = ReferenceResolver.Create( cache );
				if ( documents != null )
				{
					foreach ( DocumentDescriptor doc in documents )
					{
						string category = DocumentHandler.GetCategory( doc.Category );
						IIdentifiable document;
						// An empty Id, or a singleton category, loads or creates the single
						// document of that category. Otherwise a missing document leaves document null
						// and it is skipped silently.
						if ( doc.Id == Guid.Empty || (DocumentHandler.TryGetAccessInfo( category, out DocumentHandler.DocumentAccessInfo info ) && info.IsSingleton) )
						{
							document = cache.LoadOrCreateDocument( category );
						}
						else
						{
							cache.TryLoadDocument( doc.Id, "", out document, category );
						}

						if ( document != null )
						{
							resolver.FillReferences( document as InsightObject );

							// A Connection is swapped for a deep clone with placeholder connection
							// strings, so the loaded document itself is left unchanged.
							if ( clearDataSources )
							{
								if ( document is Connection connection )
								{
									document = ClearDataSource( connection );
								}
							}

							authData.Objects.Add( document as InsightObject );
						}
					}
				}
				else
				{
					authData.Objects = GetInsightAuthenticationExportObjects( session.User, cache );
					foreach ( var insightObject in authData.Objects )
					{
						resolver.FillReferences( insightObject );
					}
				}

				resolver.AddReferencesToExport( authData );

				return authData;
			}
			catch ( Exception ex )
			{
				_logger.Error( "Could not get objects.", ex );
				throw;
			}
		}

		/// <summary>
		/// Collects the documents of fourteen fixed types, in the order listed, keeping only those
		/// FilterDocuments returns for the given user.
		/// </summary>
		public static List<InsightObject> GetInsightAuthenticationExportObjects( User user, IDocumentStorage cache )
		{
			var result = new List<InsightObject>();
			result.AddRange( InsightObjectFactory.FilterDocuments<Connection>( user, cache ) );
			result.AddRange( InsightObjectFactory.FilterDocuments<InsightUser>( user, cache ) );
			result.AddRange( InsightObjectFactory.FilterDocuments<Role>( user, cache ) );
			result.AddRange( InsightObjectFactory.FilterDocuments<Filter>( user, cache ) );
			result.AddRange( InsightObjectFactory.FilterDocuments<CalendarObject>( user, cache ) );
			result.AddRange( InsightObjectFactory.FilterDocuments<NodeOptimizationPlan>( user, cache ) );
			result.AddRange( InsightObjectFactory.FilterDocuments<SQLFunctionDocument>( user, cache ) );
			result.AddRange( InsightObjectFactory.FilterDocuments<DashboardTheme>( user, cache ) );
			result.AddRange( InsightObjectFactory.FilterDocuments<GlobalDriverGroup>( user, cache ) );
			result.AddRange( InsightObjectFactory.FilterDocuments<DateTimeFormat>( user, cache ) );
			result.AddRange( InsightObjectFactory.FilterDocuments<Format>( user, cache ) );
			result.AddRange( InsightObjectFactory.FilterDocuments<TooltipFormat>( user, cache ) );
			result.AddRange( InsightObjectFactory.FilterDocuments<ExternalProgram>( user, cache ) );
			result.AddRange( InsightObjectFactory.FilterDocuments<FinancialYear>( user, cache ) );

			return result;
		}

		/// <summary>
		/// Splits imported objects by the user's choices. For a category with AllDocs false, only
		/// documents listed in it are kept, each with its own Overwrite flag. Any other listed
		/// category keeps all its objects under the category's Overwrite flag. Objects in unlisted
		/// categories go to neither list.
		/// </summary>
		private void FilterExportData( AdminExportData data, SelectedAdminData selectedData, out List<InsightObject> overwrittenObjects, out List<InsightObject> notOverwrittenObjects )
		{
			overwrittenObjects = new List<InsightObject>();
			notOverwrittenObjects = new List<InsightObject>();

			try
			{
				// Example: category Role with AllDocs false listing role A with Overwrite true
				// puts A in overwrittenObjects and drops every other Role. Category Format with
				// AllDocs true and Overwrite false puts every Format in notOverwrittenObjects.
				var categoriesToCheck = selectedData.SelectedCategories.Where( c => c.AllDocs == false ).ToArray();

				foreach ( var insightObject in data.Objects )
				{
					string category = insightObject.GetObjectType();
					SelectedAdminCategory selectedCat = categoriesToCheck.FirstOrDefault( c => c.Category == category );
					if ( selectedCat != null )
					{
						SelectedAdminDocument selectedDoc = selectedCat.SelectedDocuments.FirstOrDefault( d => d.Id == insightObject.Id );
						if ( selectedDoc != null )
						{
							if ( selectedDoc.Overwrite )
							{
								overwrittenObjects.Add( insightObject );
							}
							else
							{
								notOverwrittenObjects.Add( insightObject );
							}
						}
					}
					else
					{
						// Categories with AllDocs false were matched above, so this lookup in
						// practice finds only AllDocs categories.
						SelectedAdminCategory selectedAllCat = selectedData.SelectedCategories.FirstOrDefault( c => c.Category == category );
						if ( selectedAllCat != null )
						{
							if ( selectedAllCat.Overwrite )
							{
								overwrittenObjects.Add( insightObject );
							}
							else
							{
								notOverwrittenObjects.Add( insightObject );
							}
						}
					}
				}
			}
			catch ( Exception ex )
			{
				_logger.Error( "Could not filter data.", ex );
			}
		}

		/// <summary>
		/// Both groups are imported in the same transaction, the overwrite group first. Both share
		/// the exported referenced documents, and their error lists are merged with Union, which
		/// also drops duplicate messages.
		/// </summary>
		public void ImportSelectedAdminData( Guid sessionId, byte[] data, byte[] selectedData, string tenantId = null )
		{
			try
			{
				_logger.DebugFormat( "Importing selected data..." );
				_serviceProvider.CheckSession( sessionId, true, tenantId );

				var session = _serviceProvider.GetSession( sessionId, false );
				string tenant = GetTenantId( session, tenantId );

				var adminConnectionInfo = _serviceProvider.GetConnectionFromSession( sessionId, tenant );
				var exportData = DeserializeInsightExportData( data, adminConnectionInfo );
				var selectedAdminData = ImportExportCustomSerializer.DeserializeSelectedAdminData( selectedData );

				FilterExportData( exportData, selectedAdminData, out var overwrittenObjects, out var notOverwrittenObjects );

				ImportData( sessionId, ( storage, sId, user, proj ) =>
				{
					var overwrittenData = new AdminImportData { Objects = overwrittenObjects, ReferencedDocuments = exportData.ReferencedDocuments };
					var overwrittenErrors = ImportDataInternal( storage, user, overwrittenData, sId, true );
					var notOverwrittenData = new AdminImportData { Objects = notOverwrittenObjects, ReferencedDocuments = exportData.ReferencedDocuments };
					var notOverwrittenErrors = ImportDataInternal( storage, user, notOverwrittenData, sId, false );
					return overwrittenErrors.Union( notOverwrittenErrors ).ToArray();
				}, tenant );
			}
			catch ( Exception ex )
			{
				_logger.Error( "Could not import selected data.", ex );
				throw;
			}
		}

		/// <summary>
		/// Imports every object in the file with one overwrite setting through the public
		/// ImportData overload.
		/// </summary>
		public void ImportAdminData( Guid sessionId, byte[] data, bool overwrite, ProjectDefinition projectDefinition = null, string tenantId = null )
		{
			try
			{
				_logger.DebugFormat( "Importing data..." );
				_serviceProvider.CheckSession( sessionId, true, tenantId );

				var session = _serviceProvider.GetSession( sessionId, false );
				string tenant = GetTenantId( session, tenantId );

				var adminConnectionInfo = _serviceProvider.GetConnectionFromSession( sessionId, tenant );
				var exportData = DeserializeInsightExportData( data, adminConnectionInfo );
				var importData = new AdminImportData { Objects = exportData.Objects, ReferencedDocuments = exportData.ReferencedDocuments };

				ImportData( sessionId, importData, overwrite, tenant, projectDefinition );
			}
			catch ( Exception ex )
			{
				_logger.Error( "Could not import data.", ex );
				throw;
			}
		}

		/// <summary>
		/// The session's tenant is used unless the session user has the one specific ID compared
		/// here and a non-empty tenantId is passed. Example: that user with tenantId "t2" imports
		/// into t2; any other user stays on the session's tenant whatever tenantId is.
		/// </summary>
		private static string GetTenantId( IxbeDor.Insight.InsightDataBaseManager.Session session, string tenantId )
		{
			string tenant = session.TenantId;
			if ( session.User.ID == "{0707A12A-F458-4d9a-B006-2DF90707A12A}" && !string.IsNullOrEmpty( tenantId ) )
			{
				tenant = tenantId;
			}

			return tenant;
		}

		/// <summary>
		/// AdminExportUpdater turns the raw bytes into XML text using the admin connection, and
		/// only that text is passed to XmlSerializer.
		/// </summary>
		private AdminExportData DeserializeInsightExportData( byte[] data, ConnectionInformation adminConnectionInfo )
		{
			var dataUpdater = new AdminExportUpdater( data, adminConnectionInfo );
			var updatedXml = dataUpdater.UpdateExport();

			AdminExportData exportData = (AdminExportData)CreateSerializer().Deserialize( new StringReader( updatedXml ) );
			PreserveEMailSettingsPassword( exportData );

			return exportData;
		}

		private static System.Xml.Serialization.XmlSerializer CreateSerializer()
		{
			return new System.Xml.Serialization.XmlSerializer( typeof( AdminExportData ) );
		}

		/// <summary>
		/// After deserialization, each e-mail settings object gets its Password set from
		/// CryptedPassword. A null export or object list is treated as empty.
		/// </summary>
		private static void PreserveEMailSettingsPassword( AdminExportData exportData )
		{
			var emailSettings = exportData?.Objects?.OfType<EMailNotificationsSettings>() ?? Enumerable.Empty<EMailNotificationsSettings>();
			foreach ( var email in emailSettings )
			{
				email.Password = email.CryptedPassword;
			}
		}

		/// <summary>
		/// MemoryStream.ToArray returns the whole buffer whatever the stream position, so no rewind
		/// is needed after serializing.
		/// </summary>
		private byte[] SerializeInsightExportData( AdminExportData export )
		{
			MemoryStream memStream = new MemoryStream();
			CreateSerializer().Serialize( memStream, export );
			memStream.Flush();
			return memStream.ToArray();
		}

		/// <summary>
		/// Reads an import file for preview without writing anything. Any failure while converting
		/// or deserializing is logged and replaced by an InsightException of type IncorrectFormat,
		/// which the outer catch logs again and rethrows.
		/// </summary>
		public AdminImportData GetAdminImportData( Guid sessionId, byte[] data, string tenantId = null )
		{
			try
			{
				_logger.DebugFormat( "Getting import data..." );
				_serviceProvider.CheckSession( sessionId, true, tenantId );

				var session = _serviceProvider.GetSession( sessionId, false );
				string tenant = GetTenantId( session, tenantId );

				AdminExportData exportData;
				try
				{
					var adminConnectionInfo = _serviceProvider.GetConnectionFromSession( sessionId, tenant );
					exportData = DeserializeInsightExportData( data, adminConnectionInfo );
				}
				catch ( Exception ex )
				{
					_logger.Error( "Could not read admin import file.", ex );
					throw new InsightException( "Admin import file has incorrect format.", InsightExceptionType.IncorrectFormat );
				}

				InsightAuthenticationData authenticationData = InsightAuthenticationData.CreateAuthenticationData( exportData.Objects );
				return new AdminImportData { Data = authenticationData, ReferencedDocuments = exportData.ReferencedDocuments };
			}
			catch ( Exception ex )
			{
				_logger.Error( "Could not get import data.", ex );
				throw;
			}
		}

		/// <summary>
		/// Wraps ImportDataInternal with a single overwrite flag so it runs inside the transaction
		/// set up by the private ImportData.
		/// </summary>
		public string[] ImportData( Guid sessionId, AdminImportData importData, bool overwrite, string tenantId = null, ProjectDefinition projectDefinition = null )
		{
			return ImportData( sessionId, ( storage, sId, user, proj ) => ImportDataInternal( storage, user, importData, sId, overwrite, projectDefinition ), tenantId );
		}

		/// <summary>
		/// Creates one result per tenant and stores them in the caches before any work starts, so
		/// GetMultiTenantAdminImportResult can find the returned id at once. The tenants are then
		/// processed one after another on a thread-pool thread while this method returns.
		/// </summary>
		public Guid StartMultiTenantImportData( Guid sessionId, MultiTenantAdminImportParameters parameters )
		{
			if( parameters == null )
				throw new ArgumentNullException( "parameters" );

			ComponentToken token = new ComponentToken( sessionId );
			var tenantResults = parameters.TenantIds
				.Select( item => new AdminImportResult( token, item ) )
				.ToList();

			ICache<AdminImportResult> adminCache = _webServiceProvider.GetAdminImportCache( token );
			foreach( AdminImportResult result in tenantResults )
			{
				adminCache.Add( result.Id, result );
			}

			var states = tenantResults.Select( item => new ImportResultState( item.Id, item.TenantId, token ) );
			MultiTenantImportResultState multiResult = new MultiTenantImportResultState( token, states, MultiTenantImportStateType.WaitingStart );
			_webServiceProvider.GetMultiTenantImportCache().Add( multiResult.Id, multiResult );

			ThreadPool.QueueUserWorkItem( _ =>
			{
				foreach( AdminImportResult result in tenantResults )
				{
					try
					{
						// A tenant whose InsightBase version test fails is upgraded before the
						// import runs against it.
						var tenantConnection = _serviceProvider.GetConnectionFromSession( sessionId, result.TenantId );
						string curDbVersion = DBVersion.GetCurrentVersion( tenantConnection );
						if( !DBVersion.TestVersion( EDBType.InsightBase, curDbVersion ) )
						{
							DBVersionUpdater.SimpleUpdateInsightBase( tenantConnection, null );
						}

						// An exception for one tenant is logged and recorded as that tenant's
						// error; the remaining tenants are still processed.
						result.Errors = ImportData( sessionId, parameters.Data, true, result.TenantId );
						// Each tenant's result is marked complete and written back to the cache,
						// so pollers can see per-tenant progress.
						result.IsComplited = true;
						adminCache.Update( result.Id, result );
					}
					catch( Exception ex )
					{
						_logger.Error( "Could not import data for tenant " + result.TenantId + ".", ex );
						result.Errors = new[] { ex.Message };
						result.IsComplited = true;
						adminCache.Update( result.Id, result );
					}
				}
			} );

			return multiResult.Id;
		}

		/// <summary>
		/// Looks up the multi-tenant state by resultId and maps each tenant state to its cached
		/// AdminImportResult through ResultId.
		/// </summary>
		public MultiTenantAdminImportResult GetMultiTenantAdminImportResult( Guid sessionId, Guid resultId )
		{
			ComponentToken token = new ComponentToken( sessionId );
			ICache<MultiTenantImportResultState> cache = _webServiceProvider.GetMultiTenantImportCache();
			ICache<AdminImportResult> adminCache = _webServiceProvider.GetAdminImportCache( token );
			return new MultiTenantAdminImportResult(
					 cache.GetValue( resultId ).TenantStates.Select( state => adminCache.GetValue( state.ResultId ) )
				);
		}

		public void SetDocumentStorageForAutoTestsOnly( InsightDirectDocumentStorage storageForAutoTests )
		{
			_documentStorageForAutoTestsOnly = storageForAutoTests;
		}

		/// <summary>
		/// Opens a database connection and runs the import through SqlQueryExecutor.Retry. Each
		/// attempt begins a transaction on the storage, runs the delegate and commits. result is
		/// assigned inside the lambda, so the caller gets the errors from the last attempt that
		/// ran.
		/// </summary>
		private string[] ImportData( Guid sessionId, Func<InsightDirectDocumentStorage, Guid, User, ProjectDefinition, string[]> importDataInternal, string tenantId = null, ProjectDefinition projectDefinition = null )
		{
			string[] result = new string[ 0 ];
			try
			{
				_logger.DebugFormat( "Importing data..." );
				var session = _serviceProvider.GetSession( sessionId, false );
				string tenant = GetTenantId( session, tenantId );
				var connectionInfo = _serviceProvider.GetConnectionFromSession( sessionId, tenant );
				InsightDirectDocumentStorage storage = _documentStorageForAutoTestsOnly ?? new InsightDirectDocumentStorage( connectionInfo, false, tenant );

				try
				{
					using ( var conn = ConnectionManager.GetDBConnection( connectionInfo ) )
					{
						SqlQueryExecutor.Retry( connectionInfo, transaction =>
						{
							storage.BeginTransaction( transaction );

							result = importDataInternal( storage, session.Id, session.User, projectDefinition );

							storage.Commit();
						}, conn );
					}
				}
				finally
				{
					// Only storage created here is disposed; the auto-test storage stays with its
					// owner.
					if ( !ReferenceEquals( storage, _documentStorageForAutoTestsOnly ) )
						storage.Dispose();
				}
				// The service cache is cleared only after the import has committed; if anything
				// throws first, this is skipped and the exception is logged and rethrown.
				_serviceProvider.ClearServiceCache( sessionId, tenant );
			}
			catch ( Exception ex )
			{
				_logger.Error( "Could not import data.", ex );
				throw;
			}

			return result;
		}

		/// <summary>
		/// Filters, orders and saves the imported objects, and returns the non-fatal problems as
		/// messages. User mappings are resolved first, and PreserveDocuments replaces the object
		/// list before the overwrite choice is applied.
		/// </summary>
		private string[] ImportDataInternal( InsightDirectDocumentStorage storage,
			User currentUser,
			AdminImportData data,
			Guid sessionId,
			bool overwrite,
			ProjectDefinition projectDefinition = null )
		{
			List<string> errors = new List<string>();
			var resolveReferenceIds = ResovleReferences( storage, data, projectDefinition );

			data.Objects = MergeImportHelper.PreserveDocuments( storage, data.Objects, currentUser, _serviceProvider.IsMultiTenantMode );

			List<InsightObject> objToImport = new List<InsightObject>();
			if( overwrite )
			{
				// With overwrite, users that already exist keep their stored Password and UserType
				// instead of the imported values.
				objToImport = data.Objects.ToList();

				foreach ( InsightObject importedUser in objToImport.Where( o => o is InsightUser && storage.IsDocumentExists( o.Id, "InsightUser" ) ).ToList() )
				{
					InsightUser oldUser = storage.LoadDocument<InsightUser>( importedUser.Id );
					if ( oldUser != null )
					{
						( (InsightUser)importedUser ).Password = oldUser.Password;
						( (InsightUser)importedUser ).UserType = oldUser.UserType;
					}
				}

				// An imported non-admin role that matches a stored admin role by Id or by Name is
				// dropped, so that stored admin role is left as it is. Two stored admin roles with
				// the same name make ToDictionary throw.
				var adminRoles = storage.GetAllDocuments<Role>().Where( r => r.IsAdmin ).ToDictionary( r => r.Id );
				var adminRolesByName = adminRoles.Values.ToDictionary( r => r.Name );
				objToImport.RemoveAll( d => d is Role && !( (Role)d ).IsAdmin && ( adminRoles.ContainsKey( d.Id ) || adminRolesByName.ContainsKey( d.Name ) ) );
			}
			else
			{
				// Without overwrite, only objects that are not stored yet are kept. For a
				// singleton category, any stored document of that category counts as existing,
				// whatever its Id.
				objToImport = data.Objects.Where( o =>
				{
					string category = DocumentHandler.GetCategory( o );
					bool exists = DocumentHandler.GetAccessInfo( category ).IsSingleton
						? storage.GetAllDocuments( category ).Any()
						: storage.IsDocumentExists( o.Id, category );
					return !exists;
				} ).ToList();
			}

			// In multi-tenant mode, external programs are never saved by the import. Each one that
			// the tenant-admin descriptors know neither by Id nor by Name adds an error message.
			if ( _serviceProvider.IsMultiTenantMode )
			{
				var externalPrograms = objToImport.OfType<ExternalProgram>().ToArray();
				if ( externalPrograms.Any() )
				{
					objToImport.RemoveAll( d => d is ExternalProgram );

					var tenantAdmin = _serviceProvider.TenantAdminProvider;

					var exPsInTenant = tenantAdmin.LoadAllDescriptors( new ComponentToken( sessionId ), new[] { "ExternalProgram" }, currentUser );
					var knownExPid = exPsInTenant.Select( d => d.Id ).ToHashSet();
					var knownExPname = exPsInTenant.Select( d => d.Name ).ToHashSet();

					foreach ( var exP in externalPrograms.Where( d => !knownExPid.Contains( d.Id ) && !knownExPname.Contains( d.Name ) ) )
					{
						errors.Add( $"The external program '{exP.Name}' document not contained in the admin database. Please contact to your administrator." );
					}
				}
			}

			var objIds = objToImport.Select( o => o.Id );
			var resolver = ReferenceResolver.Create( storage, data, objIds, projectDefinition );
			// Sorts by ImportTypeOrderCompare so project definitions, connections, themes, roles
			// and users are saved before everything else.
			var objectsToImport = objToImport.OrderBy( insightObject => insightObject.GetType(), new ImportTypeOrderCompare() ).ToList();
			// Maps each unique-name category to its stored descriptors grouped by Name, for
			// example Format to "Default" to a list of descriptors, for RenameSameName to check
			// against.
			var cache = storage.LoadDescriptors()
			   .Where( descriptor => UniqueNameDocumentCategories.Contains( descriptor.Category ) )
			   .GroupBy( descriptor => descriptor.Category )
			   .ToDictionary( grouping => grouping.Key,
							  grouping => grouping.GroupBy( descriptor => descriptor.Name )
												  .ToDictionary( gr => gr.Key, gr => gr.ToList() ) );

			foreach ( var insightObject in objectsToImport )
			{
				if ( insightObject is Connection connection )
				{
					// A connection with no real connection strings takes over the data sources of
					// the stored connection with the same Id.
					MergeDataSourceConnections( storage, currentUser, connection );
				}

				var category = DocumentHandler.GetCategory( insightObject );
				if ( UniqueNameDocumentCategories.Contains( category ) )
				{
					// The messages returned by RenameSameName are written to the info log.
					DocumentProvider.RenameSameName( storage, currentUser, new HashSet<Guid>(), category, insightObject, cache )
						.ForEach( m => _logger.InfoFormat( m ) );
				}

				// User mappings were resolved in ResovleReferences, so they are skipped here and
				// not resolved a second time.
				if ( !resolveReferenceIds.Contains( insightObject.Id ) )
				{
					resolver.UpdateReferences( insightObject );
				}

				storage.SaveDocument( insightObject, currentUser );
			}

			return errors.ToArray();
		}

		/// <summary>
		/// Resolves the first UserMappingsObject in the import, if any, with a resolver built
		/// without object ids, and returns its Id so the main loop skips it. The set is empty when
		/// there is none.
		/// </summary>
		private HashSet<Guid> ResovleReferences( InsightDirectDocumentStorage storage, AdminImportData data, ProjectDefinition projectDefinition = null )
		{
			HashSet<Guid> resolved = new HashSet<Guid>();

			var userMappings = data.Objects.FirstOrDefault( insightObject => insightObject is UserMappingsObject );
			if ( userMappings != null )
			{
				var resolver = ReferenceResolver.Create( storage, data, null, projectDefinition );
				resolver.UpdateReferences( userMappings );
				resolved.Add( userMappings.Id );
			}

			return resolved;
		}

		private static void MergeDataSourceConnections( IDocumentStorage cache, User currentUser, Connection newConnection )
		{
			// Matches connections whose strings are all empty or equal to the export placeholder
			// written by ClearDataSource. All is also true for an empty Connections list, so such
			// a connection also takes the stored data sources when one exists.
			if ( newConnection.Connections.All( c => string.IsNullOrEmpty( c.Connection.ConnectionString ) || c.Connection.ConnectionString == Config.ExportConnectionString ) )
			{
				if ( cache.TryLoadDocument<Connection>( newConnection.Id, out var existConnection ) )
				{
					newConnection.Connections = existConnection.Connections;
				}
			}
		}

		/// <summary>
		/// Returns a deep clone in which every data source's connection string is set to the export
		/// placeholder; the original connection object is not modified.
		/// </summary>
		private Connection ClearDataSource( Connection connection )
		{
			try
			{
				connection = connection.DeepClone();
				foreach ( var item in connection.Connections )
				{
					item.Connection.ConnectionString = Config.ExportConnectionString;
				}

				return connection;
			}
			catch ( Exception ex )
			{
				_logger.Error( "Could not clear data source.", ex );
				throw;
			}
		}

		/// <summary>
		/// Orders types by their position in ImportTypeOrder; any type not listed sorts after all
		/// listed ones.
		/// </summary>
		private class ImportTypeOrderCompare : IComparer<Type>
		{
			private static readonly Type[] ImportTypeOrder;
			private static readonly Dictionary<Type, int> TypeToOrderIndex;
			private static readonly Comparer<int> Comparer;

			static ImportTypeOrderCompare()
			{
				ImportTypeOrder = new[] {
					typeof(ProjectDefinition),
					typeof(Connection),
					typeof(DashboardTheme),
					typeof(Role),
					typeof(InsightUser)
				};
				TypeToOrderIndex = ImportTypeOrder.Select( ( type, index ) => new { type, index } ).ToDictionary( type => type.type, type => type.index );
				Comparer = Comparer<int>.Default;
			}

			public int Compare( Type x, Type y )
			{
				// Unlisted types get index 5, the array length. Example: Connection 1 versus Role
				// 3 sorts Connection first, and Role 3 versus Filter 5 sorts Role first. OrderBy
				// is stable, so unlisted types keep their original relative order.
				int xInd = TypeToOrderIndex.GetValueOrDefault( x, ImportTypeOrder.Length );
				int yInd = TypeToOrderIndex.GetValueOrDefault( y, ImportTypeOrder.Length );
				return Comparer.Compare( xInd, yInd );
			}
		}

	}
}
