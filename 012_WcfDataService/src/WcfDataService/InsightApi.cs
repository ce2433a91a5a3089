using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Storage.Repository;
using Ixbedor.Insight.DocumentServiceClient.ServiceExt;
using WcfDataService.Code;
using WcfDataService.Code.Projects;
using System.ServiceModel;

namespace WcfDataService
{
    /// <summary>
    /// Provides access to Insight functionality through the WCF services.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    [System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode = System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Required)]
    public class InsightApi : IInsightApi
    {
        #region Internal data

        private readonly InsightApiProvider _insightApiProvider =
            new InsightApiProvider(WebServiceProvider.Instance);

        #endregion

        #region IInsightApi

        public bool IsMultiTenantMode()
        {
            return WebServiceProvider.Instance.LoginService.IsMultiTenantMode;
        }

        public Guid Login(string login, string password, string tenantId = null, EApplicationType applicationType = EApplicationType.InsightDataService)
        {
            return _insightApiProvider.Login(login, password, tenantId, applicationType);
        }

        /// <summary>
        /// Performs login attempt using specified parameters.
        /// </summary>
        /// <param name="parameters">Login parameters.</param>
        /// <param name="tenantId">Specific tenant login attempt will be treated with.</param>
        /// <param name="applicationType">Specifies application type for session initiation.</param>
        /// <returns>Session id in case login is successfull.</returns>
        public Guid LoginEx(Dictionary<string, List<string>> parameters, string tenantId = null, EApplicationType applicationType = EApplicationType.InsightDataService)
        {
            // The application type is passed both as the enum and as its name string.
            ParametersDictionary loginParameters = new ParametersDictionary(applicationType, applicationType.ToString(), parameters);
            if (!string.IsNullOrEmpty(tenantId))
            {
                // The tenant is passed as a host name so that login resolves the tenant from
                // SERVER_NAME as it would for a request; tenant "acme" becomes "acme.localhost".
                // Any SERVER_NAME already in the parameters is replaced.
                loginParameters.Dictionary["SERVER_NAME"] = new List<string> { string.Format("{0}.localhost", tenantId) };
            }
            User u;
            return WebServiceProvider.Instance.Login(loginParameters, out u);
        }

        /// <summary>
        /// Gets a list of the available tenants.
        /// </summary>
        /// <param name="sessionId">Session id of a user that is trying to perform the call (must belong to an administrator user).</param>
        /// <returns>A list of tenant info objects. Every tenant id is unique.</returns>
        public TenantInfo[] GetTenants(Guid sessionId)
        {
            return _insightApiProvider.GetTenants(sessionId);
        }

        /// <summary>
        /// Creates or updates a tenant.
        /// </summary>
        /// <param name="sessionId">Session id of a user that is trying to perform the call (must belong to an administrator).</param>
        /// <param name="tenantId">Tenant id. Must be unique.</param>
        /// <param name="update">True if a tenant with the given id must be updated. False if a tenant with the given id must be created.</param>
        /// <param name="customerName">Corresponds with AppManager's Customer Name property.</param>
        /// <param name="dataFolder">Corresponds with AppManager's Data Folder property.</param>
        /// <param name="password">Password to perform unlocking and access a tenant. Important!!! Will be reset if a tenant already exists.</param>
        /// <param name="databaseTypeName">Basic database connection schema for meta and data databases using the tenant. Important!!! Will be reset if a tenant already exists.</param>
        /// <param name="connectionString">Meta database connection string. Important!!! Will be reset if a tenant already exists.</param>
        /// <param name="additionalString">Additional meta database connection string options (as a string of key=value pairs separated with ';'). Can be null. Important!!! Will be reset if a tenant already exists.</param>
        /// <param name="databaseServerName">Name of the server to which the new/updated tenant should be assigned.</param>
        /// <returns>TenantInfo object containing the tenant info of the new/updated id or null in the case of any errors. All the parameters set in the creation/update operation are meaningful.</returns>
        public TenantInfo CreateUpdateTenant(Guid sessionId, string tenantId, bool update = false, string customerName = null, string dataFolder = null, string password = null, string databaseTypeName = null, string connectionString = null, string additionalString = null, string databaseServerName = "Default")
        {
            return _insightApiProvider.CreateUpdateTenant(sessionId, tenantId, update, customerName, dataFolder, password, databaseTypeName, connectionString, additionalString, databaseServerName);
        }

        /// <summary>
        /// Activates or deactivates a tenant.
        /// </summary>
        /// <param name="sessionId">Session id of a user that is trying to perform the call (must belong to an administrator).</param>
        /// <param name="tenantId">Tenant id.</param>
        /// <param name="isActive">True if a tenant must be activated. False if a tenant must be deactivated.</param>
        private void ActivateDeactivateTenant(Guid sessionId, string tenantId, bool isActive)
        {
            _insightApiProvider.ActivateDeactivateTenant(sessionId, tenantId, isActive);
        }

