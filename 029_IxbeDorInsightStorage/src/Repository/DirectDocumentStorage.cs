/*
 * Keeps a project's documents in an in-memory DocumentCache in front of a DBRepository, and
 * answers loads, saves, deletes and reference queries from one or the other. When DoNotUseCache is
 * set, most calls go to the repository and deserialize fresh instances. Otherwise the first cache
 * read runs LoadAllDocumentIntoCache, which reads the containers, deserializes them and links the
 * cached instances to each other through their references. Saves serialize through the
 * DocumentHandler serializer, write through the repository, and then refresh the cache entry and
 * the references that point at it. Two recursive reader-writer locks divide the work: _cacheLock
 * guards the cache and _dblock guards repository calls, while document builders created per call
 * hook into deserializing, saving, deleting and finding references.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataDefs.ApplicationProperties.Settings;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;
using log4net;

namespace IxbeDor.Insight.Storage.Repository
{
	/// <summary>
	/// Storage for one connection, with an optional project; it owns its DBRepository, its cache
	/// and both locks until Close or Dispose releases them.
	/// </summary>
	public class DirectDocumentStorage : IDocumentStorage, IDisposable
	{
		#region Nested
		/// <summary>
		/// Remembers which document instances have already had their builder applied during one
		/// pass, so a pass that shares one context builds each instance at most once.
		/// </summary>
		private class DocumentBuilderContext
		{
			/// <summary>
			/// Called before the builder runs, so an instance reached again during the same pass is
			/// skipped.
			/// </summary>
			public void MarkBuildDocument([NotNull] IIdentifiable document)
			{
				this._markedDocuments.Add(document);
			}

			/// <summary>
			/// True until MarkBuildDocument has recorded this instance; matching uses the HashSet's
			/// default equality for IIdentifiable.
			/// </summary>
			public bool NeedApplyBuilder([NotNull] IIdentifiable document)
			{
				return !this._markedDocuments.Contains(document);
			}

			readonly HashSet<IIdentifiable> _markedDocuments = new HashSet<IIdentifiable>();
		}
		#endregion
		/// <summary>
		/// Connection used by the repository, the version lookup and the audit query; ToString of
		/// it names the storage in logs when there is no project.
		/// </summary>
		private readonly ConnectionInformation _information;
		private readonly ProjectDefinition _project;

        /// <summary>
        /// Every database read and write goes through this repository; subclasses reach it directly
        /// because the field is protected.
        /// </summary>
        protected DBRepository Repository;
		protected readonly DocumentHandler _handler;

		/// <summary>
		/// Held around repository calls: read for queries and write for saves, deletes and the
		/// version lookup. Recursion is allowed because nested calls on one thread take it again.
		/// </summary>
		private ReaderWriterLockSlim _dblock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		/// <summary>
		/// Guards _documentsCache and writes to _doNotUseCache. Recursion lets
		/// LoadAllDocumentIntoCache, ClearCache and the save paths take it again while already
		/// holding it.
		/// </summary>
		private ReaderWriterLockSlim _cacheLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		/// <summary>
		/// Serializes SaveDocuments batches so that two batches never interleave inside their
		/// transactions.
		/// </summary>
		private object _lockObject = new object();

		/// <summary>
		/// Built once in the constructor and never replaced; Clear empties it and
		/// LoadAllDocumentIntoCache refills it.
		/// </summary>
		private readonly DocumentCache _documentsCache;
		/// <summary>
		/// Database version filled lazily by GetVersion and reset to null by ClearVersion,
		/// ClearCache and DropCache.
		/// </summary>
		private String _version;
		private bool _disposed;
		/// <summary>
		/// When true, reads skip the cache and go to the repository, and saves and deletes leave
		/// the cache untouched.
		/// </summary>
		private bool _doNotUseCache;
		/// <summary>
		/// Categories the cache does not hold; lookups for them fall through to the repository in
		/// TryGetDocument and IsDocumentExists.
		/// </summary>
		private HashSet<String> _excludeFromCache;
		/// <summary>
		/// Only stored and returned by SetDataBaseType and GetDataBaseType; nothing in this class
		/// branches on it.
		/// </summary>
		private EStorageType _storageType;

		private static readonly ILog Logger = LogManager.GetLogger(typeof(DirectDocumentStorage));

		/// <summary>
		/// Nothing is read from the database here; the first cache access or GetVersion call does
		/// that.
		/// </summary>
		public DirectDocumentStorage(ConnectionInformation information, ProjectDefinition project = null, HashSet<string> excludeFromCache = null)
		{
			this._information = information;
			this._project = project;
			this.Repository = new DBRepository(information);
			this._handler = new DocumentHandler();
		    // The same set instance is shared with the DocumentCache and with
		    // ClearExcludeFromCacheDocuments, so both see the same excluded categories.
		    _excludeFromCache = excludeFromCache ?? GlobalConstants.ExcludeFromCache;
            _documentsCache = new DocumentCache(_excludeFromCache);
		}

		/// <summary>
		/// With load balancing other service instances change the same database, so documents are
		/// not kept in the cache. A given transaction is joined as with BeginTransaction.
		/// </summary>
		public DirectDocumentStorage(ConnectionInformation information, bool loadBalancingEnabled, ProjectDefinition project = null, HashSet<string> excludeFromCache = null, IDbTransaction transaction = null)
			: this(information, project, excludeFromCache)
		{
			// Both fields are set directly, without the LoadBalancingEnabled setter and its lock,
			// because no other thread can see the object yet.
			this._doNotUseCache = loadBalancingEnabled;
			this._loadBalancingEnabled = loadBalancingEnabled;
			// Joined only after the chained constructor has created the Repository, since
			// BeginTransaction hands the transaction to it.
			if (transaction != null)
			{
				BeginTransaction(transaction);
			}
		}

		public bool IsDirectStorage
		{
			get { return true; }
		}

		public ProjectDefinition Project
		{
			get { return this._project; }
		}



		/// <summary>
		/// Takes the cache write lock, so the flag changes only after every reader of the cache has
		/// left its lock.
		/// </summary>
		public void SetDoNotUseCache(bool value)
		{
			using (_cacheLock.LockWrite())
			{
				this._doNotUseCache = value;
			}
		}

		/// <summary>
		/// Under load balancing another server may change the documents while the project is
		/// edited, so the cache is bypassed then; in View mode the documents stay as they are.
		/// </summary>
		public void SetIsViewMode(EProjectStatus status, bool loadBalancingEnabled = true)
		{
			// Load balancing with status Edit gives true, so the cache is bypassed; View gives
			// false; with load balancing off the result is false for every status.
			SetDoNotUseCache(loadBalancingEnabled && status != EProjectStatus.View);
		}

		public bool DoNotUseCache
		{
			// Read without a lock; only writes go through _cacheLock.
			get { return _doNotUseCache; }
			set
			{
				using (_cacheLock.LockWrite())
				{
					this._doNotUseCache = value;
				}
			}
		}

		public bool GetDoNotUseCache()
		{
			return _doNotUseCache;
		}

		private bool _loadBalancingEnabled;

		/// <summary>
		/// Set after construction, it bypasses the cache the same way the constructor's flag does.
		/// </summary>
		public bool LoadBalancingEnabled
		{
			get { return _loadBalancingEnabled; }
			set
			{
				_loadBalancingEnabled = value;
				DoNotUseCache = value;
			}
		}

		/// <summary>
		/// Passed straight through to the repository, which keeps the value.
		/// </summary>
		public bool UseAudit
		{
			get
			{
				return Repository.UseAudit;
			}
			set
			{
				Repository.UseAudit = value;
			}
		}
		/// <summary>
		/// Double-checked lazy read: the unlocked test avoids the lock once a version is known, and
		/// the test under the _dblock write lock makes DBVersion.GetCurrentVersion run only once
		/// when threads race.
		/// </summary>
		public String GetVersion()
		{
			if (this._version == null)
			{
				using (_dblock.LockWrite())
				{
					if (this._version == null)
					{
						this._version = DBVersion.GetCurrentVersion(this._information);
					}
				}
			}
			return this._version;
		}

		/// <summary>
		/// The kind of storage this is (working copy or copy), as the owner set it.
		/// </summary>
		public void SetDataBaseType(EStorageType type)
		{
			this._storageType = type;
		}

		public EStorageType GetDataBaseType()
		{
			return this._storageType;
		}

		/// <summary>
		/// The next GetVersion call reads the version from the database again.
		/// </summary>
		public void ClearVersion()
		{
			using (_dblock.LockWrite())
			{
				_version = null;
			}
		}

		/// <summary>
		/// Fills the cache once: checks the version, reads the last audit time per category and
		/// every container, then deserializes them and links the references. The upgradeable read
		/// lock admits one loader at a time, while other threads can still read the cache until the
		/// write phase begins.
		/// </summary>
		public void LoadAllDocumentIntoCache(bool save = false)
		{
			using (_cacheLock.LockUpgradeableRead())
			{
				// Save paths pass save=true, so loading on their behalf skips the database version
				// check.
				if (!save)
				{
					CheckVersion();
				}
				// With the cache off this returns before anything is read, and AllLoaded stays
				// false, so LoadAllIfNeeded calls this again each time.
				if (this._doNotUseCache)
				{
					return;
				}
				// Tested again under the lock, so a thread that waited behind another loader
				// returns without loading a second time.
				if (this._documentsCache.AllLoaded) return;
				var stopWatch = Stopwatch.StartNew();
				Logger.Info("Start load documents into cache for project:" + GetProjectString());
				List<Pair<DocumentContainer, IIdentifiable>> deserializeContainers = new List<Pair<DocumentContainer, IIdentifiable>>();
				Dictionary<string, int> categoriesCount = new Dictionary<string, int>();
				Dictionary<string, DateTime> lastAuditTimes = new Dictionary<string, DateTime>();
				using (_dblock.LockRead())
				{
					// Reads MAX(DATE) per DOCUMENTCATEGORY from AUDITDATA. Column 0 is the date
					// and column 1 the category, in the order the columns were added, and GROUP BY
					// makes each category appear once, so Add cannot meet a duplicate key.
					if (ConnectionManager.IsTableExist(_information, "AUDITDATA"))
					{
						Select select = new Select("AUDITDATA");
						select.AddColumn(new SQLFunction("MAX", new SQLColumn(select.From, "DATE")));
						select.AddColumn("DOCUMENTCATEGORY");
						select.GroupBy.Add(new SQLColumn(select.From, "DOCUMENTCATEGORY"));
						using (ReaderWrapper reader = SQLQueryExecutor.ExecuteReaderWithCloseConnection(_information, select))
						{
							while (reader.Read())
							{
								DateTime dateTime = reader.GetDateTime(0);
								string category = reader.GetString(1);
								lastAuditTimes.Add(category, dateTime);
							}
						}
					}

					// Passes an empty category list; the result is logged and cached as the whole
					// document set.
					var containers = Repository.GetContainers(new string[0]);
					Logger.InfoFormat("Load {0} documents.", containers.Count);
					foreach (DocumentContainer container in containers)
					{
						if (!categoriesCount.ContainsKey(container.Descriptor.Category))
						{
							categoriesCount.Add(container.Descriptor.Category, 0);
						}
						categoriesCount[container.Descriptor.Category]++;
						IIdentifiable document = null;
						// Containers of categories not registered in DocumentHandler keep a null
						// document but still go into the cache, so descriptor lookups find them.
						if (DocumentHandler.DocumentTypes.ContainsKey(container.Descriptor.Category))
						{
							try
							{
								document = DeserializeDocument(container);
							}
							catch (Exception e)
							{
								Logger.Error(String.Format("Can`t deserialize document. Name={0} Category={1}", container.Name, container.Descriptor.Category), e);
								// A BrokenDocument takes the place of a document that fails to
								// deserialize, so one bad container doesn't stop the load; the
								// error is logged with its name and category.
								document = new BrokenDocument();
							}
						}
						deserializeContainers.Add(new Pair<DocumentContainer, IIdentifiable>(container, document));
					}
				}

				// Subclasses can add pairs of their own here; the base class adds none.
				deserializeContainers.AddRange(GetAdditionalContaners());
				var builder = new StringBuilder();
				categoriesCount.ForEach(pair => builder.AppendLine(String.Format("Category:{0} documents count:{1}", pair.Key, pair.Value)));
				Logger.Debug(builder.ToString());
				// Lazy defers loading SolutionConfiguration until SetReference needs it; by then
				// AllLoaded is true, so LoadOrCreateDocument does not start this load again.
				Lazy<SolutionConfiguration> defaultConfiguration = new Lazy<SolutionConfiguration>(LoadOrCreateDocument<SolutionConfiguration>);
				using (_cacheLock.LockWrite())
				{
					// Creates empty category entries for audited categories that have no cached
					// documents, carrying their last audit time, so
					// GetLastModificationTimeForDocuments still reports them.
					foreach (var keyValuePair in lastAuditTimes)
					{
						if (!this._documentsCache.ByCategory.ContainsKey(keyValuePair.Key))
						{
							var cache = new CategoryCache(false);
							this._documentsCache.ByCategory[keyValuePair.Key] = cache;
							if (lastAuditTimes.ContainsKey(keyValuePair.Key))
							{
								cache.LastModifiedTime = keyValuePair.Value;
							}
						}
					}
					foreach (var deserializeContainer in deserializeContainers)
					{
						this._documentsCache.Init(deserializeContainer);
					}
					// Set before the reference and builder passes below, so builders that call
					// back into this storage through LoadAllIfNeeded don't start a second load.
					this._documentsCache.AllLoaded = true;

					// First pass: runs AfterDeserialize and collects the non-easy references of
					// each document. If that fails, references stay null and the error is logged,
					// but SetReference still runs for the container.
					foreach (var cacheContainer in _documentsCache.GetAllDocuments())
					{
						IEnumerable<DocumentReferenceInfo> references = null;
						if (cacheContainer.Document != null)
						{
							try
							{
								var documentBuilder = GetDocumentBuilder(DocumentHandler.GetAccessInfo(cacheContainer.Document.GetType()));
								documentBuilder.AfterDeserialize(cacheContainer.Document, this);
								references = documentBuilder.GetReference(cacheContainer.Document, this).Where(r => r != null && !r.IsEasy);
							}
							catch (Exception e)
							{
								Logger.Error("Can`t get reference for document " + cacheContainer.Container.Name, e);
							}
						}
						this._documentsCache.SetReference(references, cacheContainer, save: false,configuration:defaultConfiguration);
					}

					// Second pass: each reference info listed in a container's OtherDocuments is
					// pointed at that container's cached document, and at its id when the document
					// exists.
					foreach (var cacheContainer in _documentsCache.GetAllDocuments())
					{
						cacheContainer.OtherDocuments.ForEach(delegate (DocumentReferenceInfo info)
						{
							info.Reference.Document = cacheContainer.Document;
							if (cacheContainer.Document != null)
							{
								info.Reference.Id = cacheContainer.Document.Id;
							}
						});
					}

					// One context for the whole pass, so a document instance reached twice is
					// built only once.
					DocumentBuilderContext documentBuilderContext = new DocumentBuilderContext();

					foreach (var cacheContainer in _documentsCache.GetAllDocuments())
					{
						if (cacheContainer.Document != null)
						{
							try
							{
								var documentAccessInfo = DocumentHandler.GetAccessInfo(cacheContainer.Document.GetType());
								ApplyBuilderForDocument(cacheContainer.Document, documentAccessInfo, documentBuilderContext);
							}
							catch (Exception e)
							{
								Logger.Error("Can`t apply builder for document " + cacheContainer.Document.Name, e);
							}
						}
					}
					PrintCacheUsage();
					stopWatch.Stop();
					Logger.InfoFormat("End load documents into cache for project:{0} time:{1}", GetProjectString(), stopWatch.Elapsed);
				}
			}
		}

		/// <summary>
		/// Virtual so subclasses can check the version their own way; the base checks the
		/// repository database type against GetVersion.
		/// </summary>
		protected virtual void CheckVersion()
		{
			DBVersion.CheckVersion(EDBType.RepositoryDb,GetVersion());
		}

        /// <summary>
        /// Hook for subclasses to add extra container/document pairs to the cache during the full
        /// load.
        /// </summary>
        protected virtual List<Pair<DocumentContainer, IIdentifiable>> GetAdditionalContaners()
        {
            return new List<Pair<DocumentContainer, IIdentifiable>>();
        }

		/// <summary>
		/// Used only in log messages: the project name, or the connection's text when there is no
		/// project.
		/// </summary>
		private string GetProjectString()
		{
			if (this._project == null) return this._information.ToString();
			return this._project.Name;
		}

		public ConnectionInformation ConnectionInformation
		{
			get { return this._information; }
		}

		/// <summary>
		/// Uses only the first category registered for T.
		/// </summary>
		public T LoadOrCreateDocument<T>() where T : IIdentifiable
		{
			string[] category = DocumentHandler.GetAccessInfo(typeof(T)).GetCategories();
			return (T) LoadOrCreateDocument(category[0]);
		}

		/// <summary>
		/// Returns the matching attributes from cached descriptors. A category that is given but
		/// has no cache entry scans every cached document rather than returning nothing; for
		/// example, an uncached "X" searches all categories.
		/// </summary>
		public List<DocumentAttribute> GetDocumentAttributes(String attributeName, String category = null)
		{
			List<DocumentAttribute> result = new List<DocumentAttribute>();
			// Runs in both modes, but with the cache off the load returns at once.
			LoadAllIfNeeded();
			if (DoNotUseCache)
			{
				using (_dblock.LockRead())
				{
					return Repository.GetDocumentAttributes(attributeName, category);
				}
			}
			using (_cacheLock.LockRead())
			{
				if (!String.IsNullOrEmpty(category) && _documentsCache.ByCategory.ContainsKey(category))
				{
					foreach (CacheContainer i in _documentsCache.ByCategory[category].Values)
					{
						if (i.Container != null)
							result.AddRange(i.Container.Descriptor.FindAttributes(attributeName));
					}
				}
				else
				{
					foreach (CacheContainer i in  _documentsCache.GetAllDocuments())
					{
						if (i.Container != null)
							result.AddRange(i.Container.Descriptor.FindAttributes(attributeName));
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Unlocked pre-check; LoadAllDocumentIntoCache tests AllLoaded again under its own lock.
		/// </summary>
		private void LoadAllIfNeeded(bool save = false)
		{
			if (_documentsCache.AllLoaded == false)
				LoadAllDocumentIntoCache(save);
		}

		/// <summary>
		/// Returns every descendant of the document. The name is ignored in both branches, and the
		/// category is used only on the repository path.
		/// </summary>
		public List<DocumentDescriptor> FindChildDocuments(Guid id, string name, String category)
		{

			if (DoNotUseCache)
			{
				using (_dblock.LockRead())
				{
					return Repository.FindChildDocuments(new DocumentDescriptor(id, category));
				}
			}

			var children = new List<DocumentDescriptor>();
			LoadAllIfNeeded();
			using (_cacheLock.LockRead())
			{
				children.AddRange(FindChildDocuments(id));
			}
			return children;
		}

		/// <summary>
		/// Depth-first walk of the ByParentId index: each child comes before its own descendants.
		/// For example, if A has children B and C and B has D, the result is B, D, C.
		/// </summary>
		private IEnumerable<DocumentDescriptor> FindChildDocuments(Guid id)
		{
			Dictionary<Guid, CacheContainer> cacheContainers = null;
			List<DocumentDescriptor> children = new List<DocumentDescriptor>();
			if (_documentsCache.ByParentId.TryGetValue(id, out cacheContainers))
			{
				foreach (CacheContainer cacheContainer in cacheContainers.Values)
				{
					// The recursion is keyed by the child's container id, so grandchildren are
					// found through the same index.
					children.Add(cacheContainer.Container.Descriptor);
					children.AddRange(FindChildDocuments(cacheContainer.Container.Id));
				}
			}
			return children;
		}

		public List<DocumentDescriptor> FindChildDocuments<T>(Guid id, string name) where T : IIdentifiable
		{
			string category = DocumentHandler.GetAccessInfo(typeof(T)).GetCategories()[0];
			return FindChildDocuments(id, name, category);
		}

		/// <summary>
		/// Builds a backslash path from the top ancestor down to the document by following
		/// ParentId. An unknown id returns an empty string.
		/// </summary>
		public string GetDocumentPath(Guid id)
		{
			DocumentDescriptor descriptor;
			if (TryGetDescriptor(id, out descriptor))
			{
				var reference = new List<string>();
				reference.Add(descriptor.Name);
				if (descriptor.ParentId != Guid.Empty)
				{
					// The walk stops at this fixed parent id, or at the first ancestor with no
					// descriptor. For example, "Q" under "Folder", whose parent is the fixed id,
					// gives "Folder\Q".
					for (Guid parent = descriptor.ParentId;
						parent != new Guid("{c2a45932-6fc8-49f9-81cd-bf642f52d707}") && TryGetDescriptor(parent, out descriptor);
						parent = descriptor.ParentId)
					{
						reference.Add(descriptor.Name);
					}
				}
				// Names were collected from the document upward, so reversing them puts the
				// ancestor first.
				reference.Reverse();
				return string.Join(@"\", reference);
			}
			return string.Empty;
		}

		/// <summary>
		/// With a null name the lookup goes by id and the categories of T.
		/// </summary>
		public T LoadDocument<T>(Guid id) where T : IDocumentMarker
		{
			return LoadDocument<T>(id, null);
		}

		public T LoadDocument<T>(Guid id, string name) where T : IDocumentMarker
		{
			string[] category = DocumentHandler.GetAccessInfo<T>().GetCategories();
			return (T) LoadDocument(id, name, category);
		}

		public T LoadDocument<T>(DocumentReference<T> documentReference) where T : IIdentifiable
		{
			string[] category = DocumentHandler.GetAccessInfo<T>().GetCategories();
			return (T) LoadDocument(documentReference.Id, documentReference.Name, category);
		}

		/// <summary>
		/// Returns the cached instance where possible. Excluded categories and the uncached mode
		/// deserialize a fresh instance from the repository on every call. A broken cache entry is
		/// deserialized again and stored; an id that isn't found throws RepositoryIOException.
		/// </summary>
		public IIdentifiable LoadDocument(Guid id, string name, params string[] category)
		{
			if (DoNotUseCache)
			{
				DocumentContainer container;
				using (_dblock.LockRead())
				{
					container = GetContainerById(id, name, false, category);
				}
				return LoadDocument(container);
			}

			LoadAllIfNeeded();
			using (_cacheLock.LockRead())
			{
				CacheContainer descriptor;
				// First try under a plain read lock, which many threads can hold at once; it
				// serves the common case of a healthy cached document.
				if (TryGetDocument(id, out descriptor, false, name, category))
				{
					if (!descriptor.Exclude && !descriptor.BrokenDocument && descriptor.Document != null)
					{
						return descriptor.Document;
					}
					if (descriptor.Exclude)
					{
						using (_dblock.LockRead())
						{
							var container = GetContainerById(id, name, false, category);
							return LoadDocument(container);
						}
					}
				}
			}
			// The lookup is repeated under an upgradeable lock because another thread may have
			// repaired the entry between the two locks; only one thread at a time can hold this
			// lock.
			using (_cacheLock.LockUpgradeableRead())
			{
				CacheContainer descriptor;
				if (TryGetDocument(id, out descriptor, false, name, category))
				{
					if (!descriptor.BrokenDocument && descriptor.Document != null)
					{
						return descriptor.Document;
					}
					using (_cacheLock.LockWrite())
					{
						// The container is deserialized again and the flag cleared, so later calls
						// get this instance from the fast path above. An entry with a null
						// document that isn't broken falls through to the exception.
						if (descriptor.BrokenDocument)
						{
							var document = this.LoadDocument(descriptor.Container);
							descriptor.Document = document;
							descriptor.BrokenDocument = false;
							return document;
						}
					}
				}
			}

			throw new RepositoryIOException(string.Format("Document id={0} name= {1} does not exists", id, name));
		}

		public IIdentifiable LoadDocument(IDocumentReference documentReference)
		{
			// The categories come from the reference's DocumentType rather than from the cache.
			if (documentReference == null) throw new ArgumentNullException("documentReference");
			string[] category = DocumentHandler.GetAccessInfo(documentReference.DocumentType).GetCategories();
			return LoadDocument(documentReference.Id, documentReference.Name, category);
		}

		public T[] GetAllDocuments<T>() where T : IDocumentMarker
		{
			string[] category = DocumentHandler.GetAccessInfo(typeof(T)).GetCategories();
			return GetAllDocumentsByCategory(category).Cast<T>().ToArray();
		}

		/// <summary>
		/// Collects documents of the given categories from the cache. Categories the cache doesn't
		/// hold are read from the repository and deserialized on every call without being cached;
		/// entries with a null document are skipped.
		/// </summary>
		public IIdentifiable[] GetAllDocumentsByCategory([NotNull] params string[] category)
		{
			if (category == null)
			{
				throw new ArgumentNullException("category");
			}
			if (DoNotUseCache)
			{
				List<DocumentContainer> containers;
				using (this._dblock.LockRead())
				{
					containers = this.GetContainers(category);
				}
				// LoadDocuments is lazy, so deserializing happens here in ToArray, after the
				// _dblock read lock has been released.
				return this.LoadDocuments(containers, category).ToArray();
			}
            LoadAllIfNeeded();
			using (this._cacheLock.LockRead())
			{
				List<string> notLoadedCategory;
				var documents = (from container in this._documentsCache.GetByCategory(category, out notLoadedCategory) where container.Document != null select container.Document).ToList();
                if (notLoadedCategory.Count > 0)
				{
					using (this._dblock.LockRead())
					{
						Stopwatch stopWatch = Stopwatch.StartNew();
						Logger.DebugFormat("Start load documents by category:{1} for project:{0}", GetProjectString(), string.Join(", ", category));
						List<DocumentContainer> containers = this.GetContainers(notLoadedCategory);
						documents.AddRange(this.LoadDocuments(containers, notLoadedCategory.ToArray()));
						stopWatch.Stop();
						Logger.DebugFormat("End load document by category for project:{0} time:{1} return count:{2}", GetProjectString(), stopWatch.Elapsed, documents.Count);
					}
				}
				return documents.ToArray();
			}
		}

        /// <summary>
        /// Keeps containers whose category is in the list and deserializes each through
        /// LoadDocument. Select is deferred, so the work runs when the caller enumerates.
        /// </summary>
        protected virtual IEnumerable<IIdentifiable> LoadDocuments(List<DocumentContainer> containers, params string[] strings)
        {
            return
                containers.Where(container => strings.Contains(container.Descriptor.Category))
                    .Select(LoadDocument);
        }

        /// <summary>
        /// Virtual so subclasses can supply the containers of categories the cache doesn't hold.
        /// </summary>
        protected virtual List<DocumentContainer> GetContainers(List<string> notLoadedCategory)
        {
            return Repository.GetContainers(notLoadedCategory.ToArray());
        }

		public bool TryLoadDocument<T>(Guid id, out T document) where T : IDocumentMarker
		{
			return TryLoadDocument(id, null, out document);
		}

		/// <summary>
		/// Saves one document: checks for a conflicting newer save, runs the builder hooks and
		/// checks, serializes it into its container, writes it, and then refreshes the cache entry
		/// and the references that point at it. ProcessAfterSave runs last, after every lock is
		/// released.
		/// </summary>
		public virtual void SaveDocument([NotNull] IIdentifiable document, User user)
		{
			if (document == null) throw new ArgumentNullException("document");
			LoadAllIfNeeded(save: true);

			Stopwatch stopWatch = Stopwatch.StartNew();
			Logger.DebugFormat("Start save document \"{1}\" for project: {0}", GetProjectString(), document.Name);

			DocumentHandler.DocumentAccessInfo accessInfo = DocumentHandler.GetAccessInfo(document.GetType());
			// Both values come from the cache when it is on, and from the repository otherwise;
			// they are what the last save stored.
			DateTime? lastModifiedTime = GetLastModifiedTimeOrNull(document.Id, document.Name, accessInfo.Category);
			Guid lastSessionId = GetLastSessionId(document.Id, document.Name, accessInfo.Category);
			DocumentBase documentModel = document as DocumentBase;

			// A missing or unparsable SessionId parameter leaves Guid.Empty.
			Guid currentSessionId = Guid.Empty;
			if (user.Parameters.ContainsKey("SessionId"))
				Guid.TryParse(user.Parameters["SessionId"], out currentSessionId);

			// Checked only for DocumentBase documents with a stored time (not SQL min), a document
			// time of their own and a stored session id.
			if (documentModel != null && lastModifiedTime != null && documentModel.LastModificationDate != DateTime.MinValue && lastSessionId != Guid.Empty)
			{
				// Rejects the save when the copy is older than the stored one, the user isn't an
				// administrator and the session differs. For example, a copy from 10:00 against a
				// save at 10:05 by session S1 throws for session S2 but is saved for S1.
				if (documentModel.LastModificationDate < lastModifiedTime && !(user is AdministratorUser) && (currentSessionId != lastSessionId))
				{
					Logger.ErrorFormat("Document date: {0:O} Stored date: {1:O}, user session id:{2}, lastSessionId={3}, IsAdminUser"
						, documentModel.LastModificationDate, lastModifiedTime, currentSessionId, lastSessionId, (user is AdministratorUser));
					throw new OldDocumentException("The document has been changed. Reopen the editor.");
				}
			}

			IDocumentBuilder documentBuilder = GetDocumentBuilder(accessInfo);
			// References to other documents are bound before ProcessBeforeSave runs and before
			// strong references are collected for the container.
			ApplyBuilderForDocument(document, accessInfo);
			documentBuilder.ProcessBeforeSave(document, this, user);
			List<DocumentReference> references = GetReference(document, documentBuilder);
			// Validation errors throw here, before any container is looked up or written.
			CheckBeforeSave(document);
			// For singleton types the save takes the existing instance's id and name, so it
			// overwrites that row instead of adding a second one; when none exists, the document
			// keeps its own id.
			if (accessInfo.IsSingleton)
			{
				IIdentifiable singleton = GetAllDocuments(new[] { accessInfo.Category }).FirstOrDefault();
				if (singleton != null)
				{
					document.Id = singleton.Id;
					document.Name = singleton.Name;
				}
			}
			using (_cacheLock.LockUpgradeableRead())
			{
				CacheContainer cacheContainer;
				DocumentContainer container;	
				// Not in the cache: the repository returns or creates a container. Cached without
				// a container: a new descriptor is built. Otherwise the cached container instance
				// itself is updated in place.
				if (!TryGetDocument(document.Id, out cacheContainer, true, document.Name, accessInfo.Category))
				{
					using (_dblock.LockRead())
					{
						container = GetContainerById(document.Id, document.Name, true, accessInfo.GetCategory());
					}
				}
				else if (cacheContainer.Container == null)
				{
					container = new DocumentContainer(new DocumentDescriptor(document.Id, accessInfo.Category, document.Name, true));
				}
				else
				{
					container = cacheContainer.Container;
				}
				container.Descriptor.ParentId = document.ParentId;
				if (document.Id == Guid.Empty)  //если документ новый (нет ИД), то устанавливаем ИД описателя в ИД документа
				{
					document.Id = container.Id;
				}
				if (string.IsNullOrEmpty(document.OwnerId))
				{
					document.OwnerId = user.ID;
				}
				// Stored attributes are rebuilt from scratch on every save: the session id (for
				// DocumentBase) plus the builder's attributes; earlier attributes are dropped.
				container.Descriptor.ClearAttributes();
				if (documentModel != null)
				{
					// This is the value GetLastSessionId reads for the conflict check on the next
					// save.
					container.Descriptor.AddAttribute("SessionId", currentSessionId.ToString(), string.Empty);
				}
				IDataSerializer serializer = _handler.GetSerializer(document.GetType());
				container.SetReferences(references);
				serializer.Save(container, document);
				container.Descriptor.Name = document.Name;
				container.Descriptor.OwnerId = document.OwnerId;
				container.Descriptor.AddAttributes(documentBuilder.GetAttributes(document, this));
				container.Descriptor.DocumentDescription = document.DocumentDescription;
				// The time returned by the write is copied to the descriptor and the document, so
				// the next save compares against exactly the stored time.
				using (_dblock.LockWrite())
				{
					DateTime lastModification = RepositorySave(container, document, user);
					container.Descriptor.LastChangedTime = lastModification;
					if (documentModel != null)
					{
						documentModel.LastModificationDate = container.Descriptor.LastChangedTime;
					}
				}
                // The configuration is loaded only if SetReference asks for it.
                Lazy<SolutionConfiguration> defaultConfiguration = new Lazy<SolutionConfiguration>(LoadOrCreateDocument<SolutionConfiguration>);
				if (!DoNotUseCache)
				{
					using (_cacheLock.LockWrite())
					{
						IEnumerable<DocumentReferenceInfo> documentReferences =	documentBuilder.GetReference(document, this);
						var cache = _documentsCache.Set(document, container, save: false);
						var documentCache = _documentsCache.ByCategory[container.Descriptor.Category];
						// The category's time only moves forward: for example, 10:00 and a save
						// stamped 10:07 give 10:07, while a save stamped 09:50 leaves 10:00.
						documentCache.LastModifiedTime =
							new DateTime(Math.Max(documentCache.LastModifiedTime.Ticks, container.Descriptor.LastChangedTime.Ticks));
						if (cache != null)
						{
							cache.BrokenDocument = false;
							// Old links are cleared before the new references are registered, so
							// the links this document held before the save are dropped.
							cache.ClearLink();
							_documentsCache.SetReference(documentReferences, cache, true, defaultConfiguration);
							// References held by other documents are pointed at the newly saved
							// instance, replacing the one cached before.
							cache.OtherDocuments.ForEach(delegate(DocumentReferenceInfo info)
							{
								info.Reference.Document = document;
								info.Reference.Id = document.Id;
							});

							ApplyBuilderForDocument(document, accessInfo, new DocumentBuilderContext());
						}
					}
				}
			}
			documentBuilder.ProcessAfterSave(document, this, user);
			stopWatch.Stop();
			Logger.DebugFormat("End save document for project:{0} time:{1} name: \"{2}\"", GetProjectString(), stopWatch.Elapsed, document.Name);
		}

		/// <summary>
		/// Virtual write hook; the base returns the modification time that Repository.Save reports.
		/// </summary>
		protected virtual DateTime RepositorySave(DocumentContainer container, IIdentifiable document, User user)
		{
			return Repository.Save(container, user);
		}

		/// <summary>
		/// Virtual so subclasses can change where containers come from; createNew is passed through
		/// to the repository.
		/// </summary>
		public virtual DocumentContainer GetContainerById(Guid id, string name, bool createNew, params string[] documentCategory)
		{
			return Repository.GetContainerById(id, name, createNew, documentCategory);
		}

		/// <summary>
		/// Weak references are dropped. Each remaining one becomes a DocumentReference that stores
		/// the target id, the saving document's id, and the part, part type and comment.
		/// </summary>
		private List<DocumentReference> GetReference(IIdentifiable document, IDocumentBuilder documentBuilder)
		{
			return documentBuilder.GetReference(document, this)
				.Where(r => !r.IsWeak)
				.Select(referenceInfo => new
				{
					referenceInfo,
					reference = referenceInfo.Reference
				})
				.Select(
					@t =>
						new DocumentReference(@t.reference.Id, document.Id, @t.referenceInfo.DocumentPart,
							@t.referenceInfo.PartType,
							@t.referenceInfo.Comment)).ToList();
		}

		/// <summary>
		/// Only ICheckDocument documents are checked, and warnings are ignored. Errors are numbered
		/// from 1, one per line, for example "1. first" and "2. second", and thrown with
		/// ShowMessageForClient set.
		/// </summary>
		private void CheckBeforeSave(IIdentifiable document)
		{
			ICheckDocument documentChecker = document as ICheckDocument;
			if (documentChecker != null)
			{
				List<DocumentErrorArgs> errors = documentChecker.CheckDocument(this);
				if (errors.Count(er => er.Level == EProblemLevel.Error) > 0)
				{
					string messages = string.Join(Environment.NewLine,
						errors.Where(er => er.Level == EProblemLevel.Error).Select(
							(er, i) => string.Format("{0}. {1}", i + 1, er.DefaultMessage)));
					var exception = new RepositoryIOException("Can not save document. Document has some errors:" +
																Environment.NewLine + messages)
					{
						ShowMessageForClient = true
					};
					throw exception;
				}
			}
		}

		/// <summary>
		/// Deletes only when the removal rule allows it. The category comes from the cached
		/// descriptor and stays empty when none is found; otherwise a DocumentConstraintException
		/// carries the blocking references.
		/// </summary>
		public IEnumerable<DocumentDescriptor> Delete(Guid id, User user)
		{
			Stopwatch stopWatch = Stopwatch.StartNew();
			Logger.DebugFormat("Start delete document for project:" + GetProjectString());
			List<DocumentReferenceItem> references;

			string documentCategory = string.Empty;
			DocumentDescriptor beforeDeleteDescriptor;
			if (TryGetDescriptor(id, out beforeDeleteDescriptor))
			{
				documentCategory = beforeDeleteDescriptor.Category;
			}
			if (CanSafelyDeleteDocument(id, documentCategory, out references))
			{
				IEnumerable<DocumentDescriptor> returnValue = Delete(id, documentCategory, user);
				stopWatch.Stop();
				Logger.DebugFormat("End load document for project:{0} time:{1}", GetProjectString(), stopWatch.Elapsed);
				return returnValue;
			}
			throw new DocumentConstraintException(string.Format("Unable to delete document {0}, because it is in use.", beforeDeleteDescriptor.Name), new DocumentDescriptor(id, documentCategory, false), references);
		}

		/// <summary>
		/// Passing a category skips the usage check and deletes directly; only a null category goes
		/// through the checked Delete.
		/// </summary>
		public IEnumerable<DocumentDescriptor> Delete(Guid id, User user, string category)
		{
			return category == null ? Delete(id, user) : Delete(id, category, user);
		}

		/// <summary>
		/// Deletes without asking the removal rule whether the document is still in use.
		/// </summary>
		public void UnsafeDelete(Guid id, string category, User user)
		{
			Delete(id, category, user);
		}

		/// <summary>
		/// Throws when the id is unknown or its cache entry has no container.
		/// </summary>
		public DocumentDescriptor GetDescriptor(Guid id)
		{
			LoadAllIfNeeded();
			using (_cacheLock.LockRead())
			{
				DocumentDescriptor descriptor;
				if (TryGetDocument(id, out descriptor, false) && descriptor != null)
				{
					return descriptor;
				}
			}
			throw new RepositoryIOException(string.Format("Document id={0} does not exists", id));
		}

		/// <summary>
		/// The name narrows the lookup; no category is passed, so excluded categories are looked up
		/// in the repository.
		/// </summary>
		public bool TryGetDescriptor(Guid id, out DocumentDescriptor descriptor, string name = null)
		{
			descriptor = null;
			LoadAllIfNeeded();
			using (_cacheLock.LockRead())
			{
				DocumentDescriptor document;
				if (TryGetDocument(id, out document, false, name) && document != null)
				{
					descriptor = document;
					return true;
				}
			}
			return false;
		}

		public bool TryLoadDocument(Guid documentId, string documentName, out IIdentifiable document, params string[] documentCategory)
		{
			return TryLoadDocument(documentId, documentName, documentCategory, out document);
		}

		public DocumentDescriptor[] LoadDescriptors<T>() where T : IDocumentMarker
		{
			string[] category = DocumentHandler.GetAccessInfo<T>().GetCategories();
			return LoadDescriptors(category);
		}

		/// <summary>
		/// Descriptors of categories held in the cache come from it; the rest are read from the
		/// repository on each call.
		/// </summary>
		public DocumentDescriptor[] LoadDescriptors(params string[] categories)
		{
			LoadAllIfNeeded();
			if (DoNotUseCache)
			{
				using (_dblock.LockRead())
				{
					return Repository.LoadDescriptors(categories);
				}
			}

			using (_cacheLock.LockRead())
			{
				List<string> notLoadedCategory;
				var descriptors = (from container in _documentsCache.GetByCategory(categories, out notLoadedCategory) where container.Container != null select container.Container.Descriptor).ToList();
				if (notLoadedCategory.Count > 0)
				{
				    using (_dblock.LockRead())
				    {
				        descriptors.AddRange(Repository.LoadDescriptors(notLoadedCategory.ToArray()));
				    }
				}
				return descriptors.ToArray();
			}
		}

		/// <summary>
		/// All descriptors; the closing log line is written only on the cached path.
		/// </summary>
		public DocumentDescriptor[] GetDocuments()
		{
			Stopwatch stopWatch = Stopwatch.StartNew();
			Logger.DebugFormat("Start load descriptors for project:" + GetProjectString());
			LoadAllIfNeeded();
			if (DoNotUseCache)
			{
				using (this._dblock.LockRead())
				{
					return Repository.LoadDescriptors();
				}
			}
			using (this._cacheLock.LockRead())
			{
				DocumentDescriptor[] descriptors = (from container in this._documentsCache.GetAllDocuments() where container.Container != null select container.Container.Descriptor).ToArray();
				stopWatch.Stop();
				Logger.DebugFormat("End load descriptors for project:{0} time:{1} return count:{2}", GetProjectString(), stopWatch.Elapsed, descriptors.Count());
				return descriptors;
			}
		}

		public IIdentifiable[] GetAllDocuments(params string[] documentCategory)
		{
			return GetAllDocumentsByCategory(documentCategory);
		}

		/// <summary>
		/// Saves a batch in one transaction when TryBeginTransaction reports it started one. Every
		/// document is checked first, so a validation error aborts before anything is written.
		/// Unlike SaveDocument, there is no conflict check, no ProcessBeforeSave and no singleton
		/// handling.
		/// </summary>
		public void SaveDocuments(IEnumerable<IIdentifiable> list, User user)
		{
			var documentList = (list as IList<IIdentifiable> ?? list.ToList());
			foreach (IIdentifiable document in documentList)
			{
				CheckBeforeSave(document);
			}
			LoadAllIfNeeded(save: true);
			// Makes sure the configuration document exists before the transaction starts; the Lazy
			// built for each document below then resolves to it.
			LoadOrCreateDocument<SolutionConfiguration>();

			lock (this._lockObject)
			{
				bool beginTransaction = Repository.TryBeginTransaction();
				try
				{
					foreach (IIdentifiable document in documentList)
					{
						Logger.DebugFormat("Start save document \"{1}\" for project: {0}", GetProjectString(), document.Name);
						DocumentHandler.DocumentAccessInfo accessInfo = DocumentHandler.GetAccessInfo(document.GetType());

						IDocumentBuilder documentBuilder = GetDocumentBuilder(accessInfo);
						List<DocumentReference> references = GetReference(document, documentBuilder);

						// Writes go straight to Repository.Save rather than RepositorySave, so the
						// returned modification time isn't copied anywhere.
						DocumentContainer container = Repository.GetContainerById(document.Id, document.Name, true, accessInfo.GetCategory());
						container.Descriptor.ParentId = document.ParentId;
						if (document.Id == Guid.Empty)
						{
							document.Id = container.Id;
						}
						container.Descriptor.ClearAttributes();
						IDataSerializer serializer = _handler.GetSerializer(document.GetType());
						container.SetReferences(references);
						serializer.Save(container, document);
						container.Descriptor.Name = document.Name;
						container.Descriptor.OwnerId = document.OwnerId;
						container.Descriptor.AddAttributes(documentBuilder.GetAttributes(document, this));
						Repository.Save(container, user);
                        Lazy<SolutionConfiguration> defaultConfiguration = new Lazy<SolutionConfiguration>(LoadOrCreateDocument<SolutionConfiguration>);
                        if (!DoNotUseCache)
						{
							using (_cacheLock.LockWrite())
							{
								IEnumerable<DocumentReferenceInfo> documentReferences = documentBuilder.GetReference(document, this);
								var cache = _documentsCache.Set(document, container, save:false);
								if (cache != null)
								{
									cache.BrokenDocument = false;
									cache.ClearLink();
                                    _documentsCache.SetReference(documentReferences, cache, true, defaultConfiguration);
                                    cache.OtherDocuments.ForEach(delegate(DocumentReferenceInfo info)
									{
										info.Reference.Document = document;
										info.Reference.Id = document.Id;
									});
								}
							}
							ApplyBuilderForDocument(document, accessInfo, new DocumentBuilderContext());
						}
						Logger.DebugFormat("End save document for project:{0} name: \"{1}\"", GetProjectString(), document.Name);
					}
					if (beginTransaction)
					{
						Repository.Commit();
					}
				}
				catch (Exception exception)
				{
					string[] names = documentList.Select(pair => pair.Name).ToArray();
					Logger.Error(String.Format("Can`t save several documents ({0})in one transaction. RollBack", string.Join(", ", names)), exception);
					if (beginTransaction)
					{
						Repository.Rollback();
						DropCache();
					}
					throw;
				}
			}
			// After-save hooks run only once every document is written and committed, in list
			// order.
			foreach (IIdentifiable document in documentList)
			{
				DocumentHandler.DocumentAccessInfo accessInfo = DocumentHandler.GetAccessInfo(document.GetType());
				IDocumentBuilder documentBuilder = GetDocumentBuilder(accessInfo);
				documentBuilder.ProcessAfterSave(document, this, user);
			}
		}

		/// <summary>
		/// Commits when the change reports Success and rolls back when it doesn't, but only if this
		/// call started the transaction. A thrown exception also drops the cache; an unsuccessful
		/// result doesn't.
		/// </summary>
		public ChangeDimensionIdResult ChangeDimensionId(DocumentReferenceBase document,
			String currentId, String newId, User user)
		{	
			bool beginTransaction = Repository.TryBeginTransaction();
			try
			{
                DimensionIdAlter dimensionIdAlter = new DimensionIdAlter(this);
				var changeDimensionIdResult = dimensionIdAlter.ChangeDimensionIdInDocument(document, currentId, newId, user);
				if (beginTransaction)
				{
					if (changeDimensionIdResult.Success)
					{
						Repository.Commit();
					}
					else
					{
						Repository.Rollback();
					}
				}

				return changeDimensionIdResult;
			}
			catch (Exception e)
			{
				Logger.Error("Can not change dimension id. RollBack", e);
				if (beginTransaction)
				{
					Repository.Rollback();
					DropCache();
				}
				throw;
			}
		}

		/// <summary>
		/// Each attribute's Descriptor is pointed back at this descriptor before the write, then
		/// the cache takes the same descriptor.
		/// </summary>
		public void SaveDocument(DocumentDescriptor container, User user)
		{
			foreach (DocumentAttribute attribute in container.Attributes)
			{
				attribute.Descriptor = container;
			}
			using (_dblock.LockWrite())
			{
				Repository.SaveDescriptor(container, user);
			}
			if (!DoNotUseCache)
			{
				using (_cacheLock.LockWrite())
				{
					_documentsCache.SetDescriptor(container, save: true);
				}
			}
		}

		/// <summary>
		/// Returns the SessionId attribute from the last save. The cached branch ignores name and
		/// category; a missing or unparsable attribute gives Guid.Empty.
		/// </summary>
		public Guid GetLastSessionId(Guid guid, string name, string category)
		{
			DocumentAttribute attribute = null;
			Guid guid2 = Guid.Empty;
			LoadAllIfNeeded();
			if (!DoNotUseCache)
			{
				using (_cacheLock.LockRead())
				{
					DocumentDescriptor documentDescriptor;
					if (TryGetDocument(guid, out documentDescriptor, false) && documentDescriptor != null)
					{
						attribute = documentDescriptor.FindAttribute("SessionId", string.Empty);
					}
				}
			}
			else
			{
				using (_dblock.LockRead())
				{
					DocumentContainer documentContainer;
					if (Repository.TryGetContainerById(guid, name, out documentContainer, category))
					{
						attribute = documentContainer.Descriptor.FindAttribute("SessionId", string.Empty);
					}
				}
			}
			if (attribute != null)
			{
				Guid.TryParse(attribute.Value, out guid2);
			}
			return guid2;
		}

		/// <summary>
		/// Returns the cached descriptor's time; ids not in the cache, and the uncached mode, fall
		/// back to the repository for the given category.
		/// </summary>
		public DateTime GetLastModifiedTime(Guid guid, string category)
		{
			LoadAllIfNeeded();
			if (!DoNotUseCache)
			{
				using (_cacheLock.LockRead())
				{
					DocumentDescriptor descriptor;
					if (TryGetDocument(guid, out descriptor, false) && descriptor != null)
					{
                        return descriptor.LastChangedTime;
					}
				}
			}
			using (_dblock.LockRead())
			{
				return Repository.GetLastModifiedTime(guid, category);
			}
		}

		/// <summary>
		/// SqlDateTime.MinValue (1753-01-01) marks a document that was never saved and becomes
		/// null, which turns off the conflict check in SaveDocument.
		/// </summary>
		public DateTime? GetLastModifiedTimeOrNull(Guid guid, string name, string category)
		{
			DateTime lastModifiedTime = GetLastModifiedTime(guid, category);
			return lastModifiedTime == SqlDateTime.MinValue.Value ? (DateTime?)null : lastModifiedTime;
		}

		/// <summary>
		/// Deep clone through CloneUtils; this storage is not used.
		/// </summary>
		public T CopyDocument<T>(T originalDocument) where T : IIdentifiable
		{
			return CloneUtils.DeepClone<T>(originalDocument);
		}

		/// <summary>
		/// A document missing from the cache throws RepositoryIOException without a message.
		/// </summary>
		public string GetDocumentDescription(Guid id)
		{
			LoadAllIfNeeded();
			if (DoNotUseCache)
			{
				using (_dblock.LockWrite())
				{
					return Repository.GetDocumentDescription(id);
				}
			}
			using(_cacheLock.LockRead())
			{
				DocumentDescriptor descriptor;

				if (TryGetDocument(id, out descriptor, false) && descriptor != null)
				{
					return descriptor.DocumentDescription;
				}

                throw new RepositoryIOException();
			}
		}

		/// <summary>
		/// The cached descriptor is found with save=true and updated first; the repository is
		/// written in both modes.
		/// </summary>
		public void SetDocumentDescription(Guid id, string description)
		{
			LoadAllIfNeeded();
			if (!DoNotUseCache)
			{
				using (_cacheLock.LockWrite())
				{
					DocumentDescriptor descriptor;
					if (TryGetDocument(id, out descriptor, true) && descriptor != null)
					{
						descriptor.DocumentDescription = description;
					}
				}
			}
			using (_dblock.LockWrite())
			{
				Repository.SetDocumentDescription(id, description);
			}
		}

		public DocumentReference FindUsages(Guid id, String category)
		{
			using (_dblock.LockRead())
			{
				return Repository.FindUsages(id, category);
			}
		}

		/// <summary>
		/// Lists where one field (documentPart) of a document is used. Every referencing document
		/// except View is loaded: DB mappings report source links and statements that use the
		/// field, and processes report steps that map it. Other document kinds add nothing.
		/// </summary>
		public DocumentReference FindDocumentPartUsage(Guid documentId, String category, String documentPart)
		{
			var documentDescriptors = GetDocumentsReferencedTo(documentId);
			var result = new DocumentReference(documentId) { Documentcategory = category };
			foreach (var documentDescriptor in documentDescriptors.Where(d => d.Category != "View"))
			{
				var documentCategory = documentDescriptor.Category;
				// No category is passed, so the lookup goes by id and name only.
				var document = LoadDocument(documentDescriptor.Id, documentDescriptor.Name);
				var dimensionId = documentPart;
				if (document is IDBMappingDocument)
				{
					var dbMapping = (document as IDBMappingDocument).DBMapping;
					var sources = dbMapping.RootSources.TreeAsEnumerable(s => s.JoinedSources);
					// A link counts when its source document is this document and its SourceField
					// equals the field id.
					foreach (var link in sources.Where(source => source.SourceDocument.Id == documentId).SelectMany(source => source.Links, (source, link) => new { source, link }).Where(c => c.link.SourceField == dimensionId).ToArray())
					{
						result.References.Add(
							new DocumentReferenceItem(document.Id)
							{
								UsedInDocumentName = document.Name,
								UsedInDocumentCategory = documentCategory,
								UsedInDocumentParentId = document.ParentId,
								DocumentPart = String.Format("Source {0}", link.source.AliasOrName),
								Comment = String.Format("{0} -> {1}", link.link.SourceField, link.link.TargetItem),
								PartType = EPartType.DBMappingSourceStatement
							});
					}

					// Aliases of every source built on this document, so field operands in
					// statements can be matched by table alias.
					var sourceAliases = dbMapping.RootSources.TreeAsEnumerable(s => s.JoinedSources).Where(source => source.SourceDocument.Id == documentId).Select(source => source.Alias).ToHashSet();
					foreach (var localStatement in dbMapping.RootSources.TreeAsEnumerable(s => s.JoinedSources).SelectMany(source => DBMappingExtensions.GetAllStatements(source), (source, exprTuple) => new { Source = source, Statement = exprTuple.Item1, PartName = exprTuple.Item2 }))
					{
						var statementVisitor = new StatementVisitor();
						// The visitor calls this for each field operand; a match needs one of
						// those aliases and the same field id.
						statementVisitor.EventOperandAction = delegate (FieldOperand op)
						{
							if (sourceAliases.Contains(op.TableAlias) && op.FieldId == dimensionId)
							{
								result.References.Add(new DocumentReferenceItem(documentId)
								{
									UsedInDocumentName = document.Name,
									UsedInDocumentCategory = documentCategory,
									UsedInDocumentParentId = document.ParentId,
									DocumentPart = String.Format("Source {0}", localStatement.Source.AliasOrName),
									Comment = localStatement.PartName,
									PartType = EPartType.DBMappingSourceStatement,
								});
							}
						};
						localStatement.Statement.Accept(statementVisitor);
					}
				}
				if (document is DataDefs.Process.Process)
				{


					// A step counts when its record is this document and one of its variable
					// mappings uses the field; the step number becomes the part.
					foreach (var c in (document as DataDefs.Process.Process).Steps.Where(step => step.Record.Id == documentId).SelectMany(step => step.VariableMapping, (step, mapping) => new { step, mapping }).Where(c => c.mapping.RecordFieldId == dimensionId))
					{
						result.References.Add(new DocumentReferenceItem(documentId)
						{
							UsedInDocumentName = document.Name,
							UsedInDocumentCategory = documentCategory,
							UsedInDocumentParentId = document.ParentId,
							DocumentPart = c.step.Number.ToString(CultureInfo.InvariantCulture),
							Comment = String.Format("Step {0}", c.step.Number),
							PartType = EPartType.ProcessStep
						});
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Writes only the attributes, then the cache takes the descriptor.
		/// </summary>
		public void SaveAttributes(DocumentDescriptor container)
		{
			using (_dblock.LockWrite())
			{
				Repository.SaveAttributes(container, container.Attributes);
			}
			if (!DoNotUseCache)
			{
				using (_cacheLock.LockWrite())
				{
					_documentsCache.SetDescriptor(container, save: true);
				}
			}
		}

		public bool IsDocumentExists(Guid id, params string[] category)
		{
			return IsDocumentExists(id, null, category);
		}

		public DocumentDescriptor[] GetDocumentsReferencedTo(Guid guid)
		{
			using (_dblock.LockRead())
			{
				return Repository.GetDocumentsReferencedTo(guid);
			}
		}

		public IEnumerable<DocumentReference> GetDocumentReferences(DocumentDescriptor container, ELoadReferenceOptions dead)
		{
			using (_dblock.LockRead())
			{
				return Repository.GetDocumentReferences(container, dead);
			}
		}

		public Guid CheckCyclicRelations(Guid usedInDocumentId, Guid[] documentIds)
		{
			using (_dblock.LockRead())
			{
				return Repository.CheckCyclicRelations(usedInDocumentId, documentIds);
			}
		}

		/// <summary>
		/// Saves a container without a document object. The cache entry is flagged BrokenDocument,
		/// so the next LoadDocument deserializes it again from this container.
		/// </summary>
		public void SaveDocument(DocumentContainer container, User user)
		{
			using (_dblock.LockWrite())
			{
				DateTime lastModification = Repository.Save(container, user);
				container.Descriptor.LastChangedTime = lastModification;
			}
			if (!DoNotUseCache)
			{
				using (_cacheLock.LockWrite())
				{
					_documentsCache.Set(container, save: true).BrokenDocument = true;
				}
			}
		}

		/// <summary>
		/// Containers for the given categories: cached ones from the cache, the rest from the
		/// repository through the virtual GetContainers.
		/// </summary>
		public List<DocumentContainer> GetContainers(params string[] category)
		{
			if (DoNotUseCache)
			{
				using (_dblock.LockRead())
				{
					return Repository.GetContainers(category);
				}
			}
			LoadAllIfNeeded();
			using (_cacheLock.LockRead())
			{
				List<string> notLoadedCategory;
				var descriptors = (from container in _documentsCache.GetByCategory(category, out notLoadedCategory) select container.Container).ToList();
				if (notLoadedCategory.Count > 0)
				{
					using (_dblock.LockRead())
					{
						descriptors.AddRange(GetContainers(notLoadedCategory));
					}
				}
				return descriptors;
			}
		}

		/// <summary>
		/// Cache entries for excluded categories hold no container of their own, so they are read
		/// from the repository; an unknown id throws.
		/// </summary>
		public DocumentContainer GetContainerById(Guid id, string name)
		{
			if (DoNotUseCache)
			{
				using (_dblock.LockRead())
				{
					return Repository.GetContainerById(id, name);
				}
			}

			LoadAllIfNeeded();
			using (_cacheLock.LockRead())
			{
                CacheContainer container;
				if (TryGetDocument(id, out container, false, name))
				{
                    if (container.Exclude)
                    {
                        return Repository.GetContainerById(id, name);
                    }
                    return container.Container;
                }
                throw new RepositoryIOException(string.Format("Document id={0} name= {1} does not exists", id, name));
			}
		}

		public IEnumerable<DocumentDescriptor> GetDocumentsByString(string name)
		{
			using (_dblock.LockRead())
			{
				return Repository.GetDocumentsByString(name);
			}
		}

		/// <summary>
		/// Under the _dblock write lock the builder's BeforeDelete, the repository delete and
		/// AfterDelete run in that order; a category with no registered type runs without a
		/// builder. The returned descriptors then take their attributes from the cache before their
		/// entries are removed.
		/// </summary>
		public IEnumerable<DocumentDescriptor> Delete(Guid id, string documentCategory, User user)
		{
			List<DocumentDescriptor> descriptors;
			using (_dblock.LockWrite())
			{
				IDocumentBuilder builder = null;
				DocumentHandler.DocumentAccessInfo accessInfo;
				if (DocumentHandler.TryGetAccessInfo(documentCategory, out accessInfo))
				{
					builder = GetDocumentBuilder(accessInfo);
				}
				if (builder != null)
				{
					builder.BeforeDelete(this, id, user);
				}
				descriptors = RepositoryDelete(id, documentCategory, user);
				if (builder != null)
				{
					builder.AfterDelete(this, id, user);
				}
			}
			// This must come before ResetCachedDocument: once the entries are removed,
			// TryGetDescriptor can no longer find their attributes.
			foreach (DocumentDescriptor descriptor in descriptors)
			{
				DocumentDescriptor currentDescriptor;
				if (TryGetDescriptor(descriptor.Id, out currentDescriptor))
				{
					descriptor.Attributes = currentDescriptor.Attributes;
				}
			}
			if (!DoNotUseCache)
			{
				using (_cacheLock.LockWrite())
				{
					ResetCachedDocument(descriptors);
				}
			}
			return descriptors;
		}

		/// <summary>
		/// Virtual hook; the base deletes by id only and ignores the category.
		/// </summary>
		protected virtual List<DocumentDescriptor> RepositoryDelete(Guid id, string documentCategory, User user)
		{
			return Repository.Delete(id, user);
		}

		/// <summary>
		/// Removes each returned descriptor's entry from the cache.
		/// </summary>
		private void ResetCachedDocument(IEnumerable<DocumentDescriptor> id)
		{
			foreach (DocumentDescriptor descriptor in id)
			{
				_documentsCache.Remove(descriptor.Id);
			}
		}

		/// <summary>
		/// Usages whose using document has no descriptor are dropped, and blank name, category or
		/// parent id fields are filled from that descriptor. The category's removal rule, or
		/// CommonDocumentRemovalRule by default, decides and returns the references that block
		/// deletion.
		/// </summary>
		public bool CanSafelyDeleteDocument(Guid id, string category, out List<DocumentReferenceItem> references)
		{
			DocumentReference reference;
			using (_dblock.LockRead())
			{
				reference = Repository.FindUsages(id, category);
			}
			reference.References = reference.References.Where(item =>
				{
					DocumentDescriptor descriptor;
					if (TryGetDescriptor(item.UsedIn, out descriptor))
					{
						item.UsedInDocumentCategory = !String.IsNullOrEmpty(item.UsedInDocumentCategory)
							? item.UsedInDocumentCategory
							: descriptor.Category;
						item.UsedInDocumentName = !String.IsNullOrEmpty(item.UsedInDocumentName)
							? item.UsedInDocumentName
							: descriptor.Name;
						item.UsedInDocumentParentId = item.UsedInDocumentParentId != Guid.Empty
							? item.UsedInDocumentParentId
							: descriptor.ParentId;
						return true;
					}
					return false;
				}).ToList();
		    DocumentDescriptor documentDescriptor;
			// A blank category is taken from the document's own descriptor, so the right removal
			// rule is chosen.
			if (string.IsNullOrWhiteSpace(category) && TryGetDescriptor(id, out documentDescriptor))
			{
				category = documentDescriptor.Category;
			}
			IDocumentRemovalRule rule = null;
			if (!String.IsNullOrEmpty(category))
			{
				if (DocumentHandler.DocumentTypes.ContainsKey(category))
				{
					DocumentHandler.DocumentAccessInfo accessInfo = DocumentHandler.GetAccessInfo(category);
					if (accessInfo.RemovalRuleType != null)
					{
						// The rule type is created through its parameterless constructor on each
						// call.
						rule = (IDocumentRemovalRule) Activator.CreateInstance(accessInfo.RemovalRuleType);
					}
				}
			}
			if (rule == null)
			{
				rule = new CommonDocumentRemovalRule();
			}
			return rule.CanSafelyRemoveDocument(id, category, reference, this, out references);
		}

        /// <summary>
        /// A null category array throws. Otherwise the repository answers in uncached mode and the
        /// private overload answers from the cache.
        /// </summary>
        public bool IsDocumentExists(Guid id, string documentName, [NotNull]params string[] category)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category");
            }

            if (DoNotUseCache)
		    {
                return Repository.IsDocumentExists(id, documentName, category);
		    }

			LoadAllIfNeeded();
            using (_cacheLock.LockRead())
            {
                return IsDocumentExists(id, false, documentName, category);
            }
        }

		/// <summary>
		/// Returns the category's first document, creating and saving one as an administrator if
		/// none exists. The cached path tries a read lock first and then an upgradeable lock, so
		/// only one thread at a time reaches the create step.
		/// </summary>
		public IIdentifiable LoadOrCreateDocument(string category)
		{
			AdministratorUser administrator = new AdministratorUser();
			var accessInfo = DocumentHandler.GetAccessInfo(category);
			LoadAllIfNeeded();
			if (DoNotUseCache)
			{
				// In uncached mode the upgradeable _dblock lets only one thread at a time check
				// and create.
				using (_dblock.LockUpgradeableRead())
				{
					var documents = GetAllDocumentsByCategory(new[] { category });
					if (documents.Length > 0) return documents[0];
					return CreateAndSaveDocument(category, accessInfo.Type, administrator);
				}
			}
			List<CacheContainer> cacheContainers;
			using (_cacheLock.LockRead())
			{
				List<string> notLoadedCategory;
				cacheContainers = _documentsCache.GetByCategory(new[] { category }, out notLoadedCategory);
				// Categories the cache doesn't hold are read from the repository each time, and
				// the first document found is returned without being cached.
				if (notLoadedCategory.Count > 0)
				{
					using (_dblock.LockRead())
					{
						List<DocumentContainer> containers = GetContainers(new[] { category });
						var documents = LoadDocuments(containers, notLoadedCategory.ToArray()).ToList();
						if (documents.Count > 0) return documents[0];
					}
				}
				if (cacheContainers != null && cacheContainers.Count > 0 && cacheContainers[0].Document != null)
				{
					return cacheContainers[0].Document;
				}
			}
			using (_cacheLock.LockUpgradeableRead())
			{
				List<string> notLoadedCategory;
				cacheContainers = _documentsCache.GetByCategory(new[] { category }, out notLoadedCategory);
				if (notLoadedCategory.Count > 0)
				{
					using (_dblock.LockRead())
					{
						List<DocumentContainer> containers = GetContainers(new[] { category });
						var documents = LoadDocuments(containers, notLoadedCategory.ToArray()).ToList();
						if (documents.Count > 0) return documents[0];
					}
				}
				if (cacheContainers != null && cacheContainers.Count > 0 && cacheContainers[0].Document != null)
				{
					return cacheContainers[0].Document;
				}
				List<DocumentContainer> documentContainers;
				// With no cached containers the category is read from the repository; otherwise
				// the cached containers are reused.
				if (cacheContainers == null || cacheContainers.Count == 0 || cacheContainers[0].Container == null)
				{
					using (_dblock.LockRead())
					{
						documentContainers = Repository.GetContainers(category);
					}
				}
				else
				{
					documentContainers = cacheContainers.Select(container => container.Container).ToList();
				}
				Type type = accessInfo.Type;
				if (documentContainers.Count > 0)
				{
					IIdentifiable document = LoadDocument(documentContainers[0]);
					using (_cacheLock.LockWrite())
					{
						// The category's containers and the first document are stored in the
						// cache, so the read-lock path above finds them next time.
						_documentsCache.SetByCategory(new[] { category }, documentContainers, save: false);
						_documentsCache.Set(document, null, save: false);
					}
					return document;
				}
				// CreateAndSaveDocument goes through SaveDocument, which already updates the
				// cache; Set then stores the same instance again with save=true.
				IIdentifiable identifiable = this.CreateAndSaveDocument(category, type, administrator);
				using (_cacheLock.LockWrite())
				{
					this._documentsCache.Set(identifiable, null, save: true);
				}
				return identifiable;
			}
		}

		/// <summary>
		/// Prefers a public two-parameter constructor (primitive, IDocumentStorage), called as
		/// (true, this); when the type has none, the category's type is built with the single
		/// argument true. The result is saved under the given administrator user.
		/// </summary>
		public IIdentifiable CreateAndSaveDocument(string category, Type type, AdministratorUser user)
		{
			IIdentifiable document = null;
			foreach (ConstructorInfo constructorInfo in type.GetConstructors())
			{
				ParameterInfo[] parameters = constructorInfo.GetParameters();
				if (parameters.Length == 2 && parameters[0].ParameterType.IsPrimitive && parameters[1].ParameterType == typeof(IDocumentStorage))
				{
					// The loop doesn't stop at a match, so the last matching constructor is used;
					// the cast to DocumentBase throws for types that don't derive from it.
					document = (DocumentBase)Activator.CreateInstance(type, new object[]
					{
						true,
						this
					});
				}
			}
			if (document == null)
			{
				document = CreateNewDocument(category, new object[] { true });
			}
			SaveDocument(document, user);
			return document;
		}

		public bool TryLoadDocument(IDocumentReference refDoc, out IIdentifiable document)
		{
			return TryLoadDocument(refDoc.Id, refDoc.Name, out document, refDoc.Category);
		}

		/// <summary>
		/// False with default(T) both when the document isn't found and when it isn't a T.
		/// </summary>
		public virtual bool TryLoadDocument<T>(Guid id, string name, out T document) where T : IDocumentMarker
		{
			var cat = DocumentHandler.GetAccessInfo(typeof(T)).GetCategories();
		    IIdentifiable iidentific;
            if (TryLoadDocument(id, name, cat, out iidentific) && iidentific is T)
            {
                document = (T)iidentific;
                return true;
            }
            document = default(T);
            return false;
		}

		/// <summary>
		/// Uncached mode deserializes from the repository, returning false for unregistered
		/// categories. The cached path returns the cached instance, true only when it isn't null,
		/// and reads excluded categories from the repository. A miss is logged at debug level
		/// unless log is false.
		/// </summary>
		public bool TryLoadDocument(Guid id, string name, string[] category, out IIdentifiable document, bool log = true)
		{
			if (DoNotUseCache)
			{
				document = null;
				DocumentContainer sourceContainer;
				using (_dblock.LockRead())
				{
					if (!Repository.TryGetDocument(id, name, out sourceContainer, category))
					{
						return false;
					}
				}
				if (DocumentHandler.DocumentTypes.ContainsKey(sourceContainer.Descriptor.Category))
				{
					document = LoadDocument(sourceContainer);
					return true;
				}
				return false;
			}
			LoadAllIfNeeded();
			using (_cacheLock.LockRead())
			{
				document = null;
				CacheContainer cacheContainer;
				bool tryGetDocumentResult = TryGetDocument(id, out cacheContainer, false, name, category);
				if (tryGetDocumentResult)
				{
					if (!cacheContainer.Exclude)
					{
						document = cacheContainer.Document;
						// Entries of unregistered categories hold a null document, so they report
						// false here even though the container exists.
						return cacheContainer.Document != null;
					}
					using (_dblock.LockRead())
					{
						DocumentContainer sourceContainer;
						if (Repository.TryGetDocument(id, name, out sourceContainer, category))
						{
							document = LoadDocument(sourceContainer);
							return true;
						}
						return false;
					}
				}
				if (log)
				{
					Logger.DebugFormat("Document does not exist in the cache {0}-'{1}' Category={2}", id, name,
				   	                   string.Join(", ", category));
				}
				return false;
			}
		}

		/// <summary>
		/// Loads one document by id and name for a storage job (e.g. indexing) without logging a
		/// miss; the document is read as stored, its child documents are not loaded with it.
		/// </summary>
		public bool TryLoadDocumentInner(Guid id, string name, out IIdentifiable document, StorageContext context)
		{
			// Passes no category and turns off the miss log; the context argument isn't used.
			return TryLoadDocument(id, name, new string[0], out document, false);
		}

		/// <summary>
		/// A null reference returns false instead of throwing.
		/// </summary>
		private bool TryLoadDocument(DocumentReferenceBase documentReference, out IIdentifiable document, bool log = true)
		{
			if (documentReference == null)
			{
				document = null;
				return false;
			}
			string[] category = DocumentHandler.GetAccessInfo(documentReference.DocumentType).GetCategories();
			return TryLoadDocument(documentReference.Id, documentReference.Name, category, out document, log: log);
		}

		public bool TryLoadDocument<T>(DocumentReference<T> documentReference, out T document) where T : IIdentifiable
		{
            IIdentifiable iidentific;
			if (TryLoadDocument(documentReference, out iidentific) && iidentific is T)
			{
                document = (T)iidentific;
                return true;
			}
			document = default(T);
            return false;
		}

		/// <summary>
		/// Deserializes a container, runs the type's AfterDeserialize, then binds its references
		/// with a fresh builder context. An unregistered category throws InvalidOperationException.
		/// </summary>
		protected virtual IIdentifiable LoadDocument(DocumentContainer sourceContainer)
		{
			if (!DocumentHandler.DocumentTypes.ContainsKey(sourceContainer.Descriptor.Category))
			{
				throw new InvalidOperationException(string.Format("Category '{0}' is not registered in Document Types", sourceContainer.Descriptor.Category));
			}
			IIdentifiable resultDocument = DeserializeDocument(sourceContainer);
			DocumentHandler.DocumentAccessInfo documentAccessInfo =
				DocumentHandler.DocumentTypes[sourceContainer.Descriptor.Category];
			GetDocumentBuilder(documentAccessInfo).AfterDeserialize(resultDocument, this);
			this.ApplyBuilderForDocument(resultDocument, documentAccessInfo, new DocumentBuilderContext());
			return resultDocument;
		}

		/// <summary>
		/// After deserializing, id, name, parent, owner and (for DocumentBase) the modification
		/// date are overwritten from the descriptor, so the descriptor's values win over the
		/// serialized ones.
		/// </summary>
		private IIdentifiable DeserializeDocument(IDocumentContainer sourceContainer)
		{
			IIdentifiable result = _handler.DeserializeDocument(sourceContainer);
			Guid id = sourceContainer.Descriptor.Id;
			result.Id = id;
			result.Name = sourceContainer.Descriptor.Name;
			result.ParentId = sourceContainer.Descriptor.ParentId;
			result.OwnerId = sourceContainer.Descriptor.OwnerId;
			if (result is DocumentBase)
			{
				(result as DocumentBase).LastModificationDate = sourceContainer.Descriptor.LastChangedTime;
			}
			return result;
		}

		/// <summary>
		/// Binds a document's references to loaded instances. Easy references, null ones, empty ids
		/// and InsightObject types are skipped. A reference that can't be loaded is logged, and
		/// cleared when it is weak. At the end the builder gets every loaded document through
		/// InsertOuterDocument.
		/// </summary>
		private void ApplyBuilderForDocument([NotNull] IIdentifiable document,
			[NotNull] DocumentHandler.DocumentAccessInfo accessInfo, [NotNull] DocumentBuilderContext builderContext)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}
			if (accessInfo == null)
			{
				throw new ArgumentNullException("accessInfo");
			}
			if (builderContext == null)
			{
				throw new ArgumentNullException("builderContext");
			}
			// A document already built in this context returns at once; marking it before the work
			// means a later visit in the same pass is skipped.
			if (!builderContext.NeedApplyBuilder(document)) return;
			builderContext.MarkBuildDocument(document);
			IDocumentBuilder documentBuilder = GetDocumentBuilder(accessInfo);
			List<IIdentifiable> innerContext = new List<IIdentifiable>();
			foreach (var info in documentBuilder.GetReference(document, this).Where(r => r != null && !r.IsEasy && r.Reference.Id != Guid.Empty))
			{
				DocumentReferenceBase documentReference = info.Reference;
				if (!typeof(InsightObject).IsAssignableFrom(documentReference.DocumentType))
				{
					IIdentifiable otherDocument = null;
					bool result;
					try
					{											
						// A DeployDocumentReference always resolves to the solution configuration,
						// whatever id it holds.
						if (documentReference is DeployDocumentReference)
						{
							result = true;
							otherDocument =  LoadOrCreateDocument<SolutionConfiguration>();
						}
						else
						{
							// The miss log is turned off here; failures are logged below with both
							// documents named.
							result = this.TryLoadDocument(documentReference, out otherDocument, false);
						}
					}
					catch (Exception e)
					{
						Logger.Error(string.Format("Can`t read document id: {0} name: {1}", documentReference.Id, documentReference.Name), e);
						result = false;
					}					
					if (result)
					{
						innerContext.Add(otherDocument);
						documentReference.Document = otherDocument;
						// The reference takes the loaded document's current id and name, so a
						// renamed target is reflected in it.
						documentReference.Id = otherDocument.Id;
						documentReference.Name = otherDocument.Name;
					}
					else
					{
						var categories = DocumentHandler.GetAccessInfo(documentReference.DocumentType).GetCategories();
						Logger.DebugFormat("Can`t find reference id:{3} name:{4} category:{5} for Document id:{0} name:{1} category:{2} ", document.Id, document.Name, accessInfo.Category, documentReference.Id, documentReference.Name, String.Join(", ", categories));
						if (info.IsWeak)
						{
							Logger.Debug("Clear reference");
							info.CleanReference();
						}
					}
				}
			}
			documentBuilder.InsertOuterDocument(innerContext, document, this);
		}

		public void ApplyBuilderForDocument([NotNull] IIdentifiable document,
			[NotNull] DocumentHandler.DocumentAccessInfo accessInfo)
		{
			this.ApplyBuilderForDocument(document, accessInfo, new DocumentBuilderContext());
		}

		/// <summary>
		/// The latest time across all categories, ancestors included; DateTime.MinValue when
		/// nothing is known.
		/// </summary>
		public DateTime LastChangedTime
		{
			get
			{
				var times = GetLastModificationTimeForDocuments();
				return times.Count == 0 ? DateTime.MinValue : times.Values.Max();
			}
		}

		/// <summary>
		/// Per-category last modification times, from the repository or the cache. The copy is
		/// changed while the original is iterated, so each registered category pushes its time up
		/// to all its ancestor categories. For example, a child at 10:30 raises a parent at 10:00
		/// to 10:30.
		/// </summary>
		public SerializableDictionary<string, DateTime> GetLastModificationTimeForDocuments()
		{
			SerializableDictionary<string, DateTime> lastModifiedTimes;
			if (DoNotUseCache)
			{
				using (_dblock.LockRead())
				{
					lastModifiedTimes = Repository.GetLastModifiedTime();
				}
			}
			else
			{
				lastModifiedTimes = new SerializableDictionary<string, DateTime>();
				using (_cacheLock.LockRead())
				{
					foreach (var category in _documentsCache.ByCategory)
					{
						var newDate = category.Value.LastModifiedTime;
						lastModifiedTimes.Add(category.Key, newDate);
					}
				}
			}
			var result = new SerializableDictionary<string, DateTime>(lastModifiedTimes);
			foreach (var pair in lastModifiedTimes)
			{
				DocumentHandler.DocumentAccessInfo accessInfo;
				if (DocumentHandler.TryGetAccessInfo(pair.Key, out accessInfo))
				{
					this.GetLastModificationTimeForDocumentsImpl(result, accessInfo, pair.Value);
				}
			}
			return result;
		}
		/// <summary>
		/// Walks the Parent chain to the root. An ancestor with an empty category isn't recorded,
		/// but the walk still goes on to its parents.
		/// </summary>
		private void GetLastModificationTimeForDocumentsImpl(
			SerializableDictionary<string, DateTime> categoryTimes, DocumentHandler.DocumentAccessInfo info, DateTime lastModifiedTime)
		{
			if (info.Parent != null)
			{
				if (!string.IsNullOrEmpty(info.Parent.Category))
				{
					if (categoryTimes.ContainsKey(info.Parent.Category))
					{
						categoryTimes[info.Parent.Category] = new DateTime(Math.Max(categoryTimes[info.Parent.Category].Ticks, lastModifiedTime.Ticks));
					}
					else
					{
						categoryTimes.Add(info.Parent.Category, lastModifiedTime);
					}
				}
				GetLastModificationTimeForDocumentsImpl(categoryTimes, info.Parent, lastModifiedTime);
			}
		}

		/// <summary>
		/// A new builder is made through its parameterless constructor on each call; types with no
		/// builder get an EmptyDocumentBuilder, so callers never receive null.
		/// </summary>
		[NotNull]
		public static IDocumentBuilder GetDocumentBuilder(DocumentHandler.DocumentAccessInfo accessInfo)
		{
			if (accessInfo.DocumentBuilder == null)
			{
				return new EmptyDocumentBuilder();
			}
			return (IDocumentBuilder)Activator.CreateInstance(accessInfo.DocumentBuilder);
		}

		/// <summary>
		/// Despite its name, the parameter is a document; its runtime type selects the access info.
		/// </summary>
		public static IDocumentBuilder GetDocumentBuilder(IIdentifiable accessInfo)
		{
			return GetDocumentBuilder(DocumentHandler.GetAccessInfo(accessInfo.GetType()));
		}

		/// <summary>
		/// A null reference throws; otherwise the check uses the id, the name and every category of
		/// the reference's type.
		/// </summary>
		public bool IsDocumentExists([NotNull] DocumentReferenceBase reference)
		{
			if (reference == null)
			{
				throw new ArgumentNullException("reference");
			}
			DocumentHandler.DocumentAccessInfo accessInfo = DocumentHandler.GetAccessInfo(reference.DocumentType);
		    return IsDocumentExists(reference.Id, reference.Name, accessInfo.GetCategories());
		}

		/// <summary>
		/// Creates the registered type for the category, passing the given arguments to its
		/// constructor.
		/// </summary>
		public IIdentifiable CreateNewDocument(string category, params object[] objects)
		{
			return (IIdentifiable)Activator.CreateInstance(DocumentHandler.DocumentTypes[category].Type, objects);
		}

		public void Dispose()
		{
			Close();
		}

		/// <summary>
		/// Idempotent through _disposed. It closes the repository, clears the cache and disposes
		/// both locks, in that order.
		/// </summary>
		public void Close()
		{
			if (_disposed) return;
			Logger.Info("Begin close storage");
			this.Repository.Close();
			using (_cacheLock.LockWrite())
			{
				_documentsCache.Clear();
			}
			// Taking and releasing a read lock returns only once no other thread holds the write
			// lock, just before the lock is disposed.
			using (_cacheLock.LockRead())
			{}
			Logger.Debug("Begin dispose cache Lock");
			_cacheLock.Dispose();
			Logger.Debug("End dispose cache Lock");

			Logger.Debug("Begin dispose db Lock");
			_dblock.Dispose();
			Logger.Debug("End dispose db Lock");
			this._disposed = true;
			Logger.Info("End close storage");
		}

		/// <summary>
		/// Clears the cache and the version, then reloads at once with the version check; the
		/// recursion policy lets the reload take its locks while the write lock is held.
		/// </summary>
		public void ClearCache()
		{
			using (_cacheLock.LockWrite())
			{
				_documentsCache.Clear();
				_version = null;
				LoadAllDocumentIntoCache();
			}
		}

		/// <summary>
		/// Clears the cache and the version but doesn't reload.
		/// </summary>
		public void DropCache()
		{
			using (_cacheLock.LockWrite())
			{
				_documentsCache.Clear();
				_version = null;
			}
		}

		/// <summary>
		/// Takes excluded categories out of the cache: their ids are collected, the categories
		/// removed, each id dropped from the cache and from RelatedDocuments, and then stripped
		/// from every related-document list that remains.
		/// </summary>
		protected void ClearExcludeFromCacheDocuments()
		{
			List<Guid> ids = new List<Guid>();
			foreach (var pair in _documentsCache.ByCategory.Where(bc => _documentsCache.ExcludeFromCache(bc.Key)))
			{
				ids.AddRange(pair.Value.Keys);
			}
			foreach (var excludeCategory in _excludeFromCache)
			{
				_documentsCache.ByCategory.Remove(excludeCategory);
			}
			foreach (var id in ids)
			{
				_documentsCache.Remove(id);
				_documentsCache.RelatedDocuments.Remove(id);
			}
			foreach (var relatedDocument in _documentsCache.RelatedDocuments)
			{
				foreach (var listDic in relatedDocument.Value)
				{
					listDic.Value.RemoveAll(identifiable => ids.Contains(identifiable.Id));
				}
			}
		}

		/// <summary>
		/// Cache lookup with a repository fallback. Uncached mode wraps a repository container. A
		/// miss goes to the repository only when no category is given, or the single one is
		/// excluded, and a hit there is marked Exclude so callers read it fresh.
		/// </summary>
		private bool TryGetDocument(Guid id, out CacheContainer container, bool save, string name = null, params string[] category)
		{
			if (DoNotUseCache)
			{
				using (_dblock.LockRead())
				{
					DocumentContainer descriptor;
					if (TryGetContainerById(id, name, category, out descriptor))
					{
						container = new CacheContainer(descriptor);
						return true;
					}
					container = null;
					return false;
				}
			}
			if (_documentsCache.TryGet(id, out container, save, name, category))
			{
				return true;
			}
			// && binds tighter than ||: no categories, or exactly one that is excluded. For
			// example, ["A","B"] with A excluded never reaches the repository.
			if (category.Length == 0 || category.Length == 1 && _documentsCache.ExcludeFromCache(category[0]))
			{
				DocumentContainer sourceContainer;
				if (Repository.TryGetDocument(id, null, out sourceContainer, category))
				{
					// A document found in the repository whose category should have been cached
					// means cache and database disagree, so this throws instead of answering.
					if (!_documentsCache.ExcludeFromCache(sourceContainer.Descriptor.Category))
					{
						throw new ApplicationException(String.Format("Cache mismatch {0} -'{1}'", sourceContainer.Id, sourceContainer.Name));
					}
					container = new CacheContainer(sourceContainer) { Exclude = true };
					return true;
				}
			}
			return false;
		}

	    /// <summary>
	    /// Virtual so subclasses can change how uncached lookups find containers.
	    /// </summary>
	    protected virtual bool TryGetContainerById(Guid id, string name, string[] category, out DocumentContainer descriptor)
	    {
            return Repository.TryGetContainerById(id, name, out descriptor, category);
	    }

		/// <summary>
		/// Found entries without a container report false, so callers never get a null descriptor
		/// with true.
		/// </summary>
		private bool TryGetDocument(Guid id, out DocumentDescriptor descriptor, bool save, string name = null, params string[] category)
		{
			CacheContainer cacheContainer;
			bool result = TryGetDocument(id, out cacheContainer, save, name, category);
			descriptor = null;
			if (result && cacheContainer.Container != null)
			{
				descriptor = cacheContainer.Container.Descriptor;
				return true;
			}
			return false;
		}

		/// <summary>
		/// A cache hit counts only when it holds a document, so unregistered categories report
		/// false. A miss asks the repository under the same category rule as TryGetDocument.
		/// </summary>
		private bool IsDocumentExists(Guid id, bool save, string name = null, params string[] category)
		{
			if (DoNotUseCache)
			{
				using (_dblock.LockRead())
				{
					return Repository.IsDocumentExists(id, name, category);
				}
			}
			CacheContainer documentContainer;
			if (_documentsCache.TryGet(id, out documentContainer, save, name, category))
			{
				return documentContainer.Document != null;
			}
			return (category.Length == 0 || category.Length == 1 && _documentsCache.ExcludeFromCache(category[0])) && Repository.IsDocumentExists(id, name, category);
		}

		/// <summary>
		/// Logs the count for each category and the total at debug level, and also returns each
		/// count with its category.
		/// </summary>
		public List<Pair<int, string>> PrintCacheUsage()
		{
			var usage = new List<Pair<int, string>>();
			using (_cacheLock.LockRead())
			{
				var total = 0;
				foreach (var categoryCache in _documentsCache.ByCategory)
				{
					total += categoryCache.Value.Count;
					usage.Add(new Pair<int, string>(categoryCache.Value.Count, categoryCache.Key));
					Logger.Debug(categoryCache.Key + " " + categoryCache.Value.Count);
				}
				Logger.DebugFormat("Total: {0}", total);

			}
			return usage;
		}

		/// <summary>
		/// Asks the builder for the updates needed to go from the old document to the new one. The
		/// old document comes from the parameters or is loaded and may stay null; the connection
		/// comes from the parameters or from the configuration's DataSource, and without one this
		/// throws.
		/// </summary>
		public CheckResponse CheckDocumentBeforeSave(IIdentifiable newDocument, CheckDocumentAdditionParameters cdap)
		{
			DocumentHandler.DocumentAccessInfo accessInfo = DocumentHandler.GetAccessInfo(newDocument.GetType());
			IIdentifiable oldDocument = cdap.OldDoc;
			if (oldDocument == null)
			{
				TryLoadDocument(newDocument.Id, newDocument.Name, out oldDocument, accessInfo.Category);
			}
			IDocumentBuilder documentBuilder = DirectDocumentStorage.GetDocumentBuilder(accessInfo);
			ConnectionInformation information = null;
			if (cdap.Information != null)
			{
				information = cdap.Information;
			}
			else
			{
				var source = this.LoadOrCreateDocument<SolutionConfiguration>().DataSource.Document as DataSource;
				if (source != null)
				{
					information = source.Connection;
				}
			}
			if (information != null)
			{
				return documentBuilder.CreateUpdates(newDocument, oldDocument, information, this, cdap);
			}
			throw new ApplicationException();
		}

		/// <summary>
		/// Documents that use the given one: in uncached mode each usage is loaded from the
		/// repository, otherwise the cache's UsedIn links give them. A document not in the cache
		/// gives an empty list.
		/// </summary>
		public List<IIdentifiable> GetDependedDocument(IIdentifiable identifiable)
		{
			if (DoNotUseCache)
			{
				using (_dblock.LockRead())
				{
					var reference = Repository.FindUsages(identifiable.Id, DocumentHandler.GetAccessInfo(identifiable.GetType()).Category);
					return reference.References.Select(item => LoadDocument(item.UsedIn, item.UsedInDocumentName, item.UsedInDocumentCategory)).ToList();
				}
			}
			CacheContainer cacheContainer;
			if (TryGetDocument(identifiable.Id, out cacheContainer, false, identifiable.Name))
			{
				return cacheContainer.UsedIn.Where(cont => cont.Document != null).Select(cont => cont.Document).ToList();
			}

			return new List<IIdentifiable>();
		}

		/// <summary>
		/// The project's limit when a project was given, else the DBNameGenerator default.
		/// </summary>
		public virtual MaxDbNameLength GetMaxDbNameLength()
		{
			if (this._project != null)
				return this._project.MaxDbNameLength;
			return DBNameGenerator.DefaultMaxDbNameLength;
		}

		/// <summary>
		/// Virtual; the repository joins the caller's transaction, and SaveDocuments and
		/// ChangeDimensionId then leave commit and rollback to that owner when TryBeginTransaction
		/// reports false.
		/// </summary>
		public virtual void BeginTransaction(IDbTransaction transaction)
		{
			Repository.BeginTransaction(transaction);
		}

		public void RollBack()
		{
			Repository.Rollback();
		}

		public void Commit()
		{
			Repository.Commit();
		}

		/// <summary>
		/// These three pass straight through to the repository's audit handling.
		/// </summary>
		public void KeepAuditData()
		{
			Repository.AuditEngine.KeepAuditData();
		}

		public void ClearAuditData()
		{
			Repository.AuditEngine.ClearAuditData();
		}

		public void SaveAuditData()
		{
			Repository.SaveAuditData();
		}

		/// <summary>
		/// Maps every descriptor's id to its name for the repository's index; ToDictionary throws
		/// if one id appears twice.
		/// </summary>
		public void SetDocumentIndex()
		{
			Dictionary<Guid, string> expressions = GetDocuments().ToDictionary(descriptor => descriptor.Id, descriptor => descriptor.Name);
			Repository.SetDocumentIndex(expressions);
		}

		public void ClearDocumentIndex()
		{
			Repository.ClearDocumentIndex();
		}

		/// <summary>
		/// The name match is exact and case-sensitive under the invariant culture.
		/// </summary>
		public virtual IIdentifiable[] GetAllDocuments(string category, string documentName)
		{
			return GetAllDocuments(new[] { category }).Where(d => String.Equals(d.Name, documentName, StringComparison.InvariantCulture)).ToArray();
		}

		public List<T> GetRelatedDocuments<T>(Guid baseDocumentId) where T : IIdentifiable
		{
			DocumentHandler.DocumentAccessInfo accessInfo = DocumentHandler.GetAccessInfo(typeof(T));
			return GetRelatedDocuments(baseDocumentId, accessInfo.Category).Cast<T>().ToList();
		}

        /// <summary>
        /// The cache's relation index answers when possible. Uncached mode and excluded categories
        /// load every document of the category and keep those the builder reports as related to the
        /// base document.
        /// </summary>
        public List<IIdentifiable> GetRelatedDocuments(Guid baseDocumentId, string category)
		{
			if (DoNotUseCache || _documentsCache.ExcludeFromCache(category))
			{
				IDocumentBuilder builder = GetDocumentBuilder(DocumentHandler.GetAccessInfo(category));
				return GetAllDocumentsByCategory(category).Where(arg => builder.IsDocumentRelatedOn(arg, baseDocumentId)).ToList();
			}
			using (_cacheLock.LockRead())
			{
				return _documentsCache.GetRelatedDocuments(baseDocumentId, category);
			}
		}

		/// <summary>
		/// Finds references whose target is gone. Uncached mode deserializes every registered
		/// container, without AfterDeserialize, checks targets against the set of container ids,
		/// and silently skips documents that fail. Cached mode checks each target with
		/// IsDocumentExists, by id, name and category.
		/// </summary>
		public List<BrokenLink> GetBrokenReferences()
		{
			List<BrokenLink> brokenReferences = new List<BrokenLink>();
			
			if (DoNotUseCache)
			{
				var containers = Repository.GetContainers();
				var containerIds = containers.Select(container => container.Id).ToHashSet();
				foreach (var container in containers)
				{
					if (DocumentHandler.DocumentTypes.ContainsKey(container.Descriptor.Category))
					{
						try
						{
							var document = DeserializeDocument(container);
							// Easy references, empty ids and InsightObject targets are never
							// reported; a reference with no DocumentType is still checked.
							foreach (var r in GetDocumentBuilder(document).GetReference(document, this).Where(r => r != null && !r.IsEasy && (r.Reference.DocumentType == null || !r.Reference.DocumentType.IsSubclassOf(typeof(InsightObject)))))
							{
								if (r.Reference.Id != Guid.Empty && !containerIds.Contains(r.Reference.Id))
								{
									brokenReferences.Add(new BrokenLink
									{
										BaseDocumentId = container.Id,
										BaseDocumentName = document.Name,
										BaseDocumentCategory = container.Descriptor.Category,
										Comment = r.Comment,
										DocumentPart = r.DocumentPart,
										PartType = r.PartType,
										OldDocumentId = r.Reference.Id,
										OldDocumentName = r.Reference.Name,
										OldDocumentCategory = DocumentHandler.GetAccessInfo(r.Reference.DocumentType).Category,
										OldDocumentParentId = r.ParentReference?.Reference.Id
									});
								}
							}
						}
						catch
						{
							//ignore broken documents
						}
					}
				}
				return brokenReferences;
			}

			using (_cacheLock.LockRead())
			{
				foreach (var container in _documentsCache.GetAllDocuments().Where(container => container.Document != null))
				{
					foreach (var r in GetDocumentBuilder(container.Document).GetReference(container.Document, this).Where(r => r != null && !r.IsEasy && (r.Reference.DocumentType == null || !r.Reference.DocumentType.IsSubclassOf(typeof(InsightObject)))))
					{
						if (r.Reference.Id != Guid.Empty && !IsDocumentExists(r.Reference))
						{
							brokenReferences.Add(new BrokenLink
							{
								BaseDocumentId = container.Id,
								BaseDocumentName = container.Container.Name,
								BaseDocumentCategory = container.Category,
								OldDocumentParentId = r.ParentReference?.Reference.Id,
								Comment = r.Comment,
								DocumentPart = r.DocumentPart,
								PartType = r.PartType,
								OldDocumentId = r.Reference.Id,
								OldDocumentName = r.Reference.Name,
								OldDocumentCategory = DocumentHandler.GetAccessInfo(r.Reference.DocumentType).Category
							});
						}
					}
				}
				return brokenReferences;
			}
		}

		/// <summary>
		/// Looks only in the category's cache entry, first by id and then by name; an uncached
		/// category returns false. No lock is taken here.
		/// </summary>
		protected bool TryLoadDocumentByName<T>(Guid id, string name, out T document) where T : IDocumentMarker
		{
			string category = DocumentHandler.GetAccessInfo(typeof(T)).Category;
			CategoryCache categoryCache;
			if (_documentsCache.ByCategory.TryGetValue(category, out categoryCache))
			{
				CacheContainer cacheContainer = categoryCache.Values.FirstOrDefault(container => container.Document.Id == id);
				if (cacheContainer != null)
				{
					document = (T)(object)cacheContainer.Document;
					return true;
				}
				cacheContainer = categoryCache.Values.FirstOrDefault(container => container.Document.Name == name);
				if (cacheContainer != null)
				{
					document = (T)(object)cacheContainer.Document;
					return true;
				}
			}
			document = default(T);
			return false;
		}

		/// <summary>
		/// Returns every cached entry's document, null entries included, without taking a lock.
		/// </summary>
		internal IIdentifiable[] GetAllDocs()
		{
			return _documentsCache.GetAllDocuments().Select(container => container.Document).ToArray();
		}
	}
}
