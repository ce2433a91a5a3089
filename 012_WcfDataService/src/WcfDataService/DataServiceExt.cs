/*
 * A per-call WCF service whose operations mostly hand off to the shared
 * WebServiceProvider.Instance. Login adds the request host to the parameters before delegating,
 * and the project listing methods reshape the provider's project definitions into arrays or
 * id/name descriptions. GetProjectDefinition does the most work: from the project's metadata
 * connection it reads the single solution configuration container, follows its data source id to a
 * DataSource container and takes the data connection from that XML, throwing an exception wherever
 * a step fails.
 */
namespace WcfDataService
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.Repository;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.Storage.Repository;
    using Ixbedor.Insight.DocumentServiceClient.ServiceExt;
    using WcfDataService.Code;

    /// <summary>
    /// PerCall gives each request a new instance, so no state survives between operations; the
    /// required ASP.NET compatibility mode is what makes HttpContext.Current available to Login.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    [System.ServiceModel.Activation.AspNetCompatibilityRequirementsAttribute(RequirementsMode = System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Required)]
    public class DataServiceExt : IDataServiceExt
    {
        public string GetProjectsTreeXML(ComponentToken token, string viewerUri, bool includeCharts)
        {
            return WebServiceProvider.Instance.GetProjectsTreeXml(token, viewerUri, includeCharts, null);
        }

        public Guid Login(ParametersDictionary parameters)
        {
            User sessionUser;
           
            // Any SERVER_NAME entry the caller sent is replaced with the host of the incoming
            // request URL.
            var hostName = System.Web.HttpContext.Current.Request.Url.Host;
            parameters.Dictionary["SERVER_NAME"] = new System.Collections.Generic.List<string> { hostName };
            return WebServiceProvider.Instance.Login(parameters, out sessionUser);
        }

        public ProjectDefinition[] GetUserProjects(string sessionId)
        {
            // new Guid throws FormatException when sessionId is not a valid GUID string, before
            // the provider is called.
            return WebServiceProvider.Instance.GetProjectsForUser(new Guid(sessionId)).ToArray();
        }

        public ProjectDescription[] GetProjectsDescriptions(Guid sessionId)
        {
            return WebServiceProvider.Instance.GetProjectsForUser(sessionId).Select(
                definition => new ProjectDescription(definition.Id, definition.Name)).ToArray();
        }

        public ProjectDef GetProjectDefinition(Guid sessionId, Guid projectId)
        {
            var ret = new ProjectDef();

            var projectDefinition = WebServiceProvider.Instance.GetProjectDefinition(sessionId, projectId);
            ret.MetaConnection = new ConnInfo(projectDefinition.MetaConnection.DatabaseTypeName, projectDefinition.MetaConnection.ProviderName, 
                CryptoManager.Crypt(projectDefinition.MetaConnection.ConnectionString));
            var repo = new DBRepository(projectDefinition.MetaConnection);
            // SingleOrDefault returns null when no SolutionConfigDocument container exists, which
            // is handled below, but throws InvalidOperationException if there is more than one.
            var solutionConfig = repo.GetContainers("SolutionConfigDocument").SingleOrDefault();
            if (solutionConfig == null)
            {
                throw new Exception("Solution configuration document does not found");
            }
            var d = XmlHelper.XLoad(solutionConfig.Data);
            var solutionConfigXml = d.Element("SolutionConfiguration");
            // The null-conditional chain SolutionConfiguration/dataSource/@Id lets any missing
            // level end as a null id and one common error.
            var dataSource = solutionConfigXml?.Element("dataSource");
            var dataSourceId = dataSource?.Attribute("Id")?.Value;
            if (dataSourceId == null)
            {
                throw new Exception("Datasource in the Solution configuration document does not found");
            }
            var container = repo.GetContainerById(Guid.Parse(dataSourceId), "", new[] { "DataSource" });
            // Everything parsed from the data source container, including the missing-connection
            // exception thrown inside, is rethrown below with the container's name in the message
            // and the original as inner exception.
            try
            {
                var root = XmlHelper.XLoad(container.Data);
                var dataSourceXml = root.Element("DataSource");
                var connections = dataSourceXml?.Element("Connections");
                var connectionContainer = connections?.Element("ConnectionContainer");
                var connection = connectionContainer?.Element("Connection");
                if (connection == null)
                {
                    throw new Exception("Connection to the mete base does not found");
                }
                // A missing DatabaseName, ProviderName or ConnectionString attribute makes .Value
                // throw, and the catch wraps that too.
                ret.DataConnection = new ConnInfo(connection.Attribute("DatabaseName").Value, connection.Attribute("ProviderName").Value,
                    connection.Attribute("ConnectionString").Value);
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception ex)
#pragma warning restore CA1031 // Do not catch general exception types
            {
                throw new Exception($"Can not get data from data source {container.Name}.", ex);
            }
           

            return ret;
        }
    }
}
