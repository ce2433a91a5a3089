/*
 * WCF contract in DataServiceNamespace, the same namespace as IDocumentService, for logging in
 * with a parameter dictionary and reading user projects, project descriptions, definitions and the
 * project tree as XML.
 */
using System;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Ixbedor.Insight.DocumentServiceClient.ServiceExt;
using System.ServiceModel;

// Меняется имя неймспейса!!!!!!!!
namespace WcfDataService
{
    [ServiceContract(Namespace="DataServiceNamespace")]
    public interface IDataServiceExt
    {
        [OperationContract]
        string GetProjectsTreeXML(ComponentToken token, string viewerUri, bool includeCharts);

        [OperationContract]
        Guid Login(ParametersDictionary parameters);

        /// <summary>
        /// Takes the session id as a string, while the other session-based operations here take a
        /// Guid.
        /// </summary>
        [OperationContract]
        ProjectDefinition[] GetUserProjects(string sessionId);

        [OperationContract]
        ProjectDescription[] GetProjectsDescriptions(Guid sessionId);

        [OperationContract]
        ProjectDef GetProjectDefinition(Guid sessionId, Guid projectId);
    }
}
