/*
 * Caches Project instances by SourceId and builds a missing one on its first indexer lookup. Each
 * new project gets metadata and deploy connections, plus a document storage shared by all projects
 * with the same metadata key, made by the CreateDocumentStorage factory. Dispose releases only the
 * storages.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage.Repository;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class ProjectContainer : IDisposable
    {
        public ProjectContainer(params Project[] projects)
        {
            StoragesLock = new object();
            Storages = new Dictionary<string, IDocumentStorage>();
            ProjectsLock = new object();
            // ToDictionary throws if two given projects share a SourceId; a null array starts an
            // empty cache.
            Projects = projects == null ? new Dictionary<SourceId, Project>() : projects.ToDictionary(item => item.SourceId);
            CreateDocumentStorage = (info, definition) => new DirectDocumentStorage(info, definition);
        }

        private object StoragesLock { get; set; }
        private IDictionary<string, IDocumentStorage> Storages { get; set; }
        private object ProjectsLock { get; set; }
        private IDictionary<SourceId, Project> Projects { get; set; }

        public Project this[SourceId sourceId]
        {
            [DebuggerStepThrough]
            get
            {
                lock (ProjectsLock)
                {
                    if (Projects.TryGetValue(sourceId, out var project))
                    {
                        return project;
                    }

                    var definition = new ProjectDefinition(sourceId.ProjectId, sourceId.ProjectName)
                    {
                        MetaConnection = sourceId.MetadataInformation(),
                        DataConnection = sourceId.DeployInformation()
                    };

                    IDocumentStorage storage;
                    // Locks nest as ProjectsLock, then StoragesLock.
                    lock (StoragesLock)
                    {
                        if (!Storages.TryGetValue(sourceId.Metadata, out storage))
                        {
                            // The first project for a metadata key decides the connection and
                            // definition the shared storage is built with.
                            storage = CreateDocumentStorage(definition.MetaConnection, definition);
                            Storages.Add(sourceId.Metadata, storage);
                        }
                    }

                    project = Project.CreateChecked(definition, storage);

                    // Cached only after CreateChecked returns, so if it throws the next lookup
                    // tries again.
                    Projects.Add(sourceId, project);

                    return project;
                }
            }
        }

        /// <summary>
        /// Changing it affects only storages created afterwards.
        /// </summary>
        public Func<ConnectionInformation, ProjectDefinition, IDocumentStorage> CreateDocumentStorage { get; set; }

        public void Dispose()
        {
            lock (StoragesLock)
            {
                Storages.Values.DisposeAll();
                // Clearing lets a later lookup build a new storage rather than reuse a disposed
                // one.
                Storages.Clear();
            }
        }
    }
}
