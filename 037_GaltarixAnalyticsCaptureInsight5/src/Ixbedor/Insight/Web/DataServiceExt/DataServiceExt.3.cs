namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetProjectsTreeXML", WrapperNamespace="DataServiceNamespace", IsWrapped=true)]
    public class GetProjectsTreeXMLRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="DataServiceNamespace", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ComponentToken token;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="DataServiceNamespace", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string viewerUri;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="DataServiceNamespace", Order=2)]
        public bool includeCharts;
        
        public GetProjectsTreeXMLRequest() {
        }
        
        public GetProjectsTreeXMLRequest(ComponentToken token, string viewerUri, bool includeCharts) {
            this.token = token;
            this.viewerUri = viewerUri;
            this.includeCharts = includeCharts;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DataServiceExtClient : System.ServiceModel.ClientBase<IDataServiceExt>, IDataServiceExt {
        
        public DataServiceExtClient() {
        }
        
        public DataServiceExtClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DataServiceExtClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DataServiceExtClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DataServiceExtClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProjectsTreeXMLResponse IDataServiceExt.GetProjectsTreeXML(GetProjectsTreeXMLRequest request) {
            return base.Channel.GetProjectsTreeXML(request);
        }
        
        public string GetProjectsTreeXML(ComponentToken token, string viewerUri, bool includeCharts) {
            GetProjectsTreeXMLRequest inValue = new GetProjectsTreeXMLRequest();
            inValue.token = token;
            inValue.viewerUri = viewerUri;
            inValue.includeCharts = includeCharts;
            GetProjectsTreeXMLResponse retVal = ((IDataServiceExt)(this)).GetProjectsTreeXML(inValue);
            return retVal.GetProjectsTreeXMLResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetProjectsTreeXMLResponse> IDataServiceExt.GetProjectsTreeXMLAsync(GetProjectsTreeXMLRequest request) {
            return base.Channel.GetProjectsTreeXMLAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetProjectsTreeXMLResponse> GetProjectsTreeXMLAsync(ComponentToken token, string viewerUri, bool includeCharts) {
            GetProjectsTreeXMLRequest inValue = new GetProjectsTreeXMLRequest();
            inValue.token = token;
            inValue.viewerUri = viewerUri;
            inValue.includeCharts = includeCharts;
            return ((IDataServiceExt)(this)).GetProjectsTreeXMLAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LoginResponse IDataServiceExt.Login(LoginRequest request) {
            return base.Channel.Login(request);
        }
        
        public string Login(ParametersDictionary parameters) {
            LoginRequest inValue = new LoginRequest();
            inValue.parameters = parameters;
            LoginResponse retVal = ((IDataServiceExt)(this)).Login(inValue);
            return retVal.LoginResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LoginResponse> IDataServiceExt.LoginAsync(LoginRequest request) {
            return base.Channel.LoginAsync(request);
        }
        
        public System.Threading.Tasks.Task<LoginResponse> LoginAsync(ParametersDictionary parameters) {
            LoginRequest inValue = new LoginRequest();
            inValue.parameters = parameters;
            return ((IDataServiceExt)(this)).LoginAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUserProjectsResponse IDataServiceExt.GetUserProjects(GetUserProjectsRequest request) {
            return base.Channel.GetUserProjects(request);
        }
        
        public ProjectDefinition[] GetUserProjects(string sessionId) {
            GetUserProjectsRequest inValue = new GetUserProjectsRequest();
            inValue.sessionId = sessionId;
            GetUserProjectsResponse retVal = ((IDataServiceExt)(this)).GetUserProjects(inValue);
            return retVal.GetUserProjectsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetUserProjectsResponse> IDataServiceExt.GetUserProjectsAsync(GetUserProjectsRequest request) {
            return base.Channel.GetUserProjectsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetUserProjectsResponse> GetUserProjectsAsync(string sessionId) {
            GetUserProjectsRequest inValue = new GetUserProjectsRequest();
            inValue.sessionId = sessionId;
            return ((IDataServiceExt)(this)).GetUserProjectsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProjectsDescriptionsResponse IDataServiceExt.GetProjectsDescriptions(GetProjectsDescriptionsRequest request) {
            return base.Channel.GetProjectsDescriptions(request);
        }
        
        public ProjectDescription[] GetProjectsDescriptions(string sessionId) {
            GetProjectsDescriptionsRequest inValue = new GetProjectsDescriptionsRequest();
            inValue.sessionId = sessionId;
            GetProjectsDescriptionsResponse retVal = ((IDataServiceExt)(this)).GetProjectsDescriptions(inValue);
            return retVal.GetProjectsDescriptionsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetProjectsDescriptionsResponse> IDataServiceExt.GetProjectsDescriptionsAsync(GetProjectsDescriptionsRequest request) {
            return base.Channel.GetProjectsDescriptionsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetProjectsDescriptionsResponse> GetProjectsDescriptionsAsync(string sessionId) {
            GetProjectsDescriptionsRequest inValue = new GetProjectsDescriptionsRequest();
            inValue.sessionId = sessionId;
            return ((IDataServiceExt)(this)).GetProjectsDescriptionsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetProjectDefinitionResponse IDataServiceExt.GetProjectDefinition(GetProjectDefinitionRequest request) {
            return base.Channel.GetProjectDefinition(request);
        }
        
        public ProjectDef GetProjectDefinition(string sessionId, string projectId) {
            GetProjectDefinitionRequest inValue = new GetProjectDefinitionRequest();
            inValue.sessionId = sessionId;
            inValue.projectId = projectId;
            GetProjectDefinitionResponse retVal = ((IDataServiceExt)(this)).GetProjectDefinition(inValue);
            return retVal.GetProjectDefinitionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetProjectDefinitionResponse> IDataServiceExt.GetProjectDefinitionAsync(GetProjectDefinitionRequest request) {
            return base.Channel.GetProjectDefinitionAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetProjectDefinitionResponse> GetProjectDefinitionAsync(string sessionId, string projectId) {
            GetProjectDefinitionRequest inValue = new GetProjectDefinitionRequest();
            inValue.sessionId = sessionId;
            inValue.projectId = projectId;
            return ((IDataServiceExt)(this)).GetProjectDefinitionAsync(inValue);
        }
    }
}
