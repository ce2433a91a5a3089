/*
 * Defines the WCF contract for a SOAP activation service with two operations, requesting a trial
 * license and fetching one. Each operation comes in a blocking form and a Task-returning form.
 * Each form takes and returns a wrapped message type rather than loose parameters.
 */
namespace WcfDataService.ActivationService {

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://activation.example/", ConfigurationName="ActivationService.ActivationServiceSoap")]
    public interface ActivationServiceSoap {
        
        /// <summary>
        /// With ReplyAction "*", the reply may carry any action header, so it is not matched
        /// against a fixed value.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://activation.example/RequestForTrialLicense", ReplyAction="*")]
        WcfDataService.ActivationService.RequestForTrialLicenseResponse RequestForTrialLicense(WcfDataService.ActivationService.RequestForTrialLicenseRequest request);
        
        /// <summary>
        /// This method shares its Action with the blocking method, so WCF treats the pair as one
        /// operation and only the calling style differs.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://activation.example/RequestForTrialLicense", ReplyAction="*")]
        System.Threading.Tasks.Task<WcfDataService.ActivationService.RequestForTrialLicenseResponse> RequestForTrialLicenseAsync(WcfDataService.ActivationService.RequestForTrialLicenseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://activation.example/GetTrialLicense", ReplyAction="*")]
        WcfDataService.ActivationService.GetTrialLicenseResponse GetTrialLicense(WcfDataService.ActivationService.GetTrialLicenseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://activation.example/GetTrialLicense", ReplyAction="*")]
        System.Threading.Tasks.Task<WcfDataService.ActivationService.GetTrialLicenseResponse> GetTrialLicenseAsync(WcfDataService.ActivationService.GetTrialLicenseRequest request);
    }
}
