namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    
    /// <remarks>Message of the data service's Login operation (the generated reference lacks it).</remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Login", WrapperNamespace="DataServiceNamespace", IsWrapped=true)]
    public class LoginRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="DataServiceNamespace", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ParametersDictionary parameters;

        public LoginRequest() {
        }
        
        public LoginRequest(ParametersDictionary parameters) {
            this.parameters = parameters;
        }
    }
}
