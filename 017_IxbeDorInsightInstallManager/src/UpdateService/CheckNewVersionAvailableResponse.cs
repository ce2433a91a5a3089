namespace Ixbedor.Insight.InstallManager.UpdateService {
    using System;
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class CheckNewVersionAvailableResponse {
        
        /// <summary>
        /// Unwrapped; the reply's body element must carry this name and namespace for Body to be
        /// filled.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name="CheckNewVersionAvailableResponse", Namespace="http://ixbedor.example/", Order=0)]
        public CheckNewVersionAvailableResponseBody Body;
        
        public CheckNewVersionAvailableResponse() {
        }
        
        public CheckNewVersionAvailableResponse(CheckNewVersionAvailableResponseBody Body) {
            this.Body = Body;
        }
    }
}
