namespace WcfDataService.ActivationService {
    
    /// <summary>
    /// The operation returns nothing: the reply is an empty wrapper element.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RequestForTrialLicenseResponse", WrapperNamespace="http://activation.example/", IsWrapped=true)]
    public class RequestForTrialLicenseResponse {
        
        public RequestForTrialLicenseResponse() {
        }
    }
}
