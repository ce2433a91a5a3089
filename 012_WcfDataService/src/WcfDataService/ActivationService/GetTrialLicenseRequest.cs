namespace WcfDataService.ActivationService {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetTrialLicenseRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetTrialLicense", Namespace="http://activation.example/", Order=0)]
        public WcfDataService.ActivationService.GetTrialLicenseRequestBody Body;
        
        public GetTrialLicenseRequest() {
        }
        
        public GetTrialLicenseRequest(WcfDataService.ActivationService.GetTrialLicenseRequestBody Body) {
            this.Body = Body;
        }
    }
}
