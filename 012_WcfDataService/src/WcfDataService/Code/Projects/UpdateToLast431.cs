/*
 * Brings the metadata repository database up to date first, then the data (deploy) database. If
 * the caller passes no data connection string, the data connection is read from the solution
 * configuration stored in the metadata repository. The connection found there is written back
 * through the ref parameters. The data database is updated only when a connection string is known
 * by then. The same direct document storage is passed to the data update, so it works against the
 * repository that was just updated.
 */
using System;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DatabaseUpdater.Core;
using DB = IxbeDor.Insight.DBCore;
using DBUpdater = IxbeDor.Insight.DatabaseUpdater.Core.DBVersionUpdater;
using DocumentStorage = IxbeDor.Insight.Storage.Repository.DirectDocumentStorage;
using DocumentModels = IxbeDor.Insight.DataDefs.DocumentModels;

namespace WcfDataService.Code.Projects
{
    internal static class UpdateToLast431
    {
        public static void Update(string metaDatabase, string metaProvider, string metaConnectionString, ref string dataDatabase, ref string dataProvider, ref string dataConnectionString)
        {
            var metaConn = new DB.ConnectionInformation(metaDatabase, metaProvider, metaConnectionString);
            var directStorage = new DocumentStorage(metaConn);
            DBUpdater.SimpleUpdateRepositoryBase(Guid.Empty, metaConn, new UpdaterContext(new AdministratorUser()));

            // A null connection string means the caller supplied none. The values found in the
            // configuration then replace all three ref arguments.
            if (dataConnectionString == null)
            {
                var dataConn = GetDataConnection(directStorage);
                if (dataConn != null)
                {
                    dataDatabase = dataConn.DatabaseTypeName;
                    dataProvider = dataConn.ProviderName;
                    dataConnectionString = dataConn.ConnectionString;
                }
            }

            // This check covers both cases: a string the caller passed, or one recovered from the
            // configuration. If neither exists, only the metadata database is updated.
            if (dataConnectionString != null)
            {
                var dataConn = new DB.ConnectionInformation(dataDatabase, dataProvider, dataConnectionString);
                DBUpdater.SimpleUpdateDeployBase(Guid.Empty, dataConn, new UpdaterContext(new AdministratorUser(), null, directStorage));
            }
        }

        private static DB.ConnectionInformation GetDataConnection(DocumentStorage storage)
        {
            var solutionConfig = storage.LoadOrCreateDocument<DocumentModels.Configuration.SolutionConfiguration>();
            // A missing data source reference, or one whose Id is Guid.Empty, counts as no data
            // connection.
            if (solutionConfig.DataSource != null && solutionConfig.DataSource.Id != Guid.Empty)
            {
                // The cast throws InvalidCastException if the referenced document is not a
                // DataSource.
                return ((DocumentModels.DataSource) solutionConfig.DataSource.Document).Connection;
            }
            return null;
        }
    }
}
