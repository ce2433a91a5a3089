namespace Ixbedor.Insight.InstallManager.UpdateService {
    using System;
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetLastVersionRequest {
        
        /// <summary>
        /// Unwrapped, so the body element named GetLastVersion is the whole message body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetLastVersion", Namespace="http://ixbedor.example/", Order=0)]
        public GetLastVersionRequestBody Body;
        
        public GetLastVersionRequest() {
        }
        
        public GetLastVersionRequest(GetLastVersionRequestBody Body) {
            this.Body = Body;
        }
    }
}
