namespace Ixbedor.Insight.InstallManager.UpdateService {
    using System;
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://ixbedor.example/")]
    public partial class GetLastVersionResponseBody {
        
        /// <summary>
        /// Either member may be missing from the reply; it then stays null, and the caller receives
        /// a null array or file name.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] GetLastVersionResult;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string fileName;
        
        public GetLastVersionResponseBody() {
        }
        
        public GetLastVersionResponseBody(byte[] GetLastVersionResult, string fileName) {
            this.GetLastVersionResult = GetLastVersionResult;
            this.fileName = fileName;
        }
    }
}