        /// <summary>
        /// Activates a tenant.
        /// </summary>
        /// <param name="sessionId">Session id of a user that is trying to perform the call (must belong to an administrator).</param>
        /// <param name="tenantId">Tenant id.</param>
        public void ActivateTenant(Guid sessionId, string tenantId)
        {
            ActivateDeactivateTenant(sessionId, tenantId, true);
        }

        /// <summary>
        /// Deactivates a tenant.
        /// </summary>
        /// <param name="sessionId">Session id of a user that is trying to perform the call (must belong to an administrator).</param>
        /// <param name="tenantId">Tenant id.</param>
        public void DeactivateTenant(Guid sessionId, string tenantId)
        {
            ActivateDeactivateTenant(sessionId, tenantId, false);
        }

        /// <summary>
        /// Creates or updates a project within a tenant's environment.
        /// </summary>
        /// <param name="sessionId">Session id of a user that is trying to perform the call (must belong to an administrator).</param>
        /// <param name="projectName">New/existing project name. Must be unique within a tenant.</param>
        /// <param name="tenantId">Tenant id. Will use the default tenant id on null.</param>
        /// <param name="updateExisting">True if a project with the given name must be updated. False if a project with the given name must be created.</param>
        /// <param name="metaDatabaseTypeName">Basic database connection schema for the meta database used for the project. Important!!! Will be reset if a project already exists.</param>
        /// <param name="metaConnectionString">Meta database connection string. Important!!! Will be reset if a project already exists.</param>
        /// <param name="metaAdditionalString">Additional meta database connection string options (as a string of key=value pairs separated with ';'). Can be null. Important!!! Will be reset if a project already exists.</param>
        /// <param name="dataDatabaseTypeName">Basic database connection schema for the data database used for the project. Important!!! Will be reset if a project already exists.</param>
        /// <param name="dataConnectionString">Data database connection string. Important!!! Will be reset if a project already exists.</param>
        /// <param name="dataAdditionalString">Additional data database connection string options (as a string of key=value pairs separated with ';'). Can be null. Important!!! Will be reset if a project already exists.</param>
        /// <param name="databaseServerName">Name of the server to which the created/updated project should be assigned.</param>
        /// <returns>Created/updated project id.</returns>
        public string CreateUpdateProject(Guid sessionId, string projectName,
            string tenantId = null, bool updateExisting = false, string metaDatabaseTypeName = null,
            string metaConnectionString = null, string metaAdditionalString = null,
            string dataDatabaseTypeName = null, string dataConnectionString = null, string dataAdditionalString = null,
            string databaseServerName = "Default")
        {
            // Always imports as a project, with no data payload, and all four trailing flags set
            // to true; only the database settings are taken from the caller.
            return _insightApiProvider.CreateUpdateProject(sessionId, projectName, tenantId, updateExisting,
                metaDatabaseTypeName, metaConnectionString, metaAdditionalString,
                dataDatabaseTypeName, dataConnectionString, dataAdditionalString, databaseServerName, ProjectProvider.ImportDataType.Project,
                null, true, true, true, true);
        }

        /// <summary>
        /// Updates existing tenants and projects.
        /// </summary>
        /// <param name="sessionId">Session id of a user that is trying to perform the update (must belong to an administrator).</param>
        /// <param name="tenantIds">List of tenant identifiers to be updated.</param>
        /// <param name="projectNames">List of project names to be updated.</param>
        /// <returns>The list of update result objects containing the description of update result for every tenant-project pair.</returns>
        public TenantUpdateResult[] UpdateTenantsAndProjects(Guid sessionId, string[] tenantIds, string[] projectNames = null)
        {
            return _insightApiProvider.UpdateTenantsAndProjects(sessionId, tenantIds, projectNames);
        }

        public TenantUpdateResult[] ImportAdminSettingsAndProject(Guid sessionId, string[] tenantIds = null, string[] projectNames = null, byte[] data = null, bool updateVersion = false,
            bool importData = true, bool overwrite = true, string metaDatabaseTypeName = null, string metaConnectionString = null, string metaAdditionalString = null, string dataDatabaseTypeName = null,
            string dataConnectionString = null, string dataAdditionalString = null, string databaseServerName = "Default", bool runPublishAfterImport = true)
        {
            return _insightApiProvider.ImportAdminSettingsAndProject(sessionId, tenantIds, projectNames, data, updateVersion, importData, overwrite,
                metaDatabaseTypeName, metaConnectionString, metaAdditionalString, dataDatabaseTypeName, dataConnectionString, dataAdditionalString,
                databaseServerName, runPublishAfterImport);
        }

