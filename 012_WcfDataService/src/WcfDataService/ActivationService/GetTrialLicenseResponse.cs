namespace WcfDataService.ActivationService {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetTrialLicenseResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetTrialLicenseResponse", Namespace="http://activation.example/", Order=0)]
        public WcfDataService.ActivationService.GetTrialLicenseResponseBody Body;
        
        public GetTrialLicenseResponse() {
        }
        
        public GetTrialLicenseResponse(WcfDataService.ActivationService.GetTrialLicenseResponseBody Body) {
            this.Body = Body;
        }
    }
}
