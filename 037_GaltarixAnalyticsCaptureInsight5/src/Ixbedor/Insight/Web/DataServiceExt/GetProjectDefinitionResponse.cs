namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    /// <remarks>Message of the data service's GetProjectDefinition operation (the generated reference lacks it).</remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetProjectDefinitionResponse", WrapperNamespace="DataServiceNamespace", IsWrapped=true)]
    public class GetProjectDefinitionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="DataServiceNamespace", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ProjectDef GetProjectDefinitionResult;

        public GetProjectDefinitionResponse() {
        }
        
        public GetProjectDefinitionResponse(ProjectDef GetProjectDefinitionResult) {
            this.GetProjectDefinitionResult = GetProjectDefinitionResult;
        }
    }
}
