namespace Ixbedor.Insight.InstallManager.UpdateService {
    using System;
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetLastVersionResponse {
        
        /// <summary>
        /// Unwrapped; the reply's element name and namespace must match these for Body to be
        /// filled.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetLastVersionResponse", Namespace="http://ixbedor.example/", Order=0)]
        public GetLastVersionResponseBody Body;
        
        public GetLastVersionResponse() {
        }
        
        public GetLastVersionResponse(GetLastVersionResponseBody Body) {
            this.Body = Body;
        }
    }
}
