namespace WcfDataService.ActivationService {
    
    /// <summary>
    /// GetTrialLicenseResult carries the licence bytes the service returns.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://activation.example/")]
    public class GetTrialLicenseResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] GetTrialLicenseResult;
        
        public GetTrialLicenseResponseBody() {
        }
        
        public GetTrialLicenseResponseBody(byte[] GetTrialLicenseResult) {
            this.GetTrialLicenseResult = GetTrialLicenseResult;
        }
    }
}
