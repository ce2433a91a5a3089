namespace Ixbedor.Insight.InstallManager.UpdateService {
    using System;
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://ixbedor.example/")]
    public partial class CheckNewVersionAvailableRequestBody {
        
        /// <summary>
        /// A null version is left out of the message; is64Bit is always written, after it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string currentVersion;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public bool is64Bit;
        
        public CheckNewVersionAvailableRequestBody() {
        }
        
        public CheckNewVersionAvailableRequestBody(string currentVersion, bool is64Bit) {
            this.currentVersion = currentVersion;
            this.is64Bit = is64Bit;
        }
    }
}
