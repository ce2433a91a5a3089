/*
 * Resolves a project by id or name into its definition plus a document storage, and caches that
 * pair so repeated lookups reuse the same storage. In direct mode a lazily created
 * DataServiceProxy logs in, the user's project list is searched, and a DirectDocumentStorage is
 * opened on the project's meta connection. In remote mode a new RemoteDocumentStorage logs in by
 * itself and is then bound to the found project id. The mode is fixed in the constructor by
 * whether the proxy exists. Disposing the resolver clears the cache and disposes each distinct
 * cached storage, so storages handed out through GetProject end with the resolver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Storage.Repository;

namespace Ixbedor.Insight.DocumentServiceClient
{
    public sealed class ProjectResolver : IProjectResolver, IDisposable
    {
        public ProjectResolver(string dataServiceUrl, bool remoteConnection = false, EApplicationType applicationType = EApplicationType.Undefined)
            : this(dataServiceUrl, null, null, remoteConnection, applicationType)
        {
        }

        public ProjectResolver(string dataServiceUrl, string login, string password, bool remoteConnection = false, EApplicationType applicationType = EApplicationType.Undefined)
        {
            // A null or empty URL is rejected here because both connection modes need it.
            if (string.IsNullOrEmpty(dataServiceUrl))
                throw new ArgumentNullException(nameof(dataServiceUrl));

            DataServiceUrl = dataServiceUrl;
            Login = login;
            Password = password;
            ApplicationType = applicationType;

            // A null proxy is what marks remote mode (see UseRemoteConnection). In direct mode the
            // proxy is built on first use through the URL constructor, which applies its default
            // 300 second timeout.
            Proxy = remoteConnection
                ? null
                : Lazy.Create(() => new DataServiceProxy(string.Empty, DataServiceUrl), true);

            // The cache gets a reference back to this resolver so that a cache miss calls
            // GetProjectFromStorage.
            Cache = new FindCache(this);
        }

        public string DataServiceUrl { get; private set; }

        public string Login { get; private set; }

        public string Password { get; private set; }

        public EApplicationType ApplicationType { get; private set; }

        public bool UseRemoteConnection
        {
            [DebuggerStepThrough] get { return Proxy == null; }
        }

        private Lazy<DataServiceProxy> Proxy { get; set; }

        private FindCache Cache { get; set; }

        private ParametersDictionary GetLoginParameters()
        {
            // With neither login nor password set, service parameters for the application type are
            // used. If only one of the two is set, login parameters are built with the other as
            // given, for example login "admin" with a null password.
            if (string.IsNullOrEmpty(Login) && string.IsNullOrEmpty(Password))
                return ParametersDictionary.CreateServiceParameters(ApplicationType);

            return ParametersDictionary.CreateLoginParameters(ApplicationType, Login, Password);
        }

        private ProjectDefinition FindProjectDefinition(User user, Guid? projectId, string projectName)
        {
            // A missing user or project list yields null instead of throwing, and the callers
            // treat null as project not found.
            if (user == null || user.Projects == null)
                return null;

            return user.Projects.FindByIdOrName(projectId, projectName);
        }

        private Tuple<ProjectDefinition, IDocumentStorage> GetDirectStorage(Guid? projectId, string projectName)
        {
            // GetProjectFromStorage only routes here when the proxy exists; a direct call in
            // remote mode fails here instead.
            if (Proxy == null)
                throw new InvalidOperationException("Proxy == null");

            var parameters = GetLoginParameters();

            User user;
            // Logs in on each uncached lookup, and the user returned by login supplies the project
            // list to search.
            Proxy.Value.Login(parameters, out user);

            var projectDefinition = FindProjectDefinition(user, projectId, projectName);

            // A project without a meta connection is treated like a missing one, since the direct
            // storage is opened on that connection.
            if (projectDefinition == null || projectDefinition.MetaConnection == null)
                return null;

            var storage = new DirectDocumentStorage(projectDefinition.MetaConnection);

            return Tuple.Create((ProjectDefinition)projectDefinition, (IDocumentStorage)storage);
        }

        private Tuple<ProjectDefinition, IDocumentStorage> GetRemoteStorage(Guid? projectId, string projectName)
        {
            RemoteDocumentStorage storage = null;

            try
            {
                // Each lookup creates its own remote storage, which performs its own login below.
                storage = new RemoteDocumentStorage(DataServiceUrl);

                User user;
                var parameters = GetLoginParameters();
                storage.Login(parameters, out user);

                var projectDefinition = FindProjectDefinition(user, projectId, projectName);

                if (projectDefinition == null || projectDefinition.MetaConnection == null)
                {
                    // Disposed here because nothing else holds the storage once null is returned.
                    storage.Dispose();
                    return null;
                }

                // Binds the storage to the found project's id before handing it out; from this
                // point the cache holds the storage.
                storage.SetProjectId(projectDefinition.ProjectId);

                return Tuple.Create(projectDefinition, (IDocumentStorage)storage);
            }
            catch
            {
                // A failure at any step after construction, including the login, disposes the
                // storage and then rethrows the original exception.
                if (storage != null)
                    storage.Dispose();

                throw;
            }
        }

        private Tuple<ProjectDefinition, IDocumentStorage> GetProjectFromStorage(Guid? projectId, string projectName)
        {
            if (!UseRemoteConnection)
                return GetDirectStorage(projectId, projectName);
            else
                return GetRemoteStorage(projectId, projectName);
        }

        public Project GetProject(Guid? projectId, string projectName)
        {
            // The cache supplies the definition and storage pair, and Project.CreateChecked builds
            // the project from both parts.
            return Cache.Get(projectId, projectName, value => Project.CreateChecked(value.Item1, value.Item2));
        }

        public void Dispose()
        {
            Cache.Dispose();
        }

        private sealed class FindCache : FindByIdOrNameCache<Tuple<ProjectDefinition, IDocumentStorage>>, IDisposable
        {
            public FindCache(ProjectResolver resolver)
            {
                if (resolver == null)
                    throw new ArgumentNullException(nameof(resolver));

                Resolver = resolver;
            }

            private ProjectResolver Resolver { get; set; }

            /// <summary>
            /// Called by the base cache for a lookup; it may return null when the project is not
            /// found or has no meta connection.
            /// </summary>
            protected override Tuple<ProjectDefinition, IDocumentStorage> GetValue(Guid? id, string name)
            {
                return Resolver.GetProjectFromStorage(id, name);
            }

            protected override KeyValuePair<Guid, string> GetKey(Tuple<ProjectDefinition, IDocumentStorage> value)
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                // Entries are keyed by the project definition's Id and Name, read through its
                // InsightObject base.
                return Pair.Create(((InsightObject)value.Item1).Id, ((InsightObject)value.Item1).Name);
            }

            public void Dispose()
            {
                // Values are read before Clear so their storages can still be disposed afterwards,
                // and Distinct makes a storage shared by several entries get disposed only once.
                var values = GetValues();
                Clear();
                Disposable.DisposeAll(values.Select(item => item.Item2).Distinct());
            }
        }
    }
}
