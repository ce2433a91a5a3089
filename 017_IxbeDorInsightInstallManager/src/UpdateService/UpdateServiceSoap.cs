namespace Ixbedor.Insight.InstallManager.UpdateService {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://ixbedor.example/", ConfigurationName="UpdateService.UpdateServiceSoap")]
    public interface UpdateServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ixbedor.example/GetLastVersion", ReplyAction="*")]
        GetLastVersionResponse GetLastVersion(GetLastVersionRequest request);
       
        [System.ServiceModel.OperationContractAttribute(Action="http://ixbedor.example/CheckNewVersionAvailable", ReplyAction="*")]
        CheckNewVersionAvailableResponse CheckNewVersionAvailable(CheckNewVersionAvailableRequest request);
    }
}
