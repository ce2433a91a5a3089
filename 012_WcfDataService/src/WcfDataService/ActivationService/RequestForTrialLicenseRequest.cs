namespace WcfDataService.ActivationService {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RequestForTrialLicenseRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RequestForTrialLicense", Namespace="http://activation.example/", Order=0)]
        public WcfDataService.ActivationService.RequestForTrialLicenseRequestBody Body;
        
        public RequestForTrialLicenseRequest() {
        }
        
        public RequestForTrialLicenseRequest(WcfDataService.ActivationService.RequestForTrialLicenseRequestBody Body) {
            this.Body = Body;
        }
    }
}