        public ProjectDescription[] GetProjectsDescriptions(Guid sessionId, string tenantId = null)
        {
            WebServiceProvider.Instance.CheckStatus(new ComponentToken(sessionId),
                new[] { EApplicationType.InsightDataService, EApplicationType.DashboardServer });
            var projects = WebServiceProvider.Instance.GetProjectsForUser(sessionId);
            var result = projects.Where(p => string.IsNullOrEmpty(tenantId) || string.Equals(p.TenantId, tenantId, StringComparison.InvariantCultureIgnoreCase))
                .Select(definition => new ProjectDescription(definition.Id, definition.Name))
                .ToArray();
            // A null or empty tenantId returns every project of the user; otherwise tenant ids are
            // matched ignoring case, so "Acme" and "acme" select the same projects.
            return result;
        }

        public ProjectDef GetProjectDefinition(Guid sessionId, Guid projectId, string tenantId = null)
        {
            // The token carries the project id, so the status check can apply to this project as
            // well as to the session.
            WebServiceProvider.Instance.CheckStatus(new ComponentToken(sessionId, projectId),
                new[] { EApplicationType.InsightDataService, EApplicationType.DashboardServer });
            var projectDef = new ProjectDef();
            var projectDefinition = WebServiceProvider.Instance.GetProjectDefinition(sessionId, projectId);
            // The meta connection string is passed through CryptoManager.Crypt before it is
            // returned, while the data connection string below is returned as read from the
            // document.
            projectDef.MetaConnection = new ConnInfo(projectDefinition.MetaConnection.DatabaseTypeName, projectDefinition.MetaConnection.ProviderName, CryptoManager.Crypt(projectDefinition.MetaConnection.ConnectionString));
            var dbRepository = new DBRepository(projectDefinition.MetaConnection);

            // get datasource container ID in meta base
            DocumentContainer config = dbRepository.GetContainers(new[] { "SolutionConfigDocument" }).SingleOrDefault();
            if (config == null)
            {
                // Exactly one SolutionConfigDocument container is expected; SingleOrDefault throws
                // if the meta database holds more than one, and null here means it holds none.
                throw new Exception("Solution configuration document does not found");
            }
            XDocument xdoc = XmlHelper.XLoad(config.Data);
            // A missing element or attribute anywhere along the path yields null instead of
            // throwing, so all such cases end in the single exception below.
            string dataSourceId = xdoc.Element("SolutionConfiguration")?.Element("dataSource")?.Attribute("Id")?.Value;
            if (dataSourceId == null)
            {
                throw new Exception("Datasource in the Solution configuration document does not found");
            }

            // get datasource container of meta base
            DocumentContainer ds = dbRepository.GetContainerById(Guid.Parse(dataSourceId), "", new []{"DataSource"});
            try
            {
                xdoc = XmlHelper.XLoad(ds.Data);
                XElement connection = xdoc.Element("DataSource")?.Element("Connections")?.Element("ConnectionContainer")?.Element("Connection");
                if (connection == null)
                {
                    throw new Exception("Connection to the meta base does not found");
                }
                // The DatabaseName attribute fills the first ConnInfo argument, which for the meta
                // connection is the database type name. A missing attribute throws
                // NullReferenceException, which is rewrapped below.
                projectDef.DataConnection = new ConnInfo(connection.Attribute("DatabaseName").Value,
                    connection.Attribute("ProviderName").Value, 
                    connection.Attribute("ConnectionString").Value);
            }
            catch (Exception ex)
            {
                // Every failure while reading the data source is rewrapped with the data source
                // name, including the "not found" exception thrown inside the try. If ds itself is
                // null, reading ds.Name here throws a NullReferenceException instead.
                throw new Exception($"Can not get data from data source {ds.Name}.", ex);
            }
            return projectDef;
        }

        public string GetProjectsTreeXml(Guid sessionId, Guid projectId, string viewerUri, bool includeCharts, string tenantId=null)
        {
            var token = new ComponentToken(sessionId, projectId);
            // The Viewer application may also call this method, unlike the other project methods,
            // which accept only the data service and the dashboard server.
            WebServiceProvider.Instance.CheckStatus(token,
                new[] { EApplicationType.InsightDataService, EApplicationType.DashboardServer, EApplicationType.Viewer });
            return WebServiceProvider.Instance.GetProjectsTreeXml(token, viewerUri, includeCharts, tenantId);
        }

        public void RunDataLoad(Guid sessionId, Guid projectId, string planName, DateTime from, DateTime to, bool saveHistoryDate, bool useHistoryDate, string tenantId = null)
        {
            var token = new ComponentToken(sessionId, projectId);
            WebServiceProvider.Instance.CheckStatus(token,
                new[] { EApplicationType.InsightDataService, EApplicationType.DashboardServer });
            // The status check runs before the load starts, so an invalid session or project
            // throws before any work begins.
            _insightApiProvider.RunDataLoad(token, planName, from, to, saveHistoryDate, useHistoryDate, tenantId);
        }

        #endregion
    }
}
