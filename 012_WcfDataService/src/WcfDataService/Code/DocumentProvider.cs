using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.Storage.Repository;

namespace WcfDataService.Code
{
    /// <summary>
    /// Keeps the storage holder of every open project (by project id) and gives the service the
    /// project's documents, repository and connections for a component token.
    /// </summary>
    public partial class DocumentProvider : IDisposable
    {
        private readonly object _provider;
        private readonly ConcurrentDictionary<Guid, ProjectStorageHolder> _holders = new ConcurrentDictionary<Guid, ProjectStorageHolder>();
        private readonly ConcurrentDictionary<Guid, Tuple<bool, Guid, EProjectUpdatingStatus>> _updates = new ConcurrentDictionary<Guid, Tuple<bool, Guid, EProjectUpdatingStatus>>();

        /// <summary>
        /// The provider is the service (ServiceProvider or WebServiceProvider) whose
        /// GetCurrentUser(token, false) gives the session's user and its projects.
        /// </summary>
        public DocumentProvider(IProgramType provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }
            _provider = provider;
        }

        /// <summary>
        /// The user of the token's session, as the service knows it.
        /// </summary>
        internal User GetUser(ComponentToken token)
        {
            return (User)((dynamic)_provider).GetCurrentUser(token, false);
        }

        /// <summary>
        /// The holder of the token's project; opened from the session user's project definition
        /// when first asked for.
        /// </summary>
        public ProjectStorageHolder GetHolder(ComponentToken token)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }
            ProjectStorageHolder holder;
            if (_holders.TryGetValue(token.ProjectId, out holder))
            {
                return holder;
            }
            var user = GetUser(token);
            var definition = user?.Projects?.Find(project => project.ProjectId == token.ProjectId);
            if (definition == null)
            {
                throw new Exception(String.Format("Project with id {0} is not found.", token.ProjectId));
            }
            return GetProjectStorageHolderOrDefault(token.ProjectId, definition);
        }

        /// <summary>
        /// The holder of the project, opened on the definition's meta connection if none is open;
        /// null when there is no definition and no open holder.
        /// </summary>
        public ProjectStorageHolder GetProjectStorageHolderOrDefault(Guid projectId, ProjectDefinition definition)
        {
            ProjectStorageHolder holder;
            if (_holders.TryGetValue(projectId, out holder) || definition == null)
            {
                return holder;
            }
            return _holders.GetOrAdd(projectId, id => new ProjectStorageHolder(
                new DirectDocumentStorage(definition.MetaConnection, definition, GlobalConstants.ExcludeFromCache.ToHashSet()), definition));
        }

        /// <summary>
        /// Every open project holder.
        /// </summary>
        public List<ProjectStorageHolder> GetHandlers()
        {
            return _holders.Values.ToList();
        }

        public IDocumentStorage GetRepository(ComponentToken token)
        {
            return GetHolder(token).Work;
        }

        public ProjectDefinition GetProject(ComponentToken token)
        {
            return GetHolder(token).Project;
        }

        public ConnectionInformation GetDataConnection(ComponentToken token)
        {
            return GetProject(token).DataConnection;
        }

        /// <summary>
        /// Forgets the times of the last data loads of the project, so the next reads load again.
        /// </summary>
        public void ClearDataLoadCache(Guid projectId)
        {
            ProjectStorageHolder holder;
            if (_holders.TryGetValue(projectId, out holder))
            {
                holder.DataLoadTimes.Clear();
            }
        }

        public void ClearCache(ComponentToken token)
        {
            GetRepository(token).ClearCache();
        }

        /// <summary>
        /// Item1: whether an update of the project runs, Item2: its progress id, Item3: its status.
        /// </summary>
        public Tuple<bool, Guid, EProjectUpdatingStatus> IsUpdate(ComponentToken token)
        {
            Tuple<bool, Guid, EProjectUpdatingStatus> result;
            return _updates.TryGetValue(token.ProjectId, out result)
                ? result
                : Tuple.Create(false, Guid.Empty, default(EProjectUpdatingStatus));
        }

        public void SetIsUpdate(ComponentToken token, bool isUpdate, EProjectUpdatingStatus status = default(EProjectUpdatingStatus), Guid progressId = default(Guid))
        {
            if (isUpdate)
            {
                _updates[token.ProjectId] = Tuple.Create(true, progressId, status);
            }
            else
            {
                Tuple<bool, Guid, EProjectUpdatingStatus> removed;
                _updates.TryRemove(token.ProjectId, out removed);
            }
        }

        public DocumentBase LoadDocument(ComponentToken token, Guid documentId, string documentName, params string[] categories)
        {
            return (DocumentBase)GetRepository(token).LoadDocument(documentId, documentName, categories);
        }

        public bool TryLoadDocument(ComponentToken token, Guid documentId, string documentName, string[] categories, out DocumentBase document)
        {
            var found = GetRepository(token).TryLoadDocument(documentId, documentName, out IIdentifiable loaded, categories);
            document = (DocumentBase)loaded;
            return found;
        }

        public bool TryLoadDocument(ComponentToken token, Guid documentId, string documentName, string category, out IIdentifiable document)
        {
            return GetRepository(token).TryLoadDocument(documentId, documentName, out document, category);
        }

        public void Dispose()
        {
            foreach (var holder in _holders.Values)
            {
                holder.Work.Close();
            }
            _holders.Clear();
        }
    }
}
