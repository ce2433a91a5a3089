using System;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataFileProcessor;

namespace WcfDataService.Code
{
    /// <summary>
    /// The file processor of the running service call: InitDataFileProcessor makes the data access
    /// and file access managers of the project (for the calling thread), the DocumentProvider's
    /// file processor members without a context then work on them.
    /// </summary>
    public static class FileProcessorManager
    {
        [ThreadStatic]
        private static DataAccessManager _dataAccessManager;

        [ThreadStatic]
        private static FileAccessManager _fileAccessManager;

        /// <summary>
        /// Managers of the project (one of the user's projects) over its storage and data connection.
        /// </summary>
        public static void InitDataFileProcessor(IDocumentStorage storage, ConnectionInformation dataConnection, Guid projectId, User user)
        {
            var project = user?.Projects?.Find(definition => definition.ProjectId == projectId);
            if (project == null)
            {
                throw new Exception(String.Format("Project with id {0} is not found.", projectId));
            }
            _dataAccessManager = new DataAccessManager(dataConnection, storage, project, false);
            _fileAccessManager = new FileAccessManager(_dataAccessManager.GetFilePathSettings());
        }

        public static DataAccessManager DataAccessManager
        {
            get
            {
                if (_dataAccessManager == null)
                {
                    throw new InvalidOperationException("The file processor is not initialized.");
                }
                return _dataAccessManager;
            }
        }

        public static FileAccessManager FileAccessManager
        {
            get
            {
                if (_fileAccessManager == null)
                {
                    throw new InvalidOperationException("The file processor is not initialized.");
                }
                return _fileAccessManager;
            }
        }
    }
}
