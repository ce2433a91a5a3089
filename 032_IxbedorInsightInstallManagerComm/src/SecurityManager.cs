/*
 * Generates the key used with CryptoManager, writes it to the model's key file as Base64 text, and
 * can rotate it by re-saving the stored projects, data sources, connections and tenants. ChangeKey
 * backs up a custom key file, creates a new key, then takes a single-database or per-tenant path.
 * Both paths read their documents first, write the new key file, and then save those documents
 * back through the same storage objects. The shared InstallationModel singleton supplies paths and
 * settings and has CustomKey set during rotation, and configuration files under the install
 * directory are updated last.
 */
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage.Repository;
using Ixbedor.Insight.InstallManager.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixbedor.Insight.InstallManager.Common
{
    public class SecurityManager 
    {
        private static readonly InstallationModel Model = InstallationModel.Instance;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SecurityManager));

        /// <summary>
        /// Any existing key file is replaced. Failures are logged and not rethrown, so the caller
        /// gets no sign of them.
        /// </summary>
        public static void GenerateKey()
        {
            Logger.Debug("GenerateKey");
            try
            {
                var keyBytes = CryptoManager.GenerateKey();
                File.WriteAllText(Model.KeyFilePath, Convert.ToBase64String(keyBytes));
            }
            catch (Exception ex)
            {
                Logger.Error("GenerateKey", ex);
            }
        }

        public static void ChangeKey()
        {
            Logger.Debug("ChangeKey");
            try
            {
                // Only a custom key is backed up. Path.ChangeExtension turns C:\Keys\app.key into
                // C:\Keys\app.bak, and an earlier backup is overwritten.
                if (Model.CustomKey)
                {
                    var keyFilePath = Model.KeyFilePath;
                    if (keyFilePath != null)
                    {
                        var keyFileBackup = Path.ChangeExtension(keyFilePath, "bak");
                        File.Copy(keyFilePath, keyFileBackup, true);
                    }
                }
                var newKey = CryptoManager.GenerateKey();
                var connInfo = Model.DBSetting.AuthConnectionInfo.ConnectionInformation;
                if (!Model.MultiTenant)
                {
                    ChangeKey(Model.DBSetting.AuthConnectionInfo, newKey);
                }
                else
                {
                    ChangeTenantKey(new MultiTenancyRepository(connInfo, false, null), newKey);
                }
                // Config files are rewritten only after the stores are re-saved, so an exception
                // above skips them; it is logged and rethrown.
                foreach (var path in ConfigManager.FullConfigsPaths)
                {
                    ConfigManager.ChangeSecuritySettings(Path.Combine(Model.InstallDirectory, path), 
                        connInfo, true, Model.MultiTenant);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ChangeKey", ex);
                throw;
            }
        }

        /// <summary>
        /// Works in three phases: open a storage per tenant and per project and read their
        /// documents, write the new key file, then save data sources, projects, tenant-level
        /// connections and finally the tenants. A duplicate tenant or project id makes
        /// Dictionary.Add throw before the key file is touched.
        /// </summary>
        static void ChangeTenantKey(IDocumentStorage tenantStorage, byte[] newKey)
        {
            var tenants = tenantStorage.GetAllDocuments<Tenant>();
            var repos = new Dictionary<string, DirectDocumentStorage>();
            var projectRepos = new Dictionary<Guid, DirectDocumentStorage>();
            var projects = new List<ProjectDefinition>();
            foreach (var tenant in tenants)
            {
                var tRepo = new InsightDirectDocumentStorage(tenant.AdminConnection, false, tenant.TenantId);
                repos.Add(tenant.TenantId, tRepo);
                var tProjects = tRepo.GetAllDocuments<ProjectDefinition>();
                foreach (var p in tProjects)
                {
                    // The stored project has no tenant of its own: it is the tenant whose store holds it.
                    p.TenantId = tenant.TenantId;
                    var pRepo = new DirectDocumentStorage(p.MetaConnection, p, null);
                    // The result is discarded. This read happens while the old key file is still
                    // in place, and the same storage object is reused for the save after the key
                    // is replaced.
                    pRepo.GetAllDocuments<DataSource>();
                    projectRepos.Add(p.ProjectId, pRepo);
                }
                projects.AddRange(tProjects);
                tRepo.GetAllDocuments<Connection>();
            }
            Model.CustomKey = true;
            File.WriteAllText(Model.KeyFilePath, Convert.ToBase64String(newKey));
            var user = new AdministratorUser();
            foreach (var project in projects)
            {
                var pRepo = projectRepos[project.ProjectId];
                var pds = pRepo.GetAllDocuments<DataSource>();
                foreach (var ds in pds)
                {
                    pRepo.SaveDocument(ds, user);
                }
                // The tenant storage is looked up by the TenantId assigned in the first loop, and
                // the project's data sources are saved before the project itself.
                repos[project.TenantId].SaveDocument(project, user);
            }
            foreach (var r in repos.Values)
            {
                // Only connections with an empty ProjectId are saved here, which are the
                // tenant-level ones not tied to a project.
                var tenantConnections = r.GetAllDocuments<Connection>().Where(c => c.ProjectId == Guid.Empty);
                foreach (var c in tenantConnections)
                {
                    r.SaveDocument(c, user);
                }
            }
            foreach (var t in tenants)
            {
                // The tenant's admin connection is encrypted with the new key before the tenant
                // document is saved to the shared tenant storage.
                EncryptConnection(t.AdminConnection, newKey);
                tenantStorage.SaveDocument(t, user);
            }
        }

        /// <summary>
        /// This is the single-database counterpart of ChangeTenantKey. It follows the same read,
        /// write-key and save order, with one storage holding both projects and connections.
        /// </summary>
        private static void ChangeKey(IDocumentStorage storage, byte[] newKey)
        {
            var projectRepos = new Dictionary<Guid, DirectDocumentStorage>();
            var projects = storage.GetAllDocuments<ProjectDefinition>();
            foreach (var p in projects)
            {
                var pRepo = new DirectDocumentStorage(p.MetaConnection, p, null);
                pRepo.GetAllDocuments<DataSource>();
                projectRepos.Add(p.ProjectId, pRepo);
            }
            // This read also happens before the key file is replaced, like the per-project reads
            // above.
            storage.GetAllDocuments<Connection>();
            Model.CustomKey = true;
            File.WriteAllText(Model.KeyFilePath, Convert.ToBase64String(newKey));
            var user = new AdministratorUser();
            foreach (var project in projects)
            {
                var pRepo = projectRepos[project.ProjectId];
                var pds = pRepo.GetAllDocuments<DataSource>();
                foreach (var ds in pds)
                {
                    pRepo.SaveDocument(ds, user);
                }
                storage.SaveDocument(project, user);
            }
            var tenantConnections = storage.GetAllDocuments<Connection>().Where(c => c.ProjectId == Guid.Empty);
            foreach (var c in tenantConnections)
            {
                storage.SaveDocument(c, user);
            }
        }

        /// <summary>
        /// A null connection is left as is. Otherwise the plain string is encrypted with the new
        /// key into CryptedConnectionString and then assigned back to ConnectionString.
        /// </summary>
        private static void EncryptConnection(ConnectionInformation conn, byte[] newKey)
        {
            if (conn == null)
            {
                return;
            }

            var decryptedConnectionString = conn.ConnectionString;
            conn.CryptedConnectionString = CryptoManager.Crypt(decryptedConnectionString, newKey);
            conn.ConnectionString = decryptedConnectionString;
        }
    }
}
