/*
 * WCF contract in DataServiceNamespace for login by name and password or by a parameter
 * dictionary, and for listing tenants. Project queries accept an optional tenantId.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Ixbedor.Insight.DocumentServiceClient.ServiceExt;
using System.ServiceModel;

// Меняется имя неймспейса!
namespace WcfDataService
{
    [ServiceContract(Namespace = "DataServiceNamespace")]
    public interface IInsightApi
    {
        [OperationContract]
        bool IsMultiTenantMode();

        /// <summary>
        /// A null tenantId leaves the tenant unset; the default EApplicationType is Viewer.
        /// </summary>
        [OperationContract]
        Guid Login(string login, string password, string tenantId = null, EApplicationType applicationType = EApplicationType.Viewer);

        /// <summary>
        /// Each key maps to a list of values, unlike the ParametersDictionary used by the other
        /// login contracts.
        /// </summary>
        [OperationContract]
        Guid LoginEx(Dictionary<string, List<string>> parameters, string tenantId = null, EApplicationType applicationType = EApplicationType.Viewer);

        [OperationContract]
        TenantInfo[] GetTenants(Guid sessionId);

        /// <summary>
        /// The defaults on tenantId and applicationType apply only to callers compiled against this
        /// interface, because default values are not carried in the WCF message.
        /// </summary>
        [OperationContract]
        ProjectDescription[] GetProjectsDescriptions(Guid sessionId, string tenantId = null);

        [OperationContract]
        ProjectDef GetProjectDefinition(Guid sessionId, Guid projectId, string tenantId = null);

        [OperationContract]
        string GetProjectsTreeXml(Guid sessionId, Guid projectId, string viewerUri, bool includeCharts, string tenantId = null);
    }
}
