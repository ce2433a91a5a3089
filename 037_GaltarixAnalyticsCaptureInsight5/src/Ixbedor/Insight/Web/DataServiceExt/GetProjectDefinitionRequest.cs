namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    /// <remarks>Message of the data service's GetProjectDefinition operation (the generated reference lacks it).</remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetProjectDefinition", WrapperNamespace="DataServiceNamespace", IsWrapped=true)]
    public class GetProjectDefinitionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="DataServiceNamespace", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string sessionId;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="DataServiceNamespace", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string projectId;

        public GetProjectDefinitionRequest() {
        }
        
        public GetProjectDefinitionRequest(string sessionId, string projectId) {
            this.sessionId = sessionId;
            this.projectId = projectId;
        }
    }
}
