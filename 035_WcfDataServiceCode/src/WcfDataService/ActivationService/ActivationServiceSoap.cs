namespace WcfDataService.ActivationService {
[System.ServiceModel.ServiceContractAttribute(Namespace="http://ixbedor.com/", ConfigurationName="ActivationService.ActivationServiceSoap")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface ActivationServiceSoap {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://ixbedor.com/RequestForTrialLicense", ReplyAction="*")]
    WcfDataService.ActivationService.RequestForTrialLicenseResponse RequestForTrialLicense(WcfDataService.ActivationService.RequestForTrialLicenseRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://ixbedor.com/RequestForTrialLicense", ReplyAction="*")]
    System.Threading.Tasks.Task<WcfDataService.ActivationService.RequestForTrialLicenseResponse> RequestForTrialLicenseAsync(WcfDataService.ActivationService.RequestForTrialLicenseRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://ixbedor.com/GetTrialLicense", ReplyAction="*")]
    WcfDataService.ActivationService.GetTrialLicenseResponse GetTrialLicense(WcfDataService.ActivationService.GetTrialLicenseRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://ixbedor.com/GetTrialLicense", ReplyAction="*")]
    System.Threading.Tasks.Task<WcfDataService.ActivationService.GetTrialLicenseResponse> GetTrialLicenseAsync(WcfDataService.ActivationService.GetTrialLicenseRequest request);
}
}
