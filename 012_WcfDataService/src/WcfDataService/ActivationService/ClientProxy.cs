namespace WcfDataService.ActivationService {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://activation.example/")]
    public class RequestForTrialLicenseRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public WcfDataService.ActivationService.ArrayOfString RegistrationInfoKeys;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public WcfDataService.ActivationService.ArrayOfString RegistrationInfoValues;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public byte[] RequestSignature;
        
        public RequestForTrialLicenseRequestBody() {
        }
        
        public RequestForTrialLicenseRequestBody(WcfDataService.ActivationService.ArrayOfString RegistrationInfoKeys, WcfDataService.ActivationService.ArrayOfString RegistrationInfoValues, byte[] RequestSignature) {
            this.RegistrationInfoKeys = RegistrationInfoKeys;
            this.RegistrationInfoValues = RegistrationInfoValues;
            this.RequestSignature = RequestSignature;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://activation.example/")]
    public class GetTrialLicenseRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] Hash;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public byte[] Signature;
        
        public GetTrialLicenseRequestBody() {
        }
        
        public GetTrialLicenseRequestBody(byte[] Hash, byte[] Signature) {
            this.Hash = Hash;
            this.Signature = Signature;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ActivationServiceSoapClient : System.ServiceModel.ClientBase<WcfDataService.ActivationService.ActivationServiceSoap>, WcfDataService.ActivationService.ActivationServiceSoap {
        
        public ActivationServiceSoapClient() {
        }
        
        public ActivationServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ActivationServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ActivationServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ActivationServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WcfDataService.ActivationService.RequestForTrialLicenseResponse WcfDataService.ActivationService.ActivationServiceSoap.RequestForTrialLicense(WcfDataService.ActivationService.RequestForTrialLicenseRequest request) {
            return base.Channel.RequestForTrialLicense(request);
        }
        
        public void RequestForTrialLicense(WcfDataService.ActivationService.ArrayOfString RegistrationInfoKeys, WcfDataService.ActivationService.ArrayOfString RegistrationInfoValues, byte[] RequestSignature) {
            WcfDataService.ActivationService.RequestForTrialLicenseRequest inValue = new WcfDataService.ActivationService.RequestForTrialLicenseRequest();
            inValue.Body = new WcfDataService.ActivationService.RequestForTrialLicenseRequestBody();
            inValue.Body.RegistrationInfoKeys = RegistrationInfoKeys;
            inValue.Body.RegistrationInfoValues = RegistrationInfoValues;
            inValue.Body.RequestSignature = RequestSignature;
            ((WcfDataService.ActivationService.ActivationServiceSoap)(this)).RequestForTrialLicense(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<WcfDataService.ActivationService.RequestForTrialLicenseResponse> WcfDataService.ActivationService.ActivationServiceSoap.RequestForTrialLicenseAsync(WcfDataService.ActivationService.RequestForTrialLicenseRequest request) {
            return base.Channel.RequestForTrialLicenseAsync(request);
        }
        
        public System.Threading.Tasks.Task<WcfDataService.ActivationService.RequestForTrialLicenseResponse> RequestForTrialLicenseAsync(WcfDataService.ActivationService.ArrayOfString RegistrationInfoKeys, WcfDataService.ActivationService.ArrayOfString RegistrationInfoValues, byte[] RequestSignature) {
            WcfDataService.ActivationService.RequestForTrialLicenseRequest inValue = new WcfDataService.ActivationService.RequestForTrialLicenseRequest();
            inValue.Body = new WcfDataService.ActivationService.RequestForTrialLicenseRequestBody();
            inValue.Body.RegistrationInfoKeys = RegistrationInfoKeys;
            inValue.Body.RegistrationInfoValues = RegistrationInfoValues;
            inValue.Body.RequestSignature = RequestSignature;
            return ((WcfDataService.ActivationService.ActivationServiceSoap)(this)).RequestForTrialLicenseAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        WcfDataService.ActivationService.GetTrialLicenseResponse WcfDataService.ActivationService.ActivationServiceSoap.GetTrialLicense(WcfDataService.ActivationService.GetTrialLicenseRequest request) {
            return base.Channel.GetTrialLicense(request);
        }
        
        public byte[] GetTrialLicense(byte[] Hash, byte[] Signature) {
            WcfDataService.ActivationService.GetTrialLicenseRequest inValue = new WcfDataService.ActivationService.GetTrialLicenseRequest();
            inValue.Body = new WcfDataService.ActivationService.GetTrialLicenseRequestBody();
            inValue.Body.Hash = Hash;
            inValue.Body.Signature = Signature;
            return ((WcfDataService.ActivationService.ActivationServiceSoap)(this)).GetTrialLicense(inValue).Body.GetTrialLicenseResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<WcfDataService.ActivationService.GetTrialLicenseResponse> WcfDataService.ActivationService.ActivationServiceSoap.GetTrialLicenseAsync(WcfDataService.ActivationService.GetTrialLicenseRequest request) {
            return base.Channel.GetTrialLicenseAsync(request);
        }
        
        public System.Threading.Tasks.Task<WcfDataService.ActivationService.GetTrialLicenseResponse> GetTrialLicenseAsync(byte[] Hash, byte[] Signature) {
            WcfDataService.ActivationService.GetTrialLicenseRequest inValue = new WcfDataService.ActivationService.GetTrialLicenseRequest();
            inValue.Body = new WcfDataService.ActivationService.GetTrialLicenseRequestBody();
            inValue.Body.Hash = Hash;
            inValue.Body.Signature = Signature;
            return ((WcfDataService.ActivationService.ActivationServiceSoap)(this)).GetTrialLicenseAsync(inValue);
        }
    }
}
