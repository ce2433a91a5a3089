namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    /// <remarks>Message of the data service's GetProjectsDescriptions operation (the generated reference lacks it).</remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetProjectsDescriptionsResponse", WrapperNamespace="DataServiceNamespace", IsWrapped=true)]
    public class GetProjectsDescriptionsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="DataServiceNamespace", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ProjectDescription[] GetProjectsDescriptionsResult;

        public GetProjectsDescriptionsResponse() {
        }
        
        public GetProjectsDescriptionsResponse(ProjectDescription[] GetProjectsDescriptionsResult) {
            this.GetProjectsDescriptionsResult = GetProjectsDescriptionsResult;
        }
    }
}
