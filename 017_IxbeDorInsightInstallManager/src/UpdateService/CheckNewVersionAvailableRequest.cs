namespace Ixbedor.Insight.InstallManager.UpdateService {
    using System;
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CheckNewVersionAvailableRequest {
        
        /// <summary>
        /// Unwrapped, so the body element itself, named CheckNewVersionAvailable, is the whole
        /// message body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CheckNewVersionAvailable", Namespace="http://ixbedor.example/", Order=0)]
        public CheckNewVersionAvailableRequestBody Body;
        
        public CheckNewVersionAvailableRequest() {
        }
        
        public CheckNewVersionAvailableRequest(CheckNewVersionAvailableRequestBody Body) {
            this.Body = Body;
        }
    }
}
