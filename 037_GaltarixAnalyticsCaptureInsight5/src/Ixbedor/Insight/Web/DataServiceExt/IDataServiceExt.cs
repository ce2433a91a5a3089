namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    /// <remarks>Contract of the data service's DataServiceExt endpoint (the generated reference lacks
    /// it): the operations DataServiceExtClient calls.</remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="DataServiceNamespace", ConfigurationName="Ixbedor.Insight.Web.DataServiceExt.IDataServiceExt")]
    public interface IDataServiceExt {
        
        [System.ServiceModel.OperationContractAttribute(Action="DataServiceNamespace/IDataServiceExt/GetProjectsTreeXML", ReplyAction="DataServiceNamespace/IDataServiceExt/GetProjectsTreeXMLResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetProjectsTreeXMLResponse GetProjectsTreeXML(GetProjectsTreeXMLRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="DataServiceNamespace/IDataServiceExt/GetProjectsTreeXML", ReplyAction="DataServiceNamespace/IDataServiceExt/GetProjectsTreeXMLResponse")]
        System.Threading.Tasks.Task<GetProjectsTreeXMLResponse> GetProjectsTreeXMLAsync(GetProjectsTreeXMLRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="DataServiceNamespace/IDataServiceExt/Login", ReplyAction="DataServiceNamespace/IDataServiceExt/LoginResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        LoginResponse Login(LoginRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="DataServiceNamespace/IDataServiceExt/Login", ReplyAction="DataServiceNamespace/IDataServiceExt/LoginResponse")]
        System.Threading.Tasks.Task<LoginResponse> LoginAsync(LoginRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="DataServiceNamespace/IDataServiceExt/GetUserProjects", ReplyAction="DataServiceNamespace/IDataServiceExt/GetUserProjectsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetUserProjectsResponse GetUserProjects(GetUserProjectsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="DataServiceNamespace/IDataServiceExt/GetUserProjects", ReplyAction="DataServiceNamespace/IDataServiceExt/GetUserProjectsResponse")]
        System.Threading.Tasks.Task<GetUserProjectsResponse> GetUserProjectsAsync(GetUserProjectsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="DataServiceNamespace/IDataServiceExt/GetProjectsDescriptions", ReplyAction="DataServiceNamespace/IDataServiceExt/GetProjectsDescriptionsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetProjectsDescriptionsResponse GetProjectsDescriptions(GetProjectsDescriptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="DataServiceNamespace/IDataServiceExt/GetProjectsDescriptions", ReplyAction="DataServiceNamespace/IDataServiceExt/GetProjectsDescriptionsResponse")]
        System.Threading.Tasks.Task<GetProjectsDescriptionsResponse> GetProjectsDescriptionsAsync(GetProjectsDescriptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="DataServiceNamespace/IDataServiceExt/GetProjectDefinition", ReplyAction="DataServiceNamespace/IDataServiceExt/GetProjectDefinitionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetProjectDefinitionResponse GetProjectDefinition(GetProjectDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="DataServiceNamespace/IDataServiceExt/GetProjectDefinition", ReplyAction="DataServiceNamespace/IDataServiceExt/GetProjectDefinitionResponse")]
        System.Threading.Tasks.Task<GetProjectDefinitionResponse> GetProjectDefinitionAsync(GetProjectDefinitionRequest request);
    }
}
