/*
 * Shared setup for the file processor tests. Each derived test instance gets its own database and
 * temp folder, with the repository and deploy tables created in that database. A staging data
 * source and a solution configuration are saved as documents, and a DataAccessManager is built
 * over them. The class registers itself as the tenant folder provider, which answers an empty
 * string for every tenant. Derived classes that override Dispose call the base to drop the
 * database and delete the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataFileProcessor.ParsingEngine;
using IxbeDor.Insight.Storage.Repository;
using Xunit;

namespace Insight.Tests.DataFileProcessor
{
    /// <summary>
    /// The file processor as the data service joins it: its documents in the project's repository,
    /// its log tables and the staging tables in one MariaDB database.
    /// </summary>
    public abstract class FileProcessorTest : IDisposable, ITenantFolderProvider
    {
        protected readonly TestDatabase Database = new TestDatabase();
        /// <summary>
        /// A GUID in N format, without dashes, keeps each instance's folder name unique.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "dfp-" + Guid.NewGuid().ToString("N"));
        protected readonly DirectDocumentStorage Storage;
        protected readonly DataAccessManager Manager;

        protected FileProcessorTest()
        {
            // The services are registered globally, so the most recently constructed test instance
            // is the one registered. Both registrations happen before any processor object is
            // built.
            GlobalServiceProvider.RegisterService<ITenantFolderProvider>(this);
            GlobalServiceProvider.RegisterService<IFileStorageProvider>(new LocalFileStorageProvider());
            TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", "Repository.sql")), Database.ConnectionString);
            using (var connection = ConnectionManager.GetDBConnection(Database.Connection))
            {
                connection.Open();
                // The deploy database update runs in one transaction, which is committed only if
                // UpdateDeployDb returns without throwing.
                var transaction = connection.BeginTransaction();
                IxbeDor.Insight.DataFileProcessor.Common.DataAccess.DatabaseUpdater.UpdateDeployDb(Database.Connection, transaction);
                transaction.Commit();
            }
            Directory.CreateDirectory(Folder);
            Storage = new DirectDocumentStorage(Database.Connection);
            var staging = new DataSource { Id = Guid.NewGuid(), Name = "staging", Connection = Database.Connection };
            var solution = new SolutionConfiguration { Id = Guid.NewGuid() };
            // The solution links the staging data source by its Id; the two documents are saved
            // together on the next line.
            solution.Configuration.ParsingManager.StagingConnectionGuid = staging.Id;
            Save(staging, solution);
            // The manager is built last, once the schema, the folder and the documents all exist.
            Manager = new DataAccessManager(Database.Connection, Storage, new ProjectDefinition(Guid.NewGuid(), "p") { ProjectRootDirectory = "p", FileParserRootDirectory = "parser" }, true);
        }

        /// <summary>
        /// Every tenant maps to an empty folder name.
        /// </summary>
        public string GetFolderForTenant(string tenantId) => "";

        protected void Save(params IIdentifiable[] documents)
        {
            // Every document is saved as an AdministratorUser.
            foreach (var document in documents)
                Storage.SaveDocument(document, new AdministratorUser());
        }

        protected string Write(string name, string text)
        {
            // The file goes under this instance's Folder, and its full path is returned so it can
            // be placed in configs.
            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        public virtual void Dispose()
        {
            Database.Dispose();
            // The recursive delete removes everything the tests wrote under the folder.
            Directory.Delete(Folder, true);
        }
    }
}
