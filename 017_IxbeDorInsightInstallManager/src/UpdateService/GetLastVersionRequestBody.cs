namespace Ixbedor.Insight.InstallManager.UpdateService {
    using System;
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://ixbedor.example/")]
    public partial class GetLastVersionRequestBody {
        
        /// <summary>
        /// The only member; always written, false included.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool is64Bit;
        
        public GetLastVersionRequestBody() {
        }
        
        public GetLastVersionRequestBody(bool is64Bit) {
            this.is64Bit = is64Bit;
        }
    }
}
