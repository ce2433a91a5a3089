using System;
using System.Collections.Concurrent;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.Project
{
    /// <summary>
    /// What the services keep of an open project: its definition, the storage of its documents
    /// (Work), its translations and the versions of its meta and data databases.
    /// </summary>
    public class ProjectStorageHolder
    {
        private readonly object _lock = new object();
        private readonly ConcurrentDictionary<Guid, DateTime> _dataLoadTimes = new ConcurrentDictionary<Guid, DateTime>();
        private LocalizationTables _localizationTables;
        private string _dataVersion;

        public ProjectStorageHolder(IDocumentStorage work, ProjectDefinition project)
        {
            if (work == null)
            {
                throw new ArgumentNullException("work");
            }
            Work = work;
            Project = project;
        }

        public IDocumentStorage Work { get; private set; }

        public ProjectDefinition Project { get; private set; }

        /// <summary>
        /// Made from the project's solution configuration when first asked for.
        /// </summary>
        public LocalizationTables LocalizationTables
        {
            get
            {
                if (_localizationTables == null)
                {
                    lock (_lock)
                    {
                        if (_localizationTables == null)
                        {
                            _localizationTables = LocalizationTables.Create(Project, Work);
                        }
                    }
                }
                return _localizationTables;
            }
        }

        /// <summary>
        /// Time of the last data load of each loaded object (record, metric…) by its id.
        /// </summary>
        public ConcurrentDictionary<Guid, DateTime> DataLoadTimes
        {
            get { return _dataLoadTimes; }
        }

        /// <summary>
        /// Version of the meta (repository) database, read once.
        /// </summary>
        public string GetMetaVersion()
        {
            return Work.GetVersion();
        }

        /// <summary>
        /// Version of the data (deploy) database, read once; null when the project has no data
        /// connection.
        /// </summary>
        public string GetDataVersion()
        {
            if (_dataVersion == null && Project != null && Project.DataConnection != null)
            {
                lock (_lock)
                {
                    if (_dataVersion == null)
                    {
                        _dataVersion = DBVersion.GetCurrentVersion(Project.DataConnection);
                    }
                }
            }
            return _dataVersion;
        }

        /// <summary>
        /// Makes both versions be read again at the next ask (after the databases were updated).
        /// </summary>
        public void ClearVersions()
        {
            Work.ClearVersion();
            lock (_lock)
            {
                _dataVersion = null;
            }
        }
    }
}
